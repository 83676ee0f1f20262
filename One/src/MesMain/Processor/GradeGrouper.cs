/*
 * Assigns power and current gears by scanning NormalGear rows in order and returning the first row
 * whose work order, type and range all match. Range edges come from the WoSettingOption text
 * looked up by OptionId: a leading ≤ makes Min inclusive, and a trailing ≤ makes Max inclusive.
 * Current only considers current gears whose ManagerData equals the power gear passed in, so it
 * takes the result of Power as input.
 */
using Apewer.Source;
using System;

namespace One.MesMain.Processor
{
    /// <summary>按工单的档位设置，为组件划分功率档和电流档。</summary>
    public class GradeGrouper
    {
        NormalGear[] _gears;
        WoSettingOption[] _options;

        /// <summary>从 MES 主库读取档位设置。</summary>
        public GradeGrouper(IDbClient mes_main)
        {
            // Both queries order by id and the first matching gear wins, so where ranges overlap
            // the lower id takes precedence.
            using (var gears = mes_main.Query("select * from NormalGear order by id"))
            using (var options = mes_main.Query("select * from WoSettingOption order by id"))
            {
                if (!gears.Success) throw new SqlException(gears);
                if (!options.Success) throw new SqlException(options);
                _gears = gears.Fill<NormalGear>();
                _options = options.Fill<WoSettingOption>();
            }
        }

        /// <summary>
        /// Null arrays become empty ones, in which case Power and Current simply return null.
        /// </summary>
        public GradeGrouper(NormalGear[] normalGears, WoSettingOption[] woSettings)
        {
            _gears = normalGears ?? new NormalGear[0];
            _options = woSettings ?? new WoSettingOption[0];
        }

        /// <summary>功率档；没有匹配的档位时返回 NULL。</summary>
        public string Power(string workorder, decimal pmax)
        {
            foreach (var gear in _gears)
            {
                if (gear.WorkOrder != workorder || gear.Type != "NormalPowerGear") continue;
                if (Contains(gear, pmax)) return gear.Gear;
            }
            return null;
        }

        /// <summary>功率档 power 下的电流档，区间写法含 Isc 时按 Isc，否则按 Ipm；没有匹配的档位时返回 NULL。</summary>
        public string Current(string workorder, decimal isc, decimal ipm, string power)
        {
            foreach (var gear in _gears)
            {
                if (gear.WorkOrder != workorder || gear.Type != "NormalCurrentGear" || gear.ManagerData != power) continue;
                var option = Option(gear);
                // The option text picks the value to compare: text containing isc in any case
                // compares isc, and anything else compares ipm.
                var value = option.IndexOf("Isc", StringComparison.OrdinalIgnoreCase) > -1 ? isc : ipm;
                if (Contains(gear, value)) return gear.Gear;
            }
            return null;
        }

        string Option(NormalGear gear)
        {
            var option = Array.Find(_options, x => x.Id == gear.OptionId);
            // A missing option or an empty value falls back to ≤<, giving Min ≤ value < Max. Other
            // text is trimmed so that surrounding spaces do not hide a ≤.
            return option == null || string.IsNullOrEmpty(option.value) ? "≤<" : option.value.Trim();
        }

        /// <summary>区间写法以 ≤ 开头时包含 Min，以 ≤ 结尾时包含 Max；没有写法时为 Min ≤ 值 &lt; Max。</summary>
        bool Contains(NormalGear gear, decimal value)
        {
            var option = Option(gear);
            // Example with Min 400 and Max 405: the text ≤Pmax< matches 400 but not 405, while
            // Pmax≤ rejects 400 and matches 405.
            var lower = option.StartsWith("≤") ? value >= gear.Min : value > gear.Min;
            var upper = option.EndsWith("≤") ? value <= gear.Max : value < gear.Max;
            return lower && upper;
        }
    }
}
