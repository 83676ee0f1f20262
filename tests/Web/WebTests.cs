/*
 * Integration tests that drive the MesGroup.Api and Wms.Api programs over HTTP and check both
 * their JSON answers and the rows they leave in the wh_web store. WebPrograms, an xUnit class
 * fixture, seeds mes_group, starts local OA, NCC and file servers in this process and both
 * programs as child processes, then logs in and registers a factory. Its Id, user, ticket and
 * profile are shared by the tests. Web sends each request and unwraps the answer, and Cell reads
 * one value from wh_web. Tests chain calls through StockIn and ShipInAContainer, and set what OA
 * and NCC answer by rewriting the fixture's data files just before the call that makes a program
 * ask them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using One;
using One.MesGroup.Open;
using Xunit;

namespace Tests
{
    /// <summary>MesGroup.Api and Wms.Api, each started from its own Main with its One.json beside it, on rows put into MariaDB.</summary>
    /// <remarks>They run as processes of their own: in this process MesSync.Api's Poly and View controllers would answer in place of MesGroup.Api's.</remarks>
    public sealed class WebPrograms : IDisposable
    {
        /// <summary>
        /// The ports the two programs are started on through --port. Every Web call takes one of
        /// these, which is how a test picks the program that answers.
        /// </summary>
        public const int MesGroup = 18033, Wms = 18035;
        /// <summary>
        /// Ten hex digits of a new GUID, made once per fixture. They keep each run's user, profile,
        /// codes and keys apart from rows earlier runs left in the same databases. For a GUID
        /// starting 3f2a9c01d7, User is w3f2a9c01d7 and Profile is web3f2a9c01d7.
        /// </summary>
        public readonly string Id = Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// The login ticket of User, set once the MesGroup program answers. Tests pass it as the
        /// ticket header wherever a call needs a login.
        /// </summary>
        public readonly string Ticket;
        public string User => "w" + Id;
        public string Profile => "web" + Id;
        /// <summary>
        /// The token of the app row the constructor writes into mes_group. Open calls send it as
        /// the token header instead of a ticket.
        /// </summary>
        public const string AppToken = "web-app-token";
        /// <summary>The data files of the OA and NCC stand-ins, which Wms.Api's One.json points at (oa-url, ncc-url, ...), as the FILES stand-in (files-api).</summary>
        public readonly string OaData, NccData;
        /// <summary>
        /// Child processes of the two programs, kept so Dispose can kill them.
        /// </summary>
        readonly List<Process> _processes = new List<Process>();
        /// <summary>
        /// The in-process servers for OA, NCC and files, kept so Dispose can stop them.
        /// </summary>
        readonly List<Microsoft.AspNetCore.Builder.WebApplication> _servers = new List<Microsoft.AspNetCore.Builder.WebApplication>();

        /// <summary>
        /// The steps run in a fixed order: configuration, then rows in mes_group, then the servers
        /// and programs, then the calls that need a running MesGroup program (login, factory), and
        /// last the rows that need the factory's row and WMS store to exist.
        /// </summary>
        public WebPrograms()
        {
            // Loads Web/One.json before the fixture opens any source through OneProgram. WebTests
            // loads it again before each test.
            OneProgram.Initialize("Web/One.json");
            using (var db = OneProgram.GetSource("mes_group"))
            {
                OneSources.InitMesGroup(db);
                // Deleting by token before the insert leaves exactly one app row with AppToken,
                // however often the tests run against the same database. The row carries the token
                // method, and OpenListsFactoriesForAnAppToken shows that calls sending this token
                // are accepted while an unknown one is refused.
                db.Execute("delete from _open_app where token = @t", new { t = AppToken });
                db.Insert(new App { Name = "web", Token = AppToken, Method = AppExtensions.METHOD_TOKEN });
            }
            using (var account = new One.MesGroup.Account.Service())
            {
                // The user name holds Id, so registration meets no earlier user of the same name.
                // pass-1 is the password the login below and AccountLogsInAndRefusesWrongPassword
                // use.
                var user = account.RegisterByUserPass(User, "pass-1", 1, null, "Web", "", "", "test");
                // Admin is set on the returned user and stored by UpdateUser together with the OA
                // fields on the next line.
                user.Admin = 1;
                // Its OA account, which the telratra profile's OA and NCC calls name.
                (user.id, user.workcode, user.department, user.subcompanyid1) = ("1" + Id.Substring(0, 4), "E" + Id, "D" + Id, "1");
                // These values come back in later tests. The OA id, "1" plus the first four
                // characters of Id, is the ywy of an arrival notice. The workcode "E"+Id is the
                // ywy of an OA delivery line. The department "D"+Id is inserted as a department
                // below and sent with the stock-in confirmation.
                account.UpdateUser(user);
            }
            // One folder per fixture run, named by Id under the build output. It holds the OA and
            // NCC data files and the file server's store, so runs never share them.
            var data = Path.Combine(AppContext.BaseDirectory, "web-" + Id);
            Directory.CreateDirectory(data);
            (OaData, NccData) = (Path.Combine(data, "oa.json"), Path.Combine(data, "ncc.json"));
            // Both files start with empty lists. Tests overwrite them with the rows they need just
            // before a call that makes a program ask OA or NCC.
            File.WriteAllText(OaData, @"{ ""orders"": [] }");
            File.WriteAllText(NccData, @"{ ""view_bom_zlcp"": [] }");
            // Each server's WebApplication goes into _servers for Dispose. The addresses are fixed
            // because the programs' One.json points at them.
            _servers.Add(OaServer.Program.Start("http://127.0.0.1:8091", OaData, "YOUR_OA_KEY"));
            _servers.Add(NccServer.Program.Start("http://127.0.0.1:8092", NccData, 100));
            // The file server keeps what it receives under the run's folder, in files.
            _servers.Add(FilesServer.Program.Start("http://127.0.0.1:8096", Path.Combine(data, "files")));
            // Start returns only once the program accepts TCP connections, so the calls below can
            // reach it. The in-process servers are already listening by then.
            Start("MesGroup.Api", "MesGroup.Api.dll", MesGroup);
            Start("Wms.Api", "Wms.Api.dll", Wms);
            // LogIn needs no ticket. The answer's data.ticket becomes Ticket.
            Ticket = (string)Web.Call(MesGroup, "Account/LogIn", new { user = User, pass = "pass-1" })["data"]["ticket"];
            // AddFactory is called with the new ticket. whsourcestore=wh_web names the WMS store
            // that tests later open directly with SqlClient and query through Cell.
            Web.Ok(Web.Call(MesGroup, "Poly/AddFactory?profile=" + Profile + "&whsourcestore=wh_web", ticket: Ticket));
            // Poly/AddFactory made the WMS store with the tables of the records; InitWms writes its default options, as the starts do.
            using (var db = OneProgram.GetSource("mes_group"))
            using (var init = new One.MesGroup.Wms.Initializer(db)) init.InitWms();
            // What the telratra profile's NCC bills name: the factory's OA codes and supplier, the user's OA department, the stock's code.
            using (var db = OneProgram.GetSource("mes_group"))
            {
                // The factory row exists only after AddFactory, so this update has to come after
                // it. The supplier code "N"+Id is the supplier added through Open below, which
                // WhDeliveryConfirmsAnOtherStockOutReturn looks up again.
                db.Execute("update _poly_fectory set _code = 'W', oa_code = @code, oa_companycode = 'YL01', supplier_code = @supplier where _profile = @profile", new { code = "JD_" + Id, supplier = "N" + Id, profile = Profile });
                // The department's id "D"+Id is the department the constructor gave the user.
                db.Insert(new One.MesGroup.Business.Department { id = "D" + Id, departmentcode = "IT" + Id, departmentname = "信息部" });
            }
            // This Open call authenticates with the app token rather than the ticket, and
            // registers the supplier the factory row now names.
            Web.Ok(Web.Call(MesGroup, "Open/AddWmsSupplier?profile=" + Profile, new { data = new { Code = "N" + Id, Name = "供应商" + Id } }, token: AppToken));
            // The store is opened directly, outside the programs, to write a row they will read.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one"))
            {
                // wh_web keeps its name from run to run and S01 is a fixed key, so the old row is
                // deleted before the insert. StockIn scans pallets into S01, and several tests
                // pass it as stock_id.
                wh.Execute("delete from rm_stock where _key = 'S01'");
                wh.Insert(new One.Wms.RStock { Key = "S01", Code = "CK01", Name = "成品一库", Status = 1 });
            }
        }

        /// <summary>Starts the program beside this test build (same configuration) on the port, as the README starts it.</summary>
        void Start(string part, string dll, int port)
        {
            // Worked example: with the tests' output in Root/Project/bin/Cfg/Tfm/, the three
            // parent steps give Root/Project. folder then becomes Root/MesGroup.Api/bin/Cfg/Tfm,
            // the same relative place in the program's own project folder.
            var tests = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", ".."));
            var folder = Path.Combine(Path.GetDirectoryName(tests), part, Path.GetRelativePath(tests, AppContext.BaseDirectory));
            // Runs dotnet on the DLL with --port, from the program's folder, so paths relative to
            // the working directory resolve there. Standard output is redirected.
            var process = Process.Start(new ProcessStartInfo("dotnet", dll + " --port=" + port) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true });
            // The output is read asynchronously and each line is dropped, which keeps the
            // redirected pipe drained. With no reader, a program that writes much could block once
            // the pipe's buffer is full.
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            // Added before the wait, so a program that never answers is still killed by Dispose.
            _processes.Add(process);
            // Up to 300 attempts with 100 ms pauses, about 30 seconds plus connect time, before
            // giving up.
            for (var i = 0; i < 300; i++)
            {
                // A successful connect means the program listens on the port. The client is
                // disposed at once and Start returns. A refused connect throws SocketException and
                // leads to the next attempt.
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            // Reached only after all 300 attempts failed.
            throw new TimeoutException(dll + " did not start.");
        }

        /// <summary>
        /// xUnit calls this once, after the last test of the class.
        /// </summary>
        public void Dispose()
        {
            // Kill(true) ends the whole process tree of each program, not only the dotnet host.
            foreach (var process in _processes) process.Kill(true);
            // Waiting on StopAsync means each server has stopped before Dispose returns.
            foreach (var server in _servers) server.StopAsync().Wait();
        }
    }

    /// <summary>
    /// Helpers for calls to the programs on 127.0.0.1. Each call makes its own HttpClient and
    /// blocks until the answer arrives.
    /// </summary>
    static class Web
    {
        /// <summary>GET, or POST of data as JSON (bytes as they are); the answer's JSON.</summary>
        public static JObject Call(int port, string path, object data = null, string ticket = null, string token = null, string language = null)
        {
            // The answer must be UTF-8 JSON holding an object, or JObject.Parse throws. Image and
            // file bytes are read through Bytes instead.
            return JObject.Parse(Encoding.UTF8.GetString(Bytes(port, path, data, ticket, token, language)));
        }

        /// <summary>GET, or POST of data as JSON (bytes as they are); the answer's bytes.</summary>
        public static byte[] Bytes(int port, string path, object data = null, string ticket = null, string token = null, string language = null)
        {
            using (var client = new HttpClient())
            {
                // The method depends on data alone: null makes a GET, anything else a POST. An
                // empty anonymous object therefore still makes a POST, with the body {}.
                var request = new HttpRequestMessage(data == null ? HttpMethod.Get : HttpMethod.Post, "http://127.0.0.1:" + port + "/" + path);
                // Headers are added only for the arguments given. A test shows a missing login by
                // leaving ticket out.
                if (ticket != null) request.Headers.Add("ticket", ticket);
                if (token != null) request.Headers.Add("token", token);
                if (language != null) request.Headers.Add("Accept-Language", language);
                // A byte array goes as it is, with no content type: files, spreadsheets, and
                // bodies JObject.FromObject cannot produce, such as a top-level JSON array. Any
                // other value is serialized to a JSON object.
                if (data != null) request.Content = data is byte[] bytes ? new ByteArrayContent(bytes) : new StringContent(JObject.FromObject(data).ToString(), Encoding.UTF8, "application/json");
                // Send does not throw on an error status, and the body is read whatever the
                // status. Refusals therefore come back as the program's answer, for Call to parse
                // and tests to read message from.
                return client.Send(request).Content.ReadAsByteArrayAsync().Result;
            }
        }

        /// <summary>
        /// Asserts that status is ok and shows the whole answer when it is not. Returns data, which
        /// may be null.
        /// </summary>
        public static JToken Ok(JObject answer)
        {
            // The answer text is the assertion's message, so a failing call shows the program's
            // own message.
            Assert.True((string)answer["status"] == "ok", answer.ToString());
            return answer["data"];
        }
    }

    /// <summary>
    /// Tests in the OneProgram collection run one after another rather than in parallel. All of
    /// them call OneProgram.Initialize.
    /// </summary>
    [Collection("OneProgram")]
    public class WebTests : IClassFixture<WebPrograms>
    {
        /// <summary>
        /// The fixture, made once for the class and handed to each test instance.
        /// </summary>
        readonly WebPrograms P;

        /// <summary>
        /// xUnit makes a new instance for each test, so this constructor runs before each one.
        /// </summary>
        public WebTests(WebPrograms programs)
        {
            P = programs;
            // Loads Web/One.json again before each test, so the configuration is this one even if
            // a test of another class in the collection initialized OneProgram otherwise.
            OneProgram.Initialize("Web/One.json");
        }

        /// <summary>
        /// Logs in with the user name upper-cased, so the login is expected to match names without
        /// regard to case. The ticket returned parses back to the key LogIn answered as user. A
        /// wrong password gets the invalid user-or-password message instead of a ticket.
        /// </summary>
        [Fact]
        public void AccountLogsInAndRefusesWrongPassword()
        {
            var data = Web.Ok(Web.Call(WebPrograms.MesGroup, "Account/LogIn", new { user = P.User.ToUpper(), pass = "pass-1" }));
            // ParseTicket takes the ticket from the header and answers the user's record, whose
            // Key must equal the user field of the login.
            Assert.Equal((string)data["user"], (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Account/ParseTicket", ticket: (string)data["ticket"]))["Key"]);
            Assert.Equal("用户名或密码无效。", (string)Web.Call(WebPrograms.MesGroup, "Account/LogIn", new { user = P.User, pass = "pass-2" })["message"]);
        }

        /// <summary>
        /// The permissions grouped by group: the pda_menu group appears exactly once, captioned
        /// PDA, and holds the stock-in permission with its caption.
        /// </summary>
        [Fact]
        public void AccountEnumeratesThePermissionsByGroup()
        {
            var groups = Web.Ok(Web.Call(WebPrograms.MesGroup, "Account/EnumPermission?byGroup=true"));
            // Single fails when the group is missing or listed twice.
            var pda = groups.Single(x => (string)x["id"] == "pda_menu");
            Assert.Equal("PDA", (string)pda["caption"]);
            Assert.Contains(pda["permissions"], x => (string)x["id"] == "PdaMenu_YLC_StockIn" && (string)x["caption"] == "PDA-原材料入库");
        }

        /// <summary>
        /// Each call is made once without a ticket to see the refusal, and once with Ticket. Two
        /// refusal texts are expected: GetUserList and SetUserWareRole answer 需要登录。, while GetUser
        /// and ListPermission answer 未登录。.
        /// </summary>
        [Fact]
        public void AccountGivesUsersPermissionsAndWarehouseRightsOnlyToALoggedInCaller()
        {
            // The user's key, read from the ticket, is what GetUser, ListPermission and
            // SetUserWareRole name.
            var key = (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Account/ParseTicket", ticket: P.Ticket))["Key"];
            Assert.Equal("需要登录。", (string)Web.Call(WebPrograms.MesGroup, "Account/GetUserList")["message"]);
            Assert.Contains(Web.Ok(Web.Call(WebPrograms.MesGroup, "Account/GetUserList", ticket: P.Ticket))["list"], x => (string)x["Nick"] == P.User);
            Assert.Equal("未登录。", (string)Web.Call(WebPrograms.MesGroup, "Account/GetUser?key=" + key)["message"]);
            Assert.Equal(P.User, (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Account/GetUser?key=" + key, ticket: P.Ticket))["Nick"]);
            Assert.Equal("未登录。", (string)Web.Call(WebPrograms.MesGroup, "Account/ListPermission?force=true&key=" + key)["message"]);
            // force=true is passed with the key, and only success is checked.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Account/ListPermission?force=true&key=" + key, ticket: P.Ticket));
            // The ware profile "ware"+Id differs from the fixture's profile, and S01 is the stock
            // the constructor inserted.
            var path = "Account/SetUserWareRole?userKey=" + key + "&profile=ware" + P.Id + "&warRole=S01";
            Assert.Equal("需要登录。", (string)Web.Call(WebPrograms.MesGroup, path)["message"]);
            Web.Ok(Web.Call(WebPrograms.MesGroup, path, ticket: P.Ticket));
        }

        /// <summary>
        /// The fixture's factory lists a WMS store, and wh_web holds the pallet table. Then
        /// changing a factory, listing sources and auditing a pallet check are each refused without
        /// a ticket.
        /// </summary>
        [Fact]
        public void PolyListsTheFactoryWithItsWmsStore()
        {
            // Single picks this run's factory among those earlier runs left, by its profile.
            var factory = Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/ListFactory", ticket: P.Ticket)).Single(x => (string)x["Profile"] == P.Profile);
            Assert.False(string.IsNullOrEmpty((string)factory["WhDB"]));
            // The table's presence in wh_web shows AddFactory built the WMS tables in the store
            // named by whsourcestore.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one")) Assert.Contains("wh_pack_pallets", wh.TableNames());
            // Changing a factory needs a login.
            Assert.Equal("需要登录。", (string)Web.Call(WebPrograms.MesGroup, "Poly/SetFactoryAlias?profile=" + P.Profile + "&alias=x")["message"]);
            Assert.Equal("需要登录。", (string)Web.Call(WebPrograms.MesGroup, "Poly/GetSourceList")["message"]);
            // So does auditing a pallet check, whose checker is the user logged in.
            Assert.Equal("需要登录。", (string)Web.Call(WebPrograms.MesGroup, "Poly/DealPackCheck?profile=" + P.Profile + "&key=C1&status=OK")["message"]);
        }

        /// <summary>
        /// Open calls need a known app token. The fixture's token lists its factory, and an unknown
        /// token gets the token-not-found message.
        /// </summary>
        [Fact]
        public void OpenListsFactoriesForAnAppToken()
        {
            // The empty object makes Web send a POST with the body {}.
            var factories = Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/ListFactory", new { }, token: WebPrograms.AppToken))["factories"];
            Assert.Contains(factories, x => (string)x["profile"] == P.Profile);
            Assert.Equal("令牌不存在。", (string)Web.Call(WebPrograms.MesGroup, "Open/ListFactory", new { }, token: "bad-token")["message"]);
        }

        /// <summary>
        /// A supplier added through Open with the app token is found through Supplier with the
        /// user's ticket, under the name given. Adding the same code again is refused.
        /// </summary>
        [Fact]
        public void OpenAddsAWmsSupplier()
        {
            // "S"+Id differs from the supplier "N"+Id the fixture added, so both exist in the same
            // run.
            var code = "S" + P.Id;
            var added = Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/AddWmsSupplier?profile=" + P.Profile, new { data = new { Code = code, Name = "供应商" + P.Id, Address = "A1" } }, token: WebPrograms.AppToken));
            Assert.Equal(code, (string)added["code"]);
            // The lookup answers a list, whose one item carries the name under Company.
            var listed = Web.Ok(Web.Call(WebPrograms.MesGroup, "Supplier/GetSupplierByCode?code=" + code, ticket: P.Ticket));
            Assert.Equal("供应商" + P.Id, (string)listed.Single()["Company"]["Name"]);
            // The duplicate is posted with another name, so the refusal follows the code alone.
            Assert.Equal("指定的 Code 已经存在，无法再次添加。", (string)Web.Call(WebPrograms.MesGroup, "Open/AddWmsSupplier?profile=" + P.Profile, new { data = new { Code = code, Name = "x" } }, token: WebPrograms.AppToken)["message"]);
        }

        /// <summary>
        /// The product code of every module and pallet that StockIn and the stock-out return test
        /// send, always with power grade 545.
        /// </summary>
        const string Product = "M0000000000000B545";

        /// <summary>MES applies one packed pallet of two modules for stock-in, and the PDA puts it away; the pallet's number.</summary>
        string StockIn()
        {
            // A new pallet number per call, "P" plus ten hex digits, so each test stocks in its
            // own pallet. Its modules are pallet+"1" and pallet+"2", and its application
            // "A"+pallet, the number tests use to find rows in wh_apply.
            var pallet = "P" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var apply = "A" + pallet;
            // The profile of the programs (telratra) checks the applicant's account and derives each module's material from product code and power grade.
            var modules = new[] { pallet + "1", pallet + "2" }.Select(x => new { serial_nbr = x, pallet_nbr = pallet, applyId = apply, product_code = Product, power_grade = 545, final_grade = "A", Profile = P.Profile });
            // pallet_qty 2 matches the two modules. The applicant is the fixture's user, whose OA
            // fields the constructor set.
            var info = new { applyIn = new { applyId = apply, userName = P.User, Profile = P.Profile }, assembliesList = modules, pack_palletList = new[] { new { Key = Guid.NewGuid().ToString("N"), pallet_nbr = pallet, applyId = apply, product_code = Product, power_grade = 545, final_grade = "A", pallet_qty = 2, Profile = P.Profile } } };
            // The ticket is passed as Web's fourth parameter.
            Web.Ok(Web.Call(WebPrograms.Wms, "WhApplyPackPallet/ApplyForWarehousing?profile=" + P.Profile, info, P.Ticket));
            // The same application a second time is still answered ok, with data saying it is
            // already applied for, so a repeat neither fails nor, per the later checks, makes a
            // second pallet.
            Assert.Contains("已经申请入库", (string)Web.Ok(Web.Call(WebPrograms.Wms, "WhApplyPackPallet/ApplyForWarehousing?profile=" + P.Profile, info, P.Ticket)));
            // The scan names stock S01, which the constructor inserted, and a location L01 within
            // it.
            var scan = new { data = new { pack_pallet = pallet, StockId = "S01", StockName = "成品一库", LocationId = "L01", LocationName = "A-01" } };
            Web.Ok(Web.Call(WebPrograms.Wms, "WhApplyPackPallet/InwareHouseForPdaScan?profile=" + P.Profile, scan, P.Ticket));
            // The pallet's number is all callers get back. They find the pallet's key, status and
            // application in wh_web through Cell.
            return pallet;
        }

        /// <summary>A picture of 400 x 300 pixels, in PNG.</summary>
        static byte[] Picture()
        {
            // An all-orange bitmap of 400 x 300 pixels.
            using (var bitmap = new SkiaSharp.SKBitmap(400, 300))
            {
                bitmap.Erase(SkiaSharp.SKColors.Orange);
                // Encoded to PNG. Tests call Picture more than once and compare results byte for
                // byte, so they rely on each call giving the same bytes.
                return bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();
            }
        }

        static string Cell(string sql, string value)
        {
            // Opens wh_web for each query, binds the one parameter as @value and returns the text
            // of the first column of the first row. Rows of another store are reached by naming
            // its schema in the SQL, as WhWarehouseReceivesACrossRegionMoveThroughOaAndNcc does.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one")) return wh.Query(sql, new { value }).Text(0, 0);
        }

        /// <summary>
        /// StockIn leaves the pallet at status 2 in S01. Confirming its application then books a
        /// finished-goods stock-in through NCC, whose code the application keeps.
        /// </summary>
        [Fact]
        public void WhApplyPackPalletAppliesAndPutsAwayAPallet()
        {
            var pallet = StockIn();
            // 2 is the status the pallet has after the PDA scan.
            Assert.Equal("2", Cell("select status from wh_pack_pallets where pallet_nbr = @value", pallet));
            Assert.Equal("S01", Cell("select warehouse_key from wh_pack_pallets where pallet_nbr = @value", pallet));
            // The confirmation books a finished-goods stock-in in NCC (its stand-in), with the brand of the material from NCC's view.
            var apply = Cell("select _key from wh_apply where applyId = @value", "A" + pallet);
            // The material was derived by the program, so it is read back from the module rows
            // rather than known beforehand.
            var material = Cell("select materialCode from wh_assembly_status where pallet_nbr = @value", pallet);
            // The NCC data file is replaced with a single view row for that material before the
            // confirmation asks NCC.
            File.WriteAllText(P.NccData, new JObject { ["view_bom_zlcp"] = new JArray(new JObject { ["MAT"] = material, ["F_MAT"] = "YL", ["MAT_TYPE"] = "1" }) }.ToString());
            // With type=2 the application's status goes to 2, as the next line checks. The
            // department is the one the constructor inserted and gave the user.
            Web.Ok(Web.Call(WebPrograms.Wms, "WhApplyPackPallet/ChangApplyStatus?profile=" + P.Profile + "&id=" + apply + "&type=2&stockinTime=2024-05-01 08:00:00&department=D" + P.Id, ticket: P.Ticket));
            Assert.Equal("2", Cell("select status from wh_apply where _key = @value", apply));
            // Only the prefix of the code NCC gave is compared, since the rest differs per bill.
            Assert.StartsWith("FinProdIn", Cell("select nccStorageInCode from wh_apply where _key = @value", apply));
            // The same program refuses a list call without a ticket with the not-logged-in
            // message.
            Assert.Equal("未登录。", (string)Web.Call(WebPrograms.Wms, "WhApplyPackPallet/pageList?profile=" + P.Profile)["message"]);
        }

        /// <summary>
        /// WhOpen answers without a ticket: the application's pallets and the default options. A
        /// picture uploaded with the ticket then comes back from WhOpen as a smaller thumbnail.
        /// </summary>
        [Fact]
        public void WhOpenListsTheApplicationWithoutALogin()
        {
            var pallet = StockIn();
            var apply = Cell("select _key from wh_apply where applyId = @value", "A" + pallet);
            // applykey is the application's key, not its number. The list must hold exactly this
            // one pallet.
            var pallets = Web.Ok(Web.Call(WebPrograms.Wms, "WhOpen/GetApplyDetailList?profile=" + P.Profile + "&applykey=" + apply));
            Assert.Equal(pallet, (string)pallets.Single()["pallet_nbr"]);
            // The default options that InitWms writes have no creator.
            Assert.Contains(Web.Ok(Web.Call(WebPrograms.Wms, "WhOpen/GetRmOptionList?profile=" + P.Profile))["datalist"], x => (string)x["code"] == "XBC");
            // A loading picture kept on the FILES server (its stand-in), and its thumbnail for the MES.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/UploadPic?profile=" + P.Profile, new { containkey = apply, picType = "1", picUrl = "data:image/png;base64," + Convert.ToBase64String(Picture()) }, P.Ticket));
            // The picture was uploaded as a data URL. GetAllPic lists it once, with the URL it is
            // kept under.
            var url = (string)Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/GetAllPic?profile=" + P.Profile + "&containkey=" + apply, ticket: P.Ticket)).Single()["url"];
            // That URL is escaped for the query string and passed as path. The thumbnail must
            // decode as an image narrower than the picture's 400 pixels, and the URL is the
            // failure message.
            using (var thumbnail = SkiaSharp.SKBitmap.Decode(Web.Bytes(WebPrograms.Wms, "WhOpen/GetThumbnail?profile=" + P.Profile + "&path=" + Uri.EscapeDataString(url))))
                Assert.True(thumbnail.Width < 400, url);
        }

        /// <summary>
        /// The pallet StockIn put away is among the stock's pallets, and grade A is among the final
        /// grades offered with them.
        /// </summary>
        [Fact]
        public void WhWarehouseListsThePalletInStock()
        {
            var pallet = StockIn();
            // pagesize 100000 keeps the new pallet on the first page, whatever number of pallets
            // earlier runs left in wh_web.
            var data = Web.Ok(Web.Call(WebPrograms.Wms, "WhWarehouse/GetPackPallet?profile=" + P.Profile + "&pagesize=100000", ticket: P.Ticket));
            Assert.Contains(data["list"], x => (string)x["pallet_nbr"] == pallet);
            Assert.Contains(data["finalGradelist"], x => (string)x["title"] == "A");
        }

        /// <summary>
        /// Order, batch and shipment in one flow: a delivery order needing 2, a batch taking the
        /// pallet's two modules, then DeliveryExecu. The pallet and the order both end at status 9.
        /// </summary>
        [Fact]
        public void WhDeliveryShipsAnOrderBatch()
        {
            var pallet = StockIn();
            // The pallet's key, which the batch names next to its number.
            var key = Cell("select _key from wh_pack_pallets where pallet_nbr = @value", pallet);
            var order = "D" + pallet;
            // The order number "D"+pallet keeps each test's order apart. Its key is read back by
            // that number.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/Add?profile=" + P.Profile, new { data = new { OrderNo = order, Customer = "C1", NeedNumber = 2, DeliveryType = 1, DeliveryTime = "2024-05-01 08:00:00" } }, P.Ticket));
            var orderKey = Cell("select _key from wh_delivery_ord where ord_no = @value", order);
            // Number 2 is the pallet's whole quantity, matching NeedNumber.
            var batch = new { data = new { OrderKey = orderKey, OrderNo = order, BatchNo = "B1", Pallets = new[] { new { PalletKey = key, PalletNo = pallet, Number = 2 } } } };
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/CreateBatchWithPallet?profile=" + P.Profile, batch, P.Ticket));
            // Executing the delivery names the order's key.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/DeliveryExecu?profile=" + P.Profile + "&key=" + orderKey, ticket: P.Ticket));
            Assert.Equal("9", Cell("select status from wh_pack_pallets where _key = @value", key));
            Assert.Equal("9", Cell("select status from wh_delivery_ord where _key = @value", orderKey));
            // A ticket that names no login is refused like a missing one, with the not-logged-in
            // message.
            Assert.Equal("未登录。", (string)Web.Call(WebPrograms.Wms, "whDelivery/DeliveryExecu?profile=" + P.Profile + "&key=" + orderKey, ticket: "bad")["message"]);
        }

        /// <summary>Ships a stocked-in pallet in a container of an order's batch, through OA and NCC (their stand-ins); the pallet's number. A plate given makes the transport at combining.</summary>
        string ShipInAContainer(out string container, out string batchKey, string plate = null)
        {
            // Every shipment starts from a fresh stocked-in pallet.
            var pallet = StockIn();
            var key = Cell("select _key from wh_pack_pallets where pallet_nbr = @value", pallet);
            // The order number is "D"+pallet and the batch number "B"+pallet. The batch number is
            // what the OA data below lists as onlyNo.
            var (order, batchNo) = ("D" + pallet, "B" + pallet);
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/Add?profile=" + P.Profile, new { data = new { OrderNo = order, Customer = "C1", NeedNumber = 2, DeliveryType = 1, DeliveryTime = "2024-05-01 08:00:00" } }, P.Ticket));
            var orderKey = Cell("select _key from wh_delivery_ord where ord_no = @value", order);
            // The batch takes the pallet's two modules.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/CreateBatchWithPallet?profile=" + P.Profile, new { data = new { OrderKey = orderKey, OrderNo = order, BatchNo = batchNo, Pallets = new[] { new { PalletKey = key, PalletNo = pallet, Number = 2 } } } }, P.Ticket));
            // The batch's key is found by its order's key. Each order here has one batch.
            batchKey = Cell("select _key from wh_delivery_batch where ord_key = @value", orderKey);
            // Combine puts the pallet into a container coded "C"+pallet and answers the
            // container's key. AutoPlate is added to the query only when a plate is given.
            container = (string)Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/Combine?profile=" + P.Profile + "&batchkey=" + batchKey + "&palletKey=" + key + "&code=C" + pallet + (plate == null ? "" : "&AutoPlate=" + plate), ticket: P.Ticket))["key"];
            // Without a plate at combining, the transport is added afterwards with its own plate,
            // driver and phone.
            if (plate == null) Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/AddTransport?profile=" + P.Profile + "&containerkey=" + container, new { data = new { ContainerKey = container, AutoPlate = "A12345", DriverName = "王五", DriverPhone = "13800000000" } }, P.Ticket));
            // The container is set ready before it is set delivered.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/SetContainerReady?profile=" + P.Profile + "&key=" + container, ticket: P.Ticket));
            // The OA holds the NCC keys of the order's batch; NCC books the sales out-bill and the OA the exit pass.
            var keys = new JObject { ["orderNo"] = order, ["onlyNo"] = batchNo, ["ncc_order_head_pk"] = "H" + pallet, ["ncc_order_body_pk"] = "B" + pallet, ["ncc_order_crowno"] = "10", ["ncc_order_trade"] = "30", ["ncc_order_trade_type"] = "30-Cxx-01" };
            // The OA file is replaced so that its one order is this shipment, with the order and
            // batch numbers and the NCC keys beneath them.
            File.WriteAllText(P.OaData, new JObject { ["orders"] = new JArray(keys) }.ToString());
            // Delivery is what makes the program ask OA for the keys and NCC for the out-bill. The
            // statuses it leaves are what the callers check.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/SetContainerDelivered?profile=" + P.Profile + "&key=" + container + "&outTime=2024-05-02 08:00:00", ticket: P.Ticket));
            // Only the pallet number comes back; the container and batch keys leave through the
            // out parameters.
            return pallet;
        }

        /// <summary>
        /// After the shipment the container is at 3, its pallet at 9, and its bill code from NCC
        /// begins with SaleOut. Then a file kept with the container comes back unchanged.
        /// </summary>
        [Fact]
        public void WhDeliveryShipsAContainerThroughOaAndNcc()
        {
            var pallet = ShipInAContainer(out var container, out _);
            Assert.Equal("3", Cell("select status from wh_container where _key = @value", container));
            Assert.Equal("9", Cell("select status from wh_pack_pallets where pallet_nbr = @value", pallet));
            Assert.StartsWith("SaleOut", Cell("select bill_code from wh_container where _key = @value", container));
            // Its packing list goes to the FILES server (its stand-in) and comes back from it.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/SaveContainerAttachment?profile=" + P.Profile + "&key=" + container + "&name=packing.png", Picture(), P.Ticket));
            // The container lists one attachment. Its key is what DownloadAttachment takes.
            var attachment = (string)Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/ListContainerAttachment?profile=" + P.Profile + "&key=" + container, ticket: P.Ticket)).Single()["key"];
            // The download is compared with a freshly encoded picture, byte for byte.
            Assert.Equal(Picture(), Web.Bytes(WebPrograms.Wms, "whDelivery/DownloadAttachment?profile=" + P.Profile + "&key=" + attachment, ticket: P.Ticket));
        }

        /// <summary>
        /// With the plate given at Combine, ShipInAContainer skips AddTransport, so the transport
        /// must come from combining.
        /// </summary>
        [Fact]
        public void WhDeliveryShipsAContainerWithThePlateGivenAtCombining()
        {
            ShipInAContainer(out var container, out _, "A12345");
            // The join holds only for a transport that names the container while the container
            // names it back. A single row gives status 3 and the plate given, "3|A12345".
            Assert.Equal("3|A12345", Cell("select concat(c.status, '|', t.auto_plate) from wh_container c join wh_transport t on t._key = c.transport_key and t.container_key = c._key where c._key = @value", container));
        }

        /// <summary>
        /// The rows are inserted directly: two locations of S01, the moved pallet now at T and
        /// another pallet at F, one module each, and a change record from F to T. Deleting the
        /// record must put the pallet back at F.
        /// </summary>
        [Fact]
        public void WhWarehouseUndoesALocationChange()
        {
            // A pallet of one module was moved from location F, where another pallet stays, to T; deleting that change moves it back to F.
            var v = new { pallet = "M" + P.Id, other = "O" + P.Id, from = "F" + P.Id, to = "T" + P.Id, record = "H" + P.Id };
            // All the rows are inserted by one Execute of several statements, and its Success is
            // asserted.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one"))
                Assert.True(wh.Execute("insert into rm_stock_location (_key, _flag, StockId, LocationName, FullNumber) values (@from, 1, 'S01', 'F-01', 100), (@to, 1, 'S01', 'T-01', 100); insert into wh_pack_pallets (_key, _flag, pallet_nbr, status, pallet_qty, warehouse_key, location_key) values (@pallet, 1, @pallet, 2, 1, 'S01', @to), (@other, 1, @other, 2, 1, 'S01', @from); insert into wh_assembly_status (_key, _flag, pallet_key, serial_nbr) values (@pallet, 1, @pallet, @pallet), (@other, 1, @other, @other); insert into wh_warehousing_record (_key, _flag, pack_pallet_key, from_warehouse_key, from_location_key, warehouse_key, location_key, change_type) values (@record, 1, @pallet, 'S01', @from, 'S01', @to, 1)", v).Success);
            // The change record is deleted by its key.
            Web.Ok(Web.Call(WebPrograms.Wms, "WhWarehouse/DeleteChangeWareHouse?profile=" + P.Profile + "&key=" + v.record, ticket: P.Ticket));
            // The pallet's location is F again, the location the record names as its start.
            Assert.Equal(v.from, Cell("select location_key from wh_pack_pallets where _key = @value", v.pallet));
        }

        /// <summary>
        /// A pallet combined into one container is named with another, open container. UnCombine
        /// refuses, and the pallet's combine row stays.
        /// </summary>
        [Fact]
        public void WhDeliveryKeepsAPalletInItsContainerWhenAnotherIsNamed()
        {
            var pallet = StockIn();
            var key = Cell("select _key from wh_pack_pallets where pallet_nbr = @value", pallet);
            var order = "D" + pallet;
            // The order and batch are made as in WhDeliveryShipsAnOrderBatch.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/Add?profile=" + P.Profile, new { data = new { OrderNo = order, Customer = "C1", NeedNumber = 2, DeliveryType = 1, DeliveryTime = "2024-05-01 08:00:00" } }, P.Ticket));
            var orderKey = Cell("select _key from wh_delivery_ord where ord_no = @value", order);
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/CreateBatchWithPallet?profile=" + P.Profile, new { data = new { OrderKey = orderKey, OrderNo = order, BatchNo = "B" + pallet, Pallets = new[] { new { PalletKey = key, PalletNo = pallet, Number = 2 } } } }, P.Ticket));
            var batchKey = Cell("select _key from wh_delivery_batch where ord_key = @value", orderKey);
            // The pallet is now in the container coded "C"+pallet.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/Combine?profile=" + P.Profile + "&batchkey=" + batchKey + "&palletKey=" + key + "&code=C" + pallet, ticket: P.Ticket));
            // Another container, open, holds none of it.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one"))
                Assert.True(wh.Execute("insert into wh_container (_key, _flag, code, status) values (@pallet, 1, @pallet, 1)", new { pallet }).Success);
            // The other container's key and code are the pallet number itself, a container the
            // pallet was never combined into. The refusal says the pallet is not in this
            // container.
            Assert.Equal("托盘未在此柜中。", (string)Web.Call(WebPrograms.Wms, "whDelivery/UnCombine?profile=" + P.Profile + "&containerkey=" + pallet + "&palletKey=" + key, ticket: P.Ticket)["message"]);
            // Exactly one combine row with _flag 1 still holds the pallet.
            Assert.Equal("1", Cell("select count(*) from wh_combine where _flag = 1 and pallet_key = @value", key));
        }

        /// <summary>
        /// A new other stock-out bill with the pallet is saved, then confirmed with a later date
        /// and a remark, which its row keeps. A search under another type lists nothing.
        /// </summary>
        [Fact]
        public void WhDeliveryConfirmsAnOtherStockOut()
        {
            var pallet = StockIn();
            // A new bill posts its empty key.
            var bill = new { data = new { Key = "", bill_type = "T1", stock_id = "S01", bill_date = "2024-05-02", entry = new[] { new { pallet_key = Cell("select _key from wh_pack_pallets where pallet_nbr = @value", pallet), pallet_nbr = pallet } } } };
            // The save answers the key it gave the bill.
            var key = (string)Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/WhOtherStockOutSave?profile=" + P.Profile, bill, P.Ticket))["key"];
            // The confirmation sends a bill date a day later than the save and the remark.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/setWhOtherStockOutEntryStatus?profile=" + P.Profile, new { data = new { Key = key, bill_type = "T1", bill_date = "2024-05-03", remark = "确认" } }, P.Ticket));
            // Status 2 and the date and remark the confirmation sent, not the ones saved, joined
            // with bars.
            Assert.Equal("2|2024-05-03|确认", Cell("select concat(status, '|', bill_date, '|', remark) from wh_other_stockout where _key = @value", key));
            // Searched by its number under another type, it is not listed.
            var number = Cell("select bill_no from wh_other_stockout where _key = @value", key);
            // The bill was saved as T1. Its own number, searched under T2, gives an empty list.
            Assert.Empty(Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/getWhOtherStockOutList?profile=" + P.Profile + "&type=T2&search=" + number, ticket: P.Ticket)));
        }

        /// <summary>
        /// An imported other stock-in is confirmed once. A second confirmation is refused, and the
        /// application and pallet made by the first stay single. Its delete is refused until the
        /// bill holds the key of a receipt NCC knows.
        /// </summary>
        [Fact]
        public void WhDeliveryConfirmsAnImportedOtherStockInOnce()
        {
            // A 4A (其他入库) type, a location and a material; the sheet holds one module of that material.
            var v = new { key = "Q" + Guid.NewGuid().ToString("N").Substring(0, 10) };
            // The option's ncc_code is 4A.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one"))
                Assert.True(wh.Execute("insert into rm_options (_key, _flag, ncc_code) values (@key, 1, '4A'); insert into rm_stock_location (_key, _flag) values (@key, 1); insert into rm_material (_key, _flag, Code) values (@key, 1, @key)", v).Success);
            // The spreadsheet is built in memory with NPOI.
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            // Row index 1, the sheet's second row.
            var row = book.CreateSheet().CreateRow(1);
            // Column 0 holds the module's serial, key+"1". Columns 2 and 3 hold the key, and
            // column 7 the text 545.
            foreach (var (column, text) in new[] { (0, v.key + "1"), (2, v.key), (3, v.key), (7, "545") }) row.CreateCell(column).SetCellValue(text);
            var sheet = new MemoryStream();
            // The written bytes are the request body; Web sends a byte array as it is.
            book.Write(sheet);
            // bill_type and stock_id_loc_id name the option and location inserted above.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/WhOtherStockInImport?profile=" + P.Profile + "&bill_date=2024-05-02&bill_type=" + v.key + "&stock_id=S01&stock_id_loc_id=" + v.key, sheet.ToArray(), P.Ticket));
            // The bill number is found through the entry that holds the key as pallet number.
            var bill = Cell("select bill_no from wh_other_stockin_entry where pallet_nbr = @value", v.key);
            var confirm = "whDelivery/WhOtherStockIn?profile=" + P.Profile + "&bill_date=2024-05-03&bill_no=" + bill;
            // The first confirmation succeeds.
            Web.Ok(Web.Call(WebPrograms.Wms, confirm, ticket: P.Ticket));
            // Confirmed, the bill is no more to confirm: no second application, no second pallet.
            Assert.Equal("没有选择交易类型。", (string)Web.Call(WebPrograms.Wms, confirm, ticket: P.Ticket)["message"]);
            // Both counts, by the bill number as applyId, read 1: one application and one pallet.
            Assert.Equal("1|1", Cell("select concat((select count(*) from wh_apply where applyId = @value), '|', (select count(*) from wh_pack_pallets where applyId = @value))", bill));
            // The bill keeps the application's key, whose pallets hold the module.
            var apply = Cell("select apply_id from wh_other_stockin where bill_no = @value", bill);
            // The key the bill stores as apply_id is the key of the application whose applyId is
            // the bill number.
            Assert.Equal(Cell("select _key from wh_apply where applyId = @value", bill), apply);
            // The application's one pallet carries the key as its number.
            Assert.Equal(v.key, (string)Web.Ok(Web.Call(WebPrograms.Wms, "WhApplyPackPallet/getPackListbyApply?profile=" + P.Profile + "&applykey=" + apply, ticket: P.Ticket)).Single()["pallet_nbr"]);
            // Searching assemblies by the pallet number finds one module, the serial from column
            // 0.
            Assert.Equal(v.key + "1", (string)Web.Ok(Web.Call(WebPrograms.Wms, "WhApplyPackPallet/GetAssemblyInfoByPallet?profile=" + P.Profile, new { data = new { SearchParam = v.key } }, P.Ticket)).Single()["serial_nbr"]);
            // Under telratra the delete needs the NCC receipt's key, which no confirmation stored: it changes nothing.
            Assert.StartsWith("单据" + bill + "成品其他入库时时未存储NCC其他入库单主键", (string)Web.Call(WebPrograms.Wms, "whDelivery/WhOtherStockInDelete?profile=" + P.Profile + "&bill_no=" + bill, ticket: P.Ticket)["message"]);
            // Bill and application both keep _flag 1. The application is found through the bill's
            // apply_id.
            Assert.Equal("1|1", Cell("select concat(_flag, '|', (select _flag from wh_apply where _key = apply_id)) from wh_other_stockin where bill_no = @value", bill));
            // With the key of a receipt that NCC holds, the delete also flags the modules of the application's pallets.
            using (var ncc = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8092") })
            {
                // The NCC server is called directly. First it gives an access token, read from
                // data.access_token.
                var token = (string)JObject.Parse(ncc.PostAsync("nccloud/opm/accesstoken?grant_type=client_credentials&client_id=c&usercode=u&client_secret=s&password=p&signature=g", null).Result.Content.ReadAsStringAsync().Result)["data"]["access_token"];
                // Then a receipt is saved with an empty head and one empty body line.
                var save = new HttpRequestMessage(HttpMethod.Post, "nccloud/api/ic/generalinext/save") { Content = new StringContent(@"{ ""head"": { }, ""body"": [ { } ] }") };
                // Token, client id and signature go as headers.
                foreach (var (name, value) in new[] { ("access_token", token), ("client_id", "c"), ("signature", "g") }) save.Headers.Add(name, value);
                // The receipt's key is read from the first data item, under ic.GeneralInHeadVO and
                // cgeneralhid.
                var receipt = (string)JObject.Parse(ncc.Send(save).Content.ReadAsStringAsync().Result)["data"][0]["ic.GeneralInHeadVO"]["cgeneralhid"];
                // The bill now stores the key of a receipt NCC holds.
                using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one")) Assert.True(wh.Execute("update wh_other_stockin set NccCgeneralhid = @receipt where bill_no = @bill", new { receipt, bill }).Success);
            }
            // With that key the delete succeeds.
            Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/WhOtherStockInDelete?profile=" + P.Profile + "&bill_no=" + bill, ticket: P.Ticket));
            // The bill is found through the entry of serial key+"1". group_concat of the distinct
            // flags reads "2" only when every row of the module has _flag 2. With the
            // application's flag also 2, the answer is "2|2".
            Assert.Equal("2|2", Cell("select concat((select _flag from wh_apply where _key = apply_id), '|', (select group_concat(distinct _flag) from wh_assembly_status where serial_nbr = @value)) from wh_other_stockin where bill_no = (select bill_no from wh_other_stockin_entry where serial_nbr = @value)", v.key + "1"));
        }

        /// <summary>
        /// A return bill is saved, read back and saved again. Its confirmation is refused without a
        /// supplier and accepted with one. It then has an application whose pallet holds the
        /// module, and a later save of the bill is refused.
        /// </summary>
        [Fact]
        public void WhDeliveryConfirmsAnOtherStockOutReturn()
        {
            // A returned pallet of one module goes back to a location of stock S01, from the supplier the start added.
            string pallet = "R" + Guid.NewGuid().ToString("N").Substring(0, 10), location = "L" + pallet;
            // The returned pallet's location, keyed "L"+pallet.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one")) Assert.True(wh.Execute("insert into rm_stock_location (_key, _flag, LocationName) values (@location, 1, 'R-01')", new { location }).Success);
            // The supplier's key comes from MesGroup, by the code "N"+Id the fixture added through
            // Open.
            var supplier_id = (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Supplier/GetSupplierByCode?code=N" + P.Id, ticket: P.Ticket)).Single()["Key"];
            // Key "" makes a new bill. Its one entry is the module pallet+"1" on the returned
            // pallet, of the tests' product and grade.
            var bill = new { Key = "", bill_type = "T1", stock_id = "S01", location_id = location, supplier_id, bill_date = "2024-05-02", entry = new[] { new { serial_nbr = pallet + "1", pallet_nbr = pallet, product_code = Product, power_grade = 545, final_grade = "A", profile = P.Profile } } };
            var save = "whDelivery/WhOtherStockOutReturnSave?profile=" + P.Profile;
            // The save answers the new bill's key.
            var key = (string)Web.Ok(Web.Call(WebPrograms.Wms, save, new { data = bill }, P.Ticket))["key"];
            // An edit sends the bill back as it reads it, and keeps its entry whole.
            var read = Web.Ok(Web.Call(WebPrograms.Wms, "whDelivery/getWhOtherStockOutReturnInfo?profile=" + P.Profile + "&key=" + key, ticket: P.Ticket));
            // The bill read back is posted unchanged as data. The later check that the
            // application's pallet holds the module shows the entry survived the edit.
            Web.Ok(Web.Call(WebPrograms.Wms, save, new { data = read }, P.Ticket));
            // Without a supplier the confirmation is refused, since it needs the supplier's NCC code.
            var confirm = "whDelivery/setWhOtherStockOutReturnEntryStatus?profile=" + P.Profile;
            // This confirmation leaves supplier_id out.
            Assert.Equal("缺少供应商 NCC 编码。", (string)Web.Call(WebPrograms.Wms, confirm, new { data = new { Key = key, bill_type = "T1", stock_id = "S01", location_id = location, bill_date = "2024-05-03" } }, P.Ticket)["message"]);
            // With it, the confirmation writes the return's application, with the pallets it builds, which no row holds yet.
            Web.Ok(Web.Call(WebPrograms.Wms, confirm, new { data = new { Key = key, bill_type = "T1", stock_id = "S01", location_id = location, supplier_id, bill_date = "2024-05-03" } }, P.Ticket));
            // The application is joined to the bill through applyId, the bill number. It has
            // status 2 and type CPQTCK.
            Assert.Equal("2|CPQTCK", Cell("select concat(a.status, '|', a.applyType) from wh_apply a join wh_other_stockout_return r on r.bill_no = a.applyId where r._key = @value", key));
            // The application keeps the key its pallets took, and its modules the pallets' keys.
            var apply = Cell("select a._key from wh_apply a join wh_other_stockout_return r on r.bill_no = a.applyId where r._key = @value", key);
            // The application's one pallet, listed by the application's key.
            var listed = Web.Ok(Web.Call(WebPrograms.Wms, "WhApplyPackPallet/getPackListbyApply?profile=" + P.Profile + "&applykey=" + apply, ticket: P.Ticket)).Single();
            // The listed pallet is the returned one, with status 6.
            Assert.Equal(pallet + "|6", (string)listed["pallet_nbr"] + "|" + (string)listed["status"]);
            // The module's pallet_key is the listed pallet's Key. The save then posts the same
            // read bill again and is refused as confirmed.
            Assert.Equal((string)listed["Key"], Cell("select pallet_key from wh_assembly_status where serial_nbr = @value", pallet + "1"));
            // The confirmed bill is edited no more, though the edit carries the status it was read with.
            Assert.Equal("该单据已确认出库，无法修改", (string)Web.Call(WebPrograms.Wms, save, new { data = read }, P.Ticket)["message"]);
        }

        /// <summary>
        /// The receiver's move order and log sit in wh_web, the sender's in its own store wh_web_s,
        /// where the pallet is at status 7 and its OA delivery line ships 2. Returning the log sets
        /// the receiving order to 2, the sender's pallet to 2, and the delivered number to 0.
        /// </summary>
        [Fact]
        public void WhWarehouseRefusesACrossRegionMove()
        {
            // The sending factory has a WMS store of its own, made at its registration.
            var sender = "s" + P.Id;
            // The store name wh_web_s is fixed per test, while the sender's profile holds Id.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/AddFactory?profile=" + sender + "&whsourcestore=wh_web_s", ticket: P.Ticket));
            using (var db = OneProgram.GetSource("mes_group"))
            using (var init = new One.MesGroup.Wms.Initializer(db)) init.InitWms();
            // Both stores' rows share the order number, the log key, the pallet key and the batch
            // key.
            string order = "YK" + P.Id, moveIn = "mi" + P.Id, moveOut = "mo" + P.Id, log = "cr" + P.Id, pallet = "p" + P.Id, batch = "b" + P.Id;
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one"))
            {
                // The receiver's order: type 1, status 0, with the sender as out_factory.
                Assert.True(wh.Execute("insert into wh_move_order (_key, _flag, moveorder, rm_profile, type, status, out_factory, batch_key) values (@moveIn, 1, @order, @profile, 1, 0, @sender, @batch)", new { moveIn, order, profile = P.Profile, sender, batch }).Success);
                // The receiver's log runs from the sender to this profile, pallet_qty 2.
                Assert.True(wh.Execute("insert into wh_cr_movepallet_log (_key, _flag, local_factory, receive_factory, pallet_key, crmoveorder_key, status, pallet_qty) values (@log, 1, @sender, @profile, @pallet, @moveIn, 0, 2)", new { log, sender, profile = P.Profile, pallet, moveIn }).Success);
            }
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web_s", "one", "one"))
            {
                // The sender's order: type 0, status 0, same number and batch.
                Assert.True(wh.Execute("insert into wh_move_order (_key, _flag, moveorder, rm_profile, type, status, batch_key) values (@moveOut, 1, @order, @sender, 0, 0, @batch)", new { moveOut, order, sender, batch }).Success);
                Assert.True(wh.Execute("insert into wh_cr_movepallet_log (_key, _flag, local_factory, pallet_key, crmoveorder_key, status, pallet_qty) values (@log, 1, @sender, @pallet, @moveOut, 0, 2)", new { log, sender, pallet, moveOut }).Success);
                // The sender's pallet: status 7, two modules.
                Assert.True(wh.Execute("insert into wh_pack_pallets (_key, _flag, _profile, pallet_nbr, status, pallet_qty) values (@pallet, 1, @sender, @pallet, 7, 2)", new { pallet, sender }).Success);
                // The OA delivery line is keyed by the batch and ships 2.
                Assert.True(wh.Execute("insert into wh_oa_delivery_ord_detail (_key, _flag, deliver_num) values (@batch, 1, 2)", new { batch }).Success);
            }
            // The body names the logs in list and the move order numbers in orderlist.
            Web.Ok(Web.Call(WebPrograms.Wms, "WhWarehouse/ReturnCRMovePalletLogStatus?profile=" + P.Profile, new { list = new[] { log }, orderlist = new[] { order } }, P.Ticket));
            // The receiving order goes from 0 to 2.
            Assert.Equal("2", Cell("select status from wh_move_order where _key = @value", moveIn));
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web_s", "one", "one"))
            {
                // The sender takes its pallet back and ships two fewer.
                Assert.Equal("2", wh.Query("select status from wh_pack_pallets where _key = @pallet", new { pallet }).Text(0, 0));
                // 2 shipped minus the pallet's 2 gives 0.
                Assert.Equal("0", wh.Query("select deliver_num from wh_oa_delivery_ord_detail where _key = @batch", new { batch }).Text(0, 0));
            }
        }

        /// <summary>
        /// A received move is undone: the receiver's pallet is dropped and its order waits again at
        /// 0, while the sender's pallet goes from 22 back to 21.
        /// </summary>
        [Fact]
        public void WhWarehouseRevertsAReceivedCrossRegionMove()
        {
            // A received move: the receiver's pallet names the log it came by in cr_key; the sender's pallet waits at 22.
            var sender = "v" + P.Id;
            // Another sender with its own store, wh_web_v.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/AddFactory?profile=" + sender + "&whsourcestore=wh_web_v", ticket: P.Ticket));
            using (var db = OneProgram.GetSource("mes_group"))
            using (var init = new One.MesGroup.Wms.Initializer(db)) init.InitWms();
            // v is the parameter object of every insert below, each using the names it needs.
            var v = new { order = "YV" + P.Id, moveIn = "vi" + P.Id, moveOut = "vo" + P.Id, log = "vl" + P.Id, pallet = "vp" + P.Id, received = "vr" + P.Id, batch = "vb" + P.Id, profile = P.Profile, sender };
            // In the receiver's store the order and log are at status 1, and the received pallet
            // has a key of its own while cr_key names the log.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one"))
                Assert.True(wh.Execute("insert into wh_move_order (_key, _flag, moveorder, rm_profile, type, status, out_factory, batch_key) values (@moveIn, 1, @order, @profile, 1, 1, @sender, @batch); insert into wh_cr_movepallet_log (_key, _flag, local_factory, receive_factory, pallet_key, crmoveorder_key, status, pallet_qty) values (@log, 1, @sender, @profile, @pallet, @moveIn, 1, 2); insert into wh_pack_pallets (_key, _flag, pallet_nbr, status, pallet_qty, cr_key) values (@received, 1, @pallet, 2, 2, @log)", v).Success);
            // In the sender's store the order and log are at 1, and the pallet, keyed by the
            // pallet number, waits at 22.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web_v", "one", "one"))
                Assert.True(wh.Execute("insert into wh_move_order (_key, _flag, moveorder, rm_profile, type, status, batch_key) values (@moveOut, 1, @order, @sender, 0, 1, @batch); insert into wh_cr_movepallet_log (_key, _flag, local_factory, pallet_key, crmoveorder_key, status, pallet_qty) values (@log, 1, @sender, @pallet, @moveOut, 1, 2); insert into wh_pack_pallets (_key, _flag, pallet_nbr, status, pallet_qty) values (@pallet, 1, @pallet, 22, 2)", v).Success);
            // The revert names the receiving order's key.
            Web.Ok(Web.Call(WebPrograms.Wms, "WhWarehouse/RevertCRMovePalletLogStatus?profile=" + P.Profile + "&orderkey=" + v.moveIn, ticket: P.Ticket));
            // The receiver drops its pallet and waits again; the sender's pallet is back at 21.
            Assert.Equal("2", Cell("select _flag from wh_pack_pallets where _key = @value", v.received));
            // The receiving order is back at 0.
            Assert.Equal("0", Cell("select status from wh_move_order where _key = @value", v.moveIn));
            // The sender's store is opened directly, since Cell reads only wh_web.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web_v", "one", "one"))
                Assert.Equal("21", wh.Query("select status from wh_pack_pallets where _key = @pallet", v).Text(0, 0));
        }

        /// <summary>
        /// A move from a sender with its own OA company and supplier is received into S01. NCC
        /// books the sender's sales out-bill and the receiver's purchase in-bill, and both orders
        /// keep the codes. The received pallet ends at 2, the sender's at 22.
        /// </summary>
        [Fact]
        public void WhWarehouseReceivesACrossRegionMoveThroughOaAndNcc()
        {
            // The sender ships a pallet of two modules; its NCC codes are its OA company and supplier.
            var sender = "r" + P.Id;
            // Another sender with its own store, wh_web_r.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/AddFactory?profile=" + sender + "&whsourcestore=wh_web_r", ticket: P.Ticket));
            using (var db = OneProgram.GetSource("mes_group"))
            using (var init = new One.MesGroup.Wms.Initializer(db))
            {
                init.InitWms();
                // The sender's OA company YL02 differs from YL01 of the fixture's factory. Its
                // supplier code is the fixture's supplier.
                db.Execute("update _poly_fectory set oa_companycode = 'YL02', supplier_code = @supplier where _profile = @sender", new { supplier = "N" + P.Id, sender });
            }
            // The user's key, stored below as the receiving order's user_key.
            var user = (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Account/ParseTicket", ticket: P.Ticket))["Key"];
            // ywy and workcode repeat the OA id and workcode the constructor gave the user.
            var v = new { order = "YR" + P.Id, moveIn = "ri" + P.Id, moveOut = "ro" + P.Id, log = "rl" + P.Id, pallet = "rp" + P.Id, batch = "rb" + P.Id, ord = "rd" + P.Id, arrival = "ra" + P.Id, material = "RM" + P.Id, profile = P.Profile, sender, user, ywy = "1" + P.Id.Substring(0, 4), workcode = "E" + P.Id };
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one"))
            {
                // An arrival notice line for the material, planned 10 and received 0, with the
                // user's OA id as ywy.
                Assert.True(wh.Execute("insert into rm_notice_of_arrival_detail (_key, _flag, material_code, planArrivalNumber, receiveArrivalNumber, ywy) values (@arrival, 1, @material, 10, 0, @ywy)", v).Success);
                // The material, keyed and coded RM+Id.
                Assert.True(wh.Execute("insert into rm_material (_key, _flag, Code) values (@material, 1, @material)", v).Success);
                // A location keyed like the arrival line. Both keys go out below as stolockey and
                // arrival_key.
                Assert.True(wh.Execute("insert into rm_stock_location (_key, _flag, LocationName) values (@arrival, 1, 'A-01')", v).Success);
                // The receiving order names the user and, through outorder_key, the sender's
                // order.
                Assert.True(wh.Execute("insert into wh_move_order (_key, _flag, moveorder, rm_profile, type, status, out_factory, batch_key, user_key, outorder_key) values (@moveIn, 1, @order, @profile, 1, 0, @sender, @batch, @user, @moveOut)", v).Success);
                // The receiver's log also carries the pallet number.
                Assert.True(wh.Execute("insert into wh_cr_movepallet_log (_key, _flag, local_factory, receive_factory, pallet_key, pallet_nbr, crmoveorder_key, status, pallet_qty) values (@log, 1, @sender, @profile, @pallet, @pallet, @moveIn, 0, 2)", v).Success);
            }
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web_r", "one", "one"))
            {
                // The sender's order is type 0, status 0.
                Assert.True(wh.Execute("insert into wh_move_order (_key, _flag, moveorder, rm_profile, type, status, batch_key) values (@moveOut, 1, @order, @sender, 0, 0, @batch)", v).Success);
                Assert.True(wh.Execute("insert into wh_cr_movepallet_log (_key, _flag, local_factory, pallet_key, crmoveorder_key, status, pallet_qty) values (@log, 1, @sender, @pallet, @moveOut, 0, 2)", v).Success);
                // A stock CK02 in the sender's store, keyed by the pallet string, is the sender
                // pallet's warehouse.
                Assert.True(wh.Execute("insert into rm_stock (_key, _flag, Code, Name, Status) values (@pallet, 1, 'CK02', '成品二库', 1)", v).Success);
                // The sender's pallet, at 21, names the log through cr_key.
                Assert.True(wh.Execute("insert into wh_pack_pallets (_key, _flag, _profile, pallet_nbr, status, pallet_qty, cr_key, warehouse_key) values (@pallet, 1, @sender, @pallet, 21, 2, @log, @pallet)", v).Success);
                // Two modules, pallet+"1" and pallet+"2", of the material.
                Assert.True(wh.Execute("insert into wh_assembly_status (_key, _flag, pallet_key, pallet_nbr, serial_nbr, materialCode) values (concat(@pallet, '1'), 1, @pallet, @pallet, concat(@pallet, '1'), @material), (concat(@pallet, '2'), 1, @pallet, @pallet, concat(@pallet, '2'), @material)", v).Success);
                // The OA delivery line keyed by the batch ships 2, belongs to the OA order ord,
                // and carries the user's workcode as ywy.
                Assert.True(wh.Execute("insert into wh_oa_delivery_ord_detail (_key, _flag, deliver_num, ord_no_key, OnlyNumber, ywy) values (@batch, 1, 2, @ord, @batch, @workcode)", v).Success);
                // The OA order, keyed and numbered ord.
                Assert.True(wh.Execute("insert into wh_oa_delivery_ord (_key, _flag, OrdNo) values (@ord, 1, @ord)", v).Success);
            }
            // The OA holds the NCC keys of the sender's order; NCC books the sender's sales out-bill and the receiver's purchase in-bill.
            File.WriteAllText(P.OaData, new JObject { ["orders"] = new JArray(new JObject { ["orderNo"] = v.ord, ["onlyNo"] = v.batch, ["ncc_order_head_pk"] = "H" + P.Id }) }.ToString());
            // The body names the log and the move order number.
            var move = new { list = new[] { v.log }, orderlist = new[] { v.order } };
            // The pallet goes to stock S01 and the location keyed like the arrival line, with the
            // stock-in time.
            Web.Ok(Web.Call(WebPrograms.Wms, "WhWarehouse/ReciveCRMovePalletLogStatus?profile=" + P.Profile + "&stockkey=S01&stolockey=" + v.arrival + "&arrival_key=" + v.arrival + "&stockintime=2024-05-03 08:00:00", move, P.Ticket));
            // The receiving order keeps the purchase in-bill's code.
            Assert.StartsWith("PurchaseIn", Cell("select nccStorageInCode from wh_move_order where _key = @value", v.moveIn));
            // The sender's order is read from wh_web_r by naming the schema, since Cell opens
            // wh_web.
            Assert.StartsWith("SaleOut", Cell("select nccStorageOutCode from wh_web_r.wh_move_order where _key = @value", v.moveOut));
            // The receiver's new pallet is found by cr_key, the log's key, and is at 2.
            Assert.Equal("2", Cell("select status from wh_pack_pallets where cr_key = @value", v.log));
            // The sender's pallet is read in its own store.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web_r", "one", "one"))
                Assert.Equal("22", wh.Query("select status from wh_pack_pallets where _key = @pallet", v).Text(0, 0));
        }

        /// <summary>
        /// A second call with the same code edits rather than adds. The code finds one customer,
        /// with the second name, and another code finds none.
        /// </summary>
        [Fact]
        public void CustomerIsAddedThenEditedByCode()
        {
            var code = "K" + P.Id;
            // Both calls go with the ticket as GET, with the fields in the query.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Customer/AddOrEditCustomerByCode?code=" + code + "&name=一&country=CN", ticket: P.Ticket));
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Customer/AddOrEditCustomerByCode?code=" + code + "&name=二&country=CN", ticket: P.Ticket));
            // Single also fails if the second call added a customer.
            Assert.Equal("二", (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Customer/GetCustomerByCode?code=" + code, ticket: P.Ticket)).Single()["Name"]);
            // "N" before the code makes a code no customer has; the answer is an empty list.
            Assert.Empty(Web.Ok(Web.Call(WebPrograms.MesGroup, "Customer/GetCustomerByCode?code=N" + code, ticket: P.Ticket)));
        }

        /// <summary>
        /// Two customers are added. The delete names first's key with second's code, and first is
        /// deleted. A later delete by second's key alone, with no code, deletes second.
        /// </summary>
        [Fact]
        public void CustomerDeletesTheCustomerOfTheKeyGiven()
        {
            string first = "KA" + P.Id, second = "KB" + P.Id;
            foreach (var code in new[] { first, second }) Web.Ok(Web.Call(WebPrograms.MesGroup, "Customer/AddOrEditCustomerByCode?code=" + code + "&name=一&country=CN", ticket: P.Ticket));
            // Key answers null when no customer has the code: SingleOrDefault gives null on an
            // empty list, and ?. then skips the index.
            string Key(string code) => (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Customer/GetCustomerByCode?code=" + code, ticket: P.Ticket)).SingleOrDefault()?["Key"];
            // The key names the customer deleted, whatever code comes with it, and it may come alone.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Customer/DeleteCustomerByCode?key=" + Key(first) + "&code=" + second, ticket: P.Ticket));
            // With first deleted and second kept, Key(first) is null, which concatenates as an
            // empty string, so the value is "|"+second. Any other outcome gives a different
            // string.
            Assert.Equal("|" + second, Key(first) + "|" + (Key(second) == null ? "" : second));
            // The key comes alone.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Customer/DeleteCustomerByCode?key=" + Key(second), ticket: P.Ticket));
            // Second is gone too.
            Assert.Null(Key(second));
        }

        [Fact]
        public void OpenUpdatesAWmsSuppliersOaId()
        {
            // OAId starts at 1.
            var supplier = new { Code = "SU" + P.Id, Name = "供应商" + P.Id, OAId = "1" };
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/AddWmsSupplier?profile=" + P.Profile, new { data = supplier }, token: WebPrograms.AppToken));
            // The with expression copies the anonymous supplier and changes only OAId, from 1 to
            // 2.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/UpdateWmsSupplier?profile=" + P.Profile, new { data = supplier with { OAId = "2" } }, token: WebPrograms.AppToken));
            // The updated OA id is read under Company.
            Assert.Equal("2", (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Supplier/GetSupplierByCode?code=" + supplier.Code, ticket: P.Ticket)).Single()["Company"]["OAId"]);
        }

        /// <summary>
        /// A delivery plan is added with one batch. An update adds a second batch that takes the
        /// stocked-in pallet, and the pallet leaves the stock.
        /// </summary>
        [Fact]
        public void OpenUpdatesADeliveryPlanWithANewBatchThatTakesAPallet()
        {
            // As in a new plan, the pallet of a batch that the update adds leaves the stock (status 3) and is listed in the batch.
            var pallet = StockIn();
            var order = "U" + pallet;
            // The plan starts with batch B1 of 5 and no pallets.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/AddDeliveryPlan?profile=" + P.Profile, new { data = new { OrdNo = order, Batches = new[] { new { BatchNo = "B1", Number = 5 } } } }, token: WebPrograms.AppToken));
            // The update names B2, of 2, with the pallet's number.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/UpdateDeliveryPlan?profile=" + P.Profile, new { data = new { OrdNo = order, Batches = new[] { new { BatchNo = "B2", Number = 2, Pallets = new[] { pallet } } } } }, token: WebPrograms.AppToken));
            // Worked value: status 3 and one batch detail row for the pallet read "3|1".
            Assert.Equal("3|1", Cell("select concat(status, '|', (select count(*) from wh_delivery_batch_detail where pallet_nbr = @value)) from wh_pack_pallets where pallet_nbr = @value", pallet));
        }

        /// <summary>
        /// IV data is uploaded with a ticket and kept per serial. An EL picture is kept on the file
        /// server, and the module row stores its path. The upload without a ticket is refused.
        /// </summary>
        [Fact]
        public void OutSourceSavesIvDataOnce()
        {
            var serial = "O" + P.Id;
            // The body nests data twice: the outer one as Web sends it, the inner one a list with
            // one serial.
            var body = new { data = new { data = new[] { new { serial_nbr = serial, final_grade = "A", pmax = "548.4" } } } };
            Web.Ok(Web.Call(WebPrograms.MesGroup, "OutSource/UploadIvData?profile=" + P.Profile, body, P.Ticket));
            // pmax is kept as the text sent.
            using (var db = OneProgram.GetSource("mes_group")) Assert.Equal("548.4", db.Query("select pmax from outsourceelandivdate where serial_nbr = @serial", new { serial }).Text(0, 0));
            // Its EL picture goes to the FILES server (its stand-in), and the module keeps the path.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "OutSource/SaveOutSourceAttachment?profile=" + P.Profile + "&serial=" + serial + "&ext=png&type=EL", Picture(), P.Ticket));
            // The stored el_path is appended to the file server's address. The bytes fetched there
            // must equal the picture.
            using (var db = OneProgram.GetSource("mes_group"))
            using (var client = new HttpClient())
                Assert.Equal(Picture(), client.GetByteArrayAsync("http://127.0.0.1:8096" + db.Query("select el_path from outsourceelandivdate where serial_nbr = @serial", new { serial }).Text(0, 0)).Result);
            // The same body without a ticket gets the login refusal.
            Assert.Equal("需要登录。", (string)Web.Call(WebPrograms.MesGroup, "OutSource/UploadIvData?profile=" + P.Profile, body)["message"]);
        }

        /// <summary>
        /// A sync tool made for the factory posts a result with its key and token, and View answers
        /// that result afterwards. A wrong key and an impossible month are refused.
        /// </summary>
        [Fact]
        public void ViewKeepsTheSyncedResult()
        {
            var template = "T" + P.Id;
            // The factory's key, found by this run's profile.
            var factory = (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/ListFactory", ticket: P.Ticket)).Single(x => (string)x["Profile"] == P.Profile)["Key"];
            // AddSync answers the new tool's Key and Token.
            var sync = Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/AddSync?factory=" + factory, ticket: P.Ticket));
            // The sync tool sends the key and token it was given; a key that names no sync tool is refused.
            var query = "View/DataSync?sync-key=" + sync["Key"] + "&sync-token=" + sync["Token"] + "&profile=" + P.Profile + "&template=" + template + "&year=2024&month=5&day=1&hour=8";
            // Putting x before the key's value names no sync tool. This call goes without a
            // ticket.
            Assert.Equal("指定的同步工具不存在。", (string)Web.Call(WebPrograms.MesGroup, query.Replace("sync-key=", "sync-key=x"), new { rows = 3 })["message"]);
            // The body, rows 3, is what the View later answers.
            Web.Ok(Web.Call(WebPrograms.MesGroup, query, new { rows = 3 }, P.Ticket));
            // GetResultJson answers the rows posted for the template.
            Assert.Equal(3, (int)Web.Ok(Web.Call(WebPrograms.MesGroup, "View/GetResultJson?profile=" + P.Profile + "&template=" + template, ticket: P.Ticket))["rows"]);
            // month=13 is refused as an invalid time point while the key and token are valid.
            Assert.Equal("时间节点无效。", (string)Web.Call(WebPrograms.MesGroup, query.Replace("month=5", "month=13"), new { rows = 3 }, P.Ticket)["message"]);
        }

        /// <summary>
        /// A sales return head inserted for a batch is listed with the batch's material. An unknown
        /// batch is refused. A module of a shipped container is then returned, and its head keeps
        /// NCC's bill code.
        /// </summary>
        [Fact]
        public void WhSalesReturnListsItsHeadsAndRefusesAnUnknownBatch()
        {
            var batch = "B" + P.Id;
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one"))
            {
                // The batch carries material M-545, read back through the head.
                Assert.True(wh.Execute("insert into wh_delivery_batch (_key, _flag, _profile, batch_no, material_code) values (@batch, 1, @profile, @batch, 'M-545')", new { batch, profile = P.Profile }).Success);
                // The head names the batch by key.
                Assert.True(wh.Execute("insert into wh_sales_return_head (_key, _flag, _profile, batch_key) values (@head, 1, @profile, @batch)", new { head = "H" + P.Id, batch, profile = P.Profile }).Success);
            }
            // ListHead answers the heads with the batch's material code.
            var heads = Web.Ok(Web.Call(WebPrograms.Wms, "WhSalesReturn/ListHead?profile=" + P.Profile, ticket: P.Ticket));
            Assert.Equal("M-545", (string)heads.Single(x => (string)x["batchKey"] == batch)["materialCode"]);
            // batchKey=none names no batch, whatever the pallet number.
            Assert.Equal("发货批次不存在。", (string)Web.Call(WebPrograms.Wms, "WhSalesReturn/ReturnSerials?profile=" + P.Profile + "&pallet_nbr=P1&batchKey=none", ticket: P.Ticket)["message"]);
            // A module of a shipped container comes back: NCC (its stand-in) books the return against the order's keys in OA.
            var pallet = ShipInAContainer(out _, out var batchKey);
            // The shipped batch's bill_no becomes its order number, "D"+pallet.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one")) wh.Execute("update wh_delivery_batch set bill_no = @value where _key = @key", new { value = "D" + pallet, key = batchKey });
            // The serial is the pallet's first module, pallet+"1". The answer's key is the new
            // return head.
            var head = Web.Ok(Web.Call(WebPrograms.Wms, "WhSalesReturn/ReturnSerials?profile=" + P.Profile + "&pallet_nbr=" + pallet + "1&batchKey=" + batchKey, ticket: P.Ticket));
            // The head keeps the bill code NCC gave.
            Assert.StartsWith("SaleOut", Cell("select bill_code from wh_sales_return_head where _key = @value", (string)head["key"]));
        }

        /// <summary>
        /// A language string stored in mes_group is listed by the Server controller and answers a
        /// lookup asked in English.
        /// </summary>
        [Fact]
        public void ServerTranslatesWithTheStoredStrings()
        {
            using (var db = OneProgram.GetSource("mes_group"))
            {
                // Prepares the language table before it is written to.
                OneLanguage.Initialize(db);
                // Id 990201 is deleted first, so the insert works on every run.
                db.Execute("delete from one_language where _id = 990201");
                db.Insert(new One.Tables.LanguageString { Id = 990201, Code = "en", Text = "Pallet" });
            }
            // The whole answer, as text, must contain the stored string.
            Assert.Contains("Pallet", Web.Ok(Web.Call(WebPrograms.Wms, "Server/ListLanguageStrings", ticket: P.Ticket)).ToString());
            // Accept-Language is en. The chinese parameter gives the text the id stands for, and
            // the stored English text comes back.
            Assert.Equal("Pallet", (string)Web.Ok(Web.Call(WebPrograms.Wms, "Server/LangFirst?id=990201&chinese=托盘", language: "en"))["text"]);
        }

        /// <summary>
        /// The ERP's tables are made from the schema file and filled with two organisations.
        /// Stocks, salesmen and stock-in types are then listed for the profile, and an unknown
        /// profile is refused.
        /// </summary>
        [Fact]
        public void MesListsTheStocksOfThePeldanorErp()
        {
            using (var poly = new One.MesGroup.Poly.Service())
            {
                // The factory is added only when missing. A null answer from AddFactory is what
                // the test takes as success.
                if (!poly.GetFactoryByProfile("talbenix")) Assert.Null(poly.AddFactory(new One.MesGroup.Poly.Factory { Profile = "talbenix", Alias = "talbenix" }));
            }
            using (var erp = new Apewer.Source.MySql("127.0.0.1", "U9CEDB", "one", "one"))
            {
                // The schema file is split on ";\n", and only the statements that create or alter
                // tables are run, so the file inserts no rows.
                foreach (var statement in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "U9CEDB.sql")).Split(";\n").Where(x => x.Contains("CREATE TABLE") || x.Contains("ALTER TABLE"))) Assert.True(erp.Execute(statement).Success, statement);
                // Each table is emptied, then filled with organisations 19 and 7.
                foreach (var sql in new[] { "delete from cust_organization", "delete from cust_warehouse", "delete from cust_bin", "delete from cust_operators", "delete from cust_rcvrptdoctype",
                    "insert into cust_organization (id, code) values (19, 'N019'), (7, 'N007')",
                    "insert into cust_warehouse (id, name, org) values (1901, '成品库', 19), (1902, '空库', 19), (701, '他厂库', 7)", "insert into cust_bin (bin, binname, warehouse) values (190101, 'B1', 1901), (70101, 'B1', 701)",
                    "insert into cust_operators (id, name, org) values (1, '张三', 19), (2, '李四', 7)", "insert into cust_rcvrptdoctype (id, name, org) values (11, '完工入库', 19), (12, '退货', 19)" })
                    Assert.True(erp.Execute(sql).Success, sql);
            }
            // The listing goes without a ticket. v is each item's value and t its text.
            var stocks = Web.Ok(Web.Call(WebPrograms.MesGroup, "MES/ListErpStock?profile=talbenix"));
            // Only warehouse 1901 is expected: 1902 belongs to organisation 19 but has no bin, and
            // 701 belongs to organisation 7.
            Assert.Equal("1901|成品库", string.Join(",", stocks.Select(x => (string)x["v"] + "|" + (string)x["t"])));
            // Only operator 1, of organisation 19.
            Assert.Equal("1|张三", string.Join(",", Web.Ok(Web.Call(WebPrograms.MesGroup, "MES/ListErpSalesman?profile=talbenix")).Select(x => (string)x["v"] + "|" + (string)x["t"])));
            // Of organisation 19's two document types, only 11 is expected.
            Assert.Equal("11|完工入库", string.Join(",", Web.Ok(Web.Call(WebPrograms.MesGroup, "MES/ListErpStockInType?profile=talbenix")).Select(x => (string)x["v"] + "|" + (string)x["t"])));
            // The refusal names the unknown profile.
            Assert.Equal("配置文件【nope】无效。", (string)Web.Call(WebPrograms.MesGroup, "MES/ListErpStock?profile=nope")["message"]);
        }

        /// <summary>Adds the factory of the profile, with its MES on the store mes_main, unless it is there.</summary>
        static void AddFactoryWithMes(string profile)
        {
            using (var poly = new One.MesGroup.Poly.Service())
            {
                // Returns at once when the factory exists, so tests can call this on every run.
                if (poly.GetFactoryByProfile(profile)) return;
                // A source of type 1 on the store mes_main.
                var mes = new One.MesGroup.Poly.Source { Profile = profile, Type = 1, Address = "127.0.0.1", Store = "mes_main", User = "one", Pass = "one" };
                // The test takes a null answer as success. mes.Key is read only after AddSource.
                Assert.Null(poly.AddSource(mes));
                // The factory's MES store is the source just added.
                Assert.Null(poly.AddFactory(new One.MesGroup.Poly.Factory { Profile = profile, Alias = profile, MesDB = mes.Key }));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task MesListsTheStocksAndLocationsOfTheDormevexErp()
        {
            // The factory of this profile, with its MES on mes_main.
            AddFactoryWithMes("norvanix");
            // The ERP user is the MES account's name and nickname.
            TemplateTests.Schema("mes_auth", "df_user");
            // The user is written into mes_auth's df_user.
            using (var auth = new Apewer.Source.MySql("127.0.0.1", "mes_auth", "one", "one"))
            {
                // Deleting first leaves one row for the user on every run.
                Assert.True(auth.Execute("delete from df_user where username = @u", new { u = P.User }).Success);
                Assert.True(auth.Execute("insert into df_user (username, nickname) values (@u, 'Web')", new { u = P.User }).Success);
            }
            // The programs' One.json points dormevex-erp-url and dormevex-erp-url-8008 at the stand-in's default address.
            var erp = DormevexErpServer.Program.Start("http://127.0.0.1:8099", Path.Combine(AppContext.BaseDirectory, "dormevex.json"));
            // The ERP server runs only for this test. finally stops it whatever the assertions do.
            try
            {
                // Stocks are the ERP's warehouses and location groups, each once however many locations it holds.
                var stocks = Web.Ok(Web.Call(WebPrograms.MesGroup, "MES/ListErpStock?profile=norvanix&username=" + P.User));
                // Two stocks, each listed once, in this order.
                Assert.Equal(new[] { "1000|XBC001", "2000|XBC002" }, stocks.Select(x => (string)x["v"]));
                // A stock value is passed back as listed, with its bar.
                var locations = Web.Ok(Web.Call(WebPrograms.MesGroup, "MES/ListErpLocation?profile=norvanix&username=" + P.User + "&stock=1000|XBC001"));
                // The locations of stock 1000|XBC001, in this order.
                Assert.Equal(new[] { "01-01-01-B1", "01-01-02-B2" }, locations.Select(x => (string)x["v"]));
                // A user name with no ERP name is refused, and the message names the user.
                Assert.Equal("用户【nobody】的姓名无效。", (string)Web.Call(WebPrograms.MesGroup, "MES/ListErpStock?profile=norvanix&username=nobody")["message"]);
            }
            finally { await erp.StopAsync(); }
        }

        /// <summary>
        /// The MES controller calls the AGV to workstation N05-01 of line L1 and answers its data.
        /// A workstation the line lacks is refused.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task MesCallsTheAgvToAWorkstation()
        {
            // The MES controller serves the AGV under the profile sylerex; the Wellalin service works on the factory 泉为.
            AddFactoryWithMes("sylerex");
            // Both factories are made if missing, with MES on mes_main.
            AddFactoryWithMes("泉为");
            // The programs' One.json points wellalin-agv-host at the stand-in's default address.
            var agv = WellalinAgvServer.Program.Start("http://127.0.0.1:8100", Path.Combine(AppContext.BaseDirectory, "wellalin.json"));
            // The AGV server stops in finally, as in the previous test.
            try
            {
                // Posted without a ticket. DATA begins with AGV.
                var called = Web.Ok(Web.Call(WebPrograms.MesGroup, "MES/CallAgv?profile=sylerex", new { Line = "L1", WksId = "N05-01", SubBatchNumber = "SB" + P.Id }));
                Assert.StartsWith("AGV", (string)called["DATA"]);
                // N05-09 is not a workstation of L1, and the message names both.
                Assert.Equal("产线【L1】没有机台【N05-09】。", (string)Web.Call(WebPrograms.MesGroup, "MES/CallAgv?profile=sylerex", new { Line = "L1", WksId = "N05-09", SubBatchNumber = "SB" + P.Id })["message"]);
            }
            finally { await agv.StopAsync(); }
        }

        /// <summary>
        /// A parent batch stored in upper case receives sub-batches that name it in lower case, and
        /// both become lots of the parent with their counts.
        /// </summary>
        [Fact]
        public void OpenImportsTheSubBatchesOfAParentSpelledInLowerCase()
        {
            AddFactoryWithMes("泉为");
            TemplateTests.Schema("mes_main", "batches_OriginBatches", "pack_material_lot", "config_workstation", "config_bom_mfg");
            // The parent is stored as "PA"+Id.
            using (var mes = new Apewer.Source.MySql("127.0.0.1", "mes_main", "one", "one"))
                Assert.True(mes.Execute("insert into batches_OriginBatches (workorder, part_nbr, orig_batch_nbr, uom) values (@wo, 'M1', @batch, 'PCS')", new { wo = "WA" + P.Id, batch = "PA" + P.Id }).Success);
            // Both sub-batches name the parent as "pa"+Id, with counts 2 and 3.
            var subBatches = "[{\"BatchNumber\":\"pa" + P.Id + "\",\"SubBatchNumber\":\"SA1" + P.Id + "\",\"Count\":2},{\"BatchNumber\":\"pa" + P.Id + "\",\"SubBatchNumber\":\"SA2" + P.Id + "\",\"Count\":3}]";
            // Sent as bytes, since the body is a top-level JSON array that Web would otherwise
            // wrap into an object.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/ImportSubBatch?profile=sylerex", Encoding.UTF8.GetBytes(subBatches), token: WebPrograms.AppToken));
            // Both lots are found under the parent's stored upper-case number. Ordered by lot
            // number, their quantities read 2 then 3.
            using (var mes = new Apewer.Source.MySql("127.0.0.1", "mes_main", "one", "one"))
                Assert.Equal(new[] { "2", "3" }, mes.Column("select cast(lot_qty as signed) from pack_material_lot where orig_batch_nbr = 'PA" + P.Id + "' order by lot_nbr"));
        }

        [Fact]
        public void OpenDeletesASubBatchIssuedTwice()
        {
            // A profile of its own per run, so AddFactoryWithMes always makes it here.
            var profile = "sub" + P.Id;
            AddFactoryWithMes(profile);
            TemplateTests.Schema("mes_main", "New_WorkOrder_info", "batches_OriginBatches", "pack_material_lot", "config_workstation", "config_bom");
            TemplateTests.Schema("mes_level4_iface", "master_part");
            using (var mes = new Apewer.Source.MySql("127.0.0.1", "mes_main", "one", "one"))
            {
                // wks_component is made if missing and gets no row for this sub-batch.
                Assert.True(mes.Execute("create table if not exists wks_component (workorder varchar(191), lot_nbr varchar(191))").Success);
                // The work order the batch names.
                Assert.True(mes.Execute("insert into New_WorkOrder_info (workorder) values (@wo)", new { wo = "WO" + P.Id }).Success);
            }
            using (var level4 = new Apewer.Source.MySql("127.0.0.1", "mes_level4_iface", "one", "one"))
            {
                // The material is an active part of type EVA.
                Assert.True(level4.Execute("insert into master_part (bom_part_nbr, part_type, active_flag) values (@code, 'EVA', 1)", new { code = "M" + P.Id }).Success);
            }
            // The same batch object is posted twice, then once more to delete it.
            var batch = new { WorkOrder = "WO" + P.Id, BatchNumber = "PB" + P.Id, SubBatchNumber = "SB" + P.Id, MaterialCode = "M" + P.Id, Uom = "PCS", Count = 2 };
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/AddMaterialBatch?profile=" + profile, new { data = batch }, token: WebPrograms.AppToken));
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/AddMaterialBatch?profile=" + profile, new { data = batch }, token: WebPrograms.AppToken));
            // Unused, it is deleted, and its parent's issued total goes back.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/DeleteMaterialBatch?profile=" + profile, new { data = batch }, token: WebPrograms.AppToken));
            // After the delete the parent's issued quantity reads 0.
            using (var mes = new Apewer.Source.MySql("127.0.0.1", "mes_main", "one", "one"))
                Assert.Equal("0", mes.Cell("select cast(originIssue_qty as signed) from batches_OriginBatches where orig_batch_nbr = 'PB" + P.Id + "'"));
        }

        [Fact]
        public void ContractAnswersNoContractForAnUnknownNumber()
        {
            // An unknown contract number is still answered ok.
            var answer = Web.Call(WebPrograms.MesGroup, "Contract/GetContractByNo?contractNo=NO" + P.Id, ticket: P.Ticket);
            Assert.Equal("ok", (string)answer["status"]);
            // A data that is missing, null or empty passes: ?. gives null when data is missing,
            // and ?? turns it into false.
            Assert.False(answer["data"]?.HasValues ?? false);
        }

        [Fact]
        public async System.Threading.Tasks.Task TestCallsTheJalvirioErpWithItsSignature()
        {
            // The programs' One.json points jalvirio-erp-test-site at the stand-in's default address.
            var erp = JalvirioErpServer.Program.Start("http://127.0.0.1:8095", Path.Combine(AppContext.BaseDirectory, "jalvirio.json"), 705,
                "CONSUMER_KEY_PLACEHOLDER", "CONSUMER_SECRET_PLACEHOLDER", "ACCESS_TOKEN_PLACEHOLDER", "TOKEN_SECRET_PLACEHOLDER");
            // The ERP server stops in finally.
            try
            {
                // The Test call goes to the Wms program without a ticket.
                var answer = Web.Ok(Web.Call(WebPrograms.Wms, "Test/JalvirioErpTest"));
                // code is read as a number, 200.
                Assert.Equal(200, (int)answer["code"]);
                // The two item codes, in this order.
                Assert.Equal(new[] { "10.01.545.A", "10.01.545.B" }, answer["data"].Select(x => (string)x["itemcode2"]));
            }
            finally { await erp.StopAsync(); }
        }

        [Fact]
        public void PolyKeepsAFactorysGrades()
        {
            // A grade name per run.
            var grade = "G" + P.Id;
            // The grade is added first, then saved for the factory.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/AddGrade?name=" + grade, ticket: P.Ticket));
            // The factory's key, by this run's profile.
            var factory = (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/ListFactory", ticket: P.Ticket)).Single(x => (string)x["Profile"] == P.Profile)["Key"];
            // The second save changes the grade the first one added.
            foreach (var value in new[] { "A1", "A2" })
                Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/SaveFactoryGrade", new { data = new[] { new { factorykey = factory, name = grade, grade = value } } }, P.Ticket));
            // The factory's grade of that name reads A2. Single also fails if the second save
            // added a row.
            Assert.Equal("A2", (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/GetGradeByFactorykey?key=" + factory, ticket: P.Ticket)).Single(x => (string)x["name"] == grade)["grade"]);
        }

        [Fact]
        public void PolyAnswersTheSyncItSaved()
        {
            // The factory's key, by this run's profile.
            var factory = (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/ListFactory", ticket: P.Ticket)).Single(x => (string)x["Profile"] == P.Profile)["Key"];
            // AddSync answers the new tool's Key and Token.
            var sync = Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/AddSync?factory=" + factory, ticket: P.Ticket));
            // The sync tool calls with the key and token it was given.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Poly/SyncSetVersion?sync-key=" + sync["Key"] + "&sync-token=" + sync["Token"] + "&value=1.2", ticket: P.Ticket));
        }

        [Fact]
        public void OpenAddsAVelvetorDeliveryPlanOnceAndListsTheMesVariables()
        {
            // Bill code FH+Id.
            var bill = "FH" + P.Id;
            // Two empty line objects make two lines.
            var plan = new { data = new { BillCode = bill, Profile = P.Profile, Lines = new[] { new { }, new { } } } };
            // The add answers the plan's key.
            var key = (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/VelvetorAddDeliveryPlan?profile=" + P.Profile, plan, token: WebPrograms.AppToken))["key"];
            // The plan read back by key has two lines.
            Assert.Equal(2, Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/VelvetorGetDeliveryPlan?key=" + key, token: WebPrograms.AppToken))["lines"].Count());
            // The same bill code again is refused, and the message names it.
            Assert.Equal("单据号【" + bill + "】已存在，无法再次添加。", (string)Web.Call(WebPrograms.MesGroup, "Open/VelvetorAddDeliveryPlan?profile=" + P.Profile, plan, token: WebPrograms.AppToken)["message"]);

            // A factory whose MES is mes_main answers its system variables.
            var profile = "mes" + P.Id;
            // The MES store itself is written, outside the programs.
            using (var mes = new Apewer.Source.MySql("127.0.0.1", "mes_main", "one", "one"))
            {
                // Only the statements of the MES schema file that mention the system_variables
                // table are run.
                foreach (var statement in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "mes_main.sql")).Split(";\n").Where(x => x.Contains("`system_variables`"))) Assert.True(mes.Execute(statement).Success, statement);
                // Delete then insert keeps a single web-test row, with value 6.
                Assert.True(mes.Execute("delete from system_variables where name = 'web-test'").Success);
                Assert.True(mes.Execute("insert into system_variables (name, value) values ('web-test', '6')").Success);
            }
            using (var poly = new One.MesGroup.Poly.Service())
            {
                // A factory made here with MES on mes_main. Its profile "mes"+Id is new each run,
                // so it is added without a check.
                var source = new One.MesGroup.Poly.Source { Profile = profile, Type = 1, Address = "127.0.0.1", Store = "mes_main", User = "one", Pass = "one" };
                Assert.Null(poly.AddSource(source));
                Assert.Null(poly.AddFactory(new One.MesGroup.Poly.Factory { Profile = profile, Alias = profile, MesDB = source.Key }));
            }
            // The empty object makes a POST. The app token authenticates.
            var variables = Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/MesSystemVariables?profile=" + profile, new { }, token: WebPrograms.AppToken));
            // web-test must appear once, with value 6.
            Assert.Equal("6", (string)variables.Single(x => (string)x["name"] == "web-test")["value"]);
        }

        [Fact]
        public void OpenDeletesAVelvetorDeliveryPlanNotYetDispatched()
        {
            // A plan of one empty line.
            var plan = new { data = new { BillCode = "FD" + P.Id, Profile = P.Profile, Lines = new[] { new { } } } };
            var key = (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/VelvetorAddDeliveryPlan?profile=" + P.Profile, plan, token: WebPrograms.AppToken))["key"];
            // The delete names the plan's key.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/VelvetorDeleteDeliveryPlan?profile=" + P.Profile + "&key=" + key, new { }, token: WebPrograms.AppToken));
            // The deleted plan is no longer found by its key.
            Assert.Equal("未指定有效的发货计划。", (string)Web.Call(WebPrograms.MesGroup, "Open/VelvetorGetDeliveryPlan?key=" + key, token: WebPrograms.AppToken)["message"]);
        }

        [Fact]
        public void OpenDeletesARawMaterialSaleNoticeSoItCanBeAddedAgain()
        {
            // One line of 5 units of M1.
            var plan = new { data = new { SaleNo = "XS" + P.Id, Profile = P.Profile, MaterialDeliveryDetail = new[] { new { LineId = "1", MaterialCode = "M1", Number = 5 } } } };
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/AddMaterialDeliveryPlan?profile=" + P.Profile, plan, token: WebPrograms.AppToken));
            // The delete names the sale number as OrdNo.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/DeleteMaterialDeliveryPlan?profile=" + P.Profile + "&OrdNo=XS" + P.Id, new { }, token: WebPrograms.AppToken));
            // The second add is the assertion: it succeeds only if the delete removed the plan
            // with that sale number.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/AddMaterialDeliveryPlan?profile=" + P.Profile, plan, token: WebPrograms.AppToken));
        }

        [Fact]
        public void OpenReceivesACellTransferBillOnce()
        {
            // The material and location are written directly into wh_web.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one"))
            {
                // Insert answers a null or empty string on success.
                Assert.True(string.IsNullOrEmpty(wh.Insert(new One.Wms.RMaterial { Code = "CM" + P.Id, Profile = P.Profile })));
                Assert.True(string.IsNullOrEmpty(wh.Insert(new One.Wms.RStockLocation { StockId = "S01", LocationName = "C-" + P.Id, Profile = P.Profile })));
            }
            // The supplier and agent are the fixture's supplier. The batch number is CB+Id, with
            // one package of 5.
            var line = new { LineId = "1", MaterialCode = "CM" + P.Id, ApplyNumber = "5", CalloutStock = "CK02", CalloutOwnerCode = "O", CalloutInventoryStatus = "1", CallinStock = "CK01", CallinOwnerCode = "O", CallinInventoryStatus = "1",
                SupplierId = "N" + P.Id, AgentSupplierId = "N" + P.Id, BatchNo = "CB" + P.Id, ProductionTime = "2026-12-01", RDistributeAllocationPackageNo = new[] { new { package_no = "X" + P.Id, number = "5" } } };
            // The bill holds that one line.
            var bill = new { data = new { BillInCode = "1", AllotType = "A", BillNo = "DC" + P.Id, ApplyDate = "2026-12-17", ApplyOrg = "O", CalloutOwnerType = "T", CallinOwnerType = "T", Type = "1", WmsDistributeAllocationDetail = new[] { line } } };
            // The first add succeeds.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/SyveLixAddDistributedAllocationCellWms?profile=" + P.Profile, bill, token: WebPrograms.AppToken));
            // The same bill again is refused, and its batch is received once.
            Assert.NotEqual("ok", (string)Web.Call(WebPrograms.MesGroup, "Open/SyveLixAddDistributedAllocationCellWms?profile=" + P.Profile, bill, token: WebPrograms.AppToken)["status"]);
            // Counted with the batch number the line sent: one batch row.
            using (var wh = new Apewer.Source.SqlClient("127.0.0.1", "wh_web", "one", "one"))
                Assert.Equal("1", wh.Cell("select count(*) from rm_material_batch where OriginalBatchNo = 'CB" + P.Id + "'"));
        }

        [Fact]
        public void OaKeepsUsersSuppliersAndDeliveryOrders()
        {
            // The OA calls carry their token in the query, not a header.
            const string Token = "token=<OA_API_TOKEN>";
            // The user's id, nick and name go in the query.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/AddUser?" + Token + "&id=U" + P.Id + "&nick=oa" + P.Id + "&name=李&flag=1"));
            // GetUser by id answers the nick given.
            Assert.Equal("oa" + P.Id, (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/GetUser?" + Token + "&id=U" + P.Id))["nick"]);
            Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/AddSupplier?" + Token + "&code=OS" + P.Id + "&name=供应商&status=1"));
            // GetSupplier by code answers the name given.
            Assert.Equal("供应商", (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/GetSupplier?" + Token + "&code=OS" + P.Id))["supplierName"]);
            // The same supplier code again is refused.
            Assert.Equal("指定的 Code 已经存在，无法再次添加。", (string)Web.Call(WebPrograms.MesGroup, "oa/AddSupplier?" + Token + "&code=OS" + P.Id + "&name=x")["message"]);
            // A contract without a remark.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/AddContract?" + Token + "&contractNo=HT" + P.Id + "&customer=客户"));

            // A delivery order's lines go to the factory whose OA code is the contract party and the branch.
            using (var db = OneProgram.GetSource("mes_group")) db.Execute("update _poly_fectory set oa_code = @code where _profile = @profile", new { code = "12_" + P.Id, profile = P.Profile });
            // Both lines name contract party 12, and the branch is Id. The factory's OA code set
            // just before is "12_"+Id, made of the two.
            var order = new { data = new { OrdNo = "FT" + P.Id, BranchId = P.Id, deliveryDetail = new[] { new { OnlyNumber = "L1", contract_party = "12", Number = 5 }, new { OnlyNumber = "L2", contract_party = "12", Number = 6 } } } };
            // The order is posted with its lines.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/AddDeliveryOrd?" + Token, order));
            // The order's key, by its number.
            var key = (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/GetDeliveryOrd?" + Token + "&ordNo=FT" + P.Id))["key"];
            // Both lines are stored under the order's key, ordered L1, L2.
            using (var db = OneProgram.GetSource("mes_group")) Assert.Equal(new[] { "L1", "L2" }, db.Column("select OnlyNumber from oadeliveryorddetail where ord_no_key = '" + key + "' order by OnlyNumber"));
        }

        [Fact]
        public void OaAddsACustomerWithTheOaToken()
        {
            // A customer code per run.
            var code = "C" + P.Id;
            var added = Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/AddCustomer?token=<OA_API_TOKEN>&code=" + code + "&name=客户&oa_id=" + P.Id));
            // GetCustomer by code answers the code.
            Assert.Equal(code, (string)Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/GetCustomer?token=<OA_API_TOKEN>&code=" + code))["code"]);
            // A wrong query token is refused with the invalid-token message.
            Assert.Equal("请求令牌无效。", (string)Web.Call(WebPrograms.MesGroup, "oa/ListCustomer?token=bad")["message"]);
        }

        [Fact]
        public void OpenAddsADistributedAllocationLineWithoutABatchNumber()
        {
            // The line has no BatchNo.
            var line = new { LineId = "1", MaterialCode = "M1", ApplyNumber = "5", CalloutStock = "CK02", CalloutOwnerCode = "O", CalloutInventoryStatus = "1", CallinStock = "CK01", CallinOwnerCode = "O", CallinInventoryStatus = "1" };
            var bill = new { BillInCode = "1", AllotType = "A", BillNo = "DB" + P.Id, ApplyDate = "2026-12-17", ApplyOrg = "O", CalloutOwnerType = "T", CallinOwnerType = "T", Type = "1", WmsDistributeAllocationDetail = new[] { line } };
            // The bill goes with the app token.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/AddDistributedAllocation?profile=" + P.Profile, new { data = bill }, token: WebPrograms.AppToken));
            // One allocation row with the bill number.
            Assert.Equal("1", Cell("select count(*) from rm_distribute_allocation where bill_no = @value", "DB" + P.Id));
        }

        [Fact]
        public void OpenUpdatesAnArrivalNoticeLineOfAnotherOrganisationInPlace()
        {
            // The line's Profile ORG+Id is another organisation than the fixture's profile.
            var line = new { LineId = "L1", ContractNo = "HT", PurchaseOrderNo = "PO", MaterialCode = "M1", SupplierCode = "S1", PlanArrivalNumber = "10", PlanArrivalTime = "2026-12-17", UnitId = "PCS", Profile = "ORG" + P.Id, BuyerCode = "B1" };
            var notice = new { DocumentNo = "DN" + P.Id, DocumentId = "1", Type = "1", DocumentDetail = new[] { line } };
            // The notice plans 10.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/AddPurChaseOrder?profile=" + P.Profile, new { data = notice }, token: WebPrograms.AppToken));
            // The with expressions copy the notice and the line and change only the planned
            // number, from 10 to 20.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "Open/UpdatePurChaseOrder?profile=" + P.Profile, new { data = notice with { DocumentDetail = new[] { line with { PlanArrivalNumber = "20" } } } }, token: WebPrograms.AppToken));
            // group_concat gives "20" only when the document has one detail row, at 20. A second
            // row would add a second value to the list.
            Assert.Equal("20", Cell("select group_concat(cast(planArrivalNumber as signed)) from rm_notice_of_arrival_detail where document_no = @value", "DN" + P.Id));
        }

        [Fact]
        public void OaUpdatesASaleOrderWithItsOwnDeliveryFactory()
        {
            // A second factory, dv+Id.
            var delivery = "dv" + P.Id;
            // The test takes a null answer from AddFactory as success.
            using (var poly = new One.MesGroup.Poly.Service()) Assert.Null(poly.AddFactory(new One.MesGroup.Poly.Factory { Profile = delivery, Alias = delivery }));
            // The fixture's factory gets oa_id Id, the delivery factory D+Id.
            using (var db = OneProgram.GetSource("mes_group"))
                foreach (var (id, profile) in new[] { (P.Id, P.Profile), ("D" + P.Id, delivery) }) db.Execute("update _poly_fectory set oa_id = @id where _profile = @profile", new { id, profile });
            // The factory of the programs has the OA code ..._Id, the delivery factory (like others of the group) none.
            var order = new { sale_nbr = "SO" + P.Id, product_code = "P1", product_factory_oa = P.Id, delivery_factory_oa = "D" + P.Id };
            // The sale order names both factories by OA id.
            Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/AddSaleOrder?token=<OA_API_TOKEN>", order));
            // The update with the same fields answers the factories it resolved.
            var updated = Web.Ok(Web.Call(WebPrograms.MesGroup, "oa/UpdateSaleOrder?token=<OA_API_TOKEN>", order));
            // The profiles, joined with a bar, are the fixture's and the delivery factory's.
            Assert.Equal(P.Profile + "|" + delivery, (string)updated["product_factory"] + "|" + (string)updated["delivery_factory"]);
        }
    }
}
