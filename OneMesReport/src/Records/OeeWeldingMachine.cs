/*
 * Maps one stringer's per-shift OEE row in oee_welding_machine. Underscored columns hold the
 * shift, device, status counts, output, durations and ratios, while unprefixed columns carry the
 * raw SCADA fields and the D6xxx register readings under their source names. Saved is the only
 * property here with no column, and the class itself computes nothing.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 串焊机每班次的 OEE 记录：班次、设备、状态计数、产量和比率，以及该班次最后一次读取的 PLC 寄存器（D6xxx）。
    /// <para>SCADA 历史数据按列名（equipmentcode、readtime、readtime_stamp、status、d6xxx）填充到同名的列。</para>
    /// </summary>
    [Serializable]
    [Table("oee_welding_machine", "mes_report")]
    public class OeeWeldingMachine : OneRecord
    {
        /// <summary>已存在于数据库中（不是列）。</summary>
        public bool Saved { get; set; }

        /// <summary>写入时的时刻。</summary>
        [Column("_moment", ColumnType.Long)]
        public long Moment { get; set; }

        /// <summary>
        /// Year, Month, Day, Shift, ShiftBegin and ShiftEnd match the fields of OeeShift, with the
        /// shift bounds kept as long stamps.
        /// </summary>
        [Column("_year", ColumnType.Integer)]
        public int Year { get; set; }

        [Column("_month", ColumnType.Integer)]
        public int Month { get; set; }

        [Column("_day", ColumnType.Integer)]
        public int Day { get; set; }

        [Column("_shift", ColumnType.NVarChar191)]
        public string Shift { get; set; }

        /// <summary>
        /// Only the stamp form of the shift bounds has columns here, while OeeShift also carries
        /// the DateTime form.
        /// </summary>
        [Column("_shift_begin", ColumnType.Long)]
        public long ShiftBegin { get; set; }

        [Column("_shift_end", ColumnType.Long)]
        public long ShiftEnd { get; set; }

        /// <summary>
        /// Code is the underscored column; it is distinct from EquipmentCode, which keeps the raw
        /// SCADA name equipmentcode.
        /// </summary>
        [Column("_code", ColumnType.NVarChar191)]
        public string Code { get; set; }

        /// <summary>
        /// Name is kept as separate text from Code, and the class derives neither one from the
        /// other.
        /// </summary>
        [Column("_name", ColumnType.NVarChar191)]
        public string Name { get; set; }

        /// <summary>
        /// Status is the stored _status column, while RawStatus below maps the unprefixed status
        /// column; the two are separate columns.
        /// </summary>
        [Column("_status", ColumnType.NVarChar191)]
        public string Status { get; set; }

        /// <summary>
        /// StripOK, StripNG and StripTotal are independent long columns, and each is written as
        /// given.
        /// </summary>
        [Column("_strip_ok", ColumnType.Long)]
        public long StripOK { get; set; }

        [Column("_strip_ng", ColumnType.Long)]
        public long StripNG { get; set; }

        [Column("_strip_total", ColumnType.Long)]
        public long StripTotal { get; set; }

        /// <summary>
        /// This uses the same column name as OeeWeldingConfig.StripCapacity, which holds the
        /// per-shift capacity in strings there.
        /// </summary>
        [Column("_strip_capacity", ColumnType.Long)]
        public long StripCapacity { get; set; }

        /// <summary>
        /// Status0 to Status5 are the six status counts, one long column each.
        /// </summary>
        [Column("_status0", ColumnType.Long)]
        public long Status0 { get; set; }

        [Column("_status1", ColumnType.Long)]
        public long Status1 { get; set; }

        [Column("_status2", ColumnType.Long)]
        public long Status2 { get; set; }

        [Column("_status3", ColumnType.Long)]
        public long Status3 { get; set; }

        [Column("_status4", ColumnType.Long)]
        public long Status4 { get; set; }

        [Column("_status5", ColumnType.Long)]
        public long Status5 { get; set; }

        /// <summary>
        /// Running, Maintenance, Fault and Idling are double columns, unlike the long status counts
        /// above.
        /// </summary>
        [Column("_running")]
        public double Running { get; set; }

        [Column("_maintenance")]
        public double Maintenance { get; set; }

        [Column("_fault")]
        public double Fault { get; set; }

        [Column("_idling")]
        public double Idling { get; set; }

        /// <summary>
        /// Duration is a separate double column; the class does not derive it from the four columns
        /// above.
        /// </summary>
        [Column("_duration")]
        public double Duration { get; set; }

        /// <summary>
        /// TimeActivation, PerfActivation, GoodRate and Oee are stored ratios, and none of them is
        /// computed in this class.
        /// </summary>
        [Column("_time_activation")]
        public double TimeActivation { get; set; }

        [Column("_perf_activation")]
        public double PerfActivation { get; set; }

        [Column("_good_rate")]
        public double GoodRate { get; set; }

        [Column("_oee")]
        public double Oee { get; set; }

        /// <summary>
        /// From here on, the columns drop the underscore and use the SCADA history's own names.
        /// </summary>
        [Column("equipmentcode", ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        /// <summary>
        /// Readtime is a DateTime, while ReadtimeStamp beside it is a long stamp column.
        /// </summary>
        [Column("readtime")]
        public DateTime Readtime { get; set; }

        [Column("readtime_stamp", ColumnType.Long)]
        public long ReadtimeStamp { get; set; }

        /// <summary>
        /// RawStatus keeps the status text as it was read.
        /// </summary>
        [Column("status", ColumnType.NVarChar191)]
        public string RawStatus { get; set; }

        /// <summary>
        /// Register columns are doubles named after their addresses, and D6000 to D6020 form an
        /// unbroken run of twenty-one.
        /// </summary>
        [Column("d6000")]
        public double D6000 { get; set; }

        [Column("d6001")]
        public double D6001 { get; set; }

        [Column("d6002")]
        public double D6002 { get; set; }

        [Column("d6003")]
        public double D6003 { get; set; }

        [Column("d6004")]
        public double D6004 { get; set; }

        [Column("d6005")]
        public double D6005 { get; set; }

        [Column("d6006")]
        public double D6006 { get; set; }

        [Column("d6007")]
        public double D6007 { get; set; }

        [Column("d6008")]
        public double D6008 { get; set; }

        [Column("d6009")]
        public double D6009 { get; set; }

        [Column("d6010")]
        public double D6010 { get; set; }

        [Column("d6011")]
        public double D6011 { get; set; }

        [Column("d6012")]
        public double D6012 { get; set; }

        [Column("d6013")]
        public double D6013 { get; set; }

        [Column("d6014")]
        public double D6014 { get; set; }

        [Column("d6015")]
        public double D6015 { get; set; }

        [Column("d6016")]
        public double D6016 { get; set; }

        [Column("d6017")]
        public double D6017 { get; set; }

        [Column("d6018")]
        public double D6018 { get; set; }

        [Column("d6019")]
        public double D6019 { get; set; }

        [Column("d6020")]
        public double D6020 { get; set; }

        /// <summary>
        /// From D6050 to D6070, only even addresses have columns, eleven in all.
        /// </summary>
        [Column("d6050")]
        public double D6050 { get; set; }

        [Column("d6052")]
        public double D6052 { get; set; }

        [Column("d6054")]
        public double D6054 { get; set; }

        [Column("d6056")]
        public double D6056 { get; set; }

        [Column("d6058")]
        public double D6058 { get; set; }

        [Column("d6060")]
        public double D6060 { get; set; }

        [Column("d6062")]
        public double D6062 { get; set; }

        [Column("d6064")]
        public double D6064 { get; set; }

        [Column("d6066")]
        public double D6066 { get; set; }

        [Column("d6068")]
        public double D6068 { get; set; }

        [Column("d6070")]
        public double D6070 { get; set; }

        /// <summary>
        /// D6082 stands alone between the even run and the D61xx block.
        /// </summary>
        [Column("d6082")]
        public double D6082 { get; set; }

        /// <summary>
        /// D6100 to D6120 is again an unbroken run of twenty-one, one hundred above D6000 to D6020.
        /// </summary>
        [Column("d6100")]
        public double D6100 { get; set; }

        [Column("d6101")]
        public double D6101 { get; set; }

        [Column("d6102")]
        public double D6102 { get; set; }

        [Column("d6103")]
        public double D6103 { get; set; }

        [Column("d6104")]
        public double D6104 { get; set; }

        [Column("d6105")]
        public double D6105 { get; set; }

        [Column("d6106")]
        public double D6106 { get; set; }

        [Column("d6107")]
        public double D6107 { get; set; }

        [Column("d6108")]
        public double D6108 { get; set; }

        [Column("d6109")]
        public double D6109 { get; set; }

        [Column("d6110")]
        public double D6110 { get; set; }

        [Column("d6111")]
        public double D6111 { get; set; }

        [Column("d6112")]
        public double D6112 { get; set; }

        [Column("d6113")]
        public double D6113 { get; set; }

        [Column("d6114")]
        public double D6114 { get; set; }

        [Column("d6115")]
        public double D6115 { get; set; }

        [Column("d6116")]
        public double D6116 { get; set; }

        [Column("d6117")]
        public double D6117 { get; set; }

        [Column("d6118")]
        public double D6118 { get; set; }

        [Column("d6119")]
        public double D6119 { get; set; }

        [Column("d6120")]
        public double D6120 { get; set; }

        /// <summary>
        /// D6150 to D6170, even addresses only, and then D6182 repeat the D6050 and D6082 layout
        /// one hundred higher.
        /// </summary>
        [Column("d6150")]
        public double D6150 { get; set; }

        [Column("d6152")]
        public double D6152 { get; set; }

        [Column("d6154")]
        public double D6154 { get; set; }

        [Column("d6156")]
        public double D6156 { get; set; }

        [Column("d6158")]
        public double D6158 { get; set; }

        [Column("d6160")]
        public double D6160 { get; set; }

        [Column("d6162")]
        public double D6162 { get; set; }

        [Column("d6164")]
        public double D6164 { get; set; }

        [Column("d6166")]
        public double D6166 { get; set; }

        [Column("d6168")]
        public double D6168 { get; set; }

        [Column("d6170")]
        public double D6170 { get; set; }

        [Column("d6182")]
        public double D6182 { get; set; }

        /// <summary>
        /// D6200 to D6211 run without gaps, twelve columns in all.
        /// </summary>
        [Column("d6200")]
        public double D6200 { get; set; }

        [Column("d6201")]
        public double D6201 { get; set; }

        [Column("d6202")]
        public double D6202 { get; set; }

        [Column("d6203")]
        public double D6203 { get; set; }

        [Column("d6204")]
        public double D6204 { get; set; }

        [Column("d6205")]
        public double D6205 { get; set; }

        [Column("d6206")]
        public double D6206 { get; set; }

        [Column("d6207")]
        public double D6207 { get; set; }

        [Column("d6208")]
        public double D6208 { get; set; }

        [Column("d6209")]
        public double D6209 { get; set; }

        [Column("d6210")]
        public double D6210 { get; set; }

        [Column("d6211")]
        public double D6211 { get; set; }

        /// <summary>
        /// D6233 and D6234 form a pair, followed by the lone D6250.
        /// </summary>
        [Column("d6233")]
        public double D6233 { get; set; }

        [Column("d6234")]
        public double D6234 { get; set; }

        [Column("d6250")]
        public double D6250 { get; set; }

        /// <summary>
        /// D6270 to D6293 close the set as an unbroken run of twenty-four.
        /// </summary>
        [Column("d6270")]
        public double D6270 { get; set; }

        [Column("d6271")]
        public double D6271 { get; set; }

        [Column("d6272")]
        public double D6272 { get; set; }

        [Column("d6273")]
        public double D6273 { get; set; }

        [Column("d6274")]
        public double D6274 { get; set; }

        [Column("d6275")]
        public double D6275 { get; set; }

        [Column("d6276")]
        public double D6276 { get; set; }

        [Column("d6277")]
        public double D6277 { get; set; }

        [Column("d6278")]
        public double D6278 { get; set; }

        [Column("d6279")]
        public double D6279 { get; set; }

        [Column("d6280")]
        public double D6280 { get; set; }

        [Column("d6281")]
        public double D6281 { get; set; }

        [Column("d6282")]
        public double D6282 { get; set; }

        [Column("d6283")]
        public double D6283 { get; set; }

        [Column("d6284")]
        public double D6284 { get; set; }

        [Column("d6285")]
        public double D6285 { get; set; }

        [Column("d6286")]
        public double D6286 { get; set; }

        [Column("d6287")]
        public double D6287 { get; set; }

        [Column("d6288")]
        public double D6288 { get; set; }

        [Column("d6289")]
        public double D6289 { get; set; }

        [Column("d6290")]
        public double D6290 { get; set; }

        [Column("d6291")]
        public double D6291 { get; set; }

        [Column("d6292")]
        public double D6292 { get; set; }

        /// <summary>
        /// D6293 is the last register column; any further register needs its own property with a
        /// matching Column name to be filled.
        /// </summary>
        [Column("d6293")]
        public double D6293 { get; set; }
    }
}
