using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RmWyOrderMaterialOutReturnDetails
    {
        public string bill_no { get; set; }

        public string out_detail_key { get; set; }

        public string parent_key { get; set; }

        public string return_num { get; set; }
    }
}
