using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class OrderSourceReturnRequest
    {
        public List<ReturnDetail> Detail { get; set; }

        public string SendKey { get; set; }

        /// <summary>退料的一行委外发料明细与退料数量。</summary>
        public class ReturnDetail
        {
            public string Key { get; set; }

            public double Count { get; set; }
        }
    }
}
