namespace One.MesGroup.Web
{

    /// <summary>MesGroup.Api：自身的控制器和 OneMesGroup 的 Account 控制器。</summary>
    public class Program : WebProgram
    {

        static int Main(string[] args)
        {
            // 仓库系统：InitWms 也创建其数据模型。
            typeof(One.Wms.WhService).ToString();
            return Run(args, "MesGroup.Api", Config.HttpPort);
        }

    }

}
