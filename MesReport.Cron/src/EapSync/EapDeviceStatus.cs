/*
 * Copies new device state-change records from the EAP database into the MES report database's
 * device_status table, in batches of up to 500 rows. The constructor opens both sources and calls
 * Continue until a batch inserts no rows or Program.CronBreaking is set. Each Continue call reads
 * the highest _id already stored for store 'EAP' and uses it as its cursor. It loads a
 * StateCode-to-MesCode dictionary, reads the next EAP rows above the cursor, and maps them to
 * DeviceStatus. It then bulk-copies them, falling back to inserting rows one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;

namespace One.MesReport.Cron.EapSync {
    [Cron(60)]
    public class EapDeviceStatus {
        /// <summary>
        /// All the work runs in the constructor; if either source can't be opened, it returns
        /// without doing anything.
        /// </summary>
        public EapDeviceStatus() {
            using(var mes = OneSources.MesReport(false)) {
                if(mes == null) {
                    return;
                }
                using(var eap = OneSources.EAP(false)) {
                    if(eap == null) {
                        return;
                    }
                    var close = new EapDeviceStatusClose(eap, mes);
                    // Continue returns the number of rows inserted, so the loop stops after an
                    // empty batch, a failure (0), or a cron break request; otherwise it fetches
                    // the next 500 above the new cursor.
                    do {
                        if(Program.CronBreaking) {
                            return;
                        }
                    } while(this.Continue(eap, mes) >= 1);
                }
            }
        }

        /// <summary>
        /// Written to every row's Store; the cursor query in Continue hard-codes the same 'EAP'
        /// literal, so changing one without the other breaks the resume point.
        /// </summary>
        public const string Store = "EAP";

        /// <summary>
        /// Returns how many rows reached the report database in this batch. It returns 0 on any
        /// query failure, an empty dictionary, no new rows, or a break request.
        /// </summary>
        private int Continue(IDbClient eap, IDbClient report) {
            if(Program.CronBreaking) {
                return 0;
            }

            // Resume cursor: only EAP rows with an id above the largest stored _id are fetched.
            var maxIndex = report.Cell("select max(_id) from device_status where _store = 'EAP'", true).Int64();
            Logger.Write(this, $"MaxID = {maxIndex}");

            var dict = new Dictionary<long, long>();
            // Takes the newest DeviceStateDetail row (largest id) per StateCode, so each code maps
            // to one MesCode.
            var dictSql = @"
select
    x.StateCode, y.MesCode
from (
    select StateCode, max(id) as id
    from DeviceStateDetail
    group by StateCode
) x
left join DeviceStateDetail y on x.id = y.id
order by x.StateCode
";
            using(var query = eap.Query(dictSql)) {
                if(!query.Success) {
                    Logger.Write(this, "查询 EAP 状态字典失败。", query.Message);
                    return 0;
                }
                // Both columns are read as Int32 and widened into the long dictionary; a repeated
                // StateCode keeps the last value read.
                for(int i = 0; i < query.Rows; i++) {
                    var sc = query.Int32(i, 0);
                    var mescode = query.Int32(i, 1);
                    if(dict.ContainsKey(sc)) {
                        dict[sc] = mescode;
                    }
                    else {
                        dict.Add(sc, mescode);
                    }
                }
            }

            if(dict.Count < 1) {
                Logger.Write(this, "加载 EAP 状态字典失败：没有内容。");
                return 0;
            }

            // Devices without a code or typecode are excluded by the join filter. Ordering by id
            // keeps the batch contiguous above maxIndex, so the next cursor can't skip rows.
            var sql = $@"
select
    top {500}
    r.id, d.typecode, d.wks, r.devicecode, r.statestarttime, r.stateendtime, r.curstatecode
from devicestatechangerecord r
left join device d on r.devicecode = d.code
where d.code is not null and d.code <> ''
  and d.typecode is not null and d.typecode <> ''
  and r.id > {maxIndex}
order by r.id
";
            DeviceStatus[] array = null;
            if(Program.CronBreaking) {
                return 0;
            }
            using(var query = eap.Query(sql)) {
                if(!query.Success) {
                    Logger.Write(this, $"查询 EAP 失败，MaxID = {maxIndex}。", query.Message);
                    return 0;
                }

                if(Program.CronBreaking) {
                    return 0;
                }

                var rows = query.Rows;
                Logger.Write(this, $"查询 EAP 找到 {rows} 行新记录，MaxID = {maxIndex}。");
                if(rows < 1) {
                    return 0;
                }

                // All rows of one batch share the same Created/Updated stamp.
                var created = DateTime.Now.Stamp();
                var replace = new string[] { "空" };
                var items = new List<DeviceStatus>(rows);
                for(int i = 0; i < rows; i++) {
                    var wks = query.Text(i, "wks");
                    var code = query.Text(i, "devicecode");
                    var eqtype = query.Text(i, "typecode");
                    var id = query.Int64(i, "id");
                    var begin = query.DateTime(i, "statestarttime");
                    var end = query.DateTime(i, "stateendtime");

                    // Blank or "空" wks falls back to the device code; e.g. wks "空", devicecode
                    // "D01" gives Code "D01", while wks "W3" gives Code "W3".
                    var use_code = wks.IsEmpty() || wks.In(replace);
                    if(use_code) {
                        wks = code;
                    }
                    var item = new DeviceStatus();
                    item.Created = created;
                    item.Updated = created;
                    item.Id = id;
                    item.Factory = OneProgram.ProfileName;
                    item.Store = Store;
                    item.Eqtype = eqtype;
                    item.Code = use_code ? code : wks;
                    // A null start or end time leaves Begin or End unset instead of stamping it.
                    if(begin != null) {
                        item.Begin = begin.Stamp();
                    }
                    if(end != null) {
                        item.End = end.Stamp();
                    }
                    var sc = query.Int64(i, "curstatecode");
                    item.StatusCode = sc.ToString();

                    long status;
                    // StatusCode always keeps the raw EAP code; Status is set only when the code
                    // is in the dictionary, otherwise it stays unset.
                    if(dict.TryGetValue(sc, out status)) {
                        item.Status = status.ToString();
                    }

                    var mescode = query.Text(i, "mescode");
                    items.Add(item);
                }
                array = items.ToArray();
            }

            if(Program.CronBreaking) {
                return 0;
            }

            // Bulk copy is tried first; any exception switches to per-row inserts for the same
            // array.
            try {
                report.BulkCopy(array);
                Logger.Write(this, $"已批量插入 {array.Length} 行记录。");
                return array.Length;
            }
            catch(Exception ex) {
                Logger.Write(this, $"批量插入失败，尝试逐条插入。", ex.Message);
                var success = 0;
                for(int i = 0; i < array.Length; i++) {
                    if(Program.CronBreaking) {
                        break;
                    }
                    var item = array[i];
                    // Insert returns an error text; an empty result counts as success, anything
                    // else is logged with the row's position and Id.
                    var result = report.Insert(item, null, true);
                    if(result.IsEmpty()) {
                        success++;
                    }
                    else {
                        Logger.Write(this, $"插入第 {(i + 1)} / {array.Length} 行记录失败，ID = {item.Id}。", result);
                    }
                }
                Logger.Write(this, $"已逐条插入 {success} / {array.Length} 行记录。");
                // Returns only the successful count, so a batch where every insert failed returns
                // 0 and ends the constructor's loop.
                return success;
            }
        }
    }
}
