/*
 * Maps one row of rm_wyorder_out_return_detail: a returned quantity tied to a bill number, the
 * out-detail row it returns and a parent key.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_wyorder_out_return_detail; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_wyorder_out_return_detail", "rm")]
    public class RmWyOrderMaterialOutReturnDetails : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string out_detail_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        /// <summary>
        /// Unlike the text columns, this one is declared with a bare Column attribute, so no type
        /// or length is given here.
        /// </summary>
        [Column]
        public double return_num { get; set; }
    }
}
