/*
 * Creates a stock-out slip with its entries, writes "insert" log rows for the header and for each
 * entry, checks and lowers each entry's batch stock, and can then post the slip to the ERP. The
 * steps run in order: the slip is inserted, then its header log, then each entry is checked and
 * written while its ERP detail row is added to entryDatas, then there is one ERP post keyed by a
 * "confirm" log row, and finally one SQL write-back of the ERP outcome. The ncclog string gathers
 * that write-back SQL and runs once at the end, or at once when the ERP reports failure. Failures
 * before the ERP post throw.
 */
using One.MesGroup;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    /// <summary>
    /// 原辅料明细（辅助）
    /// </summary>
    public partial class RmMaterialService : ServiceBase
    {


        #region Output

        /// <summary>
        /// <para>根据 ROtherStockOut 和 ROtherStockOutEntry 将 原材料出库 对接 NCC 材料出库</para>
        /// </summary>
        /// <param name="info"></param>
        /// <param name="list"></param>
        /// <param name="docfm"></param>
        /// <param name="nccCode"></param>
        /// <param name="userdata"></param>
        /// <param name="business_type_desc"></param>
        /// <param name="researchProject"></param>
        /// <param name="constructInProcess"></param>
        public string SaveOtherStockOut(ROtherStockOut info, ROtherStockOutEntry[] list, bool docfm = false, string nccCode = "1001", One.MesGroup.Account.User userdata = null, string business_type_desc = null, string researchProject = null, string constructInProcess = null)
        {
            // Creates a stock-out slip with its entries, reduces each batch's stock, and when the
            // ERP link is on and docfm is true, posts one material-out slip for all entries.
            // Returns null on success or the ERP message; other failures throw.
            var accessor = new RmMaterialAccessor();
            // Stays empty when no ERP post is made, so the final execute block is skipped in that
            // case.
            string ncclog = "";

            // The operator's account gives pick_user's name and the workcode put into the ERP
            // header's operator, business and account-book fields.
            One.MesGroup.Account.User cbizid = new One.MesGroup.Account.Service().GetUser(info.operator_code); //生产操作人
            // With no caller-supplied user, billmaker and cbizid_code_v in the ERP header carry
            // the same workcode as the operator fields.
            if (userdata == null) userdata = cbizid;
            // 批次集合
            List<RMaterialBatch> batchList = new List<RMaterialBatch>();
            // 仓库id
            int whouseidout = int.Parse(info.area);
            // info.area holds the warehouse id as text, and int.Parse throws when it is not
            // numeric; the warehouse record's Code becomes cwarehouseid_code in the ERP header.
            RStockRes stockList = new RmMaterialAccessor().Get<RStockRes>(whouseidout);

            // 生成其他出库单
            string errOut = accessor.InsertOtherStockOut(info);
            // The slip must be inserted first, because its generated key becomes parent_key on
            // every entry.
            if (!errOut.IsEmpty()) { throw new Exception(errOut); }
            string parentKey = info.Key;

            // 生成其他出库单日志
            ROtherStockOutLog insertLog = new ROtherStockOutLog
            {
                bill_no = info.bill_no,
                bill_type = info.bill_type,
                bill_date = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
                area = info.area,
                line_area = info.line_area,
                business_type = info.business_type,
                work_order = info.work_order,
                department_code = info.department_code,
                pick_user = cbizid.Name,
                operator_code = info.operator_code,
                operator_name = info.operator_name,
                status = info.status,
                remark = info.remark,
                action = "insert",
                department_code_two = info.department_code_two,
            };
            // The "insert" log row records creation; a separate "confirm" row is written later
            // only when the slip is posted to the ERP.
            string errinr = accessor.Insert(insertLog, false);
            // A throw here happens after the slip itself is stored; nothing in this method removes
            // it.
            if (!errinr.IsEmpty()) { throw new Exception(errinr); }

            // Holds anonymous detail objects in one of two shapes; nccCode is fixed for the call,
            // so all items share the same shape.
            List<object> entryDatas = new List<object>();
            // Loaded once and searched for each entry to turn the batch's AgentSupplierId into a
            // supplier code; an unmatched id gives an empty code.
            List<RmSuppliers> suppliers = new RmSupplierService().GetPage(profile);
            foreach (var item in list)
            {
                // The material record supplies the unit fields for the "4I-Cxx-01" detail layout
                // only; the "4D" layout reads them from the batch.
                var materialData = new RmMaterialAccessor().GetMaterialByCode(item.material_code);
                if (materialData.IsNull())
                {
                    throw new Exception("物料不存在");
                }
                // Only the first matching batch is used, both for the stock check and for the ERP
                // details.
                RMaterialBatch[] batch = accessor.GetStockInBatch(item.batch_no);
                // An unknown batch aborts the call, but entries handled in earlier iterations are
                // already saved and their stock already lowered.
                if (batch.Count() == 0)
                {
                    throw new Exception("批次不存在");
                }

                // Example: stock 10 and stockout_qty 4 set the batch to 6; stockout_qty 12 reaches
                // the insufficient-stock throw.
                double StockNum = batch.First().StockNum;
                batchList.Add(batch.First());

                // 退回数量校验
                if (info.bill_type == 2)
                {
                    // For returns (bill_type 2) the quantities are negative, and this loads the
                    // earlier returns made against the same issue entry.
                    List<ROtherStockOutEntry> returnList = accessor.GetROtherStockOutEntryListReturn(item.in_entry_key);
                    // Reads the original issue entry; the result is used without a null check.
                    ROtherStockOutEntry inEntry = accessor.Get<ROtherStockOutEntry>(item.in_entry_key, 1L);
                    // With no earlier returns the sum is 0, so only the original issue and this
                    // return are compared.
                    double returnedQty = returnList.Count > 0 ? returnList.Sum(x => x.stockout_qty) : 0d;
                    // Example: issued 10, earlier returns -3, this return -8 gives 10 - 8 - 3 = -1
                    // and throws; a return of -7 gives 0 and passes.
                    if (inEntry.stockout_qty + item.stockout_qty + returnedQty < 0d)
                    {
                        throw new Exception("退回数量不能超过发料数量");
                    }
                }

                // Quantity equal to stock is allowed and leaves the batch at zero. A negative
                // return quantity always passes and raises stock by that amount.
                if (item.stockout_qty <= StockNum)
                {
                    //拿去材料出库的明细数据
                    item.parent_key = parentKey;
                    // parent_key is set just above, so the entry row links to the slip inserted
                    // earlier.
                    string error = accessor.InsertOtherStockOutEntry(item);
                    if (!error.IsEmpty()) { throw new Exception(error); }

                    // 生成其他材料出库的日志
                    ROtherStockOutEntryLog entryLog = new ROtherStockOutEntryLog
                    {
                        parent_key = item.parent_key,
                        operator_code = info.operator_code,
                        operator_name = info.operator_name,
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
                        action = "insert"
                    };
                    // The entry log copies the operator from the slip header rather than from the
                    // entry.
                    string ErrInfo = accessor.Insert(entryLog, false);
                    if (!ErrInfo.IsEmpty()) { throw new Exception(ErrInfo); }

                    // 修改批次的数量
                    var executeBatchModify = accessor.SetStockBatch(item.batch_no, StockNum - item.stockout_qty);
                    // The batch is set to the absolute value StockNum - stockout_qty computed from
                    // the stock read in this iteration, not decremented in the database.
                    if (!executeBatchModify.Success)
                    {
                        throw new Exception(executeBatchModify.Message);
                    }
                }
                else
                {
                    // Throwing here leaves earlier entries, their logs and their stock changes in
                    // place.
                    throw new Exception("批次【" + item.batch_no + "】库存不足");
                }

                // 生成 NCC 出库单明细
                if (MeltezaNccClient.Required & docfm == true)
                {
                    // The batch was added above, so this lookup is expected to find it when the
                    // list holds the same batch number.
                    RMaterialBatch batchInfo = batchList.Find(x => x.Number == item.batch_no);

                    // Ledger code "4I-Cxx-01" uses the general-out detail layout. "4D-Cxx-01" and
                    // "4D-Cxx-02" use the material-out layout. Any other code adds no details and
                    // posts nothing.
                    if (nccCode == "4I-Cxx-01")
                    {
                        // In this layout the ERP key vchangerate receives the material's cunitid,
                        // hsl receives its vchangerate as a string, and the supplier code goes
                        // into vdef23.
                        var entryData = new
                        {
                            nastnum = item.stockout_qty,
                            cmaterialoid_code = item.material_code,
                            cprojectid_code = "",
                            vchangerate = materialData.cunitid,
                            castunitid = materialData.castunitid,
                            hsl = materialData.vchangerate.ToString(),
                            noutnum = item.stockout_qty,
                            dbizdate = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
                            vfree1 = "",
                            vfree2 = "",
                            vdef1 = business_type_desc,
                            vdef16 = researchProject,
                            vdef23 = suppliers.Find(x => x.Id == batchInfo.AgentSupplierId)?.Code ?? "",
                        };
                        // Details are only collected here; nothing is sent until every entry has
                        // passed its checks.
                        entryDatas.Add(entryData);
                    }
                    // The three codes are distinct, so at most one detail shape is added per
                    // entry.
                    if (nccCode == "4D-Cxx-01" || nccCode == "4D-Cxx-02")
                    {
                        // This layout takes material and unit fields from the batch, writes the
                        // quantity into noutnum, nastnum and nnum, and puts the supplier code in
                        // vdef1.
                        var librarEntryDatas = new
                        {
                            vrowcode = "",
                            cmaterialoid_code = batchInfo.MaterialCode,
                            vchangerate = batchInfo.cunitid,
                            castunitid = batchInfo.castunitid,
                            hsl = batchInfo.vchangerate,
                            noutnum = item.stockout_qty,
                            nastnum = item.stockout_qty,
                            nnum = item.stockout_qty,
                            vdef1 = suppliers.Find(x => x.Id == batchInfo.AgentSupplierId)?.Code ?? "",
                            vdef5 = "",
                            vdef8 = "",
                            vdef13 = business_type_desc,
                            cprojectid = researchProject ?? "",
                            vdef15 = constructInProcess ?? "",
                            ccostcenterid = ""
                        };
                        // Passing empty strings when research project or construction values are
                        // null keeps these keys present in the JSON.
                        entryDatas.Add(librarEntryDatas);
                    }
                }
            }

            #region NCC
            // Reaching here means every entry was saved and every batch reduced; an ERP failure
            // below returns a message but does not undo them.
            if (MeltezaNccClient.Required & docfm == true)
            {
                // 生成子单据日志记录
                // 子单据日志
                ROtherStockOutLog log1 = new ROtherStockOutLog
                {
                    bill_no = info.bill_no,
                    bill_type = info.bill_type,
                    bill_date = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
                    area = info.area,
                    line_area = info.line_area,
                    business_type = info.business_type,
                    work_order = info.work_order,
                    department_code = info.department_code,
                    pick_user = cbizid.Name,
                    operator_code = info.operator_code,
                    operator_name = info.operator_name,
                    status = info.status,
                    remark = info.remark,
                    action = "confirm",
                    department_code_two = info.department_code_two,
                };
                // This "confirm" log row's key identifies the ERP result in the saved binding and
                // the status SQL.
                string errinr1 = accessor.Insert(log1, false);
                // A throw here comes after all entries and stock changes are saved and before any
                // ERP call.
                if (!errinr1.IsEmpty()) { throw new Exception(errinr1); }

                string HTTPResult = string.Empty;
                var facList = GetFactoriesList();
                // The factory is matched on the current profile, and its oa_companycode becomes
                // pk_org in the header.
                string NCCCode = Enumerable.FirstOrDefault(facList, a => a.Profile == profile)?.oa_companycode;
                if (NCCCode.IsNull())
                {
                    throw new Exception("未获取到厂区编码");
                }
                // The general-out endpoint is used only for this code; HTTPResult keeps its empty
                // value unless one of the two branches posts.
                if (nccCode == "4I-Cxx-01")
                {
                    object[] param = new object[]
                    {
                    new
                    {
                        // The department is department_code_two when it has a value, otherwise
                        // department_code; the same rule fills both department keys.
                        hid = new
                        {
                            cwarehouseid_code = stockList.Code,// OA出库仓库编码
                            pk_org = NCCCode, // 物料采购-》组织 必填
                            fbillflag = "001",
                            dbilldate = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
                            billmaker = userdata.workcode,
                            vnote = "2",
                            dmakedate = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
                            cbizid_code= cbizid.workcode,//OA制单人对应NCC员工编码
                            coperatorid_code = cbizid.workcode,//制单人对应NCC员工编码
                            cbizid_code_v = userdata.workcode,
                            dbizdate = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
                            vtrantype = nccCode,
                            cdptid_code = info.department_code_two.IsNull()||info.department_code_two.IsEmpty()?info.department_code: info.department_code_two ,//部门
                            cdptvid_code = info.department_code_two.IsNull() || info.department_code_two.IsEmpty() ? info.department_code : info.department_code_two,//部门
                            caccountbookid_code = cbizid.workcode,
                            pk_busitype = "",
                        },
                        vos = entryDatas.ToArray()
                    }
                    };
                    // One post carries every entry's details as the vos array.
                    HTTPResult = new MeltezaNccClient().PostJson("/nccloud/api/ic/generaloutext/savesign", param);
                }


                // Both "4D" codes share the material-out endpoint; the code itself is sent as
                // ctrantypeid_code.
                if (nccCode == "4D-Cxx-01" || nccCode == "4D-Cxx-02")
                {
                    object[] param1 = new object[]
                    {
                    new
                    {
                        // All date fields, including modifieddate, are the slip's bill date in the
                        // same formatted form.
                        hid = new
                        {
                            fbillflag = "001",
                            pk_org = NCCCode, // 物料采购-》组织 必填
                            cwarehouseid_code = stockList.Code,// 出库仓库编码，领用出库使用OA库房转中间库编码
                            vmemo = "",
                            ctrantypeid_code = nccCode,
                            dbilldate = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
                            billmaker = userdata.workcode,
                            cbizid_code = cbizid.workcode,
                            cdptvid_code = info.department_code_two.IsNull() || info.department_code_two.IsEmpty() ? info.department_code : info.department_code_two,//部门
                            cdptid_code = info.department_code_two.IsNull() || info.department_code_two.IsEmpty() ? info.department_code : info.department_code_two,//部门
                            vnote = "2",
                            coperatorid_code = cbizid.workcode,
                            caccountbookid_code = cbizid.workcode,
                            cbizid_code_v = userdata.workcode,
                            dbizdate = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
                            dvdate = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
                            modifier = "",
                            modifieddate = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
                        },
                        vos = entryDatas.ToArray()
                    }
                    };
                    HTTPResult = new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/savesign", param1);
                }
                // 保存 NCC 接口入参出参
                MeltezaNccClient.SaveBinding<ROtherStockOutLog>(log1?.Key, HTTPResult, $"Profile = {profile}");

                // Parsing follows SaveBinding, so the raw response is already stored when it is
                // read here.
                var nccResult = Apewer.Json.From(HTTPResult);
                if (!nccResult)
                {
                    throw new Exception("调用 NCC 失败：HTTP 响应为空。");
                }
                // Only a success value equal to "false" is treated as failure; any other value
                // takes the success branch.
                if (nccResult["success"] == "false")
                {
                    string nccMissage = nccResult["message"].ToString();
                    // Doubling single quotes keeps the message inside the SQL literal; NccResult=3
                    // marks the failed post on the confirm log row.
                    ncclog += "update rm_other_stockout_log set NccErrMsg = '" + nccMissage.Replace("'", "''") + "',NccResult=3 where _key ='" + log1?.Key + "'; ";
                    // This runs at once because the method returns next; a write-back error is
                    // only logged, and the ERP message is still returned.
                    try { accessor.Execute(ncclog); } catch (Exception ex) { Apewer.Logger.Write("NCC保存回写失败", ex.Message); }
                    return nccMissage;
                }
                else
                {
                    // Defaults are empty so the write-back SQL always has values, even when
                    // parsing fails.
                    string NccReturnNo = "";
                    string NccReturnHid = "";
                    string NccReturnErr = "";
                    try
                    {
                        string jsonoo = string.Empty;
                        if (nccCode == "4I-Cxx-01")
                        {
                            // The dotted head key is renamed so the iccData type can bind it; the
                            // two slip types return different head names.
                            jsonoo = nccResult["data"].ToString().Replace("ic.GeneralOutHeadVO", "icMaterialOutHeadVO");
                        }
                        else if (nccCode == "4D-Cxx-01" || nccCode == "4D-Cxx-02")
                        {
                            jsonoo = nccResult["data"].ToString().Replace("ic.MaterialOutHeadVO", "icMaterialOutHeadVO");
                        }
                        // Parse errors leave the voucher fields empty and record the exception
                        // text, so the post is still logged as successful.
                        iccData[] iccd = Apewer.Json.DeserializeArray<iccData>(jsonoo, false);
                        // With an empty data array the chain yields null, so both voucher fields
                        // stay empty while NccResult is still written as 2.
                        NccReturnNo = iccd.First(null)?.icMaterialOutHeadVO?.vbillcode ?? "";
                        NccReturnHid = iccd.First(null)?.icMaterialOutHeadVO?.cgeneralhid ?? "";
                    }
                    catch (Exception e)
                    {
                        NccReturnErr = e.Message;
                    }

                    // 保存单据推送返回VbillCode组合SQL
                    ncclog += $"update rm_other_stockout_log set  _updated = {DateTime.Now.Stamp()},  NccReturnNO = '" + NccReturnNo.Replace("'", "''") + "',NccCgeneralhid = '" + NccReturnHid.Replace("'", "''") + "',NccResult=2, NccErrMsg = '" + NccReturnErr.Replace("'", "''") + "' where _key ='" + log1?.Key + "'; ";
                }
            }
            #endregion
            // On the success path this runs the single update that stores NccResult=2, the voucher
            // number, the header id and any parse error text.
            if (!ncclog.IsEmpty())
            {
                try { accessor.Execute(ncclog); } catch (Exception ex) { Apewer.Logger.Write("NCC保存回写失败", ex.Message); }
            }
            // A null result means the slip, its entries and the stock changes were saved, and any
            // ERP post succeeded.
            return null;
        }

        #endregion
    }
}
