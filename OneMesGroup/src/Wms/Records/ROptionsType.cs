using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_options_type; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_options_type", "rm")]
    public class ROptionsType : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column(ColumnType.Integer)]
        public int Status { get; set; }
    }
}
