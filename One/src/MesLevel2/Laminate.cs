/*
 * Maps one lamination record to the laminate table in mes_level2_iface through Apewer's Table and
 * Column attributes, and implements ILaminate so it can be handled like the history record. Key
 * comes from OneRecord, since the class declares none of its own. Process values such as
 * pressures, temperatures, vacuum readings and times are stored as NVarChar191 text, not numbers.
 * Only ID, AreaNo, IsCompleted and IsDefault are numeric, and the five time columns are nullable
 * DateTime.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesLevel2
{
    /// <summary>
    /// 层压记录：每个组件序列号（LotNumber）在每个车间保留最后一次层压，ID 为层压数据源中的 ID。
    /// </summary>
    [Serializable]
    [Table("laminate", "mes_level2_iface")]
    public class Laminate : OneRecord, ILaminate
    {
        /// <summary>
        /// Stored as a long column and distinct from the Key inherited from OneRecord.
        /// </summary>
        [Column("id", ColumnType.Long)]
        public long ID { get; set; }

        /// <summary>
        /// Integer column that also satisfies ILaminate.AreaNo.
        /// </summary>
        [Column("areano", ColumnType.Integer)]
        public int AreaNo { get; set; }

        [Column("areacode", ColumnType.NVarChar191)]
        public string AreaCode { get; set; }

        /// <summary>
        /// The column name keeps mixed case, unlike the lower-case id, areano and areacode columns
        /// above.
        /// </summary>
        [Column("LotNumber", ColumnType.NVarChar191)]
        public string LotNumber { get; set; }

        [Column("EquipmentCode", ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column("Cavity", ColumnType.NVarChar191)]
        public string Cavity { get; set; }

        [Column("LaminatePhase", ColumnType.NVarChar191)]
        public string LaminatePhase { get; set; }

        /// <summary>
        /// An integer flag column, not a bool.
        /// </summary>
        [Column("IsCompleted", ColumnType.Integer)]
        public int IsCompleted { get; set; }

        /// <summary>
        /// The time columns give no ColumnType, unlike the others; being nullable, each can hold no
        /// time at all.
        /// </summary>
        [Column("PhaseTime")]
        public DateTime? PhaseTime { get; set; }

        [Column("CompleteTime")]
        public DateTime? CompleteTime { get; set; }

        [Column("CreateTime")]
        public DateTime? CreateTime { get; set; }

        [Column("EditTime")]
        public DateTime? EditTime { get; set; }

        [Column("LoadTime")]
        public DateTime? LoadTime { get; set; }

        /// <summary>
        /// Another integer flag column rather than a bool.
        /// </summary>
        [Column("IsDefault", ColumnType.Integer)]
        public int IsDefault { get; set; }

        /// <summary>
        /// From here on every setting and reading is kept as NVarChar191 text, so any numeric use
        /// needs parsing first.
        /// </summary>
        [Column("HotFurnaceTemperature", ColumnType.NVarChar191)]
        public string HotFurnaceTemperature { get; set; }

        [Column("AerationTimeValue", ColumnType.NVarChar191)]
        public string AerationTimeValue { get; set; }

        [Column("AverageTemperature", ColumnType.NVarChar191)]
        public string AverageTemperature { get; set; }

        [Column("DownPressureValue", ColumnType.NVarChar191)]
        public string DownPressureValue { get; set; }

        [Column("DownVacuumPSGValue", ColumnType.NVarChar191)]
        public string DownVacuumPSGValue { get; set; }

        [Column("DownVacuumValue", ColumnType.NVarChar191)]
        public string DownVacuumValue { get; set; }

        [Column("Editor", ColumnType.NVarChar191)]
        public string Editor { get; set; }

        [Column("LaminateTimeValue", ColumnType.NVarChar191)]
        public string LaminateTimeValue { get; set; }

        [Column("Position", ColumnType.NVarChar191)]
        public string Position { get; set; }

        [Column("Pressure1DelayValue", ColumnType.NVarChar191)]
        public string Pressure1DelayValue { get; set; }

        [Column("Pressure1SettingValue", ColumnType.NVarChar191)]
        public string Pressure1SettingValue { get; set; }

        [Column("Pressure2DelayValue", ColumnType.NVarChar191)]
        public string Pressure2DelayValue { get; set; }

        [Column("Pressure2SettingValue", ColumnType.NVarChar191)]
        public string Pressure2SettingValue { get; set; }

        [Column("Pressure3DelayValue", ColumnType.NVarChar191)]
        public string Pressure3DelayValue { get; set; }

        [Column("Pressure3SettingValue", ColumnType.NVarChar191)]
        public string Pressure3SettingValue { get; set; }

        [Column("ProductSize", ColumnType.NVarChar191)]
        public string ProductSize { get; set; }

        [Column("RouteOperationName", ColumnType.NVarChar191)]
        public string RouteOperationName { get; set; }

        [Column("TemperatureSettingValue", ColumnType.NVarChar191)]
        public string TemperatureSettingValue { get; set; }

        [Column("ThimbleTimeValue", ColumnType.NVarChar191)]
        public string ThimbleTimeValue { get; set; }

        [Column("UpPressureValue", ColumnType.NVarChar191)]
        public string UpPressureValue { get; set; }

        [Column("UpVacuumDelayTime", ColumnType.NVarChar191)]
        public string UpVacuumDelayTime { get; set; }

        [Column("UpVacuumValue", ColumnType.NVarChar191)]
        public string UpVacuumValue { get; set; }

        [Column("VacuumTimeValue", ColumnType.NVarChar191)]
        public string VacuumTimeValue { get; set; }

        [Column("VacuumTimeMinValue", ColumnType.NVarChar191)]
        public string VacuumTimeMinValue { get; set; }

        /// <summary>
        /// These three column names spell min in lower case, unlike VacuumTimeMinValue; the name in
        /// the Column attribute is what maps to the table.
        /// </summary>
        [Column("Pressure1DelayminValue", ColumnType.NVarChar191)]
        public string Pressure1DelayminValue { get; set; }

        [Column("Pressure2DelayminValue", ColumnType.NVarChar191)]
        public string Pressure2DelayminValue { get; set; }

        [Column("Pressure3DelayminValue", ColumnType.NVarChar191)]
        public string Pressure3DelayminValue { get; set; }
    }
}
