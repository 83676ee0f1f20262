using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PrintReturnModel
    {
        public string PrintText { get; set; }

        public string TemplateCode { get; set; }
    }
}
