using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class MESApplyInfo
    {
        public WhApply applyIn { get; set; }

        public List<assembly_status> assembliesList { get; set; }

        public List<WhPackPallets> pack_palletList { get; set; }
    }
}
