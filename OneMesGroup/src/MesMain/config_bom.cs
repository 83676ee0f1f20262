/*
 * Plain data shape for one BOM line of a product, without mapping attributes. config_bom_mfg
 * repeats every field here and adds orig_batch_nbr, supplier_code and workorder.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class config_bom
    {
        public string bom_id { get; set; }

        public string bom_part_nbr { get; set; }

        public byte is_primary { get; set; }

        public decimal lost_ratio { get; set; }

        public string part_type { get; set; }

        public string part_type_desc { get; set; }

        public string primary_part { get; set; }

        public string process_code { get; set; }

        public string product_code { get; set; }

        public decimal serial_requirement { get; set; }

        public string uom { get; set; }
    }

}
