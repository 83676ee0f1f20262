/*
 * Maps one row of mes_report device_status_duration. For one device side over Begin to End, it
 * holds the time spent in each of status 0 through 5, along with area and line codes and
 * descriptions. Begin and End are long values kept in VARCHAR columns, as in the other report
 * tables. TypeCaption, WksId and Wks have no Column mapping and carry extra values alongside the
 * row. This type has six status slots, while DeviceHourlyInfo has seven.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// Adds period, device, area, line and status columns on top of OneRecordStamp.
    /// </summary>
    [Table("device_status_duration", "mes_report")]
    public class DeviceStatusDuration : OneRecordStamp
    {
        /// <summary>
        /// 此次状态的开始时间。
        /// </summary>
        [Column("_begin", ColumnType.VARCHAR, 191)]
        public long Begin { get; set; }
        /// <summary>
        /// 此次状态的结束时间。
        /// </summary>
        [Column("_end", ColumnType.VARCHAR, 191)]
        public long End { get; set; }

        /// <summary>
        /// Store, Code, Side and Type use underscore-prefixed column names here, while
        /// device_status_hourly uses the same names without the underscore.
        /// </summary>
        [Column("_store", ColumnType.VARCHAR, 191)]
        public string Store { get; set; }

        [Column("_code", ColumnType.VARCHAR, 191)]
        public string Code { get; set; }

        [Column("_side", ColumnType.VARCHAR, 191)]
        public string Side { get; set; }

        [Column("_type", ColumnType.VARCHAR, 191)]
        public string Type { get; set; }

        /// <summary>
        /// TypeCaption has no column, so it lives only on the object.
        /// </summary>
        public string TypeCaption { get; set; }

        public string WksId { get; set; }

        /// <summary>
        /// Holds a whole workstation object from the One.MesMain namespace, while WksId keeps an
        /// identifier as text. Nothing here keeps the two consistent.
        /// </summary>
        public One.MesMain.config_workstation Wks { get; set; }


        /// <summary>
        /// 区域编码
        /// </summary>
        [Column("_area_code", ColumnType.VARCHAR, 191)]
        public string AreaCode { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>
        [Column("_area_desc", ColumnType.VARCHAR, 191)]
        public string AreaDesc { get; set; }

        /// <summary>
        /// 产线ID
        /// </summary>
        [Column("_line_id", ColumnType.VARCHAR, 191)]
        public string LineId { get; set; }

        /// <summary>
        /// 产线名称
        /// </summary>
        [Column("_line_desc", ColumnType.VARCHAR, 191)]
        public string LineDesc { get; set; }

        /// <summary>
        /// 状态 0 占用时间。
        /// </summary>
        [Column("_status0", ColumnType.VARCHAR, 191)]
        public double Status0 { get; set; }
        /// <summary>
        /// 状态 1 占用时间。
        /// </summary>
        [Column("_status1", ColumnType.VARCHAR, 191)]
        public double Status1 { get; set; }
        /// <summary>
        /// 状态 2 占用时间。
        /// </summary>
        [Column("_status2", ColumnType.VARCHAR, 191)]
        public double Status2 { get; set; }
        /// <summary>
        /// 状态 3 占用时间。
        /// </summary>
        [Column("_status3", ColumnType.VARCHAR, 191)]
        public double Status3 { get; set; }
        /// <summary>
        /// 状态 4 占用时间。
        /// </summary>
        [Column("_status4", ColumnType.VARCHAR, 191)]
        public double Status4 { get; set; }
        /// <summary>
        /// 状态 5 占用时间。
        /// </summary>
        [Column("_status5", ColumnType.VARCHAR, 191)]
        public double Status5 { get; set; }
    }
}
