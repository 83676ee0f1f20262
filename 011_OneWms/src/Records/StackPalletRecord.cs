using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class StackPalletRecord
    {
        public string area_code { get; set; }

        public string operator_code { get; set; }

        public string operator_name { get; set; }

        public string pallet1 { get; set; }

        public string pallet1_key { get; set; }

        public string pallet2 { get; set; }

        public string pallet2_key { get; set; }

        public string result_message { get; set; }

        public int result_status { get; set; }

        public string stack_pallet_no { get; set; }
    }
}
