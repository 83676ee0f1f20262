/*
 * Lenient conversions from any object to text and numbers. GetText first turns the input into a
 * string, then each numeric Get method passes that string to Number together with a Convert
 * routine. The float, double and decimal versions also divide away trailing percent signs. Any
 * conversion failure yields zero (default) instead of an exception. The IsZero and NotZero helpers
 * compare against zero with CompareTo.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using Apewer;
using Newtonsoft.Json;

public static class Extensions {

    #region bool

    /// <summary>
    /// For float and double, CompareTo treats -0 as equal to 0 and NaN as less than any number, so
    /// NaN counts as NotZero.
    /// </summary>
    public static bool IsZero(this float value) { return value.CompareTo(0f) == 0; }
    public static bool NotZero(this float value) { return value.CompareTo(0f) != 0; }
    public static bool IsZero(this double value) { return value.CompareTo(0d) == 0; }
    public static bool NotZero(this double value) { return value.CompareTo(0d) != 0; }
    public static bool IsZero(this decimal value) { return value.CompareTo(0m) == 0; }
    public static bool NotZero(this decimal value) { return value.CompareTo(0m) != 0; }

    #endregion

    #region number

    const string DEFAULT_EMPTY_STRING = "";

    /// <summary>
    /// Trims the text, counts and strips trailing % signs, and converts the rest. When a percent
    /// delegate is given, the value is divided by 100 per sign, so 50% gives 0.5 and 5%% gives
    /// 0.0005. Empty text, text made only of % signs, or any exception from convert or percent
    /// returns default(T).
    /// </summary>
    static T Number<T>(string text, Func<string, T> convert, Func<T, double, T> percent = null) {
        var table = string.IsNullOrEmpty(text) ? null : text.Trim();
        if (string.IsNullOrEmpty(table)) return default(T);
        int pp = 0;
        while (table.Length > 0 && table.EndsWith("%")) { table = table.Substring(0, table.Length - 1); pp += 1; }
        if (table.Length < 1) return default(T);
        try {
            var value = convert(table);
            if (pp > 0 && percent != null) {
                var p = Math.Pow(100d, pp);
                value = percent(value, p);
            }
            return value;
        } catch { return default(T); }
    }

    /// <summary>
    /// Tries Convert.ToDecimal first, then decimal.Parse with NumberStyles.Float, which also
    /// accepts exponents such as 1E3 that the first call rejects; returns 0 if both fail.
    /// </summary>
    static decimal DecimalAsFloat(string text) {
        try {
            return Convert.ToDecimal(text);
        } catch {
        }
        try {
            return decimal.Parse(text, NumberStyles.Float);
        } catch {
        }
        return 0;
    }

    /// <summary>
    /// A null input, an empty string or the literal string Invalid date returns onEmpty. For a
    /// non-string input the ToString result is used; there, Invalid date becomes an empty string
    /// rather than onEmpty, and a null result or a throwing ToString gives onEmpty.
    /// </summary>
    public static string GetText(object input, string onEmpty = DEFAULT_EMPTY_STRING) {
        if (input == null) return onEmpty;
        var text = input as string;
        if (text != null) {
            if (text == "Invalid date") text = string.Empty;
            if (!String.IsNullOrEmpty(text)) return text;
            return onEmpty;
        }
        try {
            var result = input.ToString();
            if (result == "Invalid date") result = string.Empty;
            return result ?? onEmpty;
        } catch { return onEmpty; }
    }

    /// <summary>
    /// Same conversion as GetSingle; the percent divisor is converted from double to float before
    /// dividing.
    /// </summary>
    public static float GetFloat(object input) {
        return Number<float>(GetText(input), Convert.ToSingle, (v, d) => v / Convert.ToSingle(d));
    }

    public static float GetSingle(object input) {
        return Number<float>(GetText(input), Convert.ToSingle, (v, d) => v / Convert.ToSingle(d));
    }

    public static double GetDouble(object input) {
        return Number<double>(GetText(input), Convert.ToDouble, (v, d) => v / d);
    }

    public static decimal GetDecimal(object input) {
        return Number<decimal>(GetText(input), DecimalAsFloat, (v, d) => v / Convert.ToDecimal(d));
    }

    /// <summary>
    /// Integer conversions pass no percent delegate, so 50% parses as 50. Text such as 1.5, or 300
    /// for a Byte, throws inside Number and returns 0.
    /// </summary>
    public static Byte GetByte(object input) {
        return Number(GetText(input), Convert.ToByte);
    }

    public static SByte GetSByte(object input) {
        return Number(GetText(input), Convert.ToSByte);
    }

    public static Int16 GetInt16(object input) {
        return Number(GetText(input), Convert.ToInt16);
    }

    public static UInt16 GetUInt16(object input) {
        return Number(GetText(input), Convert.ToUInt16);
    }

    public static Int32 GetInt32(object input) {
        return Number(GetText(input), Convert.ToInt32);
    }

    public static UInt32 GetUInt32(object input) {
        return Number(GetText(input), Convert.ToUInt32);
    }

    public static Int64 GetInt64(object input) {
        return Number(GetText(input), Convert.ToInt64);
    }

    public static UInt64 GetUInt64(object input) {
        return Number(GetText(input), Convert.ToUInt64);
    }

    #endregion
}
