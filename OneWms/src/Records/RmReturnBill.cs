/*
 * Declares the table's columns through Column attributes. Most properties are text of length 191,
 * while status and NccResult are integers. Quantity and date stay as text here, but
 * RmReturnBillEntry stores its return_qty as a double, so values moving between the two need
 * parsing or formatting.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_return_bill; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_return_bill", "rm")]
    public class RmReturnBill : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string business_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pick_user_nick { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string return_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string return_material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string return_no { get; set; }

        /// <summary>
        /// return_qty is text, so a value such as "12.5" must be parsed before it can be compared
        /// with or added to numeric quantities.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string return_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string return_supplier { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string return_supplier_key { get; set; }

        [Column(ColumnType.Integer)]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stock_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        /// <summary>
        /// Declared with a bare Column attribute, unlike status, which names ColumnType.Integer. No
        /// type is given here, so the attribute's own default applies.
        /// </summary>
        [Column]
        public int NccResult { get; set; }
    }
}
