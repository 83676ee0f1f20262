/*
 * Maps wh_other_stockout_return head rows. Each row holds the bill number, type, description and
 * date; apply key; department code and name; operator and picking user; supplier; stock and
 * location; research project; grades; quantity; counts; status; and the Ncc result fields. The
 * entry list holds WhOtherStockOutReturnEntry objects in memory alongside the head.
 * WhOtherStockOutReturnLog shares many of these column names but has no entry list, counts or
 * grades.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_other_stockout_return; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_other_stockout_return", "wh")]
    public class WhOtherStockOutReturn : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string apply_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_type_desc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_name { get; set; }

        /// <summary>
        /// entry has no Column attribute, so it is not declared as a column of
        /// wh_other_stockout_return. It has no initializer either, so it stays null until a caller
        /// assigns a list.
        /// </summary>
        public List<WhOtherStockOutReturnEntry> entry { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        [Column(ColumnType.Integer)]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.Integer)]
        public int pallet_count { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_username { get; set; }

        /// <summary>
        /// qty is text while pallet_count and serial_count are Integer columns, so any sum or
        /// comparison against them needs a parse first.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string researchProject { get; set; }

        /// <summary>
        /// rm_stock is a separate text column next to stock_id, and nothing in this class relates
        /// the two.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string rm_stock { get; set; }

        [Column(ColumnType.Integer)]
        public int serial_count { get; set; }

        [Column(ColumnType.Integer)]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string supplier_name { get; set; }
    }
}
