/*
 * Handles warehouse raw-material receiving. It lists material batches with readable names, creates
 * batches either directly or from an OA arrival notice, deletes batches or reverts their status,
 * and splits a batch into sub-batches. When a split uses up the whole batch and the batch needs
 * inspection, it can push inspection requests to the OA workflow service. Each public method opens
 * its own RmMaterialBatchAccessor or RmMaterialSubBatchAccessor for the given profile and the
 * inherited Lang, and several of them map supplier ids or codes to names through GetSuppliersList.
 * Write methods report failures as message strings, and AddOABatch and AddSubBatch group their
 * writes inside InTransaction callbacks.
 */
using Apewer;
using One.MesGroup;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    /// <summary>
    /// Service layer over the batch accessors; it holds no state of its own beyond what ServiceBase
    /// supplies (Lang, InTransaction, supplier and factory lists).
    /// </summary>
    public class  RmMaterialBatchService:ServiceBase
    {
        /// <summary>
        /// 获取分页信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public List<MaterialBatchPageModel> GetPage(MaterialBatchSearchModel request, string profile, string stockrole, ref int total)
        {
            // Suppliers are loaded once before the loop so that every row is resolved from the
            // same in-memory list.
            var suppliers = GetSuppliersList();
            using (var u = new RmMaterialBatchAccessor(profile,Lang))
            {
                // The option table supplies the display text (Remark) for the unit fields; it is
                // matched by Key for unit and by Code for cunit and castunit.
                var options = u.Query<ROptions>();
                // Filters on profile. A profile containing "_" must match the row's profile
                // exactly. Otherwise only the part of the row's profile before the first "_" is
                // compared: profile "A" keeps rows "A" and "A_1", while "A_1" keeps only "A_1".
                // Because the filter runs after GetList has filled total, total may count rows
                // that are removed here.
                var page = u.GetList(request, stockrole, profile, ref total).FindAll(x => (profile.Contains("_") ? x.profile : x.profile.Split("_")[0]) == profile);
                var list = page.ToList();
                list.ForEach(a =>
                {
                    // On input, SupplierName and AgentSupplierName hold supplier ids. They are
                    // replaced with the supplier name, or with "" when no supplier has that id.
                    a.SupplierName = suppliers.FindAll(s => s.Id == a.SupplierName)?.FirstOrDefault()?.Name ?? "";
                    a.AgentSupplierName = suppliers.FindAll(s => s.Id == a.AgentSupplierName)?.FirstOrDefault()?.Name ?? "";
                    // Unlike the supplier names, an unmatched unit becomes null rather than "".
                    a.unit = options.FirstOrDefault(s => s.Key == a.unit)?.Remark;
                    a.cunit = options.FirstOrDefault(s => s.Code == a.cunit)?.Remark;
                    a.castunit = options.FirstOrDefault(s => s.Code == a.castunit)?.Remark;
                });
                return list;
            }

        }

        /// <summary>
        /// 添加批次信息
        /// </summary>
        /// <param name="model"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public string AddBatch(AddRMaterialBatchModel model, string profile, string userKey)
        {
            // Any exception, including a FormatException from double.Parse on a non-numeric
            // ReceiveNum, is turned into its message and returned instead of being thrown.
            try
            {
                var now = DateTime.Now;
                var codeDic = new Dictionary<string, int>();//条码流水号自增字典
                var prefix = $"{now.Year.ToString().Substring(2, 2)}{string.Format("{0:00}", now.Month)}{string.Format("{0:00}", now.Day)}";

                var dataList = model.DataList;

                var materialTypeIdList = dataList.Select(x => x.MaterialTypeId).ToList();
                var materials = new List<RMaterialType>();
                using (var r = new RmMaterialTypeAccessor(profile, Lang))
                {
                    materials = r.GetByIds(materialTypeIdList);
                }
                var batchs = new List<RMaterialBatch>();
                using (var u = new RmMaterialBatchAccessor(profile, Lang))
                {
                    foreach (var x in dataList)
                    {
                        // ReceiveNum and FormerReceiveNum both start at the parsed receive
                        // quantity. Later code treats FormerReceiveNum as the batch's original
                        // total.
                        var r = new RMaterialBatch
                        {
                            LocationId = x.LocationId,
                            MaterialCode = x.MaterialCode,
                            MaterialTypeId = x.MaterialTypeId,
                            NeedCheck = x.NeedCheck == true ? 1 : 0,
                            Number = x.Number,
                            ReceiveNum = double.Parse(x.ReceiveNum),
                            ReceiveTime = x.ReceiveTime,
                            ReceiveUserId = x.ReceiveUserId,
                            Status = x.Status,
                            StockId = x.StockId,
                            SupplierBatchNumber = x.SupplierBatchNumber,
                            SupplierId = x.SupplierId,
                            FormerReceiveNum = double.Parse(x.ReceiveNum),
                            ProductionTime = x.productionTime,
                            TimeType = x.timeType,
                            ValidTime = x.validTime,
                            AgentSupplierId = x.AgentSupplierId,
                            BusinessType = x.BusinessType,
                            Purchasing = x.PurchaseOrg,
                            Receipttype = x.ReceiptType,
                        };
                        // These overrides take precedence over the initializer: the receiving user
                        // is always the caller's userKey, and every new batch starts in status 1
                        // no matter what the input carried.
                        r.NeedCheck = x.NeedCheck == true ? 1 : 0;
                        r.ReceiveUserId = userKey;
                        r.Status = 1;
                        batchs.Add(r);
                    }

                    // The whole list is handed to the accessor in a single call, and its result
                    // string is returned unchanged.
                    return u.AddBatch(batchs);
                }
            }
            catch (Exception ex)
            {
                // The caller gets the exception text in the same string channel that is used for
                // accessor error messages.
                return ex.Message;
            }
        }

        /// <summary>
        /// 添加来料OA批次信息
        /// </summary>
        /// <param name="model"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public string AddOABatch(addOAInfo model, string profile, string userKey)
        {
            var now = DateTime.Now;
            var codeDic = new Dictionary<string, int>();//条码流水号自增字典
            var prefix = $"{now.Year.ToString().Substring(2, 2)}{string.Format("{0:00}", now.Month)}{string.Format("{0:00}", now.Day)}";

            var dataList = model.DataList;

            var materialTypeIdList = dataList.Select(x => x.MaterialTypeId).ToList();
            var materials = new List<RMaterialType>();
            using (var r = new RmMaterialTypeAccessor(profile, Lang))
            {
                r.GetByIds(materialTypeIdList);
            }
            var batchs = new List<RMaterialBatch>();
            var arrivalDetail = new RmNoticeOfArrivalDetail();
            var arrivalDetailList = new List<RmNoticeOfArrivalDetail>();
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                // Looks up the arrival notice details by the OA document number together with the
                // sale order. If none match, the method stops before anything is written.
                arrivalDetailList = u.GetNoticeOfArrivalDetail(model.OAData.DocumentNo, model.OAData.SaleOrder);
                if (arrivalDetailList.Count() == 0)
                {
                    return "找不到到货通知单";
                }
                else
                {
                     arrivalDetailList.First(null);
                }
            }


            // A single key is shared by the rm_oa_info header row and every batch created in this
            // call, which links them together.
            var oaKey = Apewer.TextUtility.Key();
            var addList = new List<RMaterialBatch>();
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                foreach (var item in dataList)
                {
                    // The material master record, when found, supplies the unit ids and conversion
                    // rate further down; otherwise the item's own values are used.
                    var material = u.GetMaterialByCode(item.MaterialCode);
                    var noticeDetail = u.GetNoticeDetailMessageByKey(item.Noticedetailkey);
                    // Loads the stored batch totals and keeps those tied to this item's notice
                    // detail.
                    var batchList = u.GetBatchCount(profile).Where(x => x.Noticedetailkey == item.Noticedetailkey).ToList();
                    // Planned-quantity check. With plan 10, an already received 7 and a new 3.5,
                    // the rounded sum 10.5 is greater than 10, so the call is rejected. The check
                    // compares against stored batches only, and every rejection returns before the
                    // transaction, so no rows are written.
                    if (batchList.Count() > 0)
                    {
                        if (noticeDetail.planArrivalNumber < Math.Round(batchList.First(null).ReceiveNum + double.Parse(item.ReceiveNum),6))
                        {
                            return "收货数量超出计划收货数量";
                        }
                    }
                    else
                    {
                        // Without earlier batches, the new quantity alone must not exceed the
                        // planned arrival quantity. Rounding to 6 decimals keeps floating-point
                        // noise from tipping an exact match over the limit.
                        if (noticeDetail.planArrivalNumber < Math.Round(double.Parse(item.ReceiveNum),6))
                        {
                            return "收货数量超出计划收货数量";
                        }
                    }
                    // Unlike AddBatch, each batch here also records its profile, its notice detail
                    // and OA identifiers, and BatchType 0.
                    var r = new RMaterialBatch
                    {
                        LocationId = item.LocationId,
                        MaterialCode = item.MaterialCode,
                        MaterialTypeId = item.MaterialTypeId,
                        NeedCheck = item.NeedCheck == true ? 1 : 0,
                        Number = item.Number,
                        ReceiveNum = double.Parse(item.ReceiveNum),
                        ReceiveTime = item.ReceiveTime,
                        ReceiveUserId = item.ReceiveUserId,
                        Status = item.Status,
                        StockId = item.StockId,
                        SupplierBatchNumber = item.SupplierBatchNumber,
                        SupplierId = item.SupplierId,
                        FormerReceiveNum = double.Parse(item.ReceiveNum),
                        ProductionTime = item.productionTime,
                        TimeType = item.timeType,
                        ValidTime = item.validTime,
                        AgentSupplierId = item.AgentSupplierId,
                        Noticedetailkey = item.Noticedetailkey,
                        document_no = item.document_no,
                        OAonlynumber = item.OAonlynumber,
                        cunitid = material.IsNull() ? item.cunitid : material.cunitid,
                        castunitid = material.IsNull() ? item.castunitid : material.castunitid,
                        vchangerate = material.IsNull() ? item.vchangerate : material.vchangerate,
                        planArrivalNumber = item.planArrivalNumber,
                        Profile = profile,
                        BatchType = 0,
                    };

                    r.ReceiveUserId = userKey;
                    r.Status = 1;

                    // The batch takes the shared OA key, the sale order from the notice detail and
                    // the OA document number as its allocation number.
                    r.OaKey = oaKey;
                    r.OaSaleOrder = noticeDetail.sale_order;
                    r.AllocationNo = model.OAData.DocumentNo;
                    addList.Add(r);

                }
                var s = model.OAData;
                // The header row is built as SQL text. Every string value passes through SqlText,
                // and the creation time is written as a numeric stamp.
                var sql =
                    $@"INSERT INTO  [rm_oa_info]([_key], [_flag], [SaleOrder], [DocumentNo], [ReceiptType], [RecevingO], [PurchasingO], [BusinessType], [RecevingP], [RecevingTime], [_created], [_updated], [rm_profile], [ReceiptTypeCode], [BusinessTypeCode], [RecevingPkey],Createkey) VALUES 
                    (N'{oaKey}', 1, N'{SqlText(s.SaleOrder)}', '{SqlText(s.DocumentNo)}', '{SqlText(s.ReceiptType)}', '{SqlText(s.RecevingO)}', '{SqlText(s.PurchasingO)}', '{SqlText(s.BusinessType)}', '{SqlText(s.RecevingP)}', '{SqlText(s.RecevingTime)}', {DateTime.Now.Stamp()}, null, '{SqlText(profile)}', '{SqlText(s.ReceiptTypeCode)}', '{SqlText(s.BusinessTypeCode)}', '{SqlText(s.RecevingPkey)}','{SqlText(userKey)}');";


                // The header is inserted before the batches. The first non-empty message, whether
                // from the insert or from AddBatch, is returned out of the callback, and null
                // means both steps succeeded.
                return u.InTransaction(() =>
                {
                    var r = u.Execute(sql);
                    if (!r.Success)
                    {
                        return r.Message;
                    }
                    var result = u.AddBatch(addList);
                    if (!string.IsNullOrEmpty(result))
                    {
                        return result;
                    }
                    return null;
                });

            }
        }

        /// <summary>
        /// Doubles every single quote so that the value fits inside a T-SQL quoted literal: O'Neil
        /// becomes O''Neil. A null value yields null, which C# interpolation renders as empty text.
        /// </summary>
        private static string SqlText(object value)
        {
            return value?.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 删除批次信息
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public string DeleteBatch(string ids, string profile)
        {
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                // The ids argument is used both as the single key to look up and as the argument
                // to the two delete calls.
                var batch = u.GetById(ids);
                if (batch.IsNull())
                {
                    return "批次信息不存在";
                }

                // Stock is considered unchanged when StockNum equals FormerReceiveNum minus
                // ReceiveNum. For example, with 100 and 40 the expected value is 60. A batch in
                // status 5 whose StockNum differs is refused; batches in any other status skip
                // this check.
                if (batch.StockNum != Math.Round(batch.FormerReceiveNum - batch.ReceiveNum,6) && batch.Status == 5)
                {
                    return "批次入库数量发生变化，不允许删除!";
                }

                // Main rows are deleted before sub-batches. If the first delete returns a message,
                // the sub-batch delete does not run.
                var result = u.DeleteByIds(ids);
                if (!result.IsEmpty())
                {
                    return result;
                }
                var res = u.DeleteSubByIds(ids);
                if (!res.IsEmpty())
                {
                    return res;
                }
                return null;
            }
        }

        /// <summary>
        /// Sets a new status on one batch, but only if its stock quantity has not moved. Returns
        /// null on success, or a message when the batch is missing, its stock has changed, or the
        /// update fails.
        /// </summary>
        public string UpdateBatchStatus(string id, string status, string profile)
        {
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                var batch = u.GetById(id);
                if (batch.IsNull())
                {
                    return "批次信息不存在";
                }

                // Unlike DeleteBatch, this check applies in every status: any difference between
                // StockNum and FormerReceiveNum - ReceiveNum blocks the change.
                if (batch.StockNum != Math.Round(batch.FormerReceiveNum - batch.ReceiveNum,6))
                {
                    return "批次入库数量发生变化，不允许退回待入库!";
                }

                var result = u.updateStatus(id, status);
                if (!result.IsEmpty())
                {
                    return result;
                }

                return null;
            }
        }

        /// <summary>
        /// Builds a comma-separated print line for one batch and attaches the caller's template
        /// code.
        /// </summary>
        public PrintReturnModel printBatchInfo(string profile, PrintBatchResultModel model)
        {
            var result = new PrintReturnModel();
            result.TemplateCode = model.TemplateCode;
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                // The result is dynamic, so its members are resolved at run time, and a missing
                // member throws when this line is reached.
                dynamic info = u.GetPrintInfo(model.BatchNo);
                string text = ",,";

                // The text starts with two empty fields and ends with a trailing comma, for
                // example ",,B01,M01,Bolt,S9,<receive time>,". A null member is concatenated as
                // empty text.
                text = text + info.Number + "," + info.MaterialCode + "," + info.MaterialDesc + "," + info.SupplierBatchNumber + "," + info.ReceiveTime + ",";

                result.PrintText = text;
            }
            return result;
        }

        /// <summary>
        /// Combines the batch header, with the supplier resolved through the supplier list, and the
        /// batch's sub-batches, each read through its own accessor.
        /// </summary>
        public RMaterialBatchInfo GetRMaterialBatchInfo(string profile, string key)
        {
            var result = new RMaterialBatchInfo();
            var info = new RMaterialInfo();
            var suppliers = GetSuppliersList();
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                // The supplier list is passed to the accessor, which fills SupplierName from it.
                info = u.GetRMaterialBatchInfo(key, suppliers);
            }
            result.Description = info.Description;
            result.Id = info.Id;
            result.MaterialCode = info.MaterialCode;
            result.Number = info.Number;
            result.MaterialType = info.MaterialType;
            result.Unit = info.Unit;
            result.MaterialCode = info.MaterialCode;
            result.SupplierName = info.SupplierName;
            result.ReceiveNum = info.ReceiveNum;

            using (var u = new RmMaterialSubBatchAccessor(profile, Lang))
            {
                // Sub-batches are loaded by the same key that identified the main batch.
                var subBatchList = u.GetSubBatchByBatchId(key);
                result.SubBatchList = subBatchList;
            }

            return result;
        }

        /// <summary>
        /// Returns batch rows for several keys, with supplier names resolved through the supplier
        /// list passed to the accessor.
        /// </summary>
        public List<BatchList> GetBatchInfoList(string profile, string[] batchKeys)
        {
            var suppliers = GetSuppliersList();
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                return u.GetRMaterialList(batchKeys, suppliers);
            }

        }

        #region  入库点检
        /// <summary>
        /// Returns arrival notices with totals per notice. Type "2" keeps every notice of the
        /// profile, and any other type keeps only notices that still have quantity left to receive.
        /// The results are ordered newest first.
        /// </summary>
        public List<NoticeMessage> GetNoticeMessage(string profile, string type, string prefix = "")
        {
            var data = new List<NoticeMessage>();
            var suppliers = GetSuppliersList();
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                data = u.GetNoticeMessage(profile, type, prefix);
                var detailItem = u.GetNoticeDetail(profile, type);
                // Loads all batch totals for the profile once, instead of querying them per
                // detail.
                var batchCount = u.GetBatchCount(profile);
                foreach (var note in data)
                {
                    // Picks out the notice details that belong to this notice through
                    // document_key.
                    var details = detailItem.FindAll(s => s.document_key == note._key);
                    var materialCode = string.Empty;
                    var supplierCode = string.Empty;
                    // batchNumber is reset before summing, whereas receveNumber is added onto its
                    // loaded value.
                    note.batchNumber = 0;
                    foreach (var item in details)
                    {
                        // Find returns the first batch total for the detail, so a second entry
                        // with the same detail key would not be counted.
                        var batches = batchCount.Find(s => s.Noticedetailkey == item.Key);
                        materialCode += item.material_code + ",";
                        var supplier = suppliers.FirstOrDefault(a => a.Code == item.supplier_code)?.Name;
                        // Supplier names are separated by newlines and skipped when already
                        // present as a substring of the text built so far.
                        if (!supplier.IsNull() && !supplierCode.Contains(supplier))
                        {
                            supplierCode += supplier + "\n";
                        }

                        note.receveNumber += item.planArrivalNumber;

                        if (batches.NotNull())
                        {
                            note.batchNumber += batches.ReceiveNum;
                        }

                    }
                    // Leaves the outstanding quantity. With details planned at 10 and 5 and a
                    // received total of 4, receveNumber becomes 15 - 4 = 11 and batchNumber stays
                    // 4.
                    note.receveNumber -= note.batchNumber;
                    note.batchNumber = note.batchNumber;
                    // Material codes are collected with a trailing comma, which is trimmed here,
                    // for example "M1,M2".
                    note.material_category = materialCode.TrimEnd(',');
                    note.supplier_code = supplierCode;

                }
            }

            if (type == "2")
            {
                // Uses the same profile rule as GetPage: an exact match when the profile contains
                // "_", otherwise a match on the part before the first "_".
                return data.FindAll(x => (profile.Contains("_") ? x.rm_profile : x.rm_profile.Split("_")[0]) == profile).OrderByDescending(x => x.createdtme).ToList();
            }
            else
            {
                // Only notices with receveNumber above zero, meaning quantity still to be
                // received, are returned for these types.
                return data.FindAll(s => s.receveNumber > 0 && (profile.Contains("_") ? s.rm_profile : s.rm_profile.Split("_")[0]) == profile).OrderByDescending(x => x.createdtme).ToList();
            }
        }

        /// <summary>
        /// Returns the detail rows of one notice, with supplier data resolved from the list passed
        /// to the accessor and filtered by fcode inside the accessor.
        /// </summary>
        public List<NoticeDetail> GetNoticeDetailMessage(string profile, string key, string fcode)
        {
            var data = new List<NoticeDetail>();
            var suppliers = GetSuppliersList();
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                data = u.GetNoticeDetailMessage(key, profile, suppliers, fcode);
            }
            return data;
        }
        //获取销售出库明细
        public List<RmOAMaterialSale> GetMaterialSaleMessage(string profile)
        {
            var data = new List<RmOAMaterialSale>();
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                data = u.GetMaterialSaleMessage(profile);
            }
            return data;
        }

        /// <summary>
        /// Returns the detail lines of one sales outbound document, identified by sale_no_key.
        /// </summary>
        public List<RmOAMaterialSaleDetail> GetMaterialSaleDetailMessage(string profile, string sale_no_key)
        {
            var data = new List<RmOAMaterialSaleDetail>();
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                data = u.GetMaterialSaleDetailMessage(profile, sale_no_key);
            }
            return data;
        }
        #endregion

        #region 退货
        /// <summary>
        /// Returns batches found by batch number and status, each with its supplier name and its
        /// sub-batches.
        /// </summary>
        public List<PDAReturnStockModel> GetRMaterialBatchInfoByNo(string profile, string batchno, string status)
        {
            var info = new List<PDAReturnStockModel>();
            var suppliers = GetSuppliersList();
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                info = u.GetMaterialBatchInfoByNumber(batchno, status);
            }
            foreach (var item in info)
            {
                // The name is null when the supplier id is unknown.
                item.SupplierName = suppliers.FirstOrDefault(a => a.Id == item.SupplierId)?.Name;
                // Opens a sub-batch accessor for each batch, so the number of accessor instances
                // grows with the size of the result.
                using (var u = new RmMaterialSubBatchAccessor(profile, Lang))
                {
                    var subBatchList = u.GetSubBatchByBatchId(item.BatchId);
                    item.SubBatchList = subBatchList;
                }
            }
            return info;
        }
        #endregion

        #region  批次
        /// <summary>
        /// Splits a main batch into sub-batches. New entries are identified by an empty Id, and
        /// existing sub-batches are listed by their Id. If the split exhausts the main batch, its
        /// final status is set and, when the OA client is required and inspection is needed, OA
        /// inspection requests are sent before the remaining writes.
        /// </summary>
        public string AddSubBatch(string profile, One.MesGroup.Account.User Owner, AddSubBatchModel model)
        {
            var batch = new RMaterialBatch();
            using (var u = new RmMaterialBatchAccessor(profile, Lang))
            {
                batch = u.GetById(model.Id);
            }
            if (batch == null)
            {
                return "主批信息不存在";
            }
            var subBatchs = new List<RMaterialSubBatch>();
            using (var u = new RmMaterialSubBatchAccessor(profile, Lang))
            {
                subBatchs = u.GetByBatchId(model.Id);
            }
            // Keys of the sub-batches already stored, used to decide which submitted entries are
            // updates.
            var subBatchIds = subBatchs.Select(x => x.Key).ToList();
            var currentNum = batch.FormerReceiveNum;//当前批次总量
            var batchs = model.SubBatchList;
            // Entries with an empty Id are new and entries whose Id is already stored are updates.
            // An entry with an unknown non-empty Id falls into neither list and is ignored.
            var addList = batchs.FindAll(x => x.Id.IsEmpty());
            var updateList = batchs.FindAll(x => subBatchIds.Contains(x.Id));
            var upNum = Math.Round(addList.Sum(x => x.Num) * 1000000 / 1000000, 6);
            var subNum = Math.Round(subBatchs.Sum(s => s.Num) * 1000000 / 1000000, 6);
            // Remaining quantity is the original total minus the new quantities and the stored
            // sub-batch quantities. With 100, stored 30 and new 50 the remainder is 20, while new
            // 80 would give -10 and be refused. Quantities in updateList are not part of this sum.
            var remain = Math.Round(Convert.ToDouble(currentNum) - upNum - subNum,6);
            if (remain < 0)
            {
                return "子批总量大于主批数量，无法操作";
            }

            var addlog = new List<RReceivingLog>();
            var dt = DateTime.Now;
            // Each new sub-batch gets a receiving log that copies the main batch's identity and
            // quantities and adds the sub number and sub quantity.
            foreach (var item in addList)
            {
                RReceivingLog log = new RReceivingLog();
                log.Number = batch.Number;
                log.MaterialTypeId = batch.MaterialTypeId;
                log.MaterialCode = batch.MaterialCode;
                log.ReceiveNum = Convert.ToDouble(batch.ReceiveNum);
                log.FormerReceiveNum = Convert.ToDouble(batch.FormerReceiveNum);
                log.SupplierBatchNumber = batch.SupplierBatchNumber;
                log.SupplierId = batch.SupplierId;
                log.DateStr = batch.DateStr;
                // A value that renders as empty text, as a null nullable value does, is logged as
                // 0.
                if (!string.IsNullOrEmpty(batch.WaterCode.ToString()))
                {
                    log.WaterCode = batch.WaterCode;
                }
                else
                {
                    log.WaterCode = 0;
                }
                if (!string.IsNullOrEmpty(batch.StockNum.ToString()))
                {
                    log.StockNum = batch.StockNum;
                }
                else
                {
                    log.StockNum = 0;
                }

                log.AllocationNo = batch.AllocationNo;
                log.OriginalBatchNo = batch.OriginalBatchNo;

                log.SubNumber = item.SubNumber;
                log.Num = item.Num;
                log.CreateUser = Owner.Key;
                // Every log row and the sub-batch insert share the one timestamp dt.
                log.CreateTime = dt.Lucid();
                addlog.Add(log);
            }

            return InTransaction(() =>
            {
                if (addList.Any())
                {
                    using (var u = new RmMaterialSubBatchAccessor(profile, Lang))
                    {
                        var result = new List<string>();
                        foreach (var item in addList)
                        {

                            // Every new sub number is checked before anything is inserted. A sub
                            // number already used by a sub-batch in status 7 gets the reset
                            // message, and any other repeat is reported as a duplicate. All
                            // messages are joined with commas and nothing is added.
                            if (u.CheckSubbatchrepeat(item.SubNumber))
                            {

                                if (u.CheckSubBatchStatus(item.SubNumber, 7))
                                {
                                    result.Add($"子批号{item.SubNumber}已进行退货，请重置子批次号");
                                }
                                else
                                {
                                    result.Add("子批号" + item.SubNumber + "重复");
                                }
                            }
                        }
                        if (result.Any())
                        {
                            return string.Join(",", result);
                        }

                        // The new sub-batches are inserted first. The main batch is then updated
                        // with the remainder, the storage location and status "1".
                        if (u.AddSubBatch(addList, model.Id, dt).NotEmpty())
                        {
                            return "添加子批失败";
                        }
                        using (var b = new RmMaterialBatchAccessor(profile, Lang))
                        {
                            if (b.UpdateBatchNum(remain, model.Id, "1", model.StockId, model.LocationId, model.StockName, model.LocationName).NotEmpty())
                            {
                                return "更新母批失败";
                            }
                        }
                    }
                }

                var status = string.Empty;
                // A fully split batch becomes status "4", or "2" when it needs inspection. The
                // final update further down overwrites the status "1" that was set earlier.
                if (remain == 0)
                {
                    status = "4";
                    if (batch.NeedCheck == 1)
                    {
                        status = "2";
                    }

                    // OA requests are sent only when the OA client is required and the batch is
                    // waiting for inspection.
                    if (MeltezaOaClient.Required && status == "2")
                    {
                        status = "2";
                        List<PDAReturnStockModel> prods = new List<PDAReturnStockModel>();
                        List<RmSuppliers> suppliers = GetSuppliersList();
                        NoticeDetail noticeDetail;
                        List<Factory> factories = GetFactoriesList();
                        using (var u = new RmMaterialBatchAccessor(profile, Lang))
                        {
                            noticeDetail = u.GetNoticeDetailMessageByKey(batch.Noticedetailkey);
                            // Requests are built from the batch rows that carry this batch number
                            // in status "1".
                            prods = u.GetMaterialBatchInfoByNumber(batch.Number, "1");
                        }

                        if (prods.Count != 0)
                        {
                            Factory f = factories.FirstOrDefault(a => a.Profile == profile);
                            // The source transaction type chooses the workflow: id 45 with the
                            // notice's ywy as creator for "21-Cxx-01", otherwise id 77 with the
                            // current owner as creator.
                            if (noticeDetail.csourcetranstype == "21-Cxx-01")
                            {
                                foreach (var item in prods)
                                {
                                    var gys = suppliers.FirstOrDefault(a => a.Id == item.SupplierId)?.OAId;
                                    var gys2 = suppliers.FirstOrDefault(a => a.Id == item.AgentSupplierId)?.Code;
                                    int WFID = 45;
                                    // Every request is named after the notice's sale order.
                                    var RequestName = noticeDetail.sale_order.ToString();
                                    var reqdata = new[]
                                    {
                                    new { fieldName = "sqr",fieldValue=noticeDetail.ywy.ToString()},
                                    new { fieldName = "wlxx",fieldValue=item.MaterialCode},
                                    new { fieldName = "sbggxh",fieldValue=item.Specification},
                                    new { fieldName = "gyszzs",fieldValue=gys},
                                    new { fieldName = "hth1",fieldValue=noticeDetail.contract_no.ToString()},
                                    new { fieldName = "dcrq",fieldValue=noticeDetail._created.DateTime().Lucid(true, false, false, false) },
                                    new { fieldName = "sl",fieldValue=item.FormerReceiveNum.ToString()},
                                    new { fieldName = "jd",fieldValue=noticeDetail.branch_id ?? ""},
                                    new { fieldName = "cppch",fieldValue=batch.Number},
                                    new { fieldName = "pcid",fieldValue=batch.Key},
                                };
                                    // The first OA response without code SUCCESS stops the loop
                                    // and returns its errMsg. Requests already sent for earlier
                                    // rows stay sent.
                                    Json Result = Json.From(MeltezaOaClient.FlowPost("/api/workflow/paService/doCreateRequest", noticeDetail.ywy, WFID, RequestName, reqdata, null, new { isnextflow = "0" }));
                                    if (Result["code"] != "SUCCESS")
                                        return "推送OA开箱检报错" + Result["errMsg"];
                                }
                            }
                            else
                            {
                                foreach (var item in prods)
                                {
                                    var gys = suppliers.FirstOrDefault(a => a.Id == item.SupplierId)?.OAId;
                                    var gys2 = suppliers.FirstOrDefault(a => a.Id == item.AgentSupplierId)?.Code;
                                    int WFID = 77;
                                    var RequestName = noticeDetail.sale_order.ToString();
                                    // The fill date and the report date both use today's date, and
                                    // the arrival date comes from the batch's receive time.
                                    var reqdata = new object[]
                                    {
                                        new { fieldName = "tbdw", fieldValue = Owner.subcompanyid1 },
                                        new { fieldName = "gg", fieldValue = item.Specification },
                                        new { fieldName = "sccj", fieldValue = gys },
                                        new { fieldName = "bjsl", fieldValue = Convert.ToString(item.FormerReceiveNum) },
                                        new { fieldName = "sfdgc", fieldValue = noticeDetail.isOEM },
                                        new { fieldName = "cpmc", fieldValue = item.MaterialCode },
                                        new { fieldName = "tbr", fieldValue = Owner.id },
                                        new { fieldName = "tbbm", fieldValue = Owner.department },
                                        new { fieldName = "tbrq", fieldValue = DateTime.Now.ToString("yyyy-MM-dd") },
                                        new { fieldName = "bjrq", fieldValue = DateTime.Now.ToString("yyyy-MM-dd") },
                                        new { fieldName = "cppch", fieldValue = batch.Number },//sup批次号
                                        new { fieldName = "cgddh", fieldValue = noticeDetail.sale_order },//采购订单号
                                        new { fieldName = "dhtzdh", fieldValue = noticeDetail.document_no },//到货单号
                                        new { fieldName = "jd", fieldValue = noticeDetail.branch_id ?? "" },
                                        new { fieldName = "wlms", fieldValue = item.MaterialDesc },
                                        new { fieldName = "dhrq", fieldValue = Convert.ToDateTime(item.ReceiveTime).ToString("yyyy-MM-dd") },
                                    };

                                    Json Result = Json.From(MeltezaOaClient.FlowPost("/api/workflow/paService/doCreateRequest", Owner.id, WFID, RequestName, reqdata));
                                    if (Result["code"] != "SUCCESS")
                                    {
                                        // The workflow id, request name and full request data are
                                        // written to the log before the error is returned.
                                        Apewer.Logger.Write("来料检对接OA错误", "/api/workflow/paService/doCreateRequest", Owner.id.ToString(), WFID.ToString(), RequestName.ToString(), Apewer.Json.From(reqdata).ToString());
                                        return "推送OA来料检报错" + Result.ToString();
                                    }
                                }
                            }
                        }

                    }
                    using (var b = new RmMaterialBatchAccessor(profile, Lang))
                    {
                        // Stores the final status together with the remainder and location. A
                        // failure returns a message before any logs are written.
                        if (b.UpdateBatchNum(remain, model.Id, status, model.StockId, model.LocationId, model.StockName, model.LocationName).NotEmpty())
                        {
                            return "更新母批失败";
                        }
                    }
                }

                using (var u = new RmMaterialSubBatchAccessor(profile, Lang))
                {
                    // Logs and updates of existing sub-batches are written last, so a failure in
                    // an earlier step leaves them unwritten.
                    if (addlog.Any())
                    {
                        if (u.AddSubBatchLog(addlog).NotEmpty())
                        {
                            return "添加子批日志失败";
                        }
                    }
                    if (updateList.Any())
                    {
                        // Existing sub-batches are updated with the submitted values; their
                        // quantities did not take part in the remainder check.
                        if (u.UpdateSubBatch(updateList).NotEmpty())
                        {
                            return "更新子批失败";
                        }
                    }
                }
                // Null tells the caller that every step in the callback succeeded.
                return null;
            });
        }
        #endregion

        #region  OA来料检入库
        /// <summary>
        /// Returns the notice headers with their details for one document number and profile,
        /// passing an empty string as the third filter.
        /// </summary>
        public List<WhNoticeAndDetail> GetWhOADeliveryList(string documentNo, string profile)
        {
            var result = new List<WhNoticeAndDetail>();
            RmMaterialBatchAccessor accessor = new RmMaterialBatchAccessor(profile,Lang);
            result = accessor.GetWhNoticeAndDetailList(documentNo,profile,"");
            return result;
        }
        /// <summary>
        /// Loads the arrival notice details for a document and maps the supplier codes to supplier
        /// keys and names.
        /// </summary>
        public List<RmNoticeOfArrivalDetail> GetNoticeOfArrivalDetailByDocNo(string key, string profile)
        {
            RmMaterialBatchAccessor accessor = new RmMaterialBatchAccessor(profile,Lang);
            var details = accessor.GetNoticeOfArrivalDetailByDocNo(key);
            var suppliers = GetSuppliersList();
            foreach (var item in details)
            {
                // Supplier and agency supplier are matched by code. When no supplier matches, both
                // the key and the name are null.
                var supplier = suppliers.FirstOrDefault(a => a.Code == item.supplier_code);
                item.supplier_key = supplier?.Id;
                item.supplier_name = supplier?.Name;
                var agencySupplier = suppliers.FirstOrDefault(a => a.Code == item.agency_supplier_code);
                item.agency_supplier_key = agencySupplier?.Id;
                item.agency_supplier_name = agencySupplier?.Name;
            }
            return details;
        }

        #endregion

        /// <summary>
        /// Holds one field name and value pair, the same shape as the anonymous entries in the OA
        /// request data.
        /// </summary>
        public class mainData
        {
            public string fieldName { get; set; }
            public string fieldValue { get; set; }
        }
    }
}
