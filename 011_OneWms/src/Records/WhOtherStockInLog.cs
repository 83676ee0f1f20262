using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class WhOtherStockInLog
    {
        public string action { get; set; }

        public string bill_date { get; set; }

        public string bill_no { get; set; }

        public string bill_type { get; set; }

        public string department_code { get; set; }

        public string NccCgeneralhid { get; set; }

        public int NccResult { get; set; }

        public string NccReturnNO { get; set; }

        public string operator_code { get; set; }

        public string operator_name { get; set; }

        public string pallet_count { get; set; }

        public string pick_user { get; set; }

        public string remark { get; set; }

        public string serial_count { get; set; }

        public string status { get; set; }

        public string stock_id { get; set; }

        public string stock_id_loc_id { get; set; }

        public string stock_name { get; set; }

        public string supplier_id { get; set; }

        public string supplier_name { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }
    }
}
