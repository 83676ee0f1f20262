using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class WoInfo
    {
        public string plan_qty { get; set; }

        public string product_code { get; set; }

        public string sale_order { get; set; }

        public string workorder { get; set; }
    }
}
