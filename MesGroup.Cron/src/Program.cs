/*
 * Hosts the scheduled jobs, either from the command line through OneProgram.RunMain or as a
 * Windows service. StartCron loads One.json, references the report and warehouse types, starts
 * model initialization in the background, then starts Runner and the cron attributes. InitModels
 * prepares the sources table and language data, then each factory's poly database, then WMS, all
 * on one accessor.
 */
using System.ServiceProcess;
using Apewer;
using One;
using One.MesGroup;
using One.MesGroup.Poly;
using One.MesGroup.Report;
using Service = One.MesGroup.Poly.Service;

namespace One.MesGroup.Cron
{
	public static class Program
	{
		static void StartCron()
		{
			OneProgram.Initialize("One.json");
			// 报表系统。
			typeof(_Extensions).ToString();
			// 仓库系统：InitWms 也创建其数据模型。
			typeof(One.Wms.WhService).ToString();
			// Initialization runs in the background, so Runner and the cron jobs start without
			// waiting for the databases to be prepared.
			RuntimeUtility.InBackground(InitModels);
			Runner.Instance.Start();
			Logger.Write("Program", "Started Runner");
			CronAttribute.Start();
		}
		static void InitModels()
		{
			// 初始化 MesGroup 数据库 sources 表。
			using (var dao = new AccessorBase())
			{
				OneSources.InitMesGroup(dao.Source);

				// 重新加载 One 数据。
				One.OneLanguage.Initialize(dao.Source);
				One.OneLanguage.Load(dao.Source);

				// 针对各个工厂的 MesDB 进行数据结构的初始化。
				var service = new Service(dao.Source);
				// Only factories whose PolyDB key resolves to a source are initialized; the others
				// are skipped without a log entry.
				foreach (var factory in service.ListFactory())
				{
					var source = service.GetSource(factory.PolyDB);
					if (source)
					{
						using (var client = source.Connect())
						{
							Logger.Write("Program", "Init Poly DB", factory.Profile, "Begin");
							OneSources.InitMesFactory(source.Store, client);
							Logger.Write("Program", "Init Poly DB", factory.Profile, "End");
						}

					}
				}
				// WMS is initialized last, with the same service and accessor as the factory loop.
				new Wms.Initializer(service).InitWms();
			}
		}
		internal class AsService : System.ServiceProcess.ServiceBase
		{
			public AsService() : base()
			{
				ServiceName = "MesGroup.Cron";
			}
			protected override void OnStart(string[] args)
			{
				Apewer.RuntimeUtility.InBackground(StartCron);
			}
			protected override void OnStop()
			{
				// Stopping the service calls CronAttribute.Break.
				CronAttribute.Break();
			}
		}

		static void Main(string[] args)
		{
			// 启用日志文件。
			Logger.Default.UseFile = true;
			// Log files are switched on before RunMain, with FileReserved set to 7.
			Logger.Default.FileReserved = 7;
		
	

			//启动程序。
			OneProgram.RunMain(args, StartCron);
		}
	}
}
