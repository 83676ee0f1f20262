/*
 * Starts the web host. Run reads the arguments for a port and a service switch, then either hands
 * a Windows service to the service controller or calls MainRun directly. The service's OnStart
 * also ends in MainRun, on a background thread, so both paths run Initialize and then Kestrel on
 * the chosen port. Initialize loads One.json, sizes the source pool and launches database setup in
 * the background without waiting for it, then sets the API options and the exception catcher.
 */
using System;
using System.Diagnostics;

using Apewer;
using Apewer.Web;

namespace One.MesGroup.Web
{

    /// <summary>The start of the web programs over mes_group (MesGroup.Api, Wms.Api), in the form of MesSync.Api's Program.</summary>
    public abstract class WebProgram : ApiProgram
    {

        /// <summary>
        /// Hands Initialize to ApiProgram as its initializer; MainRun also calls Initialize
        /// directly.
        /// </summary>
        protected WebProgram() : base(Initialize)
        {
        }

        static void Initialize()
        {
            // One.json is loaded first, before the pool size is set and before the sources below
            // are used.
            One.OneProgram.Initialize("One.json");
            One.OneProgram.SourcePoolSize = 500;

            // 异步初始化数据结构。
            RuntimeUtility.InBackground(() =>
            {
                // svs is disposed after every factory has been walked and the Wms initializer has
                // run; the per-factory tasks use polydb and open their own connections, not svs.
                using (var svs = new One.MesGroup.Poly.Service())
                {
                    // The MesGroup sources and the language data are set up before the factories
                    // are walked.
                    One.OneSources.InitMesGroup(new One.MesGroup.AccessorBase(svs.Source).Source); // MesGroup 数据库
                    One.OneLanguage.Initialize(svs.Source);
                    foreach (var f in svs.ListFactory())
                    {
                        var polydb = svs.GetSource(f.PolyDB);
                        // polydb is tested through its bool conversion, and factories whose source
                        // tests false are skipped.
                        if (polydb)
                        {
                            // polydb is declared inside the loop, so each task captures its own
                            // source, and a slow factory database does not hold up the others or
                            // the Wms step.
                            RuntimeUtility.InBackground(() =>
                            {
                                using (var db = polydb.Connect())
                                {
                                    // InitMesFactory runs only when Connect returned a connection;
                                    // the using block disposes that connection afterwards.
                                    if (db != null) One.OneSources.InitMesFactory(polydb.Store, db);
                                }
                            }, false);
                        }
                    }
                    new Wms.Initializer(svs).InitWms();
                }
            }, true);

            // These options and the catcher below are set without waiting for the background setup
            // above.
            ApiProgram.Options.WithAccessControl = true;
            ApiProgram.Options.WithClock = true;
            ApiProgram.Options.WithDuration = false;

            // Each caught API exception is logged with the controller's type name, the exception
            // type, its message and its JSON form; any error while logging is swallowed, so it
            // does not escape the catcher.
            ApiProgram.Invoker.Catcher = new Action<ApiCatch>((x) =>
            {
                try
                {
                    var controller = x.Context?.Controller?.GetType().Name;
                    var error = x.Exception?.GetType()?.Name;
                    var message = x.Exception?.Message;
                    var data = x.Exception.Json()?.ToString();
                    Logger.Default.Error(controller, error, message, data);
                }
                catch { }
            });
        }

        /// <summary>Runs the program (Kestrel on --port= or the given port), or with --svc as the service of the given name.</summary>
        protected static int Run(string[] args, string serviceName, int port)
        {
            // Logging goes to file before anything else, so the start line and the PID are
            // recorded.
            Logger.Default.UseFile = true;
            Logger.Default.FileReserved = 7;
            Logger.Write("站点已启动。", $"PID={Process.GetCurrentProcess().Id}");

            var svc = false;
            foreach (var arg in args)
            {
                // Arguments are compared in lower case, so --PORT=8080 and --SVC work too.
                var a = arg?.Lower();
                if (a.IsEmpty()) continue;
                if (a.StartsWith("--port="))
                {
                    // For --port=8080 the text after the prefix is 8080; a result of zero or less
                    // keeps the given port, and when the switch is repeated, the last valid one
                    // wins.
                    int p = a.Substring("--port=".Length).Int32();
                    if (p > 0) port = p;
                }
                // Any of these three spellings turns on service mode.
                if (a == "--svc" || a == "--service" || a == "-s") svc = true;
            }

            // Run returns 0 whichever path is taken.
            if (svc) System.ServiceProcess.ServiceBase.Run(new Service(serviceName, port));
            else MainRun(port);
            return 0;
        }

        /// <summary>
        /// Wraps MainRun as a Windows service, using the given name and port.
        /// </summary>
        class Service : System.ServiceProcess.ServiceBase
        {
            readonly int _port;

            public Service(string name, int port)
            {
                ServiceName = name;
                _port = port;
            }

            protected override void OnStart(string[] args)
            {
                // MainRun is started in the background, so OnStart returns to the service
                // controller without waiting for the web host.
                RuntimeUtility.InBackground(() => MainRun(_port), false);
            }
        }

        /// <summary>
        /// This is the shared end of both paths: it sets up the program, then starts Kestrel on the
        /// port.
        /// </summary>
        static void MainRun(int port)
        {
            Initialize();
            Kestrel(port);
        }

    }

}
