/*
 * Starts the MesSync API once inside the test process and checks that sync jobs and API calls move
 * rows from source databases into target databases. The one-time setup creates the schemas,
 * registers a factory with its sources and sync token in mes_group, starts the server and waits
 * for it. Each test then deletes its own marker rows, inserts fresh ones, runs one client job by
 * constructing it or posts one API call, and asserts the rows that arrive. Every statement goes
 * through Run, Read or Cell, and each of these opens and disposes its own connection.
 */
extern alias MesSyncApi;

using Apewer;
using Apewer.Source;
using One;
using One.MesGroup.Poly;
using One.MesSync;
using One.Wms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>MesSync.Api served in this process, and one MesSync.Client job of each group run against it on rows put into MariaDB.</summary>
    [Collection("OneProgram")]
    public class MesSyncTests
    {
        /// <summary>
        /// Fixed local port the server listens on, which Call posts to and the readiness loop
        /// probes; a clash on the machine stops the whole class.
        /// </summary>
        const int Port = 18038;
        /// <summary>
        /// Written into the factory and every source row, and compared against synced rows, so a
        /// matching value shows the row came through this factory's job.
        /// </summary>
        const string Profile = "mstest";
        /// <summary>
        /// Static because xUnit builds a new instance for each test; the lock and the flag together
        /// keep the one-time setup from running twice.
        /// </summary>
        static readonly object Locker = new object();
        static bool _started;

        /// <summary>Exposes ApiProgram's Kestrel.</summary>
        class Host : Apewer.Web.ApiProgram
        {
            /// <summary>
            /// The class is only used through its static Serve, which hands the port to the base
            /// class's Kestrel.
            /// </summary>
            Host() : base(null) { }
            public static void Serve(int port) => Kestrel(port);
        }

        public MesSyncTests()
        {
            // MesSync.Api's Initialize and MesSync.Client's jobs both read One.json beside the program.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "MesSync", "One.json"), Path.Combine(AppContext.BaseDirectory, "One.json"), true);
            // Runs for every test instance, outside the lock, so each test reinitialises from the
            // One.json copied just above.
            OneProgram.Initialize("One.json");
            lock (Locker)
            {
                // After the first successful setup, later instances skip everything below.
                if (_started) return;
                // Prepare must come before the API is constructed, because the API's start reads
                // the factories in mes_group to create their WMS tables.
                Prepare();
                // The extern alias selects the Program type from the MesSync.Api assembly even if
                // another referenced assembly defines the same name.
                new MesSyncApi::Program();
                // Served on a background thread so a running server does not keep the test process
                // alive.
                new Thread(() => Host.Serve(Port)) { IsBackground = true }.Start();
                // Probes the port up to 100 times, 100 ms apart (about 10 s); the first connection
                // that opens breaks out. If the port never opens, the loop just ends and the first
                // Call shows the failure.
                for (var i = 0; i < 100; i++)
                {
                    try { using (var client = new TcpClient("127.0.0.1", Port)) break; }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                // MesSync.Api's start creates the WMS tables of the factories in mes_group (InitWms).
                var tables = OneRecord.EnumModels("wh", "rm").Select(x => TableAttribute.Parse(x).Name.ToLower()).ToArray();
                // Polls up to 300 × 100 ms (about 30 s) while any expected table is still missing
                // from wh.
                using (var wh = Db("wh")) for (var i = 0; i < 300 && tables.Except(wh.TableNames().Select(x => x.ToLower())).Any(); i++) Thread.Sleep(100);
                // Set only at the end, so an exception earlier in setup leaves the flag false and
                // the next test retries the whole setup.
                _started = true;
            }
        }

        /// <summary>
        /// Every store is a database on the local server with the same credentials; the caller owns
        /// and disposes the returned client.
        /// </summary>
        static IDbClient Db(string store) => new SqlClient("127.0.0.1", store, "one", "one");

        static void Run(string store, string sql, params object[] values)
        {
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < values.Length; i++) parameters.Add("@p" + i, values[i]);
            using (var db = Db(store))
            {
                var execute = db.Execute(sql, parameters);
                Assert.True(execute.Success, execute.Message);
            }
        }

        /// <summary>
        /// Maps the result rows onto T by the client's own column mapping.
        /// </summary>
        static T[] Read<T>(string store, string sql) where T : class, new()
        {
            using (var db = Db(store)) return db.Query<T>(sql);
        }

        /// <summary>
        /// Returns a single value as text, which is why the assertions compare against strings such
        /// as "12".
        /// </summary>
        static string Cell(string store, string sql)
        {
            using (var db = Db(store)) return db.Cell(sql);
        }

        /// <summary>The factory MES schemas, the tables of the records, and the factory with its sources and its sync tool in mes_group.</summary>
        static void Prepare()
        {
            // Each of these databases gets its tables from db/<store>.sql beside the test
            // binaries.
            foreach (var store in new[] { "mes_main", "mes_level2_iface", "mes_level4_iface", "mes_auth", "wh", "whs_base" })
            {
                using (var db = new MySql("127.0.0.1", store, "one", "one"))
                {
                    var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", store + ".sql"));
                    // The dump is split on ";\n" and only CREATE TABLE or ALTER TABLE pieces are
                    // run, so any other statements in the file are skipped; each piece must
                    // succeed.
                    foreach (var statement in text.Split(";\n").Where(x => x.Contains("CREATE TABLE") || x.Contains("ALTER TABLE"))) Assert.True(db.Execute(statement).Success, statement);
                }
            }
            using (var db = Db("mes_group"))
            {
                OneSources.InitMesGroup(db);
                // Clears rows left by an earlier run so the inserts below do not collide on their
                // keys; these results are not asserted, so absent rows are fine.
                db.Execute("delete from _poly_fectory where _key = 'ms-factory'");
                db.Execute("delete from _poly_source where _key like 'ms-%'");
                db.Execute("delete from _poly_sync where _key = 'ms-sync'");
                // Insert returns null on success. The factory points at three source keys, and
                // WhDB and RmDB share ms-wms, so rm and wh data live in one database.
                Assert.Null(db.Insert(new Factory { Key = "ms-factory", Profile = Profile, Alias = "同步测试", MesDB = "ms-mes", PolyDB = "ms-poly", WhDB = "ms-wms", RmDB = "ms-wms" }));
                // Maps each source key to a local database: ms-mes to mes_main, ms-poly to
                // mes_factory (the "poly DB" in the tests) and ms-wms to wh.
                foreach (var source in new[] { ("ms-mes", "mes_main"), ("ms-poly", "mes_factory"), ("ms-wms", "wh") })
                {
                    Assert.Null(db.Insert(new Source { Key = source.Item1, Profile = Profile, Type = 1, Address = "127.0.0.1", Store = source.Item2, User = "one", Pass = "one" }));
                }
                // Ties the sync key and token that Call sends to the factory, and through it to
                // Profile.
                Assert.Null(db.Insert(new Sync { Key = "ms-sync", Factory = "ms-factory", Token = "ms-token" }));
            }
            using (var db = Db("mes_factory")) OneSources.InitMesFactory("mes_factory", db);
        }

        /// <summary>
        /// Posts to controller/function with the sync-key and sync-token headers. The default token
        /// is the one registered in Prepare; passing another token exercises the refusal path.
        /// </summary>
        static ApiClient.Result Call(string controller, string function, object data, string token = "ms-token")
        {
            var headers = new StringPairs();
            headers.Add("sync-key", "ms-sync");
            headers.Add("sync-token", token);
            return new ApiClient("http://127.0.0.1:" + Port, headers).Post(controller, function, data);
        }

        [Fact]
        public void ApiAnswersItsRoutesAndRefusesAWrongToken()
        {
            // One route for each of ten controllers. A route passes if it answers with a status
            // and its message lacks the text checked below; only Client/Load must also return ok.
            var calls = new[] { ("Client", "Load"), ("Poly", "ListFactory"), ("sync", "ListVariable"), ("Group", "GetSecurityCodeMaxId"), ("Option", "ListOptionFinalGrade"), ("View", "DataSync"), ("Rm", "TaskList"), ("Wh", "TaskList"), ("WhMigrate", "ListUnmigratedApply"), ("Business", "ListDistOrder") };
            foreach (var call in calls)
            {
                var result = Call(call.Item1, call.Item2, null);
                Assert.NotNull(result.Status);
                Assert.DoesNotContain("不存在", result.Message ?? "");
            }
            Assert.Equal("ok", Call("Client", "Load", null).Status);

            // The right key with a wrong token must give status error and exactly this message,
            // because both parts are compared as one tuple.
            var refused = Call("Poly", "ListFactory", null, "wrong-token");
            Assert.Equal(("error", "同步工具标识和令牌的组合不存在。"), (refused.Status, refused.Message));
        }

        // Security codes go from the MES log through the poly DB and Group/SaveSecurityCode to mes_group.
        [Fact]
        public void SecurityCodesReachTheGroup()
        {
            // The deletes in all three databases mean the single row read afterwards can only come
            // from this run; the mes_factory delete also clears any leftover ids from 900000 up.
            Run("mes_main", "delete from wks_SerialSecurityCode_Log where serial_nbr = 'MS-SC1'");
            Run("mes_main", "insert into wks_SerialSecurityCode_Log (id, serial_nbr, SecurityCode, create_date, wks_id, Operator, qrCode) values (900001, 'MS-SC1', 'SC-0001', @p0, 'W1', 'op', 'QR-1')", DateTime.Now);
            Run("mes_factory", "delete from securitycode where serial_nbr = 'MS-SC1' or id >= 900000");
            Run("mes_group", "delete from securitycode where serial_nbr = 'MS-SC1'");

            // Constructing the job runs it, and the assertions follow directly, so the rows must
            // already be written when the constructor returns.
            new 组件防伪码();

            var code = Read<One.MesGroup.Poly.SecurityCode>("mes_group", "select * from securitycode where serial_nbr = 'MS-SC1'").Single();
            // The id 900001 must arrive unchanged, and Profile is added from the factory because
            // the MES log row has no profile.
            Assert.Equal((Profile, "SC-0001", "QR-1", 900001L), (code.Profile, code.security_code, code.qr_code, code.id));
        }

        // The MES shifts go through Poly/SaveShift to the poly DB.
        [Fact]
        public void ShiftsReachThePolyDB()
        {
            Run("mes_main", "delete from df_shift_type where shift_type = '7'");
            Run("mes_main", "insert into df_shift_type (shift_type, descriptions, active_flag, shift_time, end_time, is_nextday) values ('7', '夜班', 1, '20:00:00', '08:00:00', 1)");

            new 班次();

            var shift = Read<One.MesFactory.Shift>("mes_factory", $"select * from shift where _profile = '{Profile}' and shift_type = '7'").Single();
            // Expects descriptions as ShiftDesc, shift_time as StartTime, is_nextday 1 as
            // IsNextDay 1 and active_flag 1 as Enabled 1.
            Assert.Equal(("夜班", "20:00:00", 1, 1L), (shift.ShiftDesc, shift.StartTime, shift.IsNextDay, shift.Enabled));
        }

        // An EL picture goes through Poly/UploadEl to the FILES server (its stand-in, setting files-api), and the poly DB keeps its path.
        [Fact]
        public void ElPictureReachesTheFilesServer()
        {
            Run("mes_factory", "delete from el where aiid = 900001");
            // InsertEl creates the el row first, so the later UploadEl has a row to attach the
            // picture to.
            Assert.Equal("ok", Call("Poly", "InsertEl", new[] { new { aiid = 900001, serial_nbr = "MS-EL1", el_grade = "A", el_stamp = 1714521600000 } }).Status);
            // Arbitrary bytes; only their exact round trip through the files server is checked.
            var picture = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            // Started only for this test on its own port and folder, and stopped in finally so a
            // failed assertion does not leave the port held.
            var files = FilesServer.Program.Start("http://127.0.0.1:18096", Path.Combine(AppContext.BaseDirectory, "ms-files"));
            try
            {
                Assert.Equal("ok", Call("Poly", "UploadEl", new { aiid = 900001, ext = "png", base64 = Convert.ToBase64String(picture) }).Status);
                var el = Read<One.MesFactory.El>("mes_factory", "select * from el where aiid = 900001").Single();
                // After a successful upload the stored row must show image status 2.
                Assert.Equal(2, el.el_img_status);
                // The download URL is the files server base plus the path the poly DB stored, and
                // the bytes must match exactly.
                using (var client = new System.Net.Http.HttpClient()) Assert.Equal(picture, client.GetByteArrayAsync("http://127.0.0.1:18096" + el.el_urlpath).Result);
            }
            finally { files.StopAsync().Wait(); }
        }

        // A raw-material batch task of the WMS goes through Rm/TaskList into the MES batches, and is marked finished.
        [Fact]
        public void BatchTaskReachesTheMes()
        {
            Run("mes_main", "delete from batches_OriginBatches where orig_batch_nbr = 'MS-B1'");
            Run("wh", "delete from rm_task_record where _key in ('ms-task-1', 'ms-task-2')");
            // A stage-2 AddBatch task whose Content is the batch model as JSON; the job reads
            // tasks of this profile from wh.
            var task = new RmTaskRecord { Key = "ms-task-1", Profile = Profile, Handler = "AddBatch", Stage = 2, Content = Json.From(new MESBatchAddModel { BatchNumber = "MS-B1", MaterialCode = "M-1", MaterialTypeCode = "GLASS", Number = 12, WorkOrder = "MS-WO2", Uom = "PC", SupplierCode = "S1" }).ToString() };
            using (var db = Db("wh")) Assert.Null(db.Insert(task));

            new 原材料下发同步();

            // Casting to signed turns the quantity into integer text, so it compares with "12".
            Assert.Equal("12", Cell("mes_main", "select cast(originIssue_qty as signed) from batches_OriginBatches where orig_batch_nbr = 'MS-B1' and workorder = 'MS-WO2'"));
            // Stage 4 shows the job marked the task as done after writing to the MES.
            Assert.Equal("4", Cell("wh", "select _stage from rm_task_record where _key = 'ms-task-1'"));

            // A second task of the batch adds its quantity to the batch.
            task = new RmTaskRecord { Key = "ms-task-2", Profile = Profile, Handler = "AddBatch", Stage = 2, Content = Json.From(new MESBatchAddModel { BatchNumber = "MS-B1", MaterialCode = "M-1", MaterialTypeCode = "GLASS", Number = 5, WorkOrder = "MS-WO2", Uom = "PC", SupplierCode = "S1" }).ToString() };
            using (var db = Db("wh")) Assert.Null(db.Insert(task));
            new 原材料下发同步();
            // 12 from the first task plus 5 from the second gives 17, so the job must add to the
            // existing batch instead of inserting a second row or overwriting it.
            Assert.Equal("17", Cell("mes_main", "select cast(originIssue_qty as signed) from batches_OriginBatches where orig_batch_nbr = 'MS-B1' and workorder = 'MS-WO2'"));
        }

        // The old warehouse's stocks go through WhMigrate/Add into the WMS database.
        [Fact]
        public void OldStocksMigrateToTheWms()
        {
            Run("mes_group", "delete from _poly_variable where _factory = 'ms-factory' and _field = 'WhMigrateEnabled'");
            // The migration is switched on by this factory variable; without it the job is
            // expected to leave rm_stock alone.
            Run("mes_group", "insert into _poly_variable (_key, _flag, _factory, _field, _value) values ('ms-var-1', 1, 'ms-factory', 'WhMigrateEnabled', 'true')");
            // Clears the whole table, so stock 7 is the only old stock the job can see.
            Run("wh", "delete from tstock");
            Run("wh", "insert into tstock (id, name, status) values (7, '成品一库', 1)");
            Run("wh", "delete from rm_stock where _key like 'old-%'");
            Run("wh", "delete from rm_options_type where _key = 'ms-type'");
            Run("wh", "delete from rm_options where _key = 'ms-option'");
            Run("wh", "insert into rm_options_type (_key, _flag, name) values ('ms-type', 1, '仓库类型')");
            // The option and its type give the migrated stock a Type value to resolve to, checked
            // below.
            Run("wh", "insert into rm_options (_key, _flag, type, remark) values ('ms-option', 1, 'ms-type', '成品仓')");

            new 旧版仓库迁移();

            // The migrated key is "old-" plus the old id, so id 7 becomes old-7, and OldID keeps
            // 7.
            var stock = Read<RStock>("wh", "select * from rm_stock where _key = 'old-7'").Single();
            Assert.Equal(("成品一库", "ms-option", 7L), (stock.Name, stock.Type, stock.OldID));
        }

        // A packed pallet of the MES reaches the poly DB.
        [Fact]
        public void PackedPalletReachesThePolyDB()
        {
            var now = DateTime.Now;
            Run("mes_main", "delete from pack_pallets where pallet_nbr = 'MS-P1'");
            // The same timestamp fills pack_date and end_time through the single @p0 parameter.
            Run("mes_main", "insert into pack_pallets (pallet_nbr, workorder, product_code, pallet_qty, final_grade, pallet_status, pack_date, end_time) values ('MS-P1', 'MS-WO1', 'PRD-1', 31, 'A', 1, @p0, @p0)", now);
            Run("mes_factory", "delete from pallet where pallet_nbr = 'MS-P1'");

            new 托盘();

            var pallet = Read<One.MesFactory.Pallet>("mes_factory", "select * from pallet where pallet_nbr = 'MS-P1'").Single();
            // Expects workorder as wo_code and pallet_qty 31 as qty 31.
            Assert.Equal((Profile, "MS-WO1", 31L, "A"), (pallet.Profile, pallet.wo_code, pallet.qty, pallet.final_grade));

            // Posted again without a key, the pallet and a serial each keep the one row their number keys.
            Run("mes_factory", "delete from serial where serial_nbr = 'MS-SN1'");
            // Posting the same serial twice without a _key must still leave one row, so the API
            // must match existing rows by serial number.
            for (var i = 0; i < 2; i++) Assert.Equal("ok", Call("sync", "SaveSerial", new { serials = new[] { new { serial_nbr = "MS-SN1" } } }).Status);
            // MS-P1 already exists from the job above, so this post must update that row instead
            // of adding one.
            Assert.Equal("ok", Call("sync", "SavePackPallet", new { Pallets = new[] { new { pallet_nbr = "MS-P1" } } }).Status);
            Assert.Single(Read<One.MesFactory.Pallet>("mes_factory", "select * from pallet where pallet_nbr = 'MS-P1'"));
            Assert.Single(Read<One.MesFactory.Serial>("mes_factory", "select * from serial where serial_nbr = 'MS-SN1'"));

            // So does a check header, as MesSync.Client keys it.
            Run("mes_factory", "delete from pallet_check where check_nbr = 'MS-CK1'");
            // Posted twice, the check header still ends as one row keyed by check_nbr.
            for (var i = 0; i < 2; i++) Assert.Equal("ok", Call("sync", "SaveChackPallet", new { checks = new[] { new { check_nbr = "MS-CK1" } } }).Status);
            Assert.Single(Read<One.MesFactory.PalletCheck>("mes_factory", "select * from pallet_check where check_nbr = 'MS-CK1'"));
        }

        // Two packed pallets with the same newest end time are saved, and the job then ends.
        [Fact]
        public void PalletsSharingTheNewestEndTimeEndTheJob()
        {
            Run("mes_main", "delete from pack_pallets where pallet_nbr in ('MS-P3', 'MS-P4')");
            // Both pallets get the same end_time, the case where the newest time is shared.
            Run("mes_main", "insert into pack_pallets (pallet_nbr, workorder, pallet_status, end_time) values ('MS-P3', 'MS-WO1', 1, @p0), ('MS-P4', 'MS-WO1', 1, @p0)", DateTime.Now);
            Run("mes_factory", "delete from pallet where pallet_nbr in ('MS-P3', 'MS-P4')");

            // Wait returns false after 60 s, which fails the test if the job keeps reading; the
            // job's task is not cancelled and runs on in the background.
            Assert.True(System.Threading.Tasks.Task.Run(() => new 托盘()).Wait(TimeSpan.FromSeconds(60)));
            Assert.Equal("2", Cell("mes_factory", "select count(*) from pallet where pallet_nbr in ('MS-P3', 'MS-P4')"));
        }

        // A module's new IV test reaches its serial in the poly DB.
        [Fact]
        public void NewIvTestReachesTheSerial()
        {
            // A stored serial past every visit, so the job reads no visits.
            Run("mes_factory", "delete from serial where serial_nbr like 'MS-SN%'");
            // serial_trace 900000000 is above the visit ids the job compares it to, so the first
            // run below reads no visits.
            Run("mes_factory", "insert into serial (_key, _flag, _profile, serial_nbr, serial_trace) values ('ms-sn2', 1, @p0, 'MS-SN2', 900000000)", Profile);
            new 组件();
            // The new row's aiid is the current maximum plus one (1 in an empty table), so it is
            // newer than anything the first run saw.
            Run("mes_level2_iface", "insert into iv_hist (aiid, serial_nbr) select coalesce(max(aiid), 0) + 1, 'MS-SN3' from iv_hist");

            // Only this second run can pick up MS-SN3.
            new 组件();

            Assert.Single(Read<One.MesFactory.Serial>("mes_factory", "select * from serial where serial_nbr = 'MS-SN3'"));
        }

        // Visits left past a full Trace batch are still synced when a pallet packs a serial with a later visit.
        [Fact]
        public void VisitsPastAFullBatchSurviveAPackedLaterSerial()
        {
            Run("mes_factory", "delete from serial where serial_nbr like 'MS-%'");
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'MS-T%'");
            Run("mes_main", "delete from assembly_status where serial_nbr like 'MS-T%'");
            Run("mes_main", "delete from pack_pallets where pallet_nbr = 'MS-P5'");
            Run("mes_main", "delete from wo_mfg where workorder = 'MS-WO6'");
            Run("mes_main", "delete from OrderData where SaleOrder = 'MS-SO6'");
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr) values ('MS-T0')");
            // The stored serial's trace is set to the newest visit id, so every visit inserted
            // after it is new to the job.
            Run("mes_factory", "insert into serial (_key, _flag, _profile, serial_nbr, serial_trace) values ('ms-t0', 1, @p0, 'MS-T0', @p1)", Profile, Cell("mes_main", "select max(aiid) from trace_workstation_visit").Int64());
            // seq_1_to_1000 yields 1000 rows, so 1000 visits of MS-TA come before MS-TC and MS-TB.
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr) select 'MS-TA' from seq_1_to_1000");
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr) values ('MS-TC'), ('MS-TB')");
            // Only MS-TB is packed, on pallet MS-P5 of work order MS-WO6, whose sale order links
            // to this profile through OrderData below.
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder, pallet_nbr) values ('MS-TA', null, null), ('MS-TC', null, null), ('MS-TB', 'MS-WO6', 'MS-P5')");
            Run("mes_main", "insert into wo_mfg (workorder, sale_order) values ('MS-WO6', 'MS-SO6')");
            Run("mes_main", "insert into OrderData (SaleOrder, FactoryProfile) values ('MS-SO6', @p0)", Profile);
            Run("mes_main", "insert into pack_pallets (pallet_nbr, workorder, pallet_status, end_time) values ('MS-P5', 'MS-WO6', 1, @p0)", DateTime.Now);

            new 组件();

            // All three must arrive: MS-TA from the full run of visits, and MS-TC and MS-TB, which
            // come after them.
            Assert.Equal("3", Cell("mes_factory", "select count(*) from serial where serial_nbr in ('MS-TA', 'MS-TB', 'MS-TC')"));
        }

        // A defect with two mend visits reaches the poly DB once, and becomes MENDED there when the MES mends it.
        [Fact]
        public void DefectReachesThePolyDBAndFollowsItsMend()
        {
            Run("mes_main", "delete from defects where serial_nbr = 'MS-D1'");
            Run("mes_main", "delete from qc_visit where serial_nbr = 'MS-D1'");
            Run("mes_factory", "delete from defect where serial_nbr = 'MS-D1'");
            // The defect's aiid is one above the poly DB's maximum, so the job cannot treat it as
            // already synced.
            var aiid = Cell("mes_factory", "select coalesce(max(aiid), 0) + 1 from defect");
            Run("mes_main", $"insert into defects (aiid, serial_nbr, uniqueid, process_code, create_date) values ({aiid}, 'MS-D1', 'U1', 'MENDING', @p0)", DateTime.Now);
            // Two mend visits for the same defect uniqueid, by op1 (900001) and op2 (900002).
            Run("mes_main", "insert into qc_visit (aiid, serial_nbr, uniqueid, wks_id, operator) values (900001, 'MS-D1', 'U1', 'MEND', 'op1'), (900002, 'MS-D1', 'U1', 'MEND', 'op2')");

            new 不良项();
            // Count 1 shows the two visits did not duplicate the defect.
            Assert.Equal("1|MENDING", Cell("mes_factory", "select concat(count(*), '|', max(def_process_code)) from defect where serial_nbr = 'MS-D1'"));

            Run("mes_main", "update defects set process_code = 'MENDED' where serial_nbr = 'MS-D1'");
            new 不良项更新();
            // After the update job the row must be MENDED and carry op2, the operator of the later
            // visit.
            Assert.Equal("MENDED|op2", Cell("mes_factory", "select concat(def_process_code, '|', def_mend_username) from defect where serial_nbr = 'MS-D1'"));
        }

        // The mother batches of a work order go through Poly/SaveBatch to the poly DB.
        [Fact]
        public void MotherBatchesReachThePolyDB()
        {
            Run("mes_main", "delete from wo_mfg where workorder = 'MS-WO3'");
            Run("mes_main", "delete from batches_OriginBatches where workorder = 'MS-WO3'");
            Run("mes_main", "insert into wo_mfg (workorder, sale_order, product_code, create_date, finish_time) values ('MS-WO3', 'MS-SO3', 'PRD-1', @p0, @p0)", DateTime.Now);
            Run("mes_main", "insert into batches_OriginBatches (workorder, part_nbr, orig_batch_nbr, part_type, uom, CreateDate) values ('MS-WO3', 'CELL-1', 'MS-MB1', 'CELL', 'PC', @p0)", DateTime.Now);

            new 母批();

            var batch = Read<One.MesFactory.Batch>("mes_factory", $"select * from batch where _profile = '{Profile}' and workorder = 'MS-WO3'").Single();
            // Expects orig_batch_nbr as Code, part_nbr as MatCode and part_type as MatType.
            Assert.Equal(("MS-MB1", "CELL-1", "CELL"), (batch.Code, batch.MatCode, batch.MatType));
        }

        // The cell attributes of a material batch update the lot's stored attributes, and a record with a sub-batch not yet in the MES stays unflagged.
        [Fact]
        public void BatchAttributesReachTheLots()
        {
            Run("mes_group", "delete from common_api_server where _key = 'ms-api-1'");
            Run("mes_level4_iface", "delete from master_part where bom_part_nbr = 'MS-CELL1'");
            Run("mes_level4_iface", "insert into master_part (bom_part_nbr, part_type) values ('MS-CELL1', 'CELL')");
            Run("mes_main", "delete from config_mat_attr where part_nbr = 'MS-CELL1'");
            Run("mes_main", "insert into config_mat_attr (part_nbr, part_type, attr_code, attr_value, attr_valuecode) values ('MS-CELL1', 'CELL', 'cell_eff', '22.5', 'E1')");
            Run("mes_main", "delete from pack_material_lot where lot_nbr = 'MS-L1'");
            // Only MS-L1 exists as a lot; MS-L2 in the request below has no row in the MES.
            Run("mes_main", "insert into pack_material_lot (lot_nbr, orig_batch_nbr, part_nbr, workorder) values ('MS-L1', 'MS-B1', 'MS-CELL1', 'MS-WO5')");
            Run("mes_main", "delete from config_mat_cell_attr where lot_nbr = 'MS-L1'");
            Run("mes_main", "insert into config_mat_cell_attr (part_nbr, lot_nbr, attr_code, attr_value, attr_valuecode) values ('MS-CELL1', 'MS-L1', 'cell_eff', '20', 'E0')");
            var items = new[] { "MS-L1", "MS-L2" }.Select(x => new { materialCode = "MS-CELL1", batchNumber = "MS-B1", subBatchNumber = x, workOrder = "MS-WO5" });
            // The request lists two sub-batches of the same batch, MS-L1 and MS-L2.
            Run("mes_group", "insert into common_api_server (_key, func, request) values ('ms-api-1', 'addMaterialBatches', @p0)", Json.From(new { data = items }).ToString());

            new 原材料批次属性同步();

            // MS-L1's cell attribute changes from 20/E0 to the material's 22.5/E1.
            Assert.Equal("22.5|E1", Cell("mes_main", "select concat(attr_value, '|', attr_valuecode) from config_mat_cell_attr where lot_nbr = 'MS-L1'"));
            // coalesce reads a null existattr as 0, so the record must not have been flagged while
            // MS-L2 is missing.
            Assert.Equal("0", Cell("mes_group", "select coalesce(existattr, 0) from common_api_server where _key = 'ms-api-1'"));
        }

        // Rm/GenConfigMatAttr gives a material attribute's value as attr_value.
        [Fact]
        public void MaterialAttributeKeepsItsValue()
        {
            // Each table's marker key is "ms-" plus the table name, which is how the inserts below
            // link material, type and attribute rows.
            foreach (var table in new[] { "rm_material", "rm_material_type", "rm_material_type_attribute", "rm_material_attribute" }) Run("wh", $"delete from {table} where _key = 'ms-{table}'");
            Run("wh", "insert into rm_material (_key, _flag, code, materialtypeid) values ('ms-rm_material', 1, 'MS-CELL2', 'ms-rm_material_type')");
            Run("wh", "insert into rm_material_type (_key, _flag, code) values ('ms-rm_material_type', 1, 'CELL')");
            Run("wh", "insert into rm_material_type_attribute (_key, _flag, code) values ('ms-rm_material_type_attribute', 1, 'cell_eff')");
            Run("wh", "insert into rm_material_attribute (_key, _flag, materialid, attributeid, attrvalue, attrvaluecode) values ('ms-rm_material_attribute', 1, 'ms-rm_material', 'ms-rm_material_type_attribute', '22.5', 'E1')");

            var attributes = Call("Rm", "GenConfigMatAttr", null).Data.Array<One.MesMain.config_mat_attr>();

            // The material's attrvalue must come back as attr_value.
            Assert.Equal("22.5", attributes.Single(x => x.part_nbr == "MS-CELL2").attr_value);
        }

        // An order distributed by the group goes through Business/ListDistOrder into the MES, and is marked distributed.
        [Fact]
        public void DistributedOrderReachesTheMes()
        {
            Run("mes_group", "delete from biz_sale_order where _key = 'ms-order'");
            // Status 2 marks the order as ready for the distribution job.
            Run("mes_group", "insert into biz_sale_order (_key, _flag, status, sale_nbr, sale_num, product_num, product_endtime, product_code, customer) values ('ms-order', 1, 2, 'MS-SO9', 100, 100, '2030-01-01', 'PRD-9', 'C1')");
            Run("mes_main", "delete from OrderData where SaleOrder = 'MS-SO9'");
            Run("mes_main", "delete from config_products where product_code = 'PRD-9'");
            // The product must be known in config_products and master_part for the MES order to be
            // created.
            Run("mes_main", "insert into config_products (product_code) values ('PRD-9')");
            Run("mes_level4_iface", "delete from master_part where bom_part_nbr = 'PRD-9'");
            Run("mes_level4_iface", "insert into master_part (bom_part_nbr, part_type, descriptions) values ('PRD-9', 'MODULE', '组件')");

            new 订单下发();

            Assert.Equal(Profile, Cell("mes_main", "select FactoryProfile from OrderData where SaleOrder = 'MS-SO9'"));
            // Status 3 shows the order was marked distributed after it reached the MES.
            Assert.Equal("3", Cell("mes_group", "select status from biz_sale_order where _key = 'ms-order'"));
        }

        // More than a batch of fragment records sharing one Created value are all copied.
        [Fact]
        public void FragmentsSharingOneCreatedPastABatchAreAllCopied()
        {
            Run("mes_main", "delete from defect_fragment_import where _key like 'ms-fi-%'");
            Run("mes_factory", "delete from frag_import where _key like 'ms-fi-%'");
            Run("mes_main", "delete from config_workstation where wks_id = 'MS-W1'");
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc) values ('MS-W1', '碎片机台')");
            Run("mes_factory", "delete from workstation where _key = 'ms-w1'");
            Run("mes_factory", "insert into workstation (_key, _flag, _profile, wks_id) values ('ms-w1', 1, @p0, 'MS-W1')", Profile);
            // seq_1_to_1001 creates ids 1 to 1001, all with the same Created and Updated values,
            // so they span more than one batch without any change in Created.
            Run("mes_main", "insert into defect_fragment_import (_key, Id, Created, Updated, WksId) select concat('ms-fi-', seq), seq, 4000000000000, 4000000000000, 'MS-W1' from seq_1_to_1001");

            new 碎片录入();

            // All 1001 rows must arrive; a watermark that advanced past the shared Created value
            // would leave the rest behind.
            Assert.Equal("1001", Cell("mes_factory", "select count(*) from frag_import where _key like 'ms-fi-%'"));
        }

        // A newer fragment record of another profile sharing the poly DB moves neither watermark of this profile.
        [Fact]
        public void FragmentsOfAnotherProfileMoveNoWatermark()
        {
            Run("mes_main", "delete from defect_fragment_import where _key like 'ms-fj-%'");
            Run("mes_factory", "delete from frag_import where _key like 'ms-fj-%'");
            Run("mes_main", "delete from config_workstation where wks_id = 'MS-W1'");
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc) values ('MS-W1', '碎片机台')");
            Run("mes_factory", "delete from workstation where _key = 'ms-w1'");
            Run("mes_factory", "insert into workstation (_key, _flag, _profile, wks_id) values ('ms-w1', 1, @p0, 'MS-W1')", Profile);
            // This row of another profile has _created and _updated above ms-fj-1's values (…009
            // and …019 against …002).
            Run("mes_factory", "insert into frag_import (_key, _flag, _profile, _created, _updated) values ('ms-fj-other', 1, 'ms-other', 4000000000009, 4000000000019)");
            Run("mes_main", "insert into defect_fragment_import (_key, Id, Created, Updated, WksId) values ('ms-fj-1', 1, 4000000000002, 4000000000002, 'MS-W1')");

            new 碎片录入();
            // The new Updated value is below the other profile's _updated, so the update job only
            // copies the edit if its watermark ignores that row.
            Run("mes_main", "update defect_fragment_import set Updated = 1750000000000, TotalDefect = 7 where _key = 'ms-fj-1'");
            new 碎片录入更新();

            Assert.Equal("7", Cell("mes_factory", "select total_defect from frag_import where _key = 'ms-fj-1'"));
            // Cleared again at the end so the large values do not stay behind for other tests.
            Run("mes_main", "delete from defect_fragment_import where _key like 'ms-fj-%'");
            Run("mes_factory", "delete from frag_import where _key like 'ms-fj-%'");
        }

        // A material a workorder's BOM lists in two processes reaches the poly DB as two rows.
        [Fact]
        public void MaterialInTwoProcessesReachesTheMBomTwice()
        {
            Run("mes_main", "delete from config_bom_mfg where workorder = 'MS-WO5'");
            Run("mes_main", "delete from wo_mfg where workorder = 'MS-WO5'");
            Run("mes_main", "insert into wo_mfg (workorder, product_code, create_date) values ('MS-WO5', 'PRD-5', @p0)", DateTime.Now);
            // The same material MAT-1 appears in process M10 and process M15 of one work order.
            Run("mes_main", "insert into config_bom_mfg (product_code, workorder, process_code, part_type, bom_part_nbr) values ('PRD-5', 'MS-WO5', 'M10', 'EVA', 'MAT-1'), ('PRD-5', 'MS-WO5', 'M15', 'EVA', 'MAT-1')");
            Run("mes_factory", "delete from mbom where wo_code = 'MS-WO5'");

            new 制造物料清单();

            // Both rows must stay active, listed in order as M10,M15.
            Assert.Equal("M10,M15", Cell("mes_factory", "select group_concat(proc_code order by proc_code) from mbom where _flag = 1 and wo_code = 'MS-WO5'"));
        }

        // A line another profile also has keeps that profile's row, and gets one of this profile.
        [Fact]
        public void LineOfTwoProfilesKeepsBothRows()
        {
            Run("mes_main", "delete from df_lines where line_id = 'MS-L1'");
            Run("mes_main", "insert into df_lines (line_id, descriptions, active_flag) values ('MS-L1', '一线', 1)");
            Run("mes_factory", "delete from line where line_id = 'MS-L1'");
            // Another profile already has a row for line MS-L1, which the job must leave
            // untouched.
            Run("mes_factory", "insert into line (_key, _flag, _profile, line_id, line_desc, active_flag) values ('ms-other', 1, 'ms-other', 'MS-L1', '他厂', 1)");

            new 产线();

            // Ordered by _profile, ms-other comes before mstest because '-' sorts before 't',
            // giving "ms-other:他厂,mstest:一线".
            Assert.Equal("ms-other:他厂," + Profile + ":一线", Cell("mes_factory", "select group_concat(concat(_profile, ':', line_desc) order by _profile) from line where line_id = 'MS-L1'"));
        }

        // A stock-in task of the finished-goods WMS goes through Wh/TaskList into the MES pallet, and is marked finished.
        [Fact]
        public void StockInTaskReachesTheMes()
        {
            Run("mes_main", "delete from pack_pallets where pallet_nbr = 'MS-P2'");
            Run("mes_main", "insert into pack_pallets (pallet_nbr, pallet_status) values ('MS-P2', 1)");
            Run("wh", "delete from wh_task_record where _key = 'ms-task-2'");
            // A stage-2 PalletStockInUpdate task carrying status 3 and location A-01 for pallet
            // MS-P2; the key repeats one used in rm_task_record, but this is wh_task_record.
            var task = new WhTaskRecord { Key = "ms-task-2", Profile = Profile, Handler = "PalletStockInUpdate", Stage = 2, Content = Json.From(new PalletContainInfo { PalletNbr = "MS-P2", Status = 3, LocationDesc = "A-01", OperatorDesc = "仓管", HandleTimeStr = "2030-01-01 08:00:00" }).ToString() };
            using (var db = Db("wh")) Assert.Null(db.Insert(task));

            new 回写托盘信息同步();

            // The pallet's status goes from 1 to 3 and its stock-in location is set.
            Assert.Equal("3|A-01", Cell("mes_main", "select concat(pallet_status, '|', stock_in_location) from pack_pallets where pallet_nbr = 'MS-P2'"));
            Assert.Equal("4", Cell("wh", "select _stage from wh_task_record where _key = 'ms-task-2'"));
        }

        // An edited fragment record keeps the descriptions the insert job stored from the joined tables.
        [Fact]
        public void EditedFragmentKeepsItsDescriptions()
        {
            Run("mes_main", "delete from defect_fragment_import where _key like 'ms-fk-%'");
            Run("mes_factory", "delete from frag_import where _key like 'ms-fk-%'");
            Run("mes_main", "delete from config_workstation where wks_id = 'MS-W1'");
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc) values ('MS-W1', '碎片机台')");
            Run("mes_factory", "delete from workstation where _key = 'ms-w1'");
            Run("mes_factory", "insert into workstation (_key, _flag, _profile, wks_id) values ('ms-w1', 1, @p0, 'MS-W1')", Profile);
            Run("mes_main", "insert into defect_fragment_import (_key, Id, Created, Updated, WksId) values ('ms-fk-1', 1, 4000000000003, 4000000000003, 'MS-W1')");

            new 碎片录入();
            // The edit changes only TotalDefect and Updated, so wks_desc can only come from what
            // the insert job stored.
            Run("mes_main", "update defect_fragment_import set Updated = 1760000000000, TotalDefect = 7 where _key = 'ms-fk-1'");
            new 碎片录入更新();

            // Read before the cleanup and asserted after it, so the cleanup runs even when the
            // assertion fails.
            var stored = Cell("mes_factory", "select concat(total_defect, '|', wks_desc) from frag_import where _key = 'ms-fk-1'");
            Run("mes_main", "delete from defect_fragment_import where _key like 'ms-fk-%'");
            Run("mes_factory", "delete from frag_import where _key like 'ms-fk-%'");
            Assert.Equal("7|碎片机台", stored);
        }
    }
}
