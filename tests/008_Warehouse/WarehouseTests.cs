using Apewer.AspNetBridge;
using Newtonsoft.Json.Linq;
using One;
using One.MesReport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Warehouse.DAL.Order;
using Warehouse.DAL.Report;
using Warehouse.DAL.Report.BaseDal;
using Warehouse.DAL.WarehouseReport;
using Warehouse.WebApi;
using Xunit;

namespace Tests
{
    /// <summary>The report web API (008): its login and one DAL query of each kind of store, on rows put into MariaDB.</summary>
    [Collection("OneProgram")]
    public class WarehouseTests
    {
        public WarehouseTests()
        {
            OneProgram.Initialize("008_Warehouse/One.json");
            foreach (var store in new[] { "mes_auth", "mes_main", "wh" })
            {
                var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", store + ".sql"));
                var statements = text.Split(";\n").Select(x => string.Join("\n", x.Split('\n').Where(l => !l.TrimStart().StartsWith("--")))).Where(x => x.Trim().Length > 0);
                foreach (var statement in statements) Run(store, statement);
            }
            OneSources.InitMesReport();
        }

        static void Run(string store, string sql, params object[] values)
        {
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < values.Length; i++) parameters.Add("@p" + i, values[i]);
            using (var db = OneProgram.GetSource(store))
            {
                var execute = db.Execute(sql, parameters);
                Assert.True(execute.Success, execute.Message + "\n" + sql);
            }
        }

