/*
 * Pairs one part type code with one process code and carries no mapping attributes.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class MaterialBindStation
    {
        public string PartTypeCode { get; set; }

        public string ProcessCode { get; set; }
    }

}
