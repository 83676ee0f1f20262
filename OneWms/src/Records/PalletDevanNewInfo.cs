using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PalletDevanNewInfo
    {
        public string palletNbr { get; set; }

        public List<assembly_status> serials { get; set; }
    }
}
