/*
 * Maps one once_arate_record row through Table and Column attributes; the row holds its counts
 * next to the stored Rate, and nothing here computes Rate.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 一次通过率：每个车间、日期和时间一行（_flag 为 3 表示该时段没有数据）。Rate = (CYtotal - CY 不良数) × HEL 合格数 × 100 / (CYtotal × HEL 总数)。
    /// </summary>
    [Serializable]
    [Table("once_arate_record", "mes_report")]
    public class OnceARateRecord : OneRecord
    {
        /// <summary>
        /// Date and Time are NVarChar191 strings, not DateTime values.
        /// </summary>
        [Column("_date", ColumnType.NVarChar191)]
        public string Date { get; set; }

        [Column("_time", ColumnType.NVarChar191)]
        public string Time { get; set; }

        [Column("_areacode", ColumnType.NVarChar191)]
        public string AreaCode { get; set; }

        [Column("_elgrades", ColumnType.NVarChar191)]
        public string ElGrades { get; set; }

        [Column("_helqualify", ColumnType.Long)]
        public long HELqualify { get; set; }

        [Column("_heltotal", ColumnType.Long)]
        public long HELtotal { get; set; }

        [Column("_cyqualify", ColumnType.Long)]
        public long CYqualify { get; set; }

        [Column("_cytotal", ColumnType.Long)]
        public long CYtotal { get; set; }

        /// <summary>
        /// Worked example: CYtotal 200 with 10 bad, and HEL 95 qualified out of 100, gives 190 × 95
        /// × 100 / (200 × 100) = 90.25.
        /// </summary>
        [Column("_rate")]
        public double Rate { get; set; }
    }
}
