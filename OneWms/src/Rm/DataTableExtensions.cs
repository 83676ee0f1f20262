/*
 * Turns DataTable rows into new model instances. Each writable, non-indexed public property is
 * matched to the column of the same name, and the cell value is converted to the property's type.
 * DataTableToModels maps the rows in order through DataRowToModel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace One.Wms.Rm
{
    /// <summary>把查询结果的行填入模型：列名与属性名相同（不区分大小写）的属性取该列的值。</summary>
    public static class DataTableExtensions
    {
        public static List<T> DataTableToModels<T>(this DataTable table) where T : new()
        {
            var list = new List<T>();
            // A null table yields an empty list, never null.
            if (table == null) return list;
            foreach (DataRow row in table.Rows) list.Add(row.DataRowToModel<T>());
            return list;
        }

        public static T DataRowToModel<T>(this DataRow row) where T : new()
        {
            var model = new T();
            // A null row yields a model left at its default values.
            if (row == null) return model;
            var columns = row.Table.Columns;
            foreach (var property in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!property.CanWrite || property.GetIndexParameters().Length > 0) continue;
                // IndexOf falls back to a case-insensitive match, so property Status fills from a
                // column named status. Properties with no matching column are left alone.
                var index = columns.IndexOf(property.Name);
                if (index < 0) continue;
                var value = row[index];
                // Null and DBNull cells leave the property at its default.
                if (value == null || value is DBNull) continue;
                // Nullable types convert to their underlying type, so an int? property takes a
                // plain int.
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // A DateTime cell becomes yyyy-MM-dd HH:mm:ss text. An enum takes its value
                // through Int64, so a decimal 2 sets member 2. Other values are converted with
                // Convert.ChangeType, and values that are not IConvertible are skipped.
                if (type == typeof(string)) property.SetValue(model, value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss") : value.ToString());
                else if (type.IsEnum) property.SetValue(model, Enum.ToObject(type, Convert.ToInt64(value)));
                else if (type.IsInstanceOfType(value)) property.SetValue(model, value);
                else if (value is IConvertible) property.SetValue(model, Convert.ChangeType(value, type));
            }
            return model;
        }
    }
}
