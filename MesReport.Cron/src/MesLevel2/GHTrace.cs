/*
 * Maps gh_trace in mes_level2_iface to objects holding a barcode, a line, an equipment code and a
 * curing time. The class derives from OneRecord.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesLevel2
{
    /// <summary>
    /// 固化记录：组件条码的固化时间，ID 为源数据的 Id。
    /// </summary>
    [Serializable]
    [Table("gh_trace", "mes_level2_iface")]
    public class GHTrace : OneRecord
    {
        [Column("id", ColumnType.Long)]
        public long ID { get; set; }

        [Column("barcode", ColumnType.NVarChar191)]
        public string Barcode { get; set; }

        [Column("line", ColumnType.NVarChar191)]
        public string Line { get; set; }

        [Column("equipment_code", ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        /// <summary>
        /// Has no ColumnType and is non-nullable, so GhTime is DateTime.MinValue whenever no value
        /// is set.
        /// </summary>
        [Column("gh_time")]
        public DateTime GhTime { get; set; }
    }
}
