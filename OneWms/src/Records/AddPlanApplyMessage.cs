using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class AddPlanApplyMessage
    {
        public WhCheckPlanMessage checkPlanMessage { get; set; }

        public string plan_key { get; set; }

        public string plan_name { get; set; }

        public List<StockItem> stockList { get; set; }

        /// <summary>计划盘点的一个库位。</summary>
        public class StockItem
        {
            public string stock_key { get; set; }

            public string stock_name { get; set; }

            public string location_key { get; set; }

            public string location_name { get; set; }
        }
    }
}
