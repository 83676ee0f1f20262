using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class UseInfo
    {
        public string Company { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Nick { get; set; }
    }
}
