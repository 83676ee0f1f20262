using System;
using System.IO;
using System.Linq;
using Apewer;
using One;
using One.MesGroup.Poly;
using One.MesGroup.Report;
using File = System.IO.File;
using Service = One.MesGroup.Poly.Service;
using Task = One.MesGroup.Report.Task;
using Xunit;

namespace Tests
{
    [Collection("OneProgram")]
    public class ReportRunnerTests
    {
        public ReportRunnerTests()
        {
            OneProgram.Initialize("003_One/One.json");
            // As MesGroup.Cron's start does, touch 005 so its templates are loaded before they are enumerated.
            typeof(_Extensions).ToString();
            using (var mesGroup = OneProgram.GetSource("mes_group")) OneSources.InitMesGroup(mesGroup);
        }

        static void Load(string source, string schema)
        {
            using (var db = OneProgram.GetSource(source))
            {
                var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", schema + ".sql"));
                foreach (var statement in text.Split(";\n").Where(x => x.Contains("CREATE TABLE") || x.Contains("ALTER TABLE")))
                    Assert.True(db.Execute(statement).Success, statement);
            }
        }

        [Fact]
        public void EnumerateFindsThe005Templates()
        {
            var templates = TemplateAttribute.Enumerate();
            Assert.Contains(templates, x => x.Name == "条码补打记录表" && x.Type.Assembly == typeof(_Extensions).Assembly);
            Assert.Contains(templates, x => x.Name == "功率测试报表");
            Assert.All(templates, x => Assert.True(typeof(TemplateBase).IsAssignableFrom(x.Type)));
            Assert.Equal(templates.Length, templates.Select(x => x.Name).Distinct().Count());
        }

        [Fact]
        public void RunnerRunsAQueuedTaskOverAFactoryStore()
        {
            Load("mes_main", "mes_main");
            Load("mes_auth", "mes_auth");
            var serial = "S" + Guid.NewGuid().ToString("N").Substring(0, 10);
            using (var main = OneProgram.GetSource("mes_main"))
            {
                Assert.True(main.Execute("insert into assembly_Reprintlog (serial_nbr, PrintTemplate, create_date, op_id, pc_id, Reason) values (@s, 'T1', now(), 'op1', 'PC-9', '污损')", new { s = serial }).Success);
                Assert.True(main.Execute("insert into assembly_status (serial_nbr, workorder) values (@s, 'WO-7')", new { s = serial }).Success);
            }

            // A factory whose subscribed MES store is mes_main on this server.
            var profile = "runner-" + serial;
            using (var poly = new Service())
            {
                var source = new Source { Profile = profile, Alias = "mes_main", Type = 1, Address = "127.0.0.1", Store = "mes_main", User = "one", Pass = "one" };
                Assert.Null(poly.AddSource(source));
                Assert.Null(poly.Dao.Insert(new Factory { Profile = profile, Alias = "测试基地", SubDB = source.Key, Enabled = 1 }, true));
            }

            string key;
            using (var report = new One.MesGroup.Report.Service())
            {
                var added = new Task { Template = "条码补打记录表", Status = 1, Condition = Json.From(new { Profile = profile, Serials = serial }).ToString() };
                Assert.Null(report.AddTask(added));
                key = added.Key;
                var task = report.DispatchTask(100).First(x => x.Key == key);
                Assert.Null(Runner.Instance.Execute(task));

                var done = report.GetTask(key, true);
                Assert.Equal(2L, done.Status);
                var file = Assert.Single(done.Files);
                Assert.EndsWith(".xlsx", file.Name);
                using (var xlsx = new NPOI.XSSF.UserModel.XSSFWorkbook(new MemoryStream(File.ReadAllBytes(file.Path))))
                {
                    var cells = Enumerable.Range(0, xlsx.GetSheetAt(0).LastRowNum + 1).SelectMany(r => xlsx.GetSheetAt(0).GetRow(r).Cells).Select(c => c.ToString()).ToArray();
                    Assert.Contains(serial, cells);
                    Assert.Contains("WO-7", cells);
                }

                // A task of a template that does not exist is cancelled with the reason.
                var missing = new Task { Template = "不存在的模板", Status = 1, Condition = "{}" };
                Assert.Null(report.AddTask(missing));
                Assert.NotNull(Runner.Instance.Execute(missing));
                Assert.Equal(3L, report.GetTask(missing.Key).Status);
            }
        }
    }
}
