using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class WhStockOutRecord
    {
        public string create_id { get; set; }

        public string create_name { get; set; }

        public string location_key { get; set; }

        public string location_name { get; set; }

        public string pack_pallet_key { get; set; }

        public string pallet_nbr { get; set; }

        public string warehouse_key { get; set; }

        public string warehouse_name { get; set; }
    }
}
