/*
 * Builds per-shift OEE records for the stringer machines from the SCADA table
 * Scada2_ATWStringer_Data and writes them to the report database. The constructor runs under
 * Cron(60). It opens both sources and hands them to OeeSync, which works out the current shift and
 * then calls OeeRead and OeeSave. OeeRead takes each machine's latest sample with a non-zero
 * status in the shift. It adds per-status sample counts and durations, applies the welding configs
 * and computes the OEE ratios. OeeSave updates rows already stored for the same shift begin and
 * inserts the rest.
 */
using Apewer;
using Apewer.Source;
using One;
using One.GalvevexSCADA;
using One.MesReport.Device;
using System;
using System.Collections.Generic;

namespace One.MesReport.Cron.NormetoSync
{
    [Cron(60)]
    public class 奥特维串焊机
    {
        public 奥特维串焊机()
        {
            // The nested using blocks dispose both sources. If either source cannot be opened, the
            // run ends quietly with nothing written.
            using (var report = OneSources.MesReport())
            {
                if (report == null) return;
                using (var normeto = OneSources.GalvevexScada())
                {
                    if (normeto == null) return;
                    OeeSync(normeto, report);
                }
            }
        }

        private void OeeSync(IDbClient normeto, IDbClient report)
        {
            var sql = normeto as SqlClient;
            if (sql == null) return;
            // Only a SqlClient source that has the stringer table is synced. Any other client, or
            // a missing table, skips the run.
            if (!sql.TableNames().Contains("Scada2_ATWStringer_Data")) return;

            // The shift comes from the current time, so each run rewrites the records of the shift
            // in progress.
            var shift = OeeShift.Parse(DateTime.Now);
            var data = OeeRead(shift, normeto);
            if (data.NotEmpty())
            {
                OeeSave(shift, report, data);
            }
        }

        private OeeWeldingMachine[] OeeRead(OeeShift shift, IDbClient normeto)
        {
            if (shift == null) throw new ArgumentNullException("shift");
            if (normeto == null) throw new ArgumentNullException("normeto");

            var array = new List<OeeWeldingMachine>();

            // For each EquipmentCode, this picks the row with the highest id among samples with
            // status above 0 inside [BeginDT, EndDT). It joins that row back to the full row, and
            // to FMM_Equipment for the name. A machine with only status-0 samples in the shift
            // gets no record.
            var sql = $@"
select y.*, z.Name as EquipmentName
from (
    select EquipmentCode, max(id) as id
    from Scada2_ATWStringer_Data
    where status > 0 and ReadTime >= '{shift.BeginDT.Sql()}' and ReadTime < '{shift.EndDT.Sql()}'
    group by EquipmentCode
) x
left join Scada2_ATWStringer_Data y on x.id = y.id
left join FMM_Equipment z on y.EquipmentCode = z.Code
";
            using (var query = normeto.Query(sql))
            {
                if (!query.Success) throw new SqlException(query, sql);

                var rows = query.Fill<Scada2_ATWStringer_Data>();
                foreach (var row in rows)
                {
                    var record = new OeeWeldingMachine();
                    record.Moment = shift.Moment.Stamp();
                    record.Year = shift.Year;
                    record.Month = shift.Month;
                    record.Day = shift.Day;
                    record.Shift = shift.Name;
                    record.ShiftBegin = shift.Begin;
                    record.ShiftEnd = shift.End;

                    record.Code = row.EquipmentCode;
                    record.Name = row.EquipmentName;
                    record.Status = row.Status.ToString();
                    record.StripOK = row.OKString.Int64();
                    record.StripNG = row.NGString.Int64();
                    // StripTotal is OK plus NG, e.g. 980 + 20 = 1000, and it is the denominator
                    // for GoodRate below.
                    record.StripTotal = record.StripOK + record.StripNG;

                    record.EquipmentCode = row.EquipmentCode;
                    record.Readtime = row.ReadTime;
                    record.ReadtimeStamp = row.ReadTime.Stamp();
                    record.RawStatus = row.Status.ToString();

                    array.Add(record);
                }
            }

            // 统计。

            sql = $@"
select
    x.EquipmentCode,
    sum(x.Status0) as Status0,
    sum(x.Status1) as Status1,
    sum(x.Status2) as Status2,
    sum(x.Status3) as Status3,
    sum(x.Status4) as Status4,
    sum(x.Status5) as Status5
from (
    select
        EquipmentCode, 
        case when Status = 0 then 1 else 0 end Status0,
        case when Status = 1 then 1 else 0 end Status1,
        case when Status = 2 then 1 else 0 end Status2,
        case when Status = 3 then 1 else 0 end Status3,
        case when Status = 4 then 1 else 0 end Status4,
        case when Status = 5 then 1 else 0 end Status5
    from Scada2_ATWStringer_Data
    where ReadTime >= '{shift.BeginDT.Sql()}' and ReadTime < '{shift.EndDT.Sql()}'
) x
group by x.EquipmentCode
";
            // This second query counts samples per status for every row in the window, status 0
            // included, giving one result row per EquipmentCode.
            using (var query = normeto.Query(sql))
            {
                if (!query.Success) throw new SqlException(query, sql);
                var rows = query.Rows;
                for (var i = 0; i < rows; i++)
                {
                    var code = query.Text(i, "EquipmentCode");
                    var status0 = query.Int64(i, "Status0");
                    var status1 = query.Int64(i, "Status1");
                    var status2 = query.Int64(i, "Status2");
                    var status3 = query.Int64(i, "Status3");
                    var status4 = query.Int64(i, "Status4");
                    var status5 = query.Int64(i, "Status5");

                    // 找到对应的记录。
                    var record = array.Find(x => x.Code == code);
                    // Counts for a code that got no record from the first query are dropped.
                    if (record == null) continue;

                    record.Status0 = status0;
                    record.Status1 = status1;
                    record.Status2 = status2;
                    record.Status3 = status3;
                    record.Status4 = status4;
                    record.Status5 = status5;

                    // 状态采集间隔为 10 秒，乘以得到时间量。
                    var multi = 10L;
                    // Running, Maintenance, Fault and Idling take statuses 1, 2, 3 and 5. Statuses
                    // 0 and 4 only show up in Duration. Example: 300 status-1 samples give Running
                    // 3000 seconds.
                    record.Running = status1 * multi;
                    record.Maintenance = status2 * multi;
                    record.Fault = status3 * multi;
                    record.Idling = status5 * multi;
                    record.Duration = (status0 + status1 + status2 + status3 + status4 + status5) * multi;
                }

            }

            // 基础配置。
            var configs = OeeWelding.ListOeeWeldingConfig();

            // SetProperties gets a new array holding the same record objects, so any changes it
            // makes to them are visible through array in the loop below.
            OeeWelding.SetProperties(array.ToArray(), configs);

            foreach (var config in array)
            {
                // TimeActivation is (S1+S3)/(S1+S3+S5). With 300, 60 and 40 samples it is 360/400
                // = 0.9, and with no samples in those statuses it is 0.
                var upTime = Convert.ToDouble(config.Status1 + config.Status3 + config.Status5);
                var upGFS = Convert.ToDouble(config.Status1 + config.Status3);
                config.TimeActivation = upTime > 0 ? upGFS / upTime : 0.0;
                // PerfActivation is StripTotal/StripCapacity, or 0 when the capacity is below 1.
                // GoodRate is StripOK/StripTotal, or 0 with no strips. Oee multiplies the three,
                // e.g. 0.9 × 0.8 × 0.98 ≈ 0.706.
                config.PerfActivation = config.StripCapacity < 1 ? 0.0 : (Convert.ToDouble(config.StripTotal) / Convert.ToDouble(config.StripCapacity));
                config.GoodRate = config.StripTotal > 0 ? Convert.ToDouble(config.StripOK) / Convert.ToDouble(config.StripTotal) : 0.0;
                config.Oee = config.GoodRate * config.TimeActivation * config.PerfActivation;
            }

            return array.ToArray();
        }

