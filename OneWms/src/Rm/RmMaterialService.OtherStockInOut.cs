/*
 * Deletes, returns and audits other stock-in bills, removes a single stock-in line, looks up
 * stock-in and stock-out records by batch number, reads other stock-out bills and creates them.
 * Every public method opens its own RmMaterialAccessor for the given profile and disposes it
 * before it returns. Deletion, return, line removal and out-bill creation run their database work
 * inside acc.InTransaction; the body returns null on success or an error message, and the method
 * passes that string back. When MeltezaNccClient.Required is set, those flows also call NCC HTTP
 * endpoints, chosen by the ncc_code of the ROptions row named by the bill's business_type. The
 * stock-in flows read the NCC header key from the newest 'confirm' row of rm_other_stockin_log;
 * out-bill creation writes its own 'confirm' row into rm_stockout_logs after NCC accepts the bill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIMETO.Wms.Services.Rm.Accessor;
using Apewer;
using Apewer.Hub;
using Apewer.Revised;
using Apewer.Source;
using One.MesGroup;

namespace One.Wms.Rm
{
    public partial class RmMaterialService : ServiceBase
    {
        /// <summary>
        /// 删除其他入库单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string DeleteOtherStockin(string profile, string key)
        {
            // One accessor object serves the reads below and the transaction body, and it is
            // disposed when the method returns.
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
            // key must name an existing bill, because res is dereferenced on the next statement.
            // The active lines (_flag = 1) are then loaded from rm_other_stockin_entry by
            // parent_key; a null bill Key is sent as an empty string.
            var res = acc.Get<ROtherStockin>(key);
            //获取入库子表
            var innerList = acc.Query<ROtherStockInEntry>("select * from rm_other_stockin_entry where _flag = 1 and parent_key = @parent_key", new Dictionary<string, object> { { "@parent_key", res.Key ?? "" } }).ToList();
            //获取批次物料信息
            var batchParams = new Dictionary<string, object>();
            // Builds one named parameter per line, so the batch numbers enter the IN list as
            // parameters and not as SQL text. Example: three lines give @batch_no0, @batch_no1 and
            // @batch_no2. A null batch_no is sent as an empty string.
            for (var i = 0; i < innerList.Count; i++)
            {
                batchParams.Add("@batch_no" + i, innerList[i].batch_no ?? "");
            }
            // With two lines the list reads "@batch_no0,@batch_no1". A bill with no lines gets the
            // literal '' instead, so the statement still parses.
            var batchNames = batchParams.Count > 0 ? string.Join(",", batchParams.Keys) : "''";
            // The batch rows are read once, before the transaction opens, and the loop inside it
            // works on this list. A batch number repeated across lines matches its row only once,
            // because IN ignores repeats.
            var batches = acc.Query<RMaterialBatch>($"select * from rm_material_batch where _flag = 1 and Number in ({batchNames})", batchParams).ToList();
            // All writes happen in this body. Its first non-empty message, or null, becomes ret.
            var ret = acc.InTransaction(() =>
                {
                    //记录删除日志
                    var log = new ROtherStockInLog()
                    {
                        bill_no = res.bill_no,
                        bill_type = res.bill_type,
                        bill_date = Convert.ToDateTime(res.bill_date).Lucid(),
                        receive_org = res.receive_org,
                        purchase_org = res.purchase_org,
                        business_type = res.business_type,
                        receive_dept = res.receive_dept,
                        purchase_dept = res.purchase_dept,
                        purchase_order = res.purchase_order,
                        operator_code = res.operator_code,
                        operator_name = res.operator_name,
                        status = res.status,
                        supplier_key = res.supplier_key,
                        supplier_name = res.supplier_name,
                        action = "delete"
                    };
                    // The 'delete' log row goes in first. It copies the header with its current
                    // status, which is read before the status is set to 2 below. A non-empty
                    // result from Insert is an error text and ends the body.
                    var r = acc.Insert(log, false);
                    if (r.NotEmpty())
                    {
                        return r;
                    }
                    // Batches are reset and NCC is contacted only when status is 1. Any other
                    // status goes straight to setting status 2.
                    if (res.status == 1)
                    {
                        // Every loaded batch must pass the test below. The first batch that fails
                        // ends the body with its number in the message, and later batches are not
                        // visited.
                        foreach (var batchInfo in batches)
                        {
                            // batchInfo is first used as a condition, which needs a bool
                            // conversion or operator true on its type. It then passes only with
                            // Status 5 and StockNum equal to FormerReceiveNum - ReceiveNum.
                            // Example: FormerReceiveNum 100, ReceiveNum 40 and StockNum 60 pass;
                            // StockNum 55 fails.
                            if (batchInfo && batchInfo.StockNum == batchInfo.FormerReceiveNum - batchInfo.ReceiveNum && batchInfo.Status == 5)
                            {
                                // The passing batch is kept, set to Status 6 with StockNum 0 and
                                // saved. DeleteOtherStockinEntry deletes the batch row instead.
                                batchInfo.Status = 6;
                                batchInfo.StockNum = 0;
                                var updateRet = acc.Update(batchInfo);
                                // A failed update stops the loop and returns its message.
                                if (updateRet.NotEmpty())
                                {
                                    return updateRet;
                                }
                            }
                            else
                            {
                                return "批次号" + batchInfo.Number + "已使用,无法删除";
                            }
                        }

                        // This line is logged before the NCC check, so it also appears when NCC is
                        // not required.
                        Logger.Write("开始对接其他入库单删除--WMS删除");
                        // With NCC off, the batch changes above and the status update below are
                        // the whole delete.
                        if (MeltezaNccClient.Required) //启用与NCC的接口
                        {
                            // business_type holds the key of an ROptions row. Its ncc_code picks
                            // the NCC delete endpoint, and a missing row stops the delete.
                            var ops = acc.Get<ROptions>(res.business_type);
                            if (ops == null)
                            {
                                return "删除其他入库单" + res.bill_no + "未获取到单据类型";
                            }

                            // This is the newest active 'confirm' log for the bill_no. The sort on
                            // _created desc makes FirstOrDefault the latest entry, and its
                            // NccCgeneralhid is the NCC key sent below.
                            var infoLogs = acc.Query<ROtherStockInLog>("select * from rm_other_stockin_log where _flag = 1 and action = 'confirm' and bill_no = @bill_no order by _created desc", new Dictionary<string, object> { { "@bill_no", res.bill_no ?? "" } }).ToList();
                            // With no such log, or a null or empty key, nothing can be sent and
                            // the delete stops. The message uses ?. because the list may be empty.
                            if (infoLogs.Count == 0 || infoLogs.FirstOrDefault().NccCgeneralhid.IsNull() || infoLogs.FirstOrDefault().NccCgeneralhid.IsEmpty())
                            {
                                return "单据" + res.bill_no + "其他入库时时未存储NCC其他入库单主键，不支持删除NCC" + infoLogs.FirstOrDefault()?.NccReturnNO + "其他入库单。";
                            }
                            //删除NCC其他入库
                            var reqinfo = new u<string[]>(new string[] { infoLogs.FirstOrDefault().NccCgeneralhid });
                            // res2 receives the raw JSON reply from whichever endpoint is called.
                            var res2 = "";
                            // ncc_code "46" or "46-Cxx-08" calls the productinext delete path, and
                            // "4A" calls generalinext. Any other code is refused before any
                            // request is made. Both calls send the stored header key as a
                            // one-element string array.
                            if (ops.ncc_code == "46" || ops.ncc_code == "46-Cxx-08")
                            {
                                res2 = new MeltezaNccClient().PostJson("/nccloud/api/ic/productinext/operation/delete", reqinfo);
                            }
                            else if (ops.ncc_code == "4A")
                            {
                                res2 = new MeltezaNccClient().PostJson("/nccloud/api/ic/generalinext/operation/delete", reqinfo);
                            }
                            else
                            {
                                return "删除其他入库单" + res.bill_no + "查到不允许操作的单据类型";
                            }

                            // The reply's success field is compared as the text "true". Any other
                            // value is treated as a failure.
                            var retmodel2 = Json.From(res2);
                            if (retmodel2["success"] != "true")
                            {
                                var logres = retmodel2.ToString();
                                // The text is cut where the errorStack field begins so the log
                                // keeps only the part before it. IndexOf returns -1 when that
                                // field is absent, and the > 0 test then leaves the text whole.
                                var sortg = logres.IndexOf("\",\"errorStack\":\"");
                                if (sortg > 0)
                                {
                                    logres = logres.Substring(0, sortg);
                                }
                                // The log gets the request JSON and the trimmed reply. The
                                // returned message adds NCC's own message field.
                                Logger.Write("删除其他入库对接NCC--WMS删除", "/nccloud/api/ic/generalinext/operation/delete", "删除其他入库对接NCC", Json.From(reqinfo).ToString(), logres);
                                return "退回其他入库对接NCC删除单据返回错误" + retmodel2["message"];
                            }
                            else
                            {
                                // On success only a log line is written, and the flow continues to
                                // the local status update.
                                Logger.Write("MES单据" + res.bill_no + "删除NCC其他入库单" + infoLogs.FirstOrDefault().NccReturnNO + "成功--WMS删除");
                            }
                        }
                    }
                    // Whatever branch ran above, the bill row is kept and updated to status 2, not
                    // removed.
                    res.status = 2;
                    var statusRet = acc.Update(res);
                    // An empty result from Update means success, so null is returned. Any other
                    // text is the error.
                    if (statusRet.IsEmpty())
                    {
                        return null;
                    }
                    return statusRet;
                });

            // A null or empty ret both come back as null, so callers see null for success.
            if (!ret.IsEmpty())
            {
                return ret;
            }

            return null;
            }
        }

        /// <summary>
        /// 退回其他入库单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string ReturnOtherStockin(string profile, string key)
        {
            // Unlike deletion, the bill is read inside the transaction, and no batch rows are
            // touched.
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
            // This method returns what the transaction body returns.
            var result = acc.InTransaction(() =>
             {
                 // key must name an existing bill, because res is used directly.
                 var res = acc.Get<ROtherStockin>(key);
                 // The status becomes 0 whatever it was before. It is saved first, so the log
                 // below records 0.
                 res.status = 0; //退回
                 var ret = acc.Update(res);
                 if (!ret.IsEmpty())
                 {
                     return ret;
                 }
                 // These are the active 'confirm' logs for the bill, newest first. They are
                 // retired below, and the same list also supplies the NCC key.
                 var records = acc.Query<ROtherStockInLog>("select * from rm_other_stockin_log where _flag = 1 and action = 'confirm' and bill_no = @bill_no order by _created desc", new Dictionary<string, object> { { "@bill_no", res.bill_no ?? "" } }).ToList();
                 // Every confirm log gets Flag 2 before the whole list is saved in one Update
                 // call. The in-memory list keeps its items, so records.FirstOrDefault() still
                 // works further down.
                 foreach (var item in records)
                 {
                     item.Flag = 2;
                 }
                 // Updating a list returns a result object read through Success and Message, where
                 // single-record calls here return a string.
                 var execute = acc.Update(records);
                 if (!execute.Success)
                 {
                     return execute.Message;
                 }
                 // The 'update' log copies the header after the status change, so it stores status
                 // 0.
                 var log = new ROtherStockInLog()
                 {
                     bill_no = res.bill_no,
                     bill_type = res.bill_type,
                     bill_date = Convert.ToDateTime(res.bill_date).Lucid(),
                     receive_org = res.receive_org,
                     purchase_org = res.purchase_org,
                     business_type = res.business_type,
                     receive_dept = res.receive_dept,
                     purchase_dept = res.purchase_dept,
                     purchase_order = res.purchase_order,
                     operator_code = res.operator_code,
                     operator_name = res.operator_name,
                     status = res.status,
                     supplier_key = res.supplier_key,
                     supplier_name = res.supplier_name,
                     action = "update"
                 };
                 // An insert error ends the body before NCC is contacted.
                 var r = acc.Insert(log, false);
                 if (r.NotEmpty())
                 {
                     return r;
                 }

                 // The local changes above are already made in this transaction by the time NCC is
                 // called.
                 Logger.Write("开始对接其他入库单删除--WMS退回");
                 if (MeltezaNccClient.Required) //启用与NCC的接口
                 {
                     // This is the same ROptions lookup as in deletion, and a missing row stops
                     // the return.
                     var ops = acc.Get<ROptions>(res.business_type);
                     if (ops == null)
                     {
                         return "删除其他入库单" + res.bill_no + "未获取到单据类型";
                     }
                     // records is sorted by _created desc, so its first entry is the newest
                     // confirm log. A missing entry or an empty NccCgeneralhid stops the return.
                     if (records.Count == 0 || records.FirstOrDefault().NccCgeneralhid.IsNull() || records.FirstOrDefault().NccCgeneralhid.IsEmpty())
                     {
                         return "单据" + res.bill_no + "其他入库时时未存储NCC其他入库单主键，不支持删除NCC" + records.FirstOrDefault()?.NccReturnNO + "其他入库单。";
                     }
                     //删除NCC其他入库
                     var reqinfo = new u<string[]>(new string[] { records.FirstOrDefault().NccCgeneralhid });
                     var res2 = "";
                     // The endpoint choice mirrors DeleteOtherStockin: "46" or "46-Cxx-08" go to
                     // productinext, "4A" goes to generalinext, and other codes are refused.
                     if (ops.ncc_code == "46" || ops.ncc_code == "46-Cxx-08")
                     {
                         res2 = new MeltezaNccClient().PostJson("/nccloud/api/ic/productinext/operation/delete", reqinfo);
                     }
                     else if (ops.ncc_code == "4A")
                     {
                         res2 = new MeltezaNccClient().PostJson("/nccloud/api/ic/generalinext/operation/delete", reqinfo);
                     }
                     else
                     {
                         return "删除其他入库单" + res.bill_no + "查到不允许操作的单据类型";
                     }
                     var retmodel2 = Json.From(res2);
                     // A reply whose success field is not "true" produces a non-null message,
                     // which becomes the method's result.
                     if (retmodel2["success"] != "true")
                     {
                         var logres = retmodel2.ToString();
                         var sortg = logres.IndexOf("\",\"errorStack\":\"");
                         if (sortg > 0)
                         {
                             logres = logres.Substring(0, sortg);
                         }
                         Logger.Write("删除其他入库对接NCC--WMS退回", "/nccloud/api/ic/generalinext/operation/delete", "删除其他入库对接NCC", Json.From(reqinfo).ToString(), logres);
                         return "退回其他入库对接NCC删除单据返回错误" + retmodel2["message"];
                     }
                     else
                     {
                         Logger.Write("MES单据" + res.bill_no + "删除NCC其他入库单" + records.FirstOrDefault().NccReturnNO + "成功--WMS退回");
                     }
                 }
                 // null means the return finished, including when NCC is not required.
                 return null;
             });
            return result;
            }
        }

        /// <summary>
        /// 删除其他入库关联物料
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <param name="opkey"></param>
        /// <param name="opname"></param>
        /// <returns></returns>
        public string DeleteOtherStockinEntry(string profile, string key, string opkey, string opname)
        {
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
                // Loads one stock-in line by key. A missing line returns a message before any
                // transaction starts.
                var info = acc.Get<ROtherStockInEntry>(key);
                if (info == null)
                {
                    return "该入库记录不存在或已删除";
                }

                // Any out record that names this batch as its stock-in batch blocks removal. The
                // check runs before logging, so a refused call writes no log row.
                var outList = acc.GetStockOutByStockInBatch(info.batch_no);
                if (outList.Length > 0)
                {
                    return "该批次已存在出库记录，无法删除";
                }

                // The 'delete' log copies the line's fields plus the operator given as opkey and
                // opname. It is built outside the transaction and inserted as the first step
                // inside it.
                var log = new ROtherStockInEntryLog()
                {
                    parent_key = info.parent_key,
                    operator_code = opkey,
                    operator_name = opname,
                    material_code = info.material_code,
                    stock_key = info.stock_key,
                    stock_name = info.stock_name,
                    stock_loc_key = info.stock_loc_key,
                    stock_loc_name = info.stock_loc_name,
                    receivable_qty = info.receivable_qty,
                    stockin_qty = info.stockin_qty,
                    batch_no = info.batch_no,
                    supplier_key = info.supplier_key,
                    supplier = info.supplier,
                    quality_keep_number = info.quality_keep_number,
                    quality_keep_unit = info.quality_keep_unit,
                    remark = info.remark,
                    action = "delete"
                };
                return acc.InTransaction(() =>
                {
                    // An insert error ends the body before the batch is checked.
                    var ret = acc.Insert(log, false);
                    if (ret.NotEmpty())
                    {
                        return ret;
                    }

                    //获取物料信息
                    var batchAcc = new RmMaterialBatchAccessor(profile, Lang);
                    // The batch is read through a separate RmMaterialBatchAccessor, and only Item1
                    // of the returned tuple is used. The arguments "" and "false" are passed as
                    // they stand.
                    var batchInfo = batchAcc.GetBatchInfoByNumber(info.batch_no, "", "false").Item1;
                    // A missing batch ends the body with a message.
                    if (batchInfo.IsNull())
                    {
                        return "批次号不存在";
                    }
                    // This is the same test as in DeleteOtherStockin, without the conversion
                    // check. Example: FormerReceiveNum 80, ReceiveNum 30 and StockNum 50 pass;
                    // StockNum 45 fails.
                    if (batchInfo.StockNum == batchInfo.FormerReceiveNum - batchInfo.ReceiveNum && batchInfo.Status == 5)
                    {
                        //可删除
                        var deleted = acc.Delete<RMaterialBatch>(batchInfo.Key);
                        if (deleted.NotEmpty())
                        {
                            return deleted;
                        }
                    }
                    else
                    {
                        // A batch that fails the test blocks removal, and the line row stays.
                        return "批次号已使用";
                    }

                    // The line row is deleted last, after its batch, and that result string is the
                    // body's result.
                    return acc.Delete<ROtherStockInEntry>(key);
                });
            }
        }

        /// <summary>
        /// 审核确认其他入库
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <param name="status">1：审核通过 0：审核不通过</param>
        /// <returns></returns>
        public string AuditOtherStockin(string profile, string key, int status)
        {
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
                // Opens the accessor, passes key and status to its AuditOtherStockin, and returns
                // the string it gives back.
                return acc.AuditOtherStockin(key, status);
            }
        }

        /// <summary>
        /// 获取其他入库单相关信息
        /// </summary>
        /// <param name="batchNo">批次</param>
        /// <returns></returns>
        public StockInInfoRes GetOtherStockInInfo(string profile, string batchNo)
        {
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
                // Returns null when the accessor finds no stock-in info for the batch.
                var res = acc.GetStockInInfoByBatchNo(batchNo);
                if (res == null)
                {
                    return null;
                }

                //供应商
                var supplierInfo = GetSuppliersList().ToDictionary(a => a.Id);
                // Supplier holds an Id before this line and a name after it. An Id not in the list
                // becomes an empty string.
                res.Supplier = supplierInfo.ContainsKey(res.Supplier) ? supplierInfo[res.Supplier].Name : "";

                //该批次的已出库数量
                var stockOutList = acc.GetStockOutByStockInBatch(batchNo);
                // StockoutQty is the sum of stockout_qty over every out record for this batch.
                // With no records the sum is 0.
                res.StockoutQty = stockOutList.Sum(a => a.stockout_qty);
                return res;
            }
        }

        /// <summary>
        /// Returns every stock-in row for a batch, with supplier and agent supplier Ids replaced by
        /// names and codes. Returns null when the accessor does.
        /// </summary>
        public List<StockInInfoRes2> GetStockInListByBatchNo(string profile, string batchNo)
        {
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
                var res = acc.GetStockInListByBatchNo(batchNo);
                if (res == null)
                {
                    return null;
                }

                //供应商
                var supplierInfo = GetSuppliersList().ToDictionary(a => a.Id);
                foreach (var item in res)
                {
                    // Supplier changes from an Id to a name, or to an empty string when the Id is
                    // unknown.
                    item.Supplier = supplierInfo.ContainsKey(item.Supplier) ? supplierInfo[item.Supplier].Name : "";
                    // SupplierCode is found by matching that new name back against the supplier
                    // list, so it depends on the line above. With no match, Find returns a default
                    // pair whose Key is null, and the code becomes empty. If two suppliers share a
                    // name, the first one in dictionary order supplies the code.
                    item.SupplierCode = supplierInfo.ToList().Find(x => x.Value.Name == item.Supplier).Key == null ? "" : supplierInfo.ToList().Find(x => x.Value.Name == item.Supplier).Value.Code;
                    // AgentSupplier is looked up directly by Id, so its name and code come from
                    // one record. Both are empty when the Id is unknown.
                    var agentSupplier = supplierInfo.ContainsKey(item.AgentSupplier) ? supplierInfo[item.AgentSupplier] : null;
                    item.AgentSupplier = agentSupplier?.Name ?? "";
                    item.AgentSupplierCode = agentSupplier?.Code ?? "";
                }
                return res;
            }
        }


        /// <summary>
        /// Returns the out rows for a batch and material code, resolving suppliers the same way as
        /// GetStockInListByBatchNo but without agent suppliers.
        /// </summary>
        public List<StockInInfoRes> GetStockOutListByBatchNo(string profile, string batchNo, string materialCode)
        {
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
                var res = acc.GetStockOutListByBatchNo(batchNo, materialCode);
                if (res == null)
                {
                    return null;
                }

                //供应商
                var supplierInfo = GetSuppliersList().ToDictionary(a => a.Id);
                foreach (var item in res)
                {
                    item.Supplier = supplierInfo.ContainsKey(item.Supplier) ? supplierInfo[item.Supplier].Name : "";
                    // The code is again matched by the name written on the line above.
                    item.SupplierCode = supplierInfo.ToList().Find(x => x.Value.Name == item.Supplier).Key == null ? "" : supplierInfo.ToList().Find(x => x.Value.Name == item.Supplier).Value.Code;
                }
                return res;
            }
        }

        /// <summary>
        /// 获取其他出库单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public ROtherStockOut GetROtherStockOut(string profile, string key)
        {
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
                // model is used without a null check, so key must name an existing bill.
                var model = acc.GetROtherStockOut(key);
                // The bill's business_type is matched against the _key of rm_options. A null type
                // is queried as an empty string.
                var ops = acc.Query<ROptions>("select * from rm_options where _key = @key", new Dictionary<string, object> { { "@key", model.business_type ?? "" } }).ToList();
                // When a row is found, its ncc_code and Code fill nccCode and business_code.
                // Otherwise nccCode is set to empty and business_code keeps what the accessor
                // loaded.
                if (ops.Count() > 0)
                {
                    model.nccCode = ops[0].ncc_code;
                    model.business_code = ops[0].Code;
                }
                else
                {
                    model.nccCode = "";
                }
                return model;
            }
        }

        public List<ROtherStockOut> GetROtherStockOutByBillno(string profile, string billno)
        {
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
                // Passes billno to the accessor and returns its list unchanged.
                return acc.GetROtherStockOutByBillno(billno);
            }
        }

        /// <summary>
        /// 获取其他出库单明细
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<ROtherStockOutEntry> GetROtherStockOutEntryList(string profile, string key)
        {
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
                // Passes the bill key to the accessor and returns its line list unchanged.
                return acc.GetROtherStockOutEntryList(key);
            }
        }

        /// <summary>
        /// 新增其他出库单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="info"></param>
        /// <param name="list"></param>
        /// <param name="business_type_desc">其他出库类型</param>
        /// <param name="nccCode"></param>
        /// <param name="constructInProcess">在建工程</param>
        /// <param name="researchProject">研发/项目名称</param>
        /// <param name="docfm">是否进行领料权限管控</param>
        /// <param name="billinfokey">返回的主表info的key</param> 
        /// <returns></returns>
        public string InsertOtherStockOut(string profile, ROtherStockOut info, ROtherStockOutEntry[] list, string business_type_desc, string nccCode, string constructInProcess, string researchProject, bool docfm, out string billinfokey)
        {
             // An out parameter must be assigned on every path, including the early returns below.
             // billinfokey gets the new header key only after the transaction runs.
             billinfokey = "";
            // pageIndex is passed by ref to GetStockList below.
            var pageIndex = 0;
            var user = new One.MesGroup.Account.Service();
            // userdata is the account for operator_code. A return line later requires its Name to
            // match the operator of the latest matching pick.
            var userdata = user.GetUser(info.operator_code);
            // cbizid starts as a blank User, so the "valbenex" branch has an object whose Name it
            // can clear.
            One.MesGroup.Account.User cbizid = new One.MesGroup.Account.User();
            // Profile "valbenex" does not need a pick user, and its pick user nick is set to
            // empty. Every other profile must name a pick user who has an account.
            if (profile != "valbenex" && info.pick_user.IsEmpty())
            {
                return "请选择领用人";
            }
            if (profile != "valbenex")
            {
                // Every other profile replaces the blank object with the account named by
                // pick_user.
                cbizid = user.GetUser(info.pick_user);
                if (cbizid.IsNull())
                {
                    return "未找到领用人账号信息";
                }
            }
            else
            {
                cbizid.Name = "";
            }
            // pick_user_nick is set on info before the insert, so the header stores the pick
            // user's name or an empty string.
            info.pick_user_nick = cbizid.Name;

            // batchList holds the batch record for each line, gathered before the transaction.
            // Lines whose batch is not found are left out here and are caught inside the
            // transaction by the lookup on batch_no.
            List<RMaterialBatch> batchList = new List<RMaterialBatch>();
            foreach (var item in list)
            {
                // A new RmMaterialBatchAccessor is created for each line, and only Item1 of its
                // result is used.
                var info2 = new RmMaterialBatchAccessor(profile, Lang).GetBatchInfoByNumber(item.batch_no, "", "false");
                if (info2.Item1 != null)
                {
                    batchList.Add(info2.Item1);
                }
                // For bill_type 2 every line's stockout_qty must be negative. Zero or a positive
                // value throws rather than returning a message, and nothing has been written yet
                // at that point.
                if (info.bill_type == 2)
                {
                    if (item.stockout_qty >= 0)
                    {
                        throw new Exception("退料数量应该为负数");
                    }
                }
            }
            if (One.MesGroup.MeltezaNccClient.Required)
            {
                // With NCC required, all found batches must share one StockId, so lines from two
                // different stores stop the call. Lines whose batch was not found take no part in
                // this check.
                if (TextUtility.Distinct(batchList.Select(x => x.StockId)).Count() > 1)
                {
                    return "其他出库单明细中存在多个仓库的批次信息，请检查";
                }
            }
            // Loads up to 99999 stores in one page and picks the first whose Name and Code equal
            // the header's stock_name and stock_code. The result is null when none match, which
            // matters later unless nccCode is "36".
            var stockList = new RmStockAccessor(profile, Lang).GetStockList(1, 99999, "false", ref pageIndex).Find(delegate (RStockRes cc) { return cc.Name == info.stock_name && cc.Code == info.stock_code; });
            // This accessor serves the transaction and the log retry that follows it.
            using (var acc = new RmMaterialAccessor(profile, Lang))
            {
                // The lambda captures ncclog and ncclogParams. They are set only when the
                // rm_stockout_logs insert fails inside the transaction, so that insert can be run
                // again after the transaction ends.
                var ncclog = string.Empty;
                Dictionary<string, object> ncclogParams = null;
                var ret = acc.InTransaction(() =>
               {
                   // The header is inserted first so its Key exists when the lines copy it into
                   // parent_key.
                   var ins = acc.Insert(info, false);
                   if (ins.NotEmpty())
                   {
                       return ins;
                   }
                    //物料子表
                    foreach (var item in list)
                   {
                       // Lines are checked in order, and the first failing line ends the body with
                       // a message. Lines before it have already been inserted in this
                       // transaction.
                       if (item.stockin_time.IsEmpty())
                       {
                           return "领用物料生产日期不能为空";
                       }
                       // The batch is matched by number in the list read before the transaction.
                       // Two lines with the same batch_no get the same object, so both StockNum
                       // changes build on each other.
                       var batch = batchList.Find(delegate (RMaterialBatch bb) { return bb.Number == item.batch_no; });
                       if (batch == null)
                       {
                           return "批次号：" + item.batch_no + profile + "不存在.";
                       }
                       // Status 3, or any status above 5, blocks the movement.
                       if (batch.Status > 5 || batch.Status == 3)
                       {
                           return "批次号" + item.batch_no + "当前状态不允许出库.";
                       }
                       // Lines of bill_type 2 get extra checks that depend on nccCode.
                       if (info.bill_type == 2)
                       {
                           // nccCode "36" requires batch Status 7, and "37" and "38" require
                           // Status 8. All three divide line_no by 10, so 20 becomes 2. Any other
                           // code skips the status check and keeps line_no.
                           switch (nccCode)
                           {
                               case "36":
                                   if (batch.Status != 7)
                                   {
                                       return "批次号" + item.batch_no + "当前状态不允许退料，退料批次需状态为带出库.";
                                   }
                                   item.line_no = item.line_no / 10;
                                   break;
                               case "37":
                                   if (batch.Status != 8)
                                   {
                                       return "批次号" + item.batch_no + "当前状态不允许退料，退料批次需状态为已领用.";
                                   }
                                   item.line_no = item.line_no / 10;
                                   break;
                               case "38":
                                   if (batch.Status != 8)
                                   {
                                       return "批次号" + item.batch_no + "当前状态不允许退料，退料批次需状态为已领用.";
                                   }
                                   item.line_no = item.line_no / 10;
                                   break;
                           }
                           // Loads the pick log lines for this batch, newest first by _created.
                           List<ROtherStockOutEntry> olotherList = acc.GetPickMaterialLogListByBatchNo(item.batch_no).OrderByDescending(x => x._created).ToList();
                           // Keeps only entries whose business_type_desc equals this line's type
                           // with "-退料" removed, so a line typed "X-退料" matches entries typed "X".
                           // Replace removes every occurrence of that text, not only a trailing
                           // one.
                           List<ROtherStockOutEntry> totolist = olotherList.Where(x => x.business_type_desc == item.business_type_desc.Replace("-退料", "")).ToList();
                           // No matching entry means the batch has no pick under that type, and
                           // the return is refused.
                           if (totolist.Count == 0)
                           {
                               return "批次号" + item.batch_no + "未被领出，不允许退料";
                           }
                           // The newest matching entry's operator_name must equal the name on the
                           // operator_code account looked up at the start.
                           if (userdata.Name != totolist[0].operator_name)
                           {
                               return "批次号" + item.batch_no + "领出或退料人不匹配，不允许退料";
                           }
                       }
                       // invergin is the sign of stockout_qty: negative, zero or positive.
                       var invergin = item.stockout_qty.CompareTo(0);
                       // A negative quantity adds its absolute value to StockNum: StockNum 10 with
                       // stockout_qty -3 gives 13. Any positive quantity adds exactly 1, whatever
                       // its size: StockNum 10 with quantity 5 gives 11.
                       if (invergin < 0)
                       {
                           batch.StockNum = batch.StockNum - item.stockout_qty; //退料前没有减1
                       }
                       else
                       {
                           batch.StockNum = batch.StockNum + 1; //领料前没有减1
                       }
                       // The zero test comes after the StockNum change, but it returns before the
                       // batch is saved, so that change stays in memory.
                       if (invergin == 0)
                       {
                           return "退领数量不能为0";
                       }
                       // A missing store is allowed only when nccCode is "36".
                       if (stockList == null && nccCode != "36")
                       {
                           return "批次物料仓库不存在,请检查仓库数据.";
                       }
                       // For other codes, a missing location named stock_loc_name is created under
                       // the store's Key, with receive_dept as prsty and serial "C-" plus the
                       // name. Example: location A1 gets serial C-A1.
                       if (nccCode != "36" && acc.GetStorageLocationByNameKey(item.stock_loc_name, stockList.Key) == null)
                       {
                           RStorageLocationSave storeInfo = new RStorageLocationSave()
                           {
                               name = item.stock_loc_name,
                               prsty = info.receive_dept,
                               stockey = stockList.Key,
                               serial = "C-" + item.stock_loc_name
                           };
                           // The location is saved through a separate RmStorageLocationAccessor,
                           // and a non-empty result is returned as the error.
                           var store = new RmStorageLocationAccessor(profile, Lang).SaveStorageLocation(storeInfo);
                           if (store.NotEmpty())
                           {
                               return store;
                           }
                       }
                       // The batch is saved with its new StockNum before its line is inserted.
                       var upd = acc.Update(batch);
                       if (upd.NotEmpty())
                       {
                           return upd;
                       }

                       // Each line takes parent_key from the new header's Key, read through the
                       // Record cast. It also copies business_type, bill_type, mono, cono,
                       // serides, props1 and props2 from the header, and batch_id links it to the
                       // batch row.
                       item.parent_key = ((Apewer.Source.Record)info).Key;
                       item.business_type = info.business_type;
                       item.bill_type = info.bill_type;
                       item.mono = info.mono;
                       item.cono = info.cono;
                       item.serides = info.serides;
                       item.props1 = info.props1;
                       item.props2 = info.props2;
                       item.batch_id = batch.Key;

                       var ins2 = acc.Insert(item);
                       if (ins2.NotEmpty())
                       {
                           // The insert error is returned with a suffix naming the failed line
                           // insert.
                           return ins2 + "退领物料插入失败.";
                       }
                   }

                    //处理NCC接口
                    if (MeltezaNccClient.Required)
                   {
                       // The NCC step starts only after every line passed and was inserted. From
                       // here on, a returned message still ends the body after all those local
                       // writes.
                       Logger.Write("开始对接ncc:其他出库单物料领用和退料保存WMS" + info.bill_no);
                       // ops supplies the organisation values and the ncc_code for the business
                       // type. optionslog, read from the same key below, fills billtypedata,
                       // businesstype and BizForm.
                       ROptions ops = acc.Get<ROptions>(info.business_type);
                       if (ops == null)
                       {
                           return "业务类型仓库单据类型获取失败";
                       }
                       // supplist holds the distinct supplier_code values of the lines, which can
                       // include null or empty ones; supperlist below drops those.
                       var supplist = list.Select(x => x.supplier_code).Distinct().ToList();
                       var nccuserlist = UserJSON.GetUserJSON().ToList();
                       // NCC users and department documents are loaded in full and searched by
                       // name further down.
                       var deptdoclist = new RmOutsourcingPlanAccessor(profile, Lang).GetDrptDocList();
                       // billtypecode decides the supplier rule, the extra 4A data and the NCC
                       // save endpoint.
                       var billtypecode = ops.ncc_code;
                       // getstore.Key becomes pk_stordoc in the request header.
                       var getstore = acc.GetStorageInfo(info.stock_code);
                       var optionslog = acc.Get<ROptions>(info.business_type);
                       if (optionslog == null)
                       {
                           return "未查到" + info.business_type_desc + "类别";
                       }
                       var supperlist = supplist.Where(x => !string.IsNullOrEmpty(x)).ToList();
                       // For "46" and "46-Cxx-08", the non-empty supplier codes must be either
                       // none or the single code "0". Example: {} and {"0"} pass, while {"S1"} and
                       // {"S1","S2"} fail. For "4A", up to 10 distinct codes pass.
                       if (((billtypecode == "46" || billtypecode == "46-Cxx-08") && ((supperlist.Count != 1 && supperlist.Count != 0) || ((supperlist.Count == 1 && supperlist.FirstOrDefault() != "0")))) ||
                           (billtypecode == "4A" && supperlist.Count > 10))
                       {
                           return "*一张单据明细行子表供应商只能是单个，或者是无供应商";
                       }
                       // The two class entries are sent as u9numclass only when billtypecode is
                       // "4A". Every other code sends an empty array.
                       var u9NumClasscode = new CodeBasClassV62();

                       //标记为其他入库单或汇总
                       u9NumClasscode.pk_corp = ops.ncc_company;
                       u9NumClasscode.code = "CBD";
                       // datevalue is the current local date as eight digits: year, month and day.
                       u9NumClasscode.datevalue = DateTime.Now.ToString("yyyyMMdd");
                       u9NumClasscode.datatype = "Date";
                       u9NumClasscode.ischeck = "N";
                       u9NumClasscode.issum = "N";
                       u9NumClasscode.classname = "日期";
                       u9NumClasscode.isunstandardcode = "N";
                       u9NumClasscode.classid = "3";
                       var u9NumClasscode2 = new CodeBasClassV62();
                       u9NumClasscode2.pk_corp = ops.ncc_company;
                       u9NumClasscode2.code = "CBX";
                       u9NumClasscode2.datatype = "Other";
                       u9NumClasscode2.ischeck = "Y";
                       u9NumClasscode2.issum = "N";
                       u9NumClasscode2.classname = "核算方式";
                       u9NumClasscode2.isunstandardcode = "N";
                       u9NumClasscode2.classid = "1";
                       //汇总
                       if (supplist.Count > 1 && supperlist.FirstOrDefault() != "0")
                       {
                           // The summary name is chosen when supplist has more than one distinct
                           // value, counting null or empty codes, and the first non-empty code is
                           // not "0".
                           u9NumClasscode2.name = "内销-领料(汇总)";
                       }
                       else
                       {
                           u9NumClasscode2.name = "内销-领料";
                       }
                       //入库、退库单
                       var infoLogs = acc.Query<RmStockOutLog>("select * from rm_stockout_logs where _flag = 1 and action = 'confirm' and bill_no = @bill_no order by create_date desc", new Dictionary<string, object> { { "@bill_no", info.bill_no ?? "" } }).ToList();
                       // infoLogs are this bill's active 'confirm' rows in rm_stockout_logs,
                       // newest first by create_date. With none, bill_type 1 and bill_type 2 are
                       // refused, and any other bill_type continues. In the return branch with
                       // "36", infoLogs[0].NccCgeneralhid becomes pk_out_stordoc.
                       if (infoLogs.Count() < 1)
                       {
                           if (info.bill_type == 1)
                           {
                               return "其他入库单" + info.bill_no + "没找原本的入库单记录，不支持退库。";
                           }
                           if (info.bill_type == 2)
                           {
                               return "其他出库单日志" + info.bill_no + "没找原本的出库单记录，不支持退料。";
                           }
                       }
                       //领料部门
                       var deptdoc = deptdoclist.Where(x => x.text == info.pick_dept).FirstOrDefault();
                       // The department is matched by text against pick_dept. A missing match
                       // stops the call only when requisitioned is 1.
                       if (info.requisitioned == 1 && deptdoc == null)
                       {
                           return "单据" + info.bill_no + "未获取到部门档案信息,请检查" + info.pick_dept + "部门档案设置";
                       }
                       //领料人
                       var nccUser = nccuserlist.Where(x => x.Name == info.pick_user).FirstOrDefault();
                       // The NCC user is matched by Name against pick_user. A missing match stops
                       // the call only when requisitioned is 1.
                       if (info.requisitioned == 1 && nccUser == null)
                       {
                           return "单据" + info.bill_no + "未获取到领料人或操作人系统信息,请检查" + info.pick_user + "领料人操作用户";
                       }
                       //任务单号
                       List<RmOutStockinLogs> outbilllog = null;
                       // When Docprops2 is the text "临时单号", the work order is fetched with mono
                       // and Docprops2. An empty list stops the call, and the first entry's
                       // MESOTID fills vdef1. Otherwise outbilllog stays null and vdef1 is empty.
                       if (info.Docprops2 == "临时单号")
                       {
                           outbilllog = JSON.PostJSON<Sys_parameters, List<RmOutStockinLogs>>("MESWMSInterface/公共服务/根据MES单号查询工单/api/MesWMSInterfaceService/GetMoBomTaskAndWorkInfoes", new Sys_parameters()
                           {
                               mono = info.mono,
                               cono = null,
                               tono = null,
                               serides = null,
                               props1 = null,
                               props2 = info.Docprops2,
                               valuedate = null,
                           });
                           if (outbilllog.Count == 0)
                           {
                               Logger.Write("对接NCC领料拉取时拉取不到工单号", info.bill_no);
                               return "无法获取匹配工单 传入信息" + info.mono + info.Docprops2;
                           }
                       }
                       // nccCgeneralhid is set only in the requisitioned branch and is stored as
                       // NccCgeneralbid in the log row.
                       string nccCgeneralhid = null;
                       //推送对接领料
                       if (info.requisitioned == 1)
                       {
                           // requisitioned 1 takes this branch, and any other value takes the else
                           // branch below. Both build the same NCCDTO shape, but here outrealnum
                           // keeps the sign of stockout_qty.
                           NCCDTO getstockinandotherList = new NCCDTO();
                           // Any exception while building, sending or parsing reaches the catch
                           // below and is returned as a message.
                           try
                           {
                               string strTime = DateTime.Now.Ticks.ToString();
                               // This authcode uses only the tick count. GetAuthCodeJSON2 replaces
                               // it once the body is complete.
                               getstockinandotherList.authcode = MesNccHelper.GetAuthCodeJSON(strTime);
                               getstockinandotherList.body = new Body()
                               {
                                   userjson = new UserJSON()
                                   {
                                       User_Code = nccUser.Code,
                                   },

                                   datacenter = profile,
                                   head = new BodyOhter()
                                   {
                                       pk_calbody = ops.ncc_s_adminorg,
                                       pk_corp = ops.ncc_company,
                                       pk_cubasdoc = supperlist.FirstOrDefault() == "0" ? "0" : supplist.FirstOrDefault(),
                                       pk_deptdoc = deptdoc.id,
                                       pk_in_calbody = billtypecode == "4A" ? ops.ncc_s_adminorg : "",
                                       pk_in_stordoc = "",
                                       pk_out_calbody = "",
                                       pk_psndoc = nccUser.Mapping,
                                       cbilltypecode = billtypecode,
                                       pk_stordoc = getstore.Key,
                                       vdef9 = researchProject,
                                       billtypedata = optionslog.Code == null ? billtypecode : optionslog.Code,
                                       businesstype = optionslog.Code2,
                                       vdef1 = outbilllog == null ? string.Empty : outbilllog[0].MESOTID,
                                   },
                                   source = info.sys_name,
                                   u9numclass = billtypecode == "4A" ? new CodeBasClassV62[] { u9NumClasscode, u9NumClasscode2 } : new CodeBasClassV62[] { },

                                   bodys = list.Select(x =>
                                   {
                                       // Each line becomes one body row, and outrealnum is rounded
                                       // to 2 places, so 1.234 becomes 1.23. ts and t_ts join the
                                       // current Unix milliseconds with the first line's line_no
                                       // as four digits, so every row gets the same suffix;
                                       // line_no 3 adds 0003. pk_supply_stordoc is empty for "4A",
                                       // "0" when the first distinct code is "0", and otherwise
                                       // the line's own supplier_code.
                                       return new OECPinventoryout()
                                       {
                                           sourceautoid = x._created.ToString("yyyy-MM-dd HH:mm:ss"),
                                           carriertransnum = 1,
                                           pk_material = x.material_code,
                                           vbatchcode = x.batch_no,
                                           outrealnum = Math.Round(x.stockout_qty, 2),
                                           vbomversion = x.bomversion,
                                           vprojectphasecode = x.vprojectPhaseCode,
                                           vbmemo = constructInProcess,
                                           ts = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() + Convert.ToInt32(list.Select(y => y.line_no).FirstOrDefault()).ToString("0000"),
                                           pk_in_calbody = "",
                                           pk_in_stordoc = "",
                                           pk_out_calbody = "",
                                           pk_in_stocksum = "",
                                           pk_in_stordoc_res = "",
                                           pk_out_stocksum = "",
                                           pk_out_stordoc_res = "",
                                           pk_supply_stordoc = billtypecode == "4A" ? "" : supplist.FirstOrDefault() == "0" ? "0" : x.supplier_code,
                                           pk_consumer_calbody = billtypecode == "4A" ? optionslog.BizForm : "",
                                           pk_consumer_stordoc = billtypecode == "4A" ? ops.ncc_s_adminorg : "",
                                           pk_pstate = "",
                                           t_ts = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() + Convert.ToInt32(list.Select(y => y.line_no).FirstOrDefault()).ToString("0000"),
                                       };
                                   }).ToArray()
                               };
                               // pk_cgeneralhid is read from the header just built, and the
                               // initializer above does not set it.
                               nccCgeneralhid = getstockinandotherList.body.head.pk_cgeneralhid;

                               // For "36", vdef20 is chosen by sys_name. An unlisted sys_name
                               // returns a message before anything is sent.
                               if (billtypecode == "36")
                               {
                                   switch (info.sys_name)
                                   {
                                       case "MES":
                                           getstockinandotherList.body.head.vdef20 = "MES领料出库";
                                           break;
                                       case "PDS":
                                           getstockinandotherList.body.head.vdef20 = "PDS领料出库";
                                           break;
                                       case "OPT":
                                           getstockinandotherList.body.head.vdef20 = "OPT领料出库";
                                           break;
                                       case "WA3":
                                           getstockinandotherList.body.head.vdef20 = "WA3领料出库";
                                           break;
                                       case "WLES":
                                           getstockinandotherList.body.head.vdef20 = "WLES退料入库";
                                           break;
                                       case "IQC":
                                           getstockinandotherList.body.head.vdef20 = "IQC进料检验不合格";
                                           break;
                                       default:
                                           return "物料存储接口类型只有MES/PDS/OPT/WA3，不允许其他类型";
                                   }
                               }
                               string strTime2 = DateTime.Now.Ticks.ToString();
                               // The final authcode is computed after vdef20 is set, so it is
                               // built from the finished body.
                               getstockinandotherList.authcode = MesNccHelper.GetAuthCodeJSON2(strTime2, getstockinandotherList.body);
                               Logger.Write(($"开始上传NCC出库单" + info.bill_no + "退料！"));
                               // The endpoint follows billtypecode: "36" uses transfeeout, "37"
                               // transferout, "46" or "46-Cxx-08" productouthead, and "38"
                               // salesout. Any other code, "4A" included, uses generaloutnext.
                               string res = new MeltezaNccClient().PostJson(billtypecode == "36" ? "/nccloud/api/ic/transfeeout/operation/save" :
                                   (billtypecode == "37" ? "/nccloud/api/ic/transferout/operation/save" : (billtypecode == "46" || billtypecode == "46-Cxx-08" ? "/nccloud/api/ic/productouthead/operation/save" :
                                    (billtypecode == "38" ? "/nccloud/api/ic/salesout/operation/save": "/nccloud/api/ic/generaloutnext/operation/save"))), (object)getstockinandotherList);

                               // res3 is a compact JSON copy of the body, used only in the error
                               // log.
                               var res3 = Json.From(getstockinandotherList.body, TextStyle.Compact);
                               var res1 = res.ToString();
                               // An empty reply is treated as an error and stops the body.
                               if (res1 == "")
                               {
                                   Logger.Write("NCC出库单据" + info.bill_no + "正常返回为空", getstockinandotherList.body, Json.From(res));
                                   return "其他出库单对接NCC异步接口返回空。";
                               }
                               var retmodel = Json.From(res);
                               // success must read "true". Otherwise the trimmed reply is logged
                               // with the body and a generic error is returned.
                               if (retmodel["success"] != "true")
                               {
                                   var logres = retmodel.ToString();
                                   var sortg = logres.IndexOf("\",\"errorStack\":\"");
                                   if (sortg > 0)
                                   {
                                       logres = logres.Substring(0, sortg);
                                   }
                                   Logger.Write("Mes出库单" + info.bill_no + "对接NCC返回错误" + retmodel["message"], res3, logres);
                                   return "出库单对接NCC返回错误";
                               }
                               // The NCC bill number is read from data[0].body.bodys[0].vbillcode,
                               // and the same path fills NccReturnNO below.
                               Logger.Write(("Mes出库单" + info.bill_no + "对接NCC成功单号:" + retmodel["data"][0]["body"]["bodys"][0]["vbillcode"])); ;
                               //日志保存
                               var logSql = @"insert into rm_stockout_logs(bill_no, bill_type, bill_date, stock_key,stock_code,stock_name,business_type,business_type_desc,business_code,bill_status,
                                   pick_dept_key,pick_dept,pick_dept_nick,pick_user_key,pick_user,pick_user_nick,activity_code,activity_key,activity_name, operator_code,operator_name,remark,sys_name,NccCgeneralhid,NccCgeneralbid,NccReturnNO,action)
                                   values (@bill_no,@bill_type,@bill_date,@stock_key,@stock_code,@stock_name,@business_type,@business_type_desc,@business_code,@bill_status,
                                   @pick_dept_key,@pick_dept,@pick_dept_nick,@pick_user_key,@pick_user,@pick_user_nick,@activity_code,@activity_key,@activity_name,@operator_code,
                                   @operator_name,@remark,@sys_name,@NccCgeneralhid,@NccCgeneralbid,@NccReturnNO,'confirm');";
                               // The log row is written with SQL and parameters, not a record
                               // insert, and action is fixed to 'confirm'. The NccCgeneralhid
                               // column gets nccCode and NccCgeneralbid gets the header value
                               // captured above, both as strings.
                               var logParams = new Dictionary<string, object>
                               {
                                   { "@bill_no", Convert.ToString(info.bill_no) },
                                   { "@bill_type", info.bill_type },
                                   { "@bill_date", Convert.ToString(info.bill_date) },
                                   { "@stock_key", Convert.ToString(info.stock_key) },
                                   { "@stock_code", Convert.ToString(info.stock_code) },
                                   { "@stock_name", Convert.ToString(info.stock_name) },
                                   { "@business_type", Convert.ToString(info.business_type) },
                                   { "@business_type_desc", Convert.ToString(info.business_type_desc) },
                                   { "@business_code", Convert.ToString(info.business_code) },
                                   { "@bill_status", info.status },
                                   { "@pick_dept_key", Convert.ToString(info.pick_dept_key) },
                                   { "@pick_dept", Convert.ToString(info.pick_dept) },
                                   { "@pick_dept_nick", Convert.ToString(info.pick_dept_nick) },
                                   { "@pick_user_key", Convert.ToString(info.pick_user_key) },
                                   { "@pick_user", Convert.ToString(info.pick_user) },
                                   { "@pick_user_nick", Convert.ToString(info.pick_user_nick) },
                                   { "@activity_code", Convert.ToString(info.activity_code) },
                                   { "@activity_key", Convert.ToString(info.activity_key) },
                                   { "@activity_name", Convert.ToString(info.activity_name) },
                                   { "@operator_code", Convert.ToString(info.operator_code) },
                                   { "@operator_name", Convert.ToString(info.operator_name) },
                                   { "@remark", Convert.ToString(info.remark) },
                                   { "@sys_name", Convert.ToString(info.sys_name) },
                                   { "@NccCgeneralhid", Convert.ToString(nccCode) },
                                   { "@NccCgeneralbid", Convert.ToString(nccCgeneralhid) },
                                   { "@NccReturnNO", Convert.ToString(retmodel["data"][0]["body"]["bodys"][0]["vbillcode"]) }
                               };
                               try
                               {
                                   // A failure here does not end the body. The SQL and parameters
                                   // are kept in ncclog and ncclogParams, the body goes on toward
                                   // null, and the insert runs once more after the transaction.
                                   acc.Execute(logSql, logParams);
                               }
                               catch (Exception e)
                               {
                                   ncclog = logSql;
                                   ncclogParams = logParams;
                                   Logger.Write("rm_stockout_logs保存失败" + e.Message);
                               }

                           }
                           catch (Exception e)
                           {
                               // An exception during the NCC work is logged and returned with its
                               // message, ending the body.
                               Logger.Write("MES出库单" + info.bill_no + "对接NCC异常" + e.Message);
                               return "MES出库单" + info.bill_no + "对接NCC异常1。" + e.Message;
                           }
                       }
                       //推送退料
                       else
                       {
                           //NCC其他出库/转仓/调拨出库/材料出库单/销售单退料
                           NCCDTO getstockinandotherList = new NCCDTO();
                           // The return branch sends absolute quantities and a ts suffix from each
                           // line's own line_no. For "36" it also fills the out side from ops and
                           // the newest confirm log.
                           try
                           {
                               string strTime = DateTime.Now.Ticks.ToString();
                               getstockinandotherList.authcode = MesNccHelper.GetAuthCodeJSON(strTime);
                               getstockinandotherList.body = new Body()
                               {
                                   userjson = new UserJSON()
                                   {
                                       User_Code = nccUser.Code,
                                   },
                                   datacenter = profile,
                                   head = new BodyOhter()
                                   {
                                       pk_calbody = ops.ncc_s_adminorg,
                                       pk_corp = ops.ncc_company,
                                       pk_cubasdoc = supperlist.FirstOrDefault() == "0" ? "0" : supplist.FirstOrDefault(),
                                       pk_deptdoc = deptdoc.id,
                                       pk_in_calbody = billtypecode == "4A" ? ops.ncc_s_adminorg : "",
                                       pk_in_stordoc = "",
                                       pk_out_calbody = billtypecode == "36" ? ops.ncc_s_adminorg : "",
                                       pk_out_stordoc = billtypecode == "36" ? infoLogs[0].NccCgeneralhid : "",
                                       pk_psndoc = nccUser.Mapping,
                                       cbilltypecode = billtypecode,
                                       pk_stordoc = getstore.Key,
                                       vdef9 = researchProject,
                                       billtypedata = optionslog.Code == null ? billtypecode : optionslog.Code,
                                       businesstype = optionslog.Code2,
                                       vdef1 = outbilllog == null ? string.Empty : outbilllog[0].MESOTID,
                                   },
                                   source = info.sys_name,
                                   u9numclass = billtypecode == "4A" ? new CodeBasClassV62[] { u9NumClasscode, u9NumClasscode2 } : new CodeBasClassV62[] { },

                                   bodys = list.Select(x =>
                                   {
                                       // outrealnum is the absolute rounded quantity, so -2.456
                                       // becomes 2.46. vstoreplacename falls back to "C-NT" when
                                       // stock_loc_name is empty. ts and t_ts use this line's own
                                       // line_no, so 12 adds 0012. For "4A" the in-side
                                       // organisation and store are filled; other codes leave them
                                       // empty.
                                       return new OECPinventoryout()
                                       {
                                           sourceautoid = x._created.ToString("yyyy-MM-dd HH:mm:ss"),
                                           carriertransnum = 1,
                                           pk_material = x.material_code,
                                           vbatchcode = x.batch_no,
                                           outrealnum = Math.Abs(Math.Round(x.stockout_qty, 2)),
                                           vbomversion = x.bomversion,
                                           vprojectphasecode = x.vprojectPhaseCode,
                                           vbmemo = constructInProcess,
                                           ts = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() + Convert.ToInt32(x.line_no).ToString("0000"),
                                           vstoreplacename = x.stock_loc_name.IsEmpty() ? "C-NT" : x.stock_loc_name,
                                           pk_in_calbody = billtypecode == "4A" ? ops.ncc_s_adminorg : "",
                                           pk_in_stordoc = billtypecode == "4A" ? getstore.Key : "",
                                           pk_out_calbody = "",
                                           pk_in_stocksum = "",
                                           pk_in_stordoc_res = "",
                                           pk_out_stocksum = "",
                                           pk_out_stordoc_res = "",
                                           pk_supply_stordoc = "",
                                           pk_pstate = "",
                                           t_ts = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() + Convert.ToInt32(x.line_no).ToString("0000"),
                                       };
                                   }).ToArray()
                               };

                               // Uses the same vdef20 table as the pick branch, and an unlisted
                               // sys_name also stops the call.
                               if (billtypecode == "36")
                               {
                                   switch (info.sys_name)
                                   {
                                       case "MES":
                                           getstockinandotherList.body.head.vdef20 = "MES领料出库";
                                           break;
                                       case "PDS":
                                           getstockinandotherList.body.head.vdef20 = "PDS领料出库";
                                           break;
                                       case "OPT":
                                           getstockinandotherList.body.head.vdef20 = "OPT领料出库";
                                           break;
                                       case "WA3":
                                           getstockinandotherList.body.head.vdef20 = "WA3领料出库";
                                           break;
                                       case "WLES":
                                           getstockinandotherList.body.head.vdef20 = "WLES退料入库";
                                           break;
                                       case "IQC":
                                           getstockinandotherList.body.head.vdef20 = "IQC进料检验不合格";
                                           break;
                                       default:
                                           return "物料存储接口类型只有MES/PDS/OPT/WA3，不允许其他类型";
                                   }
                               }
                               string strTime2 = DateTime.Now.Ticks.ToString();
                               // The authcode is computed again over the finished body.
                               getstockinandotherList.authcode = MesNccHelper.GetAuthCodeJSON2(strTime2, getstockinandotherList.body);
                               Logger.Write(("开始调用NCC出库单" + info.bill_no + "退料！"));
                               // Uses the same endpoint table as the pick branch.
                               string res = new MeltezaNccClient().PostJson(billtypecode == "36" ? "/nccloud/api/ic/transfeeout/operation/save" :
                                   (billtypecode == "37" ? "/nccloud/api/ic/transferout/operation/save" : (billtypecode == "46" || billtypecode == "46-Cxx-08" ? "/nccloud/api/ic/productouthead/operation/save" :
                                    (billtypecode == "38" ? "/nccloud/api/ic/salesout/operation/save": "/nccloud/api/ic/generaloutnext/operation/save"))), (object)getstockinandotherList);
                               var res3 = Json.From(getstockinandotherList.body, TextStyle.Compact);
                               var res1 = res.ToString();
                               // An empty reply is treated as an error and stops the body.
                               if (res1 == "")
                               {
                                   Logger.Write("NCC出库单据" + info.bill_no + "退料正常返回为空", getstockinandotherList.body, Json.From(res));
                                   return "其他出库退料对接NCC异步接口返回空。";
                               }

                               // The raw reply is logged before its success field is checked,
                               // which the pick branch does not do.
                               Logger.Write(("调用NCC出库单" + info.bill_no + "退料调用成功"), res);
                               var retmodel = Json.From(res);
                               // A success field that is not "true" logs the trimmed reply with
                               // the body and returns a generic error.
                               if (retmodel["success"] != "true")
                               {
                                   var logres = retmodel.ToString();
                                   var sortg = logres.IndexOf("\",\"errorStack\":\"");
                                   if (sortg > 0)
                                   {
                                       logres = logres.Substring(0, sortg);
                                   }
                                   Logger.Write("其他出库单" + info.bill_no + "退料对接NCC返回错误", res3, logres);
                                   return "其他出库单对接NCC返回错误";
                               }
                               // The success log carries the NCC bill number and the full reply.
                               Logger.Write("MES其他出库单" + info.bill_no + "对接NCC退料成功单号:" + retmodel["data"][0]["body"]["bodys"][0]["vbillcode"], res);
                               //日志保存
                               var logSql = @"insert into rm_stockout_logs(bill_no, bill_type, bill_date, stock_key,stock_code,stock_name,business_type,business_type_desc,business_code,bill_status,
                                   pick_dept_key,pick_dept,pick_dept_nick,pick_user_key,pick_user,pick_user_nick,activity_code,activity_key,activity_name, operator_code,operator_name,remark,sys_name,NccCgeneralhid,NccCgeneralbid,NccReturnNO,action)
                                   values (@bill_no,@bill_type,@bill_date,@stock_key,@stock_code,@stock_name,@business_type,@business_type_desc,@business_code,@bill_status,
                                   @pick_dept_key,@pick_dept,@pick_dept_nick,@pick_user_key,@pick_user,@pick_user_nick,@activity_code,@activity_key,@activity_name,@operator_code,
                                   @operator_name,@remark,@sys_name,@NccCgeneralhid,@NccCgeneralbid,@NccReturnNO,'confirm');";
                               // Same row layout and parameter mapping as the pick branch, with
                               // NccCgeneralbid taken from nccCgeneralhid, which this branch
                               // leaves null.
                               var logParams = new Dictionary<string, object>
                               {
                                   { "@bill_no", Convert.ToString(info.bill_no) },
                                   { "@bill_type", info.bill_type },
                                   { "@bill_date", Convert.ToString(info.bill_date) },
                                   { "@stock_key", Convert.ToString(info.stock_key) },
                                   { "@stock_code", Convert.ToString(info.stock_code) },
                                   { "@stock_name", Convert.ToString(info.stock_name) },
                                   { "@business_type", Convert.ToString(info.business_type) },
                                   { "@business_type_desc", Convert.ToString(info.business_type_desc) },
                                   { "@business_code", Convert.ToString(info.business_code) },
                                   { "@bill_status", info.status },
                                   { "@pick_dept_key", Convert.ToString(info.pick_dept_key) },
                                   { "@pick_dept", Convert.ToString(info.pick_dept) },
                                   { "@pick_dept_nick", Convert.ToString(info.pick_dept_nick) },
                                   { "@pick_user_key", Convert.ToString(info.pick_user_key) },
                                   { "@pick_user", Convert.ToString(info.pick_user) },
                                   { "@pick_user_nick", Convert.ToString(info.pick_user_nick) },
                                   { "@activity_code", Convert.ToString(info.activity_code) },
                                   { "@activity_key", Convert.ToString(info.activity_key) },
                                   { "@activity_name", Convert.ToString(info.activity_name) },
                                   { "@operator_code", Convert.ToString(info.operator_code) },
                                   { "@operator_name", Convert.ToString(info.operator_name) },
                                   { "@remark", Convert.ToString(info.remark) },
                                   { "@sys_name", Convert.ToString(info.sys_name) },
                                   { "@NccCgeneralhid", Convert.ToString(nccCode) },
                                   { "@NccCgeneralbid", Convert.ToString(nccCgeneralhid) },
                                   { "@NccReturnNO", Convert.ToString(retmodel["data"][0]["body"]["bodys"][0]["vbillcode"]) }
                               };
                               try
                               {
                                   // A failed insert is kept in ncclog for the retry after the
                                   // transaction, as in the pick branch.
                                   acc.Execute(logSql, logParams);
                               }
                               catch (Exception e)
                               {
                                   ncclog = logSql;
                                   ncclogParams = logParams;
                                   Logger.Write("rm_stockout_logs保存失败" + e.Message);
                               }

                           }
                           catch (Exception e)
                           {
                               // The exception message is returned with text marking the return
                               // direction.
                               Logger.Write("MES出库单" + info.bill_no + "对接NCC退料异常" + e.Message);
                               return "MES出库单" + info.bill_no + "对接NCC退料异常。" + e.Message;
                           }
                       }
                   }

                   // Runs only when docfm is true and pick_dept_keyauthen is the text "true". The
                   // permission is then saved for the operator, department key and user key when a
                   // pick user is present.
                   if (docfm && info.pick_dept_keyauthen == "true")
                   {
                        //领料权限
                        if (info.pick_user.NotEmpty())
                       {
                           acc.SavePickMaterialPermission(info.operator_code, info.pick_dept_key, info.pick_user_key, info.bill_type);
                       }
                   }
                   // Reaching this line means every line was written and the NCC step either
                   // succeeded or was not required.
                   return null;
               });
                // billinfokey gets the header key whatever ret holds, so a caller can receive a
                // key together with an error message.
                billinfokey = ((Apewer.Source.Record)info).Key;
                // A deferred log insert runs once more, outside the transaction. A second failure
                // is only logged, and ret is returned unchanged.
                if (ncclog.NotEmpty())
                {
                    try
                    {
                        acc.Execute(ncclog, ncclogParams);
                    }
                    catch (Exception e)
                    {
                        Logger.Write("NCC保存回写失败", e.Message);
                    }
                }
                return ret;
            }
        }
    }
}
