using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_oa_material_sale_detail; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_oa_material_sale_detail", "rm")]
    public class RmOAMaterialSaleDetail : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string sale_no_key { get; set; }

        [Column(ColumnType.Integer)]
        public int Interior { get; set; }
    }
}
