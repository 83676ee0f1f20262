/*
 * Declares the table's columns through Column attributes. Each of the two pallets has a text field
 * and a matching key field. The outcome is held as result_message text plus an int result_status,
 * and stack_pallet_no and area_code are text.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of stack_pallet_record; columns as the warehouse code reads and writes them.</summary>
    [Table("stack_pallet_record", "rm")]
    public class StackPalletRecord : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string area_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet1 { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet1_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet2 { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet2_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string result_message { get; set; }

        /// <summary>
        /// Bare Column attribute, so no column type is named here, unlike the Integer columns in
        /// the neighbouring record types.
        /// </summary>
        [Column]
        public int result_status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stack_pallet_no { get; set; }
    }
}
