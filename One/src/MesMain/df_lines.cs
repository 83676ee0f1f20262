/*
 * Plain row holder pairing a line_id with its descriptions text.
 */
namespace One.MesMain
{
    public class df_lines
    {
        public string line_id { get; set; }

        public string descriptions { get; set; }
    }
}
