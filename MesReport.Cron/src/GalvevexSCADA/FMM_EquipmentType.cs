using Apewer;
using Apewer.Source;
using System;

namespace One.GalvevexSCADA
{
    /// <summary>
    /// SCADA 的设备类型（FMM_EquipmentType 表）。
    /// </summary>
    [Serializable]
    [Table("FMM_EquipmentType")]
    public class FMM_EquipmentType
    {
        /// <summary>
        /// Mapped as ColumnType.Long, so Id holds a 64-bit value.
        /// </summary>
        [Column(ColumnType.Long)]
        public long Id { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Code { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Name { get; set; }
    }
}
