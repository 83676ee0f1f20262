/*
 * Handles the finished-goods warehouse flow: stock-in applications, rejection, confirmation,
 * withdrawal, stock returns, stocktaking plans and pallet splitting. Most methods open a
 * WhApplyAccessor over the service's Source and Lang and check the request. They then write
 * wh_apply, wh_pack_pallets and related tables, often inside InTransaction, and return an error
 * string that is null or empty on success. Depending on which ERP clients report Required,
 * confirmation and returns also post bills to NCC, OA or other ERP services, and the NCC replies
 * are bound to the local records. After a pallet changes state, PalletStockInUpdate tasks are
 * queued through WhTask so the MES side can follow, and Log records each pallet action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Apewer;
using Apewer.Source;
using One.Wms.Rm;

namespace One.Wms.Wh
{
    /// <summary>
    /// Service for finished-goods applications, pallets and stocktaking. Source, Lang, Profile,
    /// Log, Execute, Insert, Update and Delete are not declared here and are called as members of
    /// its base classes.
    /// </summary>
    public class WhApplyService : WhService
    {
        /// <summary>
        /// Every read builds a new accessor over the current Source and Lang. Methods that declare
        /// a local Dao use that local instead. GetPallet, InsertCheckLog, StockRepair,
        /// StockReturnOperation and some others read this property.
        /// </summary>
        WhApplyAccessor Dao => new WhApplyAccessor(Source, Lang);

        #region application instock

        #region 入库申请相关

        //申请页入库
        public string GetTypePage(MESApplyInfo info)
        {
            // Submits an MES stock-in request. A repeated applyId is refused, and the
            // Jalvirio.ErpService path may check grades and fetch a material code. SaveApplyInfo
            // then stores the apply and each pallet is logged.
            var Dao = new WhApplyAccessor(Source, Lang);
            var msg = string.Empty;
            // getApplyData is queried by the incoming applyId, and any returned row counts as an
            // earlier submission of the same apply.
            var result = Dao.getApplyData(info.applyIn.applyId);
            // An applyId may be submitted only once; a second submission returns a message naming
            // the existing apply.
            if (result.Count() > 0)
            {
                return "申请单" + result.FirstOrDefault().applyId + "已经申请入库,请检查";
            }

            // Stays empty unless Jalvirio.ErpService is required; SaveApplyInfo receives it either
            // way.
            string material_code = string.Empty;
            if (MesGroup.Jalvirio.ErpService.Required)
            {
                // With this ERP enabled, every module in the request must share one power grade
                // and one final grade. Material is then looked up from the first pallet only, so
                // mixed pallets would post the wrong material.
                var power_grade_count = info.assembliesList.Select(x => x.power_grade).Distinct().Count();
                if (power_grade_count > 1)
                {
                    return "申请单内存不同功率档位的组件，不允许进行申请入库";
                }
                var grade_count = info.assembliesList.Select(x => x.final_grade).Distinct().Count();
                if (grade_count > 1)
                {
                    return "申请单内存不同等级的组件，不允许进行申请入库";
                }
                // The factory is resolved from this service's Profile, and the ERP service below
                // is built for it.
                var factory = Poly.GetFactory(Profile);
                if (factory.IsNull())
                {
                    return OneLanguageExtensions.First(Lang, 320072, "未获取到基地信息");
                }
                // A using declaration, so the ERP service is disposed when this if block ends,
                // after the material lookup.
                using var service = new MesGroup.Jalvirio.ErpService(factory);
                // The code is requested with the first pallet's product code, power grade and
                // final grade. An empty string back means no material was found, and the apply is
                // not saved.
                material_code = service.GetMaterialInfo(info.pack_palletList.First().product_code,
                    info.pack_palletList.First().power_grade, info.pack_palletList.First().final_grade);
                if (material_code == "")
                {
                    return OneLanguageExtensions.First(Lang, 1, "未获取到物料信息！");
                }
            }
            // Pallets are logged only after the apply saves without error.
            msg = Dao.SaveApplyInfo(info, material_code);
            // An empty message means the apply was stored. Any other text goes back to the caller
            // and no pallet is logged.
            if (msg.IsEmpty())
            {
                foreach (var pallet in info.pack_palletList)
                {
                    // One log entry per pallet, keyed by pallet number and pallet key, with this
                    // method's name as the caller.
                    Log("pallet", "托盘申请入库", pallet.pallet_nbr, pallet.Key, 0, nameof(GetTypePage));
                }
            }
            // Null or empty on success, otherwise the accessor's error text.
            return msg;
        }

        /// <summary>
        /// Paged list of applies of one type, optionally filtered by applyno. PageList receives the
        /// paging values, every user (both AllUser flags true) and the options of group
        /// ResearchProject.
        /// </summary>
        public PageItem<applyData> GetTypePage(string type, int page, int pagesize, string applyno)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            // Loaded fresh on every call, so each page request reads all accounts.
            var userList = Poly.Account.AllUser(true, true);
            var optionList = new MesGroup.Option.OptionService().GetGroupListByGroup("ResearchProject");
            return Dao.PageList(type, page, pagesize, applyno, userList, optionList);
        }

        /// <summary>
        /// Pallets of the given type as returned by PackList, with no further filtering here.
        /// </summary>
        public List<WhPackPallets> GetPackPallectList(string type)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            return Dao.PackList(type);
        }
        #endregion

        #region 成品入库相关
        //退回
        public string PallectReturn(string applyId, string userkey, string username, string remark, string warehouse_key, string warehouse_name)
        {
            // Rejects an apply in one transaction. The apply goes to status 4 with the remark in
            // NccErrMsg, every pallet gets a StockReturnRecord of type 1, and the pallets move to
            // a negative status in the caller's target warehouse.
            var Dao = new WhApplyAccessor(Source, Lang);
            // Throws on an empty list, so the null check below catches only a null element.
            var applyData = Dao.getApplylist(applyId).First();
            if (applyData.IsNull())
            {
                return OneLanguageExtensions.First(Lang, 320063, "获取入库申请单失败");
            }
            // Status 2 means stocked in and 4 means rejected. Both block a rejection.
            if (applyData.status == 2)
            {
                return OneLanguageExtensions.First(Lang, 320863, "申请单{0}已经入库，不能驳回。", applyData.applyId);
            }
            if (applyData.status == 4)
            {
                return OneLanguageExtensions.First(Lang, 320864, "申请单{0}已经驳回，不能重复驳回。", applyData.applyId);
            }
            // Read before the transaction starts, so the return records cover the pallets that
            // exist at this moment.
            List<WhPackPallets> palletlist = Dao.getPackListbyApply(applyId);
            // The lambda's string becomes this method's result: null when all three steps succeed,
            // otherwise the first error met.
            return Dao.InTransaction(() =>
            {
                // The applyId argument is matched against the apply's _key column, so callers pass
                // the apply key. The remark is kept in NccErrMsg and _updated gets the current
                // stamp.
                string msg = Execute($"update [wh_apply] set status=4 ,NccErrMsg='{EscapeSql(remark)}',_updated = '{DateTime.Now.Stamp()}' WHERE _key = '{EscapeSql(applyId)}' and _flag=1 ", false);
                if (!msg.IsEmpty())
                {
                    return msg;
                }
                foreach (var pallet in palletlist)
                {
                    // Each record names the pallet, the warehouse it is sent back to and the
                    // acting user. Type is 1 for every record written here.
                    var returnRecord = new StockReturnRecord
                    {
                        pack_pallet_key = pallet.Key,
                        pack_pallet = pallet.pallet_nbr,
                        re_warehouse_key = warehouse_key,
                        re_warehouse_name = warehouse_name,
                        create_id = userkey,
                        create_name = username,
                        type = 1,
                        remark = remark,
                    };
                    // Any failed insert returns its message from the lambda, so the transaction
                    // can abandon the whole rejection.
                    var res = Insert(returnRecord, true);
                    if (!res.IsEmpty())
                    {
                        return res;
                    }
                }
                // Rejected pallets go to -1 when the apply came from MES and to -2 otherwise.
                int palletstatus = applyData.applyType == "Mes" ? -1 : -2;
                // Pallets are matched by applyKey with the same key. Their warehouse is replaced
                // by the caller's target warehouse, and the location fields are left as they were.
                var text = $"update  [wh_pack_pallets] set status={palletstatus} , warehouse_key='{EscapeSql(warehouse_key)}' , warehouse_name ='{EscapeSql(warehouse_name)}',_updated = '{DateTime.Now.Stamp()}'  WHERE [applyKey] = N'{EscapeSql(applyId)}' and _flag=1";
                var res2 = Execute(text, false);
                // Any non-null result from Execute counts as a failure and is prefixed with a
                // localized message.
                if (res2.NotNull())
                {
                    return OneLanguageExtensions.First(Lang, 320064, "托盘状态回写错误，") + res2;
                }
                // Null is the success value handed back to the caller.
                return null;
            });
        }
        //退回待入库
        public string applyReturnAwait(string applyId, string userkey, string username)
        {
            // Sends a stocked-in apply back to awaiting stock-in. The apply returns to status 1
            // and its status-2 pallets return to 0 with no place. When the NCC client is required,
            // the NCC finished-goods bill is deleted inside the same transaction.
            var Dao = new WhApplyAccessor(Source, Lang);
            var applyData = Dao.getApplylist(applyId).First();
            if (applyData.IsNull())
            {
                return OneLanguageExtensions.First(Lang, 320063, "获取入库申请单失败");
            }
            // Only a live apply (flag 1) in status 2 can be sent back to awaiting stock-in.
            if (applyData.status != 2 || applyData.Flag != 1)
            {
                return OneLanguageExtensions.First(Lang, 320093, "申请单{0}当前为不可用状态。", applyData.applyId);
            }
            // Collects the status of every pallet on the apply, duplicates included, before
            // reducing them to distinct values.
            var status = Dao.getPackListbyApply(applyId).Map(x => x.status);
            var statuslist = status.Distinct().ToArray();
            // All pallets must share one status and it must be 2. First(0) returns 0 when the
            // apply has no pallets, so an empty apply is refused.
            if (statuslist.Length > 1)
            {
                return OneLanguageExtensions.First(Lang, 320094, "申请单{0}内托盘已经存在非入库状态的托盘，不允许进行退回操作。", applyData.applyId);
            }
            if (statuslist.First(0) != 2)
            {
                return OneLanguageExtensions.First(Lang, 320095, "申请单{0}内托盘不是入库状态，不允许进行退回操作。", applyData.applyId);
            }
            // The NCC delete runs inside this lambda, so its failure is reported through the same
            // returned string as the local updates.
            return Dao.InTransaction(() =>
            {
                // Only the apply row with _flag 1 and this key is changed.
                string msg = Execute($"update [wh_apply] set status=1,_updated = '{DateTime.Now.Stamp()}' WHERE _key = '{EscapeSql(applyId)}' and _flag=1 ", false);
                if (!msg.IsEmpty())
                {
                    return msg;
                }
                // Clears the warehouse and location so the pallets must be placed again.
                var text = $"update  [wh_pack_pallets] set status=0, warehouse_key='', warehouse_name ='',location_name = '',location_key = '',_updated = '{DateTime.Now.Stamp()}'  WHERE [applyKey] = N'{EscapeSql(applyId)}' and _flag=1 and status = 2";
                var res2 = Execute(text, false);
                if (res2.NotNull())
                {
                    return OneLanguageExtensions.First(Lang, 320085, "托盘状态回写错误，") + res2;
                }
                // Logged even when the NCC client is not required.
                Logger.Write("开始对接产成品入库删除");
                if (MesGroup.MeltezaNccClient.Required)
                {
                    // Deleting the NCC bill needs the NCC head id stored at confirmation. Without
                    // it the whole send-back is refused.
                    if (applyData.NccCgeneralhid.IsNull() || applyData.NccCgeneralhid.IsEmpty())
                    {
                        return OneLanguageExtensions.First(Lang, 320096, "产成品入库单据{0}入库时未存储NCC入库单主键，不支持删除NCC{}入库单。", applyData.applyId, applyData.nccStorageInCode);
                    }
                    // The request body carries a single-element array holding the stored head id.
                    NccApiJson json = new NccApiJson(new List<string> { applyData.NccCgeneralhid }.ToArray());
                    // The reply is parsed as JSON and judged by its success field.
                    var res = Json.From(new MesGroup.MeltezaNccClient().PostJson("/nccloud/api/ic/productinext/operation/delete", json));
                    // Anything other than the text "true" in success, a missing field included,
                    // counts as failure.
                    if (res["success"] != "true")
                    {
                        string json_err = res.ToString();
                        // Cuts the error JSON at the errorStack field so the log keeps only the
                        // message part.
                        int index = json_err.IndexOf("\",\"errorStack\":\"");
                        if (index > 0)
                        {
                            json_err = json_err.Substring(0, index);
                        }
                        // The log keeps the request JSON and the error text cut at errorStack.
                        Logger.Write("删除产成品入库单对接NCC", "/nccloud/api/ic/productinext/operation/delete", "删除产成品入库单对接NCC", Json.From(json).ToString(), json_err);
                        // The NCC message is returned, so the lambda ends before the success line
                        // is logged.
                        return OneLanguageExtensions.First(Lang, 320097, "退回成品入库单对接NCC删除单据返回错误{0}", res["message"].ToString());
                    }
                    // Reached only after NCC accepted the delete.
                    Logger.Write($"WMS单据{applyData.applyId}删除NCC成品入库单{applyData.nccStorageInCode}成功");
                }
                return null;
            });
        }
        //PDA撤回入库
        public string BringOut(string PalletList, string userid, string userName, int type)
        {
            // Withdraws pallets through the accessor. PalletList reaches BringOut unchanged and is
            // split here only for logging.
            WhApplyAccessor Dao = new WhApplyAccessor(Source, Lang);
            string msg = Dao.BringOut(PalletList, userid, userName, type);
            if (msg.IsEmpty())
            {
                // PalletList is a comma-separated list of pallet numbers. Type -1 is logged as a
                // line-side material return and any other type as a stock-in withdrawal.
                foreach (string item in PalletList.Split(","))
                {
                    // No pallet key is logged here, only the number taken from the list.
                    Log("pallet", type == -1 ? "托盘退料后从线边仓领出" : "托盘申请入库撤回", item, "", 0, nameof(BringOut), userid);
                }
            }
            return msg;
        }
        #endregion

        #region 确认入库相关
        /// <summary>
        /// Confirms an apply's stock-in. It checks the apply, picks the NCC transaction type and
        /// resolves applicant, operator and departments. When the NCC client is required, it posts
        /// the NCC bill for the apply type. It then writes the status given in type to the apply
        /// and its pallets in a transaction retried on deadlock. ERP services called afterwards can
        /// throw, and the catch block then sets the apply back to status 1.
        /// </summary>
        public string ConfirmWarehousing(string applyId, string type, string userkey, string username, string stockinTime, string department)
        {
            // msg carries the NCC transaction type through the rest of the method, not an error
            // text.
            string msg = "";
            var Dao = new WhApplyAccessor(Source, Lang);
            // As in PallectReturn, First throws when getApplylist returns nothing.
            var applyData = Dao.getApplylist(applyId).First();
            if (applyData.IsNull())
            {
                return OneLanguageExtensions.First(Lang, 320067, "获取入库申请单失败");
            }
            // The status check applies only when type is "2"; other type values skip it.
            if ("2".Equals(type) && applyData.status != 1)
            {
                return OneLanguageExtensions.First(Lang, 320068, "入库单状态非开始入库，请刷新列表");
            }
            // The NCC transaction type starts as msg. "WY" uses the stored type or defaults to
            // 46-Cxx-04. "CG" is always forced to 45-Cxx-02. Every other type uses the stored type
            // or defaults to 46-Cxx-01.
            if (applyData.applyType == "WY")
            {
                if (applyData.nccOutType.IsNull() || applyData.nccOutType.IsEmpty())
                {
                    msg = "46-Cxx-04";
                }
                else
                {
                    msg = applyData.nccOutType;
                }
            }
            else if (applyData.applyType == "CG")
            {
                // When the stored type is already 45-Cxx-02, msg stays empty. The CG branch does
                // not read msg, since CGConfirmWarehousingToNCC hard-codes the type.
                if (!"45-Cxx-02".Equals(applyData.nccOutType))
                {
                    applyData.nccOutType = "45-Cxx-02";
                    msg = "45-Cxx-02";
                }
            }
            else
            {
                msg = applyData.nccOutType.IsNull() || applyData.nccOutType.IsEmpty() ? "46-Cxx-01" : applyData.nccOutType;
            }
            MesGroup.Account.User applyUser = new MesGroup.Account.User();
            using (MesGroup.Account.Service accountService = new MesGroup.Account.Service())
            {
                // The applicant is found by the apply's userName. Later reads of
                // applyUser.workcode rely on a user coming back.
                applyUser = accountService.GetUserByName(applyData.userName);
            }
            var applyUserDeptNCC = new MesGroup.Business.Department();
            if (!applyUser.IsNull())
            {
                // Looked up only when the applicant exists; otherwise the Department created above
                // stays.
                applyUserDeptNCC = Poly.Business.GetDepartmentById(applyUser.department);
            }

            // The department chosen by the caller. Its departmentcode goes to NCC and into
            // nccDepartment.
            var department0 = Poly.Business.GetDepartmentById(department);
            // Each named profile has its own required fields: one needs the applicant's
            // department, two others need a chosen department and an existing applicant.
            if (applyUserDeptNCC.IsNull() && OneProgram.ProfileName == "英利集团")
            {
                return OneLanguageExtensions.First(Lang, 320069, "获取人员部门错误");
            }
            // Outside the two listed profiles, a missing department is allowed here, and
            // department0 is whatever GetDepartmentById returns for it.
            if (department.IsNull())
            {
                if (OneProgram.ProfileName == "telvofen" || OneProgram.ProfileName == "丽瀑测试")
                {
                    return OneLanguageExtensions.First(Lang, 320070, "请选择申请部门");
                }
            }
            if (applyUser.IsNull())
            {
                if (OneProgram.ProfileName == "telvofen" || OneProgram.ProfileName == "丽瀑测试")
                {
                    return OneLanguageExtensions.First(Lang, 320071, "申请人信息不存在");
                }
            }
            // Every pallet of the apply, used for NCC quantities, ERP calls and the MES tasks.
            var palletlist = Dao.getPackListbyApply(applyId);
            var palletInfoList = new List<PalletData>();
            // These defaults are replaced only on the NCC path; the later ERP blocks read their
            // own factory.
            var factory = new MesGroup.Poly.Factory();
            var userData = new MesGroup.Account.User();
            var material_code = "";
            if (MesGroup.MeltezaNccClient.Required)
            {
                // The same variable first holds the pallet numbers joined into an OR list for the
                // query below. Later it is reused for the supplier code that goes into the NCC
                // lines.
                material_code = string.Join("' or a.pallet_nbr ='", palletlist.List(false).Select(s => EscapeSql(s.pallet_nbr)));
                // Returns one row per product, material, units, work order, sale order, warehouse
                // code, repair flag and first letter of the final grade. qty counts the modules in
                // each group, and only pallets of this apply in status 1 or 2 are included.
                var sql = @$"select b.product_code,b.materialCode,c.castunitid,c.cunitid,c.vchangerate,b.workorder,b.sale_order,COUNT(*) as qty,d.Code,b.isRepair,left(b.final_grade, 1) finalGrade from wh_pack_pallets a
                              left join wh_assembly_status b
                              on a.pallet_nbr = b.pallet_nbr and a.applyId = b.applyId
							  left join rm_material c
							  on b.materialCode = c.Code
							  left join rm_stock d
							  on a.warehouse_key = d._key
                              where (a.pallet_nbr ='{material_code}') and a.status in (1,2) and a.applyId = '{EscapeSql(applyData.applyId)}'
                              group by b.product_code,b.materialCode,c.castunitid,c.cunitid,b.workorder,b.sale_order,c.vchangerate,d.code,b.isRepair,left(b.final_grade, 1)";
                using (MesGroup.Poly.Service service = new MesGroup.Poly.Service())
                {
                    // Read from the apply's profile rather than the service Profile used by the
                    // later ERP blocks.
                    factory = service.GetFactory(applyData.Profile);
                    if (factory.IsNull()) { return OneLanguageExtensions.First(Lang, 320072, "未获取到基地信息"); }
                    // The query runs against the factory's warehouse database, not this service's
                    // Source.
                    using (var db = service.GetSource(factory.WhDB).Connect())
                    {
                        palletInfoList = db.Query<PalletData>(sql).ToList();
                        if (palletInfoList.IsNull()) { return OneLanguageExtensions.First(Lang, 320073, "未获取到托盘数据"); }
                    }

                    using (MesGroup.Account.Service accountService = new MesGroup.Account.Service())
                    {
                        // The confirming user, whose workcode is sent as the WMS operator and
                        // creator.
                        userData = accountService.GetUser(userkey, false);
                    }

                    RmSupplierService supplierService = new Rm.RmSupplierService();
                    // Only the supplier whose code matches factory.supplier_code is accepted. If
                    // none matches, confirmation stops.
                    material_code = supplierService.GetPage(factory.Profile).Find(x => x.Code == factory.supplier_code)?.Code;
                    if (material_code.IsEmpty()) { return OneLanguageExtensions.First(Lang, 320074, "未获取到供应商：") + factory.Alias; }
                }
            }
            // Set only on the NCC path, to the one warehouse code that all grouped rows share.
            string stockCode = null;
            if (MesGroup.MeltezaNccClient.Required)
            {
                // Blank warehouse codes are ignored when counting. Every pallet must then carry
                // the single code that is left, so one blank among them still fails the check
                // below.
                var stockCodes = palletInfoList.Select(x => x.Code).Where(x => x.NotEmpty()).Distinct().ToArray();
                if (stockCodes.Length > 1)
                {
                    return OneLanguageExtensions.First(Lang, 320075, "一个申请单只能入一个仓库。");
                }
                if (stockCodes.Length < 1)
                {
                    return OneLanguageExtensions.First(Lang, 320076, "未选择仓库。");
                }
                // For example, codes "W1", "W1" and "" reduce to ["W1"], and the loop then fails
                // on the blank row.
                stockCode = stockCodes[0];
                foreach (var palletInfo in palletInfoList)
                {
                    if (palletInfo.Code != stockCode)
                    {
                        return OneLanguageExtensions.First(Lang, 320077, "未对所有托盘选择仓库。");
                    }
                }
            }
            // Filled only by the finished-goods branch below.
            string errorMsg = null;
            if (MesGroup.MeltezaNccClient.Required)
            {
                // Reads material master data from the apply's profile for the CG and CPQTRK
                // branches.
                using (var batchAccessor = new RmMaterialBatchAccessor(applyData.Profile, Lang))
                {
                    // Purchase stock-in: the NCC call goes through CGConfirmWarehousingToNCC, and
                    // OA may be notified afterwards.
                    if ("CG".Equals(applyData.applyType))
                    {
                        var warehouseAccessor = new WhWarehouseAccessor(Source, Lang);
                        // The apply's DocDetailKey names the arrival notice line; First throws
                        // when no line is found.
                        var noticeDetail = warehouseAccessor.getnoticedetaildata(applyData.DocDetailKey).First();
                        var rmmaterial = batchAccessor.GetMaterialByCode(noticeDetail.material_code);
                        if (rmmaterial.IsNull())
                        {
                            return OneLanguageExtensions.First(Lang, 320078, "未获取到物料编码 {0} 的信息", noticeDetail.material_code);
                        }
                        // Sums module counts over all pallets, which becomes the NCC quantity. For
                        // example, three pallets of 30 give 90.
                        var palletCount = palletlist.Sum(x => x.pallet_qty);
                        // The first pallet's warehouse key picks the NCC warehouse code, so all
                        // pallets are taken to share it.
                        var nccRes = CGConfirmWarehousingToNCC(applyData, stockinTime, applyUser, palletCount, factory, palletlist.FirstOrDefault().warehouse_key, userData, noticeDetail, rmmaterial);
                        // The NCC response is bound to the apply before success is checked, so a
                        // failed reply is saved too.
                        var billCode = MesGroup.MeltezaNccClient.SaveBinding<WhApply>(applyId, nccRes, $"Profile = {Profile}");
                        // The raw reply is parsed again here; SaveBinding has already stored it
                        // and returned the bill code.
                        var res3 = Json.From(nccRes);
                        if (res3["success"] == "false")
                        {
                            var json_err = res3.ToString();
                            var index = json_err.IndexOf("\",\"errorStack\":\"");
                            if (index > 0)
                            {
                                json_err = json_err.Substring(0, index);
                            }
                            // A failed NCC call records NccResult 3 and the message on the apply,
                            // then stops without touching the pallets.
                            applyData.NccResult = 3;
                            applyData.NccErrMsg = res3["message"] ?? json_err;
                            applyData.nccDepartment = department0.departmentcode;
                            // The whole apply is written back with the failure fields.
                            Dao.Update(applyData);
                            return OneLanguageExtensions.First(Lang, 320079, "ERP参数传递失败 {0}", res3["message"] ?? json_err);
                        }
                        // Success fields are set only in memory. The transaction below writes
                        // NccResult, the times, the bill code and the department through its own
                        // SQL.
                        applyData.NccResult = 2;
                        applyData.status = 2;
                        applyData.confirmStockInTime = Convert.ToDateTime(stockinTime).Lucid(true, true, true, false);
                        applyData.confirmStockInStamp = Convert.ToDateTime(stockinTime).Stamp();
                        applyData.nccStorageInCode = billCode;
                        applyData.nccDepartment = department0.departmentcode;
                        // Reads the first data item's purchase-in head and body ids. These are
                        // passed on to OA as the link back to the NCC bill.
                        var data = Json.From(Json.From(nccRes)["data"]).GetItems().First();
                        var head = Json.From(data["ic.PurchaseInHeadVO"]);
                        var headId = head["cgeneralhid"];
                        var body = Json.From(data["ic.PurchaseInBodyVO"]).GetItems().First();
                        var bodyId = body["cgeneralbid"];
                        var rowNo = body["crowno"];
                        // Supplies the company list that maps supplier codes to OA ids.
                        using (var businessService = new MesGroup.Business.Service())
                        {
                            var companies = businessService.ListCompany();
                            var oaBillCode = head["vbillcode"];
                            Logger.Write("成品采购入库开始对接OA", applyData?.Key, applyData?.applyId);
                            if (MesGroup.MeltezaOaClient.Required)
                            {
                                // The OA data names the NCC bill by head id, body id, row number
                                // and bill code, together with the arrival notice details and the
                                // quantity.
                                var oaData = new
                                {
                                    crowno = rowNo,
                                    applyId = applyData?.applyId ?? "",
                                    qty = palletCount.ToString(),
                                    materialCode = noticeDetail.material_code ?? "",
                                    materialName = rmmaterial.Description,
                                    supplierId = companies.FindAll(x => x.Code == noticeDetail.supplier_code)?.First()?.OAId,
                                    agencySupplierId = companies.FindAll(x => x.Code == noticeDetail.agency_supplier_code)?.First()?.OAId,
                                    onlyNumber = noticeDetail.onlyNumber ?? "",
                                    stockInDate = stockinTime.Substring(0, 10),
                                    saleOrder = noticeDetail.sale_order ?? "",
                                    documentNo = noticeDetail.document_no ?? "",
                                    headId = headId ?? "",
                                    contractNo = noticeDetail.contract_no ?? "",
                                    bodyId,
                                    billCode = oaBillCode ?? "",
                                };
                                Logger.Write("成品采购入库对接OA数据整理完成", applyData?.Key, applyData?.applyId, Json.From(oaData).ToString());
                                // Posted to the OA model endpoint under the confirming user's id.
                                var oaRes = Json.From(MesGroup.MeltezaOaClient.Model("/api/cube/restful/interface/saveOrUpdateModeData/wms_add", userData.id, oaData));
                                // OA success is status "1"; anything else is logged with the
                                // request.
                                if (oaRes["status"] != "1")
                                {
                                    Logger.Write("成品采购入库对接OA建模", "/api/cube/restful/interface/saveOrUpdateModeData/wms_add", Json.From(oaData).ToString(), oaRes.ToString());
                                    // Returning here skips the local transaction. wh_apply and the
                                    // pallets keep their earlier state, while the NCC binding
                                    // saved above remains.
                                    return OneLanguageExtensions.First(Lang, 320080, "OA参数传递失败");
                                }
                            }
                        }
                    }
                    else if ("CPQTRK".Equals(applyData.applyType))
                    {
                        // Other finished-goods stock-in: one NCC line per grouped row, posted to
                        // generalinext savesign.
                        Logger.Write("开始进行成品其他入库" + applyData.applyId);
                        using (var supplierService = new Rm.RmSupplierService())
                        {
                            // Suppliers of the apply's profile. Each line takes the code of the
                            // one whose Id equals SupplierKey.
                            var suppliers = supplierService.GetPage(applyData.Profile);
                            // Units and change rate come from the apply's material, not from the
                            // grouped rows.
                            var material = batchAccessor.GetMaterialByCode(applyData.MaterialCode);
                            if (material.IsNull())
                            {
                                return OneLanguageExtensions.First(Lang, 320081, "未获取到物料编码 {0} 的信息", applyData.MaterialCode);
                            }
                            // Each line uses the row's module count for quantity, assist, should
                            // and should-assist values.
                            var lines = new List<object>();
                            foreach (var item in palletInfoList)
                            {
                                lines.Add(new
                                {
                                    qty = item.qty,
                                    assistQty = item.qty,
                                    shouldQty = item.qty,
                                    shouldAssistQty = item.qty,
                                    materialCode = item.materialCode ?? "",
                                    materialSpec = "",
                                    cunitid = material.cunitid ?? "",
                                    castunitid = material.castunitid ?? "",
                                    vchangerate = material.vchangerate ?? "",
                                    stockInDate = stockinTime ?? "",
                                    remark = "",
                                    supplierCode = suppliers.FindAll(x => x.Id == applyData.SupplierKey)?.First().Code,
                                });
                            }
                            // The head carries the factory company code, the single warehouse
                            // code, the transaction type held in msg, the applicant and the chosen
                            // department.
                            var head = new
                            {
                                companyCode = factory.oa_companycode,
                                stockCode,
                                wmsWorkCode = userData.workcode,
                                applicantCode = applyUser.workcode,
                                departmentCode = department0.departmentcode,
                                bizDepartmentCode = department0.departmentcode,
                                remark = "",
                                billType = "001",
                                billDate = stockinTime ?? "",
                                billStatus = "2",
                                storekeeperCode = applyUser.workcode,
                                transType = msg,
                                operatorCode = applyUser.workcode,
                                creatorCode = userData.workcode,
                                stockInDate = stockinTime ?? "",
                                createDate = stockinTime ?? "",
                            };
                            // NCC receives an array whose single element holds the head as param
                            // and the lines as paramlist.
                            object[] postData = { new { param = head, paramlist = lines.ToArray() } };
                            Logger.Write("单据【" + applyData.applyId + "】开始进行成品其他入库对接NCC。");
                            var nccRes = new MesGroup.MeltezaNccClient().PostJson("/nccloud/api/ic/generalinext/operation/savesign", postData);
                            // The reply is bound to the apply before success is checked. The
                            // returned code is not kept here; the bill number is read from the
                            // reply below.
                            MesGroup.MeltezaNccClient.SaveBinding<WhApply>(applyId, nccRes, $"Profile = {Profile}");
                            var res3 = Json.From(nccRes);
                            if (res3["success"] == "false")
                            {
                                var json_err = res3.ToString();
                                var index = json_err.IndexOf("\",\"errorStack\":\"");
                                if (index > 0)
                                {
                                    json_err = json_err.Substring(0, index);
                                }
                                Logger.Write("成品其他入库对接NCC", "/nccloud/api/ic/generalinext/operation/savesign", "成品其他入库对接NCC", Json.From(postData).ToString(), json_err);
                                applyData.NccResult = 3;
                                applyData.nccDepartment = department0.departmentcode;
                                applyData.NccErrMsg = res3["message"];
                                Dao.Update(applyData);
                                return OneLanguageExtensions.First(Lang, 320082, "成品其他入库---ERP参数传递失败 {0}", res3["message"] ?? json_err);
                            }
                            // Errors while saving the bill number are only logged, and the
                            // confirmation goes on with status 2 already set in memory.
                            try
                            {
                                // The bill number comes from the first data item's GeneralInHeadVO
                                // vbillcode.
                                var billCode = Json.From(Json.From(res3["data"]).GetItems().First()["ic.GeneralInHeadVO"])["vbillcode"];
                                applyData.nccStorageInCode = billCode;
                                applyData.nccDepartment = department0.departmentcode;
                                applyData.confirmStockInTime = Convert.ToDateTime(stockinTime).Lucid(true, true, true, false);
                                applyData.confirmStockInStamp = Convert.ToDateTime(stockinTime).Stamp();
                                applyData.NccResult = 2;
                                applyData.status = 2;
                                // Assumes an other-stock-in record exists for this apply; when
                                // none does, the null dereference is caught by the catch below.
                                var stockIn = Dao.Query<WhOtherStockIn>($"select * from wh_other_stockin where apply_id = '{EscapeSql(applyData.Key)}'", (object)null).FirstOrDefault();
                                stockIn.status = 2;
                                stockIn.NccResult = 2;
                                stockIn.NccReturnNO = billCode;
                                // The other-stock-in row moves to status 2 with the NCC result and
                                // bill number.
                                Dao.Update(stockIn);
                                // A confirm log copies the other-stock-in row's bill fields and
                                // names the confirming user.
                                var stockInLog = new WhOtherStockInLog
                                {
                                    bill_no = stockIn.bill_no,
                                    bill_type = stockIn.bill_type,
                                    stock_id = stockIn.stock_id,
                                    stock_id_loc_id = stockIn.stock_id_loc_id,
                                    supplier_id = stockIn.supplier_id,
                                    pallet_count = stockIn.pallet_count,
                                    serial_count = stockIn.serial_count,
                                    bill_date = stockIn.bill_date,
                                    remark = stockIn.remark,
                                    department_code = stockIn.department_code,
                                    pick_user = stockIn.pick_user,
                                    Profile = stockIn.Profile,
                                    operator_code = userData.Key,
                                    operator_name = userData.Name,
                                    action = "confirm",
                                    NccReturnNO = billCode,
                                    NccResult = 2,
                                };
                                var insertMsg = Dao.Insert(stockInLog, true);
                                if (insertMsg.NotEmpty())
                                {
                                    // Raised so the catch below logs it like the other save
                                    // errors.
                                    throw new Exception(insertMsg);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The confirmation continues, and the transaction below writes the
                                // in-memory values.
                                Logger.Write("成品其他入库", "保存 NCC 单据号失败", global::Extensions.Message(ex), nccRes);
                            }
                        }
                    }
                    else
                    {
                        // Finished-goods stock-in for every other apply type, MES applies
                        // included.
                        List<object> erpjsondata2 = new List<object>();
                        foreach (var item in palletInfoList)
                        {
                            // Grade "A" modules look up NCC data by material code and all other
                            // grades by product code. Non-A lines also report material type "2".
                            var result = new MesGroup.MeltezaNccClient().GetMaterialInfo(item.finalGrade == "A" ? item.materialCode : item.product_code);
                            if (result == "")
                            {
                                return OneLanguageExtensions.First(Lang, 320083, "获取NCC主物料错误");
                            }
                            // F_MAT from the NCC material data is sent as each line's brand.
                            var brand = Json.From(result)["F_MAT"];
                            var matType = Json.From(result)["MAT_TYPE"];
                            // Each line carries the supplier code resolved earlier into
                            // material_code, plus the sale order and work order of the grouped
                            // row.
                            var json = new
                            {
                                brand = brand.ToString(),
                                materialCode = item.materialCode,
                                qty = item.qty.ToString(),
                                cunitid = item.cunitid,
                                castunitid = item.castunitid,
                                supplierCode = material_code,
                                remark = "",
                                vchangerate = item.vchangerate,
                                shouldQty = item.qty.ToString(),
                                assistQty = item.qty.ToString(),
                                saleOrder = item.sale_order,
                                workOrder = item.workorder,
                                sourceType = "",
                                project = applyData?.Project ?? "",
                                materialType = item.finalGrade == "A" ? matType.ToString() : "2",
                                isFree = msg == "46-Cxx-03" ? "Y" : "",
                            };
                            erpjsondata2.Add(json);
                        }
                        var head = new
                        {
                            companyCode = factory.oa_companycode,
                            billType = "001",
                            billDate = stockinTime ?? "",
                            stockCode,
                            transType = msg,
                            applicantCode = applyUser.workcode,
                            departmentCode = department0.departmentcode,
                            bizDepartmentCode = department0.departmentcode,
                            billStatus = "2",
                            remark = "",
                            storekeeperCode = applyUser.workcode,
                            operatorCode = userData.workcode,
                            stockInDate = stockinTime ?? "",
                            createDate = stockinTime ?? "",
                        };
                        // Same param/paramlist wrapping as the other-stock-in request.
                        object[] erpjsondata1 = { new { param = head, paramlist = erpjsondata2.ToArray() } };
                        // Unlike the other branches, this posts to productinext/savesign.
                        var nccRes = new MesGroup.MeltezaNccClient().PostJson("/nccloud/api/ic/productinext/savesign", erpjsondata1);
                        MesGroup.MeltezaNccClient.SaveBinding<WhApply>(applyId, nccRes, $"Profile = {Profile}");
                        var res3 = Json.From(nccRes);
                        if (res3["success"] == "false")
                        {
                            var json_err = res3.ToString();
                            var index = json_err.IndexOf("\",\"errorStack\":\"");
                            if (index > 0)
                            {
                                json_err = json_err.Substring(0, index);
                            }
                            Logger.Write("成品入库对接NCC", "/nccloud/api/ic/productinext/savesign", "成品入库对接NCC", Json.From(erpjsondata1).ToString(), json_err);
                            applyData.NccResult = 3;
                            applyData.nccDepartment = department0.departmentcode;
                            applyData.NccErrMsg = res3["message"];
                            Dao.Update(applyData);
                            return OneLanguageExtensions.First(Lang, 320079, "ERP参数传递失败 {0}", res3["message"] ?? json_err);
                        }
                        try
                        {
                            // Reads the first data item's FinProdInHeadVO for the bill number and
                            // head id.
                            var date = Json.From(Json.From(res3["data"]).GetItems().First()["ic.FinProdInHeadVO"]);
                            var billId = date["vbillcode"];
                            var headkey = date["cgeneralhid"];
                            // applyReturnAwait later sends this head id to delete the NCC bill.
                            applyData.NccCgeneralhid = headkey;
                            applyData.nccStorageInCode = billId;
                            applyData.nccDepartment = department0.departmentcode;
                            applyData.confirmStockInTime = Convert.ToDateTime(stockinTime).Lucid(true, true, true, false);
                            applyData.confirmStockInStamp = Convert.ToDateTime(stockinTime).Stamp();
                            applyData.NccResult = 2;
                            applyData.status = 2;
                        }
                        catch (Exception ex)
                        {
                            Logger.Write("确认收货", "保存 NCC 单据号失败", global::Extensions.Message(ex), nccRes);
                            // The NCC bill exists but its number could not be read, so the apply
                            // stays at status 1 and an error is returned.
                            applyData.status = 1;
                            errorMsg = OneLanguageExtensions.First(Lang, 320084, "申请单状态回写错误");
                        }
                    }
                }
            }
            else
            {
                // Without the NCC client, no ERP bill is made here and the apply is marked as
                // stocked in straight away.
                applyData.status = 2;
            }
            // errorMsg is set only when the finished-goods NCC bill was created but its number
            // could not be read. The apply is saved back at status 1 and the local stock-in
            // transaction is skipped.
            if (errorMsg.NotEmpty())
            {
                // Persists the apply at status 1 with its fields before returning the error.
                Dao.Update(applyData);
                return errorMsg;
            }
            //事务死锁时最多重试两次
            const int maxReTrans = 2;
            // Holds each attempt's result so it can be tested after the lambda returns.
            string transErr = null;
            // Retries only when the transaction error text looks like a deadlock; any other error,
            // or success, leaves the loop at once. With maxReTrans = 2 there are at most three
            // attempts in total.
            for (var attempt = 0; ; attempt++)
            {
                // Each attempt reruns the whole lambda, so the updates, the task queueing and the
                // logs are repeated on a retry.
                transErr = Dao.InTransaction(() =>
                {
                    // Both tables take the status from the type argument as given, not from
                    // applyData.status, so the caller chooses the final status.
                    string result = Execute($"update [wh_apply] set status='{EscapeSql(type)}',NccResult={applyData.NccResult},confirm_stockin_time='{Convert.ToDateTime(stockinTime).Lucid(true, true, true, false)}',confirm_stockin_stamp={Convert.ToDateTime(stockinTime).Stamp()},nccStorageInCode='{EscapeSql(applyData.nccStorageInCode)}',nccDepartment='{EscapeSql(applyData.nccDepartment)}',NccCgeneralhid='{EscapeSql(applyData.NccCgeneralhid)}' WHERE [_key] = N'{EscapeSql(applyId)}' and _flag=1", false);
                    if (!result.IsEmpty())
                    {
                        return result;
                    }
                    // Logs the in-memory status, which may differ from the type value just
                    // written.
                    Logger.Write("成品入库", "申请入库单状态修改完成", applyData?.Key, applyData?.applyId, $"status={applyData.status}");
                    // Every live pallet of the apply, whatever its current status, gets the same
                    // value as the apply.
                    string text = $"update [wh_pack_pallets] set status='{EscapeSql(type)}' " +
                        $"WHERE [applyKey] = N'{EscapeSql(applyId)}' and _flag=1";
                    var res2 = Execute(text, false);
                    if (!res2.IsNull())
                    {
                        return OneLanguageExtensions.First(Lang, 320085, "托盘状态回写错误，") + res2;
                    }
                    Logger.Write("成品入库", "托盘状态修改完成", applyData?.Key, applyData?.applyId, $"status={type}");
                    foreach (var pallet in palletlist)
                    {
                        // MES is told each pallet is in status 3 at its recorded warehouse and
                        // location.
                        var json = Json.SerializeObject(new PalletContainInfo
                        {
                            PalletNbr = pallet.pallet_nbr,
                            ContainerNo = "",
                            HandleTime = DateTime.Now.Stamp(),
                            Status = 3,
                            Location = pallet.location_key,
                            LocationDesc = pallet.location_name,
                            OperatorDesc = username,
                            Operator = userkey,
                            Stock = pallet.warehouse_key,
                            StockDesc = pallet.warehouse_name,
                        }, null, false, null);
                        // Queues a PalletStockInUpdate task with the pallet JSON; the result of
                        // Add is not checked here.
                        WhTask.Add(Profile, "PalletStockInUpdate", json, true);
                        Log("pallet", "成品实物入库确认", pallet.pallet_nbr, pallet.Key, 0, nameof(ConfirmWarehousing), userkey);
                    }
                    // Null is the success value that ends the retry loop.
                    return null;
                });
                // The loop has no condition of its own, so this check is its only exit; transErr
                // keeps the last attempt's result, and that is what the method returns when no ERP
                // call fails.
                if (string.IsNullOrEmpty(transErr) || !IsDeadlockMessage(transErr) || attempt >= maxReTrans)
                {
                    break;
                }
                // The log counts attempts from 1 and includes the error text.
                Logger.Write("成品入库", "ConfirmWarehousing 事务死锁，准备重试", applyData?.Key, applyData?.applyId, $"第 {attempt + 1} 次：{transErr}");
                // Back-off grows linearly with the attempt number: 50 ms after the first failure,
                // 100 ms after the second.
                Thread.Sleep(50 * (attempt + 1));
            }
            // The ERPs' numbers are saved alone: writing back the whole application would clear
            // confirm_stockin_time and its stamp, set by the confirmation's SQL above.
            void SaveErpNumbers() => Dao.Execute("update [wh_apply] set nccStorageInCode=@code,NccCgeneralhid=@id WHERE [_key] = @key and _flag=1", new Dictionary<string, object> { { "@code", applyData.nccStorageInCode }, { "@id", applyData.NccCgeneralhid }, { "@key", applyData.Key } });
            //call ERP api
            try
            {
                // The ERP integrations below run after the local commit and are gated
                // independently, so more than one may run. Each one throws to trigger the rollback
                // block.
                if (MesGroup.Velvetor.ErpService.Required)
                {
                    // The factory is read again from the service Profile for this ERP.
                    factory = Poly.GetFactory(Profile);
                    if (factory.IsNull()) { return OneLanguageExtensions.First(Lang, 320072, "未获取到基地信息"); }
                    // Disposed at the end of this if block.
                    using var service = new MesGroup.Velvetor.ErpService(factory, Lang);
                    if (applyData.applyType == "WY" || applyData.applyType == "CG")
                    {
                        // WY and CG applies create a miscellaneous receipt from the apply key, the
                        // applicant's workcode and the chosen department id.
                        var res = service.CommonCreateMiscRcvSV(applyData.Key, applyUser.workcode, department);
                        if (!res.Status)
                        {
                            throw new System.Exception(OneLanguageExtensions.First(Lang, 320086, "ERP接口返回错误：{0}", res.Msg));
                        }
                    }
                    else if (applyData.applyType.IsEmpty() || "mes".Equals(applyData.applyType.Lower()))
                    {
                        // Only MES-originated or untyped applies use the completion report. "WY"
                        // and "CG" use the miscellaneous receipt instead.
                        var res = service.CreateCompRptSrv(applyData.Key, applyUser.workcode, department, stockinTime, out var palletlst);
                        if (!res.Status)
                        {
                            throw new System.Exception(OneLanguageExtensions.First(Lang, 320086, "ERP接口返回错误：{0}", res.Msg));
                        }
                        // The document number and id are kept in the NCC fields, so later reads of
                        // the apply see them.
                        applyData.nccStorageInCode = res.Data.DocNo ?? "";
                        applyData.NccCgeneralhid = res.Data.DocID.ToString();
                        SaveErpNumbers();
                        // One update is built per warehouse and location group, and each group
                        // takes the ERP document line at the same position. This relies on the ERP
                        // returning its lines in the same order and number as these groups; a
                        // group past the last line would index out of range.
                        var palletlists0 = palletlst.GroupBy(a => new { a.warehouse_key, a.location_name });
                        // Index into res.Data.Lines, advanced once per group.
                        int num = 0;
                        var sql = "";
                        palletlists0.ForEach(item =>
                        {
                            // The statements are joined with semicolons and run as one batch
                            // below.
                            sql += $"update  [wh_pack_pallets] set DocLineID={res.Data.Lines[num].DocLineID},DocLineNum={res.Data.Lines[num].DocLineNum} WHERE _key in ('{string.Join("','", item.Select(x => x.Key))}') and _flag=1;\r\n";
                            num++;
                        });
                        // All line-id updates run together as one batch.
                        var res2 = Execute(sql, false);
                        if (!res2.IsNull())
                        {
                            // A return rather than a throw, so the catch below does not undo the
                            // committed stock-in.
                            return OneLanguageExtensions.First(Lang, 320087, "托盘存储回写错误，") + res2;
                        }
                    }
                }
                if (MesGroup.VelriVex.ErpService.Required)
                {
                    factory = Poly.GetFactory(Profile);
                    if (factory.IsNull()) { return OneLanguageExtensions.First(Lang, 320072, "未获取到基地信息"); }
                    // CG and WY applies are not sent to this ERP.
                    if (applyData.applyType != "CG" && applyData.applyType != "WY")
                    {
                        var service = new MesGroup.VelriVex.ErpService(factory);
                        var workorderlist = palletlist.Select(a => a.workorder).Distinct().ToArray();
                        // This ERP takes a single work order per stock-in, so pallets from two
                        // work orders are refused.
                        if (workorderlist.Length > 1)
                        {
                            throw new Exception(OneLanguageExtensions.First(Lang, 320088, "入库托盘只能来自于同一个工单"));
                        }
                        // Passes the apply's nccOutType, the single work order and every pallet.
                        // With no pallets, workorderlist[0] throws and the catch below undoes the
                        // stock-in.
                        var error = service.ErpStockIn(applyData.nccOutType, workorderlist[0], palletlist, out var stockInCode);
                        if (!error.IsEmpty())
                        {
                            throw new System.Exception(OneLanguageExtensions.First(Lang, 320086, "ERP接口返回错误：{0}", error));
                        }
                        // The stock-in code is stored only when the ERP returned one.
                        if (stockInCode.NotEmpty())
                        {
                            applyData.nccStorageInCode = stockInCode;
                            SaveErpNumbers();
                        }
                    }
                }
                // Only checks the factory again; a missing factory returns the message without
                // going through the catch.
                if (MesGroup.VelriVex.ErpService.Required)
                {
                    factory = Poly.GetFactory(Profile);
                    if (factory.IsNull()) { return OneLanguageExtensions.First(Lang, 320072, "未获取到基地信息"); }
                }
                if (MesGroup.Jalvirio.ErpService.Required)
                {
                    using RmMaterialBatchAccessor mAccessor = new RmMaterialBatchAccessor(applyData.Profile, Lang);
                    // The apply's material, passed on below without a null check.
                    RMaterial model = mAccessor.GetMaterialByCode(applyData.MaterialCode);
                    factory = Poly.GetFactory(Profile);
                    if (factory.IsNull()) { return OneLanguageExtensions.First(Lang, 320072, "未获取到基地信息"); }
                    if (applyData.applyType != "CG" && applyData.applyType != "WY")
                    {
                        using var service = new MesGroup.Jalvirio.ErpService(factory);
                        // The fourth argument is passed empty, and Message_NO receives the ERP
                        // document number.
                        var error = service.OnPalletStockIn(applyData, stockinTime, model, "", palletlist, out var Message_NO);
                        if (!error.IsEmpty())
                        {
                            throw new Exception(OneLanguageExtensions.First(Lang, 320086, "ERP接口返回错误：{0}", error));
                        }
                        if (Message_NO.NotEmpty())
                        {
                            applyData.nccStorageInCode = Message_NO;
                            SaveErpNumbers();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Runs when any ERP call after the commit throws. The apply goes back to status 1
                // and every pallet is reported to MES as status 2 with no location, undoing the
                // stock-in that was already committed.
                Dao.InTransaction(() =>
                {
                    // Built up front, but run only for non-MES apply types below.
                    string text2 = $"update  [wh_pack_pallets] set status=1 " +
                        $"WHERE [applyKey] = N'{EscapeSql(applyId)}' and _flag=1";
                    //reset apply status
                    applyData.status = 1;
                    // Writes the whole apply with status 1, including the NCC fields still held in
                    // memory.
                    var res2 = Dao.Update(applyData);
                    if (!res2.IsEmpty())
                    {
                        return res2;
                    }
                    // Pallet rows are reset to status 1 only for non-MES apply types. For an empty
                    // or "mes" apply type the pallet rows keep the status written by the committed
                    // transaction.
                    if (applyData.applyType.NotEmpty() && !"mes".Equals(applyData.applyType.Lower()))
                    {
                        var res3 = Execute(text2, false);
                        if (res3.NotEmpty())
                        {
                            return OneLanguageExtensions.First(Lang, 320085, "托盘状态回写错误，") + res3;
                        }
                    }
                    // MES is told every pallet is back in status 2 with no warehouse or location.
                    foreach (var pallet in palletlist)
                    {
                        var json = Json.SerializeObject(new PalletContainInfo
                        {
                            PalletNbr = pallet.pallet_nbr,
                            ContainerNo = "",
                            HandleTime = DateTime.Now.Stamp(),
                            Status = 2,
                            Location = "",
                            LocationDesc = "",
                            OperatorDesc = username,
                            Operator = userkey,
                            Stock = "",
                            StockDesc = "",
                        }, null, false, null);
                        WhTask.Add(Profile, "PalletStockInUpdate", json, true);
                        Log("pallet", "成品实物入库确认回滚", pallet.pallet_nbr, pallet.Key, 0, nameof(ConfirmWarehousing), userkey);
                    }
                    return null;
                });
                // The exception text is returned; the rollback's own result is not checked.
                return ex.Message;
            }
            // Null or empty when the local transaction and every ERP step succeeded.
            return transErr;
        }

        /// <summary>
        /// Tells the retry loop whether a transaction error deserves another attempt; null or empty
        /// input never counts as a deadlock.
        /// </summary>
        private static bool IsDeadlockMessage(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return false;
            }

            // Matches the localized database message by its Chinese text and the English one by
            // the word "deadlock" in any case.
            return msg.IndexOf("死锁", StringComparison.Ordinal) >= 0
                || msg.IndexOf("deadlock", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal. A null input stays
        /// null and is written into the interpolated SQL as empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 成品采购入库确认对接NCC
        /// </summary>
        public string CGConfirmWarehousingToNCC(WhApply applyData, string stockinTime, MesGroup.Account.User applyUser, int palletCount, MesGroup.Poly.Factory factory, string stockKey, MesGroup.Account.User userData, RmNoticeOfArrivalDetail noticeDetail, RMaterial rmmaterial)
        {
            // Without the NCC client no request is made and null is returned.
            if (MesGroup.MeltezaNccClient.Required)
            {
                MesGroup.Account.User purchaser = null;
                MesGroup.Business.Department purchaserDept = null;
                // Repeats the outer check, so the salesman and department lookups always run here.
                if (MesGroup.MeltezaNccClient.Required)
                {
                    // The salesman comes from the arrival notice's ywy field and supplies the
                    // purchaser workcode.
                    purchaser = Poly.Account.GetUserById(noticeDetail.ywy);
                    // User and Department convert to bool, and false means not found. Both a
                    // missing salesman and a missing department throw, and the caller does not
                    // catch the exception.
                    if (!purchaser)
                    {
                        throw new Exception(OneLanguageExtensions.First(Lang, 320089, "到货通知单中指定的业务员账号不存在。"));
                    }
                    purchaserDept = Poly.Business.GetDepartmentById(purchaser?.department);
                    if (!purchaserDept)
                    {
                        throw new Exception(OneLanguageExtensions.First(Lang, 320090, "到货通知单中指定的业务员部门信息不存在。"));
                    }
                }
                // Built on this service's Source but with the apply's profile.
                RmStockAccessor accessor = new RmStockAccessor(applyData.Profile, Source, Lang);
                // Only the first stock matching the key is used. A missing stock sends an empty
                // stock code.
                var stock = accessor.GetStockList(stockKey, "false").FirstOrDefault();//仓库编码
                // One-line purchase-in request. The transaction type is fixed at 45-Cxx-02, Nnum
                // is the module count, and the source and first bill ids link it to the notice's
                // upstream documents.
                var requestdata = new MesGroup.MeltezaNccClient.BillextSaveSignModel
                {
                    OaCompanyCode = factory.oa_companycode,                // 财务组织
                    NccType = "45-Cxx-02",                              // 交易类型
                    CGWorkCode = purchaser?.workcode,                              // 采购员
                    CGDepartment = purchaserDept?.departmentcode,                        // 采购部门

                    SupplierCode = noticeDetail.supplier_code ?? "",                          // 供应商
                    AgencySupplierCode = noticeDetail.agency_supplier_code ?? "",                 // 代销商
                    StockInTime = stockinTime,                          // 入库时间 yyyy-MM-dd
                    StockCode = stock?.Code ?? "",                              // 仓库编码
                    ApplyWorkCode = applyUser.workcode ?? "",                     // 申请人工号
                    MaterialCode = noticeDetail.material_code,                          // 物料编码
                    Cunitid = rmmaterial.cunitid,                             // 计量单位
                    Castunitid = rmmaterial.castunitid,
                    Vchangerate = rmmaterial.vchangerate,                         // 换算率
                    Csourcetype = noticeDetail.csourcetype,                         // 上游单据类型
                    Csourcetranstype = noticeDetail.csourcetranstype,                    // 上游交易类型
                    SaleOrder = noticeDetail.sale_order,                            // 销售订单
                    Cfirsttype = noticeDetail.cfirsttype,                         // 原始单据类型
                    Cfirsttranstype = noticeDetail.cfirsttranstype,                    // 原始交易类型
                    ContractNo = noticeDetail.contract_no,                         // 合同号
                    Csourcebillhid = noticeDetail.csourcebillhid,                      // 上游单据表头id<列>
                    Csourcebillbid = noticeDetail.csourcebillbid,                      // 上游单据表体表体行id<列>
                    Cfirstbillhid = noticeDetail.cfirstbillhid,                       // 原始单据表头id<列>
                    Cfirstbillbid = noticeDetail.cfirstbillbid,                       // 原始单据表体表体行id<列>
                    Nnum = palletCount.ToString(),                                // 组件数量
                    WmsWorkCode = userData.workcode,                               // wms人员编码
                };
                // Request and reply are both logged with the apply key and id.
                Logger.Write("成品采购入库对接NCC", applyData?.Key, applyData?.applyId, "调用 NCC 采购入。", Json.From(requestdata)?.ToString());
                var result = MesGroup.MeltezaNccClient.NccloudIcBillext.BillextSaveSign(requestdata);
                Logger.Write("成品采购入库对接NCC", applyData?.Key, applyData?.applyId, "收到 NCC 采购入。", result);
                // The raw reply text, which ConfirmWarehousing binds and parses.
                return result;
            }
            return null;
        }

        /// <summary>
        /// Plain pass-through to the accessor method of the same name.
        /// </summary>
        public List<WhPackPallets> getPackListbyApply(string applyKey)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            return Dao.getPackListbyApply(applyKey);
        }
        #endregion
        #endregion

        #region warehouse task

        #region 库存盘点
        /// <summary>
        /// Creates a stocktaking plan for this Profile with the requested times and operator, and
        /// logs it when the insert succeeds.
        /// </summary>
        public string AddWhCheckPlanInfo(PlanApply req)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            // Plan names must be unique.
            if (Dao.getPlanList(req.plan_name).Count > 0)
            {
                return "该盘点计划单已经存在！";
            }
            WhCheckPlan whCheckPlan = new WhCheckPlan();
            whCheckPlan.PlanName = req.plan_name;
            whCheckPlan.PlanBeginTime = req.plan_begin_time;
            whCheckPlan.PlanEndTime = req.plan_end_time;
            whCheckPlan.Profile = Profile;
            whCheckPlan.Operator = req.username;
            // Insert returns an error text, empty on success.
            string msg = Insert(whCheckPlan, true);
            if (msg.IsEmpty())
            {
                Log("check_plan", "盘点计划单新增", req.plan_name, whCheckPlan.Key, 0, nameof(AddWhCheckPlanInfo));
            }
            return msg;
        }
        /// <summary>
        /// Plans matching planname, as returned by the accessor.
        /// </summary>
        public List<PlanApply> GetWhPlanApplyList(string planname)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            return Dao.GetCheckPlanInfoList(planname);
        }
        /// <summary>
        /// Pallets recorded against one plan detail.
        /// </summary>
        public List<PalletInCheckPlanModel> GetPalletInPlan(string msgkey)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            return Dao.GetPalletInPlan(msgkey);
        }
        /// <summary>
        /// Detail rows of one plan.
        /// </summary>
        public List<PlanApplyMessage> GetWhPlanApplyMessageList(string plankey)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            return Dao.GetCheckPlanMessaageList(plankey);
        }
        /// <summary>
        /// Deletes a plan and then each of its detail rows. Once the plan is found, the return
        /// value is always empty.
        /// </summary>
        public string PlanDelete(string plankey)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            // Flag 1 limits the lookup to live rows; a missing plan leaves the key null for the
            // check below.
            var planInfo = Dao.Get<WhCheckPlan>(plankey, 1);
            // Deletion is refused when the lookup by key finds no live plan.
            if (Dao.getPlanListbyKey(planInfo?.Key).Count == 0)
            {
                return "该盘点计划不存在，无法操作";
            }
            // The plan's own delete result is not read.
            Delete<WhCheckPlan>(plankey);
            // Details are found by plan key after the plan itself is deleted.
            var planMessageInfoList = Dao.getPlanMessageListbyKey(plankey);
            string msg = string.Empty;
            // Detail rows are deleted one at a time without checking results, so msg stays empty
            // and the log always runs.
            planMessageInfoList.ForEach(item =>
            {
                Delete<WhCheckPlanMessage>(item.Key);
            });
            if (msg.IsEmpty())
            {
                Log("plan_delete", "盘点计划删除", plankey, plankey, 0, nameof(PlanDelete), "");
            }
            return msg;
        }
        /// <summary>
        /// Deletes one plan detail once a live detail with this key is found.
        /// </summary>
        public string PlanMessageDelete(string planmessagekey)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            var planInfo = Dao.Get<WhCheckPlanMessage>(planmessagekey, 1);
            // Refused when the lookup by this key finds no live detail.
            if (Dao.getPlanMessageListbykeylist(planInfo?.Key).Count == 0)
            {
                return "该盘点计划不存在盘点明细，无法操作";
            }
            // The delete result is ignored, so after the check an empty string is always returned.
            Delete<WhCheckPlanMessage>(planmessagekey);
            string msg = string.Empty;
            if (msg.IsEmpty())
            {
                // Logged under the same action text and caller name as PlanDelete.
                Log("plan_delete", "盘点计划删除", planmessagekey, planmessagekey, 0, nameof(PlanDelete), "");
            }
            return msg;
        }
        /// <summary>
        /// Records one counted pallet for a plan detail and stretches the plan's time window, both
        /// inside one transaction.
        /// </summary>
        public string InsertCheckLog(string palnkey, string detailkey, string pallet, string userkey)
        {
            // Reads through the Dao property, so each of these lookups uses a new accessor.
            var planInfo = Dao.Get<WhCheckPlan>(palnkey, 1);
            if (planInfo.IsNull())
            {
                return "不存在该盘点计划，无法操作";
            }
            var detailInfo = Dao.Get<WhCheckPlanMessage>(detailkey, 1);
            if (detailInfo.IsNull())
            {
                return "该盘点计划不存在盘点明细，无法操作";
            }
            // The pallet is looked up by its number.
            var palletInfo = Dao.GetPalletByCode(pallet);
            if (palletInfo.IsNull())
            {
                return "托盘" + pallet + "无效";
            }
            // Only pallets in status 2 (stocked in) that lie in the detail's warehouse can be
            // counted.
            if (palletInfo.status != 2)
            {
                return "托盘" + pallet + "尚未入库";
            }
            if (palletInfo.warehouse_key != detailInfo.StockKey)
            {
                return "托盘" + pallet + "不属于" + detailInfo.StockName + "，应在" + palletInfo.warehouse_name;
            }
            // The creation time uses the same Lucid format as the plan times.
            var log = new WhCheckLog() { PlanMessageKey = detailkey, Pallet_Nbr = pallet, Flag = 1, CreateTime = DateTime.Now.Lucid(true, true, true, true), Operator = userkey };
            try
            {
                // Failures are thrown inside the lambda and caught below; the string InTransaction
                // returns is not read.
                Dao.InTransaction(() =>
                {
                    var res = Dao.Insert(log, true);
                    if (!res.IsEmpty())
                    {
                        throw new Exception("插入盘点日志失败" + res);
                    }
                    // The first count sets the plan start if it is empty, and every count moves
                    // the plan end to now.
                    if (planInfo.PlanBeginTime.IsEmpty()) { planInfo.PlanBeginTime = DateTime.Now.Lucid(true, true, true, true); }
                    planInfo.PlanEndTime = DateTime.Now.Lucid(true, true, true, true);
                    var res2 = Dao.Update(planInfo);
                    if (!res2.IsEmpty())
                    {
                        throw new Exception("更新盘点计划时间失败" + res2);
                    }
                    return null;
                });
            }
            catch (Exception ex)
            {
                // The exception message becomes the returned error.
                return global::Extensions.Message(ex);
            }
            // Null on success.
            return null;
        }
        #endregion

        #region 计划选择
        /// <summary>
        /// Adds a detail row to a plan for each requested stock and location pair not yet planned.
        /// </summary>
        public string AddPlanMessage(AddPlanApplyMessage info)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            // Each pair is checked and inserted on its own, so one failed insert does not stop the
            // others.
            info.stockList.ForEach(item =>
            {
                // A stock and location pair already in any plan is skipped silently. The method
                // always returns an empty string.
                var planMessageInfo = Dao.getPlanMessageList(item.stock_key, item.location_key);
                if (planMessageInfo.Count == 0)
                {
                    WhCheckPlanMessage whCheckPlanMessage = new WhCheckPlanMessage();
                    whCheckPlanMessage.StockKey = item.stock_key;
                    whCheckPlanMessage.StockName = item.stock_name;
                    whCheckPlanMessage.LocationKey = item.location_key;
                    whCheckPlanMessage.LocationName = item.location_name;
                    whCheckPlanMessage.PlanKey = info.plan_key;
                    whCheckPlanMessage.PlanName = info.plan_name;
                    whCheckPlanMessage.Profile = Profile;
                    // A failed insert is not reported; only successful ones are logged.
                    string msg = Insert(whCheckPlanMessage, true);
                    if (msg.IsEmpty())
                    {
                        Log("check_plan_message", "盘点计划明细新增", item.stock_name, whCheckPlanMessage.Key, 0, "AddWhCheckPlanMessage");
                    }
                }
            });

            return "";
        }
        #endregion

        #region 仓库入库
        /// <summary>
        /// Assigns pallets to a location after the capacity check. The accessor does the writes,
        /// and each pallet is logged on success.
        /// </summary>
        public string InWarehousing(InwareHouseRequest data, string name, string userkey)
        {
            // An empty JSON object rule string is stored as null.
            if (data.rulestring == "{}") { data.rulestring = null; }
            // Capacity is checked only when the location has a positive full number. For example,
            // full 40, current 30 and an incoming 12 gives 42 > 40, so the request is refused.
            if (data.location.FullNumber > 0)
            {
                if (data.pack_palletList.Sum(a => a.pallet_qty) + data.location.Numb > data.location.FullNumber)
                {
                    return "入库数量超出库位剩余数量，无法入库";
                }
            }
            // InWarehousing receives the request, the user name and the user key.
            var Dao = new WhApplyAccessor(Source, Lang);
            var msg = Dao.InWarehousing(data, name, userkey);
            if (msg.IsEmpty())
            {
                foreach (var pallet in data.pack_palletList)
                {
                    Log("pallet", "成品入库分配库位", pallet.pallet_nbr, pallet.Key, 0, nameof(InWarehousing), userkey);
                }
            }
            return msg;
        }
        /// <summary>
        /// PDA stock-in of one scanned pallet. On success, MES is told the pallet is in status 3 at
        /// its location.
        /// </summary>
        public PDFinData PDAInWarehousing(string packpallet, string name, string userKey, out string errormsg)
        {
            errormsg = "";
            var Dao = new WhApplyAccessor(Source, Lang);
            // The accessor reports errors through errormsg and the pallet key through key.
            var applyData = Dao.PDAInWarehousing(packpallet, name, userKey, out errormsg, out var key);
            // An error value of "1" is a signal, not a failure: the pallet has no location yet, so
            // its details are returned to the form.
            if (errormsg == "1")//如果是1，则扫描到一个未分配库位的托盘，需要转跳至仓库入库页面进行分配；在抛出异常后拿到托盘信息并返回带表单页面
            {
                applyData = Dao.PDAInWarehousingInfo(packpallet, out errormsg);
                return applyData;
            }
            if (errormsg.IsEmpty())
            {
                // Read again by key to get the location the accessor assigned.
                var packPallet = Get<WhPackPallets>(key);
                PalletContainInfo containInfo = new PalletContainInfo
                {
                    PalletNbr = packpallet,
                    ContainerNo = "",
                    HandleTime = DateTime.Now.Stamp(),
                    Status = 3,
                    Location = packPallet.location_key,
                    LocationDesc = packPallet.location_name,
                    OperatorDesc = name,
                    Operator = userKey,
                    Stock = packPallet.warehouse_key,
                    StockDesc = packPallet.warehouse_name,
                };
                // Queues the MES update; the result of Add is not checked.
                WhTask.Add(Profile, "PalletStockInUpdate", Json.SerializeObject(containInfo, null, false, null), true);
                // Passes 2 as the fifth argument, where most logs here pass 0.
                Log("pallet", "成品PDA入库", packpallet, packPallet.Key, 2, nameof(PDAInWarehousing), userKey);
            }
            return applyData;
        }
        /// <summary>
        /// PDA stock-in where the scanner also supplies warehouse and location. It also starts the
        /// apply when this is its first pallet.
        /// </summary>
        public PDFinData PDAScanInWarehousing(string packpallet, string stockId, string stockName, string locationId, string locationName, string name, string userKey, out string errormsg)
        {
            errormsg = "";
            var Dao = new WhApplyAccessor(Source, Lang);
            // Same output conventions as PDAInWarehousing: errormsg "1" means the pallet still
            // needs a location.
            var applyData = Dao.PDAScanInWarehousing(packpallet, stockId, stockName, locationId, locationName, name, userKey, out errormsg, out var key);
            if (errormsg == "1")//如果是1，则扫描到一个未分配库位的托盘，需要转跳至仓库入库页面进行分配；在抛出异常后拿到托盘信息并返回带表单页面
            {
                applyData = Dao.PDAInWarehousingInfo(packpallet, out errormsg);
                return applyData;
            }
            // A null result without the "1" signal throws with the accessor's message.
            if (applyData.IsNull())
            {
                throw new Exception(errormsg);
            }
            // Marks only the returned data object; it is not saved here.
            applyData.status = 2;
            var packPallet = Get<WhPackPallets>(key);
            // The apply is found through the pallet's applyKey.
            var apply = Get<WhApply>(packPallet.applyKey);
            // The first scan of a pallet moves its apply from 0 (new) to 1 (in progress).
            if (apply.NotNull() && apply.status == 0)
            {
                apply.status = 1;
                // Update with true; its result is not checked.
                Update(apply, true);
            }
            if (errormsg.IsEmpty())
            {
                PalletContainInfo containInfo = new PalletContainInfo
                {
                    PalletNbr = packpallet,
                    ContainerNo = "",
                    HandleTime = DateTime.Now.Stamp(),
                    Status = 3,
                    Location = packPallet.location_key,
                    LocationDesc = packPallet.location_name,
                    OperatorDesc = name,
                    Operator = userKey,
                    Stock = packPallet.warehouse_key,
                    StockDesc = packPallet.warehouse_name,
                };
                WhTask.Add(Profile, "PalletStockInUpdate", Json.SerializeObject(containInfo, null, false, null), true);
                Log("pallet", "成品PDA入库", packpallet, packPallet.Key, 2, nameof(PDAInWarehousing), userKey);
            }
            return applyData;
        }
        /// <summary>
        /// Read-only lookup of a pallet for the PDA form, with errors in errormsg.
        /// </summary>
        public PDFinData QueryPalletForPda(string packpallet, out string errormsg)
        {
            errormsg = "";
            var Dao = new WhApplyAccessor(Source, Lang);
            return Dao.PDAInWarehousingInfo(packpallet, out errormsg);
        }
        #endregion

        #region 仓库退库
        //PDA退库查询
        public List<PackPalletData> packepalletList(string packpallet, string stockrole)
        {
            // Lists pallets that can be returned, throwing with a reason when none can.
            var Dao = new WhApplyAccessor(Source, Lang);
            // Trailing newlines come from scanner input.
            packpallet = packpallet.TrimEnd('\n');
            // stockrole limits the result to warehouses the caller may see, as the error text
            // below states.
            var result = Dao.packepalletList(packpallet, stockrole);
            if (result.Count == 0)
                throw new Exception("查询不到托盘或该托盘不在您可以查看的仓库内");
            // A pallet can be returned only when both the pallet and its apply are at status 2.
            var result1 = result.Where(x => x.status == "2" && x.applyStatus == "2").ToList();
            // With a single pallet, the reply names its actual status. With several, one general
            // message is used.
            if (result.Count == 1 && result1.Count == 0)
            {
                // The status text is converted to an int, and its PalletStatus description goes
                // into the message.
                switch (result[0].status.Int32())
                {
                    case 0:
                        throw new Exception("该托盘处于" + ((PalletStatus)0).Desc() + "状态，无法退库");
                    case -1:
                        throw new Exception("该托盘处于" + ((PalletStatus)(-1)).Desc() + "状态，无法退库");
                    case 3:
                        throw new Exception("该托盘处于" + ((PalletStatus)3).Desc() + "状态，无法退库");
                    case 4:
                        throw new Exception("该托盘处于" + ((PalletStatus)4).Desc() + "状态，无法退库");
                    case -2:
                        throw new Exception("该托盘处于" + ((PalletStatus)(-2)).Desc() + "状态，无法退库");
                    case 1:
                        throw new Exception("该托盘处于" + ((PalletStatus)1).Desc() + "状态，无法退库");
                    case 9:
                        throw new Exception("该托盘处于" + ((PalletStatus)9).Desc() + "状态，无法退库");
                    default:
                        throw new Exception("该托盘处于异常状态，无法退库");
                }
            }
            // Reached when several pallets were found and none qualifies.
            if (result1.Count == 0)
                throw new Exception("托盘处于未确认入库状态，无法退库");
            // Only qualifying pallets are returned, so a mixed scan drops the others without an
            // error.
            return result1;
        }
        //托盘退库
        public WhPackPallets GetPallet(string keyOrPalletNbr)
        {
            // Accepts a key or a pallet number, trying the key first.
            var entry = Dao.Get<WhPackPallets>(keyOrPalletNbr, 1);
            // WhPackPallets converts to bool, and false means the key lookup found nothing.
            if (!entry)
            {
                entry = Dao.GetPalletByCode(keyOrPalletNbr);
            }
            return entry;
        }
        /// <summary>
        /// Stock return for repair. It checks the pallets and, when the NCC client is required, the
        /// transactor, department and time. It then builds one back log and one MES update per
        /// pallet under a single receipt number. NCC material-out bills are prepared per department
        /// and warehouse and posted in the same transaction as the logs and the pallet update,
        /// which runs with action type 2.
        /// </summary>
        public string StockRepair(StockReturnOperationRequest data, string userKey, string userNick, string workCode)
        {
            // One timestamp for every back log and MES update of this request.
            var now = DateTime.Now;

            // Filled only on the NCC path, which is also the only place they are read.
            MesGroup.Account.User transactor = null;
            MesGroup.Business.Department dept = null;

            // Splits on both commas and quotes, so quoted lists work as well. Empty pieces stay
            // in, and each one fails later as a missing pallet.
            var pallets = data.packpallet.Split(',', '\'').Distinct();
            if (pallets.IsEmpty())
            {
                return "没有指定有效的托盘号。";
            }

            // Pallets imported from opening balances are refused.
            var msg = CheckQcPallets(pallets, out var outList);
            if (msg.NotEmpty())
            {
                return msg;
            }

            if (MesGroup.MeltezaNccClient.Required)
            {
                if (data.transactorKey.IsEmpty()) return "未选择退库办理人。";
                transactor = Poly.Account.GetUser(data.transactorKey, false);
                if (!transactor) return "退库办理人不存在。";
                dept = Poly.Business.GetDepartmentByCode(data.departmentCode);
                if (!dept) return "退库部门无效。";
                if (data.backTime.IsEmpty()) return "请选择退库时间";
            }
            List<WhBackLog> backLog = new List<WhBackLog>();
            List<PalletContainInfo> pci = new List<PalletContainInfo>();
            // A fresh key whose first four characters start the receipt number.
            var key = TextUtility.Key();
            DateTime nn = DateTime.Now;
            string docNoPattern = "{0}{1:00}{2:00}{3:00}";
            // Doc number prefix: the first 4 chars of a new key plus yyMMdd (for example, key
            // "ab12…" on 2-digit year 24, month 3, day 5 gives "ab12240305"). A 5-digit serial is
            // then added.
            string docNo = string.Format(docNoPattern, key.Substring(0, 4), nn.Year.ToString()?.Substring(2, 2), nn.Month, nn.Day);
            string receiptDocNo = "";
            using (var transferAccessor = new Rm.RmTransferAccessor(Profile, Lang))
            {
                // Takes the next numbered receipt for this prefix; all back logs below share this
                // number.
                receiptDocNo = transferAccessor.GetWaterNumber(docNo, null, 5);
            }

            // Any missing pallet stops the whole request before anything is written.
            foreach (var pallet in pallets)
            {
                var model = GetPallet(pallet);
                if (!model)
                {
                    return $"托盘号【{pallet}】不存在。";
                }

                // Stock and location may be absent, so their fields are copied with
                // null-conditional access.
                var stock = Dao.Get<RStock>(model.warehouse_key, 1);
                var location = Dao.Get<RStockLocation>(model.location_key, 1);

                // Every log shares the receipt code and timestamp and carries the request's work
                // order, order, project and return type.
                backLog.Add(new WhBackLog
                {
                    Code = receiptDocNo,
                    Profile = Profile,
                    BackStamp = now.Stamp(),
                    PalletKey = model.Key,
                    UserKey = userKey,
                    Remark = data.remark,
                    TransactorKey = data.transactorKey,
                    WorkNo = data.workNo,
                    OrderNo = data.orderNo,
                    BackTime = data.backTime,
                    ReturnType = data.returnType,
                    Project = data.researchProject ?? "",
                    PalletNo = model.pallet_nbr,
                    StockKey = stock?.Key,
                    StockName = stock?.Name,
                    LocationKey = location?.Key,
                    LocationName = location?.LocationName,
                    ActionType = 2,
                    UserNick = userNick,
                });

                // MES is told the pallet is back in status 2 with no place.
                pci.Add(new PalletContainInfo
                {
                    PalletNbr = pallet,
                    ContainerNo = "",
                    HandleTime = now.Stamp(),
                    Status = 2,
                    Location = "",
                    LocationDesc = "",
                    OperatorDesc = userNick,
                    Operator = userKey,
                    OrderNo = data.orderNo,
                    WorkNo = data.workNo,
                    ReturnType = data.returnType
                });
            }
            //sql查询托盘对应的大类型
            var erpjsondata = new List<object[]>();
            // The NCC requests are built before any write, so a data problem returns before the
            // transaction starts.
            if (MesGroup.MeltezaNccClient.Required)
            {
                //筛选
                var pledeteList = string.Join("','", pallets.List(false).Select(EscapeSql));
                // Groups assembly rows by material, work order, order, department, warehouse and
                // supplier, with qty as the module count per group. Supplier is the apply's
                // supplier when set, and otherwise its profile.
                var sql = @$"select b.product_code,b.materialCode,c.castunitid,c.cunitid,c.vchangerate,b.workorder,b.sale_order,d.nccDepartment,COUNT(*) as qty,a.warehouse_key,d.nccOutType,d.applyType,
                              case                                                                                -- 供应商
                                when d.supplier_key is not null and d.supplier_key <> '' then d.supplier_key    -- 优先使用申请单中的供应商
                                when d._profile is not null then d._profile                                     -- 使用申请单的厂区（MES 申请入库）
                              end as Supplier
                              from wh_pack_pallets a
                              left join wh_assembly_status b
                              on a.pallet_nbr = b.pallet_nbr and a.applyId = b.applyId
							  left join rm_material c
							  on b.materialCode = c.Code
                              left join wh_apply d
							  on a.applyId = d.applyId
                              where a.pallet_nbr in ('{pledeteList}') and a.status = 2 and a._flag = 1
                              group by b.product_code,b.materialCode,c.castunitid,c.cunitid,b.workorder,b.sale_order,c.vchangerate,d.nccDepartment,a.warehouse_key,d.nccOutType,d.applyType,d.supplier_key,d._profile";
                // Filled from the warehouse database of the factory named by the request's
                // profile.
                var palletInfoList = new List<PalletData>();
                using (var service = new MesGroup.Poly.Service())
                {
                    // The factory comes from data.profile, not from this service's Profile.
                    var factory = service.GetFactory(data.profile);
                    if (factory.IsNull()) { return "未获取到基地信息"; }
                    // Every factory, used to map a Supplier value that is a profile to that
                    // factory's company code.
                    var _factoryList = service.ListFactory().ToList();
                    using (var db = service.GetSource(factory.WhDB).Connect())
                    {
                        palletInfoList = db.Query<PalletData>(sql).ToList();
                        if (palletInfoList.IsNull()) { return "未获取到托盘数据"; }
                    }
                    // Groups of distinct department codes. Each department and warehouse pair that
                    // has rows gets one request.
                    var nccDepartment = palletInfoList.Select(x => new { x.nccDepartment }).GroupBy(y => y.nccDepartment);
                    var stockarr = palletInfoList.Select(x => new { x.warehouse_key }).GroupBy(y => y.warehouse_key);
                    var rsupplier = service.Business.ListSupplier(false, true);
                    var allSupplier = rsupplier.ToRmSuppliers();
                    int rowCount = 0;
                    // Every stock of the profile in one page of up to 99999 rows, used to turn
                    // warehouse keys into codes.
                    var rstock = new Rm.RmStockAccessor(data.profile, Lang).GetStockList(1, 99999, "false", ref rowCount);
                    // One NCC request is built for each department and warehouse pair that has
                    // rows.
                    foreach (var department in nccDepartment)
                    {
                        foreach (var stock in stockarr)
                        {
                            // The warehouse code comes from the first stock whose Id equals the
                            // group's warehouse key.
                            var stockCode = rstock.Find(x => x.Id == stock.First().warehouse_key).Code;
                            // Rows for this department and warehouse. For example, two departments
                            // and two warehouses give at most four requests.
                            var data1 = palletInfoList.FindAll(y => y.nccDepartment == department.First().nccDepartment && y.warehouse_key == stock.First().warehouse_key);
                            if (data1.Count == 0)
                            {
                                continue;
                            }

                            List<object> erpjsondata2 = new List<object>();
                            foreach (var item in data1)
                            {
                                // Material data is fetched per row; an empty reply ends the method
                                // with an error.
                                var result = new MesGroup.MeltezaNccClient().GetMaterialInfo(item.materialCode);
                                if (result == "")
                                {
                                    return "获取NCC主物料错误";
                                }
                                var brand = Json.From(result)["F_MAT"];
                                // A factory whose Profile equals the row's Supplier is used first;
                                // otherwise the supplier with that Id.
                                var rfactory = _factoryList.Find(x => x.Profile == item.Supplier);
                                var rsupplier1 = allSupplier.FindAll(x => x.Id == item.Supplier).First();

                                // A factory's company code is preferred over a supplier code. A
                                // missing code throws out of the method.
                                string oa_id = rfactory?.oa_companycode ?? rsupplier1?.Code;
                                if (oa_id.IsEmpty())
                                {
                                    throw new Exception("缺少供应商 NCC 编码。");
                                }
                                // Return lines set isReturn to Y and keep positive quantities.
                                // Sale order and work order come from the request unless it leaves
                                // them as empty strings.
                                var json1 = new
                                {
                                    batchCode = "",
                                    materialCode = item.materialCode,
                                    cunitid = item.cunitid,
                                    castunitid = item.castunitid,
                                    vchangerate = item.vchangerate,
                                    isReturn = "Y",
                                    qty = item.qty.ToString(),
                                    shouldQty = item.qty.ToString(),
                                    assistQty = item.qty.ToString(),
                                    supplierCode = oa_id,
                                    saleOrder = data.orderNo != "" ? data.orderNo : item.sale_order,
                                    workOrder = data.workNo != "" ? data.workNo : item.workorder,
                                    sourceType = "0102",
                                    project = data.researchProject ?? "",
                                    materialType = "",
                                    brand = brand.ToString(),
                                };
                                erpjsondata2.Add(json1);
                            }
                            // Head of a material-out bill with transaction type 4D-Cxx-01, dated
                            // at the return time, with the transactor as storekeeper, operator and
                            // creator.
                            var json = new
                            {
                                companyCode = factory.oa_companycode,
                                billType = "001",
                                stockCode,
                                remark = "",
                                transType = "4D-Cxx-01",
                                billDate = data.backTime ?? "",
                                workCode,
                                transactorCode = transactor.workcode,
                                departmentCode = dept.departmentcode,
                                bizDepartmentCode = dept.departmentcode,
                                billStatus = "2",
                                storekeeperCode = transactor.workcode,
                                operatorCode = transactor.workcode,
                                creatorCode = transactor.workcode,
                                stockOutDate = data.backTime ?? "",
                                createDate = data.backTime ?? "",
                            };
                            // Same single-element param/paramlist wrapping as the stock-in
                            // requests.
                            object[] erpjsondata1 = { new { param = json, paramlist = erpjsondata2.ToArray() } };
                            erpjsondata.Add(erpjsondata1);
                        }
                    }
                }
            }
            // Collects SQL that records NCC results on the back log; it runs after the
            // transaction.
            string ncclog = string.Empty;
            // The back log, the pallet update, the MES tasks and the NCC calls share one
            // transaction. An NCC failure returns a message, so the local rows are not saved while
            // earlier NCC bills stay posted.
            var msg1 = Dao.Source.InTransaction(() =>
            {
                // All back logs are inserted in one call; a failure reports every pallet number.
                var res = Dao.Insert(backLog);
                if (!res.Success)
                {
                    Logger.Write(this, "BackLog", res);
                    return $"托盘号【{string.Join(",", backLog.Select(x => x.PalletNo).ToArray())}】退库失败，未新增退库记录。";
                }
                // The accessor's return update runs with action type 2 for repair.
                var msg2 = Dao.StockReturnOperation(data, userKey, userNick, 2, Profile);
                if (msg2.NotEmpty())
                {
                    Logger.Write(this, nameof(StockReturnOperation), msg2);
                    return $"托盘号【{data.packpallet}】退库失败，未新增退库记录。";
                }
                foreach (var c in pci)
                {
                    // A failed task creation ends the transaction with a message naming that
                    // pallet.
                    var task = WhTask.Add(Profile, "PalletStockInUpdate", Json.From(c).ToString(), true);
                    if (!task)
                    {
                        Logger.Write(this, "PalletStockInUpdate", "新增任务失败。");
                        return $"托盘号【{c.PalletNbr}】退库失败，无法更细 MES 托盘。";
                    }
                }
                if (MesGroup.MeltezaNccClient.Required)
                {
                    //对接NCC
                    string headkey = "";
                    // Requests are posted one after another, and a failure stops the rest.
                    foreach (var postdata in erpjsondata)
                    {
                        var res1 = new MesGroup.MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/savesign", postdata);
                        // Every reply is bound to the first back log's key.
                        var binding = MesGroup.MeltezaNccClient.SaveBinding<WhBackLog>(backLog.First()?.Key, res1, $"Profile = {Profile}");
                        var res2 = Json.From(res1);
                        if (res2["success"] == "false")
                        {
                            var json_err = res2.ToString();
                            int index = json_err.IndexOf("\",\"errorStack\":\"");
                            if (index > 0)
                            {
                                json_err = json_err.Substring(0, index);
                            }
                            Logger.Write("成品退库对接NCC", "/nccloud/api/ic/productinext/savesign", "成品退库对接NCC", Json.From(postdata).ToString(), json_err);
                            // The error and result 3 are recorded on the first back log row only.
                            ncclog += "update wh_back_log set NccErrMsg = '" + EscapeSql(res2["message"].ToString()) + "',NccResult=3 where _key='" + backLog.First()?.Key + "'; ";
                            return "产成品退库对接NCC错误" + res2["message"];
                        }
                        // An empty binding appends a comma, and a non-empty one is joined with no
                        // separator.
                        headkey += binding ?? ",";
                    }
                    // On success, the joined bindings are stored as NccReturnNO with result 2,
                    // again on the first back log row.
                    ncclog += $"update wh_back_log set  _updated = {DateTime.Now.Stamp()}, NccReturnNO = '" + EscapeSql(headkey) + "',NccResult=2  where _key='" + backLog.First()?.Key + "'; ";
                }
                return null;
            }, nameof(WhApplyService));

            // The NCC result is written after the transaction so that it is saved even when the
            // transaction was abandoned.
            if (!ncclog.IsEmpty())
            {
                // A failure of this write is only logged.
                try { Execute(ncclog, false); } catch (Exception ex) { Logger.Write("NCC保存回写失败", ex.Message); }
            }
            // The transaction's message is logged and returned.
            if (msg1.NotEmpty())
            {
                Logger.Write(this, nameof(StockReturnOperation), msg1);
                return msg1;
            }
            return null;
        }
        /// <summary>
        /// Ordinary stock return, like StockRepair but with action type 0 and negative NCC stock-in
        /// lines. When the NCC client is required, the chosen transaction type must match the
        /// pallets' type. When VelriVex.ErpService is required, every pallet must come from one MES
        /// apply. The VelriVex and Velvetor returns run inside the same transaction as the local
        /// writes.
        /// </summary>
        public string StockReturnOperation(StockReturnOperationRequest data, string userKey, string userNick)
        {
            var now = DateTime.Now;

            // Splits on commas and quotes and removes duplicates, as in StockRepair.
            var pallets = data.packpallet.Split(',', '\'').Distinct();
            if (pallets.IsEmpty())
            {
                return "没有指定有效的托盘号。";
            }

            // Opening-balance pallets are refused, as in StockRepair.
            var msg = CheckQcPallets(pallets, out var outList);
            if (msg.NotEmpty())
            {
                return msg;
            }

            // Filled only on the NCC path.
            MesGroup.Account.User transactorKey1 = null;
            MesGroup.Business.Department departmentCode1 = null;
            if (MesGroup.MeltezaNccClient.Required)
            {
                if (data.transactorKey.IsEmpty()) return "未选择退库办理人。";
                transactorKey1 = Poly.Account.GetUser(data.transactorKey, false);
                if (!transactorKey1) return "退库办理人不存在。";
                departmentCode1 = Poly.Business.GetDepartmentByCode(data.departmentCode);
                if (!departmentCode1) return "退库部门无效。";
                if (data.backTime.IsEmpty()) return "请选择退库时间";
                if (data.dealType.IsEmpty()) return "请选择交易类型";
            }
            // The stock-in bill number of the single apply, needed for the VelriVex return.
            string stockInCode = string.Empty;
            string applyKey = string.Empty;
            if (MesGroup.VelriVex.ErpService.Required)
            {
                // This ERP reverses one stock-in bill, so every pallet must belong to the same MES
                // apply.
                if (!CheckPalletIsSameApplyNo(pallets, out var applyData))
                {
                    return ("仅支持同一入库单的托盘同时退库");
                }
                if (applyData.applyType != "Mes")
                {
                    return ("仅支持成品入库的托盘进行退库");
                }
                stockInCode = applyData.nccStorageInCode;
                // The apply key lets the return fetch every pallet of that apply.
                applyKey = applyData.Key;
            }
            List<WhBackLog> backLog = new List<WhBackLog>();
            List<PalletContainInfo> pci = new List<PalletContainInfo>();
            // Receipt numbering works as in StockRepair.
            var Key = TextUtility.Key();
            DateTime n = DateTime.Now;
            string docNoPattern = "{0}{1:00}{2:00}{3:00}";
            string docNo = string.Format(docNoPattern, Key.Substring(0, 4), n.Year.ToString()?.Substring(2, 2), n.Month, n.Day);
            string receiptDocNo = "";
            using (var transferAccessor = new Rm.RmTransferAccessor(Profile, Lang))
            {
                receiptDocNo = transferAccessor.GetWaterNumber(docNo, null, 5);
            }
            // Any missing pallet stops the request before anything is written.
            foreach (var pallet in pallets)
            {
                var model = GetPallet(pallet);
                if (!model)
                {
                    return $"托盘号【{pallet}】不存在。";
                }

                var stock = Dao.Get<RStock>(model.warehouse_key, 1);
                var location = Dao.Get<RStockLocation>(model.location_key, 1);

                backLog.Add(new WhBackLog
                {
                    Code = receiptDocNo,
                    Profile = Profile,
                    BackStamp = now.Stamp(),
                    PalletKey = model.Key,
                    UserKey = userKey,
                    Remark = data.remark,
                    TransactorKey = data.transactorKey,
                    WorkNo = data.workNo,
                    OrderNo = data.orderNo,
                    BackTime = data.backTime,
                    ReturnType = data.returnType,
                    Project = data.researchProject ?? "",
                    PalletNo = model.pallet_nbr,
                    StockKey = stock?.Key,
                    StockName = stock?.Name,
                    LocationKey = location?.Key,
                    LocationName = location?.LocationName,
                    ActionType = 2,
                    UserNick = userNick,
                });

                pci.Add(new PalletContainInfo
                {
                    PalletNbr = pallet,
                    ContainerNo = "",
                    HandleTime = now.Stamp(),
                    Status = 2,
                    Location = "",
                    LocationDesc = "",
                    OperatorDesc = userNick,
                    Operator = userKey,
                    OrderNo = data.orderNo,
                    WorkNo = data.workNo,
                    ReturnType = data.returnType
                });
            }
            // Set to the pallets' NCC transaction type on the NCC path; stays empty otherwise.
            string applyType = "";
            //sql查询托盘对应的大类型
            var erpjsondata = new List<object[]>();
            if (MesGroup.MeltezaNccClient.Required)
            {
                //筛选
                var pledeteList = string.Join("','", pallets.List(false).Select(EscapeSql));
                var sql = @$"select b.product_code,b.materialCode,c.castunitid,c.cunitid,c.vchangerate,b.workorder,b.sale_order,d.nccDepartment,COUNT(*) as qty,a.warehouse_key,d.nccOutType,d.applyType,
                              case                                                                                -- 供应商
                                when d.supplier_key is not null and d.supplier_key <> '' then d.supplier_key    -- 优先使用申请单中的供应商
                                when d._profile is not null then d._profile                                     -- 使用申请单的厂区（MES 申请入库）
                              end as Supplier
                              from wh_pack_pallets a
                              left join wh_assembly_status b
                              on a.pallet_nbr = b.pallet_nbr and a.applyId = b.applyId
							  left join rm_material c
							  on b.materialCode = c.Code
                              left join wh_apply d
							  on a.applyId = d.applyId
                              where a.pallet_nbr in ('{pledeteList}') and a.status = 2 and a._flag = 1
                              group by b.product_code,b.materialCode,c.castunitid,c.cunitid,b.workorder,b.sale_order,c.vchangerate,d.nccDepartment,a.warehouse_key,d.nccOutType,d.applyType,d.supplier_key,d._profile";
                // Rows come from the warehouse database of the request's profile.
                var palletInfoList = new List<PalletData>();
                using (var service = new MesGroup.Poly.Service())
                {
                    var factory = service.GetFactory(data.profile);
                    if (factory.IsNull()) { return "未获取到基地信息"; }
                    var _factoryList = service.ListFactory().ToList();
                    using (var db = service.GetSource(factory.WhDB).Connect())
                    {
                        palletInfoList = db.Query<PalletData>(sql).ToList();
                        if (palletInfoList.IsNull()) { return "未获取到托盘数据"; }
                    }
                    // Every pallet must share one NCC transaction type, and it must equal the type
                    // chosen by the user.
                    if (palletInfoList.GroupBy(y => new { y.nccOutType }).Count() > 1)
                    {
                        return "托盘号存在不同方式的入库类型，无法进行退库。";
                    }
                    // Every row has the same value here, after the group check.
                    applyType = palletInfoList.First().nccOutType;
                    if (data.dealType != applyType)
                    {
                        return "选择的交易类型与实际录入托盘的入库类型不符，请检查。";
                    }

                    var nccDepartment = palletInfoList.Select(x => new { x.nccDepartment }).GroupBy(y => y.nccDepartment);
                    var stockarr = palletInfoList.Select(x => new { x.warehouse_key }).GroupBy(y => y.warehouse_key);
                    var rsupplier = service.Business.ListSupplier(false, true);
                    var allSupplier = rsupplier.ToRmSuppliers();
                    int rowCount = 0;
                    var rstock = new Rm.RmStockAccessor(data.profile, Lang).GetStockList(1, 99999, "false", ref rowCount);
                    foreach (var department in nccDepartment)
                    {
                        foreach (var stock in stockarr)
                        {
                            // Warehouse keys are turned into codes through the stock list.
                            var stockCode = rstock.Find(x => x.Id == stock.First().warehouse_key).Code;
                            var data1 = palletInfoList.FindAll(y => y.nccDepartment == department.First().nccDepartment && y.warehouse_key == stock.First().warehouse_key);

                            if (data1.Count == 0)
                            {
                                continue;
                            }

                            // The head's transaction type is the pallets' own nccOutType, already
                            // checked against the user's choice.
                            var json = new
                            {
                                companyCode = factory.oa_companycode,
                                billType = "001",
                                billDate = data.backTime ?? "",
                                stockCode,
                                transType = data1.First().nccOutType,
                                transactorCode = transactorKey1.workcode,
                                departmentCode = departmentCode1.departmentcode,
                                bizDepartmentCode = departmentCode1.departmentcode,
                                billStatus = "2",
                                storekeeperCode = transactorKey1.workcode,
                                operatorCode = transactorKey1.workcode,
                                remark = "",
                                creatorCode = transactorKey1.workcode,
                                stockOutDate = data.backTime ?? "",
                                createDate = data.backTime ?? "",
                            };

                            List<object> erpjsondata2 = new List<object>();
                            foreach (var item in data1)
                            {
                                // NCC material data supplies the brand and material type of each
                                // row.
                                var result = new MesGroup.MeltezaNccClient().GetMaterialInfo(item.materialCode);
                                if (result == "")
                                {
                                    return "获取NCC主物料错误";
                                }
                                var brand = Json.From(result)["F_MAT"];
                                var mattype = Json.From(result)["MAT_TYPE"];
                                var rfactory = _factoryList.Find(x => x.Profile == item.Supplier);
                                var rsupplier1 = allSupplier.FindAll(x => x.Id == item.Supplier).First();

                                string oa_id = rfactory?.oa_companycode ?? rsupplier1?.Code;
                                if (oa_id.IsEmpty())
                                {
                                    throw new Exception("缺少供应商 NCC 编码。");
                                }
                                // Quantities go out negative: a group of 30 modules sends "-30" as
                                // qty, shouldQty and assistQty.
                                var json1 = new
                                {
                                    brand,
                                    materialCode = item.materialCode,
                                    qty = $"-{item.qty}",
                                    cunitid = item.cunitid,
                                    castunitid = item.castunitid,
                                    supplierCode = oa_id,
                                    remark = "",
                                    vchangerate = item.vchangerate,
                                    shouldQty = $"-{item.qty}",
                                    assistQty = $"-{item.qty}",
                                    saleOrder = item.sale_order,
                                    workOrder = item.workorder,
                                    sourceType = "",
                                    project = data.researchProject ?? "",
                                    materialType = mattype,
                                };
                                erpjsondata2.Add(json1);
                            }
                            object[] erpjsondata1 = { new { param = json, paramlist = erpjsondata2.ToArray() } };
                            erpjsondata.Add(erpjsondata1);
                        }
                    }
                }
            }
            string ncclog = string.Empty;
            // Pallet rows are loaded only when a VelriVex or Velvetor return will use them.
            List<WhPackPallets> palletlist = new List<WhPackPallets>();
            if (MesGroup.VelriVex.ErpService.Required || MesGroup.Velvetor.ErpService.Required)
            {
                palletlist = Dao.QueryPallets(pallets);
            }
            var msg1 = Dao.Source.InTransaction(() =>
            {
                var res = Dao.Insert(backLog);
                if (!res.Success)
                {
                    Logger.Write(this, "BackLog", res);
                    return $"托盘号【{string.Join(",", backLog.Select(x => x.PalletNo).ToArray())}】退库失败，未新增退库记录。";
                }
                // The accessor's return update runs with action type 0.
                var msg2 = Dao.StockReturnOperation(data, userKey, userNick, 0, Profile);
                if (msg2.NotEmpty())
                {
                    Logger.Write(this, nameof(StockReturnOperation), msg2);
                    return $"托盘号【{data.packpallet}】退库失败，未新增退库记录。";
                }
                // applyType holds the NCC transaction type here, so MES tasks are queued only when
                // that type equals "Mes".
                if (applyType == "Mes")
                {
                    foreach (var c in pci)
                    {
                        var task = WhTask.Add(Profile, "PalletStockInUpdate", Json.From(c).ToString(), true);
                        if (!task)
                        {
                            Logger.Write(this, "PalletStockInUpdate", "新增任务失败。");
                            return $"托盘号【{c.PalletNbr}】退库失败，无法更细 MES 托盘。";
                        }
                    }
                }
                if (MesGroup.MeltezaNccClient.Required)
                {
                    //对接NCC
                    string headkey = "";
                    string error = "";
                    foreach (var postdata in erpjsondata)
                    {
                        // Each negative stock-in is posted to productinext/savesign and bound to
                        // the first back log.
                        var res1 = new MesGroup.MeltezaNccClient().PostJson("/nccloud/api/ic/productinext/savesign", postdata);
                        var binding = MesGroup.MeltezaNccClient.SaveBinding<WhBackLog>(backLog.First()?.Key, res1, $"Profile = {Profile}");
                        var res2 = Json.From(res1);
                        if (res2["success"] == "false")
                        {
                            var json_err = res2.ToString();
                            int index = json_err.IndexOf("\",\"errorStack\":\"");
                            if (index > 0)
                            {
                                json_err = json_err.Substring(0, index);
                            }
                            Logger.Write("成品退库对接NCC", "/nccloud/api/ic/productinext/savesign", "成品退库对接NCC", Json.From(postdata).ToString(), json_err);
                            // The error is recorded on the first back log row only, after the
                            // transaction.
                            ncclog += "update wh_back_log set NccErrMsg = '" + EscapeSql(res2["message"].ToString()) + "',NccResult=3 where _key='" + backLog.First()?.Key + "'; ";
                            return "产成品退库对接NCC错误" + res2["message"];
                        }
                        try
                        {
                            // A null binding appends a comma; any other binding is joined with no
                            // separator.
                            headkey += binding ?? ",";
                        }
                        catch (Exception ex)
                        {
                            error += ex.Message;
                        }
                    }
                    // On success, the joined bindings are stored with result 2 on the first back
                    // log row.
                    ncclog += $"update wh_back_log set  _updated = {DateTime.Now.Stamp()}, NccReturnNO = '" + EscapeSql(headkey) + "',NccResult=2  where _key='" + backLog.First()?.Key + "'; ";
                }
                if (MesGroup.VelriVex.ErpService.Required && stockInCode.NotEmpty())
                {
                    // Every pallet of the original apply, passed with the returned pallets and the
                    // stock-in code.
                    var list = Dao.getPackListbyApply(applyKey);
                    // A non-empty error ends the transaction with that text.
                    string error = new MesGroup.VelriVex.ErpService(Poly.GetFactory(Profile)).ErpStockRet(list, stockInCode, palletlist, out var returnOrderCode);
                    if (error.NotEmpty())
                    {
                        return error;
                    }
                    if (receiptDocNo.NotEmpty())
                    {
                        // Keyed by receipt code, so every back log of this request gets the return
                        // order code.
                        ncclog += $"update wh_back_log set  _updated = {DateTime.Now.Stamp()}, NccReturnNO = '{EscapeSql(returnOrderCode)}',NccResult=2 where code = '{receiptDocNo}'";
                    }
                }
                if (MesGroup.Velvetor.ErpService.Required)
                {
                    // Checked here too, since this ERP needs the time even when the NCC client is
                    // not required.
                    if (data.backTime.IsEmpty()) return "请选择退库时间";
                    var factory = Poly.GetFactory(Profile);
                    if (factory.IsNull()) { return "未获取到基地信息"; }
                    var user = new MesGroup.Account.User();
                    using (var a = new MesGroup.Account.Service())
                    {
                        // The acting user's workcode is sent to the ERP, and a null workcode
                        // becomes "".
                        user = a.GetUserByKey(userKey);
                    }
                    using var service = new MesGroup.Velvetor.ErpService(factory, Lang);
                    // The cancellation is built from the returned pallets, the department code and
                    // the return time.
                    var erpRes = service.CreateCancellRptSrv(palletlist, user.workcode ?? "", data.departmentCode ?? "", data.backTime);
                    if (!erpRes.Status)
                    {
                        // Thrown rather than returned, unlike the other failures in this lambda.
                        throw new Exception($"ERP接口返回错误：{erpRes.Msg}");
                    }
                    if (receiptDocNo.NotEmpty())
                    {
                        ncclog += $"update wh_back_log set  _updated = {DateTime.Now.Stamp()}, NccReturnNO = '{EscapeSql(erpRes.Data.DocNo ?? "")}',NccResult=2 where code = '{receiptDocNo}'";
                    }
                }
                return null;
            }, nameof(WhApplyService));

            // Runs whether or not the transaction succeeded, so NCC results are kept even on
            // failure.
            if (!ncclog.IsEmpty())
            {
                try { Execute(ncclog, false); } catch (Exception ex) { Logger.Write("NCC保存回写失败", ex.Message); }
            }
            if (msg1.NotEmpty())
            {
                Logger.Write(this, nameof(StockReturnOperation), msg1);
                return msg1;
            }
            return null;
        }
        //退库个人明细
        public List<ReturnMesData> ReturnMesData(string code)
        {
            // Return detail rows for a code within this Profile.
            var Dao = new WhApplyAccessor(Source, Lang);
            return Dao.ReturnMesData(code, Profile);
        }
        public List<StockReturnModel> ListStockReturn(string code)
        {
            // Returns for a code, read through the Dao property.
            return Dao.ListStockReturn(code);
        }
        public List<StockReturnDetailModel> ListStockReturnPallets(StockReturnOperationRequest request)
        {
            // Only request.code is used.
            return Dao.ListStockReturnPallets(request.code);
        }
        #endregion

        /// <summary>
        /// Looks up an apply by key first, then by apply id; an empty argument gives null.
        /// </summary>
        public WhApply GetApply(string keyOrID)
        {
            if (keyOrID.IsEmpty())
            {
                return null;
            }
            var entry = Dao.Get<WhApply>(keyOrID, 1);
            // WhApply converts to bool, and false means no live row had this key.
            if (!entry)
            {
                entry = Dao.GetApplyByID(keyOrID);
            }
            return entry;
        }

        public string SetApplyMigrated(string key, bool value)
        {
            // true is stored as 1 and false as 0.
            return Dao.SetApplyMigrated(key, value ? 1 : 0);
        }

        public List<MesGroup.Option.OptionBaseResponse> GetGroupListByGroup(string groupCode)
        {
            // Options of one group from the option service.
            return new MesGroup.Option.OptionService().GetGroupListByGroup(groupCode);
        }
        public PageItem<ROptionPageModel> GetRmOptionList(string Profile)
        {
            // The option page for a profile, called with "" and "1" as filters and one page of
            // 9999 rows.
            return new Rm.RmOptionsService().GetOptionsPage(Profile, "", "1", 1, 9999);
        }
        #endregion

        #region pallet
        /// <summary>
        /// 获取托盘内组件的详细信息
        /// </summary>
        /// <param name="packpallet">托盘码</param>
        public List<assembly_status> GetAssemblyInfoByPallet(string packpallet)
        {
            // Modules of a pallet as read for splitting.
            var Dao = new WhApplyAccessor(Source, Lang);
            return Dao.GetAssemblyInfoByPalletForDevan(packpallet);
        }
        /// <summary>
        /// 托盘拆分
        /// </summary>
        /// <param name="oldPallet">原托盘号</param>
        /// <param name="tableData">原托盘组件数据</param>
        /// <param name="newPallets">新托盘数据</param>
        public string PalletDevan(string oldPallet, List<assembly_status> tableData, List<PalletDevanNewInfo> newPallets, string userName, string userKey)
        {
            // Splits a pallet in one transaction. Each new pallet copies the old pallet's data
            // with its own number and count, the listed modules move to it, and the old pallet's
            // count shrinks.
            var accessor = new WhWarehouseAccessor(Source, Lang);
            var Dao = new WhApplyAccessor(Source, Lang);
            string msg = string.Empty;
            try
            {
                // The old pallet must exist before anything else is checked.
                var oldPalletInfo = Dao.GetPalletByCode(oldPallet);
                if (oldPalletInfo.IsNull())
                {
                    throw new Exception($"托盘拆箱--托盘号{oldPallet}未查询到在库信息");
                }
                // Every new number is checked before any write, so a clash stops the split with no
                // changes.
                foreach (var item in newPallets)
                {
                    var newpalletInfo = Dao.GetPalletByCode(item.palletNbr);
                    if (newpalletInfo.NotNull())
                    {
                        throw new Exception($"托盘拆箱--新托盘号{item.palletNbr}已经存在，不能执行拆箱。");
                    }
                }
                // Steps throw to abandon the transaction, and the catch below turns the exception
                // into the returned message.
                accessor.InTransaction(() =>
                {
                    string response = string.Empty;
                    foreach (var newpallet in newPallets)
                    {
                        // Module keys to move, quoted and joined for an IN list.
                        string serlist = string.Join("','", newpallet.serials.Select(S => EscapeSql(S.Key)));
                        // The new pallet starts in status 2 at the old pallet's warehouse and
                        // location, with its count equal to its module list.
                        WhPackPallets pn = new WhPackPallets
                        {
                            applyKey = oldPalletInfo.applyKey,
                            applyId = oldPalletInfo.applyId,
                            status = 2,
                            userName = oldPalletInfo.userName,
                            UserNick = oldPalletInfo.UserNick,
                            warehouse_name = oldPalletInfo.warehouse_name,
                            warehouse_key = oldPalletInfo.warehouse_key,
                            location_name = oldPalletInfo.location_name,
                            location_key = oldPalletInfo.location_key,
                            combine_key = "",
                            OldID = 0,
                            pallet_nbr = newpallet.palletNbr,
                            ord_code = oldPalletInfo.ord_code,
                            customer = oldPalletInfo.customer,
                            customerdesc = oldPalletInfo.customerdesc,
                            wks_id = oldPalletInfo.wks_id,
                            pallet_qty = newpallet.serials.Count(),
                            pack_date = oldPalletInfo.pack_date,
                            product_code = oldPalletInfo.product_code,
                            workorder = oldPalletInfo.workorder,
                            mark_label = oldPalletInfo.mark_label,
                            power_grade = oldPalletInfo.power_grade,
                            final_grade = oldPalletInfo.final_grade,
                            current_grade = oldPalletInfo.current_grade,
                            crys_type_desc = oldPalletInfo.crys_type_desc,
                            cell_qty = oldPalletInfo.cell_qty,
                            mod_spec_value = oldPalletInfo.mod_spec_value,
                            cell_color = oldPalletInfo.cell_color,
                            tpt_type = oldPalletInfo.tpt_type,
                            is_bond = oldPalletInfo.is_bond,
                            bonded_code = oldPalletInfo.bonded_code,
                            pitch_hole = oldPalletInfo.pitch_hole,
                            jbox_type = oldPalletInfo.jbox_type,
                            cell_crys_type_id = oldPalletInfo.cell_crys_type_id,
                            container_nbr = "",
                            shelve_code = oldPalletInfo.shelve_code,
                            workorder_original = oldPalletInfo.workorder_original,
                            packrule_string = oldPalletInfo.packrule_string,
                            product_code_original = oldPalletInfo.product_code_original,
                            power_grade_group_id = oldPalletInfo.power_grade_group_id,
                            mod_color = oldPalletInfo.mod_color,
                            end_time = oldPalletInfo.end_time,
                            pallet_station = oldPalletInfo.pallet_station,
                            frame_length_desc = oldPalletInfo.frame_length_desc,
                            FullNumber = oldPalletInfo.FullNumber,
                            Operators = oldPalletInfo.Operators,
                            stock_in_stamp = oldPalletInfo.stock_in_stamp,
                            family_code = oldPalletInfo.family_code,
                            product_desc = oldPalletInfo.product_desc,
                            CrKey = oldPalletInfo.CrKey
                        };
                        // Profile is copied after construction.
                        pn.Profile = oldPalletInfo.Profile;
                        response = accessor.Insert(pn, true);
                        // Logged before the insert result is checked.
                        Log("pallet", "成品托盘拆箱", oldPallet + "--" + newpallet.palletNbr, oldPalletInfo.Key, 0, nameof(PalletDevan), userKey);
                        if (response.NotEmpty())
                        {
                            throw new Exception($"托盘拆箱-新托盘号{newpallet.palletNbr}新增失败。");
                        }
                        // The update statements are gathered and run once after all new pallets
                        // are inserted, moving only the listed serials still on the old pallet.
                        msg += $"update [wh_assembly_status] set pallet_nbr = '{EscapeSql(newpallet.palletNbr)}',pallet_key = '{pn.Key}' where pallet_key = '{oldPalletInfo.Key}' and _key in ('{serlist}');";
                        // A split record keeps both pallet numbers and keys, with the new pallet
                        // serialized as JSON.
                        pallets_devan pallets_Devan = new pallets_devan
                        {
                            old_pallet = oldPallet,
                            old_pallet_key = oldPalletInfo.Key,
                            new_pallet = newpallet.palletNbr,
                            new_pallet_key = pn.Key,
                            new_pallets_info = Newtonsoft.Json.JsonConvert.SerializeObject(pn),
                            operator_key = userKey,
                            operator_name = userName,
                            _profile = Profile
                        };
                        response = accessor.Insert(pallets_Devan, true);
                        if (response.NotEmpty())
                        {
                            throw new Exception($"托盘拆箱记录{oldPallet}--{newpallet.palletNbr}新增失败。");
                        }
                    }
                    // All module moves run in one batch after every new pallet exists.
                    var result = accessor.Execute(msg, null);
                    if (!result.Success)
                    {
                        throw new Exception($"托盘拆箱--组件序列号更新失败。");
                    }
                    // The old pallet's count becomes the number of modules it keeps. Moved modules
                    // must already be left out of tableData.
                    oldPalletInfo.pallet_qty = tableData.Count();
                    // Saves the whole old pallet row with its new count.
                    response = accessor.Update(oldPalletInfo);
                    if (response.NotEmpty())
                    {
                        throw new Exception($"托盘拆箱--旧托盘号{oldPallet}托盘数量更新失败。");
                    }
                    return null;
                });
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion
        #region 新增方法
        /// <summary>
        /// Refuses the request when any pallet is an opening-balance import. On success, qcPallets
        /// is the empty list from the accessor.
        /// </summary>
        public string CheckQcPallets(string[] pallets, out List<string> qcPallets)
        {
            var Dao = new WhApplyAccessor(Source, Lang);
            qcPallets = new List<string>();
            // The accessor returns the numbers of opening-balance pallets among those given.
            var validlist = Dao.CheckQcPallets(pallets);
            // Any opening-balance pallet fails the whole request. qcPallets stays empty on
            // success.
            if (validlist.Count > 0)
            {
                return string.Join(",", validlist) + ":属于期初导入托盘，无法退库";
            }

            qcPallets = validlist;
            return null;
        }

        /// <summary>
        /// Departments whose subcompanyid1 equals the oa_id of the factory whose Profile matches
        /// this service's Profile. No matching factory or oa_id gives an empty list.
        /// </summary>
        public List<MesGroup.Business.Department> GetGroupDepartmentList(string profile)
        {
            var _factoryList = Poly.ListFactory().ToList();
            string companycode = _factoryList.FirstOrDefault(a => a.Profile == Profile)?.oa_id;
            var departmentList = new List<MesGroup.Business.Department>(0);
            if (companycode != null)
            {
                departmentList = new MesGroup.Business.Service().GetDepartment().Where(x => x.subcompanyid1 == companycode).ToList();
            }
            return departmentList;
        }

        /// <summary>
        /// True when the pallets belong to at most one apply, which is returned in applyData.
        /// </summary>
        public bool CheckPalletIsSameApplyNo(string[] pallets, out WhApply applyData)
        {
            applyData = null;
            /*支持同入库单的同时退库，先检查是否同一个凭证*/
            var Dao = new WhApplyAccessor(Source, Lang);
            // Apply numbers of the given pallets.
            var tags = Dao.QueryApplyNoByPallets(pallets);
            // Returns false when the pallets span more than one apply. An empty result makes
            // tags[0] throw.
            if (tags.Count() > 1)
            {
                return false;
            }
            // The apply is read by the single value returned above.
            applyData = Dao.getApplylist(tags[0]).FirstOrDefault();
            return true;
        }

        /// <summary>
        /// Sets the research project of an apply and saves it.
        /// </summary>
        public string ChangeStockInProject(StockInProjectModel model)
        {
            WhApplyAccessor WhApply = new WhApplyAccessor(Source, Lang);
            // getApplylist is called with the model's ApplyKey.
            var instock = WhApply.getApplylist(model.ApplyKey).FirstOrDefault();
            if (instock == null || instock.applyId.IsEmpty())
                return OneLanguageExtensions.First(Lang, 320061, "当前入库单不存在或已删除");

            instock.Project = model.Project;
            // Returns Update's error text, empty on success.
            return WhApply.Update(instock);
        }

        /// <summary>
        /// 替换托盘中的组件
        /// </summary>
        /// <param name="palletNbr"></param>
        /// <param name="oldSerialNbr"></param>
        /// <param name="newModule"></param>
        public void ReplaceModuleInPallet(string palletNbr, string oldSerialNbr, assembly_status newModule)
        {
            // Replacement is allowed only under one fixed profile.
            if (Profile != "jalvirio")
            {
                throw new InvalidOperationException($"Invalid operation. [ {nameof(Profile)} = {Profile} ]");
            }
            if (palletNbr.IsEmpty())
            {
                throw new ArgumentNullException(nameof(palletNbr));
            }
            if (oldSerialNbr.IsEmpty())
            {
                throw new ArgumentNullException(nameof(oldSerialNbr));
            }
            if (newModule == null)
            {
                throw new ArgumentNullException(nameof(newModule));
            }
            // One accessor serves every step inside the lock.
            var accessor = this.Dao;
            // The lock on the pallet number serializes replacements on the same pallet within this
            // process.
            StringLocker.InLock(palletNbr, () =>
            {
                // WhPackPallets converts to bool, and false means no pallet has this number.
                var pallet = accessor.GetPalletByCode(palletNbr);
                if (!pallet)
                {
                    throw new ArgumentException($"托盘【{palletNbr}】不存在。");
                }

                // The stored int status is cast to PalletStatus to get its description.
                var status = (PalletStatus)pallet.status;
                // Only statuses 0 to 4 allow a replacement.
                switch ((int)status)  //托盘必须处于这几种可操作状态
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:

                        break;

                    default:

                        var statusDesc = status.Desc();
                        throw new ArgumentException($"托盘【{palletNbr}】状态为【{statusDesc}】，无法替换组件。");
                }

                // Every module of the pallet, searched for the old serial number.
                var modules = accessor.GetAssemblyInfoByPallet(palletNbr);

                var oldModule = modules.Find(x => x.serial_nbr == oldSerialNbr);
                if (oldModule == null)
                {
                    throw new ArgumentException($"组件【{oldSerialNbr}】不存在。");
                }

                // The new module takes over the old one's apply, pallet, packing position and
                // material, so the pallet keeps the same layout.
                newModule.applyId = oldModule.applyId;
                newModule.pallet_key = oldModule.pallet_key;
                newModule.pallet_nbr = oldModule.pallet_nbr;
                newModule.pack_date = oldModule.pack_date;
                newModule.pack_seq = oldModule.pack_seq;
                newModule.pack_workorder = oldModule.pack_workorder;
                newModule.packrule_string = oldModule.packrule_string;
                newModule.materialCode = oldModule.materialCode;

                // The delete and the insert are done together, so a failed insert does not leave
                // the pallet one module short.
                Source.InTransaction(() =>
                {
                    // Throwing a SqlException inside the lambda abandons the transaction.
                    var message = accessor.Delete(oldModule);
                    if (message.NotEmpty())
                    {
                        throw new SqlException($"删除旧组件【{oldModule.serial_nbr}】失败：{message}");
                    }
                    message = accessor.Insert(newModule, true);
                    if (message.NotEmpty())
                    {
                        throw new SqlException($"添加新组件【{newModule.serial_nbr}】失败：{message}");
                    }
                });
            });
        }
        #endregion
    }
}
