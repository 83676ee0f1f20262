// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.

using System;
using System.Data;
using System.Globalization;

namespace Apewer.Source
{

    /// <summary>The result of a query over a DataTable.</summary>
    internal class Query : IQuery
    {

        DataTable _table;

        public Query(DataTable table)
        {
            _table = table ?? new DataTable();
            Success = true;
        }

        public Query(Exception exception)
        {
            _table = new DataTable();
            Success = false;
            Message = exception?.Message ?? "";
        }

        public Query(bool success, string message)
        {
            _table = new DataTable();
            Success = success;
            Message = message;
        }

        public bool Success { get; private set; }

        public string Message { get; private set; }

        public int Rows => _table.Rows.Count;

        public int Columns => _table.Columns.Count;

        public DataTable Table => _table;

        public object Value(int row = 0, int column = 0)
        {
            if (row < 0 || row >= _table.Rows.Count) return null;
            if (column < 0 || column >= _table.Columns.Count) return null;
            var value = _table.Rows[row][column];
            return value is DBNull ? null : value;
        }

        public object Value(int row, string column)
        {
            if (string.IsNullOrEmpty(column)) return null;
            var index = _table.Columns.IndexOf(column);
            return index < 0 ? null : Value(row, index);
        }

        static string ToText(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return s;
                case DateTime dt: return dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case byte[] bytes: return Convert.ToBase64String(bytes);
                case bool b: return b ? "1" : "0";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        static decimal ToDecimal(object value)
        {
            switch (value)
            {
                case null: return 0;
                case string s: return decimal.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
                case DateTime _: return 0;
                case bool b: return b ? 1 : 0;
                default:
                    try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
                    catch { return 0; }
            }
        }

        static double ToDouble(object value)
        {
            switch (value)
            {
                case null: return 0;
                case double d: return d;
                case float f: return f;
                case string s: return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0;
                default: return (double)ToDecimal(value);
            }
        }

        static Class<DateTime> ToDateTime(object value)
        {
            switch (value)
            {
                case null: return null;
                case DateTime dt: return new Class<DateTime>(dt);
                case DateTimeOffset dto: return new Class<DateTime>(dto.DateTime);
                case string s:
                    if (System.DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)) return new Class<DateTime>(parsed);
                    return null;
                default: return null;
            }
        }

        internal static long ToInt64(object value)
        {
            var d = ToDecimal(value);
            if (d > long.MaxValue || d < long.MinValue) return 0;
            return (long)Math.Truncate(d);
        }

        internal static int ToInt32(object value)
        {
            var d = ToDecimal(value);
            if (d > int.MaxValue || d < int.MinValue) return 0;
            return (int)Math.Truncate(d);
        }

        public string Text(int row = 0, int column = 0) => ToText(Value(row, column));

        public string Text(int row, string column) => ToText(Value(row, column));

        public int Int32(int row = 0, int column = 0) => ToInt32(Value(row, column));

        public int Int32(int row, string column) => ToInt32(Value(row, column));

        public long Int64(int row = 0, int column = 0) => ToInt64(Value(row, column));

        public long Int64(int row, string column) => ToInt64(Value(row, column));

        public double Double(int row = 0, int column = 0) => ToDouble(Value(row, column));

        public double Double(int row, string column) => ToDouble(Value(row, column));

        public decimal Decimal(int row = 0, int column = 0) => ToDecimal(Value(row, column));

        public decimal Decimal(int row, string column) => ToDecimal(Value(row, column));

        public Class<DateTime> DateTime(int row = 0, int column = 0) => ToDateTime(Value(row, column));

        public Class<DateTime> DateTime(int row, string column) => ToDateTime(Value(row, column));

        internal static string TextOf(object value) => ToText(value);

        public T[] Fill<T>() => SourceUtility.Fill<T>(this);

        public object[] Fill(Type model) => SourceUtility.Fill(this, model);

        public ObjectSet[] ObjectSet() => SourceUtility.ObjectSet(this);

        public void Dispose() => _table?.Dispose();

    }

}
