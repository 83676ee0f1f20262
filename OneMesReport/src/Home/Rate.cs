/*
 * Holds a numerator and a denominator over a time span from Begin to End. It can be built from a
 * Period, and several rates can be merged into one covering rate.
 */
using System;
using System.Linq;

namespace One.MesReport.Home
{
    public sealed class Rate
    {
        public DateTime Begin { get; set; }

        public string BeginLucid => Begin.Lucid();

        public DateTime End { get; set; }

        public string EndLucid => End.Lucid();

        public double Numerator { get; set; }

        public double Denominator { get; set; }

        /// <summary>
        /// 获取在 分子 和 分母 的变化情况下自动计算出来的 比值。当分母为 0 时，返回 0 。
        /// </summary>
        public double Value => Denominator.IsZero() ? 0 : Numerator / Denominator;

        public Rate()
        {
        }

        /// <summary>
        /// Copies the period's bounds, so the rate starts with that period's span.
        /// </summary>
        public Rate(Period period, double numerator = 0, double denominator = 0)
        {
            Begin = period.BeginDateTime;
            End = period.EndDateTime;
            Numerator = numerator;
            Denominator = denominator;
        }

        /// <summary>
        /// Takes the earliest Begin and the latest End, and adds the numerators and the
        /// denominators separately. So 1/2 and 3/4 give 4/6, about 0.667, not the mean of 0.5 and
        /// 0.75. Both a null array and an empty array throw.
        /// </summary>
        public static Rate Sum(Rate[] items)
        {
            if (items is null) { throw new ArgumentNullException(nameof(items)); }
            if (items.Length < 1) { throw new ArgumentNullException(nameof(items)); }

            return new Rate
            {
                Begin = items.Min(x => x.Begin),
                End = items.Max(x => x.End),
                Numerator = items.Sum(x => x.Numerator),
                Denominator = items.Sum(x => x.Denominator)
            };
        }
    }
}
