using Apewer;
using Apewer.Source;
using System;

namespace One.GalvevexSCADA.LorriVex
{
    /// <summary>
    /// SCADA 的小牛串焊机实时数据（XNStringer_IIoT_RealData 表）：每台设备一行。
    /// </summary>
    [Serializable]
    [Table("XNStringer_IIoT_RealData")]
    public class XNStringer_IIoT_RealData
    {
        /// <summary>
        /// Each row is one device, matched by EquipmentCode.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string EquipmentName { get; set; }

        [Column]
        public DateTime LastModificationTime { get; set; }

        /// <summary>
        /// Temperatures and run times have a bare [Column], so Apewer picks the column type from
        /// double.
        /// </summary>
        [Column]
        public double A_WeldingTemp { get; set; }

        [Column]
        public double B_WeldingTemp { get; set; }

        [Column]
        public double A_Front_Heating_Temp { get; set; }

        [Column]
        public double A_Back_Heating_Temp { get; set; }

        [Column]
        public double B_Front_Heating_Temp { get; set; }

        [Column]
        public double B_Back_Heating_Temp { get; set; }

        [Column]
        public double A_RunTimes { get; set; }

        [Column]
        public double B_RunTimes { get; set; }

        [Column(ColumnType.Long)]
        public long Status { get; set; }

        /// <summary>
        /// Waitting, Run and Down are bool properties stored in Integer columns. Keep the column
        /// type if a property is renamed.
        /// </summary>
        [Column(ColumnType.Integer)]
        public bool Waitting { get; set; }

        [Column(ColumnType.Integer)]
        public bool Run { get; set; }

        [Column(ColumnType.Integer)]
        public bool Down { get; set; }

        [Column(ColumnType.Long)]
        public long TotalNumber { get; set; }

        /// <summary>
        /// Every total comes in a machine value and an A_/B_ pair. Nothing here makes the two sides
        /// add up to the machine value.
        /// </summary>
        [Column(ColumnType.Long)]
        public long A_TotalNumber { get; set; }

        [Column(ColumnType.Long)]
        public long B_TotalNumber { get; set; }

        [Column(ColumnType.Long)]
        public long BadNumber { get; set; }

        [Column(ColumnType.Long)]
        public long A_BadNumber { get; set; }

        [Column(ColumnType.Long)]
        public long B_BadNumber { get; set; }
    }
}
