/*
 * Maps rm_other_stockout rows through Table and Column attributes. Beside header columns for the
 * bill, department, pick user and stock, it carries stockin_entry_key and a double stockout_qty.
 * bill_type is an integer while status is text, so the two are compared in different ways.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_other_stockout; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_other_stockout", "rm")]
    public class ROtherStockOut : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string area { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.Integer)]
        public int bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_type_desc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string line_area { get; set; }

        /// <summary>
        /// nccCode is stored under ncc_code, the name given in the attribute.
        /// </summary>
        [Column("ncc_code", ColumnType.NVarChar, 191)]
        public string nccCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user_nick { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string receive_dept { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        /// <summary>
        /// status is text here, but ROStockOutRes and ROtherStockin use int, so moving a value
        /// across needs a parse.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string work_order { get; set; }

        /// <summary>
        /// creator, stockin_entry_key and stockout_qty spell out column names identical to their
        /// property names.
        /// </summary>
        [Column("creator", ColumnType.NVarChar, 191)]
        public string creator { get; set; }

        [Column("stockin_entry_key", ColumnType.NVarChar, 191)]
        public string stockin_entry_key { get; set; }

        /// <summary>
        /// stockout_qty gives only a column name and no ColumnType, unlike the NVarChar and Integer
        /// columns above.
        /// </summary>
        [Column("stockout_qty")]
        public double stockout_qty { get; set; }
    }
}
