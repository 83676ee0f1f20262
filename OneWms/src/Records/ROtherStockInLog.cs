/*
 * Maps rm_other_stockin_log rows. They have the same header columns as ROtherStockin except
 * batchList and stockList, plus action, NccCgeneralhid, NccReturnNO and NccErrMsg. Each logged row
 * therefore keeps its own copy of the bill header values.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_other_stockin_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_other_stockin_log", "rm")]
    public class ROtherStockInLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string action { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        /// <summary>
        /// bill_type is text here, while ROtherStockinList exposes bill_type as an int, so moving a
        /// value between them needs a parse.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string purchase_dept { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string purchase_order { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string purchase_org { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string receive_dept { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string receive_org { get; set; }

        /// <summary>
        /// status is an int under a bare [Column], whereas ROtherStockin declares
        /// ColumnType.Integer for its status.
        /// </summary>
        [Column]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }
    }
}
