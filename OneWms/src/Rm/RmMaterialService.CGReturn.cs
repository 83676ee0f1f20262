/*
 * Handles purchase returns: it checks and records a return of pallets against an arrival-notice
 * detail, and also reads finished returns and "other stock-in" return documents. SubmitForCGReturn
 * first runs every check outside any transaction and throws on the first failure. When the NCC
 * client is required, it builds the ERP payload next. Inside one accessor transaction it then
 * writes the return bill, its pallet entries, a log row and the reduced detail quantity, and calls
 * NCC and then OA. The read methods each open their own accessor for the given profile and fill
 * supplier names from GetSuppliersList by matching supplier Ids.
 */
using Apewer;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using Department = One.MesGroup.Business.Department;
using One.MesGroup.VelriVex;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace One.Wms.Rm
{
    public partial class RmMaterialService: ServiceBase
    {
        #region 采退出库

        /// <summary>
        /// Returns null on success and throws an exception carrying a localized message on any
        /// failure. Checks before the transaction throw directly. Steps inside the transaction
        /// return message text instead, and that text is rethrown after InTransaction returns.
        /// </summary>
        public string SubmitForCGReturn(CGReturnSubmitRequest request, User owner)
        {
            // Created ahead of the try so the finally at the end can dispose it. It serves the
            // factory, department and user lookups made throughout the method.
            MesGroup.Poly.Service service = new MesGroup.Poly.Service();
            try
            {
                //找明细
                using(RmMaterialAccessor accessor = new RmMaterialAccessor(request.profile, Lang))
                {
                    // The request detail key must resolve to an arrival-notice detail; its
                    // document_key then leads to the parent notice, which must also exist.
                    RmNoticeOfArrivalDetail detail = accessor.Get<RmNoticeOfArrivalDetail>(request.detailKey);
                    if (detail.IsNull())
                    {
                        throw new Exception(Lang.First(320754, "退货单明细查找失败。"));
                    }
                    //找单据
                    RMNoticeOfArrival bill = accessor.Get<RMNoticeOfArrival>(detail.document_key);
                    if (bill.IsNull())
                    {
                        throw new Exception(Lang.First(320755, "退货通知单查询失败。"));
                    }
                    //获取所有托盘
                    string requestPallets = string.Join("','", (request.pallets ?? "").Split("','").Select(x => x.Replace("'", "''")));
                    List<WhPackPallets> palletInfo = accessor.GetPallatByKey(requestPallets);
                    if (palletInfo.Count <= 0)
                    {
                        throw new Exception(Lang.First(320756, "托盘信息未找到。"));
                    }
                    //托盘数和明细的对比
                    if (Math.Abs(detail.planArrivalNumber) - Math.Abs(detail.receiveArrivalNumber) < palletInfo.Sum(x => x.pallet_qty))
                    {
                        throw new Exception(Lang.First(320757, "所选托盘组件数大于明细剩余数量。"));
                    }
                    // Total quantity being returned. It is sent negated, as noutnum to NCC and as
                    // m_sRetnum to OA, and it is subtracted from the detail inside the
                    // transaction.
                    int number = palletInfo.Sum(x => x.pallet_qty);
                    //托盘和物料编码的对比
                    List<assembly_status> assemblyInfo = accessor.GetPalletAssemblyByPalletKeys(requestPallets);
                    // Each group is one (pallet, material code) pair. A pallet that holds two
                    // material codes produces two groups with the same pallet number, so the key
                    // list is longer than its distinct form and the selection is rejected as mixed
                    // packing.
                    var newData = assemblyInfo.GroupBy(j => new
                    {
                        pallet_nbr = j.pallet_nbr,
                        materialCode = j.materialCode
                    });
                    List<string> palletKeys = newData.Select(x => x.Key.pallet_nbr).ToList();
                    List<string> distinctPallet = Apewer.TextUtility.Distinct(palletKeys).ToList();
                    if (palletKeys.Count != distinctPallet.Count)
                    {
                        throw new Exception(Lang.First(320758, "所选托盘存在混包组件。"));
                    }
                    // Every material code found on the selected pallets must equal the detail's
                    // material_code.
                    if (newData.Where(x => x.Key.materialCode != detail.material_code).Any())
                    {
                        throw new Exception(Lang.First(320759, "所选托盘物料编码不符合明细。"));
                    }
                    //获取所有物料的供应商key集合，用于判断
                    List<RmSuppliers> suppliers = GetSuppliersList();
                    List<CGReturnFinishedSupplier> supplierInfo = accessor.GetPalletSupplierByPalletKeys(requestPallets);
                    // Collects the supplier key of each distinct (keys, supplierKey) pair; after
                    // de-duplication more than one supplier is refused. With no rows at all,
                    // FirstOrDefault below yields null for both lookups.
                    List<string> supplierKeys = supplierInfo.GroupBy(j => new
                    {
                        keys = j.keys,
                        supplierKey = j.supplierKey
                    }).Select(x => x.Key.supplierKey).ToList();
                    List<string> distinctSupplier = Apewer.TextUtility.Distinct(supplierKeys).ToList();
                    if (distinctSupplier.Count() > 1)
                    {
                        throw new Exception(Lang.First(320760, "所选托盘存在多供应商的情况，不允许退货。"));
                    }
                    One.MesGroup.Poly.Factory factory = service.GetFactoryByProfile(distinctSupplier.FirstOrDefault());
                    RmSuppliers suppliersInfo = suppliers.FindAll(x=>x.Id == distinctSupplier.FirstOrDefault()).FirstOrDefault();
                    // The pallets' supplier code is taken from the factory bound to that supplier
                    // key when there is one, otherwise from the supplier list entry with that Id.
                    // It must equal the detail's agency supplier code, and a mismatch is logged
                    // with both values before throwing.
                    if ((factory?.supplier_code??(suppliersInfo?.Code)) != detail.agency_supplier_code)
                    {
                        Logger.Write(new object[]
                            {
                                "成品采购退货供应商判断",
                                factory?.supplier_code??(suppliersInfo?.Code),
                                detail.agency_supplier_code,
                                "供应商不一致。",
                                factory?.supplier_code,
                                distinctSupplier
                            }
                            );
                        throw new Exception(Lang.First(320761, "所选托盘供应商数据不符合退货明细供应商信息。"));
                    }
                    // Pallets are grouped by warehouse. All of them must sit in one warehouse, and
                    // that warehouse must be the stock the request names.
                    var newDataPallet = palletInfo.GroupBy(j => new
                    {
                        warehouse_key = j.warehouse_key,
                    });
                    if (Apewer.TextUtility.Distinct(newDataPallet.Select(x => x.Key.warehouse_key)).ToList().Count > 1)
                    {
                        throw new Exception(Lang.First(320762, "所选托盘存在多仓库的情况，不允许退库。"));
                    }
                    if (newDataPallet.Where(x => x.Key.warehouse_key != request.stockId).Any())
                    {
                        throw new Exception(Lang.First(320763, "所选托盘仓库与所选仓库不一致，不允许退库。"));
                    }
                    // The owner's department supplies the code and name stored on the return bill
                    // and its log row.
                    Department departInfo = service.Business.GetDepartmentById(owner.department);
                    #region 对接ERP系统
                    // Stays an empty array unless NCC is required. It is read again only inside
                    // the transaction's NCC branch, which has the same condition.
                    object[] erpjsondata = new object[] { };
                    // Loaded regardless of NCC, because the OA payload later uses its Description
                    // as well.
                    RMaterial material = accessor.GetMaterialByCode(detail.material_code);
                    if (MeltezaNccClient.Required)
                    {
                        Logger.Write(new object[]
                        {
                            "成品采购退货对接NCC，开始整理数据。"
                        }); 
                        // Holds the factory for the request profile; its oa_companycode fills the
                        // three organisation fields of the NCC header.
                        Factory factoryInfo = new Factory();
                        factoryInfo = service.GetFactory(request.profile);
                        User YWY = service.Account.GetUserById(detail.ywy);
                        // The salesperson named on the detail (ywy) and that user's department
                        // must both resolve. Their work code and department code go into the NCC
                        // header.
                        if (!YWY)
                        {
                            throw new Exception(Lang.First(320089, "到货通知单中指定的业务员账号不存在。"));
                        }
                        Department YWYdepartment = service.Business.GetDepartmentById(YWY?.department);
                        if (!YWYdepartment)
                        {
                            throw new Exception(Lang.First(320090, "到货通知单中指定的业务员部门信息不存在。"));
                        }
                        int itemCount = 0;
                        RmStockAccessor rmsa = new RmStockAccessor(request.profile, Lang);
                        // Loads up to 99999 stock rows in one page and picks the requested stock,
                        // whose Code fills the cfreezeid header field.
                        List<RStockRes> rstocks = rmsa.GetStockList(1, 99999, "false", ref itemCount);
                        RStockRes stock = rstocks.Find(x => x.Id == request.stockId);
                        {
                            // One header/body bill for NCC. The body carries a single line for the
                            // material, with its unit fields and the detail's source and
                            // first-bill references. noutnum is negated, so pallets totalling 30
                            // are sent as −30.
                            erpjsondata = new object[] {
                                new
                                {
                                    head = new
                                    {
                                        coordcompany = factoryInfo.oa_companycode ?? "",
                                        settlementorg = factoryInfo.oa_companycode ?? "",
                                        cpurwarehouseorg = factoryInfo.oa_companycode ?? "",
                                        ctranstypecode = "45-Cxx-02",
                                        cmakeuser = YWY?.workcode,
                                        cpurordperson = YWYdepartment?.departmentcode,
                                        caccstockorgid = YWYdepartment?.departmentcode,
                                        abandonperson = detail.agency_supplier_code,
                                        caccuntpercustomer = detail.agency_supplier_code,
                                        sourcepk = request.opTime ?? "",
                                        dstoragedate = request.opTime ?? "",
                                        dbillingdate = request.opTime ?? "",
                                        cfreezeid = stock.Code ?? "",
                                        cffracflattencountry = "CN",
                                        cffracqualitycountry = "CN",
                                        cffracstockcountry = "CN",
                                        cassconutry = "2",
                                        ifreetaxtype = "2",
                                        dr = "N",
                                        vbillmaker = owner.workcode,
                                        coperator = owner.workcode,
                                        cfinaltreater = owner.workcode,
                                        cfinalcreater = owner.workcode,
                                    },
                                    body = new object[]
                                    {
                                        new
                                        {
                                            cmangid=material.Code ?? "",
                                            cbaseid=material.Code ?? "",
                                            cmainmeasorgid=material.cunitid,
                                            cqtunitid=material.castunitid,
                                            castunitrate=material.vchangerate,
                                            vproducenum = "",
                                            vproductbatch ="", 
                                            navnum="1",
                                            dr="N",
                                            csourcetype = detail.csourcetype,
                                            csourcetranstype= detail.csourcetranstype,
                                            vvendorlotnum = detail.sale_order, 
                                            vcvendorbillcode ="",
                                            cfirsttype = detail.cfirsttype,
                                            cfirsttranstype = detail.cfirsttranstype,
                                            vcontactcode = detail.contract_no,
                                            pk_purreturn_b = "",
                                            cfirstbillhid = detail.cfirstbillhid,
                                            cfirstbillbid = detail.cfirstbillbid,
                                            csourcebillhid = detail.csourcebillhid,
                                            csourcebillbid = detail.csourcebillbid,
                                            noutnum = number * -1,
                                            ioutceilnum = "",
                                            nsubnum ="",
                                            ipsprocode = detail.supplier_code??"",
                                        }
                                    }
                                }
                            };
                        }
                        // Logs the finished payload as JSON before anything is written.
                        Logger.Write(new object[]
                        {
                            "成品采购退货对接NCC，数据整理完成。",
                            Apewer.Json.From(erpjsondata, false, -1, false)?.ToString()
                        });
                    }
                    #endregion
                    //否则更新明细
                    string str = accessor.InTransaction(delegate
                    {
                        #region 生成退货单
                        // Everything from here runs inside accessor.InTransaction. The return bill
                        // stores the detail key and document number. Its supplier name and Id come
                        // from the supplier list entry whose Code matches the agency supplier
                        // code, or empty text if none matches. BillNo is "CGTH" followed by the
                        // current time stamp.
                        WhReturnBill bill2 = new WhReturnBill
                        {
                            ReturnKey = detail.Key,
                            ReturnNo = detail.document_no,
                            return_material_code = detail.material_code,
                            return_supplier = suppliers.Where(x => x.Code == detail.agency_supplier_code).FirstOrDefault()?.Name??"",
                            return_supplier_key = suppliers.Where(x => x.Code == detail.agency_supplier_code).FirstOrDefault()?.Id ?? "",
                            BillDate = request.opTime,
                            BillNo = $"CGTH{DateTime.Now.Stamp()}",
                            PickUserNick = owner.Nick,
                            PickUser = owner.Key,
                            DepartmentCode = departInfo?.departmentcode??"",
                            DepartmentName = departInfo?.departmentname??"",
                            StockKey = request.stockId,
                            Remark = request.remark,
                            Status = 1,
                            Profile = detail.Profile
                        };
                        // Insert and Update yield text that is empty on success. Any other text
                        // ends the delegate with the matching localized message, and the steps
                        // after it do not run.
                        if (!accessor.Insert(bill2).IsEmpty())
                            return Lang.First(320764, "退货单生成失败。");
                        // Each selected pallet gets one entry row under the new bill and is set to
                        // status −2. GetCGReturnFinishedRecordDetail later looks up pallets by
                        // that status.
                        foreach (var pallet in palletInfo)
                        {
                            WhReturnBillEntry entry = new WhReturnBillEntry
                            {
                                ParentKey = bill2.Key,
                                PalletKey = pallet.Key,
                                PalletNbr = pallet.pallet_nbr,
                                PalletQty = pallet.pallet_qty.ToString(),
                                Profile = detail.Profile
                            };
                            if (!accessor.Insert(entry).IsEmpty())
                                return Lang.First(320765, "退货单明细生成失败。");

                            pallet.status = -2;
                            if (accessor.Update(pallet).NotEmpty())
                                return Lang.First(320766, "托盘状态修改失败。");
                        }
                        // An operation log row with action "confirm" copies the bill's number,
                        // date, department, user, stock and remark. The NCC branch updates it
                        // again on success.
                        WhReturnBillLog returnBillLog = new WhReturnBillLog
                        {
                            ReturnKey = detail.Key,
                            ReturnNo = detail.document_no,
                            BillNo = bill2.BillNo,
                            BillDate = request.opTime,
                            DepartmentCode = bill2.DepartmentCode,
                            DepartmentName = bill2.DepartmentName,
                            PickUser = bill2.PickUser,
                            PickUserNick = bill2.PickUserNick,
                            StockKey = bill2.StockKey,
                            Remark = bill2.Remark,
                            Action = "confirm",
                            Profile = detail.Profile
                        };
                        if (!accessor.Insert(returnBillLog).IsEmpty())
                            return Lang.First(320767, "操作日志记录失败。");
                        #endregion

                        // Subtracts the returned quantity from the received count. For example, 0
                        // received and 20 returned leaves −20, and the Math.Abs check above then
                        // counts 20 as already used.
                        detail.receiveArrivalNumber = detail.receiveArrivalNumber - palletInfo.Sum(x => x.pallet_qty);
                        if (accessor.Update(detail).NotEmpty())
                            return Lang.First(320768, "退货数量扣减失败。");

                        // NCC is called only after the local rows are written. That way the saved
                        // bill can be bound to the response, and a failure message returned from
                        // this branch still goes through the same rethrow path.
                        if (MeltezaNccClient.Required)
                        {
                            #region erp系统
                            Logger.Write(new object[]
                            {
                                    "成品采购退货开始对接NCC",
                                    bill2?.Key,
                                    bill2?.BillNo,
                                    "调用 NCC 采购退。",
                                    Apewer.Json.From(erpjsondata, false, -1, false)?.ToString()
                            });
                            // Posts the payload prepared before the transaction. SaveBinding
                            // stores the response against bill2 with a profile filter and returns
                            // the key recorded as NccReturnNO on success.
                            string jsonstr = new MeltezaNccClient().PostJson("/nccloud/api/ic/billext/savesign", erpjsondata);

                            string nccKey = MeltezaNccClient.SaveBinding(bill2, jsonstr, $"Profile = {request.profile}");
                            Json Voa = Json.From(jsonstr);
                            // On failure the message field is preferred. Otherwise the whole
                            // response text is used, cut just before the "errorStack" member when
                            // that marker appears after the first character. Result code 3 is set
                            // on the bill and the log objects.
                            if (Voa["success"] == "false")
                            {
                                string msg = Voa.ToString();
                                int index = msg.IndexOf("\",\"errorStack\":\"");
                                if (index > 0)
                                {
                                    msg = msg.Substring(0, index);
                                }
                                bill2.NccResult = 3; //NCC接口返回
                                bill2.NccErrMsg = Voa["message"] ?? msg;
                                returnBillLog.NccResult = 3; //NCC接口返回
                                returnBillLog.NccErrMsg = Voa["message"] ?? msg;
                                return Lang.First(320079, "ERP参数传递失败 {0}", Voa["message"] ?? msg);
                            }
                            else
                            {
                                // On success, result code 2 and the NCC key are set on both the
                                // bill and its log row, and both are saved before OA is contacted.
                                bill2.NccResult = 2; //NCC接口返回
                                bill2.NccReturnNO = nccKey;
                                returnBillLog.NccResult = 2; //NCC接口返回
                                returnBillLog.NccReturnNO = nccKey;
                                Logger.Write(new object[]
                                {
                                        "成品采购退货对接NCC",
                                        bill2?.Key,
                                        bill2?.BillNo,
                                        "收到 NCC 采购退。",
                                         jsonstr
                                });
                                if (!accessor.Update(bill2).IsEmpty())
                                    return Lang.First(320769, "退货单更新失败。");
                                if (!accessor.Update(returnBillLog).IsEmpty())
                                    return Lang.First(320770, "退货单操作日志更新失败。");

                                Logger.Write(new object[]
                                {
                                        "成品采购退货对接OA，开始整理数据。",
                                        Json.From(jsonstr)?.ToString()
                                });
                                // Takes the first item of the response's data array. Its head
                                // object gives cgeneralhid and vbillcode, and the first body row
                                // gives cgeneralbid and crowno, which link the OA record to the
                                // NCC bill.
                                Json dataItem = Json.From(Json.From(jsonstr)["data"]).GetItems().FirstOrDefault();

                                Json mra1 = Json.From(dataItem["ic.PurchaseInHeadVO"]);
                                string cgeneralhid = mra1["cgeneralhid"];

                                Json mra2 = Json.From(dataItem["ic.PurchaseInBodyVO"]).GetItems().FirstOrDefault();
                                string cgeneralbid = mra2["cgeneralbid"];
                                string crowno = mra2["crowno"];

                                // Lists companies so the supplier and agency supplier codes can be
                                // mapped to their OA Ids. It is disposed in the finally below even
                                // when the OA call fails.
                                var bs1 = new One.MesGroup.Business.Service();
                                try
                                {
                                    #region OA系统
                                    Company[] cs = bs1.ListCompany();
                                    string vbillcode = mra1["vbillcode"];
                                    // The return quantity is sent as a negated string. m_sPdate
                                    // takes the first ten characters of opTime, so opTime must be
                                    // at least ten characters long or Substring throws. Company
                                    // lookups that find no match leave their OA Id fields null.
                                    var requestErpData = new
                                    {
                                        //明细序号 可以判断
                                        m_sCrowno = crowno,
                                        //WMS退单号
                                        m_sPowno = bill2?.BillNo ?? "",
                                        m_sRetnum = (number * -1).ToString(),
                                        m_sMaterialcode = detail.material_code ?? "",
                                        m_sRemark = material.Description ?? "",
                                        m_sFromfactory = cs.FindAll(x => x.Code == detail.supplier_code)?.FirstOrDefault()?.OAId,
                                        m_sFilialename = cs.FindAll(x => x.Code == detail.agency_supplier_code)?.FirstOrDefault()?.OAId,
                                        m_uuid = detail.onlyNumber ?? "",
                                        m_sPdate = request.opTime.Substring(0, 10),
                                        //生产工单
                                        m_sPworkno = detail.sale_order ?? "",
                                        m_sPasnno = detail.document_no ?? "",
                                        m_sPsonid = cgeneralhid ?? "",
                                        m_sContracts = detail.contract_no ?? "",
                                        m_sTraceid = cgeneralbid,
                                        m_sInovicecode = vbillcode ?? "",
                                    };
                                    Logger.Write(new object[]
                                    {
                                            "成品采购退货对接OA，数据整理完成。",
                                            Json.From(requestErpData, false, -1, false)?.ToString()
                                    });
                                    Logger.Write(new object[]
                                     {
                                            "原材料采购入库", detail,
                                            "开始调用OA采购入库建模。"
                                     });
                                    // Sends the payload to the OA model endpoint as the owner's
                                    // id.
                                    string response = MeltezaOaClient.Model("/api/cube/restful/interface/saveOrUpdateModeData/wms_add",
                                        owner.id, requestErpData);

                                    Logger.Write(new object[]
                                    {
                                            "原材料采购入库", detail,
                                            "开始解析流程建模的响应。"
                                    });
                                    Json json = Json.From(response);
                                    // Any status other than "1" logs the endpoint, payload and
                                    // response and fails the transaction with the OA message.
                                    if (json["status"] != "1")
                                    {
                                        Logger.Write(new object[]
                                        {
                                            "成品采购退货对接OA建模", "/api/cube/restful/interface/saveOrUpdateModeData/wms_add",
                                            Json.From(requestErpData, false, -1, false).ToString(), json.ToString()
                                        });
                                        return Lang.First(320080, "OA参数传递失败");
                                    }
                                    #endregion
                                }
                                finally
                                {
                                    if (bs1 != null)
                                    {
                                        ((IDisposable)bs1).Dispose();
                                    }
                                }
                            }
                            #endregion

                        }

                        // These values are read inside a try so that any exception raised while
                        // reading them comes back as a message and not as a thrown error.
                        try
                        {
                            var sendMes = MesGroup.VelriVex.ErpService.Required;
                            var isMEIDIAN = OneProgram.ProfileName == "calsatro";
                        }
                        catch (Exception msg)
                        { 
                            return msg.Message;
                        }
                        // Null means every step succeeded.
                        return null;
                    });

                    // A message returned from the transaction body is rethrown here, so the caller
                    // sees failures inside and outside the transaction in the same way.
                    if (!str.IsNull() || !str.IsEmpty())
                    {
                        throw new Exception(str);
                    }
                }                
                // Reached only when all checks and the transaction succeed.
                return null;
            }
            finally
            {
                // Runs whether the method returns or throws, so the service created at the start
                // is always disposed.
                if (service != null)
                {
                    ((IDisposable)service).Dispose();
                }
            }
        }

        /// <summary>
        /// Copies the accessor's finished return bills into a fresh list before the accessor is
        /// disposed.
        /// </summary>
        public List<CGReturnFinishedRecordResponse> GetCGReturnFinishedRecord(string profile)
        {
            List<CGReturnFinishedRecordResponse> list = new List<CGReturnFinishedRecordResponse>();
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                List<CGReturnFinishedRecordResponse> whReturnBills = accessor.GetFinishedWhReturnBills();
                list.AddRange(whReturnBills);
            }
            return list;
        }
        /// <summary>
        /// Throws when the return bill key is unknown. It then collects the pallet keys from that
        /// bill's entry rows with _flag = 1 and keeps only the status −2 pallets whose key is among
        /// them. A bill with no entries yields an empty list.
        /// </summary>
        public List<WhPackPallets> GetCGReturnFinishedRecordDetail(string profile, string key)
        {
            List<WhPackPallets> list = new List<WhPackPallets>();
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, this.Lang))
            {
                if (accessor.Get<WhReturnBill>(key).IsNull())
                {
                    throw new Exception(Lang.First(320771, "退货单查询失败。"));
                }
                List<string> palletKeys = accessor.Query<WhReturnBillEntry>("select * from wh_return_bill_entry where parent_key = @key and _flag = 1", new { key }).Select(x => x.PalletKey).ToList();
                List<WhPackPallets> pallets = accessor.GetPallets("", "", "", -2).FindAll(x => palletKeys.Contains(x.Key));
                list.AddRange(pallets);
            }
            return list;
        }
        #endregion

        #region 采购退库 采购退货后退货到5255

        /// <summary>
        /// 库存其他入库单列表
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<ROtherStockinListReturn> GetROtherStockInListReturn(string profile,string billtype)
        {
            // Loads the return stock-in list for the given bill type and fills supplier_name from
            // the supplier whose Id equals supplier_key. When no supplier matches, the name is
            // null.
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang))
            {
                List<ROtherStockinListReturn> rOtherStockinReturns = accessor.GetROtherStockInListReturn(billtype);

                List<RmSuppliers> suppliers = GetSuppliersList();
                foreach (var item in rOtherStockinReturns)
                {
                    item.supplier_name = suppliers.FirstOrDefault(a => a.Id == item.supplier_key)?.Name;
                }
                return rOtherStockinReturns;
            }
        }


        /// <summary>
        /// 库存其他入库单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public ROtherStockinReturn GetROtherStockInReturn(string profile, string key)
        {
            // Returns whatever the accessor yields for the key, with no supplier names added.
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang))
            {
                return accessor.GetROtherStockInReturn(key);
            }
        }

        /// <summary>
        ///  库存其他入库单子表
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<ROtherStockInEntryReturn> GetROtherStockInEntryReturnList(string profile, string key)
        {
            // Fills two names per entry: supplier from supplierCode and agentSupplier from
            // agentSupplierCode, each matched against supplier Ids. Either name is null when no
            // supplier matches.
            using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, Lang))
            {
                List<ROtherStockInEntryReturn> rEntryReturns = accessor.GetROtherStockInEntryReturnList(key);
                List<RmSuppliers> suppliers = GetSuppliersList();
                foreach (var item in rEntryReturns)
                {
                    item.supplier = suppliers.FirstOrDefault(a => a.Id == item.supplierCode)?.Name;
                    item.agentSupplier = suppliers.FirstOrDefault(a => a.Id == item.agentSupplierCode)?.Name;
                }
                return rEntryReturns;
            }
        }

        #endregion
    }
}
