/*
 * Maps LaminatorData table rows to objects with a long ID, lot, equipment and cavity identifiers,
 * an integer completion flag and a set of nullable timestamps. Every process reading, whether
 * temperature, pressure, vacuum or time, is an NVarChar191 text column, so any code that computes
 * with these values has to parse them itself and cope with empty or malformed text. The Table
 * attribute names only LaminatorData.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.Laminator
{
    /// <summary>
    /// 层压机的层压数据（LaminatorData 表，部分层压机为 LaminationData 表）：每个组件每个层压阶段一行。
    /// </summary>
    [Serializable]
    [Table("LaminatorData")]
    public class LaminatorData
    {
        [Column(ColumnType.Long)]
        public long ID { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string LotNumber { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Cavity { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string CavityNo { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string LaminatePhase { get; set; }

        /// <summary>
        /// IsCompleted is an int flag and CompleteTime is a separate nullable column; nothing in
        /// this class keeps the two consistent.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int IsCompleted { get; set; }

        /// <summary>
        /// Nullable, so a missing time reads as null rather than as DateTime.MinValue, which is
        /// what the non-nullable times in EquipmentAlarm fall back to.
        /// </summary>
        [Column]
        public DateTime? PhaseTime { get; set; }

        [Column]
        public DateTime? CompleteTime { get; set; }

        [Column]
        public DateTime? CreateTime { get; set; }

        [Column]
        public DateTime? EditTime { get; set; }

        [Column]
        public DateTime? LoadTime { get; set; }

        /// <summary>
        /// Another int flag, stored as a number rather than a bool.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int IsDefault { get; set; }

        /// <summary>
        /// From here on the parameters are text; a value such as "145.5" has to be parsed by the
        /// reader, and culture-sensitive parsing can misread the decimal separator.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string HotFurnaceTemperature { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string AerationTimeValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string AverageTemperature { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string DownPressureValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string DownVacuumPSGValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string DownVacuumValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Editor { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string LaminateTimeValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Position { get; set; }

        /// <summary>
        /// Each of the three pressure stages has a DelayValue and a SettingValue column, and the
        /// DelayminValue columns at the end add a third column per stage.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string Pressure1DelayValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Pressure1SettingValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Pressure2DelayValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Pressure2SettingValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Pressure3DelayValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Pressure3SettingValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string ProductSize { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string RouteOperationName { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string TemperatureSettingValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string ThimbleTimeValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string UpPressureValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string UpVacuumDelayTime { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string UpVacuumValue { get; set; }

        /// <summary>
        /// VacuumTimeValue and VacuumTimeMinValue are separate columns, parallel to the per-stage
        /// delay pairs.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string VacuumTimeValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string VacuumTimeMinValue { get; set; }

        /// <summary>
        /// The lowercase "min" here differs from VacuumTimeMinValue; keep the spelling, since the
        /// Column attribute gives no separate column name.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string Pressure1DelayminValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Pressure2DelayminValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Pressure3DelayminValue { get; set; }
    }
}
