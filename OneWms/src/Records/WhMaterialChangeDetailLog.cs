/*
 * Maps wh_material_change_detail_log rows. Each row records an old and a new material code
 * together with serial, pallet, container and combine numbers and the stock involved. Every column
 * is NVarChar(191), including bill_date. The row shares stock_code, stock_key, stock_name,
 * user_key and bill_date with WhMaterialChangeLog, and parent_key holds a parent record's key as
 * plain text.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_material_change_detail_log; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_material_change_detail_log", "wh")]
    public class WhMaterialChangeDetailLog : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string combine_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string container_nbr { get; set; }

        /// <summary>
        /// new_material_code and old_material_code are both plain text, and this class does not
        /// check that they differ.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string new_material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string old_material_code { get; set; }

        /// <summary>
        /// Pallet, serial and stock each appear as a key plus a number or code, so a row can be
        /// read without looking the key up elsewhere.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string pallet_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string serial_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string user_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }
    }
}
