using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ContainerDetailMessage
    {
        public string container { get; set; }

        public int delivery_type { get; set; }

        public string ord_no { get; set; }

        public string customer { get; set; }

        public string bill_no { get; set; }

        public double power { get; set; }

        public string contract_no { get; set; }

        public string materialCode { get; set; }

        public double qty { get; set; }

        public string delivery_desc { get; set; }
    }
}
