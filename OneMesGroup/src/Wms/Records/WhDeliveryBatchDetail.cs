/*
 * Maps one row of wh_delivery_batch_detail, which ties a delivery batch (batch_key, batch_no) and
 * a number to an order key and a pallet; Profile and OldID come from WhRecord.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_delivery_batch_detail; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_delivery_batch_detail", "wh")]
    public class WhDeliveryBatchDetail : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string batch_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_no { get; set; }

        [Column(ColumnType.Long)]
        public long number { get; set; }

        /// <summary>
        /// Property OrdKey is stored in column ord_key, so raw SQL names it ord_key, not OrdKey.
        /// </summary>
        [Column("ord_key", ColumnType.NVarChar, 191)]
        public string OrdKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_nbr { get; set; }
    }
}
