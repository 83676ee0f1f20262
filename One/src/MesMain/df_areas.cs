/*
 * Plain row holder pairing an area_code with its descriptions text.
 */
namespace One.MesMain
{
    public class df_areas
    {
        public string area_code { get; set; }

        public string descriptions { get; set; }
    }
}
