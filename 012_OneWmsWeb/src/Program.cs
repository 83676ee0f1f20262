using System;
using System.Diagnostics;

using Apewer;
using Apewer.Web;

namespace One.Wms.Web
{

    /// <summary>Wms.Api：012 的控制器。</summary>
    public class Program : ApiProgram
    {

        const int DEFAULT_PORT = 8035;

        static int Port = DEFAULT_PORT;

        public Program() : base(Initialize)
        {
        }

        static void Initialize()
        {
            One.OneProgram.Initialize("One.json");
            One.OneProgram.SourcePoolSize = 500;

            // 异步初始化数据结构。
            RuntimeUtility.InBackground(() =>
            {
                using (var svs = new One.MesGroup.Poly.Service())
                {
                    One.OneSources.InitMesGroup(new One.MesGroup.AccessorBase(svs.Source).Source); // MesGroup 数据库
                    foreach (var f in svs.ListFactory())
                    {
                        var polydb = svs.GetSource(f.PolyDB);
                        if (polydb)
                        {
                            RuntimeUtility.InBackground(() =>
                            {
                                using (var db = polydb.Connect())
                                {
                                    if (db != null) One.OneSources.InitMesFactory(polydb.Store, db);
                                }
                            }, false);
                        }
                    }
                }
            }, true);

            ApiProgram.Options.WithAccessControl = true;
            ApiProgram.Options.WithClock = true;
            ApiProgram.Options.WithDuration = false;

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

        static int Main(string[] args)
        {
            Logger.Default.UseFile = true;
            Logger.Default.FileReserved = 7;
            Logger.Write("站点已启动。", $"PID={Process.GetCurrentProcess().Id}");

            var svc = false;
            foreach (var arg in args)
            {
                var a = arg?.Lower();
                if (a.IsEmpty()) continue;
                if (a.StartsWith("--port="))
                {
                    int port = a.Substring("--port=".Length).Int32();
                    if (port > 0) Port = port;
                }
                if (a == "--svc" || a == "--service" || a == "-s") svc = true;
            }

            if (svc) System.ServiceProcess.ServiceBase.Run(new Service());
            else MainRun();
            return 0;
        }

        class Service : System.ServiceProcess.ServiceBase
        {
            public Service()
            {
                ServiceName = "Wms.Api";
            }

            protected override void OnStart(string[] args)
            {
                RuntimeUtility.InBackground(MainRun, false);
            }
        }

        static void MainRun()
        {
            Initialize();
            Kestrel(Port);
        }

    }

}
