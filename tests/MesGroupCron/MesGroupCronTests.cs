/*
 * Runs each MesGroup cron job by constructing its class, then reads back what the job wrote to the
 * mes_group store, to a factory store or to the files the cloud server saved. A static field
 * starts the OA, NCC, portal and cloud HTTP servers once per test process, on fixed local ports,
 * with JSON data written to a fresh directory. Before each test, the constructor reloads
 * OneProgram from MesGroupCron/One.json and empties the mes_group tables the jobs touch, so no
 * rows carry over from an earlier test. AddFactory then registers only the factories and stores
 * that test needs. All tests share the "OneProgram" collection, so xUnit never runs them in
 * parallel with one another.
 */
using System;
using System.IO;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup.Cron;
using One.MesGroup.Poly;
using Xunit;

namespace Tests
{
    /// <summary>
    /// MesGroup.Cron: each job through its own [Cron] class, on rows put into MariaDB (mes_group is the store
    /// cron_group here, the factory stores cron_poly, cron_report and mes_main), against the stand-ins in stubs/.
    /// </summary>
    [Collection("OneProgram")]
    public class MesGroupCronTests
    {
        /// <summary>
        /// The directory name holds a new GUID in "n" form, so every run writes fresh data files
        /// and cloud output instead of reusing those of an earlier run.
        /// </summary>
        static readonly string Data = Path.Combine(AppContext.BaseDirectory, "cron-" + Guid.NewGuid().ToString("n"));
        /// <summary>
        /// Declared after Data because static initialisers run in textual order and StartServers
        /// needs that path. The constructor asserts the result, which makes the first test trigger
        /// the server start.
        /// </summary>
        static readonly bool Started = StartServers();

        static bool StartServers()
        {
            Directory.CreateDirectory(Data);
            // One subcompany (YL), one department (IT) under it and one user (E0101) in that
            // department. OaHrSyncSavesSubCompaniesDepartmentsAndUsers expects exactly these codes
            // back.
            File.WriteAllText(Path.Combine(Data, "oa.json"), @"{
  ""subcompanies"": [ { ""id"": ""1"", ""subcompanycode"": ""YL"", ""modified"": ""2024-01-02 08:00:00"" } ],
  ""departments"": [ { ""id"": ""11"", ""departmentcode"": ""IT"", ""subcompanyid1"": ""1"", ""modified"": ""2024-01-02 08:00:00"" } ],
  ""users"": [ { ""id"": ""101"", ""loginid"": ""oa_zhang"", ""lastname"": ""Zhang"", ""workcode"": ""E0101"", ""departmentid"": ""11"", ""subcompanyid1"": ""1"", ""status"": ""1"", ""createdate"": ""2024-01-02"", ""modified"": ""2024-01-02 08:00:00"" } ] }");
            // Two codes under bd_defdoc5 and one under bd_defdoc6. ErpCodeListsSyncIntoOptions
            // expects them in the ConstructionProcess and ResearchProject option groups
            // respectively.
            File.WriteAllText(Path.Combine(Data, "ncc.json"), @"{
  ""bd_defdoc5"": [ { ""code"": ""ZJ001"", ""name"": ""A"", ""pk_defdoc"": ""1"" }, { ""code"": ""ZJ002"", ""name"": ""B"", ""pk_defdoc"": ""2"" } ],
  ""bd_defdoc6"": [ { ""code"": ""YF001"", ""name"": ""C"" } ] }");
            OaServer.Program.Start("http://127.0.0.1:18091", Path.Combine(Data, "oa.json"), "YOUR_OA_KEY");
            NccServer.Program.Start("http://127.0.0.1:18092", Path.Combine(Data, "ncc.json"), 2);
            PortalServer.Program.Start("http://127.0.0.1:18093");
            // The cloud server on port 18094 gets its own folder under Data. Cloud() reads its
            // saved requests from Data/cloud/{org}/{function}.json, and the tests point the Cloud
            // ApiUrl config at this port.
            CloudServer.Program.Start("http://127.0.0.1:18094", Path.Combine(Data, "cloud"));
            return true;
        }

