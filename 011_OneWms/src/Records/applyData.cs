using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class applyData
    {
        public string applyId { get; set; }

        public string department { get; set; }

        public string description { get; set; }

        public string final_grade { get; set; }

        public string product_code { get; set; }

        public string project { get; set; }

        public string TotalRows { get; set; }

        public string userName { get; set; }

        public string warehouse_name { get; set; }
    }
}
