using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class WhDeliveryOrderStatus
    {
        public string 已发货 { get; set; }
    }
}
