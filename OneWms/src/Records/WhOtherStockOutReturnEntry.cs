/*
 * Maps wh_other_stockout_return_entry lines. Each line holds a serial and pallet number, a
 * container code, material and product codes, grades, security_code, profile, and the text fields
 * eff, ff, ipm, isc, pmax, voc and vpm. parent_key holds a parent's key as text.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_other_stockout_return_entry; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_other_stockout_return_entry", "wh")]
    public class WhOtherStockOutReturnEntry : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string container_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        /// <summary>
        /// eff, ff, ipm, isc, pmax, voc and vpm are all NVarChar(191). Any numeric values in them
        /// are kept as strings and must be parsed before arithmetic or range checks.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string eff { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string el_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string exterior_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ff { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ipm { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string isc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pmax { get; set; }

        /// <summary>
        /// power_grade is the only numeric column here and is declared with a bare Column
        /// attribute. WhOtherStockOutReturn, whose entry list holds these objects, has no
        /// power_grade column of its own.
        /// </summary>
        [Column]
        public int power_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string profile { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string security_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string voc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vpm { get; set; }
    }
}
