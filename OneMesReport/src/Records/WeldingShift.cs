/*
 * Describes one welding machine shift. Now builds it from Period.Shift for the current clock time.
 */
using Apewer;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 焊接机的班次：班次开始所在的年、月、日，班次名称和起止时间戳。
    /// </summary>
    [Serializable]
    public sealed class WeldingShift
    {
        public int Year { get; set; }

        public int Month { get; set; }

        public int Day { get; set; }

        /// <summary>班次名称。</summary>
        public string Value { get; set; }

        /// <summary>班次开始的时间戳。</summary>
        public long Begin { get; set; }

        /// <summary>班次结束的时间戳。</summary>
        public long End { get; set; }

        public DateTime BeginDateTime => Begin.DateTime();

        public DateTime EndDateTime => End.DateTime();

        /// <summary>当前时间所在的班次。</summary>
        public static WeldingShift Now()
        {
            var period = Period.Shift(DateTime.Now);
            // Year, Month and Day come from the shift's begin rather than from now. A shift begun
            // at 20:00 and read at 02:00 the next day still reports the earlier day.
            var begin = period.BeginDateTime;
            return new WeldingShift
            {
                Year = begin.Year,
                Month = begin.Month,
                Day = begin.Day,
                Value = period.shiftName,
                Begin = period.BeginStamp,
                End = period.EndStamp,
            };
        }
    }
}
