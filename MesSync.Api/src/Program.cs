/*
 * Starts the MesSync API host as a console process or a Windows service. Main reads a port and a
 * service switch from the command line, then either hands a Service to ServiceBase.Run or calls
 * MainRun itself. MainRun runs Initialize, which sets up logging, One.json and the exception
 * catcher, then starts Kestrel on the static Port. Setup of the group, factory and WMS databases
 * is handed to a background task.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

using Apewer;
using Apewer.Web;

using One.MesGroup.Poly;

public class Program : ApiProgram
{

    const int DEFAULT_PORT = 8038;

    /// <summary>
    /// Main sets Port before either start path reads it in MainRun. It stays 8038 unless a positive
    /// --port= value is given.
    /// </summary>
    static int Port = DEFAULT_PORT;


    public Program() : base(Initialize)
    {
    }

    static void Initialize()
    {

        // 日志。

        Logger.Default.UseFile = true;
        Logger.Default.FileReserved = 7;
        Logger.Write("站点已启动。", $"PID={Process.GetCurrentProcess().Id}");

        One.OneProgram.Initialize("One.json");
        One.OneProgram.SourcePoolSize = 500;

        // 异步初始化数据结构。
        RuntimeUtility.InBackground(() =>
        {

            using (var svs = new One.MesGroup.Poly.Service())
            {

                One.OneSources.InitMesGroup(new One.MesGroup.AccessorBase(svs.Source).Source); // MesGroup 数据库

                var factories = svs.ListFactory();
                foreach (var f in factories)
                {
                    var polydb = svs.GetSource(f.PolyDB);
                    // A factory whose PolyDB source does not resolve is skipped. Each resolved one
                    // connects on its own background task, and only a non-null connection is
                    // registered.
                    if (polydb)
                    {
                        
                        RuntimeUtility.InBackground(() => {
                            using (var db = polydb.Connect())
                            {
                                if (db != null)
                                {
                                    One.OneSources.InitMesFactory(polydb.Store, db);
                                }
                            }
                        }, false);

                    }
                }
                new One.MesGroup.Wms.Initializer(svs).InitWms();

            }

        }, true);

        ApiProgram.Options.WithAccessControl = true;
        ApiProgram.Options.WithClock = true;
        ApiProgram.Options.WithDuration = false;

        ApiProgram.Invoker.Catcher = new Action<ApiCatch>((x) =>
        {
            try
            {
                // The lookups are null-conditional and the block sits in an empty catch, so a
                // failure while building the log entry is dropped and the catcher never throws.
                var controller = x.Context?.Controller?.GetType().Name;
                var error = x.Exception?.GetType()?.Name;
                var message = x.Exception?.Message();
                var data = x.Exception.Json()?.ToString();

                Logger.Default.Error(controller, error, message, data);
            }
            catch { }
        });
    }

    static int Main(string[] args)
    {

        // 初始化。
        Logger.Default.UseFile = true;
        Logger.Default.FileReserved = 7;
        Logger.Write("站点已启动。", $"PID={Process.GetCurrentProcess().Id}");

        var svc = false;
        if (args.NotEmpty())
        {
            var argc = args.Length;
            for (int i = 0; i < argc; i++)
            {
                // Arguments are lowercased first, so "--PORT=9000" and "/SVC" are accepted too.
                // For example, "--port=9000" sets Port to 9000.
                var arg = args[i]?.Lower();
                if (arg.IsEmpty()) { continue; }

                if (arg.StartsWith("--port="))
                {
                    int port = arg.Substring("--port=".Length).Int32();
                    if (port > 0) { Port = port; }
                }

                switch (arg)
                {
                    case "-s":
                    case "/s":
                    case "-svc":
                    case "/svc":
                    case "-service":
                    case "/service":
                    case "--svc":
                    case "--service":
                        {
                            svc = true;
                            break;
                        }
                }
            }
        }

        // A process not started interactively, as under the service control manager, runs as a
        // service even without a switch.
        if (svc || !Environment.UserInteractive)
        {
            Logger.Write("Main", "已经以服务启动。", $"PID={Process.GetCurrentProcess().Id}");
            ServiceBase.Run(new ServiceBase[] { new Service() });
        }
        else
        {
            Logger.Write("Main", "已经启动。", $"PID={Process.GetCurrentProcess().Id}");
            MainRun();
        }

        return 0;
    }


    class Service : ServiceBase
    {
        public Service()
        {
            ServiceName = "MesSync.Api";
        }
        protected override void OnStart(string[] args)
        {
            // OnStart hands MainRun to a background thread and returns without waiting for it.
            RuntimeUtility.InBackground(MainRun, false);
        }

        protected override void OnStop()
        {
            CronAttribute.Break();
        }
    }

    static void MainRun()
    {
        Initialize();
        Kestrel(Port);
    }

}
