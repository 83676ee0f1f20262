/*
 * Builds per-device yield and defect counts from hourly device rows in the report database.
 * CountYield2H splits one shift into six two-hour windows and sums each device's hourly rows into
 * those windows, then totals the windows. ListDevice loads the rows for a single hour, splits side
 * suffixes out of device codes, and can add workstation, area and line details from a second
 * database. Both methods open and dispose their own connections and throw SqlException when a
 * query fails, so the service keeps no state between calls.
 */
using Apewer;
using Apewer.Source;
using One.MesMain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Device
{
    public class HourlyInfoService : IDisposable
    {


        /// <summary>
        /// One device's result row. CountYield2H fills the code, name, totals and Ranges;
        /// ListDevice fills side, Seconds, the source row and the workstation fields.
        /// </summary>
        public class Device
        {

            public string DeviceCode { get; set; }
            public string DeviceName { get; set; }
            public string DeviceSide { get; set; }

            public long Yield { get; set; }
            public long NoGood { get; set; }
            /// <summary>
            /// Defect fraction, guarded against dividing by zero: a Yield below 1 gives 0. For
            /// example, NoGood 3 and Yield 200 give 0.015.
            /// </summary>
            public double NgRate
            {
                get
                {
                    if (this.Yield >= 1)
                        return Convert.ToDouble(this.NoGood) / this.Yield;
                    return 0;
                }
            }
            public double Seconds { get; set; }
            public Range2H[] Ranges { get; set; }
            public string AreaCode { get; set; }
            public string AreaDesc { get; set; }
            public string LineId { get; set; }
            public string LineDesc { get; set; }
            public string WksId { get; set; }
            public string WksDesc { get; set; }
            public DeviceHourlyInfo Dhi { get; set; }
        }


        /// <summary>
        /// Totals for one two-hour window, labelled with its time span; NgRate uses the same
        /// zero-yield guard as Device.
        /// </summary>
        public class Range2H
        {

            public string Title { get; set; }
            public long Yield { get; set; }
            public long NoGood { get; set; }
            public double NgRate
            {
                get
                {
                    if (this.Yield >= 1L)
                        return Convert.ToDouble(this.NoGood) / this.Yield;
                    return 0;
                }
            }
        }


        /// <summary>
        /// Has nothing to release; it exists so the service can be used in a using block.
        /// </summary>
        public void Dispose() { }


        public Device[] CountXDStringerYield2H(DateTime dt) => CountYield2H(dt, "XDStringer");


        /// <summary>
        /// The window bounds come from the shift period that Period.Shift returns for dt. Stamps
        /// are in milliseconds, which follows from adding 3600 * 1000 per hour.
        /// </summary>
        public Device[] CountYield2H(DateTime dt, string typeCode)
        {

            /* 统计指定的日期所在的班次时段。*/

            var period = Period.Shift(dt);


            /* 生成时段数组与表头。*/

            var begins = new long[] { 0, 0, 0, 0, 0, 0 };
            var ends = new long[] { 0, 0, 0, 0, 0, 0 };
            var titles = new string[] { "", "", "", "", "", "" };

            // Window i starts 2i hours after the shift begins and lasts two hours. For example, i
            // = 3 starts at BeginStamp + 21,600,000 and ends at BeginStamp + 28,800,000, so the
            // six windows cover twelve hours.
            for (var i = 0; i < 6; i = i + 1)
            {
                // 计算本时段起始时间和终止时间。
                long s = period.BeginStamp + (i * 2 * 3600 * 1000); // 2小时。
                long e = s + (2L * 3600L * 1000L); // 2 小时。
                var title = s.DateTime().Lucid(false, true, false, true) + " ~ " + e.DateTime().Lucid(false, true, false, true);
                begins[i] = s;
                ends[i] = e;
                titles[i] = title;
            }




            // 设备每小时统计数据。
            var tn = TableAttribute.Parse<DeviceHourlyInfo>().Name;
            // The query returns only rows that lie fully inside the shift period for the given
            // type code, sorted by device name.
            var sql = $@"
select
    *
from {tn}
where type_code = '{SourceUtility.Escape(typeCode)}'
    and period_begin >= {  period.BeginStamp }
    and period_end <= { period.EndStamp }
order by device_name
";
            using (var client = OneSources.MesReport())
            using (var query = client.Query(sql))
            {

                /* 如果 SQL 语句执行失败，抛出异常。*/

                if (!query.Success) throw new SqlException(query);


                /* 查询出记录数组。*/


                var records = query.Fill<DeviceHourlyInfo>();
                // No matching rows gives an empty array rather than null.
                if (records.IsEmpty())
                    return new Device[0];


                /* 
                 * 按两小时统计。 
                 */


                var newListDevice = new Dictionary<string, Device>();
                foreach (var device in records)
                {
                    string code = device.DeviceCode;
                    if (code.IsEmpty())
                        continue;
                    // One Device per non-empty code, created on first sight; its name comes from
                    // the first row seen for that code, and every window starts at zero.
                    if (!newListDevice.TryGetValue(code, out var newDevice))
                    {
                        newDevice = new Device();
                        newDevice.DeviceCode = device.DeviceCode;
                        newDevice.DeviceName = device.DeviceName;
                        newDevice.Ranges = new Range2H[] { new Range2H { Title = titles[0] }, new Range2H { Title = titles[1] }, new Range2H { Title = titles[2] }, new Range2H { Title = titles[3] }, new Range2H { Title = titles[4] }, new Range2H { Title = titles[5] } };
                        newListDevice.Add(code, newDevice);
                    }
                    for (int i = 0; i < 6; i = i + 1)
                    {
                        // A row is added to a window only if it lies wholly inside that window. A
                        // row that crosses a window edge, or falls after the sixth window, is
                        // counted in no window.
                        if (device.Begin >= begins[i] && device.End <= ends[i])
                        {
                            newDevice.Ranges[i].Yield += device.Yield;
                            newDevice.Ranges[i].NoGood += device.NoGood;
                        }
                    }
                }


                // Device totals are the sums of the six windows, so rows left out of every window
                // are also left out of the totals.
                var outDevices = newListDevice.Values.ToArray();
                foreach (var d in outDevices)
                {
                    d.Yield = d.Ranges.Sum(x => x.Yield);
                    d.NoGood = d.Ranges.Sum(x => x.NoGood);
                }
                return outDevices;
            }
        }



        /// <summary>
        /// Returns one Device per hourly row for the hour that contains moment. The minutes and
        /// seconds are dropped, so 14:37 queries the row whose period_begin is 14:00.
        /// </summary>
        public Device[] ListDevice(DateTime moment, bool withWks = true)
        {

            /* 本方法仅供执行设备计数功能。*/


            var stamp = new DateTime(moment.Year, moment.Month, moment.Day, moment.Hour, 0, 0, 0).Stamp();
            Device[] result = null;
            using (var db = OneDaos.MesReport())
            {
                var sql = $"select * from device_hourly_info where period_begin = {stamp} order by period_begin, type_code, device_code, device_side";
                using (var query = db.Query(sql))
                {
                    if (!query.Success) throw new SqlException(query);
                    var items = query.Fill<DeviceHourlyInfo>();
                    var list = new List<Device>(items.Length);
                    foreach (var dhi in items)
                    {
                        var dc = dhi.DeviceCode;
                        // Only when the side is empty, a "#left" or "#right" suffix is split off
                        // the code. "A01#left" becomes code "A01" and side "left"; "B2#right"
                        // becomes "B2" and side "right".
                        if (dc.NotEmpty() && dhi.DeviceSide.IsEmpty())
                        {
                            if (dc.EndsWith("#left"))
                            {
                                dhi.DeviceSide = dc.Substring(dc.Length - 4);
                                dhi.DeviceCode = dc.Substring(0, dc.Length - 5);
                            }
                            if (dc.EndsWith("#right"))
                            {
                                dhi.DeviceSide = dc.Substring(dc.Length - 5);
                                dhi.DeviceCode = dc.Substring(0, dc.Length - 6);
                            }
                        }
                        var device = new Device();
                        device.DeviceCode = dhi.DeviceCode;
                        device.DeviceName = dhi.DeviceName;
                        device.DeviceSide = dhi.DeviceSide;
                        device.Yield = dhi.Yield;
                        device.NoGood = dhi.NoGood;
                        device.Seconds = dhi.Seconds;
                        device.Dhi = dhi;
                        list.Add(device);
                    }
                    result = list.ToArray();
                }
            }

            // The workstation lookup is skipped when withWks is false or no rows were found;
            // result is never null at this point.
            if (withWks && result.NotEmpty())
            {
                using (var db = OneDaos.MesMain())
                {
                    var sql = @"
select
    w.wks_id, w.wks_desc,
    a.area_code, a.descriptions as area_desc,
    l.line_id, l.descriptions as line_desc
from config_workstation w
left join df_areas a on a.area_code = w.area_code
left join df_lines l on l.line_id = w.line_id
";
                    using (var query = db.Query(sql))
                    {
                        if (!query.Success)
                            throw new SqlException(query);
                        var lines = query.Rows;
                        for (int i = 0; i < lines; i = i + 1)
                        {
                            var wksId = query.Text(i, "wks_id");
                            var wksDesc = query.Text(i, "wks_desc");
                            var areaCode = query.Text(i, "area_code");
                            var areaDesc = query.Text(i, "area_desc");
                            var lineId = query.Text(i, "line_id");
                            var lineDesc = query.Text(i, "line_desc");
                            if (wksId.NotEmpty())
                            {
                                // Each device whose code equals the workstation id gets its
                                // details, so the left and right sides of one machine share them.
                                var list = result.FindAll(x => x.DeviceCode == wksId);
                                foreach (var device in list)
                                {
                                    device.WksId = wksId;
                                    device.WksDesc = wksDesc;
                                    device.AreaCode = areaCode;
                                    device.AreaDesc = areaDesc;
                                    device.LineId = lineId;
                                    device.LineDesc = lineDesc;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }


    }
}
