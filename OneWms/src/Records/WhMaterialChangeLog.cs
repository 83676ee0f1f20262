/*
 * Maps wh_material_change_log rows: a bill date, a material code, operators, the stock as code,
 * key and name, the user key and NccReturnNO. All of these are stored as NVarChar(191) text.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_material_change_log; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_material_change_log", "wh")]
    public class WhMaterialChangeLog : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operators { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string user_key { get; set; }

        /// <summary>
        /// NccReturnNO is text here, as it is in WhMoveOrder, WhOtherStockIn and the other rows
        /// that carry it, so it can be copied between them as a string.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }
    }
}
