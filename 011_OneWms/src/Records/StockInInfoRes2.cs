using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class StockInInfoRes2
    {
        public string AgentSupplier { get; set; }

        public string AgentSupplierCode { get; set; }

        public string Supplier { get; set; }

        public string SupplierCode { get; set; }
    }
}
