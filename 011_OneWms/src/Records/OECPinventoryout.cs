using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class OECPinventoryout
    {
        public int carriertransnum { get; set; }

        public double outrealnum { get; set; }

        public string pk_consumer_calbody { get; set; }

        public string pk_consumer_stordoc { get; set; }

        public string pk_in_calbody { get; set; }

        public string pk_in_stocksum { get; set; }

        public string pk_in_stordoc { get; set; }

        public string pk_in_stordoc_res { get; set; }

        public string pk_material { get; set; }

        public string pk_out_calbody { get; set; }

        public string pk_out_stocksum { get; set; }

        public string pk_out_stordoc_res { get; set; }

        public string pk_pstate { get; set; }

        public string pk_supply_stordoc { get; set; }

        public string sourceautoid { get; set; }

        public string t_ts { get; set; }

        public string ts { get; set; }

        public string vbatchcode { get; set; }

        public string vbmemo { get; set; }

        public string vbomversion { get; set; }

        public string vprojectphasecode { get; set; }

        public string vstoreplacename { get; set; }
    }
}
