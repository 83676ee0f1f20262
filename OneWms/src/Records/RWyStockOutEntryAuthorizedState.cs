/*
 * Maps a row of rm_wy_stockout_entry_authorizedstate in the rm schema: a stock-out line with
 * material, batch, supplier and agent supplier keys, a location key, an out type, Remark1 and a
 * parent_key. stockout_qty is the only numeric property, a double.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_wy_stockout_entry_authorizedstate; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_wy_stockout_entry_authorizedstate", "rm")]
    public class RWyStockOutEntryAuthorizedState : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string agentSupplier_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_no { get; set; }

        /// <summary>
        /// life_date is text of length 191, with no date type or check here.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string life_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string out_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Remark1 { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_loc_key { get; set; }

        /// <summary>
        /// stockout_qty takes a bare Column attribute, which leaves the type to the library's
        /// mapping of double.
        /// </summary>
        [Column]
        public double stockout_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_Batch_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_key { get; set; }
    }
}
