/*
 * Maps a row of wh_sales_return_serial, which ties a head key, a pallet and a serial together by
 * key and number, with an integer status. Pallet and Serial hold objects and carry no Column
 * attribute, unlike the key and number columns beside them.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_sales_return_serial; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_sales_return_serial", "wh")]
    public class WhSalesReturnSerial : WhRecord
    {
        [Column("head_key", ColumnType.NVarChar, 191)]
        public string HeadKey { get; set; }

        /// <summary>
        /// Pallet has no Column attribute. The pallet's column is PalletKey below.
        /// </summary>
        public WhPackPallets Pallet { get; set; }

        [Column("pallet_key", ColumnType.NVarChar, 191)]
        public string PalletKey { get; set; }

        public assembly_status Serial { get; set; }

        [Column("serial_key", ColumnType.NVarChar, 191)]
        public string SerialKey { get; set; }

        [Column("serial_nbr", ColumnType.NVarChar, 191)]
        public string SerialNbr { get; set; }

        /// <summary>
        /// The bare Column attribute names no column.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int Status { get; set; }
    }
}
