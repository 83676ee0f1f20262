using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PalletMaterialCodeData
    {
        public string bill_no { get; set; }

        public string contract_no { get; set; }

        public string customer { get; set; }

        public string delivery_type { get; set; }

        public string materialCode { get; set; }

        public string materialDesc { get; set; }

        public string ord_no { get; set; }

        public string power { get; set; }

        public int qty { get; set; }
    }
}
