using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class CheckDataResponse
    {
        public List<string> columnsList { get; set; }

        public List<object> DataList { get; set; }
    }
}
