/*
 * Plain row holder of four strings: an attribute code and its value for a part number and part
 * type.
 */
namespace One.MesMain
{
    public class config_mat_attr
    {
        public string part_nbr { get; set; }

        public string part_type { get; set; }

        public string attr_code { get; set; }

        public string attr_value { get; set; }
    }
}
