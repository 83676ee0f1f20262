using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ProductMaterialApplyModel
    {
        public string areacode { get; set; }

        public string bill_no { get; set; }

        public string create_time { get; set; }

        public string key { get; set; }

        public string materialApplyInfo { get; set; }

        public string OutType { get; set; }

        public string pick_department { get; set; }

        public string pick_department_two { get; set; }

        public string pick_user { get; set; }

        public string ProductCode { get; set; }

        public string Project { get; set; }

        public string row_num { get; set; }

        public string SaleOrder { get; set; }

        public string status { get; set; }

        public string WorkOrder { get; set; }
    }
}
