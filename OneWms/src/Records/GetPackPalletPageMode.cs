/*
 * Carries the filters and paging of a packed-pallet page query: grade, colour, cell, crystal type,
 * customer, specification, pallet number, warehouse key, and current and old location keys.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class GetPackPalletPageMode
    {
        public string assColor { get; set; }

        public string cellColor { get; set; }

        public string cellNum { get; set; }

        public string crystaltype { get; set; }

        public string currentgrade { get; set; }

        public string customer { get; set; }

        public string finalgrade { get; set; }

        public string location_key { get; set; }

        public string old_location_key { get; set; }

        public string packpallet { get; set; }

        /// <summary>
        /// page and pagesize are int, so an omitted value stays 0 rather than null like the string
        /// filters.
        /// </summary>
        public int page { get; set; }

        public int pagesize { get; set; }

        public string powergrade { get; set; }

        public string specification { get; set; }

        public string warehouse_key { get; set; }
    }
}
