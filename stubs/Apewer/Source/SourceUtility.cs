// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Apewer.Source
{

    /// <summary>Helpers over the clients and their results.</summary>
    public static class SourceUtility
    {

        #region Text

        /// <summary>Makes a text safe inside a quoted SQL literal; bytes &gt; 0 cuts it to that many UTF-8 bytes first.</summary>
        public static string Escape(this string text, int bytes = 0)
        {
            if (string.IsNullOrEmpty(text)) return text;
            if (bytes > 0 && Encoding.UTF8.GetByteCount(text) > bytes)
            {
                var length = text.Length;
                while (length > 0 && Encoding.UTF8.GetByteCount(text.Substring(0, length)) > bytes) length--;
                text = text.Substring(0, length);
            }
            return text.Replace("\0", "").Replace("'", "''");
        }

        #endregion

        #region Client

        public static string InTransaction(IDbClient client, Action action)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            return client.InTransaction(action);
        }

        public static string InTransaction(IDbClient client, Func<string> func)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            return client.InTransaction(func);
        }

        public static IExecute Execute(IDbClient client, string sql, object parameters = null, bool autoTransaction = false)
        {
            if (client == null) return new Execute(false, "The client is null.");
            return client.Execute(sql, parameters, autoTransaction);
        }

        #endregion

        #region Fill

        static Dictionary<string, PropertyInfo> Setters(Type type)
        {
            var setters = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            var structure = TableStructure.Parse(type) ?? TableStructure.Parse(type, false, true);
            if (structure != null)
            {
                foreach (var column in structure.Columns) setters[column.Field] = column.Property;
                foreach (var column in structure.Columns) if (!setters.ContainsKey(column.Property.Name)) setters[column.Property.Name] = column.Property;
            }
            return setters;
        }

        static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(byte[]);
        }

        /// <summary>Converts a cell to the type of a property.</summary>
        internal static object Convert(object value, Type type)
        {
            if (value is DBNull) value = null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null) return null;
            if (target.IsInstanceOfType(value)) return value;
            try
            {
                if (target == typeof(string)) return Query.TextOf(value);
                if (target == typeof(bool))
                {
                    if (value is string s) return s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                    return Query.ToInt64(value) != 0;
                }
                if (target.IsEnum) return Enum.ToObject(target, Query.ToInt64(value));
                if (target == typeof(DateTime))
                {
                    if (value is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)) return dt;
                    return null;
                }
                if (target == typeof(Guid)) return Guid.Parse(value.ToString());
                if (target == typeof(byte[])) return value is string text ? Encoding.UTF8.GetBytes(text) : null;
                if (value is string number)
                {
                    number = number.Trim();
                    if (number.Length < 1) return null;
                    if (!decimal.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                        return target == typeof(double) && double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var dd) ? dd : (object)null;
                    value = d;
                }
                if (value is DateTime && target != typeof(DateTime)) return null;
                if (target == typeof(int) || target == typeof(long) || target == typeof(short) || target == typeof(byte))
                    value = Math.Truncate(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture));
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Makes one instance of a type per row, setting the properties whose column (or name) the row has.</summary>
        public static object[] Fill(this IQuery query, Type model)
        {
            if (query == null || model == null || !query.Success) return new object[0];
            var rows = new object[query.Rows];
            if (IsScalar(model))
            {
                for (var r = 0; r < rows.Length; r++) rows[r] = Convert(query.Value(r, 0), model);
                return rows;
            }
            var setters = Setters(model);
            var columns = new PropertyInfo[query.Columns];
            for (var c = 0; c < columns.Length; c++)
            {
                var name = query.Table.Columns[c].ColumnName;
                if (setters.TryGetValue(name, out var property) && property.CanWrite) columns[c] = property;
            }
            for (var r = 0; r < rows.Length; r++)
            {
                var record = Activator.CreateInstance(model, true);
                for (var c = 0; c < columns.Length; c++)
                {
                    var property = columns[c];
                    if (property == null) continue;
                    var value = Convert(query.Value(r, c), property.PropertyType);
                    if (value == null && property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null) continue;
                    property.SetValue(record, value);
                }
                rows[r] = record;
            }
            return rows;
        }

        public static T[] Fill<T>(this IQuery query)
        {
            var rows = Fill(query, typeof(T));
            var array = new T[rows.Length];
            for (var i = 0; i < rows.Length; i++) array[i] = rows[i] == null ? default(T) : (T)rows[i];
            return array;
        }

        /// <summary>The rows of a query as sets of column name and value.</summary>
        public static ObjectSet[] ObjectSet(this IQuery query)
        {
            if (query == null || !query.Success) return new ObjectSet[0];
            var rows = new ObjectSet[query.Rows];
            for (var r = 0; r < rows.Length; r++)
            {
                var row = new ObjectSet(false, false);
                for (var c = 0; c < query.Columns; c++) row[query.Table.Columns[c].ColumnName] = query.Value(r, c);
                rows[r] = row;
            }
            return rows;
        }

        #endregion

        #region DataTable

        /// <summary>A DataTable of the records' columns (the [Column] names, or the property names).</summary>
        public static DataTable DataTable<T>(this IEnumerable<T> records, string tableName = null)
        {
            var table = new DataTable(tableName ?? "");
            if (records == null) return table;
            var items = records.Where(x => x != null).ToArray();
            var type = items.Length > 0 ? items[0].GetType() : typeof(T);
            var structure = TableStructure.Parse(type) ?? TableStructure.Parse(type, false, true);
            if (string.IsNullOrEmpty(tableName)) table.TableName = structure.TableName;
            var columns = structure.Columns.Where(x => !x.Incremental).ToArray();
            foreach (var column in columns)
            {
                var t = Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
                if (t.IsEnum) t = typeof(long);
                table.Columns.Add(column.Field, t);
            }
            foreach (var item in items)
            {
                var values = new object[columns.Length];
                for (var i = 0; i < columns.Length; i++) values[i] = DbClient.ToParameter(columns[i], item) ?? DBNull.Value;
                table.Rows.Add(values);
            }
            return table;
        }

        #endregion

    }

}
