/*
 * Sums DailyYield entries into one entry per year and month.
 */
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Statistics
{
    public static class Extensions
    {
        /// <summary>
        /// 按月统计。
        /// </summary>
        public static DailyYield[] GroupByMonth(this DailyYield[] items)
        {
            // Empty input gives an empty array; the key is Year*100+Month, so year 5 month 7 gives
            // 507, which /100 and %100 split back.
            if (items.IsEmpty()) return new DailyYield[0];
            return items
                .Group(x => x.Year * 100 + x.Month)
                .Select(x => new KeyValuePair<int, int>(x.Key, x.Value.Sum(a => a.Yield)))
                .ToArray()
                .Select(x => new DailyYield { Year = x.Key / 100, Month = x.Key % 100, Yield = x.Value })
                .ToArray();
        }
    }
}
