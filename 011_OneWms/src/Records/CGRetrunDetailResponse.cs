using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class CGRetrunDetailResponse
    {
        public bool CanSelect { get; set; }

        public double FinishedNum { get; set; }

        public double PlanNum { get; set; }
    }
}
