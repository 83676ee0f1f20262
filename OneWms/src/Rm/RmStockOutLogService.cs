/*
 * Reads raw-material stock-out log headers and lines, reverses a whole stock-out document, and
 * changes a header's out type and project. A reversal loads the header, its lines, the work order
 * and that order's BOM, then in one accessor transaction deletes the header and marks the lines.
 * It builds negative-quantity batch models, restores batch stock on the delete path, and deletes
 * the matching NCC document when that integration is required. Only after all of that does it
 * queue AddBatch and AddSubBatch tasks. Each public method opens its own accessor from the profile
 * and the inherited Lang and disposes it by a using block.
 */
using Apewer;
using Apewer.Source;
using Newtonsoft.Json;
using One.MesGroup;
using One.Wms.Rm;
using System;
using System.Collections.Generic;
using System.Linq;
using static One.MesGroup.PolyAccessor;
using Exception = System.Exception;

namespace One.Wms.Rm
{
    /// <summary>
    /// Failures come back to callers as message strings rather than exceptions.
    /// </summary>
    public class RmStockOutLogService : ServiceBase
    {
        /// <summary>
        /// The profile selects the data source in the constructor and is passed again to the query
        /// itself.
        /// </summary>
        public List<RStockOutLogMain> getStockOutLogMain(string profile)
        {
            List<RStockOutLogMain> logMainList;
            using (RmStockOutLogAccessor accessor = new RmStockOutLogAccessor(profile, Lang))
            {
                logMainList = accessor.getStockOutLogMain(profile);
            }
            return logMainList;
        }
        /// <summary>
        /// Returns the raw line objects of one header, with supplier names added on the service
        /// side.
        /// </summary>
        public List<object> getStockOutLog(string profile, string mainKey)
        {
            List<object> logList;
            using (RmStockOutLogAccessor accessor = new RmStockOutLogAccessor(profile, Lang))
            {
                logList = accessor.getStockOutLog(profile, mainKey);
            }
            // Supplier Ids become dictionary keys, so ToDictionary throws if two suppliers share
            // an Id. SupplierName and AgentSupplierName are set through dynamic binding and fall
            // back to an empty string when the Id has no match.
            var suppliers = GetSuppliersList().ToDictionary(x => x.Id); logList.ForEach((dynamic a) => { a.SupplierName = suppliers.ContainsKey(a.SupplierId) ? suppliers[a.SupplierId].Name : ""; a.AgentSupplierName = suppliers.ContainsKey(a.AgentSupplierId) ? suppliers[a.AgentSupplierId].Name : ""; });
            return logList;
        }

