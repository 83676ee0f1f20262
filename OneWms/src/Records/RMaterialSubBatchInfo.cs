using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RMaterialSubBatchInfo
    {
        public string Id { get; set; }

        public double Num { get; set; }

        public string SubNumber { get; set; }
    }
}
