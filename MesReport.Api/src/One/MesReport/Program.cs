/*
 * Startup for the report API. The constructor hands Initialize to ApiProgram. Initialize sets up
 * file logging and JSON, loads One.json, and starts source and language setup on background
 * threads. It then sets the request options and an output logger, and routes requests through
 * BridgeController over this assembly and the Service assembly.
 */
using System.Diagnostics;
using System.Reflection;
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Source;
using Apewer.Web;
using One;

namespace One.MesReport {
    public partial class Program : ApiProgram {

        static void Initialize() {

            Logger.Default.UseFile = true;
            Logger.Default.FileReserved = 7;
            Logger.Write("服务已启动。", "PID=" + Process.GetCurrentProcess().Id.ToString());

            Json.ForceAll = true;
            // Configuration is loaded before the background tasks below that initialize sources.
            OneProgram.Initialize("One.json");
            OneDisposer.Run();
            RuntimeUtility.InBackground(OneSources.InitAll, false);
            // Language data is loaded from a MesMain source opened by this task and disposed when
            // loading ends.
            RuntimeUtility.InBackground(delegate () {
                using (var source = OneSources.MesMain(true)) {
                    OneLanguage.Initialize(source);
                    OneLanguage.Load(source, false);
                }
            }, false);

            Options.WithAccessControl = true;
            Options.WithDuration = true;
            Options.MaxRequestBody = int.MaxValue;
            Options.PreOutput = delegate (ApiContext context) {
                Logger.Write("PreOutput", context.Response.Duration ?? "", context.Request?.Url?.PathAndQuery);

                return true;
            };

            // 路由转换。
            BridgeController.Initialize(new Assembly[] { typeof(Program).Assembly, typeof(Service).Assembly });
            BridgeController.OnException = OnException;
            Options.SetDefault<BridgeController>();
        }

        public Program() : base(Initialize) { }
    }
}
