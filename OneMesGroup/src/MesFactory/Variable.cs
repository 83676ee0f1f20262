/*
 * Maps a name/value row of the variable table in mes_factory. Both columns are text, so callers
 * convert numbers themselves, as Variables does.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>聚合库的变量：同步进度等，按名称保存，主键即名称。</summary>
    [Serializable]
    [Table("variable", "mes_factory")]
    public class Variable : FactoryRecord
    {

        [Column("name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("value", ColumnType.NVarChar, 191)]
        public string Value { get; set; }

    }

}
