/*
 * Maps a row of wh_warehousing_record, one stock movement: its change type, its creator, a source
 * warehouse and location, a target warehouse and location, the packed pallet, the PDA creator and
 * time, and an NCC return number with its result. Each place is kept as a key beside a name. Text
 * columns are NVarChar 191.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_warehousing_record; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_warehousing_record", "wh")]
    public class WhWarehousingRecord : WhRecord
    {
        /// <summary>
        /// An integer code for the kind of change. Its values are not defined in this class.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int change_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string create_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string create_name { get; set; }

        /// <summary>
        /// The from_ columns hold one end of the change, and the unprefixed location and warehouse
        /// columns hold the other.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string from_location_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string from_location_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string from_warehouse_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string from_warehouse_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_name { get; set; }

        /// <summary>
        /// pack_pallet and pack_pallet_key are separate columns, so the pallet is stored both by
        /// text and by key.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string pack_pallet { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pack_pallet_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string warehouse_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string warehouse_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pda_create_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pda_create_name { get; set; }

        /// <summary>
        /// The PDA creation time is stored as text, not as a long stamp.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string pda_create_time { get; set; }

        /// <summary>
        /// The bare Column attribute names no type or length, unlike the text columns.
        /// </summary>
        [Column]
        public int NccResult { get; set; }
    }
}
