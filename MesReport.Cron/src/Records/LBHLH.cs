/*
 * Maps one row of the lbhlh table through Table and Column attributes. It has the same leading
 * fields as JCZKJ, from _code to _yield, followed by columns named after d-prefixed numbers. Each
 * property name is its column name upper-cased, so the column a property maps to can be read
 * straight off the property name.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 联鹏叠焊机每小时的状态和产量：每台设备每小时一行，取 SCADA（Scada2_LBHLH_Data）该小时内最后一次读数（_read 为 0 表示该小时没有读数）；D26000 ~ D26230 为当天每小时的产量。
    /// </summary>
    [Serializable]
    [Table("lbhlh", "mes_report")]
    public class LBHLH : OneRecord
    {
        /// <summary>
        /// Code, together with Year, Month, Day and Hour, keys the row by device and clock hour;
        /// the date parts are ints, not a DateTime.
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
        /// Read is the only long among the numeric columns; a new instance starts with Read 0 and
        /// ReadDT at default(DateTime).
        /// </summary>
        [Column("_read", ColumnType.Long)]
        public long Read { get; set; }

        [Column("_read_lucid", ColumnType.NVarChar191)]
        public string ReadLucid { get; set; }

        [Column("_read_dt")]
        public DateTime ReadDT { get; set; }

        /// <summary>
        /// The four status fields, two ints and two strings, sit side by side with no link between
        /// them in this type; they are the same set that JCZKJ carries.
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
        /// D19300 and D27000 stand apart from the D26 run below and are not among the hourly
        /// columns.
        /// </summary>
        [Column("d19300", ColumnType.Integer)]
        public int D19300 { get; set; }

        [Column("d27000", ColumnType.Integer)]
        public int D27000 { get; set; }

        /// <summary>
        /// D26000 to D26230 step by ten, which gives (26230 − 26000) / 10 + 1 = 24 columns, one per
        /// hour. A column added to this run must keep the step of ten in both the property name and
        /// the column name.
        /// </summary>
        [Column("d26000", ColumnType.Integer)]
        public int D26000 { get; set; }

        [Column("d26010", ColumnType.Integer)]
        public int D26010 { get; set; }

        [Column("d26020", ColumnType.Integer)]
        public int D26020 { get; set; }

        [Column("d26030", ColumnType.Integer)]
        public int D26030 { get; set; }

        [Column("d26040", ColumnType.Integer)]
        public int D26040 { get; set; }

        [Column("d26050", ColumnType.Integer)]
        public int D26050 { get; set; }

        [Column("d26060", ColumnType.Integer)]
        public int D26060 { get; set; }

        [Column("d26070", ColumnType.Integer)]
        public int D26070 { get; set; }

        [Column("d26080", ColumnType.Integer)]
        public int D26080 { get; set; }

        [Column("d26090", ColumnType.Integer)]
        public int D26090 { get; set; }

        [Column("d26100", ColumnType.Integer)]
        public int D26100 { get; set; }

        [Column("d26110", ColumnType.Integer)]
        public int D26110 { get; set; }

        [Column("d26120", ColumnType.Integer)]
        public int D26120 { get; set; }

        [Column("d26130", ColumnType.Integer)]
        public int D26130 { get; set; }

        [Column("d26140", ColumnType.Integer)]
        public int D26140 { get; set; }

        [Column("d26150", ColumnType.Integer)]
        public int D26150 { get; set; }

        [Column("d26160", ColumnType.Integer)]
        public int D26160 { get; set; }

        [Column("d26170", ColumnType.Integer)]
        public int D26170 { get; set; }

        [Column("d26180", ColumnType.Integer)]
        public int D26180 { get; set; }

        [Column("d26190", ColumnType.Integer)]
        public int D26190 { get; set; }

        [Column("d26200", ColumnType.Integer)]
        public int D26200 { get; set; }

        [Column("d26210", ColumnType.Integer)]
        public int D26210 { get; set; }

        [Column("d26220", ColumnType.Integer)]
        public int D26220 { get; set; }

        [Column("d26230", ColumnType.Integer)]
        public int D26230 { get; set; }
    }
}
