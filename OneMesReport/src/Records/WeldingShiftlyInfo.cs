/*
 * Maps a row of mes_report's welding_shiftly_info table: one welding device's dashboard figures
 * for one shift. Saved and Setted have no Column attribute, so they only track in memory whether
 * the row already exists and whether this pass has values to write. Yield, bad counts,
 * temperatures and run durations come in plain, A and B variants. The Duration fields hold time
 * per device state, and the last group holds ratio figures such as OEE.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 焊接机每班次的看板数据：每台设备每个班次一行。
    /// </summary>
    [Serializable]
    [Table("welding_shiftly_info", "mes_report")]
    public class WeldingShiftlyInfo : OneRecord
    {
        /// <summary>已存在于数据库中（不是列）。</summary>
        public bool Saved { get; set; }

        /// <summary>本次有数据需要保存（不是列）。</summary>
        public bool Setted { get; set; }

        [Column("_year", ColumnType.Integer)]
        public int Year { get; set; }

        [Column("_month", ColumnType.Integer)]
        public int Month { get; set; }

        [Column("_day", ColumnType.Integer)]
        public int Day { get; set; }

        [Column("_shift", ColumnType.NVarChar191)]
        public string Shift { get; set; }

        /// <summary>
        /// The shift bounds are long stamps, like WeldingShift's Begin and End.
        /// </summary>
        [Column("_shift_begin", ColumnType.Long)]
        public long ShiftBegin { get; set; }

        [Column("_shift_end", ColumnType.Long)]
        public long ShiftEnd { get; set; }

        [Column("_device_code", ColumnType.NVarChar191)]
        public string DeviceCode { get; set; }

        [Column("_device_name", ColumnType.NVarChar191)]
        public string DeviceName { get; set; }

        [Column("_modified", ColumnType.Long)]
        public long Modified { get; set; }

        [Column("_status", ColumnType.Long)]
        public long Status { get; set; }

        /// <summary>
        /// The colour is kept as text beside the numeric Status.
        /// </summary>
        [Column("_status_color", ColumnType.NVarChar191)]
        public string StatusColor { get; set; }

        /// <summary>
        /// StatusWaitting, StatusRun and StatusDown are separate integer columns. Keep the spelling
        /// as it is, because it matches the column name _status_waitting.
        /// </summary>
        [Column("_status_waitting", ColumnType.Integer)]
        public int StatusWaitting { get; set; }

        [Column("_status_run", ColumnType.Integer)]
        public int StatusRun { get; set; }

        [Column("_status_down", ColumnType.Integer)]
        public int StatusDown { get; set; }

        [Column("_yield", ColumnType.Long)]
        public long Yield { get; set; }

        /// <summary>
        /// The A and B variants split yield, bad count, temperature and run duration into two
        /// sides. Nothing in this class ties Yield to AYield plus BYield.
        /// </summary>
        [Column("_a_yield", ColumnType.Long)]
        public long AYield { get; set; }

        [Column("_b_yield", ColumnType.Long)]
        public long BYield { get; set; }

        [Column("_bad", ColumnType.Long)]
        public long Bad { get; set; }

        [Column("_a_bad", ColumnType.Long)]
        public long ABad { get; set; }

        [Column("_b_bad", ColumnType.Long)]
        public long BBad { get; set; }

        /// <summary>
        /// From here down, the double columns declare no explicit column type.
        /// </summary>
        [Column("_a_welding_temp")]
        public double AWeldingTemp { get; set; }

        [Column("_b_welding_temp")]
        public double BWeldingTemp { get; set; }

        [Column("_a_heating_temp")]
        public double AHeatingTemp { get; set; }

        [Column("_b_heating_temp")]
        public double BHeatingTemp { get; set; }

        [Column("_a_run_duration")]
        public double ARunDuration { get; set; }

        [Column("_b_run_duration")]
        public double BRunDuration { get; set; }

        /// <summary>
        /// Each property name follows its column name one to one, so rename both together or
        /// neither.
        /// </summary>
        [Column("_duration_baoyang")]
        public double DurationBaoyang { get; set; }

        [Column("_duration_weixiu")]
        public double DurationWeixiu { get; set; }

        [Column("_duration_daiji")]
        public double DurationDaiji { get; set; }

        [Column("_duration_shengchan")]
        public double DurationShengchan { get; set; }

        [Column("_duration_huanliao")]
        public double DurationHuanliao { get; set; }

        [Column("_duration_zhunbei")]
        public double DurationZhunbei { get; set; }

        /// <summary>
        /// OEE, AV, LF, ME and SE are stored as given. No formula in this class links them to the
        /// durations or yields.
        /// </summary>
        [Column("_oee")]
        public double OEE { get; set; }

        [Column("_av")]
        public double AV { get; set; }

        [Column("_lf")]
        public double LF { get; set; }

        [Column("_me")]
        public double ME { get; set; }

        [Column("_se")]
        public double SE { get; set; }

        [Column("_utilization")]
        public double Utilization { get; set; }

        [Column("_performance_efficiency")]
        public double PerformanceEfficiency { get; set; }
    }
}
