/*
 * Request model read by OrderProgressService, whose factory field holds comma-separated names that
 * are split before lookup.
 */
using One.MesGroup.Server;

namespace One.MesGroup.Menu
{
    /// <summary>
    /// 报表接口通用模型
    /// </summary>
    public class GetOrderProgress
    {
        public int model { get; set; }

        public string factory { get; set; }

        public string saleorder { get; set; }
    }
}
