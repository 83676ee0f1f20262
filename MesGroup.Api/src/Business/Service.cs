namespace One.MesGroup.Web.Business
{
    /// <summary>业务控制器使用的业务服务。</summary>
    public class Service : One.MesGroup.Business.Service
    {
    }
}
