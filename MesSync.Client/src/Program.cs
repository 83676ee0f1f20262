/*
 * Starts the Cron sync jobs either as a console process or as a Windows service. Main turns on
 * file logging, then checks the arguments: "--svc" or "--service" hands control to AsService, and
 * any other launch calls StartCron directly. Both paths end in StartCron, which loads One.json
 * before starting the jobs. Stopping the service calls CronAttribute.Break, and the jobs see this
 * through Breaking.
 */
using System.Diagnostics;
using System.ServiceProcess;
using Apewer;

namespace One.MesSync
{
    /// <summary>同步工具（MesSync.Client）：在厂区运行 [Cron] 任务，经 MesSync.Api 把厂区 MES 的数据同步到集团。</summary>
    public static class Program
    {
        /// <summary>Cron 已被要求停止，任务在步骤之间检查它。</summary>
        public static bool Breaking
        {
            get { return CronAttribute.Breaking; }
        }

        /// <summary>One.json 的设置 to-report 为 true 时，设备状态、设备类型、班次、母批和库存时点表的任务不执行。</summary>
        public static bool ToReport
        {
            get { return OneProgram.Settings("to-report").Boolean(); }
        }

        private static void StartCron()
        {
            // Loaded before the jobs start, so settings such as to-report can already be read by
            // them.
            OneProgram.Initialize("One.json");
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
                    // The service path returns at once, so StartCron is not also run on the main
                    // thread.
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
                ServiceName = "MesSync.Client";
            }

            protected override void OnStart(string[] args)
            {
                // Runs in the background because the service manager expects OnStart to return
                // promptly.
                RuntimeUtility.InBackground(StartCron, false);
            }

            protected override void OnStop()
            {
                // Only raises the stop flag; each job ends at its next Breaking check.
                CronAttribute.Break();
            }
        }
    }
}
