using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_document_no: the last serial number of each document prefix and suffix (RmTransferAccessor.GetWaterNumber).</summary>
    [Table("rm_document_no", "rm")]
    public class RDocumentNo : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string prefix { get; set; }

        [Column(ColumnType.Long)]
        public long number { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string suffix { get; set; }
    }
}
