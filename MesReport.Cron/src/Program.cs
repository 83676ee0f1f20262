/*
 * Entry point that runs the Cron jobs either from the console or as a Windows service. Main turns
 * on file logging. With --svc or --service, it hands control to ServiceBase.Run; otherwise it
 * calls StartCron directly. StartCron loads One.json, initialises the report and level-2 sources,
 * starts the crons and logs once CronAttribute.Start returns. As a service, OnStart runs StartCron
 * in the background, and OnStop calls CronAttribute.Break, which long jobs see through
 * CronBreaking.
 */
using System.Diagnostics;
using System.ServiceProcess;
using Apewer;

namespace One.MesReport.Cron
{
    public static class Program
    {
        /// <summary>
        /// Long-running jobs such as RunOnceARateAllyear poll this between steps so that they can
        /// stop early after OnStop has called Break.
        /// </summary>
        public static bool CronBreaking
        {
            get { return CronAttribute.Breaking; }
        }

        private static void StartCron()
        {
            OneProgram.Initialize("One.json");
            OneSources.InitMesReport();
            OneSources.InitMesLevel2();
            CronAttribute.Start(null, null, true);
            Logger.Write("Main", "所有 Cron 已停止。");
        }

        private static void Main(string[] args)
        {
            Logger.Default.UseFile = true;
            Logger.Default.FileReserved = 7;

            if (args != null && args.Length != 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string arg = args[i];
                    if (arg == "--svc" || arg == "--service")
                    {
                        Logger.Write("Main", "已经以服务启动。", $"PID={Process.GetCurrentProcess().Id}");
                        ServiceBase.Run(new ServiceBase[] { new AsService() });
                        return;
                    }
                }
            }

            Logger.Write("Main", "已经启动。", $"PID={Process.GetCurrentProcess().Id}");
            StartCron();
        }

        internal class AsService : ServiceBase
        {
            public AsService()
            {
                ServiceName = "MesReport.Cron";
            }

            protected override void OnStart(string[] args)
            {
                // Runs StartCron off the service thread so that OnStart can return while the crons
                // keep running.
                RuntimeUtility.InBackground(StartCron, false);
            }

            protected override void OnStop()
            {
                CronAttribute.Break();
            }
        }
    }
}
