/*
 * Integration tests that run the finished-goods warehouse and raw-material services against live
 * stores registered under the profile in Profile. The constructor runs before every test. It
 * reloads the program configuration, registers the profile's two stores and its factory in the
 * group database when they are missing, and sets up the WMS tables. Each test makes its own codes
 * with NewCode, so rows left by earlier runs never match its queries. StockIn is the shared
 * arrange step that yields a pallet already put away. Service calls return error text, which Ok
 * checks; the resulting rows are then read back with SQL. Tests in the same xUnit collection do
 * not run in parallel, which matters because several tests swap the process-wide configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Apewer.Source;
using One;
using One.MesGroup.Poly;
using One.Wms;
using One.Wms.Rm;
using One.Wms.Wh;
using One.Wms.WhDelivery;
using Xunit;

namespace Tests
{
    /// <summary>The WMS jobs on a factory whose finished-goods and raw-material stores are the MariaDB databases wh and rm.</summary>
    [Collection("OneProgram")]
    public class WmsTests
    {
        /// <summary>
        /// Every service call, inserted row and query in these tests is scoped to this profile, and
        /// the factory also uses it as its alias.
        /// </summary>
        const string Profile = "wms-test";

        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs once per test and has to
        /// be repeatable: it creates the factory only on the first run against a given group
        /// database.
        /// </summary>
        public WmsTests()
        {
            // This is reloaded before each test, so a test that switches to a temporary config
            // file has the default file put back before the next test starts.
            OneProgram.Initialize("One/One.json");
            using (var mesGroup = OneProgram.GetSource("mes_group"))
            {
                // The group database is prepared before a Service reads factories and sources from
                // it.
                OneSources.InitMesGroup(mesGroup);
                using (var poly = new Service(mesGroup))
                {
                    // If the factory already exists, its stores are assumed to be registered as
                    // well, and nothing is added again.
                    if (poly.GetFactoryByProfile(Profile) == null)
                    {
                        // Both sources point at the same server and differ only by store name and
                        // alias. Type = 1 is passed as it stands.
                        var wh = new Source { Profile = Profile, Alias = "wh", Type = 1, Address = "127.0.0.1", Store = "wh", User = "one", Pass = "one" };
                        var rm = new Source { Profile = Profile, Alias = "rm", Type = 1, Address = "127.0.0.1", Store = "rm", User = "one", Pass = "one" };
                        // The factory below refers to the sources as wh.Key and rm.Key, so both
                        // sources are added before the factory is.
                        Ok(poly.AddSource(wh));
                        Ok(poly.AddSource(rm));
                        Ok(poly.AddFactory(new Factory { Profile = Profile, Alias = Profile, WhDB = wh.Key, RmDB = rm.Key }));
                    }
                }
                // This runs on every construction, whether or not the factory was just created, so
                // the WMS tables are set up on each run.
                using (var initializer = new One.MesGroup.Wms.Initializer(mesGroup)) initializer.InitWms();
            }
        }

        /// <summary>
        /// Services report success as null or empty text. Any other text fails the test, and that
        /// text becomes the assertion message.
        /// </summary>
        static void Ok(string error) => Assert.True(string.IsNullOrEmpty(error), error);

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, and the first 10 are kept. For
        /// example, NewCode("P") yields an 11-character code made of "P" and 10 hex digits, which
        /// in practice differs from run to run.
        /// </summary>
        static string NewCode(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>Applies one packed pallet of two modules for stock-in, as MES does, and puts it away with the PDA.</summary>
        static WhPackPallets StockIn(Service poly)
        {
            // pallet_qty = 2 matches the two assembly rows built below. Other tests rely on this
            // count, such as the order that needs 2 and the listing that shows palletqty 2.
            var pallet = new WhPackPallets { pallet_nbr = NewCode("P"), product_code = "M-1", final_grade = "A", pallet_qty = 2, Profile = Profile };
            // The key is set before the application is sent, because the pallet is read back by
            // pallet.Key at the end.
            pallet.ResetKey();
            // The application, its pallets and its modules go in together. Each module names its
            // pallet by pallet_nbr, not by key.
            var info = new MESApplyInfo
            {
                applyIn = new WhApply { applyId = NewCode("A"), userName = "mes", Profile = Profile },
                pack_palletList = new List<WhPackPallets> { pallet },
                assembliesList = new List<assembly_status>
                {
                    new assembly_status { serial_nbr = NewCode("S"), pallet_nbr = pallet.pallet_nbr, product_code = "M-1", final_grade = "A", Profile = Profile },
                    new assembly_status { serial_nbr = NewCode("S"), pallet_nbr = pallet.pallet_nbr, product_code = "M-1", final_grade = "A", Profile = Profile },
                },
            };
            // The service is opened on the profile's warehouse store, where the application, the
            // pallet and its modules are written.
            using (var service = poly.NewWhService<WhApplyService>(Profile, new OneLanguage(null)))
            {
                // The first submission must succeed. The identical second call below must instead
                // return text containing the refusal.
                Ok(service.GetTypePage(info));
                // One application number is accepted once.
                Assert.Contains("已经申请入库", service.GetTypePage(info));

                // The put-away passes the warehouse key S01 and location key L01, each with its
                // name, followed by the operator and the user key.
                // StockInApplicationIsAcceptedAndPutAway later asserts that both keys were stored
                // on the pallet.
                var found = service.PDAScanInWarehousing(pallet.pallet_nbr, "S01", "成品一库", "L01", "A-01", "tester", "u1", out var error);
                Ok(error);
                Assert.NotNull(found);
                // The pallet is read again by key, so callers see the status and location that the
                // put-away wrote rather than the object built above.
                return service.Get<WhPackPallets>(pallet.Key);
            }
        }

        [Fact]
        public void StockInApplicationIsAcceptedAndPutAway()
        {
            using (var poly = new Service())
            {
                // StockIn has already checked the application and the put-away. The assertions
                // below check what those steps left in the store.
                var pallet = StockIn(poly);
                // Put-away leaves status 2. In the delivery test the same pallet moves to 3 when
                // batched and to 9 when shipped.
                Assert.Equal(2, pallet.status);
                Assert.Equal("S01", pallet.warehouse_key);
                Assert.Equal("L01", pallet.location_key);

                using (var service = poly.NewWhService<WhApplyService>(Profile, new OneLanguage(null)))
                {
                    // The application that the pallet points to by applyKey is marked with status
                    // 1 once it is accepted.
                    Assert.Equal(1, service.Get<WhApply>(pallet.applyKey).status);
                    // Int64() reads the single count that the query returns. Both modules sent
                    // with the application must be stored under the pallet's key.
                    Assert.Equal(2, service.Source.Query("select count(*) from wh_assembly_status where pallet_key = @key", new { key = pallet.Key }).Int64());
                    // The put-away writes exactly one warehousing record for the pallet.
                    Assert.Equal(1, service.Source.Query("select count(*) from wh_warehousing_record where pack_pallet_key = @key", new { key = pallet.Key }).Int64());
                    // The sync client is told to move the MES pallet into stock.
                    Assert.Contains(service.WhTask.GetWhTasksByHandler("PalletStockInUpdate"), x => x.Content.Contains(pallet.pallet_nbr));
                }
            }
        }

        [Fact]
        public void DeliveryOrderBatchIsShippedAndRefusesAPalletTwice()
        {
            using (var poly = new Service())
            {
                // The shipment starts from a pallet that is put away with status 2 and holds 2
                // modules.
                var pallet = StockIn(poly);
                using (var service = poly.NewWhService<WhDeliveryService>(Profile, new OneLanguage(null)))
                {
                    var orderNo = NewCode("D");
                    // NeedNumber = 2 equals the pallet's module count, so the single pallet fills
                    // the order.
                    Ok(service.AddWhDeliveryInfo(new WhDeliveryInfoAddReq { OrderNo = orderNo, Customer = "C1", NeedNumber = 2, DeliveryType = 1, DeliveryTime = "2024-05-01 08:00:00", UserKey = "u1" }));
                    // The order number is new for this run, so Single() finds exactly the row that
                    // this call created.
                    var order = service.Source.Query<WhDeliveryOrder>("select * from wh_delivery_ord where ord_no = @orderNo", new { orderNo }).Single();

                    // One request type serves two calls: without a BatchKey it creates a batch,
                    // and with one it adds to an existing batch.
                    var request = new WhDeliveryPalletAddReq
                    {
                        OrderKey = order.Key,
                        OrderNo = orderNo,
                        BatchNo = "B1",
                        Pallets = new List<PalletBaseInfo> { new PalletBaseInfo { PalletKey = pallet.Key, PalletNo = pallet.pallet_nbr, Number = 2 } },
                    };
                    // Binding the pallet to the new batch moves it from status 2 to 3.
                    Ok(service.CreateBatchWithPallet(request, "u1"));
                    Assert.Equal(3, service.Get<WhPackPallets>(pallet.Key).status);

                    // A pallet already bound to the batch is refused.
                    var batch = service.Source.Query<WhDeliveryBatch>("select * from wh_delivery_batch where ord_key = @key", new { key = order.Key }).Single();
                    // With the batch's key set, the same request now adds the already-bound pallet
                    // to that batch, and the service must return the refusal text.
                    request.BatchKey = batch.Key;
                    Assert.Contains("已并入其他批次", service.BatchAddPallet(request, "u1"));

                    // Unlike the other calls, this one is checked with Assert.Null, so here only
                    // null counts as success.
                    Assert.Null(service.ExecumentDelivery(order.Key, "u1", "tester"));
                    // Shipping sets both the order and its pallet to status 9, and writes one
                    // stock-out record for the pallet.
                    Assert.Equal(9, service.Get<WhDeliveryOrder>(order.Key).status);
                    Assert.Equal(9, service.Get<WhPackPallets>(pallet.Key).status);
                    Assert.Equal(1, service.Source.Query("select count(*) from wh_stock_out_record where pack_pallet_key = @key", new { key = pallet.Key }).Int64());
                }
            }
        }

        [Fact]
        public void BringOutOfAnUnknownPalletLeavesTheListAlone()
        {
            using (var poly = new Service())
            using (var service = poly.NewWhService<WhApplyService>(Profile, new OneLanguage(null)))
            {
                // A pallet taken back from the line side (status -1) and a pallet number nobody knows.
                var pallet = new WhPackPallets { pallet_nbr = NewCode("P"), status = -1, Profile = Profile };
                Ok(service.Source.Insert(pallet));
                // The list is comma-separated: one known pallet followed by a number that exists
                // nowhere. The call must return some error text.
                Assert.False(string.IsNullOrEmpty(service.BringOut(pallet.pallet_nbr + "," + NewCode("P"), "u1", "tester", -2)));
                // The known pallet keeps status -1, so an unknown number in the list stops the
                // whole call rather than letting the known pallet through.
                Assert.Equal(-1, service.Get<WhPackPallets>(pallet.Key).status);
            }
        }

        [Fact]
        public void OutWarehouseDataIsFilteredByWorkOrderWithoutAProfile()
        {
            using (var poly = new Service())
            using (var service = poly.NewWhService<WhWarehouseService>(Profile, new OneLanguage(null)))
            {
                // The row carries a profile, but the query below passes no profile. It filters by
                // work order, and every other filter is left empty.
                var row = new assembly_status_out { serial_nbr = NewCode("S"), workorder = NewCode("W"), profile = Profile };
                Ok(service.Source.Insert(row));
                // The work order is new for this run, so Single() proves the empty filters matched
                // nothing else and the work order alone found the row.
                Assert.Equal(row.serial_nbr, service.getassemblystatusData("", row.workorder, "", "").Single().serial_nbr);
            }
        }

        [Fact]
        public void StockReturnWithoutAWorkshopKeepsThePalletsWarehouse()
        {
            using (var poly = new Service())
            using (var service = poly.NewWhService<WhApplyService>(Profile, new OneLanguage(null)))
            {
                // The return reads the stocks beside the pallets, in the one store a factory has.
                Ok(service.Source.Initialize(typeof(RStock)));
                // This stock's profile is not Profile, but the assertions below still expect its
                // key on both the return record and the pallet.
                var stock = new RStock { Name = "成品三库", Status = 1, Profile = "英利集团" };
                Ok(service.Source.Insert(stock));
                // An empty workshopId is the case this test covers.
                var apply = new WhApply { applyId = NewCode("A"), workshopId = "", applyType = "Mes", Profile = Profile };
                Ok(service.Source.Insert(apply));
                // Status 2 matches what StockIn leaves after a put-away. The pallet names its
                // stock by both key and name.
                var pallet = new WhPackPallets { pallet_nbr = NewCode("P"), applyId = apply.applyId, applyKey = apply.Key, status = 2, warehouse_key = stock.Key, warehouse_name = stock.Name, Profile = Profile };
                Ok(service.Source.Insert(pallet));

                // The return is requested by pallet number and a remark.
                Ok(service.StockReturnOperation(new StockReturnOperationRequest { packpallet = pallet.pallet_nbr, remark = "r" }, "u1", "tester"));
                // Text(0, 0) reads the first column of the first row. The return record names the
                // pallet's own stock as its return warehouse.
                Assert.Equal(stock.Key, service.Source.Query("select re_warehouse_key from wh_stock_return_record where pack_pallet_key = @key", new { key = pallet.Key }).Text(0, 0));
                var returned = service.Get<WhPackPallets>(pallet.Key);
                // After the return the pallet has status -1, the same status the bring-out test
                // starts from, and it keeps its warehouse.
                Assert.Equal(-1, returned.status);
                Assert.Equal(stock.Key, returned.warehouse_key);
            }
        }

        [Fact]
        public void CrossRegionReceiptRefusedByItsNoticeLeavesTheSourcePlantAlone()
        {
            // The source plant is a second factory whose warehouse store, wh_from, is separate
            // from the receiving factory's store.
            const string from = "wms-test-from";
            using (var poly = new Service())
            {
                // The source plant is registered once, and its single source serves as both its
                // finished-goods store and its raw-material store.
                if (poly.GetFactoryByProfile(from) == null)
                {
                    var wh = new Source { Profile = from, Alias = "wh", Type = 1, Address = "127.0.0.1", Store = "wh_from", User = "one", Pass = "one" };
                    Ok(poly.AddSource(wh));
                    Ok(poly.AddFactory(new Factory { Profile = from, Alias = from, WhDB = wh.Key, RmDB = wh.Key }));
                    // Tables are set up again so the newly registered store has the WMS tables
                    // before rows are written into it.
                    using (var mesGroup = OneProgram.GetSource("mes_group"))
                    using (var initializer = new One.MesGroup.Wms.Initializer(mesGroup)) initializer.InitWms();
                }
                // v supplies every SQL parameter. The log key and the pallet key are shared by the
                // rows in both plants, which links a receipt here to its source rows there. The
                // arrival key doubles as the key of the notice detail, the stock and the location.
                var v = new { order = NewCode("YK"), moveIn = NewCode("mi"), moveOut = NewCode("mo"), log = NewCode("cr"), pallet = NewCode("p"), arrival = NewCode("n"), material = NewCode("R"), profile = Profile, from };
                using (var service = poly.NewWhService<WhWarehouseService>(Profile, new OneLanguage(null)))
                {
                    // These raw-material tables are created in the receiving plant's warehouse
                    // store, where the receipt reads them.
                    foreach (var type in new[] { typeof(RmNoticeOfArrivalDetail), typeof(RMaterial), typeof(RStock), typeof(RStockLocation) }) Ok(service.Source.Initialize(type));
                    // The notice plans 1 module, and the pallet holds 2.
                    Assert.True(service.Source.Execute("insert into rm_notice_of_arrival_detail (_key, _flag, material_code, planArrivalNumber, receiveArrivalNumber) values (@arrival, 1, @material, 1, 0); insert into rm_material (_key, _flag, Code) values (@material, 1, @material); insert into rm_stock (_key, _flag, Name, Status) values (@arrival, 1, '成品一库', 1); insert into rm_stock_location (_key, _flag, LocationName) values (@arrival, 1, 'A-01'); insert into wh_move_order (_key, _flag, moveorder, rm_profile, type, status, out_factory, user_key) values (@moveIn, 1, @order, @profile, 1, 0, @from, 'u1'); insert into wh_cr_movepallet_log (_key, _flag, local_factory, receive_factory, pallet_key, pallet_nbr, crmoveorder_key, status, pallet_qty) values (@log, 1, @from, @profile, @pallet, @pallet, @moveIn, 0, 2)", v).Success);
                    // The source plant gets an outgoing move order (type 0) with the same order
                    // number, a log with the same key, the pallet at status 21 holding 2 modules,
                    // and two assembly rows whose keys and serials are the pallet code followed by
                    // "1" and "2".
                    using (var wh = poly.GetSource(poly.GetFactoryByProfile(from).WhDB).Connect())
                        Assert.True(wh.Execute("insert into wh_move_order (_key, _flag, moveorder, rm_profile, type, status) values (@moveOut, 1, @order, @from, 0, 0); insert into wh_cr_movepallet_log (_key, _flag, local_factory, pallet_key, crmoveorder_key, status, pallet_qty) values (@log, 1, @from, @pallet, @moveOut, 0, 2); insert into wh_pack_pallets (_key, _flag, _profile, pallet_nbr, status, pallet_qty) values (@pallet, 1, @from, @pallet, 21, 2); insert into wh_assembly_status (_key, _flag, pallet_key, pallet_nbr, serial_nbr) values (concat(@pallet, '1'), 1, @pallet, @pallet, concat(@pallet, '1')), (concat(@pallet, '2'), 1, @pallet, @pallet, concat(@pallet, '2'))", v).Success);
                    // Each call passes identical arguments: the log key, the arrival key in
                    // several positions, the order number, the operator and a receipt time.
                    string Receive() => service.ReciveCRMovePalletLogStatus(Profile, new[] { v.log }, v.arrival, v.arrival, new[] { v.order }, v.arrival, "u1", "tester", "", "2024-05-03 08:00:00");
                    // This returns the source plant's pallet, log and move-order statuses joined
                    // by "|". Before any receipt it reads "21|0|0".
                    string SourceState()
                    {
                        using (var wh = poly.GetSource(poly.GetFactoryByProfile(from).WhDB).Connect())
                            return wh.Query("select concat(p.status, '|', l.status, '|', o.status) from wh_pack_pallets p, wh_cr_movepallet_log l, wh_move_order o where p._key = @pallet and l._key = @log and o._key = @moveOut", v).Text(0, 0);
                    }

                    // With a plan of 1 and a pallet of 2 the service throws rather than returning
                    // text. The message must contain the quantity-check wording.
                    Assert.Contains("小于收货数量", Assert.ThrowsAny<Exception>(() => Receive()).Message);
                    // The source plant's rows are unchanged after the refusal, so a refused
                    // receipt leaves no partial update there.
                    Assert.Equal("21|0|0", SourceState());
                    // With room in the plan the receipt goes through, and the source plant's rows go with it.
                    Assert.True(service.Source.Execute("update rm_notice_of_arrival_detail set planArrivalNumber = 10 where _key = @arrival", v).Success);
                    // A plan of 10 covers the 2 modules. Receive returns null, and the source
                    // plant's statuses become "22|1|1".
                    Assert.Null(Receive());
                    Assert.Equal("22|1|1", SourceState());
                }
            }
        }

        [Fact]
        public void ArrivalNoticeIsReceivedIntoABatchUpToItsPlan()
        {
            var documentNo = NewCode("N");
            // The plan of 10 sets the limit for the two receipts below.
            var detail = new RmNoticeOfArrivalDetail { document_no = documentNo, sale_order = "PO-1", material_code = NewCode("R"), planArrivalNumber = 10, Profile = Profile };
            using (var poly = new Service())
            using (var rm = poly.RmDB(Profile))
            {
                // The key is fixed before the insert, because Receive sends detail.Key as
                // Noticedetailkey.
                detail.ResetKey();
                Ok(rm.Insert(detail));
            }

            // This builds one receipt line against the notice detail, with a new batch number and
            // the quantity given as text.
            addOAInfo Receive(string number) => new addOAInfo
            {
                OAData = new RmOAInfo { DocumentNo = documentNo, SaleOrder = "PO-1" },
                DataList = new List<EditRMaterialBatchDetailModel>
                {
                    new EditRMaterialBatchDetailModel { MaterialCode = detail.material_code, MaterialTypeId = "T1", Number = NewCode("B"), ReceiveNum = number, Noticedetailkey = detail.Key, StockId = "RS1" },
                },
            };

            using (var service = new RmMaterialBatchService())
            {
                // 6 of the planned 10 are received, which leaves room for 4 more.
                Ok(service.AddOABatch(Receive("6"), Profile, "u1"));
                using (var rm = new Service().RmDB(Profile))
                {
                    // The new batch is found by the notice detail's key. It stores the received 6,
                    // status 1, and the notice's document number as AllocationNo.
                    var batch = rm.Query<RMaterialBatch>("select * from rm_material_batch where Noticedetailkey = @key", new { key = detail.Key }).Single();
                    Assert.Equal(6, batch.FormerReceiveNum);
                    Assert.Equal(1, batch.Status);
                    Assert.Equal(documentNo, batch.AllocationNo);
                }
                // 6 received of a plan of 10: 5 more would pass the plan.
                Assert.Equal("收货数量超出计划收货数量", service.AddOABatch(Receive("5"), Profile, "u1"));
            }
        }

        [Fact]
        public void PendingApplicationIsListedWithItsPallets()
        {
            using (var poly = new Service())
            {
                // The application and its pallet come from StockIn and are still pending a
                // stock-in confirmation.
                var pallet = StockIn(poly);
                using (var service = poly.NewWhService<WhApplyService>(Profile, new OneLanguage(null)))
                {
                    // The list joins rm_options in the warehouse's own store.
                    Ok(service.Source.Initialize(typeof(ROptions)));
                    // As MES sends them: the pallet names its application, which has no project yet (nor, out of NCC, a user nick).
                    var apply = service.Get<WhApply>(pallet.applyKey);
                    // The pallet takes the application's applyId, which the listing filters and
                    // joins by.
                    pallet.applyId = apply.applyId;
                    Ok(service.Source.Update(pallet));
                    // The arguments are list type "1", page 1 of size 10, and the application
                    // number as the filter.
                    var page = service.GetTypePage("1", 1, 10, apply.applyId);
                    // Exactly one row comes back for the new application, and its figures come
                    // from the pallet: palletqty 2 and product M-1.
                    var row = Assert.Single(page.DataList);
                    Assert.Equal(apply.applyId, row.applyId);
                    // Total counts matching rows across all pages. Here it matches the single row
                    // on the page.
                    Assert.Equal(1, page.Total);
                    Assert.Equal(2, row.palletqty);
                    Assert.Equal("M-1", row.product_code);
                }
            }
        }

        [Fact]
        public void OtherStockInIsListedWithItsStockInTime()
        {
            using (var poly = new Service())
            using (var service = poly.NewWhService<WhDeliveryService>(Profile, new OneLanguage(null)))
            {
                // The bill as its import leaves it: an other stock-in type (4A), a warehouse and its location, one module.
                Ok(service.Source.Initialize(typeof(ROptions)));
                // The bill's type is this option row, which carries code 4A.
                var type = new ROptions { Code = "4A-01", ncc_code = "4A", Profile = Profile };
                Ok(service.Source.Insert(type));
                var stock = new RStock { Code = "S02", Name = "成品二库", Profile = Profile };
                var location = new RStockLocation { LocationName = "B-01", Profile = Profile };
                // The stock and location go into the raw-material store, while the bill and its
                // entry stay in the warehouse store.
                using (var rm = poly.RmDB(Profile)) { Ok(rm.Insert(stock)); Ok(rm.Insert(location)); }
                // The bill refers to its type, stock and location by key, and starts with status
                // 1.
                var bill = new WhOtherStockIn { bill_no = NewCode("QT"), bill_type = type.Key, stock_id = stock.Key, stock_id_loc_id = location.Key, status = 1, Profile = Profile };
                Ok(service.Source.Insert(bill));
                Ok(service.Source.Insert(new WhOtherStockInEntry { bill_key = bill.Key, bill_no = bill.bill_no, serial_nbr = NewCode("S"), pallet_nbr = NewCode("P"), product_code = "M-1", final_grade = "A", Profile = Profile }));
                // The confirmation passes the bill number, the stock-in time as text, and the user
                // that RegisterByUserPass returns for a newly registered keeper.
                using (var account = new One.MesGroup.Account.Service())
                    Ok(service.WhOtherStockIn(bill.bill_no, "2026-12-14 15:00:00", account.RegisterByUserPass(NewCode("u"), "secret-1", 1, null, "Keeper", "", "", null)));
                // The listing runs through the application service with list type "2", filtered by
                // bill number. The bill shows exactly the stock-in time given when it was
                // confirmed.
                using (var applies = poly.NewWhService<WhApplyService>(Profile, new OneLanguage(null)))
                    Assert.Equal("2026-12-14 15:00:00", Assert.Single(applies.GetTypePage("2", 1, 10, bill.bill_no).DataList).stockinTime);
            }
        }

        [Theory]
        [InlineData("jalvirio", "IR")]
        [InlineData("telvofen", "CR")]
        [InlineData("alralor", "SCRK")]
        public async System.Threading.Tasks.Task StockInKeepsItsConfirmationTimeBesideTheErpNumber(string profile, string number)
        {
            // Each case runs once per InlineData row: a profile name and the prefix its ERP number
            // must start with.
            using (var poly = new Service())
            {
                // StockIn supplies the application and pallet that the confirmation below sends to
                // the ERP stub.
                var pallet = StockIn(poly);
                // Jalvirio takes the application's material, an item it knows, and the serials' test data from the factory's MES;
                // Velvetor the factory's organisation, a work order of it and an applicant with a work code; VelriVex the work order as the group MES holds it, and an in-stock type, colour and current grade.
                var factory = poly.GetFactoryByProfile(Profile);
                // A MES source is added and linked only when the factory has none, so repeated
                // runs reuse the first one.
                var mes = new Source { Profile = Profile, Type = 1, Address = "127.0.0.1", Store = "mes_main", User = "one", Pass = "one" };
                if (string.IsNullOrEmpty(factory.MesDB)) { Ok(poly.AddSource(mes)); Ok(poly.SetFactoryMesDB(factory.Key, mes.Key)); }
                // This material code matches what is set on the application below.
                using (var rm = poly.RmDB(Profile)) Ok(rm.Insert(new RMaterial { Code = "10.01.545.A", Profile = Profile }));
                // Only the second profile uses its own work order. The other two share the first
                // one.
                var workorder = profile == "telvofen" ? "MO-LP-0001" : "MO-JX-0001";
                using (var mesGroup = OneProgram.GetSource("mes_group"))
                {
                    // Message is empty when the update succeeds, so Ok can check it.
                    Ok(mesGroup.Execute("update _poly_fectory set _code = 'LP01' where _key = @key", new { key = factory.Key }).Message);
                    Ok(mesGroup.Initialize(typeof(One.MesGroup.Business.Biz_WorkOrder)));
                    // The work order is stored with fixed Id and EntryId values for the
                    // confirmation to look up.
                    Ok(mesGroup.Insert(new One.MesGroup.Business.Biz_WorkOrder { WoCode = workorder, Profile = Profile, Id = "100001", EntryId = "100101" }));
                }
                var applicant = NewCode("a");
                // The applicant has a work code, and their user name is set on the application
                // below.
                using (var account = new One.MesGroup.Account.Service()) account.RegisterByUserPass(applicant, "secret-1", 1, null, "Applicant", "E0301", "", null);
                // One temporary config per profile, so each case writes its own file.
                var json = Path.Combine(Path.GetTempPath(), "t011-" + profile + ".json");
                // This copy of the default config swaps "test" for the profile and fills the empty
                // settings object. The space-separated list is split, and each "k=v" becomes
                // "\"k\": \"v\"". For example, "a=b" turns into "\"a\": \"b\"" before the pieces
                // are joined with commas.
                File.WriteAllText(json, File.ReadAllText("One/One.json").Replace("\"test\"", "\"" + profile + "\"").Replace("\"settings\": { }", "\"settings\": { " + string.Join(", ",
                    ("jalvirio-erp-site=http://127.0.0.1:8095 jalvirio-erp-realm=R jalvirio-erp-consumer-key=K jalvirio-erp-consumer-secret=KS jalvirio-erp-access-token=T jalvirio-erp-token-secret=TS "
                    + "jalvirio-erp-script-inf05=705 jalvirio-erp-script-inf10=717 jalvirio-erp-script-inf11=711 jalvirio-erp-script-inf13=716 jalvirio-erp-script-inf15=722 velvetor-erp-url=http://127.0.0.1:8098/ERPAPI "
                    + "kingdee-galaxy-proxyurl=http://127.0.0.1:8534/ kingdee-galaxy-serverurl=http://127.0.0.1:8534/k3cloud/ kingdee-galaxy-acctid=galaxy-acct kingdee-galaxy-username=mes kingdee-galaxy-appid=galaxy-app kingdee-galaxy-appsec=galaxy-secret")
                    .Split(' ').Select(x => "\"" + x.Replace("=", "\": \"") + "\"")) + " }"));
                // This changes the process-wide configuration for the rest of this test. The next
                // test's constructor reloads the default file.
                OneProgram.Initialize(json);
                // The stub server that matches the profile is started on the address the settings
                // above point to. Its handle is kept so it can be stopped afterwards.
                var erp = profile == "jalvirio" ? JalvirioErpServer.Program.Start("http://127.0.0.1:8095", Path.Combine(AppContext.BaseDirectory, "jalvirio.json"), 705, "K", "KS", "T", "TS")
                    : profile == "telvofen" ? VelvetorErpServer.Program.Start("http://127.0.0.1:8098", Path.Combine(AppContext.BaseDirectory, "velvetor.json"))
                    : KingdeeGalaxyServer.Program.Start("http://127.0.0.1:8534", Path.Combine(AppContext.BaseDirectory, "kingdee.json"));
                // The finally block stops the stub even when an assertion fails, so the next case
                // can start its own server.
                try
                {
                    using (var service = poly.NewWhService<WhApplyService>(Profile, new OneLanguage(null)))
                    {
                        var apply = service.Get<WhApply>(pallet.applyKey);
                        // The application gets the material, the registered applicant and the out
                        // type that the confirmation reads.
                        apply.MaterialCode = "10.01.545.A";
                        apply.userName = applicant;
                        apply.nccOutType = "1";
                        Ok(service.Source.Update(apply));
                        // The pallet gets the work order inserted above, plus a colour and a
                        // current grade.
                        pallet.workorder = workorder; pallet.mod_color = "DB"; pallet.current_grade = "I1";
                        Ok(service.Source.Update(pallet));
                        // The confirmation passes "2", the operator, the confirmation time as text
                        // and "D01".
                        Ok(service.ConfirmWarehousing(apply.Key, "2", "u1", "tester", "2024-05-01 08:00:00", "D01"));
                        apply = service.Get<WhApply>(apply.Key);
                        // The confirmation time is stored as given, and the ERP number starts with
                        // the case's prefix.
                        Assert.Equal("2024-05-01 08:00:00", apply.confirmStockInTime);
                        Assert.StartsWith(number, apply.nccStorageInCode);
                    }
                }
                finally { await erp.StopAsync(); }
            }
        }

        /// <summary>
        /// Each call opens the raw-material store and closes it again. ToArray puts the rows in an
        /// array before the store is disposed.
        /// </summary>
        static T[] RmRows<T>(string sql, object args) where T : class, new()
        {
            using (var poly = new Service()) using (var rm = poly.RmDB(Profile)) return rm.Query<T>(sql, args).ToArray();
        }

        /// <summary>
        /// Records are inserted in the order given. Ok fails the test at the first insert that
        /// returns an error, so later records are not inserted.
        /// </summary>
        static void RmInsert(params Apewer.Source.Record[] records)
        {
            using (var poly = new Service()) using (var rm = poly.RmDB(Profile)) foreach (var r in records) Ok(rm.Insert(r));
        }

        [Fact]
        public void ReturnWarehousePageKeepsOnlyTheBatchAskedFor()
        {
            // Both batches match on every field except their number, so only the number filter can
            // tell them apart.
            RMaterialBatch Batch() => new RMaterialBatch { Number = NewCode("B"), MaterialCode = "R-1", Status = 5, StockNum = 3, FormerReceiveNum = 3, SupplierId = "", AgentSupplierId = "", Profile = Profile };
            var batch = Batch();
            // The extra batch must be filtered out rather than returned too.
            RmInsert(batch, Batch());
            using (var service = new RmReturnWareHouseService())
                Assert.Equal(batch.Key, Assert.Single(service.GetReturnWareHouse(Profile, null, null, null, batch.Number, 1, 1000).DataList).Id);
        }

        [Fact]
        public void SupplierIsEditedKeepingItsCode()
        {
            // The model has no Id, so the first save creates the supplier.
            var model = new EditSupplierModel { Code = NewCode("V"), Name = "供应商", Type = "1", Status = 1 };
            using (var service = new RmSupplierService())
            {
                Ok(service.SaveAbleSupplier(model, "u1", "tester"));
                // The Id is looked up by the supplier's code, so the second save edits the same
                // supplier with a new phone number.
                model.Id = service.GetPage(Profile).Single(x => x.Code == model.Code).Id;
                model.Telephone = "0512-1234";
                Ok(service.SaveAbleSupplier(model, "u1", "tester"));
            }
        }

        [Fact]
        public void BatchesBookedTogetherGetALogRowEach()
        {
            // The two batches are built the same way apart from their numbers and keys.
            RMaterialBatch Batch() => new RMaterialBatch { Number = NewCode("B"), MaterialTypeId = "T1", FormerReceiveNum = 2, Profile = Profile };
            var (a, b) = (Batch(), Batch());
            RmInsert(a, b);
            using (var account = new One.MesGroup.Account.Service())
            using (var service = new RmMaterialService())
                Ok(service.BatchInHousing(Profile, account.RegisterByUserPass(NewCode("u"), "secret-1", 1, null, "Keeper", "", "", null), a.Key + "," + b.Key, "", ""));
            // One log row per batch, each with a key of its own.
            Assert.Equal(2, RmRows<RStockInLog>("select * from rm_stock_in_log where BatchId in (@a, @b)", new { a = a.Key, b = b.Key }).Select(x => x.Key).Distinct().Count());
        }

        [Fact]
        public void ApprovalStoppedByAnUnknownSupplierLeavesTheAllocationPending()
        {
            // The allocation starts pending with status 1. Its edit row names a supplier that
            // exists nowhere.
            var allocation = new RRegionAllocations { AllocationNo = NewCode("DB"), Status = 1, Profile = Profile };
            RmInsert(allocation, new RRegionAllocationEdit { AllocationNo = allocation.AllocationNo, MaterialName = "玻璃", Num = "5", SupplierName = NewCode("无此供应商"), Profile = Profile });
            using (var service = new RmRegionAllocationService())
                Assert.StartsWith("请维护供应商", service.GetApproved(Profile, allocation.AllocationNo, "S1", "L1", "u1", 2));
            // The allocation still has status 1 afterwards, so the refused approval changed
            // nothing.
            Assert.Equal(1, RmRows<RRegionAllocations>("select * from rm_region_allocation where AllocationNo = @no", new { no = allocation.AllocationNo }).Single().Status);
        }

        [Fact]
        public void SubBatchesAreAddedAndUpdatedTogether()
        {
            // The parent batch holds 10. Its existing sub-batch holds 4 and is valid.
            var batch = new RMaterialBatch { Number = NewCode("B"), MaterialTypeId = "T1", FormerReceiveNum = 10, Profile = Profile };
            var sub = new RMaterialSubBatch { BatchId = batch.Key, SubNumber = NewCode("S"), Num = 4, StockNum = 4, IsValid = 1, Profile = Profile };
            RmInsert(batch, sub);
            var (added, renamed) = (NewCode("S"), NewCode("S"));
            // The list mixes one new entry without an Id (2 units) and the existing sub-batch,
            // addressed by its key with a new number and the same 4.
            var list = new List<RMaterialSubBatchInfo> { new RMaterialSubBatchInfo { SubNumber = added, Num = 2 }, new RMaterialSubBatchInfo { Id = sub.Key, SubNumber = renamed, Num = 4 } };
            using (var service = new RmMaterialBatchService())
                Ok(service.AddSubBatch(Profile, new One.MesGroup.Account.User(), new AddSubBatchModel { Id = batch.Key, SubBatchList = list }));
            // The existing sub-batch keeps its key and takes the new number.
            Assert.Equal(renamed, RmRows<RMaterialSubBatch>("select * from rm_material_sub_batch where _key = @key", new { key = sub.Key }).Single().SubNumber);
            // Only the added sub-batch gets a receiving log row under its number.
            Assert.Single(RmRows<RReceivingLog>("select * from rm_receiving_log where SubNumber = @sub", new { sub = added }));
        }

        [Fact]
        public void ReturnBillDetailListsOnlyItsOwnPallets()
        {
            // The pallet and return-bill tables are created in the raw-material store, where the
            // detail query reads them.
            using (var poly = new Service()) using (var rm = poly.RmDB(Profile))
                foreach (var type in new[] { typeof(WhPackPallets), typeof(WhReturnBill), typeof(WhReturnBillEntry) }) Ok(rm.Initialize(type));
            // Status -2 is set on both pallets, so status alone cannot separate them.
            WhPackPallets Pallet() => new WhPackPallets { pallet_nbr = NewCode("P"), status = -2, Profile = Profile };
            var (bill, other, pallet, otherPallet) = (new WhReturnBill { BillNo = NewCode("CGTH"), Profile = Profile }, new WhReturnBill { BillNo = NewCode("CGTH"), Profile = Profile }, Pallet(), Pallet());
            // Each bill gets one entry pointing to its own pallet.
            RmInsert(bill, other, pallet, otherPallet, new WhReturnBillEntry { ParentKey = bill.Key, PalletKey = pallet.Key, Profile = Profile }, new WhReturnBillEntry { ParentKey = other.Key, PalletKey = otherPallet.Key, Profile = Profile });
            using (var service = new RmMaterialService())
                Assert.Equal(pallet.Key, Assert.Single(service.GetCGReturnFinishedRecordDetail(Profile, bill.Key)).Key);
        }

        [Fact]
        public void CheckRulesLeftOutOfAnUpdateAreDeleted()
        {
            UpdateMaterialCheckRuleDetailModel Rule(string name) => new UpdateMaterialCheckRuleDetailModel { RuleName = name, RuleType = "1" };
            // A new material type Id, given two rules and no rule Ids.
            var model = new UpdateMaterialCheckRuleModel { profile = Profile, Id = NewCode("T"), Detail = new List<UpdateMaterialCheckRuleDetailModel> { Rule("长度"), Rule("宽度") } };
            using (var service = new RmMaterialTypeService())
            {
                Ok(service.UpdateCheckRule(model));
                // The second update lists only a third rule, so the two earlier rules are left
                // out.
                model.Detail = new List<UpdateMaterialCheckRuleDetailModel> { Rule("厚度") };
                Ok(service.UpdateCheckRule(model));
            }
            // Only the rule named in the last update remains for the type.
            Assert.Equal("厚度", Assert.Single(RmRows<RCheckRules>("select * from rm_check_rules where MaterialTypeId = @id", new { id = model.Id })).RuleName);
        }

        [Fact]
        public void NewMaterialKeepsItsMinimumStock()
        {
            // The minimum stock of 50 sits beside a price and a maximum.
            var model = new EditRMaterialModel { profile = Profile, Code = NewCode("R"), Description = "玻璃", MaterialTypeId = "T1", Status = 1, MinRetailPrice = 2, MinStockNum = 50, MaxStockNum = 500 };
            using (var service = new RmMaterialService()) Ok(service.SaveMaterial(model, "u1", "tester"));
            // The saved material is found by its new code and keeps the minimum of 50.
            Assert.Equal(50, RmRows<RMaterial>("select * from rm_material where Code = @code", new { code = model.Code }).Single().MinStockNum);
        }

        [Fact]
        public void UnconfirmedStockInReturnIsListed()
        {
            // The return bill has type "0" and is never confirmed.
            var bill = new ROtherStockinReturn { bill_no = NewCode("TH"), bill_type = "0", Profile = Profile };
            // The returns' confirm log, whose table no record of the build makes.
            using (var poly = new Service()) using (var rm = poly.RmDB(Profile))
                Ok(rm.Execute("create table if not exists rm_other_stockin_return_log (_key varchar(191), _flag int, bill_no varchar(191), action varchar(191), NccReturnNO varchar(191))").Message);
            // The bill is inserted after the log table exists.
            RmInsert(bill);
            using (var service = new RmMaterialService())
                Assert.Contains(service.GetROtherStockInListReturn(Profile, null), x => x.bill_no == bill.bill_no);
        }

        [Fact]
        public void CheckRulesAreStoredOnceEach()
        {
            // One rule is sent first, still without an Id.
            var model = new UpdateMaterialCheckRuleModel { profile = Profile, Id = NewCode("T"), Detail = new List<UpdateMaterialCheckRuleDetailModel> { new UpdateMaterialCheckRuleDetailModel { RuleName = "长度", RuleType = "1" } } };
            using (var service = new RmMaterialTypeService())
            {
                Ok(service.UpdateCheckRule(model));
                // The stored rule's key is given back to the first entry, so the second update
                // treats it as existing rather than new.
                model.Detail[0].Id = RmRows<RCheckRules>("select * from rm_check_rules where MaterialTypeId = @id", new { id = model.Id }).Single().Key;
                // Only the added rule has no Id.
                model.Detail.Add(new UpdateMaterialCheckRuleDetailModel { RuleName = "宽度", RuleType = "1" });
                Ok(service.UpdateCheckRule(model));
            }
            // Two rows remain: the existing rule is updated, not stored a second time.
            Assert.Equal(2, RmRows<RCheckRules>("select * from rm_check_rules where MaterialTypeId = @id", new { id = model.Id }).Length);
        }

        [Fact]
        public void ConfirmedOutsourcedIssueCutsItsBatchOnce()
        {
            // The supplier is saved through the service, and its Id is then read back by code for
            // the slip entry.
            var supplier = new EditSupplierModel { Code = NewCode("V"), Name = "委外商", Type = "1", Status = 1 };
            using (var suppliers = new RmSupplierService())
            {
                Ok(suppliers.SaveAbleSupplier(supplier, "u1", "tester"));
                supplier.Id = suppliers.GetPage(Profile).Single(x => x.Code == supplier.Code).Id;
            }
            var material = new RMaterial { Code = NewCode("R"), Profile = Profile };
            // The batch holds 100 and has status 5.
            var batch = new RMaterialBatch { Number = NewCode("B"), MaterialCode = material.Code, Status = 5, StockNum = 100, FormerReceiveNum = 100, Profile = Profile };
            RmInsert(material, batch);
            // The slip's entry log, whose table no record of the build makes.
            using (var poly = new Service()) using (var rm = poly.RmDB(Profile))
                Ok(rm.Execute("create table if not exists ROtherStockOutEntryLog (action text, batch_no text, material_code text, material_type_name text, operator_code text, operator_name text, parent_key text, remark text, sendInfo_key text, sendInfo_UniqueCode text, specification text, stock_loc_name text, stock_name text, supplier text, unit text, stockout_qty double)").Message);
            // One entry takes 20 from the batch, naming the supplier both as supplier and as
            // agent.
            var entry = new RWyStockOutEntryAuthorizedState { batch_no = batch.Number, material_code = material.Code, stockout_qty = 20, supplier_key = supplier.Id, agentSupplier_key = supplier.Id, life_date = "2026-12-01" };
            using (var service = new RmMaterialService())
            {
                // Saving the slip takes its 20 off the batch; confirming it takes nothing more.
                Ok(service.InsertWyStockOut(Profile, new RWyStockOut { bill_no = NewCode("WW"), bill_date = "2026-12-01", status = "0" }, new[] { entry }, out var key));
                // 100 - 20 = 80 left once the slip is saved.
                Assert.Equal(80, RmRows<RMaterialBatch>("select * from rm_material_batch where _key = @key", new { key = batch.Key }).Single().StockNum);
                Ok(service.passWyStockOut(Profile, key));
            }
            // After confirmation the batch still holds 80, so the 20 was taken off once only.
            Assert.Equal(80, RmRows<RMaterialBatch>("select * from rm_material_batch where _key = @key", new { key = batch.Key }).Single().StockNum);
        }

        [Fact]
        public void StockOutOfAnIssuedBatchIsNotVoided()
        {
            // The parent batch has status 6.
            var batch = new RMaterialBatch { Number = NewCode("B"), Status = 6, Profile = Profile };
            // The stock-out log is active with status 2 and a quantity of 4.
            var log = new RStockOutLog { BatchId = batch.Key, BatchNumber = batch.Number, Status = 2, StockOutQty = 4, Profile = Profile };
            RmInsert(batch, log);
            using (var service = new RmPhotovolTaicmaterialsService())
                Assert.Equal("该子批号的母批已经出库", service.DeleteWOStockOut(Profile, log.Key));
            // The log is still active with status 2, so the refused void left it untouched.
            Assert.Equal(2, RmRows<RStockOutLog>("select * from rm_stock_out_log where _key = @key and _flag = 1", new { key = log.Key }).Single().Status);
        }

        [Fact]
        public void CheckPlanAndItsDetailAreDeletedOnceEach()
        {
            using (var poly = new Service())
            using (var service = poly.NewWhService<WhApplyService>(Profile, new OneLanguage(null)))
            {
                var name = NewCode("PL");
                // The plan is found by its new name, and its key is then needed for the detail.
                Ok(service.AddWhCheckPlanInfo(new PlanApply { plan_name = name, plan_begin_time = "2026-12-01", plan_end_time = "2026-12-31", username = "u1" }));
                var plan = service.Source.Query<WhCheckPlan>("select * from wh_checkplan where plan_name = @name", new { name }).Single();
                // One detail line, with a new stock key and location key.
                Ok(service.AddPlanMessage(new AddPlanApplyMessage { plan_key = plan.Key, plan_name = name, stockList = new List<AddPlanApplyMessage.StockItem> { new AddPlanApplyMessage.StockItem { stock_key = NewCode("S"), stock_name = "成品一库", location_key = NewCode("L"), location_name = "A-01" } } }));
                // The detail is found by its plan's key, and Single() expects the one line just
                // added.
                var detail = service.Source.Query<WhCheckPlanMessage>("select * from wh_checkplan_message where plan_key = @key", new { key = plan.Key }).Single();
                // Each is deleted once; a second delete is told it is gone.
                Ok(service.PlanMessageDelete(detail.Key));
                Assert.Equal("该盘点计划不存在盘点明细，无法操作", service.PlanMessageDelete(detail.Key));
                Ok(service.PlanDelete(plan.Key));
                Assert.Equal("该盘点计划不存在，无法操作", service.PlanDelete(plan.Key));
            }
        }

        [Fact]
        public void OtherStockInImportedIntoItsBillIsConfirmedWithIt()
        {
            using (var poly = new Service())
            using (var service = poly.NewWhService<WhDeliveryService>(Profile, new OneLanguage(null)))
            {
                // The import takes the factory's company code, an other stock-in type (4A), a warehouse and its location.
                using (var mesGroup = OneProgram.GetSource("mes_group"))
                    Ok(mesGroup.Execute("update _poly_fectory set oa_companycode = 'C01' where _profile = @profile", new { profile = Profile }).Message);
                // Type, stock and location are set up as in the other stock-in listing test.
                Ok(service.Source.Initialize(typeof(ROptions)));
                var type = new ROptions { Code = "4A-01", ncc_code = "4A", Profile = Profile };
                Ok(service.Source.Insert(type));
                var stock = new RStock { Code = "S02", Name = "成品二库", Profile = Profile };
                var location = new RStockLocation { LocationName = "B-01", Profile = Profile };
                using (var rm = poly.RmDB(Profile)) { Ok(rm.Insert(stock)); Ok(rm.Insert(location)); }
                // A bill template that refers to the type, stock and location by key. billNo is
                // empty for a new bill.
                WhOtherStockIn Bill(string billNo) => new WhOtherStockIn { bill_no = billNo, bill_type = type.Key, stock_id = stock.Key, stock_id_loc_id = location.Key, bill_date = "2026-12-14" };
                // Each call gives a new module on a new pallet.
                List<WhOtherStockInEntry> Entries() => new List<WhOtherStockInEntry> { new WhOtherStockInEntry { serial_nbr = NewCode("S"), pallet_nbr = NewCode("P"), product_code = "M-1", final_grade = "A" } };
                using (var account = new One.MesGroup.Account.Service())
                {
                    var user = account.RegisterByUserPass(NewCode("u"), "secret-1", 1, null, "Keeper", "", "", null);
                    // A new bill, then a second pallet imported into it; confirming stocks in both.
                    var bill = Bill("");
                    // After this call the code reads bill.bill_no and bill.Key from the same
                    // object, which the import has filled in.
                    Ok(service.WhOtherStockInImport(bill, Entries(), user));
                    var more = Entries();
                    // Importing with the existing number adds the second pallet to that bill
                    // instead of starting another bill.
                    Ok(service.WhOtherStockInImport(Bill(bill.bill_no), more, user));
                    // The bill now counts 2 pallets.
                    Assert.Equal(2, service.Get<WhOtherStockIn>(bill.Key).pallet_count);
                    // Confirming creates a pack pallet for each imported pallet, both carrying the
                    // bill number as applyId.
                    Ok(service.WhOtherStockIn(bill.bill_no, "2026-12-14 15:00:00", user));
                    Assert.Equal(2, service.Source.Query("select count(*) from wh_pack_pallets where applyId = @no", new { no = bill.bill_no }).Int64());
                }
            }
        }

        [Fact]
        public void OtherStockOutDeleteTellsAPalletNotPutBack()
        {
            using (var poly = new Service())
            using (var service = poly.NewWhService<WhDeliveryService>(Profile, new OneLanguage(null)))
            using (var account = new One.MesGroup.Account.Service())
            {
                // The keeper is newly registered and used for both deletes.
                var user = account.RegisterByUserPass(NewCode("u"), "secret-1", 1, null, "Keeper", "", "", null);
                // The line's pallet is not in the warehouse's pallets, so it cannot be put back in stock.
                var bill = new WhOtherStockOut { bill_no = NewCode("QC"), status = 1, Profile = Profile };
                // The pallet key is new, so no pallet in the warehouse store matches it.
                var entry = new WhOtherStockOutEntry { parent_key = bill.Key, pallet_key = NewCode("K"), pallet_nbr = NewCode("P"), Profile = Profile };
                Ok(service.Source.Insert(bill));
                Ok(service.Source.Insert(entry));
                // Deleting the entry and deleting the whole bill both return the same failure.
                Assert.Equal("托盘退回失败", service.WhOtherStockOutEntryDelete(entry.Key, user));
                Assert.Equal("托盘退回失败", service.WhOtherStockOutDelete(bill.Key, user));
                // Flag is still 1 on the entry and the bill afterwards, so neither delete took
                // effect.
                Assert.Equal(1, service.Get<WhOtherStockOutEntry>(entry.Key).Flag);
                Assert.Equal(1, service.Get<WhOtherStockOut>(bill.Key).Flag);
            }
        }

        [Fact]
        public void OtherStockInImportRefusesASerialOfAnotherBill()
        {
            using (var poly = new Service())
            using (var service = poly.NewWhService<WhDeliveryService>(Profile, new OneLanguage(null)))
            using (var account = new One.MesGroup.Account.Service())
            {
                // The import reads the factory's company code, so the code is set first in the
                // group database.
                using (var mesGroup = OneProgram.GetSource("mes_group"))
                    Ok(mesGroup.Execute("update _poly_fectory set oa_companycode = 'C01' where _profile = @profile", new { profile = Profile }).Message);
                Ok(service.Source.Initialize(typeof(ROptions)));
                var type = new ROptions { Code = "4A-01", ncc_code = "4A", Profile = Profile };
                Ok(service.Source.Insert(type));
                var stock = new RStock { Code = "S02", Name = "成品二库", Profile = Profile };
                var location = new RStockLocation { LocationName = "B-01", Profile = Profile };
                using (var rm = poly.RmDB(Profile)) { Ok(rm.Insert(stock)); Ok(rm.Insert(location)); }
                // The keeper is newly registered for the imports and the confirmation below.
                var user = account.RegisterByUserPass(NewCode("u"), "secret-1", 1, null, "Keeper", "", "", null);
                // Every Import call reuses this serial with a new pallet number.
                var serial = NewCode("S");
                string Import() => service.WhOtherStockInImport(new WhOtherStockIn { bill_type = type.Key, stock_id = stock.Key, stock_id_loc_id = location.Key, bill_date = "2026-12-14" },
                    new List<WhOtherStockInEntry> { new WhOtherStockInEntry { serial_nbr = serial, pallet_nbr = NewCode("P"), product_code = "M-1", final_grade = "A" } }, user);
                // The module is on a new bill already; a second new bill is refused it.
                Ok(Import());
                // Assert.Throws needs exactly Exception, not a subclass. The second import throws
                // the duplicate-serial message.
                Assert.Equal("组件号存在重复请检查", Assert.Throws<Exception>(Import).Message);
                // A confirmed bill takes no more modules: its confirmation would never stock them in.
                var bill = service.Source.Query<WhOtherStockIn>("select * from wh_other_stockin where _flag = 1 and bill_no = (select bill_no from wh_other_stockin_entry where serial_nbr = @serial)", new { serial }).Single();
                // The bill that took the serial is confirmed.
                Ok(service.WhOtherStockIn(bill.bill_no, "2026-12-14 15:00:00", user));
                // Importing into the confirmed bill by its number throws with the bill-missing
                // message.
                Assert.Equal("单据不存在", Assert.Throws<Exception>(() => service.WhOtherStockInImport(new WhOtherStockIn { bill_no = bill.bill_no, bill_type = type.Key, stock_id = stock.Key, stock_id_loc_id = location.Key },
                    new List<WhOtherStockInEntry> { new WhOtherStockInEntry { serial_nbr = NewCode("S"), pallet_nbr = NewCode("P"), product_code = "M-1", final_grade = "A" } }, user)).Message);
            }
        }

        [Fact]
        public void PendingOtherStockOutIsDeletedUnderNcc()
        {
            using (var poly = new Service())
            using (var service = poly.NewWhService<WhDeliveryService>(Profile, new OneLanguage(null)))
            using (var account = new One.MesGroup.Account.Service())
            {
                // The bill starts with status 1 and no confirmation.
                var user = account.RegisterByUserPass(NewCode("u"), "secret-1", 1, null, "Keeper", "", "", null);
                // The bill is inserted directly, so nothing was ever sent for it.
                var bill = new WhOtherStockOut { bill_no = NewCode("QC"), status = 1, Profile = Profile };
                Ok(service.Source.Insert(bill));
                // Under telratra the NCC is asked to cancel only what a confirmation made; this bill was never confirmed.
                var json = Path.Combine(Path.GetTempPath(), "wms-telratra.json");
                // Only the profile name is replaced. The settings stay as in the default file.
                File.WriteAllText(json, File.ReadAllText("One/One.json").Replace("\"test\"", "\"telratra\""));
                // The default config is put back by the next test's constructor.
                OneProgram.Initialize(json);
                // The delete succeeds, and afterwards Get finds no bill by that key.
                Ok(service.WhOtherStockOutDelete(bill.Key, user));
                Assert.Null(service.Get<WhOtherStockOut>(bill.Key));
            }
        }
    }
}
