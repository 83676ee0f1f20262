using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;

namespace One.MesReport.Cron
{
    internal static class Extensions
    {
        /// <summary>
        /// Items with a null or empty-string key are skipped. On a duplicate key the first item is
        /// kept, and a null input gives an empty dictionary.
        /// </summary>
        internal static Dictionary<TKey, TValue> Dictify<TKey, TValue>(this IEnumerable<TValue> items, Func<TValue, TKey> keyGetter)
        {
            var dict = new Dictionary<TKey, TValue>();
            if (items != null)
            {
                foreach (var item in items)
                {
                    var key = keyGetter(item);
                    if (key == null) continue;

                    var text = key as string;
                    if (text != null && text.IsEmpty()) continue;

                    if (!dict.ContainsKey(key)) dict.Add(key, item);
                }
            }
            return dict;
        }

        /// <summary>
        /// This returns the table name from the TableAttribute on the type, or null when the type
        /// has none.
        /// </summary>
        internal static string Table(this Type type)
        {
            var attribute = TableAttribute.Parse(type, true, false);
            if (attribute != null) return attribute.Name;
            return null;
        }

        /// <summary>
        /// Writes a log line with the object as its sender.
        /// </summary>
        internal static void Write(this object sender, params object[] content)
        {
            Logger.Default.Text(sender, content);
        }

        /// <summary>
        /// Converts a stamp to its DateTime.
        /// </summary>
        internal static System.DateTime DateTime(long stamp)
        {
            return ClockUtility.DateTime(stamp);
        }

        /// <summary>
        /// Formats a DateTime as text with the given parts.
        /// </summary>
        internal static string Lucid(System.DateTime value, bool date, bool time, bool second, bool millisecond)
        {
            return ClockUtility.Lucid(value, date, time, second, millisecond);
        }

        /// <summary>
        /// The hour of the first reading of a SCADA table at or after the given time, or null when
        /// there is none.
        /// </summary>
        internal static System.DateTime? NextReadingHour(this IDbClient scada, string table, System.DateTime from)
        {
            using (var query = scada.Query("select min(ReadTime) from " + table + " where ReadTime >= '" + Lucid(from, true, true, true, true) + "'"))
            {
                if (!query.Success) throw new SqlException(query);
                var min = query.DateTime(0, 0);
                if (!min) return null;
                var value = min.Value;
                return new System.DateTime(value.Year, value.Month, value.Day, value.Hour, 0, 0);
            }
        }
    }
}
