/*
 * Maps one row of the framing_rd table to properties through Apewer's Table and Column attributes,
 * with no logic of its own. The underscore-prefixed columns hold the row's own key and reading
 * details. The PascalCase columns from Id to Remark carry the same names and types as the matching
 * properties of FramingRDData, plus an UpdateTime that FramingRDData does not have. The two types
 * can therefore be matched property by property for those columns, but FramingRDData's hourly H
 * columns and its EquipmentName, StatusCode and StatusName have no counterpart here.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 装框机每小时的产量和状态：每台设备每小时一行，取该小时内最后一次读数（Id 为读数的 Id，0 表示该小时没有读数）。
    /// </summary>
    [Serializable]
    [Table("framing_rd", "mes_report")]
    public class FramingRD : OneRecord
    {
        /// <summary>
        /// Code, Year, Month, Day and Hour together say which device and which clock hour the row
        /// stands for; the date parts are plain ints, not a DateTime.
        /// </summary>
        [Column("_code", ColumnType.NVarChar191)]
        public string Code { get; set; }

        [Column("_year", ColumnType.Integer)]
        public int Year { get; set; }

        [Column("_month", ColumnType.Integer)]
        public int Month { get; set; }

        [Column("_day", ColumnType.Integer)]
        public int Day { get; set; }

        [Column("_hour", ColumnType.Integer)]
        public int Hour { get; set; }

        [Column("_name", ColumnType.NVarChar191)]
        public string Name { get; set; }

        /// <summary>
        /// Read, like every long here, starts at 0 on a new instance, so an unset value and a
        /// stored 0 cannot be told apart.
        /// </summary>
        [Column("_read", ColumnType.Long)]
        public long Read { get; set; }

        [Column("_read_lucid", ColumnType.NVarChar191)]
        public string ReadLucid { get; set; }

        /// <summary>
        /// ReadDT is a non-nullable DateTime, so a row with no reading still carries
        /// default(DateTime) rather than null.
        /// </summary>
        [Column("_read_dt")]
        public DateTime ReadDT { get; set; }

        [Column("_machine_state_desc", ColumnType.NVarChar191)]
        public string MachineStateDesc { get; set; }

        [Column("UpdateTime")]
        public DateTime UpdateTime { get; set; }

        [Column("Id", ColumnType.Long)]
        public long Id { get; set; }

        [Column("OkQty", ColumnType.Long)]
        public long OkQty { get; set; }

        [Column("NgQty", ColumnType.Long)]
        public long NgQty { get; set; }

        /// <summary>
        /// Oee through OkRate are doubles whose Column attribute names no ColumnType, unlike the
        /// long and int columns around them.
        /// </summary>
        [Column("Oee")]
        public double Oee { get; set; }

        [Column("Av")]
        public double Av { get; set; }

        [Column("LF")]
        public double LF { get; set; }

        [Column("Me")]
        public double Me { get; set; }

        [Column("Se")]
        public double Se { get; set; }

        [Column("PerformanceEfficiency")]
        public double PerformanceEfficiency { get; set; }

        [Column("MachineState", ColumnType.Integer)]
        public int MachineState { get; set; }

        [Column("StandardOutput")]
        public double StandardOutput { get; set; }

        [Column("CycleTime")]
        public double CycleTime { get; set; }

        [Column("OkRate")]
        public double OkRate { get; set; }

        [Column("DayShiftOkQty", ColumnType.Long)]
        public long DayShiftOkQty { get; set; }

        [Column("NightShiftOkQty", ColumnType.Long)]
        public long NightShiftOkQty { get; set; }

        [Column("DayShiftNgQty", ColumnType.Long)]
        public long DayShiftNgQty { get; set; }

        [Column("NightShiftNgQty", ColumnType.Long)]
        public long NightShiftNgQty { get; set; }

        [Column("DeviceId", ColumnType.Long)]
        public long DeviceId { get; set; }

        [Column("EquipmentCode", ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column("CreateTime")]
        public DateTime CreateTime { get; set; }

        [Column("CreateUserId", ColumnType.Long)]
        public long CreateUserId { get; set; }

        [Column("UpdateUserId", ColumnType.Long)]
        public long UpdateUserId { get; set; }

        [Column("Remark", ColumnType.NVarChar191)]
        public string Remark { get; set; }
    }
}
