using NPOI.XSSF.UserModel;
using One;
using One.MesGroup.Poly;
using One.MesGroup.Report;
using One.MesGroup.Report.MES;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>005's report templates, found by 004's template scan and run by 004's Runner.</summary>
    [Collection("OneProgram")]
    public class TemplateTests
    {
        public TemplateTests()
        {
            // The scan looks at loaded assemblies only.
            Assert.NotNull(typeof(工单加量记录).Assembly);
            OneProgram.Initialize("003_One/One.json");
            using (var mesGroup = OneProgram.GetSource("mes_group")) OneSources.InitMesGroup(mesGroup);
        }

        [Fact]
        public void EnumerateFindsTheReportTemplates()
        {
            var templates = TemplateAttribute.Enumerate().Where(x => x.Type.Assembly == typeof(工单加量记录).Assembly).ToDictionary(x => x.Name, x => x.Type);
            Assert.Equal(typeof(工单加量记录), templates["工单加量记录"]);
            Assert.Equal(typeof(功率测试报表), templates["功率测试报表"]);
            Assert.Contains("拼柜信息查询", templates.Keys);
            Assert.Contains("托盘退库报表", templates.Keys);
        }

        /// <summary>A factory whose MES (SubDB) is the mes_main store; no other task waits.</summary>
        static string AddFactory()
        {
            using (var mesGroup = OneProgram.GetSource("mes_group")) mesGroup.Execute("update _report_task set _status = 3 where _status = 1");
            var profile = "t005" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var poly = new One.MesGroup.Poly.Service();
            var source = new Source { Profile = profile, Alias = "mes_main", Type = 1, Address = "127.0.0.1", Store = "mes_main", User = "one", Pass = "one" };
            Assert.Null(poly.AddSource(source));
            Assert.Null(poly.AddFactory(new Factory { Profile = profile, Alias = "T005", SubDB = source.Key }));
            return profile;
        }

        [Fact]
        public void AGradeYieldCountsEachModuleOnceAtFullInspection()
        {
            using (var mesMain = OneProgram.GetSource("mes_main"))
            {
                var tables = new[] { "assembly_status", "trace_workstation_visit", "config_workstation" };
                var schema = System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "mes_main.sql"));
                foreach (var sql in schema.Split(";\n").Where(x => tables.Any(t => x.Contains("EXISTS `" + t + "`") || x.Contains("ALTER TABLE `" + t + "`")))) Assert.True(mesMain.Execute(sql).Success, sql);
                mesMain.Execute("delete from trace_workstation_visit where serial_nbr like 'T005-%'");
                mesMain.Execute("delete from assembly_status where serial_nbr like 'T005-%'");
                mesMain.Execute("delete from config_workstation where wks_id = 'T005-N60'");
                Assert.True(mesMain.Execute("insert into config_workstation (wks_id, process_code, area_code) values ('T005-N60', 'N60', 'T005')").Success);
                Assert.True(mesMain.Execute("insert into assembly_status (serial_nbr, final_grade) values ('T005-S1', 'A'), ('T005-S2', 'A'), ('T005-S3', 'A'), ('T005-S4', 'B')").Success);
                // S1 passes full inspection twice: it counts once.
                var now = new Dictionary<string, object> { { "@p0", DateTime.Now } };
                Assert.True(mesMain.Execute("insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('T005-S1', 'T005-N60', @p0), ('T005-S1', 'T005-N60', @p0), ('T005-S2', 'T005-N60', @p0), ('T005-S3', 'T005-N60', @p0), ('T005-S4', 'T005-N60', @p0)", now).Success);
            }
            var profile = AddFactory();
            using (var report = new One.MesGroup.Report.Service())
            {
                var condition = "{\"Profile\":\"" + profile + "\",\"season\":\"" + (DateTime.Now.Month + 2) / 3 + "\",\"AreaCode\":\"T005\"}";
                var task = new Task { Template = "A级良率报表", Mode = 2, Status = 1, Condition = condition };
                Assert.Null(report.AddTask(task));
                Assert.Null(Runner.Instance.Execute(report.DispatchTask(1).Single()));
                using (var stream = System.IO.File.OpenRead(report.GetTask(task.Key, true).Files.Single().Path))
                {
                    var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                    // Columns: 生产基地, 时段, 开始时间, 结束时间, 组件数, 合格数, 良率(%); the month of now is the only month with modules.
                    var month = Enumerable.Range(1, sheet.LastRowNum).Select(sheet.GetRow).Single(r => r.GetCell(1).StringCellValue == "月" && r.GetCell(4).NumericCellValue > 0);
                    Assert.Equal(4, month.GetCell(4).NumericCellValue);
                    Assert.Equal(3, month.GetCell(5).NumericCellValue);
                    Assert.Equal(75, month.GetCell(6).NumericCellValue);
                }
            }
        }

        [Fact]
        public void RunnerSavesTheXlsxOfATaskFromTheFactoryStore()
        {
            using (var mesMain = OneProgram.GetSource("mes_main"))
            {
                var schema = System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "mes_main.sql"));
                Assert.True(mesMain.Execute(schema.Split(";\n").Single(x => x.Contains("CREATE TABLE IF NOT EXISTS `wo_dosage_log`"))).Success);
                mesMain.Execute("delete from wo_dosage_log where Workorder like 'T005-%'");
                var now = new Dictionary<string, object> { { "@p0", DateTime.Now } };
                Assert.True(mesMain.Execute("insert into wo_dosage_log (Workorder, bef_plan_num, add_plan_num, creator, time) values ('T005-WO1', 100, 20, 'tester', @p0), ('T005-WO2', 50, 5, 'tester', @p0)", now).Success);
            }
            var profile = AddFactory();

            using (var report = new One.MesGroup.Report.Service())
            {
                var condition = "{\"Profile\":\"" + profile + "\",\"WorkOrders\":\"T005-WO1\",\"BeginTime\":\"" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + "\"}";
                var task = new Task { Template = "工单加量记录", Mode = 2, Status = 1, Condition = condition };
                Assert.Null(report.AddTask(task));

                var dispatched = report.DispatchTask(1).Single();
                Assert.Equal(task.Key, dispatched.Key);
                Assert.Null(Runner.Instance.Execute(dispatched));

                var done = report.GetTask(task.Key, true);
                Assert.Equal(2, done.Status);
                var file = done.Files.Single();
                Assert.Equal("工单加量记录.xlsx", file.Name);
                using (var stream = System.IO.File.OpenRead(file.Path))
                {
                    var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                    Assert.Equal(1, sheet.LastRowNum);
                    Assert.Equal("Workorder", sheet.GetRow(0).GetCell(1).StringCellValue);
                    Assert.Equal("T005-WO1", sheet.GetRow(1).GetCell(1).StringCellValue);
                    Assert.Equal(20, sheet.GetRow(1).GetCell(5).NumericCellValue);
                }
            }
        }
    }
}
