/*
 * Maps a row of rm_stock_in_log in the rm schema: a stock-in entry with batch, material type,
 * receipt document, sale order and status. Every property is NVarChar of length 191, including
 * Status and CreateTime.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stock_in_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stock_in_log", "rm")]
    public class RStockInLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string BatchId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BatchNumber { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string MaterialType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceiptDocNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SaleOrder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Status { get; set; }

        /// <summary>
        /// number and bill_date are lower-case and snake-case, unlike the other properties, and
        /// must be used under these names.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }
    }
}
