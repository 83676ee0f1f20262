/*
 * Maps rm_other_stockin_entry rows, one object per row, through Table and Column attributes. Each
 * entry names its stock, location, supplier and material by key and by text, keeps quantities as
 * doubles and carries parent_key as text.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_other_stockin_entry; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_other_stockin_entry", "rm")]
    public class ROtherStockInEntry : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string agentSupplier_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        /// <summary>
        /// quality_keep_number is text even though it sits beside a unit column, so any arithmetic
        /// on it needs a parse first.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string quality_keep_number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string quality_keep_unit { get; set; }

        /// <summary>
        /// receivable_qty, stockin_qty and cast_stockin_qty are doubles with no ColumnType given.
        /// Sums can therefore show binary rounding: 0.1 + 0.2 gives 0.30000000000000004.
        /// </summary>
        [Column]
        public double receivable_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_loc_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_loc_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column]
        public double stockin_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_Batch_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string specification { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string unit_key { get; set; }

        /// <summary>
        /// Three unit columns follow, cunitid, castunitid and castunit, all held as text.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunit { get; set; }

        /// <summary>
        /// vchangerate is text while cast_stockin_qty below is a double, so any calculation joining
        /// them must parse vchangerate first.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }

        [Column]
        public double cast_stockin_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_typeid { get; set; }

        /// <summary>
        /// agentSupplier is a separate text column from agentSupplier_key at the top, so the two
        /// must be set apart.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string agentSupplier { get; set; }
    }
}
