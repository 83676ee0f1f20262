using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_app_version; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_app_version", "rm")]
    public class APPVersion : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string name { get; set; }
    }
}
