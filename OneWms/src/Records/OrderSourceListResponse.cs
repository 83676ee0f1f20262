using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class OrderSourceListResponse
    {
        public string BillNo { get; set; }

        public List<OrderSourceLisDetail> Detail { get; set; }

        public string LineStockName { get; set; }

        public string SourceOrd { get; set; }

        public string StockName { get; set; }

        public string UsingName { get; set; }

        public string Key { get; set; }
    }
}
