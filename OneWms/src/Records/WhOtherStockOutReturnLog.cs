/*
 * Maps wh_other_stockout_return_log rows. Each row holds an action plus many head fields of
 * WhOtherStockOutReturn: apply key, bill data, department, location, operator and picking user,
 * remark, research project, status, stock, supplier id, and the Ncc result and returned number.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_other_stockout_return_log; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_other_stockout_return_log", "wh")]
    public class WhOtherStockOutReturnLog : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string action { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string apply_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_id { get; set; }

        /// <summary>
        /// NccResult and status use a bare Column attribute while the head states
        /// ColumnType.Integer; both remain int properties.
        /// </summary>
        [Column]
        public int NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_username { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string researchProject { get; set; }

        [Column]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_id { get; set; }

        /// <summary>
        /// Only supplier_id is kept, not supplier_name. There is also no NccErrMsg, entry list, qty
        /// or count, so these values cannot be read back from a log row.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string supplier_id { get; set; }
    }
}
