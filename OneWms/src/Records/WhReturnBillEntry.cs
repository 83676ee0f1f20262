/*
 * Maps wh_return_bill_entry lines: a pallet key and number, the pallet quantity stored as text,
 * and parent_key holding a parent record's key. All four columns are NVarChar(191).
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_return_bill_entry; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_return_bill_entry", "wh")]
    public class WhReturnBillEntry : WhRecord
    {
        [Column("pallet_key", ColumnType.NVarChar, 191)]
        public string PalletKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string PalletNbr { get; set; }

        [Column("pallet_qty", ColumnType.NVarChar, 191)]
        public string PalletQty { get; set; }

        [Column("parent_key", ColumnType.NVarChar, 191)]
        public string ParentKey { get; set; }
    }
}
