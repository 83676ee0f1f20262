/*
 * Maps rm_other_stockin_entry_return rows. Unlike ROtherStockInEntry, it holds supplier and
 * agentSupplier both as text and by code, stores stockin_time as text, and has location_key in
 * place of the stock_loc_ columns. It keeps the same unit columns and the double cast quantity.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_other_stockin_entry_return; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_other_stockin_entry_return", "rm")]
    public class ROtherStockInEntryReturn : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string agentSupplier { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string agentSupplierCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_key { get; set; }

        [Column]
        public double stockin_qty { get; set; }

        /// <summary>
        /// stockin_time is NVarChar text, so ordering by it follows characters. That matches time
        /// order only when every value uses one fixed-width format; "9:05" would sort after
        /// "10:05".
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string stockin_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplierCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string specification { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunit { get; set; }

        /// <summary>
        /// vchangerate is text and cast_stockin_qty is a double, as in the entry table, so
        /// combining them takes a parse of vchangerate.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column]
        public double cast_stockin_qty { get; set; }
    }
}