        /// <summary>
        /// xUnit makes a new instance for every test, so this setup runs before each one.
        /// </summary>
        public MesGroupCronTests()
        {
            Assert.True(Started);
            // Reloading here undoes the telratra configuration that ErpCodeListsSyncIntoOptions
            // switches to, so the next test is back on the default file.
            OneProgram.Initialize("MesGroupCron/One.json");
            using (var group = OneProgram.GetSource("mes_group"))
            {
                OneSources.InitMesGroup(group);
                // _poly_fectory and _poly_source hold the factories and sources that AddFactory
                // inserts. Clearing them means a job sees only the factories its own test adds.
                foreach (var table in new[] { "_poly_fectory", "_poly_source", "_account_user", "_account_proof", "account_department", "account_department_member", "option_source", "oa_subcompany", "oa_department", "_server_config", "server_portal_license", "_utilization_kanban", "view_result", "open_mat_type_correlation", "_report_template" })
                    group.Execute("delete from " + table);
            }
        }

        /// <summary>Adds a factory whose sources are stores of this MariaDB; its PolyDB is initialised as Program.StartCron does.</summary>
        static Factory AddFactory(string profile, string poly = null, string report = null, string mes = null)
        {
            // Each store name that is given becomes a Source row pointing at that store on the
            // local server, and its key goes into the matching field of the Factory. A null name
            // leaves that field null, so the factory has no such database.
            using (var group = OneProgram.GetSource("mes_group"))
            {
                string Add(string store)
                {
                    if (store == null) return null;
                    var source = new Source { Type = 1, Address = "127.0.0.1", Store = store, User = "one", Pass = "one" };
                    group.Insert(source);
                    // The key is read after Insert. It is the value the Factory's PolyDB, ReportDB
                    // and MesDB fields refer to.
                    return source.Key;
                }
                var factory = new Factory { Profile = profile, Alias = profile, PolyDB = Add(poly), ReportDB = Add(report), MesDB = Add(mes) };
                group.Insert(factory);
                // Only the poly store gets InitMesFactory. Report and MES stores are left
                // untouched, so the tests that use them create their tables themselves
                // (report.Initialize, the mes_main.sql statements, TemplateTests.Schema).
                if (poly != null) using (var client = Store(poly)) OneSources.InitMesFactory(poly, client);
                return factory;
            }
        }

        /// <summary>
        /// Opens a direct client to a factory store with the same credentials as the Source rows.
        /// Tests use it to seed and read tables outside the program's source lookup.
        /// </summary>
        static IDbClient Store(string store) => new SqlClient("127.0.0.1", store, "one", "one");

        static string[] Column(string sql)
        {
            using (var group = OneProgram.GetSource("mes_group")) return group.Column(sql);
        }

        /// <summary>
        /// Returns the text the cloud server saved for one organisation key and API function.
        /// </summary>
        static string Cloud(string org, string function) => File.ReadAllText(Path.Combine(Data, "cloud", org, function + ".json"));

        [Fact]
        public void TemplatesAreListed()
        {
            // Using typeof forces the One.MesGroup.Report assembly to load before the job runs.
            // The job is then expected to list its template 组件跟踪报表 in _report_template.
            typeof(One.MesGroup.Report._Extensions).ToString();
            // Each job runs when its class is constructed. The instance is discarded, and only its
            // effects on the stores are checked.
            new 枚举报表模板();
            Assert.Contains("组件跟踪报表", Column("select _name from _report_template"));
        }

        [Fact]
        public void OaHrSyncSavesSubCompaniesDepartmentsAndUsers()
        {
            // The jobs run in this order, subcompanies, then departments, then users, because the
            // department and user rows refer to the earlier ones by id.
            new OA分部数据同步();
            new OA部门数据同步();
            new OA用户数据同步();
            Assert.Equal(new[] { "YL" }, Column("select subcompanycode from oa_subcompany"));
            Assert.Equal(new[] { "IT" }, Column("select departmentcode from oa_department"));
            Assert.Equal(new[] { "E0101" }, Column("select workcode from _account_user where _nick = 'oa_zhang'"));
            // A synced OA user is expected to be able to log in with password 123456.
            using (var account = new One.MesGroup.Account.Service()) Assert.NotNull(account.GetProofByUserPass("oa_zhang", "123456"));
        }

