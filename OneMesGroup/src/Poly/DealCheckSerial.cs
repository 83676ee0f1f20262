/*
 * Plain data shape pairing serial_nbr with pallet_nbr, both strings.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    public class DealCheckSerial
    {
        public string pallet_nbr { get; set; }

        public string serial_nbr { get; set; }
    }

}
