/*
 * Declares the table's columns through Column attributes. Every property is text of length 191
 * except status, which is an integer. Several names (bill_no, create_time, operator_key,
 * operator_name, workorder) also appear on RproductMaterialApplyEntry or RproductMaterialApplyLog,
 * so matching values line up by name.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_product_material_apply_main; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_product_material_apply_main", "rm")]
    public class RproductMaterialApplyMain : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string areacode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        /// <summary>
        /// create_time is stored as text, so filtering by date compares strings.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string create_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_code_one { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string department_dode_two { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string out_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string project { get; set; }

        /// <summary>
        /// row_num is text, so ordering by it goes by characters: "10" sorts before "2" unless
        /// values are padded.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string row_num { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string sale_order { get; set; }

        [Column(ColumnType.Integer)]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string using_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string using_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workorder { get; set; }
    }
}
