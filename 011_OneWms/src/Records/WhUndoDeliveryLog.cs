using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class WhUndoDeliveryLog
    {
        public string bill_code { get; set; }

        public string bill_date { get; set; }

        public string container_key { get; set; }

        public string container_nbr { get; set; }
    }
}
