// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Globalization;

using Apewer;

// Apewer declares its extension methods in one class named Extensions in the global namespace,
// which callers name as Extensions.X and through `using static Extensions`.


    /// <summary>Extension methods on DateTime and long stamps.</summary>
    public static partial class Extensions
    {

        /// <summary>The time as yyyy-MM-dd HH:mm:ss with the parts chosen (date, time, seconds, milliseconds).</summary>
        public static string Lucid(this DateTime value, bool date = true, bool time = true, bool second = true, bool millsecond = false) => ClockUtility.Lucid(value, date, time, second, millsecond);

        // The callers also name the parts in other ways. These forms take bool? so that every positional call binds to the form above.

        /// <summary>The time with seconds, and with milliseconds when mill; split gives separators, else the digits only.</summary>
        public static string Lucid(this DateTime value, bool? date, bool? time, bool? mill, bool? split)
        {
            var lucid = ClockUtility.Lucid(value, date == true, time == true, true, mill == true);
            return split == true ? lucid : lucid.Replace("-", "").Replace(":", "").Replace(".", "").Replace(" ", "");
        }

        /// <summary>The date with the year, month and day chosen, joined by '-'.</summary>
        public static string Lucid(this DateTime value, bool? withY, bool? withM, bool? withD)
        {
            var parts = new System.Collections.Generic.List<string>();
            if (withY == true) parts.Add(value.ToString("yyyy", CultureInfo.InvariantCulture));
            if (withM == true) parts.Add(value.ToString("MM", CultureInfo.InvariantCulture));
            if (withD == true) parts.Add(value.ToString("dd", CultureInfo.InvariantCulture));
            return string.Join("-", parts);
        }

        /// <summary>Date and time, with seconds and milliseconds unless hidden.</summary>
        public static string Lucid(this DateTime value, bool? secondHidden, bool? millisecondHidden) => ClockUtility.Lucid(value, true, true, secondHidden != true, secondHidden != true && millisecondHidden != true);

        /// <summary>Date and time (with seconds), each when chosen.</summary>
        public static string Lucid(this DateTime value, bool? lucidDate, bool? lucidTime, int seconds = 1) => ClockUtility.Lucid(value, lucidDate == true, lucidTime == true, seconds != 0, false);

        /// <summary>The Lucid text of the value, or null when it has none.</summary>
        public static string Lucid(this DateTime? value, bool date = true, bool time = true, bool second = true, bool millsecond = false) => value.HasValue ? ClockUtility.Lucid(value.Value, date, time, second, millsecond) : null;

        /// <summary>The Lucid text of the value, or null when there is none.</summary>
        public static string Lucid(this Class<DateTime> value, bool date = true, bool time = true, bool second = true, bool millsecond = false) => value == null ? null : ClockUtility.Lucid(value.Value, date, time, second, millsecond);

        /// <summary>The time as yyyyMMddHHmmss with the parts chosen.</summary>
        public static string Compact(this DateTime value, bool date = true, bool time = true, bool second = true, bool millisecond = false) => ClockUtility.Compact(value, date, time, second, millisecond);

        /// <summary>The time as SQL takes it: yyyy-MM-dd HH:mm:ss.fff.</summary>
        public static string Sql(this DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        public static DateTime AlignHour(this DateTime value) => new DateTime(value.Year, value.Month, value.Day, value.Hour, 0, 0, value.Kind);

        public static DateTime AlignMinute(this DateTime value) => new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Kind);

        public static long Stamp(this DateTime value) => ClockUtility.Stamp(value);

        /// <summary>The stamp of the value, 0 when it has none.</summary>
        public static long Stamp(this DateTime? value) => value.HasValue ? ClockUtility.Stamp(value.Value) : 0;

        /// <summary>The stamp of the value, 0 when there is none.</summary>
        public static long Stamp(this Class<DateTime> value) => value == null ? 0 : ClockUtility.Stamp(value.Value);

        public static DateTime DateTime(this long stamp) => ClockUtility.DateTime(stamp);

        /// <summary>The time that the text holds, default(DateTime) when none.</summary>
        public static DateTime DateTime(this string text) => ClockUtility.DateTime(text);

    }
