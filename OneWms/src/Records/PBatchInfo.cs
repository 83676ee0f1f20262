using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PBatchInfo
    {
        public List<CBatchInfo> CBlist { get; set; }

        public string PBatchCode { get; set; }

        public string PBatchNumber { get; set; }

        public string SecondSupplierCode { get; set; }
    }
}
