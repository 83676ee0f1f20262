/*
 * Holds one machine row as string codes, each paired with its description, with no behaviour.
 */
namespace One.MesSync
{
    /// <summary>MES 中的机台及其车间和产线。</summary>
    public class workstationInfo
    {
        public string wks_id { get; set; }
        public string wks_desc { get; set; }
        public string area_code { get; set; }
        public string area_desc { get; set; }
        public string line_id { get; set; }
        public string line_desc { get; set; }
    }
}
