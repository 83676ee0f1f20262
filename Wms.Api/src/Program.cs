/*
 * Program entry that hands all startup to the shared WebProgram runner.
 */
using One.MesGroup.Web;

namespace One.Wms.Web
{

    /// <summary>Wms.Api：自身的控制器。</summary>
    public class Program : WebProgram
    {

        /// <summary>
        /// The int that Run returns becomes the process exit code.
        /// </summary>
        static int Main(string[] args) => Run(args, "Wms.Api", 8035);

    }

}
