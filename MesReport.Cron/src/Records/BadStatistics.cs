/*
 * Defines one row of the bad_statistics table in mes_report, keyed by period, shift, process,
 * product, sales order and line. The counts and the pass rate sit in typed columns, while the
 * breakdown by defect type is packed into one text column.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 质量不良分布：每个班次、工序、工单产品、销售订单和产线一行，记录过站数、不良数、良率和各不良类型的数量（Json）。
    /// </summary>
    [Serializable]
    [Table("bad_statistics", "mes_report")]
    public class BadStatistics : OneRecord
    {
        /// <summary>
        /// Begin and End are stored as long numbers rather than DateTime, so the period bounds are
        /// numeric values whose unit this class does not fix.
        /// </summary>
        [Column("_begin", ColumnType.Long)]
        public long Begin { get; set; }

        [Column("_end", ColumnType.Long)]
        public long End { get; set; }

        [Column("_shift_type", ColumnType.NVarChar191)]
        public string ShiftType { get; set; }

        [Column("_process_code", ColumnType.NVarChar191)]
        public string ProcessCode { get; set; }

        [Column("_process_type", ColumnType.NVarChar191)]
        public string ProcessType { get; set; }

        [Column("product_code", ColumnType.NVarChar191)]
        public string ProductCode { get; set; }

        [Column("sale_order", ColumnType.NVarChar191)]
        public string SaleOrder { get; set; }

        [Column("line_id", ColumnType.NVarChar191)]
        public string LineId { get; set; }

        [Column("_line_desc", ColumnType.NVarChar191)]
        public string LineDesc { get; set; }

        [Column("qc_total", ColumnType.Long)]
        public long QcTotal { get; set; }

        [Column("visit_total", ColumnType.Long)]
        public long VisitTotal { get; set; }

        /// <summary>
        /// The pass rate is a float with no ColumnType hint, and this class does not compute it.
        /// </summary>
        [Column("_pass_rate")]
        public float PassRate { get; set; }

        /// <summary>
        /// Uses Text rather than NVarChar191, so the defect breakdown is not held to the
        /// 191-character limit that applies to the other string columns.
        /// </summary>
        [Column("_json", ColumnType.Text)]
        public string Json { get; set; }
    }
}
