/*
 * Plain row holder with five strings; process_code, area_code and line_id share their field names
 * with df_processes, df_areas and df_lines.
 */
namespace One.MesMain
{
    /// <summary>工位（mes_main 的 config_workstation 表）。</summary>
    public class config_workstation
    {
        public string wks_id { get; set; }

        public string wks_desc { get; set; }

        public string process_code { get; set; }

        public string area_code { get; set; }

        public string line_id { get; set; }
    }
}
