/*
 * Declares the table's columns through Column attributes: text columns of length 191, an integer
 * status, and out_qty. Among the out-order record types, out_qty is the only quantity held as a
 * number.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_wyorder_out_detail; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_wyorder_out_detail", "rm")]
    public class RmWyOrderMaterialOutDetails : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string batch_Id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        /// <summary>
        /// Declared with a bare Column attribute, so no type is named here, unlike status, which
        /// names ColumnType.Integer. As a double, a sum of many out_qty values can pick up binary
        /// rounding: 0.1 plus 0.2 gives 0.30000000000000004.
        /// </summary>
        [Column]
        public double out_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column(ColumnType.Integer)]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string sub_batch_Id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string sub_batch_number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string wy_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string wy_order_id { get; set; }
    }
}
