/*
 * Two delivery-side status routines live here, each reporting success with null and failure with a
 * message string. The first turns a red-blue-change other-return document's entries into
 * component-out, serial and pallet rows and bulk-saves them. It then optionally posts a
 * negative-quantity general-out bill to NCC and records an apply, a log and the updated return
 * record, in that order. The second marks a container and its pallets as shipped, writes bill
 * codes and the bill date, and closes the delivery order once every one of its checks passes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using One.Wms.Rm;
using One.Wms.WhDelivery;
using One.Wms.Wh;


namespace One.Wms.WhDelivery
{
    public partial class WhDeliveryService : WhService
    {
        /// <summary>
        /// 其他退库(红蓝变更) 账单生成处理(扣除库存)
        /// </summary>
        /// <param name="model"></param>
        /// <param name="operateType"></param>
        /// <returns></returns>
        public string setWhOtherStockOutReturnEntryStatus(WhOtherStockOutReturn model, int operateType)
        {
            WhDeliveryAccessor accessor = new WhDeliveryAccessor(Source, Lang);
            RmMaterialAccessor accessor3 = new RmMaterialAccessor(Source, Lang);
            // All grouping, counting and NCC quantities below derive from these child rows of the
            // submitted document; an empty list gives a null bill date and no component rows.
            List<WhOtherStockOutReturnEntry> entry = Dao.GetWhOtherStockOutReturnEntryByMasterKey(((Record)model).Key);
            // Only the first entry's bill date is used, as the scan date of every row and as every
            // date field sent to NCC.
            string bill_date = entry.Select(x => x.bill_date).FirstOrDefault();
            // Entries are processed per pallet number; within a pallet, the first entry's serial
            // decides which of the two row-building branches applies.
            List<IGrouping<string, WhOtherStockOutReturnEntry>> palletdata = entry.GroupBy(x => x.pallet_nbr).ToList();
            // Resolves the supplier by scanning every supplier for the model's supplier id; the
            // resulting id goes into each NCC body row as cvendorid.
            string cvendorid = accessor.GetQuery<RmSuppliers>("{}", "").Where(x => x.Id == model.supplier_id).FirstOrDefault().Id;
            RStock rStock = accessor.Get<RStock>(model.rm_stock, 1L);
            List<assembly_status_out> datalist = new List<assembly_status_out>();
            List<assembly_status> serialInfo = new List<assembly_status>();
            List<WhPackPallets> outpallet = new List<WhPackPallets>();
            // The approving user's work code fills most of the person fields in the NCC head.
            User user = Poly.Account.GetUser(model.approve_user, false);
            // This record, fetched by the model's apply_key, is the one whose NCC result, status
            // and apply_key are written back at the end, not the model passed in.
            WhOtherStockOutReturn info = accessor.Get<WhOtherStockOutReturn>(model.apply_key, 1L);
            // Status value given to the return record only when NCC reports success and returns
            // data that can be parsed.
            int status = 3;
            for (int i = 0; i < palletdata.Count; i++)
            {
                //插入组件出货数据
                var serial = entry.Where(x => x.pallet_nbr == palletdata[i].Key).Select(x => x.serialnonum).FirstOrDefault();
                // A missing serial ("undefined", null or blank) or one longer than 12 characters
                // sends the pallet down the per-entry path, which also copies the pallet's type
                // into a new pallet record; a serial of 1 to 12 characters takes the shorter path
                // below.
                if (serial == "undefined" || serial == null || serial.Trim() == "" || serial.Length > 12)
                {
                    List<WhOtherStockOutReturnEntry> EntryOne = entry.Where(x => x.pallet_nbr == palletdata[i].Key).ToList();
                    // One component-out row per entry on this pallet, all tagged with move number
                    // 1295 and the document's bill date.
                    List<assembly_status_out> outlist = EntryOne.Select(x => new assembly_status_out
                    {
                        serial_nbr = x.serialnonum,
                        pallet_nbr = x.pallet_nbr,
                        move_nbr = "1295",
                        scan_date = bill_date,
                        rfid_nbr = x.serialnonum,
                        container_code = x.container_code,
                        custom_code = x.customnonum
                    }).ToList();
                    datalist.AddRange(outlist);
                    //插入序列号数据
                    var serialout = entry.Where(x => x.pallet_nbr == palletdata[i].Key).Select(x => new assembly_status
                    {
                        serial_nbr = x.serialnonum,
                        pallet_nbr = palletdata[i].Key,
                        status = "1",
                        Key = x.serialnonum,
                    }).ToList();
                    // One serial row per entry, keyed by the entry's own serial with status "1",
                    // so two entries sharing a serial produce two rows with the same key.
                    serialInfo.AddRange(serialout);
                    //插入托盘类型
                    var outwarehousepallet = accessor.GetQuery<WhPackPallets>("{}", "").Where(x => x.pallet_nbr == palletdata[i].Key).Select(x => new WhPackPallets
                    {
                        Key = System.Guid.NewGuid().ToString(),
                        status = 1,
                        pallet_nbr = x.pallet_nbr,
                        pallet_type = x.pallet_type,
                        work_station = "1295"
                    }).FirstOrDefault();
                    // The pallet record is built only when a pallet with this number already
                    // exists; otherwise no pallet row is queued for this pallet.
                    if (outwarehousepallet != null)
                    {
                        // Pallet-level serial and out rows are added only when no row for this
                        // pallet number is already queued, so a pallet is never represented twice
                        // at that level.
                        if (!serialInfo.Any(x => x.pallet_nbr == outwarehousepallet.pallet_nbr))
                            serialInfo.Add(new assembly_status() { Key = outwarehousepallet.pallet_nbr, pallet_nbr = outwarehousepallet.pallet_nbr });
                        if (!datalist.Any(x => x.pallet_nbr == outwarehousepallet.pallet_nbr))
                            datalist.Add(new assembly_status_out { pallet_nbr = outwarehousepallet.pallet_nbr, move_nbr = "1295", scan_date = bill_date, container_code = outwarehousepallet.pallet_nbr });
                        // Queued pallet records get a fresh GUID key, status 1 and work station
                        // 1295, and are inserted after the bulk copies.
                        outpallet.Add(outwarehousepallet);
                    }
                }
                else
                {
                    // In this path a single serial row per serial and pallet pair is kept, keyed
                    // by the first entry's serial, even when the pallet has several entries.
                    if (!serialInfo.Any(x => x.serial_nbr == serial && x.pallet_nbr == palletdata[i].Key))
                        serialInfo.Add(new assembly_status
                        {
                            Key = serial,
                            pallet_nbr = palletdata[i].Key,
                            serial_nbr = serial
                        });

                    // Out rows are still written per entry, matching the other branch, so the
                    // component-out count equals the entry count in both cases.
                    List<WhOtherStockOutReturnEntry> EntryOne = entry.Where(x => x.pallet_nbr == palletdata[i].Key).ToList();
                    var outlist = EntryOne.Select(x => new assembly_status_out
                    {
                        serial_nbr = x.serialnonum,
                        pallet_nbr = x.pallet_nbr,
                        move_nbr = "1295",
                        scan_date = bill_date,
                        rfid_nbr = x.serialnonum,
                        container_code = x.container_code,
                        custom_code = x.customnonum
                    }).ToList();
                    datalist.AddRange(outlist);
                }
            }
            #region 结果数据保存
            // Saves run in order: component-out rows, then serial rows, then pallet records. A
            // failure logs the exception and returns that step's message before the billing
            // section runs.
            try
            {
                Source.BulkCopy<assembly_status_out>(datalist);
            }
            catch (Exception ex)
            {
                Logger.Write("setWhOtherStockOutReturnEntryStatus", "其他退库组件数据导入报错", ex.GetType().Name, ex.Message());
                return "其他退库组件数据导入报错";
            }
            try
            {
                Source.BulkCopy<assembly_status>(serialInfo);
            }
            catch (Exception ex)
            {
                Logger.Write("setWhOtherStockOutReturnEntryStatus", "其他退库组件数据同步条码数据报错", ex.GetType().Name, ex.Message());
                return "其他退库组件数据同步条码数据报错";
            }
            try
            {
                // Unlike the bulk copies, an insert that reports failure without throwing also
                // stops processing with its own message.
                var res = new WhAccessor(Source, Lang).Insert<WhPackPallets>(outpallet);
                if (!res.Success)
                    return "托盘号数据同步错误";
            }
            catch (Exception ex)
            {
                Logger.Write("setWhOtherStockOutReturnEntryStatus", "其他退库组件数据同步托盘数据报错", ex.GetType().Name, ex.Message());
                return "其他退库组件数据同步托盘数据报错";
            }
            #endregion 结果数据保存
            #region 账单生成
            List<object> objs = new List<object>();
            // The apply record is always created. Its NCC fields stay unset unless the NCC call
            // below succeeds and its response can be parsed.
            WhApply applymodel = new WhApply()
            {
                bill_date = bill_date + "",
                //1294  质量管理部工单维护员（其他出库单）、1313 质量管理部工单报废员（其他出库单）
                work_station = "1285,1294,1295,1313",
                //暂时0可查看
                factory = 0,
                bill_type = 31,
                status = 1,
                procedure_name = "其他出库-组件",
                Key = Guid.NewGuid().ToString()
            };
            WhOtherStockOutReturnLog log = new WhOtherStockOutReturnLog();
            //接口请求

            if (MeltezaNccClient.Required)
            {
                // The option selected by the document's bill type supplies the transaction code;
                // only 4I-Cxx-01 passes the checks that follow, and other values throw instead of
                // returning a message.
                ROptions option = accessor.Get<ROptions>(model.bill_type, 1);
                string code = option?.ncc_code;
                if (code.IsEmpty())
                    throw new Exception("没有选择交易类型。");
                if (code != "4I-Cxx-01")
                    throw new Exception($"选择了不允许的交易类型【{code}】。");
                if (model.pick_user.IsEmpty())
                    throw new Exception("没有指定领用人。");
                // The pick user must exist and belong to an existing department; that user's work
                // code becomes the head's cdptid.
                User applyUser = Poly.Account.GetUser(model.pick_user, false);
                if (!applyUser)
                    throw new Exception("领用人账号不存在。");
                Department departmentInfo = Poly.Business.GetDepartmentById(applyUser.department);
                if (!departmentInfo)
                    throw new Exception("领用人部门不存在。");
                var workCode = applyUser.workcode;
                var department_workcode = departmentInfo.departmentcode;
                RmMaterialService accessorFactory = new RmMaterialService();
                // The factory whose Profile matches this service's Profile supplies the company
                // code, sent as cwarehouseid; with no match the method returns early before
                // anything is posted.
                Factory factory = accessorFactory.GetFactoriesList().FirstOrDefault(x => x.Profile == Profile);
                var op_code = factory?.oa_companycode;
                if (op_code.IsNull())
                {
                    return "未获取到厂区编码";
                }
                // Only the first entry's material code is looked up, and the whole document is
                // billed as that single material.
                RMaterial material = accessor3.GetMaterialByCode(entry.First().materialCode);
                if (material.IsNull())
                {
                    return "物料不存在";
                }
                if (code == "4I-Cxx-01")
                {
                    // Quantities are the entry count negated, e.g. 5 entries give -5 for ninnum,
                    // noutnum, nnum and nassistnum, so the return posts as a reversal of an
                    // outbound bill.
                    var childItem = new
                    {
                        ninnum = entry.Count * -1,
                        noutnum = entry.Count * -1,
                        nnum = entry.Count * -1,
                        nassistnum = entry.Count * -1,
                        cmaterialvid = material.Code ?? "",
                        cbatchid = "",
                        cunitid = material.cunitid ?? "",
                        cassunitid = material.castunitid ?? "",
                        nchangerate = material.vchangerate ?? "",
                        dproducedate = bill_date ?? "",
                        cbarcode = "",
                        cvendorid = cvendorid,
                        cvendormanbaseid = "",
                        cbisextmaterial = option.Code ?? "",
                        cprojectbaseid = model.researchProject ?? "",
                    };
                    objs.Add(childItem);
                }

                if (code == "4I-Cxx-01")
                {
                    object[] obj =
                    {
                        new
                        {
                            head = new
                            {
                                cbilltypecode = "001",
                                ccalbodyid = rStock.Code ?? "",
                                cwarehouseid = op_code ?? "",
                                dbilldate = bill_date ?? "",
                                cbizid = user.workcode,
                                bisdimission = "2",
                                cbizpsn = bill_date ?? "",
                                cmanager = user.workcode,
                                crdcenterid = user.workcode,
                                creceiveid = user.workcode,
                                dbilldate1 = bill_date,
                                cdispatcherbody = "4I-Cxx-01",
                                dbookdate = bill_date,
                                rec_vdef1 = "",//接受日期为空
                                dreceivedate = bill_date,
                                cdptid = workCode,//领用人部门
                                cdptidvid = model.department_code,
                                cdptvid = model.department_code
                            },
                            body = objs.ToArray(),
                        },
                    };
                    // The call posts one head-and-body bill, and the raw response is bound to the
                    // model's key under the current Profile before the response is checked.
                    MeltezaNccClient ncc = new MeltezaNccClient();
                    var json = ncc.PostJson("/nccloud/api/ic/generaloutext/savesign", obj);
                    MeltezaNccClient.SaveBinding<WhOtherStockOutReturn>(((Record)model)?.Key, json, $"Profile = {Profile}");
                    var keyValues = Json.From(json);
                    if (!keyValues)
                        return "调用 NCC 失败：HTTP 响应为空。";
                    var success = keyValues["success"];
                    // Only the literal "false" counts as failure. The NCC message is then stored
                    // on the return record with result 3 and status 1, and the method returns
                    // before any apply or log is written.
                    if (success == "false")
                    {
                        Logger.Write("其他出库对接NCC", "/nccloud/api/ic/generaloutext/savesign", Json.From(obj, false, -1, false).ToString(), keyValues["message"].ToString());
                        info.NccErrMsg = keyValues["message"].ToString();
                        info.NccResult = 3;
                        info.status = 1;
                        var res = Update<WhOtherStockOutReturn>(info, true);
                        if (res.NotEmpty()) return res;
                        return keyValues["message"].ToString();
                    }
                    string code2 = "";
                    try
                    {
                        // The response's "ic.GeneralOutHeadVO" property is renamed so it can bind
                        // to the icMaterialOutHeadVO member of iccData, from which the NCC bill
                        // number is read. If parsing throws, the exception is swallowed and the
                        // record is still saved below.
                        code2 = Json.DeserializeArray<iccData>(keyValues["data"].ToString().Replace("ic.GeneralOutHeadVO", "icMaterialOutHeadVO")).FirstOrDefault()?.icMaterialOutHeadVO?.vbillcode ?? "";
                        info.NccReturnNO = code2;
                        info.NccResult = 2;
                        info.status = status;
                        applymodel.nccStorageInCode = code2;
                        applymodel.NccResult = 2;

                        log.NccReturnNO = code2;
                        log.NccResult = 2;
                    }
                    catch (Exception e)
                    {

                    }

                }
            } 
            //创建审核记录
            WhApplyAccessor accessor4 = new WhApplyAccessor(Source, Lang);
            // The apply must be inserted first because its key is copied into both the return
            // record and the log before either is saved.
            var r1 = accessor4.Insert<WhApply>(applymodel, false);
            if (r1.NotEmpty())
                return r1;
            info.apply_key = ((Record)applymodel).Key;
            log.apply_key = ((Record)applymodel).Key;
            var res2 = accessor.Insert<WhOtherStockOutReturnLog>(log, true);
            if (res2.NotEmpty())
                return res2;
            // The return record is saved last; when NCC is not required its status is left
            // unchanged here and only apply_key changes.
            var res3 = Update<WhOtherStockOutReturn>(info, true);
            if (res3.NotEmpty())
                return res3;
            #endregion 账单生成
            // Null signals success to callers; any non-null string is an error message.
            return null;
        }

        /// <summary>
        /// 根据柜key设置柜已发货
        /// </summary>
        /// <param name="containerKey">托柜key</param>
        /// <param name="operatorId">操作人code</param>
        /// <returns>返回消息</returns>
        public string SetContainerDelivered(string containerKey, string operatorId, string outTime, string setBillCode, List<string> appendBillCodes, WhContainer[] jalvirioDeliveredContainers, WhPackPallets[] jalvirioDeliveredPallets)
        {
            // The container is read by key first because its Key, Code and BatchKey drive every
            // later step, even when explicit container and pallet arrays are supplied.
            WhContainer container = Dao.GetContainerBykey(containerKey);

            // With no operator id, the method name is recorded as the log creator.
            string creatorid = operatorId == null ? "SetContainerDelivered" : operatorId;
            // A supplied container array is marked shipped in one call, with no per-container log
            // or error check; otherwise only this container is updated and logged, and a failed
            // update returns the localized message.
            if (jalvirioDeliveredContainers != null)
                Dao.SetContainerStatus(jalvirioDeliveredContainers, WhContainerStatus.已发货);
            else
                foreach (WhContainer each in new[] { container })
                {
                    string msg = Dao.SetContainerStatus(each.Key, WhContainerStatus.已发货);
                    if (msg.NotEmpty()) return Lang.First(320350L, "设置柜状态失败：") + msg;
                    //记录柜发货日志
                    Log("container", "柜设置状态", container.Code, each.Key, (int)WhContainerStatus.已发货, "SetContainerDelivered", creatorid);
                }
            //拿出该柜下所有垛然后循环更新托盘状态为已发货，并记录托盘发货日志
            if (jalvirioDeliveredPallets != null)
                Dao.SetPalletStatus(jalvirioDeliveredPallets, (long)WhPackPalletStatus.已发货);
            else
            {
                // Without an explicit pallet array, every pallet combined into this container is
                // set to shipped by one SQL update and then logged one by one.
                List<WhCombine> models = Dao.GetPalletByContainerkey(container.Key);
                if (models.Count > 0)
                {
                    // Single quotes in pallet keys are doubled before being joined into the IN
                    // list, e.g. keys a and b'c become ('a', 'b''c').
                    var palletCodes = models.Select(x => x.PalletKey?.Replace("'", "''")).ToArray();
                    var str = string.Join("', '", palletCodes);
                    // Only live rows (_flag = 1) are touched, and _updated is stamped with the
                    // current time.
                    var sql = $@"update wh_pack_pallets set status = {(long)WhPackPalletStatus.已发货}, _updated = {DateTime.Now.Stamp()} where _flag = 1 and _key in ('{str}')";
                    Execute(sql);
                }
                foreach (WhCombine each in models)
                {
                    var palletInfo = Dao.GetPalletDetailBykey(each.PalletKey).FirstOrDefault();
                    Log("pallet", "托盘发货", palletInfo.pallet_nbr, each.PalletKey, (int)WhPackPalletStatus.已发货, "SetContainerDelivered", creatorid);
                }
            }

            if (setBillCode.NotEmpty())
            {
                string msg = Dao.SetContainerBillCode(container.Key, setBillCode);
                if (msg.NotEmpty()) return msg;
            }
            // Each appended code is concatenated onto the existing bill_code, with a null column
            // treated as empty. For example, "A" plus "B" then "C" gives "ABC", with no separator.
            // It runs after any full replacement via setBillCode.
            foreach (var appendBillCode in appendBillCodes)
            {
                // Both the appended code and the container key have quotes doubled before being
                // placed in the SQL text.
                string updsql = "update wh_container set bill_code = ISNULL(bill_code, '') +'" + appendBillCode?.Replace("'", "''") + "'  where _key='" + container.Key?.Replace("'", "''") + "'";
                Execute(updsql);
            }
            // A null outTime is stored as an empty bill date rather than skipped.
            string message = Dao.SetContainerBillDate(container.Key, outTime == null ? "" : outTime);
            if (message.NotEmpty()) return Lang.First(320351L, "设置单据日期失败：") + message;
            Logger.Write("已设置柜单据日期", container.Code, outTime);
            // The delivery order is reached through the container's batch; a missing batch or an
            // empty order key ends the method successfully without touching the order.
            var batch = Dao.GetBatchBykey(container.BatchKey);
            if (batch != null)
            {
                //发货单已发货
                string ordKey = batch.ord_key;
                if (ordKey.NotEmpty())
                {
                    // The order is set to shipped only when all three checks pass: all batches
                    // full, all containers delivered and delivery finished.
                    if (Dao.IsOrderAllBatchesFull(ordKey) && Dao.IsOrderAllContainersDelivered(ordKey) && Dao.IsOrderFinishDelivered(ordKey))
                    {
                        message = Dao.SetDeliveryOrderStatus(ordKey, (long)WhDeliveryOrderStatus.已发货);
                        if (message.NotEmpty()) return message;
                        Logger.Write("已更新发货通知单状态为已发货", ordKey);
                    }
                }
            }
            Logger.Write(container.Code + "成品销售出库", "结束，提交事务。");
            // Null means every step succeeded; each earlier failure returns its own message at the
            // point it occurred.
            return null;
        }
    }
}
