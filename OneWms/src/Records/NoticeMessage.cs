using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class NoticeMessage
    {
        public string _key { get; set; }

        public double batchNumber { get; set; }

        public string createdtme { get; set; }

        public string material_category { get; set; }

        public double receveNumber { get; set; }

        public string rm_profile { get; set; }

        public string supplier_code { get; set; }

        public string document_no { get; set; }

        public string document_id { get; set; }

        public string type { get; set; }
    }
}
