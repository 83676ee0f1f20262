using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_notice_of_arrival; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_notice_of_arrival", "rm")]
    public class RMNoticeOfArrival : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string document_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string document_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string type { get; set; }
    }
}
