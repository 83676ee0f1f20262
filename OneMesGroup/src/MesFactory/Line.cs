/*
 * Maps production line rows in mes_factory: line id and description, the area it sits in by code
 * and description, an active flag, and the Profile.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>产线。</summary>
    [Serializable]
    [Table("line", "mes_factory")]
    public class Line : FactoryRecord
    {

        [Column("line_id", ColumnType.NVarChar, 191)]
        public string line_id { get; set; }

        [Column("line_desc", ColumnType.NVarChar, 191)]
        public string line_desc { get; set; }

        [Column("area_code", ColumnType.NVarChar, 191)]
        public string area_code { get; set; }

        [Column("area_desc", ColumnType.NVarChar, 191)]
        public string area_desc { get; set; }

        /// <summary>
        /// Numeric, not a bool.
        /// </summary>
        [Column("active_flag", ColumnType.Long)]
        public long active_flag { get; set; }

    }

}
