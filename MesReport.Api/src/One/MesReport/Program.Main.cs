/*
 * Entry point that parses the port and service flags and then either runs under the Windows
 * service host or serves directly in the console. Both paths end in MainRun, which builds Program
 * and serves with Kestrel on Port.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Apewer;

namespace One.MesReport {
    public partial class Program {

        const int DEFAULT_PORT = 8036;

        static int Port = DEFAULT_PORT;

        static int Main(string[] args) {

            var svc = false;
            if (args.NotEmpty()) {
                foreach (var item in args) {
                    // Arguments are lowercased first, so --PORT= and -SVC are recognised too.
                    var arg = item?.Lower();
                    if (arg.IsEmpty()) continue;

                    if (arg.StartsWith("--port=")) {
                        // Only a positive parsed value replaces the port. When the flag is
                        // repeated, the last positive value wins.
                        int port = arg.Substring("--port=".Length).Int32();
                        if (port > 0) Port = port;
                    }

                    // The switch compares the whole argument, so a --port= argument matches no
                    // case here and leaves svc unchanged.
                    switch (arg) {
                        case "-s":
                        case "-svc":
                        case "-service":
                        case "--svc":
                        case "--service":
                            svc = true;
                            break;
                    }
                }
            }

            // A session that is not interactive runs as a service even without a flag, which is
            // the case when the service control manager starts the process.
            if (svc || !Environment.UserInteractive) {
                Logger.Write("Main", "已经以服务启动。", $"PID={Process.GetCurrentProcess().Id}");
                ServiceBase.Run(new ServiceBase[] { new AsService() });
            } else {
                Logger.Write("Main", "已经启动。", $"PID={Process.GetCurrentProcess().Id}");
                MainRun();
            }

            return 0;
        }

        class AsService : ServiceBase {
            public AsService() {
                ServiceName = "MesReport.Api";
            }

            protected override void OnStart(string[] args) {
                // OnStart has to return, so the server runs in the background while the service
                // host keeps the process alive.
                RuntimeUtility.InBackground(MainRun, false);
            }
        }

        /// <summary>
        /// The constructor runs Initialize; Kestrel then serves until the process ends.
        /// </summary>
        static void MainRun() {
            new Program();
            Kestrel(Port);
        }
    }
}