        [Fact]
        public void ErpCodeListsSyncIntoOptions()
        {
            // Twice: the second run updates the rows that the first inserted; a third inserts ZJ001 anew before it updates ZJ002.
            new 在建工程数据同步();
            new 在建工程数据同步();
            // Captured after the second run has updated ZJ002, so the final check can show that a
            // later update leaves _created unchanged.
            var created = Column("select _created from option_source where code = 'ZJ002'");
            using (var group = OneProgram.GetSource("mes_group")) group.Execute("delete from option_source where code = 'ZJ001'");
            new 在建工程数据同步();
            new 研发项目数据同步();
            Assert.Equal(new[] { "ZJ001", "ZJ002" }, Column("select code from option_source where group_code = 'ConstructionProcess' order by code"));
            Assert.Equal(new[] { "YF001" }, Column("select code from option_source where group_code = 'ResearchProject'"));
            // The update keeps the time the row was created.
            Assert.All(Column("select _created from option_source where group_code = 'ConstructionProcess'"), x => Assert.False(string.IsNullOrEmpty(x)));
            Assert.Equal(created, Column("select _created from option_source where code = 'ZJ002'"));

            // The material types are added for the factories with a MES, under any other profile.
            var json = Path.Combine(Data, "One.telratra.json");
            // The same configuration, but with 英利集团 replaced by telratra. The material-type job is
            // then run under a profile other than the default.
            File.WriteAllText(json, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MesGroupCron/One.json")).Replace("英利集团", "telratra"));
            OneProgram.Initialize(json);
            AddFactory("cron_f1", mes: "mes_main");
            new ERP物料类别同步();
            Assert.Equal(23, Column("select distinct erp_code from open_mat_type_correlation where Profile = 'cron_f1'").Length);
        }

        [Fact]
        public void FactoryAccountsBecomeProofsAndGoToTheCloud()
        {
            AddFactory("cron_f1", poly: "cron_poly", mes: "mes_main");
            using (var poly = Store("cron_poly"))
            {
                poly.Execute("delete from account");
                // The user name is stored as Op1. The proof is looked up below as op1, so the job
                // is expected to lower-case it.
                poly.Insert(new One.MesFactory.Account { Profile = "cron_f1", UserName = "Op1", NickName = "Operator1", Password = "p1" });
            }
            new 账号();
            using (var account = new One.MesGroup.Account.Service())
            {
                var proof = account.ListMesProof().Single(x => x.Name == "op1");
                // The proof carries the factory password as its value, the factory profile, and a
                // user whose nick is the factory NickName.
                Assert.Equal(("p1", "cron_f1", "Operator1"), (proof.Value, proof.Profile, account.GetUser(proof.User).Nick));
            }

            // Points the cloud job at the local cloud server with org key org1. AccountSync's
            // requests then land in Data/cloud/org1/.
            One.MesGroup.Server.Service.SetConfig("Cloud", "ApiUrl", "http://127.0.0.1:18094/");
            One.MesGroup.Server.Service.SetConfig("Cloud", "ApiToken", "token");
            One.MesGroup.Server.Service.SetConfig("Cloud", "OrgKey", "org1");
            new One.MesGroup.Cron.GalvevexCloud.AccountSync();
            Assert.Contains("Operator1", Cloud("org1", "SaveMesGroupUsers"));
            Assert.Contains("op1", Cloud("org1", "SaveMesGroupProofs"));
        }

        [Fact]
        public void PortalLicenceIsRefusedAndTheOrganisationGoesToTheCloud()
        {
            // The portal server on 18093 is started with no data. After the job, no licence key is
            // expected to be stored.
            new One.MesGroup.Cron.Server.SyncPortalLicense();
            Assert.Empty(One.MesGroup.Server.Service.ListPortalLicenseKeys());

            // A different org key from the account test (org1). Data is shared by all tests, so
            // files saved by that test cannot satisfy these assertions.
            One.MesGroup.Server.Service.SetConfig("Cloud", "OrgKey", "org2");
            using (var account = new One.MesGroup.Account.Service())
            {
                var user = account.RegisterByUserPass("cron_li", "pass1234", 1, null, "Li", "E0102", "102", null);
                var department = new One.MesGroup.Account.Department { Code = "D1", Caption = "Dept1" };
                // A null result from AddDepartment counts as success. department.Key is then used
                // for the membership row.
                Assert.Null(account.AddDepartment(department));
                account.Source.Insert(new One.MesGroup.Account.DepartmentMember { UserKey = user.Key, DepartmentKey = department.Key });
            }
            new One.MesGroup.Cron.Server.SyncPortalInfoToCloud();
            Assert.Contains("Dept1", Cloud("org2", "SyncDepartment"));
            Assert.Contains("cron_li", Cloud("org2", "SyncUser"));
        }

        [Fact]
        public void DeviceStatusIsSummedPerDayAndPerHour()
        {
            // Two hours of running, inside the 08:00 to 08:00 day that ended yesterday morning.
            var begin = DateTime.Today.AddDays(-2).AddHours(9);
            // The same interval is written to the report store as a MesReport.DeviceStatus and,
            // below, to the poly store as a MesFactory.DeviceStatus. Each of the two jobs reads
            // one of these copies.
            var status = new One.MesReport.DeviceStatus { Eqtype = "Laminator", Code = "L01", Store = "GalvevexSCADA", Status = "1", Begin = begin.Stamp(), End = begin.AddHours(2).Stamp() };
            AddFactory("telratra", poly: "cron_poly", report: "cron_report");
            using (var report = Store("cron_report"))
            {
                // AddFactory sets up only the poly store, so the report store's device_status
                // table is created here.
                report.Initialize(typeof(One.MesReport.DeviceStatus));
                report.Execute("delete from device_status");
                report.Insert(status);
            }
            using (var poly = Store("cron_poly"))
            {
                poly.Execute("delete from device_status");
                poly.Execute("delete from device_status_hourly");
                poly.Insert(new One.MesFactory.DeviceStatus { Eqtype = status.Eqtype, Code = status.Code, Store = status.Store, Status = status.Status, Begin = status.Begin, End = status.End });
            }

            new 设备数据同步();
            // Two hours of status 1 give 7200 seconds of run time, and the equipment type
            // Laminator is expected as 层压机.
            Assert.Equal(new[] { "L01|层压机|7200" }, Column("select concat(_equ_code, '|', _equ_type, '|', _run_time) from _utilization_kanban where _factory = 'telratra'"));

            new 设备状态时长();
            using (var poly = Store("cron_poly"))
                Assert.Equal(new[] { "telratra|L01|3600", "telratra|L01|3600" }, poly.Column("select concat(_profile, '|', code, '|', status_1) from device_status_hourly"));
        }

        [Fact]
        public void QueryConditionsAreGatheredFromTheFactories()
        {
            AddFactory("cron_f1", poly: "cron_poly", mes: "mes_main");
            using (var poly = Store("cron_poly"))
            {
                poly.Execute("delete from ord");
                poly.Execute("delete from batch");
                poly.Insert(new One.MesFactory.Order { Profile = "cron_f1", ord_code = "ORD-1" });
                // B-2 is inserted before B-1, so the sorted order checked below cannot come from
                // insertion order alone.
                poly.Insert(new One.MesFactory.Batch { Profile = "cron_f1", Code = "B-2", Workorder = "WO-1", MatType = "CELL" });
                poly.Insert(new One.MesFactory.Batch { Profile = "cron_f1", Code = "B-1", Workorder = "WO-1", MatType = "CELL" });
            }
            using (var mes = Store("mes_main"))
            {
                var schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "mes_main.sql"));
                // Runs only the statements of mes_main.sql that create config_workstation or
                // df_processes. Splitting on ";\n" assumes every statement ends a line with its
                // semicolon.
                foreach (var sql in schema.Split(";\n").Where(x => x.Contains("EXISTS `config_workstation`") || x.Contains("`df_processes`"))) Assert.True(mes.Execute(sql).Success, sql);
                mes.Execute("delete from config_workstation where wks_id = 'CRON-N30'");
                mes.Execute("insert into config_workstation (wks_id, wks_desc, process_code, area_code, line_id, active_flag) values ('CRON-N30', '层压机一', 'N30', 'C1', 'C1-1', 1)");
            }
            new 生成查询条件_公共();
            new 生成查询条件_母批();
            Assert.Contains("ORD-1", One.MesGroup.Report.Config.CommonConditions);
            Assert.Contains("\"wkscode\":\"CRON-N30\"", One.MesGroup.Report.Config.CommonConditions);
            // Each factory's batches come sorted by code.
            Assert.Matches("\"code\":\"B-1\".*\"code\":\"B-2\"", One.MesGroup.Report.Config.MesBatchConditions);
        }

