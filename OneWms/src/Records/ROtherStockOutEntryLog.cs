/*
 * Plain shape with no Table attribute or RmRecord base. It carries a stock-out line with its
 * material, stock and supplier text, a double stockout_qty and action. It also has sendInfo_key
 * and sendInfo_UniqueCode, which ROtherStockOutEntry lacks.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ROtherStockOutEntryLog
    {
        public string action { get; set; }

        public string batch_no { get; set; }

        public string material_code { get; set; }

        public string material_type_name { get; set; }

        public string operator_code { get; set; }

        public string operator_name { get; set; }

        public string parent_key { get; set; }

        public string remark { get; set; }

        public string sendInfo_key { get; set; }

        public string sendInfo_UniqueCode { get; set; }

        public string specification { get; set; }

        public string stock_loc_name { get; set; }

        public string stock_name { get; set; }

        public double stockout_qty { get; set; }

        public string supplier { get; set; }

        public string unit { get; set; }
    }
}
