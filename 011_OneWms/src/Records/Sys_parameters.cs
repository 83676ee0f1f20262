using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class Sys_parameters
    {
        public string cono { get; set; }

        public string mono { get; set; }

        public string props1 { get; set; }

        public string props2 { get; set; }

        public string serides { get; set; }

        public string tono { get; set; }

        public string valuedate { get; set; }
    }
}
