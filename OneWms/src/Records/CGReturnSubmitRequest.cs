using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class CGReturnSubmitRequest
    {
        public string detailKey { get; set; }

        public string opTime { get; set; }

        public string pallets { get; set; }

        public string profile { get; set; }

        public string remark { get; set; }

        public string stockId { get; set; }
    }
}
