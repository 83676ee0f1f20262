using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class RLocationPageModel
    {
        public string StockId { get; set; }

        public string Id { get; set; }

        public long FullNumber { get; set; }

        public int Numb { get; set; }

        public string RuleString { get; set; }
    }
}
