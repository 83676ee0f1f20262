using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PlanApplyMessage
    {
        public string key { get; set; }

        public string location_key { get; set; }

        public string location_name { get; set; }

        public string plan_key { get; set; }

        public string plan_name { get; set; }

        public string stock_key { get; set; }

        public string stock_name { get; set; }

        public string true_begintime { get; set; }

        public string true_endtime { get; set; }
    }
}
