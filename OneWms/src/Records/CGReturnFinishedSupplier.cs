using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class CGReturnFinishedSupplier
    {
        public string keys { get; set; }

        public string supplierKey { get; set; }
    }
}
