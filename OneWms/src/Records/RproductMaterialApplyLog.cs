/*
 * Declares the table's columns through Column attributes: six text columns of length 191, plus an
 * int status. status has a bare Column attribute, so no column type is named for it, unlike the
 * Integer status of RproductMaterialApplyMain.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_product_material_apply_log; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_product_material_apply_log", "rm")]
    public class RproductMaterialApplyLog : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string action { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string create_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string operator_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string parent_key { get; set; }

        [Column]
        public int status { get; set; }
    }
}
