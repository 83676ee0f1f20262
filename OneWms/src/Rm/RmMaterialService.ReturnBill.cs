/*
 * Provides the material purchase-return bill workflow for a profile, plus read-only lookups of
 * audited other stock-out bills and write-off sales orders. The methods open an RmMaterialAccessor
 * for the profile and language. Header writes run inside accessor.InTransaction and record an
 * RmReturnBillLog row tagged insert, update, confirm or delete. Adding entries subtracts each
 * entry's return_qty from its batch stock through SetStockBatch, and deleting a bill or a single
 * entry adds the quantity back. Confirming moves status from 0 to 1 and, when
 * MeltezaNccClient.Required, posts the bill externally; the result is then written back with a
 * separate statement run after the transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Poly;
using Apewer;
using One.MesGroup.Business;
using Department = One.MesGroup.Business.Department;


namespace One.Wms.Rm
{
    /// <summary>
    /// 业务入口类
    /// </summary>
    public partial class RmMaterialService : ServiceBase
    {








        #region 其他出库单-已审核单据
        /// <summary>
        /// 获取其他出库单已审核的单据列表
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="billtype"></param>
        /// <returns></returns>
        public List<ROStockOutRes> GetROtherStockOutList(string profile, string billtype)
        {
            // All departments are loaded once before the loop, so each stock-out row is matched to
            // its department in memory rather than by one query per row.
            List<Department> dptlist = new List<Department>();
            using (var Business = new One.MesGroup.Business.Service())
            {
                dptlist = Business.Dao.Query<Department>().ToList();
            }
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                // The accessor supplies the raw rows for the bill type; everything below only
                // fills display fields (pick user nickname, department name, area name) on those
                // same objects.
                List<ROStockOutRes> ROStockOutResList = accessor.GetROtherStockOutList(billtype);
                // If any lookup throws, the empty catch ends enrichment and the list is still
                // returned: rows handled before the failure keep their filled names and the rest
                // keep the accessor's values.
                try
                {
                    using (var UserMesService = new One.MesGroup.Account.Service())
                    {
                        foreach (var item in ROStockOutResList)
                        {
                            // The nickname is copied only when the returned user object tests
                            // true, so unknown pick users keep whatever pick_user_nick the
                            // accessor returned.
                            var user = UserMesService.GetUser(item.pick_user, false);
                            if (user)
                            {
                                item.pick_user_nick = user.Name;
                            }
                            // When several departments share a code, the first one wins; no match
                            // yields an empty string rather than null. For example,
                            // department_code "D01" with no department row gives department_name
                            // "".
                            var dptinfo = dptlist.Where(x => x.departmentcode == item.department_code);
                            if (dptinfo.Count() > 0)
                            {
                                item.department_name = dptinfo.FirstOrDefault().departmentname;
                            }
                            else
                            {
                                item.department_name = "";
                            }
                        }
                        using (var polyacc = new PolyAccessor(profile))
                        {
                            // The empty filter fetches the full area list once; each row then
                            // takes the descriptions of the first area whose area_code equals its
                            // area, or null when none matches.
                            var houseInfolist = polyacc.GetDfAreasList("");
                            ROStockOutResList.ForEach(a => { a.area_name = houseInfolist.FirstOrDefault(x => x.area_code == a.area)?.descriptions; });
                        }
                    }
                }
                catch
                {

                }
                return ROStockOutResList;
            }
        }
        #endregion

        #region 其他出库单详情-已审核单据
        /// <summary>
        /// 出库单详情
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public StockOutInfoDetail ROtherStockOutDetail(string profile, string key)
        {
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                // The detail comes back with Creator, Supplier and Area holding keys or codes; the
                // steps below overwrite those same fields with display names.
                StockOutInfoDetail stockOutInfoDetail = accessor.ROtherStockOutDetail(key);
                using (var LoginService = new LoginService())
                {
                    // ToDictionary throws on duplicate keys, so user Key values and supplier Id
                    // values must be unique for this lookup to succeed.
                    var userlist = LoginService.GetUserInfoByprofile(profile).ToDictionary(a => a.Key);
                    //供应商的字典
                    var supplierlist = GetSuppliersList().ToDictionary(a => a.Id);
                    // Unknown creator or supplier keys become empty strings, so callers see ""
                    // rather than the original key.
                    stockOutInfoDetail.Creator = userlist.ContainsKey(stockOutInfoDetail.Creator) ? userlist[stockOutInfoDetail.Creator].Name : "";
                    stockOutInfoDetail.Supplier = supplierlist.ContainsKey(stockOutInfoDetail.Supplier) ? supplierlist[stockOutInfoDetail.Supplier].Name : "";
                    using (var polyacc = new PolyAccessor(profile))
                    {
                        var houseinfolist = polyacc.GetDfAreasList("");
                        // Unlike Creator and Supplier, an unmatched area code becomes null here
                        // because of the null-conditional access.
                        stockOutInfoDetail.Area = houseinfolist.FirstOrDefault(a => a.area_code == stockOutInfoDetail.Area)?.descriptions;
                    }

                }
                return stockOutInfoDetail;
            }
        }
        #endregion






        #region 材料采购退货

        #region 退货单

        /// <summary>
        /// 退货生成单据号
        /// </summary>
        /// <returns></returns>
        public RmReturnBill RmReturnBillCreateBillNo(string profile, string billstr)
        {
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                // Bill-number generation is delegated entirely to the accessor, driven by the
                // billstr prefix or type string.
                return accessor.RmReturnBillCreateBillNo(billstr);
            }
        }

        /// <summary>
        /// 获取退货单列表
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="billtype"></param>
        /// <returns></returns>
        public List<RmReturnBill> GetRmReturnBillList(string profile, string billtype)
        {
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                return accessor.RmReturnBillList(billtype).ToList();
            }
        }

        /// <summary>
        /// 获取退货单信息
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public RmReturnBill GetRmReturnBill(string profile, string key)
        {
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                // Unlike confirm and delete, this overload of Get is called without the 1L
                // argument.
                return accessor.Get<RmReturnBill>(key);
            }
        }


        /// <summary>
        /// 新增退货单
        /// </summary>
        /// <param name="info"></param>
        /// <param name="list"></param>
        /// <param name="user"></param>
        /// <param name="billinfokey">返回主信息_key</param>
        /// <returns></returns>
        public string InsertRmReturnBill(string profile, RmReturnBill info, RmReturnBillEntry[] list, User user, bool docfm, out string billinfokey)
        {
            // The out parameter is assigned first so it has a value on every path; the real key is
            // set only after the transaction returns.
            billinfokey = "";
            var UserMesService = new One.MesGroup.Account.Service();

            // The header records the calling user as operator, overriding whatever operator fields
            // the client sent.
            info.operator_code = user.Key;
            info.operator_name = user.Name;

            // The pick user's display name is looked up from the account service and stored on the
            // header before any database write.
            var sellUser = UserMesService.GetUser(info.pick_user, false);
            info.pick_user_nick = sellUser.Name;
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                // Inside this transaction every failure is raised as an exception, whereas the
                // update, delete and confirm methods mostly return error strings from their
                // lambdas.
                string result = accessor.InTransaction(() =>
                {
                    // With docfm the bill is saved directly as confirmed (status 1); otherwise it
                    // is saved pending (status 0).
                    info.status = (docfm ? 1 : 0);
                    string err = accessor.Insert(info, false);
                    if (!err.IsEmpty()) throw new Exception(err);
                    // The key is read after the header insert, so the child entries below carry
                    // the key that the insert left on info.
                    string infokey = info.Key;

                    RmReturnBillLog log = new RmReturnBillLog()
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
                        status = 0, //保存为待审核，不管是否审核。
                        remark = info.remark,
                        action = "insert",
                    };
                    // The insert log is written even when docfm is true; a saved-and-confirmed
                    // bill therefore gets an insert log with status 0 followed by a confirm log
                    // with status 1.
                    var logerr = accessor.Insert(log, false);
                    if (!logerr.IsEmpty()) throw new Exception(logerr);

                    List<object> erpjsondatalist = new List<object>();
                    RmSupplierService rmSupplierService = new RmSupplierService();
                    var supplierlist = rmSupplierService.GetPage(profile);

                    foreach (var item in list)
                    {
                        // The batch must exist by batch_key before any stock is touched; a missing
                        // batch aborts the whole save.
                        var batchInfo = accessor.Get<RMaterialBatch>(item.batch_key, 1L);
                        if (batchInfo.IsNull()) throw new Exception("批次【" + item.batch_no + "】不存在");
                        // Stock is the sum of StockNum over every stock row for the batch number.
                        // For example, rows of 30 and 20 give 50: returning 60 throws "库存不足",
                        // while returning 40 inserts the entry and sets the batch to 10.
                        var batchStock = accessor.GetStockInBatch(item.batch_no).Sum(a => a.StockNum);
                        if (batchStock < item.return_qty) throw new Exception("批次【" + item.batch_no + "】库存不足");

                        // Entries are inserted and stock reduced one at a time, so a later entry
                        // in the same batch sees the reduced total from an earlier one.
                        item.parent_key = infokey;
                        var err1 = accessor.Insert(item, false);
                        if (!err1.IsEmpty()) throw new Exception(err1);
                        var source = accessor.SetStockBatch(item.batch_no, batchStock - item.return_qty);
                        if (!source.Success) throw new Exception(source.Message);
                    }

                    // This confirm path only writes the second log row; no external posting
                    // happens here, unlike confirmRmReturnBill.
                    if (docfm)
                    {
                        RmReturnBillLog log1 = new RmReturnBillLog()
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
                            status = 1,
                            remark = info.remark,
                            action = "confirm",
                        };
                        var logerr1 = accessor.Insert(log1, false);
                        if (!logerr1.IsEmpty()) throw new Exception(logerr1);
                    }

                    return null;
                });
                // info.Key is copied out after the transaction call whatever its result, so
                // callers should check the returned string before using the key.
                billinfokey = info.Key;
                return result;
            }
        }
        /// <summary>
        /// 确认退货单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="billKey"></param>
        /// <param name="Owner"></param>
        /// <returns></returns>
        public string confirmRmReturnBill(string profile, string billKey, User Owner)
        {
            using (var accessor = new RmMaterialAccessor(profile, this.Lang))
            using (var Icaccessor = new RmMaterialSubBatchAccessor(profile, this.Lang))
            {
                string cbizid = "";
                string cdptid = "";
                // The three guards return messages before any write: an already confirmed bill
                // (status 1), a missing warehouse, or a missing return notice key.
                RmReturnBill info = accessor.Get<RmReturnBill>(billKey, 1L);
                if (info.status == 1) return "该出库单已确认出库，不能重复操作";
                if (info.stock_id.IsEmpty()) return "请选择仓库";
                if (string.IsNullOrEmpty(info.return_key)) return "未检测到退货通知单号";

                List<object> erpjsondatalist = new List<object>();
                var UserMesService = new One.MesGroup.Account.Service();
                var sellUser = UserMesService.GetUser(info.operator_code, false);
                // The pick user, not the operator, supplies the external header's business person
                // (workcode) and department code (via GetDepartmentById on the user's department).
                var sellUser1 = UserMesService.GetUser(info.pick_user, false);

                var DepartmentService = new One.MesGroup.Business.Service();
                var departmentinfo = DepartmentService.GetDepartmentById(sellUser1.department);
                cbizid = sellUser1.workcode;
                cdptid = departmentinfo.departmentcode;
                // Entries are loaded through GetRmReturnBillEntryList, which opens its own
                // accessor and also fills supplier names.
                List<RmReturnBillEntry> list = GetRmReturnBillEntryList(profile, billKey);
                RmSupplierService rmSupplierService = new RmSupplierService();
                var supplierlist = rmSupplierService.GetPage(profile);
                // The confirm log is built before the transaction with status 1 and inserted only
                // after the header status update succeeds.
                RmReturnBillLog log = new RmReturnBillLog()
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
                    status = 1,
                    remark = info.remark,
                    action = "confirm",
                };
                // A supplier missing from the supplier page is raised as an exception before the
                // transaction starts, not returned as a message.
                RmSuppliers supplier = supplierlist.Find(x => x.Id == info.return_supplier_key);
                if (supplier.IsNull()) throw new Exception("未找到对应的退货供应商：" + info.return_supplier_key);
                List<Factory> factory = GetFactoriesList();
                // The company code comes from the factory whose Profile equals this profile, and
                // is null when no factory matches; it fills three organisation fields of the
                // external header.
                var companycode = factory.FirstOrDefault(a => a.Profile == profile)?.oa_companycode;
                object[] erpjsondata = null;
                string ncclog = string.Empty;
                // ncclog is declared outside the lambda so that write-back statements queued
                // inside it survive the transaction and run afterwards.
                string errmsg = accessor.InTransaction(() =>
                {

                    // Status is set on the in-memory header before Update; a non-empty result from
                    // Update is treated as failure.
                    info.status = 1;
                    //修改主单状态
                    if (accessor.Update<RmReturnBill>(info).NotEmpty())
                    {
                        return ("修改单据状态失败");
                    }
                    string log1err = accessor.Insert(log, false);
                    if (!log1err.IsEmpty()) return log1err;

                    List<object> erpentrylist = new List<object>();
                    // Only the first notice detail for return_key is used, and every entry line
                    // below takes its source, contract and supplier fields from that same detail.
                    RmNoticeOfArrivalDetail noticedetail = Icaccessor.GetNoticeDetailMessage(info.return_key).FirstOrDefault();
                    if (noticedetail.IsNull()) return ("未获取到退库单明细信息");
                    // When external posting is not required, confirmation ends after the status
                    // update and log insert, and ncclog stays empty.
                    if (MeltezaNccClient.Required)
                    {
                        string supplierNumber = supplier?.Code ?? "";
                        // totalBackQty adds up every entry's return_qty for the later OA call. For
                        // example, entries of 5 and 3 give 8, sent as cal_qty "-8".
                        double totalBackQty = 0;
                        foreach (var entryInfo in list)
                        {
                            //向NCC发送
                            var batchinfo = accessor.Get<RMaterialBatch>(entryInfo.batch_key);
                            // A material code with no material row aborts confirmation with
                            // "物料不存在".
                            RMaterial materialInfo = accessor.GetMaterialByCode(entryInfo.material_code);
                            if (materialInfo.IsNull()) return "物料不存在";
                            totalBackQty += entryInfo.return_qty;
                            // The planned arrival number is rounded to six decimals; since it
                            // comes from the shared notice detail, every line gets the same value.
                            string arrivalQuantity = Math.Round(OneExtensions.Double(noticedetail.planArrivalNumber), 6).ToString();
                            var entry_list = new
                            {
                                cinvbasid = batchinfo.MaterialCode,
                                cinvcode = batchinfo.MaterialCode,
                                castunitid = batchinfo.cunitid,
                                castunitname = batchinfo.castunitid,
                                changerate = batchinfo.vchangerate,
                                dbizdate = arrivalQuantity,
                                dingridate = arrivalQuantity,
                                fbatchstatus = "1",
                                flargessflag = "N",
                                frowstatus = noticedetail.csourcetype,
                                fsourcebilltype = noticedetail.csourcetranstype,
                                nbackarrnum = batchinfo.OaSaleOrder,
                                nbackasttotallynum = "",
                                nbacktexnum = noticedetail.cfirsttype,
                                nbacktotallynum = noticedetail.cfirsttranstype,
                                pk_outhouse = noticedetail.contract_no,
                                ppk_relation = "",
                                ppk_sourceht = noticedetail.csourcebillhid,
                                ppk_sourceht_b = noticedetail.csourcebillbid,
                                pprevsourcehid = noticedetail.csourcebillhid,
                                pprevsourcerow = noticedetail.csourcebillbid,
                                vchangerate0 = Math.Round(-entryInfo.return_qty, 6).ToString(),
                                vfirsttype = "",
                                vfirsttranstype = "",
                                pk_supplier_material = noticedetail.supplier_code
                            };
                            // vchangerate0 carries the negated return quantity, so a return of 2.5
                            // is sent as "-2.5".
                            erpentrylist.Add(entry_list);
                        }
                        // The payload is a one-element array holding a single head object and all
                        // entry lines as items.
                        erpjsondata = new object[]
                    {
                    new
                    {
                    // whcode is the Code of the bill's stock looked up by stock_id, or "" when
                    // that code is null; the three date fields reuse the normalised bill date.
                    head = new
                    {
                    csettleorgid = companycode,
                    pk_org = companycode,
                    cadvisecalbodyid = companycode,
                    cbiztype = "45-Cxx-02",
                    cbizid = cbizid,
                    cdptid = cdptid,
                    cdptvid = cdptid,
                    cvendormangid = supplierNumber,
                    cvendorid = supplierNumber,
                    dbilldate = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false),
                    whcode = new RmStockAccessor(profile, this.Lang).GetById(info.stock_id).Code ?? "",
                    cnationalid = "CN",
                    cstartcountryid = "CN",
                    cstartprovinceid = "CN",
                    fallowpartordertype = "2",
                    fdisassemblyflag = "N",
                    signerid = Owner.workcode ?? "",
                    taudittime = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false),
                    tlastmaketime = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false),
                    cfirsttype1 = Owner.workcode,
                    coperator1 = Owner.workcode,
                    },
                    items = erpentrylist.ToArray(),
                    },
                };
                        // The response is passed to SaveBinding under the bill key and a profile
                        // filter, and the string it returns becomes NccReturnNO in the success
                        // write-back.
                        var resjson = new MeltezaNccClient().PostJson("/nccloud/api/ic/billext/savesign", erpjsondata);
                        string nccreturn = MeltezaNccClient.SaveBinding<RmReturnBill>(info.Key, resjson, "Profile = " + profile);

                        var jldata = Json.From(resjson);
                        // The parsed response is tested through its boolean conversion; a false
                        // value ends confirmation with the "HTTP 响应为空" message.
                        if (!jldata)
                        {
                            return ("调用 NCC 失败：HTTP 响应为空。");
                        }
                        // On an explicit "false" the request and the message are logged, an
                        // NccResult=3 write-back holding the message is queued, and the message is
                        // returned as the error.
                        if (jldata["success"] == "false")
                        {
                            Logger.Write(new object[]
                            {
                            "退货单据对接NCC",
                            "/nccloud/api/ic/billext/savesign",
                            Json.From(erpjsondata,false,-1,false).ToString(),
                            jldata["message"].ToString()
                            });
                            // Single quotes are doubled so the message can sit inside the SQL
                            // string literal. For example, it's becomes it''s.
                            ncclog += "update rm_return_bill set NccErrMsg = '" + jldata["message"].ToString().Replace("'", "''") + "',NccResult=3 where _key='" + info.Key + "'; ";
                            return (jldata["message"].ToString());
                        }
                        else
                        {
                            // On success the write-back records NccResult=2, the bound return
                            // number and an updated stamp; it is queued before the OA call, so it
                            // still runs if the OA step fails.
                            ncclog += $"update rm_return_bill set  _updated = {DateTime.Now.Stamp()},  NccReturnNO = '" + (nccreturn ?? "").Replace("'", "''") + "',NccResult=2 where _key='" + info.Key + "'; ";
                            // Only the first data item and its first body row are read; their
                            // header id, body id and row number link the OA record to the external
                            // bill.
                            var jldata1 = Json.From(jldata["data"]).GetItems().First();
                            var jldata2 = Json.From(jldata1["ic.PurchaseInHeadVO"]);
                            string cgeneralhid = jldata2["cgeneralhid"];
                            var jldata3 = Json.From(jldata1["ic.PurchaseInBodyVO"]).GetItems().First();
                            string cgeneralbid = jldata3["cgeneralbid"];
                            string crowno = jldata3["crowno"];
                            //OA归档

                            using (var companyservice = new One.MesGroup.Business.Service())
                            {
                                Company[] cpylist = companyservice.ListCompany();
                                var vbillcode = jldata2["vbillcode"];
                                #region 假冲回
                                // The OA model call happens only when MeltezaOaClient.Required,
                                // and only after a successful external save.
                                if (MeltezaOaClient.Required)
                                {
                                    // Both customer codes are taken from the company whose Code
                                    // equals the notice's supplier or agency supplier code, giving
                                    // null when no company matches.
                                    var param = new
                                    {

                                        item_id = crowno,
                                        bill_no = info.bill_no ?? "",
                                        cal_qty = Math.Round(-totalBackQty, 6).ToString(),
                                        cargo_code = noticedetail.material_code ?? "",
                                        cargo_name = new RmMaterialAccessor(profile, accessor.Source, this.Lang).GetMaterialByCode(noticedetail.material_code)?.Description,
                                        cust_code = cpylist.FindAll(x => x.Code == noticedetail.supplier_code)?.FirstOrDefault()?.OAId,
                                        cust_code_s = cpylist.FindAll(x => x.Code == noticedetail.agency_supplier_code)?.FirstOrDefault()?.OAId,
                                        invent_id = noticedetail.onlyNumber ?? "",
                                        invent_time = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false),
                                        sale_no = noticedetail.sale_order ?? "",
                                        source_id = noticedetail.document_no ?? "",
                                        source_item_id = cgeneralhid ?? "",
                                        source_map_id = noticedetail.contract_no ?? "",
                                        source_map_item_id = cgeneralbid,
                                        store_no = vbillcode ?? "",
                                    };
                                    // The model call is made on behalf of Owner.id; any status
                                    // other than "1" is logged and returned as "OA参数传递失败".
                                    Json oajsondata = Json.From(MeltezaOaClient.Model($"/api/cube/restful/interface/saveOrUpdateModeData/wms_add", Owner.id, param));
                                    if (oajsondata["status"] != "1")
                                    {
                                        Logger.Write(new object[]
                                        {
                                            "材料采购退货对接OA建模",
                                            "/api/cube/restful/interface/saveOrUpdateModeData/wms_add",
                                            Json.From(param,false,-1,false).ToString(),
                                            oajsondata.ToString()
                                        });
                                        return ("OA参数传递失败");
                                    }
                                }
                                #endregion
                            }

                        }
                    }
                    return (null);
                });
                // The queued statements run after the transaction with the outer accessor, so they
                // are executed even when errmsg is non-null; their own failures are only logged
                // and never change the returned errmsg.
                if (!ncclog.IsEmpty())
                {
                    try { accessor.Execute(ncclog); } catch (Exception ex) { Logger.Write("NCC保存回写失败", ex.Message); }
                }
                return errmsg;
            }
        }
        /// <summary>
        /// 修改退货单
        /// </summary>
        /// <param name="info"></param>
        /// <param name="list"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public string UpdateRmReturnBill(string profile, RmReturnBill info, RmReturnBillEntry[] list, User user)
        {
            {
                RmReturnBill billinfo;
                using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
                {
                    // The existing header is reloaded and edited field by field, so bill_no,
                    // status and Key keep their stored values whatever the client sends.
                    billinfo = accessor.Get<RmReturnBill>(info.Key);
                    if (billinfo.IsNull()) return "找不到退货单";
                    var UserMesService = new One.MesGroup.Account.Service();
                    var sellUser = UserMesService.GetUser(info.pick_user, false);
                    // The pick user's nickname is refreshed on the incoming info and then copied
                    // onto the stored header below.
                    info.pick_user_nick = sellUser.Name;
                    return accessor.InTransaction(() =>
                    {
                        billinfo.operator_code = user.Key;
                        billinfo.operator_name = user.Name;
                        billinfo.bill_type = info.bill_type;
                        billinfo.bill_date = Convert.ToDateTime(info.bill_date).Lucid(true, true, true, false);
                        billinfo.return_key = info.return_key;
                        billinfo.return_no = info.return_no;
                        billinfo.return_material_code = info.return_material_code;
                        billinfo.business_type = info.business_type;
                        billinfo.return_qty = info.return_qty;
                        billinfo.return_supplier = info.return_supplier;
                        billinfo.department_code = info.department_code;
                        billinfo.pick_user = info.pick_user;
                        billinfo.pick_user_nick = info.pick_user_nick;
                        billinfo.stock_id = info.stock_id;
                        billinfo.stock_name = info.stock_name;
                        billinfo.remark = info.remark;

                        string err = accessor.Update(billinfo);
                        if (!err.IsEmpty()) return err;
                        // The update log records the header's current status, so editing a
                        // confirmed bill logs status 1.
                        RmReturnBillLog log = new RmReturnBillLog()
                        {
                            bill_no = billinfo.bill_no,
                            bill_type = billinfo.bill_type,
                            bill_date = Convert.ToDateTime(billinfo.bill_date).Lucid(true, true, true, false),
                            return_key = billinfo.return_key,
                            return_no = billinfo.return_no,
                            return_material_code = billinfo.return_material_code,
                            business_type = billinfo.business_type,
                            return_qty = billinfo.return_qty,
                            return_supplier = billinfo.return_supplier,
                            department_code = billinfo.department_code,
                            pick_user = billinfo.pick_user,
                            pick_user_nick = billinfo.pick_user_nick,
                            stock_id = billinfo.stock_id,
                            stock_name = billinfo.stock_name,
                            operator_code = billinfo.operator_code,
                            operator_name = billinfo.operator_name,
                            status = billinfo.status,
                            remark = billinfo.remark,
                            action = "update"
                        };
                        var logerr = accessor.Insert(log, false);
                        if (!logerr.IsEmpty()) return logerr;

                        // Only entries with an empty Key are treated as new and inserted with a
                        // stock deduction; entries that already have a key are left untouched
                        // here.
                        foreach (var item in list)
                        {
                            if (item.Key.IsEmpty())
                            {

                                // A batch must have at least one stock row before its stock is
                                // summed. For example, rows of 10 and 5 allow a return of 15,
                                // leaving the batch at 0.
                                if (accessor.GetStockInBatch(item.batch_no).FirstOrDefault().IsNull()) return "查询不到批次" + item.batch_no + "的信息";
                                var batchStock = accessor.GetStockInBatch(item.batch_no).Sum(a => a.StockNum);

                                if (batchStock >= item.return_qty)
                                {
                                    // info.Key equals billinfo's key because the header was
                                    // fetched by it, so new entries join the existing bill.
                                    item.parent_key = info.Key;
                                    var err1 = accessor.Insert(item, false);
                                    if (!err1.IsEmpty()) throw new Exception(err1);
                                    var source = accessor.SetStockBatch(item.batch_no, batchStock - item.return_qty);
                                    if (!source.Success) throw new Exception(source.Message);

                                }
                                else
                                {
                                    throw new Exception("批次【" + item.batch_no + "】库存不足");
                                }
                            }

                        }

                        return null;
                    });
                }
            }
        }
        /// <summary>
        /// 退货单详情
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<RmReturnBillEntry> GetRmReturnBillEntryList(string profile, string key)
        {
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                // Each entry's supplier_name is filled from the supplier list by supplier_key, and
                // is null when no supplier matches.
                List<RmReturnBillEntry> lsit = accessor.RmReturnBillEntryList(key).ToList();
                var userlist = GetSuppliersList();
                foreach (var item in lsit)
                {
                    item.supplier_name = userlist.FirstOrDefault(a => a.Id == item.supplier_key)?.Name;
                }
                return lsit;
            }
        }
        /// <summary>
        /// 删除退货单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <param name="billNo"></param>
        /// <returns></returns>
        public string DeleteRmReturnBill(string profile, string key, string billNo)
        {
            {
                RmReturnBill outInfo = null;
                List<RmReturnBillEntry> elist;
                using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
                {

                    // The three guards return messages before any change: the bill must exist, the
                    // supplied billNo must equal the stored bill_no, and a confirmed bill cannot
                    // be deleted.
                    outInfo = accessor.Get<RmReturnBill>(key, 1L);
                    if (outInfo == null)
                        return "该出库记录不存在或已删除";

                    if (outInfo.bill_no.Equals(billNo) == false)
                        return "该记录与出库单据号不匹配";

                    if (outInfo.status == 1)
                        return "该出库单已确认出库，不可删除";

                    // Entries are read before the transaction because the header is deleted first
                    // inside it.
                    elist = GetRmReturnBillEntryList(profile, key);
                    return accessor.InTransaction(() =>
                    {
                        string err = accessor.Delete<RmReturnBill>(key);
                        if (!err.IsEmpty()) return err;


                        // The delete log keeps the bill's last status and fields, so the deleted
                        // bill can still be traced from the log.
                        RmReturnBillLog log = new RmReturnBillLog()
                        {
                            bill_no = outInfo.bill_no,
                            bill_type = outInfo.bill_type,
                            bill_date = Convert.ToDateTime(outInfo.bill_date).Lucid(true, true, true, false),
                            return_key = outInfo.return_key,
                            return_no = outInfo.return_no,
                            return_material_code = outInfo.return_material_code,
                            business_type = outInfo.business_type,
                            return_qty = outInfo.return_qty,
                            return_supplier = outInfo.return_supplier,
                            department_code = outInfo.department_code,
                            pick_user = outInfo.pick_user,
                            pick_user_nick = outInfo.pick_user_nick,
                            stock_id = outInfo.stock_id,
                            stock_name = outInfo.stock_name,
                            operator_code = outInfo.operator_code,
                            operator_name = outInfo.operator_name,
                            status = outInfo.status,
                            remark = outInfo.remark,
                            action = "delete"
                        };

                        var loggerr = accessor.Insert(log, false);
                        if (!loggerr.IsEmpty()) return loggerr;
                        // Each entry is deleted and then its quantity is restored to its batch; a
                        // batch with no stock rows returns "找不到批次信息".
                        foreach (var item in elist)
                        {
                            string suberr = accessor.Delete<RmReturnBillEntry>(item.Key);
                            if (!suberr.IsEmpty()) return suberr;
                            var batchinfo = accessor.GetStockInBatch(item.batch_no).ToList();
                            if (batchinfo.Count == 0) return "找不到批次信息";
                            // The returned quantity is added to the sum of all stock rows of the
                            // batch, and the batch total is set to that value.
                            var source = accessor.SetStockBatch(item.batch_no, batchinfo.Sum(a => a.StockNum) + item.return_qty);
                            if (!source.Success) return source.Message;

                        }
                        return null;
                    });
                }
            }
        }
        #endregion
        #region 退货子单

        /// <summary>
        /// 删除退货明细内容
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <param name="opname"></param>
        /// <param name="opkey"></param>
        /// <returns></returns>
        public string DeleteRmReturnBillEntry(string profile, string key, string opkey, string opname)
        {
            RmReturnBillEntry outInfo = null;
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                // The entry must exist, and its parent bill must not be confirmed, before anything
                // is deleted.
                outInfo = accessor.Get<RmReturnBillEntry>(key, 1L);
                if (outInfo == null)
                    return "该出库记录不存在或已删除";

                if (accessor.Get<RmReturnBill>(outInfo.parent_key).status == 1)
                    return "该出库单已确认出库，不可删除内容";
                // Unlike the header operations, removing a single entry writes no RmReturnBillLog
                // row.
                return accessor.InTransaction(() =>
                {

                    string sourceerr = accessor.Delete<RmReturnBillEntry>(key);
                    if (!sourceerr.IsEmpty()) return sourceerr;
                    var batchinfo = accessor.GetStockInBatch(outInfo.batch_no).ToList();
                    if (batchinfo.Count == 0) return "找不到批次信息";
                    // Deleting a single entry returns its quantity to the batch in the same way as
                    // deleting the whole bill, using the sum of all stock rows.
                    var source = accessor.SetStockBatch(outInfo.batch_no, batchinfo.Sum(a => a.StockNum) + outInfo.return_qty);
                    if (!source.Success) return source.Message;


                    return null;
                });
            }
        }

        #endregion
        #endregion



        #region 销售-其它出库（核销销售订单）




        /// <summary>
        /// 获取核销的销售订单清单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public List<RMMaterialSale> GetROtherMetailSaleList(string profile, string status)
        {
            using (var accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                // The status filter is passed straight to the accessor; no names or codes are
                // filled in here.
                return accessor.GetROtherMetailSaleList(status);
            }
        }

        #endregion
    }
}
