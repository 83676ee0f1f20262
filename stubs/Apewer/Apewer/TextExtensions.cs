// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Apewer;

// Apewer declares its extension methods in one class named Extensions in the global namespace,
// which callers name as Extensions.X and through `using static Extensions`.


    /// <summary>Extension methods on string and byte[].</summary>
    public static partial class Extensions
    {

        public static bool IsEmpty(this string text) => string.IsNullOrEmpty(text);

        public static bool NotEmpty(this string text) => !string.IsNullOrEmpty(text);

        public static bool IsControl(this char c) => char.IsControl(c);

        /// <summary>The text trimmed, "" for null.</summary>
        public static string ToTrim(this string text, bool all = false) => TextUtility.Trim(text, all);

        /// <summary>The text lowercased, "" for null.</summary>
        public static string Lower(this string text) => text == null ? "" : text.ToLowerInvariant();

        /// <summary>The text uppercased, "" for null.</summary>
        public static string Upper(this string text) => text == null ? "" : text.ToUpperInvariant();

        public static byte[] Bytes(this string text, Encoding encoding = null) => TextUtility.Bytes(text, encoding);

        public static string Text(this byte[] bytes, Encoding encoding = null) => TextUtility.FromBytes(bytes, encoding);

        /// <summary>The values in a list written with commas, semicolons, bars, tabs, line breaks or spaces (or the given separator), trimmed, without empty ones.</summary>
        public static string[] SplitValues(this string text, string separator = null)
        {
            if (string.IsNullOrEmpty(text)) return new string[0];
            string[] parts;
            if (string.IsNullOrEmpty(separator)) parts = text.Split(new char[] { ',', ';', '|', '\t', '\r', '\n', ' ', '，', '；', '、' });
            else parts = text.Split(new string[] { separator }, StringSplitOptions.None);
            return parts.Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        }

        public static string[] SplitLines(this string text) => TextUtility.SplitLines(text);

        /// <summary>The text cut to letters, digits, '-' and '_', at most max characters long ("" for null).</summary>
        public static string SafeKey(this string text, int max = 255)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '-' || c == '_') sb.Append(c);
                if (max > 0 && sb.Length >= max) break;
            }
            return sb.ToString();
        }

        /// <summary>The text of the value as a safe key (see SafeKey of string).</summary>
        public static string SafeKey(this object value, int max = 255) => SafeKey(value?.ToString(), max);

        public static string AntiInject(this string text, int length = -1, string blacklist = null) => TextUtility.AntiInject(text, length, blacklist);

        /// <summary>The text cut to letters, digits and '_' (for names of tables and columns).</summary>
        public static string Restrict(this string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return new string(text.Where(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_').ToArray());
        }

        public static string EncodeUrl(this string text) => string.IsNullOrEmpty(text) ? "" : Uri.EscapeDataString(text);

        public static string DecodeUrl(this string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            try { return Uri.UnescapeDataString(text.Replace('+', ' ')); }
            catch { return text; }
        }

        /// <summary>The bytes of Base64 text (a "data:...;base64," prefix is skipped).</summary>
        public static byte[] Base64(this string text)
        {
            if (string.IsNullOrEmpty(text)) return new byte[0];
            var comma = text.IndexOf(";base64,", StringComparison.OrdinalIgnoreCase);
            if (text.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0) text = text.Substring(comma + 8);
            return BytesUtility.FromBase64(text);
        }

        public static byte[] FromBase64(this string text) => BytesUtility.FromBase64(text);

        public static string ToBase64(this byte[] bytes) => BytesUtility.ToBase64(bytes);

        public static byte[] MD5(this byte[] bytes) => BytesUtility.MD5(bytes);

        /// <summary>The MD5 of the UTF-8 bytes of the text, as 32 lowercase hex digits.</summary>
        public static string MD5(this string text) => BytesUtility.ToX2(BytesUtility.MD5(TextUtility.Bytes(text)), false);

        /// <summary>The MD5 of the UTF-8 bytes of the text, as 32 hex digits.</summary>
        public static string MD5(this string text, bool upper) => BytesUtility.ToX2(BytesUtility.MD5(TextUtility.Bytes(text)), upper);

        /// <summary>Two hex digits per byte, lowercase unless upper.</summary>
        public static string X2(this byte[] bytes, bool upper = false) => BytesUtility.ToX2(bytes, upper);

        public static string ToHex(this byte[] bytes) => BytesUtility.ToX2(bytes, false);

        public static bool IsEmpty(this byte[] bytes) => bytes == null || bytes.Length == 0;

        public static bool NotEmpty(this byte[] bytes) => bytes != null && bytes.Length > 0;

        /// <summary>The first characters of the text, at most length of them ("" for null).</summary>
        public static string Left(this string text, int length)
        {
            if (string.IsNullOrEmpty(text) || length < 1) return "";
            return text.Length <= length ? text : text.Substring(0, length);
        }

        /// <summary>The text as a format, filled with the arguments.</summary>
        public static string Fill(this string format, params object[] args) => string.Format(format ?? "", args ?? new object[0]);

        public static string AssureEnds(this string text, string end = "/") => TextUtility.AssureEnds(text, end);

        public static string AssureStarts(this string text, string start = "/") => TextUtility.AssureStarts(text, start);

        /// <summary>The time the text holds, null when none.</summary>
        public static DateTime? AsDateTime(this string text) { var parsed = ClockUtility.Parse(text); return parsed == null ? (DateTime?)null : parsed.Value; }

        /// <summary>The Json that the text holds, or the Json of any other value.</summary>
        public static Json ToJson(this object value) => Apewer.Json.From(value);

        /// <summary>The object that the Json text holds.</summary>
        public static T ToObject<T>(this string text)
        {
            var json = Apewer.Json.From(text);
            return json == null ? default(T) : json.Object<T>();
        }

        public static bool In(this string text, params string[] values) => values != null && values.Contains(text);

        /// <summary>string.Format with the text as the format.</summary>
        public static string Format(this string format, params object[] args) => format == null ? null : string.Format(format, args);

        /// <summary>The texts joined by the separator ("," when none is given).</summary>
        public static string Join(this IEnumerable<string> texts, string separator = ",") => texts == null ? "" : string.Join(separator ?? "", texts);

        /// <summary>The texts joined by the separator; with removeEmpty, null and empty texts are left out.</summary>
        public static string Join(this IEnumerable<string> texts, string separator, bool removeEmpty) => texts == null ? "" : string.Join(separator ?? "", removeEmpty ? texts.Where(x => !string.IsNullOrEmpty(x)) : texts);

        /// <summary>The texts trimmed, without null or empty ones; with distinct, each text once.</summary>
        public static string[] Trim(this IEnumerable<string> texts, bool distinct = false)
        {
            if (texts == null) return new string[0];
            var trimmed = texts.Where(x => x != null).Select(x => x.Trim()).Where(x => x.Length > 0);
            return distinct ? trimmed.Distinct().ToArray() : trimmed.ToArray();
        }

    }
