using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RproductMaterialApplyLog
    {
        public string action { get; set; }

        public string bill_no { get; set; }

        public string create_time { get; set; }

        public string operator_key { get; set; }

        public string operator_name { get; set; }

        public string parent_key { get; set; }

        public int status { get; set; }
    }
}
