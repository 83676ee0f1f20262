/*
 * Maps workshop rows of area in mes_factory: code, description and active flag, plus the Profile
 * inherited from FactoryRecord.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>车间。</summary>
    [Serializable]
    [Table("area", "mes_factory")]
    public class Area : FactoryRecord
    {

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
