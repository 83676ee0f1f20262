using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ContainerMessageLP
    {
        public List<PalletInfo> palletInfo { get; set; }

        public string container { get; set; }

        public long created { get; set; }

        public string _profile { get; set; }

        public string workorder { get; set; }
    }
}
