/*
 * Maps a row of rm_stock_initial_data in the rm schema: an opening-stock entry keyed by item and
 * batch. All properties are NVarChar of length 191, including the cost price, stock quantity and
 * total, so any arithmetic on them needs parsing first.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stock_initial_data; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stock_initial_data", "rm")]
    public class RStockInitialData : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string BatchNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateName { get; set; }

        /// <summary>
        /// FormerCostPrice, FormerStockNum and FormerTotal are strings, and this class does not
        /// compute or check a total from price and quantity.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string FormerCostPrice { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FormerRemark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FormerStock { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FormerStockNum { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FormerTotal { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ItemKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ItemNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OriginalItemNo { get; set; }
    }
}
