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
using Warehouse.WebApi.appapi;
using Warehouse.WebApi.Dashboard;
using Warehouse.WebApi.Model;
using Warehouse.WebApi.NewFrame;
using Warehouse.WebApi.SysConfig;
using Warehouse.WebApi.YL;
using Xunit;

namespace Tests
{
    /// <summary>The report web API (MesReport.Api): its login and one DAL query of each kind of store, on rows put into MariaDB.</summary>
    [Collection("OneProgram")]
    public class WarehouseTests
    {
        /// <summary>
        /// xUnit builds an instance per test, so this runs before every test, and every script must
        /// succeed when replayed onto an existing schema. One failing statement fails the test
        /// through Run's assert.
        /// </summary>
        public WarehouseTests()
        {
            // Store settings must be loaded before the first GetSource call below.
            OneProgram.Initialize("MesReportApi/One.json");
            // mes_report has no script among these stores. The pc_config test creates its own
            // table with 'if not exists'.
            foreach (var store in new[] { "mes_auth", "mes_main", "wh", "mes_level2_iface", "mes_level4_iface", "GalvevexLaminator" })
            {
                var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", store + ".sql"));
                // A script is split at ';' directly followed by '\n'. A ';' followed by spaces or
                // '\r', or one inside a string, therefore does not split. Lines starting with '--'
                // after leading spaces are dropped, but a '--' after code on the same line stays.
                // Pieces that are only whitespace are skipped. The last statement keeps its final
                // ';' when no newline follows it.
                var statements = text.Split(";\n").Select(x => string.Join("\n", x.Split('\n').Where(l => !l.TrimStart().StartsWith("--")))).Where(x => x.Trim().Length > 0);
                foreach (var statement in statements) Run(store, statement);
            }
            // This runs only after every store's script has succeeded.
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

        static JToken Body(IHttpActionResult result)
        {
            // The action result is run synchronously by blocking on .Result. Only its content is
            // kept; the status code is not checked.
            var content = result.ExecuteAsync(CancellationToken.None).Result.Content;
            // The content bytes come from a non-public ReadBytes method found by reflection. If
            // that method is absent, GetMethod returns null and the Invoke call throws.
            var bytes = (byte[])typeof(HttpContent).GetMethod("ReadBytes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(content, null);
            // The bytes are decoded as UTF-8 and parsed as any JSON token, so an array body comes
            // back as a JArray. Tests then index it or enumerate it.
            return JToken.Parse(System.Text.Encoding.UTF8.GetString(bytes));
        }

        /// <summary>Exposes ApiProgram's Kestrel.</summary>
        class Host : Apewer.Web.ApiProgram
        {
            Host() : base(null) { }
            /// <summary>
            /// Serve calls this on a background thread and then polls Port until it takes
            /// connections.
            /// </summary>
            public static void Serve(int port) => Kestrel(port);
        }

        /// <summary>
        /// Both fields are static, so the program starts at most once per test process, across all
        /// instances and both test classes.
        /// </summary>
        static readonly object Locker = new object();
        static bool _served;

        /// <summary>The program's start as its Main does it (Initialize through the constructor, then Kestrel), in this process.</summary>
        static void Serve()
        {
            lock (Locker)
            {
                // After the first start, a call skips straight to the re-initialization below the
                // lock.
                if (_served) return;
                // The test configuration is copied over any earlier One.json beside the binary.
                // The copy happens before One.MesReport.Program is built in the next step.
                File.Copy(Path.Combine(AppContext.BaseDirectory, "MesReportApi", "One.json"), Path.Combine(AppContext.BaseDirectory, "One.json"), true);
                // The object is built only for its constructor's effects and is not kept.
                new One.MesReport.Program();
                // The thread is a background thread, so a server that never returns does not keep
                // the test process alive.
                new Thread(() => Host.Serve(Port)) { IsBackground = true }.Start();
                // The port is polled up to 100 times, 100 ms apart, which is about ten seconds. A
                // refused connection throws SocketException and waits; the first connection that
                // opens ends the loop.
                for (var i = 0; i < 100; i++)
                {
                    try { using (new System.Net.Sockets.TcpClient("127.0.0.1", Port)) break; }
                    catch (System.Net.Sockets.SocketException) { Thread.Sleep(100); }
                }
                // This is set even when the loop ran out without a connection. Later calls then do
                // not retry, and tests fail at Post or Get instead.
                _served = true;
            }
            // This runs on every call, the first included. OneProgram is initialized from
            // MesReportApi/One.json again after the program's start, for the direct DAL and
            // controller calls that follow.
            OneProgram.Initialize("MesReportApi/One.json");
        }

        /// <summary>
        /// The port is shared by Serve, Post and Get. If another process holds it, Serve's wait
        /// loop runs out and the HTTP tests fail.
        /// </summary>
        const int Port = 18036;

        /// <summary>
        /// The body is posted as UTF-8 JSON, with a bearer token only when jwt is given. The reply
        /// is parsed whatever its status code, which is how the tests read the 401 and 403 bodies.
        /// A reply that is not a JSON object throws.
        /// </summary>
        static JObject Post(string path, string json, string jwt = null)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "http://127.0.0.1:" + Port + "/" + path);
                request.Content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");
                if (jwt != null) request.Headers.Add("Authorization", "Bearer " + jwt);
                // The synchronous HttpClient.Send is used, with .Result on the content read.
                return JObject.Parse(client.Send(request).Content.ReadAsStringAsync().Result);
            }
        }

        static JObject Get(string pathAndQuery)
        {
            // GetStringAsync throws on a status that is not a success. Unlike Post, a failing Get
            // therefore stops the test here rather than at its asserts.
            using (var client = new System.Net.Http.HttpClient()) return JObject.Parse(client.GetStringAsync("http://127.0.0.1:" + Port + "/" + pathAndQuery).Result);
        }

