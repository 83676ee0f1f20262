using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class CGReturnListResponse
    {
        public double FinishedNum { get; set; }

        public bool IsEnd { get; set; }

        public double PlanNum { get; set; }

        public string Id { get; set; }

        public string DocumentNo { get; set; }

        public string CreateTime { get; set; }
    }
}
