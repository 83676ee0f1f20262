using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ROtherStockInEntryLog
    {
        public string action { get; set; }

        public string batch_no { get; set; }

        public string material_code { get; set; }

        public string operator_code { get; set; }

        public string operator_name { get; set; }

        public string parent_key { get; set; }

        public string quality_keep_number { get; set; }

        public string quality_keep_unit { get; set; }

        public string receivable_qty { get; set; }

        public string remark { get; set; }

        public string stock_key { get; set; }

        public string stock_loc_key { get; set; }

        public string stock_loc_name { get; set; }

        public string stock_name { get; set; }

        public string stockin_qty { get; set; }

        public string supplier { get; set; }

        public string supplier_key { get; set; }
    }
}