        private int OeeSave(OeeShift shift, IDbClient report, OeeWeldingMachine[] records)
        {
            if (shift == null) throw new ArgumentNullException("shift");
            if (report == null) throw new ArgumentNullException("report");
            if (records == null) throw new ArgumentNullException("records");

            // An empty array returns 0 before the report database is queried.
            if (records.IsEmpty()) return 0;

            // 查询上次该时刻的记录，取 Key 用于更新或插入的判断。
            var cmd = $"select distinct _code, _key from oee_welding_machine where _shift_begin = {shift.Begin}";
            var recs = default(Dictionary<string, string>);
            using (var query = report.Query(cmd))
            {
                if (!query.Success) throw new SqlException(query, cmd);

                var set = new TextSet(false);
                for (var i = 0; i < query.Rows; i++)
                {
                    var code = query.Text(i, "_code");
                    var key= query.Text(i, "_key");
                    if (!code.IsEmpty() && !key.IsEmpty()) set[code] = key;
                }
                recs = set.Origin();
            }

            // 分为“插入”和“更新”两组。
            var inserts = new List<OeeWeldingMachine>();
            var updates = new List<OeeWeldingMachine>();
            foreach (var record in records)
            {
                var key = default(string);
                // A code that already has a key for this shift begin is updated under that key.
                // Every other record is inserted as a new row.
                if (recs.TryGetValue(record.Code, out key))
                {
                    record.Key = key;
                    updates.Add(record);
                    continue;
                }
                inserts.Add(record);
            }

            var count = 0;

            // Failed writes are logged and skipped rather than thrown, so the returned count is
            // the number of updates and inserts that reported no error.
            foreach (var record in updates)
            {
                var result = report.Update(record);
                if (result.IsEmpty()) count += 1; // 使用报告库异常来判断。
                else Logger.Write(this, "更新 OEE 记录失败。", record.Code, result);
            }

            foreach (var record in inserts)
            {
                var result = report.Insert(record);
                if (result.IsEmpty()) count += 1; // 使用报告库异常来判断。
                else Logger.Write(this, "新增 OEE 记录失败。", record.Code, result);
            }

            Logger.Write(this, $"已保存 {count} 行 OEE 记录。");
            return count;
        }
    }
}
