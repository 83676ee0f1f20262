/*
 * Holds a back quantity as a double with lotNbr and origId; it has no table mapping.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    public class ZPMaterialBack
    {
        public double backQty { get; set; }

        public string lotNbr { get; set; }

        public string origId { get; set; }
    }

}
