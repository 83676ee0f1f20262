/*
 * Runs report templates end to end: a test seeds rows into one or more database stores, registers
 * a throwaway factory profile whose sources point at those stores, queues a task with a JSON
 * condition, has the Runner execute it and reads cells of the workbook it saves. AddFactory works
 * on the mes_group task table that all these tests share, so it first moves every waiting task
 * aside; Run then dispatches a single task and expects it to be the one just added. Most tests
 * delete their seeded rows by prefix, or clear whole tables, before inserting, so a rerun starts
 * from the same state. Columns are found by their header titles in row 0.
 */
using Apewer.Source;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One;
using One.MesGroup.Poly;
using One.MesGroup.Report;
using One.MesGroup.Report.MES;
using One.Wms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>OneMesGroupReport's report templates, found by OneMesGroup's template scan and run by OneMesGroup's Runner.</summary>
    [Collection("OneProgram")]
    public class TemplateTests
    {
        /// <summary>
        /// xUnit runs this before each test. Asserting on the assembly references a type of the
        /// report assembly, which makes the runtime load that assembly before any test scans for
        /// templates.
        /// </summary>
        public TemplateTests()
        {
            // The scan looks at loaded assemblies only.
            Assert.NotNull(typeof(工单加量记录).Assembly);
            OneProgram.Initialize("One/One.json");
            using (var mesGroup = OneProgram.GetSource("mes_group")) OneSources.InitMesGroup(mesGroup);
        }

        [Fact]
        public void EnumerateFindsTheReportTemplates()
        {
            // Only templates from the report assembly are kept. ToDictionary throws on a duplicate
            // key, so two templates in that assembly sharing a name also fail the test.
            var templates = TemplateAttribute.Enumerate().Where(x => x.Type.Assembly == typeof(工单加量记录).Assembly).ToDictionary(x => x.Name, x => x.Type);
            Assert.Equal(typeof(工单加量记录), templates["工单加量记录"]);
            Assert.Equal(typeof(功率测试报表), templates["功率测试报表"]);
            Assert.Contains("拼柜信息查询", templates.Keys);
            Assert.Contains("托盘退库报表", templates.Keys);
        }

        /// <summary>A factory whose MES (SubDB) is the mes_main store, its warehouses (WhDB, RmDB) and its aggregation (PolyDB) the stores given; no other task waits.</summary>
        static string AddFactory(string wms = null, string poly = null)
        {
            // Every task still at status 1 is moved to status 3, so a later DispatchTask(1) can
            // only pick up a task added after this call.
            using (var mesGroup = OneProgram.GetSource("mes_group")) mesGroup.Execute("update _report_task set _status = 3 where _status = 1");
            // The profile is "t005" plus 8 hex digits and is new on each call, so each call
            // registers a separate factory with its own sources.
            var profile = "t005" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var service = new One.MesGroup.Poly.Service();
            // Registers a source for the named store under the profile and returns the Key that
            // AddSource leaves on it. A null store returns null, which leaves that database of the
            // factory unset.
            string Add(string store)
            {
                if (store == null) return null;
                var source = new Source { Profile = profile, Alias = store, Type = 1, Address = "127.0.0.1", Store = store, User = "one", Pass = "one" };
                Assert.Null(service.AddSource(source));
                return source.Key;
            }
            // The same warehouse source key is given to both WhDB and RmDB, so one store holds the
            // tables that either role reads.
            var whDB = Add(wms);
            // SubDB always points at mes_main, while PolyDB is set only when an aggregation store
            // name is given.
            Assert.Null(service.AddFactory(new Factory { Profile = profile, Alias = "T005", SubDB = Add("mes_main"), WhDB = whDB, RmDB = whDB, PolyDB = Add(poly) }));
            return profile;
        }

        /// <summary>Creates the tables of a db/ schema file in the store.</summary>
        internal static void Schema(string store, params string[] tables)
        {
            // The schema script is read from db/<store>.sql beside the test binaries.
            var schema = System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", store + ".sql"));
            using (var db = new SqlClient("127.0.0.1", store, "one", "one"))
            {
                // The script is split at ";\n" and only statements containing "EXISTS `t`" or
                // "ALTER TABLE `t`" for one of the named tables run. The closing backtick keeps a
                // name such as iv from also matching iv_hist. A failing statement fails the test
                // with its SQL as the message.
                foreach (var sql in schema.Split(";\n").Where(x => tables.Any(t => x.Contains("EXISTS `" + t + "`") || x.Contains("ALTER TABLE `" + t + "`")))) Assert.True(db.Execute(sql).Success, sql);
            }
        }

        /// <summary>Runs a task of the template through the Runner: the first sheet of the xlsx it saves.</summary>
        static ISheet Run(string template, string condition)
        {
            using (var report = new One.MesGroup.Report.Service())
            {
                // Every task queued in these tests uses Mode 2 and starts at Status 1.
                var task = new Task { Template = template, Mode = 2, Status = 1, Condition = condition };
                Assert.Null(report.AddTask(task));
                // DispatchTask(1) must hand back exactly one task, and only the one just added is
                // waiting because AddFactory moved the others. Execute returns null when the
                // report is written and a message when the condition is refused, as the tests
                // further down expect.
                Assert.Null(Runner.Instance.Execute(report.DispatchTask(1).Single()));
                // The task is read again with its files, and Single fails the test unless exactly
                // one file name ends in .xlsx; the first sheet of that workbook is returned.
                using (var stream = System.IO.File.OpenRead(report.GetTask(task.Key, true).Files.Single(x => x.Name.EndsWith(".xlsx")).Path)) return new XSSFWorkbook(stream).GetSheetAt(0);
            }
        }

        /// <summary>The text of a cell of the row, in the column of the title.</summary>
        static string Cell(ISheet sheet, int row, string title)
        {
            // Row 0 holds the titles, and Single fails when no title matches or when more than one
            // does. The cell text comes from ICell.ToString, so a numeric cell holding 30 reads as
            // "30".
            var column = Enumerable.Range(0, sheet.GetRow(0).LastCellNum).Single(i => sheet.GetRow(0).GetCell(i).StringCellValue == title);
            return sheet.GetRow(row).GetCell(column).ToString();
        }

        [Fact]
        public void AGradeYieldCountsEachModuleOnceAtFullInspection()
        {
            using (var mesMain = OneProgram.GetSource("mes_main"))
            {
                // The same statement filter as in Schema, run through the program's mes_main
                // source rather than a new client.
                var tables = new[] { "assembly_status", "trace_workstation_visit", "config_workstation" };
                var schema = System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "mes_main.sql"));
                foreach (var sql in schema.Split(";\n").Where(x => tables.Any(t => x.Contains("EXISTS `" + t + "`") || x.Contains("ALTER TABLE `" + t + "`")))) Assert.True(mesMain.Execute(sql).Success, sql);
                // Rows from earlier runs are removed by the T005 prefix, so the counts below cover
                // only what this test inserts.
                mesMain.Execute("delete from trace_workstation_visit where serial_nbr like 'T005-%'");
                mesMain.Execute("delete from assembly_status where serial_nbr like 'T005-%'");
                mesMain.Execute("delete from config_workstation where wks_id = 'T005-N60'");
                // The module visits below go to this station of area T005, which the condition
                // selects with AreaCode.
                Assert.True(mesMain.Execute("insert into config_workstation (wks_id, process_code, area_code) values ('T005-N60', 'N60', 'T005')").Success);
                // Three of the four modules have final grade A, and S4 has B.
                Assert.True(mesMain.Execute("insert into assembly_status (serial_nbr, final_grade) values ('T005-S1', 'A'), ('T005-S2', 'A'), ('T005-S3', 'A'), ('T005-S4', 'B')").Success);
                // S1 passes full inspection twice: it counts once.
                var now = new Dictionary<string, object> { { "@p0", DateTime.Now } };
                Assert.True(mesMain.Execute("insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('T005-S1', 'T005-N60', @p0), ('T005-S1', 'T005-N60', @p0), ('T005-S2', 'T005-N60', @p0), ('T005-S3', 'T005-N60', @p0), ('T005-S4', 'T005-N60', @p0)", now).Success);
            }
            var profile = AddFactory();
            using (var report = new One.MesGroup.Report.Service())
            {
                // The season is the current month's quarter by integer division: in month 5, (5 +
                // 2) / 3 = 2, and in month 12, 14 / 3 = 4.
                var condition = "{\"Profile\":\"" + profile + "\",\"season\":\"" + (DateTime.Now.Month + 2) / 3 + "\",\"AreaCode\":\"T005\"}";
                var task = new Task { Template = "A级良率报表", Mode = 2, Status = 1, Condition = condition };
                Assert.Null(report.AddTask(task));
                Assert.Null(Runner.Instance.Execute(report.DispatchTask(1).Single()));
                using (var stream = System.IO.File.OpenRead(report.GetTask(task.Key, true).Files.Single().Path))
                {
                    var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                    // Columns: 生产基地, 时段, 开始时间, 结束时间, 组件数, 合格数, 良率(%); the month of now is the only month with modules.
                    var month = Enumerable.Range(1, sheet.LastRowNum).Select(sheet.GetRow).Single(r => r.GetCell(1).StringCellValue == "月" && r.GetCell(4).NumericCellValue > 0);
                    // Four modules visited the station, with S1's two visits counted once; three
                    // are graded A; 3 / 4 × 100 gives the yield of 75.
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
                // Single requires that the script holds exactly one statement creating
                // wo_dosage_log, and only that statement runs.
                Assert.True(mesMain.Execute(schema.Split(";\n").Single(x => x.Contains("CREATE TABLE IF NOT EXISTS `wo_dosage_log`"))).Success);
                // Clearing the T005 work orders first keeps a rerun to the two rows inserted next.
                mesMain.Execute("delete from wo_dosage_log where Workorder like 'T005-%'");
                var now = new Dictionary<string, object> { { "@p0", DateTime.Now } };
                // WO1 adds 20 to a plan of 100, and WO2 is there to be filtered out by the
                // condition.
                Assert.True(mesMain.Execute("insert into wo_dosage_log (Workorder, bef_plan_num, add_plan_num, creator, time) values ('T005-WO1', 100, 20, 'tester', @p0), ('T005-WO2', 50, 5, 'tester', @p0)", now).Success);
            }
            var profile = AddFactory();

            using (var report = new One.MesGroup.Report.Service())
            {
                // The begin time is one day back, so both rows stamped now fall after it and only
                // the WorkOrders filter keeps WO2 out.
                var condition = "{\"Profile\":\"" + profile + "\",\"WorkOrders\":\"T005-WO1\",\"BeginTime\":\"" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + "\"}";
                var task = new Task { Template = "工单加量记录", Mode = 2, Status = 1, Condition = condition };
                Assert.Null(report.AddTask(task));

                // The added task must be the one dispatched, which relies on AddFactory having
                // moved every older waiting task aside.
                var dispatched = report.DispatchTask(1).Single();
                Assert.Equal(task.Key, dispatched.Key);
                Assert.Null(Runner.Instance.Execute(dispatched));

                var done = report.GetTask(task.Key, true);
                // A successful run leaves the task at status 2.
                Assert.Equal(2, done.Status);
                var file = done.Files.Single();
                // The saved workbook is named after the template.
                Assert.Equal("工单加量记录.xlsx", file.Name);
                using (var stream = System.IO.File.OpenRead(file.Path))
                {
                    var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                    // LastRowNum is the zero-based index of the last row, so 1 means the titles
                    // plus one data row: WO2 was left out.
                    Assert.Equal(1, sheet.LastRowNum);
                    Assert.Equal("Workorder", sheet.GetRow(0).GetCell(1).StringCellValue);
                    Assert.Equal("T005-WO1", sheet.GetRow(1).GetCell(1).StringCellValue);
                    // Column 5 holds WO1's add_plan_num of 20.
                    Assert.Equal(20, sheet.GetRow(1).GetCell(5).NumericCellValue);
                }
            }
        }

        [Fact]
        public void ThreeCodeCheckListsTheCodesOfTheSerial()
        {
            Schema("mes_main", "wks_SerialSecurityCode_Log");
            using (var mesMain = OneProgram.GetSource("mes_main"))
            {
                mesMain.Execute("delete from wks_SerialSecurityCode_Log where serial_nbr like 'T005-%'");
                // Two serials are seeded so that filtering by S1 has a row to leave out.
                Assert.True(mesMain.Execute("insert into wks_SerialSecurityCode_Log (serial_nbr, SecurityCode, second_serial_nbr, third_serial_nbr, result) values ('T005-S1', 'SC-1', 'T005-S1B', 'T005-S1C', 'OK'), ('T005-S2', 'SC-2', 'T005-S2B', 'T005-S2C', 'NG')").Success);
            }

            // Serials is given here as a JSON array of serial numbers.
            var sheet = Run("三码查询", "{\"Profile\":\"" + AddFactory() + "\",\"Serials\":[\"T005-S1\"]}");

            Assert.Equal(1, sheet.LastRowNum);
            // The first five columns of the single data row carry the seeded values in the order
            // they were inserted.
            Assert.Equal(new[] { "T005-S1", "SC-1", "T005-S1B", "T005-S1C", "OK" }, Enumerable.Range(0, 5).Select(i => sheet.GetRow(1).GetCell(i).ToString()));
        }

        [Fact]
        public void FinalPowerTestShowsTheTesterReadingsOfTheModule()
        {
            // The report reads tables of three stores, so each store gets the tables this template
            // needs.
            Schema("mes_main", "assembly_status", "wo_mfg", "config_products", "trace_componnet_lot", "config_mat_cell_attr", "pack_pallets", "NormalGear", "WoSettingOption");
            Schema("mes_level2_iface", "iv");
            Schema("mes_level4_iface", "master_supplier");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from assembly_status where serial_nbr like 'T005-%'");
                // The mes_main connection reaches iv in mes_level2_iface through a
                // schema-qualified name.
                db.Execute("delete from mes_level2_iface.iv where serial_nbr like 'T005-%'");
                Assert.True(db.Execute("insert into assembly_status (serial_nbr, workorder, power_grade, current_grade, final_grade) values ('T005-P1', 'T005-WO9', '550', 'I1', 'A')").Success);
                // The reading is stamped now through the @p0 parameter, and its std_isc of 13.85
                // differs from isc so the column can be told apart.
                Assert.True(db.Execute("insert into mes_level2_iface.iv (serial_nbr, wks_visit_date, pmax, isc, std_isc, jigname) values ('T005-P1', @p0, 551.2, 13.9, 13.85, 'J-7')", new Dictionary<string, object> { { "@p0", DateTime.Now } }).Success);
            }

            var sheet = Run("最终功率测试", "{\"Profile\":\"" + AddFactory() + "\",\"Serials\":\"T005-P1\"}");

            // power_grade comes from the assembly_status row, while std_isc and jigname come from
            // the tester's row in iv.
            Assert.Equal(("T005-P1", "550", "13.85", "J-7"), (Cell(sheet, 1, "serial_nbr"), Cell(sheet, 1, "power_grade"), Cell(sheet, 1, "std_isc"), Cell(sheet, 1, "jigname")));
        }

        [Fact]
        public void ShippingListShowsTheGradesOfTheContainerAndItsTransport()
        {
            using (var wms = new SqlClient("127.0.0.1", "t005_wms", "one", "one"))
            {
                // Initialize creates each table from its record type and returns an empty string
                // or null on success.
                foreach (var type in new[] { typeof(WhContainer), typeof(WhTransport), typeof(WhDeliveryBatch), typeof(WhDeliveryOrder), typeof(WhCombine), typeof(WhPackPallets), typeof(assembly_status) }) Assert.True(string.IsNullOrEmpty(wms.Initialize(type)));
                // Both tables are emptied completely because other tests write to the same store.
                wms.Execute("delete from wh_container");
                wms.Execute("delete from wh_transport");
                var container = new WhContainer { Code = "T005-C1", PowerGrade = "550", CurrentGrade = "I2", FinalGrade = "A" };
                Assert.Null(wms.Insert(container));
                // The transport row refers to the container by the Key that Insert left on it.
                Assert.Null(wms.Insert(new WhTransport { ContainerKey = container.Key, ContainerNo = "TGHU0000001", BatchNo = "T005-B1" }));
            }
            // GetFactory finds the factory by its profile, because this template's condition names
            // factories by Key, not by profile.
            var factory = new One.MesGroup.Poly.Service().GetFactory(AddFactory("t005_wms"));

            var sheet = Run("发货流水", "{\"Factories\":[\"" + factory.Key + "\"],\"Begin\":\"2020-01-01\",\"End\":\"2035-01-01\"}");

            // The grades come from the container row, and the container number and batch come from
            // the transport row linked to it.
            Assert.Equal(("T005-C1", "550", "I2", "A", "TGHU0000001", "T005-B1"), (Cell(sheet, 1, "柜号"), Cell(sheet, 1, "功率"), Cell(sheet, 1, "电流"), Cell(sheet, 1, "最终等级"), Cell(sheet, 1, "集装箱号"), Cell(sheet, 1, "发货批次")));
        }

        [Fact]
        public void RawMaterialStockShowsTheVersionAndTheStockInItsBatch()
        {
            using (var wms = new SqlClient("127.0.0.1", "t005_wms", "one", "one"))
            {
                foreach (var type in new[] { typeof(RMaterialBatch), typeof(RMaterial), typeof(RMaterialType), typeof(RStock), typeof(RStockLocation), typeof(ROptions), typeof(RStockInLog) }) Assert.True(string.IsNullOrEmpty(wms.Initialize(type)));
                // Every row is cleared so that row 1 of each sheet is the batch seeded here.
                foreach (var table in new[] { "rm_material_batch", "rm_material", "rm_material_type", "rm_stock", "rm_stock_in_log" }) wms.Execute("delete from " + table);
                var materialType = new RMaterialType { Name = "玻璃" };
                var stock = new RStock { Name = "原料一库" };
                Assert.Null(wms.Insert(materialType));
                Assert.Null(wms.Insert(stock));
                Assert.Null(wms.Insert(new RMaterial { Code = "T005-M1", Description = "光伏玻璃", version = "3.2mm" }));
                // The batch links the material by code and the type and stock by their keys, with
                // 20 on hand.
                var batch = new RMaterialBatch { MaterialCode = "T005-M1", MaterialTypeId = materialType.Key, StockId = stock.Key, Number = "T005-B1", Status = 5, StockNum = 20, nccStorageInCode = "NC-IN-1" };
                Assert.Null(wms.Insert(batch));
                // The stock-in log refers to the batch both by Key and by Number.
                Assert.Null(wms.Insert(new RStockInLog { BatchId = batch.Key, BatchNumber = batch.Number, MaterialType = materialType.Key, number = "20" }));
            }
            // The same condition drives both raw-material templates below.
            var condition = "{\"Factories\":[\"" + AddFactory("t005_wms") + "\"]}";

            var stockSheet = Run("原材料库存报表", condition);
            // The material's version from rm_material appears beside its code on the batch's row.
            Assert.Equal(("T005-M1", "3.2mm"), (Cell(stockSheet, 1, "物料编码"), Cell(stockSheet, 1, "型号")));
            // The stock-in history lists the batch number from the log.
            Assert.Equal("T005-B1", Cell(Run("原材料入库历史", condition), 1, "批次号"));
        }

        [Fact]
        public void InstantStockWithBlankFiltersListsEveryWorkOrder()
        {
            using (var wh = new SqlClient("127.0.0.1", "t005_wh", "one", "one"))
            {
                Assert.True(string.IsNullOrEmpty(wh.Initialize(typeof(WhPackPallets))));
                wh.Execute("delete from wh_pack_pallets");
                // The raw insert sets _key and _flag directly, with 30 modules on the pallet of
                // work order W1.
                Assert.True(wh.Execute("insert into wh_pack_pallets (_key, _flag, pallet_nbr, status, pallet_qty, workorder, product_code, power_grade, current_grade, final_grade) values ('t005-p1', 1, 'T005-P1', 2, 30, 'T005-W1', 'T005-M1', '550', 'I1', 'A')").Success);
            }

            // wo and finalgrade are empty strings, and the report must take them as no filter for
            // W1 to appear.
            var sheet = Run("即时库存报表", "{\"factorykey\":\"" + AddFactory("t005_wh") + "\",\"wo\":\"\",\"finalgrade\":\"\"}");

            // The pallet's quantity of 30 shows as the stock of W1 with grade A.
            Assert.Equal(("T005-W1", "A", "30"), (Cell(sheet, 1, "工单号"), Cell(sheet, 1, "组件等级"), Cell(sheet, 1, "库存数量")));
        }

        [Fact]
        public void DailyProductionGivesTheInputStockInAndPlanOfEachProductionDay()
        {
            // The factory reads stock-in from t005_wh and scans from t005_poly.
            var profile = AddFactory("t005_wh", "t005_poly");
            var day = new DateTime(2031, 6, 10);
            using (var poly = new SqlClient("127.0.0.1", "t005_poly", "one", "one"))
            {
                // InitMesFactory prepares the aggregation tables in t005_poly before the serial
                // and product rows are cleared.
                OneSources.InitMesFactory("t005_poly", poly);
                foreach (var table in new[] { "serial", "product" }) poly.Execute("delete from " + table);
                // 144 cells split in 2 give the 72 cells a module has.
                Assert.Null(poly.Insert(new One.MesFactory.Product { prd_code = "P900", prd_cells = 144, prd_split = 2 }));
                // 72 cells of 12500 W each: 0.9 MW a module. A scan before 08:00 counts to the day before; the first is before the first day.
                foreach (var hours in new[] { 7, 9, 24 + 7, 24 + 10 })
                    Assert.Null(poly.Insert(new One.MesFactory.Serial { Profile = profile, serial_nbr = "T005-D" + hours, prd_code = "P900", cell_uop = "12500W", m10_lucid = day.AddHours(hours).ToString("yyyy-MM-dd HH:mm:ss"), m10_stamp = Apewer.ClockUtility.Stamp(day.AddHours(hours)) }));
            }
            using (var wh = new SqlClient("127.0.0.1", "t005_wh", "one", "one"))
            {
                foreach (var type in new[] { typeof(WhApply), typeof(assembly_status), typeof(RMaterial) }) Assert.True(string.IsNullOrEmpty(wh.Initialize(type)));
                foreach (var table in new[] { "wh_apply", "wh_assembly_status", "rm_material" }) wh.Execute("delete from " + table);
                // The assembly rows below refer to this material code.
                Assert.Null(wh.Insert(new RMaterial { Code = "T005-M9" }));
                // Stock-in on the first day of 0.5 + 0.25 MW and 0.1 MW downgraded, on the second (before 08:00) of 0.4 MW.
                foreach (var (apply, hours) in new[] { ("T005-A1", 15), ("T005-A2", 24 + 3) })
                    Assert.Null(wh.Insert(new WhApply { Profile = profile, applyId = apply, confirmStockInTime = day.AddHours(hours).ToString("yyyy-MM-dd HH:mm:ss"), confirmStockInStamp = Apewer.ClockUtility.Stamp(day.AddHours(hours)) }));
                // A1 confirmed at 15:00 on the first day brings 500000 + 250000 W = 0.75 MW in
                // stock and 100000 W with iswy 1 = 0.1 MW downgraded. A2 confirmed at 03:00 on the
                // second day counts 0.4 MW on that day, so stock-in stays on its calendar day
                // while scans before 08:00 move back.
                foreach (var (apply, power, wy) in new[] { ("T005-A1", 500000, 0), ("T005-A1", 250000, 0), ("T005-A1", 100000, 1), ("T005-A2", 400000, 0) })
                    Assert.Null(wh.Insert(new assembly_status { applyId = apply, power_grade = power, iswy = wy, materialCode = "T005-M9" }));
            }
            // The plan of 2.5 exists only for the first day, so the second day shows 0.
            using (var mesGroup = OneProgram.GetSource("mes_group")) Assert.Null(mesGroup.Insert(new One.MesGroup.DailyFactoryPlan { Profile = profile, Alias = "T005", Date = "2031-06-10", PlanQty = 2.5 }));

            using (var report = new One.MesGroup.Report.Service())
            {
                // The condition names no factory, so the report covers every factory, and rows
                // must be picked by profile below.
                var task = new Task { Template = "组件生产日报表", Mode = 2, Status = 1, Condition = "{\"Begin\":\"2031-06-10\",\"End\":\"2031-06-12\"}" };
                Assert.Null(report.AddTask(task));
                Assert.Null(Runner.Instance.Execute(report.DispatchTask(1).Single()));
                // This template's result is read from the saved table.json rather than from an
                // xlsx sheet.
                var json = Newtonsoft.Json.Linq.JArray.Parse(System.IO.File.ReadAllText(report.GetTask(task.Key, true).Files.Single(x => x.Name == "table.json").Path));
                // Only rows of this test's profile are kept, since factories from other tests are
                // reported too.
                var rows = json[0]["detailData"].Where(x => (string)x["profile"] == profile).Select(x => ((string)x["prd_date"], (double)x["plan_qty"], (double)x["input_qty"], (double)x["prd_qty"], (double)x["wy_qty"]));
                // Scans fall at 07:00 and 09:00 of the first day and 07:00 and 10:00 of the
                // second. The first 07:00 moves before the range; 09:00 and the second day's 07:00
                // give the first day 2 × 0.9 = 1.8 MW input, and 10:00 gives the second day 0.9
                // MW.
                Assert.Equal(new[] { ("2031-06-10", 2.5, 1.8, 0.75, 0.1), ("2031-06-11", 0, 0.9, 0.4, 0) }, rows);
            }
        }

        [Fact]
        public void PowerTestCountsTheModulesOfEachPowerGrade()
        {
            using (var poly = new SqlClient("127.0.0.1", "t005_poly", "one", "one"))
            {
                OneSources.InitMesFactory("t005_poly", poly);
                foreach (var table in new[] { "iv_hist", "serial", "product" }) poly.Execute("delete from " + table);
                var stamp = new DateTime(2031, 5, 1, 10, 0, 0);
                // S1 reads 551.2 with power grade 550.
                Assert.Null(poly.Insert(new One.MesFactory.IvHist { aiid = 1, serial_nbr = "T005-S1", iv_stamp = Apewer.ClockUtility.Stamp(stamp), iv_area_desc = "一车间", iv_line_desc = "一线", iv_create_type = "normal", iv_pmax = 551.2, pmax5 = 550, product_code = "P550" }));
                // S2, an hour later, reads 547.3 with power grade 545.
                Assert.Null(poly.Insert(new One.MesFactory.IvHist { aiid = 2, serial_nbr = "T005-S2", iv_stamp = Apewer.ClockUtility.Stamp(stamp.AddHours(1)), iv_area_desc = "一车间", iv_line_desc = "一线", iv_create_type = "normal", iv_pmax = 547.3, pmax5 = 545, product_code = "P550" }));
                Assert.Null(poly.Insert(new One.MesFactory.Serial { serial_nbr = "T005-S1", prd_code = "P550", cell_uop = "10.5W" }));
                Assert.Null(poly.Insert(new One.MesFactory.Serial { serial_nbr = "T005-S2", prd_code = "P550", cell_uop = "10.5W" }));
                Assert.Null(poly.Insert(new One.MesFactory.Product { prd_code = "P550", prd_desc = "550W", prd_cells = 144, prd_split = 2 }));
            }
            // Empty area and line codes leave those filters off; powerrange 5 and the one-day
            // range cover both readings.
            var condition = "{\"factorykey\":\"" + AddFactory(poly: "t005_poly") + "\",\"areacode\":\"\",\"linecode\":\"\",\"productcode\":\"P550\",\"begintime\":\"2031-05-01\",\"endtime\":\"2031-05-02\",\"powerrange\":\"5\"}";

            var sheet = Run("功率测试报表", condition);

            // Both modules count in qty, one under each grade, and 550's share is 1 / 2 × 100 =
            // 50.
            Assert.Equal(("2", "1", "1", "50"), (Cell(sheet, 1, "qty"), Cell(sheet, 1, "qty545"), Cell(sheet, 1, "qty550"), Cell(sheet, 1, "550_pct")));
        }

        [Fact]
        public void ModuleTraceCountsThePacksAndTheOrderOfTheFactorysAggregation()
        {
            using (var poly = new SqlClient("127.0.0.1", "t005_poly", "one", "one"))
            {
                OneSources.InitMesFactory("t005_poly", poly);
                foreach (var table in new[] { "pallet", "workorder", "ord" }) poly.Execute("delete from " + table);
                // The order totals 600 modules, and the work order refers to it by ord_code.
                Assert.Null(poly.Insert(new One.MesFactory.Order { ord_code = "T005-O1", ord_total = 600 }));
                Assert.Null(poly.Insert(new One.MesFactory.Workorder { wo_code = "T005-WO1", wo_ord_code = "T005-O1" }));
                // Two pallets of 30 each are packed under that work order.
                foreach (var pallet in new[] { "T005-PL1", "T005-PL2" }) Assert.Null(poly.Insert(new One.MesFactory.Pallet { pallet_nbr = pallet, wo_code = "T005-WO1", qty = 30, power_grade = "550", final_grade = "A", end_dt = new DateTime(2031, 5, 1, 10, 0, 0) }));
            }
            var condition = "{\"factorykey\":\"" + AddFactory(poly: "t005_poly") + "\",\"begintime\":\"2031-05-01\",\"endtime\":\"2031-05-02\"}";

            var sheet = Run("组件跟踪报表", condition);

            // The packs add up to 30 + 30 = 60, and the pack column's title begins with a tab
            // character.
            Assert.Equal(("T005-O1", "600", "60"), (Cell(sheet, 1, "销售订单号"), Cell(sheet, 1, "订单数量"), Cell(sheet, 1, "\t包装数")));
        }

        [Fact]
        public void SiteCapacityCountsTheWeldsOfEachHourWhereNoIntervalIsGiven()
        {
            Schema("mes_main", "trace_workstation_visit", "config_workstation", "df_lines", "assembly_status");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from trace_workstation_visit where serial_nbr like 'T005-C%'");
                db.Execute("delete from assembly_status where serial_nbr like 'T005-C%'");
                db.Execute("delete from config_workstation where wks_id = 'T005-M10'");
                db.Execute("delete from df_lines where line_id = 'T005-L1'");
                // The line gives the station a line description, and the station ties the welds to
                // area T005.
                Assert.True(db.Execute("insert into df_lines (line_id, descriptions) values ('T005-L1', 'T005一线')").Success);
                Assert.True(db.Execute("insert into config_workstation (wks_id, process_code, area_code, line_id) values ('T005-M10', 'M10', 'T005', 'T005-L1')").Success);
                // Each welded serial also needs an assembly_status row, and the aiid values are
                // given so they are fixed.
                Assert.True(db.Execute("insert into assembly_status (serial_nbr) values ('T005-C1'), ('T005-C2'), ('T005-C3')").Success);
                // Two welds in the first hour, one in the second.
                Assert.True(db.Execute("insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date, aiid) values ('T005-C1', 'T005-M10', '2031-03-01 08:10:00', 90051), ('T005-C2', 'T005-M10', '2031-03-01 08:40:00', 90052), ('T005-C3', 'T005-M10', '2031-03-01 09:20:00', 90053)").Success);
            }

            // The condition gives no interval, so the two-hour span is cut into hourly rows.
            var sheet = Run("各站点产能报表", "{\"Profile\":\"" + AddFactory() + "\",\"AreaCodes\":\"T005\",\"BeginTime\":\"2031-03-01 08:00:00\",\"EndTime\":\"2031-03-01 10:00:00\"}");

            // Two hours make two data rows under the titles.
            Assert.Equal(2, sheet.LastRowNum);
            // Welds at 08:10 and 08:40 fall in the first hour.
            Assert.Equal(("2031-03-01 08:00-2031-03-01 09:00", "2"), (Cell(sheet, 1, "Timeout"), Cell(sheet, 1, "Weld")));
            // The weld at 09:20 falls in the second hour.
            Assert.Equal(("2031-03-01 09:00-2031-03-01 10:00", "1"), (Cell(sheet, 2, "Timeout"), Cell(sheet, 2, "Weld")));
        }

        [Fact]
        public void SiteCapacityWithoutABeginTimeAnswersThatNoTimeRangeIsGiven()
        {
            using (var report = new One.MesGroup.Report.Service())
            {
                // BeginTime is left out, while EndTime is given.
                var task = new Task { Template = "各站点产能报表", Mode = 2, Status = 1, Condition = "{\"Profile\":\"" + AddFactory() + "\",\"AreaCodes\":\"T005\",\"EndTime\":\"2031-03-01 10:00:00\"}" };
                Assert.Null(report.AddTask(task));
                // The task is executed without being dispatched, and the Runner answers with the
                // refusal text instead of null.
                Assert.Equal("未指定时间范围。", Runner.Instance.Execute(task));
            }
        }

        [Fact]
        public void AllProcessTimeShowsWhenTheModuleWasPacked()
        {
            Schema("mes_main", "assembly_status", "trace_workstation_visit", "config_workstation", "qc_visit");
            Schema("mes_level2_iface", "el", "iv", "PVM_Data", "laminate");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from assembly_status where serial_nbr = 'T005-Q1'");
                db.Execute("delete from trace_workstation_visit where serial_nbr = 'T005-Q1'");
                db.Execute("delete from config_workstation where wks_id = 'T005-P100'");
                // The visit goes to a station of process P100, which the report reads as the
                // packing step.
                Assert.True(db.Execute("insert into config_workstation (wks_id, process_code, wks_desc) values ('T005-P100', 'P100', 'T005包装')").Success);
                Assert.True(db.Execute("insert into assembly_status (serial_nbr) values ('T005-Q1')").Success);
                Assert.True(db.Execute("insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('T005-Q1', 'T005-P100', '2031-04-01 09:00:00')").Success);
            }

            var sheet = Run("全流程流转时间", "{\"Profile\":\"" + AddFactory() + "\",\"SerialNbrs\":\"T005-Q1\"}");

            // StartsWith allows the cell text to carry more after the seconds.
            Assert.StartsWith("2031-04-01 09:00:00", Cell(sheet, 1, "bztime"));
        }

        [Fact]
        public void PowerDistributionCountsEachModuleByItsLatestTest()
        {
            Schema("mes_main", "assembly_status", "wo_mfg", "NormalGear");
            Schema("mes_level2_iface", "iv");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from assembly_status where serial_nbr like 'T005-G%'");
                db.Execute("delete from mes_level2_iface.iv where serial_nbr like 'T005-G%'");
                db.Execute("delete from wo_mfg where workorder = 'T005-WO5'");
                db.Execute("delete from NormalGear where WorkOrder = 'T005-WO5'");
                Assert.True(db.Execute("insert into wo_mfg (workorder, area_code) values ('T005-WO5', 'T005')").Success);
                Assert.True(db.Execute("insert into assembly_status (serial_nbr, workorder) values ('T005-G1', 'T005-WO5'), ('T005-G2', 'T005-WO5'), ('T005-G3', 'T005-WO5')").Success);
                // Gear 545 spans 545 to 550 and gear 550 spans 550 to 555 for this work order.
                Assert.True(db.Execute("insert into NormalGear (WorkOrder, Type, Gear, Min, Max) values ('T005-WO5', 'NormalPowerGear', '545', 545, 550), ('T005-WO5', 'NormalPowerGear', '550', 550, 555)").Success);
                // G1 was tested twice: its latest reading, 551.2, counts.
                Assert.True(db.Execute("insert into mes_level2_iface.iv (serial_nbr, wks_visit_date, pmax) values ('T005-G1', '2031-02-03 09:00:00', 548.5), ('T005-G1', '2031-02-03 10:00:00', 551.2), ('T005-G2', '2031-02-03 09:30:00', 546), ('T005-G3', '2031-02-03 09:40:00', 552)").Success);
            }

            // WorkOrders is a JSON array here, and the day range covers every reading.
            var sheet = Run("功率分布信息报表", "{\"Profile\":\"" + AddFactory() + "\",\"WorkOrders\":[\"T005-WO5\"],\"BeginTime\":\"2031-02-03\",\"EndTime\":\"2031-02-04\"}");

            // Grades are mapped to counts, and ToDictionary throws if a grade shows on two rows.
            var numbers = Enumerable.Range(1, sheet.LastRowNum).ToDictionary(r => Cell(sheet, r, "power_grade"), r => Cell(sheet, r, "number"));
            // G1's latest 551.2 and G3's 552 fall under 550, giving 2; G2's 546 falls under 545,
            // giving 1. Counting G1's earlier 548.5 as well would have made 545 count 2.
            Assert.Equal(new Dictionary<string, string> { { "545", "1" }, { "550", "2" } }, numbers);
        }

        [Fact]
        public void WorkOrderLotShowsTheSerialRangeAndWhereTheRunningNumberStarts()
        {
            Schema("mes_main", "wo_mfg", "assembly_basis", "assembly_status", "df_areas", "df_source", "New_WorkOrder_info", "rule_CodeSectionConfig");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from wo_mfg where workorder = 'T005-WO7'");
                db.Execute("delete from assembly_basis where workorder = 'T005-WO7'");
                db.Execute("delete from assembly_status where serial_nbr like 'T005-B%'");
                db.Execute("delete from New_WorkOrder_info where workorder = 'T005-WO7'");
                db.Execute("delete from rule_CodeSectionConfig where CodingRule_Code = 'T005-R1'");
                // The work order plans 10 modules and has 3 serials.
                Assert.True(db.Execute("insert into wo_mfg (workorder, area_code, sale_order, plan_qty, sn_qty, create_date) values ('T005-WO7', 'T005', 'T005-SO7', 10, 3, '2031-02-01 08:00:00')").Success);
                Assert.True(db.Execute("insert into assembly_basis (serial_nbr, workorder) values ('T005-B1', 'T005-WO7'), ('T005-B2', 'T005-WO7'), ('T005-B3', 'T005-WO7')").Success);
                // Three serials on the work order give the range from B1 to B3.
                Assert.True(db.Execute("insert into assembly_status (serial_nbr, workorder, create_date) values ('T005-B1', 'T005-WO7', '2031-02-02 09:00:00'), ('T005-B2', 'T005-WO7', '2031-02-02 09:00:00'), ('T005-B3', 'T005-WO7', '2031-02-02 09:00:00')").Success);
                Assert.True(db.Execute("insert into New_WorkOrder_info (workorder, SerialCodeRule) values ('T005-WO7', 'T005-R1')").Success);
                // The running number (流水码) follows sections of 4 and 6 characters.
                Assert.True(db.Execute("insert into rule_CodeSectionConfig (CodingRule_Code, CodeSection_Seq, CodeSection_Lenght, CodeSection_Decs) values ('T005-R1', 1, 4, '前缀'), ('T005-R1', 2, 6, '日期'), ('T005-R1', 3, 5, '流水码')").Success);
            }

            // WorkOrders is given as plain text naming one work order.
            var sheet = Run("工单条码登记", "{\"Profile\":\"" + AddFactory() + "\",\"WorkOrders\":\"T005-WO7\"}");

            Assert.Equal(1, sheet.LastRowNum);
            // The running number follows 4 + 6 = 10 characters of earlier sections and takes 5 of
            // its own.
            Assert.Equal(("T005-B1", "T005-B3", "3", "10", "5"), (Cell(sheet, 1, "start_serial"), Cell(sheet, 1, "end_serial"), Cell(sheet, 1, "sn_qty"), Cell(sheet, 1, "before"), Cell(sheet, 1, "length")));
        }

        [Fact]
        public void OperatorOutputCountsTheModulesWhoseLatestCheckTheOperatorDid()
        {
            Schema("mes_auth", "df_user");
            Schema("mes_main", "qc_visit", "df_shift_type", "trace_workstation_visit", "config_workstation");
            Schema("mes_level2_iface", "el");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                // Users are removed through the mes_auth schema on the same connection.
                db.Execute("delete from mes_auth.df_user where username like 'T005-%'");
                db.Execute("delete from qc_visit where serial_nbr like 'T005-Q%'");
                Assert.True(db.Execute("insert into mes_auth.df_user (username, nickname) values ('T005-U1', '质检一'), ('T005-U2', '质检二')").Success);
                // Q1 was checked last by U2: it counts for U2 alone.
                Assert.True(db.Execute("insert into qc_visit (serial_nbr, operator, create_date) values ('T005-Q1', 'T005-U1', '2031-04-01 08:00:00'), ('T005-Q1', 'T005-U2', '2031-04-01 09:00:00'), ('T005-Q2', 'T005-U1', '2031-04-01 09:30:00')").Success);
            }

            // The condition asks for U1 alone over the day of the checks.
            var sheet = Run("员工产量查询", "{\"Profile\":\"" + AddFactory() + "\",\"EmployeeCode\":\"T005-U1\",\"BeginTime\":\"2031-04-01\",\"EndTime\":\"2031-04-02\"}");

            Assert.Equal(1, sheet.LastRowNum);
            // U1 did Q1's first check but Q2's latest one, so U1 is credited with 1 module.
            Assert.Equal(("T005-U1", "1"), (Cell(sheet, 1, "工号"), Cell(sheet, 1, "改片数量")));
        }

        [Fact]
        public void MaterialTraceShowsEachModuleOnceWithTheSizeOfItsPart()
        {
            Schema("mes_main", "pack_material_lot", "trace_componnet_lot", "assembly_status", "pack_pallets", "df_processes", "config_workstation", "config_mat_attr");
            Schema("mes_level4_iface", "master_supplier");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from pack_material_lot where lot_nbr = 'T005-L1'");
                db.Execute("delete from trace_componnet_lot where lot_nbr = 'T005-L1'");
                db.Execute("delete from assembly_status where serial_nbr = 'T005-T1'");
                db.Execute("delete from config_mat_attr where part_nbr = 'T005-PN1'");
                // The lot belongs to part T005-PN1, through which the attributes below are found.
                Assert.True(db.Execute("insert into pack_material_lot (lot_nbr, part_nbr) values ('T005-L1', 'T005-PN1')").Success);
                // The module used a cell from the lot.
                Assert.True(db.Execute("insert into trace_componnet_lot (serial_nbr, lot_nbr, part_type) values ('T005-T1', 'T005-L1', 'CELL')").Success);
                Assert.True(db.Execute("insert into assembly_status (serial_nbr) values ('T005-T1')").Success);
                // The part has two attributes: the module shows once all the same.
                Assert.True(db.Execute("insert into config_mat_attr (part_nbr, part_type, attr_code, attr_value) values ('T005-PN1', 'CELL', 'cell_type', '182-10BB'), ('T005-PN1', 'CELL', 'cell_color', 'blue')").Success);
            }

            // ChildBatches names the lot to trace.
            var sheet = Run("材料追溯表", "{\"Profile\":\"" + AddFactory() + "\",\"ChildBatches\":\"T005-L1\"}");

            Assert.Equal(1, sheet.LastRowNum);
            // Only one row results even with two attributes, and part_size carries the cell_type
            // value.
            Assert.Equal(("T005-T1", "182-10BB"), (Cell(sheet, 1, "serial_nbr"), Cell(sheet, 1, "part_size")));
        }

        [Fact]
        public void FoundryElQueryListsTheIvTestsOfTheSerial()
        {
            using (var poly = new SqlClient("127.0.0.1", "t005_poly", "one", "one"))
            {
                OneSources.InitMesFactory("t005_poly", poly);
                foreach (var table in new[] { "iv", "el" }) poly.Execute("delete from " + table);
                // The IV row and the EL row share the serial, and the IV row carries the tester
                // name.
                Assert.Null(poly.Insert(new One.MesFactory.Iv { serial_nbr = "T005-E1", iv_wks_desc = "IV-1" }));
                Assert.Null(poly.Insert(new One.MesFactory.El { serial_nbr = "T005-E1" }));
            }

            // This template takes lowercase keys, and an empty selecttype is passed.
            var sheet = Run("代工厂EL查询", "{\"factorykey\":\"" + AddFactory(poly: "t005_poly") + "\",\"serialNbr\":\"T005-E1\",\"selecttype\":\"\"}");

            Assert.Equal(1, sheet.LastRowNum);
            // One row results, with the serial and the tester from the IV row.
            Assert.Equal(("T005-E1", "IV-1"), (Cell(sheet, 1, "组件号"), Cell(sheet, 1, "测试机台")));
        }

        [Fact]
        public void RepairReportWithoutFiltersListsTheDefects()
        {
            Schema("mes_auth", "df_user");
            Schema("mes_main", "defects", "config_defect_type", "config_workstation", "assembly_status", "wo_mfg", "qc_visit", "trace_workstation_visit", "config_defect_group", "config_products", "df_source", "trace_componnet_lot", "df_shift_type");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from defects where serial_nbr = 'T005-D1'");
                db.Execute("delete from config_workstation where wks_id = 'T005-QEL'");
                // The station has process QEL, and the defect below is recorded at it.
                Assert.True(db.Execute("insert into config_workstation (wks_id, process_code) values ('T005-QEL', 'QEL')").Success);
                Assert.True(db.Execute("insert into defects (aiid, serial_nbr, wks_id, process_code, create_date) values (90061, 'T005-D1', 'T005-QEL', 'MENDING', '2031-06-01 08:00:00')").Success);
            }

            // Only the profile is given, so no filter narrows the defects.
            var sheet = Run("返修报表", "{\"Profile\":\"" + AddFactory() + "\"}");

            // Other defects in mes_main may be listed too, so the test only needs some row with D1
            // and the expected repair state.
            Assert.Contains(Enumerable.Range(1, sheet.LastRowNum), r => (Cell(sheet, r, "SerialNbr"), Cell(sheet, r, "IsMend")) == ("T005-D1", "未返修"));
        }

        [Fact]
        public void PackCapacityCountsEachModuleUnderItsOwnPowerAndCurrentGear()
        {
            Schema("mes_main", "assembly_status", "wo_mfg", "NormalGear", "df_order_type", "df_areas");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from assembly_status where workorder = 'T005-WO8'");
                db.Execute("delete from wo_mfg where workorder = 'T005-WO8'");
                db.Execute("delete from NormalGear where WorkOrder = 'T005-WO8'");
                Assert.True(db.Execute("insert into wo_mfg (workorder, area_code) values ('T005-WO8', 'T005')").Success);
                // The current gears I1 and I2 carry 550 in ManagerData, which ties them to power
                // gear 550.
                Assert.True(db.Execute("insert into NormalGear (WorkOrder, Type, Gear, ManagerData) values ('T005-WO8', 'NormalPowerGear', '545', null), ('T005-WO8', 'NormalPowerGear', '550', null), ('T005-WO8', 'NormalCurrentGear', 'I1', '550'), ('T005-WO8', 'NormalCurrentGear', 'I2', '550')").Success);
                // K1 and K2 are 550 and I1, and K3 is 550 and I2, all on one pallet.
                Assert.True(db.Execute("insert into assembly_status (serial_nbr, workorder, pallet_nbr, power_grade, current_grade, final_grade) values ('T005-K1', 'T005-WO8', 'T005-KP', '550', 'I1', 'A'), ('T005-K2', 'T005-WO8', 'T005-KP', '550', 'I1', 'A'), ('T005-K3', 'T005-WO8', 'T005-KP', '550', 'I2', 'A')").Success);
            }

            var sheet = Run("包装产能统计", "{\"Profile\":\"" + AddFactory() + "\",\"WorkOrders\":\"T005-WO8\"}");

            var packed = Enumerable.Range(1, sheet.LastRowNum).Select(r => (Cell(sheet, r, "powerGroup"), Cell(sheet, r, "currentGroup"), Cell(sheet, r, "pack_qty")));
            // The rows are sorted by current gear, since their order is not part of the check.
            // Exactly two rows must result, 2 under I1 and 1 under I2, with none for gear 545,
            // which has no modules.
            Assert.Equal(new[] { ("550", "I1", "2"), ("550", "I2", "1") }, packed.OrderBy(x => x.Item2));
        }

        [Fact]
        public void FinalPowerTestFiltersByTheCrystalTypeOfTheCells()
        {
            Schema("mes_main", "assembly_status", "wo_mfg", "config_products", "trace_componnet_lot", "config_mat_cell_attr", "pack_pallets");
            Schema("mes_level2_iface", "iv");
            Schema("mes_level4_iface", "master_supplier");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from assembly_status where serial_nbr like 'T005-X%'");
                db.Execute("delete from trace_componnet_lot where serial_nbr like 'T005-X%'");
                db.Execute("delete from config_mat_cell_attr where lot_nbr like 'T005-X%'");
                db.Execute("delete from mes_level2_iface.iv where serial_nbr like 'T005-X%'");
                Assert.True(db.Execute("insert into assembly_status (serial_nbr) values ('T005-X1'), ('T005-X2')").Success);
                Assert.True(db.Execute("insert into mes_level2_iface.iv (serial_nbr, wks_visit_date, pmax) values ('T005-X1', '2031-05-02 09:00:00', 550), ('T005-X2', '2031-05-02 09:10:00', 551)").Success);
                // Each module took a cell from its own lot of the same part.
                Assert.True(db.Execute("insert into trace_componnet_lot (serial_nbr, part_type, part_nbr, lot_nbr) values ('T005-X1', 'CELL', 'T005-XN', 'T005-XL1'), ('T005-X2', 'CELL', 'T005-XN', 'T005-XL2')").Success);
                // Lot XL1 is of crystal type N and lot XL2 of type P.
                Assert.True(db.Execute("insert into config_mat_cell_attr (part_nbr, lot_nbr, attr_code, attr_value) values ('T005-XN', 'T005-XL1', 'crys_type', 'N'), ('T005-XN', 'T005-XL2', 'crys_type', 'P')").Success);
            }

            // Serials is comma-separated text, and CrysTypes N keeps only modules whose cells are
            // of type N.
            var sheet = Run("最终功率测试", "{\"Profile\":\"" + AddFactory() + "\",\"Serials\":\"T005-X1,T005-X2\",\"CrysTypes\":\"N\"}");

            Assert.Equal(1, sheet.LastRowNum);
            // X1 is the only module left after the filter.
            Assert.Equal("T005-X1", Cell(sheet, 1, "serial_nbr"));
        }

        [Fact]
        public void ProductionCapacityWithoutAreasCountsTheVisitsOfEachStation()
        {
            Schema("mes_main", "trace_workstation_visit", "config_workstation", "df_processes", "df_lines", "assembly_status", "wo_mfg", "pack_pallets");
            Schema("mes_level2_iface", "el", "iv");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from trace_workstation_visit where serial_nbr like 'T005-Y%'");
                db.Execute("delete from assembly_status where serial_nbr like 'T005-Y%'");
                db.Execute("delete from wo_mfg where workorder = 'T005-WO6'");
                db.Execute("delete from config_workstation where wks_id = 'T005-W5'");
                db.Execute("delete from df_processes where process_code = 'T5PC'");
                db.Execute("delete from df_lines where line_id = 'T005-L5'");
                Assert.True(db.Execute("insert into df_processes (process_code, descriptions, active_flag) values ('T5PC', 'T005工序', 1)").Success);
                // The line's TargetCapacity of 5 is what the report shows as its target.
                Assert.True(db.Execute("insert into df_lines (line_id, descriptions, active_flag, TargetCapacity) values ('T005-L5', 'T005五线', 1, 5)").Success);
                Assert.True(db.Execute("insert into config_workstation (wks_id, process_code, line_id, active_flag) values ('T005-W5', 'T5PC', 'T005-L5', 1)").Success);
                Assert.True(db.Execute("insert into wo_mfg (workorder, area_code) values ('T005-WO6', 'T005')").Success);
                Assert.True(db.Execute("insert into assembly_status (serial_nbr, workorder) values ('T005-Y1', 'T005-WO6'), ('T005-Y2', 'T005-WO6')").Success);
                // Two modules visit the station one hour apart on the same day.
                Assert.True(db.Execute("insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('T005-Y1', 'T005-W5', '2031-08-01 09:00:00'), ('T005-Y2', 'T005-W5', '2031-08-01 10:00:00')").Success);
            }

            // No AreaCodes are given, so stations of every area are counted.
            var sheet = Run("生产产能报表", "{\"Profile\":\"" + AddFactory() + "\",\"BeginTime\":\"2031-08-01\",\"EndTime\":\"2031-08-02\"}");

            // Single finds the one row of the seeded process by its description.
            var row = Enumerable.Range(1, sheet.LastRowNum).Single(r => Cell(sheet, r, "ProcessName") == "T005工序");
            // The row shows the line's description, the two visits and the target of 5.
            Assert.Equal(("T005五线", "2", "5"), (Cell(sheet, row, "Line"), Cell(sheet, row, "TotalNum"), Cell(sheet, row, "TargetNum")));
        }

        [Fact]
        public void MakingProductListsAModulePackedAtTheFixedPalletStationOnce()
        {
            Schema("mes_auth", "df_user");
            Schema("mes_main", "assembly_status", "trace_workstation_visit", "config_workstation", "df_areas", "df_processes", "df_shift_type", "ClassesTime", "wo_mfg", "df_serial_status", "qc_visit", "config_finalgrade", "pack_pallets");
            Schema("mes_level2_iface", "el", "iv", "laminate");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from assembly_status where serial_nbr = 'T005-Z1'");
                db.Execute("delete from pack_pallets where pallet_nbr = 'T005-ZP'");
                db.Execute("delete from config_workstation where wks_id = 'T005-P101'");
                Assert.True(db.Execute("insert into config_workstation (wks_id, process_code, active_flag) values ('T005-P101', 'P101', 1)").Success);
                // The pallet is packed at station P101.
                Assert.True(db.Execute("insert into pack_pallets (pallet_nbr, wks_id) values ('T005-ZP', 'T005-P101')").Success);
                // The module sits on that pallet with a pack time inside the day asked for.
                Assert.True(db.Execute("insert into assembly_status (serial_nbr, pallet_nbr, pack_date) values ('T005-Z1', 'T005-ZP', '2031-07-01 09:00:00')").Success);
            }

            var sheet = Run("生产在制报表", "{\"Profile\":\"" + AddFactory() + "\",\"BeginTime\":\"2031-07-01\",\"EndTime\":\"2031-07-02\"}");

            // Assert.Single requires the module's serial on exactly one row.
            Assert.Single(Enumerable.Range(1, sheet.LastRowNum), r => Cell(sheet, r, "组件序列号") == "T005-Z1");
        }

        [Fact]
        public void WorkOrderTransferShowsTheDateOfTheTransfer()
        {
            Schema("mes_main", "serial_transwo_log", "assembly_status", "wo_mfg");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from serial_transwo_log where serial_nbr = 'T005-V1'");
                // The transfer from WOA to WOB is logged with its time and user.
                Assert.True(db.Execute("insert into serial_transwo_log (serial_nbr, original_ex_wo, new_ex_wo, create_date, username) values ('T005-V1', 'T005-WOA', 'T005-WOB', '2031-09-01 10:30:00', 'tester')").Success);
            }

            var sheet = Run("转工单记录", "{\"Profile\":\"" + AddFactory() + "\",\"Serials\":\"T005-V1\"}");

            Assert.Equal(1, sheet.LastRowNum);
            // StartsWith allows the cell text to carry more after the seconds.
            Assert.StartsWith("2031-09-01 10:30:00", Cell(sheet, 1, "create_date"));
        }

        [Fact]
        public void DeliveryNoticeUnderYingliAnswersThatNoValidFactoryIsPicked()
        {
            // A copy of the configuration is written to the temp folder with every quoted "test"
            // token replaced.
            var json = Path.Combine(Path.GetTempPath(), "t005-yingli.json");
            System.IO.File.WriteAllText(json, System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "One/One.json")).Replace("\"test\"", "\"英利集团\""));
            // The program is initialized from that copy for this test only, since the constructor
            // initializes it again from One/One.json before the next test.
            OneProgram.Initialize(json);
            using (var report = new One.MesGroup.Report.Service())
            {
                // No factory has the key t005-none.
                var task = new Task { Template = "发货通知单", Mode = 2, Status = 1, Condition = "{\"Factories\":[\"t005-none\"]}" };
                Assert.Null(report.AddTask(task));
                // The task is executed without being dispatched, and the Runner answers with the
                // refusal text.
                Assert.Equal("没有指定有效的生产基地。", Runner.Instance.Execute(task));
            }
        }

        [Fact]
        public void PalletReturnListsTheReturnsOfEachFactory()
        {
            // Both warehouse stores get the tables and lose their earlier returns, so only the
            // return inserted below exists.
            foreach (var store in new[] { "t005_wms", "t005_wh" })
                using (var wms = new SqlClient("127.0.0.1", store, "one", "one"))
                {
                    foreach (var type in new[] { typeof(WhBackLog), typeof(WhPackPallets) }) Assert.True(string.IsNullOrEmpty(wms.Initialize(type)));
                    wms.Execute("delete from wh_back_log");
                }
            // Only the first store gets a return, stamped at 09:00.
            using (var wms = new SqlClient("127.0.0.1", "t005_wms", "one", "one")) Assert.Null(wms.Insert(new WhBackLog { PalletNo = "T005-PL1", BackStamp = Apewer.ClockUtility.Stamp(new DateTime(2031, 7, 1, 9, 0, 0)) }));

            // The second factory has no returns.
            var sheet = Run("托盘退库报表", "{\"factorykey\":\"" + AddFactory("t005_wms") + "','" + AddFactory("t005_wh") + "\"}");

            // The factorykey value carries both profiles joined by "','", and one row results: the
            // return from the first factory.
            Assert.Equal(1, sheet.LastRowNum);
            Assert.Equal("T005-PL1", Cell(sheet, 1, "托盘号"));
        }

        [Fact]
        public void ReturnHistoryWithoutAnAggregationShowsTheSpecOfTheReturnedPallet()
        {
            using (var wms = new SqlClient("127.0.0.1", "t005_wms", "one", "one"))
            {
                foreach (var type in new[] { typeof(WhBackLog), typeof(WhPackPallets), typeof(assembly_status) }) Assert.True(string.IsNullOrEmpty(wms.Initialize(type)));
                foreach (var table in new[] { "wh_back_log", "wh_pack_pallets", "wh_assembly_status" }) wms.Execute("delete from " + table);
                // The pallet carries the spec value and the apply ID that the module shares.
                var pallet = new WhPackPallets { pallet_nbr = "T005-PL3", applyId = "T005-AP3", mod_spec_value = "2278*1134*30" };
                Assert.Null(wms.Insert(pallet));
                // The module sits on the pallet through pallet_nbr and applyId.
                Assert.Null(wms.Insert(new assembly_status { serial_nbr = "T005-S3", pallet_nbr = "T005-PL3", applyId = "T005-AP3" }));
                // The return refers to the pallet by its Key as well as its number.
                Assert.Null(wms.Insert(new WhBackLog { PalletNo = "T005-PL3", PalletKey = pallet.Key, BackStamp = Apewer.ClockUtility.Stamp(new DateTime(2031, 7, 1, 9, 0, 0)) }));
            }
            // The factory has no aggregation database to read the grades from.
            var factory = new One.MesGroup.Poly.Service().GetFactory(AddFactory("t005_wms"));

            // Factories is a JSON array of factory keys, and the range is the day of the return.
            var sheet = Run("退库历史", "{\"Factories\":[\"" + factory.Key + "\"],\"Begin\":\"2031-07-01\",\"End\":\"2031-07-02\"}");

            // The module's row carries the spec of the pallet it was returned on.
            Assert.Equal(("T005-S3", "2278*1134*30"), (Cell(sheet, 1, "组件序列号"), Cell(sheet, 1, "规格型号")));
        }

        [Fact]
        public void StockAgeOfAPastDayLeavesOutThePalletsMadeAfterIt()
        {
            using (var wh = new SqlClient("127.0.0.1", "t005_wh", "one", "one"))
            {
                // The template reads every one of these tables, so each is created even where it
                // stays empty.
                foreach (var type in new[] { typeof(WhPackPallets), typeof(CrossRegionMovePalletLog), typeof(WhOtherStockOutEntry), typeof(WhModelLog), typeof(WhCombine), typeof(WhContainer) }) Assert.True(string.IsNullOrEmpty(wh.Initialize(type)));
                wh.Execute("delete from wh_pack_pallets");
                // Made 10 days before the day of the report, and 5 days after it.
                Assert.Null(wh.Insert(new WhPackPallets { pallet_nbr = "T005-A1", workorder = "T005-W8", pallet_qty = 30, Created = Apewer.ClockUtility.Stamp(new DateTime(2031, 5, 31)) }));
                // The pallet of 20 is made 5 days after the day of the report.
                Assert.Null(wh.Insert(new WhPackPallets { pallet_nbr = "T005-A2", workorder = "T005-W8", pallet_qty = 20, Created = Apewer.ClockUtility.Stamp(new DateTime(2031, 6, 15)) }));
            }

            // Date sets the day the stock age is counted to.
            var sheet = Run("成品库龄分析日报表", "{\"Factories\":[\"" + AddFactory("t005_wh") + "\"],\"Date\":\"2031-06-10\"}");

            // Only the pallet of 30 counts, as it is 10 days old on that day; counting the later
            // one would have shown 50.
            Assert.Equal(("T005-W8", "30", "30"), (Cell(sheet, 1, "工单号"), Cell(sheet, 1, "当前库存"), Cell(sheet, 1, "30天内库存数量")));
        }

        [Fact]
        public void PowerTestCountsTheModulesWithoutAGradeBelowTheLowestGrade()
        {
            using (var poly = new SqlClient("127.0.0.1", "t005_poly", "one", "one"))
            {
                OneSources.InitMesFactory("t005_poly", poly);
                foreach (var table in new[] { "iv_hist", "serial", "product" }) poly.Execute("delete from " + table);
                // Both readings share one stamp inside the day of the condition.
                var stamp = Apewer.ClockUtility.Stamp(new DateTime(2031, 5, 1, 10, 0, 0));
                Assert.Null(poly.Insert(new One.MesFactory.IvHist { aiid = 1, serial_nbr = "T005-S1", iv_stamp = stamp, iv_create_type = "normal", iv_pmax = 551.2, pmax5 = 550, product_code = "P550" }));
                Assert.Null(poly.Insert(new One.MesFactory.IvHist { aiid = 2, serial_nbr = "T005-S2", iv_stamp = stamp, iv_create_type = "normal", iv_pmax = 541.3, product_code = "P550" }));
                // S2 has no power grade.
                Assert.True(poly.Execute("update iv_hist set pmax5 = null where aiid = 2").Success);
                // The serials tie both readings to product P550.
                foreach (var serial in new[] { "T005-S1", "T005-S2" }) Assert.Null(poly.Insert(new One.MesFactory.Serial { serial_nbr = serial, prd_code = "P550", cell_uop = "10.5W" }));
                Assert.Null(poly.Insert(new One.MesFactory.Product { prd_code = "P550", prd_desc = "550W", prd_cells = 144, prd_split = 2 }));
            }
            // The condition matches that of the other power test: product P550, range 5 and the
            // day of the readings.
            var condition = "{\"factorykey\":\"" + AddFactory(poly: "t005_poly") + "\",\"areacode\":\"\",\"linecode\":\"\",\"productcode\":\"P550\",\"begintime\":\"2031-05-01\",\"endtime\":\"2031-05-02\",\"powerrange\":\"5\"}";

            var sheet = Run("功率测试报表", condition);

            // S1 counts under 550, and S2, with no grade at 541.3, counts in the column below 550,
            // the lowest grade present; qty holds both.
            Assert.Equal(("2", "1", "1"), (Cell(sheet, 1, "qty"), Cell(sheet, 1, "qty<550"), Cell(sheet, 1, "qty550")));
        }

        [Fact]
        public void RawMaterialOtherStockOutShowsTheBatchAndMaterialCodes()
        {
            using (var wms = new SqlClient("127.0.0.1", "t005_wms", "one", "one"))
            {
                foreach (var type in new[] { typeof(ROtherStockOut), typeof(ROtherStockOutEntry), typeof(ROptions), typeof(RMaterialBatch) }) Assert.True(string.IsNullOrEmpty(wms.Initialize(type)));
                foreach (var table in new[] { "rm_other_stockout", "rm_other_stockout_entry" }) wms.Execute("delete from " + table);
                // The bill number and status are set before insert so the report can select the
                // bill.
                var bill = new ROtherStockOut { bill_no = "T005-OUT1", status = "1" };
                Assert.Null(wms.Insert(bill));
                // The entry belongs to the bill through parent_key.
                Assert.Null(wms.Insert(new ROtherStockOutEntry { parent_key = bill.Key, batch_no = "T005-B7", material_code = "0107" }));
            }

            // This template takes the factory profiles under FactoryId.
            var sheet = Run("原材料其他出库报表", "{\"FactoryId\":[\"" + AddFactory("t005_wms") + "\"]}");

            // One row joins the bill's number to the entry's batch and material codes.
            Assert.Equal(("T005-OUT1", "T005-B7", "0107"), (Cell(sheet, 1, "单据号"), Cell(sheet, 1, "批次号"), Cell(sheet, 1, "物料编码")));
        }

        [Fact]
        public void StockInListOfZhuriPutsEachValueUnderItsTitle()
        {
            using (var wms = new SqlClient("127.0.0.1", "t005_wms", "one", "one"))
            {
                foreach (var type in new[] { typeof(WhApply), typeof(WhPackPallets), typeof(assembly_status), typeof(WhCombine), typeof(WhContainer) }) Assert.True(string.IsNullOrEmpty(wms.Initialize(type)));
                foreach (var table in new[] { "wh_apply", "wh_pack_pallets", "wh_assembly_status" }) wms.Execute("delete from " + table);
                var apply = new WhApply { applyId = "T005-AP1" };
                Assert.Null(wms.Insert(apply));
                // The pallet is linked to the apply by key and by ID and carries the customer and
                // the cell color.
                Assert.Null(wms.Insert(new WhPackPallets { pallet_nbr = "T005-P1", applyKey = apply.Key, applyId = "T005-AP1", customerdesc = "客户甲", mod_color = "蓝" }));
                // The module on the pallet makes the row the report lists.
                Assert.Null(wms.Insert(new assembly_status { serial_nbr = "T005-S1", pallet_nbr = "T005-P1", applyId = "T005-AP1" }));
            }
            var profile = AddFactory("t005_wms");
            var poly = new One.MesGroup.Poly.Service();
            var key = poly.GetFactory(profile).Key;
            // The factory's alias is changed to the one the template checks for, which selects
            // that factory's column layout.
            Assert.Null(poly.SetFactoryAlias(key, "瞩日"));
            try
            {
                var sheet = Run("入库清单报表", "{\"factorykey\":\"" + profile + "\"}");
                // The color and the customer must sit under their own titles.
                Assert.Equal(("蓝", "客户甲"), (Cell(sheet, 1, "电池片颜色"), Cell(sheet, 1, "客户")));
            }
            finally { poly.SetFactoryAlias(key, "T005"); }
        }
        [Fact]
        public void HoldHistoryWithOnlyABeginTimeListsTheHoldsSinceThen()
        {
            Schema("mes_auth", "df_user");
            Schema("mes_main", "qc_visit", "wo_mfg", "assembly_status", "config_workstation", "df_processes", "trace_workstation_visit", "df_shift_type", "trace_componnet_lot", "config_mat_attr", "defects", "config_defect_type");
            Schema("mes_level4_iface", "master_supplier");
            using (var db = new SqlClient("127.0.0.1", "mes_main", "one", "one"))
            {
                db.Execute("delete from qc_visit where serial_nbr = 'T005-H1'");
                // A hold of H type on serial H1, at 09:00 on the begin day.
                Assert.True(db.Execute("insert into qc_visit (serial_nbr, wks_id, serial_status, visit_type, create_date) values ('T005-H1', 'QC', 'H', 'H', '2031-10-01 09:00:00')").Success);
            }

            // No end time: the hold after the begin time is listed.
            var sheet = Run("扣留历史报表", "{\"Profile\":\"" + AddFactory() + "\",\"BeginTime\":\"2031-10-01\",\"Serials\":\"T005-H1\"}");

            // One row results, and it is the held serial.
            Assert.Equal(1, sheet.LastRowNum);
            Assert.Equal("T005-H1", Cell(sheet, 1, "SerialNbr"));
        }

        [Fact]
        public void RawMaterialStocksShowTheSecondaryUnitOfTheMaterial()
        {
            using (var wms = new SqlClient("127.0.0.1", "t005_wms", "one", "one"))
            {
                foreach (var type in new[] { typeof(RMaterialBatch), typeof(RMaterial), typeof(RMaterialType), typeof(RStock), typeof(RStockLocation), typeof(ROptions) }) Assert.True(string.IsNullOrEmpty(wms.Initialize(type)));
                foreach (var table in new[] { "rm_material_batch", "rm_material", "rm_material_type", "rm_stock", "rm_options" }) wms.Execute("delete from " + table);
                var stock = new RStock { Name = "原料一库" };
                var piece = new ROptions { Code = "T005-PCS", Remark = "片" };
                var box = new ROptions { Code = "T005-BOX", Remark = "箱" };
                // The stock and both unit options are inserted first, so that their keys are set
                // for the material below.
                foreach (var record in new Apewer.Source.Record[] { stock, piece, box }) Assert.Null(wms.Insert(record));
                // The main unit is the option's key, the secondary unit (castunitid) the option's code, as the WMS keeps them.
                Assert.Null(wms.Insert(new RMaterial { Code = "T005-M3", Unit = piece.Key, cunitid = "T005-PCS", castunitid = "T005-BOX", vchangerate = "100/1" }));
                // A batch of 200 in the stock makes the material show in both sheets.
                Assert.Null(wms.Insert(new RMaterialBatch { MaterialCode = "T005-M3", StockId = stock.Key, Number = "T005-B3", Status = 5, StockNum = 200 }));
            }
            var profile = AddFactory("t005_wms");

            // The main unit is found by key and the secondary unit by code, and each shows the
            // Remark of its option.
            var onHand = Run("现存量", "{\"Factories\":[\"" + profile + "\"]}");
            Assert.Equal(("片", "箱"), (Cell(onHand, 1, "主单位"), Cell(onHand, 1, "辅单位")));
            // The stock report shows the same two units under its own titles.
            var stockSheet = Run("原材料库存报表", "{\"Factories\":[\"" + profile + "\"]}");
            Assert.Equal(("片", "箱"), (Cell(stockSheet, 1, "主计量单位"), Cell(stockSheet, 1, "辅计量单位")));
        }

        [Fact]
        public void MonthlyWorkOrderConsumptionKeepsToTheWorkOrdersOfTheOrder()
        {
            // InitMesFactory prepares the aggregation store, which this template reads alongside
            // the warehouse store.
            using (var poly = new SqlClient("127.0.0.1", "t005_poly", "one", "one")) OneSources.InitMesFactory("t005_poly", poly);
            using (var wms = new SqlClient("127.0.0.1", "t005_wms", "one", "one"))
            {
                // Every table the template reads is created and then cleared, so only the rows
                // below exist.
                foreach (var type in new[] { typeof(WhApply), typeof(WhPackPallets), typeof(assembly_status), typeof(RMaterial), typeof(RStockOutLog), typeof(StockReturn), typeof(RmPBatch) }) Assert.True(string.IsNullOrEmpty(wms.Initialize(type)));
                foreach (var table in new[] { "wh_apply", "wh_pack_pallets", "wh_assembly_status", "rm_material", "rm_stock_out_log", "rm_stock_return", "rm_stock_return_pbatch" }) wms.Execute("delete from " + table);
                // A conversion rate of 1/1 is given for the glass material.
                Assert.Null(wms.Insert(new RMaterial { Code = "T005-M4", MaterialTypeIdName = "玻璃", vchangerate = "1/1" }));
                // Work order 900001 is of order T005-O4, 900002 of another order; glass went out to both.
                Assert.Null(wms.Insert(new WhPackPallets { pallet_nbr = "T005-P4", ord_code = "T005-O4", workorder = "900001" }));
                // Pallet P5 ties work order 900002 to order O5.
                Assert.Null(wms.Insert(new WhPackPallets { pallet_nbr = "T005-P5", ord_code = "T005-O5", workorder = "900002" }));
                // Ten units of the glass went out to each work order in the month of the
                // condition.
                foreach (var workorder in new[] { "900001", "900002" }) Assert.Null(wms.Insert(new RStockOutLog { WorkOrder = workorder, MaterialCode = "T005-M4", StockOutQty = 10, OutTime = "2031-05-10 08:00:00" }));
            }

            // The condition asks for order O4 with an empty work order.
            var sheet = Run("月度工单实时主材单耗及产品入库", "{\"FactoryId\":[\"" + AddFactory("t005_wms", "t005_poly") + "\"],\"StartTime\":\"2031-05\",\"OrderNum\":\"T005-O4\",\"Workorder\":\"\"}");

            Assert.Equal(1, sheet.LastRowNum);
            // One row results, for 900001, the work order of O4.
            Assert.Equal("900001", Cell(sheet, 1, "月度工单号"));
            // A condition without the work order keeps to the order alike.
            sheet = Run("月度工单实时主材单耗及产品入库", "{\"FactoryId\":[\"" + AddFactory("t005_wms", "t005_poly") + "\"],\"StartTime\":\"2031-05\",\"OrderNum\":\"T005-O4\"}");
            // The second run, with no Workorder key, gives the same single row for 900001.
            Assert.Equal(("900001", 1), (Cell(sheet, 1, "月度工单号"), sheet.LastRowNum));
        }
    }
}
