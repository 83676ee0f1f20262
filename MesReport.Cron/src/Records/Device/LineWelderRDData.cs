/*
 * Describes rows read from the EAP LineWelder table, not a report table. Its Table attribute names
 * no store, and it does not derive from OneRecord. Each Column attribute gives only a type hint,
 * so every column name is the property name as written. The fields from Id through Remark line up
 * with LineWelderRD by name and type. The H0 ~ H23 and H0NG ~ H23NG fields hold a whole day's
 * hourly counts, which a single LineWelderRD row does not carry.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport.Device
{
    /// <summary>
    /// EAP 的串焊机数据（LineWelder 表）：累计产量、OEE 指标和当天每小时（H0 ~ H23）的 OK、NG 数量。EquipmentName、StatusCode、StatusName 由查询关联设备表得到。
    /// </summary>
    [Serializable]
    [Table("LineWelder")]
    public class LineWelderRDData
    {
        /// <summary>
        /// EquipmentName, StatusCode and StatusName come from a joined table, so the query must
        /// return columns with exactly these names for them to be filled.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string EquipmentName { get; set; }

        /// <summary>
        /// An integer status code, while the report row keeps MachineState plus a text description
        /// instead.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int StatusCode { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string StatusName { get; set; }

        [Column(ColumnType.Long)]
        public long Id { get; set; }

        /// <summary>
        /// Long counts that can hold large cumulative totals, mirrored by the long columns in
        /// LineWelderRD.
        /// </summary>
        [Column(ColumnType.Long)]
        public long OkQty { get; set; }

        [Column(ColumnType.Long)]
        public long NgQty { get; set; }

        /// <summary>
        /// A bare Column attribute gives no type hint, so the double's type is left to the
        /// attribute's default.
        /// </summary>
        [Column]
        public double Oee { get; set; }

        [Column]
        public double Av { get; set; }

        [Column]
        public double LF { get; set; }

        [Column]
        public double Me { get; set; }

        [Column]
        public double Se { get; set; }

        [Column]
        public double PerformanceEfficiency { get; set; }

        [Column(ColumnType.Integer)]
        public int MachineState { get; set; }

        [Column]
        public double StandardOutput { get; set; }

        [Column]
        public double CycleTime { get; set; }

        [Column]
        public double OkRate { get; set; }

        [Column(ColumnType.Long)]
        public long DayShiftOkQty { get; set; }

        [Column(ColumnType.Long)]
        public long NightShiftOkQty { get; set; }

        [Column(ColumnType.Long)]
        public long DayShiftNgQty { get; set; }

        [Column(ColumnType.Long)]
        public long NightShiftNgQty { get; set; }

        [Column(ColumnType.Long)]
        public long DeviceId { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        /// <summary>
        /// No type hint is given, and this value maps to the CreateTime column of LineWelderRD.
        /// </summary>
        [Column]
        public DateTime CreateTime { get; set; }

        [Column(ColumnType.Long)]
        public long CreateUserId { get; set; }

        [Column(ColumnType.Long)]
        public long UpdateUserId { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Remark { get; set; }

        /// <summary>
        /// The OK counts run H0 to H23, one separate property per hour, so reaching an hour by its
        /// number needs a switch or reflection rather than an index. For example, hour 14's OK
        /// count is H14.
        /// </summary>
        [Column(ColumnType.Long)]
        public long H0 { get; set; }

        [Column(ColumnType.Long)]
        public long H1 { get; set; }

        [Column(ColumnType.Long)]
        public long H2 { get; set; }

        [Column(ColumnType.Long)]
        public long H3 { get; set; }

        [Column(ColumnType.Long)]
        public long H4 { get; set; }

        [Column(ColumnType.Long)]
        public long H5 { get; set; }

        [Column(ColumnType.Long)]
        public long H6 { get; set; }

        [Column(ColumnType.Long)]
        public long H7 { get; set; }

        [Column(ColumnType.Long)]
        public long H8 { get; set; }

        [Column(ColumnType.Long)]
        public long H9 { get; set; }

        [Column(ColumnType.Long)]
        public long H10 { get; set; }

        [Column(ColumnType.Long)]
        public long H11 { get; set; }

        [Column(ColumnType.Long)]
        public long H12 { get; set; }

        [Column(ColumnType.Long)]
        public long H13 { get; set; }

        [Column(ColumnType.Long)]
        public long H14 { get; set; }

        [Column(ColumnType.Long)]
        public long H15 { get; set; }

        [Column(ColumnType.Long)]
        public long H16 { get; set; }

        [Column(ColumnType.Long)]
        public long H17 { get; set; }

        [Column(ColumnType.Long)]
        public long H18 { get; set; }

        [Column(ColumnType.Long)]
        public long H19 { get; set; }

        [Column(ColumnType.Long)]
        public long H20 { get; set; }

        [Column(ColumnType.Long)]
        public long H21 { get; set; }

        [Column(ColumnType.Long)]
        public long H22 { get; set; }

        /// <summary>
        /// This is the last OK slot, and a full day's OK total is the sum H0 + H1 + … + H23.
        /// </summary>
        [Column(ColumnType.Long)]
        public long H23 { get; set; }

        /// <summary>
        /// The NG counts follow the same hour numbering as the OK counts. For example, hour 14's NG
        /// count is H14NG, and H14 + H14NG is all strings for that hour, such as 118 + 2 = 120.
        /// </summary>
        [Column(ColumnType.Long)]
        public long H0NG { get; set; }

        [Column(ColumnType.Long)]
        public long H1NG { get; set; }

        [Column(ColumnType.Long)]
        public long H2NG { get; set; }

        [Column(ColumnType.Long)]
        public long H3NG { get; set; }

        [Column(ColumnType.Long)]
        public long H4NG { get; set; }

        [Column(ColumnType.Long)]
        public long H5NG { get; set; }

        [Column(ColumnType.Long)]
        public long H6NG { get; set; }

        [Column(ColumnType.Long)]
        public long H7NG { get; set; }

        [Column(ColumnType.Long)]
        public long H8NG { get; set; }

        [Column(ColumnType.Long)]
        public long H9NG { get; set; }

        [Column(ColumnType.Long)]
        public long H10NG { get; set; }

        [Column(ColumnType.Long)]
        public long H11NG { get; set; }

        [Column(ColumnType.Long)]
        public long H12NG { get; set; }

        [Column(ColumnType.Long)]
        public long H13NG { get; set; }

        [Column(ColumnType.Long)]
        public long H14NG { get; set; }

        [Column(ColumnType.Long)]
        public long H15NG { get; set; }

        [Column(ColumnType.Long)]
        public long H16NG { get; set; }

        [Column(ColumnType.Long)]
        public long H17NG { get; set; }

        [Column(ColumnType.Long)]
        public long H18NG { get; set; }

        [Column(ColumnType.Long)]
        public long H19NG { get; set; }

        [Column(ColumnType.Long)]
        public long H20NG { get; set; }

        [Column(ColumnType.Long)]
        public long H21NG { get; set; }

        [Column(ColumnType.Long)]
        public long H22NG { get; set; }

        /// <summary>
        /// This is the last NG slot, and together with H0NG it closes a run of 24 NG properties
        /// that mirrors H0 ~ H23.
        /// </summary>
        [Column(ColumnType.Long)]
        public long H23NG { get; set; }
    }
}
