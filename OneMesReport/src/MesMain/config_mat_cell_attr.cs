/*
 * Holds key-value rows: each attr_code and attr_value pair belongs to a part number and lot, and
 * the value stays text.
 */
namespace One.MesMain
{
    /// <summary>电池片批次的属性（mes_main 的 config_mat_cell_attr 表），例如效率 cell_eff、单片功率 cell_uop。</summary>
    public class config_mat_cell_attr
    {
        public string part_nbr { get; set; }

        public string lot_nbr { get; set; }

        public string attr_code { get; set; }

        public string attr_value { get; set; }
    }
}
