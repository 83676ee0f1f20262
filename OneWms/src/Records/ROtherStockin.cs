/*
 * Maps rm_other_stockin rows. batchList and stockList are single NVarChar 191 text columns, so
 * whatever lists they hold are packed into one string each, within that declared length.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_other_stockin; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_other_stockin", "rm")]
    public class ROtherStockin : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string batchList { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_type { get; set; }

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
        /// status is the only integer column. bill_type is text, though ROtherStockinList exposes
        /// bill_type as an int, so filling the list shape needs a parse.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stockList { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_name { get; set; }
    }
}
