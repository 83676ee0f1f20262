/*
 * Fills device_status_hourly in the report database with per-device seconds spent in each of six
 * states for each clock hour, taken from the SCADA state log. Sync resumes at the hour of the
 * latest stored _begin. When nothing is stored it starts at the hour of the earliest log start
 * instead, then walks hour by hour up to now. For each hour, Fetch clips log intervals to the
 * window and sums them per equipment and state. Save then updates rows already stored for that
 * store and hour and inserts the rest. Every record written in one run carries the same batch
 * stamp.
 */
using One.GalvevexSCADA;
using Apewer;
using Apewer.Source;
using One.MesReport.Device;
using System;
using System.Collections.Generic;
using One;

namespace One.MesReport.Cron.NormetoSync
{
    [Cron(60)]
    public class 每小时设备状态
    {
        const string Store = "GalvevexSCADA";
        const string Factory = "";
        const string Area = "";

        /// <summary>
        /// Under Cron(60) the work runs in this constructor. If either source cannot be opened,
        /// nothing is done.
        /// </summary>
        public 每小时设备状态()
        {
            using (var normeto = OneSources.GalvevexScada())
            {
                if (normeto == null) return;
                using (var report = OneSources.MesReport())
                {
                    if (report == null) return;
                    Sync(normeto, report);
                }
            }
        }

        public void Sync(IDbClient normeto, IDbClient report)
        {
            // 抓取截止时间。
            var moment = DateTime.Now;

            // 生成批次。
            var batch = moment.Stamp();

            // 起始时刻。
            var begin = default(DateTime);

            // 找到报告库的最新记录时刻。
            var reportat = this.MaxBegin(report);
            // The latest stored hour is fetched again and overwritten, because its previous run
            // may have covered only part of it. A value of 0 or less counts as no stored rows.
            if (reportat > 0)
            {
                begin = One.OneExtensions.AlignHour(reportat.DateTime());
            }
            // 从未有记录，则从对接库读取。
            else
            {
                var earliest = this.Earliest(normeto);
                if (earliest == null)
                {
                    Logger.Write(nameof(每小时设备状态), nameof(Sync), "NORMETO 无数据。");
                    return;
                }
                begin = One.OneExtensions.AlignHour(earliest.Value);
            }

            // The last window starts before now and ends after it, so it is partial. For example,
            // at 10:25 the loop ends with 10:00–11:00, whose open log entries are counted up to
            // the current time.
            while (begin < moment)
            {
                Logger.Write(nameof(每小时设备状态), nameof(Sync), $"Begin = {begin.Lucid(true, true, true, true)}");

                var end = begin.AddHours(1);
                var records = Fetch(normeto, begin, end, batch);
                if (records.NotEmpty())
                {
                    Save(report, begin, records);
                    Logger.Write(nameof(每小时设备状态), nameof(Sync), $"已保存 {records.Length} 行记录。");
                }

                begin = end;
            }

            Logger.Write(nameof(每小时设备状态), nameof(Sync), $"同步完毕。");
        }
        
        private long MaxBegin(IDbClient report)
        {
            var sql = "select max(_begin) from device_status_hourly";
            return One.OneExtensions.Cell(report, sql).Int64();
        }

        private Class<DateTime> Earliest(IDbClient normeto)
        {
            var count = One.OneExtensions.Cell(normeto, "select count(*) from scada2_equipmentstatelog").Int64();
            // An empty log returns null, so Sync logs and stops instead of reading min(starttime).
            if (count < 1) return null;

            using (var query = normeto.Query("select min(starttime) from scada2_equipmentstatelog"))
            {
                if (!query.Success) throw new SqlException(query);
                return query.DateTime();
            }
        }

