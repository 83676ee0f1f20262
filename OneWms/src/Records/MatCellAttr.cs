using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class MatCellAttr
    {
        public string lot_nbr { get; set; }
        public string part_nbr { get; set; }
        public string attr_code { get; set; }
        public string attr_value { get; set; }
        public string attr_valuecode { get; set; }
    }
}
