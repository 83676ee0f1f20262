/*
 * Cron jobs that fill Level2 laminator tables and backfill lamination workstation visits. The
 * generic job, used for the current and the history table, runs only under two profiles. For each
 * area it reads source access-log rows newer than the destination's highest id in batches of up to
 * 3000, saves them with lot numbers kept unique, and deletes older rows for the same lots. The
 * pass-through job reads recent lamination history from Level2. It keeps lots that have a work
 * order, were laminated on an N30 workstation and have no N30 visit yet, and inserts a visit row
 * for each into the main database. A static timestamp carries its window start from one run to the
 * next within the process.
 */
using Apewer;
using Apewer.Source;
using One;
using One.Laminator;
using One.MesLevel2;
using One.MesReport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Cron.Level2
{
    /// <summary>
    /// Registered as a cron job with the attribute value 60. The body is empty because all work
    /// runs in the base constructor, here against the Laminate table type.
    /// </summary>
    [Cron(60)]
    public sealed class 大理正信层压记录 : 大理正信层压记录<Laminate>
    {
    }

    /// <summary>
    /// The same job for the LaminateHistory table type.
    /// </summary>
    [Cron(60)]
    public sealed class 大理正信层压历史记录 : 大理正信层压记录<LaminateHistory>
    {
    }

    public abstract class 大理正信层压记录<T> : LaminatorDataSync<T> where T : class, ILaminate, new()
    {
        /// <summary>
        /// The sync runs inside the constructor, so creating the object performs the whole pass;
        /// under other profiles the object does nothing.
        /// </summary>
        public 大理正信层压记录()
        {
            if (OneProgram.ProfileName != "talbefen" && OneProgram.ProfileName != "telnorio")
            {
                return;
            }

            PerSrc(Sync);
        }

        /// <summary>
        /// Moves one batch for one area and returns true when a batch was saved, so PerSrc calls it
        /// again. The loop ends once a fetch finds no newer ids or Save returns false. Example: if
        /// the destination's max id for area 2 is 1200, source ids from 1201 onward are fetched, at
        /// most 3000 of them.
        /// </summary>
        protected bool Sync(int areaNo, IDbClient src, IDbClient dst)
        {
            // 获得目标数据源最大 ID。
            long id = MaxID(dst, dstTable, areaNo);

            if (Program.CronBreaking)
            {
                return false;
            }

            // 获得源数据源记录。
            var records = Fetch(src, areaNo, id);

            Logger.Write(this, $"搜索源记录。", $"AreaNo = {areaNo}", $"ID > {id}", $"找到 {records?.Length} 条新记录。");
            if (records.IsEmpty())
            {
                return false;
            }

            if (Program.CronBreaking)
            {
                return false;
            }

            // 保存。
            if (!Save(dst, records, areaNo, true))
            {
                return false;
            }

            // 删除目标数据源中的旧记录。

            var sns = (from x in records select x.LotNumber?.Replace("'", "''")).ToArray();

            // After the save, rows in laminate for this area with an id at or below the previous
            // maximum and a lot number from this batch are deleted.
            var del = $"delete laminate where id <= {id} and lotnumber in ('{string.Join("','", sns)}') and areano = {areaNo}";
            var exe = dst.Execute(del, null, false);
            if (!exe.Success)
            {
                throw new SqlException(exe);
            }

            Logger.Write(this,
                $"已删除 {exe.Rows} 条旧记录。",
                $"AreaNo = {areaNo}",
                $"ID <= {id}");

            return true;
        }

        LaminatorData[] Fetch(IDbClient src, int areaNo, long begin)
        {
            // Rows come in ascending id order, so each batch takes the lowest new ids and the next
            // call resumes from the destination's new maximum.
            var text = $" select top {top} * from tbl_cy_access_log where id > {begin}  order by id ";
            Logger.Write(this, $"开始查询记录。", $"Begin = {begin}");

            var source_records = src.Query<tbl_cy_access_log>(text, null);

            var records = new List<LaminatorData>();

            foreach (var source_record in source_records)
            {
                // A default log_date becomes null in all three time fields, and every record is
                // marked completed.
                var record = new LaminatorData()
                {
                    ID = source_record.id,
                    EquipmentCode = source_record.wks_id,
                    LotNumber = source_record.serial_nbr,
                    PhaseTime = source_record.log_date.IsDefault() ? (DateTime?)null : source_record.log_date,
                    Cavity = source_record.floor_id.ToString(),
                    CompleteTime = source_record.log_date.IsDefault() ? (DateTime?)null : source_record.log_date,
                    Position = source_record.pos_index.ToString(),
                    CreateTime = source_record.log_date.IsDefault() ? (DateTime?)null : source_record.log_date,
                    IsCompleted = 1,
                    LaminatePhase = source_record.batch_id,
                };

                records.Add(record);
            }

            return records.ToArray();
        }

        /// <summary>
        /// Field initializers run before any constructor body, so the table name is set before the
        /// constructor's PerSrc call uses it.
        /// </summary>
        private string dstTable = TableAttribute.Parse<T>(true).Name;

        const int top = 3000;
    }

    /// <summary>
    /// Runs with the cron value 30; as in the jobs above, the constructor does all the work.
    /// </summary>
    [Cron(30)]
    public class 层压自动过站
    {
        /// <summary>
        /// A Sync pass that inserts this many or more triggers another pass; a pass that inserts
        /// fewer ends the run.
        /// </summary>
        const int limit = 200; // 一次查询最大数量。

        public 层压自动过站()
        {
            if (!OneSources.ContainsLevel2)
            {
                return;
            }

            using (var level2 = OneSources.MesLevel2(true))
            {
                if (level2 == null)
                {
                    return; // 目标数据源无效。
                }

                // A second Level2 client is switched to mes_main, so workstation config and visits
                // are read and written there while laminate history is read through the first
                // client.
                using (var main = OneSources.MesLevel2(true))
                {
                    if (main == null)
                    {
                        return; // 目标数据源无效。
                    }
                    main.Change("mes_main");

                    do
                    {
                        if (Sync(level2, main) < limit)
                        {
                            return;
                        }
                    }
                    while (!Program.CronBreaking);
                }
            }
        }

        private int Sync(IDbClient level2, IDbClient main)
        {
            var now = DateTime.Now;

            // The first run in the process looks back three days. Later runs start one hour before
            // the PhaseTime of the last inserted trace, so a last insert at 10:30 gives 09:30. The
            // windows therefore overlap, and lots that already have a visit are filtered out
            // below.
            var last = _last ? _last.Value.AddHours(-1) : now.AddDays(-3);
            var begin = last;
            var since = last;


            var text = $@"
select l.lotnumber, l.equipmentcode, a.workorder, l.phasetime
from laminate_hist l
left join mes_main.dbo.assembly_status a on a.serial_nbr = l.lotnumber
where l.phasetime >= '{begin.Sql()}' ORDER BY l.areano asc,l.ID asc
";
            var traces = level2.Query<LanimateTrace>(text);

            // 去重。
            traces.Descend(x => x.PhaseTime);
            // Sorting by PhaseTime and then keying by lot number leaves one trace per lot.
            traces = traces.ToDictionary(x => x.LotNumber).Values.ToArray();

            if (traces.IsEmpty())
            {
                return 0;
            }

            // 获得层压机列表。
            var laminators = main.Column("select wks_id from config_workstation where process_code = 'N30'", true);

            // Only traces from workstations configured with process code N30 are kept.
            traces = (from x in traces where laminators.Contains(x.EquipmentCode) select x).ToArray();
            if (traces.IsEmpty())
            {
                return 0;
            }

            // 不需要补充层压过站状态的 LotNumber。
            traces = (from x in traces where x.Workorder != null select x).ToArray();
            // Lots that got no work order from the assembly status join are dropped, since Insert
            // needs one.
            if (traces.IsEmpty())
            {
                return 0;
            }

            var lotnumbers = traces.ToDictionary(x => x.LotNumber).Keys.ToArray();

            // 已经存在 N30 的序列号。
            text = $@"
select v.serial_nbr
from trace_workstation_visit v
left join config_workstation w on v.wks_id = w.wks_id
where w.process_code = 'N30' and v.wks_visit_date >= '{since.Sql()}'
";
            // Serial numbers that already have an N30 visit since the window start are excluded,
            // so overlapping windows do not add duplicate visits.
            lotnumbers = main.Column(text, true);



            traces = (from x in traces where !lotnumbers.Contains(x.LotNumber) select x).ToArray();
            if (traces.IsEmpty())
            {
                return 0;
            }


            var count = traces.Length;

            Logger.Write(this, $"query", $"找到 {traces.Length} 条过站记录需要补充。", $"{last.Lucid()}");

            traces = traces.Reverse().ToArray();

            for (var i = 0; i < count; i++)
            {
                Insert(main, traces[i].LotNumber, traces[i].Workorder, traces[i].EquipmentCode, traces[i].PhaseTime);
                // _last moves forward with each successful insert. If Insert throws, the next run
                // starts from the last trace that was written.
                _last = new Class<DateTime>(traces[i].PhaseTime);

                Logger.Write(this, $"insert {i + 1} / {count}", traces[i].LotNumber, traces[i].EquipmentCode, "ok");
            }

            return count;
        }

        /// <summary>
        /// Static, so the window start survives across job instances within the process. It is null
        /// until the first insert.
        /// </summary>
        static Class<DateTime> _last;

        /// <summary>
        /// Adds one pass-through visit for a lot. An empty serial, work order or workstation makes
        /// it a silent no-op. The row is written with visit type P and operator mesadmin.
        /// </summary>
        private void Insert(IDbClient main, string serial_nbr, string workorder, string wks_id, DateTime wks_visit_date)
        {
            if (main == null)
            {
                return;
            }

            // 组件序列号
            if (serial_nbr.IsEmpty())
            {
                return;
            }

            // 工单
            if (workorder.IsEmpty())
            {
                return;
            }

            // 层压机代码
            if (wks_id.IsEmpty())
            {
                return;
            }

            // 获得生产时间段。
            var period = Period.Workday(wks_visit_date);

            // The production date is the date the workday began, so a visit after midnight that
            // still falls in that workday counts for the previous day.
            var classtime = period.BeginDateTime.Date; // 生产日期。
            var begin = period.BeginDateTime.AddHours(12);

            // Example: if the workday begins at 08:00, the cutoff is 20:00. A visit at 15:00 is
            // day shift 1, while visits at 23:00 or 02:00 are night shift 2.
            int shift_type = wks_visit_date < begin ? 1 : 2; // 接口为：1 - 白班，2 - 夜班。

            const string table = "trace_workstation_visit";
            var text = $@"
insert into {table} (serial_nbr, schedule_nbr, wks_id, wks_visit_date, visit_type, shift_type, operator, classtime)
values (@serial_nbr, @schedule_nbr, @wks_id, @wks_visit_date, 'P', {shift_type}, 'mesadmin', @classtime)
";
            // 添加记录。
            var execute = main.Execute(text, new Dictionary<string, object>() {
                    { "@serial_nbr", serial_nbr },  
                    { "@schedule_nbr", workorder },
                    { "@wks_id", wks_id },
                    { "@wks_visit_date", wks_visit_date },
                    { "@classtime", classtime },
                });

            // A failed insert throws, which stops the Sync loop; the remaining traces are picked
            // up on a later run.
            if (!execute.Success)
            {
                Logger.Write(this, $"error", serial_nbr, workorder, wks_id, wks_visit_date.Lucid());
                throw new Exception(execute.Message);
            }
        }
    }
}
