using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PalletInfo
    {
        public string pallet_nbr { get; set; }

        public int pallet_qty { get; set; }

        public int power_grade { get; set; }

        public string crys_type_desc { get; set; }
    }
}
