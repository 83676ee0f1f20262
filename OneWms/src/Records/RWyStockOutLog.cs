/*
 * Maps a row of rm_wy_stockout_log in the rm schema: a logged stock-out bill that repeats the
 * RWyStockOut header fields and adds action, counts, ID, material_code, WORK_ORDER_NO and
 * Reversed. Text properties are NVarChar of length 191. NccResult is an Integer column here,
 * unlike the string NccResult of RWyStockOut, and Reversed is a bool.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_wy_stockout_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_wy_stockout_log", "rm")]
    public class RWyStockOutLog : RmRecord
    {
        /// <summary>
        /// action is free text of length 191, and this class sets no list of allowed values.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string action { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string approver { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string area { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_type { get; set; }

        /// <summary>
        /// counts is a string, so a count read from this row must be parsed before any arithmetic.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string counts { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ID { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string line_area { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccCgeneralhid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        /// <summary>
        /// NccResult states ColumnType.Integer, so this log keeps an integer where RWyStockOut
        /// keeps text for the same name.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string order_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string order_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string receive_factory_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string receive_factory_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        /// <summary>
        /// Reversed is a bool declared with ColumnType.Integer, so the column is integer-typed
        /// while code sees true or false.
        /// </summary>
        [Column(ColumnType.Integer)]
        public bool Reversed { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string sale_order { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string work_order { get; set; }

        /// <summary>
        /// WORK_ORDER_NO is a separate text column from work_order, and the two can hold different
        /// values.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string WORK_ORDER_NO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string work_qty { get; set; }
    }
}