        static JObject Body(IHttpActionResult result)
        {
            var content = result.ExecuteAsync(CancellationToken.None).Result.Content;
            var bytes = (byte[])typeof(HttpContent).GetMethod("ReadBytes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(content, null);
            return JObject.Parse(System.Text.Encoding.UTF8.GetString(bytes));
        }

        /// <summary>Exposes ApiProgram's Kestrel.</summary>
        class Host : Apewer.Web.ApiProgram
        {
            Host() : base(null) { }
            public static void Serve(int port) => Kestrel(port);
        }

        static readonly object Locker = new object();
        static bool _served;

        /// <summary>The program's start as its Main does it (Initialize through the constructor, then Kestrel), in this process.</summary>
        static void Serve()
        {
            lock (Locker)
            {
                if (_served) return;
                File.Copy(Path.Combine(AppContext.BaseDirectory, "008_Warehouse", "One.json"), Path.Combine(AppContext.BaseDirectory, "One.json"), true);
                new One.MesReport.Program();
                new Thread(() => Host.Serve(Port)) { IsBackground = true }.Start();
                for (var i = 0; i < 100; i++)
                {
                    try { using (new System.Net.Sockets.TcpClient("127.0.0.1", Port)) break; }
                    catch (System.Net.Sockets.SocketException) { Thread.Sleep(100); }
                }
                _served = true;
            }
            OneProgram.Initialize("008_Warehouse/One.json");
        }

        const int Port = 18036;

        static JObject Post(string path, string json, string jwt = null)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "http://127.0.0.1:" + Port + "/" + path);
                request.Content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");
                if (jwt != null) request.Headers.Add("Authorization", "Bearer " + jwt);
                return JObject.Parse(client.Send(request).Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void ProgramServesLoginAndRefusesACallWithoutIt()
        {
            AddUser();
            Serve();

            var login = Post("api/Account/Login", "{ \"username\": \"wh-t\", \"password\": \"s3cret\" }");
            Assert.Equal(("ok", "仓库"), ((string)login["code"], (string)login["user"]));

            var anonymous = Post("api/account/grantVueMenus", "{ \"paths\": [\"/wh/new\"] }");
            Assert.Equal(("401", "fail"), ((string)anonymous["code"], (string)anonymous["status"]));
            var notAdmin = Post("api/account/grantVueMenus", "{ \"paths\": [\"/wh/new\"] }", (string)login["jwt"]);
            Assert.Equal("403", (string)notAdmin["code"]);
        }

        static void AddUser()
        {
            Run("mes_auth", "delete from df_user where username = 'wh-t'");
            Run("mes_auth", "delete from config_userrole where username = 'wh-t'");
            Run("mes_auth", "delete from ReportRoleMenu where RoleId = 9801");
            Run("mes_auth", "delete from ReportMenu where Id in (9801, 9802)");
            Run("mes_auth", "insert into df_user (username, nickname, pwd, IsActive) values ('wh-t', '仓库', @p0, 1)", new UserDal().CalculateHashedPassword("s3cret"));
            Run("mes_auth", "insert into config_userrole (username, role_id) values ('wh-t', 9801)");
            Run("mes_auth", "insert into ReportRoleMenu (RoleId, MenuId) values (9801, 9801), (9801, 9802)");
            Run("mes_auth", "insert into ReportMenu (Id, Path, Status) values (9801, '/wh/stock', 1), (9802, '/wh/old', 0)");
        }

        [Fact]
        public void LoginChecksThePasswordAndListsTheMenusOfTheRoles()
        {
            AddUser();

            var ok = Body(new AccountController().Login(JObject.Parse("{ username: 'wh-t', password: 's3cret' }")));
            Assert.Equal(("ok", "仓库"), ((string)ok["code"], (string)ok["user"]));
            Assert.Equal(new[] { "/wh/stock" }, ok["menuPaths"].ToObject<string[]>());
            Assert.Equal("wh-t", Jwt.Parse((string)ok["jwt"]).User);

            var refused = Body(new AccountController().Login(JObject.Parse("{ username: 'wh-t', password: 'wrong' }")));
            Assert.Equal(("401", "fail"), ((string)refused["code"], (string)refused["status"]));
            Assert.Null(refused["jwt"]);
        }

        [Fact]
        public void WorkshopsComeFromTheActiveAreasOfMesMain()
        {
            Run("mes_main", "delete from df_areas where area_code in ('WT1', 'WT2')");
            Run("mes_main", "insert into df_areas (area_code, descriptions, active_flag) values ('WT1', '测试一车间', 1), ('WT2', '测试二车间', 0)");

            var areas = new Order().QueryWorkshop().Select(x => (string)x.area_code).ToList();

            Assert.Contains("WT1", areas);
            Assert.DoesNotContain("WT2", areas);
        }

        [Fact]
        public void LclReportJoinsTheContainerWithItsPalletsInWh()
        {
            Run("wh", "delete from tcontainer where containerno in ('WT-C1', 'WT-C2')");
            Run("wh", "delete from tcontainerpallet where containerno in ('WT-C1', 'WT-C2')");
            Run("wh", "insert into tcontainer (containerno, state, powergrade, count) values ('WT-C1', '装柜中', '550', 2), ('WT-C2', '已装柜', '545', 1)");
            Run("wh", "insert into tcontainerpallet (containerno, palletno) values ('WT-C1', 'P-01'), ('WT-C1', 'P-02'), ('WT-C2', 'P-03')");

            var rows = new LCLreportDal().LCL(null, null, null, null, null, "WT-C1");

            Assert.Equal(new[] { "P-01", "P-02" }, rows.Select(x => (string)x.palletno).OrderBy(x => x).ToArray());
            Assert.All(rows, x => Assert.Equal("550", (string)x.powergrade));
        }

        [Fact]
        public void CtmMonthlyReportReadsTheMonthFromMesReport()
        {
            Run("mes_report", "delete from ctm_monthly where _key like 'wt-%'");
            Run("mes_report", "insert into ctm_monthly (_key, _flag, _year, _month) values ('wt-1', 1, '2031', '3'), ('wt-2', 1, '2031', '4')");

            var rows = new RateDal().GetCTMDetailReportZRByMonth("2031-03-15");

            Assert.Equal(new[] { "wt-1" }, rows.Select(x => (string)((dynamic)x)._key).ToArray());
        }
    }
}
