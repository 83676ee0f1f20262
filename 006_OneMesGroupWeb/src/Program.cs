namespace One.MesGroup.Web
{

    /// <summary>MesGroup.Api：006 的控制器和 004 的 Account 控制器。</summary>
    public class Program : WebProgram
    {

        static int Main(string[] args) => Run(args, "MesGroup.Api", Config.HttpPort);

    }

}
