/*
 * Confirms an "other stock-in" bill: it marks the bill confirmed, writes a confirm log row and the
 * bill's batches, then, when NCC sync is required, posts one NCC bill per entry in the bill's
 * nccDict. The endpoint and header shape are picked by option.ncc_code. The NCC outcome is written
 * back onto the log row through SQL text that builds up in ncclog. The method returns null on
 * success and an error text on most failures, but it throws when the bill, the factory code or the
 * HTTP response is missing. Each step writes right away, so a later failure leaves the earlier
 * writes in place.
 */
using One.MesGroup;
using One.MesGroup.Account;
using One.Wms;
using System;
using System.Linq;

namespace One.Wms.Rm
{
    /// <summary>
    /// 原辅料明细（辅助）
    /// </summary>
    public partial class RmMaterialService : ServiceBase
    {
        /// <summary>
        /// 其他入库单确认
        /// </summary>
        /// <param name="key"></param>
        /// <param name="bill_date"></param>
        /// <returns></returns>
        public string ConfirmOtherStockIn(string key, string bill_date)
        {
            var accessor = new RmMaterialAccessor();
            ROtherStockin info = accessor.Get<ROtherStockin>(key);
            if (info == null) { throw new Exception("单据数据异常"); }
            // The user's workcode fills the operator, business-person and account-book fields of
            // every NCC header below.
            User user = new One.MesGroup.Account.Service().GetUser(info.operator_code, false);
            string ncclog = "";

            // 更改单据状态
            info.status = 1;
            // Update returns error text, so a non-empty result means failure; the status is only
            // set to 1 in memory until this call succeeds.
            if (accessor.Update(info).NotEmpty())
            {
                return "修改单据状态失败";
            }

            // The log snapshots the bill after confirmation, so status here is already 1.
            ROtherStockInLog log = new ROtherStockInLog
            {
                bill_no = info.bill_no,
                bill_type = info.bill_type,
                bill_date = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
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
                action = "confirm"
            };
            // A non-empty result from Insert is error text, and it is returned as the method's
            // result.
            string id = accessor.Insert(log, false);
            if (id.NotEmpty()) { return id; }

            // 存储批次
            Apewer.Source.Execute execute = accessor.Insert(info.batchList);
            // All batches are written in one call, and the method stops at its first failure.
            if (!execute.Success)
            {
                return execute.Message;
            }

            // 推送 NCC ——————————————————————————————————————————————————
            if (MeltezaNccClient.Required)
            {
                // 生成 NCC 入库单
                string NCCCode = Enumerable.FirstOrDefault(GetFactoriesList(), a => a.Profile == profile)?.oa_companycode;
                // The company code comes from the factory whose Profile matches this service's
                // profile; with no match the confirmation throws.
                if (NCCCode.IsNull())
                {
                    throw new Exception("未获取到厂区编码");
                }
                // Each nccDict entry maps a warehouse Id to its NCC detail rows; the Id is looked
                // up in stockList to get the warehouse Code.
                foreach (var kvp in info.nccDict)
                {
                    var kvpD = kvp.Value;
                    string StockingCode = info.stockList.Find(s => s.Id == kvp.Key).Code;
                    string HTTPResult = string.Empty;
                    // Codes "46" and "46-Cxx-08" post to the productinext savesign endpoint; every
                    // other code posts to generalinext operation/savesign, whose header also
                    // carries pk_busitype and billmaker.
                    switch (option.ncc_code)
                    {
                        case "46":
                        case "46-Cxx-08":
                            object[] param46 = new object[] {
                                new
                                {
                                    hid=new
                                    {
                                        pk_org = NCCCode,
                                        fbillflag = "001",
                                        dbilldate = bill_date,
                                        cwarehouseid = StockingCode,
                                        ctrantypeid = option.Code,
                                        cbizid_code = user.workcode,
                                        cdptid_code = cdptid,
                                        cdptvid_code = cdptid,
                                        vnote = "2",
                                        caccountbookid_code = user.workcode,
                                        ccustomerid_code = "",
                                        cbizid_code_v = user.workcode,
                                        coperatorid_code = user.workcode,
                                        dbizdate = bill_date,
                                        dvdate = bill_date,
                                    },
                                    vos = kvpD.ToArray(),
                                }
                            };
                            HTTPResult = new MeltezaNccClient().PostJson("/nccloud/api/ic/productinext/savesign", param46);
                            break;
                        default:
                            object[] param = new object[] {
                                new
                                {
                                    hid=new//表头
                                    {
                                        pk_org = NCCCode, // 物料采购-》组织 必填
                                        cwarehouseid = StockingCode,
                                        cbizid_code = user.workcode,
                                        coperatorid_code = user.workcode,
                                        cdptid_code = cdptid,//部门
                                        cdptvid_code = cdptid,//部门
                                        pk_busitype = "",
                                        fbillflag = "001",
                                        dbilldate = bill_date,
                                        vnote = "2",
                                        caccountbookid_code = user.workcode,
                                        ctrantypeid = option.Code,
                                        cbizid_code_v = user.workcode,
                                        billmaker = user.workcode,
                                        dbizdate = bill_date,
                                        dvdate = bill_date,
                                    },
                                    vos = kvpD.ToArray()
                                }
                            };
                            HTTPResult = new MeltezaNccClient().PostJson("/nccloud/api/ic/generalinext/operation/savesign", param);
                            break;
                    }

                    // 保存 NCC 接口入参出参
                    MeltezaNccClient.SaveBinding<ROtherStockInLog>(log?.Key, HTTPResult, $"Profile = {profile}");

                    var nccResult = Apewer.Json.From(HTTPResult);
                    // An empty or unparsable response aborts with an exception rather than a
                    // returned message.
                    if (!nccResult)
                    {
                        throw new Exception("调用 NCC 失败：HTTP 响应为空。");
                    }
                    if (nccResult["success"] == "false")
                    {
                        // Single quotes are doubled to keep the message inside the SQL string
                        // literal. ncclog may already hold success updates from earlier
                        // warehouses, and they run in this same batch.
                        ncclog += "update rm_other_stockin_log set NccErrMsg = '" + nccResult["message"].ToString().Replace("'", "''") + "',NccResult=3 where _key='" + log?.Key + "'; ";
                        try { accessor.Execute(ncclog); } catch (Exception ex) { Apewer.Logger.Write("NCC保存回写失败", ex.Message); }
                        // Any warehouses left in nccDict are not posted once one warehouse fails.
                        return nccResult["message"];
                    }
                    else
                    {
                        string NccReturnNo = "";
                        string NccReturnHid = "";
                        string NccReturnErr = "";
                        try
                        {
                            string jsonoo = string.Empty;
                            // The head-VO key is renamed to icMaterialOutHeadVO, presumably
                            // matching the property that iccData maps. For example, a 46
                            // response's ic.FinProdInHeadVO becomes icMaterialOutHeadVO.
                            switch (option.ncc_code)
                            {
                                case "46":
                                case "46-Cxx-08":
                                    jsonoo = nccResult["data"].Replace("ic.FinProdInHeadVO", "icMaterialOutHeadVO");
                                    break;
                                default:
                                    jsonoo = nccResult["data"].Replace("ic.GeneralInHeadVO", "icMaterialOutHeadVO");
                                    break;
                            }
                            iccData[] iccd = Apewer.Json.DeserializeArray<iccData>(jsonoo, false);
                            NccReturnNo = iccd.First(null)?.icMaterialOutHeadVO?.vbillcode ?? "";
                            NccReturnHid = iccd.First(null)?.icMaterialOutHeadVO?.cgeneralhid ?? "";
                        }
                        catch (Exception e)
                        {
                            // A parse failure does not stop the confirmation; its message is
                            // stored in NccErrMsg, and NccResult is still set to 2.
                            NccReturnErr = e.Message;
                        }

                        // 保存单据推送返回VbillCode组合SQL
                        ncclog += $"update rm_other_stockin_log set  _updated = {DateTime.Now.Stamp()},  NccReturnNO = '" + NccReturnNo.Replace("'", "''") + "',NccCgeneralhid = '" + NccReturnHid.Replace("'", "''") + "',NccResult=2, NccErrMsg = '" + NccReturnErr.Replace("'", "''") + "' where _key='" + log?.Key + "'; ";
                    }
                }
            }
            // Success write-backs run once after the loop; a failed write is only logged, so the
            // confirmation still returns success.
            if (!ncclog.IsEmpty())
            {
                try { accessor.Execute(ncclog); } catch (Exception ex) { Apewer.Logger.Write("NCC保存回写失败", ex.Message); }
            }
            return null;
        }
    }
}
