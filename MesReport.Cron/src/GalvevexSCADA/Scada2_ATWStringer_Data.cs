using Apewer;
using Apewer.Source;
using System;

namespace One.GalvevexSCADA
{
    /// <summary>
    /// SCADA 的奥特维串焊机数据（Scada2_ATWStringer_Data 表）：状态和累计的 OK、NG 串数。EquipmentName 由查询关联设备表得到。
    /// </summary>
    [Serializable]
    [Table("Scada2_ATWStringer_Data")]
    public class Scada2_ATWStringer_Data
    {
        [Column(ColumnType.Long)]
        public long Id { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string EquipmentName { get; set; }

        /// <summary>
        /// Status is an int here, while the SCADA status elsewhere in this assembly is read as
        /// long.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        /// <summary>
        /// The OK and NG counts are stored as NVarChar191 text and have to be parsed before doing
        /// arithmetic.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string OKString { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string NGString { get; set; }

        [Column]
        public DateTime ReadTime { get; set; }
    }
}
