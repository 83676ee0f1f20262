/*
 * Builds per-device status duration reports for welders and laminators over a recent window ending
 * now, choosing the status mapping by the program's profile name. Read first totals statuses that
 * began inside the window, then adds each side's latest status that began before it, and finally
 * labels devices with workstation descriptions. Durations are kept per device side and also summed
 * per device code, with a callback sorting each status into running, fault or idle time. The
 * accessor is owned by the service and released by Dispose, even when the caller passed it in.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesMain;
using System;
using System.Collections.Generic;

namespace One.MesReport.Device {

    public class StatusService : IDisposable {

        public int NearSeconds { get; set; }

        /// <summary>
        /// The window defaults to one day, 86400 seconds; zero or negative values widen it to
        /// int.MaxValue seconds, reaching back about 68 years.
        /// </summary>
        public StatusService(OneAccessor mes_report = null, int nearSeconds = 24 * 60 * 60) {
            NearSeconds = nearSeconds > 0 ? nearSeconds : int.MaxValue;
            _profile = OneProgram.ProfileName;
            _dao = mes_report ?? new OneAccessor("mes_report");
        }

        public void Dispose() {
            RuntimeUtility.Dispose(_dao);
        }

        /// <summary>
        /// One report for a device type: Caption is the type name given to Read and Items holds one
        /// entry per device code.
        /// </summary>
        [Serializable]
        public sealed class Set {

            public string Caption { get; set; }

            public Item[] Items { get; set; }
        }

        /// <summary>
        /// One device code, with its sides, a Sum across them and per-status seconds totalled over
        /// all sides.
        /// </summary>
        [Serializable]
        public sealed class Item {

            public string Caption { get; set; }

            public string Code { get; set; }

            public string Desc { get; set; }

            public Side[] Sides { get; set; }

            public Side Sum { get; set; }

            public PerStatus[] PerStatus { get; set; }
        }

        /// <summary>
        /// Seconds spent in one status code, with Desc taken from the status map.
        /// </summary>
        [Serializable]
        public sealed class PerStatus {

            public string Status { get; set; }

            public string Desc { get; set; }

            public double Seconds { get; set; }
        }

        /// <summary>
        /// Durations for one side of a device; Total is set to the window length, while Running,
        /// Fault and Idle are filled only by the mapping callback.
        /// </summary>
        [Serializable]
        public sealed class Side {

            public string Caption { get; set; }

            public string Name { get; set; }

            public double Total { get; set; }

            public double Running { get; set; }

            public double Fault { get; set; }

            public double Idle { get; set; }

            public PerStatus[] PerStatus { get; set; }

            /// <summary>
            /// Start stamp of the first counted status, or the window start when the side first
            /// appears through a status that began before the window.
            /// </summary>
            internal long Begin { get; set; }

            /// <summary>
            /// Seconds per status code, seeded with every known code at zero and copied into
            /// PerStatus when the report is built.
            /// </summary>
            internal Dictionary<string, double> PerStatusDict = new Dictionary<string, double>();
        }

        private OneAccessor _dao;
        private string _profile;

        /// <summary>
        /// 焊接机
        /// </summary>
        /// <returns></returns>
        public Set 焊接机() {
            // The telratra and dalnorix profiles share one welder mapping; any other profile gets
            // null.
            switch (_profile) {
                case "telratra":
                case "dalnorix":
                    return 天津英利焊接机();
                default:
                    return null;
            }
        }

        /// <summary>
        /// 层压机
        /// </summary>
        /// <returns></returns>
        public Set 层压机() {
            // Each listed profile has its own laminator method; any other profile gets null.
            switch (_profile) {
                case "telratra":
                    return 天津英利层压机();
                case "tordedor":
                    return 衡水英利层压机();
                default:
                    return null;
            }
        }

        /// <summary>
        /// 天津英利焊接机
        /// </summary>
        /// <returns></returns>
        public Set 天津英利焊接机() {
            var statusDesc = new Dictionary<string, string> {
                { "0", "待料" },
                { "1", "运行" },
                { "2", "保养" },
                { "3", "故障" },
                { "4", "停机" },
            };
            // Status 1 counts as running, 3 as fault, and 0 and 2 as idle; any other code, such as
            // 4, returns false and adds nothing to those three totals, yet Read still records its
            // seconds per status because it ignores the return value.
            return Read("焊接机", "GalvevexSCADA", (side, status, seconds) => {
                switch (status) {
                    case "1":
                        side.Running += seconds;
                        break;
                    case "3":
                        side.Fault += seconds;
                        break;
                    case "0":
                    case "2":
                        side.Idle += seconds;
                        break;
                    default:
                        return false;
                }
                return true;
            }, statusDesc);
        }

        /// <summary>
        /// 天津英利层压机
        /// </summary>
        /// <returns></returns>
        public Set 天津英利层压机() {
            var statusDesc = new Dictionary<string, string> {
                { "0", "未知" },
                { "1", "运行" },
                { "2", "手动" },
                { "3", "故障" },
                { "4", "急停" },
                { "5", "空闲" },
            };
            // Status 1 counts as running, 3 as fault, and 0, 2, 4 and 5 as idle; other codes reach
            // only the per-status totals.
            return Read("层压机", "GalvevexLaminator", (side, status, seconds) => {
                switch (status) {
                    case "3": side.Fault += seconds; break;
                    case "1": side.Running += seconds; break;
                    case "0":
                    case "2":
                    case "4":
                    case "5": side.Idle += seconds; break;
                    default: return false;
                }
                return true;
            }, statusDesc);
        }

        /// <summary>
        /// 衡水英利层压机
        /// </summary>
        /// <returns></returns>
        public Set 衡水英利层压机() {
            var statusDesc = new Dictionary<string, string> {
                { "0", "未知" },
                { "1", "运行" },
                { "2", "手动" },
                { "3", "故障" },
                { "4", "急停" },
                { "5", "空闲" },
            };
            // Same store, status map and grouping as the other laminator method.
            return Read("层压机", "GalvevexLaminator", (side, status, seconds) => {
                switch (status) {
                    case "3": side.Fault += seconds; break;
                    case "1": side.Running += seconds; break;
                    case "0":
                    case "2":
                    case "4":
                    case "5": side.Idle += seconds; break;
                    default: return false;
                }
                return true;
            }, statusDesc);
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <returns></returns>
        private Set Read(string type, string store, Func<Side, string, double, bool> sideSetter, Dictionary<string, string> statusDesc) {
            // Stamps are handled as milliseconds, as the division by 1000.0 below shows; with the
            // default one-day window, begin lies 86,400,000 below end.
            var now = DateTime.Now;
            var begin = now.AddSeconds(-NearSeconds).Stamp();
            var end = now.Stamp();
            var byCode = new Dictionary<string, Dictionary<string, double>>();
            var bySide = new Dictionary<string, Dictionary<string, Side>>();
            // The query takes statuses that began at or after the window start and whose end is
            // below the window end, which also lets through rows whose end is 0; ordering by code,
            // side and start keeps each side's rows consecutive, which the open-status check
            // relies on.
            var fields = new[] { "_code", "_side", "_status", "_begin", "_end", "_eqtype" };
            // 最近发生的状态
            var SQL = $@"
select _code, _side, _status, _begin, _end, _eqtype
from device_status
where _flag = 1 and _store = '{store}' and _begin >= {begin} and _end < {end}
order by _code, _side, _begin";
            // A failed query is logged and yields null.
            using (var iv = _dao.Query(SQL)) {
                if (!iv.Success) {
                    Logger.Write(this, store, iv.Message);
                    return null;
                }
                var rows = iv.Rows;
                for (var r = 0; r < rows; r++) {
                    var code = iv.Text(r, fields[0]);                    // 设备编号
                    var side = iv.Text(r, fields[1]) ?? "";              // 工位
                    var status = iv.Text(r, fields[2]);                  // 状态
                    var statusBegin = iv.Int64(r, fields[3]);            // 状态发生时间
                    var statusEnd = iv.Int64(r, fields[4]);              // 状态结束时间（未知时为 0）
                    var eqtype = iv.Text(r, fields[5]);                  // 设备类型
                    // Rows lacking a status, code or start stamp are skipped; a missing side was
                    // turned into the empty string above so it still groups.
                    if (status.IsEmpty() || code.IsEmpty() || statusBegin == 0L) continue;
                    // An open status with no end only counts when it is the last row of its device
                    // and side; it is then closed at the window end.
                    if (statusEnd == 0L) {
                        if (r + 1 != rows && iv.Text(r + 1, fields[0]) == code && (iv.Text(r + 1, fields[1]) ?? "") == side) continue; // 可能存在多行没有 end 的，只处理最后一行。（数据库面有状态缓存，故可能存在多行同时没有 end）
                        // The open status is closed at the window end; for example a start 30
                        // minutes before now gives 1800 seconds.
                        statusEnd = end;
                    }
                    // Example: a start of 1,000,000 and an end of 1,090,000 give 90 seconds; a
                    // negative span is dropped.
                    var seconds = (statusEnd - statusBegin) / 1000.0;
                    if (seconds < 0) continue;
                    var isNew = false;
                    // Sides are keyed by device code, then side name, and created on first use.
                    if (!bySide.ContainsKey(code)) bySide.Add(code, new Dictionary<string, Side>());
                    if (!bySide[code].ContainsKey(side)) { bySide[code].Add(side, new Side()); isNew = true; }
                    var item = bySide[code][side];
                    // The callbacks shown only add to Running, Fault or Idle, so setting Total and
                    // Begin after this call does not disturb them.
                    sideSetter?.Invoke(item, status, seconds);
                    if (isNew) {
                        // Total is the whole window length, not the sum of counted seconds.
                        item.Total = NearSeconds;
                        item.Begin = statusBegin;
                    }
                    // Seeding every known code at zero makes each side list all statuses of the
                    // map, even ones never seen; unknown codes are appended by the next line.
                    if (item.PerStatusDict.Count < 1) {
                        foreach (var kv in statusDesc) item.PerStatusDict.Add(kv.Key, 0d);
                    }
                    if (!item.PerStatusDict.ContainsKey(status)) item.PerStatusDict.Add(status, 0);
                    item.PerStatusDict[status] += seconds;
                    // 汇总整机的状态
                    if (!byCode.ContainsKey(code)) {
                        // Device-wide totals add the seconds of every side, so two sides each
                        // spending 600 seconds in status 1 give the device 1200 seconds.
                        byCode.Add(code, new Dictionary<string, double>());
                        foreach (var a in statusDesc.Keys) byCode[code].Add(a, 0);
                    }
                    if (!byCode[code].ContainsKey(status)) byCode[code].Add(status, 0);
                    byCode[code][status] += seconds;
                }
            }
            // 处理没有状态发生时间的数据
            SQL = $@"
select b.*
from (
    select _code, _side, max(_begin) as maxbegin 
    from device_status where _flag = 1 and _store = '{store}' and _begin < '{begin}'
    group by _code, _side
) a
left join device_status b on b._flag = 1 and b._store = '{store}' 
    and b._code = a._code and b._side = a._side and b._begin = a.maxbegin
";
            // For each code and side this returns the row with the latest start before the window,
            // that is, the status the side was in when the window opened.
            var rs = _dao.Query<DeviceStatus>(SQL);
            if (rs.NotEmpty()) {
                foreach (var r in rs) {
                    var code = r.Code;
                    if (code.IsEmpty()) continue;
                    var status = r.Status;
                    if (status.IsEmpty()) continue;
                    // A carry-over status with no end is treated as lasting to the window end.
                    var statusEnd = r.End < 1 ? end : r.End;
                    // An open carry-over status is dropped when the side already has in-window
                    // rows, because those rows cover the time after it.
                    if (r.End < 1 && bySide.ContainsKey(code) && bySide[code].ContainsKey(r.Side ?? "")) continue;
                    // A status that ended at or before the window start contributes nothing;
                    // otherwise only the part after the window start counts, e.g. an end 600,000
                    // ms after it gives 600 seconds.
                    if (statusEnd <= begin) continue;
                    var seconds = (statusEnd - begin) / 1000.0;
                    if (seconds < 0) continue;
                    var side = r.Side ?? "";
                    var isNew = false;
                    if (!bySide.ContainsKey(code)) bySide.Add(code, new Dictionary<string, Side>());
                    if (!bySide[code].ContainsKey(side)) { bySide[code].Add(side, new Side()); isNew = true; }
                    var item = bySide[code][side];
                    // A side seen only here is credited with the whole window in that status,
                    // whatever its end; a side that already exists gets just the overlap and keeps
                    // its Begin.
                    if (isNew) {
                        seconds = NearSeconds;
                        item.Total = NearSeconds;
                        item.Begin = begin;
                    }
                    sideSetter?.Invoke(item, status, seconds);
                    if (item.PerStatusDict.Count < 1) {
                        foreach (var kv in statusDesc) item.PerStatusDict.Add(kv.Key, 0d);
                    }
                    if (!item.PerStatusDict.ContainsKey(status)) item.PerStatusDict.Add(status, 0);
                    item.PerStatusDict[status] += seconds;
                    // 汇总整机的状态
                    if (!byCode.ContainsKey(code)) {
                        byCode.Add(code, new Dictionary<string, double>());
                        foreach (var a in statusDesc.Keys) byCode[code].Add(a, 0);
                    }
                    if (!byCode[code].ContainsKey(status)) byCode[code].Add(status, 0);
                    byCode[code][status] += seconds;
                }
            }
            // 补工位描述
            using (var configs = new MesMain.Service()) {
                // Workstation records are keyed by wks_id and looked up by device code; a code
                // with no record gets an empty description and its own code as caption.
                var dictWks = configs.ConfigWorkstation(false).ToDictionary(x => x.wks_id);
                var outItems = new List<Item>(); // 输出
                foreach (var workstation in bySide) {
                    var workstationId = workstation.Key;
                    var workstationName = dictWks.ContainsKey(workstationId) ? dictWks[workstationId].wks_desc : "";
                    var sides = new List<Side>(); // 机台详情
                    // The sum side adds each side's Total, so two sides with the default window
                    // give a Total of 172800.
                    var sum = new Side { Caption = "汇总" };
                    foreach (var isSide in workstation.Value) {
                        var sideId = isSide.Key;
                        var info = isSide.Value;
                        info.Name = sideId;
                        // Only left and right get short captions; any other side name, including
                        // the empty one, is used as it stands.
                        switch (sideId) { case "left": info.Caption = "左"; break; case "right": info.Caption = "右"; break; default: info.Caption = sideId; break; }
                        sum.Total += info.Total;
                        sum.Running += info.Running;
                        sum.Fault += info.Fault;
                        sum.Idle += info.Idle;
                        var perstatus = new List<PerStatus>();
                        foreach (var status in info.PerStatusDict) {
                            var code = status.Key;
                            var seconds = status.Value;
                            var per = new PerStatus { Status = code, Seconds = seconds };
                            if (statusDesc != null && statusDesc.ContainsKey(code)) per.Desc = statusDesc[code];
                            // A side-level status missing from the map is described by its code,
                            // while the device-level list below uses an empty string instead.
                            if (per.Desc.IsEmpty()) per.Desc = per.Status;
                            perstatus.Add(per);
                        }
                        info.PerStatus = perstatus.ToArray();
                        sides.Add(info);
                    }
                    if (sides.Count < 1) continue;
                    // 汇总状态
                    var summerizedStatus = new List<PerStatus>();
                    if (byCode.ContainsKey(workstationId)) {
                        foreach (var percode in byCode[workstationId]) {
                            var statusCode = percode.Key;
                            var statusSeconds = percode.Value;
                            var perstatus = new PerStatus { Status = statusCode, Seconds = statusSeconds };
                            if (statusDesc != null && statusDesc.ContainsKey(percode.Key)) perstatus.Desc = statusDesc[percode.Key];
                            if (perstatus.Desc == null) perstatus.Desc = "";
                            summerizedStatus.Add(perstatus);
                        }
                    }
                    var res = new Item {
                        Code = workstationId,
                        Desc = workstationName,
                        Caption = workstationName.IsEmpty() ? workstationId : workstationName,
                        Sides = sides.ToArray(),
                        Sum = sum,
                        PerStatus = summerizedStatus.ToArray(),
                    };
                    outItems.Add(res);
                }
                var output = new Set {
                    Caption = type,
                    Items = outItems.ToArray(),
                };
                // A window with no counted statuses yields null rather than an empty set.
                return outItems.Count < 1 ? null : output;
            }
        }
    }
}
