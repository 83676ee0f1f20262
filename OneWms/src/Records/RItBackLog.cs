using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RItBackLog
    {
        public string BatchNo { get; set; }

        public string CreateTime { get; set; }

        public string CreateUser { get; set; }
    }
}
