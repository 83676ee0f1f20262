/*
 * Maps wh_other_stockin head rows. It holds the bill's number, type, description and date; apply
 * id; department; supplier; stock and stock location; picking user; user id and name; grades;
 * remark; pallet and serial counts; and the Ncc result fields. Only status has an initializer, so
 * a new object starts at status 1. Every other int, including NccResult, pallet_count and
 * serial_count, starts at 0, and every string starts at null. Dates such as bill_date and
 * confirm_date are stored as text.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_other_stockin; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_other_stockin", "wh")]
    public class WhOtherStockIn : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string apply_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_type_desc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string confirm_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        /// <summary>
        /// NccResult is an Integer column here, while NccErrMsg and NccReturnNO beside it are text.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        /// <summary>
        /// pallet_count and serial_count are stored values; nothing in this class computes them
        /// from entry rows.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int pallet_count { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string power_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.Integer)]
        public int serial_count { get; set; }

        /// <summary>单据状态：导入后待确认为 1，确认后为 2。</summary>
        [Column(ColumnType.Integer)]
        public int status { get; set; } = 1;

        [Column(ColumnType.NVarChar, 191)]
        public string stock_id { get; set; }

        /// <summary>
        /// The stock location is kept as both an id and a name next to stock_id and stock_name.
        /// WhOtherStockInLog carries stock_id_loc_id but not the location name.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string stock_id_loc_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_id_loc_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string UserId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string UserName { get; set; }
    }
}
