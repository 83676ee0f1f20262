/*
 * Totals, per device side, how long each numeric status lasted within a given time range, reading
 * device status rows from the supplied report client. Rows are grouped by store, factory, area,
 * equipment type, code and side, clipped to the range and summed per status index, then returned
 * in seconds.
 */
using Apewer;
using Apewer.Source;
using One;
using System;
using System.Collections.Generic;

namespace One.MesReport.Device {

    public class StatusService2 : IDisposable {

        private OneAccessor _report;

        /// <summary>
        /// Falls back to a new Accessor; Dispose releases whichever accessor is held, including one
        /// passed in.
        /// </summary>
        public StatusService2(OneAccessor dao = null) {
            _report = dao ?? new Accessor();
        }

        public class Device {

            public string Store { get; set; }

            public string Factory { get; set; }

            public string Area { get; set; }

            public string Eqtype { get; set; }

            public string Code { get; set; }

            public string Side { get; set; }
        }

        /// <summary>
        /// 每条设备状态的持续时间
        /// </summary>
        /// <param name="types">状态类型数量，不能比状态种类少。</param>
        public Tuple<Device, double[]>[] EveryDevice(IDbClient mesReport, DateTime begin, DateTime end, int types = 6) {
            // Status codes must fall in [0, types); with the default of 6, codes 0 to 5 count and
            // all others are dropped.
            if (types < 0) throw new ArgumentOutOfRangeException(nameof(types), "状态类型的数量不能为负数。");
            if (types < 1) return new Tuple<Device, double[]>[0];

            var now = DateTime.Now.Stamp();
            var timeBegin = begin.Stamp();
            var timeEnd = end.Stamp();

            // Rows are taken when they start in the range, end in it, or span it; rows with end 0
            // qualify only through their start.
            var sql = $@"
select _eqtype, _factory, _area, _store, _code, _side, _status, _begin, _end, _begin_lucid, _end_lucid
from device_status
where (_begin >= {timeBegin} and _begin < {timeEnd}) or (_end > {timeBegin} and _end <= {timeEnd}) or (_begin <= {timeBegin} and _end >= {timeEnd})
order by _begin
";

            var list = new Dictionary<string, Device>();
            var obj = new Dictionary<string, long[]>();
            var result = new List<Tuple<Device, double[]>>(list.Count);

            using (var reader = mesReport.Query(sql)) {

                // A failed query throws instead of returning null.
                if (!reader.Success) throw new SqlException(reader);

                var rows = reader.Rows;
                for (var r = 0; r < rows; r++) {

                    var device = new Device();
                    device.Store = reader.Text(r, "_store");
                    device.Factory = reader.Text(r, "_factory");
                    device.Area = reader.Text(r, "_area");
                    device.Eqtype = reader.Text(r, "_eqtype");
                    device.Code = reader.Text(r, "_code");
                    device.Side = reader.Text(r, "_side");
                    // The first row seen for a key supplies the Device object kept in the result.
                    var device_key = Join(device);

                    var status = reader.Int32(r, "_status");
                    var time_begin = reader.Int64(r, "_begin");
                    var time_end = reader.Int64(r, "_end");
                    // A missing start or end is replaced by the range bound, and both are clipped:
                    // for a range of 08:00 to 09:00, a status from 07:30 to 08:20 counts as 08:00
                    // to 08:20, that is 1,200,000 ms, later 1200 seconds.
                    if (time_begin == 0L) time_begin = timeBegin;
                    if (time_end == 0L) time_end = timeEnd;
                    if (time_begin < timeBegin) time_begin = timeBegin;
                    if (time_end > timeEnd) time_end = timeEnd;

                    // Rows whose clipped span is negative or whose status lies outside the type
                    // range are ignored.
                    if (time_begin <= time_end && status >= 0 && status < types) {
                        Device dev = null;
                        long[] stats = null;
                        if (list.ContainsKey(device_key)) {
                            dev = list[device_key];
                            stats = obj[device_key];
                        } else {
                            dev = device;
                            stats = new long[types];
                            list.Add(device_key, dev);
                            obj.Add(device_key, stats);
                        }
                        // Durations stay in long milliseconds while summing and are divided by
                        // 1000.0 only when the result is built.
                        stats[status] += time_end - time_begin;
                    }
                }
            }

            foreach (var kv in list) {
                var key = kv.Key;
                var device = kv.Value;
                var stats = obj[key];
                var seconds = new double[stats.Length];
                for (var i = 0; i < stats.Length; i++) seconds[i] = stats[i] / 1000.0;
                result.Add(new Tuple<Device, double[]>(device, seconds));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Null and empty fields give the same key, and the tab separator keeps field boundaries
        /// apart unless a value itself contains a tab.
        /// </summary>
        private static string Join(Device device) {
            return string.Join("\t", device.Store ?? "", device.Factory ?? "", device.Area ?? "", device.Eqtype ?? "", device.Code ?? "", device.Side ?? "");
        }

        public void Dispose() {
            RuntimeUtility.Dispose(_report);
        }
    }
}
