/*
 * Declares the table's columns through Column attributes, and every property is text of length
 * 191. Its bill_no matches by name the bill_no of RmWyOrderMaterialOutDetails and
 * RmWyOrderMaterialOutReturn, but these attributes declare no relation between them.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_wyorder_out; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_wyorder_out", "rm")]
    public class RmWyOrderMaterialOut : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string area_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string line_stock_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string line_stock_name { get; set; }

        /// <summary>
        /// out_time is text, so comparing or ordering times goes by characters and works only if
        /// writers use one fixed-width format.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string out_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsource_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string outsource_ord { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string using_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string using_name { get; set; }
    }
}
