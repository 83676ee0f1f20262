using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_inspect_upload_log; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_inspect_upload_log", "wh")]
    public class WhInspectUploadLog : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string container_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string createtime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string url { get; set; }
    }
}
