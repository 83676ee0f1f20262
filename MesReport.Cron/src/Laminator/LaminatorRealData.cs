/*
 * Maps LaminatorRealData rows, a current snapshot for each equipment and cavity, to objects with a
 * text status, a nullable phase time and a subset of the columns LaminatorData keeps per phase.
 * All values except PhaseTime are NVarChar191 text.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.Laminator
{
    /// <summary>
    /// 层压机的实时数据（LaminatorRealData 表）：每台层压机每个腔体一行。
    /// </summary>
    [Serializable]
    [Table("LaminatorRealData")]
    public class LaminatorRealData
    {
        [Column(ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Cavity { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Status { get; set; }

        /// <summary>
        /// Nullable, so a cavity without a current phase time reads as null.
        /// </summary>
        [Column]
        public DateTime? PhaseTime { get; set; }

        /// <summary>
        /// These column names match those in LaminatorData, so the two can be compared field by
        /// field, though both sides are text and need parsing first.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string LaminateTimeValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string TemperatureSettingValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string HotFurnaceTemperature { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string VacuumTimeValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Pressure1SettingValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Pressure2SettingValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Pressure3SettingValue { get; set; }
    }
}
