using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class BomInfo
    {
        public string bom_part_nbr { get; set; }

        public string part_type { get; set; }

        public string serial_requirement { get; set; }

        public string uom { get; set; }
    }
}
