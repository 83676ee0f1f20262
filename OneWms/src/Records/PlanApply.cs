using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PlanApply
    {
        public string key { get; set; }

        public string plan_begin_time { get; set; }

        public string plan_end_time { get; set; }

        public string plan_name { get; set; }

        public string username { get; set; }
    }
}
