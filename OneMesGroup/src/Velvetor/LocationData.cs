/*
 * Pairs a location name with a stock id, both strings, with no table mapping.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Velvetor
{

    public class LocationData
    {
        public string LocationName { get; set; }

        public string StockId { get; set; }
    }

}
