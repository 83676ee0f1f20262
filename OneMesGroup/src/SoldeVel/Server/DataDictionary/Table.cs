/*
 * Represents one table of the data dictionary, built from a parsed table structure. It renders as
 * a Markdown heading followed by a three-column field table of name, type and caption.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace One.SoldeVel.Server.DataDictionary
{
    /// <summary>
    /// 表示数据字典中的数据表。
    /// </summary>
    [Serializable]
    public sealed class Table
    {
        /// <summary>
        /// 获取或设置数据表的注释。
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// 获取或设置数据表的名称。
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 获取或设置数据表的字段集合。
        /// </summary>
        public Field[] Fields { get; set; }

        /// <summary>
        /// 初始化 <see cref="Table"/> 的实例。
        /// </summary>
        public Table() { }

        /// <summary>
        /// 使用指定的数据表结构初始化 <see cref="Table"/> 的实例。
        /// </summary>
        /// <param name="structure">表示数据表结构的实例。</param>
        public Table(TableStructure structure)
        {
            if (structure == null) throw new ArgumentNullException(nameof(structure));
            // The caption comes from a caption attribute on the model type; without one, Caption
            // stays null.
            if (Attribute.GetCustomAttribute(structure.Model, typeof(CaptionAttribute)) is CaptionAttribute caption)
            {
                Caption = caption.Title;
            }
            // The name is lowercased here, and leading underscores are removed only when Trim is
            // called.
            TableName = structure.TableName.Lower();
            Fields = structure.Columns.Select(x => new Field(x)).ToArray();
        }

        /// <summary>
        /// 将数据表的定义信息转换为 Markdown。
        /// </summary>
        /// <param name="foot">表示 Markdown 中的换行的字符串。</param>
        public string ToMarkdown(string foot = "\r\n")
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("#### ");
            stringBuilder.Append(TableName ?? (""));
            stringBuilder.Append(foot);
            stringBuilder.Append(foot);
            // The header and alignment rows use left alignment. Each field row is added after its
            // own foot string, so the output ends without a trailing line break.
            stringBuilder.Append("| 字段 | 类型 | 名称 |");
            stringBuilder.Append(foot);
            stringBuilder.Append("| :-- | :-- | :-- |");
            if (Fields != null)
                foreach (var field in Fields)
                {
                    if (field == null) { continue; }
                    stringBuilder.Append(foot);
                    stringBuilder.Append("| ");
                    // For a field "_key" of type String, the row is "| _key | String | 行键 |". A
                    // missing type or caption is written as an empty cell.
                    stringBuilder.Append(field.FieldName.Lower() ?? (""));
                    stringBuilder.Append(" | ");
                    stringBuilder.Append(field.FieldType ?? (""));
                    stringBuilder.Append(" | ");
                    stringBuilder.Append(field.Caption ?? (""));
                    stringBuilder.Append(" |");
                }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 整理名称等信息。
        /// </summary>
        public void Trim()
        {
            // Every leading underscore is removed, so "__log" becomes "log" and a name made only
            // of underscores becomes empty. A null name is left as it is.
            if (TableName == null) return;
            while (TableName.StartsWith("_")) TableName = TableName.Substring(1);
        }
    }
}
