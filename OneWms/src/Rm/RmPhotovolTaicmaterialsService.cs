/*
 * Implements the service layer for issuing warehouse material. It covers work-order issue,
 * cross-factory outbound bills, outsourcing-order issue and return, and production material-apply
 * requests. Work-order issue runs in two stages: InsertWoStockOut records each scanned mother or
 * sub batch as a pending out-log, then WoStockOutConfirm gathers the pending logs into an issue
 * note and, when MeltezaNccClient.Required is set, posts them to the external endpoint. Most
 * methods open their own accessor for the given profile in a using block. String-returning
 * operations return null on success or user-facing error text. Multi-step writes run in an
 * InTransaction callback whose returned string is passed back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Numerics;
using One.MesGroup;
using One.MesGroup.Poly;
using One.MesGroup.Business;
using One.MesGroup.Account;
using Apewer.Windows;
using Apewer;

namespace One.Wms.Rm
{
    /// <summary>
    /// Declares no fields. Each call builds its accessors from the profile argument, so separate
    /// calls share no in-memory state; only the database rows they read and write are shared.
    /// </summary>
    public class RmPhotovolTaicmaterialsService:ServiceBase
    {
        /// <summary>
        /// Returns area rows wrapped in a PageItem for a paged UI. Only DataList is filled, so
        /// paging fields on the result keep their defaults.
        /// </summary>
        public PageItem<RDfAreasModel> GetDfAreasList(string profile,string search)
        {
            using (var accessor = new PolyAccessor(profile))
            {

                // A null search is turned into an empty string before it reaches the accessor.
                // Callers can therefore pass null to mean "no filter".
                if (search == null)
                {
                    search = string.Empty;
                }
                // The filtering itself, including what an empty search matches, is decided by
                // PolyAccessor.GetDfAreasList.
                var list = accessor.GetDfAreasList(search);
                return new PageItem<RDfAreasModel>()
                {
                    DataList = list
                };
            }
        }
        /// <summary>
        /// 查询工单下拉列表
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="area_code"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        public List<object> GetWorkorderList(string profile, string area_code, string search)
        {
            // The accessor is disposed as soon as the using block ends, so the returned list must
            // already be fully built by GetWorkorderList.
            using (var accessor = new PolyAccessor(profile))
            {
  
                // Passes the area code and search text through unchanged; no null normalisation is
                // done here, unlike GetDfAreasList.
                return accessor.GetWorkorderList(area_code,search);
            }
        }

        /// <summary>
        /// Looks up mother-batch rows by batch number through PolyAccessor.getBtchInfo and returns
        /// them as received.
        /// </summary>
        public List<RMaterialBatch> GetBatchList(string profile, string BatchNo)
        {
            using (var accessor = new PolyAccessor(profile))
            {
                return accessor.getBtchInfo(BatchNo);
            }
        }
        /// <summary>
        /// 获取工单信息
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="workorder"></param>
        /// <returns></returns>
        public MaterialStockOut_GFFL GetWorkOrderInfo(string profile, string workorder, string username)
        {
            // Builds the view model for one work order: header data, BOM lines enriched with batch
            // and quantity figures, and the operator's issue history with supplier names filled
            // in.
            var model = new MaterialStockOut_GFFL();
            using (var accessor = new PolyAccessor(profile))
            {
                var workorderInfo = accessor.GetWorkOrderBaseInfo(workorder);
                // When the work order is unknown, a fresh empty model is returned at once. BomList
                // and StockoutList stay unset, and the supplier-name step at the end is never
                // reached.
                if (workorderInfo == null)
                {
                    return new MaterialStockOut_GFFL();
                }
                model.DataInfo = workorderInfo;

                // The BOM is looked up by the work order's own product code together with the
                // work-order number.
                var boms = accessor.GetWoEBom(workorderInfo.product_code,workorder);
                using (RmMaterialBatchAccessor accessor2 = new RmMaterialBatchAccessor(profile, Lang))
                {

                    // Collects every BOM part number so all batch information is fetched in one
                    // call instead of one query per line.
                    var materials = boms.Select(x => x.bom_part_nbr).ToList();
                    //获取BOM物料的批次信息
                    var batchInfoList = accessor2.GetBomBatchInfoList(materials, workorder);

                    var bomInfo = new List<OutBomInfo>();
                    foreach (var b in boms)
                    {
                        // A part with no batch entry gets an empty batch list and zero stock and
                        // issued quantities. Every BOM line therefore still produces an OutBomInfo
                        // row.
                        if (!batchInfoList.TryGetValue(b.bom_part_nbr, out var batchInfo))
                        {
                            batchInfo = new Tuple<List<object>, double, double>(new List<object>(), 0.0, 0.0);
                        }

                        // Copies the BOM fields and attaches the batch figures. batchs and batchs2
                        // receive the same list instance, so a change made through one is seen
                        // through the other.
                        bomInfo.Add(new OutBomInfo
                        {
                            workorder = b.workorder,
                            product_code = b.product_code,
                            bom_id = b.bom_id,
                            bom_part_nbr = b.bom_part_nbr,
                            is_primary = b.is_primary,
                            primary_part = b.primary_part,
                            process_code = b.process_code,

                            serial_requirement = b.serial_requirement,
                            uom = b.uom,
                            part_type = b.part_type,
                            part_type_desc = b.part_type_desc,
                            lost_ratio = b.lost_ratio,
                            real_nbr = b.real_nbr,
                            orig_batch_nbr = b.orig_batch_nbr,

                            bom_part_desc = b.bom_part_desc,
                            batchs = batchInfo.Item1,
                            batchs2 = batchInfo.Item1,
                            stockqty = batchInfo.Item2,
                            outqty = batchInfo.Item3
                        });
                    }
                    // BomList is set before the history is read. Both are filled inside the inner
                    // using block, while accessor2 is still open.
                    model.BomList = bomInfo;
                    //获取工单领料日志记录
                    var historyList = accessor2.GetWoStockOut(workorder, username);
               
                    // StockoutList holds the work-order issue log rows for this work order and
                    // user, as returned by GetWoStockOut.
                    model.StockoutList = historyList;
                }
            }
            // Supplier Ids become dictionary keys. ToDictionary throws an ArgumentException if two
            // suppliers share the same Id.
            var suppliers = GetSuppliersList().ToDictionary(x => x.Id);
                model.StockoutList.ForEach(a =>
                {
                    // Supplier and agent-supplier ids that are not in the dictionary give an empty
                    // name rather than null, so the UI always gets a string.
                    a.SupplierName = (suppliers.ContainsKey(a.SupplierId)) ? suppliers[a.SupplierId].Name : "";
                    a.AgentSupplierName= (suppliers.ContainsKey(a.AgentSupplierId)) ? suppliers[a.AgentSupplierId].Name : "";
                });

                return model;
        }
        /// <summary>
        /// 获取工单领料信息
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="workorder"></param>
        /// <returns></returns>
        public MaterialStockOut_GFFL GetWorkOrderMBom(string profile, string workorder, string username)
        {
            // Same flow as GetWorkOrderInfo, but the BOM lines come back as BomInfo objects
            // enriched with unit ids and a conversion rate from rm_material, with no batch
            // aggregation.
            var model = new MaterialStockOut_GFFL();
            using (var accessor = new PolyAccessor(profile))
            {
                var workorderInfo = accessor.GetWorkOrderBaseInfo(workorder);
                if (workorderInfo == null)
                {
                    // An unknown work order returns an empty model before any BOM, history or
                    // supplier work is done.
                    return new MaterialStockOut_GFFL();
                }
                model.DataInfo = workorderInfo;

                var boms = accessor.GetWoEBom(workorderInfo.product_code, workorder);
                using (RmMaterialBatchAccessor accessor2 = new RmMaterialBatchAccessor(profile, Lang))
                {

                    foreach (var bom in boms)
                    {
                        // Runs one query per BOM line against active (_flag = 1) rm_material rows.
                        // Single quotes in the part number are doubled so the value stays inside
                        // the SQL string literal.
                        var material = accessor2.Query<RMaterial>($"select * from rm_material where _flag = 1 and code = '{bom.bom_part_nbr?.Replace("'", "''")}'")?.First();
                        // Only when a material row exists are its unit ids and conversion rate
                        // copied onto the BOM line. Lines without a match keep whatever values
                        // GetWoEBom gave them.
                        if (!material.IsNull())
                        {
                            bom.cunitid = material.cunitid;
                            bom.castunitid = material.castunitid;
                            bom.vchangerate = material.vchangerate;
                        }
                    }
                    // This method fills BomInfo with the raw BomInfo list, whereas
                    // GetWorkOrderInfo fills BomList with OutBomInfo rows.
                    model.BomInfo = boms;
                    //获取工单领料日志记录
                    var historyList = accessor2.GetWoStockOut(workorder, username);

                    model.StockoutList = historyList;
                }
            }
            // Uses the same supplier-name resolution as GetWorkOrderInfo. Unknown ids give empty
            // names, and duplicate supplier Ids make ToDictionary throw.
            var suppliers = GetSuppliersList().ToDictionary(x => x.Id);
            model.StockoutList.ForEach(a =>
            {
                a.SupplierName = (suppliers.ContainsKey(a.SupplierId)) ? suppliers[a.SupplierId].Name : "";
                a.AgentSupplierName = (suppliers.ContainsKey(a.AgentSupplierId)) ? suppliers[a.AgentSupplierId].Name : "";
            });

            return model;
        }


        public string DeleteWOStockOut(string profile, string id)
        {
            using (RmMaterialBatchAccessor accessor = new RmMaterialBatchAccessor(profile, Lang))
            {
                // Returns whatever string RmMaterialBatchAccessor.DeleteWOStockOut produces; null
                // or empty is the success case, following the convention used elsewhere here.
                return accessor.DeleteWOStockOut(id);
            }
        }
        /// <summary>
        /// 添加工单领料
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <param name="storctRole"></param>
        /// <param name="username"></param>
        /// <param name="batchNo"></param>
        /// <param name="type"></param>
        /// <param name="logKey"></param>
        /// <param name="tip"></param>
        /// <returns></returns>
        public string InsertWoStockOut(string profile, MaterialStockOutAddModel model, string storctRole, string username, out string batchNo, out string type, out string logKey ,out string tip)
        {
            // Entry of the scan step. It validates a mother or sub batch against warehouse, stock
            // and work-order BOM, then writes one pending RStockOutLog (Status 2) and lowers the
            // mother batch stock in a transaction.
            Apewer.Logger.Write("母批回车",$"{model.batchnumber}发料母批号");
            // C# requires every out parameter to be assigned on each return path. Assigning empty
            // strings first means all early validation returns leave batchNo, type, logKey and tip
            // empty.
            batchNo = "";
            type = "";
            logKey = "";
            tip = "";
      
            using (RmMaterialBatchAccessor accessor=new RmMaterialBatchAccessor(profile, Lang))
            {
                (RMaterialBatch batch, RMaterialSubBatch subBatch) = accessor.GetBatchInfoByNumber(model.batchnumber, model.subbatchnumber, storctRole);
                // Throws rather than returning a message when neither a mother nor a sub batch
                // matches. storctRole is passed through to the lookup, which can restrict the
                // batches returned.
                if (batch.IsNull() && subBatch.IsNull())
                {
                    throw new Exception($"未获取到指定的批次信息");
                }

                // A scanned sub-batch number yields only the sub batch, so its mother batch is
                // loaded by BatchId. The later checks and the stock update both need the mother.
                if (batch.IsNull())
                {
                    // 如果是采集的子批号，就查以下是否有这个母批
                    batch =accessor.Get<RMaterialBatch>(subBatch.BatchId);
                }

                Apewer.Logger.Write("母批回车", $"获取到指定母批{batch?.Number}");
                // model.type "1" means a mother batch was scanned and "2" a sub batch. The
                // messages add a permission hint unless storctRole is the string "false".
                if("1".Equals(model.type) && (object)batch == null)
                    return $"当前母批号({model.batchnumber})不存在请检查{(storctRole != "false" ? ",或者用户没有使用仓库物料的权限" : "")}";
                if ("2".Equals(model.type)&&(object)subBatch==null)
                    return $"当前子批号({model.batchnumber})不存在请检查{ (storctRole !="false" ? ",或者用户没有使用仓库物料的权限":"") }";

                var suppliers=GetSuppliersList().ToDictionary(a=>a.Id);

                Apewer.Logger.Write("母批回车", $"获取到指定母批所属仓库：{batch?.StockId}");
                // Loads all warehouses once; the batch's warehouse is then found in memory by key.
                var stocks=accessor.Query<RStock>();
                Apewer.Logger.Write("母批回车", $"获取到所有的仓库：{stocks.Length}");
                // The material record supplies the unit ids and the conversion rate used for the
                // quantity conversion and stored on the out-log.
                var material = accessor.GetMaterialByCode(batch.MaterialCode);
                var units = accessor.Query<ROptions>().ToList();
                var cunit = "";
                // A unit id may match an option's Code, Key or Remark. The display text taken is
                // always the first match's Remark, and only when the material actually has a unit
                // id.
                var cunits = units.FindAll(x => x.Code == material.cunitid || x.Key == material.cunitid || x.Remark==material.cunitid);
                if (cunits.Count() > 0 && material.cunitid.NotEmpty())
                {
                    cunit = cunits.First().Remark;
                }
                var castuint = "";
                // The secondary (cast) unit follows the same rule. castuint stays empty when the
                // material has no castunitid or no option matches.
                var castunits = units.FindAll(x => x.Code == material.castunitid || x.Key == material.castunitid|| x.Remark == material.castunitid);
                if (castunits.Count>0 && material.castunitid.NotEmpty())
                {
                    castuint = castunits.First().Remark;
                }
                // The warehouse is matched by Key against the batch's StockId. A batch whose
                // warehouse row is missing is rejected with a message instead of continuing with a
                // null stock.
                var stock = stocks?.ToList()?.Find(x => x.Key == batch?.StockId);
                if (stock.IsNull())
                    return $"批次仓库无效";
                Apewer.Logger.Write("母批回车", $"获取到指定的仓库：{stock.Name}");
                //发料母批
                if (subBatch==null)
                {
                    // Mother-batch path. With a conversion rate written as "a/b", a cast quantity
                    // given by the user is converted into the main quantity; otherwise the main
                    // quantity is converted into the cast quantity.
                    if (material.vchangerate.NotEmpty())
                    {
                        if (model.castoutqty > 0)
                        {
                            var vchangerates = material.vchangerate.Split("/");                            
                            if (vchangerates.Length > 1)
                            {
                                // For vchangerate "2/5" and castoutqty 10, outqty = 10 × 2 / 5 =
                                // 4. A rate without a "/" leaves outqty unchanged.
                                model.outqty = model.castoutqty * Convert.ToDouble(vchangerates[0]) / Convert.ToDouble(vchangerates[1]);
                            }
                        }
                        else
                        {
                            var vchangerates = material.vchangerate.Split("/");
                            if (vchangerates.Length > 1)
                            {
                                // The reverse conversion with the same "2/5" rate: outqty 4 gives
                                // castoutqty = 4 × 5 / 2 = 10.
                                model.castoutqty = model.outqty * Convert.ToDouble(vchangerates[1]) / Convert.ToDouble(vchangerates[0]);
                            }
                        }
                    }
                    else if(model.outqty>0)
                    {
                        // Without a conversion rate, the two quantities are the same number.
                        model.castoutqty = model.outqty;
                    }
                    else {
                        // No rate and no positive main quantity means nothing usable was entered,
                        // so the scan stops here.
                        return $"请输入母批出库数量";
                    }

                    // The warehouse chosen in the UI must match the batch's warehouse, except when
                    // the running program profile is "valbenex".
                    if (One.OneProgram.ProfileName != "valbenex" && model.stockid != batch.StockId)
                            return $"该批次所在仓库为:" + stock.Name + ",与选择仓库" + model.stockname + "不符";
                    // Only mother batches with Status 5 can be issued from.
                    if ((object)batch == null || batch.Status != 5)
                            return $"请输入有效的子批号或者母批号";
                    // batchNo and type are handed back to the caller only once the batch has
                    // passed the warehouse and status checks.
                    batchNo = batch.Number;
                    type = batch.MaterialTypeId;
                    BomInfo bomInfo = new BomInfo();
                    using (var polyAccessor = new PolyAccessor(profile))
                    {
                        // The work order's BOM is read again here to confirm the batch material
                        // belongs to it. A work order with no BOM lines rejects every scan.
                        List<BomInfo> boms = polyAccessor.GetWoEBom(model.productcode, model.workorder);
                        if (boms == null || boms.Count == 0)
                            return $"该工单bom未维护";
                        // The membership check ignores trailing spaces on both part number and
                        // material code, while the lookup on the next line compares them exactly.
                        if (!boms.Exists(x => x.bom_part_nbr.TrimEnd() == batch.MaterialCode.TrimEnd()))
                            return $"该批物料与工单bom不匹配";
                        bomInfo = boms.FirstOrDefault(x => x.bom_part_nbr == batch.MaterialCode);
                        // Only under the "valbenex" profile, an over-quota warning is computed. It
                        // is returned through tip and does not block the issue.
                        if(One.OneProgram.ProfileName == "valbenex")
                        {
                            WoInfo woInfo = polyAccessor.GetWorkOrderBaseInfo(model.workorder);
                            double plan_serial_requirement = Convert.ToDouble(bomInfo.serial_requirement) * (Convert.ToInt32(woInfo.plan_qty));
                            var batchInfoList = accessor.GetBomBatchInfo(batch.MaterialCode, model.workorder);
                            // Quota = serial_requirement × plan_qty. Example: 2 × 100 = 200. With
                            // 150 already issued (Item3) and 60 scanned now, 210 exceeds 200, so
                            // tip reports an excess of 10.
                            if (plan_serial_requirement < (model.outqty + batchInfoList.Item3))
                            {
                                tip = $"工单{model.workorder}已超定额发料{(model.outqty + batchInfoList.Item3 - plan_serial_requirement).ToString()}";
                            }
                        }
                    }
                    // The positive-quantity check comes after the conversion, so a cast quantity
                    // that converts to zero or less is still rejected.
                    if (model.outqty <= 0)
                            return $"请输入母批出库数量";
                    // The scan may not take more than the mother batch's recorded stock.
                    if (model.outqty > batch.StockNum)
                            return $"母批数量不足";

                }
                else
                {
                    // Sub-batch path. A sub batch is always issued whole, so it must still hold
                    // stock.
                    if (subBatch.StockNum <= 0)
                        return $"该子批已无库存";
                    // Unlike the mother path, this warehouse check has no profile exception.
                    if (model.stockid != batch.StockId)
                        return $"该批次所在仓库为:" + stock.Name + ",与选择仓库" + model.stockname + "不符";
                    if ((object)batch == null || batch.Status != 5)
                        return $"该子批号的母批号已失效或已出库";
                    // A sub batch claiming more stock than its mother is refused, because the
                    // mother stock is later reduced by the full sub-batch quantity.
                    if (subBatch.StockNum > batch.StockNum)
                            return $"该子批号"+subBatch.SubNumber+"的库存数大于对应母批号" + batch.Number + "的库存数";
                    batchNo = batch.Number;
                    type = batch.MaterialTypeId;
                    BomInfo bomInfo = new BomInfo();
                    using (var accessor2 = new PolyAccessor(profile))
                    {
                        List<BomInfo> boms = accessor2.GetWoEBom(model.productcode, model.workorder);
                        if (boms == null || boms.Count == 0)
                            return $"该工单bom未维护";
                        // The BOM check in this path compares part number and material code
                        // exactly, with no trimming.
                        if (!boms.Exists(x => x.bom_part_nbr == batch.MaterialCode))
                            return $"该批物料与工单bom不匹配";
                        bomInfo =boms.FirstOrDefault(x => x.bom_part_nbr == batch.MaterialCode);
                        // Same quota warning as the mother path, limited to the "valbenex" profile
                        // and reported only through tip.
                        if (One.OneProgram.ProfileName == "valbenex")
                        {
                            WoInfo woInfo = accessor2.GetWorkOrderBaseInfo(model.workorder);
                            var batchInfoList = accessor.GetBomBatchInfo(batch.MaterialCode, model.workorder);
                            double plan_serial_requirement = Convert.ToDouble(bomInfo.serial_requirement) * (Convert.ToInt32(woInfo.plan_qty));
                            if (plan_serial_requirement < (model.outqty + batchInfoList.Item3))
                            {
                                tip = $"工单{model.workorder}已超定额发料{(model.outqty + batchInfoList.Item3 - plan_serial_requirement).ToString()}";
                            }
                        }
                    }
                }
                // Holds the key of the log created inside the transaction callback, so it can be
                // copied to the out parameter after the transaction returns.
                string newLogKey = null;
                // The log insert and the batch stock update run in one InTransaction callback. Its
                // null-or-message result is what this method returns.
                var transaction = accessor.InTransaction(() =>
                {
                    //发料母批
                    if (subBatch == null)
                    {
                        // The log is created with Status 2. WoStockOutConfirm accepts only logs at
                        // this status and moves them to 1.
                        RStockOutLog log = new RStockOutLog
                        {
                            BatchId = batch.Key,
                            BatchNumber = batch.Number,
                            Status = 2,
                            CreateTime = DateTime.Now.Lucid(),
                            StockOutQty = model.outqty,
                            WorkOrder = model.workorder,
                            MaterialCode = batch.MaterialCode,
                            StockId = batch.StockId,
                            StockName = stock.Name,
                            AreaCode = model.areacode,
                            LineStockName = model.linestockname,
                            LineStockId = model.linestockid,
                            ReceiptDocNo = batch.ReceiptDocNo,
                            Profile = profile,
                            OutTime = model.outtime,
                            OperatorCode = username,
                            cunitid = material.cunitid,
                            castunitid= material.castunitid,
                            vchangerate= material.vchangerate,
                            CastStockOutQty=model.castoutqty,
                            unit=cunit,
                            castunit=castuint,

                        };

                        // Insert returns a non-empty string on failure. The callback then returns
                        // a message before the batch is touched.
                        if (accessor.Insert<RStockOutLog>(log, false).NotEmpty())
                            return $"出库失败";

                        newLogKey = log.Key;

                        // Total issued quantity for the mother batch, read after the new log has
                        // been inserted.
                        var qty = accessor.GetStockOutQtyByBatchId(batch.Key);
                        // With MeltezaNccClient.Required, stock is reduced incrementally.
                        // Otherwise it is recomputed as FormerReceiveNum minus the total from the
                        // out-logs.
                        if (MeltezaNccClient.Required)
                        {
                            batch.StockNum = batch.StockNum - model.outqty;
                        }
                        else
                        {
                            // Example: received 100 with out-logs totalling 35 gives StockNum =
                            // 65, whatever StockNum held before.
                            batch.StockNum = batch.FormerReceiveNum - qty;
                        }
                        if (accessor.Update(batch).NotEmpty())
                            return $"更新母批库存失败";
                    }
                    //发料子批
                    else
                    {
                        // For a sub batch, the logged quantity is the sub batch's whole StockNum,
                        // not model.outqty.
                        RStockOutLog log = new RStockOutLog
                        {
                            BatchId = batch.Key,
                            BatchNumber = batch.Number,
                            Status = 2,
                            SubBatchId = subBatch.Key,
                            SubBatchNumber = subBatch.SubNumber,
                            CreateTime = DateTime.Now.Lucid(),
                            StockOutQty = subBatch.StockNum,
                            WorkOrder = model.workorder,
                            MaterialCode = batch.MaterialCode,
                            StockId = batch.StockId,
                            StockName = stock.Name,
                            AreaCode = model.areacode,
                            LineStockName = model.linestockname,
                            LineStockId = model.linestockid,
                            ReceiptDocNo = batch.ReceiptDocNo,
                            OperatorCode = username,
                            cunitid = material.cunitid,
                            castunitid = material.castunitid,
                            vchangerate = material.vchangerate,
                            CastStockOutQty = model.castoutqty,
                            unit = cunit,
                            castunit = castuint
                    };

                        if (accessor.Insert<RStockOutLog>(log, false).NotEmpty())
                            return $"出库失败";

                        newLogKey = log.Key;
                 
                        // Example: mother stock 100 and sub-batch stock 30 gives mother stock 70.
                        batch.StockNum = batch.StockNum - subBatch.StockNum;
                        

                        // The sub batch is marked issued (StockOutStatus 1) and emptied before the
                        // mother row is written. Either failure ends the callback with a message.
                        if (!accessor.Execute($"update rm_material_sub_batch set StockOutStatus = 1,StockNum = 0 where _key = '{subBatch.Key}'").Success)
                            return "更新子批出库状态失败";
                        // 修改 母批号的库存量
                        if (!accessor.Execute($"update rm_material_batch set StockNum = {batch.StockNum} where _key = '{batch.Key}'").Success)
                            return $"更新母批库存失败";
                    }
                    return null;
                });
                // logKey is set after the transaction even on failure. In that case it holds
                // whatever key was assigned before the failing step, or null.
                logKey = newLogKey;
                return transaction;
            }

        }

               /// <summary>
        /// 工单发料确认
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string WoStockOutConfirm(string profile, MaterialStockOutModel model, string userId,string actionType)
        {
            // Wraps the confirm logic in the service-level transaction and passes in an accessor
            // owned and disposed by this method.
            using (var accessor = new RmMaterialBatchAccessor(profile, Lang))
            {
                var transaction = base.InTransaction(() =>
                {
                    return WoStockOutConfirm(accessor, profile, model, userId, actionType);
                });
                return transaction;
            }
        }
        /// <summary>
        /// 工单发料确认
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string WoStockOutConfirm(RmMaterialBatchAccessor accessor, string profile, MaterialStockOutModel model, string userId, string actionType)
        {
            // Local copies of the parameters, used inside the transaction callback and the
            // supplier and NCC steps.
            var profile2 = profile;
            var accessor2 = accessor;
            var model2 = model;
            var userId2 = userId;
            var bomList = new List<BomInfo>();
            var wo = new WoInfo();
            using (PolyAccessor polyAccessor = new PolyAccessor(profile2))
            {

                // The BOM is needed to fill part type, unit and serial requirement for each
                // confirmed batch. A work order without BOM lines cannot be confirmed.
                bomList = polyAccessor.GetWoEBom(model.ProductCode, model.WorkOrder);
                if (bomList == null || bomList.Count == 0)
                    return $"该工单bom未维护";
                // The work-order header supplies the work-order number, sale order and product
                // code for the main record and the external payload.
                wo = polyAccessor.GetWorkOrderBaseInfo(model2.WorkOrder);
            }

            string outType2 = "";
            using (var accOptions = new RmOptionsAccessor(profile, Lang))
            {
                    var opts= new PageItem<ROptionPageModel> ();
                    // model.OutType holds an option id. Its Code becomes the out type, or null
                    // when the option is missing, which is stored as "".
                    outType2 = (accOptions.GetById(model2.OutType)?.Code);
            }

            // For profiles containing "dormedex", out type code "0111" is refused when no project
            // is chosen.
            if (profile.Contains("dormedex") && outType2=="0111" && model2.Project.IsEmpty())
            {
                return "请选择研发项目";
            }
            using (var accountService = new One.MesGroup.Account.Service())

            {
                // userdata is the confirming operator (executor). pickuserdata, loaded next, is
                // the picking user whose Key and Name go on the main record.
                var userdata = accountService.GetUser(userId2, false);
                if (userdata.IsNull())
                {
                    return $"人员信息不存在";
                }

                var pickuserdata = accountService.GetUser(model.pick_user, false);
                using (var service = new One.MesGroup.Business.Service())
                {
                    var dept = service.GetDepartment().Find(x => x.id == userdata.department);



                    // Supplier lookup by Id is used for supplier and second-supplier names and
                    // codes, and for the agent supplier required by the external posting.
                    var suppliers = GetSuppliersList().ToDictionary(a => a.Id);

                    BomInfo bomInfo = new BomInfo();
                    RMaterialBatch batch = new RMaterialBatch();
                    var bodyData = new List<object>();
                    var AddBatch = new List<MESBatchAddModel>();
                    var AddSubBatch = new List<MESBatchAddModel>();
                    var ncclog = string.Empty;
                    var ncclog2 = string.Empty;
                    // Pending logs are grouped by warehouse id. Each group is processed, and
                    // posted externally, separately.
                    var stockslog = model2.OutLogs.Group(s => s.StockId);
                    if (stockslog == null)
                    {
                        return $"未获取到仓库信息";
                    }
                    Apewer.Logger.Write("确认发料", $"获取到 {stockslog.Count} 个仓库数据");
                    //创建发料单
                    int count = 0;
                    var factoryService = new RmStockAccessor(profile2, accessor2.Source, Lang);

                    // The warehouse list is fetched once. The first group's warehouse becomes the
                    // warehouse on the main record.
                    var stockList = factoryService.GetStockList(1, 9999, "false", ref count);
                    var stock = stockList.Find(s => s.Id == stockslog.First().Key);
                    var outStockCode = string.Empty;
                    if (stock.IsNull())
                        return $"仓库不存在";
                    outStockCode = stock.Code;
                    var factories = GetFactoriesList();
                    var factoryInfo = factories.FirstOrDefault(a => a.Profile == profile2);

                    DateTime now = DateTime.Now;
                    // Prefix "CC", then the factory code (empty when no factory matches the
                    // profile), then four-digit year, two-digit month and two-digit day.
                    // GetWaterNumber turns this prefix into the document number.
                    string number1 = string.Format("CC{0}{1:0000}{2:00}{3:00}", factoryInfo?.Code, now.Year.ToString(), now.Month, now.Day);

                    string ReceiptDocNo = "";
                    using (RmTransferAccessor accessor1 = new RmTransferAccessor(profile2, Lang))
                    {
                        ReceiptDocNo = accessor1.GetWaterNumber(number1);
                    }
                    // One main issue record per confirmation, built fully before the transaction
                    // starts so the callback only inserts it.
                    RStockOutLogMain OutLogMain = new RStockOutLogMain();
                    OutLogMain.bill_no = ReceiptDocNo;
                    OutLogMain.AreaCode = model.areacode;
                    OutLogMain.LineStockId = model.linestockid;
                    OutLogMain.LineStockName = model.linestockname;
                    OutLogMain.WorkOrder = wo.workorder;
                    OutLogMain.SaleOrder = wo.sale_order;
                    OutLogMain.StockId = stock.Id;
                    OutLogMain.StockName = stock.Name;
                    OutLogMain.OutType = outType2 ?? "";
                    OutLogMain.DepartmentCodeOne = model.pick_department;    //需要库房信息
                    OutLogMain.DepartmentCodeTwo = model.pick_department_two; //需要库房信息
                    OutLogMain.OperatorKey = pickuserdata.Key;
                    OutLogMain.OperatorName = pickuserdata.Name;
                    OutLogMain.Project=model.Project;
                    OutLogMain.CreateTime = DateTime.Now.Lucid();
                    OutLogMain.OutTime = model.OutTime;
                    OutLogMain.Status = 2;
                    OutLogMain.Profile = profile2;
                    OutLogMain.ExecutorKey = userdata.Key;
                    OutLogMain.ExecutorName = userdata.Name;

                    RproductMaterialApplyMain ProductMaterialApplyMain = null;

                    // When the confirmation comes from a production material-apply request, that
                    // request is loaded so its status can be advanced inside the same transaction.
                    if (model.product_material_apply.NotEmpty())
                    {
                        ProductMaterialApplyMain = accessor2.Get<RproductMaterialApplyMain>(model.product_material_apply, 1);
                    }

                    // All writes for the confirmation happen in this callback. The external
                    // posting also happens inside it, per warehouse group.
                    var transaction = accessor2.InTransaction(() =>
                    {
                        //判断并且创建出库主记录
                        if (accessor2.Insert<RStockOutLogMain>(OutLogMain, false).NotEmpty())
                            return "出库主记录新增失败";
                        //修改生产领料申请单状态
                        if (ProductMaterialApplyMain.NotNull())
                        {
                            // Status 2 marks the apply request as linked to an issue note, per the
                            // status list on ProductMaterialApply.
                            ProductMaterialApplyMain.status =2;
                            if (accessor2.Update<RproductMaterialApplyMain>(ProductMaterialApplyMain).NotEmpty())
                                return "更新领料申请单的状态失败";
                        }


                        // Per warehouse group: update each out-log, build the batch payloads for
                        // the task queue, write a process log, and optionally build and send one
                        // external document.
                        foreach (var stocklog in stockslog)
                        {
                            Apewer.Logger.Write("确认发料", "开始", stocklog.Key);
                            // stock is reassigned to this group's warehouse so the external header
                            // uses the right warehouse code.
                            stock = stockList.Find(s => s.Id == stocklog.Key);
                            // bodyData holds the external line items for one warehouse only, so it
                            // is cleared at the start of each group.
                            bodyData.Clear();
                            var logvalue = stocklog.Value;
                            Apewer.Logger.Write("确认发料", "logvalue值", logvalue.Count());
                            // Per-group cache of batch inspection results for QueryBatchIqc, so a
                            // batch appearing in several logs is queried only once.
                            var check = new Dictionary<string, string>();
                            foreach (var l in logvalue)
                            {
                                // Each incoming line refers to an existing out-log by id. A
                                // missing log or one not at Status 2 aborts the whole
                                // confirmation.
                                var log = accessor2.Get<RStockOutLog>(l.OutLogId);
                                if (log.IsNull())
                                {
                                    return $"未获取到新增的出库记录rm_stock_out_log：{l.OutLogId}";
                                }
                                if (log.Status != 2)
                                {
                                    return "该扫描记录已出库或被删除，请刷新页面并检查";
                                }
                                Apewer.Logger.Write("确认发料", "获取出库记录", log.Key);

                                //根据母批查找是否存在对应子批，对应的图层的set数据
                                if (log.SubBatchId.IsEmpty())
                                {
                                    // Mother-batch log: the batch is reloaded by number with stock
                                    // role "false", and the matching BOM line supplies part type,
                                    // unit and serial requirement.
                                    batch = accessor.GetBatchInfoByNumber(log.BatchNumber,"", "false").Item1;
                                    bomInfo = bomList.FirstOrDefault(x => x.bom_part_nbr == batch.MaterialCode);
                                    var mbModel = new MESBatchAddModel
                                    {
                                        WorkOrder = model.WorkOrder,
                                        MaterialCode = batch.MaterialCode,
                                        BatchNumber = batch.Number,
                                        MaterialTypeCode = bomInfo.part_type,
                                        Uom = bomInfo.uom,
                                        Number = log.StockOutQty,
                                        stockName = batch.StockName,
                                        SupplierBatchNo = batch.SupplierBatchNumber,
                                        SerialRequirement = Convert.ToDouble(bomInfo.serial_requirement),
                                    };
                                    if (suppliers.ContainsKey(batch.SupplierId))
                                    {
                                        mbModel.SupplierName = suppliers[batch.SupplierId].Name;
                                        mbModel.SupplierCode = suppliers[batch.SupplierId].Code;
                                    }
                                    // A second supplier given on the line is used only if it is a
                                    // known supplier. Otherwise the batch's own supplier is copied
                                    // into both the line and the payload.
                                    if (!l.SecondSupplier.IsEmpty() && suppliers.ContainsKey(l.SecondSupplier))
                                    {
                                        mbModel.SecondSupplierName = suppliers[l.SecondSupplier].Name;
                                        mbModel.SecondSupplierCode = suppliers[l.SecondSupplier].Code;
                                    }
                                    else
                                    {
                                        l.SecondSupplier = batch.SupplierId;
                                        mbModel.SecondSupplierName = mbModel.SupplierName;
                                        mbModel.SecondSupplierCode = mbModel.SupplierCode;
                                    }
                                    // Only under the "tordedor" profile is the batch's inspection
                                    // result looked up and attached as IsOk.
                                    if (profile2 == "tordedor")
                                    {
                                        mbModel.IsOk = QueryBatchIqc(accessor2, mbModel.BatchNumber, ref check);
                                    }
                                    AddBatch.Add(mbModel);
                                }
                                else
                                {
                                    // Sub-batch log: both mother and sub batch are reloaded, and
                                    // the sub number is added to the payload, which goes into
                                    // AddSubBatch instead of AddBatch.
                                    var batchInfo = accessor.GetBatchInfoByNumber(log.BatchNumber, log.SubBatchNumber, "false");
                                    batch = batchInfo.Item1;
                                    bomInfo = bomList.FirstOrDefault(x => x.bom_part_nbr == batch.MaterialCode);
                                    var subbatch = batchInfo.Item2;
                                    var mbModel = new MESBatchAddModel
                                    {
                                        WorkOrder = model.WorkOrder,
                                        MaterialCode = batch.MaterialCode,
                                        BatchNumber = batch.Number,
                                        MaterialTypeCode = bomInfo.part_type,
                                        Uom = bomInfo.uom,
                                        Number = log.StockOutQty,
                                        SubBatchNumber = subbatch.SubNumber,
                                        SupplierBatchNo = batch.SupplierBatchNumber,
                                        SerialRequirement = Convert.ToDouble(bomInfo.serial_requirement),
                                        stockName = batch.StockName,
                                    };
                                    if (suppliers.ContainsKey(batch.SupplierId))
                                    {
                                        mbModel.SupplierName = suppliers[batch.SupplierId].Name;
                                        mbModel.SupplierCode = suppliers[batch.SupplierId].Code;
                                    }
                                    if (!l.SecondSupplier.IsEmpty() && suppliers.ContainsKey(l.SecondSupplier))
                                    {
                                        mbModel.SecondSupplierName = suppliers[l.SecondSupplier].Name;
                                        mbModel.SecondSupplierCode = suppliers[l.SecondSupplier].Code;
                                    }
                                    else
                                    {
                                        l.SecondSupplier = batch.SupplierId;
                                        mbModel.SecondSupplierName = mbModel.SupplierName;
                                        mbModel.SecondSupplierCode = mbModel.SupplierCode;
                                    }
                                    if (profile2 == "tordedor")
                                    {
                                        mbModel.IsOk = QueryBatchIqc(accessor2, mbModel.BatchNumber, ref check);
                                    }
                                    AddSubBatch.Add(mbModel);
                                }

                                // The log moves from Status 2 to 1, records the resolved second
                                // supplier and is linked to the new main record through
                                // parent_key.
                                log.Status = 1;
                                log.SecondSupplier = l.SecondSupplier;
                                log.parent_key= OutLogMain.Key;
                                if (accessor2.Update<RStockOutLog>(log).NotEmpty())
                                    return $"出库记录状态更新失败";
                                var record = new RMaterialProcessLog();
                                record.Number = batch.Number;

                                // The process-log quantity is the logged out quantity. When that
                                // is not positive, the batch's current stock is used instead.
                                if (log.StockOutQty > 0)
                                {
                                    record.Num = log.StockOutQty;
                                }
                                else
                                {
                                    record.Num = batch.StockNum;
                                }
                                var material = new RmMaterialAccessor(profile2, accessor2.Source, Lang);
                                var searchnums = material.GetSearchNum(batch.MaterialTypeId);
          
                                //记录累计使用数量
                                if (searchnums.Count > 0) //=0 则代表数据有误,因为母批生成原辅料、原辅料规格信息已经添加进去
                                {
                                    // NumAll accumulates usage per material type: an existing
                                    // NumAll of 500 plus Num 20 gives 520. When GetSearchNum
                                    // returns nothing, NumAll is just Num.
                                    var numall = searchnums[0].NumAll;
                                    if (!string.IsNullOrEmpty(numall+""))
                                    {
                                        record.NumAll = (searchnums[0].NumAll + record.Num);
                                    }
                                    else
                                    {
                                        record.NumAll = 0 + record.Num;
                                    }
                                }
                                else
                                {
                                    record.NumAll = 0 + record.Num;
                                }


                                record.MaterialTypeId = batch.MaterialTypeId;
                                record.SupplierId = batch.SupplierId;
                                record.StockId = batch.StockId;
                                record.LocationId = batch.LocationId;
                                record.AllocationNo = batch.AllocationNo;
                                record.OriginalBatchNo = batch.OriginalBatchNo;
                                record.Status = 1;
                                record.CreateUserId = userId2;
                                record.CreateTime = DateTime.Now.Lucid();
                                // The result of this insert is not checked, so a failure here does
                                // not stop the confirmation.
                                accessor2.Insert<RMaterialProcessLog>(record, false);

                                Apewer.Logger.Write("确认发料", "开始进入NCC接口");
                                // The external posting path requires the batch to have a known
                                // agent supplier. Both checks throw instead of returning a
                                // message.
                                if (MeltezaNccClient.Required)
                                {
                                    if (batch.AgentSupplierId.IsEmpty())
                                    {
                                        throw new Exception($"批次【{batch?.Number}】没有选择代采供应商。");
                                    }
                                    if (!suppliers.ContainsKey(batch.AgentSupplierId))
                                    {
                                        throw new Exception($"批次【{batch?.Number}】的代采供应商无效。");
                                    }
                                    var er = suppliers[batch.AgentSupplierId];
                                    var v = er.Code??"";
            
                                    // The external material info is looked up by the work order's
                                    // product code. Its F_MAT value is placed on every line item
                                    // as cmeasdocid.
                                    var materialinfo = new MeltezaNccClient().GetMaterialInfo(wo.product_code);
                                    if (materialinfo.IsEmpty())
                                        return "获取NCC主物料错误";
                                    Apewer.Logger.Write("确认发料", "已获取到NCC物料信息");
                                    string F_MAT = Json.From(materialinfo)["F_MAT"];
                                    if (F_MAT.IsEmpty())
                                        return "获取NCC主物料错误";
                                    //组装nccbody

                                    bodyData.Add(new
                                    {
                                        blargessflag = "",
                                        cinventoryid = batch.MaterialCode,
                                        cinvunitid = batch.cunitid,
                                        castunit = batch.castunitid,
                                        vchangerate = batch.vchangerate,
                                        Descargonum = record.Num.ToString(),
                                        headSourceAssistUnitQty = record.Num.ToString(),
                                        headSourceQty = record.Num.ToString(),
                                        cvendorid = v,
                                        vfree0 = wo.sale_order,
                                        vfree1 = wo.workorder,
                                        vfree2 = outType2 ?? "",//收发类型编码
                                        assistcaltype1 = model.Project ?? "",//项目编码
                                        assistcaltype2 = "",//作业编码
                                        cmeasdocid = F_MAT.ToString()
                                    });


                                }
                            }



                            // One external document per warehouse group: header from this group's
                            // warehouse, the users and the picking department, plus the line items
                            // collected above.
                            if (MeltezaNccClient.Required)
                            {
                                // Falls back to a null org code when no factory matches the
                                // profile.
                                var valueFactoryid = factoryInfo?.oa_companycode;

                                object[] paramsInfo = new object[]
                                {
                                    new
                                    {
                                        headInfo = new
                                        {
                                                pk_group="001",
                                                pk_org=valueFactoryid,
                                                cwarehouseid=stock?.Code,
                                                vnote="",
                                                vbilltypecode="4D-Cxx-01",
                                                dbilldate=model.OutTime,
                                                dmakedate=model.OutTime,
                                                cdispatcherid=userdata.workcode,
                                                coperatorid=pickuserdata.workcode,
                                                vfree1=model.pick_department_two.IsEmpty()||model.pick_department_two.IsNull()?model.pick_department:model.pick_department_two,
                                                vfree2=model.pick_department_two.IsEmpty()||model.pick_department_two.IsNull()?model.pick_department:model.pick_department_two,
                                                creceiptcorpid="2",
                                                cbilltype=userdata.workcode,
                                                ccustomerid=userdata.workcode,
                                                billmaker=userdata.workcode,
                                                creationtime=model.OutTime
 
                                        },
                                        itemInfo = bodyData.ToArray()
                                    }
                                };
                                var address = "/nccloud/api/ic/materialoutext/savesign";
                                var json1 = new MeltezaNccClient().PostJson(address, paramsInfo);
                                // The raw response is bound to all out-log ids of the whole
                                // confirmation, joined with "','", before the response is checked.
                                MeltezaNccClient.SaveBinding<RStockOutLog>(model2?.OutLogs?.Select(s=>s.OutLogId).ToList().Join("','"), json1, $@"Profile = {profile2}");
                                if (json1.IsEmpty())
                                    return "材料发料对接NCC返回错误，返回值为空";
                                Json json = Json.From(json1);

                                // On an explicit failure, the error text is cut before its
                                // errorStack part for logging. Statements marking the logs and the
                                // main record with NccResult 3 are prepared, and the callback
                                // returns the message.
                                if (json["success"] == "false")
                                {
                                    
                                    string str3 = ((object)json).ToString();
                                    var num3 = str3.IndexOf("\",\"errorStack\":\"");
                                    if (num3 > 0)
                                        str3 = str3.Substring(0, num3);
                                    Apewer.Logger.Write("材料发料对接NCC", "/nccloud/api/ic/materialoutext/savesign", "材料发料对接NCC", ((object)Json.From(paramsInfo)).ToString(), str3);
                                    Apewer.Logger.Write("确认发料", "错误修改log日志");
                                    // These update statements are only collected here. They run
                                    // after the transaction callback has returned.
                                    ncclog += "update rm_stock_out_log set NccErrMsg = '" + json["message"].ToString().Replace("'", "''") + "',NccResult=3 where  _key in ('"
                                    + model2.OutLogs.Select(s => s.OutLogId).ToList().Join("','") + "'); ";
                                    ncclog2 =$"update rm_stock_out_log_main set NccErrMsg = '" + ((string)json["message"])?.Replace("'", "''") + "',NccResult=3 where _key = '"+OutLogMain.Key+"';";

                                    return "材料发料对接NCC返回错误" + json["message"].ToString();
                                }

                                string NccReturnNO = "";
                                string NccCgeneralhid = "";
                                try
                                {
                                    // The type name in the response is rewritten so it matches the
                                    // icMaterialOutHeadVO property. Parse errors are caught,
                                    // leaving both returned numbers as empty strings.
                                    var arr= Json.DeserializeArray<global::iccData>(json["data"].ToString().Replace("ic.MaterialOutHeadVO","icMaterialOutHeadVO"));
                                    NccReturnNO = arr.First()?.icMaterialOutHeadVO?.vbillcode??"";
                                    NccCgeneralhid = arr.First()?.icMaterialOutHeadVO?.cgeneralhid ?? "";
                                }
                                catch (Exception ex)
                                {
                                    var ee= ex.Message;
                                }

                                Apewer.Logger.Write("确认发料", "正确修改log日志");
                                // ncclog accumulates statements across warehouse groups, while
                                // ncclog2 holds only the latest group's statement. Both mark
                                // success with NccResult 2 and the returned bill number.
                                ncclog += $"update rm_stock_out_log set  _updated = {DateTime.Now.Stamp()}, NccReturnNO = '" + NccReturnNO.Replace("'", "''") + "',NccResult=2 where _key in ('"
                                    + model2.OutLogs.Select(s => s.OutLogId).ToList().Join("','") + "');";
                                ncclog2 = $"update rm_stock_out_log_main set _updated = {DateTime.Now.Stamp()},NccReturnNO = '" + NccReturnNO.Replace("'", "''") + "',NccCgeneralhid = '"+ NccCgeneralhid.Replace("'", "''") + "',NccResult=2 where _key = '" + OutLogMain.Key + "';";
                            }
                        }
                        Apewer.Logger.Write("确认发料", "发料完成");
                        // Every collected batch payload is queued as an AddBatch or AddSubBatch
                        // task, serialized to JSON, once all groups have been processed.
                        var taskService = new RmTaskService(accessor2.Source, true);
                        foreach (var i in AddBatch)
                        {
                            taskService.Add(profile2, "AddBatch", Apewer.Json.SerializeObject(i), true);
                        }
                        foreach (var j in AddSubBatch)
                        {
                            taskService.Add(profile2, "AddSubBatch", Apewer.Json.SerializeObject(j), true);
                        }
                         
                        return null;
                    });
                    // The write-back statements run after the transaction callback has returned,
                    // whatever its result. Their failures are only logged and do not change the
                    // returned value.
                    if (!ncclog.IsEmpty())
                    {
                        try
                        {
                            accessor2.Execute(ncclog);
                        }
                        catch (Exception exe)
                        {
                            Apewer.Logger.Write("NCC保存回写失败", exe.Message);
                        }
                    }
                    if (!ncclog2.IsEmpty())
                    {
                        try
                        {
                            accessor2.Execute(ncclog2);
                        }
                        catch (Exception exe)
                        {
                            Apewer.Logger.Write("NCC主记录保存回写失败", exe.Message);
                        }
                    }
                    return transaction;
                }
            }
        }

               /// <summary>
               /// 查询批次收货的检验信息
               /// </summary>
               /// <param name="accessor"></param>
               /// <param name="batchNo"></param>
               /// <param name="batchIqcInfo"></param>
               /// <returns></returns>
        public string QueryBatchIqc(RmMaterialBatchAccessor accessor, string batchNo, ref Dictionary<string, string> batchIqcInfo)
        {
            // Caches inspection results per batch number in the caller's dictionary, so repeated
            // batches in one confirmation hit the accessor once. A result from QueryBatchIqcInfo
            // is stored even if it is null.
            if (batchIqcInfo.ContainsKey(batchNo))
            {
                return batchIqcInfo[batchNo];
            }
            var agentSupplier = accessor.QueryBatchIqcInfo(batchNo);
            batchIqcInfo.Add(batchNo, agentSupplier);
            return agentSupplier;
        }

        /// <summary>
        /// 根据母批号获取物料信息，查找历史是否有相同物料领料的其他批次信息
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="batchNo"></param>
        /// <returns></returns>
        public string SearchOldMaterial(string profile, string batchNo, string stockRole, MaterialStockOutAddModel model)
        {
            using (RmMaterialBatchAccessor accessor = new RmMaterialBatchAccessor(profile, Lang))
            {
                (RMaterialBatch batch, _) = accessor.GetBatchInfoByNumber(batchNo, "", stockRole);
                if (batch == null)
                    return null;
                // The search itself uses the material code, receive time, batch number and
                // selected warehouse; how they are matched is left to SearchOldMaterial.
                return accessor.SearchOldMaterial(batch.MaterialCode, batch.ReceiveTime, batch.Number, model.stockid);
            }
        }

        /// <summary>
        /// 查询跨工厂出库单列表
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<object> GetRStockOutCrossFactoryList(string profile, StockoutSearchModel model)
        {
            // The search model is accepted but not passed on; the accessor call takes no filter.
            using (var accessor = new RmPhotovolTaicmaterialsAccessor(profile, Lang))
            {
                return accessor.GetRStockOutCrossFactoryList();
            }
        }


        /// <summary>
        /// 查询跨工厂出库的物料
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<object> GetRStockOutCrossFactoryEntry(string profile, StockoutSearchModel model)
        {
            // Suppliers are loaded before the accessor is opened and passed in so the accessor can
            // resolve supplier data for the entries.
            List<RmSuppliers> suppliers = GetSuppliersList();
            using (var accessor = new RmPhotovolTaicmaterialsAccessor(profile, Lang))
            {
                return accessor.GetRStockOutCrossFactoryEntry(model,suppliers);
            }
        }

        /// <summary>
        /// 添加物料
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public string SaveRStockOutCrossFactory(string profile,StockoutCrossFactoryBillModel model,string userId)
        {
            // Creates a cross-factory outbound bill when model.Id is empty, otherwise edits the
            // existing one. Both paths lock the chosen batches, write process logs and then ask
            // RmTransferService to move the batches.
            using (var accessor = new RmPhotovolTaicmaterialsAccessor(profile, Lang))
            {
                if (model.Id.IsEmpty())
                {
                    // Bill numbers must be unique; an existing BillNo stops creation before
                    // anything is written.
                    if (accessor.IsExistRStockOutCrossFactory(model.BillNo))
                    {
                        return "该出库单已经存在";
                    }
                    RStockOutCrossFactory rStockOutCrossFactory = new RStockOutCrossFactory();
                    rStockOutCrossFactory.BillNo = model.BillNo;
                    rStockOutCrossFactory.Operator = model.Operator;
                    rStockOutCrossFactory.OutFactoryId = model.OutFactoryId;
                    rStockOutCrossFactory.OutFactory = model.OutFactory;
                    rStockOutCrossFactory.ReceiveFactoryId = model.ReceiveFactoryId;
                    rStockOutCrossFactory.ReceiveFactory = model.ReceiveFactory;
                    rStockOutCrossFactory.FactoryTypeCode = model.FactoryTypeCode;
                    rStockOutCrossFactory.FactoryTypeName = model.FactoryTypeName;
                    rStockOutCrossFactory.ReceiveOperator = model.ReceiveOperator;
                    rStockOutCrossFactory.ReceiveOperatorId = model.ReceiveOperatorId;
                    rStockOutCrossFactory.OutOperatorId = model.OutOperatorId;
                    rStockOutCrossFactory.OutOperator = model.OutOperator;
                    rStockOutCrossFactory.OperatorId = model.OperatorId;
                    rStockOutCrossFactory.Status = "1";
                    //加上销售订单
                    rStockOutCrossFactory.materialSaleLey = model.MaterialSaleKey;
                    if (accessor.Insert<RStockOutCrossFactory>(rStockOutCrossFactory, false).NotEmpty())
                    {
                        return "新增出库失败";
                    }
                    // The header is read back by BillNo to get the Key that each entry stores as
                    // its ParentId.
                    RStockOutCrossFactory rStockOutCrossFactory1 = accessor.GetRStockOutCrossFactoryByBillNo(model.BillNo);
                    //调用NCC调拨单入库中厂区合并调用
                    MoveBatchRequest request = new MoveBatchRequest();
                    List<string> id = new List<string>();
                    request.list = new List<MaterialList>();
                    // A separate material accessor on the same Source is used to read accumulated
                    // usage and to insert process logs.
                    var material = new RmMaterialAccessor(profile, Source, Lang);
                    foreach (var item in model.EntryList)
                    {
                        RStockOutCrossFactoryEntry rStockOutCrossFactoryEntry = new RStockOutCrossFactoryEntry();
                        rStockOutCrossFactoryEntry.ParentId = rStockOutCrossFactory1.Key;
                        rStockOutCrossFactoryEntry.BatchId = item.BatchId;
                        rStockOutCrossFactoryEntry.BatchNumber = item.BatchNumber;
                        rStockOutCrossFactoryEntry.StockOutQty = item.StockOutQty;
                        rStockOutCrossFactoryEntry.StockId = item.StockId;
                        rStockOutCrossFactoryEntry.StockName = item.StockName;
                        rStockOutCrossFactoryEntry.StockLocationId = item.StockLocationId;
                        rStockOutCrossFactoryEntry.StockLocationName = item.StockLocationName;
                        rStockOutCrossFactoryEntry.Status = "1";
                        rStockOutCrossFactoryEntry.MaterialCode = item.MaterialCode;
                        rStockOutCrossFactoryEntry.MaterialId = item.MaterialId;
                        rStockOutCrossFactoryEntry.cunitid = item.cunitid;
                        rStockOutCrossFactoryEntry.cunit = item.cunit;
                        rStockOutCrossFactoryEntry.castunitid = item.castunitid;
                        rStockOutCrossFactoryEntry.castunit = item.castunit;
                        rStockOutCrossFactoryEntry.vchangerate = item.vchangerate;
                        if (accessor.Insert<RStockOutCrossFactoryEntry>(rStockOutCrossFactoryEntry, false).NotEmpty())
                        {
                            return "新增出库单失败";
                        }
                        //修改批次状态
                        RMaterialBatch rMaterialBatch = accessor.Get<RMaterialBatch>(item.BatchId);
                        // Each batch on the bill is set to status 8, which the inline comment
                        // describes as the cross-region outbound lock. Deleting the bill or an
                        // entry sets it back to 5.
                        rMaterialBatch.Status = 8;//跨区域出库锁定
                        if (accessor.Update<RMaterialBatch>(rMaterialBatch).NotEmpty())
                        {
                            return "反写批次状态失败";
                        }

                        var record = new RMaterialProcessLog();
                        record.Number = item.BatchNumber;
                        record.Num = item.StockOutQty;
                        var searchnums = material.GetSearchNum(rMaterialBatch.MaterialTypeId);
                        //记录累计使用数量
                        if (searchnums.Count > 0) //=0 则代表数据有误,因为母批生成原辅料、原辅料规格信息已经添加进去
                        {
                            // Same accumulation as in WoStockOutConfirm: the previous NumAll plus
                            // this entry's quantity, or just the quantity when no earlier record
                            // exists.
                            double numall = searchnums[0].NumAll;
                            if (!string.IsNullOrEmpty(numall + ""))
                            {
                                record.NumAll = (searchnums[0].NumAll + record.Num);
                            }
                            else
                            {
                                record.NumAll = 0 + record.Num;
                            }
                        }
                        else
                        {
                            record.NumAll = 0 + record.Num;
                        }


                        record.MaterialTypeId = item.MaterialId;
                        record.StockId = item.StockId;
                        record.LocationId = item.StockLocationId;
                        record.AllocationNo = model.BillNo;
                        record.FactoryFrom = model.OutFactoryId;
                        record.FactoryTo = model.ReceiveFactoryId;
                        // Process logs for cross-factory moves use Status 3 and carry both factory
                        // ids and the bill number in AllocationNo, which is how the edit path
                        // deletes them again.
                        record.Status =3;
                        record.CreateUserId = userId.ToString();
                        record.CreateTime = DateTime.Now.Lucid();
                        material.Insert<RMaterialProcessLog>(record, false);
                        // Batch ids are collected for request.ids, and each entry also becomes a
                        // MaterialList row for the transfer request.
                        id.Add(item.BatchId.ToString());
                        MaterialList materialList = new MaterialList() { BatchNo = item.BatchNumber, ItemNo = item.MaterialCode, Location = item.StockLocationName, Warehouse = item.StockName, Num = item.StockOutQty.ToString() };
                        request.list.Add(materialList);
                    }
                    var factoryNo = model.ReceiveFactoryId.ToString();
                    var billno = model.BillNo;
                    var opName = model.Operator;

                    string[] arr = id.ToArray();
                    // Ids are joined with "','" as separator, so ["a","b"] becomes "a','b".
                    string ids = string.Join("','", arr);
                    request.profile = profile;
                    request.OpName = opName;
                    request.NewFactory = factoryNo;
                    request.ids = ids;
                    request.CKBillNo = billno;
                    RmTransferService rmTransferService = new RmTransferService(); //规则：借用出库判断 当盼厂数据为接收状态  不进自动进入调拨NCC 出库NCC 入库NCC
                    // A non-empty result from BatchMoveCrossFactory is returned as the error. The
                    // rows written above are not in a transaction here and stay written.
                    var ncc = rmTransferService.BatchMoveCrossFactory(request, false);
                    if (!ncc.IsEmpty())
                    {
                        return ncc;
                    }
                }
                else
                {
                    // Edit path. Header fields are overwritten from the model, but BillNo and
                    // Status are kept.
                    RStockOutCrossFactory rStockOutCrossFactory1 = accessor.Get<RStockOutCrossFactory>(model.Id);
                    rStockOutCrossFactory1.Operator = model.Operator;
                    rStockOutCrossFactory1.OutFactoryId = model.OutFactoryId;
                    rStockOutCrossFactory1.OutFactory = model.OutFactory;
                    rStockOutCrossFactory1.ReceiveFactoryId = model.ReceiveFactoryId;
                    rStockOutCrossFactory1.ReceiveFactory = model.ReceiveFactory;
                    rStockOutCrossFactory1.FactoryTypeCode = model.FactoryTypeCode;
                    rStockOutCrossFactory1.FactoryTypeName = model.FactoryTypeName;
                    rStockOutCrossFactory1.ReceiveOperator = model.ReceiveOperator;
                    rStockOutCrossFactory1.ReceiveOperatorId = model.ReceiveOperatorId;
                    rStockOutCrossFactory1.OutOperatorId = model.OutOperatorId;
                    rStockOutCrossFactory1.OutOperator = model.OutOperator;
                    rStockOutCrossFactory1.OperatorId = model.OperatorId;
                    rStockOutCrossFactory1.materialSaleLey = model.MaterialSaleKey;
        
                    if (accessor.Update<RStockOutCrossFactory>(rStockOutCrossFactory1).NotEmpty())
                    {
                        return "修改出库单失败";
                    }
                    // Existing process logs for this bill are removed first, then recreated for
                    // every entry in the loop, so the logs reflect the edited entries.
                    accessor.DeleteProcessLog(model.BillNo);
                    //调用NCC调拨单入库中厂区合并调用
                    MoveBatchRequest request = new MoveBatchRequest();
                    List<string> id = new List<string>();
                    request.list = new List<MaterialList>();
                    var material = new RmMaterialAccessor(profile, Source, Lang);
                    foreach (var item in model.EntryList)
                    {
                        // Entries without an EntryId are new: they are inserted and their batch is
                        // locked just as on creation.
                        if (item.EntryId.IsEmpty())
                        {
                            RStockOutCrossFactoryEntry rStockOutCrossFactoryEntry = new RStockOutCrossFactoryEntry();
                            rStockOutCrossFactoryEntry.ParentId = rStockOutCrossFactory1.Key;
                            rStockOutCrossFactoryEntry.BatchId = item.BatchId;
                            rStockOutCrossFactoryEntry.BatchNumber = item.BatchNumber;
                            rStockOutCrossFactoryEntry.StockOutQty = item.StockOutQty;
                            rStockOutCrossFactoryEntry.StockId = item.StockId;
                            rStockOutCrossFactoryEntry.StockName = item.StockName;
                            rStockOutCrossFactoryEntry.StockLocationId = item.StockLocationId;
                            rStockOutCrossFactoryEntry.StockLocationName = item.StockLocationName;
                            rStockOutCrossFactoryEntry.Status = "1";
                            rStockOutCrossFactoryEntry.MaterialCode = item.MaterialCode;
                            rStockOutCrossFactoryEntry.MaterialId = item.MaterialId;
                            rStockOutCrossFactoryEntry.cunitid = item.cunitid;
                            rStockOutCrossFactoryEntry.cunit = item.cunit;
                            rStockOutCrossFactoryEntry.castunitid = item.castunitid;
                            rStockOutCrossFactoryEntry.castunit = item.castunit;
                            rStockOutCrossFactoryEntry.vchangerate = item.vchangerate;
                            if (accessor.Insert<RStockOutCrossFactoryEntry>(rStockOutCrossFactoryEntry,false).NotEmpty())
                            {
                                return "新增出库单失败";
                            }
                            //修改批次状态
                            RMaterialBatch rMaterialBatch = accessor.Get<RMaterialBatch>(item.BatchId);
                            rMaterialBatch.Status = 8;//跨区域出库锁定
                            if (accessor.Update<RMaterialBatch>(rMaterialBatch).NotEmpty())
                            {
                                return "反写批次状态失败";
                            }
                        }
                        else
                        {
                            RStockOutCrossFactoryEntry rStockOutCrossFactoryEntry = accessor.Get<RStockOutCrossFactoryEntry>(item.EntryId);
                            // If an existing entry now points to a different batch, the old batch
                            // is unlocked (status 5) and the new one locked (status 8) before the
                            // entry row is updated.
                            if (rStockOutCrossFactoryEntry.BatchId != item.BatchId)
                            {
                                RMaterialBatch oldBatch = accessor.Get<RMaterialBatch>(rStockOutCrossFactoryEntry.BatchId);
                                oldBatch.Status = 5;
                                if (accessor.Update<RMaterialBatch>(oldBatch).NotEmpty())
                                {
                                    return "反写批次状态失败";
                                }
                                RMaterialBatch newBatch = accessor.Get<RMaterialBatch>(item.BatchId);
                                newBatch.Status = 8;//跨区域出库锁定
                                if (accessor.Update<RMaterialBatch>(newBatch).NotEmpty())
                                {
                                    return "反写批次状态失败";
                                }
                            }
                            rStockOutCrossFactoryEntry.BatchId = item.BatchId;
                            rStockOutCrossFactoryEntry.BatchNumber = item.BatchNumber;
                            rStockOutCrossFactoryEntry.StockOutQty = item.StockOutQty;
                            rStockOutCrossFactoryEntry.StockId = item.StockId;
                            rStockOutCrossFactoryEntry.StockName = item.StockName;
                            rStockOutCrossFactoryEntry.StockLocationId = item.StockLocationId;
                            rStockOutCrossFactoryEntry.StockLocationName = item.StockLocationName;
                            rStockOutCrossFactoryEntry.Status = "1";
                            rStockOutCrossFactoryEntry.cunitid = item.cunitid;
                            rStockOutCrossFactoryEntry.cunit = item.cunit;
                            rStockOutCrossFactoryEntry.castunitid = item.castunitid;
                            rStockOutCrossFactoryEntry.castunit = item.castunit;
                            rStockOutCrossFactoryEntry.vchangerate = item.vchangerate;
                            if (accessor.Update<RStockOutCrossFactoryEntry>(rStockOutCrossFactoryEntry).NotEmpty())
                            {
                                return "修改出库单失败";
                            }
                        }
                        var record = new RMaterialProcessLog();
                        record.Number = item.BatchNumber;
                        record.Num = item.StockOutQty;
                        // Unlike the create path, accumulated usage here is looked up by the
                        // entry's MaterialId.
                        var searchnums = material.GetSearchNum(item.MaterialId);
                        //记录累计使用数量
                        if (searchnums.Count > 0) //=0 则代表数据有误,因为母批生成原辅料、原辅料规格信息已经添加进去
                        {
                            double numall = searchnums[0].NumAll;
                            if (!string.IsNullOrEmpty(numall + ""))
                            {
                                record.NumAll = (searchnums[0].NumAll + record.Num);
                            }
                            else
                            {
                                record.NumAll = 0 + record.Num;
                            }
                        }
                        else
                        {
                            record.NumAll = 0 + record.Num;
                        }


                        record.MaterialTypeId = item.MaterialId;
                        record.StockId = item.StockId;
                        record.LocationId = item.StockLocationId;
                        record.AllocationNo = model.BillNo;
                        record.FactoryFrom = model.OutFactoryId;
                        record.FactoryTo = model.ReceiveFactoryId;
                        record.Status = 3;
                        record.CreateUserId = userId.ToString();
                        record.CreateTime = DateTime.Now.Lucid();
                        material.Insert<RMaterialProcessLog>(record, false);
                        id.Add(item.BatchId.ToString());
                        MaterialList materialList = new MaterialList() { BatchNo = item.BatchNumber, ItemNo = item.MaterialCode, Location = item.StockLocationName, Warehouse = item.StockName, Num = item.StockOutQty.ToString() };
                        request.list.Add(materialList);
                    }
                    var factoryNo = model.ReceiveFactoryId.ToString();
                    var billno = model.BillNo;
                    var opName = model.Operator;

                    string[] arr = id.ToArray();
                    string ids = string.Join("','", arr);
                    request.profile = profile;
                    request.OpName = opName;
                    request.NewFactory = factoryNo;
                    request.ids = ids;
                    request.CKBillNo = billno;


                    // Before the transfer is requested again, the receiving factory's data for
                    // this bill is handled through HandleReceivingFactoryData.
                    new RmTransferService().HandleReceivingFactoryData(request.NewFactory, model.BillNo);//如果之前未处理，则同一个批次被修改了，不处理的情况下，将原来的单相应的更改状态
                    RmTransferService rmTransferService = new RmTransferService();//规则：借用出库判断 当盼厂数据为接收状态  不进自动进入调拨NCC 出库NCC 入库NCC
                    // Same transfer call as on creation. Its non-empty result is returned as the
                    // error; otherwise the method returns null.
                    var ncc = rmTransferService.BatchMoveCrossFactory(request, false);
                    if (!ncc.IsEmpty())
                    {
                        return ncc;
                    }
                    
                }

                return null;
            }
            
        }

        /// <summary>
        /// 删除出库单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="billId"></param>
        /// <returns></returns>
        public string DeleteRStockOutCrossFactory(string profile,string billId)
        {
            using(var accessor=new RmPhotovolTaicmaterialsAccessor(profile, Lang))
            {
                // A missing bill returns a message before any data is changed.
                var rStockOutCrossFactory =accessor.Get<RStockOutCrossFactory>(billId);
                if (rStockOutCrossFactory.IsNull())
                {
                    return "查询出库信息失败";
                }
                // The receiving factory's data for the bill is handled first, before batches are
                // unlocked and rows deleted.
                new RmTransferService().HandleReceivingFactoryData(rStockOutCrossFactory.ReceiveFactoryId, rStockOutCrossFactory.BillNo);//如果之前未处理，则同一个批次被修改了，不处理的情况下，将原来的单相应的更改状态
                
                var entrys = accessor.GetCrossFactoryEntryByParentId(billId);
                foreach (var item in entrys)
                {
                    // Every batch on the bill is set back to status 5. These updates' results are
                    // not checked.
                    var rMaterialBatch = accessor.Get<RMaterialBatch>(item.BatchId);
                    rMaterialBatch.Status = 5;
                    accessor.Update<RMaterialBatch>(rMaterialBatch);
                }
                foreach (var item in entrys)
                {
                    accessor.Delete<RStockOutCrossFactoryEntry>(item.Key);
                }
                // Transfer records with this bill number are set to status 3. Quotes in the bill
                // number are doubled to keep the SQL literal intact.
                var sql = "update rm_transfer_record set status=3  where TransferNo = '" + rStockOutCrossFactory.BillNo?.Replace("'", "''") + "'";
                accessor.Execute(sql);
                // The header delete's result is the method's result, so earlier failures in this
                // method do not show up in it.
                return accessor.Delete<RStockOutCrossFactory>(billId);
            }
        }

        /// <summary>
        /// 删除出库明细单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="entyrIds"></param>
        /// <returns></returns>
        public string DeleteRStockOutCrossFactoryEntry(string profile,string entyrIds,string billId)
        {
            using (var accessor=new RmPhotovolTaicmaterialsAccessor(profile, Lang))
            {
                // Accepts ids separated by commas, with optional spaces and quotes. " 'a', b"
                // becomes a and b, which are rejoined as "a','b" for the accessor.
                var entryIdList = entyrIds.Split(',')
                    .Select(x => x.Trim().Trim('\'').Replace("'", "''"));
                entyrIds = string.Join("','", entryIdList);
                var RStockOutCrossFactoryEntryList = accessor.GetCrossFactoryEntryByIds(entyrIds);
                if (RStockOutCrossFactoryEntryList == null || RStockOutCrossFactoryEntryList.Count == 0)
                {
                    return "查询删除信息失败";
                }
                var RStockOutCrossFactoryInfo =accessor.Get<RStockOutCrossFactory>(billId);
                if (RStockOutCrossFactoryInfo == null)
                {
                    return "查询出库单失败";
                }
                // Entries may only be removed while the receiving factory's allocation for this
                // bill is still at status 1. Any other status means it has already been processed.
                var RegionAllocationInfoList =new RmTransferService().GetRegionAllocation(RStockOutCrossFactoryInfo.ReceiveFactoryId, RStockOutCrossFactoryInfo.BillNo);
                if (RegionAllocationInfoList == null || RegionAllocationInfoList.Count == 0)
                {
                    return "查询收货厂区调拨单信息失败";
                }
                if (RegionAllocationInfoList[0].Status != 1)
                {
                    return "该调拨单已处理，无法修改跨区域出库单";
                }
                List<string> batchnoList = new List<string>();

                // The affected batches are unlocked to status 5, and their numbers are collected
                // so the receiving side's edit records for exactly those batches can be deleted.
                foreach (var item in RStockOutCrossFactoryEntryList)
                {
                    var rMaterialBatch = accessor.Get<RMaterialBatch>(item.BatchId);
                    rMaterialBatch.Status = 5;
                    accessor.Update<RMaterialBatch>(rMaterialBatch);
                    batchnoList.Add(item.BatchNumber);
                }
                new RmTransferService().DeleteRegionAllocationEditRecord(RStockOutCrossFactoryInfo.ReceiveFactoryId, RStockOutCrossFactoryInfo.BillNo, batchnoList);
                // Entry rows are deleted last. Individual delete results are ignored, and the
                // method returns null once it gets here.
                RStockOutCrossFactoryEntryList.ForEach(item =>
                {
                    accessor.Delete<RStockOutCrossFactoryEntry>(item.Key);
                });
            }
            return null;
        }
        /// <summary>
        /// 生成跨工厂出库单单号
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public string CreateBillNo(string profile)
        {
            try
            {
                // The bill number is "CK", the year, a two-digit month and a two-digit day, then a
                // five-digit counter for that day.
                DateTime now = DateTime.Now;
                string month;
                if (now.Month < 10)
                    month = "0" + now.Month;
                else
                    month = now.Month.ToString();
                string day;
                if (now.Day < 10)
                    day = "0" + now.Day;
                else
                    day = now.Day.ToString();
                string NckDate = "CK" + now.Year + month + day;
                using (var accessor=new RmPhotovolTaicmaterialsAccessor(profile, Lang))
                {
                    // GetCrossFactoryBill returns the bill the counter is taken from for this
                    // prefix, or null when none exists yet, which starts the counter at 00001.
                    var result = accessor.GetCrossFactoryBill(NckDate);
                    if (result == null)
                    {
                        return NckDate + "00001";
                    }
                    else
                    {
                        // The counter is read from the last five characters and incremented: a
                        // bill ending in 00042 gives 00043. Any exception, such as a shorter bill
                        // number, makes the method return an empty string.
                        int num = Convert.ToInt32(result.BillNo.Substring(result.BillNo.Length - 5, 5)) + 1;
                        string subnum = string.Format("{0:d5}", num);
                        return NckDate + subnum;
                    }
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取委外订单列表
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<ROutsourceMaterial> GetOutSourceOrderList(string profile)
        {
            using (var accessor=new RmOutSourceAccessor(profile, Lang))
            {
                // Returns the outsourcing order list exactly as
                // RmOutSourceAccessor.GetOutSourceOrderList builds it.
                return accessor.GetOutSourceOrderList();
            }
        }

        /// <summary>
        /// 获取订单申请的BOM信息
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="ordId"></param>
        /// <returns></returns>
        public List<ROutsourceMaterialsDetail>  GetOrderSourceOrderBomInfo(string profile, string ordId)
        {
            // A blank order id throws instead of querying. The same guard is repeated in the next
            // two methods.
            if (string.IsNullOrWhiteSpace(ordId)) throw new Exception("订单BOM信息查询出错");
            using (var accessor=new RmOutSourceAccessor(profile, Lang))
            {
                return accessor.GetOrderSourceOrderBomInfo(ordId);
            }
        }

        /// <summary>
        /// 查询清单信息
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="ordId"></param>
        /// <returns></returns>
        public List<OrderSourceListResponse> GetOrderSourceOrderList(string profile, string ordId,string type)
        {
            if (string.IsNullOrWhiteSpace(ordId)) throw new Exception("清单信息查询出错");
            using (var accessor=new RmOutSourceAccessor(profile, Lang))
            {
                // type is passed through unchanged; its meaning is decided by the accessor.
                return accessor.GetOrderSourceOrderList(ordId, type);
            }
        }

        /// <summary>
        /// 查询清单详情
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="ordId"></param>
        /// <returns></returns>
        public List<OrderSourceLisDetail> GetOrderSourceOrdeDetailList(string profile, string ordId)
        {
            if (string.IsNullOrWhiteSpace(ordId)) throw new Exception("清单信息查询出错");
            using (var accessor = new RmOutSourceAccessor(profile, Lang))
            {
                return accessor.GetOrderSourceOrdeDetailList(ordId);
            }
        }

        /// <summary>
        /// 从委外发料单查询委外清单列表
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="sendKey"></param>
        /// <returns></returns>
        public List<OrderSourceLisDetail> GetOrderSourceOrdeDetailListFromDocument(string profile, string sendKey)
        {
            using (var accessor = new RmOutSourceAccessor(profile, Lang))
            {
                // Looks up the outsourcing detail list by the key of an issue document rather than
                // by order id; sendKey is not checked for emptiness.
                return accessor.GetOrderSourceOrdeDetailListFromDocument(sendKey);
            }
        }

        /// <summary>
        /// 清单位置删除批次信息
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string  DeleteOrderSourceOrdeDetail(string profile, string key)
        {
            // An empty key throws before the accessor is opened, so nothing is deleted without an
            // explicit target.
            if (key.IsEmpty()) throw new Exception("删除批次不明确");
            using (var accessor =new RmOutSourceAccessor(profile, Lang))
            {
                return accessor.DeleteOrderSourceOrdeDetail(key);
            }
        }

        /// <summary>
        /// 委外订单清单确认
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public string  ConfirmOrderSourceOrder(string profile, OrderSourceConfirmRequst request)
        {
            // A missing order id returns a message instead of throwing, unlike the query methods
            // above.
            if (request.OrdId.IsEmpty()) return "清单信息查询失败";
            using (var accessor=new RmOutSourceAccessor(profile, Lang))
            {
                return accessor.ConfirmOrderSourceOrder(request);
            }
        }


        /// <summary>
        /// 委外发料
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public string  WyOrderStockOut(string profile, OrderSourceStockOutRequest model, string stockRole, string ownerKey, string ownerName)
        {
            // Issues one mother batch (Type "1", with a quantity) or one whole sub batch (Type
            // "2") against an outsourcing order. It updates stock, the order's BOM issued
            // quantities and the issue document in one transaction.
            if (string.IsNullOrWhiteSpace(model.OrdId)) return "请选择委外订单";
            using (var accessor=new RmMaterialBatchAccessor(profile, Lang))
            {
                (RMaterialBatch batch, RMaterialSubBatch subBatch) = accessor.GetBatchInfoByNumber(model.BatchNumber, model.SubBatchNumber, stockRole);

                // When neither batch kind matches, it throws, as InsertWoStockOut does.
                // Type-specific checks follow, each returning a message.
                if (batch.IsNull() && subBatch.IsNull())
                {
                    throw new Exception($"未获取到指定的批次信息");
                }

                if ("1".Equals(model.Type) && batch.IsNull())
                    return $"当前母批号({model.BatchNumber})不存在请检查{(stockRole != "false" ? ",或者用户没有使用仓库物料的权限" : "")}";
                // Mother batches must be at status 5. Sub batches must still have StockOutStatus
                // 0, meaning they have not been issued.
                if ("1".Equals(model.Type) && batch.Status != 5)
                    return $"当前母批({model.BatchNumber})状态，无法进行发料操作";
                if ("2".Equals(model.Type) && subBatch.IsNull())
                    return $"当前子批号({model.SubBatchNumber})不存在请检查{(stockRole != "false" ? ",或者用户没有使用仓库物料的权限" : "")}";
                if ("2".Equals(model.Type) && subBatch.StockOutStatus != 0)
                    return $"当前子批({model.SubBatchNumber})状态，无法进行发料操作";

                

                using (var conn=new RmOutSourceAccessor(profile, Lang))
                {
                // The order record is tested through its own boolean conversion. A failing test
                // means the order is missing or deleted.
                var order=conn.GetOutSourceOrderByOrderId(model.OrdId);
                if (!order) return "订单不存在或已删除";
                //source物料清单
                var orderBom=conn.GetOrderSourceOrderBomInfo(model.OrdId);
                // Reuses the issue document returned by GetRmWyOrderMaterialOut. Only when that
                // fails the test is a new document built, and docInsert makes the transaction
                // insert it.
                var document = conn.GetRmWyOrderMaterialOut();
                bool docInsert = false;
                //生成委外出库主表
                if (!document)
                {
                    // The document number uses the same "CC" prefix scheme as WoStockOutConfirm:
                    // factory code plus year, month and day, numbered by GetWaterNumber.
                    var factories=GetFactoriesList();
                    var factoryInfo=factories.FirstOrDefault(a => a.Profile == profile);
                    DateTime now = DateTime.Now;
                    string number1 = string.Format("CC{0}{1:0000}{2:00}{3:00}", factoryInfo?.Code, now.Year.ToString(), now.Month, now.Day);
                    string ReceiptDocNo = "";
                    using (RmTransferAccessor accessor1 = new RmTransferAccessor(profile, Lang))
                    {
                        ReceiptDocNo = accessor1.GetWaterNumber(number1);
                    }
                    docInsert = true;
                    document = new RmWyOrderMaterialOut()
                    {
                        bill_no=ReceiptDocNo,
                        outsource_key=order.Key,
                        outsource_ord=order.outsource_ord
                    };
                }
                

                //确认过的暂存信息或者首次发料
                var stagingList = GetNeedUpdateWySendDetail(order.Key, profile);
                // Staged detail rows for this order are re-pointed to the current document. They
                // are saved in the transaction together with the new issue.
                if (stagingList.Count() > 0)
                {
                    foreach (var item in stagingList)
                    {
                        item.parent_key = document.Key;
                        item.bill_no = document.bill_no;
                    }
                    
                }
                
                if ("1".Equals(model.Type))
                {
                    // The batch's material must appear on the order's BOM list.
                    if (orderBom.Where(x => x.material_code == batch.MaterialCode).Count() == 0)
                    {
                        return $"当前订单编号的物料清单中不包含【" + batch.MaterialCode + "】物料，请重新选择";
                    }
                    var material = accessor.GetMaterialByCode(batch.MaterialCode);
                    // Same "a/b" rate conversion as InsertWoStockOut: CastOutQty 10 with rate
                    // "2/5" gives OutQty 4, and OutQty 4 gives CastOutQty 10.
                    if (material.vchangerate.NotEmpty())
                    {
                        if (model.CastOutQty > 0)
                        {
                            var vchangerates = material.vchangerate.Split("/");

                            if (vchangerates.Length > 1)
                            {
                                model.OutQty = model.CastOutQty * Convert.ToDouble(vchangerates[0]) / Convert.ToDouble(vchangerates[1]);
                            }
                        }
                        else
                        {
                            var vchangerates = material.vchangerate.Split("/");
                            if (vchangerates.Length > 1)
                            {
                                model.CastOutQty = model.OutQty * Convert.ToDouble(vchangerates[1]) / Convert.ToDouble(vchangerates[0]);
                            }
                        }
                    }
                    else if (model.OutQty > 0)
                    {
                        model.CastOutQty = model.OutQty;
                    }
                    else
                    {
                        return $"请输入母批出库数量";
                    }
                    // The requested quantity may not exceed the mother batch's stock.
                    if (batch.StockNum < model.OutQty)
                    {
                        return $"母批剩余数量小于指定发料数量，请调整";
                    }
                    //同一母批号 的 指定物料领取数量(可发料数量) 
                    var shoudIssuedSum = orderBom.Where(x => x.material_code == batch.MaterialCode).Select(x => x.shoud_issued).Sum();
                    var issuedQuantitySum = orderBom.Where(x => x.material_code == batch.MaterialCode).Select(x => x.issued_quantity).Sum();
                    if ((shoudIssuedSum - issuedQuantitySum) < model.OutQty)
                    {
                        return $"物料【" + batch.MaterialCode + "】,将超额发放，请调整发料数量";
                    }
                    // Reached only with a quantity within the allowance. The else branch handles
                    // lines where nothing remains to be issued.
                    if (issuedQuantitySum < shoudIssuedSum) {
                        // The stock decrement is done in SQL relative to the stored value, keyed
                        // by batch number with quotes doubled.
                        string updateSql = $"update rm_material_batch set StockNum = StockNum - {model.OutQty} where Number = '{batch.Number?.Replace("'", "''")}'";
                        RmWyOrderMaterialOutDetails flDeatils = new RmWyOrderMaterialOutDetails()
                        {

                            parent_key= document.Key,
                            bill_no=document.bill_no,
                            wy_key=document.outsource_key,
                            wy_order_id=document.outsource_ord, 
                            batch_Id = batch.Key,
                            batch_number = batch.Number,
                            out_qty = model.OutQty,
                            material_code = batch.MaterialCode,
                            status = 1,
                            operator_code = ownerKey,
                            operator_name = ownerName
                        };
                        //得到需要更新的委外清单信息
                        List<ROutsourceMaterialsDetail> upDateList = GetNeedUpdateOutSourceDetail(orderBom, batch.MaterialCode, model.OutQty);
                        //事务处理

                        return conn.InTransaction(() =>
                        {
                            // Order inside the transaction: stock update, detail insert, document
                            // insert if new, BOM issued-quantity updates, staged rows. The first
                            // failure's message is returned.
                            var execute = conn.Execute(updateSql);
                            if (!execute.Success) return execute.Message;
                            var err1 = conn.Insert<RmWyOrderMaterialOutDetails>(flDeatils, false);
                            if (err1.NotEmpty())
                            {
                                return err1;
                            }
                            if (docInsert)
                            {
                                var err = conn.Insert<RmWyOrderMaterialOut>(document,false);
                                if (err.NotEmpty())
                                {
                                    return err;
                                }
                            }
  
                            // upDateList holds the same BOM objects GetNeedUpdateOutSourceDetail
                            // already changed in memory, so only these rows are written back.
                            if (upDateList.Count > 0)
                            {
                                string err2 = "";
                                foreach (var item in upDateList)
                                {
                                    //更新委外清单信息
                                    var executeSql = conn.Update<ROutsourceMaterialsDetail>(item);
                                    if (executeSql.NotEmpty())
                                    {
                                        //更新失败
                                        err2 = executeSql;
                                        break;
                                    }

                                }
                                if (err2.NotEmpty())
                                {
                                    return err2;
                                }
                            }
                            //更新委外暂存记录，有暂存信息 则计算时会有暂存信息列表
                            if (stagingList.Count()>0)
                            {
                                // Staged rows were given the new document key and bill number
                                // above; saving them here links them to the document.
                                string errStaging = "";
                                foreach (var item in stagingList)
                                {
                                    //更新委外清单信息
                                    var executeSql = conn.Update<RmWyOrderMaterialOutDetails>(item);
                                    if (executeSql.NotEmpty())
                                    {
                                        //更新失败
                                        errStaging = executeSql;
                                        break;
                                    }
                                }
                                if (errStaging.NotEmpty())
                                {
                                    return errStaging;
                                }
                            }
                            return null;
                        });

                    }
                    else
                    {
                        return $"物料【" + batch.MaterialCode + "】,在当前订单中已全部发放";
                    }

                }
                else if ("2".Equals(model.Type))
                {
                    // For a sub batch, the mother batch is loaded by BatchId, since material code,
                    // batch key and number come from the mother.
                    RMaterialBatch subedBatch = conn.GetSubedMaterialBatch(subBatch.BatchId);
                    if (!subedBatch) return "查询子批母批数据出错";
                    if (orderBom.Where(x => x.material_code == subedBatch.MaterialCode).Count() == 0)
                    {
                        return $"当前物料清单中不包含【" + subedBatch.MaterialCode + "】物料，请重新选择";
                    }

                    //同一母批号 的 指定物料领取数量(可发料数量) 
                    var shoudIssuedSum = orderBom.Where(x => x.material_code == subedBatch.MaterialCode).Select(x => x.shoud_issued).Sum();
                    var issuedQuantitySum = orderBom.Where(x => x.material_code == subedBatch.MaterialCode).Select(x => x.issued_quantity).Sum();
                    // A sub batch is issued whole, so its full StockNum is checked against the
                    // remaining allowance for the material.
                    if ((shoudIssuedSum - issuedQuantitySum) < subBatch.StockNum)
                    {
                        return $"物料(" + subedBatch.MaterialCode + "),将超额发放，请调整";
                    }
                    if (issuedQuantitySum < shoudIssuedSum)
                    {
                        // Only the sub-batch row is changed: its StockNum is set to 0, matched by
                        // sub number with quotes doubled.
                        string updateSql = "update rm_material_sub_batch set StockNum = 0 where SubNumber = '" + subBatch.SubNumber?.Replace("'", "''") + "'";
                        RmWyOrderMaterialOutDetails flDeatils = new RmWyOrderMaterialOutDetails()
                        {
                            parent_key = document.Key,
                            bill_no = document.bill_no,
                            wy_key = document.outsource_key,
                            wy_order_id = document.outsource_ord,
                            batch_Id = subedBatch.Key,
                            batch_number = subedBatch.Number,
                            out_qty= subBatch.StockNum,
                            material_code = subedBatch.MaterialCode,
                            sub_batch_Id = subBatch.Key,
                            sub_batch_number = subBatch.SubNumber,
                            status = 1,
                            operator_code = ownerKey,
                            operator_name = ownerName
                        };
                        //得到需要更新的委外清单信息
                        List<ROutsourceMaterialsDetail> upDateList = GetNeedUpdateOutSourceDetail(orderBom, subedBatch.MaterialCode, subBatch.StockNum);

                        return conn.InTransaction(() =>
                        {
                            var execute = conn.Execute(updateSql);
                            if (!execute.Success) return execute.Message;
                            var err1 = conn.Insert<RmWyOrderMaterialOutDetails>(flDeatils, false);
                            if (err1.NotEmpty())
                            {
                                return err1;
                            }
                            if (docInsert)
                            {
                                var err = conn.Insert<RmWyOrderMaterialOut>(document, false);
                                if (err.NotEmpty())
                                {
                                    return err;
                                }
                            }
                            if (upDateList.Count > 0)
                            {
                                string err2 = "";
                                foreach (var item in upDateList)
                                {
                                    //更新委外清单信息
                                    var executeSql = conn.Update<ROutsourceMaterialsDetail>(item);
                                    if (executeSql.NotEmpty())
                                    {
                                        //更新失败
                                        err2 = executeSql;
                                        break;
                                    }

                                }
                                if (err2.NotEmpty())
                                {
                                    return err2;
                                }
                            }
                            //更新委外暂存记录，有暂存信息 则计算时会有暂存信息列表
                            if (stagingList.Count() > 0)
                            {
                                string errStaging = "";
                                foreach (var item in stagingList)
                                {
                                    //更新委外清单信息
                                    var executeSql = conn.Update<RmWyOrderMaterialOutDetails>(item);
                                    if (executeSql.NotEmpty())
                                    {
                                        //更新失败
                                        errStaging = executeSql;
                                        break;
                                    }
                                }
                                if (errStaging.NotEmpty())
                                {
                                    return errStaging;
                                }
                            }
                            return null;
                        });
                    }
                    else
                    {
                        return $"物料【" + subedBatch.MaterialCode + "】,在当前订单中已全部发放";
                    }
                }
                // Reached when Type is neither "1" nor "2".
                return "批次信息查找失败";
                }
            }

        }

        /// <summary>
        /// 委外退料
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public string ReturnOrderSourceOrder(string profile, OrderSourceReturnRequest model,string key,string name)
        {
            // Returns material from outsourcing issue detail rows. Each selected row gets its
            // issued quantity reduced or is deleted, batch stock goes back up, the order BOM is
            // adjusted, and a return document with its lines is recorded.
            if (model.Detail.IsNull() || model.Detail.Count() <= 0) return "请选择明细，进行退料";

            using (var accessor=new RmOutSourceAccessor(profile, Lang))
            {
                // Duplicate keys are removed before the detail rows are loaded. Each key is
                // escaped and joined with "','".
                var keys = TextUtility.Distinct(model.Detail.Select(x => x.Key));
                List<RmWyOrderMaterialOutDetails> detailList=accessor.GetRmWyOrderOutDetail(string.Join("','", keys.Select(k => k?.Replace("'", "''"))));
                if (detailList.Count() <= 0) return "退料明细获取失败";


                var factories=GetFactoriesList();
                var factoryInfo=factories.FirstOrDefault(a => a.Profile == profile);

                DateTime now = DateTime.Now;
                string number1 = string.Format("CC{0}{1:0000}{2:00}{3:00}", factoryInfo?.Code, now.Year.ToString(), now.Month, now.Day);
                string ReceiptDocNo = "";
                using (RmTransferAccessor accessor1 = new RmTransferAccessor(profile, Lang))
                {
                    ReceiptDocNo = accessor1.GetWaterNumber(number1);
                }

                //委外清单中的数据
                var orderBomDetail = accessor.GetOrderSourceOrderBomInfo(detailList.First().wy_order_id);
                //退料将要更新的委外清单中的数据
                List<ROutsourceMaterialsDetail> updSendList = new List<ROutsourceMaterialsDetail>();


                // Return quantities are summed per material code, and GetNeedReturnOutSourceDetail
                // decides which BOM lines of the first detail's order to lower.
                var detailGroupMaterialCode = detailList.GroupBy(x => x.material_code).ToList();
                foreach (var groupItem in detailGroupMaterialCode)
                {
                    var ReturnDetailKey=groupItem.Select(x => x.Key).ToList();
                    //退料数量
                    double sumReturnNum = model.Detail.Where(x => ReturnDetailKey.Contains(x.Key)).Select(x=>x.Count).Sum();
                    updSendList.AddRange(accessor.GetNeedReturnOutSourceDetail(orderBomDetail, groupItem.Key, sumReturnNum));
                }

                // One return document covers the whole request. It records the first detail's
                // order, the operator and the issue document key from the request.
                var document=new RmWyOrderMaterialOutReturn() { bill_no = ReceiptDocNo ,
                    outsource_key=detailList.First().wy_key ,
                    outsource_ord=detailList.First().wy_order_id,
                    operator_code=key,
                    operator_name=name,
                     return_time=DateTime.Now.ToString(),
                      send_key=model.SendKey
                };
                List<RmWyOrderMaterialOutReturnDetails> returnDetailList = new List<RmWyOrderMaterialOutReturnDetails>();
                //退料更新情况
                List<RmWyOrderMaterialOutDetails> updateDetailList = new List<RmWyOrderMaterialOutDetails>();
                //退料删除的情况
                List<RmWyOrderMaterialOutDetails> deleteDetailList = new List<RmWyOrderMaterialOutDetails>();
                string updateSql = "";
                foreach (var item in detailList)
                {
                    // Details with no matching entry in the request are skipped. They are neither
                    // changed nor returned.
                    var currentReturn = model.Detail.Where(x => x.Key == item.Key).FirstOrDefault() ;
                    if (currentReturn.IsNull() ) continue;
                    // A count of 0, or one equal to the issued quantity, is a full return and the
                    // detail row is deleted. Otherwise the row keeps the rest: issued 10, return 3
                    // leaves 7.
                    if (currentReturn.Count == 0 || currentReturn.Count == item.out_qty)
                    {
                        deleteDetailList.Add(item);
                    }
                    else {
                        item.out_qty =item.out_qty-currentReturn.Count;
                        updateDetailList.Add(item);
                    }

                    // return_num is the full issued quantity when the count is 0, so a zero count
                    // returns everything.
                    RmWyOrderMaterialOutReturnDetails flReturnDetails = new RmWyOrderMaterialOutReturnDetails()
                    {
                        parent_key= document.Key,
                    bill_no=document.bill_no,
                     return_num=currentReturn.Count==0?item.out_qty:currentReturn.Count,
                    out_detail_key=item.Key
                    };
                  // Stock goes back to the sub batch when the detail was a sub-batch issue,
                  // otherwise to the mother batch. All statements are concatenated and executed
                  // once.
                  if(!string.IsNullOrWhiteSpace(item.sub_batch_number))
                    {
                        updateSql += $"update rm_material_sub_batch set StockNum = StockNum + {flReturnDetails.return_num} where SubNumber = '{item.sub_batch_number.Replace("'", "''")}';";
                    }
                    else
                    {
                        updateSql += $"update rm_material_batch set StockNum = StockNum + {flReturnDetails.return_num} where Number = '{item.batch_number?.Replace("'", "''")}';";
                    }
                    returnDetailList.Add(flReturnDetails);
                }
                //事务处理
                return accessor.InTransaction(() =>
                {
                    //更新委外清单数据
                    foreach (var item in updSendList)
                    {
                        // Transaction order: BOM lines, batch stock, reduced details, deleted
                        // details, return lines, then the return document. The first failure's
                        // message is returned.
                        var executeSql = accessor.Update<ROutsourceMaterialsDetail>(item);
                        if (executeSql.NotEmpty()) return executeSql;
                    }
                    //更新 库存量
                    var execute = accessor.Execute(updateSql);
                    if (!execute.Success) return execute.Message;


                    //更新 委外发料数据
                    if (updateDetailList.Count > 0)
                    {
                        foreach (var item in updateDetailList)
                        {
                            var executeSql = accessor.Update<RmWyOrderMaterialOutDetails>(item);
                            if (executeSql.NotEmpty()) return executeSql;
                        }
                    }
                    //删除 委外发料数据
                    if (deleteDetailList.Count > 0)
                    {
                        foreach (var item in deleteDetailList)
                        {
                            var executeSql = accessor.Delete<RmWyOrderMaterialOutDetails>(item.Key);
                            if (executeSql.NotEmpty()) return executeSql;
                        }
                    }
                    //新增委外退料记录
                    foreach (var item in returnDetailList)
                    {
                        var insertResult = accessor.Insert<RmWyOrderMaterialOutReturnDetails>(item, false);
                        if (insertResult.NotEmpty()) return insertResult;
                    }

                    //新增委外退料主记录
                    var docInsert = accessor.Insert<RmWyOrderMaterialOutReturn>(document, false);
                    if (docInsert.NotEmpty()) return docInsert;
                    return null;
                });

            }
        }
        /// <summary>
        /// 计算委外清单需要更新的数据
        /// </summary>
        /// <param name="boms"></param>
        /// <param name="materialCode"></param>
        /// <param name="qty"></param>
        /// <returns></returns>
        public List<ROutsourceMaterialsDetail> GetNeedUpdateOutSourceDetail(List<ROutsourceMaterialsDetail> boms,string materialCode,double qty)
        {
            // Spreads an issue quantity over the BOM lines of one material, in list order. It
            // changes each affected line's issued_quantity in place and returns the changed lines.
            List<ROutsourceMaterialsDetail> res = new List<ROutsourceMaterialsDetail>();
            foreach(var bom in boms)
            {
                //物料一样，且应发数量大于已发数量
                if(bom.material_code==materialCode && bom.shoud_issued > bom.issued_quantity)
                {
                    //当前可操作数量
                    double curOptAbleNum = bom.shoud_issued - bom.issued_quantity;
                    // A line with enough room takes the rest and ends the loop. Example: lines
                    // with room 2 and 5, qty 4: the first is filled (issued = due, qty becomes 2),
                    // then the second takes 2.
                    if (curOptAbleNum >= qty)
                    {
                        //已发数量累加
                        bom.issued_quantity += qty;
                        res.Add(bom);
                        break;
                    }
                    // A line that cannot take the whole remainder is filled to its due quantity,
                    // and the remainder carries over to the next line.
                    bom.issued_quantity = bom.shoud_issued;
                    qty -= curOptAbleNum;
                    res.Add(bom);
                }
            }
            // If the quantity is larger than all remaining room, every line is filled and the
            // excess is dropped silently. Callers check the allowance beforehand.
            return res;
        }
        
        public List<RmWyOrderMaterialOutDetails> GetNeedUpdateWySendDetail(string key,string profile)
        {
            using (var accessor=new RmOutSourceAccessor(profile, Lang))
            {
                // Returns the staged issue rows for the given outsourcing order key, which
                // WyOrderStockOut re-points to the current document.
                return accessor.GetNeedUpdateWySendDetail(key);
            }
        }



           /// <summary>
        /// 发起生产领料申请
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public string ProductMaterialApply(string profile,ProductMaterialApplyModel model,string userId,string actionType)
        {
                // Wraps the apply logic in the service-level transaction, with an accessor this
                // method owns and disposes.
                using (var accessor = new RmMaterialBatchAccessor(profile, Lang))
                {
                    var transaction = base.InTransaction(() =>
                    {
                        return ProductMaterialApply(accessor, profile, model, userId, actionType);
                    });
                    return transaction;
                }
   
        }
        /// <summary>
        /// 发起生产领料申请
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public string ProductMaterialApply(RmMaterialBatchAccessor accessor,string profile, ProductMaterialApplyModel model, string userId, string actionType)
        {
            // Creates a production material-apply request: a main record at status 0, one entry
            // per requested material, and an operation log row, inserted together.
            Apewer.Logger.Write("ProductMaterialApply", "开始生成生产领料申请单号");
            //单号生成
            var factories=GetFactoriesList();
            var factoryInfo=factories.FirstOrDefault(a => a.Profile == profile);

            DateTime now = DateTime.Now;
            // The request number uses the prefix "SCLL" plus factory code, year, month and day,
            // numbered by GetWaterNumber.
            string number1 = string.Format("SCLL{0}{1:0000}{2:00}{3:00}", factoryInfo?.Code, now.Year.ToString(), now.Month, now.Day);
            string ReceiptDocNo = "";
            using (RmTransferAccessor accessor1 = new RmTransferAccessor(profile, Lang))
            {
                ReceiptDocNo = accessor1.GetWaterNumber(number1);
            }
            Apewer.Logger.Write("ProductMaterialApply", $"生产领料申请单号{ReceiptDocNo}生成完成");
            //申请生产领料单保存 
            using (var accountService = new One.MesGroup.Account.Service())
                {
                    // Both the applying user and the picking user must exist; either missing user
                    // returns a message before anything is written.
                    var userdata = accountService.GetUser(userId, false);
                    if (userdata.IsNull())
                    {
                        return $"人员信息不存在";
                    }
                    //生产领料人
                    var pickuserdata = accountService.GetUser(model.pick_user, false);
                    if (pickuserdata.IsNull())
                    {
                        return $"人员信息不存在";
                    }

                    // The main record starts at status 0 (draft) and stores the picking user's key
                    // and name as the using user.
                    RproductMaterialApplyMain RproductMaterialApplyMain = new RproductMaterialApplyMain
                    {
                        bill_no=ReceiptDocNo,
                        status=0, //申请单状态，0：草稿；1：已审核；2：已与发料单关联；3：预留
                        areacode=model.areacode,
                        workorder=model.WorkOrder,
                        sale_order = model.SaleOrder,
                        product_code = model.ProductCode,
                        out_type = model.OutType,
                        project=model.Project,
                        department_code_one =model.pick_department,
                        department_dode_two = model.pick_department_two,
                        using_key = model.pick_user,
                        using_name=pickuserdata.Name,
                        operator_key=userdata.Key,
                        operator_name = userdata.Name,
                        create_time = DateTime.Now.Lucid(true, true, true, false),
                        Profile =profile
                    };
                    Apewer.Logger.Write("ProductMaterialApply", $"生产领料申请单主记录信息准备完成");
                    // Empty detail lists are rejected before any insert. The number generated
                    // above is then not used for a saved request.
                    if (model.materialApplyInfo.Count() == 0)
                    {
                        return $"未提交申请领料单明细信息，请确认！";
                    }

                    var RproductMaterialApplyEntry = new List<RproductMaterialApplyEntry>();
                    // Each requested BOM line becomes an entry with theory and already-issued
                    // quantities starting at 0. The main and assist quantities come from the
                    // request.
                    RproductMaterialApplyEntry = model.materialApplyInfo
                        .Map(x => new RproductMaterialApplyEntry
                        {
                            parent_key = RproductMaterialApplyMain.Key,
                            bill_no= ReceiptDocNo,
                            workorder=model.WorkOrder,
                            materialcode=x.bom_part_nbr,
                            cunitid =x.cunitid,
                            castunitid =x.castunitid,
                            vchangerate=x.vchangerate,
                            serial_requirement=x.serial_requirement,
                            theory_number=0,
                            already_number=0,
                            main_number=x.mainnumber,
                            assist_number=x.assistnumber,
                            create_time = DateTime.Now.Lucid(true, true, true, false),
                            Profile = profile
                        }).ToList();
                    Apewer.Logger.Write("ProductMaterialApply", $"生产领料申请单明细记录信息准备完成");
                    // The creation log row is written with status 1 and action "insert".
                    RproductMaterialApplyLog RproductMaterialApplyLog = new RproductMaterialApplyLog
                    {
                        parent_key = RproductMaterialApplyMain.Key,
                        bill_no = ReceiptDocNo,
                        status = 1, //申请单状态，0：草稿；1：已审核；2：已与发料单关联；3：预留
                        operator_key =userdata.Key,
                        operator_name = userdata.Name,
                        action = "insert",
                        create_time = DateTime.Now.Lucid(true, true, true, false),
                        Profile = profile
                    };
                    Apewer.Logger.Write("ProductMaterialApply", $"生产领料申请单操作记录信息准备完成");
                    var transaction = accessor.InTransaction(() =>
                    {
                        if (accessor.Insert<RproductMaterialApplyMain>(RproductMaterialApplyMain, false).NotEmpty())
                        {
                            Apewer.Logger.Write("生产领料申请单创建", "ProductMaterialApply", "申请领料单主记录insert失败");
                            return $"申请领料单主记录insert失败";
                        }
                        // Entries are inserted as one batch, and the result's Success flag is
                        // checked instead of an error string.
                        var arrayOperaiton = accessor.Insert<RproductMaterialApplyEntry>(RproductMaterialApplyEntry);
                        if (!arrayOperaiton.Success)
                        {
                            Apewer.Logger.Write("生产领料申请单创建", "ProductMaterialApply", "申请领料单明细记录insert失败");
                            return $"申请领料单明细记录insert失败";
                        }
                        if (accessor.Insert<RproductMaterialApplyLog>(RproductMaterialApplyLog, false).NotEmpty())
                        {
                            Apewer.Logger.Write("生产领料申请单创建", "ProductMaterialApply", "申请领料单操作log记录insert失败");
                            return $"申请领料单操作log记录insert失败";
                        }
                        Apewer.Logger.Write("生产领料申请单创建", "ProductMaterialApply", "单据创建完成");
                        return null;
                    });
                    return transaction;
                }
        }


        /// <summary>
        /// 获取生产领料申请单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public List<ProductMaterialApplyModel> getProductMaterialApply(string profile, int status)
        {
            List<ProductMaterialApplyModel> res = new List<ProductMaterialApplyModel>();
            using (RmMaterialBatchAccessor accessor = new RmMaterialBatchAccessor(profile, Lang))
            {
                // Status filtering is left to the accessor; the list is returned as built there.
                res = accessor.getProductMaterialApply(profile,status);
            }
            return res;
        }
        public RproductMaterialApplyMain getProductMaterialApplyByKey(string profile, string key,string username)            
        {
            using (var accessor = new RmMaterialBatchAccessor(profile, Lang))
            {
                // A missing request throws instead of returning a message, unlike consent and
                // reject.
                var temp = accessor.Get<RproductMaterialApplyMain>(key);
                if (temp.IsNull())
                {
                    throw new Exception("未获取到生产领料申请单！");
                }
                return temp;
            }
        }
        public List<RproductMaterialApplyEntry>  getProductMaterialApplyEntry(string profile,string key)
        {
            List<RproductMaterialApplyEntry> res = new List<RproductMaterialApplyEntry>();
            using (RmMaterialBatchAccessor accessor = new RmMaterialBatchAccessor(profile, Lang))
            {
                // Entries are read first; a second accessor then fills the live figures for each
                // one.
                res = accessor.getProductMaterialEntry(profile,key);
            }
            using (RmMaterialBatchAccessor accessor = new RmMaterialBatchAccessor(profile, Lang))
            {
                List<OutBomInfo> bomInfo = new List<OutBomInfo>();
                foreach (var item in res)
                {
                    //获取BOM物料的批次信息
                    var batchInfo = accessor.GetBomBatchInfo(item.materialcode, item.workorder);
                    // For each entry, already_number gets the quantity already issued for its
                    // material on that work order (Item3) and stockqty the stock (Item2). batchs
                    // and batchs2 share the same batch list.
                    item.already_number = batchInfo.Item3;
                    item.stockqty = batchInfo.Item2;
                    item.batchs = batchInfo.Item1;
                    item.batchs2 = batchInfo.Item1;
   
                }          
            }
      
            return res;
        }

        /// <summary>
        ///  生产领料申请单 审核通过
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string consentProductMaterialApply(string profile,string key,string name,string userKey)
        {
            using (RmMaterialBatchAccessor accessor = new RmMaterialBatchAccessor(profile, Lang))
            {
                // Approval sets the main record to status 1 and writes a log row with action
                // "update" in one transaction.
                var ProductMaterialApply = accessor.Get<RproductMaterialApplyMain>(key);
                if (ProductMaterialApply == null)
                {
                    return "未查询到生产领料单主记录。";
                }
                RproductMaterialApplyLog ProductMaterialApplyLog = new RproductMaterialApplyLog
                {
                    parent_key = ProductMaterialApply.Key,
                    bill_no =ProductMaterialApply.bill_no,
                    status = 1, //申请单状态，0：草稿；1：已审核；2：已与发料单关联；3：预留
                    operator_key = userKey,
                    operator_name = name,
                    action = "update",
                    create_time = DateTime.Now.Lucid(true, true, true, false),
                    Profile = profile
                };
                var transaction = accessor.InTransaction(() =>
                {
                    // The status is changed on the loaded object inside the callback, so it is
                    // written together with the log insert.
                    ProductMaterialApply.status = 1;
                    var updateResult = accessor.Update<RproductMaterialApplyMain>(ProductMaterialApply);
                    if (updateResult.NotEmpty())
                    {
                        Apewer.Logger.Write("生产领料申请单审核通过", "consentProductMaterialApply", "申请领料单主记录审核通过更新失败"+ $"{updateResult}");
                        return $"生产领料申请单" + ProductMaterialApply.bill_no + " 主单据状态更新失败！" + $"{updateResult}";
                    }
                    var insertResult = accessor.Insert<RproductMaterialApplyLog>(ProductMaterialApplyLog, false);
                    if (insertResult.NotEmpty())
                    {
                        Apewer.Logger.Write("生产领料申请单审核通过", "consentProductMaterialApply", "申请领料单操作log记录insert失败");
                        return $"生产领料申请单" + ProductMaterialApply.bill_no + " insert 操作记录失败！" + $"{insertResult}";
                    }
                    Apewer.Logger.Write("生产领料申请单审核通过", "consentProductMaterialApply","申请领料单主记录审核通过更新成功");
                    return null;
                });
                return transaction;
            }

        }

        /// <summary>
        /// 生产领料申请单 审核不通过
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string rejectProductMaterialApply(string profile, string key, string name,string userKey)
        {
            using (RmMaterialBatchAccessor accessor = new RmMaterialBatchAccessor(profile, Lang))
            {
                // Rejection mirrors approval but sets the main record to status 4 and logs action
                // "reject".
                var ProductMaterialApply = accessor.Get<RproductMaterialApplyMain>(key);
                if (ProductMaterialApply == null)
                {
                    return "未查询到生产领料单主机录。";
                }
                RproductMaterialApplyLog ProductMaterialApplyLog = new RproductMaterialApplyLog
                {
                    parent_key = ProductMaterialApply.Key,
                    bill_no = ProductMaterialApply.bill_no,
                    status = 1, //申请单状态，0：草稿；1：已审核；2：已与发料单关联；3：预留
                    operator_key = userKey,
                    operator_name = name,
                    action = "reject",
                    create_time = DateTime.Now.Lucid(true, true, true, false),
                    Profile = profile
                };
                var transaction = accessor.InTransaction(() =>
                {
                    // Status 4 is what the confirm step sees for a rejected request; the inline
                    // status list on the log does not name this value.
                    ProductMaterialApply.status = 4;
                    var updateResult = accessor.Update<RproductMaterialApplyMain>(ProductMaterialApply);
                    if (updateResult.NotEmpty())
                    {
                        Apewer.Logger.Write("生产领料申请单驳回", "rejectProductMaterialApply", "申请领料单主记录驳回更新失败" + $"{updateResult}");
                        return $"生产领料申请单" + ProductMaterialApply.bill_no + " 主单据状态更新失败！" + $"{updateResult}";
                    }
                    var insertResult = accessor.Insert<RproductMaterialApplyLog>(ProductMaterialApplyLog, false);
                    if (insertResult.NotEmpty())
                    {
                        Apewer.Logger.Write("生产领料申请单驳回", "rejectProductMaterialApply", "申请领料单操作log记录insert失败");
                        return $"生产领料申请单" + ProductMaterialApply.bill_no + " insert 操作记录失败！" + $"{insertResult}";
                    }
                    Apewer.Logger.Write("生产领料申请单驳回", "rejectProductMaterialApply", "申请领料单主记录驳回更新成功");
                    return null;
                });
                return transaction;
            }

        }

    }
}
