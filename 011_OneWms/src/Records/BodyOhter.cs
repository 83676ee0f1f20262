using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class BodyOhter
    {
        public string billtypedata { get; set; }

        public string businesstype { get; set; }

        public string cbilltypecode { get; set; }

        public string pk_calbody { get; set; }

        public string pk_corp { get; set; }

        public string pk_cubasdoc { get; set; }

        public string pk_deptdoc { get; set; }

        public string pk_in_calbody { get; set; }

        public string pk_in_stordoc { get; set; }

        public string pk_out_calbody { get; set; }

        public string pk_out_stordoc { get; set; }

        public string pk_psndoc { get; set; }

        public string pk_stordoc { get; set; }

        public string vdef1 { get; set; }

        public string vdef9 { get; set; }
    }
}
