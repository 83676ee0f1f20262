/*
 * Describes one line of a raw-material bill: material, batch and supplier batch, supplier and
 * agent supplier, stock and stock location, out type, and old and out quantities.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class NCCRawMaterialweParamEntry
    {
        public string agent_supplier_code { get; set; }

        public string agent_supplier_name { get; set; }

        public string batch_no { get; set; }

        public string life_date { get; set; }

        public string material_code { get; set; }

        /// <summary>
        /// old_qty and stockout_qty are doubles, so fractional quantities pass; life_date stays
        /// text.
        /// </summary>
        public double old_qty { get; set; }

        public string stock_code { get; set; }

        public string stock_loc_code { get; set; }

        public string stock_loc_name { get; set; }

        public string stock_name { get; set; }

        public double stockout_qty { get; set; }

        public string stockout_type { get; set; }

        public string supplier_batch_no { get; set; }

        public string supplier_code { get; set; }

        public string supplier_name { get; set; }

        public string sys_subloid { get; set; }
    }
}
