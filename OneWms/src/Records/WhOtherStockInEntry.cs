/*
 * Maps wh_other_stockin_entry lines on RmRecord. Each line carries bill_key and bill_no, the
 * pallet and serial numbers, a product code, a colour and a set of grades.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_other_stockin_entry; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_other_stockin_entry", "wh")]
    public class WhOtherStockInEntry : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string bill_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string el_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string exterior_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string mod_color { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_nbr { get; set; }

        /// <summary>
        /// power_grade is numeric here through a bare Column attribute, while the other grades are
        /// NVarChar(191) text. WhOtherStockIn declares its own power_grade as text, so copying
        /// between the two needs a conversion.
        /// </summary>
        [Column]
        public int power_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }
    }
}
