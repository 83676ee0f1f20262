/*
 * Maps a row of rm_stockout_crossfactory_entry in the rm schema: one material line of a
 * cross-factory stock-out, with batch, unit, stock and location fields. StockOutQty is the only
 * numeric property, a double. The rest, including vchangerate, are NVarChar of length 191.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stockout_crossfactory_entry; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stockout_crossfactory_entry", "rm")]
    public class RStockOutCrossFactoryEntry : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string BatchId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BatchNumber { get; set; }

        /// <summary>
        /// castunit and castunitid sit beside cunit and cunitid, so a line holds two unit pairs,
        /// and vchangerate is kept as text.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string castunit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunit { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialId { get; set; }

        /// <summary>
        /// ParentId is text of length 191, and this class enforces no link to a header row.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string ParentId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockLocationId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockLocationName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockName { get; set; }

        /// <summary>
        /// StockOutQty takes a bare Column attribute, which leaves the column type to the library's
        /// mapping of double.
        /// </summary>
        [Column]
        public double StockOutQty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vchangerate { get; set; }
    }
}
