/*
 * Plain row holder pairing a process_code with its descriptions text.
 */
namespace One.MesMain
{
    public class df_processes
    {
        public string process_code { get; set; }

        public string descriptions { get; set; }
    }
}
