using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class MaterialStockOut_GFFL
    {
        public List<BomInfo> BomInfo { get; set; }

        public List<OutBomInfo> BomList { get; set; }

        public WoInfo DataInfo { get; set; }

        public List<dynamic> StockoutList { get; set; }
    }
}
