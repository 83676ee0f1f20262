using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class InwareHouseRequest
    {
        public RLocationPageModel location { get; set; }

        public List<WhPackPallets> pack_palletList { get; set; }

        public string rulestring { get; set; }
    }
}
