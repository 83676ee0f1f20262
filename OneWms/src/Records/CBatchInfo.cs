using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class CBatchInfo
    {
        public string CBatchCode { get; set; }

        public string CBatchNumber { get; set; }

        public string SecondSupplierCode { get; set; }
    }
}
