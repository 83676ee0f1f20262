/*
 * Describes one column of a data dictionary table, built from a source column attribute. The
 * constructor copies the lowercased column name, the property's CLR type name and the title of an
 * optional caption attribute. The Caption getter replaces the stored caption with a fixed label
 * for a few reserved column names.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Reflection;

namespace One.SoldeVel.Server.DataDictionary
{
    /// <summary>
    /// 表示数据表的字段。
    /// </summary>
    [Serializable]
    public sealed class Field
    {
        private string _caption;

        /// <summary>
        /// 获取或设置字段的备注。
        /// </summary>
        public string Caption
        {
            get
            {
                // Matching uses the lowercased name, so "_Key" and "_KEY" both give 行键. Any other
                // name returns the stored caption, which stays null when the property has no
                // caption attribute.
                switch (FieldName.Lower())
                {
                    case "_key": return "行键";
                    case "_flag": return "行标记";
                    case "_profile":
                    case "profile":
                        return "配置文件";
                    default: return _caption;
                }
            }

            set
            {
                _caption = value;
            }
        }

        /// <summary>
        /// 获取或设置字段的名称。
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 获取或设置字段的数据类型。
        /// </summary>
        public string FieldType { get; set; }

        /// <summary>
        /// 初始化数据字典区域的实例。
        /// </summary>
        public Field() { }

        /// <summary>
        /// 使用指定的源码数据字段来初始化数据字典字段实例。
        /// </summary>
        /// <param name="column">源码数据表字段。</param>
        public Field(ColumnAttribute column)
        {
            if (column == null) throw new ArgumentNullException(nameof(column));
            if (Attribute.GetCustomAttribute(column.Property, typeof(CaptionAttribute)) is CaptionAttribute caption)
            {
                Caption = caption?.Title;
            }
            FieldName = column.Field.Lower();
            // This is the short CLR type name, such as "Int32" for int or "Nullable`1" for int?.
            FieldType = column.Property.PropertyType.Name;
        }

        /// <summary>
        /// 整理字段名称或标题等信息。
        /// </summary>
        public void Trim()
        {
            var fieldName = FieldName;
        }
    }
}
