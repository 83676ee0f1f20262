/*
 * String and list helpers: TrimDate turns timestamp text into space-separated text, Escape removes
 * a fixed set of quote, backslash, control and at-sign characters, and Add appends a key/value
 * pair to a list.
 */
using System;
using System.Collections.Generic;

public static class ExtendedMethods {

    public static string TrimDate(this string datetime) {
        if (string.IsNullOrEmpty(datetime)) return "";
        // Null or empty input gives an empty string; 1T2Z becomes 1 2, because the trailing space
        // left by the replaced Z is trimmed.
        return datetime.Replace("T", " ").Replace("Z", " ").Trim();
    }

    public static string Escape(this string text) {
        if (string.IsNullOrEmpty(text)) return text;
        var length = text.Length;
        var chars = text.ToCharArray();
        var buffer = new char[length];
        int listed = 0;
        for (int i = 0; i < length; i++) {
            var c = chars[i];
            // Matching characters are dropped, not escaped, so a'b"c becomes abc.
            if (c == '\\' || c == '\'' || c == '"' || c == '\n' || c == '\r' || c == '\b' || c == '\t' || c == '\f' || c == '@') continue;
            buffer[listed] = c;
            listed += 1;
        }
        if (listed < 1) return "";
        return new string(buffer, 0, listed);
    }

    /// <summary>
    /// A null list is ignored instead of throwing.
    /// </summary>
    public static void Add<TKey, TValue>(this List<KeyValuePair<TKey, TValue>> kvps, TKey key, TValue value) {
        if (kvps == null) return;
        kvps.Add(new KeyValuePair<TKey, TValue>(key, value));
    }
}
