using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_oa_material_sale; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_oa_material_sale", "rm")]
    public class RmOAMaterialSale : RmRecord
    {
        [Column(ColumnType.Integer)]
        public int Interior { get; set; }
    }
}
