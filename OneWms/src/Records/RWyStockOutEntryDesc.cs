using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RWyStockOutEntryDesc
    {
        public string parent_key { get; set; }

        public string Remark2 { get; set; }
    }
}
