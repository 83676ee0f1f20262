/*
 * Plain data shape for a product configuration, with no mapping attributes. Most attributes come
 * as a trio of _id, _desc and _value: busbar_type, cell_color, crys_type, mod_spec and
 * process_type. feature_code and cell_qty have desc and value texts beside their own number. This
 * matches the id, desc and value layout of df_source. family_code is the same field name that
 * df_familys holds.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class config_products
    {
        public string busbar_type_desc { get; set; }

        public int busbar_type_id { get; set; }

        public string busbar_type_value { get; set; }

        public string cell_color_desc { get; set; }

        public int cell_color_id { get; set; }

        public string cell_color_value { get; set; }

        /// <summary>
        /// cell_qty is a byte, so it accepts 0 to 255; a value of 256 cannot be stored here.
        /// </summary>
        public byte cell_qty { get; set; }

        public string cell_qty_desc { get; set; }

        public string cell_qty_value { get; set; }

        public DateTime create_date { get; set; }

        public string crys_type_desc { get; set; }

        public int crys_type_id { get; set; }

        public string crys_type_value { get; set; }

        public string family_code { get; set; }

        public int feature_code { get; set; }

        public string feature_code_desc { get; set; }

        public string feature_code_value { get; set; }

        public string fg_code { get; set; }

        public DateTime last_update { get; set; }

        public string last_update_user { get; set; }

        public string mod_spec_desc { get; set; }

        public int mod_spec_id { get; set; }

        public string mod_spec_value { get; set; }

        public string mod_weight { get; set; }

        public string PalletCodeRule { get; set; }

        public int process_group_id { get; set; }

        public int process_type { get; set; }

        public string process_type_desc { get; set; }

        public string process_type_value { get; set; }

        public string product_code { get; set; }

        public string SerialCodeRule { get; set; }
    }

}
