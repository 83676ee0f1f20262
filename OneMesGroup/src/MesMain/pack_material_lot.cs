/*
 * Plain data shape for a lot keyed by workorder and orig_batch_nbr, with decimal total and
 * remaining quantities.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class pack_material_lot
    {
        public decimal lot_qty { get; set; }

        public decimal lot_qty_remaining { get; set; }

        public string orig_batch_nbr { get; set; }

        public string workorder { get; set; }
    }

}
