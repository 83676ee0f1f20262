using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class CodeBasClassV62
    {
        public string classid { get; set; }

        public string classname { get; set; }

        public string code { get; set; }

        public string datatype { get; set; }

        public string datevalue { get; set; }

        public string ischeck { get; set; }

        public string issum { get; set; }

        public string isunstandardcode { get; set; }

        public string name { get; set; }

        public string pk_corp { get; set; }
    }
}
