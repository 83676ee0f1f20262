/*
 * Builds per-shift defect and pass-rate statistics for inspection stations from the mes_main
 * database and stores them in the bad_statistics table of the SQL Server report database. The
 * constructor loads line and shift descriptions, then walks backwards one shift at a time from the
 * current shift to the earliest recorded data, skipping shifts whose begin stamp is already
 * stored. For each remaining shift it collects results for four stations, keeps the rows that have
 * defects, replaces that shift's stored rows, and bulk copies them, falling back to row-by-row
 * inserts. Fetch turns each query row into a record with pass rate, shift name, line description
 * and a JSON summary that includes per-defect counts from CountDefects. Program.CronBreaking is
 * checked between steps so the job can stop early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Apewer;
using Apewer.Source;
using One.GalvevexSCADA.LorriVex;
using One;

namespace One.MesReport.Cron
{
    [Cron(60)]
    public class 质量不良分布
    {
        /// <summary>
        /// Maps a shift start time such as "08:00" to its shift description; filled in the
        /// constructor before Fetch reads it.
        /// </summary>
        private TextSet shifts;
        /// <summary>
        /// Maps a line id to its description; Fetch uses it for LineDesc and yields "" for unknown
        /// lines.
        /// </summary>
        private TextSet lines;

        public 质量不良分布()
        {
            using (var mesMain = OneProgram.GetSource("mes_main"))
            {
                // Lower bound for the backwards walk over shifts.
                var minDataime = MinDateTime(mesMain);

                // Fetch periods.
                var shift = Period.Shift();

                // Fetch configs.
                this.lines = new TextSet(mesMain.Dictionary("select line_id, descriptions from df_lines", x => x as string, x => x as string, false), true);
                // A failed query throws and ends the job before anything is written.
                using (var query = mesMain.Query("select shift_time, descriptions from df_shift_type"))
                {
                    if (!query.Success) throw new SqlException(query);
                    long rows = query.Rows;
                    shifts = new TextSet(false);
                    for (int i = 0; i < rows; i++)
                    {
                        var shiftTime = query.Text(i, 0);
                        var shiftType = query.Text(i, 1);
                        // Pads one-digit hours so keys match the two-digit start times built in
                        // Fetch: "8:00" has length 4 with ':' at index 1 and becomes "08:00",
                        // while "12:00" is unchanged.
                        if (shiftTime.Length == 4 && shiftTime[1] == ':') shiftTime = "0" + shiftTime; // 8:00 => 08:00
                        shifts[shiftTime] = shiftType;
                    }
                }

                using (var mesReport = OneSources.MesReport(true))
                {
                    // BulkCopy needs a SqlClient, so any other report source stops the job after
                    // logging.
                    var sqlserver = mesReport as SqlClient;
                    if (sqlserver == null)
                    {
                        Logger.Write(this, "MesReport 的数据源不是 SQL Server 数据库。");
                        return;
                    }

                    var allBegins = AllBegin(mesReport);
                    // The condition is tested before stepping back, so the current shift is never
                    // processed and the walk ends after the first shift that begins before
                    // minDataime.
                    while (shift.BeginDateTime >= minDataime)
                    {
                        shift = shift.Previous();
                        // Shifts whose begin stamp is already stored are skipped without querying.
                        if (allBegins.Contains(shift.BeginStamp)) continue;

                        var items = new List<BadStatistics>();
                        // Returning here drops anything gathered for this shift; nothing has been
                        // deleted or written for it yet.
                        if (Program.CronBreaking) return;
                        items.AddRange(FetchProcess(mesMain, shift, "N60", "全检"));
                        if (Program.CronBreaking) return;
                        items.AddRange(FetchProcess(mesMain, shift, "N40", "层压后检验"));
                        if (Program.CronBreaking) return;
                        items.AddRange(FetchEL(mesMain, shift, "QEL", "前EL"));
                        if (Program.CronBreaking) return;
                        items.AddRange(FetchEL(mesMain, shift, "HEL", "后EL"));
                        if (Program.CronBreaking) return;

                        // Rows with no defects are dropped; a shift left empty writes nothing and
                        // has no stored stamp, so later runs query it again.
                        items = items.Where(bs => bs.QcTotal > 0).ToList();
                        if (items.Count >= 1)
                        {
                            Logger.Write(this, string.Format("Fetched {0} records", items.Count), shift.BeginLucid);
                            // The shift's old rows are removed first so a rerun replaces them
                            // rather than duplicating them.
                            mesReport.Execute(string.Format("delete bad_statistics where _begin = {0}", shift.BeginStamp));
                            try
                            {
                                using (var dataTable = items.DataTable())
                                {
                                    sqlserver.BulkCopy(dataTable);
                                }
                            }
                            catch
                            {
                                // Row-by-row fallback for a failed bulk copy; the first failed
                                // insert throws, leaving the earlier inserts in place.
                                foreach (var bs in items)
                                {
                                    var reason = mesReport.Insert(bs);
                                    if (reason.NotEmpty()) throw new SqlException(reason);
                                }
                            }
                            Logger.Write(this, string.Format("Saved {0} records", items.Count), shift.BeginLucid);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取向前追溯的最小时间。
        /// </summary>
        private DateTime MinDateTime(IDbClient mesMain)
        {
            var dates = new List<DateTime?>();
            // Earliest defect and earliest station visit; either may be null and is filtered
            // below.
            using (var query = mesMain.Query("select min(create_date) from defects")) dates.Add(query.DateTime(0, 0));
            using (var query = mesMain.Query("select min(wks_visit_date) from trace_workstation_visit")) dates.Add(query.DateTime(0, 0));
            var minDataime = DateTime.Now;
            // Only dates in 2010 or later count, and the earliest of them wins; if none qualifies
            // the result is the current time.
            foreach (var dt in dates) if (dt != null && dt.HasValue) if (dt.Value.Year >= 2010) if (dt.Value < minDataime) minDataime = dt.Value;
            return minDataime;
        }

        /// <summary>
        /// 获取已经处理过的 Begin。
        /// </summary>
        private List<long> AllBegin(IDbClient mesMain)
        {
            // Distinct begin stamps already stored, converted to long.
            var array = mesMain.Column("select distinct _begin from bad_statistics", true).Distinct().Select(x => x.Int64()).ToArray();
            // Lists with fewer than two stamps are returned unchanged.
            if (array.Length < 2) return array.ToList();
            // After an ascending sort the oldest stamp is removed, so that shift is not skipped
            // and is rebuilt on every run: [300, 100, 200] sorts to [100, 200, 300] and returns
            // [200, 300].
            array.Sort((a, b) => a.CompareTo(b));
            var shrink = new long[array.Length - 1];
            Array.Copy(array, 1, shrink, 0, array.Length - 1);
            return shrink.ToList();
        }

        /// <summary>
        /// 获取检验站的不良统计。
        /// </summary>
        private BadStatistics[] FetchProcess(IDbClient main, Period period, string processCode, string processType)
        {
            // MES V2 的写法：
            var front = period.BeginDateTime.Lucid();
            // qc_total counts distinct defective serials per work order and line in [front, end);
            // visit_total counts station visits; the right join keeps groups that have visits.
            var end = period.EndDateTime.Lucid();
            var sql = @"
select z.product_code, z.sale_order, x.line_id, x.qc_total, y.visit_total
from (
    select x.workorder, x.line_id, count(*) as qc_total
    from (
        select
            distinct a.workorder, w.line_id, d.serial_nbr
        from defects d
        left join config_workstation w on w.wks_id = d.wks_id
        left join assembly_status a on a.serial_nbr = d.serial_nbr
        where w.process_code = '" + processCode + @"'
            and d.create_date >= '" + front + @"'
            and d.create_date < '" + end + @"'
    ) x
    group by x.workorder, x.line_id
) x
right join (
    select x.workorder, x.line_id, count(*) as visit_total
    from (
        select a.workorder, w.line_id, v.serial_nbr
        from trace_workstation_visit v
        left join assembly_status a on v.serial_nbr = a.serial_nbr
        left join config_workstation w on w.wks_id = v.wks_id
        where w.process_code = '" + processCode + @"'
            and v.wks_visit_date >= '" + front + @"'
            and v.wks_visit_date <= '" + end + @"'
    ) x
    group by x.workorder, x.line_id
) y on x.workorder = y.workorder and x.line_id = y.line_id
left join wo_mfg z on x.workorder = z.workorder
";
            return Fetch(sql, main, period, processCode, processType);
        }

        /// <summary>
        /// 获取 EL 的不良统计。
        /// </summary>
        private BadStatistics[] FetchEL(IDbClient main, Period period, string processCode, string processType)
        {
            var front = period.BeginDateTime.Lucid();
            var end = period.EndDateTime.Lucid();
            // Unlike FetchProcess, visits come from the el table in mes_level2_iface, counted as
            // distinct serials and only for serials with a work order.
            var sql = @"
select z.product_code, z.sale_order, x.line_id, x.qc_total, y.visit_total
from (
    select x.workorder, x.line_id, count(*) as qc_total
    from (
        select
            distinct a.workorder, w.line_id, d.serial_nbr
        from defects d
        left join config_workstation w on w.wks_id = d.wks_id
        left join assembly_status a on a.serial_nbr = d.serial_nbr
        where w.process_code = '" + processCode + @"'
        and d.create_date >= '" + front + @"'
        and d.create_date < '" + end + @"'
    ) x
    group by x.workorder, x.line_id
) x
right join (
    select x.workorder, x.line_id, count(*) as visit_total
    from (
        select
            distinct a.workorder, w.line_id, el.serial_nbr
        from mes_level2_iface.dbo.el el
        left join assembly_status a on el.serial_nbr = a.serial_nbr
        left join config_workstation w on w.wks_id = el.wks_id
        where a.workorder is not null
        and w.process_code = '" + processCode + @"'
        and el.wks_visit_date >= '" + front + @"'
        and el.wks_visit_date < '" + end + @"'
    ) x
    group by x.workorder, x.line_id
) y on x.workorder = y.workorder and x.line_id = y.line_id
left join wo_mfg z on x.workorder = z.workorder
";
            return Fetch(sql, main, period, processCode, processType);
        }

        /// <summary>
        /// 获取降档的不良统计。
        /// </summary>
        private BadStatistics[] FetchDegrade(IDbClient main, Period period)
        {
            var front = period.BeginDateTime.Lucid();
            var end = period.EndDateTime.Lucid();
            // qc_total counts N60 quality visits whose serial_status is 'RL'; the results are
            // labelled with process type 降档.
            var sql = @"
select z.product_code, z.sale_order, x.line_id, x.qc_total, y.visit_total
from (
    select x.workorder, x.line_id, count(*) as qc_total
    from (
        select
            distinct a.workorder, w.line_id, qc.serial_nbr
        from qc_visit qc
        left join config_workstation w on w.wks_id = qc.wks_id
        left join assembly_status a on a.serial_nbr = qc.serial_nbr
        where qc.serial_status = 'RL'
            and w.process_code = 'N60'
            and qc.create_date >= '" + front + @"'
            and qc.create_date < '" + end + @"'
    ) x
    group by x.workorder, x.line_id
) x
right join (
    select x.workorder, x.line_id, count(*) as visit_total
    from (
        select a.workorder, w.line_id, v.serial_nbr
        from trace_workstation_visit v
        left join assembly_status a on v.serial_nbr = a.serial_nbr
        left join config_workstation w on w.wks_id = v.wks_id
        where w.process_code = 'N60'
            and v.wks_visit_date >= '" + front + @"'
            and v.wks_visit_date < '" + end + @"'
    ) x
    group by x.workorder, x.line_id
) y on x.workorder = y.workorder and x.line_id = y.line_id
left join wo_mfg z on x.workorder = z.workorder
";
            return Fetch(sql, main, period, "N60", "降档");
        }

        /// <summary>
        /// 执行 SQL 语句并将其结果解析为 BadStatistics[]。
        /// </summary>
        private BadStatistics[] Fetch(string sql, IDbClient main, Period period, string processCode, string processType)
        {
            using (var query = main.Query(sql))
            {
                // A failed query throws SqlException, which ends the whole job.
                if (!query.Success) throw new SqlException(query);
                var array = query.Fill<BadStatistics>();
                // Rows without a sale order are dropped, including groups whose work order has no
                // wo_mfg match.
                array = array.Where(bs => bs.SaleOrder.NotEmpty()).ToArray();

                foreach (var item in array)
                {
                    // An empty result on break adds nothing, and the constructor's next
                    // CronBreaking check then returns.
                    if (Program.CronBreaking) return new BadStatistics[0];

                    // 计算良率 10.2%
                    double rate = 0;
                    // Pass rate is 1 − qc/visit; e.g. 12 defective out of 120 visits gives 0.9,
                    // shown in the JSON as "90%"; zero visits leaves the rate at 0.
                    if (item.VisitTotal > 0) rate = 1 - (Convert.ToDouble(item.QcTotal) / Convert.ToDouble(item.VisitTotal));
                    rate = Math.Round(rate, 6);

                    // 计算班次 08:00
                    string shiftBegin = period.BeginDateTime.Lucid(false, true, false, false);
                    // A begin time with no configured shift yields an empty shift name.
                    string shiftName = shifts[shiftBegin] ?? "";

                    string lineDesc = lines[item.LineId] ?? "";

                    item.ProcessCode = processCode;
                    item.ProcessType = processType;
                    item.Begin = period.BeginStamp;
                    item.End = period.EndStamp;
                    item.ShiftType = shiftName;
                    item.LineDesc = lineDesc;
                    item.PassRate = Convert.ToSingle(rate);

                    Json json = Json.NewObject();
                    json.SetProperty("StatisticDate", period.BeginDateTime.Lucid());
                    json.SetProperty("SaleOrder", item.SaleOrder ?? "");
                    json.SetProperty("ProcessCode", item.ProcessCode ?? "");
                    json.SetProperty("ProductCode", item.ProductCode ?? "");
                    json.SetProperty("ShiftType", shiftName);
                    json.SetProperty("LineDesc", lineDesc);
                    json.SetProperty("VisitTotal", item.VisitTotal);
                    json.SetProperty("QcTotal", item.QcTotal);
                    json.SetProperty("Rate", Math.Round(rate * 100, 2).ToString() + "%");
                    // CountDefects issues one extra query per record and adds each defect
                    // description as its own JSON property.
                    foreach (var pair in CountDefects(main, period, item)) json.SetProperty(pair.Key, pair.Value);

                    item.Json = json.ToString();
                }
                return array;
            }
        }

        /// <summary>
        /// 计算不同缺陷的数量。
        /// </summary>
        private Dictionary<string, long> CountDefects(IDbClient main, Period period, BadStatistics bs)
        {
            // Counts distinct defective serials per defect description for this record's process,
            // product, sale order and line within the period; each filter value goes through
            // Escape.
            var front = period.BeginDateTime.Lucid();
            var end = period.EndDateTime.Lucid();
            var sql = @" 
select
    t.defect_type_desc, count(distinct(d.serial_nbr)) as serials
from defects d
left join config_defect_type t on d.defect_type_id = t.defect_type_id
left join config_workstation w on w.wks_id = d.wks_id
left join assembly_status a on d.serial_nbr = a.serial_nbr
left join wo_mfg wo on a.workorder = wo.workorder
where d.create_date >= '" + front + @"' and d.create_date < '" + end + @"'
    and w.process_code = '" + Escape(bs.ProcessCode) + @"'
    and wo.product_code = '" + Escape(bs.ProductCode) + @"'
    and wo.sale_order = '" + Escape(bs.SaleOrder) + @"'
    and w.line_id = '" + Escape(bs.LineId) + @"'
    and t.defect_type_desc is not null
group by t.defect_type_desc
";
            var table = new ObjectSet<long>(false, false);
            using (var query = main.Query(sql))
            {
                for (int i = 0, rows = query.Rows; i < rows; i++)
                {
                    string key = query.Text(i, 0);
                    // Rows with an empty description are skipped; a repeated key keeps the last
                    // count read.
                    if (key.IsEmpty()) continue;
                    long value = query.Int64(i, 1);
                    table[key] = value;
                }
            }
            return table.Origin<long>();
        }

        /// <summary>
        /// 转义 SQL 字符串中的单引号。
        /// </summary>
        private static string Escape(string value)
        {
            // Doubles single quotes so a value stays inside its quoted literal, e.g. O'Neil
            // becomes O''Neil; null is returned as is and, once concatenated, yields an empty
            // literal ''.
            if (value == null) return null;
            return value.Replace("'", "''");
        }
    }
}
