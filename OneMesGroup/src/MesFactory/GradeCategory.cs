/*
 * Despite its namespace, this maps _grade_category in mes_group and derives from RecordBase, not
 * FactoryRecord.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>业务参数的模板（等级类别）。</summary>
    [Serializable]
    [Table("_grade_category", "mes_group")]
    public class GradeCategory : RecordBase
    {

        [Column("_name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

    }

}