        private DeviceStatusHourly[] Fetch(IDbClient normeto, DateTime begin, DateTime end, long batch)
        {
            // now is clamped into [begin, end] and serves as the end time of log entries that have
            // no endtime yet. For past hours it equals end.
            var now = DateTime.Now;
            if (now > end) now = end;
            if (now < begin) now = begin;

            var b = begin.Lucid();
            var e = end.Lucid();
            var n = now.Lucid();

            // Log entries overlapping the window are clipped to it. For example, an entry from
            // 09:50 to 10:20 adds 1200 seconds to the 10:00–11:00 hour. Seconds are summed per
            // equipment and statetype (statetype comes from fmm_equipmentstate), pivoted into
            // status0 to status5, then joined to the equipment code, name and type code.
            var sql = $@"
select
    t.code as [type], e.code, e.[name], q.*
from (
    select
        q.equipmentid, 
        sum(q.status0) as status0, sum(q.status1) as status1, sum(q.status2) as status2,
        sum(q.status3) as status3, sum(q.status4) as status4, sum(q.status5) as status5
    from (
        select
            q.equipmentid,
            case when q.statetype = 0 then q.seconds end status0,
            case when q.statetype = 1 then q.seconds end status1,
            case when q.statetype = 2 then q.seconds end status2,
            case when q.statetype = 3 then q.seconds end status3,
            case when q.statetype = 4 then q.seconds end status4,
            case when q.statetype = 5 then q.seconds end status5
        from (
            select
                q.equipmentid, q.statetype, sum(datediff(second, q.starttime, q.endtime)) as seconds
            from (
                select
                    q.equipmentid, s.statetype, 
                    case when starttime < '{b}' then '{b}' else starttime end starttime,
                    case when endtime > '{e}' then '{e}' else endtime end endtime
                from (
                    select equipmentid, fromequipmentstateid, starttime, isnull(endtime, '{n}') as endtime
                    from scada2_equipmentstatelog
                    where starttime < '{e}' and ( endtime > '{b}' or endtime is null )
                ) q
                left join fmm_equipmentstate s on q.fromequipmentstateid = s.id
            ) q
            group by q.equipmentid, q.statetype
        ) q
    ) q
    group by q.EquipmentId
) q
left join fmm_equipment e on q.equipmentid = e.id
left join fmm_equipmenttype t on e.equipmenttypeid = t.id
";
            using (var query = normeto.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                var rows = query.Rows;
                // An hour with no overlapping entries gives an empty array, and Sync then skips
                // Save for that hour.
                if (rows < 1) return new DeviceStatusHourly[0];

                var b13 = begin.Stamp();
                var bl = begin.Lucid(true, true, true, true);

                var e13 = end.Stamp();

                var recs = new List<DeviceStatusHourly>();
                for (var r = 0; r < rows; r++)
                {
                    var rec = new DeviceStatusHourly();
                    rec.Begin = b13;
                    rec.End = e13;
                    rec.Lucid = bl;
                    rec.Batch = batch;
                    rec.Store = Store;
                    rec.Code = query.Text(r, "code");
                    rec.Type = query.Text(r, "type");

                    rec.Status0 = query.Double(r, "status0");
                    rec.Status1 = query.Double(r, "status1");
                    rec.Status2 = query.Double(r, "status2");
                    rec.Status3 = query.Double(r, "status3");
                    rec.Status4 = query.Double(r, "status4");
                    rec.Status5 = query.Double(r, "status5");

                    // Running is status1 and Fault is status3, while Total sums all six states.
                    rec.Running = rec.Status1;
                    rec.Fault = rec.Status3;
                    rec.Total = rec.Status0 + rec.Status1 + rec.Status2 + rec.Status3 + rec.Status4 + rec.Status5;

                    recs.Add(rec);
                }
                return recs.ToArray();
            }
        }

        /// <summary>插入或更新数据。</summary>
        /// <returns>插入1，更新2。</returns>
        private Tuple<int, int> Save(IDbClient report, DateTime begin, DeviceStatusHourly[] records)
        {
            if (records == null || records.Length < 1) return Tuple.Create(0, 0);

            // Existing rows are looked up by Store and the hour's stamp, then matched on Type and
            // Code. A match reuses its Key so the record becomes an update.
            var b13 = begin.Stamp();
            var set = $"select * from device_status_hourly where store = '{Store}' and _begin = {b13}";
            var recs = report.Query<DeviceStatusHourly>(set);

            var inserts = new List<DeviceStatusHourly>();
            var updates = new List<DeviceStatusHourly>();
            foreach (var rec in records)
            {
                var r = recs.Find(x => x.Type == rec.Type && x.Code == rec.Code);
                if (r)
                {
                    rec.Key = r.Key;
                    updates.Add(rec);
                    continue;
                }
                inserts.Add(rec);
            }

            // Any write error throws. That stops the remaining writes for this hour and also ends
            // the Sync loop.
            foreach (var insert in inserts)
            {
                var add = report.Insert(insert);
                if (add.NotEmpty()) throw new One.SqlException(add);
            }

            foreach (var update in updates)
            {
                var act = report.Update(update);
                if (act.NotEmpty()) throw new One.SqlException(act);
            }

            return Tuple.Create(inserts.Count, updates.Count);
        }
    }
}
