/*
 * Plain data shape for one work order, with no table or column attributes and no behaviour. Its
 * quantities are long, against int in New_WorkOrder_Log and the AddWorkorder request. create_date
 * is a string, while plan_date, finish_time and FinalOperatingTime are DateTime, so only the
 * latter three can be compared as times without parsing.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class New_WorkOrder_info
    {
        public string area_code { get; set; }

        public string create_date { get; set; }

        public string customer { get; set; }

        public DateTime FinalOperatingTime { get; set; }

        public DateTime finish_time { get; set; }

        public string GoodProductGrade { get; set; }

        public string OEMcustomer { get; set; }

        public string Order_Type { get; set; }

        public DateTime plan_date { get; set; }

        public long plan_qty { get; set; }

        public string product_code { get; set; }

        public string sale_order { get; set; }

        public long target_qty { get; set; }

        public long warnning_qty { get; set; }

        public string workorder { get; set; }

        public string workorder_type { get; set; }
    }

}