        [Fact]
        public void QueryConditionsAreGatheredWhenACellEfficiencyHasNoValue()
        {
            AddFactory("cron_f1", mes: "mes_main");
            TemplateTests.Schema("mes_main", "config_mat_attr");
            using (var mes = Store("mes_main"))
            {
                mes.Execute("delete from config_mat_attr where part_nbr like 'CRON-%'");
                // One part has a null cell_eff and one has 22.5. The job must not fail on the
                // null, and it must render 22.5 as "22.5%".
                mes.Execute("insert into config_mat_attr (part_nbr, attr_code, attr_value) values ('CRON-C1', 'cell_eff', null), ('CRON-C2', 'cell_eff', '22.5')");
            }
            new 生成查询条件_公共();
            Assert.Contains("\"value\":\"22.5%\"", One.MesGroup.Report.Config.CommonConditions);
        }

        [Fact]
        public void ExecutiveKanbanCountsTheWeeksFromTheMondayOfTheFirst()
        {
            // The Sunday that ends the week holding the 1st of this month is still in week 1.
            var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // (7 − DayOfWeek) % 7 is the number of days to the first Sunday. If the 1st is a
            // Wednesday (3), it adds 4 days, giving the 5th. If the 1st is a Sunday (0), it adds
            // 0. AddHours(12) puts the time at noon that day.
            var sunday = first.AddDays((7 - (int)first.DayOfWeek) % 7).AddHours(12);
            AddFactory("cron_f1", poly: "cron_poly");
            using (var poly = Store("cron_poly"))
            {
                poly.Execute("delete from pallet");
                poly.Insert(new One.MesFactory.Pallet { Profile = "cron_f1", pallet_nbr = "P1", qty = 30, power_grade = "400", end_stamp = sunday.Stamp() });
            }
            new One.MesGroup.Cron.View.高管看板();
            var file = Column("select file_path from view_result where template = '高管看板'").Single();
            // Whitespace is removed first, so the match does not depend on how the file is
            // indented.
            Assert.Contains("\"week\":[\"1\"]", System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), "\\s", ""));
        }

        [Fact]
        public void ProductionKanbanSumsPalletsPerDay()
        {
            AddFactory("cron_f1", poly: "cron_poly");
            using (var poly = Store("cron_poly"))
            {
                poly.Execute("delete from pallet");
                // Both pallets fall on today. The counts are 30 + 20 = 50, and the power is 30 ×
                // 400 + 20 × 410 = 12000 + 8200 = 20200.
                poly.Insert(new One.MesFactory.Pallet { Profile = "cron_f1", pallet_nbr = "P1", qty = 30, power_grade = "400", end_stamp = DateTime.Today.AddHours(12).Stamp() });
                poly.Insert(new One.MesFactory.Pallet { Profile = "cron_f1", pallet_nbr = "P2", qty = 20, power_grade = "410", end_stamp = DateTime.Today.AddHours(13).Stamp() });
            }
            new One.MesGroup.Cron.View.生产管理看板();
            var file = Column("select file_path from view_result where template = '生产管理看板'").Single();
            var kanban = Json.From(File.ReadAllText(file));
            // The factory's day and the group's day each hold both pallets.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(kanban.ToString().Replace(" ", "").Replace("\r", "").Replace("\n", ""), "\"counts\":50,\"powercount\":20200").Count);
        }
    }
}
