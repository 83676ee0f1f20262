/*
 * Turns a unit change-rate string into a number, parsing a numerator and an optional denominator
 * with the invariant culture. For example, "1.6/1" gives 1.6, "3/2" gives 1.5 and "2" gives 2.
 */
using System;
using System.Globalization;

namespace One
{
    /// <summary>物料的单位换算率（vchangerate）：文本写作“主数量/辅数量”，如 1.6/1，也可以只写一个数。</summary>
    public static class ChangeRateExtensions
    {
        /// <summary>换算率的值（主数量除以辅数量）；文本无效或除数为 0 时为 0。</summary>
        public static double Compute(this string rate)
        {
            if (string.IsNullOrWhiteSpace(rate)) return 0;
            var parts = rate.Split('/');
            // Text such as "1/2/3" splits into three parts and yields 0.
            if (parts.Length > 2) return 0;
            if (!double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var numerator)) return 0;
            if (parts.Length == 1) return numerator;
            if (!double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var denominator) || denominator == 0) return 0;
            return numerator / denominator;
        }
    }
}
