/*
 * Declares the table's columns through Column attributes. The text columns are 191 long and
 * return_qty is a double, so quantities here are numeric, unlike the text return_qty of
 * RmReturnBill.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_return_bill_entry; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_return_bill_entry", "rm")]
    public class RmReturnBillEntry : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string batch_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        /// <summary>
        /// Plain text column: the link it holds is by value only, and these attributes declare no
        /// relation.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column]
        public double return_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_name { get; set; }
    }
}
