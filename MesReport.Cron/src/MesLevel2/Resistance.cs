/*
 * Maps one row of the resistance table in mes_level2_iface, and each Column string, not the
 * property name, is the stored column name.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesLevel2
{
    /// <summary>
    /// 工装电阻数据记录，ID 为源数据的 Id。
    /// </summary>
    [Serializable]
    [Table("resistance", "mes_level2_iface")]
    public class Resistance : OneRecord
    {
        [Column("id", ColumnType.Long)]
        public long ID { get; set; }

        [Column("barcode", ColumnType.NVarChar191)]
        public string Barcode { get; set; }

        /// <summary>
        /// Both the tool value and the resistance value are stored as text up to 191 characters, so
        /// numeric comparison needs parsing first.
        /// </summary>
        [Column("tool_val", ColumnType.NVarChar191)]
        public string ToolVal { get; set; }

        [Column("resistance_val", ColumnType.NVarChar191)]
        public string ResistanceVal { get; set; }

        [Column("equipment_code", ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column("create_time")]
        public DateTime CreateTime { get; set; }
    }
}
