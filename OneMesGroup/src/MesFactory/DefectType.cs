/*
 * Maps defect type rows in mes_factory: a numeric type id and description, the GroupId of its
 * group and an enabled flag.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>不良小类。</summary>
    [Serializable]
    [Table("defect_type", "mes_factory")]
    public class DefectType : FactoryRecord
    {

        [Column("enabled", ColumnType.Long)]
        public long Enabled { get; set; }

        /// <summary>
        /// Same type as DefectGroup.GroupId.
        /// </summary>
        [Column("group_id", ColumnType.Long)]
        public long GroupId { get; set; }

        [Column("type_id", ColumnType.Long)]
        public long TypeId { get; set; }

        [Column("type_desc", ColumnType.NVarChar, 191)]
        public string TypeDesc { get; set; }

    }

}
