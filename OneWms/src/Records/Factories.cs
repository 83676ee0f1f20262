using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class Factories
    {
        public string oa_code { get; set; }

        public string oa_companycode { get; set; }

        public string oa_id { get; set; }

        public string Profile { get; set; }
    }
}
