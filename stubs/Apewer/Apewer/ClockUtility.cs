// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Globalization;

namespace Apewer
{

    /// <summary>Date and time helpers. A stamp is the milliseconds since 1970-01-01 00:00 UTC.</summary>
    public static class ClockUtility
    {

        static readonly DateTime Origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>1970-01-01 00:00 of the kind.</summary>
        public static DateTime NewOrigin(DateTimeKind kind = DateTimeKind.Unspecified) => new DateTime(1970, 1, 1, 0, 0, 0, kind);

        /// <summary>Today as yyyy-MM-dd.</summary>
        public static string LucidDate => System.DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>The stamp of a time; an unspecified time counts as local.</summary>
        public static long Stamp(DateTime value)
        {
            var utc = value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime();
            return (long)(utc - Origin).TotalMilliseconds;
        }

        /// <summary>The local time of a stamp.</summary>
        public static DateTime DateTime(long stamp)
        {
            try { return Origin.AddMilliseconds(stamp).ToLocalTime(); }
            catch { return stamp < 0 ? System.DateTime.MinValue : System.DateTime.MaxValue; }
        }

        /// <summary>The time of a text (default(System.DateTime) when it is none).</summary>
        public static DateTime DateTime(string text)
        {
            var parsed = Parse(text);
            return parsed == null ? default(System.DateTime) : parsed.Value;
        }

        /// <summary>The time of a DateTime, a stamp, or a text.</summary>
        public static DateTime DateTime(object value)
        {
            if (value == null || value is DBNull) return default(System.DateTime);
            if (value is System.DateTime dt) return dt;
            if (value is DateTimeOffset dto) return dto.LocalDateTime;
            if (value is long l) return DateTime(l);
            if (value is int i) return DateTime((long)i);
            if (value is Class<System.DateTime> c) return c.Value;
            return DateTime(value.ToString());
        }

        static readonly string[] Formats = new string[]
        {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH", "yyyy-MM-dd",
            "yyyy/M/d H:mm:ss.FFFFFFF", "yyyy/M/d H:mm:ss", "yyyy/M/d H:mm", "yyyy/M/d",
            "yyyy-M-d H:mm:ss", "yyyy-M-d H:mm", "yyyy-M-d", "yyyyMMddHHmmssfff", "yyyyMMddHHmmss", "yyyyMMdd", "yyyy-MM",
        };

        /// <summary>The time of a text in the usual forms, or null when it holds none.</summary>
        public static Class<DateTime> Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            text = text.Trim();
            if (System.DateTime.TryParseExact(text, Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var exact)) return new Class<System.DateTime>(exact);
            if (System.DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var any)) return new Class<System.DateTime>(any);
            return null;
        }

        /// <summary>The time of a text written by Lucid, or null.</summary>
        public static Class<DateTime> ParseLucid(string text) => Parse(text);

        /// <summary>The time as yyyy-MM-dd HH:mm:ss, with the parts chosen.</summary>
        public static string Lucid(DateTime value, bool date = true, bool time = true, bool second = true, bool millisecond = false)
        {
            var format = "";
            if (date) format = "yyyy-MM-dd";
            if (time)
            {
                if (format.Length > 0) format += " ";
                format += second ? (millisecond ? "HH:mm:ss.fff" : "HH:mm:ss") : "HH:mm";
            }
            return format.Length == 0 ? "" : value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>The time as yyyyMMddHHmmss, with the parts chosen.</summary>
        public static string Compact(DateTime value, bool date = true, bool time = true, bool second = true, bool millisecond = false)
        {
            var format = "";
            if (date) format = "yyyyMMdd";
            if (time) format += second ? (millisecond ? "HHmmssfff" : "HHmmss") : "HHmm";
            return format.Length == 0 ? "" : value.ToString(format, CultureInfo.InvariantCulture);
        }

    }

}
