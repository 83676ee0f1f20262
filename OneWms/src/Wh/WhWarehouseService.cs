using Apewer;
using Newtonsoft.Json;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using Department = One.MesGroup.Business.Department;
using One.MesGroup.VelriVex;
using One.MesGroup.Velvetor;
using One.MesGroup.Poly;
using One.Wms.Rm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace One.Wms.Wh
{
    /// <summary>
    /// Uses unqualified members such as Source, Lang, Profile, Execute, Query and Log. Every
    /// accessor below is built from Source and Lang, so the plant whose store this service is bound
    /// to decides which database is read and written.
    /// </summary>
    public class WhWarehouseService : WhService
    {
        /// <summary>
        /// Despite the name, no paging happens here: the accessor's list for the given stockrole is
        /// returned as it is. GetPackPalletPage is the method that slices results into pages.
        /// </summary>
        public List<WhPackPallets> GetTypePage(string stockrole)
        {
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);

            // The stockrole value is handed to the accessor unchanged. Any filtering by role
            // happens in the accessor's query and not in this service.
            return dstDao.GetPackpalletInWarehouse(stockrole);
        }

        /// <summary>
        /// Returns the whole filtered list for mode and stockrole. It calls the same accessor query
        /// as GetPackPalletPage but skips the slicing, which suits callers that export or count
        /// every row.
        /// </summary>
        public List<WhPackPallets> GetPackPalletAll(GetPackPalletPageMode mode, string stockrole)
        {
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);

            return dstDao.GetPackpalletInPage(mode, stockrole);
        }

        /// <summary>
        /// Pages in memory. The accessor returns every matching pallet, and CommonModel.ToPageList
        /// then cuts out the requested page. The cost of a page therefore grows with the full match
        /// count and not with the page size.
        /// </summary>
        public PageItem<WhPackPallets> GetPackPalletPage(GetPackPalletPageMode mode, string stockrole)
        {
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);
            // Full result set, loaded before any paging. Large warehouses load every match on each
            // page request.
            List<WhPackPallets> list = dstDao.GetPackpalletInPage(mode, stockrole);

            PageItem<WhPackPallets> result = new PageItem<WhPackPallets>();
            // Starts at 0. ToPageList writes the full match count into it through ref, and that
            // count becomes Total, so the client can compute the page count from Total and
            // PageSize.
            int totalCount = 0;
            // page and pagesize are passed straight from the request. Their base (first page 0 or
            // 1) and their range checks belong to ToPageList.
            result.DataList = CommonModel.ToPageList<WhPackPallets>(list, mode.page, mode.pagesize, ref totalCount);
            // Page and PageSize echo the request, so the response describes the slice it carries
            // even when the slice is short or empty.
            result.Page = mode.page;
            result.PageSize = mode.pagesize;
            result.Total = totalCount;

            return result;
        }

        /// <summary>
        /// 修改入库库位
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string ChangeWarehousing(InwareHouseRequest data, string name, string userKey)
        {
            // This one accessor runs the transaction below, and the catch block of the ERP step
            // reuses it for the statements that put the pallets back.
            var accessor = new WhWarehouseAccessor(Source, Lang);

            try
            {
                // A target stock id is required before anything is read or written. data.location
                // is used here without a null test, so a null location raises an exception that
                // the outer catch returns as message text.
                if (data.location.StockId.IsEmpty())
                {
                    // Returned as a localized message with no change made. Lang.First takes a
                    // message number plus fallback text, as in every other localized message in
                    // this method.
                    return Lang.First(320142, "请选择有效仓库");
                }

                // The current user is read with the second argument false. The user's workcode is
                // later sent to the ERP transfer, so an unknown userKey fails before the ERP step
                // and the outer catch returns the message.
                var user = Poly.Account.GetUser(userKey, false);
                using var service = new One.MesGroup.Business.Service();
                string cdptid = service.GetDepartmentById(user.department)?.departmentcode;
                string billdate = DateTime.Now.Lucid(true, true, true, false);
                // Builds the inside of an IN list. Each key is escaped by SqlText and joined with
                // ','. For keys A and B the text is A','B, which the statement wraps as ('A','B').
                // An empty pallet list gives ('') and matches no row.
                var key = string.Join("','", data.pack_palletList.Select(S => SqlText(S.Key)));
                // One statement moves every selected pallet to the new warehouse and location. It
                // runs inside the transaction below, before any change record is inserted, so a
                // failed update leaves the records unwritten.
                string sql = $"update  [wh_pack_pallets] set warehouse_name ='{SqlText(data.location?.Name)}', warehouse_key= '{SqlText(data.location?.StockId)}', location_name='{SqlText(data.location?.LocationName)}', location_key='{SqlText(data.location?.Id)}' WHERE _key in ('{key}') ";
                string ncclog = string.Empty;
                var rkeys = new List<string>();

                var factories = Poly.ListFactory().ToList();
                var PalletList = data.pack_palletList;
                var nccBody = new List<object>();
                string cwarehouseid = "";
                RmSuppliers[] suppliers = null;
                List<Factory> factorylist;
                using (var polyService = new One.MesGroup.Poly.Service())
                {
                    suppliers = polyService.Business.ListSupplier(false, true).ToRmSuppliers();
                    factorylist = polyService.ListFactory().ToList();
                }

                // One change record per pallet, with Flag 1 and change_type 1. Each record holds
                // the new place from data.location and the previous place read from the item as
                // the caller sent it. DeleteChangeWareHouse later reads from_location_key to move
                // the pallet back, and getWHMovePalletRecord filters on change_type 1.
                List<WhWarehousingRecord> records = new List<WhWarehousingRecord>();
                foreach (var item in PalletList)
                {
                    records.Add(new WhWarehousingRecord
                    {
                        Flag = 1,
                        pack_pallet_key = item.Key,
                        pack_pallet = item.pallet_nbr,
                        warehouse_key = data.location?.StockId,
                        warehouse_name = data.location?.Name,
                        location_key = data.location?.Id,
                        location_name = data.location?.LocationName,
                        from_location_key = item.location_key,
                        from_location_name = item.location_name,
                        from_warehouse_key = item.warehouse_key,
                        from_warehouse_name = item.warehouse_name,
                        create_id = userKey,
                        create_name = name,
                        change_type = 1
                    });
                }
                // Keys are read from the record objects before Insert runs. They are used after
                // the transaction to find these same rows for the ERP result update and for the
                // _flag = 2 mark in the ERP failure path.
                rkeys = records.Select(x => x.Key).ToList();
                // The callback returns null on success or error text. A non-empty text stops the
                // method and is returned to the caller as is, before the ERP step, so the ERP step
                // never runs for a move that did not save.
                string tranErr = accessor.InTransaction(() =>
                {
                    var dstDao = accessor;
                    // Runs the prepared multi-pallet update first. If it fails, the callback
                    // returns at once and no change record is inserted.
                    var upRecord = dstDao.Execute(sql);
                    if (!upRecord.Success)
                    {
                        // The accessor's message is appended to a localized prefix so the caller
                        // sees the database reason.
                        return Lang.First(320064, "托盘状态回写错误，") + upRecord.Message;
                    }

                    // ---- inser record ----
                    foreach (var item in records)
                    {
                        // Insert returns empty text on success and error text otherwise, as every
                        // insert check in this file assumes. The first failed record ends the loop
                        // and its text is returned from the callback.
                        string recID = dstDao.Insert<WhWarehousingRecord>(item);
                        if (!recID.IsEmpty())
                        {
                            return Lang.First(320064, "托盘状态回写错误，") + recID;
                        }
                    }

                    return null;
                });
                // Covers both the update failure and the insert failures returned from the
                // callback.
                if (!tranErr.IsEmpty())
                {
                    return tranErr;
                }

                if (!ncclog.IsEmpty())
                {
                    try
                    {
                        Execute(ncclog);
                    }
                    catch (Exception ex)
                    {
                        Apewer.Logger.Write("NCC保存回写失败", ex.Message);
                    }
                }

                // ---- ERP ----
                try
                {
                    // Two optional ERP back ends are checked in turn, each through its static
                    // Required flag. A failure from either is thrown so that the catch block below
                    // puts the pallets back and the outer catch returns the ERP message.
                    if (One.MesGroup.Velvetor.ErpService.Required)
                    {
                        // The factory for this service's Profile selects the ERP connection. The
                        // accessor-like ErpService is disposed by using once the call returns.
                        using (var erpService = new One.MesGroup.Velvetor.ErpService(Poly.GetFactory(Profile), Lang))
                        {
                            // The transfer receives the pallet list, the target location and the
                            // current user's workcode. A false Status is turned into an exception
                            // carrying the ERP message.
                            One.MesGroup.Velvetor.ErpResponse rt = erpService.CreateTransferInSV(data.pack_palletList, data.location, user.workcode);
                            if (!rt.Status)
                            {
                                throw new Exception(Lang.First(320156, "ERP接口返回错误：{0}", rt.Msg));
                            }
                        }
                    }
                    if (One.MesGroup.VelriVex.ErpService.Required)
                    {
                        // ErpTransfer returns error text, empty on success, and hands back a
                        // source code through the out parameter. The code is stored on the change
                        // records of this call.
                        string rt = new One.MesGroup.VelriVex.ErpService(Poly.GetFactory(Profile)).ErpTransfer(data.location.StockId, data.location.Id, data.pack_palletList, out string returnSourceCode);

                        if (rt.NotEmpty())
                        {
                            throw new Exception(Lang.First(320156, "ERP接口返回错误：{0}", rt));
                        }

                        // Marks the change records just inserted with the returned code and
                        // NccResult 2. Both values are escaped with SqlText, and the keys come
                        // from rkeys collected before the transaction. This runs after the
                        // transaction call has returned.
                        string sql1 = "update [wh_warehousing_record] set NccReturnNO='" + SqlText(returnSourceCode) + "',NccResult=2  where _key in ('" + string.Join("','", rkeys.Select(k => SqlText(k))) + "');";
                        Execute(sql1);
                    }
                }
                catch (Exception ex)
                {

                    // Reached when either ERP call fails or the result update throws. It builds
                    // one update per pallet that restores the warehouse and location the item
                    // carried on input, because the move statement has already been run by the
                    // transaction above.
                    string updStr = string.Empty;
                    foreach (var item in data.pack_palletList)
                    {
                        // Restores each pallet's old place from the request item itself, not from
                        // the stored change record. The restored values are only as accurate as
                        // the item fields the caller sent.
                        updStr += $"update  [wh_pack_pallets] set warehouse_name ='{SqlText(item.warehouse_name)}', warehouse_key= '{SqlText(item.warehouse_key)}', location_name='{SqlText(item.location_name)}', location_key='{SqlText(item.location_key)}' WHERE _key = '{SqlText(item.Key)}';";
                    }
                    // The change records of this call get _flag 2 instead of being deleted, so the
                    // attempt stays in the table under that flag.
                    string recordFlag = "update wh_warehousing_record set _flag = 2 where _key in ('" + string.Join("','", rkeys.Select(k => SqlText(k))) + "')";
                    // The restore statements run on the same accessor but outside any transaction
                    // started here. Their results are not checked before the rethrow.
                    accessor.Execute(updStr);
                    accessor.Execute(recordFlag);
                    // Rethrown after the restore statements so the outer catch returns the ERP
                    // text as this method's result.
                    throw ex;
                }

                // null means success. Every failure path above ends in returned message text,
                // including exceptions caught by the outer catch.
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// 删除改换库位
        /// </summary>
        /// <returns></returns>
        public string DeleteChangeWareHouse(string profile, string key, string name, string userKey)
        {
            // Opens an RmMaterialBatchAccessor on the profile argument rather than on the
            // service's Source, for the reads and the transaction alike. using disposes it once
            // the transaction has returned.
            using (var dstDao = new RmMaterialBatchAccessor(profile, Lang))
            {
                // key names the change record to undo. The pallet is sent back to that record's
                // from location, and a record that does not exist gives a localized message.
                WhWarehousingRecord record = dstDao.Get<WhWarehousingRecord>(key);
                if (record == null)
                {
                    return Lang.First(320132, "记录获取失败。");
                }
                //托盘信息
                WhPackPallets pallets = dstDao.Get<WhPackPallets>(record.pack_pallet_key);
                if (pallets == null)
                {
                    return Lang.First(320133, "托盘信息查询失败。");
                }
                // Only a pallet with status 2 can be moved back. Any other status returns a
                // message with nothing written.
                if (pallets.status != 2)
                {
                    return Lang.First(320134, "当前托盘无法操作。");
                }

                // 目标库位
                var location = dstDao.Get<RStockLocation>(record.from_location_key);
                // The record's old location must still exist, because its capacity and stock are
                // needed below.
                if (location == null)
                {
                    return Lang.First(320135, "库位查询失败。");
                }

                //目标库位仓库
                var warehouse = dstDao.Get<RStock>(location.StockId);

                // Reads the current stock at the target location. Item1 is the quantity, and a
                // non-blank Item2 is error text returned unchanged.
                var invTuple = dstDao.GetLocatoinInventory(record.from_location_key);
                if (!string.IsNullOrWhiteSpace(invTuple.Item2))
                {
                    return invTuple.Item2;
                }

                // Capacity check. With 30 units at the location, a 25-unit pallet and FullNumber
                // 50, the sum 30 + 25 = 55 exceeds 50 and the move back is refused. A sum equal to
                // FullNumber is still accepted.
                int invNum = invTuple.Item1;

                // 判断库位物料数量
                if (invNum + pallets.pallet_qty > location.FullNumber)
                {
                    return Lang.First(320136, "库位库存将满，无法操作。");
                }


                // The text returned from the callback becomes the method's result: null on
                // success, or the error from the update or the insert.
                return dstDao.InTransaction(() =>
                {
                    //修改托盘仓库库位信息
                    string sql = $"update  [wh_pack_pallets] set warehouse_name ='{SqlText(warehouse?.Name)}', warehouse_key= '{SqlText(location?.StockId)}', location_name='{SqlText(location?.LocationName)}', location_key='{SqlText(location?.Key)}' WHERE _key = '{SqlText(pallets.Key)}' ";
                    // Moves the pallet to the record's old location. warehouse may be null when
                    // the location's StockId has no stock row; SqlText then yields null, and
                    // interpolation writes it as an empty name.
                    var upRecord = dstDao.Execute(sql);
                    if (!upRecord.Success)
                    {
                        // A failed update returns before the new record is inserted.
                        return Lang.First(320064, "托盘状态回写错误，") + upRecord.Message;
                    }
                    // A new change record is written rather than editing the old one. Its target
                    // is the restored location and its from side is the old record's target, so
                    // the history shows the reverse move with change_type 1 as a separate entry.
                    var warehousingRecord = new WhWarehousingRecord
                    {
                        pack_pallet_key = pallets.Key,
                        pack_pallet = pallets.pallet_nbr,
                        warehouse_key = location?.StockId,
                        warehouse_name = warehouse?.Name,
                        location_key = location?.Key,
                        location_name = location?.LocationName,

                        from_location_key = record.location_key,
                        from_location_name = record.location_name,
                        from_warehouse_key = record.warehouse_key,
                        from_warehouse_name = record.warehouse_name,

                        create_id = userKey,
                        create_name = name,
                        change_type = 1
                    };

                    // ---- inser record ----
                    string recID = dstDao.Insert<WhWarehousingRecord>(warehousingRecord);
                    // Empty text from Insert means success, and the callback then returns null.
                    if (!recID.IsEmpty())
                    {
                        return Lang.First(320064, "托盘状态回写错误，") + recID;
                    }
                    else
                    {
                        return null;
                    }

                });
            }
        }

        /// <summary>
        /// 查询变更记录
        /// </summary>
        /// <returns></returns>
        public List<WhWarehousingRecord> getWHMovePalletRecord(string pallet, string stockKey, string locationKey)
        {
            // Reads change records with a SQL filter on change_type 1 only. The other filters run
            // in memory on the loaded list.
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);
            List<WhWarehousingRecord> list = new List<WhWarehousingRecord>();
            // Loads every change_type 1 record before filtering. Each filter below applies only
            // when its argument is non-empty, and the filters combine with AND.
            list = dstDao.Query<WhWarehousingRecord>("select * from wh_warehousing_record where change_type = 1").ToList();
            if (pallet.NotEmpty())
            {
                // Substring match on the pallet number: a search for P12 keeps both P123 and AP12.
                list = list.Where(x => x.pack_pallet.IndexOf(pallet) > -1).ToList();
            }
            if (stockKey.NotEmpty())
            {
                // A record matches a stock when the pallet was moved into it or out of it. A move
                // inside one stock matches through both fields.
                list = list.Where(x => x.warehouse_key == stockKey || x.from_warehouse_key == stockKey).ToList();
            }

            if (locationKey.NotEmpty())
            {
                // Same either-side rule for locations, so a location's history lists both arrivals
                // and departures.
                list = list.Where(x => x.from_location_key == locationKey || x.location_key == locationKey).ToList();
            }
            // Newest first by Created.
            return list.OrderByDescending(x => x.Created).ToList();
        }

        /// <summary>
        /// 跨区调拨发起申请
        /// </summary>
        /// <returns></returns>
        public string InsertCRMovePalletLog(string profile, string batch_key, string factorykey, string[] palletkeys, string operator_code, string operator_name, string crmorder, string reMark)
        {
            // factorykey names the receiving plant. Its WhDB picks the store where the incoming
            // order and the incoming log rows are written. These lookups sit outside the try, so a
            // failure in them is thrown to the caller instead of returned as text.
            Factory factory = Poly.GetFactoryByKey(factorykey);
            Source source = Poly.GetSource(factory.WhDB);
            // profile names the sending plant. Its oa_companycode, or its Profile when the code is
            // null, prefixes the order number: X with company code C01 becomes C01_X.
            Factory outFactory = Poly.GetFactoryByProfile(profile);
            crmorder = (outFactory.oa_companycode ?? outFactory.Profile) + "_" + crmorder;
            // An empty key array returns a message before any reads. A null array would throw here
            // instead.
            if (palletkeys.Length == 0)
            {
                return "请选择托盘";
            }
            // Set only after the incoming order has been inserted in the receiving store. The
            // catch block deletes the incoming order by this key, because that insert went through
            // another accessor and lies outside dstDao's transaction.
            string inMoveOrderKey = string.Empty;
            try
            {
                // The sending plant's records live in this service's Source. profile is expected
                // to be the plant this service is bound to.
                var dstDao = new WhWarehouseAccessor(Source, Lang);
                // Pallet rows for the chosen keys. An empty result makes the transaction throw
                // below.
                List<WhPackPallets> res = dstDao.getPalletInfoList(palletkeys).Distinct().ToList();
                // The batch detail and its delivery order must both exist before anything is
                // written. Either one missing throws, and the catch turns it into returned text.
                WhOADeliveryOrdDetail batchdata = dstDao.GetDeliverDetailBykey(batch_key);
                if (batchdata.IsNull())
                {
                    throw new Exception("无批次信息");
                }
                if (dstDao.GetDeliverOrderBykey(batchdata.OrdNoKey).IsNull())
                {
                    throw new Exception("无发货单信息");
                }
                // All writes to this store happen in this callback. Returned text is rethrown
                // after the call and thrown exceptions go to the outer catch, so both paths run
                // the cleanup of the incoming order.
                string tranErr = dstDao.InTransaction(() =>
                {
                    if (res.Count > 0)
                    {
                        // An existing order with the same prefixed number stops the request as a
                        // duplicate, so each number can be applied for once.
                        List<WhMoveOrder> moveOutOrders = dstDao.getMoveInfoList(crmorder).ToList();

                        if (moveOutOrders.Count <= 0)
                        {
                            // Outgoing order in the sending store: type 0, status 0, Profile is
                            // the sending profile, and batch_key and material_code tie it to the
                            // batch.
                            WhMoveOrder moveouorder = new WhMoveOrder
                            {
                                moveorder = crmorder, Profile = profile, status = 0, type = 0, user_key = operator_code, user_name = operator_name, remark = reMark, create_time = DateTime.Now.Lucid(true), batch_key = batch_key,
                                material_code = batchdata.MaterialCode,
                            };
                            // Empty text means the insert worked. Any other text aborts with the
                            // order number in the message.
                            if (!dstDao.Insert<WhMoveOrder>(moveouorder, true).IsEmpty())
                            {
                                throw new Exception("移库单号" + crmorder + "插入移出厂区失败");
                            }
                            // Read back by number to get the stored key. That key links the
                            // incoming order through OutOrderKey.
                            WhMoveOrder upmoveouorder = dstDao.getMoveInfoList(crmorder).FirstOrDefault();
                            // A second accessor on the receiving plant's store. It is disposed
                            // right after the incoming order is written, before the log rows are
                            // built.
                            using (var dstDao2 = new WhWarehouseAccessor(source.Connect(), Lang))
                            {
                                // Incoming order: type 1. Profile is the receiving plant, and
                                // out_factory is this service's Profile rather than the profile
                                // argument. The receive and undo paths later find the sending
                                // plant's store through out_factory.
                                WhMoveOrder moveorder = new WhMoveOrder
                                {
                                    moveorder = crmorder,
                                    Profile = factory.Profile,
                                    status = 0,
                                    type = 1,
                                    user_key = operator_code,
                                    user_name = operator_name,
                                    create_time = DateTime.Now.Lucid(true),
                                    batch_key = batch_key,
                                    remark = reMark,
                                    out_factory = Profile,
                                    OutOrderKey = upmoveouorder.Key,
                                    material_code = batchdata.MaterialCode,
                                };
                                if (!dstDao2.Insert<WhMoveOrder>(moveorder, true).IsEmpty())
                                {
                                    throw new Exception("移库单号" + crmorder + "插入移入厂区失败");
                                }
                                // Kept so the catch block can remove this order if a later step
                                // fails.
                                inMoveOrderKey = moveorder.Key;
                            }

                        }
                        else
                        {
                            // Thrown inside the callback. The catch block still runs its delete,
                            // which at this point has no incoming order key to remove.
                            throw new Exception("移库单号重复");
                        }
                        // Read again after creation. outOrder.Key becomes crmoveorder_key on the
                        // outgoing log rows.
                        WhMoveOrder outOrder = dstDao.getMoveInfoList(crmorder).FirstOrDefault();
                        if (outOrder.IsNull())
                        {
                            throw new Exception("移库单创建失败");

                        }
                        List<CrossRegionMovePalletLog> CrossRegionMovePalletLogList = new List<CrossRegionMovePalletLog>();
                        // Total module quantity of the chosen pallets. It is checked against what
                        // the batch still allows and then recorded on the batch by
                        // UpdateOADeliver.
                        int sumnum = res.Sum(x => x.pallet_qty);
                        foreach (var item in res)
                        {

                            // Snapshot of the pallet's attributes in a log row with status 0. The
                            // receiving side later builds its new pallet rows from these log
                            // fields, so a field not copied here does not reach the received
                            // pallet.
                            CrossRegionMovePalletLog crossRegion = new CrossRegionMovePalletLog
                            {
                                local_factory = profile,
                                stock_key = item.warehouse_key,
                                stock_name = item.warehouse_name,
                                location_key = item.location_key,
                                location_name = item.location_name,
                                receive_factory = factory.Profile,
                                status = 0,
                                operator_code = operator_code,
                                operator_name = operator_name,
                                crmoveorder_key = outOrder.Key,
                                pallet_key = item.Key,
                                pallet_nbr = item.pallet_nbr,
                                ord_code = item.ord_code,
                                customer = item.customer,
                                customerdesc = item.customerdesc,
                                wks_id = item.wks_id,
                                pallet_qty = item.pallet_qty,
                                pack_date = item.pack_date,
                                product_code = item.product_code,
                                workorder = item.workorder,
                                mark_label = item.mark_label,
                                power_grade = item.power_grade,
                                final_grade = item.final_grade,
                                current_grade = item.current_grade,
                                crys_type_desc = item.crys_type_desc,
                                cell_qty = item.cell_qty,
                                mod_spec_value = item.mod_spec_value,
                                cell_color = item.cell_color,
                                tpt_type = 0,
                                is_bond = 0,
                                bonded_code = item.bonded_code,
                                pitch_hole = item.pitch_hole,
                                jbox_type = item.jbox_type,
                                cell_crys_type_id = item.cell_crys_type_id,
                                container_nbr = item.container_nbr,
                                shelve_code = item.shelve_code,
                                workorder_original = item.workorder_original,
                                packrule_string = item.packrule_string,
                                product_code_original = item.product_code_original,
                                power_grade_group_id = item.power_grade_group_id,
                                mod_color = item.mod_color,
                                end_time = item.end_time,
                                check_nbr = item.check_nbr,
                                check_status = item.check_status,
                                check_status_desc = item.check_status_desc,
                                check_nickname = item.check_nickname,
                                check_create_date = item.check_create_date,
                                pallet_station = item.pallet_station,
                                frame_length_desc = item.frame_length_desc,
                                oba_spot_check = item.oba_spot_check,
                                is_DownGradePack = item.is_DownGradePack,
                                is_DownshiftPack = false,
                                FullNumber = item.FullNumber,
                                Operators = item.Operators,
                            };

                            //修改托盘状态
                            if (!dstDao.SetColumn<WhPackPallets>(nameof(WhPackPallets.status), item.Key, 21).IsEmpty())
                            {
                                // Thrown when the pallet's status cannot be set to 21. Status 21
                                // is what the receive path advances to 22 and what
                                // RevertCRMovePalletStatus restores.
                                throw new Exception("托盘" + item.pallet_nbr + "更新状态失败");
                            }
                            // Log rows are only collected here and inserted after every pallet's
                            // status has been set.
                            CrossRegionMovePalletLogList.Add(crossRegion);
                        }
                        foreach (var item in CrossRegionMovePalletLogList)
                        {
                            // Inserted through Source directly rather than dstDao. The first
                            // failure is logged with the order number and returned from the
                            // callback, which then becomes an exception after the call.
                            string reInsert = Source.Insert(item, null, true);
                            if (Apewer.TextUtility.NotEmpty(reInsert))
                            {
                                Apewer.Logger.Write("InsertCRMovePalletLog", crmorder, "跨区域调拨写入移出托盘", "插入失败。", reInsert);
                                return reInsert;
                            }
                        }
                        // A null delivered count counts as 0 for the remaining-quantity check.
                        if (batchdata.deliver_num.IsNull())
                        {
                            batchdata.deliver_num = 0;
                        }
                        // Number 100 with 80 delivered leaves 20, so moving 30 fails and moving
                        // exactly 20 passes. The check comes after the pallet statuses and
                        // outgoing log rows have been written in this callback.
                        if (batchdata.Number - batchdata.deliver_num < sumnum)
                        {
                            throw new Exception($"待移库数量为{batchdata.Number - batchdata.deliver_num},小于移库数量{sumnum}");
                        }

                        // Records sumnum against the batch. RevertCRMovePalletStatus and
                        // DeleteCRMovePalletStatus later take the same quantity back through
                        // DecrementOADeliverNum.
                        dstDao.UpdateOADeliver(batch_key, sumnum);
                        // Reopens the receiving store to write the incoming log rows under the
                        // incoming order found by the same number.
                        using (var dstDao2 = new WhWarehouseAccessor(source.Connect(), Lang))
                        {
                            WhMoveOrder upmoveinorder = dstDao2.getMoveInfoList(crmorder).FirstOrDefault();

                            // Counts down per pallet for the receiving-side log text: with 3
                            // pallets the log lines show 2, 1 and 0 remaining.
                            int i = res.Count;
                            List<CrossRegionMovePalletLog> CrossRegionMovePalletLogList2 = new List<CrossRegionMovePalletLog>();
                            foreach (var item in res)
                            {

                                // Same field copy as the outgoing rows. The only difference is
                                // crmoveorder_key, which points at the incoming order in the
                                // receiving store.
                                CrossRegionMovePalletLog crossRegion = new CrossRegionMovePalletLog
                                {
                                    local_factory = profile,
                                    stock_key = item.warehouse_key,
                                    stock_name = item.warehouse_name,
                                    location_key = item.location_key,
                                    location_name = item.location_name,
                                    receive_factory = factory.Profile,
                                    status = 0,
                                    operator_code = operator_code,
                                    operator_name = operator_name,
                                    crmoveorder_key = upmoveinorder.Key,
                                    pallet_key = item.Key,
                                    pallet_nbr = item.pallet_nbr,
                                    ord_code = item.ord_code,
                                    customer = item.customer,
                                    customerdesc = item.customerdesc,
                                    wks_id = item.wks_id,
                                    pallet_qty = item.pallet_qty,
                                    pack_date = item.pack_date,
                                    product_code = item.product_code,
                                    workorder = item.workorder,
                                    mark_label = item.mark_label,
                                    power_grade = item.power_grade,
                                    final_grade = item.final_grade,
                                    current_grade = item.current_grade,
                                    crys_type_desc = item.crys_type_desc,
                                    cell_qty = item.cell_qty,
                                    mod_spec_value = item.mod_spec_value,
                                    cell_color = item.cell_color,
                                    tpt_type = 0,
                                    is_bond = 0,
                                    bonded_code = item.bonded_code,
                                    pitch_hole = item.pitch_hole,
                                    jbox_type = item.jbox_type,
                                    cell_crys_type_id = item.cell_crys_type_id,
                                    container_nbr = item.container_nbr,
                                    shelve_code = item.shelve_code,
                                    workorder_original = item.workorder_original,
                                    packrule_string = item.packrule_string,
                                    product_code_original = item.product_code_original,
                                    power_grade_group_id = item.power_grade_group_id,
                                    mod_color = item.mod_color,
                                    end_time = item.end_time,
                                    check_nbr = item.check_nbr,
                                    check_status = item.check_status,
                                    check_status_desc = item.check_status_desc,
                                    check_nickname = item.check_nickname,
                                    check_create_date = item.check_create_date,
                                    pallet_station = item.pallet_station,
                                    frame_length_desc = item.frame_length_desc,
                                    oba_spot_check = item.oba_spot_check,
                                    is_DownGradePack = item.is_DownGradePack,
                                    is_DownshiftPack = false,
                                    FullNumber = item.FullNumber,
                                    Operators = item.Operators,
                                };

                                i--;
                                // Two log lines per pallet: one in this plant through this.Log,
                                // one in the receiving plant's store through WhService.Log with
                                // that store's Source and profile.
                                this.Log("pallet", "成品跨区域移库申请出库", item.pallet_nbr, item.Key, 0, "InsertCRMovePalletLog", operator_code);

                                WhService.Log(dstDao2.Source, factory.Profile, "pallet", "成品跨区域移库申请入库", item.pallet_nbr, item.Key, 0, $"剩余数量{i}", operator_code);
                                CrossRegionMovePalletLogList2.Add(crossRegion);
                            }

                            foreach (var item in CrossRegionMovePalletLogList2)
                            {
                                // Incoming log rows go through dstDao2, so they land in the
                                // receiving store. The first failure is logged and returned as
                                // error text.
                                string reInsert = dstDao2.Insert(item);
                                if (Apewer.TextUtility.NotEmpty(reInsert))
                                {
                                    Apewer.Logger.Write("InsertCRMovePalletLog", crmorder, "跨区域调拨写入移入托盘", "插入失败。", reInsert);
                                    return reInsert;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No pallet rows were found for the given keys.
                        throw new Exception("获取托盘信息失败");
                    }
                    return null;
                });
                // Error text returned from the callback is turned into an exception so the catch
                // block handles it like a thrown failure.
                if (!tranErr.IsEmpty())
                {
                    throw new Exception(tranErr);
                }
            }
            catch (Exception ex)
            {
                // Cleanup on failure: opens the receiving store again and removes the incoming
                // order by the remembered key. When the failure came before that order existed,
                // inMoveOrderKey is still empty.
                using (var destDaoClear = new WhWarehouseAccessor(source.Connect(), Lang))
                {
                    destDaoClear.Delete<WhMoveOrder>(inMoveOrderKey);
                }
                // Failures reach the caller as message text. null below means success.
                return ex.Message();
            }

            return null;
        }
        /// <summary>
        /// 跨区调拨发起申请
        /// </summary>
        /// <returns></returns>
        public string InsertCRMoveOrder(string profile, string factorykey, string batch_key, string crmorder, string operator_code, string operator_name)
        {
            // Creates only the paired outgoing and incoming orders, without pallets, log rows or
            // quantity updates, unlike InsertCRMovePalletLog. crmorder is used as given, with no
            // company prefix.
            Logger.Write("InsertCRMoveOrder", "Begin", profile, crmorder, batch_key, operator_name);
            // The receiving plant from factorykey decides the second store. A failed lookup here
            // is outside the try and is thrown.
            Factory factory = Poly.GetFactoryByKey(factorykey);
            Source source = Poly.GetSource(factory.WhDB);
            try
            {
                var dstDao = new WhWarehouseAccessor(Source, Lang);
                // The batch must exist. Its material code is copied onto both orders.
                WhOADeliveryOrdDetail batchdata = dstDao.GetDeliverDetailBykey(batch_key);
                if (batchdata.IsNull())
                {
                    throw new Exception("无批次信息");
                }
                // The duplicate check runs before the transaction. An existing number throws
                // inside the callback.
                List<WhMoveOrder> res = dstDao.getMoveInfoList(crmorder).ToList();
                // The text returned by the callback is not kept here. Only exceptions reach the
                // catch and become the result.
                dstDao.InTransaction(() =>
                {
                    if (res.Count <= 0)
                    {
                        WhMoveOrder moveouorder = new WhMoveOrder
                        {
                            moveorder = crmorder,
                            Profile = profile,
                            status = 0,
                            type = 0,
                            user_key = operator_code,
                            user_name = operator_name,
                            create_time = DateTime.Now.Lucid(true),
                            batch_key = batch_key,
                            material_code = batchdata.MaterialCode,
                        };
                        // Outgoing order in this store: type 0, status 0, with the profile
                        // argument as Profile.
                        if (!dstDao.Insert(moveouorder, true).IsEmpty())
                        {
                            throw new Exception("移库单号" + crmorder + "插入移出厂区失败");
                        }
                        using (var dstDao2 = new WhWarehouseAccessor(source.Connect(), Lang))
                        {
                            if (res.Count <= 0)
                            {
                                // The incoming order links to the outgoing one through
                                // OutOrderKey, taken from the object just inserted rather than
                                // read back by number.
                                WhMoveOrder moveorder = new WhMoveOrder
                                {
                                    moveorder = crmorder,
                                    Profile = factory.Profile,
                                    status = 0,
                                    type = 1,
                                    user_key = operator_code,
                                    user_name = operator_name,
                                    create_time = DateTime.Now.Lucid(true),
                                    batch_key = batch_key,
                                    out_factory = Profile,
                                    OutOrderKey = moveouorder.Key,
                                    material_code = batchdata.MaterialCode,
                                };
                                if (!dstDao2.Insert(moveorder, true).IsEmpty())
                                {
                                    throw new Exception("移库单号" + crmorder + "插入移入厂区失败");
                                }
                            }

                        }

                    }
                    else
                    {
                        // Thrown when the number already exists in this store. The catch turns it
                        // into returned text.
                        throw new Exception("移库单号重复");
                    }
                    return null;
                });
            }
            catch (Exception ex)
            {
                // Errors are returned as message text, and null below means both orders were
                // written.
                return ex.Message();
            }

            return null;
        }

        /// <summary>
        /// Passes null as the pallet key filter, so only profile and status narrow the log rows.
        /// </summary>
        public List<CrossRegionMovePalletLog> getCRMovePalletLog(string profile, string status)
        {
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);

            return dstDao.getCRMovePalletLog(profile, null, status);
        }
        /// <summary>
        /// Log rows of this plant's own outgoing moves, as the accessor method name and its single
        /// profile argument suggest.
        /// </summary>
        public List<CrossRegionMovePalletLog> getLocalCRMovePalletLog(string profile)
        {
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);

            return dstDao.getLocalCRMovePalletLog(profile);
        }
        /// <summary>
        /// Orders with this number in this store. InsertCRMovePalletLog uses the same query for its
        /// duplicate check.
        /// </summary>
        public List<WhMoveOrder> getmovelist(string crmorder)
        {
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);

            return dstDao.getMoveInfoList(crmorder);
        }
        /// <summary>
        /// Every move order the accessor returns, with no filter applied here.
        /// </summary>
        public List<WhMoveOrder> getmoveorderdata()
        {
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);

            return dstDao.getMoveInfoListAll();
        }
        /// <summary>
        /// status arrives as text and is converted with Int32 before the accessor filters by type
        /// and status.
        /// </summary>
        public List<MoverOrderInfo> GethandledMoveorderData(string type, string status)
        {
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);

            return dstDao.getMoveInfoListInfo(type, status.Int32());
        }
        /// <summary>
        /// Log rows under one move order key.
        /// </summary>
        public List<CrossRegionMovePalletLog> getmovelistbyorder(string orderkey)
        {
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);

            return dstDao.getMoveInfoListByOrder(orderkey);
        }
        /// <summary>
        /// Same lookup by move order key, returned as an array.
        /// </summary>
        public CrossRegionMovePalletLog[] ListPalletByMoveOrder(string orderKey)
        {
            WhWarehouseAccessor dstDao = new WhWarehouseAccessor(Source, Lang);

            return dstDao.ListPalletByMoveOrder(orderKey);
        }
        /// <summary>
        /// Receives cross-plant pallets into this plant. After checking the notice detail,
        /// material, orders and log rows, one transaction on this store marks orders and logs
        /// received, copies each pallet and its assembly rows from the sending store, raises the
        /// notice's received count, bulk inserts the pallets and, when the clients are required,
        /// posts the sale-out, purchase-in and OA model documents. Sending-store changes go through
        /// accessors kept in fromDaos and are committed at the end of the callback.
        /// </summary>
        public string ReciveCRMovePalletLogStatus(string profile, string[] palletkeys, string stockkey, string stolockey, string[] orderlist, string arrival_key, string operator_code, string operator_name, string ownerid, string stockinTime)
        {
            var dstDao = new WhWarehouseAccessor(Source, Lang);
            //获取目标仓库 货位
            var stock = new RmStockAccessor(profile, Lang).GetStockList(stockkey, "false").FirstOrDefault();
            // The arrival notice detail for this receipt. First(null) yields null when no row
            // matches, and the negation below rejects it through the type's own conversion to
            // bool, used the same way for ywy and ywyDpt.
            RmNoticeOfArrivalDetail noticeDetail = dstDao.getnoticedetaildata(arrival_key).First(null);
            if (!noticeDetail)
            {
                throw new Exception("到货明细不存在");
            }

            User ywy = null;
            Department ywyDpt = null;
            // The ywy user and that user's department are only needed for the NCC purchase-in
            // head, so both lookups are skipped when that client is not required.
            if (MeltezaNccClient.Required)
            {
                ywy = Poly.Account.GetUserById(noticeDetail.ywy);
                if (!ywy)
                {
                    throw new Exception("到货通知单中指定的业务员账号不存在。");
                }
                ywyDpt = Poly.Business.GetDepartmentById(ywy.department);
                if (!ywyDpt)
                {
                    throw new Exception("到货通知单中指定的业务员部门不存在。");
                }
            }

            //物料编码
            var materialdata = dstDao.getmaterialdata(noticeDetail.material_code);
            if (materialdata.Count == 0)
            {
                throw new Exception("物料信息不存在");
            }
            //获得移库申请单
            var moveOrders = dstDao.getMoveOrderList(orderlist, profile);
            // Every requested order must be found for this profile. A count mismatch, such as 3
            // keys but 2 rows, stops the receipt.
            if (moveOrders.Count != orderlist.Length)
            {
                throw new Exception("移库单不存在");

            }
            // Log rows for the chosen pallets in this plant. They carry the attributes copied into
            // the new pallets, and their crmoveorder_key splits them per order for the documents.
            List<CrossRegionMovePalletLog> plist = dstDao.getCRMovePalletLog(profile, palletkeys, "");
            if (plist.IsEmpty())
            {
                throw new Exception("没有托盘。");
            }

            // Applicants of the orders are fetched in one call and indexed by user key. An order
            // whose applicant is missing is caught later, when senders is read for that order.
            var senders = new ObjectSet<User>(false, false);
            var ids = new List<string>(moveOrders.Count);
            foreach (var item in moveOrders)
            {
                // An order that carries a material code must match the notice detail's code. An
                // order without one passes.
                if (item.material_code.NotEmpty() && noticeDetail.material_code != item.material_code)
                {
                    throw new Exception($"移库单与通知单明细物料编码不一致");
                }
                var userKey = item.user_key;
                if (userKey.IsEmpty())
                {
                    // Every order needs an applicant key, because the applicant's workcode goes
                    // into the sale-out head.
                    throw new Exception($"【{item.moveorder}】没有申请人。");
                }
                ids.Add(userKey);
            }
            foreach (User s in Poly.Account.GetUsers(ids.ToArray()))
            {
                senders[s.Key] = s;
            }

            // Target stock and location rows. Their Name and LocationName go on every new pallet
            // inside the transaction.
            RStock stockinfo = dstDao.Get<RStock>(stockkey);
            RStockLocation stolocinfo = dstDao.Get<RStockLocation>(stolockey);

            // Total quantity of all received pallets, compared with the notice's remaining
            // quantity.
            int receivenum = plist.Sum(x => x.pallet_qty);
            Logger.Write("移库接收", "开始事务。");
            // Collects wh_move_order result updates written during the NCC calls. They run through
            // Execute after the transaction call has returned, outside it.
            string ncclog = string.Empty;

            // Each source plant's rows are changed on one connection of its store, in a
            // transaction that is committed with the receipt and rolled back when it fails.
            var fromDaos = new Dictionary<string, WhWarehouseAccessor>();
            // Opens at most one accessor per sending plant profile and begins its transaction the
            // first time that plant is needed. An error from Begin is thrown into the surrounding
            // callback.
            WhWarehouseAccessor FromDao(Factory factory)
            {
                if (!fromDaos.TryGetValue(factory.Profile, out var fromDao))
                {
                    fromDao = new WhWarehouseAccessor(Poly.GetSource(factory.WhDB).Connect(), Lang);
                    fromDaos.Add(factory.Profile, fromDao);
                    var begin = fromDao.Begin();
                    if (begin.NotEmpty()) throw new Exception(begin);
                }
                return fromDao;
            }

            string ret;
            try
            {
            // ret is null when the callback completes. Text returned from it, such as the empty
            // grouping message below, becomes the method's result.
            ret = dstDao.InTransaction(() =>
            {
                // --------------------------------
                // 更新移库单状态到“已接收”
                // --------------------------------
                dstDao.SetMoveOrderStatus(orderlist, 1);
                // Log rows of the chosen pallets move to status 1, and the orders record the
                // arrival key. RevertCRMovePalletStatus and DeleteCRMovePalletStatus later read
                // that key to reduce the notice.
                dstDao.UpdateCRMovePalletLogStatus(palletkeys, 1);
                dstDao.SetMoveOrderArrivalKey(orderlist, arrival_key);

                // ---- insert pallet ----
                var insertpalletList = new List<WhPackPallets>();
                // Kept for the progress log, which prints the 1-based position out of count.
                int count = plist.Count;
                for (int i = 0; i < count; i++)
                {
                    CrossRegionMovePalletLog item = plist[i];

                    // ---- pallet data ----
                    WhPackPallets pallets = new WhPackPallets
                    {
                        warehouse_key = stockkey,
                        warehouse_name = stockinfo.Name,
                        location_key = stolockey,
                        location_name = stolocinfo.LocationName,
                        status = 2,
                        stock_in_stamp = DateTime.Now.Stamp(),
                        pallet_nbr = item.pallet_nbr,
                        ord_code = item.ord_code,
                        customer = item.customer,
                        customerdesc = item.customerdesc,
                        wks_id = item.wks_id,
                        pallet_qty = item.pallet_qty,
                        pack_date = item.pack_date,
                        product_code = item.product_code,
                        workorder = item.workorder,
                        mark_label = item.mark_label,
                        power_grade = item.power_grade,
                        final_grade = item.final_grade,
                        current_grade = item.current_grade,
                        crys_type_desc = item.crys_type_desc,
                        cell_qty = item.cell_qty,
                        mod_spec_value = item.mod_spec_value,
                        cell_color = item.cell_color,
                        tpt_type = item.tpt_type,
                        is_bond = item.is_bond,
                        bonded_code = item.bonded_code,
                        pitch_hole = item.pitch_hole,
                        jbox_type = item.jbox_type,
                        cell_crys_type_id = item.cell_crys_type_id,
                        container_nbr = item.container_nbr,
                        shelve_code = item.shelve_code,
                        workorder_original = item.workorder_original,
                        packrule_string = item.packrule_string,
                        product_code_original = item.product_code_original,
                        power_grade_group_id = item.power_grade_group_id,
                        mod_color = item.mod_color,
                        end_time = item.end_time,
                        check_nbr = item.check_nbr,
                        check_status = item.check_status,
                        check_status_desc = item.check_status_desc,
                        check_nickname = item.check_nickname,
                        check_create_date = item.check_create_date,
                        pallet_station = item.pallet_station,
                        frame_length_desc = item.frame_length_desc,
                        oba_spot_check = item.oba_spot_check,
                        is_DownshiftPack = item.is_DownshiftPack,
                        FullNumber = item.FullNumber,
                        Operators = item.Operators + "|" + operator_name
                    };
                    // Profile, an empty materialCode and CrKey are set after the initializer.
                    // CrKey links the new pallet to its log row, which is how the revert and
                    // delete paths find the received pallets.
                    pallets.Profile = profile;

                    pallets.materialCode = "";
                    pallets.CrKey = item.Key;

                    // The sending plant is looked up per log row, so pallets from several plants
                    // can arrive in one receipt, each through its own cached accessor.
                    Factory fromFactory = Poly.GetFactoryByProfile(item.local_factory);
                    var fromDao = FromDao(fromFactory);
                    {
                        // Sets status 1 on the sending store's log rows for this pallet key,
                        // inside that store's open transaction.
                        fromDao.UpdateCRMovePalletLogStatus2(item.pallet_key, 1);

                        // Assembly rows of the source pallet from the sending store. A pallet
                        // without them stops the whole receipt.
                        var getList = fromDao.getassemblystatus(item.pallet_key);

                        if (getList.Count == 0)
                        {
                            throw new Exception($"未获取到托盘{item.pallet_nbr}的条码信息");
                        }
                        foreach (assembly_status item1 in getList)
                        {
                            // Each row is pointed at the new pallet, keeps its source key in
                            // OriginKey and gets a new key through ResetKey, so the copy and the
                            // original coexist under different keys.
                            item1.pallet_key = pallets.Key;
                            item1.OriginKey = item1.Key;
                            item1.ResetKey();
                        }

                        try
                        {
                            // One bulk copy into this store is tried first. On any exception the
                            // rows are inserted one by one, and the first failing row aborts with
                            // its error.
                            Source.BulkCopy(getList.ToArray());
                        }
                        catch (Exception ex)
                        {
                            Logger.Write("移库接收", "批量插入组件失败", ex.GetType().Name, ex.Message());
                            foreach (var serial in getList)
                            {
                                string reInsert = Source.Insert(serial, null, true);
                                if (reInsert.NotEmpty())
                                {
                                    Logger.Write("移库接收", "单条插入组件失败", reInsert);
                                    throw new Exception("保存组件信息失败：" + reInsert);
                                }
                            }
                        }

                        //更新移出方移库单
                        fromDao.UpdateMoveoutorder(orderlist, 1);
                        //修改移出方托盘状态
                        if (!fromDao.SetColumn<WhPackPallets>(nameof(WhPackPallets.status), item.pallet_key, 22).IsEmpty())
                        {
                            // Thrown when the source pallet cannot be set to 22. That status must
                            // be in place before the NCC step, whose queries read only pallets at
                            // status 22.
                            throw new Exception("托盘" + item.pallet_nbr + "更新状态失败");
                        }

                        // Progress log. For the second of five pallets it prints 2 / 5 with the
                        // pallet number and both plant profiles.
                        Logger.Write("移库接收", "已保存托盘", $"{i + 1} / {count}", item.pallet_nbr, Profile, fromFactory.Profile);
                    }
                    // New pallets are only collected here. They are inserted in bulk after the
                    // notice quantity check.
                    insertpalletList.Add(pallets);
                }


                //回写到货通知单已收货数量
                if (noticeDetail.receiveArrivalNumber.IsNull())
                {
                    // A null received count counts as 0 for the checks below.
                    noticeDetail.receiveArrivalNumber = 0;
                }
                // Plan 500 with 480 received leaves 20, so receiving 30 throws and receiving 20
                // passes. When the plan is not above the received count, the else branch refuses
                // the receipt.
                if (noticeDetail.planArrivalNumber.Int64() > noticeDetail.receiveArrivalNumber)
                {
                    if ((noticeDetail.planArrivalNumber.Int64() - noticeDetail.receiveArrivalNumber) < receivenum)
                    {
                        throw new Exception($"剩余收货数量{noticeDetail.planArrivalNumber.Int64() - noticeDetail.receiveArrivalNumber}小于收货数量{receivenum}");
                    }
                    else
                    {
                        // Adds receivenum to the notice's received count. A non-null return is
                        // error text.
                        string rt = dstDao.UpdateNoticeData(arrival_key, receivenum);
                        if (!rt.IsNull()) throw new Exception(rt);
                    }
                }
                else
                {
                    throw new Exception($"计划收货数量:{noticeDetail.planArrivalNumber}大于已接受数量：{noticeDetail.receiveArrivalNumber}");
                }

                //批量插入
                try
                {
                    // Same bulk-then-single pattern as the assembly rows. Source is this service's
                    // store.
                    Source.BulkCopy(insertpalletList.ToArray());
                }
                catch (Exception ex)
                {
                    Apewer.Logger.Write("移库接收", "批量插入托盘失败", ex.GetType().Name, ex.Message());

                    foreach (var pallet in insertpalletList)
                    {
                        string reInsert = Source.Insert(pallet, null, true);
                        if (Apewer.TextUtility.NotEmpty(reInsert))
                        {
                            Apewer.Logger.Write("移库接收", "插入托盘失败", pallet?.pallet_nbr, reInsert);
                            throw new Exception("保存托盘信息失败：" + reInsert);
                        }
                    }

                }

                // Documents are made per move order after all rows are written. An exception here
                // leaves the callback before the sending-side commits at its end.
                if (MeltezaOaClient.Required)
                {
                    // ---- 成品跨区域调拨对接OA流程 ----
                    //每次调用接口只能传一个移库订单
                    foreach (var moveOrder in moveOrders)
                    {
                        Logger.Write("移库接收", moveOrder, "Begin");
                        // 申请的用户信息
                        var sender = senders[moveOrder.user_key];
                        if (!sender)
                        {
                            throw new Exception($"【{moveOrder.moveorder}】的申请人无效。");
                        }
                        // 两边工厂
                        var fromFactory = Poly.GetFactoryByProfile(moveOrder.out_factory);
                        var toFactory = Poly.GetFactoryByProfile(moveOrder.Profile);
                        // 托盘
                        var moveOrderColl = plist.FindAll(x => x.crmoveorder_key == moveOrder.Key);
                        int countNum = 0;
                        countNum = moveOrderColl.Sum(x => x.pallet_qty);
                        // The applicant is read again for its id and workcode. A missing user
                        // throws with the stored user name.
                        User applicant = Poly.Account.GetUser(moveOrder.user_key, false);
                        if (applicant.IsNull())
                        {
                            throw new Exception($"出库账号【{moveOrder.user_name}】不存在。");
                        }
                        // Reuses the cached sending-plant accessor, so the reads below run on the
                        // same connection as the status 22 updates made above.
                        var dstDao2 = FromDao(fromFactory);
                        {
                            // Batch and order data from the sending plant supply the OA lookup
                            // keys and several sale-out fields.
                            WhOADeliveryOrdDetail batchdata = dstDao2.GetDeliverDetailBykey(moveOrder.batch_key);
                            if (batchdata.IsNull())
                            {
                                throw new Exception($"无批次信息");
                            }
                            whOADeliveryOrd orderdata = dstDao2.GetDeliverOrderBykey(batchdata.OrdNoKey);
                            // User found by the batch's ywy code. Its id goes to OA, and its
                            // workcode and department go to the sale-out head.
                            User usercode = Poly.Account.GetUserByCode(batchdata.ywy);
                            if (usercode.IsNull())
                            {
                                throw new Exception($"通知单业务员{batchdata.ywy}信息不存在");
                            }
                            if (orderdata.IsNull())
                            {
                                throw new Exception($"无发货单信息");
                            }
                            string nccpk = "";
                            string nccorderbodypk = "";
                            string nccordercrowno = "";
                            string nccorderTRADE = "";
                            string nccorderTRADE_LABEL = "";
                            string nccordcontractHeadPK = "";
                            string nccordcontractBodyPK = "";
                            string nccordcontractnotenb = "";
                            string nccordcontractTRADE = "";
                            string nccordcontractTRADE_LABEL = "";
                            Logger.Write("移库接收", moveOrder, "开始调用 OA 流程。");
                            // OA returns the NCC keys of the sales order line and contract line
                            // for this order and batch. data.status must be 1, otherwise the
                            // receipt stops with OA's msg.
                            Apewer.Json ncc = Apewer.Json.From(MeltezaOaClient.FlowGet("/api/weavernorth/mes/pk/order_pk", usercode.id.ToString(),
                                                                                      "orderNo", orderdata.OrdNo,
                                                                                      "onlyNo", batchdata.OnlyNumber,
                                                                                      "htlx",batchdata.htlx,
                                                                                      "kjddjmid",batchdata.kjddjmid));
                            if (Apewer.Json.From(ncc["data"])?["status"] != "1")
                            {
                                string msg = Apewer.Json.From(ncc["data"])?["msg"];
                                Logger.Write("移库接收", moveOrder, "OA 流程报错。", msg, ncc);
                                throw new Exception($"调用 OA 接口失败，请在 OA 中检查单据【{orderdata.OrdNo}】的状态。" + msg);
                            }
                            Apewer.Json nccDataObj = Apewer.Json.From(ncc["data"]);
                            // These ten values are copied into every sale-out body line below.
                            nccpk = nccDataObj["ncc_order_head_pk"];
                            nccorderbodypk = nccDataObj["ncc_order_body_pk"];
                            nccordercrowno = nccDataObj["ncc_order_crowno"];
                            nccorderTRADE = nccDataObj["ncc_order_trade"];
                            nccorderTRADE_LABEL = nccDataObj["ncc_order_trade_type"];
                            nccordcontractHeadPK = nccDataObj["ncc_contract_head_pk"];
                            nccordcontractBodyPK = nccDataObj["ncc_contract_body_pk"];
                            nccordcontractnotenb = nccDataObj["ncc_contract_crowno"];
                            nccordcontractTRADE = nccDataObj["ncc_contract_trade"];
                            nccordcontractTRADE_LABEL = nccDataObj["ncc_contract_trade_type"];
                            Logger.Write("移库接收", moveOrder, "调用 OA 流程结束。", "已设置 NCC 参数。");
                            // Keys of this order's pallets, escaped and joined in the same IN-list
                            // form as the change-location update.
                            var plistkeys = string.Join("','", moveOrderColl.Select(s => SqlText(s.pallet_key)));

                            // Groups the source pallets' assembly rows by product, material, unit
                            // fields, work order, sale order and stock code, counting rows per
                            // group. Only pallets already at status 22 are included.
                            string getAssemblSql = $@"
                                select b.product_code,b.materialCode,c.castunitid,c.cunitid,c.vchangerate,b.workorder,b.sale_order,COUNT(*) as qty,d.Code from wh_pack_pallets a
                                          left join wh_assembly_status b
                                          on a.pallet_nbr = b.pallet_nbr and a.applyId = b.applyId
							              left join rm_material c
							              on b.materialCode = c.Code
							              left join rm_stock d
							              on a.warehouse_key = d._key
                                          where a._key in ('{plistkeys}') and a.status = 22
                                          group by b.product_code,b.materialCode,c.castunitid,c.cunitid,b.workorder,b.sale_order,c.vchangerate,d.code";
                            List<PalletData> palletList = null;
                            var sdb = dstDao2.Source;
                            {
                                // An empty result stops the receipt. The first row's Code becomes
                                // the sale-out head's warehouse id.
                                palletList = sdb.Query<PalletData>(getAssemblSql).ToList();
                                if (palletList.IsEmpty()) throw new Exception("准备 NCC 调用参数失败：源托盘未找到。");
                            }

                            // ==========================
                            // NCC 单据
                            // ==========================
                            if (MeltezaNccClient.Required)
                            {
                                // The department of the batch's user fills cdptid and cdptvid. The
                                // query below counts active assembly rows per material, order,
                                // unit, stock code and supplier. Supplier is the apply row's
                                // supplier_key when set, otherwise the sending factory from the
                                // move log, otherwise the apply row's profile.
                                Department usercodeDpt = Poly.Business.GetDepartmentById(usercode?.department);

                                //获取供应商和工厂

                                string sql = $@"
                                    select
                                        x.materialCode, x.sale_order,x.workorder,
                                        x.cunitid, x.vchangerate, x.castunitid,
                                        x.code, x.supplier, 
                                        count(*) as [count]
                                    from (
                                        select
                                            d.serial_nbr, d.materialCode, d.sale_order,d.workorder,
                                            e.cunitid, e.vchangerate, e.castunitid,
                                            f.code, 
                                            case                                                                                -- 供应商
                                                when g.supplier_key is not null and g.supplier_key <> '' then g.supplier_key    -- 优先使用申请单中的供应商
                                                when h.local_factory is not null then h.local_factory                           -- 托盘来自移库
                                                when g._profile is not null then g._profile                                     -- 使用申请单的厂区（MES 申请入库）
                                            end as supplier
                                        from wh_pack_pallets c 
                                        left join wh_assembly_status d on d.pallet_key = c._key and d._flag = 1
                                        left join rm_material e on d.materialCode = e.Code
                                        left join rm_stock f on c.warehouse_key = f._key
                                        left join wh_apply g on g.applyid = c.applyId
                                        left join wh_cr_movepallet_log h on h._key = c.cr_key
                                        where c._flag = 1 and c.status = 22 and c._key in ('{plistkeys}')
                                    ) x
                                    group by
                                        x.materialCode, x.sale_order,x.workorder,
                                        x.cunitid, x.vchangerate, x.castunitid,
                                        x.code, x.supplier
                                    ";

                                List<PalletData> serialList = null;
                                var dstDao2s = dstDao2.Source;
                                {
                                    serialList = dstDao2s.Query<PalletData>(sql).ToList();
                                }

                                // An empty grouping returns text from the callback instead of
                                // throwing, and ret carries it to the caller.
                                if (serialList.Count() == 0)
                                {
                                    return "未获取到托盘数据";
                                }

                                using (var polyService = new One.MesGroup.Poly.Service())
                                {
                                    RmSuppliers[] suppliers = polyService.Business.ListSupplier(false, true).ToRmSuppliers();
                                    List<Factory> factorylist = polyService.ListFactory().ToList();
                                    // One sale-out document per distinct stock code. rlist holds
                                    // each head and blist its body lines, both keyed by that code.
                                    var JRb = TextUtility.Distinct(serialList.Select(x => x.Code));
                                    var rlist = new Dictionary<string, object>();
                                    var blist = new Dictionary<string, List<object>>();

                                    foreach (var stock in JRb)
                                    {
                                        // Head for one stock code. cwarehouseid takes the first
                                        // palletList row's Code for every head, and the date
                                        // fields all take stockinTime.
                                        rlist.Add(stock, new
                                        {
                                            pk_billtypecode = "001",
                                            cbiztype = applicant.workcode,
                                            cwarehouseid = palletList.First(null).Code,
                                            pk_corp = fromFactory.oa_companycode,
                                            cbizid = usercode?.workcode ?? "",//业务人员编号
                                            cdptid = usercodeDpt?.departmentcode ?? "",//部门编号
                                            cdptvid = usercodeDpt?.departmentcode ?? "",//部门编号
                                            cbilltypecode = "4C-Cxx-01",
                                            approve_person = applicant.workcode,
                                            transfer_type = "2",
                                            billdate = stockinTime,
                                            biz_date = stockinTime,
                                            g3pz_date = stockinTime,
                                            voperatorid = sender.workcode,
                                            bmanagerid = sender.workcode,
                                            ntotalcubage = batchdata.zq ?? "",
                                            ntotalgrossweight = batchdata.skfs ?? "",
                                            vdef6 = stockinTime
                                        });

                                        blist.Add(stock, new List<object>());

                                        // Rows of this stock code grouped by supplier. Each pair's
                                        // Value holds the rows for that supplier.
                                        var kvps = serialList.Where(x => x.Code == stock).Group(x => x.Supplier);
                                        foreach (var kvp in kvps)
                                        {
                                            // The supplier is resolved first as a plant profile,
                                            // which gives its oa_companycode, and then as a
                                            // supplier Id, which gives its Code. If neither yields
                                            // a code, the receipt stops.
                                            Factory fn = factorylist.Find(x => x.Profile == kvp.Key);
                                            RmSuppliers company = suppliers.FindAll(x => x.Id == kvp.Key).First(null);
                                            string supplierKey = fn?.oa_companycode ?? company?.Code;
                                            if (supplierKey.IsEmpty())
                                            {
                                                throw new Exception("缺少供应商 NCC 编码。");
                                            }
                                            foreach (var item in kvp.Value)
                                            {
                                                // One body line per grouped row. item.Count, the
                                                // number of assembly rows in that group, goes into
                                                // both quantity fields.
                                                blist[stock].Add(new
                                                {
                                                    pk_unit = "", cunitstr = "", pk_measdoc = nccorderTRADE, pk_corp = nccorderbodypk,
                                                    noutassistnum = item.Count, csrchid = nccpk, cgeneralhid = nccorderTRADE_LABEL, vdef12 = "",
                                                    cvendor = supplierKey ?? "", csrccrowno = nccordercrowno,
                                                    nassistnum = item.Count, csrctype = nccordcontractHeadPK, csrccode = nccordcontractBodyPK, csrcbcode = nccordcontractTRADE,
                                                    cg3pzbtypepk = nccordcontractTRADE_LABEL, cg3pzbid = nccordcontractnotenb,
                                                    vbillcode = batchdata.OnlyNumber,
                                                    vfree1 = batchdata.ContractNo
                                                });
                                            }
                                        }

                                    }

                                    //出库
                                    foreach (var item in rlist.Keys)
                                    {
                                        // Each stock code is posted on its own. The response is
                                        // bound to the outgoing order through OutOrderKey, and
                                        // SaveBinding's return is logged as the document code.
                                        var rt = new { bean = rlist[item], bodys = blist[item].ToArray() };

                                        Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "调用 NCC 销售出。", Apewer.Json.From(rt, false, -1, false)?.ToString());
                                        string msg = new MeltezaNccClient().PostJson("/nccloud/api/ic/saleoutext/savecheck", rt);
                                        Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "收到 NCC 销售出。", msg);
                                        string code = MeltezaNccClient.SaveBinding<WhMoveOrder>(moveOrder?.OutOrderKey, msg, "Profile = " + Profile);
                                        if (code.IsEmpty()) Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "出库", "没有获取到 NCC 单据号。");
                                        else Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "出库", code);
                                        Apewer.Json js = Apewer.Json.From(msg);

                                        // An empty response returns text from the callback, and a
                                        // success value of false throws with NCC's message.
                                        if (!js) return "调用 NCC 失败：HTTP 响应为空。";
                                        if (js["success"] == "false")
                                        {
                                            var msgstr = js.ToString();
                                            Logger.Write("成品跨区域调拨对接NCC出库", "/nccloud/api/ic/saleoutext/savecheck", "成品跨区域调拨对接NCC出库", Apewer.Json.From(rt, false, -1, false).ToString(), msgstr);
                                            throw new Exception("调用 NCC 出库失败，请检查 NCC。" + js["message"]);
                                        }


                                        // Appends the code to the outgoing order's
                                        // nccStorageOutCode, so an order spanning several stock
                                        // codes collects them: A1 then B2 gives A1B2. The update
                                        // runs on the sending accessor inside its pending
                                        // transaction.
                                        string updateMoveOut = $@"update wh_move_order set NccResult=2,nccStorageOutCode= ISNULL(nccStorageOutCode, '') +'{SqlText(code)}' where  _flag=1 and _key = '{SqlText(moveOrder.OutOrderKey)}';";
                                        dstDao2.Execute(updateMoveOut);
                                    }
                                    Logger.Write("移库接收", moveOrder, "调用 NCC 销售出结束。");
                                }
                            }

                        }

                        // Purchase-in document in this plant, one per move order. Its head uses
                        // the receiving plant's company code and the sending plant's
                        // supplier_code.
                        if (MeltezaNccClient.Required)
                        {
                            // operator_code, the user doing the receipt, supplies voperatorid and
                            // bmanagerid.
                            User applyUser = Poly.Account.GetUser(operator_code, false); // 申请人
                            var param = new
                            {
                                pk_corp = toFactory.oa_companycode,
                                pk_cubasdoc = toFactory.oa_companycode,
                                cwarehouse = toFactory.oa_companycode,
                                pk_billtypecode = "45-Cxx-02",
                                pk_operator = ywy?.workcode,
                                pk_deptdoc = ywyDpt?.departmentcode,
                                pk_deptid = ywyDpt?.departmentcode,
                                cvendor = fromFactory.supplier_code,
                                cvendorbaseid = fromFactory.supplier_code,
                                billdate = stockinTime,
                                biz_date = stockinTime,
                                g3pz_date = stockinTime,
                                pk_invbasdoc = stock.Code ?? "",
                                vbillno = "CN",
                                vbillcode = "CN",
                                register = "CN",
                                transfer_type = "2",//移库
                                cbiztype = "2",
                                bconfirmedflag = "N",
                                voperatorid = applyUser?.workcode ?? "",
                                bmanagerid = applyUser?.workcode ?? ""
                            };
                            // Units, source bill ids and sale order come from the notice detail,
                            // the material code from the first material row, and nplanarrvnum from
                            // this order's countNum.
                            var body = new
                            {
                                pk_cumandoc = materialdata[0].Code,
                                pk_factory = materialdata[0].Code,//物料code
                                pk_measdoc = noticeDetail.cunitid,
                                pk_measdoc_vice = noticeDetail.castunitid,
                                vchangerate = noticeDetail.vchangerate,
                                pk_procdoc = "",
                                pk_brand = "",
                                bdelete = "1",
                                bconfirmedflag = "N",
                                vsourcebilltype = noticeDetail.csourcetype,
                                vsourcetrantype = noticeDetail.csourcetranstype,
                                vbillcode = noticeDetail.sale_order,
                                vdef5 = "",
                                vfirsttype = noticeDetail.cfirsttype,
                                vfirsttranstype = noticeDetail.cfirsttranstype,
                                vfirstbillcode = noticeDetail.contract_no,
                                vdef7 = "",
                                vsrcbillid = noticeDetail.csourcebillhid,
                                vsrcbillitemid = noticeDetail.csourcebillbid,
                                vfirstbillhid = noticeDetail.csourcebillhid,
                                vfirstbillbid = noticeDetail.csourcebillbid,
                                nplanarrvnum = countNum.ToString(),
                                vreceiveaddress = "",
                                vdilivadress = "",
                                cprojectid = noticeDetail.supplier_code ?? ""
                            };

                            // The request is an array holding one head/body pair.
                            var o = new object[]
                            {
                                new
                                {
                                    head = param,
                                    body = new object[] { body }
                                }
                            };

                            Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "调用 NCC 采购入。", Apewer.Json.From(o, false, -1, false)?.ToString());
                            string msg = new MeltezaNccClient().PostJson("/nccloud/api/ic/billext/savesign", o);
                            Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "收到 NCC 采购入。", msg);
                            // Bound to the incoming order's own key, while the sale-out above
                            // binds to OutOrderKey.
                            string code = MeltezaNccClient.SaveBinding<WhMoveOrder>(moveOrder?.Key, msg, "Profile = " + Profile);
                            if (code.IsEmpty()) Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "入库", "没有获取到 NCC 单据号。");
                            else Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "入库", code);
                            Apewer.Json js = Apewer.Json.From(msg);

                            // Unlike the sale-out, an empty purchase-in response throws instead of
                            // returning text.
                            if (!js) throw new Exception("请求新增 NCC 入库时，NCC 响应无效。");
                            if (js["success"] == "false")
                            {
                                Logger.Write("跨区域采购入库对接NCC入库", "/nccloud/api/ic/billext/savesign", Apewer.Json.From(o, false, -1, false).ToString(), js["message"].ToString());
                                // Records the NCC error on the order in ncclog before throwing, so
                                // that update runs after the transaction call has returned.
                                ncclog += $"update wh_move_order set NccErrMsg = '{SqlText(js["message"])}',NccResult=3 where _key='{SqlText(moveOrder.Key)}'; ";
                                throw new Exception("调用 NCC 入库失败，请检查 NCC。" + js["message"]);
                            }
                            else
                            {
                                string returnNo = "";
                                try
                                {
                                    // Reads a bill code where it can. The dotted key is renamed
                                    // before deserializing so it maps onto iccData's property, and
                                    // any parse error leaves returnNo empty.
                                    returnNo = Apewer.Json.DeserializeArray<iccData>(js["data"]?.ToString()?.Replace("ic.MaterialOutHeadVO", "icMaterialOutHeadVO"), false).First(null)?.icMaterialOutHeadVO?.vbillcode ?? "";
                                }
                                catch (Exception)
                                {
                                }
                                // Success note for the order: update stamp, NccReturnNO and
                                // NccResult 2, also run after the transaction call.
                                ncclog += $"update wh_move_order set  _updated = {DateTime.Now.Stamp()},  NccReturnNO = '{SqlText(returnNo)}',NccResult=2  where _key='{SqlText(moveOrder.Key)}'; ";

                                // The data must contain a first item with an ic.PurchaseInHeadVO
                                // object and a first ic.PurchaseInBodyVO item. Their ids and row
                                // number feed the OA model.
                                if (!Apewer.Json.From(js["data"]))
                                    throw new Exception("调用 NCC 入库时，NCC 响应中的 data 无效。");
                                Apewer.Json dataObj = Apewer.Json.From(js["data"]).GetItems().First(null);
                                if (!dataObj)
                                    throw new Exception("调用 NCC 入库时，NCC 响应中的 data 为空。");
                                Apewer.Json ic_head = Apewer.Json.From(dataObj["ic.PurchaseInHeadVO"]);
                                if (!ic_head)
                                    throw new Exception("调用 NCC 入库时，NCC 响应中的 ic.PurchaseInHeadVO 无效。");
                                string iccgeneralhid = ic_head["cgeneralhid"];
                                Apewer.Json ic_bodySet = Apewer.Json.From(dataObj["ic.PurchaseInBodyVO"]).GetItems().First(null);
                                if (!ic_bodySet)
                                    throw new Exception("调用 NCC 入库时，NCC 响应中的 ic.PurchaseInBodyVO 无效。");
                                string iccgeneralbid = ic_bodySet["cgeneralbid"];
                                string crowno = ic_bodySet["crowno"];

                                //回写移库订单 入库号
                                using (var bs = new One.MesGroup.Business.Service())
                                {
                                    Company[] companys = bs.ListCompany();

                                    string ncInCode = ic_head["vbillcode"];
                                    // Stores the NCC in-code on the incoming order in this store,
                                    // within the transaction.
                                    moveOrder.nccStorageInCode = ncInCode;
                                    string ErrMsg = dstDao.Update<WhMoveOrder>(moveOrder);

                                    if (ErrMsg.NotEmpty()) throw new Exception("更新移库单失败：" + ErrMsg);

                                    if (MeltezaOaClient.Required)
                                    {
                                        // OA model fields. M5 and M5_CN are OA ids of companies
                                        // matched by the notice's supplier_code and
                                        // agency_supplier_code, M1Code takes moveOrders[0]'s
                                        // number, and M13Code is the NCC in-code.
                                        var value = new
                                        {
                                            // ---- OA 参数 ----
                                            nccReceiptNumber = crowno, // 行号
                                            M1Code = moveOrders[0].moveorder ?? "",
                                            M2 = countNum.ToString(),
                                            M3 = materialdata[0].Code ?? "",
                                            M4 = materialdata[0].Description,
                                            M5 = companys.FindAll(a => a.Code == noticeDetail.supplier_code).First(null)?.OAId,
                                            M5_CN = companys.FindAll(a => a.Code == noticeDetail.agency_supplier_code).First(null)?.OAId,
                                            M6 = noticeDetail.onlyNumber ?? "",
                                            M7 = stockinTime,
                                            M8 = noticeDetail.sale_order ?? "", // 销售订单号
                                            M10 = noticeDetail.document_no ?? "", // WMS单据号
                                            M12 = iccgeneralhid ?? "", //入库单号
                                            M41 = noticeDetail.contract_no ?? "", // 合同号
                                            M13 = iccgeneralbid,
                                            M13Code = ncInCode ?? ""
                                        };
                                        Logger.Write("移库接收", moveOrder, "开始调用流程建模。");
                                        // ownerid is passed to the OA model call unchanged. A
                                        // response without status 1 stops the receipt.
                                        string res = MeltezaOaClient.Model("/api/cube/restful/interface/saveOrUpdateModeData/wms_add", ownerid, value);
                                        Logger.Write("移库接收", moveOrder, "开始解析流程建模的响应。");
                                        Apewer.Json obj0 = Apewer.Json.From(res);
                                        if (!obj0)
                                        {
                                            Logger.Write("跨区域入库对接OA建模", "/api/cube/restful/interface/saveOrUpdateModeData/wms_add", "响应无效。");
                                            throw new Exception("调用 OA 入库失败：OA 响应无效。");
                                        }
                                        if (obj0["status"] != "1")
                                        {
                                            Logger.Write("跨区域入库对接OA建模", "/api/cube/restful/interface/saveOrUpdateModeData/wms_add", Apewer.Json.From(value, false, -1, false).ToString(), res);
                                            throw new Exception("OA参数传递失败");
                                        }
                                    }
                                }
                            }

                        }
                        Logger.Write("移库接收", moveOrder, "End");
                    }
                }

                // Commits each sending-plant transaction only after every step above has passed. A
                // commit error throws.
                foreach (var fromDao in fromDaos.Values)
                {
                    var commit = fromDao.Commit();
                    if (commit.NotEmpty()) throw new Exception(commit);
                }
                Logger.Write("移库接收", "结束，提交事务。");
                return null;
            });
            }
            finally
            {
                // Disposes every cached sending-plant accessor, whether the transaction succeeded
                // or not.
                foreach (var fromDao in fromDaos.Values) fromDao.Dispose();
            }
            // After success the orders are set to status 1 once more, outside the transaction. A
            // failure here is only logged, with the joined order keys.
            if (ret.IsEmpty())
            {
                string def = ", ";
                string dtr;
                string[] array = orderlist;
                dtr = TextUtility.Join(def, array);
                try
                {
                    //修改移库单状态到已接受
                    dstDao.SetMoveOrderStatus(orderlist, 1);
                    Logger.Write("移库接收", "已再次更新 MoveOrder 的状态。", dtr);
                }
                catch (Exception ex)
                {
                    Logger.Write("移库接收", "再次更新 MoveOrder 的状态。", ex.Message(), dtr);
                }
            }

            // Result updates gathered during the callback run on this service's store. A failure
            // is only logged and does not change ret.
            if (!ncclog.IsEmpty())
            {
                try
                {
                    Execute(ncclog);
                }
                catch (Exception ex)
                {
                    Apewer.Logger.Write("NCC保存回写失败", ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// 移库接收 - 储存差异
        /// </summary>
        /// <returns></returns>
        public string ReciveCRMovePalletLogStatus2(string profile, string[] palletkeys, string stockkey, string stolockey, string[] orderlist, string arrival_key, string operator_code, string operator_name, string ownerid, string stockinTime)
        {
            // Variant of the receipt. It reads every source row up front from one sending plant,
            // the plant of the first order, and writes only this store inside the transaction. The
            // sending store is updated after a successful commit through a plain accessor on which
            // no transaction is begun here.
            var dstDao = new WhWarehouseAccessor(Source, Lang);

            // stockDao supplies the target stock, whose Code goes into the purchase-in head. using
            // disposes it when the method ends.
            using (var stockDao = new RmStockAccessor(profile, Lang))
            {
                var stock = stockDao.GetStockList(stockkey, "false").FirstOrDefault();
                // Same checks in the same order as ReciveCRMovePalletLogStatus: notice detail, ywy
                // user and department, material, orders, log rows, applicants.
                RmNoticeOfArrivalDetail noticeDetail = dstDao.getnoticedetaildata(arrival_key).First(null);
                if (!noticeDetail)
                {
                    throw new Exception("到货明细不存在");
                }

                User ywy = null;
                Department ywyDpt = null;
                if (MeltezaNccClient.Required)
                {
                    ywy = Poly.Account.GetUserById(noticeDetail.ywy);
                    if (!ywy)
                    {
                        throw new Exception("到货通知单中指定的业务员账号不存在。");
                    }
                    ywyDpt = Poly.Business.GetDepartmentById(ywy.department);
                    if (!ywyDpt)
                    {
                        throw new Exception("到货通知单中指定的业务员部门不存在。");
                    }
                }

                //物料编码
                var materialdata = dstDao.getmaterialdata(noticeDetail.material_code);
                if (materialdata.Count == 0)
                {
                    throw new Exception("物料信息不存在");
                }
                //获得移库申请单
                var moveOrders = dstDao.getMoveOrderList(orderlist, profile);
                if (moveOrders.Count != orderlist.Length)
                {
                    throw new Exception("移库单不存在");
                }
                List<CrossRegionMovePalletLog> plist = dstDao.getCRMovePalletLog(profile, palletkeys, "");
                if (plist.IsEmpty())
                {
                    throw new Exception("没有托盘。");
                }

                var senders = new ObjectSet<User>(false, false);
                var ids = new List<string>(moveOrders.Count);
                foreach (var item in moveOrders)
                {
                    if (item.material_code.NotEmpty() && noticeDetail.material_code != item.material_code)
                    {
                        throw new Exception($"移库单与通知单明细物料编码不一致");
                    }
                    var userKey = item.user_key;
                    if (userKey.IsEmpty())
                    {
                        throw new Exception($"【{item.moveorder}】没有申请人。");
                    }
                    ids.Add(userKey);
                }
                foreach (User s in Poly.Account.GetUsers(ids.ToArray()))
                {
                    senders[s.Key] = s;
                }

                RStock stockinfo = dstDao.Get<RStock>(stockkey);
                RStockLocation stolocinfo = dstDao.Get<RStockLocation>(stolockey);

                int receivenum = plist.Sum(x => x.pallet_qty);

                // ----
                // 开连
                // ----
                Factory fromFactory = Poly.GetFactoryByProfile(moveOrders.First(null).out_factory);
                // Every pallet is read from the store of the first order's out_factory. A pallet
                // from another plant finds no assembly rows there and stops the receipt.
                Source fromSource = Poly.GetSource(fromFactory.WhDB);
                WhWarehouseAccessor fromDao = new WhWarehouseAccessor(fromSource.Connect(), Lang);
                try
                {
                    var insertpalletList = new List<WhPackPallets>();
                    var insertserialList = new List<assembly_status>();
                    var palletkeyPick = plist.Select(x => x.pallet_key).ToList();
                    // Keys joined as k1','k2 for the accessor's getassemblystatus2 query.
                    string keys = string.Join("','", palletkeyPick);
                    // Assembly rows of all chosen pallets in one query, split per pallet in memory
                    // below.
                    var Pallets = fromDao.getassemblystatus2(keys);
                    if (Pallets.Count == 0)
                    {
                        throw new Exception("未获取到托盘的条码信息");        //托盘信息查询
                    }

                    //转移料板信息插入   托盘插入
                    foreach (CrossRegionMovePalletLog crItem in plist)
                    {
                        #region 1、制作托盘
                        // The new pallet's key is made up front so the copied assembly rows can
                        // point at it before anything is inserted.
                        var palletKey = TextUtility.Key();
                        //转移料板信息插入
                        WhPackPallets pallets = new WhPackPallets
                        {
                            Key = palletKey,
                            warehouse_key = stockkey,
                            warehouse_name = stockinfo.Name,
                            location_key = stolockey,
                            location_name = stolocinfo.LocationName,
                            status = 2,
                            stock_in_stamp = DateTime.Now.Stamp(),
                            pallet_nbr = crItem.pallet_nbr,                     //托盘名称
                            ord_code = crItem.ord_code,
                            customer = crItem.customer,
                            customerdesc = crItem.customerdesc,
                            wks_id = crItem.wks_id,
                            pallet_qty = crItem.pallet_qty,                     // 容量
                            pack_date = crItem.pack_date,                       // 封装时间
                            product_code = crItem.product_code,                 //组件物料编码
                            workorder = crItem.workorder,                       // 生产工单
                            mark_label = crItem.mark_label,                     // 功率唛头标签
                            power_grade = crItem.power_grade,                   // 功率档位
                            final_grade = crItem.final_grade,                   // 外观等级
                            current_grade = crItem.current_grade,
                            crys_type_desc = crItem.crys_type_desc,   //类型 单多晶
                            cell_qty = crItem.cell_qty,                         // 片数
                            mod_spec_value = crItem.mod_spec_value,     //规格
                            cell_color = crItem.cell_color,
                            tpt_type = crItem.tpt_type,
                            is_bond = crItem.is_bond,
                            bonded_code = crItem.bonded_code,
                            pitch_hole = crItem.pitch_hole,
                            jbox_type = crItem.jbox_type,
                            cell_crys_type_id = crItem.cell_crys_type_id,
                            container_nbr = crItem.container_nbr,           //--  容器编号
                            shelve_code = crItem.shelve_code,           // -- 货架号
                            workorder_original = crItem.workorder_original,     //-     原组件工单
                            packrule_string = crItem.packrule_string,
                            product_code_original = crItem.product_code_original,       //  原组件物料编码
                            power_grade_group_id = crItem.power_grade_group_id,         // -- 组件档位组
                            mod_color = crItem.mod_color,   //    组件色差
                            end_time = crItem.end_time,
                            check_nbr = crItem.check_nbr,
                            check_status = crItem.check_status,
                            check_status_desc = crItem.check_status_desc,
                            check_nickname = crItem.check_nickname,
                            check_create_date = crItem.check_create_date,
                            pallet_station = crItem.pallet_station,
                            frame_length_desc = crItem.frame_length_desc,//--  组件边框
                            oba_spot_check = crItem.oba_spot_check,
                            is_DownshiftPack = crItem.is_DownshiftPack,
                            FullNumber = crItem.FullNumber,
                            Operators = crItem.Operators + '|' + operator_name
                        };
                        pallets.Profile = profile;

                        pallets.materialCode = "";
                        // CrKey links the new pallet to its log row for the revert and delete
                        // paths.
                        pallets.CrKey = crItem.Key;
                        insertpalletList.Add(pallets);
                        #endregion

                        #region 3、插入 wh_assembly_status

                        // ---------
                        // 获取条码
                        List<assembly_status> serialList = Pallets.FindAll(x => x.pallet_key == crItem.pallet_key); // 一个料板需要扫描多次，这里可能返回多个对象

                        // -----------
                        // 判断空条码
                        if (serialList.Count == 0)
                        {
                            // Stops the receipt when one pallet has no assembly rows, before any
                            // write has happened.
                            throw new Exception(string.Format("未获取到托盘{0}的条码信息", crItem.pallet_nbr));
                        }

                        // ----------------
                        // 处理结果并插入集合
                        serialList.ForEach(y =>
                        {
                            // Same re-pointing as the first variant: new pallet key, source key
                            // kept in OriginKey, fresh key. The rows are collected for one bulk
                            // insert.
                            y.pallet_key = pallets.Key;
                            y.OriginKey = y.Key;
                            y.ResetKey();
                            insertserialList.Add(y);
                        });

                        #endregion
                    }

                    Logger.Write("移库接收", "开始事务。");
                    string ncclog = string.Empty;

                    // Order of work inside the transaction: notice count, log status 1, bulk
                    // pallets, bulk assembly rows, then NCC and OA documents. The order status is
                    // set only after the commit.
                    string ret = dstDao.InTransaction(() =>
                    {
                        // ---------
                        // 更新数量
                        if (noticeDetail.receiveArrivalNumber.IsNull())
                        {
                            noticeDetail.receiveArrivalNumber = 0;
                        }
                        if (noticeDetail.planArrivalNumber.Int64() > noticeDetail.receiveArrivalNumber)
                        {
                            if ((noticeDetail.planArrivalNumber.Int64() - noticeDetail.receiveArrivalNumber) < receivenum)
                            {
                                throw new Exception($"剩余收货数量{noticeDetail.planArrivalNumber.Int64() - noticeDetail.receiveArrivalNumber}小于收货数量{receivenum}");
                            }
                            else
                            {
                                string rt = dstDao.UpdateNoticeData(arrival_key, receivenum);
                                if (!rt.IsNull()) throw new Exception(rt);
                            }
                        }
                        else
                        {
                            throw new Exception($"计划收货数量:{noticeDetail.planArrivalNumber}大于已接受数量：{noticeDetail.receiveArrivalNumber}");
                        }
                        // Only this plant's log rows change here. The sending side's log rows and
                        // pallets change after the commit.
                        dstDao.UpdateCRMovePalletLogStatus(palletkeys, 1);


                        // ---------------
                        // 批量插入托盘表
                        try
                        {
                            // Bulk copy first, with single inserts as the fallback; the first
                            // failing row aborts the transaction with its error.
                            Source.BulkCopy(insertpalletList.ToArray());
                        }
                        catch (Exception ex)
                        {
                            Apewer.Logger.Write("移库接收", "批量插入托盘失败", ex.GetType().Name, ex.Message());
                            foreach (var pallet in insertpalletList)
                            {
                                string reInsert = Source.Insert(pallet, null, true);
                                if (Apewer.TextUtility.NotEmpty(reInsert))
                                {
                                    Apewer.Logger.Write("移库接收", "插入托盘失败", pallet?.pallet_nbr, reInsert);
                                    throw new Exception("保存托盘信息失败：" + reInsert);
                                }
                            }
                        }
                        Logger.Write("移库接收", "已保存托盘", "托盘批量导入完成");

                        // ---------------
                        // 批量插入组件表
                        try
                        {
                            // Assembly rows are inserted after the pallets they point to.
                            Source.BulkCopy(insertserialList.ToArray());
                        }
                        catch (Exception ex)
                        {
                            Logger.Write("移库接收", "批量插入组件失败", ex.GetType().Name, ex.Message());
                            foreach (var serial in insertserialList)
                            {
                                string reInsert = Source.Insert(serial, null, true);
                                if (reInsert.NotEmpty())
                                {
                                    Logger.Write("移库接收", "单条插入组件失败", reInsert);
                                    throw new Exception("保存组件信息失败：" + reInsert);
                                }
                            }
                        }
                        Logger.Write("移库接收", "已保存组件", "组件批量导入完成");


                        if (MeltezaOaClient.Required)
                        {
                            // ---- 成品跨区域调拨对接OA流程 ----
                            //每次调用接口只能传一个移库订单
                            foreach (var moveOrder in moveOrders)
                            {
                                Logger.Write("移库接收", moveOrder, "Begin");
                                // 申请的用户信息
                                var sender = senders[moveOrder.user_key];
                                if (!sender)
                                {
                                    throw new Exception($"【{moveOrder.moveorder}】的申请人无效。");
                                }
                                // 两边工厂
                                var fromFactory = Poly.GetFactoryByProfile(moveOrder.out_factory);
                                var toFactory = Poly.GetFactoryByProfile(moveOrder.Profile);
                                // Per-order plant and source lookups used for the OA, sale-out and
                                // purchase-in steps of this order.
                                var fromSource = Poly.GetSource(fromFactory.WhDB);
                                // 托盘
                                var moveOrderColl = plist.FindAll(x => x.crmoveorder_key == moveOrder.Key);
                                int countNum = 0;
                                countNum = moveOrderColl.Sum(x => x.pallet_qty);
                                User applicant = Poly.Account.GetUser(moveOrder.user_key, false);
                                if (applicant.IsNull())
                                {
                                    throw new Exception($"出库账号【{moveOrder.user_name}】不存在。");
                                }

                                // A fresh connection to the sending store for each order, disposed
                                // after the sale-out step. The sale-out update itself runs on
                                // fromDao.
                                using (var dstDao2 = new WhWarehouseAccessor(fromSource.Connect(), Lang))
                                {
                                    WhOADeliveryOrdDetail batchdata = dstDao2.GetDeliverDetailBykey(moveOrder.batch_key);
                                    if (batchdata.IsNull())
                                    {
                                        throw new Exception($"无批次信息");
                                    }
                                    whOADeliveryOrd orderdata = dstDao2.GetDeliverOrderBykey(batchdata.OrdNoKey);
                                    if (orderdata.IsNull())
                                    {
                                        throw new Exception($"无发货单信息");
                                    }
                                    // =================
                                    // 同步出货单数据
                                    // =================
                                    List<WhMoveOrder> outOrderM = dstDao2.getMoveOrderdataByorder(moveOrder.moveorder);
                                    if (outOrderM.Count() == 0)
                                    {
                                        throw new Exception($"{moveOrder.moveorder}在移出厂区不存在");
                                    }
                                    if (outOrderM.Count() > 1)
                                    {
                                        throw new Exception($"{moveOrder.moveorder}在移出厂区获取到多条记录");
                                    }
                                    string nccpk = "";
                                    string nccorderbodypk = "";
                                    string nccordercrowno = "";
                                    string nccorderTRADE = "";
                                    string nccorderTRADE_LABEL = "";
                                    string nccordcontractHeadPK = "";
                                    string nccordcontractBodyPK = "";
                                    string nccordcontractnotenb = "";
                                    string nccordcontractTRADE = "";
                                    string nccordcontractTRADE_LABEL = "";
                                    Logger.Write("移库接收", moveOrder, "开始调用 OA 流程。");
                                    // This variant passes the applicant's id to OA, where the
                                    // first variant passes the batch's ywy user.
                                    Apewer.Json ncc = Apewer.Json.From(
                                        MeltezaOaClient.FlowGet("/api/weavernorth/mes/pk/order_pk", applicant.id.ToString(),
                                            "orderNo", orderdata.OrdNo,
                                            "onlyNo", batchdata.OnlyNumber,
                                            "htlx",batchdata.htlx,
                                            "kjddjmid",batchdata.kjddjmid));
                                    if (Apewer.Json.From(ncc["data"])?["status"] != "1")
                                    {
                                        string msg = Apewer.Json.From(ncc["data"])?["msg"];
                                        Logger.Write("移库接收", moveOrder, "OA 流程报错。", msg, ncc);
                                        throw new Exception($"调用 OA 接口失败，请在 OA 中检查单据【{orderdata.OrdNo}】的状态。" + msg);
                                    }
                                    Apewer.Json nccDataObj = Apewer.Json.From(ncc["data"]);
                                    nccpk = nccDataObj["ncc_order_head_pk"];
                                    nccorderbodypk = nccDataObj["ncc_order_body_pk"];
                                    nccordercrowno = nccDataObj["ncc_order_crowno"];
                                    nccorderTRADE = nccDataObj["ncc_order_trade"];
                                    nccorderTRADE_LABEL = nccDataObj["ncc_order_trade_type"];
                                    nccordcontractHeadPK = nccDataObj["ncc_contract_head_pk"];
                                    nccordcontractBodyPK = nccDataObj["ncc_contract_body_pk"];
                                    nccordcontractnotenb = nccDataObj["ncc_contract_crowno"];
                                    nccordcontractTRADE = nccDataObj["ncc_contract_trade"];
                                    nccordcontractTRADE_LABEL = nccDataObj["ncc_contract_trade_type"];
                                    Logger.Write("移库接收", moveOrder, "调用 OA 流程结束。", "已设置 NCC 参数。");
                                    var plistkeys = string.Join("','", moveOrderColl.Select(s => SqlText(s.pallet_key)));
                                    // ==========================
                                    // NCC 单据
                                    // ==========================
                                    if (MeltezaNccClient.Required)
                                    {
                                        // usercode is only looked up when NCC is required and may
                                        // be null. The null-conditionals then send empty strings
                                        // for cbizid and the department fields.
                                        User usercode = Poly.Account.GetUserByCode(batchdata.ywy);
                                        Department usercodeDpt = Poly.Business.GetDepartmentById(usercode?.department);

                                        //获取供应商和工厂

                                        string sql = $@"
                                    select
                                        x.materialCode, x.sale_order,x.workorder,
                                        x.cunitid, x.vchangerate, x.castunitid,
                                        x.code, x.supplier, 
                                        count(*) as [count]
                                    from (
                                        select
                                            d.serial_nbr, d.materialCode, d.sale_order,d.workorder,
                                            e.cunitid, e.vchangerate, e.castunitid,
                                            f.code, 
                                            case                                                                                -- 供应商
                                                when g.supplier_key is not null and g.supplier_key <> '' then g.supplier_key    -- 优先使用申请单中的供应商
                                                when h.local_factory is not null then h.local_factory                           -- 托盘来自移库
                                                when g._profile is not null then g._profile                                     -- 使用申请单的厂区（MES 申请入库）
                                            end as supplier
                                        from (select * from wh_pack_pallets where _key in (select pallet_key FROM wh_cr_movepallet_log
										  where crmoveorder_key = '{SqlText(outOrderM != null ? outOrderM.First(null).Key : null)}')) c 
                                        left join wh_cr_movepallet_log h on h._key = c.cr_key
                                        left join rm_stock f on c.warehouse_key = f._key
                                        left join wh_apply g on g.applyid = c.applyId
                                        left join wh_assembly_status d on d.pallet_key = c._key and d._flag = 1
                                        left join rm_material e on d.materialCode = e.Code

                                        where c._flag = 1 and c.status = 21 
                                        --and h.crmoveorder_key = '{SqlText(outOrderM != null ? outOrderM.First(null).Key : null)}' and c._key in ('{plistkeys}')
                                    ) x
                                    group by
                                        x.materialCode, x.sale_order,x.workorder,
                                        x.cunitid, x.vchangerate, x.castunitid,
                                        x.code, x.supplier
                                    ";

                                        // Source pallets are chosen through the sending store's
                                        // log rows of that order and must be at status 21, since
                                        // this variant moves them to 22 only after the commit.
                                        List<PalletData> serialList = null;
                                        // Queried on a connection opened and disposed for this one
                                        // statement.
                                        using (var dstDao2s = fromSource.Connect())
                                        {
                                            serialList = dstDao2s.Query<PalletData>(sql).ToList();
                                        }

                                        if (serialList.Count() == 0)
                                        {
                                            return "未获取到托盘数据";
                                        }

                                        using (var polyService = new One.MesGroup.Poly.Service())
                                        {
                                            RmSuppliers[] suppliers = polyService.Business.ListSupplier(false, true).ToRmSuppliers();
                                            List<Factory> factorylist = polyService.ListFactory().ToList();
                                            var JRb = TextUtility.Distinct(serialList.Select(x => x.Code));
                                            var rlist = new Dictionary<string, object>();
                                            var blist = new Dictionary<string, List<object>>();

                                            foreach (var stock in JRb)
                                            {
                                                // Here each head's cwarehouseid is its own stock
                                                // code.
                                                rlist.Add(stock, new
                                                {
                                                    pk_billtypecode = "001",
                                                    cbiztype = applicant.workcode,
                                                    cwarehouseid = stock,
                                                    pk_corp = fromFactory.oa_companycode,
                                                    cbizid = usercode?.workcode ?? "",//业务人员编号
                                                    cdptid = usercodeDpt?.departmentcode ?? "",//部门编号
                                                    cdptvid = usercodeDpt?.departmentcode ?? "",//部门编号
                                                    cbilltypecode = "4C-Cxx-01",
                                                    approve_person = applicant.workcode,
                                                    transfer_type = "2",
                                                    billdate = stockinTime,
                                                    biz_date = stockinTime,
                                                    g3pz_date = stockinTime,
                                                    voperatorid = sender.workcode,
                                                    bmanagerid = sender.workcode,
                                                    ntotalcubage = batchdata.zq ?? "",
                                                    ntotalgrossweight = batchdata.skfs ?? "",
                                                    vdef6 = stockinTime
                                                });

                                                blist.Add(stock, new List<object>());

                                                var kvps = serialList.Where(x => x.Code == stock).Group(x => x.Supplier);
                                                foreach (var kvp in kvps)
                                                {
                                                    Factory fn = factorylist.Find(x => x.Profile == kvp.Key);
                                                    RmSuppliers company = suppliers.FindAll(x => x.Id == kvp.Key).First(null);
                                                    string supplierKey = fn?.oa_companycode ?? company?.Code;
                                                    if (supplierKey.IsEmpty())
                                                    {
                                                        throw new Exception("缺少供应商 NCC 编码。");
                                                    }
                                                    foreach (var item in kvp.Value)
                                                    {

                                                        blist[stock].Add(new
                                                        {
                                                            pk_unit = "", cunitstr = "", pk_measdoc = nccorderTRADE, pk_corp = nccorderbodypk,
                                                            noutassistnum = item.Count, csrchid = nccpk, cgeneralhid = nccorderTRADE_LABEL, vdef12 = "",
                                                            cvendor = supplierKey ?? "", csrccrowno = nccordercrowno,
                                                            nassistnum = item.Count, csrctype = nccordcontractHeadPK, csrccode = nccordcontractBodyPK, csrcbcode = nccordcontractTRADE,
                                                            cg3pzbtypepk = nccordcontractTRADE_LABEL, cg3pzbid = nccordcontractnotenb,
                                                            vbillcode = batchdata.OnlyNumber,
                                                            vfree1 = batchdata.ContractNo
                                                        });
                                                    }
                                                }

                                            }

                                            //出库
                                            foreach (var item in rlist.Keys)
                                            {
                                                var rt = new { bean = rlist[item], bodys = blist[item].ToArray() };
                                                Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "调用 NCC 销售出。", Apewer.Json.From(rt, false, -1, false)?.ToString());
                                                string msg = new MeltezaNccClient().PostJson("/nccloud/api/ic/saleoutext/savecheck", rt);
                                                Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "收到 NCC 销售出。", msg);
                                                string code = MeltezaNccClient.SaveBinding<WhMoveOrder>(moveOrder?.OutOrderKey, msg, "Profile = " + Profile);
                                                if (code.IsEmpty()) Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "出库", "没有获取到 NCC 单据号。");
                                                else Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "出库", code);
                                                Apewer.Json js = Apewer.Json.From(msg);

                                                if (!js) return "调用 NCC 失败：HTTP 响应为空。";
                                                if (js["success"] == "false")
                                                {
                                                    var msgstr = js.ToString();
                                                    Logger.Write("成品跨区域调拨对接NCC出库", "/nccloud/api/ic/saleoutext/savecheck", "成品跨区域调拨对接NCC出库", Apewer.Json.From(rt, false, -1, false).ToString(), msgstr);
                                                    throw new Exception("调用 NCC 出库失败，请检查 NCC。" + js["message"]);
                                                }


                                                string updateMoveOut = $@"update wh_move_order set NccResult=2,nccStorageOutCode= ISNULL(nccStorageOutCode, '') +'{SqlText(code)}' where  _flag=1 and _key = '{SqlText(moveOrder.OutOrderKey)}';";
                                                // The sale-out code is appended to the outgoing
                                                // order through fromDao, on which no transaction was
                                                // begun in this method.
                                                fromDao.Execute(updateMoveOut);


                                                Logger.Write("成品跨区域移库接收", moveOrder?.Key, moveOrder?.moveorder, "开始准备 OA 出门证信息。", Apewer.Json.From(rt, false, -1, false)?.ToString());
                                            }
                                            Logger.Write("移库接收", moveOrder, "调用 NCC 销售出结束。");
                                        }
                                    }

                                }

                                if (MeltezaNccClient.Required)
                                {
                                    // operator_code supplies the purchase-in operator fields, as
                                    // in the first variant.
                                    User applyUser = Poly.Account.GetUser(operator_code, false); // 申请人
                                    var param = new
                                    {
                                        pk_corp = toFactory.oa_companycode,
                                        pk_cubasdoc = toFactory.oa_companycode,
                                        cwarehouse = toFactory.oa_companycode,
                                        pk_billtypecode = "45-Cxx-02",
                                        pk_operator = ywy?.workcode,
                                        pk_deptdoc = ywyDpt?.departmentcode,
                                        pk_deptid = ywyDpt?.departmentcode,
                                        cvendor = fromFactory.supplier_code,
                                        cvendorbaseid = fromFactory.supplier_code,
                                        billdate = stockinTime,
                                        biz_date = stockinTime,
                                        g3pz_date = stockinTime,
                                        pk_invbasdoc = stock.Code ?? "",
                                        vbillno = "CN",
                                        vbillcode = "CN",
                                        register = "CN",
                                        transfer_type = "2",//移库
                                        cbiztype = "2",
                                        bconfirmedflag = "N",
                                        voperatorid = applyUser?.workcode ?? "",
                                        bmanagerid = applyUser?.workcode ?? ""
                                    };
                                    var body = new
                                    {
                                        pk_cumandoc = materialdata[0].Code,
                                        pk_factory = materialdata[0].Code,//物料code
                                        pk_measdoc = noticeDetail.cunitid,
                                        pk_measdoc_vice = noticeDetail.castunitid,
                                        vchangerate = noticeDetail.vchangerate,
                                        pk_procdoc = "",
                                        pk_brand = "",
                                        bdelete = "1",
                                        bconfirmedflag = "N",
                                        vsourcebilltype = noticeDetail.csourcetype,
                                        vsourcetrantype = noticeDetail.csourcetranstype,
                                        vbillcode = noticeDetail.sale_order,
                                        vdef5 = "",
                                        vfirsttype = noticeDetail.cfirsttype,
                                        vfirsttranstype = noticeDetail.cfirsttranstype,
                                        vfirstbillcode = noticeDetail.contract_no,
                                        vdef7 = "",
                                        vsrcbillid = noticeDetail.csourcebillhid,
                                        vsrcbillitemid = noticeDetail.csourcebillbid,
                                        vfirstbillhid = noticeDetail.csourcebillhid,
                                        vfirstbillbid = noticeDetail.csourcebillbid,
                                        nplanarrvnum = countNum.ToString(),
                                        vreceiveaddress = "",
                                        vdilivadress = "",
                                        cprojectid = noticeDetail.supplier_code ?? ""
                                    };

                                    var o = new object[]
                                    {
                                        new
                                        {
                                            head = param,
                                            body = new object[] { body }
                                        }
                                    };

                                    Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "调用 NCC 采购入。", Apewer.Json.From(o, false, -1, false)?.ToString());
                                    string msg = new MeltezaNccClient().PostJson("/nccloud/api/ic/billext/savesign", o);
                                    Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "收到 NCC 采购入。", msg);
                                    // Bound to the incoming order's key, while the sale-out binds
                                    // to OutOrderKey.
                                    string code = MeltezaNccClient.SaveBinding<WhMoveOrder>(moveOrder?.Key, msg, "Profile = " + Profile);
                                    if (code.IsEmpty()) Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "入库", "没有获取到 NCC 单据号。");
                                    else Logger.Write("移库接收", moveOrder?.Key, moveOrder?.moveorder, "入库", code);
                                    Apewer.Json js = Apewer.Json.From(msg);

                                    if (!js) throw new Exception("请求新增 NCC 入库时，NCC 响应无效。");
                                    if (js["success"] == "false")
                                    {
                                        Logger.Write("跨区域采购入库对接NCC入库", "/nccloud/api/ic/billext/savesign", Apewer.Json.From(o, false, -1, false).ToString(), js["message"].ToString());
                                        // The error is recorded in ncclog before the throw, so it
                                        // is written after the transaction call returns.
                                        ncclog += $"update wh_move_order set NccErrMsg = '{SqlText(js["message"])}',NccResult=3 where _key='{SqlText(moveOrder.Key)}'; ";
                                        throw new Exception("调用 NCC 入库失败，请检查 NCC。" + js["message"]);
                                    }
                                    else
                                    {
                                        // Records the update stamp and NccResult 2. Unlike the
                                        // first variant, no NccReturnNO is written here.
                                        ncclog += $"update wh_move_order set  _updated = {DateTime.Now.Stamp()}, NccResult=2  where _key='{SqlText(moveOrder.Key)}'; ";

                                        if (!Apewer.Json.From(js["data"]))
                                            throw new Exception("调用 NCC 入库时，NCC 响应中的 data 无效。");
                                        Apewer.Json dataObj = Apewer.Json.From(js["data"]).GetItems().First(null);
                                        if (!dataObj)
                                            throw new Exception("调用 NCC 入库时，NCC 响应中的 data 为空。");
                                        Apewer.Json ic_head = Apewer.Json.From(dataObj["ic.PurchaseInHeadVO"]);
                                        if (!ic_head)
                                            throw new Exception("调用 NCC 入库时，NCC 响应中的 ic.PurchaseInHeadVO 无效。");
                                        string iccgeneralhid = ic_head["cgeneralhid"];
                                        Apewer.Json ic_bodySet = Apewer.Json.From(dataObj["ic.PurchaseInBodyVO"]).GetItems().First(null);
                                        if (!ic_bodySet)
                                            throw new Exception("调用 NCC 入库时，NCC 响应中的 ic.PurchaseInBodyVO 无效。");
                                        string iccgeneralbid = ic_bodySet["cgeneralbid"];
                                        string crowno = ic_bodySet["crowno"];

                                        //回写移库订单 入库号
                                        using (var bs = new One.MesGroup.Business.Service())
                                        {
                                            Company[] companys = bs.ListCompany();

                                            string ncInCode = ic_head["vbillcode"];
                                            moveOrder.nccStorageInCode = ncInCode;
                                            // Also stores the arrival key on the order, which the
                                            // revert and delete paths read to reduce the notice.
                                            moveOrder.arrival_key = arrival_key;
                                            string ErrMsg = dstDao.Update<WhMoveOrder>(moveOrder);
                                            if (ErrMsg.NotEmpty()) throw new Exception("更新移库单失败：" + ErrMsg);

                                            if (MeltezaOaClient.Required)
                                            {
                                                var value = new
                                                {
                                                    // ---- OA 参数 ----
                                                    nccReceiptNumber = crowno, // 行号
                                                    M1Code = moveOrders[0].moveorder ?? "",
                                                    M2 = countNum.ToString(),
                                                    M3 = materialdata[0].Code ?? "",
                                                    M4 = materialdata[0].Description,
                                                    M5 = companys.FindAll(a => a.Code == noticeDetail.supplier_code).First(null)?.OAId,
                                                    M5_CN = companys.FindAll(a => a.Code == noticeDetail.agency_supplier_code).First(null)?.OAId,
                                                    M6 = noticeDetail.onlyNumber ?? "",
                                                    M7 = stockinTime,
                                                    M8 = noticeDetail.sale_order ?? "",//销售订单号,
                                                    M10 = noticeDetail.document_no ?? "",//WMS单据号,
                                                    M12 = iccgeneralhid ?? "",//入库单号
                                                    M41 = noticeDetail.contract_no ?? "",//合同号
                                                    M13 = iccgeneralbid,
                                                    M13Code = ncInCode ?? "",
                                                };
                                                Logger.Write("移库接收", moveOrder, "开始调用流程建模。");
                                                string res = MeltezaOaClient.Model("/api/cube/restful/interface/saveOrUpdateModeData/wms_add", ownerid, value);
                                                Logger.Write("移库接收", moveOrder, "开始解析流程建模的响应。");
                                                Apewer.Json obj0 = Apewer.Json.From(res);
                                                if (!obj0)
                                                {
                                                    Logger.Write("跨区域入库对接OA建模", "/api/cube/restful/interface/saveOrUpdateModeData/wms_add", "响应无效。");
                                                    throw new Exception("调用 OA 入库失败：OA 响应无效。");
                                                }
                                                if (obj0["status"] != "1")
                                                {
                                                    Logger.Write("跨区域入库对接OA建模", "/api/cube/restful/interface/saveOrUpdateModeData/wms_add", Apewer.Json.From(value, false, -1, false).ToString(), res);
                                                    throw new Exception("OA参数传递失败");
                                                }
                                            }
                                        }
                                    }

                                }
                                Logger.Write("移库接收", moveOrder, "End");
                            }
                        }
                        Logger.Write("移库接收", "结束，提交事务。");
                        return null;
                    });

                    // Only after a successful commit are the sending log rows and orders set to 1
                    // and the pallets to 22. A failed pallet update here throws after this store
                    // has already committed.
                    if (ret.IsEmpty())
                    {
                        // --------------------------------
                        // 更新移出厂区的托盘与移库单状态
                        // --------------------------------
                        palletkeyPick.ForEach(y => fromDao.UpdateCRMovePalletLogStatus2(y, 1));
                        fromDao.UpdateMoveoutorder(orderlist, 1);
                        palletkeyPick.ForEach(y =>
                        {
                            if (!fromDao.SetColumn<WhPackPallets>(nameof(WhPackPallets.status), y, 22).IsEmpty())
                            {
                                throw new Exception("托盘" + y + "更新状态失败");
                            }
                        });
                        // Order keys joined with a comma and space for the log line below.
                        string def = ", ";
                        string dtr;
                        string[] array = orderlist;
                        dtr = TextUtility.Join(def, array);
                        try
                        {

                            //修改移库单状态到已接受
                            dstDao.SetMoveOrderStatus(orderlist, 1);
                            Logger.Write("移库接收", "已再次更新 MoveOrder 的状态。", dtr);
                        }
                        catch (Exception ex)
                        {
                            Logger.Write("移库接收", "再次更新 MoveOrder 的状态。", ex.Message(), dtr);
                        }
                    }

                    // Result updates gathered in the callback run here on this service's store. A
                    // failure is only logged.
                    if (!ncclog.IsEmpty())
                    {
                        try
                        {
                            Execute(ncclog);
                        }
                        catch (Exception ex)
                        {
                            Apewer.Logger.Write("NCC保存回写失败", ex.Message);
                        }
                    }
                    return ret;
                }
                finally
                {
                    // The sending-store accessor is disposed on every exit, including the throws
                    // above.
                    if (fromDao != null)
                    {
                        fromDao.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// 成品跨区域移库退回待处理：撤销已接受的移库单
        ///  - 软删除目标厂区接收的托盘与组件
        ///  - 目标厂区移库明细与移库单状态恢复为 0
        ///  - 回退到货通知单已收数量
        ///  - 移出厂区移库明细与移库单状态恢复为 0，托盘状态恢复为 21
        ///  - 回退出货单已发数量
        /// </summary>
        public string RevertCRMovePalletStatus(string profile, string orderkey, string operator_code, string operator_name)
        {
            // orderkey identifies the incoming order in this store. An empty key returns at once.
            if (orderkey.IsEmpty())
            {
                return "请指定移库单";
            }

            try
            {
                var dstDao = new WhWarehouseAccessor(Source, Lang);
                // Exactly one order must match the key; zero or several return a message.
                List<WhMoveOrder> moveOrders = dstDao.getMoveOrderdata(orderkey);
                if (moveOrders.Count == 0)
                {
                    return "移库单不存在";
                }
                if (moveOrders.Count > 1)
                {
                    return "获取到多条移库单记录";
                }

                WhMoveOrder moveOrder = moveOrders.First(null);

                // 只允许"已接受"状态的单据退回
                if (moveOrder.status != 1)
                {
                    return $"移库单【{moveOrder.moveorder}】状态异常，当前状态不是【已接受】";
                }

                // 获取本移库单下的所有 CrossRegionMovePalletLog
                List<CrossRegionMovePalletLog> crPalletLogs = dstDao.GetCRMovePalletLogByCrmoveorderKey(moveOrder.Key);
                if (crPalletLogs.Count == 0)
                {
                    return $"未获取到移库单【{moveOrder.moveorder}】的移库明细";
                }

                // Log row keys find the received pallets through the CrKey set at receipt.
                var crKeys = crPalletLogs.Select(x => x.Key).ToArray();
                var dstPallets = dstDao.GetWhPackPalletsByCrKeys(crKeys);
                if (dstPallets.Count == 0)
                {
                    return $"未获取到移库单【{moveOrder.moveorder}】的接收托盘";
                }

                var dstPalletKeys = dstPallets.Select(x => x.Key).ToArray();
                // Assembly rows of those pallets. An empty list only skips their soft delete.
                var dstSerials = dstDao.GetAssemblyStatusByPalletKeys(dstPalletKeys);

                // 获取发出厂区的移库单与日志
                Factory outFactory = Poly.GetFactoryByProfile(moveOrder.out_factory);
                Source outSource = Poly.GetSource(outFactory.WhDB);
                // Accessor on the sending plant's store, disposed in the finally block.
                var srcDao = new WhWarehouseAccessor(outSource.Connect(), Lang);
                try
                {
                    // The outgoing order is found by the shared order number in the sending store.
                    List<WhMoveOrder> outMoveOrders = srcDao.getMoveOrderdataByorder(moveOrder.moveorder);
                    if (outMoveOrders.Count == 0)
                    {
                        return $"移出厂区未找到移库单【{moveOrder.moveorder}】";
                    }

                    // Quantity taken back from both the notice and the batch: the sum over the
                    // incoming log rows, e.g. 30 + 31 = 61.
                    long totalQty = crPalletLogs.Sum((x) => x.pallet_qty);
                    // The sending-store transaction is nested inside this one, and its error text
                    // is rethrown so that this callback fails too.
                    string result = dstDao.InTransaction(() =>
                    {
                        // === 1. 软删除目标组件与托盘 ===
                        if (dstSerials.Count > 0)
                        {
                            var serialKeys = dstSerials.Select(x => x.Key).ToArray();
                            var dstMarkOrig = dstDao.SoftMarkAssemblyStatus(serialKeys);
                            if (!dstMarkOrig.IsEmpty())
                            {
                                throw new Exception(dstMarkOrig);
                            }
                        }
                        {
                            var ppKeys = dstPallets.Select(x => x.Key).ToArray();
                            var dstMarkErr = dstDao.SoftMarkPackPallets(ppKeys);
                            if (!dstMarkErr.IsEmpty())
                            {
                                throw new Exception(dstMarkErr);
                            }
                        }

                        // === 2. 恢复目标 CrossRegionMovePalletLog 状态 ===
                        dstDao.UpdateCRMovePalletLogStatus(crKeys, 0);

                        // === 3. 恢复目标移库单状态 ===
                        dstDao.SetMoveOrderStatus(new[] { moveOrder.moveorder }, 0);

                        // === 4. 回退目标到货通知单已收数量 ===
                        if (moveOrder.arrival_key.NotEmpty())
                        {
                            // Skipped when the order has no arrival key.
                            var noticeErr = dstDao.DecrementNoticeArrivalNumber(moveOrder.arrival_key, totalQty);
                            if (!noticeErr.IsEmpty())
                            {
                                throw new Exception(noticeErr);
                            }
                        }

                        // Nested transaction on the sending store's own connection, run after
                        // every step on this store has succeeded.
                        string srcErr = srcDao.InTransaction(() =>
                        {
                        // === 5. 恢复发出厂区的 CrossRegionMovePalletLog ===
                        var outCrPalletLogs = srcDao.GetCRMovePalletLogByCrmoveorderKey(outMoveOrders.First(null).Key);
                        if (outCrPalletLogs.Count > 0)
                        {
                            var outCrKeys = outCrPalletLogs.Select(x => x.Key).ToArray();
                            srcDao.UpdateCRMovePalletLogStatus(outCrKeys, 0);
                        }

                        // === 6. 恢复发出厂区的移库单状态 ===
                        srcDao.UpdateMoveoutorder(new[] { moveOrder.moveorder }, 0);

                        // === 7. 恢复发出厂区托盘状态 22 → 21 ===
                        if (outCrPalletLogs.Count > 0)
                        {
                            foreach (var outCrItem in outCrPalletLogs)
                            {
                                // Puts each source pallet back to 21, the status the receive path
                                // expects.
                                var palletErr = srcDao.RestorePackPalletStatus(outCrItem.pallet_key, 21);
                                if (!palletErr.IsEmpty())
                                {
                                    throw new Exception(palletErr);
                                }
                                Log("pallet", "跨区域移入退回待处理", outCrItem.pallet_key, moveOrder.Key, 0, "托盘状态恢复 22→21", operator_code);
                            }
                        }

                        // === 8. 回退出货单已发数量 ===
                        if (moveOrder.batch_key.NotEmpty())
                        {
                            // Reduces the batch's delivered count by totalQty.
                            srcDao.DecrementOADeliverNum(moveOrder.batch_key, totalQty);
                            Log("pallet", "跨区域移入退回待处理", moveOrder.batch_key, moveOrder.Key, 0,
                                $"反写出货单数量 -{totalQty}", operator_code);
                        }

                        return null;
                        });
                        if (!srcErr.IsEmpty())
                        {
                            throw new Exception(srcErr);
                        }

                        return null;
                    });

                    if (!result.IsEmpty())
                    {
                        Logger.Write("跨区域移入退回待处理", "失败", moveOrder.moveorder, result);
                        return result;
                    }

                    // No NCC call is made here. The success log notes that NCC documents are left
                    // for manual handling.
                    Logger.Write("跨区域移入退回待处理", "成功", moveOrder.moveorder,
                        $"托盘数:{dstPallets.Count}, 组件数:{dstSerials.Count}, 总数:{totalQty}",
                        "NCC单据需人工在NCC系统冲销");
                    return null;
                }
                finally
                {
                    if (srcDao != null)
                    {
                        srcDao.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those rethrown from the nested transaction, come back as
                // prefixed message text.
                Logger.Write("跨区域移入退回待处理", "异常", ex.GetType().Name, ex.Message());
                return "退回失败：" + ex.Message();
            }
        }

        /// <summary>
        /// 成品跨区域移库删除单据：删除已接受的移库单
        ///  - 软删除目标厂区接收的托盘与组件
        ///  - 目标厂区与移出厂区的移库明细、移库单标记为已删除
        ///  - 回退到货通知单已收数量
        ///  - 移出厂区托盘状态恢复为 2
        ///  - 回退出货单已发数量
        /// </summary>
        public string DeleteCRMovePalletStatus(string profile, string orderkey, string operator_code, string operator_name)
        {
            // Same lookups and status check as RevertCRMovePalletStatus. Rows end up with _flag 2
            // instead of status 0, and source pallets go back to status 2.
            if (orderkey.IsEmpty())
            {
                return "请指定移库单";
            }

            try
            {
                var dstDao = new WhWarehouseAccessor(Source, Lang);
                List<WhMoveOrder> moveOrders = dstDao.getMoveOrderdata(orderkey);
                if (moveOrders.Count == 0)
                {
                    return "移库单不存在";
                }
                if (moveOrders.Count > 1)
                {
                    return "获取到多条移库单记录";
                }

                WhMoveOrder moveOrder = moveOrders.First(null);

                // 只允许"已接受"状态的单据删除
                if (moveOrder.status != 1)
                {
                    return $"移库单【{moveOrder.moveorder}】状态异常，当前状态不是【已接受】，无法删除";
                }

                // 获取本移库单下的所有 CrossRegionMovePalletLog
                List<CrossRegionMovePalletLog> crPalletLogs = dstDao.GetCRMovePalletLogByCrmoveorderKey(moveOrder.Key);
                if (crPalletLogs.Count == 0)
                {
                    return $"未获取到移库单【{moveOrder.moveorder}】的移库明细";
                }

                var crKeys = crPalletLogs.Select(x => x.Key).ToArray();
                // Unlike the revert path, an order without received pallets can still be deleted.
                var dstPallets = dstDao.GetWhPackPalletsByCrKeys(crKeys);

                // 如果目标已经建了 wh_pack_pallets，级联软删除
                string[] serialKeys = null;
                // Assembly keys are only gathered when received pallets exist. serialKeys stays
                // null otherwise.
                if (dstPallets.Count > 0)
                {
                    var ppKeysArr = dstPallets.Select(x => x.Key).ToArray();
                    var dstSerials = dstDao.GetAssemblyStatusByPalletKeys(ppKeysArr);
                    serialKeys = dstSerials.Select(x => x.Key).ToArray();
                }

                // 获取发出厂区的 CrossRegionMovePalletLog（发出方）
                Factory outFactory = Poly.GetFactoryByProfile(moveOrder.out_factory);
                Source outSource = Poly.GetSource(outFactory.WhDB);
                var srcDao = new WhWarehouseAccessor(outSource.Connect(), Lang);
                try
                {
                    List<WhMoveOrder> outMoveOrders = srcDao.getMoveOrderdataByorder(moveOrder.moveorder);
                    if (outMoveOrders.Count == 0)
                    {
                        return $"移出厂区未找到移库单【{moveOrder.moveorder}】";
                    }
                    // Outgoing log rows are read before the transaction so their count can be
                    // logged at the end.
                    var outCrPalletLogs = srcDao.GetCRMovePalletLogByCrmoveorderKey(outMoveOrders.First(null).Key);

                    long totalQty = crPalletLogs.Sum((x) => x.pallet_qty);
                    string result = dstDao.InTransaction(() =>
                    {
                        // === 1. 软删除组件表 wh_assembly_status ===
                        if (serialKeys != null && serialKeys.Length > 0)
                        {
                            var markErr = dstDao.SoftMarkAssemblyStatus(serialKeys);
                            if (!markErr.IsEmpty())
                            {
                                throw new Exception(markErr);
                            }
                        }

                        // === 2. 软删除托盘表 wh_pack_pallets ===
                        if (dstPallets.Count > 0)
                        {
                            var ppKeysArr = dstPallets.Select(x => x.Key).ToArray();
                            var markErr = dstDao.SoftMarkPackPallets(ppKeysArr);
                            if (!markErr.IsEmpty())
                            {
                                throw new Exception(markErr);
                            }
                        }

                        // === 3. 标记目标 CrossRegionMovePalletLog 为已删除 ===
                        dstDao.UpdateCRMovePalletLogFlag(crKeys, 2);

                        // === 4. 标记目标移库单为已删除 ===
                        dstDao.SetMoveOrderFlag(new[] { moveOrder.moveorder }, 2);

                        // === 5. 回退目标到货通知单已收数量 ===
                        if (moveOrder.arrival_key.NotEmpty())
                        {
                            var noticeErr = dstDao.DecrementNoticeArrivalNumber(moveOrder.arrival_key, totalQty);
                            if (!noticeErr.IsEmpty())
                            {
                                throw new Exception(noticeErr);
                            }
                        }

                        string srcErr = srcDao.InTransaction(() =>
                        {
                        // === 6. 标记发出厂区的 CrossRegionMovePalletLog 为已删除 ===
                        if (outCrPalletLogs.Count > 0)
                        {
                            var outCrKeys = outCrPalletLogs.Select(x => x.Key).ToArray();
                            // Marks the sending store's log rows with _flag 2 inside the nested
                            // transaction.
                            srcDao.UpdateCRMovePalletLogFlag(outCrKeys, 2);
                        }

                        // === 7. 标记发出厂区的移库单为已删除 ===
                        srcDao.SetMoveOrderFlag(new[] { moveOrder.moveorder }, 2);

                        // === 8. 恢复发出厂区托盘状态 22 → 2 ===
                        if (outCrPalletLogs.Count > 0)
                        {
                            foreach (var outCrItem in outCrPalletLogs)
                            {
                                // Source pallets return to status 2, the value a rejected move
                                // also sets, instead of the 21 used by the revert path.
                                var palletErr = srcDao.RestorePackPalletStatus(outCrItem.pallet_key, 2);
                                if (!palletErr.IsEmpty())
                                {
                                    throw new Exception(palletErr);
                                }
                                Log("pallet", "跨区域移入删除", outCrItem.pallet_key, moveOrder.Key, 0, $"托盘状态恢复 22→2", operator_code);
                            }
                        }

                        // === 9. 回退出货单已发数量 ===
                        if (moveOrder.batch_key.NotEmpty())
                        {
                            srcDao.DecrementOADeliverNum(moveOrder.batch_key, totalQty);
                            Log("pallet", "跨区域移入退回待处理", moveOrder.batch_key, moveOrder.Key, 0,
                                $"反写出货单数量 -{totalQty}", operator_code);
                        }

                        return null;
                        });
                        if (!srcErr.IsEmpty())
                        {
                            throw new Exception(srcErr);
                        }

                        return null;
                    });

                    if (!result.IsEmpty())
                    {
                        Logger.Write("跨区域移入删除单据", "失败", moveOrder.moveorder, result);
                        return result;
                    }

                    // Success log with counts of received pallets, serials and source pallets,
                    // plus the operator.
                    Logger.Write("跨区域移入删除单据", "成功", moveOrder.moveorder,
                        $"接收托盘:{dstPallets.Count}, 序列号:{serialKeys?.Length ?? 0}, 源托盘:{outCrPalletLogs.Count}",
                        $"操作人:{operator_name}");
                    return null;
                }
                finally
                {
                    if (srcDao != null)
                    {
                        srcDao.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions come back as prefixed message text.
                Logger.Write("跨区域移入删除单据", "异常", ex.GetType().Name, ex.Message());
                return "删除失败：" + ex.Message();
            }
        }

        /// <summary>
        /// 移库拒收
        /// </summary>
        /// <returns></returns>
        public string ReturnCRMovePalletLogStatus(string profile, string[] palletkeys, string[] orderlist, string arrival_key, string operator_code, string operator_name)
        {

            // Rejects pallets at the receiving plant. Incoming orders and log rows go to 2, and in
            // each sending store the log row, outgoing order and pallet go to 2. Each order's
            // batch delivered count is then reduced.
            if (palletkeys.Length == 0)
            {
                return "请选择托盘";
            }
            try
            {
                var dstDao = new WhWarehouseAccessor(Source, Lang);
                //移库单
                var movedata = dstDao.getMoveOrderList(orderlist, profile).Distinct().ToList();
                if (movedata.Count == 0)
                {
                    return "移库单号不存在";
                }
                var plist = dstDao.getCRMovePalletLog(profile, palletkeys, "");
                // The text returned by the callback is not kept. Exceptions thrown in it reach the
                // catch.
                dstDao.InTransaction(() =>
                {
                    //更新移入方移库单
                    dstDao.UpdateMoveinorder2(orderlist, 2);
                    if (plist.Count > 0)
                    {
                        //更新本地托盘
                        dstDao.UpdateCRMovePalletLogStatus(palletkeys, 2);
                        foreach (var item in plist)
                        {
                            Factory fromFactory = Poly.GetFactoryByProfile(item.local_factory);
                            Source fromSource = Poly.GetSource(fromFactory.WhDB);
                            // One connection per log row, disposed after that pallet's updates.
                            // These sending-store changes are outside this store's transaction.
                            using (var dst = new WhWarehouseAccessor(fromSource.Connect(), Lang))
                            {
                                //更新发出方托盘
                                dst.UpdateCRMovePalletLogStatus2(item.pallet_key, 2);
                                //更新发出方移库单
                                dst.UpdateMoveoutorder(orderlist, 2);
                                //修改托盘状态
                                if (!dst.SetColumn<WhPackPallets>(nameof(WhPackPallets.status), item.pallet_key, 2).IsEmpty())
                                {
                                    throw new Exception("托盘" + item.pallet_nbr + "更新状态失败");
                                }
                                // Logged in both stores: the rejection here and the return on the
                                // sending side.
                                this.Log("pallet", "成品跨区域移库拒收", item.pallet_nbr, item.Key, 0, "ReturnCRMovePalletLogStatus", operator_code);
                                WhService.Log(dst.Source, fromFactory.Profile, "pallet", "成品跨区域移库重新入库", item.pallet_nbr, item.Key, 0, "ReturnCRMovePalletLogStatus", operator_code);


                            }
                        }
                        foreach (var moveOrder in movedata)
                        {
                            //反写出库单状态
                            int sum = 0;
                            // The quantity per order is the sum of pallet_qty over the rejected
                            // log rows of that order, and UpdateOADeliver2 applies it to that
                            // order's batch.
                            sum = dstDao.getCRMovePalletLogbymovekey(profile, palletkeys, "", moveOrder.Key).Distinct().ToList().Sum(x => x.pallet_qty);
                            Factory outFactory = Poly.GetFactoryByProfile(moveOrder.out_factory);
                            Source outSource = Poly.GetSource(outFactory.WhDB);
                            using (var dstDao1 = new WhWarehouseAccessor(outSource.Connect(), Lang))
                            {
                                //反写出库单数量
                                dstDao1.UpdateOADeliver2(moveOrder.batch_key, sum);
                            }
                            this.Log("pallet", "成品跨区域移库拒收", moveOrder.batch_key, moveOrder.Key, 0, $"反写出货单数量{sum}", operator_code);

                        }
                    }
                    else
                    {
                        throw new Exception("获取托盘信息失败");
                    }
                    return null;
                });

            }
            catch (Exception ex)
            {
                return ex.Message();
            }
            return null;
        }

        /// <summary>
        /// Assembly rows for the given work order, sale order and factory, read through the
        /// accessor.
        /// </summary>
        public List<assembly_status_out> getassemblystatusData(string profile, string workorder, string saleorder, string fectory)
        {
            var dstDao = new WhWarehouseAccessor(Source, Lang);

            return dstDao.getoutwarehousedata(profile, workorder, saleorder, fectory);
        }


        /// <summary>
        /// Optional arguments default to empty text and are passed unchanged to insertwyapply.
        /// </summary>
        public string insertapply(string applyId, string fectory_oem, string userKey, string name, string docNo = "", string onlyNumber = "", string supplierKey = "", string detailKey = "", string materialCode = "", string benefitPsn = "", string benefitDept = "")
        {
            var dstDao = new WhWarehouseAccessor(Source, Lang);
            return dstDao.insertwyapply(applyId, fectory_oem, userKey, name, docNo, onlyNumber, supplierKey, detailKey, materialCode, benefitPsn, benefitDept);
        }

        /// <summary>
        /// Delegates the apply update to the accessor.
        /// </summary>
        public string updateapply(string applyId)
        {
            var dstDao = new WhWarehouseAccessor(Source, Lang);
            return dstDao.updatewyapply(applyId);
        }

        /// <summary>
        /// Reads apply rows by applyId.
        /// </summary>
        public List<WhApply> getapply(string applyId)
        {
            var dstDao = new WhWarehouseAccessor(Source, Lang);
            return dstDao.getewyapply(applyId);
        }

        /// <summary>
        /// Saves the rows under the given apply id and user.
        /// </summary>
        public string insertData(List<assembly_status_out> model, string applyid, string userid, string username)
        {
            var accessor = new WhWarehouseAccessor(Source, Lang);
            return accessor.SaveOutWarehouseData(model, applyid, userid, username);
        }

        public List<RmNoticeOfArrivalDetail> GetNoticeDetailMessage(string key)
        {
            // The key is escaped inside a quoted literal. The result holds zero or more rows.
            string query = $@"select * from [rm_notice_of_arrival_detail] 
                        where _key = '{SqlText(key)}'";
            return Query<RmNoticeOfArrivalDetail>(query).ToList();
        }

        public List<AssemblyStatusInit> GetInitWarehouseData(string profile, string workorder, string saleorder)
        {
            var accessor = new WhWarehouseAccessor(Source, Lang);
            return accessor.GetInitWarehouseData(profile, workorder, saleorder);
        }

        public string UploadInitData(string profile, string workorder, string saleorder, List<AssemblyStatusInit> data, string applyId, string nick, string name, string userKey)
        {
            var accessor = new WhWarehouseAccessor(Source, Lang);

            // Creates the apply row first, then reads it back by applyId and stops if it cannot be
            // found.
            var insertRt = accessor.InsertQcApply(applyId, profile, nick, name);
            if (insertRt.NotEmpty())
            {
                return insertRt;
            }
            var application = accessor.getewyapply(applyId).FirstOrDefault();
            if (application == null || application.applyId.IsEmpty())
            {
                return "申请单号获取失败";
            }

            // ---------- 生成托盘 ---------------
            var grouped = data.GroupBy(a => a.PalletNbr);
            Dictionary<string, string> palletsDic = new Dictionary<string, string>();
            var palletList = new List<WhPackPallets>();
            foreach (var item in grouped)
            {
                // Cannot be null here, because each group holds at least one row.
                var l = item.First(null);
                WhPackPallets wh_pallet = new WhPackPallets();
                wh_pallet.applyKey = application.Key;
                wh_pallet.applyId = application.applyId;
                wh_pallet.status = 0;
                wh_pallet.userName = "";
                wh_pallet.UserNick = "";
                wh_pallet.warehouse_name = "";
                wh_pallet.pallet_nbr = item.Key;
                wh_pallet.power_grade = (short)l.PowerGrade;
                wh_pallet.current_grade = l.CurrentGrade;
                wh_pallet.final_grade = l.FinalGrade;
                wh_pallet.workorder = l.WorkOrder;
                wh_pallet.ord_code = l.SaleOrder;
                wh_pallet.workorder_original = l.WorkOrder;
                wh_pallet.product_code = l.ProductCode;
                wh_pallet.pallet_qty = item.Count();
                wh_pallet.materialCode = "";
                wh_pallet.is_DownshiftPack = false;
                wh_pallet.is_DownGradePack = 0;
                wh_pallet.Profile = profile;

                // Created and Updated each come from a separate GenerateStamp call.
                wh_pallet.Created = wh_pallet.GenerateStamp();
                wh_pallet.Updated = wh_pallet.GenerateStamp();

                palletList.Add(wh_pallet);

                // Maps pallet number to the new pallet key for the assembly rows below. GroupBy
                // keys are distinct, so Add never meets a duplicate.
                palletsDic.Add(wh_pallet.pallet_nbr, wh_pallet.Key);
            }

            // ---------------- 组件表 -----------
            var serialList = new List<assembly_status>();
            // One assembly row per input row, pointing at its pallet through palletsDic. The input
            // row also receives that key in PalletKey, since data is passed on to
            // SaveQcWarehouseData.
            data.ForEach(item =>
            {
                var serialModel = new assembly_status();
                serialModel.applyId = item.ApplyId;
                serialModel.serial_nbr = item.SerialNbr;
                serialModel.pallet_nbr = item.PalletNbr;
                serialModel.workorder = item.WorkOrder;
                serialModel.product_code = item.ProductCode;
                serialModel.schedule_nbr = "N/A";
                serialModel.sale_order = item.SaleOrder;
                serialModel.pack_workorder = item.WorkOrder;
                serialModel.exterior_grade = item.ExteriorGrade;
                serialModel.el_grade = item.ElGrade;
                serialModel.final_grade = item.FinalGrade;
                serialModel.create_date = DateTime.Now.Lucid(true);
                serialModel.last_update = DateTime.Now.Lucid(true);
                serialModel.pack_date = "";
                serialModel.power_grade = item.PowerGrade.Int64();
                serialModel.current_grade = item.CurrentGrade;
                serialModel.packrule_string = "";
                serialModel.pack_seq = 0;
                serialModel.jbox_status = "";
                serialModel.ny_result = "";
                serialModel.pass_flag = "";
                serialModel.Module_Color = "";
                serialModel.ex_workorder = item.WorkOrder;
                serialModel.pack_workorder = item.WorkOrder;
                serialModel.prefix = "";
                serialModel.suffix = "";
                serialModel.waterCode = "";
                serialModel.vid = "";
                serialModel.Created = DateTime.Now.Stamp().ToString();
                serialModel.Updated = DateTime.Now.Stamp().ToString();
                serialModel.Migrated = 0;
                serialModel.materialCode = item.ProductCode;
                serialModel.cunitid = "";
                serialModel.castunitid = "";
                serialModel.sale_order = item.SaleOrder;
                serialModel.iswy = 3;
                serialModel.pallet_key = palletsDic[item.PalletNbr];
                serialList.Add(serialModel);
                item.PalletKey = serialModel.pallet_key;
            });
            // The apply row's grades come from the first input row. With empty data First(null)
            // gives null and the next line throws.
            var first = data.First(null);
            application.final_grade = first.FinalGrade;
            application.power_grade = first.PowerGrade.ToString();
            application.current_grade = first.CurrentGrade;
            // Stores the number of pallets as text, e.g. 3.
            application.pallect_nbr = palletList.Count().ToString();

            // Keeps the apply row's own profile and uses the argument only when that profile is
            // empty.
            application.Profile = application.Profile.IsEmpty() ? profile : application.Profile;
            return accessor.SaveQcWarehouseData(data, palletList, serialList, application);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal: a'b becomes a''b.
        /// null stays null, and interpolation then writes it as an empty literal.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
