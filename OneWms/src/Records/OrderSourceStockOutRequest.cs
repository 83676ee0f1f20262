using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class OrderSourceStockOutRequest
    {
        public string BatchNumber { get; set; }

        public double CastOutQty { get; set; }

        public string OrdId { get; set; }

        public double OutQty { get; set; }

        public string SubBatchNumber { get; set; }

        public string Type { get; set; }
    }
}
