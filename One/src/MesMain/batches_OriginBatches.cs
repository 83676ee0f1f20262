/*
 * Plain row holder with no logic: an int id, string identifiers, a decimal surplus_qty and a
 * non-nullable DateTime CreateDate.
 */
using System;

namespace One.MesMain
{
    public class batches_OriginBatches
    {
        public int id { get; set; }

        public string workorder { get; set; }

        public string orig_batch_nbr { get; set; }

        public string part_nbr { get; set; }

        public string part_type { get; set; }

        public string uom { get; set; }

        public decimal surplus_qty { get; set; }

        public DateTime CreateDate { get; set; }
    }
}
