/*
 * Maps one row of wh_sales_return_head: a sales return bill with its batch, bill code and date,
 * material, serial count, stamp, stock and user keys, and the Ncc result columns.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_sales_return_head; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_sales_return_head", "wh")]
    public class WhSalesReturnHead : WhRecord
    {
        [Column("batch_key", ColumnType.NVarChar, 191)]
        public string BatchKey { get; set; }

        [Column("bill_code", ColumnType.NVarChar, 191)]
        public string BillCode { get; set; }

        [Column("bill_date", ColumnType.NVarChar, 191)]
        public string BillDate { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DocNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        /// <summary>
        /// NccResult is an int here, while NccErrMsg and NccReturnNO are text.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OnlyNo { get; set; }

        [Column(ColumnType.Long)]
        public long SerialsCount { get; set; }

        /// <summary>
        /// Stamp is a long with a bare Column attribute; BillDate is kept separately as text.
        /// </summary>
        [Column]
        public long Stamp { get; set; }

        /// <summary>
        /// Stock carries no Column attribute, unlike StockKey below, which holds the key as text.
        /// </summary>
        public RStock Stock { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockKey { get; set; }

        [Column("user_key", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }
    }
}
