using One.MesGroup.Server;

namespace One.MesGroup.Menu
{
    /// <summary>
    /// 报表接口通用模型
    /// </summary>
    public class ReportReuest
    {
    }
}
