/*
 * A plain data holder for one request record, with properties only and no logic.
 */
namespace One.MesSync
{
    /// <summary>集团接口收到的请求（mes_group 的 common_api_server）。</summary>
    public class CommonApiServer
    {
        public string Key { get; set; }
        public string Func { get; set; }
        public string Lucid { get; set; }
        public int Stamp { get; set; }
        public string Request { get; set; }
    }
}
