/*
 * Maps defect group rows in mes_factory: a numeric group id, its description and an enabled flag,
 * per factory Profile.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>不良大类。</summary>
    [Serializable]
    [Table("defect_group", "mes_factory")]
    public class DefectGroup : FactoryRecord
    {

        [Column("enabled", ColumnType.Long)]
        public long Enabled { get; set; }

        [Column("group_id", ColumnType.Long)]
        public long GroupId { get; set; }

        [Column("group_desc", ColumnType.NVarChar, 191)]
        public string GroupDesc { get; set; }

    }

}
