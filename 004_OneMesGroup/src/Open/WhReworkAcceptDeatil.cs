using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Open
{

    public class WhReworkAcceptDeatil
    {
        public string pallet_key { get; set; }

        public string pallet_nbr { get; set; }

        public string Profile { get; set; }
    }

}
