/*
 * Forms the header of a raw-material bill for NCC: bill number and date, stock and location,
 * operator, sale and work order, with one Details entry per line.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class NCCRawMaterialParam
    {
        public string bill_date { get; set; }

        public string bill_no { get; set; }

        public List<NCCRawMaterialweParamEntry> Details { get; set; }

        public string location_code { get; set; }

        public string location_name { get; set; }

        public string operator_code { get; set; }

        public string operator_name { get; set; }

        public string sale_order { get; set; }

        public string stock_code { get; set; }

        public string stock_name { get; set; }

        public string work_order { get; set; }

        /// <summary>
        /// work_qty and bill_date are strings, not numeric or date types.
        /// </summary>
        public string work_qty { get; set; }
    }
}
