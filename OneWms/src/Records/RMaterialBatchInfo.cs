using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RMaterialBatchInfo
    {
        public string Description { get; set; }

        public string Id { get; set; }

        public string MaterialCode { get; set; }

        public string MaterialType { get; set; }

        public string Number { get; set; }

        public double ReceiveNum { get; set; }

        public List<RMaterialSubBatchInfo> SubBatchList { get; set; }

        public string SupplierName { get; set; }

        public string Unit { get; set; }
    }
}
