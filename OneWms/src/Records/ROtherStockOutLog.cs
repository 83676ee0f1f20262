/*
 * Maps rm_other_stockout_log rows. They hold a subset of the header columns of ROtherStockOut,
 * without its stock, nick, creator and quantity columns, plus action, NccCgeneralhid, NccReturnNO
 * and NccErrMsg. A logged row therefore keeps its own copy of those header values.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_other_stockout_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_other_stockout_log", "rm")]
    public class ROtherStockOutLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string action { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string area { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        /// <summary>
        /// bill_type is an int under a bare [Column] while status is text, the same type split as
        /// in ROtherStockOut.
        /// </summary>
        [Column]
        public int bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string line_area { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string work_order { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }
    }
}
