/*
 * Maps a row of mes_report's variable table, a setting name with its text value, which Variables
 * reads and writes.
 */
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 报表的变量（设置项）：按名称保存一个文本值。
    /// </summary>
    [Serializable]
    [Table("variable", "mes_report")]
    public class Variable : OneRecord
    {
        [Column("_name", ColumnType.NVarChar191)]
        public string Name { get; set; }

        [Column("_value", ColumnType.Text)]
        public string Value { get; set; }
    }
}
