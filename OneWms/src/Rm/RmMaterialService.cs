/*
 * Material service for the raw-material warehouse: each public method opens a data accessor for
 * the given profile and the service's Lang, delegates to it, and lets a using block dispose it.
 * Write methods mostly return a string that is null or empty on success and holds a message on
 * failure; callers check it with NotEmpty or IsEmpty before going on. Multi-step writes run inside
 * an accessor's InTransaction delegate, so a message returned part-way leaves the remaining steps
 * undone. Listing methods that show suppliers load GetSuppliersList and match supplier ids to
 * names in memory after the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Apewer;
using Apewer.Source;
using One.MesGroup.Account;
using One.MesGroup.Poly;

namespace One.Wms.Rm
{
    public partial class RmMaterialService : ServiceBase
    {
        #region 物料获取信息

        /// <summary>
        /// 获取物料
        /// </summary>
        /// <returns></returns>
        public RMaterial GetMaterial(string profile, string code)
        {
            // The accessor is disposed when the method returns, after the material has been read.
            using var dao = new RmMaterialAccessor(profile, Lang);
            return dao.GetMaterialByCode(code);
        }

        /// <summary>
        /// 条件查询原料
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="materialType"></param>
        /// <param name="fcode"></param>
        /// <returns></returns>
        public List<RMaterialMode> GetPage(string profile, string materialType, string fcode)
        {
            var list = new List<string>();
            using (var daoType = new RmMaterialTypeAccessor(profile, Lang))
            {
                // Expands the chosen material type into the list of its child type ids. The type
                // accessor is closed before the material accessor opens, so the two are never open
                // at once.
                list = daoType.GetChildTypeIds(materialType);
            }
            using var dao = new RmMaterialAccessor(profile, Lang);

            // Filters materials by the expanded type id list and fcode in one query.
            return dao.GetList(list, fcode);
        }

        /// <summary>
        /// 根据子批key删除子批
        /// </summary>
        /// <returns></returns>
        public string DelSubBatch(string profile, string subKey)
        {
            // The sub-batch is read before it is deleted, because its Num and BatchId are still
            // needed once the row is gone.
            using var dao = new RmMaterialSubBatchAccessor(profile, this.Lang);
            var rSubBatch = dao.GetSubBatch(subKey);
            if (rSubBatch == null)
            {
                // A missing sub-batch stops here, so neither the delete nor the parent-batch
                // change runs.
                return "数据库中未找到该子批数据";
            }

            var result = dao.DelSubBatch(subKey);
            if (Extensions.NotEmpty(result))
            {
                // A non-empty delete result is passed back as is, and the parent batch is left
                // unchanged.
                return result;
            }

            using var daoBatch = new RmMaterialBatchAccessor(profile, this.Lang);
            // Passes the deleted sub-batch's quantity and parent batch id to the batch accessor;
            // its result is this method's result.
            return daoBatch.ReceiveBatchNum(rSubBatch.Num, rSubBatch.BatchId);
        }

        /// <summary>
        /// 获取待质检原料
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<RMaterial> GetMaterialNo(string profile)
        {
            using var dao = new RmMaterialAccessor(profile, Lang);
            // Returns the materials waiting for quality inspection.
            return dao.GetMateria();
        }

        /// <summary>
        /// 根据条件获取列表
        /// </summary>
        /// <returns></returns>
        public PageItem<RMaterialPageModel> GetMaterialList(string profile, string materialType, string key, int page, string status, int size)
        {
            using var dao = new RmMaterialAccessor(profile, Lang);
            // Paged list; page and size go to the accessor unchanged, together with the type, key
            // and status filters.
            return dao.GetList(materialType, key, page, status, size);
        }

        /// <summary>
        /// 根据物料id获取信息
        /// </summary>
        /// <param name="MaterialId"></param>
        /// <returns></returns>
        public MaterialInfo GetMaterialList(string MaterialId, string profile)
        {
            using var dao = new RmMaterialAccessor(profile, Lang);
            // Same name as the paged overload but takes the material id first, and returns one
            // MaterialInfo.
            return dao.GetMaterialList(MaterialId);
        }

        /// <summary>
        /// 获取物料委外出库单
        /// </summary>
        /// <returns></returns>
        public List<RWyStockOut> GetWyOutList(string profile, string bill_type)
        {
            using var dao = new RmMaterialAccessor(profile, Lang);
            // Outsourcing stock-out bills filtered by bill_type.
            return dao.GetWyList(bill_type);
        }

        /// <summary>
        /// 获取检验数据
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public CheckDataResponse GetCheckData(string profile, string batchId)
        {
            // Wraps a column name in square brackets and doubles any closing bracket inside it, so
            // "a]b" becomes "[a]]b]"; null becomes "[]".
            static string QuoteName(string value) => "[" + (value ?? string.Empty).Replace("]", "]]") + "]";

            var resp = new CheckDataResponse();
            using (var dao = new RmMaterialAccessor(profile, Lang))
            {
                // Gets the inspection item names recorded for this batch's sub-batches; each name
                // becomes a column of the result.
                var checkName = dao.GetSubBatchCheckName(batchId);
                // Starts with a leading comma so the accessor can append the text after its own
                // column list.
                string orderByStr = ",";
                string checkNameStr = "";
                if (checkName.Count > 0)
                {
                    foreach(var name in checkName)
                    {
                        var quotedName = QuoteName(name);
                        // For names X and Y this builds ",MAX([X]) [X],MAX([Y]) [Y],", one
                        // aggregate per item aliased back to the item name.
                        orderByStr = orderByStr + "MAX(" + quotedName + ") " + quotedName + ",";
                        // For the same names this builds "[X],[Y],", each column ending with a
                        // comma.
                        checkNameStr = checkNameStr + quotedName + ",";
                    }
                    // columnsList is set only when items exist; with none it stays at its default,
                    // orderByStr stays "," and checkNameStr stays empty.
                    resp.columnsList = checkName;
                }

                // The two fragments built above are handed to the accessor together with the batch
                // id.
                resp.DataList = dao.GetCheckInfo(batchId, orderByStr, checkNameStr);
            }
            return resp;
        }

        #endregion

        /// <summary>
        /// 保存物料
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string SaveMaterial(EditRMaterialModel model, string userId, string UserName)
        {
            using var dao = new RmMaterialAccessor(model.profile, Lang);
            // Opening data is checked before anything is written; any message stops the save.
            var packageCheckErrMsg = dao.CheckMaterialOpeningData(model);
            if (Extensions.NotEmpty(packageCheckErrMsg))
            {
                return packageCheckErrMsg;
            }

            // Save runs on the same accessor as the check, with the caller's user id and name.
            return dao.SaveRMaterialData(model,userId, UserName);
        }
        #region 设置状态
        /// <summary>
        /// 设置物料状态
        /// </summary>
        public string SetStatus(string profile, string id, int status)
        {
            using var dao = new RmMaterialAccessor(profile, Lang);
            // Status is passed through as an integer; its meaning is decided by the accessor.
            return dao.SetStatus(id, status);
        }

        /// <summary>
        /// 删除物料
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string DeleteMaterial(string profile, string id)
        {
            using var dao = new RmMaterialAccessor(profile, Lang);
            // Deletion result string is returned unchanged.
            return dao.DeleteMaterial(id);
        }
        #endregion
        #region 批量入库
        /// <summary>
        /// 批量入库
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="Owner"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public string BatchInHousing(string profile,User Owner, string ids, string ctrantypeid, string stockinTime)
        {
            // Doubles single quotes for use inside SQL string literals, so "a'b" becomes "a''b";
            // null stays null.
            static string Quote(object value) => value?.ToString()?.Replace("'", "''");

            // Ids are comma separated, so "k1,k2" gives two batches, each producing one log row.
            var idarr = ids.Split(",");
            List<RMaterialProcessLog> list = new();
            var key = TextUtility.Key();
            var dt = DateTime.Now;
            // Bill code prefix is the first four characters of a new key followed by a two-digit
            // year, two-digit month and two-digit day.
            var billcode = $"{key.Substring(0, 4)}{dt.Year.ToString()?.Substring(2, 2)}{dt.Month:00}{dt.Day:00}";
            var ReceiptDocNo = "";
            using (var dao = new RmTransferAccessor(profile, Lang))
            {
                // One receipt number is drawn for the whole call, so every log row written below
                // carries the same ReceiptDocNo.
                ReceiptDocNo = dao.GetWaterNumber(billcode, null, 5);
            }
            // Collects one INSERT statement per batch, so all log rows are run as one batch inside
            // the transaction.
            var sbd = new StringBuilder();

            foreach (var id in idarr)
            {

                RMaterialProcessLog entity = new();
                RMaterialBatch batch;
                using (var dao = new RmMaterialBatchAccessor(profile, Lang))
                {
                    // Each id opens a fresh batch accessor; the batch is loaded by id and its
                    // number and former received quantity feed the log entity.
                    batch = dao.GetById(id);
                    entity.Number = batch.Number;
                    entity.Num = batch.FormerReceiveNum;
                }
                using (var dao = new RmMaterialAccessor(profile, Lang))
                {
                    // Looks up the running total for the batch's material type.
                    var lists = dao.GetSearchNum(batch.MaterialTypeId);
                    if (lists.Count > 0)
                    {
                        double listsSum = lists[0].NumAll;
                        if (!string.IsNullOrEmpty(listsSum.ToString()))
                        {
                            // The new total is the first row's NumAll plus this batch's former
                            // received quantity; with no rows it is just that quantity.
                            entity.NumAll = lists[0].NumAll + entity.Num;
                        }
                        else
                        {
                            entity.NumAll = 0 + entity.Num;
                        }
                        
                    }
                    else
                    {
                        entity.NumAll = 0 + entity.Num;
                    }
                }
                entity.MaterialTypeId = batch.MaterialTypeId;
                entity.SupplierId = batch.SupplierId;
                entity.StockId = batch.StockId;
                entity.LocationId = batch.LocationId;
                entity.AllocationNo = batch.AllocationNo;
                entity.OriginalBatchNo = batch.OriginalBatchNo;
                entity.Status = 0;
                entity.CreateUserId = Owner.Key;
                // Lucid formats the current time; the same helper is used for CreateTime in the
                // SQL below.
                entity.CreateTime = DateTime.Now.Lucid();
                list.Add(entity);
                //日志
                var ssqll = string.Format("INSERT INTO  [rm_stock_in_log]([_key], [_flag], [BatchId], [BatchNumber], [Status], [CreateTime], [_created], [_updated], [rm_profile], [MaterialType], [SaleOrder], [number],[ReceiptDocNo]) VALUES \r\n    (N'{0}', 1,'{1}','{2}', {3}, '{4}', {5}, null, '{6}', '{7}', '{8}', '{9}','{10}');",
                            TextUtility.Key(), Quote(id), Quote(batch.Number), 0, DateTime.Now.Lucid(), DateTime.Now.Stamp(), Quote(profile), Quote(batch.MaterialTypeId), Quote(batch.OaSaleOrder), batch.FormerReceiveNum, Quote(ReceiptDocNo));
                // Values come from the batch and the caller; text values go through Quote, while
                // the status 0, timestamp and quantity are written bare.
                sbd.Append(ssqll);

            }



            // This accessor owns the transaction; the log batch and any follow-up statement run on
            // it.
            using var accessor = new RmMaterialSubBatchAccessor(profile, Lang);

            string erpjsondata = null;
            string ncclog = string.Empty;
            var result = accessor.InTransaction(() =>
            {
                // Produces the ERP receipt payload inside the transaction.
                erpjsondata = MaterialReceiptDocLogIn(profile, Owner);

                #region 日志
                // Runs every collected INSERT at once.
                var logResult = accessor.Execute(sbd.ToString());
                if (logResult.Rows < 0)
                {
                    // A negative row count is turned into an exception, so the transaction
                    // delegate ends with an error instead of returning null.
                    throw new Exception("日志表保存异常" + logResult);
                }
                #endregion

                return null;
            });

            #region NCC保存入库信息回写及相关日志

            // A follow-up write-back statement runs only when text is present, after the
            // transaction has finished; its failure is logged and does not change the result.
            if (!ncclog.IsEmpty())
            {
                try
                {
                    accessor.Execute(ncclog);
                    Logger.Write("原材料采购入库", "更新stock_in_log完成。", ncclog);
                }
                catch (Exception ex)
                {
                    Logger.Write("NCC保存回写失败", ex.Message);
                }
            }

            #endregion

            // Result is whatever InTransaction returned for the delegate above.
            return result;
        }

        /// <summary>原材料采购入库单要提交 ERP 的数据。此版本的批量入库不向 ERP 提交入库单，没有数据（null）。</summary>
        string MaterialReceiptDocLogIn(string profile, User owner) => null;
        #endregion
        #region 原材料检验管理
        /// <summary>
        /// 获取原材料检验管理列表
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="code"></param>
        /// <param name="materialTypeId"></param>
        /// <param name="number"></param>
        /// <param name="type">1待检验2已发放</param>
        /// <param name="stockrole"></param>
        /// <returns></returns>
        public List<RMaterialExamineList> GetMaterialExamineList(string profile,string code,string materialTypeId,string number,int type, string stockrole)
        {
            // Suppliers are loaded once before the query and reused for every row.
            var suppliers = GetSuppliersList();
            List<RMaterialExamineList> list = new List<RMaterialExamineList>();

            using var dao = new RmMaterialAccessor(profile, Lang);
            // Type selects the list: 1 for awaiting inspection, 2 for issued, per the parameter
            // note.
            list = dao.GetMaterialExamineList(code, materialTypeId, number, type, stockrole);

            list.ForEach(a =>  {
                // SuppliersName arrives holding a supplier id and is replaced by the matching
                // name; an unknown id leaves it null.
                a.SuppliersName = suppliers.FindAll(s => s.Id == a.SuppliersName)?.FirstOrDefault()?.Name;
            });

            return list;
        }

        /// <summary>
        /// 修改子批号检验状态
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="subNumber"></param>
        /// <param name="batchId"></param>
        /// <param name="status"></param>
        /// <param name="batchEdit"></param>
        /// <returns></returns>
        public string UpdateMaterialSubBatch(string profile, string subNumber, string batchId, int status, string batchEdit)
        {
            try
            {
                using var accessor = new RmMaterialAccessor(profile, Lang);
                // The status update, the removal of old check rows and the insert of new ones
                // commit or fail together.
                return accessor.InTransaction(() =>
                {
                    // Any non-null result counts as failure and is replaced by a fixed message.
                    var result = accessor.UpdateMaterialSubBatch(subNumber, batchId, status);
                    if (result != null)
                    {
                        return "更新状态失败";
                    }

                    //删除子批检验信息
                    var result1 = accessor.DeleteMaterialIsValid(subNumber, batchId);
                    if (result1 != null)
                    {
                        return "删除子批号检验失败";
                    }
                    // One check object is reused: SubBatchId stays the batch id, while SubNumber,
                    // RuleName and RuleValue are overwritten before each insert.
                    var rule = new RMaterialSubBatchCheck();
                    rule.SubBatchId = batchId;
                    //添加编辑中需要检验的数据
                    var dt = Json.From("[" + batchEdit + "]").DataTable();
                    if (dt != null)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Each row must carry a "子批号" column, which gives the sub-batch number
                            // for that row's checks.
                            rule.SubNumber = dt.Rows[i]["子批号"].ToString();
                            // Columns from index 2 up to the one before the last are check items;
                            // with columns A,B,R1,R2,Z only R1 and R2 are inserted.
                            for (int j = 2; j < dt.Columns.Count - 1; j++)
                            {
                                rule.RuleName = dt.Columns[j].ColumnName;
                                rule.RuleValue = dt.Rows[i][j].ToString();
                                // Insert result is not checked, so each column value is sent as a
                                // separate insert.
                                accessor.InsertMaterialSubBatchCheck(rule);
                            }
                        }
                    }

                    return null;
                });

            }
            catch (Exception e)
            {
                // Exceptions, including bad JSON or a missing column, come back as the exception
                // message instead of being thrown.
                return e.Message;
            }
        }

        /// <summary>
        /// 修改子批状态
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string UpdateMaterialIsValid(string profile, string id, string status)
        {
            try
            {
                using var accessor = new RmMaterialAccessor(profile, Lang);
                // Status is passed as a string here, unlike SetStatus.
                var result = accessor.UpdateMaterialIsValid(id, status);
                if (result != null)
                {
                    // Any non-null accessor result is reported with a fixed message, dropping the
                    // accessor's own text.
                    return "更新状态失败";
                }
                return null;
            }
            catch (Exception e)
            {
                // Errors, including failure to open the accessor, are returned as text.
                return e.Message;
            }
        }

        /// <summary>
        /// 修改质检不合格批次状态
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string UpdateStatus(string profile, string id)
        {
            using var accessor = new RmMaterialAccessor(profile, Lang);
            // Only the id is passed; which status is set is decided by the accessor.
            var result = accessor.UpdateStatus(id);
            if (result != null)
            {
                return "更新状态失败";
            }
            return null;
        }

        /// <summary>
        /// Sub-batches for a batch number, as returned by the accessor.
        /// </summary>
        public List<RMaterialSubBatch> GetMaterialSubBatchIsOrNo(string profile, string number)
        {
            using var accessor = new RmMaterialAccessor(profile, Lang);

            return accessor.GetMaterialSubBatchIsOrNo(number);
        }

        /// <summary>
        /// Sub-batches filtered by the sub and no values.
        /// </summary>
        public List<RMaterialSubBatch> GetMaterialSubBatchPage(string profile, string sub, string no)
        {
            using var accessor = new RmMaterialAccessor(profile, Lang);

            return accessor.GetMaterialSubBatchPage(sub, no);
        }
        #endregion

        /// <summary>
        /// Returns the check rules for the given number, material type and ids as untyped objects.
        /// </summary>
        public List<object> GetMaterialSubBatch(string profile, string number, string materialTypeId, string ids)
        {
            using var accessor = new RmMaterialAccessor(profile, Lang);

            return accessor.GetCheckRules(number, materialTypeId, ids);
        }

        public List<BatchListModel> SearchBatchList(string profile, string seach, string status)
        {
            List<BatchListModel> list = new List<BatchListModel>();
            // Suppliers are loaded before the accessor opens and matched after it closes.
            var result = GetSuppliersList();
            using (var dao = new RmMaterialAccessor(profile, Lang))
            {
                 list = dao.SearchBatchList(seach, status);
            }

            foreach(var item in list)
            {
                // Name stays null when the supplier id has no match.
                item.SupplierName = result.FirstOrDefault(a => a.Id == item.SupplierId)?.Name;
            }

            return list;
        }

        public ROtherStockin StockInCreateBillNo(string profile, string billstr)
        {
            using var dao = new RmMaterialAccessor(profile, Lang);

            // Builds the other stock-in bill from the bill string.
            return dao.StockInCreateBillNo(billstr);
        }

        public ROtherStockinReturn StockInReturnCreateBillNo(string profile, string billstr)
        {
            using var dao = new RmMaterialAccessor(profile, Lang);

            // Same as StockInCreateBillNo, for the return bill.
            return dao.StockInReturnCreateBillNo(billstr);
        }

        public ROtherStockOut StockOutCreateBillNo(string profile, string billstr)
        {
            using var dao = new RmMaterialAccessor(profile, Lang);

            // Same, for the other stock-out bill.
            return dao.StockOutCreateBillNo(billstr);
        }

        public RMaterial[] ListGlassMaterial(string profile)
        {
            using var dao = new RmMaterialAccessor(profile, Lang);
            // Glass materials as an array.
            return dao.ListGlassMaterial();
        }
        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<ROtherStockinList> GetROtherStockInList(string profile, string billtype)
        {
            using (var dao = new RmMaterialAccessor(profile, Lang))
            {
                // Supplier names are filled in while the accessor is still open, unlike
                // SearchBatchList.
                List<ROtherStockinList> othreList = dao.GetROtherStockInList(billtype);
                List<RmSuppliers> result = GetSuppliersList();
                foreach (var item in othreList)
                {
                    item.supplier_name = result.FirstOrDefault(a => a.Id == item.supplier_key)?.Name;
                }

                return othreList;
            }
        }
        /// <summary>
        /// 获取主表
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public ROtherStockin GetROtherStockIn(string profile,string key)
        {
            using (var dao = new RmMaterialAccessor(profile, Lang))
            {
                // Loads the header row by key.
                return dao.GetROtherStockIn(key);
            }
        }

        /// <summary>
        /// 验证原料其它采购入库单号重复
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool CheckROherStockIn(string profile,string key)
        {
            using (var dao = new RmMaterialAccessor(profile, Lang))
            {
                // A bill key counts as already used when at least one entry row exists for it.
                var checkEntryList = dao.GetROtherStockInEntryList(key);
                return checkEntryList.Count>0;
            }
        }

        public List<ROtherStockInEntry> GetROtherStockInEntryList(string profile,string key)
        {
            using (var dao = new RmMaterialAccessor(profile, Lang))
            {
                // Entries for the header key, with supplier names filled in from supplier_key.
                List<ROtherStockInEntry> otherEntryList = dao.GetROtherStockInEntryList(key);
                List<RmSuppliers> result = GetSuppliersList();
                foreach (var item in otherEntryList)
                {
                    item.supplier = result.FirstOrDefault(a => a.Id == item.supplier_key)?.Name;
                }

                return otherEntryList;
            }
        }

        /// <summary>
        /// 保存其它入库物料采购入库单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="info"></param>
        /// <param name="entries"></param>
        /// <param name="docfm"></param>
        /// <param name="billinfokey"></param>
        /// <returns></returns>
        public string InsertOtherStockIn(string profile, ROtherStockin info, ROtherStockInEntry[] entries, bool docfm, out string billinfokey)
        {
            // Out value starts empty so every early return leaves it set.
            billinfokey = "";

            var now = DateTime.Now;

            // Bill date text is parsed with Convert.ToDateTime, so an unparsable value throws
            // here.
            var bill_date = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false);

            // An empty entry array is rejected before any accessor is opened.
            if (entries.IsEmpty()) { return "没有行。"; }

            var dict = entries.GroupList(x => x.stock_key);

            using var batchDao = new RmMaterialBatchAccessor(profile, Lang);
            using var er = new One.MesGroup.Account.Service();
            using var pc = new One.MesGroup.Poly.Service();

            int c = 0;
            var stockList = new RmStockAccessor(profile, this.Lang).GetStockList(1, 99999, "false", ref c);

            var supplierList = new RmSupplierService().GetPage(profile);

            var user = er.GetUser(info.operator_code, false);

            for (int i = 0; i < entries.Length; i++)
            {
                var entry = entries[i];

                // Rows are reported 1-based, so the third entry without a warehouse gives "第 3
                // 行…"; the first failing check ends the method.
                if (entry.stock_key.IsEmpty()) { return $"第 {i + 1} 行，没有指定有效的仓库。"; }

                if (entry.stock_loc_key.IsEmpty()) { return $"第 {i + 1} 行，没有指定有效的库位。"; }

                if (entry.supplier_key.IsEmpty()) { return $"第 {i + 1} 行，没有指定有效的供应商。"; }
            }

            using var accessor = new RmMaterialAccessor(profile, this.Lang);
            var supplierList1 = GetSuppliersList();
            var supplierDic = supplierList1.ToDictionary(x=>x.Id);
            // Business type is looked up as an option row by key.
            var option = accessor.Get<ROptions>(info.business_type,1);
            // The "valbenex" profile may go on without a matching business type. Every other
            // profile throws.
            if (profile != "valbenex" && option.IsNull())
            {
                throw new Exception("未获取到指定的业务类型");
            }
            // Department code comes from the receive_dept option when one is set, otherwise from
            // the operator's department.
            var cdptid = "";
            if (info.receive_dept != "")
            {
                cdptid = accessor.Get<ROptions>(info.receive_dept, 1)?.Code;
            }

            if (string.IsNullOrEmpty(cdptid))
            {
                // Falls back when receive_dept is empty or its option has no code.
                cdptid = pc.Business.GetDepartmentById(user.department)?.departmentcode;
            }

            string ncclog = string.Empty;
            var result = accessor.InTransaction(() =>
            {
                return null;
            });

            #region NCC保存入库信息回写及相关日志

            // Write-back text runs outside the transaction and its failure is only logged.
            if (!ncclog.IsEmpty())
            {
                try
                {
                    accessor.Execute(ncclog);
                }
                catch (Exception ex)
                {
                    Logger.Write("NCC保存回写失败", ex.Message);
                }
            }

            #endregion

            // A transaction message is raised as an exception rather than returned.
            if (!result.IsEmpty()) { throw new Exception(result); }

            // The key is handed out only after a successful transaction.
            billinfokey = info.Key;

            return result;
        }



        /// <summary>
        /// 委外出库单发料退回
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key">委外发料单</param>
        /// <param name="type">1退回2删除</param>
        /// <returns></returns>
        public string SendBackOrDeleteRmReturnBill(string profile, string key, int type,User owner) {
            // Return bill and its log rows are all read and written through this one accessor.
            RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang);

            var info = accessor.Get<RmReturnBill>(key, 1);
            if (info == null)
            {
                return "该出库记录不存在或已删除";
            }
            // Only bills in status 1 may be sent back or deleted.
            if (info.status != 1)
            {
                return "该出库单不是确认出库，不可操作";
            }
            //操作记录日志对象
            RmReturnBillLog dealLog = new RmReturnBillLog
            {
                bill_no = info.bill_no,
                bill_type = info.bill_type,
                bill_date = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false),
                return_key = info.return_key,
                return_no = info.return_no,
                return_material_code = info.return_material_code,
                business_type = info.business_type,
                return_qty = info.return_qty,
                return_supplier = info.return_supplier,
                department_code = info.department_code,
                pick_user = info.pick_user,
                pick_user_nick = info.pick_user_nick,
                stock_id = info.stock_id,
                stock_name = info.stock_name,
                operator_code = info.operator_code,
                operator_name = info.operator_name,
                status = 0,
                remark = info.remark,
                action = ""
            };


            // Type 1 sends the bill back; any other value takes the delete path.
            if (type == 1)
            {

                return accessor.InTransaction(() =>
                {



                    //修改单据状态
                    info.status = 0;
                    // Bill goes back to status 0 and the update result is checked before the log
                    // is touched.
                    var result = accessor.Update(info);
                    if (result.NotEmpty())
                    {
                        return "修改单据状态失败";
                    }

                    // Finds the "confirm" log row for this return key and bill number; only the
                    // first match is removed.
                    var material = accessor.GetBillReturnLogFromBillNo(info.return_key, info.bill_no, "confirm").FirstOrDefault();
                    if (material == null)
                    {
                        return "该出库单确认出库信息查询失败。";
                    }
                    var res_1 = accessor.Delete<RmReturnBillLog>(material.Key);
                    if (!res_1.IsEmpty())
                    {
                        return "该出库单确认出库信息操作失败。";
                    }
                    dealLog.status = 0;
                    dealLog.action = "update";
                    // Records the send-back with action "update" and status 0.
                    accessor.Insert(dealLog, false);
                    return null;

                });
            } else {
                return accessor.InTransaction(() => 
                {
                    //修改单据状态
                    info.status = 2;

                    // Bill is marked status 2 rather than removed.
                    var result = accessor.Update(info);
                    if (!result.IsEmpty())
                    {
                        return "修改单据状态失败。";
                    }
                    dealLog.status = 2;
                    dealLog.action = "delete";
                    dealLog.delete_nccno = "";
                    var res_1 = accessor.Insert(dealLog,false);
                    if (!res_1.IsEmpty())
                    {
                        return "单据记录变更失败。";
                    }

                    // Entries are loaded by bill key so each line's quantity can be put back into
                    // stock.
                    var entries = GetRmReturnBillEntryList(profile,key);



                    foreach (var entry in entries)
                    {
                        // Only the first batch row returned for the line's batch number is used;
                        // no rows aborts the whole transaction.
                        var list = accessor.GetStockInBatch(entry.batch_no).ToList();
                        if(list.Count()==0)
                        {
                            return "找不到批次信息";
                        }
                        // Stock is raised by the returned quantity, so StockNum 100 with
                        // return_qty 20 becomes 120.
                        var result1 = accessor.SetStockBatch(entry.batch_no, list[0].StockNum + entry.return_qty);
                        if (!result1.Success)
                        {
                            return result1.Message;
                        }

                    }

                    return null;
                });




            }

        }

        public string UpdateOtherStockIn(string profile, ROtherStockin info, ROtherStockInEntry[] list)
        {
            using var accessor = new RmMaterialAccessor(profile, this.Lang);

            return accessor.InTransaction(() =>
            {
                // Header update runs first; its message ends the transaction before any log or
                // entry is written.
                var res = accessor.UpdateOtherStockIn(info);
                if (!res.IsEmpty()) { return res; }

                //添加单据主表日志
                var log = new ROtherStockInLog
                {
                    bill_no = info.bill_no,
                    bill_type = info.bill_type,
                    bill_date = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false),
                    receive_org = info.receive_org,
                    purchase_org = info.purchase_org,
                    business_type = info.business_type,
                    receive_dept = info.receive_dept,
                    purchase_dept = info.purchase_dept,
                    purchase_order = info.purchase_order,
                    operator_code = info.operator_code,
                    operator_name = info.operator_name,
                    status = info.status,
                    supplier_key = info.supplier_key,
                    supplier_name = info.supplier_name,
                    action = "update",

                };
                // Header log uses action "update" and copies the header fields.
                var res1 = accessor.Insert(log, false);
                if (!res1.IsEmpty())
                {
                    return res1;
                }

                foreach (var item in list)
                {
                    // Entries that already exist by key are skipped, so only new lines are
                    // inserted.
                    var result = accessor.CheckOtherStockInBykey(item.Key);
                    if (!result.IsNull())
                    {
                        continue;
                    }

                    // A batch number already used by another stock-in stops the whole update with
                    // that number in the message.
                    if (accessor.CheckOtherStockInBatch(item.batch_no) > 0)
                    {
                        return item.batch_no + ":物料批号重复";
                    }

                    // Links the new entry to the header before it is saved.
                    item.parent_key = info.Key;
                    //添加单据子表信息
                    var res_ = accessor.InsertOtherStockInEntry(item);
                    if (!res_.IsEmpty())
                    {
                        return res_;
                    }
                    // Material must exist by code; its type, units and conversion rate are copied
                    // onto the new batch.
                    var material = accessor.GetMaterialByCode(item.material_code);
                    if (material.IsNull())
                    {
                        return "物料不存在";
                    }
                    // Quantities for receivable 50 and stocked 30 give ReceiveNum 20,
                    // FormerReceiveNum 50 and StockNum 30.
                    var rm = new RMaterialBatch
                    {
                        Number = item.batch_no,
                        MaterialTypeId = material.MaterialTypeId,
                        MaterialCode = material.Code,
                        ReceiveNum = item.receivable_qty - item.stockin_qty,
                        FormerReceiveNum = item.receivable_qty,
                        SupplierBatchNumber = item.supplier_Batch_no,//供应商批号
                        SupplierId = item.supplier_key,
                        AgentSupplierId = item.agentSupplier_key,
                        StockId = item.stock_key,
                        LocationId = item.stock_loc_key,
                        Status = 5,
                        ReceiveUserId = "",
                        ReceiveTime = DateTime.Now.Lucid(true, true, true, false),
                        ProductionTime = DateTime.Now.Lucid(true, true, true, false),
                        TimeType = item.quality_keep_unit,
                        ValidTime = item.quality_keep_number.ToString(),
                        CreateTime = DateTime.Now.Lucid(true, true, true, false),
                        WarehousingTime = DateTime.Now.Lucid(true, true, true, false),
                        NeedCheck = 0,
                        IsValid = 2,
                        DateStr = "",
                        WaterCode = -1,
                        StockNum = item.stockin_qty,
                        BusinessType = "",
                        Purchasing="",
                        Receipttype = info.business_type,
                        cunitid = material.cunitid, //单位id
                        castunitid = material.castunitid,//附加单位id
                        vchangerate = material.vchangerate,//换算率
                    };
                    // Batch insert result is checked, and a message stops the transaction.
                    var res_1 = accessor.InsertOtherBatch(rm);
                    if (!res_1.IsEmpty())
                    {
                        return res_1;
                    }

                    //添加单据子表记录
                    var entrylog = new ROtherStockInEntryLog
                    {
                        parent_key = item.parent_key,
                        operator_code = info.operator_code,
                        operator_name = info.operator_name,
                        material_code = item.material_code,
                        stock_key = item.stock_key,
                        stock_name = item.stock_name,
                        stock_loc_key = item.stock_loc_key,
                        stock_loc_name = item.stock_loc_name,
                        receivable_qty = item.receivable_qty,
                        stockin_qty = item.stockin_qty,
                        batch_no = item.batch_no,
                        supplier_key = info.supplier_key,
                        supplier = info.supplier_name,
                        quality_keep_number = item.quality_keep_number,
                        quality_keep_unit = item.quality_keep_unit,
                        remark = item.remark,
                        action = "insert",
                        Profile = profile
                    };
                    // Each inserted entry gets one log row with action "insert".
                    var res1_ = accessor.Insert(entrylog, false);
                    if (!res1_.IsEmpty())
                    {
                        return res1_;
                    }
                }

                // Null tells InTransaction that every entry succeeded.
                return null;


            });
        }
    }
}
