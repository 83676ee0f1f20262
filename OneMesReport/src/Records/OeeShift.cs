/*
 * Snapshots the shift around a moment as plain values: Parse copies the bounds, name and stamps
 * from Period.Shift, and Now applies Parse to the current time.
 */
using Apewer;
using System;

namespace One.MesReport
{
    /// <summary>
    /// OEE 统计的班次：指定时刻所在的班次，年、月、日取自班次开始时间。
    /// </summary>
    [Serializable]
    public sealed class OeeShift
    {
        public int Year { get; set; }

        public int Month { get; set; }

        public int Day { get; set; }

        /// <summary>班次名称。</summary>
        public string Name { get; set; }

        /// <summary>班次开始的时间戳。</summary>
        public long Begin { get; set; }

        /// <summary>班次结束的时间戳。</summary>
        public long End { get; set; }

        /// <summary>
        /// BeginDT and EndDT hold the same bounds as Begin and End, but as DateTime values.
        /// </summary>
        public DateTime BeginDT { get; set; }

        public DateTime EndDT { get; set; }

        /// <summary>解析时使用的时刻。</summary>
        public DateTime Moment { get; set; }

        public static OeeShift Now() => Parse(DateTime.Now);

        public static OeeShift Parse(DateTime moment)
        {
            // Year, Month and Day follow the shift's start, so 03:00 parses to the night shift
            // that began at 20:00 the previous day, and it is dated that previous day.
            var period = Period.Shift(moment);
            return new OeeShift
            {
                Year = period.BeginDateTime.Year,
                Month = period.BeginDateTime.Month,
                Day = period.BeginDateTime.Day,
                Name = period.shiftName,
                Begin = period.BeginStamp,
                End = period.EndStamp,
                BeginDT = period.BeginDateTime,
                EndDT = period.EndDateTime,
                Moment = moment,
            };
        }
    }
}
