using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class pallets_devan
    {
        public string _profile { get; set; }

        public string new_pallet { get; set; }

        public string new_pallet_key { get; set; }

        public string new_pallets_info { get; set; }

        public string old_pallet { get; set; }

        public string old_pallet_key { get; set; }

        public string operator_key { get; set; }

        public string operator_name { get; set; }
    }
}
