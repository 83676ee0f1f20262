/*
 * Copies equipment state log rows from the SCADA database into the report's device_status table,
 * tagging each row with the Store value. The constructor opens the SCADA client, then the report
 * client, and hands both to Sync. Sync first closes open rows: report rows with _end = 0 are read
 * again from SCADA by id, and any that now have an end time get their End updated. It then pages
 * forward from the highest stored _id in batches of up to 1000, converting each row with Convert
 * and bulk-copying the batch. Program.CronBreaking is checked between steps so that a run can stop
 * part way through.
 */
using System;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesReport;

namespace One.MesReport.Cron.Device
{
    [Cron(60)]
   public sealed class ScadaStatus
    {
        /// <summary>
        /// Written on every converted row and used as the filter in both MaxID and Underway, so
        /// device_status rows that carry another _store value are never read or closed here.
        /// </summary>
        private const string Store = "GalvevexSCADA";
        /// <summary>
        /// Factory and Area are written as empty strings on each row.
        /// </summary>
        private const string Factory = "";
        private const string Area = "";
        public ScadaStatus()
        {
            // A null SCADA client ends the run before the report client is opened.
            IDbClient scada = OneSources.GalvevexScada(false);
            if (scada == null)
            {
                return;
            }
            using (scada)
            {
                IDbClient report = OneSources.MesReport(true);
                using (report)
                {
                    Sync(scada, report);
                }
            }
        }