        /// <summary>
        /// A type of 1 takes the send-back path. Any other value takes the delete path, which also
        /// sets Flag to 2 and adds stock back to the batch tables. The result is null when every
        /// step passes, otherwise an error message.
        /// </summary>
        public string SendBackOrDeleteStockOutLog(string profile, string mainKey, int type)
        {
            RStockOutLogMain logMain = new RStockOutLogMain();
            List<RStockOutLog> logList = new List<RStockOutLog>();
            // These lists are filled inside the transaction but turned into tasks only at its end,
            // after the NCC step has passed.
            List<MESBatchAddModel> AddBatch = new List<MESBatchAddModel>();
            List<MESBatchAddModel> AddSubBatch = new List<MESBatchAddModel>();

            string result;

            using (RmStockOutLogAccessor accessor = new RmStockOutLogAccessor(profile, Lang))
            {
                //获取原材料出货履历数据
                logMain = accessor.GetSingleRStockOutLogMain(profile, mainKey);
                // A missing header returns before any lookup or write.
                if (logMain == null) return "记录获取失败。";
                logList = accessor.GetRStockOutLogListByMainKey(profile, mainKey);
                BomInfo bomInfo = new BomInfo();
                RMaterialBatch batch = new RMaterialBatch();
                List<BomInfo> bomList = new List<BomInfo>();
                WoInfo workInfo = new WoInfo();
                // The work order and its BOM are read once, outside the transaction, and the same
                // bomList is searched for every line.
                using (var poly = new PolyAccessor(profile))
                {
                    workInfo = poly.GetWorkOrderBaseInfo(logMain.WorkOrder);
                    bomList = poly.GetWoEBom(workInfo.product_code, logMain.WorkOrder);
                }
                // Lookup by supplier Id, used to fill the first and second supplier fields of each
                // model.
                var suppliers = GetSuppliersList().ToDictionary(a => a.Id);
                if (type == 1)
                {
                    // Each early return inside the lambda hands back a message. Null is returned
                    // only after the header delete, the line update, the NCC call and the task
                    // queuing have all run.
                    result = accessor.InTransaction(() =>
                    {
                        string str;
                        Execute execute;
                        RmTaskService service;
                        //删除主记录
                        str = accessor.Delete<RStockOutLogMain>(logMain.Key);
                        if (str.NotEmpty()) return str;

                        foreach (RStockOutLog log in logList)
                        {
                            // Every line gets Status 2, even one later skipped for lack of a BOM
                            // entry, because the Update below writes the whole list.
                            log.Status = 2;
                            // A line with no sub-batch Id reverses a whole batch and feeds
                            // AddBatch; otherwise it reverses a sub-batch and feeds AddSubBatch.
                            if (log.SubBatchId.IsEmpty())
                            {
                                // An empty sub-batch number is passed, so only Item1 of the
                                // returned pair is used.
                                batch = accessor.GetBatchInfoByNumber(log.BatchNumber, "").Item1;
                                // The first BOM entry whose part number equals the batch's
                                // material code supplies part type, unit and serial requirement.
                                bomInfo = bomList.FirstOrDefault(x => x.bom_part_nbr == batch.MaterialCode);
                                if (bomInfo.NotNull())
                                {
                                    // Number is the stock-out quantity negated, so a line that
                                    // issued 12 yields a model with -12.
                                    MESBatchAddModel model = new MESBatchAddModel
                                    {
                                        WorkOrder = log.WorkOrder,
                                        MaterialCode = log.MaterialCode,
                                        BatchNumber = log.BatchNumber,
                                        MaterialTypeCode = bomInfo.part_type,
                                        Uom = bomInfo.uom,
                                        Number = log.StockOutQty * -1,
                                        stockName = batch.StockName,
                                        SupplierBatchNo = batch.SupplierBatchNumber,
                                        SerialRequirement = Convert.ToDouble(bomInfo.serial_requirement)
                                    };
                                    // When the batch's supplier is not in the dictionary,
                                    // SupplierName and SupplierCode stay unset.
                                    if (suppliers.ContainsKey(batch.SupplierId))
                                    {
                                        model.SupplierName = suppliers[batch.SupplierId].Name;
                                        model.SupplierCode = suppliers[batch.SupplierId].Code;
                                    }
                                    // A second supplier is used only when it is set on the line
                                    // and known in the dictionary.
                                    if (log.SecondSupplier.NotEmpty() && suppliers.ContainsKey(log.SecondSupplier))
                                    {
                                        model.SecondSupplierName = suppliers[log.SecondSupplier].Name;
                                        model.SecondSupplierCode = suppliers[log.SecondSupplier].Code;
                                    }
                                    else
                                    {
                                        // Otherwise the batch supplier is copied into the line and
                                        // the first supplier's name and code are reused. With an
                                        // empty SecondSupplier and batch supplier "S1", the line
                                        // saves "S1", because this runs before the Update.
                                        log.SecondSupplier = batch.SupplierId;
                                        model.SecondSupplierName = model.SupplierName;
                                        model.SecondSupplierCode = model.SupplierCode;
                                    }
                                    AddBatch.Add(model);
                                }
                            }
                            else
                            {
                                // Both the batch and its sub-batch come from the one lookup, keyed
                                // by the line's batch and sub-batch numbers.
                                Tuple<RMaterialBatch, RMaterialSubBatch> batchInfo = accessor.GetBatchInfoByNumber(log.BatchNumber, log.SubBatchNumber);
                                batch = batchInfo.Item1;
                                bomInfo = bomList.FirstOrDefault(x => x.bom_part_nbr == batch.MaterialCode);
                                // With no BOM entry this line produces no model, but its Status 2
                                // is still saved.
                                if (bomInfo == null) continue;
                                RMaterialSubBatch subBatch = batchInfo.Item2;
                                // The material code and batch number come from the looked-up batch
                                // rather than from the line, and SubNumber identifies the
                                // sub-batch.
                                MESBatchAddModel model = new MESBatchAddModel
                                {
                                    WorkOrder = log.WorkOrder,
                                    MaterialCode = batch.MaterialCode,
                                    BatchNumber = batch.Number,
                                    MaterialTypeCode = bomInfo.part_type,
                                    Uom = bomInfo.uom,
                                    Number = log.StockOutQty * -1,
                                    SubBatchNumber = subBatch.SubNumber,
                                    SupplierBatchNo = batch.SupplierBatchNumber,
                                    SerialRequirement = Convert.ToDouble(bomInfo.serial_requirement),
                                    stockName = batch.StockName
                                };
                                if (suppliers.ContainsKey(batch.SupplierId))
                                {
                                    model.SupplierName = suppliers[batch.SupplierId].Name;
                                    model.SupplierCode = suppliers[batch.SupplierId].Code;
                                }
                                if (log.SecondSupplier.NotEmpty() && suppliers.ContainsKey(log.SecondSupplier))
                                {
                                    model.SecondSupplierName = suppliers[log.SecondSupplier].Name;
                                    model.SecondSupplierCode = suppliers[log.SecondSupplier].Code;
                                }
                                else
                                {
                                    log.SecondSupplier = batch.SupplierId;
                                    model.SecondSupplierName = model.SupplierName;
                                    model.SecondSupplierCode = model.SupplierCode;
                                }

                                AddSubBatch.Add(model);
                            }



                        }
                        // Runs after the loop so the saved lines include both Status 2 and any
                        // filled-in SecondSupplier.
                        execute = accessor.Update<RStockOutLog>(logList);
                        if (!execute.Success) return execute.Message;

                        Logger.Write("开始对接材料发料删除--MES退回");

                        // The NCC delete runs after the local writes. A failure returns a message
                        // from inside the transaction instead of reaching the task queuing.
                        if (MeltezaNccClient.Required)
                        {
                            // Without the stored NCC document key there is nothing to delete
                            // remotely, so the reversal stops with a message naming both document
                            // numbers.
                            if (logMain.NccCgeneralhid == null || logMain.NccCgeneralhid.IsEmpty())
                            {
                                return "单据" + logMain.bill_no + "发料时未存储NCC发料单主键，不支持删除NCC" + logMain.NccReturnNO + "发料单。";
                            }
                            // The delete endpoint takes an array of document keys, here holding
                            // just the one key.
                            var nccPost = new { cgeneralhid = new List<string> { logMain.NccCgeneralhid }.ToArray() };
                            Json rsp = Json.From(new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/operation/delete", nccPost));
                            // Success is read as the text "true" in the response's success field.
                            // Any other value, including a missing field, counts as failure.
                            if (rsp["success"] != "true")
                            {
                                string rspStr = rsp.ToString();
                                // The logged response is cut before the errorStack field; a match
                                // at position 0 is not cut.
                                int pos = rspStr.IndexOf("\",\"errorStack\":\"");
                                if (pos > 0) rspStr = rspStr.Substring(0, pos);
                                Logger.Write("删除材料发料对接NCC--MES退回", "/nccloud/api/ic/materialoutext/operation/delete", "删除材料发料对接NCC", Json.From(nccPost, false).ToString(), rspStr);
                                return "退回材料发料对接NCC删除单据返回错误" + rsp["message"].ToString();
                            }
                            Logger.Write("MES单据" + logMain.bill_no + "删除NCC材料发料单" + logMain.NccReturnNO + "成功--MES退回");
                        }

                        // The task service is built on the accessor's Source, and tasks are queued
                        // only once the NCC step has passed or was not required.
                        service = new RmTaskService(accessor.Source);
                        foreach (MESBatchAddModel nextModel in AddBatch)
                        {
                            service.Add(profile, "AddBatch", Json.SerializeObject(nextModel), true);
                        }
                        foreach (MESBatchAddModel nextModel in AddSubBatch)
                        {
                            service.Add(profile, "AddSubBatch", Json.SerializeObject(nextModel), true);
                        }

                        return null;
                    });
                }
                else
                {
                    // The delete path repeats the send-back steps and adds Flag 2 on each line
                    // plus stock restoration in the batch tables.
                    result = accessor.InTransaction(() =>
                    {
                        string str;
                        Execute execute;
                        string updSql = "";
                        RmTaskService service;
                        //删除主记录
                        str = accessor.Delete<RStockOutLogMain>(logMain.Key);
                        if (str.NotEmpty()) return str;
                        // GroupBy is deferred, so the grouping is evaluated only when the stock
                        // loop below enumerates it. Each group holds the lines of one BatchId and
                        // BatchNumber pair.
                        var groupBatch = logList.GroupBy(j => new { j.BatchId, j.BatchNumber });


                        foreach (RStockOutLog log in logList)
                        {
                            log.Status = 2;
                            // Only this path sets Flag, which is how a deleted document's lines
                            // differ from sent-back ones.
                            log.Flag = 2;
                            if (log.SubBatchId.IsEmpty())
                            {
                                // As on the send-back path, a line without a sub-batch is matched
                                // to its batch with an empty sub-batch number.
                                batch = accessor.GetBatchInfoByNumber(log.BatchNumber, "").Item1;

                                bomInfo = bomList.FirstOrDefault(x => x.bom_part_nbr == batch.MaterialCode);
                                if (bomInfo.NotNull())
                                {
                                    MESBatchAddModel model = new MESBatchAddModel
                                    {
                                        WorkOrder = log.WorkOrder,
                                        MaterialCode = log.MaterialCode,
                                        BatchNumber = log.BatchNumber,
                                        MaterialTypeCode = bomInfo.part_type,
                                        Uom = bomInfo.uom,
                                        Number = log.StockOutQty * -1,
                                        stockName = batch.StockName,
                                        SupplierBatchNo = batch.SupplierBatchNumber,
                                        SerialRequirement = Convert.ToDouble(bomInfo.serial_requirement)
                                    };
                                    if (suppliers.ContainsKey(batch.SupplierId))
                                    {
                                        model.SupplierName = suppliers[batch.SupplierId].Name;
                                        model.SupplierCode = suppliers[batch.SupplierId].Code;
                                    }
                                    if (log.SecondSupplier.NotEmpty() && suppliers.ContainsKey(log.SecondSupplier))
                                    {
                                        model.SecondSupplierName = suppliers[log.SecondSupplier].Name;
                                        model.SecondSupplierCode = suppliers[log.SecondSupplier].Code;
                                    }
                                    else
                                    {
                                        log.SecondSupplier = batch.SupplierId;
                                        model.SecondSupplierName = model.SupplierName;
                                        model.SecondSupplierCode = model.SupplierCode;
                                    }
                                    AddBatch.Add(model);
                                }
                            }
                            else
                            {
                                Tuple<RMaterialBatch, RMaterialSubBatch> batchInfo = accessor.GetBatchInfoByNumber(log.BatchNumber, log.SubBatchNumber);
                                batch = batchInfo.Item1;
                                bomInfo = bomList.FirstOrDefault(x => x.bom_part_nbr == batch.MaterialCode);
                                // A sub-batch line without a BOM entry is skipped for tasks, but
                                // its stock is still restored below because groupBatch covers
                                // every line.
                                if (bomInfo == null) continue;
                                RMaterialSubBatch subBatch = batchInfo.Item2;
                                MESBatchAddModel model = new MESBatchAddModel
                                {
                                    WorkOrder = log.WorkOrder,
                                    MaterialCode = batch.MaterialCode,
                                    BatchNumber = batch.Number,
                                    MaterialTypeCode = bomInfo.part_type,
                                    Uom = bomInfo.uom,
                                    Number = log.StockOutQty * -1,
                                    SubBatchNumber = subBatch.SubNumber,
                                    SupplierBatchNo = batch.SupplierBatchNumber,
                                    SerialRequirement = Convert.ToDouble(bomInfo.serial_requirement),
                                    stockName = batch.StockName
                                };
                                if (suppliers.ContainsKey(batch.SupplierId))
                                {
                                    model.SupplierName = suppliers[batch.SupplierId].Name;
                                    model.SupplierCode = suppliers[batch.SupplierId].Code;
                                }
                                if (log.SecondSupplier.NotEmpty() && suppliers.ContainsKey(log.SecondSupplier))
                                {
                                    model.SecondSupplierName = suppliers[log.SecondSupplier].Name;
                                    model.SecondSupplierCode = suppliers[log.SecondSupplier].Code;
                                }
                                else
                                {
                                    log.SecondSupplier = batch.SupplierId;
                                    model.SecondSupplierName = model.SupplierName;
                                    model.SecondSupplierCode = model.SupplierCode;
                                }

                                AddSubBatch.Add(model);
                            }



                        }
                        // The lines are saved before the stock SQL runs, so a failure here leaves
                        // the batch tables unchanged.
                        execute = accessor.Update<RStockOutLog>(logList);
                        if (!execute.Success) return execute.Message;

                        //更改MES原材料批次状态及数量
                        foreach (var group in groupBatch)
                        {
                            // Each batch gets status 5 and its stock raised by the sum of its
                            // lines. Lines of 10 and 5 for one batch add 15. Single quotes in the
                            // key are doubled before it is placed in the SQL text.
                            updSql += string.Format(" update [rm_material_batch] set status = 5,StockNum = StockNum + '{0}' where _key = '{1}';", group.Select(x => x.StockOutQty).Sum(), group.Key.BatchId?.Replace("'", "''"));

                            // Only lines with both a sub-batch Id and number are grouped. Two
                            // lines of 4 and 6 on one sub-batch add 10 to that sub-batch's
                            // StockNum.
                            var list = group.Where(x => x.SubBatchId.NotEmpty() && x.SubBatchNumber.NotEmpty()).ToList().GroupBy(j => new { j.SubBatchId, j.SubBatchNumber });
                            foreach (var group2 in list)
                            {
                                updSql += string.Format("update [rm_material_sub_batch] set StockNum = StockNum + '{0}' where _key = '{1}'; ", group2.Select(x => x.StockOutQty).Sum(), group2.Key.SubBatchId?.Replace("'", "''"));
                            }
                        }
                        // All statements go to the database in one Execute call. The call is
                        // skipped when the document has no lines, which leaves updSql empty.
                        if (updSql.NotEmpty())
                        {
                            IExecute exec = accessor.Execute(updSql, null);
                            if (!exec.Success) return exec.Message;
                        }
                        Logger.Write("开始对接材料发料删除--MES删除");

                        // Same NCC deletion as the send-back path, differing only in the log tags
                        // and the error text.
                        if (MeltezaNccClient.Required)
                        {
                            if (logMain.NccCgeneralhid == null || logMain.NccCgeneralhid.IsEmpty())
                            {
                                return "单据" + logMain.bill_no + "发料时未存储NCC发料单主键，不支持删除NCC" + logMain.NccReturnNO + "发料单。";
                            }
                            var nccPost = new { cgeneralhid = new List<string> { logMain.NccCgeneralhid }.ToArray() };
                            Json rsp = Json.From(new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/operation/delete", nccPost));
                            if (rsp["success"] != "true")
                            {
                                string rspStr = rsp.ToString();
                                int pos = rspStr.IndexOf("\",\"errorStack\":\"");
                                if (pos > 0) rspStr = rspStr.Substring(0, pos);
                                Logger.Write("删除材料发料对接NCC--MES删除", "/nccloud/api/ic/materialoutext/operation/delete", "删除材料发料对接NCC", Json.From(nccPost, false).ToString(), rspStr);
                                return "删除材料发料对接NCC删除单据返回错误" + rsp["message"].ToString();
                            }
                            Logger.Write("MES单据" + logMain.bill_no + "删除NCC材料发料单" + logMain.NccReturnNO + "成功--MES删除");
                        }

                        // The task service is created only after the stock update and the NCC step
                        // have both passed.
                        service = new RmTaskService(accessor.Source);
                        foreach (MESBatchAddModel nextModel in AddBatch)
                        {
                            service.Add(profile, "AddBatch", Json.SerializeObject(nextModel), true);
                        }
                        foreach (MESBatchAddModel nextModel in AddSubBatch)
                        {
                            service.Add(profile, "AddSubBatch", Json.SerializeObject(nextModel), true);
                        }
                        // Null marks success. Any earlier return carries the message of the step
                        // that failed.
                        return null;
                    });
                }

            }
            return result;
        }

        /// <summary>
        /// Changes only a header's out type and, when one is given, its project; the lines are not
        /// touched.
        /// </summary>
        public string ChangeStockOutType(string profile, StockOutTypeChangeModel model)
        {
            // The project check applies only to profiles whose name contains either of these
            // substrings. Under those profiles, out type "0111" without a project is rejected
            // before any database access.
            if (profile.Contains("英利") || profile.Contains("测试"))
            {
                if (model.OutType == "0111" && model.Project.IsEmpty())
                {
                    return "请选择研发项目";
                }
            }
            using (var accessor = new RmStockOutLogAccessor(profile, Lang))
            {
                RStockOutLogMain logMain = accessor.GetSingleRStockOutLogMain(profile, model.Key);
                // A missing header returns a message instead of an update.
                if (logMain == null) return "查询原材料出货单失败。";
                logMain.OutType = model.OutType;
                // An empty project in the request keeps the stored one, so this method cannot
                // clear a header's project.
                logMain.Project = model.Project.IsEmpty() ? logMain.Project : model.Project;
                // The accessor's Update result is returned as is to the caller.
                return accessor.Update<RStockOutLogMain>(logMain);
            }
        }
    }
}
