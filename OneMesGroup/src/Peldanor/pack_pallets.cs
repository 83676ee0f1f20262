/*
 * Plain data shape for a pallet of a work order: its number, an int quantity, final grade, and
 * check_nbr with check_status.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    public class pack_pallets
    {
        public string check_nbr { get; set; }

        public string check_status { get; set; }

        public string final_grade { get; set; }

        public string pallet_nbr { get; set; }

        public int pallet_qty { get; set; }

        public string workorder { get; set; }
    }

}
