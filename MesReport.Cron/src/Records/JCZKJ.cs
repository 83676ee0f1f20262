/*
 * Maps one row of the jczkj table through Table and Column attributes, with no logic. The
 * underscore-prefixed columns carry the row key, the reading's identity and time, and the status
 * fields. The db_131 columns keep names that follow a numbered pattern. Yield is a single int
 * beside those numbered columns, and nothing in this type computes it from them.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 金辰装框机每小时的状态和产量：每台设备每小时一行，取 SCADA（Scada2_JCZKJ_Data）该小时内最后一次读数（_read 为 0 表示该小时没有读数）；DB_131_02 ~ DB_131_48 为当天每小时的产量。
    /// </summary>
    [Serializable]
    [Table("jczkj", "mes_report")]
    public class JCZKJ : OneRecord
    {
        /// <summary>
        /// Code, together with Year, Month, Day and Hour, keys the row by device and clock hour,
        /// the same shape that FramingRD and LBHLH use.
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
        /// Read is a long, while the status and db_131 fields are ints; a fresh instance has Read
        /// 0, which is the same value that marks an hour without a reading.
        /// </summary>
        [Column("_read", ColumnType.Long)]
        public long Read { get; set; }

        [Column("_read_lucid", ColumnType.NVarChar191)]
        public string ReadLucid { get; set; }

        [Column("_read_dt")]
        public DateTime ReadDT { get; set; }

        /// <summary>
        /// NormetoStatus, StatusValue, StatusCode and StatusName are four separate status fields,
        /// two ints and two strings, and none of them is derived from another here.
        /// </summary>
        [Column("_normeto_status", ColumnType.Integer)]
        public int NormetoStatus { get; set; }

        [Column("_status_value", ColumnType.Integer)]
        public int StatusValue { get; set; }

        [Column("_status_code", ColumnType.NVarChar191)]
        public string StatusCode { get; set; }

        [Column("_status_name", ColumnType.NVarChar191)]
        public string StatusName { get; set; }

        [Column("_yield", ColumnType.Integer)]
        public int Yield { get; set; }

        /// <summary>
        /// The db_131 properties step by two from 00 to 56, 29 columns in all. The run from 02 to
        /// 48 gives (48 − 2) / 2 + 1 = 24 columns, one per hour. DB_131_00 and DB_131_50 to
        /// DB_131_56 fall outside that run. A new column has to keep the even step in both the
        /// property name and the column name.
        /// </summary>
        [Column("db_131_00", ColumnType.Integer)]
        public int DB_131_00 { get; set; }

        [Column("db_131_02", ColumnType.Integer)]
        public int DB_131_02 { get; set; }

        [Column("db_131_04", ColumnType.Integer)]
        public int DB_131_04 { get; set; }

        [Column("db_131_06", ColumnType.Integer)]
        public int DB_131_06 { get; set; }

        [Column("db_131_08", ColumnType.Integer)]
        public int DB_131_08 { get; set; }

        [Column("db_131_10", ColumnType.Integer)]
        public int DB_131_10 { get; set; }

        [Column("db_131_12", ColumnType.Integer)]
        public int DB_131_12 { get; set; }

        [Column("db_131_14", ColumnType.Integer)]
        public int DB_131_14 { get; set; }

        [Column("db_131_16", ColumnType.Integer)]
        public int DB_131_16 { get; set; }

        [Column("db_131_18", ColumnType.Integer)]
        public int DB_131_18 { get; set; }

        [Column("db_131_20", ColumnType.Integer)]
        public int DB_131_20 { get; set; }

        [Column("db_131_22", ColumnType.Integer)]
        public int DB_131_22 { get; set; }

        [Column("db_131_24", ColumnType.Integer)]
        public int DB_131_24 { get; set; }

        [Column("db_131_26", ColumnType.Integer)]
        public int DB_131_26 { get; set; }

        [Column("db_131_28", ColumnType.Integer)]
        public int DB_131_28 { get; set; }

        [Column("db_131_30", ColumnType.Integer)]
        public int DB_131_30 { get; set; }

        [Column("db_131_32", ColumnType.Integer)]
        public int DB_131_32 { get; set; }

        [Column("db_131_34", ColumnType.Integer)]
        public int DB_131_34 { get; set; }

        [Column("db_131_36", ColumnType.Integer)]
        public int DB_131_36 { get; set; }

        [Column("db_131_38", ColumnType.Integer)]
        public int DB_131_38 { get; set; }

        [Column("db_131_40", ColumnType.Integer)]
        public int DB_131_40 { get; set; }

        [Column("db_131_42", ColumnType.Integer)]
        public int DB_131_42 { get; set; }

        [Column("db_131_44", ColumnType.Integer)]
        public int DB_131_44 { get; set; }

        [Column("db_131_46", ColumnType.Integer)]
        public int DB_131_46 { get; set; }

        [Column("db_131_48", ColumnType.Integer)]
        public int DB_131_48 { get; set; }

        [Column("db_131_50", ColumnType.Integer)]
        public int DB_131_50 { get; set; }

        [Column("db_131_52", ColumnType.Integer)]
        public int DB_131_52 { get; set; }

        [Column("db_131_54", ColumnType.Integer)]
        public int DB_131_54 { get; set; }

        [Column("db_131_56", ColumnType.Integer)]
        public int DB_131_56 { get; set; }
    }
}
