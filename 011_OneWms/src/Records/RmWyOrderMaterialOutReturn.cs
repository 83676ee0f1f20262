using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RmWyOrderMaterialOutReturn
    {
        public string bill_no { get; set; }

        public string operator_code { get; set; }

        public string operator_name { get; set; }

        public string outsource_key { get; set; }

        public string outsource_ord { get; set; }

        public string return_time { get; set; }

        public string send_key { get; set; }
    }
}
