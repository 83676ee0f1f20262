/*
 * A plain class without table attributes that holds a double backQty together with the material
 * lot and the original id and lot.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    public class BatchMaterialBack
    {
        public double backQty { get; set; }

        public string materialLot { get; set; }

        public string origId { get; set; }

        public string origLot { get; set; }
    }

}