        private void Sync(IDbClient scada, IDbClient report)
        {
            if (Program.CronBreaking) return;

            var underway = Underway(report);
            if (underway.NotEmpty())
            {
                // 先同步未闭合的记录
                if (Program.CronBreaking) return;
                // Only positive ids are sent to SCADA; if none are left, the whole closing step is
                // skipped.
                var ids = underway.Select(x => x.Id).ToArray().FindAll(x => x > 0);
                if (ids.NotEmpty())
                {
                    Logger.Write("ScadaStatus", $"找到 {ids.Length} 项未闭合的记录。");
                    var records = Fetch(scada, ids);
                    int fixes = 0;
                    foreach (var log in records)
                    {
                        if (Program.CronBreaking) return;
                        var temp = Convert(log);
                        // A row whose End converts to 0 stays open in the report, so a later run
                        // asks SCADA for it again.
                        if (temp.End == 0)
                        {
                            continue;
                        }
                        // The SCADA row is matched back to the stored report row by Id.
                        var record = underway.Find(x => x.Id == temp.Id);
                        if (record)
                        {
                            // Only End is changed; every other stored field, including Updated,
                            // keeps its value.
                            record.End = temp.End;
                            var error = report.Update(record);
                            if (error.IsEmpty())
                            {
                                fixes++;
                            }
                            else
                            {
                                Logger.Write("ScadaStatus", "闭合失败。", $"id = {temp.Id}", error);
                            }
                        }
                    }
                    Logger.Write("ScadaStatus", $"已闭合 {fixes} 项。");
                }
            }

            if (Program.CronBreaking) return;
            // The highest id stored for this Store is the cursor, and each fetch asks for SCADA
            // ids strictly greater than it.
            var previous = MaxID(report);
            while (true)
            {
                if (Program.CronBreaking) return;
                var _rows = Fetch(scada, previous);
                if (_rows.Length < 1)
                {
                    break;
                }
                if (Program.CronBreaking) return;
                Logger.Write("ScadaStatus", $"找到 {_rows.Length} 项新记录。", $"MaxID = {previous}");
                // Example: if previous is 5000 and SCADA returns ids 5001 through 6000 in id
                // order, the cursor moves to 6000 and the next fetch starts after it.
                var _array = _rows.Select(Convert).ToArray();

                try
                {
                    // A failed copy may come back as an error text rather than an exception.
                    var error = report.BulkCopy(_array);
                    if (error.NotEmpty()) throw new SqlException(error);

                    // The cursor advances only after a successful copy. When the copy fails, the
                    // run ends and the next run fetches the batch again from the highest stored id.
                    previous = _array.Last().Id;
                    Logger.Write("ScadaStatus", $"已批量插入 {_array.Length} 行记录。", $"MaxID = {previous}");  
                }
                catch (Exception ex)
                {
                    Logger.Write("ScadaStatus", $"批量插入 {_array.Length} 行记录失败。", ex.GetType().Name, ex.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// Selects at most limit rows with id above previousID, in ascending id order, which the
        /// cursor in Sync depends on. The left joins keep a log row even when its state, equipment
        /// or type lookup finds no match, leaving those columns null.
        /// </summary>
        private ScadaStatusLog[] Fetch(IDbClient scada, long previousID, long limit = 1000)
        {
            var sql = $@"
select
    top {limit}
    l.id as ID, l.StartTime, l.EndTime,
    s.statetype as Status, s.code as StatusCode, s.name as StatusName,
    e.code as EquipmentCode, e.name as EquipmentName,
    t.code as TypeCode, t.name as TypeName
from scada2_equipmentstatelog l
left join fmm_equipmentstate s on l.fromequipmentstateid = s.id
left join fmm_equipment e on l.equipmentid = e.id
left join fmm_equipmenttype t on e.equipmenttypeid = t.id
where l.id > {previousID}
order by l.id
";
            return scada.Query<ScadaStatusLog>(sql);
        }

        /// <summary>
        /// An empty id list returns an empty array without querying. Otherwise the ids form an IN
        /// list, e.g. [12, 15] becomes "in (12, 15)". Only rows whose EndTime has a value are
        /// returned.
        /// </summary>
        private ScadaStatusLog[] Fetch(IDbClient scada, long[] ids)
        {
            if (ids.IsEmpty())
            {
                return new ScadaStatusLog[] { };
            }
            var idsText = ids.Select(x => x.ToString()).ToArray().Join(", ");
            var sql = @"
select
    l.id as ID, l.StartTime, l.EndTime,
    s.statetype as Status, s.code as StatusCode, s.name as StatusName,
    e.code as EquipmentCode, e.name as EquipmentName,
    t.code as TypeCode, t.name as TypeName
from scada2_equipmentstatelog l
left join fmm_equipmentstate s on l.fromequipmentstateid = s.id
left join fmm_equipment e on l.equipmentid = e.id
left join fmm_equipmenttype t on e.equipmenttypeid = t.id
where l.id in (" + idsText + @")
order by l.id
";
            return scada.Query<ScadaStatusLog>(sql).FindAll(x => x.EndTime.HasValue);
        }

        private long MaxID(IDbClient report)
        {
            var sql = $"select max(_id) from device_status where _store = '{Store}'";
            return report.Cell(sql).Int64();
        }

        /// <summary>
        /// Returns this Store's rows with _flag = 1, _end = 0 and a positive _id, which are the
        /// rows Sync tries to close.
        /// </summary>
        private DeviceStatus[] Underway(IDbClient report) 
        {
            var sql = $"select * from device_status where _flag = 1 and _store = '{Store}' and _end = 0 and _id > 0";
            return report.Query<DeviceStatus>(sql);
        }

        /// <summary>
        /// Builds a report row whose Created and Updated share one stamp. A missing start or end
        /// time becomes 0. A "#left" or "#right" suffix is matched without regard to case and split
        /// off into Side. For example, "PRESS01#Left" (length 12) gives Code "PRESS01" and Side
        /// "left". A code without either suffix is kept whole and Side is not set.
        /// </summary>
        private DeviceStatus Convert(ScadaStatusLog log)
        {
            var temp = new DeviceStatus();
            temp.Created = temp.GenerateStamp();
            temp.Updated = temp.Created;
            temp.Store = Store;
            temp.Factory = Factory;
            temp.Area = Area;
            temp.Id = log.Id;
            temp.Begin = !log.StartTime.HasValue ? 0 : log.StartTime.Value.Stamp();
            temp.End = !log.EndTime.HasValue ? 0 : log.EndTime.Value.Stamp();
            temp.Previous = log.PreviousStatus.ToString();
            temp.Status = log.Status.ToString();
            temp.StatusCode = log.StatusCode;
            temp.StatusName = log.StatusName;
            temp.Eqtype = log.TypeCode;
            temp.Code = log.EquipmentCode;
            if (log.EquipmentCode.NotEmpty())
            {
                var length = log.EquipmentCode.Length;
                var lower = log.EquipmentCode.Lower() ?? "";
                if (lower.EndsWith("#left"))
                {
                    temp.Code = log.EquipmentCode.Substring(0, length - 5);
                    temp.Side = "left";
                }
                else if (lower.EndsWith("#right"))
                {
                    temp.Code = log.EquipmentCode.Substring(0, length - 6);
                    temp.Side = "right";
                }
            }
            return temp;
        }
    }

    /// <summary>
    /// Receives rows from both Fetch queries; its property names line up with the column aliases
    /// selected there.
    /// </summary>
    [Serializable]
    public sealed class ScadaStatusLog
    {
        public long Id { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public long PreviousStatus { get; set; }
        public long Status { get; set; }

        public string StatusCode { get; set; }
        public string StatusName { get; set; }

        public string EquipmentCode { get; set; }
        public string EquipmentName { get; set; }

        public string TypeCode { get; set; }
        public string TypeName { get; set; }
    }
}
