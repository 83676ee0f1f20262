/*
 * Approves an outsourced stock-out return by checking the header, its entries and their batches,
 * then writing everything inside one accessor transaction. Inside the transaction it sets the
 * header status to "1" and inserts the batches. When NCC is required it posts the document there,
 * then inserts a log row and updates the entries. The return value is null on success or a message
 * text, and info holds the header once it has been loaded. SQL recording the NCC outcome is
 * collected in a string and run only after the transaction ends, with quotes escaped by SqlText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using Apewer.Source.Database;
using One.MesGroup;
using One.MesGroup.Account;

namespace One.Wms.Rm
{
    //  通用化原材料服务   2022.12
    public partial class RmMaterialService : ServiceBase
    {
        /// <summary>
        /// 退库审核通过
        /// </summary>
        /// <param name="key"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        [Source("委外领料审核", Logging = LoggingStrategy.Request)]
        public string AuditPass(string key, out RWyStockOut info)
        {
            // Cleared first so every early return before the header lookup leaves the out
            // parameter null.
            info = null;
            // Read once here because the transaction lambda later uses it to pick the factory and
            // to tag the NCC binding.
            var profile = Profile;

            var accessor = GetAccessor<RmMaterialAccessor>();

            //  检查 Key
            if (key == null) return "Key 不能为 Null。";

            //  获取领料信息
            info = accessor.Get<RWyStockOut>(key);
            if (info == null) return "未找到指定退库信息。";

            //要退库的子表数据
            var enterydata = accessor.ListAuthorizedState<RWyStockOutEntryAuthorizedState>(x => x.in_header_key == key).ToList();
            // An empty entry list returns before anything is written.
            if (enterydata.Count <= 0) return "没有要退料的物料明细。";

            List<RMaterialBatch> batchList = new List<RMaterialBatch>();
            // Any failed check returns a message before the transaction starts, so nothing is
            // written. The stock check is strict, so an entry of 10 against Counts 8 fails while
            // 10 against 10 passes. Each entry is compared with its batch's Counts on its own.
            foreach (var item in enterydata)
            {
                var batch = accessor.ReadMaterialBatch(item.batch_no, info.store_code);
                if (batch.Status != MaterialBatchStatus.Effective)
                    return $"{item.material_code}的批次已失效！";
                if (batch.MaterialCode != item.material_code)
                    return $"批次{item.batch_no}的物料代码有误！";
                if (item.stockout_qty > batch.Counts)
                    return $"批次{item.batch_no}的物料库存不足！不能正向操作负库存！";
                // Batches are kept in entry order and are used both for InsertOtherBatch and for
                // the NCC body rows.
                batchList.Add(batch);
            }

            //  获取仓库
            var stockList = accessor.Read<RStockRes>(info.store_code);
            // Its Code is later sent as coperatoridnew in the NCC head.
            if (stockList == null) return "仓库不存在。";

            //  获取供应商
            var supplierList = accessor.Read<RmSuppliers>();

            //对接ncc的log
            string ncclog = null;

            // Built before the transaction with NCC fields empty and NccResult 0; they are filled
            // only when NCC reports success. material_code comes from the first entry alone.
            var log = new RWyStockOutLog()
            {
                ID = Guid.NewGuid().ToString(),
                sapMatDocItem = 1,
                sapIsReverse = false,
                Reversed = false,
                SapThisIsReverse = false,
                FillPanel = Strings.Format(DateTime.Now, StringFormat.UniversalDateTimeString),
                FinalWord = false,
                REWORK_FLAG = "0",
                material_code = enterydata.FirstOrDefault()?.material_code,
                sapReversOrder = info.order_no,
                store_code = info.store_code,
                operator_code = info.pick_user,
                NccResult = 0,
                nccWYStorageOutCode = "",
                NccCgeneralhid = "",
                NccCorrespondingOrder = info.return_code,
                NccErrMsg = "",
                counts = IsSpecialStore(info.store_code)?"要跳出":"-1",//消耗计数 -1表示无库存限制
            };

            log.WORK_ORDER_NO = info.work_code;

            // The status update, batches, log and entry updates share one transaction, so an ERP
            // rejection or a missing factory code rolls the status back too.
            var stockOut = info;
            // The lambda's return value, null or a message, becomes the method's result.
            var message = accessor.InTransaction(() =>
            {
                //  退库状态
                stockOut.status = "1";

                //  保存到数据库
                var result = accessor.Update(stockOut);
                // A non-empty update result counts as failure and is returned as the message.
                if (result.AnyContent()) return result;

                List<object> ncclist = new List<object>();

                //插入批次
                foreach (var item in batchList)
                {
                    // InsertOtherBatch signals failure with non-empty text; throwing here rolls
                    // back the status update above before the log and entry updates are reached.
                    var newbatchno = accessor.InsertOtherBatch(item);
                    if (newbatchno.AnyContent()) throw new Exception(newbatchno);
                }

                foreach (var item in enterydata)
                {
                    // Find returns the first batch with a matching number; if none matches,
                    // in_entry_key becomes null.
                    var oldbatch = batchList.Find(x => x.Number == item.batch_no)?.Key;
                    item.in_entry_key = oldbatch;

                    //NCC对接
                    if (MeltezaNccClient.Required)
                    {
                        var batch = batchList.Find(x => x.Number == item.batch_no);
                        // Falls back to an empty supplier code when no supplier id matches.
                        var supplier = supplierList.Find(x => x.Id == batch.AgentSupplierId)?.Code ?? "";
                        // The entry quantity fills all three quantity fields of the body row.
                        var ncclist1 = new
                        {
                            crowno = "",
                            cmaterialvid = batch.MaterialCode,
                            cunitid = batch.cunitid,
                            castunitid = batch.castunitid,
                            vchangerate = batch.vchangerate,
                            nshouldassistnum = item.stockout_qty,
                            nshouldnum = item.stockout_qty,
                            nassistnum = item.stockout_qty,
                            cvendorid = supplier,
                            vsaleorder = stockOut.sale_order,
                            vworkorder = stockOut.work_order,
                            cstateid = "0104",
                            vbatchcode = "",
                            clocationid = "",
                            vnotebody = ""
                        };

                        ncclist.Add(ncclist1);
                    }
                }

                //NCC对接委外材料出库
                if (MeltezaNccClient.Required)
                {
                    // sign1's workcode fills the operator and leader fields, and sign2's fills
                    // pk_srccustomer.
                    var sign1 = new Service().GetUser(stockOut.operator_code, false);
                    var sign2 = new Service().GetUser(stockOut.pick_user, false);
                    var factorylist = GetFactoriesList();
                    // Uses the first factory whose Profile equals the one captured at the start.
                    var factory = factorylist.FirstOrDefault(a => a.Profile == profile);
                    var cunit = factory?.oa_companycode;
                    if (cunit.IsNull()) return "未获取到厂区编码";
                    var response = "";
                    var bill_date = Convert.ToDateTime(stockOut.bill_date).Lucid(true, true, true, false);
                    // The request body is an array holding a single head and body object, and the
                    // body holds every collected entry row.
                    var ncc2 = new[] { new {
                        head = new {
                            pk_group = "001",
                            pk_org = cunit,
                            coperatoridnew = stockList.Code,
                            vnote = stockOut.remark ?? "",
                            vtrantypecode = "4D-Cxx-02",
                            dbilldate = bill_date,
                            cbizid = sign1.workcode,
                            pk_srccustomer = sign2.workcode,
                            pk_subcontractor = stockOut.department_code,
                            pk_subcontractororg = stockOut.department_code,
                            bustype = "2",
                            customer_operator = sign1.workcode,
                            pk_operator = sign1.workcode,
                            leader = sign1.workcode,
                            bill_maketime = bill_date,
                            bill_apply_date = bill_date,
                            bill_apply_time = "",
                            renturndate = bill_date
                        },
                        body = ncclist.ToArray()
                    } };

                    response = new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/savesign", ncc2);
                    // The raw reply is saved under the key before it is parsed, so it is stored
                    // whether the call succeeded or not.
                    MeltezaNccClient.SaveBinding<RWyStockOut>(key, response, $"Profile = {profile}");

                    var cd = Apewer.Json.From(response);
                    if (!cd)
                    {
                        //  接口调用失败。
                        return "调用 NCC 失败：HTTP 响应为空。";
                    }
                    // Failure is detected by comparing the success field with the text "false".
                    if (cd["success"] == "false")
                    {
                        var msg = cd.ToString();
                        // Cuts the message just before the errorStack field; a marker at index 0
                        // leaves the text whole.
                        var index = msg.IndexOf("\",\"errorStack\":\"");
                        if (index > 0) msg = msg.Substring(0, index);
                        Logger.Write("委外材料对接NCC", "/nccloud/api/ic/materialoutext/savesign", "委外材料退库对接NCC", Apewer.Json.From(ncc2, false, -1, false).ToString(), msg);
                        // ncclog only collects the statement text, built with SqlText quoting;
                        // it runs after the transaction.
                        ncclog += "update rm_wy_stockout set NccErrMsg = '" + SqlText(cd["message"].ToString()) + "',NccResult=3 where _key='" + SqlText(key) + "'; ";
                        return cd["message"].ToString();
                    }
                    // Reads the header VO from the first item of data; vbillcode and cgeneralhid
                    // come from it.
                    var success = Apewer.Json.From(Apewer.Json.From(cd["data"]).GetItems().FirstOrDefault()["ic.MaterialOutHeadVO"]);
                    var vbillcode = success["vbillcode"];
                    var cgeneralhid = success["cgeneralhid"];

                    ncclog += "update rm_wy_stockout set NccResult=2, nccWYStorageOutCode = '" + SqlText(vbillcode) + "', NccCgeneralhid = '" + SqlText(cgeneralhid) + "' where _key='" + SqlText(key) + "'; ";

                    // Copies the NCC bill code and id into the log so they match the
                    // rm_wy_stockout row update.
                    log.NccReturnNO = vbillcode;
                    log.NccCgeneralhid = cgeneralhid;
                    log.NccResult = 2;
                }

                // The log is inserted only after NCC succeeded or when NCC is not required.
                result = accessor.Insert(log);
                if (result.AnyContent()) throw new Exception(result);

                //修改明细受托方授权状态
                var update = accessor.Update(enterydata);
                // Saves the entries with in_entry_key set from the matched batches above.
                if (!update.Success) throw new Exception(update.Message);

                return null;
            });
            // The ERP result is written back outside the transaction, so a rolled-back audit still
            // keeps it.
            if (!ncclog.IsEmpty())
            {
                // A failed write-back is only logged; the message returned is not changed.
                try { accessor.Execute(ncclog); } catch (Exception ex) { Logger.Write("NCC保存回写失败", ex.Message); }
            }
            return message;
        }

        /// <summary>
        /// True only for an exact, case-sensitive match of this one store code.
        /// </summary>
        private bool IsSpecialStore(string warehouse)
        {
            var bl = false;
            if (warehouse == "4D-C-077") bl = true;
            return bl;
        }

        private static string SqlText(string text)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal, for example
            // it's becomes it''s; null passes through as null.
            return text == null ? null : text.Replace("'", "''");
        }
    }
}
