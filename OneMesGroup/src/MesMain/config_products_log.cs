/*
 * Plain data shape that keeps config_products' ids but none of their _desc or _value texts. It
 * declares busbar_type_id, crys_type_id, feature_code, mod_spec_id and process_type as short where
 * config_products uses int, and adds a PerformActions string.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class config_products_log
    {
        public short busbar_type_id { get; set; }

        public int cell_color_id { get; set; }

        public byte cell_qty { get; set; }

        public DateTime create_date { get; set; }

        public short crys_type_id { get; set; }

        public string family_code { get; set; }

        public short feature_code { get; set; }

        public string fg_code { get; set; }

        public DateTime last_update { get; set; }

        public string last_update_user { get; set; }

        public short mod_spec_id { get; set; }

        public string mod_weight { get; set; }

        public string PerformActions { get; set; }

        public int process_group_id { get; set; }

        public short process_type { get; set; }

        public string product_code { get; set; }
    }

}
