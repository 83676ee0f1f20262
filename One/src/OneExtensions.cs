/*
 * Collects small static helpers grouped by numbers, text, time, collections and data sources, most
 * of them thin wrappers over Apewer utilities or IDbClient calls. Join, Trim, SplitValues and MD5
 * treat null input as empty and return empty results instead of throwing. Get builds a
 * parameterised IN query, taking the table name from the record type's Table attribute.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace One
{
    /// <summary>
    /// 常用的静态方法，也可经 using static 直接调用。
    /// <para>Int64 和 DateTime 是扩展方法，经 using static 引入时不会遮住 System.Int64 和 System.DateTime。</para>
    /// </summary>
    public static class OneExtensions
    {
        #region 数值

        public static int Int32(object value) => NumberUtility.Int32(value);

        /// <summary>转换为整数；泛型的参数使它在同时引入 Apewer 的文件中不与 Apewer 的同名方法冲突。</summary>
        public static long Int64<T>(this T value) => NumberUtility.Int64(value);

        /// <summary>查询结果第一行第一列的整数。</summary>
        public static long Int64(this IQuery query) => query == null || query.Rows < 1 ? 0L : query.Int64(0, 0);

        public static double Double(object value) => NumberUtility.Double(value);

        public static double Round(double value, int digits) => Math.Round(value, digits);

        #endregion

        #region 文本

        /// <summary>连接文本；removeEmpty 时跳过空文本。</summary>
        public static string Join(IEnumerable<string> texts, string separator = null, bool removeEmpty = false)
        {
            // Null input gives an empty string, and a null separator joins with nothing. For
            // example, ["a", "", "b"] with "," gives a,,b, or a,b with removeEmpty.
            if (texts == null) return "";
            if (removeEmpty) texts = texts.Where(x => !string.IsNullOrEmpty(x));
            return string.Join(separator ?? "", texts);
        }

        /// <summary>去除每个文本两端的空白；removeEmpty 时去除空文本。</summary>
        public static string[] Trim(IEnumerable<string> texts, bool removeEmpty = false)
        {
            if (texts == null) return new string[0];
            // Null items stay null rather than throwing, and whitespace-only items become empty,
            // so removeEmpty drops both.
            var trimmed = texts.Select(x => x == null ? null : x.Trim());
            if (removeEmpty) trimmed = trimmed.Where(x => !string.IsNullOrEmpty(x));
            return trimmed.ToArray();
        }

        public static string[] Distinct(IEnumerable<string> texts) => TextUtility.Distinct(texts);

        /// <summary>拆分以逗号、分号、空白或换行分隔的多个值，去除空值。</summary>
        public static string[] SplitValues(string text)
        {
            if (string.IsNullOrEmpty(text)) return new string[0];
            // Full-width commas and semicolons split as well, and RemoveEmptyEntries drops the
            // gaps; for example "a, b；;c" gives a, b and c.
            return text.Split(new char[] { ',', '，', ';', '；', '|', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>文本 UTF-8 字节的 MD5，32 位小写十六进制。</summary>
        public static string MD5(string text)
        {
            // A null text is hashed as an empty one, so both produce the same key.
            var hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""));
            // ToHexString yields upper case, so the result is lowered to keep every key in one
            // form.
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        #endregion

        #region 时间

        public static long Stamp(DateTime value) => ClockUtility.Stamp(value);

        public static string Lucid(DateTime value, bool date = true, bool time = true, bool second = true, bool millisecond = false)
            => ClockUtility.Lucid(value, date, time, second, millisecond);

        /// <summary>舍去分钟及更小的部分。</summary>
        public static DateTime AlignHour(DateTime value) => new DateTime(value.Year, value.Month, value.Day, value.Hour, 0, 0, value.Kind);

        /// <summary>查询结果中单元格的时间，没有时为 NULL。</summary>
        public static DateTime? DateTime(this IQuery query, int row, int column)
        {
            // A null query gives null.
            var value = query?.DateTime(row, column);
            if (value == null) return null;
            return value.Value;
        }

        #endregion

        #region 集合

        /// <summary>以 key 的结果为键生成字典，重复的键保留最后一项。</summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(IEnumerable<TValue> items, Func<TValue, TKey> key)
        {
            // For keys a, b, a, the second a is kept. Items whose key is null are skipped, because
            // a null key would make the Dictionary indexer throw.
            var dict = new Dictionary<TKey, TValue>();
            if (items == null) return dict;
            foreach (var item in items)
            {
                var k = key(item);
                if (k == null) continue;
                dict[k] = item;
            }
            return dict;
        }

        #endregion

        #region 数据源

        public static string Cell(IDbClient source, string sql, bool trim = true) => source.Cell(sql, trim);

        public static string[] Column(IDbClient source, string sql, bool trim = true) => source.Column(sql, trim);

        public static string BulkCopy<T>(IDbClient source, IEnumerable<T> records) => source.BulkCopy(records);

        /// <summary>按主键获取记录；flag 不为 0 时只取该标记的记录。</summary>
        public static T[] Get<T>(this IDbClient source, string[] keys, long flag = 0) where T : class, IRecord, new()
        {
            // Null or empty keys return an empty array without running a query.
            if (keys == null || keys.Length < 1) return new T[0];
            // The table name comes from the Table attribute and goes into the SQL text, while
            // every key is passed as a parameter.
            var table = TableAttribute.Parse<T>().Name;
            var parameters = new Dictionary<string, object>();
            // Keys become @k0, @k1 and so on, so three keys give where _key in (@k0, @k1, @k2).
            for (var i = 0; i < keys.Length; i++) parameters.Add("@k" + i, keys[i]);
            var sql = "select * from " + table + " where _key in (" + string.Join(", ", parameters.Keys) + ")";
            // A flag of 0 applies no flag filter, so by default matching records are returned
            // whatever their flag.
            if (flag != 0)
            {
                sql += " and _flag = @flag";
                parameters.Add("@flag", flag);
            }
            return source.Query<T>(sql, parameters);
        }

        #endregion
    }
}
