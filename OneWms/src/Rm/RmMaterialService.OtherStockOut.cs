/*
 * Runs the raw-material "other stock out" bill workflow: confirming a bill, editing its entries,
 * deleting a whole bill or one entry, and sending a confirmed bill back to unconfirmed status.
 * Each public method opens a RmMaterialAccessor for the profile, reads the bill or entry, then
 * does its writes inside accessor.InTransaction. Each write is paired with an ROtherStockOutLog or
 * ROtherStockOutEntryLog row tagged with an action such as confirm, update, insert or delete.
 * Inserting an entry subtracts its stockout_qty from the batch stock, and deleting one adds it
 * back. When MeltezaNccClient.Required is set, confirmation posts the bill to the external system
 * and stores the returned keys on the confirm log, and deletion and send-back use those keys to
 * delete the external bill.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.Wms.Rm
{
    /// <summary>
    /// 原料物资服务。
    /// </summary>
    public partial class RmMaterialService : ServiceBase
    {
        #region 其他出库；确认出库；

        /// <summary>
        ///  原料出库确认出库
        /// </summary>
        /// <returns></returns>
        public string confirmStockOut(string profile, string billKey,string business_type_desc,string nccCode,string constructInProcess,string researchProject)
        {
            using RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang);
            // Filled by GetStockList through ref further down; only the list that call returns is
            // used here.
            int total = 0;
            ROtherStockOut info = accessor.Get<ROtherStockOut>(billKey);
            // Status "1" marks a confirmed bill, so a second confirmation is refused before any
            // lookup, stock check or external call happens.
            if (info.status == "1")
            {
                return "该出库单已确认出库，不能重复操作";
            }
            // Collects one anonymous body object per entry, in entry order; inside the transaction
            // it becomes the bodys array of the external request.
            List<Object> datalist = new List<Object>();
            Service accountService = new Service();
            // The operator's workcode fills coperatorid and billmaker in the request head.
            User userdata = accountService.GetUser(info.operator_code);
            User cbizid = new User();
            // For the valbenex profile no pick-user lookup is made and cbizid stays a fresh User
            // with an empty Name; any other profile looks the pick user up by work number first.
            if (profile != "valbenex")
            {
                cbizid = accountService.GetUser(info.pick_user);
            }
            else
            {
                cbizid.Name = "";
            }
            //为了表面姓名找不到工号的
            if (Extensions.IsNull(cbizid)) { 
                cbizid = accountService.GetUserByName(info.pick_user);
            }
            // Entries are loaded by the bill key through the partial class's own
            // GetROtherStockOutEntryList, not through the accessor directly.
            List<ROtherStockOutEntry> entrylist = GetROtherStockOutEntryList(profile,billKey);
            // The supplier list is fetched once and then searched per entry to turn a batch's
            // AgentSupplierId into a supplier code.
            var suppliersArr = new RmSupplierService().GetPage(profile);
            List<RMaterialBatch> batchList = new List<RMaterialBatch>();
            foreach (ROtherStockOutEntry item in entrylist)
            {
                // The batch accessor is created and disposed on each pass of the loop, because of
                // the using declaration inside the loop body.
                using var batchAccessor = new RmMaterialBatchAccessor(profile, Lang);
                // Only Item1 of the returned tuple is used; an entry whose batch is not found adds
                // nothing, so batchList can hold fewer items than entrylist.
                RMaterialBatch rMaterialBatch = batchAccessor.GetBatchInfoByNumber(item.batch_no, "", "false").Item1;
                if (rMaterialBatch != null)
                {
                    batchList.Add(rMaterialBatch);
                }

                RMaterial rmMaterialInfo = accessor.GetMaterialByCode(item.material_code);
                // A missing material ends the confirmation with a message, and nothing has been
                // written at this point.
                if (rmMaterialInfo.IsNull())
                {
                    return "物料不存在";
                }

                // The request bodies are built only when the external system is required;
                // otherwise datalist stays empty.
                if (MeltezaNccClient.Required)
                {
                    // Without a business code the loop throws rather than returning a message, so
                    // the caller receives an exception.
                    if (nccCode.IsEmpty()) { throw new Exception("没有指定业务类型。"); }
                    // When the entry's batch was not found, batch is null and the ?. chain leaves
                    // AgentSupplierId null, so SpCode falls back to an empty string.
                    var batch = batchList.Find(x => x.Number == item.batch_no);
                    var SpCode = suppliersArr.Find(x => x.Id == batch?.AgentSupplierId)?.Code??"";
                    // The code picks the body shape: "4I-Cxx-01" builds the general-out body, and
                    // both "4D-Cxx" codes share the material-out body. Any other code throws
                    // before any write.
                    switch (nccCode)
                    {
                        case "4I-Cxx-01":
                            // General-out body: both nassistnum and nnum carry the entry's
                            // stockout_qty, and dbizdate is the bill date formatted through Lucid,
                            // the same way as the head dates.
                            var VO1 = new
                            {
                                nassistnum = item.stockout_qty,
                                cinventoryid = item.material_code ?? "",
                                cprojectid = "",
                                cunitid = rmMaterialInfo.cunitid ?? "",
                                castunitid = rmMaterialInfo.castunitid ?? "",
                                vchangerate = rmMaterialInfo.vchangerate ?? "",
                                nnum = item.stockout_qty,
                                dbizdate = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false),
                                cprojecttaskid = "",
                                cworkorderid = "",
                                vbdef47 = business_type_desc??"",
                                vnbdef27 = researchProject??"",
                                vnbdef35= SpCode
                            };
                            datalist.Add(VO1);
                            break;
                        case "4D-Cxx-01":
                        case "4D-Cxx-02":
                            // Material-out body: cinventoryid prefers the batch's MaterialCode
                            // over the entry's material_code, and the same quantity fills three
                            // quantity fields.
                            var VO2 = new
                            {
                                cprojectphaseid = "",
                                cinventoryid = batch?.MaterialCode ?? item.material_code ?? "",
                                cunitid = rmMaterialInfo.cunitid ?? "",
                                castunitid = rmMaterialInfo.castunitid ?? "",
                                vchangerate = rmMaterialInfo.vchangerate ?? "",
                                nassistqty = item.stockout_qty,
                                nmnyindwhz = item.stockout_qty,
                                nqttallocatablenum = item.stockout_qty,
                                vnbdef35= SpCode,
                                cprojectid = "",
                                cprojecttaskid = "",
                                vbdef47 = business_type_desc??"",
                                vnbdef27=researchProject??"",
                                vbdef44=constructInProcess??"",
                                cworkorderid = ""
                            };
                            datalist.Add(VO2);
                            break;
                        default:
                            throw new Exception("指定了不支持的业务类型：" + nccCode);
                    }
                }
            }
            //要对 其他 入库单批次表String WhCde 做处理 不同仓库区域是不能同时出库的！
            if (MeltezaNccClient.Required)
            {
                // With the external system required, every batch must belong to one stock. For
                // example, StockIds A, A, B give two distinct values, and the bill is refused.
                var strlist=batchList.Select(x=> x.StockId);
                if (Apewer.TextUtility.Distinct(strlist).Count()>1)
                {
                    return "其他出库单明细中存在多个仓库的批次信息，请检查";
                }
            }

            // The stock row is found by the first batch's StockId in a single page of up to 99999
            // rows. First() throws when no entry found a batch, and Resstock.Code later becomes
            // pk_calbody.
            RStockRes Resstock = new RmStockAccessor(profile, Lang).GetStockList(1, 99999, "false", ref total).Find(x => x.Id ==batchList.First().StockId);
            // Gathers SQL update statements for the confirm log row inside the transaction; they
            // run only after InTransaction has returned.
            string ncclog = string.Empty;
            string result = accessor.InTransaction(() =>
            {
                // The in-memory bill is marked confirmed before the update, and the log built next
                // copies this new status.
                info.status = "1";
                if (accessor.Update<ROtherStockOut>(info).NotEmpty())
                {
                    return "修改单据状态失败";
                }

                // The confirm log copies the bill header, but pick_user takes the looked-up user's
                // Name rather than the raw pick_user value; for valbenex that is an empty string.
                ROtherStockOutLog datainfo = new ROtherStockOutLog()
                {
                    bill_no = info.bill_no,
                    bill_type = info.bill_type,
                    bill_date = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false),
                    area = info.area,
                    line_area = info.line_area,
                    business_type = info.business_type,
                    work_order = info.work_order,
                    department_code = info.department_code,
                    department_code_two = info.department_code_two,
                    pick_user = cbizid.Name,
                    operator_code = info.operator_code,
                    operator_name = info.operator_name,
                    status = info.status,
                    remark = info.remark,
                    action = "confirm",
                };
                // Insert returns error text on failure; on success datainfo.Key ties the external
                // response and the SQL updates to this log row.
                var logkey = accessor.Insert(datainfo);
                if (!logkey.IsEmpty()) { return logkey; }
                if (MeltezaNccClient.Required)
                {
                    //判断业务类型
                    var fac = GetFactoriesList().FirstOrDefault((Factory a) => a.Profile == profile)?.oa_companycode;
                    if (fac.IsNull() ) { return "未获取到厂区编码"; }

                    string strnccback = string.Empty;
                    string n_billDate = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false);
                    // Checked again here because the loop's check never runs when the bill has no
                    // entries.
                    if (nccCode.IsEmpty()) { throw new Exception("没有指定业务类型。"); }
                    switch (nccCode)
                    {
                        case "4I-Cxx-01":
                            // The head's department fields use department_code_two unless it is
                            // null or empty. For example, "" with department_code "D1" gives
                            // cdptid "D1".
                            var genearlType = new Object[] {
                                new
                                {
                                    head = new
                                    {
                                        pk_calbody=Resstock.Code,
                                        pk_corp=fac,
                                        cwarehouseid="001",
                                        dbilldate=n_billDate,
                                        coperatorid=userdata.workcode,
                                        fbillflag="2",
                                        dreceivedate=n_billDate,
                                        creceiptcorpid=cbizid.workcode,
                                        approver=cbizid.workcode,
                                        billmaker=userdata.workcode,
                                        dmakedate=n_billDate,
                                        vdef44=nccCode,
                                        cdptid=info.department_code_two.IsNull() || info.department_code_two.IsEmpty()? info.department_code:info.department_code_two,
                                        cdptvid=info.department_code_two.IsNull() || info.department_code_two.IsEmpty()? info.department_code:info.department_code_two,
                                        vdef39=cbizid.workcode,
                                        cgeneralhid=""
                                    },
                                    bodys = datalist.ToArray()
                                }
                            };
                            // PostJson returns the raw response text, which is parsed below.
                            strnccback = new MeltezaNccClient().PostJson("/nccloud/api/ic/generaloutext/savesign", genearlType);
                            break;
                        case "4D-Cxx-01":
                        case "4D-Cxx-02":
                            // The material-out head differs from the general-out one: it sends
                            // nccCode as cbiztype and adds vdef45 with the bill date, where the
                            // general-out head sends nccCode as vdef44.
                            var materialType =new Object[] {
                                new
                                {
                                    head = new
                                    {
                                        cwarehouseid="001",
                                        pk_corp=fac,
                                        pk_calbody=Resstock.Code,
                                        cprojecttaskid="",
                                        cbiztype=nccCode,
                                        dbilldate=n_billDate,
                                        coperatorid=userdata.workcode,
                                        vdef39=cbizid.workcode,
                                        cdptid= info.department_code_two.IsNull() || info.department_code_two.IsEmpty()? info.department_code:info.department_code_two,
                                        cdptvid= info.department_code_two.IsNull() || info.department_code_two.IsEmpty()? info.department_code:info.department_code_two,
                                        fbillflag="2",
                                        creceiptcorpid=cbizid.workcode,
                                        approver=cbizid.workcode,
                                        billmaker=userdata.workcode,
                                        dreceivedate=n_billDate,
                                        dmakedate=n_billDate,
                                        cgeneralhid="",
                                        vdef45=n_billDate
                                    },
                                    bodys =  datalist.ToArray()
                                }
                            };
                            strnccback = new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/savesign",materialType);
                            break;
                        default:
                            throw new Exception("指定了不支持的业务类型：" + nccCode);
                    }

                    // The raw response is bound to the log key before it is parsed, so failed and
                    // malformed responses are stored as well.
                    MeltezaNccClient.SaveBinding<ROtherStockOutLog>(datainfo?.Key, strnccback, "Profile = " + profile);
                    var nccbackjson = Json.From(strnccback);
                    // A response that Json.From cannot turn into a value ends the callback with a
                    // message.
                    if (!nccbackjson) { return "调用 NCC 失败：HTTP 响应为空。"; }

                    // A business failure from the external side is recorded for the log row as
                    // NccErrMsg with NccResult=3, and its message becomes the method's result.
                    // Single quotes are doubled to keep the SQL literal intact.
                    if (nccbackjson["success"] == "false")
                    {
                        var flaginfo = nccbackjson["message"].ToString();
                        ncclog += "update rm_other_stockout_log set NccErrMsg = '" + flaginfo.Replace("'", "''") + "',NccResult=3 where _key ='" + datainfo.Key + "'; ";
                        return flaginfo;
                    }

                    string docNo = "";
                    string message = "";
                    string cgeneralhid = ""; ;
                    try
                    {
                        var ncc_log = string.Empty;
                        // The response data names its head object "ic.GeneralOutHeadVO" or
                        // "ic.MaterialOutHeadVO"; both are renamed to "icMaterialOutHeadVO" so
                        // they bind to the iccData property, which cannot contain a dot.
                        if (nccCode== "4I-Cxx-01")
                        {
                            ncc_log = nccbackjson["data"].ToString().Replace("ic.GeneralOutHeadVO","icMaterialOutHeadVO");
                        }
                        else if (nccCode == "4D-Cxx-01" || nccCode == "4D-Cxx-02")
                        {
                            ncc_log = nccbackjson["data"].ToString().Replace("ic.MaterialOutHeadVO", "icMaterialOutHeadVO");
                        }
                        // Only the first element of the returned array is read; an empty array
                        // leaves both values empty.
                        iccData[] nccArr = Json.DeserializeArray<iccData>(ncc_log);
                        docNo = nccArr.FirstOrDefault()?.icMaterialOutHeadVO?.vbillcode ?? "";
                        cgeneralhid = nccArr.FirstOrDefault()?.icMaterialOutHeadVO?.cgeneralhid ?? "";
                    }
                    catch (Exception err)
                    {
                        message = err.Message;
                    }

                    // On success the log row gets an update stamp, the external bill number and
                    // the cgeneralhid key. DeleteROtherStockOut and SendROtherStockOut later read
                    // that key as NccCgeneralhid.
                    ncclog += $"update rm_other_stockout_log set  _updated = {DateTime.Now.Stamp()},  NccReturnNO = '" + docNo.Replace("'", "''") + "', NccCgeneralhid = '" + cgeneralhid.Replace("'", "''") + $"',NccResult=2,NccErrMsg = '{message.Replace("'", "''")}' where _key='" + datainfo.Key + "' ;";
                }

                return null;
            });
            // The queued updates run through the same accessor after InTransaction, for both the
            // success and the failure statements. An error here is only logged and does not change
            // the returned result.
            if (ncclog.NotEmpty())
            {
                try
                {
                    accessor.Execute(ncclog);
                }
                catch (Exception err)
                {
                    Logger.Write($"NCC保存回写失败", err.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// 修改其他出库单
        /// </summary>
        /// <returns></returns>
        public string UpdateOtherStockOut(string profile, ROtherStockOut info, ROtherStockOutEntry[] list)
        {
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang))
            {
                return accessor.InTransaction(() => {
                    // The header is updated first; if that fails, no log or entry work happens.
                    string result = accessor.UpdateOtherStockOut(info);
                    if (!result.IsEmpty())
                    {
                        return result;
                    }

                    // The update log copies the posted header, without department_code_two.
                    ROtherStockOutLog datainfo = new ROtherStockOutLog()
                    {
                        bill_no = info.bill_no,
                        bill_type = info.bill_type,
                        bill_date = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false),
                        area = info.area,
                        line_area = info.line_area,
                        business_type = info.business_type,
                        work_order = info.work_order,
                        department_code = info.department_code,
                        pick_user = info.pick_user,
                        operator_code = info.operator_code,
                        operator_name = info.operator_name,
                        status = info.status,
                        remark = info.remark,
                        action = "update",
                    };
                    string log = accessor.Insert(datainfo);
                    if (!log.IsEmpty())
                    {
                        return log;
                    }

                    // Every posted entry is validated. Only entries with no stored row (entryInfo
                    // null) are inserted and deducted, and existing entries are left unchanged.
                    foreach (ROtherStockOutEntry entry in list)
                    {
                        // bill_type 2 requires a negative quantity, so zero is refused too; the
                        // check throws instead of returning a message.
                        if (info.bill_type == 2 && entry.stockout_qty >= 0)
                        {
                            throw new Exception("退料数量应该为负数");
                        }

                        ROtherStockOutEntry entryInfo = accessor.Get<ROtherStockOutEntry>(entry.Key);
                        RMaterialBatch batchInfo = accessor.GetStockInBatch(entry.batch_no).FirstOrDefault();
                        if (batchInfo.IsNull())
                        {
                            return "查询不到批次" + entry.batch_no + "的信息";
                        }
                     
                        // The batch is read a second time to take its stock number; an empty
                        // result throws.
                        RMaterialBatch[] batchList = accessor.GetStockInBatch(entry.batch_no);
                        if (batchList.Count() == 0)
                        {
                            throw new Exception("批次不存在");
                        }
                        double pre_stock_num = batchList.First().StockNum;
                        if (info.bill_type == 2)
                        {
                            // For a return, in_entry_key points at the original issuing entry, and
                            // backlist holds earlier returns against it. For example, issued 10,
                            // earlier returns -3, and this entry -8 give 10 - 8 - 3 = -1, which
                            // throws.
                            List<ROtherStockOutEntry> backlist = accessor.GetROtherStockOutEntryListReturn(entry.in_entry_key);
                            ROtherStockOutEntry backInfo = accessor.Get<ROtherStockOutEntry>(entry.in_entry_key);
                            double entryRes = backlist.Count > 0 ? backlist.Sum(x => x.stockout_qty) : 0;//退回的数量
                            if (backInfo.stockout_qty + entry.stockout_qty+ entryRes < 0)
                            {
                                throw new Exception("退回数量不能超过发料数量");
                            }
                        }
                        double newstocknum = pre_stock_num;
                        if (entryInfo.IsNull())
                        {
                            // Stock must be at least the quantity. A negative return quantity
                            // passes whenever stock is not negative, and subtracting it raises
                            // stock: 5 minus -2 sets 7.
                            if (newstocknum > entry.stockout_qty || newstocknum == entry.stockout_qty)
                            {
                                // The entry is attached to the bill key before it is inserted, and
                                // its log copies this parent_key.
                                entry.parent_key = info.Key;
                                string entryResult = accessor.InsertOtherStockOutEntry(entry);
                                if (!entryResult.IsEmpty())
                                {
                                    return entryResult;
                                }

                                ROtherStockOutEntryLog entryLog = new ROtherStockOutEntryLog()
                                {
                                    parent_key = entry.parent_key,
                                    operator_code = info.operator_code,
                                    operator_name = info.operator_name,
                                    material_code = entry.material_code,
                                    material_type_name = entry.material_type_name,
                                    specification = entry.specification,
                                    stock_name = entry.stock_name,
                                    stock_loc_name = entry.stock_loc_name,
                                    stockout_qty = entry.stockout_qty,
                                    unit = entry.unit,
                                    batch_no = entry.batch_no,
                                    supplier = entry.supplier,
                                    remark = entry.remark,
                                    action = "insert",
                                };
                                string entrylog = accessor.Insert(entryLog, false);
                                if (!entrylog.IsEmpty())
                                {
                                    return entrylog;
                                }

                                // The batch stock is set to an absolute value computed from the
                                // earlier read: stock 20 with quantity 6 sets 14.
                                IExecute stockExecute = accessor.SetStockBatch(entry.batch_no, pre_stock_num - entry.stockout_qty);
                                if (!stockExecute.Success)
                                {
                                    return stockExecute.Message;
                                }
                            }
                            else
                            {
                                // The shortage message names the batch by OriginalBatchNo, not by
                                // the entry's batch_no.
                                return "批次【" + batchInfo.OriginalBatchNo + "】库存不足";
                            }
                        }
                    }

                    return null;

                });
            }
        }

        /// <summary>
        /// 删除出库单数据
        /// </summary>
        /// <returns></returns>
        public string DeleteROtherStockOut(string profile,string key,string billNo)
        {
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang))
            {
                // The bill key and the bill number must both match before anything is deleted.
                ROtherStockOut outInfo = accessor.Get<ROtherStockOut>(key);
                if (outInfo == null)
                {
                    return "该出库记录不存在或已删除";
                }
                if (!outInfo.bill_no.Equals(billNo))
                {
                    return "该记录与出库单据号不匹配";
                }
                // The bill's business_type is looked up as an rm_options key with _flag 1 to get
                // its ncc_code; with no match the code is empty and the external delete is refused
                // later.
                var optionData = accessor.Query<ROptions>("select * from rm_options where _flag = 1 and _key = '" + outInfo.business_type?.Replace("'", "''") + "'").ToList();
                // Entries are read before the transaction because they are deleted inside it but
                // are still needed for the logs and the stock restore.
                List<ROtherStockOutEntry> elist = GetROtherStockOutEntryList(profile,key); //根据主表主键查询出子集合
                List<ROtherStockOutLog> ncc_list = accessor.GetRmOtherStockOutLogList(profile,outInfo.bill_no);
                // The newest log with action "confirm" holds the external key. SendROtherStockOut
                // relabels such a log to "delete", so a sent-back confirmation is no longer picked
                // here.
                ROtherStockOutLog info = ncc_list.OrderByDescending(j => j.Created).Where(j => j.action == "confirm").FirstOrDefault();
                string nccCode = optionData?.FirstOrDefault()?.ncc_code ?? "";
                return accessor.InTransaction(() =>
                {
                    // The header row is deleted first, then a delete log is written from the copy
                    // read above.
                    string result = accessor.Delete<ROtherStockOut>(key);
                    if (!result.IsEmpty())
                    {
                        return result;
                    }

                    ROtherStockOutLog log = new ROtherStockOutLog()
                    {
                        bill_no = outInfo.bill_no,
                        bill_type = outInfo.bill_type,
                        bill_date = Convert.ToDateTime(outInfo.bill_date).Lucid(true, true, true, false),
                        area = outInfo.area,
                        line_area = outInfo.line_area,
                        business_type = outInfo.business_type,
                        work_order = outInfo.work_order,
                        department_code = outInfo.department_code,
                        pick_user = outInfo.pick_user,
                        operator_code = outInfo.operator_code,
                        operator_name = outInfo.operator_name,
                        status = outInfo.status,
                        remark = outInfo.remark,
                        action = "delete",
                    };
                    var outmain = accessor.Insert(log);
                    if (!outmain.IsEmpty()) { return outmain; }

                    // 删除明细
                    string entryResult = accessor.DeleteOtherStockOutEntry(key);
                    if (!entryResult.IsEmpty())
                    {
                        return "删除其他出库单物料失败：" + entryResult;
                    }

                    // 处理批次库存
                    foreach (ROtherStockOutEntry item in elist)
                    {
                            ROtherStockOutEntryLog entryLog = new ROtherStockOutEntryLog()
                            {
                                parent_key = item.parent_key,
                                operator_code = outInfo.operator_code,
                                operator_name = outInfo.operator_name,
                                material_code = item.material_code,
                                material_type_name = item.material_type_name,
                                specification = item.specification,
                                stock_name = item.stock_name,
                                stock_loc_name = item.stock_loc_name,
                                stockout_qty = item.stockout_qty,
                                unit = item.unit,
                                batch_no = item.batch_no,
                                supplier = item.supplier,
                                remark = item.remark,
                                action = "delete",
                            };
                            string entrylog= accessor.Insert(entryLog);
                            if (!entrylog.IsEmpty()) { return entrylog; }

                            List<RMaterialBatch> stockInBatch = accessor.GetStockInBatch(item.batch_no).ToList();
                            if (stockInBatch.Count == 0)
                            {
                                return "找不到批次信息";
                            }
                            IExecute batchExecute = accessor.SetStockBatch(item.batch_no, stockInBatch[0].StockNum + item.stockout_qty);
                            if (!batchExecute.Success)
                            {
                                return batchExecute.Message;
                            }
                    }
                    Logger.Write("开始对接其他出库单删除--WMS退回");
                // The external bill is deleted only for a confirmed bill, and only after the local
                // rows and stock have already been handled in this callback.
                if (MeltezaNccClient.Required && outInfo.status == "1")
                    {
                        // Without the key stored at confirmation, the external bill cannot be
                        // addressed, so the method stops with a message.
                        if (info.NccCgeneralhid.IsNull() || info.NccCgeneralhid.IsEmpty()) 
                        {
                            return "单据" + info.bill_no + "其他出库时未存储NCC其他出库单主键，不支持删除NCC" + info.NccReturnNO + "其他出库单。";
                        }

                        // The delete request carries the single stored key in a one-element resid
                        // array.
                        var NccCgeneralhidbody = new
                        {
                            resid = new List<string>() { info.NccCgeneralhid }.ToArray()
                        };
                        string deleteMaterialStr = "";
                        if (nccCode == "4I-Cxx-01")
                        {
                            deleteMaterialStr = new MeltezaNccClient().PostJson("/nccloud/api/ic/generaloutext/operation/delete", NccCgeneralhidbody);
                        }
                        else if (nccCode == "4D-Cxx-01" || nccCode == "4D-Cxx-02")
                        {
                            deleteMaterialStr = new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/operation/delete", NccCgeneralhidbody);
                        }
                        else
                        {
                            return "单据" + info.bill_no + "未查询到NCC单据类型，不支持删除NCC" + info.NccReturnNO + "其他出库单。";
                        }

                        var deleteMaterialData = Json.From(deleteMaterialStr);
                        // Any value other than "true", including a missing field, counts as a
                        // failed delete.
                        if (deleteMaterialData["success"] != "true")
                        {
                            var errMes = deleteMaterialData.ToString();
                            // The logged response text is cut at the errorStack marker so that
                            // only the part before the stack trace is kept; a marker at position 0
                            // or a missing one leaves the text whole.
                            int datum = errMes.IndexOf("\",\"errorStack\":\"", StringComparison.Ordinal);
                            if (datum > 0)
                            {
                                errMes = errMes.Substring(0, datum);
                            }
                            Logger.Write("删除其他出库对接NCC--WMS退回", "/nccloud/api/ic/generaloutext/operation/delete", "删除其他出库对接NCC", Json.From(NccCgeneralhidbody).ToString(), errMes);
                            return "退回其他出库对接NCC删除单据返回错误" + deleteMaterialData["message"].ToString();
                        }
                        Logger.Write("MES单据" + info.bill_no + "删除NCC其他入库单" + info.NccReturnNO + "成功--WMS删除");
                    }

                    return null;
                });
            }
        }

        /// <summary>
        /// 删除出库单子表(物料)数据
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string DeleteROtherStockOutEntry(string profile, string key,string opkey,string opname)
        {
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang))
            {
                // Deleting one entry needs its parent bill to be unconfirmed; a confirmed bill
                // must first go through SendROtherStockOut, which sets status "0".
                ROtherStockOutEntry outInfo = accessor.Get<ROtherStockOutEntry>(key);
                if (outInfo == null)
                {
                    return "该出库记录不存在或已删除";
                }
                var info = accessor.Get<ROtherStockOut>(outInfo.parent_key);
                if (info.status == "1")
                {
                    return "该出库单已确认出库，不可删除内容";
                }
                return accessor.InTransaction(() =>
                {
                    string result = accessor.Delete<ROtherStockOutEntry>(key);
                    if (!result.IsEmpty())
                    {
                        return result;
                    }

                    // The entry log records the operator passed in through opkey and opname, not
                    // the bill header's operator.
                    ROtherStockOutEntryLog log = new ROtherStockOutEntryLog()
                    {
                        parent_key = outInfo.parent_key,
                        operator_code = opkey,
                        operator_name = opname,
                        material_code = outInfo.material_code,
                        material_type_name = outInfo.material_type_name,
                        specification = outInfo.specification,
                        stock_name = outInfo.stock_name,
                        stock_loc_name = outInfo.stock_loc_name,
                        stockout_qty = outInfo.stockout_qty,
                        unit = outInfo.unit,
                        batch_no = outInfo.batch_no,
                        supplier = outInfo.supplier,
                        remark = outInfo.remark,
                        action = "delete",
                    };
                    string detail= accessor.Insert(log);
                    if (!detail.IsEmpty()) { return detail; }

                    List<RMaterialBatch> stockInBatch = accessor.GetStockInBatch(outInfo.batch_no).ToList();
                    if (stockInBatch.Count == 0)
                    {
                        return "找不到批次信息";
                    }
                    // The deleted quantity is added back to the batch's current stock, reversing
                    // the deduction made when the entry was inserted.
                    IExecute batchExecute = accessor.SetStockBatch(outInfo.batch_no, stockInBatch[0].StockNum + outInfo.stockout_qty);
                    if (!batchExecute.Success)
                    {
                        return batchExecute.Message;
                    }

                    return null;
                });
            }
        }

        /// <summary>
        /// 其他出库单 送检
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <param name="billNo"></param>
        /// <returns></returns>
        public string SendROtherStockOut(string profile, string key, string billNo)
        {
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang))
            {
                ROtherStockOut outInfo = accessor.Get<ROtherStockOut>(key);
                if (outInfo == null)
                {
                    return "该出库记录不存在或已删除";
                }
                if (!outInfo.bill_no.Equals(billNo))
                {
                    return "该记录与出库单据号不匹配";
                }
                // Only a confirmed bill can be sent back; the check runs before any lookup or
                // write.
                if (outInfo.status != "1")
                {
                    return "该记录当前状态下，无法进行退回操作。";
                }
                var optionData = accessor.Query<ROptions>("select * from rm_options where _flag = 1 and _key = '" + outInfo.business_type?.Replace("'", "''") + "'").ToList();
                List<ROtherStockOutLog> ncc_list = accessor.GetRmOtherStockOutLogList(profile,outInfo.bill_no);
                ROtherStockOutLog info = ncc_list.OrderByDescending(j => j.Created).Where(j => j.action == "confirm").FirstOrDefault();
                string nccCode = optionData?.FirstOrDefault()?.ncc_code ?? "";
                return accessor.InTransaction(() =>
                {
                    // Setting status "0" reopens the bill, so entries can be deleted and the bill
                    // confirmed again; batch stock is not touched.
                    outInfo.status = "0";
                    string result = accessor.Update<ROtherStockOut>(outInfo);
                    if (result.NotEmpty())
                    {
                        return result;
                    }

                    // The send-back log is copied from the latest confirm log rather than from the
                    // bill row, and it includes department_code_two.
                    ROtherStockOutLog log = new ROtherStockOutLog()
                    {
                        bill_no = info.bill_no,
                        bill_type = info.bill_type,
                        bill_date = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false),
                        area = info.area,
                        line_area = info.line_area,
                        business_type = info.business_type,
                        work_order = info.work_order,
                        department_code = info.department_code,
                        pick_user = info.pick_user,
                        operator_code = info.operator_code,
                        operator_name = info.operator_name,
                        status = "0", // 0代表送检 1代表确认出库
                        remark = info.remark,
                        action = "update",
                        department_code_two = info.department_code_two
                    };
                    var matlog= accessor.Insert(log);
                    if (matlog.NotEmpty()) { return matlog; }

                    // Relabelling the confirm log to "delete" keeps later confirm-log lookups from
                    // reusing its external key after that external bill is deleted below.
                    info.action = "delete";
                    var nccUpdate= accessor.Update(info);
                    if (nccUpdate.NotEmpty()) { return nccUpdate; }

                    Logger.Write("开始对接其他出库单删除--WMS退回");
                    // No status check is needed here because the method already refused any bill
                    // that was not confirmed.
                    if (MeltezaNccClient.Required)
                    {
                        if (info.NccCgeneralhid.IsNull() || info.NccCgeneralhid.IsEmpty())
                        {
                            return "单据" + info.bill_no + "其他出库时未存储NCC其他出库单主键，不支持删除NCC" + info.NccReturnNO + "其他出库单。";
                        }

                        var NccCgeneralhidbody = new
                        {
                            resid = new List<string>() { info.NccCgeneralhid }.ToArray()
                        };
                        string deleteMaterialStr = "";
                        if (nccCode == "4I-Cxx-01")
                        {
                            deleteMaterialStr = new MeltezaNccClient().PostJson("/nccloud/api/ic/generaloutext/operation/delete", NccCgeneralhidbody);
                        }
                        else if (nccCode == "4D-Cxx-01" || nccCode == "4D-Cxx-02")
                        {
                            deleteMaterialStr = new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/operation/delete", NccCgeneralhidbody);
                        }
                        else
                        {
                            return "单据" + info.bill_no + "未查询到NCC单据类型，不支持删除NCC" + info.NccReturnNO + "其他出库单。";
                        }

                        var deleteMaterialData = Json.From(deleteMaterialStr);
                        if (deleteMaterialData["success"] != "true")
                        {
                            var errMes = deleteMaterialData.ToString();
                            int datum = errMes.IndexOf("\",\"errorStack\":\"", StringComparison.Ordinal);
                            if (datum > 0)
                            {
                                errMes = errMes.Substring(0, datum);
                            }
                            Logger.Write("删除其他出库对接NCC--WMS退回", "/nccloud/api/ic/generaloutext/operation/delete", "删除其他出库对接NCC", Json.From(NccCgeneralhidbody).ToString(), errMes);
                            return "退回其他出库对接NCC删除单据返回错误" + deleteMaterialData["message"].ToString();
                        }
                        Logger.Write("MES单据" + info.bill_no + "删除NCC其他入库单" + info.NccReturnNO + "成功--WMS删除");
                    }

                    return null;
                });
            }
        }

        #endregion
    }


    #region NCC

    #region 领用出库
    /// <summary>
    /// Receives the head object of the confirmation response after its key is renamed; vbillcode is
    /// stored as NccReturnNO and cgeneralhid as NccCgeneralhid.
    /// </summary>
    public class icMaterialOutHeadVO
    {
        public string? vbillcode { get; set; }

        public string? cgeneralhid { get; set; }
    }

    /// <summary>
    /// One element of the response's data array, holding the renamed head object.
    /// </summary>
    public class iccData 
    {
        public icMaterialOutHeadVO? icMaterialOutHeadVO { get; set; }
    }

    #endregion

    #endregion
}
