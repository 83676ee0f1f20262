/*
 * Declares the table's columns through Column attributes, and each of its seven properties is text
 * of length 191. return_time is text, so ordering by it follows character order rather than time
 * order unless writers keep one fixed-width format.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_wyorder_out_return; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_wyorder_out_return", "rm")]
    public class RmWyOrderMaterialOutReturn : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsource_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsource_ord { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string return_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string send_key { get; set; }
    }
}
