/*
 * Maps one row of mes_report device_status_hourly. For one device side and one period from Begin
 * to End, it holds the seconds spent in each of status 0 through 5, along with running, fault and
 * total seconds. Batch tags the run that produced the row, and Lucid holds a text form of the
 * period. Apart from _begin and _end, the column names here have no leading underscore, and the
 * statuses are named status_0 to status_5.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// The Caption attribute gives the table its display name, in the same way that each column
    /// gets one.
    /// </summary>
    [Caption("设备状态每小时统计情况")]
    [Table("device_status_hourly","mes_report")]
    public class DeviceStatusHourly : OneRecordStamp
    {
        /// <summary>
        /// Begin is a long value kept in a VARCHAR column.
        /// </summary>
        [Column("_begin", ColumnType.VARCHAR, 191)]
        [Caption("此次状态的开始时间")]
        public long Begin { get; set; }
        /// <summary>
        /// Nothing here checks that End comes after Begin, or that the status seconds add up to
        /// Total. All of these values are kept exactly as set.
        /// </summary>
        [Column("_end", ColumnType.VARCHAR, 191)]
        [Caption("此次状态的结束时间")]
        public long End { get; set; }

        /// <summary>
        /// 这小时的详细情况。
        /// </summary>
        [Column("lucid", ColumnType.VARCHAR, 191)]
        [Caption("期间")]
        public string Lucid { get; set; }

        /// <summary>
        /// 执行批次。
        /// </summary>
        [Column("batch", ColumnType.VARCHAR, 191)]
        [Caption("执行批次")]
        public long Batch { get; set; }


        /// <summary>
        /// Store, Code, Side and Type use plain column names, while device_status_duration prefixes
        /// the same fields with an underscore.
        /// </summary>
        [Column("store", ColumnType.VARCHAR, 191)]
        [Caption("数据源")]
        public string Store { get; set; }

        [Column("code", ColumnType.VARCHAR, 191)]
        [Caption("设备编码")]
        public string Code { get; set; }

        [Column("side", ColumnType.VARCHAR, 191)]
        [Caption("设备侧")]
        public string Side { get; set; }

        /// <summary>
        /// Type is a text code, not a number, and is stored as set.
        /// </summary>
        [Column("type", ColumnType.VARCHAR, 191)]
        [Caption("设备类型编码")]
        public string Type { get; set; }

        /// <summary>
        /// 这小时的总秒数。应该不超过 3600 秒。
        /// </summary>
        [Column("total", ColumnType.VARCHAR, 191)]
        [Caption("各种状态的总秒数")]
        public double Total { get; set; }

        /// <summary>
        /// 运行状态的秒数。
        /// </summary>
        [Column("running", ColumnType.VARCHAR, 191)]
        [Caption("运行状态的秒数")]
        public double Running { get; set; }

        /// <summary>
        /// 故障状态的秒数。
        /// </summary>
        [Column("fault", ColumnType.VARCHAR, 191)]
        [Caption("故障状态的秒数")]
        public double Fault { get; set; }

        /// <summary>
        /// 状态 0 占用时间。
        /// </summary>
        [Column("status_0", ColumnType.VARCHAR, 191)]
        [Caption("状态 0 的秒数")]
        public double Status0 { get; set; }
        /// <summary>
        /// 状态 1 占用时间。
        /// </summary>
        [Column("status_1", ColumnType.VARCHAR, 191)]
        [Caption("状态 1 的秒数")]
        public double Status1 { get; set; }
        /// <summary>
        /// 状态 2 占用时间。
        /// </summary>
        [Column("status_2", ColumnType.VARCHAR, 191)]
        [Caption("状态 2 的秒数")]
        public double Status2 { get; set; }
        /// <summary>
        /// 状态 3 占用时间。
        /// </summary>
        [Column("status_3", ColumnType.VARCHAR, 191)]
        [Caption("状态 3 的秒数")]
        public double Status3 { get; set; }
        /// <summary>
        /// 状态 4 占用时间。
        /// </summary>
        [Column("status_4", ColumnType.VARCHAR, 191)]
        [Caption("状态 4 的秒数")]
        public double Status4 { get; set; }
        /// <summary>
        /// 状态 5 占用时间。
        /// </summary>
        [Column("status_5", ColumnType.VARCHAR, 191)]
        [Caption("状态 5 的秒数")]
        public double Status5 { get; set; }
    }
}
