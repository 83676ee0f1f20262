/*
 * Holds one laminator's shift row, mixing mapped columns with in-memory properties that track
 * saving. The change marks for chamber B1, chamber B2 and yield combine into Setted, while IsNew,
 * Saved and WksDesc are plain properties with no column.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 层压机每班次的看板数据：每台层压机每个班次一行，两个腔体（B1、B2）的工艺参数和班次产量。
    /// </summary>
    [Serializable]
    [Table("laminator_shiftly_info", "mes_report")]
    public class LaminatorShiftlyInfo : OneRecord, IRecordStamp
    {
        /// <summary>
        /// Returns the current time as a stamp, so each call can give a new value.
        /// </summary>
        public long GenerateStamp()
        {
            return DateTime.Now.Stamp();
        }

        /// <summary>新建的行（不是列）。</summary>
        public bool IsNew { get; set; }

        /// <summary>已存在于数据库中（不是列）。</summary>
        public bool Saved { get; set; }

        /// <summary>
        /// Marks a change to the chamber B1 values; Setted is true if any one of the three marks is
        /// set.
        /// </summary>
        public bool SettedB1 { get; set; }

        public bool SettedB2 { get; set; }

        public bool SettedYield { get; set; }

        /// <summary>腔体参数或产量有更新时需要保存。</summary>
        public bool Setted => SettedB1 || SettedB2 || SettedYield;

        /// <summary>工位描述（不是列）。</summary>
        public string WksDesc { get; set; }

        /// <summary>
        /// Created and Updated are long stamps rather than DateTime values.
        /// </summary>
        [Column("_created", ColumnType.Long)]
        public long Created { get; set; }

        [Column("_updated", ColumnType.Long)]
        public long Updated { get; set; }

        [Column("_device", ColumnType.NVarChar191)]
        public string Device { get; set; }

        /// <summary>
        /// Year, Month, Day and Shift together name the shift that this row belongs to.
        /// </summary>
        [Column("_year", ColumnType.Integer)]
        public int Year { get; set; }

        [Column("_month", ColumnType.Integer)]
        public int Month { get; set; }

        [Column("_day", ColumnType.Integer)]
        public int Day { get; set; }

        [Column("_shift", ColumnType.NVarChar191)]
        public string Shift { get; set; }

        [Column("_yield", ColumnType.Long)]
        public long Yield { get; set; }

        [Column("_yield_stamp", ColumnType.Long)]
        public long YieldStamp { get; set; }

        /// <summary>
        /// Each chamber has a status text plus seven double readings, and the B2 block below
        /// mirrors B1 column for column.
        /// </summary>
        [Column("_b1_status", ColumnType.NVarChar191)]
        public string B1Status { get; set; }

        /// <summary>
        /// Columns without a ColumnType leave the type to the Column attribute's default.
        /// </summary>
        [Column("_b1_duration")]
        public double B1Duration { get; set; }

        [Column("_b1_temp")]
        public double B1Temp { get; set; }

        [Column("_b1_hot_furnace_temp")]
        public double B1HotFurnaceTemp { get; set; }

        [Column("_b1_vacuum_duration")]
        public double B1VacuumDuration { get; set; }

        [Column("_b1_pressure1")]
        public double B1Pressure1 { get; set; }

        [Column("_b1_pressure2")]
        public double B1Pressure2 { get; set; }

        [Column("_b1_pressure3")]
        public double B1Pressure3 { get; set; }

        [Column("_b2_status", ColumnType.NVarChar191)]
        public string B2Status { get; set; }

        [Column("_b2_duration")]
        public double B2Duration { get; set; }

        [Column("_b2_temp")]
        public double B2Temp { get; set; }

        [Column("_b2_hot_furnace_temp")]
        public double B2HotFurnaceTemp { get; set; }

        [Column("_b2_vacuum_duration")]
        public double B2VacuumDuration { get; set; }

        [Column("_b2_pressure1")]
        public double B2Pressure1 { get; set; }

        [Column("_b2_pressure2")]
        public double B2Pressure2 { get; set; }

        [Column("_b2_pressure3")]
        public double B2Pressure3 { get; set; }
    }
}
