/*
 * Maps a row of wh_stock_out_record: who created the stock-out, and the warehouse, location and
 * packed pallet it concerns. Each is stored as a key beside a name or number. Every column is
 * NVarChar of length 191 and takes its name from the property.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_stock_out_record; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_stock_out_record", "wh")]
    public class WhStockOutRecord : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string create_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string create_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_name { get; set; }

        /// <summary>
        /// The pallet is kept both by key and by its number in pallet_nbr.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string pack_pallet_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string warehouse_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string warehouse_name { get; set; }
    }
}
