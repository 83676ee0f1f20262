/*
 * Records and reverses "other stock-in return" bills for raw-material batches.
 * InsertOtherStockInReturn validates the entries, then in one transaction saves the header and its
 * entries, adds each entry's quantity to its batch, sets the batch's status to 1 and writes one
 * process-log row per entry. DeleteOtherStockinReturn marks the header with status 2 and writes a
 * "delete" log row. It then subtracts the entries' quantities from their batches and, when the NCC
 * client is required, asks NCC to delete the matching bill. Both methods return null or empty text
 * on success and otherwise an error message.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using One.MesGroup.Poly;
using System.Linq.Expressions;
using Apewer.Data;

namespace One.Wms.Rm
{
    public partial class RmMaterialService : ServiceBase
    {
        /// <summary>
        /// 其他入库退回
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="info"></param>
        /// <param name="entries"></param>
        /// <param name="docfm"></param>
        /// <param name="billinfokey"></param>
        /// <returns></returns>
        public string InsertOtherStockInReturn(string profile, ROtherStockinReturn info, ROtherStockInEntryReturn[] entries, bool docfm, out string billinfokey)
        {
            // The out parameter must be set before the early returns below, so it starts empty and
            // gets the header key only after a successful save.
            billinfokey = "";
            DateTime now = DateTime.Now;
            //----功能----功能----功能----功能----功能----功能----功能----功能----功能---
            // 校验明细是否存在。
            var bill_date = Convert.ToDateTime(info.bill_date).Lucid();
            // A bill with no entries is refused before any database work starts.
            if (Extensions.IsEmpty(entries))
            {
                return "没有行。";
            }
            //校验明细存在多个仓库的批次
            var dict = entries.GroupList(x => x.stock_key);
            if (dict.Count() > 1)
            {
                return "其他入库退回存在多个仓库的物料批次，不允许操作。";
            }
            using (var batchDao = new RmMaterialBatchAccessor(profile, Lang))
            {
                using (One.MesGroup.Account.Service account = new One.MesGroup.Account.Service())
                {
                    using (One.MesGroup.Poly.Service ploy = new One.MesGroup.Poly.Service())
                    {
                        var totalCount = 0;
                        var stockList = new RmStockAccessor(profile, Lang).GetStockList(1, 99999, "false", ref totalCount);
                        var supplierList = new RmSupplierService().GetPage(profile);
                        User user_tmp = account.GetUser(info.operator_code, false);
                        var cdptid = ploy.Business.GetDepartmentById(user_tmp.department)?.departmentcode;
                        using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang))
                        {
                            // ToDictionary throws if two suppliers share an Id. The dictionary is
                            // read inside the transaction to fill the supplier name and code of
                            // each log row.
                            var suppliers = GetSuppliersList().ToDictionary(a => a.Id);
                            var option = accessor.Get<ROptions>(info.business_type, 1);
                            // A missing business-type option stops the save by throwing, except
                            // under one named profile.
                            if (profile != "瞩日" && option.IsNull())
                            {
                                throw new Exception("未获取到指定的业务类型");
                            }
                            // The entries are checked before the transaction starts, so a
                            // shortfall returns a line-numbered message without writing anything.
                            for (int i = 0; i < entries.Length; i++)
                            {
                                var item = entries[i];
                                var batchInfo = accessor.GetBatchInfo(item.batch_no).FirstOrDefault();
                                // The check uses the running total of this entry and all earlier
                                // entries for the same batch, not just this entry's quantity.
                                // Example: the batch holds 10 and rows 1 and 2 carry -4 and -7.
                                // Row 1 gives 10-4=6 and passes, while row 2 gives 10-4-7=-1, so
                                // the method returns the message for row 2.
                                if (batchInfo.StockNum + entries.Take(i + 1).Where(x => x.batch_no == item.batch_no).Sum(x => x.stockin_qty) < 0)
                                {
                                    return string.Format("第 {0} 行，批次库存数小于退回数量，不允许操作。", i + 1);
                                }
                            }


                            string ncclog = string.Empty;

                            // 小提示：如果在本方法里的某处显式的返回了，如果不是因为异常而退出的（即没有在事务中 RollbackTransaction），
                            //       则表示所有资料库的异动将随事务提交。
                            string result = accessor.InTransaction(() =>
                            {
                                //单据头保存增加其他入库退回
                                var err = accessor.Insert(info);
                                if (!err.IsEmpty())
                                {
                                    throw new Exception(err);
                                }
                                foreach (var item in entries)
                                {
                                    // Entries take the header's Key, read after the header insert,
                                    // so each row points at its saved header.
                                    item.parent_key = info.Key;
                                }
                                //单据明细保存增加其他入库退回
                                err = accessor.Insert(entries, false);
                                if (!err.IsEmpty())
                                {
                                    throw new Exception(err);
                                }
                                //退回物料批次上架

                                foreach (var item in entries)
                                {
                                    // The batch is read again for each entry, so two entries for
                                    // the same batch add their quantities one after the other to
                                    // the stored count.
                                    var batch = accessor.GetBatchInfo(item.batch_no).FirstOrDefault();
                                    // Status 1 is set on save, and the delete path later sets
                                    // status 5 on the same batches.
                                    batch.Status = 1;
                                    batch.StockNum = batch.StockNum + item.stockin_qty;
                                    err = accessor.Update(batch);
                                    if (err.NotEmpty())
                                    {
                                        throw new Exception(err);
                                    }

                                    var accountService = new One.MesGroup.Account.Service();
                                    var company = accountService.GetCompanyInformation();
                                    var user2 = account.GetUser(item.operator_code);
                                    var cly_tmp = accessor.Get<RMaterialCoding>(item.code, 1);
                                    // The dictionary indexer throws if the batch's supplier is not
                                    // among the loaded suppliers, and that aborts the transaction
                                    // like any other error here.
                                    var sup_tmp = suppliers[batch.Supplier];
                                    RStockRes stock_tmp = accessor.GetStockInfoByKey(item.stock_key);

                                    // One log row is written per entry. It takes the document
                                    // number and material details from the batch, the departments
                                    // and remark from the header, and the quantity, warehouse key
                                    // and time from the entry.
                                    var log = new RMaterialProcessLog
                                    {
                                        DocumentType = "RMaterialReturnPutaway",
                                        DocumentNo = batch.Number,
                                        BusinessType = batch.OperationTypeValue,
                                        Action = batch.DocumentStatus,
                                        Changer = account.GetUser(item.operator_code)?.name,
                                        OrganizationRecord = company.oa_organization,
                                        PurchaseRecord = batch.OaSaleOrder,       //采购订单原先字段无该属性，与psjh同一意思
                                        MaterialCode = batch.MaterialCode,
                                        MaterialDesc = batch.MaterialDesc,
                                        BatchNum = batch.Number,
                                        ReceivingDept = info.receive_dept,
                                        DeliverDept = info.purchase_dept,  //原字段无人，与fydh同一意思
                                        StorageLocationBefore = "",         //原字段无人，外面传进来的单据头中没有此属性，与cklxxqbm同一意思
                                        StorageLocationAfter = item.stock_key,
                                        SupplierName = sup_tmp.Name,
                                        CustomerCode = sup_tmp.Code,
                                        Quantity = item.stockin_qty,
                                        Remark = info.report_remark,
                                        OperateTime = item.stockin_time.AsTime(),
                                        OperatorName = user2?.name,
                                        SpecificationModel = batch.Spec,
                                        Spec = batch.spec,
                                        CusFactoryName = batch.cus_factory_name,
                                        Color_Number = batch.color_number,
                                        LabelCode = batch.IotCode,
                                        TrademarkCode = "",   //查询物料中间表尝试更改
                                        Unit = batch.Unit,    //物料中没这个属性，先不修改
                                        Shelf = batch.Shelf,
                                        SalesName = "",     //原字段里没人
                                        Oastorageapplyfordocument = "",
                                        Oamaterialsreceivenote = "",
                                        Timestamp = DateTime.Now
                                    };
                                    err = accessor.Insert(log);
                                    if (err.NotEmpty())
                                    {
                                        throw new Exception(err);
                                    }
                                }

                                // A null result tells the caller that the transaction finished
                                // without error.
                                return null;
                            });

                            if (!ncclog.IsEmpty())
                            {
                                try
                                {
                                    accessor.Execute(ncclog, null);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Write("NCC保存回写失败", ex.Message);
                                }
                            }
                            // Any non-empty result from the transaction is turned into an
                            // exception, so callers of this method see either null or an
                            // exception.
                            if (result.NotEmpty())
                            {
                                throw new Exception(result);
                            }
                            billinfokey = info.Key;
                            return result;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 删除其他入库退回
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string DeleteOtherStockinReturn(string profile, string key)
        {
            RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang);
            var res = accessor.Get<ROtherStockinReturn>(key, 1);
            if (res.status == 2)
            {
                return "单据已删除，不允许重复删除。";
            }
            // The bill's confirm log rows are loaded before the transaction. Their first row
            // supplies the NCC bill id and number used further down.
            var rotherStockInLogReturnList = accessor.Query<ROtherStockInReturnLog>(
                "select * from rm_other_stockin_return_log where _flag = 1 and bill_no = @bill_no and action = 'confirm'",
                new Dictionary<string, object>() { { "@bill_no", res.bill_no } }).ToList();
            var rotherStockInEntryReturn = accessor.Query<ROtherStockInEntryReturn>(
                "select * from rm_other_stockin_entry_return where _flag = 1 and parent_key = @parent_key",
                new Dictionary<string, object>() { { "@parent_key", res.Key } }).ToList();

            // Each batch number gets its own parameter name. Example: two entries give
            // "@batch0,@batch1", so the query reads "Number in (@batch0,@batch1)".
            var batchNames = new List<string>();
            var batchParameters = new Dictionary<string, object>();
            for (int i = 0; i < rotherStockInEntryReturn.Count; i++)
            {
                var name = "@batch" + i;
                batchNames.Add(name);
                batchParameters.Add(name, rotherStockInEntryReturn[i].batch_no);
            }
            var batches = new List<RMaterialBatch>();
            // The batch query runs only when there are entries, because an empty "in ()" list
            // would not form valid SQL.
            if (batchNames.Count > 0)
            {
                batches = accessor.Query<RMaterialBatch>("select * from rm_material_batch where _flag = 1 and Number in (" + string.Join(",", batchNames) + ")", batchParameters).ToList();
            }

            // In this lambda errors are returned as text instead of thrown, and that text becomes
            // the method's return value.
            string result = accessor.InTransaction(() =>
            {
                res.status = 2;
                var err = accessor.Update(res);
                if (!err.IsEmpty())
                {
                    return err;
                }
                // The delete log copies the header after its status is set to 2, so it records the
                // deleted state, with the action marked "delete".
                var log = new ROtherStockInReturnLog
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
                err = accessor.Insert(log, false);
                if (!err.IsEmpty())
                {
                    return err;
                }
                //退回物料批次扣减库存
                foreach (var batch in batches)
                {
                    // Batches that no entry refers to are left unchanged.
                    var entry = rotherStockInEntryReturn.FirstOrDefault(x => x.batch_no == batch.Number);
                    if (entry != null)
                    {
                        // This reverses the stock added when the return was saved: the quantities
                        // of all entries for the batch are subtracted and the batch takes status 5.
                        batch.Status = 5;
                        batch.StockNum = batch.StockNum - rotherStockInEntryReturn.Where(x => x.batch_no == batch.Number).Sum(x => x.stockin_qty);
                        err = accessor.Update(batch);
                        if (err.NotEmpty())
                        {
                            return err;
                        }
                    }
                }

                Logger.Write("开始对接其他入库单退回删除--WMS删除");
                // The NCC deletion runs only when the NCC client reports that it is required.
                // Otherwise the delete finishes after the local changes.
                if (MeltezaNccClient.Required)
                {
                    var option = accessor.Get<ROptions>(res.business_type, 1);
                    if (option == null)
                    {
                        return "删除其他入库单" + res.bill_no + "未获取到单据类型";
                    }
                    // Without an NCC header id stored on the confirm log, the NCC bill cannot be
                    // addressed, so the delete returns an error message.
                    if (rotherStockInLogReturnList.FirstOrDefault().NccCgeneralhid.IsNull() || rotherStockInLogReturnList.FirstOrDefault().NccCgeneralhid.IsEmpty())
                    {
                        return "单据" + rotherStockInLogReturnList.FirstOrDefault().bill_no + "其他入库退回时时未存储NCC其他入库单主键，不支持删除NCC" + rotherStockInLogReturnList.FirstOrDefault().NccReturnNO + "其他入库单。";
                    }
                    // The request body holds an "ids" array with exactly one element, the stored
                    // NCC header id.
                    object erpjsondata = new { ids = new List<string>() { rotherStockInLogReturnList.FirstOrDefault().NccCgeneralhid }.ToArray() };
                    string json = "";
                    // The option's NCC code picks the endpoint: "46" and "46-Cxx-08" use the
                    // productinext delete, "4A" uses the generalinext delete, and any other code
                    // is refused.
                    if (option.ncc_code == "46" || option.ncc_code == "46-Cxx-08")
                    {
                        json = new MeltezaNccClient().PostJson("/nccloud/api/ic/productinext/operation/delete", erpjsondata);
                    }
                    else if (option.ncc_code == "4A")
                    {
                        json = new MeltezaNccClient().PostJson("/nccloud/api/ic/generalinext/operation/delete", erpjsondata);
                    }
                    else
                    {
                        return "删除其他入库单" + res.bill_no + "查到不允许操作的单据类型";
                    }
                    Json json2 = Json.From(json);
                    // The response counts as successful only when its "success" field reads
                    // "true". Anything else, including a missing field, is treated as a failure.
                    if (json2["success"] != "true")
                    {
                        var pstr = json2.ToString();
                        // Everything from the error-stack field onward is cut off before logging.
                        // Example: if that marker starts at position 120 of the response text,
                        // only the first 120 characters are logged.
                        var index = pstr.IndexOf("\",\"errorStack\":\"");
                        if (index > 0)
                        {
                            pstr = pstr.Substring(0, index);
                        }
                        Logger.Write("删除其他入库退回对接NCC--WMS删除", "/nccloud/api/ic/generalinext/operation/delete", "删除其他入库退回对接NCC", Json.From(erpjsondata).ToString(), pstr);
                        // The caller receives NCC's "message" field added to a fixed prefix.
                        return "退回其他入库对接NCC删除单据返回错误" + json2["message"].ToString();
                    }
                    Logger.Write("MES单据" + res.bill_no + "删除NCC其他入库单" + rotherStockInLogReturnList.FirstOrDefault().NccReturnNO + "成功--WMS删除");
                }

                return null;
            });
            // The result is null when every step, including the optional NCC deletion, succeeded.
            // Otherwise it holds the first error message met.
            return result;
        }
    }
}