        /// <summary>A work order of 3 modules (2 packed on one pallet, 2 tested, grades A, A, B) and its passes of the M15 and M45 stations.</summary>
        static void AddWorkOrder()
        {
            // The fixture deletes before inserting, so any test can call it again. The 'WT-S%' and
            // 'WT-K%' patterns also match keys of other tests (WT-SI…, WT-KE, WT-KD, WT-KA), and
            // those tests insert their own rows again each time.
            Run("mes_main", "delete from wo_mfg where workorder = 'WT-WO1'");
            Run("mes_main", "delete from assembly_status where serial_nbr like 'WT-S%'");
            Run("mes_main", "delete from pack_pallets where pallet_nbr like 'WT-P%'");
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'WT-S%'");
            Run("mes_main", "delete from config_workstation where wks_id like 'WT-K%'");
            Run("mes_level2_iface", "delete from iv where serial_nbr like 'WT-S%'");
            Run("mes_main", "insert into wo_mfg (workorder, sale_order, customer, product_code, plan_qty, create_date, area_code) values ('WT-WO1', 'WT-SO', 'WT-C', 'P550', 3, '2031-05-01', 'WT1')");
            // WT-S1 and WT-S2 are grade A, power 550, on pallet WT-P1 at pack_seq 1 and 2. WT-S3
            // is grade B with no power grade, pallet or sequence.
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder, final_grade, power_grade, create_date, pallet_nbr, pack_seq) values ('WT-S1', 'WT-WO1', 'A', '550', '2031-05-01 08:00', 'WT-P1', 1), ('WT-S2', 'WT-WO1', 'A', '550', '2031-05-01 09:00', 'WT-P1', 2), ('WT-S3', 'WT-WO1', 'B', null, '2031-05-01 10:00', null, null)");
            // Pallet WT-P1 holds 2 modules with pallet_status 3.
            Run("mes_main", "insert into pack_pallets (pallet_nbr, workorder, product_code, pallet_qty, power_grade, final_grade, pack_date, pallet_status) values ('WT-P1', 'WT-WO1', 'P550', 2, '550', 'A', '2031-05-01 12:00', 3)");
            Run("mes_main", "insert into config_workstation (wks_id, process_code) values ('WT-K1', 'M15'), ('WT-K2', 'M45')");
            // WT-S1 and WT-S2 pass WT-K1 (M15). Only WT-S1 also passes WT-K2 (M45).
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id) values ('WT-S1', 'WT-K1'), ('WT-S2', 'WT-K1'), ('WT-S1', 'WT-K2')");
            // Only WT-S1 (pmax 551.2) and WT-S2 (549.8) have IV tests. WT-S3 stays untested until
            // a test adds one.
            Run("mes_level2_iface", "insert into iv (serial_nbr, pmax, voc, wks_visit_date) values ('WT-S1', 551.2, 49.5, '2031-05-01 11:00'), ('WT-S2', 549.8, 49.1, '2031-05-01 11:05')");
        }

        [Fact]
        public void HomeBoardRatesTheModulesWithoutDefectsPerHour()
        {
            Run("mes_level2_iface", "delete from el where serial_nbr like 'WT-E%'");
            Run("mes_main", "delete from defects where serial_nbr like 'WT-E%'");
            Run("mes_main", "delete from config_workstation where wks_id = 'WT-KE'");
            // WT-KE gets four EL readings. Three are HEL: WT-E1 and WT-E2 in the first hour of the
            // range, WT-E3 in the second. One is QEL: WT-E4, in the second hour.
            Run("mes_level2_iface", "insert into el (serial_nbr, process_code, wks_id, wks_visit_date) values ('WT-E1', 'HEL', 'WT-KE', '2031-06-01 08:10'), ('WT-E2', 'HEL', 'WT-KE', '2031-06-01 08:20'), ('WT-E3', 'HEL', 'WT-KE', '2031-06-01 09:30'), ('WT-E4', 'QEL', 'WT-KE', '2031-06-01 09:40')");
            // WT-E1 has two defects and WT-E4 one. WT-E2 and WT-E3 have none.
            Run("mes_main", "insert into defects (serial_nbr, defect_type_id) values ('WT-E1', 1), ('WT-E1', 2), ('WT-E4', 1)");
            // The station's area_code 96 is the WorkShopId posted to the home board below.
            Run("mes_main", "insert into config_workstation (wks_id, process_code, area_code) values ('WT-KE', 'HEL', '96')");
            // The hourly figures are read over HTTP, so the program must be running.
            Serve();

            var data = Get("api/home/rateOfMolding?begin=2031-06-01 08:00&end=2031-06-01 10:00")["data"];

            // Each hour holds the HEL modules without defects over all HEL modules. The first hour
            // is 1 of 2 because WT-E1 has defects; the second is 1 of 1. The QEL reading of WT-E4
            // falls in the second hour but does not enlarge its denominator.
            Assert.Equal(new[] { (1.0, 2.0), (1.0, 1.0) }, data["inCurrent"].Select(x => ((double)x["Numerator"], (double)x["Denominator"])).ToArray());
            // Over the whole range the count is 2 of 3, with WT-E1 the only failure. WT-E1's two
            // defects count once.
            Assert.Equal((2.0, 3.0), ((double)data["current"]["Numerator"], (double)data["current"]["Denominator"]));
            // The home board's day: 2 of the workshop's 4 EL-tested modules without defects, none the day before; no welding or cleaning.
            var board = Post("api/homeBoard/getData", "{ \"WorkShopId\": 96, \"SearchBeginTime\": \"2031-06-01\" }")["data"];
            // The month rate and its comparison both print two decimals, and both growth figures
            // come back as 1.
            Assert.Equal(("50.00%", 1, "50.00%", 1), ((string)board["CurrentMonthRate"], (int)board["CurrentMonthGrow"], (string)board["CurrentMonthThanRate"], (int)board["CurrentMonthThanGrow"]));
            // With no welding or cleaning rows, the string and straight rates print as "0.00%",
            // but the once rate prints "0%" without decimals.
            Assert.Equal(("0.00%", "0%", "0.00%"), ((string)board["StringCrowRate"], (string)board["OnceRatePercent"], (string)board["StraightRatePercent"]));
        }

        [Fact]
        public void WorkOrderCompletionCountsStationsGradesAndPower()
        {
            AddWorkOrder();

            // The controller is called directly, with no server. The rows come from
            // data.knowledges of the body.
            var rows = Body(new WOFinsihStatusNewController().QueryInfoNew(new WOFinsihStatusModel { WorkOrder = "WT-WO1" }))["data"]["knowledges"];

            var row = Assert.Single(rows);
            // The plan is 3. laminationqty is 2, matching the two modules with an M15 pass. ZKT is
            // 1, matching the single M45 pass, and QXT is 0. All are returned as strings.
            Assert.Equal(("WT-SO", "3", "2", "1", "0"), ((string)row["sale_order"], (string)row["plan_qty"], (string)row["laminationqty"], (string)row["ZKT"], (string)row["QXT"]));
            // The grade counts are 2 A (WT-S1, WT-S2), 1 B (WT-S3) and 0 C.
            Assert.Equal(("2", "1", "0"), ((string)row["A"], (string)row["B"], (string)row["C"]));
            // ZG is the highest pmax and LH the lowest. HC is their mean, (551.2 + 549.8) / 2 =
            // 550.50, with every value formatted to two decimals.
            Assert.Equal(("551.20", "549.80", "550.50"), ((string)row["ZG"], (string)row["LH"], (string)row["HC"]));
        }

        [Fact]
        public void PackOutputListsThePalletModulesWithTheirTests()
        {
            AddWorkOrder();

            // PalletNum holds several pallets separated by a line break. WT-P9 does not exist and
            // adds nothing, and the modules come back in pallet sequence with their pmax.
            var data = Body(new PackOutputNewController().QueryInfoRRNew(new PackOutputNewModel { PalletNum = "WT-P1\nWT-P9", WorkOrder = new List<string> { "WT-WO1" } }))["data"];

            Assert.Equal(new[] { ("WT-S1", 551.2), ("WT-S2", 549.8) }, data.Select(x => ((string)x["serial_nbr"], (double)x["pmax"])).ToArray());
            // A test-time begin later than the modules' IV tests leaves no rows.
            Assert.Empty(Body(new PackOutputNewController().QueryInfoRRNew(new PackOutputNewModel { PalletNum = "WT-P1", TestTimeBegin = "2031-05-02" }))["data"]);
            // The older controller reads pallets separated by a space from palletno. It is given
            // empty containerno and lotno, and its body is a bare array.
            var rows = Body(new PackOutputController().QueryInfo(JObject.Parse("{ containerno: '', lotno: '', palletno: 'WT-P1 WT-P9', workorder: ['WT-WO1'] }")));
            Assert.Equal(new[] { "WT-S1", "WT-S2" }, rows.Select(x => (string)x["serial_nbr"]).ToArray());
        }

        [Fact]
        public void PackedModulesComeWithTheLotsOfTheirMaterials()
        {
            AddWorkOrder();
            Run("mes_main", "delete from trace_componnet_lot where serial_nbr like 'WT-S%'");
            // WT-S1 gets an EVA lot and a GLASS lot. WT-S2 gets only an EVA lot.
            Run("mes_main", "insert into trace_componnet_lot (serial_nbr, part_type, part_nbr, lot_nbr) values ('WT-S1', 'EVA', 'E-1', 'EL-1'), ('WT-S1', 'GLASS', 'G-1', 'GL-1'), ('WT-S2', 'EVA', 'E-1', 'EL-2')");

            // The rows come from data.result of the body.
            var rows = Body(new PackOutputNewController().QueryInfoZXNew(new PackOutputControllerModel { PalletNum = "WT-P1" }))["data"]["result"];

            // Each module gives one row with its lots in columns, and WT-S2's missing glass lot is
            // null. The rows are sorted here, so the answer's order is not part of the check.
            Assert.Equal(new[] { ("WT-S1", "EL-1", "GL-1"), ("WT-S2", "EL-2", null) }, rows.Select(x => ((string)x["serial_nbr"], (string)x["evalotnbr"], (string)x["glasslotnbr"])).OrderBy(x => x.Item1).ToArray());
        }

        [Fact]
        public void FinishedGoodsStockHoldsThePalletsInStockNotShipped()
        {
            AddWorkOrder();
            // Two more pallets of WT-WO1 are added: WT-P2 with 30 modules and WT-P3 with 31.
            Run("mes_main", "insert into pack_pallets (pallet_nbr, workorder, product_code, pallet_qty, power_grade, final_grade) values ('WT-P2', 'WT-WO1', 'P550', 30, '545', 'A'), ('WT-P3', 'WT-WO1', 'P550', 31, '545', 'A')");
            Run("wh", "delete from tstock where id = 9801");
            Run("wh", "delete from tstoragelocation where id = 9801");
            Run("wh", "delete from tstockinlog where palletno like 'WT-P%'");
            Run("wh", "delete from tstockoutlog where palletno like 'WT-P%'");
            Run("wh", "insert into tstock (id, name, status) values (9801, '成品一库', 1)");
            Run("wh", "insert into tstoragelocation (id, stockid, locationname) values (9801, 9801, 'A-01')");
            // All three pallets are stocked into location A-01 of stock 9801 with status 3.
            Run("wh", "insert into tstockinlog (id, palletno, storagelocationid, status, createtime) values (980101, 'WT-P1', 9801, 3, '2031-05-02'), (980102, 'WT-P2', 9801, 3, '2031-05-02'), (980103, 'WT-P3', 9801, 3, '2031-05-02')");
            // WT-P3 gets a stock-out row that points at its stock-in row 980103.
            Run("wh", "insert into tstockoutlog (id, palletno, stockinlogid, stockouttype) values (980101, 'WT-P3', 980103, 1)");

            // The stock is passed as the string '9801'.
            var rows = Body(new DepotController().FinishedInventory(JObject.Parse("{ tstock: '9801' }")));

            // Only the pallets not stocked out remain, in the order WT-P1 then WT-P2. Each carries
            // its location and its pallet_qty from mes_main (2 and 30).
            Assert.Equal(new[] { ("WT-P1", "A-01", 2), ("WT-P2", "A-01", 30) }, rows.Select(x => ((string)x["palletno"], (string)x["locationname"], (int)x["pallet_qty"])).ToArray());
        }

        [Fact]
        public void WorkshopPowerBoardCountsTheTopThreeGradesOfEachLine()
        {
            Run("mes_main", "delete from df_areas where area_code = '98'");
            Run("mes_main", "delete from df_lines where line_id = '981'");
            Run("mes_main", "delete from config_workstation where wks_id = 'WT-IV1'");
            Run("mes_main", "delete from assembly_status where serial_nbr like 'WT-W%'");
            Run("mes_main", "delete from NormalGear where WorkOrder = 'WT-WO9'");
            Run("mes_level2_iface", "delete from iv where serial_nbr like 'WT-W%'");
            Run("mes_main", "insert into df_areas (area_code, descriptions, active_flag) values ('98', '测试车间', 1)");
            Run("mes_main", "insert into df_lines (line_id, area_code, descriptions, active_flag) values ('981', '98', '测试线', 1)");
            Run("mes_main", "insert into config_workstation (wks_id, area_code, line_id, process_code) values ('WT-IV1', '98', '981', 'N50')");
            // WT-WO9 gets four gears, 545, 550, 555 and 560, each 5 wide from Min to Max.
            Run("mes_main", "insert into NormalGear (WorkOrder, Type, Gear, Min, Max) values ('WT-WO9', 'NormalPowerGear', '545', 545, 550), ('WT-WO9', 'NormalPowerGear', '550', 550, 555), ('WT-WO9', 'NormalPowerGear', '555', 555, 560), ('WT-WO9', 'NormalPowerGear', '560', 560, 565)");
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder) values ('WT-W1', 'WT-WO9'), ('WT-W2', 'WT-WO9'), ('WT-W3', 'WT-WO9'), ('WT-W4', 'WT-WO9')");
            // The test time is five seconds before now, so the tests fall in today's last period.
            // The pmax values 552, 557, 562 and 547 land in gears 550, 555, 560 and 545.
            Run("mes_level2_iface", "insert into iv (serial_nbr, wks_id, pmax, wks_visit_date) values ('WT-W1', 'WT-IV1', 552, @p0), ('WT-W2', 'WT-IV1', 557, @p0), ('WT-W3', 'WT-IV1', 562, @p0), ('WT-W4', 'WT-IV1', 547, @p0)", DateTime.Now.AddSeconds(-5));

            var line = Body(new WorkshopPowerController().IxleVo((object)null))["data"].Single(x => (int)x["lineId"] == 981);

            // The top three gears are given from the highest down.
            Assert.Equal(new[] { 560, 555, 550 }, line["top3power"].ToObject<int[]>());
            // In the last period, today's yield is all 4 tests. 3 of them lie in the top three
            // gears; WT-W4 at 547 is in 545.
            Assert.Equal((4, 3), ((int)line["periods"].Last()["TodayYield"], (int)line["periods"].Last()["TodayTop3Yield"]));
        }

        [Fact]
        public void EquipmentAlarmsOfTheLaminatorsComeWithTheirNames()
        {
            Run("GalvevexLaminator", "delete from EquipmentAlarm where EquipmentCode = 'WT-LM1'");
            Run("GalvevexLaminator", "delete from AlarmCode where Code = 'WT-A1'");
            Run("mes_main", "delete from config_workstation where wks_id = 'WT-LM1'");
            Run("GalvevexLaminator", "insert into AlarmCode (Code, Name) values ('WT-A1', '真空不足')");
            // WT-LM1 gets two alarms with the same code. One is handled and falls inside the
            // queried range; the other is unhandled and falls after it.
            Run("GalvevexLaminator", "insert into EquipmentAlarm (EquipmentCode, AlarmCode, AlarmTime, IsHandled) values ('WT-LM1', 'WT-A1', '2031-06-02 10:00', 1), ('WT-LM1', 'WT-A1', '2031-06-05 10:00', 0)");
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc, process_code) values ('WT-LM1', '层压机1', 'N30')");

            // The rows come from data.switch0. Station N30 matches WT-LM1's process code.
            var rows = Body(new EquipmentNewController().Equip(new EuipmentModel { Station = "N30", TestTimeBegin = "2031-06-01", TestTimeEnd = "2031-06-03" }))["data"]["switch0"];

            var row = Assert.Single(rows);
            // The station id is given with its wks_desc and the alarm's name from AlarmCode. pns
            // "1" matches the handled flag of the single alarm in range.
            Assert.Equal(("WT-LM1", "层压机1", "真空不足", "1"), ((string)row["pno"], (string)row["pnn"], (string)row["pnm"], (string)row["pns"]));
        }

        [Fact]
        public void DayPackCompletionComparesThePackedModulesWithThePlan()
        {
            AddWorkOrder();

            var row = Assert.Single(Body(new DayPackCompleteNewController().Repair(new DayPackCompleteNewModel { WorkOrder = new List<string> { "WT-WO1" } }))["data"]["Data"]);

            // The plan is 3 and 2 modules are packed, and 2 / 3 gives "66.67". Every figure is
            // returned as a string.
            Assert.Equal(("WT-WO1", "3", "2", "66.67"), ((string)row["workorder"], (string)row["number"], (string)row["pack"], (string)row["prop"]));
        }

        [Fact]
        public void ReportDownloadsThatFailAnswerWithAnErrorStatus()
        {
            // Every download is called with a null model. Each is expected to return a 500
            // response; an exception escaping any of them fails the test.
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new DayPackCompleteNewController().DownloadBatchReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new UnPackComponentNewController().DownloadBatchReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new PackDelHistoryNewController().DownloadPackOutReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new PackCapacityNewController().PackCapacityNewReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new WorkLotNewController().WorkLotNewReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new WOFinsihStatusNewController().GetShowDownload(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new ProductionStayController().DownloadBatchReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new PackQuestionController().DownloadPQReportGetExcel(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new ShiftProductionnewController().ShiftProductionnewGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new ShiftProductionnewController().ShiftProductionnewdetailGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new SuppliesConsumedNewController().DownloadBatchReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new Warehouse.WebApi.NewFrame.WareHouse.DogownEntryNewController().QualityStatisticsNewExcel(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new Warehouse.WebApi.NewFrame.WareHouse.LessContainerReportController().DownloadPackOutReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new StepperComponentsNewController().DownloadStepperComponentsReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new RepairNewController().MaterialTraceabilityNewZXExcel(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new SecurityCodeNewController().DownloadSecurityCodeNew(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new PictureuploadRecordController().DownloadFinalPowerTestReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new EquipmentNewController().DownloadBatchReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new OperatorQualitController().DownloadOperatorQualitGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new PressureResistantNew2Controller().QualityStatisticsNewExcel(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new PeriodCapacityAnalysisController().DownloadPackOutReportGet(null).StatusCode);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, new Warehouse.WebApi.QCReport.VelriBexNewController().DownloadFinalPowerTestReportGet(null).StatusCode);
        }

        [Fact]
        public void FinalizeListRatesAWorkOrderWithoutModulesAtZero()
        {
            Run("mes_main", "delete from wo_mfg where workorder = 'WT-WO0'");
            // WT-WO0 has a plan but no modules at all.
            Run("mes_main", "insert into wo_mfg (workorder, sale_order, plan_qty, create_date, area_code) values ('WT-WO0', 'WT-SO', 3, '2031-05-01', 'WT1')");

            var row = Assert.Single(Body(new BatchRateNewController().ShowData(new BatchRateModel { WorkOrder = "WT-WO0" }))["data"]["list"]);
            // With no modules, the total is "0" and rkbf is "0%".
            Assert.Equal(("0", "0%"), ((string)row["totalNumber"], (string)row["rkbf"]));
        }

        [Fact]
        public void PcConfigIsKeptWhenTheNewListIsEmptyOrARowFails()
        {
            // mes_report has no schema script in the constructor, so the table is created here
            // when it is missing.
            Run("mes_report", "create table if not exists pc_config (id int auto_increment primary key, _key varchar(191), WorkShop varchar(191), Line varchar(191), Working varchar(191), value int)");
            Run("mes_report", "delete from pc_config where WorkShop = 'WT1'");
            // A single saved value of 100 exists for WT1, line L1, 白班.
            Run("mes_report", "insert into pc_config (WorkShop, Line, Working, value) values ('WT1', 'L1', '白班', 100)");

            // An empty list answers state 0.
            Assert.Equal(0, (int)Body(new WorkshopSiteCapacityNewController().SavePcConfiguration("[]"))["state"]);
            // Field d holds 'abc' where the column takes an int. The answer is not checked; only
            // the stored row is.
            new WorkshopSiteCapacityNewController().SavePcConfiguration("[{\"a\":\"WT1\",\"b\":\"L1\",\"c\":\"白班\",\"d\":\"abc\"}]");
            // The value 100 is still stored after both calls.
            using (var db = OneProgram.GetSource("mes_report")) Assert.Equal("100", db.Cell("select value from pc_config where WorkShop = 'WT1'"));
        }

        [Fact]
        public void YieldConfigIsKeptWhenTheNewListIsMalformed()
        {
            // The whole config_yield table is emptied, not only the test's line.
            Run("mes_main", "delete from config_yield");
            Run("mes_main", "insert into config_yield (LineName, LineValue) values ('WT12', '98')");

            // The posted JSON lacks its closing brace. The answer's data is "error", and the
            // stored 98 stays unchanged.
            Assert.Equal("error", (string)Body(new YieldIndexController().SaveConfig("{\"WT12\":\"97\""))["data"]);
            using (var db = OneProgram.GetSource("mes_main")) Assert.Equal("98", db.Cell("select LineValue from config_yield where LineName = 'WT12'"));
        }

        [Fact]
        public void UpshiftRateSharesTheTestedModulesByPowerGrade()
        {
            AddWorkOrder();
            // WT-S2 moves to grade 545, and WT-S3 gets an IV test. The three tested modules then
            // hold grades 550, 545 and null.
            Run("mes_main", "update assembly_status set power_grade = '545' where serial_nbr = 'WT-S2'");
            Run("mes_level2_iface", "insert into iv (serial_nbr, pmax) values ('WT-S3', 548.1)");

            var rows = Body(new UpshiftRateNewController().UpshiftRate(new UpshiftRateModel { WorkOrder = new List<string> { "WT-WO1" } }))["data"]["data"];

            // Each grade holds 1 of 3 modules, which is "33.33". WT-S3's null grade shows as an
            // empty name and comes first.
            Assert.Equal(new[] { ("", "1", "33.33"), ("545", "1", "33.33"), ("550", "1", "33.33") }, rows.Select(x => ((string)x["name"], (string)x["num"], (string)x["grade"])).ToArray());
        }

        [Fact]
        public void QcConfigIsSetOnceAndReadBack()
        {
            // After this there is exactly one tqcisenable row, and it is set to 'N'.
            Run("wh", "delete from tqcisenable");
            Run("wh", "insert into tqcisenable (id, isenable) values (1, 'N')");

            Assert.Equal("success", (string)Body(new QCConfigController().SetConfig(JObject.Parse("{ setValue: 'Y' }")))["result"]);
            // Setting the value it already holds answers "fail".
            Assert.Equal("fail", (string)Body(new QCConfigController().SetConfig(JObject.Parse("{ setValue: 'Y' }")))["result"]);
            // QueryConfig reads back the 'Y' set by the first call.
            Assert.Equal("Y", (string)Body(new QCConfigController().QueryConfig())["isenable"]);
        }

        [Fact]
        public void HipotDataComesFromBothTestersOfTheWorkOrder()
        {
            AddWorkOrder();
            Run("mes_level2_iface", "delete from PVM_Data where barcode like 'WT-S%'");
            Run("mes_level2_iface", "delete from YD9860_Data where barcode like 'WT-S%'");
            // WT-S1 is tested on the PVM tester.
            Run("mes_level2_iface", "insert into PVM_Data (id, barcode, result1, finish) values (980101, 'WT-S1', 'PASS', '2031-05-01 13:00')");
            // WT-S2 is tested on the YD9860. WT-S9 is tested too but is not in WT-WO1.
            Run("mes_level2_iface", "insert into YD9860_Data (id, barcode, result1, create_time) values (980101, 'WT-S2', 'FAIL', '2031-05-01 13:05'), (980102, 'WT-S9', 'PASS', '2031-05-01 13:06')");

            var rows = Body(new PressureResistantNew2Controller().QualityZRNew(new PressureModelnew { SerialNum = "", workorder = "WT-WO1", TestTimeBegin = "2031-05-01", TestTimeEnd = "2031-05-02" }));

            // Both testers' rows of WT-WO1 are expected, PVM first then YD9860. WT-S9 is left out.
            Assert.Equal(new[] { ("WT-S1", "PASS"), ("WT-S2", "FAIL") }, rows.Select(x => ((string)x["barcode"], (string)x["result1"])).ToArray());
        }

        [Fact]
        public void HipotDataWithABeginDateAndNoEndKeepsTheTestsSince()
        {
            Run("mes_level2_iface", "delete from PVM_Data where barcode like 'WT-S%'");
            // Only the PVM row is put in; its finish time is after the begin date used below.
            Run("mes_level2_iface", "insert into PVM_Data (id, barcode, result1, finish) values (980301, 'WT-S1', 'PASS', '2031-05-01 13:00')");

            // The serials are passed already quoted for SQL. An empty end date with a begin date
            // still finds the test.
            Assert.Equal("WT-S1", (string)new PressureResistantnew().QueryDatanew("'WT-S1'", "2031-05-01", "").Single().barcode);
        }

        [Fact]
        public void MaterialBatchesCountTheModulesOfEachLot()
        {
            AddWorkOrder();
            Run("mes_main", "delete from trace_componnet_lot where serial_nbr like 'WT-S%'");
            // WT-S1 and WT-S2 share CELL lot L-1, and WT-S3 has CELL lot L-2. WT-S1 also has GLASS
            // lot L-9.
            Run("mes_main", "insert into trace_componnet_lot (serial_nbr, part_type, part_nbr, lot_nbr) values ('WT-S1', 'CELL', 'C-1', 'L-1'), ('WT-S2', 'CELL', 'C-1', 'L-1'), ('WT-S3', 'CELL', 'C-1', 'L-2'), ('WT-S1', 'GLASS', 'G-1', 'L-9')");

            var rows = Body(new MaterialBatchNumberController().Repair(JObject.Parse("{ workorder: 'WT-WO1' }")));

            // One row is given per part type and lot, with its module count: CELL L-1 2, CELL L-2
            // 1, GLASS L-9 1.
            Assert.Equal(new[] { ("CELL", "L-1", 2), ("CELL", "L-2", 1), ("GLASS", "L-9", 1) }, rows.Select(x => ((string)x["part_type"], (string)x["lot_nbr"], (int)x["qty"])).ToArray());
        }

        [Fact]
        public void ShopFloorAppHoldsAModuleAndShowsItHeld()
        {
            AddWorkOrder();
            // The hold is read back from qc_visit below, so earlier rows of WT-S% are removed
            // first.
            Run("mes_main", "delete from qc_visit where serial_nbr like 'WT-S%'");

            // The hold is posted inside holdInfo with the module and its work order.
            Assert.Equal("success", (string)Body(new ModuleInfoController().holds(JObject.Parse("{ holdInfo: { module: 'WT-S1', workorder: 'WT-WO1' } }")))["data"]);

            var row = Assert.Single(Body(new ModuleInfoController().ModuleInfo(JObject.Parse("{ module: 'WT-S1' }"))));
            // ModuleInfo is expected to show WT-S1 as 扣留 with its work order.
            Assert.Equal(("扣留", "WT-WO1"), ((string)row["descriptions"], (string)row["workorder"]));
            // The hold's create_date falls on the day of the call; the request carried no date.
            using (var db = OneProgram.GetSource("mes_main")) Assert.Equal(DateTime.Today, ((DateTime)db.Query("select create_date from qc_visit where serial_nbr = 'WT-S1'").Value()).Date);

            // A defect entered in the app is in the module's defect record.
            Run("mes_main", "delete from defects where serial_nbr = 'WT-S1'");
            // The defect is posted inside defectInfo. Its position 'A3,B4' keeps its comma.
            Assert.Equal("success", (string)Body(new ModuleInfoController().addBadnesss(JObject.Parse("{ defectInfo: { module: 'WT-S1', wks_id: 'WT-K2', create_time: '2031-05-01 10:00', defect_type_id: '1', position: 'A3,B4', defect_cell_qty: '2', process_code: 'M45' } }")))["data"]);
            var defect = Assert.Single(Body(new ModuleInfoController().DefectRecord(JObject.Parse("{ module: 'WT-S1' }"))));
            // DefectRecord returns the defect with its station, and the position under
            // defect_position.
            Assert.Equal(("WT-K2", "A3,B4"), ((string)defect["wks_id"], (string)defect["defect_position"]));
        }

        [Fact]
        public void StockAndLocationAreAddedOnceWithIdsOfTheirOwn()
        {
            // The stock and the location are removed by name, because their ids are assigned on
            // insert.
            Run("wh", "delete from tstock where name = 'WT-库'");
            Run("wh", "delete from tstoragelocation where locationname = 'WT-A1'");
            var controller = new Warehouse.WebApi.AddLocation.AddLocationController();

            Assert.Equal("success", (string)Body(controller.AddStock(JObject.Parse("{ stand: 'WT-库' }")))["data"]);
            string stock;
            // The new stock's id is read back by name and used in the location request.
            using (var db = OneProgram.GetSource("wh")) stock = db.Cell("select id from tstock where name = 'WT-库'");
            // stand and location are arrays.
            Assert.Equal("success", (string)Body(controller.AddLocation(JObject.Parse("{ stand: ['" + stock + "'], location: ['WT-A1'] }")))["data"]);
            // Adding the same location to the same stock again answers 库位已存在.
            Assert.Equal("库位已存在", (string)Body(controller.AddLocation(JObject.Parse("{ stand: ['" + stock + "'], location: ['WT-A1'] }")))["data"]);

            // The location is stored under the new stock's id.
            using (var db = OneProgram.GetSource("wh")) Assert.NotNull(db.Cell("select id from tstoragelocation where locationname = 'WT-A1' and stockid = " + stock));
        }

        [Fact]
        public void ProgramServesLoginAndRefusesACallWithoutIt()
        {
            AddUser();
            // Login is checked over HTTP, so the program must be running.
            Serve();

            var login = Post("api/Account/Login", "{ \"username\": \"wh-t\", \"password\": \"s3cret\" }");
            // A good login answers code ok and gives the nickname as user.
            Assert.Equal(("ok", "仓库"), ((string)login["code"], (string)login["user"]));

            // Without a token the body carries 401 and fail. Post reads it whatever the HTTP
            // status.
            var anonymous = Post("api/account/grantVueMenus", "{ \"paths\": [\"/wh/new\"] }");
            Assert.Equal(("401", "fail"), ((string)anonymous["code"], (string)anonymous["status"]));
            // With wh-t's own token the same call answers 403; a valid login alone does not grant
            // the call.
            var notAdmin = Post("api/account/grantVueMenus", "{ \"paths\": [\"/wh/new\"] }", (string)login["jwt"]);
            Assert.Equal("403", (string)notAdmin["code"]);
        }

        static void AddUser()
        {
            Run("mes_auth", "delete from df_user where username = 'wh-t'");
            Run("mes_auth", "delete from config_userrole where username = 'wh-t'");
            Run("mes_auth", "delete from ReportRoleMenu where RoleId = 9801");
            Run("mes_auth", "delete from ReportMenu where Id in (9801, 9802)");
            // The stored pwd is computed by UserDal.CalculateHashedPassword from s3cret. Logging
            // in with s3cret succeeds in the tests that use this user.
            Run("mes_auth", "insert into df_user (username, nickname, pwd, IsActive) values ('wh-t', '仓库', @p0, 1)", new UserDal().CalculateHashedPassword("s3cret"));
            Run("mes_auth", "insert into config_userrole (username, role_id) values ('wh-t', 9801)");
            // Role 9801 of wh-t holds both menus.
            Run("mes_auth", "insert into ReportRoleMenu (RoleId, MenuId) values (9801, 9801), (9801, 9802)");
            // Menu 9801 is active with Status 1, and 9802 is inactive with Status 0.
            Run("mes_auth", "insert into ReportMenu (Id, Path, Status) values (9801, '/wh/stock', 1), (9802, '/wh/old', 0)");
        }

        [Fact]
        public void LoginChecksThePasswordAndListsTheMenusOfTheRoles()
        {
            AddUser();

            // The controller is called directly here; the HTTP part comes later.
            var ok = Body(new AccountController().Login(JObject.Parse("{ username: 'wh-t', password: 's3cret' }")));
            Assert.Equal(("ok", "仓库"), ((string)ok["code"], (string)ok["user"]));
            // Only the active menu's path is listed.
            Assert.Equal(new[] { "/wh/stock" }, ok["menuPaths"].ToObject<string[]>());
            // The token parses back to wh-t as its user.
            Assert.Equal("wh-t", Jwt.Parse((string)ok["jwt"]).User);

            var refused = Body(new AccountController().Login(JObject.Parse("{ username: 'wh-t', password: 'wrong' }")));
            Assert.Equal(("401", "fail"), ((string)refused["code"], (string)refused["status"]));
            // A wrong password leaves no jwt in the answer.
            Assert.Null(refused["jwt"]);

            // A blocked menu leaves the menus of the roles until it is unblocked (the forms the board posts, as the admin; none without login).
            Run("mes_auth", "delete from df_user where username = 'mesadmin'");
            // mesadmin is stored with an empty pwd. Its token is made directly by Jwt.Create
            // below, so no password is checked.
            Run("mes_auth", "insert into df_user (username, nickname, pwd, IsActive) values ('mesadmin', '管理员', '', 1)");
            Serve();
            var admin = Jwt.Create("mesadmin");
            // Blocking a menu without a token answers 401.
            Assert.Equal("401", (string)Post("api/account/addAppMenuBlocked", "{ \"path\": \"/wh/stock\" }")["code"]);
            // With the admin token, the answer's data.paths holds the blocked /wh/stock.
            Assert.Contains("/wh/stock", Post("api/account/addAppMenuBlocked", "{ \"path\": \"/wh/stock\" }", admin)["data"]["paths"].ToObject<string[]>());
            // While /wh/stock is blocked, wh-t's login lists no menus, because its only active
            // menu is gone.
            Assert.Empty(Body(new AccountController().Login(JObject.Parse("{ username: 'wh-t', password: 's3cret' }")))["menuPaths"]);
            Assert.Equal("401", (string)Post("api/account/deleteAppMenuBlocked", "{ \"path\": \"/wh/stock\" }")["code"]);
            // Unblocking with the admin token takes /wh/stock out of the returned paths again.
            Assert.DoesNotContain("/wh/stock", Post("api/account/deleteAppMenuBlocked", "{ \"path\": \"/wh/stock\" }", admin)["data"]["paths"].ToObject<string[]>());
        }

        [Fact]
        public void WorkshopsComeFromTheActiveAreasOfMesMain()
        {
            Run("mes_main", "delete from df_areas where area_code in ('WT1', 'WT2')");
            // WT1 is active and WT2 is inactive.
            Run("mes_main", "insert into df_areas (area_code, descriptions, active_flag) values ('WT1', '测试一车间', 1), ('WT2', '测试二车间', 0)");

            // The rows are dynamic, and area_code is read from each.
            var areas = new Order().QueryWorkshop().Select(x => (string)x.area_code).ToList();

            // Other areas of the store may also be listed, so only these two are checked.
            Assert.Contains("WT1", areas);
            Assert.DoesNotContain("WT2", areas);
        }

        [Fact]
        public void LclReportJoinsTheContainerWithItsPalletsInWh()
        {
            Run("wh", "delete from tcontainer where containerno in ('WT-C1', 'WT-C2')");
            Run("wh", "delete from tcontainerpallet where containerno in ('WT-C1', 'WT-C2')");
            // WT-C1 is still loading with grade 550. WT-C2 is loaded with 545.
            Run("wh", "insert into tcontainer (containerno, state, powergrade, count) values ('WT-C1', '装柜中', '550', 2), ('WT-C2', '已装柜', '545', 1)");
            Run("wh", "insert into tcontainerpallet (containerno, palletno) values ('WT-C1', 'P-01'), ('WT-C1', 'P-02'), ('WT-C2', 'P-03')");

            // Only the last argument, the container, is given.
            var rows = new LCLreportDal().LCL(null, null, null, null, null, "WT-C1");

            // WT-C1's two pallets are returned, sorted here because the order is not checked.
            // WT-C2's P-03 stays out.
            Assert.Equal(new[] { "P-01", "P-02" }, rows.Select(x => (string)x.palletno).OrderBy(x => x).ToArray());
            // Every row carries its container's power grade.
            Assert.All(rows, x => Assert.Equal("550", (string)x.powergrade));

            // Tospellark: a blank work-order box and no pallet field filter nothing.
            Run("mes_main", "delete from pack_pallets where pallet_nbr = 'WT-P9'");
            // WT-P9 has a pack date but no work order.
            Run("mes_main", "insert into pack_pallets (pallet_nbr, pack_date) values ('WT-P9', '2031-06-07 10:00')");
            var free = Body(new Warehouse.WebApi.WarehouseReport.LCLReportController().Tospellark(JObject.Parse("{ \"StartDateTime\": \"2031-06-07\", \"EndDateTime\": \"2031-06-08\", \"workorder\": \"\" }")));
            // The answer must hold WT-P9 alone, so no other pallet in mes_main may be packed in
            // that range.
            Assert.Equal("WT-P9", (string)free.Single()["pallet_nbr"]);
        }

        [Fact]
        public void PalletChangeMovesTheContainerToAFreshPallet()
        {
            Run("wh", "delete from tcontainer where containerno = 'WT-C3'");
            // Links are deleted by container or by either pallet, so neither pallet starts in any
            // container.
            Run("wh", "delete from tcontainerpallet where containerno = 'WT-C3' or palletno in ('WT-PO', 'WT-PN')");
            Run("wh", "delete from tstockinlog where palletno in ('WT-PO', 'WT-PN')");
            Run("mes_main", "delete from pack_pallets where pallet_nbr = 'WT-PN'");
            Run("mes_main", "delete from config_products where product_code = 'WT-P'");
            Run("wh", "insert into tcontainer (containerno, state, powergrade) values ('WT-C3', '装柜中', '550')");
            // WT-PO is the container's pallet, and only it has a stock-in log.
            Run("wh", "insert into tcontainerpallet (id, containerno, palletno) values (9000001, 'WT-C3', 'WT-PO')");
            Run("wh", "insert into tstockinlog (id, palletno, status) values (9000001, 'WT-PO', 1)");
            // WT-PN carries product WT-P and grade 550, the same as the container's power grade.
            // config_products holds WT-P.
            Run("mes_main", "insert into pack_pallets (pallet_nbr, product_code, power_grade) values ('WT-PN', 'WT-P', '550')");
            Run("mes_main", "insert into config_products (product_code) values ('WT-P')");
            // The change is posted over HTTP.
            Serve();

            // WT-PN has no stock-in log yet.
            var answer = Post("api/PalletChange/Change", "{ \"oldlot\": \"WT-PO\", \"newlot\": \"WT-PN\" }");
            // The answer's data is "success" and its message is empty.
            Assert.Equal(("success", ""), ((string)answer["data"], (string)answer["message"]));
            // The container's pallet row now names WT-PN.
            using (var db = OneProgram.GetSource("wh")) Assert.Equal("WT-PN", db.Cell("select palletno from tcontainerpallet where containerno = 'WT-C3'"));
        }

        [Fact]
        public void LclStockInConditionsAreSavedAndReadBack()
        {
            // The saved LCL conditions are removed, so the update starts from none.
            Run("wh", "delete from tclosecondition where kind = 'LCL'");
            Serve();

            // Two keys are selected and posted as SelectKg.
            Assert.Equal("更新成功", (string)Post("api/CloseCondition/UpdateLCLInfoNew", "{ \"SelectKg\": [\"功率\", \"颜色\"] }")["data"]);

            // The search answers every key with a value flag. The keys flagged true are kept, in
            // answer order.
            var keys = Post("api/CloseCondition/SearchConsolidationInfo", "{}")["data"]["keyList"].Where(x => (bool)x["value"]).Select(x => (string)x["key"]);
            // Exactly the two saved keys come back, in the posted order.
            Assert.Equal(new[] { "功率", "颜色" }, keys.ToArray());
        }

        [Fact]
        public void FirstPassYieldHasAColumnForEveryDayOfTheMonth()
        {
            Run("mes_main", "delete from config_workstation where wks_id in ('WT-FE', 'WT-FQ')");
            Run("mes_level2_iface", "delete from el where serial_nbr like 'WT-F%'");
            Run("mes_main", "delete from qc_visit where serial_nbr like 'WT-F%'");
            // Both stations belong to area WF: WT-FE is HEL and WT-FQ is N60.
            Run("mes_main", "insert into config_workstation (wks_id, process_code, area_code) values ('WT-FE', 'HEL', 'WF'), ('WT-FQ', 'N60', 'WF')");
            // WT-F1 (Q1) and WT-F2 (Q2) are read on one early day of the month. WT-F3 (Q1) is read
            // late on the month's last day.
            Run("mes_level2_iface", "insert into el (serial_nbr, wks_id, el_grade, wks_visit_date) values ('WT-F1', 'WT-FE', 'Q1', '2031-03-02 09:00'), ('WT-F2', 'WT-FE', 'Q2', '2031-03-02 10:00'), ('WT-F3', 'WT-FE', 'Q1', '2031-03-31 23:00')");
            // Both QC checks fall on one later day: WT-F1 is Q0 and WT-F2 is Q2.
            Run("mes_main", "insert into qc_visit (serial_nbr, wks_id, exterior_grade, create_date) values ('WT-F1', 'WT-FQ', 'Q0', '2031-03-05 09:00'), ('WT-F2', 'WT-FQ', 'Q2', '2031-03-05 10:00')");

            // Rows: EL tested, EL Q2, QC checked, Q0, Q2, Q3, first-pass %, product %; a column for each day, each week from its Monday and the month.
            var rows = Body(new FirstPassYieldController().FirstPassYield(JObject.Parse("{ workshop: 'WF', time: '2031-03' }")));

            // The month has 31 days, so there are 31 day columns, 4 week columns and 1 month
            // column.
            Assert.Equal(31 + 4 + 1, ((JObject)rows[0]).Count);
            // Row 0 counts EL tests: 2 on the day of WT-F1 and WT-F2, 0 on the next day, 1 on the
            // last day, and 3 for the month.
            Assert.Equal(("2", "0", "1", "3"), ((string)rows[0]["2031/03/02"], (string)rows[0]["2031/03/03"], (string)rows[0]["2031/03/31"], (string)rows[0]["3月"]));
            // On the EL day, first-pass % (row 6) is 50.00, matching one of the two readings being
            // Q2. Both QC checks fall in the first week (row 2). Product % (row 7) is 50.00,
            // matching 1 Q0 of the 2 checked.
            Assert.Equal(("50.00", "2", "50.00"), ((string)rows[6]["2031/03/02"], (string)rows[2]["第一周"], (string)rows[7]["2031/03/05"]));
        }

        [Fact]
        public void CtmMonthlyReportReadsTheMonthFromMesReport()
        {
            Run("mes_report", "delete from ctm_monthly where _key like 'wt-%'");
            // wt-1 belongs to one month and wt-2 to the next.
            Run("mes_report", "insert into ctm_monthly (_key, _flag, _year, _month) values ('wt-1', 1, '2031', '3'), ('wt-2', 1, '2031', '4')");

            // A date in mid-month picks that month's rows by _year and _month; wt-2 stays out.
            var rows = new RateDal().GetCTMDetailReportZRByMonth("2031-03-15");

            Assert.Equal(new[] { "wt-1" }, rows.Select(x => (string)((dynamic)x)._key).ToArray());
        }

        [Fact]
        public void ETravellerGathersTheMaterialsLaminationAndHipotOfAModule()
        {
            AddWorkOrder();
            Run("mes_main", "delete from trace_componnet_lot where serial_nbr like 'WT-S%'");
            Run("mes_main", "delete from config_mat_attr where part_nbr in ('WT-C1', 'WT-G1')");
            Run("mes_level2_iface", "delete from laminate where LotNumber like 'WT-S%'");
            Run("mes_level2_iface", "delete from YD9860_Data where barcode like 'WT-S%'");
            Run("mes_main", "insert into trace_componnet_lot (serial_nbr, part_type, part_nbr, lot_nbr) values ('WT-S1', 'CELL', 'WT-C1', 'L-1'), ('WT-S1', 'GLASS', 'WT-G1', 'L-9'), ('WT-S2', 'CELL', 'WT-C1', 'L-2')");
            // Attributes are kept per part number. WT-C1 gets a crystal type and an efficiency,
            // and WT-G1 a glass size.
            Run("mes_main", "insert into config_mat_attr (part_nbr, part_type, attr_code, attr_value) values ('WT-C1', 'CELL', 'crys_type', '单晶'), ('WT-C1', 'CELL', 'cell_eff', '23.5'), ('WT-G1', 'GLASS', 'glass_size', '2278*1134')");
            // laminate rows are keyed by LotNumber, which holds the serial.
            Run("mes_level2_iface", "insert into laminate (LotNumber, Position, TemperatureSettingValue) values ('WT-S1', '2-A', '145')");
            // WT-S1 gets two YD9860 tests: NY1 FAIL and, an hour later, NY2 PASS.
            Run("mes_level2_iface", "insert into YD9860_Data (id, barcode, line_no, result, create_time) values (980201, 'WT-S1', 'NY1', 'FAIL', '2031-05-01 13:00'), (980202, 'WT-S1', 'NY2', 'PASS', '2031-05-01 14:00')");

            // Exactly one row comes back for WT-S1, with Chinese column names.
            var row = Assert.Single(Body(new dianziliuzhuandanController().Dataquery(new DianziModel { SerialNum = "WT-S1" })));

            // The work order, cell lot and glass size come from the fixture, trace_componnet_lot
            // and config_mat_attr.
            Assert.Equal(("WT-WO1", "L-1", "单晶", "23.5", "2278*1134"), ((string)row["工单号"], (string)row["电池片批次"], (string)row["电池种类"], (string)row["电池片效率"], (string)row["玻璃规格"]));
            // The lamination position and temperature come from laminate. The hipot columns carry
            // the later test, NY2 PASS.
            Assert.Equal(("2-A", "145", "NY2", "PASS"), ((string)row["层压机台"], (string)row["层压温度"], (string)row["耐压测试机台名称"], (string)row["耐压测试结果"]));
            // A model with no serial answers code 1001.
            Assert.Equal(1001, (int)Body(new dianziliuzhuandanController().Dataquery(new DianziModel()))["code"]);
        }

        [Fact]
        public void DefectParetoSharesTheDefectsOfEachType()
        {
            Run("mes_main", "delete from defects where serial_nbr like 'WT-D%'");
            Run("mes_main", "delete from config_defect_type where defect_type_id between 9801 and 9803");
            Run("mes_main", "delete from config_workstation where wks_id = 'WT-KD'");
            Run("mes_main", "insert into config_defect_type (defect_type_id, defect_type_desc) values (9801, 'Crack'), (9802, 'BlackCell'), (9803, 'Scratch')");
            Run("mes_main", "insert into config_workstation (wks_id, process_code) values ('WT-KD', 'QC')");
            // Four defects are put at WT-KD in one day: two Crack, one BlackCell and one Scratch.
            Run("mes_main", "insert into defects (serial_nbr, wks_id, defect_type_id, create_date) values ('WT-D1', 'WT-KD', 9801, '2033-02-01 08:00'), ('WT-D2', 'WT-KD', 9801, '2033-02-01 09:00'), ('WT-D3', 'WT-KD', 9802, '2033-02-01 10:00'), ('WT-D4', 'WT-KD', 9803, '2033-02-01 11:00')");

            var station = Body(new StationDefectNewController().QueryDataNew(new One.MesReport.Web.StationDefectModel { BeginTime = "2033-02-01", EndTime = "2033-02-02" }))["data"]["data"];
            // The QC report takes a month alone in BeginTime.
            var qc = Body(new QCDefectNewController().QueryDataNew(new One.MesReport.Web.QCDefectModel { BeginTime = "2033-02" }))["data"]["data"];

            // The total of all defects (4) is set into @allnbr, which gives no rows of its own: Crack 2 is 50%, BlackCell and Scratch 25% each.
            Assert.Equal(("Crack", 50.0, "50.00", 4), ((string)station[0]["defect_type_desc"], (double)station[0]["DefectProb"], (string)station[0]["DefectPlato"], station.Count()));
            // After the three types, row 3 is the 合计 total of 4.
            Assert.Equal(("合计", 4.0), ((string)station[3]["defect_type_desc"], (double)station[3]["number"]));
            // The QC report gives the same shares in exactly three rows, with no total row.
            Assert.Equal(new[] { 50.0, 25.0, 25.0 }, qc.Select(x => (double)x["DefectProb"]));
        }

        [Fact]
        public void WeldSynthesizeRatesTheWeldedModulesWithoutWeldDefectsPerLine()
        {
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'WS-%'");
            Run("mes_main", "delete from config_workstation where wks_id like 'WS-K%'");
            Run("mes_main", "delete from defects where serial_nbr like 'WS-%'");
            // WS-K1 (line WS-L1) and WS-K2 (WS-L2) are M10 stations. WS-K3 is N30 on WS-L1.
            Run("mes_main", "insert into config_workstation (wks_id, process_code, area_code, line_id) values ('WS-K1', 'M10', 'WS', 'WS-L1'), ('WS-K2', 'M10', 'WS', 'WS-L2'), ('WS-K3', 'N30', 'WS', 'WS-L1')");
            // WS-1 to WS-4 are welded at WS-K1 and WS-5 at WS-K2, all inside the range. WS-6 is
            // welded after the end time. WS-1 also passes WS-K3.
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('WS-1', 'WS-K1', '2032-01-01 09:00'), ('WS-2', 'WS-K1', '2032-01-01 09:10'), ('WS-3', 'WS-K1', '2032-01-01 09:20'), ('WS-4', 'WS-K1', '2032-01-01 09:30'), ('WS-1', 'WS-K3', '2032-01-01 10:00'), ('WS-5', 'WS-K2', '2032-01-01 09:40'), ('WS-6', 'WS-K1', '2032-01-02 09:00')");
            // WS-1 gets two M10 defects, and WS-2 an N30 defect.
            Run("mes_main", "insert into defects (serial_nbr, process_code) values ('WS-1', 'M10'), ('WS-1', 'M10'), ('WS-2', 'N30')");
            var controller = new Warehouse.WebApi.NewFrame.dynamicboard.WeldSynthesizeController();

            var data = Body(controller.LineWeldingYield(new One.MesReport.Web.LineWeldingRequestModel { TestTimeBegin = "2032-01-01", TestTimeEnd = "2032-01-02" }))["data"];

            // WS-L1 welded 4 modules in range, and only WS-1 has M10 defects, counted once, so 3 /
            // 4 = 75. WS-2's N30 defect, WS-1's N30 pass and WS-6 do not change it. WS-L2's single
            // module WS-5 gives 100.
            Assert.Equal(new[] { ("WS-L1", 75.0), ("WS-L2", 100.0) }, data.Select(x => ((string)x["name"], (double)x["rate"])).ToArray());
            // A begin time that is not a date answers state 0.
            Assert.Equal(0, (int)Body(controller.LineWeldingYield(new One.MesReport.Web.LineWeldingRequestModel { TestTimeBegin = "x", TestTimeEnd = "2032-01-02" }))["state"]);
        }

        static void AddNightShift()
        {
            Run("mes_main", "delete from df_shift_type where shift_type = 2");
            // Shift 2 runs from 20:00 to 08:00, crossing midnight.
            Run("mes_main", "insert into df_shift_type (shift_type, shift_time, end_time, active_flag) values (2, '20:00', '08:00', 1)");
        }

        [Fact]
        public void FragmentAddDataStoresTheShiftRecord()
        {
            AddNightShift();
            Run("mes_main", "delete from FragmentRecord where AreaCode = 'WT-F'");

            // Only the needed fields are set, and ShiftType 2 is the night shift added above.
            var answer = Body(new ProductionReportNewController().AddFragmentData(new One.MesReport.Web.AddFragmentModel { StatisticsDate = "2031-05-02", AreaCode = "WT-F", LineId = "WT12", ShiftType = 2, LaminatedCapacity = 100, CellCost = 2, MachineLoss = 4 }));

            Assert.Equal(1, (int)answer["state"]);
            // LineId is stored in the ProductionLine column.
            using (var db = OneProgram.GetSource("mes_main")) Assert.Equal("WT12", db.Cell("select ProductionLine from FragmentRecord where AreaCode = 'WT-F'"));
        }

        [Fact]
        public void FragmentJxRateIsTheLossesOverTheInputQuantity()
        {
            AddNightShift();
            Run("mes_main", "delete from FragmentRecord where AreaCode = 'WT-FJ'");

            Body(new ProductionReportNewController().AddFragmentDataJX(new One.MesReport.Web.AddFragmentModel { StatisticsDate = "2031-05-02", AreaCode = "WT-FJ", LineId = "WT12", ShiftType = 2, InputQuantity = 100, MachineLoss = 4, StringLoss = 1 }));

            // FragmentRate is 0.05, which equals (MachineLoss 4 + StringLoss 1) / InputQuantity
            // 100.
            using (var db = OneProgram.GetSource("mes_main")) Assert.Equal(0.05m, decimal.Parse(db.Cell("select FragmentRate from FragmentRecord where AreaCode = 'WT-FJ'")));
        }

        [Fact]
        public void MakingProductOfAllProcessesListsTheIvTestsOfADayWithoutPasses()
        {
            Run("mes_level2_iface", "delete from iv where serial_nbr = 'WT-MP1'");
            // WT-MP1 has an IV test but no station pass.
            Run("mes_level2_iface", "insert into iv (serial_nbr, pmax, wks_visit_date) values ('WT-MP1', 551, '2034-01-01 10:00')");

            // An empty ProcessCode asks for every process.
            var data = Body(new ProductionReportNewController().GetMakingProduct(new MakingProductModel { ProcessCode = "", BeginTime = "2034-01-01", EndTime = "2034-01-02" }))["data"];

            // The IV test alone gives one detail row, named IV.
            Assert.Equal("IV", (string)Assert.Single(data["DetailList"])["ProcessName"]);
        }

        [Fact]
        public void PackQuestionShowsADashForTheFieldsAModuleLacks()
        {
            Run("mes_main", "delete from assembly_status where serial_nbr = 'WT-PQ1'");
            // WT-PQ1 has only a final grade.
            Run("mes_main", "insert into assembly_status (serial_nbr, final_grade) values ('WT-PQ1', 'B')");

            var item = Assert.Single(Body(new PackQuestionController().QueryPQInfoNew(new PQModel { SerialNum = "WT-PQ1" }))["data"]["items"]);

            // The missing remark and create_date show as "-".
            Assert.Equal(("B", "-", "-"), ((string)item["final_grade"], (string)item["remark"], (string)item["create_date"]));
        }

        [Fact]
        public void VelriBexExportPutsEachFieldUnderItsOwnHeader()
        {
            Run("mes_main", "delete from assembly_status where serial_nbr = 'WT-VB1'");
            Run("mes_level2_iface", "delete from iv where serial_nbr = 'WT-VB1'");
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder, pallet_nbr, final_grade) values ('WT-VB1', 'WT-VBW', 'WT-VBP', 'A')");
            // WT-VB1 gets one IV row with every measured column filled.
            Run("mes_level2_iface", "insert into iv (serial_nbr, wks_id, pmax, voc, isc, ff, eff, ipm, vpm, env_temp, sun_ref, surf_temp, rs, rsh, wks_visit_date) values ('WT-VB1', 'IV1', 551, 49, 13, 0.8, 21, 12, 41, 25, 1000, 25, 0.2, 300, '2035-01-01 10:00')");

            // The export's content is read through the same reflection as Body and opened as an
            // .xls (HSSF) workbook.
            var content = new Warehouse.WebApi.QCReport.VelriBexNewController().DownloadFinalPowerTestReportGet(new VelriBexModel { PalletNum = "WT-VBP" }).Content;
            var bytes = (byte[])typeof(HttpContent).GetMethod("ReadBytes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(content, null);
            var row = new NPOI.HSSF.UserModel.HSSFWorkbook(new MemoryStream(bytes)).GetSheetAt(0).GetRow(1);

            // Row 1 is the first row under the headers. The pallet sits in cell 21 and the final
            // grade in cell 22.
            Assert.Equal(("WT-VBP", "A"), (row.GetCell(21).StringCellValue, row.GetCell(22).StringCellValue));
        }

        [Fact]
        public void CtmExportPutsEachFieldUnderItsOwnHeader()
        {
            Run("mes_report", "delete from ctm_count where work_shop = 'WT-CTM'");
            // The numbers are stored as text, with quantity '0' and counts in the 435–440 and
            // 440–445 bands.
            Run("mes_report", "insert into ctm_count (statistics_time, work_shop, cell_power, cell_efficiency, theoretical_power, test_average_power, quantity, _435_440, _440_445) values ('2032-04-05 00:00:00', 'WT-CTM', '5.5', '22.5', '450', '441', '0', '5', '3')");

            // floorNum 435 and ceilNum 445 choose the power bands of the export.
            var content = new Warehouse.WebApi.NewReport.RateController().DownloadCTMReport(new Warehouse.Models.ReportModel.CTMRequest { workshop = "WT-CTM", time = new DateTime(2032, 4, 1), floorNum = 435, ceilNum = 445 }).Content;
            var bytes = (byte[])typeof(HttpContent).GetMethod("ReadBytes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(content, null);
            var sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(new MemoryStream(bytes)).GetSheetAt(0);

            // The first data row holds the five stored values, then 98.00% (441 / 450), two empty
            // cells, and the band counts 5 and 3. A missing cell reads as an empty string.
            Assert.Equal(new[] { "5.5", "22.5", "450", "441", "0", "98.00%", "", "", "5", "3" }, Enumerable.Range(0, 10).Select(i => sheet.GetRow(1).GetCell(i)?.StringCellValue ?? ""));
            // Columns 8 and 9 head the two 5-wide bands between floorNum and ceilNum.
            Assert.Equal(new[] { "435-440", "440-445" }, new[] { 8, 9 }.Select(i => sheet.GetRow(0).GetCell(i).StringCellValue));
        }

        [Fact]
        public void FinalPowerTestExportPutsEachFieldUnderItsOwnHeader()
        {
            // The 36 fields are listed in the order the export's columns are expected to follow.
            var fields = new[] { "ContainerNum", "PalletNum", "PackRank", "WorkOrder", "OrderNum", "SerialNum", "TestTime", "TestMachineNum", "PowerGrade", "CurrentGrade", "AppearanceGrade", "ElGrade", "FinalGrade", "Pmax", "ISC", "VOC", "IPM", "VPM", "FF", "RS", "RSH", "EFF", "Envtmp", "Tmod",
                "BatteryChipManufacturers", "SingleChipPower", "BatteryChipColor", "BatteryChipGrade", "BatteryChipType", "BatteryChipEfficiencyFile", "PalletStatus", "BatteryChipCount", "RatedPower", "ROI", "CrystalType", "BatteryChipSize" };
            // Each field holds 'v' followed by its name, except TestTime, a separate Time and a
            // numeric Pmax.
            var record = new JObject(fields.Select(x => new JProperty(x, "v" + x))) { ["TestTime"] = "2035-01-01", ["Time"] = "10:00:00", ["Pmax"] = 551.2 };
            // The JObject is bound to the model as one DownloadDataList entry.
            var model = new JObject { ["DownloadDataList"] = new JArray(record) }.ToObject<DownloadFinalPowerTestReportModel>();

            // ExcelDownload is called directly, and its result is run as Body does.
            var content = new Warehouse.WebApi.Tools.ExcelDownload().DownloadFinalPowerTestReport(model).ExecuteAsync(CancellationToken.None).Result.Content;
            var bytes = (byte[])typeof(HttpContent).GetMethod("ReadBytes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(content, null);
            var row = new NPOI.HSSF.UserModel.HSSFWorkbook(new MemoryStream(bytes)).GetSheetAt(0).GetRow(1);

            // TestTime and Time are expected joined by a space, and Pmax as the text 551.2.
            var expected = fields.Select(x => x == "TestTime" ? "2035-01-01 10:00:00" : x == "Pmax" ? "551.2" : "v" + x);
            Assert.Equal(expected, Enumerable.Range(0, 36).Select(i => row.GetCell(i)?.StringCellValue ?? ""));
        }

        [Fact]
        public void IvTestSummaryGivesTheShareOfTheGearOfALastGroup()
        {
            Run("mes_main", "delete from NormalGear where WorkOrder = 'WT-GSW'");
            Run("mes_main", "delete from assembly_status where serial_nbr = 'WT-GS1'");
            Run("mes_level2_iface", "delete from iv where serial_nbr = 'WT-GS1'");
            // WT-GSW gets a single gear, 550, from 550 to 555.
            Run("mes_main", "insert into NormalGear (WorkOrder, Type, Gear, Min, Max) values ('WT-GSW', 'NormalPowerGear', '550', 550, 555)");
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder) values ('WT-GS1', 'WT-GSW')");
            Run("mes_level2_iface", "insert into iv (serial_nbr, wks_id, pmax, wks_visit_date) values ('WT-GS1', 'WT-SUM', 551, '2036-01-01 10:00')");

            // Only wks_id is set, and exactly one row comes back.
            var row = Assert.Single(Body(new Warehouse.WebApi.Warehouse.StockOutController().GetIvTestSummary(new IvTestSummaryModel { wks_id = "WT-SUM" })));

            // The one module falls in gear 550, so 550占比 is "1/1", the gear's count over the row's
            // total.
            Assert.Equal("1/1", (string)row["550占比"]);
        }

        [Fact]
        public void CsvToXlsxKeepsTheTextAroundADoubledQuote()
        {
            // The CSV conversion is only reached over HTTP.
            Serve();
            using (var client = new System.Net.Http.HttpClient())
            {
                // The body is CSV text whose first field is quoted and holds doubled quotes. The
                // reply is read as raw bytes of an .xlsx.
                var bytes = client.PostAsync("http://127.0.0.1:" + Port + "/api/utility/GenXlsxByCsv", new System.Net.Http.StringContent("\"say \"\"hi\"\" now\",x")).Result.Content.ReadAsByteArrayAsync().Result;
                // The first cell keeps the text before, between and after the quotes, with each
                // doubled quote turned into one.
                Assert.Equal("say \"hi\" now", new NPOI.XSSF.UserModel.XSSFWorkbook(new MemoryStream(bytes)).GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
            }
        }

        [Fact]
        public void YieldIndexNightShiftCountsTheVisitsBeforeAndAfterMidnight()
        {
            AddNightShift();
            Run("mes_main", "delete from config_workstation where wks_id = 'WT-Y1'");
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'WT-Y%'");
            Run("mes_main", "insert into config_workstation (wks_id, line_id, process_code) values ('WT-Y1', 'WT12', 'M10')");
            // One visit is at 21:00 and one at 03:00, both on the same calendar date.
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('WT-Y1', 'WT-Y1', '2031-05-02 21:00'), ('WT-Y2', 'WT-Y1', '2031-05-02 03:00')");

            // ordinary yields the SQL text for line WT12, that date, shift 2 and M10, which
            // GetYieldConfig then runs.
            var sql = new YieldIndexController().ordinary("WT12", "2031-05-02", "2", "M10");

            // Both visits are counted for that date's night shift.
            Assert.Equal(2, Convert.ToInt32(new Warehouse.DAL.YieldIndex.YieldIndex().GetYieldConfig(sql)[0].total));
        }

        [Fact]
        public void StationLotInfoFiltersThePackingStationByShift()
        {
            AddWorkOrder();
            Run("mes_main", "delete from df_shift_type where shift_type in (1, 2)");
            // Shift codes 1 and 2 are described as 白班 and 夜班, the names Banci takes below.
            Run("mes_main", "insert into df_shift_type (shift_type, descriptions) values (1, '白班'), (2, '夜班')");
            Run("mes_main", "update config_workstation set area_code = 'WT-KA' where wks_id = 'WT-K1'");
            // WT-P1 is packed at WT-K1, now in workshop WT-KA, on shift 1.
            Run("mes_main", "update pack_pallets set wks_id = 'WT-K1', shift_type = '1' where pallet_nbr = 'WT-P1'");

            // Station P100 is queried with no date limits.
            var rows = Body(new EveryStationLotInfoController().Station_capacity(JObject.Parse("{ Station: 'P100', WorkShop: 'WT-KA', Banci: '白班', StartDTFlg: 'N', EndDTFlg: 'N' }")));
            var none = Body(new EveryStationLotInfoController().Station_capacity(JObject.Parse("{ Station: 'P100', WorkShop: 'WT-KA', Banci: '夜班', StartDTFlg: 'N', EndDTFlg: 'N' }")));

            // The 白班 answer lists WT-S1 and WT-S2, plus one row with an empty 序列号.
            Assert.Equal(new[] { "", "WT-S1", "WT-S2" }, rows.Select(x => (string)x["序列号"]).OrderBy(x => x).ToArray());
            // The 夜班 answer is a single row whose EX is "+".
            Assert.Equal("+", (string)Assert.Single(none)["EX"]);
        }

        [Fact]
        public void TwoHourCapacityCountsTheVisitsOfTheLastTwoHoursOfTheDay()
        {
            Run("mes_main", "delete from config_workstation where wks_id = 'WT-H1'");
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'WT-H%'");
            Run("mes_main", "insert into config_workstation (wks_id, process_code, area_code) values ('WT-H1', 'M10', 'WT-H')");
            // The visits are at 22:10 and 23:50 on the current day, so the test does not depend on
            // a fixed date.
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('WT-H1', 'WT-H1', concat(curdate(), ' 22:10')), ('WT-H2', 'WT-H1', concat(curdate(), ' 23:50'))");

            // Only the slots with a welding count above zero are kept.
            var rows = new Order().TwohoursHJYLOld("WT-H").Cast<dynamic>().Where(x => Convert.ToInt32(x.焊接) > 0);

            // The slots come back as "23" and "00", matching each visit's hour plus one, with 24
            // shown as 00.
            Assert.Equal(new[] { "00", "23" }, rows.Select(x => (string)x.times).OrderBy(x => x).ToArray());
        }

        [Fact]
        public void OpenWorkOrdersAreThoseOfTheWorkshopAsked()
        {
            AddWorkOrder();
            // WT-WO1 is marked open with wo_status 'O'.
            Run("mes_main", "update wo_mfg set wo_status = 'O' where workorder = 'WT-WO1'");

            // Exactly one open work order is expected in area WT1. WT-WO0, also in WT1, has no
            // status set.
            Assert.Equal("WT-WO1", (string)Assert.Single(new Order().QueryOrderInfoByArea("WT1").Cast<dynamic>()).workorder);
        }

        [Fact]
        public void ComplaintAssemblyGivesOneRowAModuleWithTheLotsOfItsMaterials()
        {
            AddWorkOrder();
            Run("mes_main", "delete from trace_componnet_lot where serial_nbr like 'WT-S%'");
            Run("mes_main", "insert into trace_componnet_lot (serial_nbr, part_type, part_nbr, lot_nbr) values ('WT-S1', 'EVA', 'E-1', 'EL-1'), ('WT-S1', 'GLASS', 'G-1', 'GL-1')");

            dynamic row = Assert.Single(new ComplaintAssemblyDal().ComplaintAssembly("WT-S1"));

            // The row carries WT-S1's EVA lot under evaLot and its GLASS lot under galssLot.
            Assert.Equal(("EL-1", "GL-1"), ((string)row.evaLot, (string)row.galssLot));
        }

        [Fact]
        public void OnceFormingRateFailsAWeldedModuleWithAReworkDefectBesideAnother()
        {
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'WT-O%'");
            Run("mes_main", "delete from defects where serial_nbr like 'WT-O%'");
            Run("mes_main", "delete from wo_mfg where workorder = 'WT-OWO'");
            Run("mes_main", "delete from config_workstation where wks_id = 'WT-O1'");
            Run("mes_main", "delete from config_defect_type where defect_type_id in (9701, 9702)");
            Run("mes_main", "delete from config_defect_group where defect_group_id in (9701, 9702)");
            // WT-OWO is put in area 97, the area asked for below.
            Run("mes_main", "insert into wo_mfg (workorder, area_code) values ('WT-OWO', '97')");
            Run("mes_main", "insert into config_workstation (wks_id, process_code) values ('WT-O1', 'M10')");
            // WT-O1 and WT-O2 each make one M10 visit under schedule WT-OWO.
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, schedule_nbr, wks_id, wks_visit_date) values ('WT-O1', 'WT-OWO', 'WT-O1', '2031-07-01 09:00'), ('WT-O2', 'WT-OWO', 'WT-O1', '2031-07-01 10:00')");
            Run("mes_main", "insert into config_defect_group (defect_group_id, defect_group_desc) values (9701, '叠层返修'), (9702, '外观')");
            Run("mes_main", "insert into config_defect_type (defect_type_id, defect_group_id) values (9701, 9701), (9702, 9702)");
            // WT-O1 gets one defect of group 叠层返修 and one of group 外观. WT-O2 gets none.
            Run("mes_main", "insert into defects (serial_nbr, defect_type_id) values ('WT-O1', 9701), ('WT-O1', 9702)");

            // Of the two welded modules only WT-O2 passes, which gives 50.
            Assert.Equal(50.0, Convert.ToDouble(new Warehouse.DAL.HomeBoard.HomeBoardDal().GetOnceRate("2031-07-01", 97).result));
        }

        [Fact]
        public void StationInWorkListsEveryWorkOrderOfTheWorkshopThatDay()
        {
            Run("mes_main", "delete from wo_mfg where workorder like 'WT-SI%'");
            Run("mes_main", "delete from assembly_status where serial_nbr like 'WT-SI%'");
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'WT-SI%'");
            Run("mes_main", "delete from config_workstation where wks_id = 'WT-SIK'");
            // Work orders WT-SI1 and WT-SI3 belong to workshop 92, and WT-SI2 to 93.
            Run("mes_main", "insert into wo_mfg (workorder, area_code) values ('WT-SI1', '92'), ('WT-SI2', '93'), ('WT-SI3', '92')");
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder) values ('WT-SI1', 'WT-SI1'), ('WT-SI2', 'WT-SI2'), ('WT-SI3', 'WT-SI3')");
            // All three modules pass WT-SIK, a station of workshop 92.
            Run("mes_main", "insert into config_workstation (wks_id, area_code) values ('WT-SIK', '92')");
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('WT-SI1', 'WT-SIK', '2031-09-14 09:00'), ('WT-SI2', 'WT-SIK', '2031-09-14 09:10'), ('WT-SI3', 'WT-SIK', '2031-09-14 09:20')");

            // Both work orders of workshop 92 visited that day, none of workshop 93.
            Assert.Equal(new[] { "WT-SI1", "WT-SI3" }, new Warehouse.DAL.HomeBoard.HomeBoardDal().StationInWork(92, "2031-09-14").Select(x => (string)x.workorder));
        }

        [Fact]
        public void PeriodCapacityRunningTotalsKeepToTheirWorkshop()
        {
            Run("mes_main", "delete from rule_setcapacity");
            // Every rule_setcapacity row is replaced: the target is 100, with 10 each for 焊接 and
            // 其他.
            Run("mes_main", "insert into rule_setcapacity (type, value) values ('目标产能', 100), ('焊接', 10), ('其他', 10)");
            Run("mes_main", "delete from config_workstation where wks_id like 'WT-Q%'");
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'WT-Q%'");
            Run("mes_main", "insert into config_workstation (wks_id, process_code, area_code) values ('WT-Q1', 'M10', 'WT-QA'), ('WT-Q2', 'M10', 'WT-QB')");
            // WT-QA, through WT-Q1, gets two visits in the first slot and one in the third. WT-QB,
            // through WT-Q2, gets one in the first slot.
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('WT-Q1', 'WT-Q1', '2031-03-13 07:00'), ('WT-Q2', 'WT-Q1', '2031-03-13 07:10'), ('WT-Q3', 'WT-Q1', '2031-03-13 09:10'), ('WT-Q4', 'WT-Q2', '2031-03-13 07:20')");
            var dal = new Warehouse.DAL.PeriodCapacityAnalysisDal.PeriodCapacityAnalysisDal();
            // This reads 剩余产量 of the slot named by times, for M10 over the day's range. Single
            // fails if that slot is missing or appears twice.
            Func<string, string, double> remaining = (workshop, times) => Convert.ToDouble(dal.QueryInfoLineYL(workshop, null, "M10", "2031-03-13 06:30", "2031-03-13 19:30").Single(x => x.times == times).剩余产量);

            // All workshops: WT-QA's 3rd module leaves 97 of its own 100; a slot without scans still carries WT-QA's 98.
            Assert.Equal((97.0, 98.0), (remaining("", "8:30~9:30"), remaining("WT-QA", "7:30~8:30")));
        }

        [Fact]
        public void YieldPer2HAnswersTheRangesAsTheyMakeTheirJson()
        {
            // The first range of the answer is taken.
            var range = Body(new YieldPer2H().Query("WT1", "WT12", "M10"))["data"]["ranges"][0];

            // The property order of the JSON is checked, not just the names.
            Assert.Equal(new[] { "begin", "end", "sites" }, ((JObject)range).Properties().Select(x => x.Name));
            Assert.Equal(new[] { "code", "process", "trace" }, ((JObject)range["sites"][0]).Properties().Select(x => x.Name));
        }

        [Fact]
        public void TestDataWithABeginDateAndNoEndKeepsTheModulesTestedSince()
        {
            AddWorkOrder();
            var t = new Warehouse.DAL.TestDataDetail.TestDataDetail();

            // Three test-data queries run with a begin date and an empty end. Each finds the 2
            // IV-tested modules of WT-WO1; WT-S3 has no IV test.
            Assert.Equal(new[] { 2, 2, 2 }, new[] { t.QueryDataDH(null, "WT-WO1", "2031-05-01", "", null, null, null, null, null, null).Count,
                t.QueryDataLXYL(null, "WT-WO1", "2031-05-01", "", null, null, null, null, null, null).Count, t.QueryDataNXYL(null, "WT-WO1", "2031-05-01", "", null, null, null, null, null, null).Count });
        }

        [Fact]
        public void PackOutputGivesEachModuleTheCellEfficiencyOfItsOwnLot()
        {
            AddWorkOrder();
            Run("mes_main", "delete from trace_componnet_lot where serial_nbr like 'WT-S%'");
            Run("mes_main", "delete from config_mat_cell_attr where lot_nbr like 'WT-CL%'");
            // WT-S1 gets cell lot WT-CL1 and WT-S2 gets WT-CL2, both of part C-1.
            Run("mes_main", "insert into trace_componnet_lot (aiid, serial_nbr, part_type, part_nbr, lot_nbr, wks_visit_date) values (980201, 'WT-S1', 'CELL', 'C-1', 'WT-CL1', '2031-05-01 07:00'), (980202, 'WT-S2', 'CELL', 'C-1', 'WT-CL2', '2031-05-01 07:10')");
            // Cell efficiency is kept per lot: 23.1 for WT-CL1 and 23.5 for WT-CL2.
            Run("mes_main", "insert into config_mat_cell_attr (part_nbr, lot_nbr, attr_code, attr_value) values ('C-1', 'WT-CL1', 'cell_eff', '23.1'), ('C-1', 'WT-CL2', 'cell_eff', '23.5')");

            // Only the pallet is given, with an empty work-order list.
            var rows = new Warehouse.DAL.WOFinsihStatus.WOFinsihStatus().GetPackOutput(null, null, new List<string>(), "", null, null, null, "WT-P1", null);

            // Each module carries its own lot's efficiency, though both share part C-1.
            Assert.Equal(new[] { ("WT-S1", "23.1"), ("WT-S2", "23.5") }, rows.Select(x => ((string)x.serial_nbr, (string)x.cell_eff)).OrderBy(x => x.Item1).ToArray());
        }

        [Fact]
        public void OutputOfAllStationsCountsOnlyTheTestsBetweenTheDates()
        {
            AddWorkOrder();
            // Both IV tests are moved to WT-IVB. WT-S1's test, at 11:00, falls before the begin
            // time; WT-S2's, at 11:05, falls inside.
            Run("mes_level2_iface", "update iv set wks_id = 'WT-IVB' where serial_nbr like 'WT-S%'");
            var para = "{ StartDTFlg: 'Y', StartDateTime: '2031-05-01 11:01', EndDTFlg: 'Y', EndDateTime: '2031-05-01 12:00' }";

            // WT-IVB's output is 1, the in-range test only.
            Assert.Equal(1, (int)Body(new YieldByStationAndEqpController().Station_capacity(JObject.Parse(para))).Single(x => (string)x["设备"] == "WT-IVB")["产量"]);
            var lots = Body(new EveryStationLotInfoController().Station_capacity(JObject.Parse(para)));
            // At station IV, lot info keeps WT-S2 only among the WT-S serials.
            Assert.Equal(new[] { "WT-S2" }, lots.Where(x => (string)x["站点"] == "IV" && ((string)x["序列号"]).StartsWith("WT-S")).Select(x => (string)x["序列号"]));
        }

        [Fact]
        public void WorkOrderProcessCountsOnlyModulesOnAPalletAsPacked()
        {
            AddWorkOrder();
            // WT-S3 gets an empty pallet_nbr instead of null.
            Run("mes_main", "update assembly_status set pallet_nbr = '' where serial_nbr = 'WT-S3'");

            var packed = new Warehouse.DAL.WOprocess.WOprocess().QueryInfo(new List<string> { "WT-WO1" }).Single(x => (string)x.process_code == "P100");

            // P100 still counts 2, because the empty pallet number is not taken as packed.
            Assert.Equal(2, Convert.ToInt32(packed.module));
        }

        [Fact]
        public void PendingStorageShowsTheContainerOfTheReturnedPallet()
        {
            Run("wh", "delete from tstoragelocation where id = 9803");
            Run("wh", "delete from treturnstocklog where id = 9803");
            Run("wh", "delete from tcontainerpallet where palletno = 'WT-RP1'");
            Run("wh", "insert into tstoragelocation (id, locationname) values (9803, 'WT-R1')");
            // Pallet WT-RP1 is returned into location WT-R1.
            Run("wh", "insert into treturnstocklog (id, pallet, storagelocationid) values (9803, 'WT-RP1', 9803)");
            Run("wh", "insert into tcontainerpallet (palletno, containerno) values ('WT-RP1', 'WT-C3')");

            // Filtering by the location finds the returned pallet with its container WT-C3.
            Assert.Equal("WT-C3", (string)new LCLreportDal().Tobeputinstorage(null, null, "WT-R1", null, null, null, null).Single().containerno);
        }

        [Fact]
        public void IvTestSummaryGivesEachRowTheSharesOfItsOwnGroup()
        {
            Run("mes_main", "delete from NormalGear where WorkOrder = 'WT-GTW'");
            Run("mes_main", "delete from assembly_status where serial_nbr like 'WT-GT%'");
            Run("mes_main", "delete from config_workstation where wks_id like 'WT-GTK%'");
            Run("mes_level2_iface", "delete from iv where serial_nbr like 'WT-GT%'");
            // WT-GTW gets gears 550 (550–555) and 555 (555–560).
            Run("mes_main", "insert into NormalGear (WorkOrder, Type, Gear, Min, Max) values ('WT-GTW', 'NormalPowerGear', '550', 550, 555), ('WT-GTW', 'NormalPowerGear', '555', 555, 560)");
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder) values ('WT-GT1', 'WT-GTW'), ('WT-GT2', 'WT-GTW'), ('WT-GT3', 'WT-GTW'), ('WT-GT4', 'WT-GTW')");
            // WT-GTK1 is on line WT-GL1 and WT-GTK2 on WT-GL2.
            Run("mes_main", "insert into config_workstation (wks_id, line_id) values ('WT-GTK1', 'WT-GL1'), ('WT-GTK2', 'WT-GL2')");
            Run("mes_level2_iface", "insert into iv (serial_nbr, wks_id, pmax, wks_visit_date) values ('WT-GT1', 'WT-GTK1', 551, '2037-04-01 10:00'), ('WT-GT2', 'WT-GTK1', 556, '2037-04-01 10:00'), ('WT-GT3', 'WT-GTK2', 552, '2037-04-01 10:00'), ('WT-GT4', 'WT-GTK2', 553, '2037-04-01 10:00')");

            var rows = Body(new Warehouse.WebApi.Warehouse.StockOutController().GetIvTestSummary(new IvTestSummaryModel { inboundDate = "2037-04-01", outboundDate = "2037-04-02" }));

            // WT-GL1 has 551 in gear 550 and 556 in 555, so each share is "1/2". WT-GL2 has 552
            // and 553, both in 550, giving "2/2" and no 555 share (null).
            Assert.Equal(new[] { ("WT-GL1", "1/2", "1/2"), ("WT-GL2", "2/2", null) }, rows.Select(x => ((string)x["产线"], (string)x["550占比"], (string)x["555占比"])).ToArray());
        }

        [Fact]
        public void IvTestSummaryGivesNoTheoreticalPowerForModulesWithoutACellEfficiency()
        {
            Run("mes_main", "delete from wo_mfg where workorder = 'WT-GEW'");
            Run("mes_main", "delete from config_products where product_code = 'WT-GEP'");
            Run("mes_main", "delete from assembly_status where serial_nbr = 'WT-GE1'");
            Run("mes_level2_iface", "delete from iv where serial_nbr = 'WT-GE1'");
            Run("mes_main", "insert into wo_mfg (workorder, product_code) values ('WT-GEW', 'WT-GEP')");
            // The product gives a cell count of 144, but no cell efficiency exists for the module.
            Run("mes_main", "insert into config_products (product_code, cell_qty) values ('WT-GEP', 144)");
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder) values ('WT-GE1', 'WT-GEW')");
            Run("mes_level2_iface", "insert into iv (serial_nbr, wks_id, pmax, wks_visit_date) values ('WT-GE1', 'WT-GEK', 551, '2037-05-01 10:00')");

            var row = Assert.Single(Body(new Warehouse.WebApi.Warehouse.StockOutController().GetIvTestSummary(new IvTestSummaryModel { wks_id = "WT-GEK" })));

            // Without a cell efficiency, 理论功率 is "0".
            Assert.Equal("0", (string)row["理论功率"]);
        }

        [Fact]
        public void YieldIndexSearchCountsNoTargetForALineWithoutOne()
        {
            Run("mes_main", "delete from config_yield");
            Run("mes_main", "delete from df_lines where line_id like 'WT-YL%'");
            // Two active lines are added; only WT-YL1 gets a yield target.
            Run("mes_main", "insert into df_lines (line_id, descriptions, active_flag) values ('WT-YL1', 'WT-YL1', 1), ('WT-YL2', 'WT-YL2', 1)");
            Run("mes_main", "insert into config_yield (LineName, LineValue) values ('WT-YL1', '98')");

            // SearchData returns a DataTable for the date and shift 1.
            var table = new YieldIndexController().SearchData("2031-05-02", "1");

            // Column 1 of the second-to-last row is 98, WT-YL1's target. WT-YL2 has none.
            Assert.Equal("98", table.Rows[table.Rows.Count - 2][1].ToString());
        }
    }
}
