/*
 * Carries a pallet entry with key, apply id, warehouse, pallet number, order code, customer
 * description and grades as a plain object without Table or Column attributes. pallet_qty,
 * power_grade, status and type are int, while current_grade and final_grade are strings.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ReturnMesData
    {
        public string _key { get; set; }

        public string applyId { get; set; }

        public string warehouse_name { get; set; }

        public string pallet_nbr { get; set; }

        public string remark { get; set; }

        public string ord_code { get; set; }

        public string customerdesc { get; set; }

        public int pallet_qty { get; set; }

        public int power_grade { get; set; }

        public string current_grade { get; set; }

        public string final_grade { get; set; }

        public int status { get; set; }

        public int type { get; set; }
    }
}
