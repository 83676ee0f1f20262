/*
 * Defines one hourly row of a layup machine for the drlpbj table in mes_report. The underscored
 * columns are the report's own fields: the device-and-hour key, the picked reading and its time,
 * the status in several forms and the hour's yield. The 26 lowercase d columns keep the source
 * register names, and every one of them is an integer. The class holds no logic, and each property
 * is bound to its column only through its Column attribute.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 德睿联排版机每小时的状态和产量：每台设备每小时一行，取 SCADA（Scada2_DRLPBJ_Data）该小时内最后一次读数（_read 为 0 表示该小时没有读数）；D9510 ~ D9556 为每小时的产量。
    /// </summary>
    [Serializable]
    [Table("drlpbj", "mes_report")]
    public class DRLPBJ : OneRecord
    {
        /// <summary>
        /// Code, Year, Month, Day and Hour together identify the row, and a repeat of all five
        /// would duplicate a device hour.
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

        [Column("_read", ColumnType.Long)]
        public long Read { get; set; }

        /// <summary>
        /// Stored as text up to 191 characters alongside the numeric _read.
        /// </summary>
        [Column("_read_lucid", ColumnType.NVarChar191)]
        public string ReadLucid { get; set; }

        /// <summary>
        /// An unassigned DateTime keeps its default value, so read this time together with Read.
        /// </summary>
        [Column("_read_dt")]
        public DateTime ReadDT { get; set; }

        [Column("_normeto_status", ColumnType.Integer)]
        public int NormetoStatus { get; set; }

        /// <summary>
        /// StatusValue, StatusCode and StatusName hold the status as a number, a short code and a
        /// display name, and nothing in this class keeps the three in step.
        /// </summary>
        [Column("_status_value", ColumnType.Integer)]
        public int StatusValue { get; set; }

        [Column("_status_code", ColumnType.NVarChar191)]
        public string StatusCode { get; set; }

        [Column("_status_name", ColumnType.NVarChar191)]
        public string StatusName { get; set; }

        /// <summary>
        /// Yield is an int here, while the overlap welder report uses a long for the same column
        /// name.
        /// </summary>
        [Column("_yield", ColumnType.Integer)]
        public int Yield { get; set; }

        /// <summary>
        /// D9500 and D9570 lie outside the D9510 ~ D9556 output range, so they are not among the
        /// hourly output fields.
        /// </summary>
        [Column("d9500", ColumnType.Integer)]
        public int D9500 { get; set; }

        [Column("d9570", ColumnType.Integer)]
        public int D9570 { get; set; }

        /// <summary>
        /// This starts 24 registers that step by 2: 9510 + 2 × 23 = 9556. The offset of register
        /// D(9510 + 2k) is k, so for example D9532 is offset 11, the twelfth register of the run.
        /// </summary>
        [Column("d9510", ColumnType.Integer)]
        public int D9510 { get; set; }

        [Column("d9512", ColumnType.Integer)]
        public int D9512 { get; set; }

        [Column("d9514", ColumnType.Integer)]
        public int D9514 { get; set; }

        [Column("d9516", ColumnType.Integer)]
        public int D9516 { get; set; }

        [Column("d9518", ColumnType.Integer)]
        public int D9518 { get; set; }

        [Column("d9520", ColumnType.Integer)]
        public int D9520 { get; set; }

        [Column("d9522", ColumnType.Integer)]
        public int D9522 { get; set; }

        [Column("d9524", ColumnType.Integer)]
        public int D9524 { get; set; }

        [Column("d9526", ColumnType.Integer)]
        public int D9526 { get; set; }

        [Column("d9528", ColumnType.Integer)]
        public int D9528 { get; set; }

        [Column("d9530", ColumnType.Integer)]
        public int D9530 { get; set; }

        [Column("d9532", ColumnType.Integer)]
        public int D9532 { get; set; }

        [Column("d9534", ColumnType.Integer)]
        public int D9534 { get; set; }

        [Column("d9536", ColumnType.Integer)]
        public int D9536 { get; set; }

        [Column("d9538", ColumnType.Integer)]
        public int D9538 { get; set; }

        [Column("d9540", ColumnType.Integer)]
        public int D9540 { get; set; }

        [Column("d9542", ColumnType.Integer)]
        public int D9542 { get; set; }

        [Column("d9544", ColumnType.Integer)]
        public int D9544 { get; set; }

        [Column("d9546", ColumnType.Integer)]
        public int D9546 { get; set; }

        [Column("d9548", ColumnType.Integer)]
        public int D9548 { get; set; }

        [Column("d9550", ColumnType.Integer)]
        public int D9550 { get; set; }

        [Column("d9552", ColumnType.Integer)]
        public int D9552 { get; set; }

        [Column("d9554", ColumnType.Integer)]
        public int D9554 { get; set; }

        /// <summary>
        /// This is the last of the 24 output registers, at offset 23, and no register in the run is
        /// skipped between D9510 and here.
        /// </summary>
        [Column("d9556", ColumnType.Integer)]
        public int D9556 { get; set; }
    }
}
