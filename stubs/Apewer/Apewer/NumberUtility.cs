// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Globalization;

namespace Apewer
{

    /// <summary>Number conversions: anything that holds no number gives 0.</summary>
    public static class NumberUtility
    {

        static decimal? ToDecimal(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is bool b) return b ? 1 : 0;
            if (value is decimal m) return m;
            if (value is double d) return double.IsNaN(d) || double.IsInfinity(d) ? (decimal?)null : SafeDecimal(d);
            if (value is float f) return float.IsNaN(f) || float.IsInfinity(f) ? (decimal?)null : SafeDecimal(f);
            if (value is IConvertible c && !(value is string) && !(value is char) && !(value is DateTime)) { try { return c.ToDecimal(CultureInfo.InvariantCulture); } catch { return null; } }
            var text = value.ToString().Trim().Replace(",", "");
            if (text.EndsWith("%")) { var p = ToDecimal(text.Substring(0, text.Length - 1)); return p == null ? null : p / 100; }
            if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)) return parsed;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var dbl)) return SafeDecimal(dbl);
            return null;
        }

        static decimal? SafeDecimal(double d)
        {
            if (d >= (double)decimal.MaxValue || d <= (double)decimal.MinValue) return null;
            return (decimal)d;
        }

        public static double Double(object value)
        {
            if (value is double d) return double.IsNaN(d) ? 0 : d;
            if (value is float f) return float.IsNaN(f) ? 0 : f;
            if (value is string s && double.TryParse(s.Trim().Replace(",", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) && !double.IsNaN(parsed)) return parsed;
            var m = ToDecimal(value);
            return m == null ? 0 : (double)m.Value;
        }

        public static float Float(object value) => (float)Double(value);

        public static decimal Decimal(object value) => ToDecimal(value) ?? 0;

        static decimal Whole(object value, decimal min, decimal max)
        {
            var m = ToDecimal(value) ?? 0;
            m = decimal.Truncate(m);
            if (m < min) return min;
            if (m > max) return max;
            return m;
        }

        public static byte Byte(object value) => (byte)Whole(value, byte.MinValue, byte.MaxValue);

        public static sbyte SByte(object value) => (sbyte)Whole(value, sbyte.MinValue, sbyte.MaxValue);

        public static short Int16(object value) => (short)Whole(value, short.MinValue, short.MaxValue);

        public static ushort UInt16(object value) => (ushort)Whole(value, ushort.MinValue, ushort.MaxValue);

        public static int Int32(object value) => (int)Whole(value, int.MinValue, int.MaxValue);

        public static uint UInt32(object value) => (uint)Whole(value, uint.MinValue, uint.MaxValue);

        public static long Int64(object value) => (long)Whole(value, long.MinValue, long.MaxValue);

        public static ulong UInt64(object value) => (ulong)Whole(value, ulong.MinValue, ulong.MaxValue);

    }

}
