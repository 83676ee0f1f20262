/*
 * Maps one line of wh_other_stockout_entry: a pallet (pallet_key, pallet_nbr, pallet_qty) with its
 * grades, product, stock location, sale order and work order.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_other_stockout_entry; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_other_stockout_entry", "wh")]
    public class WhOtherStockOutEntry : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string benefitDept { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string benefitPsn { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LocationName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pack_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_nbr { get; set; }

        /// <summary>
        /// pallet_qty is the only numeric column of this record; every other column is text of up
        /// to 191 characters.
        /// </summary>
        [Column(ColumnType.Long)]
        public long pallet_qty { get; set; }

        /// <summary>
        /// parent_key is plain text; no navigation property links it to a head record here.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        /// <summary>
        /// power_grade is text here, but an int in WhPackPallets and a long in assembly_status.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string power_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string sale_order { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockName { get; set; }

        /// <summary>
        /// Type is a free text column; this class puts no limit on its values.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workorder { get; set; }
    }
}
