using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class MetailData
    {
        public string Description { get; set; }

        public string MaterialCode { get; set; }

        public string MaterialTypeId { get; set; }

        public string MaterialTypeIdName { get; set; }

        public string Number { get; set; }

        public string SupplierId { get; set; }
    }
}
