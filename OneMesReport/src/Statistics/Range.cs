/*
 * Pairs a begin and end stamp with a value of any type. The constructor sets all three, and the
 * setters allow later changes.
 */
using System;

namespace One.MesReport.Statistics
{
    /// <summary>
    /// 一个时间段（开始、结束的时间戳）及其对应的值。
    /// </summary>
    [Serializable]
    public class Range<T>
    {
        public Range(long begin, long end, T value)
        {
            Begin = begin;
            End = end;
            Value = value;
        }

        public long Begin { get; set; }

        public long End { get; set; }

        public T Value { get; set; }
    }
}
