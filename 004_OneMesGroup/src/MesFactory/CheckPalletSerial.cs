using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesFactory
{

    public class CheckPalletSerial
    {
        public string serial_pack_lucid { get; set; }
    }

}
