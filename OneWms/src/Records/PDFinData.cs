/*
 * Holds one pallet row: pallet number, warehouse and location names, order code and number,
 * customer, quantity, power grade, current and final grade, work order and stock-in stamp.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PDFinData
    {
        public string _key { get; set; }

        public int status { get; set; }

        public string pallet_nbr { get; set; }

        public string warehouse_name { get; set; }

        public string location_name { get; set; }

        public string ord_code { get; set; }

        public string customerdesc { get; set; }

        public int pallet_qty { get; set; }

        /// <summary>
        /// power_grade is an int, while current_grade and final_grade are text.
        /// </summary>
        public int power_grade { get; set; }

        public string current_grade { get; set; }

        public string final_grade { get; set; }

        public string workorder { get; set; }

        public long stock_in_stamp { get; set; }

        public string code { get; set; }

        public string ord_no { get; set; }
    }
}
