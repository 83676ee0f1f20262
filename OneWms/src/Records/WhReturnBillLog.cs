/*
 * Maps wh_return_bill_log rows. Each row holds an Action plus the columns WhReturnBill has for
 * bill, department, picking user, return key and number, remark, stock key and the Ncc fields,
 * using the same explicit column names.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_return_bill_log; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_return_bill_log", "wh")]
    public class WhReturnBillLog : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string Action { get; set; }

        [Column("bill_date", ColumnType.NVarChar, 191)]
        public string BillDate { get; set; }

        [Column("bill_no", ColumnType.NVarChar, 191)]
        public string BillNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DepartmentCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DepartmentName { get; set; }

        /// <summary>
        /// NccErrMsg is text and NccResult below it is Integer, the same declarations WhReturnBill
        /// uses.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        [Column(ColumnType.Integer)]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column("pick_user", ColumnType.NVarChar, 191)]
        public string PickUser { get; set; }

        [Column("pick_user_nick", ColumnType.NVarChar, 191)]
        public string PickUserNick { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        /// <summary>
        /// There is no Status column here, so a log row records the action but not the bill's
        /// Status value at that moment.
        /// </summary>
        [Column("return_key", ColumnType.NVarChar, 191)]
        public string ReturnKey { get; set; }

        [Column("return_no", ColumnType.NVarChar, 191)]
        public string ReturnNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockKey { get; set; }
    }
}
