using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class NCCDTO
    {
        public string authcode { get; set; }

        public string body { get; set; }
    }
}
