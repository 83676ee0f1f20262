/*
 * Carries the pallets as a single string, the user's id and name, and an integer type.
 */
namespace One.Wms.Web
{
    /// <summary>托盘带出的请求。</summary>
    public class PalletBringOutInfo
    {
        public string PalletList { get; set; }

        public string userid { get; set; }

        public string userName { get; set; }

        public int type { get; set; }
    }
}
