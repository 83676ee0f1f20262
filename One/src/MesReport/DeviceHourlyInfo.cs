/*
 * Maps one row of the mes_report device_hourly_info table, which holds one device's counts and
 * state durations for a period bounded by Begin and End. Each property is tied to a column through
 * the Apewer Column attribute, and every column is declared as VARCHAR of length 191, the numeric
 * ones included. Seconds works out the time elapsed inside the period from the inherited Updated
 * stamp, held within the period bounds. Updateable compares two rows only by Begin, TypeCode,
 * DeviceCode and DeviceSide, so rows for the same period start and device match even when their
 * counts differ.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Linq;

namespace One.MesReport
{
    [Table("device_hourly_info", "mes_report")]
    public class DeviceHourlyInfo : OneRecordStamp
    {
        /// <summary>
        /// Re-declares Key as an auto-property so that it can carry the primary-key mark and the
        /// _key column mapping.
        /// </summary>
        [PrimaryKey]
        [Column("_key", ColumnType.VARCHAR, 191)]
        public override string Key { get; set; }

        /// <summary>
        /// 此次状态的开始时间。
        /// </summary>
        [Column("period_begin", ColumnType.VARCHAR, 191)]
        public long Begin { get; set; }
        /// <summary>
        /// 此次状态的结束时间。
        /// </summary>
        [Column("period_end", ColumnType.VARCHAR, 191)]
        public long End { get; set; }

        /// <summary>
        /// Moment is a free string kept beside the numeric Begin and End, and nothing here derives
        /// it from them.
        /// </summary>
        [Column("period_moment", ColumnType.VARCHAR, 191)]
        public string Moment { get; set; }

        public double Seconds
        {
            get
            {
                // Clamps Updated into the range Begin to End, subtracts Begin and divides by
                // 1000.0, so the result is never negative. For example, with Begin 1000 and End
                // 5000, an Updated of 3500 gives 2.5. An Updated of 9000 is cut to End and gives
                // 4.0. An Updated of 500 is raised to Begin and gives 0. If End is below Begin the
                // result is also 0, because the Max with Begin wins.
                return (Math.Max(Math.Min(Updated, End), Begin) - Begin) / 1000.0;
            }
        }
        

        [Column("store", ColumnType.VARCHAR, 191)]
        public string Store { get; set; }
        [Column("area_no", ColumnType.VARCHAR, 191)]
        public long AreaNo { get; set; }
        [Column("type_code", ColumnType.VARCHAR, 191)]
        public string TypeCode { get; set; }
        [Column("type_name", ColumnType.VARCHAR, 191)]
        public string TypeName { get; set; } // 设备类型名称
        [Column("device_code", ColumnType.VARCHAR, 191)]
        public string DeviceCode { get; set; }
        [Column("device_side", ColumnType.VARCHAR, 191)]
        public string DeviceSide { get; set; } // 设备侧/压机腔体
        [Column("device_name", ColumnType.VARCHAR, 191)]
        public string DeviceName { get; set; }

        /// <summary>
        /// 读取该数据时的数据库时间戳。
        /// </summary>
        [Column("read_stamp", ColumnType.VARCHAR, 191)]
        public long ReadStamp { get; set; }
        [Column("read_lucid", ColumnType.VARCHAR, 191)]
        public string ReadLucid { get; set; }

        /// <summary>
        /// 产量。
        /// </summary>
        [Column("yield", ColumnType.VARCHAR, 191)]
        public long Yield { get; set; }
        /// <summary>
        /// NG数量
        /// </summary>
        [Column("nogood", ColumnType.VARCHAR, 191)]
        public long NoGood { get; set; }
        /// <summary>
        /// 自开单时间至今的良品数量
        /// </summary>
        [Column("ok_accum", ColumnType.VARCHAR, 191)]
        public long OkAccum { get; set; }
        /// <summary>
        /// 自开单时间至今的不良品数量
        /// </summary>
        [Column("ng_accum", ColumnType.VARCHAR, 191)]
        public long NgAccum { get; set; }
        /// <summary>
        /// 生产时间。
        /// </summary>
        [Column("running", ColumnType.VARCHAR, 191)]
        public double Running { get; set; }
        /// <summary>
        /// 自开单时间至今的生产时间。
        /// </summary>
        [Column("running_accum", ColumnType.VARCHAR, 191)]
        public double RunningAccum { get; set; }
        /// <summary>
        /// 告警时间。
        /// </summary>
        [Column("warning", ColumnType.VARCHAR, 191)]
        public double Warning { get; set; }
        /// <summary>
        /// 自开单时间至今的告警时间。
        /// </summary>
        [Column("warning_accum", ColumnType.VARCHAR, 191)]
        public double WarningAccum { get; set; }
        /// <summary>
        /// 故障时间。
        /// </summary>
        [Column("fault", ColumnType.VARCHAR, 191)]
        public double Fault { get; set; }
        /// <summary>
        /// 自开单时间至今的故障时间。
        /// </summary>
        [Column("fault_accum", ColumnType.VARCHAR, 191)]
        public double FaultAccum { get; set; }
        /// <summary>
        /// 换型时间。
        /// </summary>
        [Column("preparing", ColumnType.VARCHAR, 191)]
        public double Preparing { get; set; }
        /// <summary>
        /// 自开单时间至今的换型时间。
        /// </summary>
        [Column("preparing_accum", ColumnType.VARCHAR, 191)]
        public double PreparingAccum { get; set; }
        /// <summary>
        /// 闲置时间。
        /// </summary>
        [Column("idle", ColumnType.VARCHAR, 191)]
        public double Idle { get; set; }
        /// <summary>
        /// 自开单时间至今的闲置时间。
        /// </summary>
        [Column("idle_accum", ColumnType.VARCHAR, 191)]
        public double IdleAccum { get; set; }
        /// <summary>
        /// 该设备在当前这小时产生的周期时间。
        /// </summary>
        [Column("cycle", ColumnType.VARCHAR, 191)]
        public double Cycle { get; set; }

        /// <summary>
        /// 状态 0 占用时间。
        /// </summary>
        [Column("status0", ColumnType.VARCHAR, 191)]
        public double Status0 { get; set; }
        /// <summary>
        /// 状态 1 占用时间。
        /// </summary>
        [Column("status1", ColumnType.VARCHAR, 191)]
        public double Status1 { get; set; }
        /// <summary>
        /// 状态 2 占用时间。
        /// </summary>
        [Column("status2", ColumnType.VARCHAR, 191)]
        public double Status2 { get; set; }
        /// <summary>
        /// 状态 3 占用时间。
        /// </summary>
        [Column("status3", ColumnType.VARCHAR, 191)]
        public double Status3 { get; set; }
        /// <summary>
        /// 状态 4 占用时间。
        /// </summary>
        [Column("status4", ColumnType.VARCHAR, 191)]
        public double Status4 { get; set; }
        /// <summary>
        /// 状态 5 占用时间。
        /// </summary>
        [Column("status5", ColumnType.VARCHAR, 191)]
        public double Status5 { get; set; }
        /// <summary>
        /// 状态 6 占用时间。
        /// </summary>
        [Column("status6", ColumnType.VARCHAR, 191)]
        public double Status6 { get; set; }

        /// <summary>
        /// 通过开始时间、设备类型、设备编号和设备侧来判断两条记录是否一致。
        /// </summary>
        public bool Updateable(DeviceHourlyInfo another)
        {
            // Builds a match key from Begin and the three device fields joined by "|". The other
            // record goes through the same steps, so the field order must stay the same in both
            // lines. End, the counts and the durations play no part.
            var from = TextUtility.Join("|", Begin.ToString(), TypeCode, DeviceCode, DeviceSide);
            // If another is null, reading its Begin here throws a NullReferenceException.
            var next = TextUtility.Join("|", another.Begin.ToString(), another.TypeCode, another.DeviceCode, another.DeviceSide);
            // Plain string equality, so the comparison is ordinal and case-sensitive.
            return from == next;
        }
    }
}
