/*
 * Sorts an array of areas in place by Code, numerically when every Code parses as a long and
 * otherwise by string comparison.
 */
using One.MesReport.Mes;
using System;

namespace One.MesReport.Home
{
    public sealed class Area
    {
        // 排序用的数值，采用 CODE 类型转换而来。
        long value;

        public string Code { get; set; }

        public string Desc { get; set; }

        public Line[] Lines { get; set; }

        public static void Sort(Area[] areas)
        {
            if (areas.IsEmpty()) { return; }

            try
            {
                // One unparsable Code throws and drops the whole array to string order, where "10"
                // sorts before "2".
                foreach (var area in areas) { area.value = long.Parse(area.Code); }
                areas.Sort((a, b) => a.value.CompareTo(b.value));
            }
            catch
            {
                areas.Sort((a, b) => a.Code.CompareTo(b.Code));
            }
        }
    }
}
