/*
 * Runs the sales-return intake and its reversal for shipped components. ReturnSerials checks the
 * delivery batch, the user and the serials (through SerialsPreCheck), resolves the single source
 * warehouse, and builds a return head with one detail row per serial. When NCC is required, it
 * also builds an NCC sale-out request with negative quantities grouped by supplier code. All of
 * this is written and sent inside one database transaction. DeleteWhSalesReturn removes a return
 * and releases its serials and pallets; ListHead and ListSerial enrich stored rows for display;
 * insertData takes a separate path that builds its request from OA data and hands saving to the
 * accessor.
 */
using Apewer;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using One.Wms.Rm;
using One.Wms.WhDelivery;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms
{
    public class WhSalesReturnService : WhService
    {
        /// <summary>
        /// Each read of this property constructs a new accessor over the current Source and Lang,
        /// so no accessor state carries from one call to the next.
        /// </summary>
        private WhSalesReturnAccessor Dao => new WhSalesReturnAccessor(Source, Lang);

        /// <summary>
        /// 预校验一组组件序列号。
        /// </summary>
        /// <param name="serial_nbr">组件序列号数组。</param>
        /// <exception cref="Exception">未指定序列号、组件已在库内、与发货通知单物料不符或未在已发货组件中找到时抛出。</exception>
        /// <param name="materialCode">发货通知单物料编码；为空时跳过物料校验。</param>
        /// <returns>已发货组件的 <see cref="assembly_status"/> 数组。</returns>
        public assembly_status[] SerialsPreCheck(string[] serial_nbr, string materialCode)
        {
            // Duplicates are dropped first, so a serial submitted twice is checked and counted
            // once; an input of only duplicates of one serial still yields one entry.
            var source = TextUtility.Distinct(serial_nbr);
            if (source.IsEmpty())
                throw new Exception(Lang.First(320702, "未指定组件序列号。"));
            // Sorting the requested serials ascending matches the ascending sort applied to the
            // delivered records below.
            source.Ascend();

            // Serials already recorded as inside the warehouse are rejected before any
            // delivered-serial lookup, so a return can never contain stock that is still held.
            var insideSerials = CheckSerialsInside(source);
            if (insideSerials.NotEmpty())
            {
                // Both branches reject the whole call; they differ only in whether the message
                // lists the serials or gives just their count.
                if (insideSerials.Length >= 10)
                    throw new Exception(Lang.First(320703, "组件【{0}】已经是退货状态。", insideSerials.Join("】【")));
                throw new Exception(Lang.First(320704, "将要退库的组件中有 {0} 块已在库内。", insideSerials.Length.ToString()));
            }

            var outside = Dao.SearchDeliveredSerials(source);
            // The material check runs only when the batch supplies a material code; with an empty
            // code every delivered serial passes regardless of its material.
            if (materialCode.NotEmpty())
            {
                var unmatched = outside.Where(x => x.materialCode != materialCode).ToList();
                if (unmatched.Count > 0)
                {
                    var unmatchedSerials = unmatched.Select(x => x.serial_nbr).ToList().Join(",");
                    throw new Exception(Lang.First(320705, "将要退库的组件中序列号{0}与发货通知单物料不符 。", unmatchedSerials));
                }
            }
            outside.Ascend(x => x.serial_nbr);
            var foundSerials = outside.Select(x => x.serial_nbr).ToArray();
            var notFound = new List<string>(outside.Length);
            // For example, a request of A, B, C that finds delivered records for A and C collects
            // B here, and the error reports 1 missing serial.
            foreach (var item in source)
                if (!foundSerials.Contains(item))
                    notFound.Add(item);
            if (notFound.Count > 0)
                throw new Exception(Lang.First(320706, "在已发货的组件中未找到 {0} 个序列号：{1}", notFound.Count.ToString(), notFound.Join("，")));
            // This catches lookups that return more than one record for a serial: for A, B, C with
            // records A, A, B, C, nothing is missing but 4 differs from 3, so the call fails.
            if (outside.Length != source.Length)
                throw new Exception(Lang.First(320707, "仅存在 {0} / {1} 个组件序列号的信息。", outside.Length.ToString(), source.Length.ToString()));

            return outside;
        }

        /// <summary>
        /// 查出指定序列号有关联的记录。
        /// </summary>
        /// <param name="serial_nbr">组件序列号数组。</param>
        /// <returns>已在库内的组件序列号数组。</returns>
        public string[] CheckSerialsInside(string[] serial_nbr)
        {
            return Dao.CheckSerialsInside(serial_nbr);
        }

        /// <summary>
        /// 查出已发货(待退库)的组件。见 <see cref="WhSalesReturnAccessor.SearchDeliveredSerials(string[])"/>。
        /// </summary>
        /// <param name="serial_nbr">组件序列号数组。</param>
        /// <returns><see cref="assembly_status"/> 数组。</returns>
        public assembly_status[] SearchDeliveredSerials(string[] serial_nbr)
        {
            return Dao.SearchDeliveredSerials(serial_nbr);
        }

        /// <summary>
        /// 按 PalletKey 查出托盘信息。
        /// </summary>
        /// <param name="pallet_key">托盘主键数组。</param>
        /// <returns><see cref="WhPackPallets"/> 数组。</returns>
        public WhPackPallets[] SearchDeliveredPallets(string[] pallet_key)
        {
            return Dao.SearchDeliveredPallets(pallet_key);
        }

        /// <summary>
        /// 退货入库主流程：校验账号/组件 -> 构建 WhSalesReturnHead 与明细 -> 落库并推 NCC 销售退回。
        /// </summary>
        /// <param name="userKey">采购员账号主键。</param>
        /// <param name="serial_nbr">要退库的组件序列号。</param>
        /// <param name="batchKey">发货批次主键。</param>
        /// <param name="bill_date">单据日期。</param>
        /// <returns>新建的退货主表记录。</returns>
        /// <exception cref="Exception">校验不通过或 NCC 调用失败时抛出。</exception>
        public WhSalesReturnHead ReturnSerials(string userKey, string[] serial_nbr,
            string batchKey, string bill_date)
        {
            // Steps run in a fixed order: batch, serial pre-check, user, pallets, warehouse,
            // records, optional NCC payload, then the transactional write.
            Logger.Write("ReturnSerials", "Begin");

            // The batch supplies the material code for the pre-check and the order and batch
            // numbers copied into the head.
            var batch = this.Dao.Get<WhDeliveryBatch>(batchKey, 1);
            if (!batch)
                throw new Exception(Lang.First(320696, "发货批次不存在。"));

            var now = DateTime.Now;
            // The stored bill date comes from the current time through Lucid, and the same value
            // is reused for the NCC head and bodies.
            var billDate = now.Lucid(true, true, true);

            var assemblyList = this.SerialsPreCheck(serial_nbr,
                batch.MaterialCode);

            var user = Poly.Account.GetUser(userKey);
            if (!user)
                throw new Exception(Lang.First(320697, "账号不存在。"));
            // An OA account id is needed only when NCC is required, because it feeds the OA order
            // lookup below.
            if (MeltezaNccClient.Required && user.id.IsEmpty())
                throw new Exception(Lang.First(320698, "不存在对应的 OA 账号。"));

            // The pallet keys of the delivered components drive both the pallet lookup here and
            // the supplier query in the NCC branch.
            var assemblyKeys = assemblyList.Select(x => x.pallet_key).ToArray();
            var insertPallets = this.SearchDeliveredPallets(assemblyKeys);

            var warehouseKeys = TextUtility.Distinct(insertPallets.Select(x => x.warehouse_key));
            // A return must come from a single warehouse, because the head stores one StockKey. If
            // no pallets are found, the first-key lookup below yields nothing and the stock check
            // fails.
            if (warehouseKeys.Length > 1)
                throw new Exception(Lang.First(320699,
                    "退货组件必须由同一仓库发出，当前选择的组件来自 {0} 个仓库。", warehouseKeys.Length.ToString()));

            var rstock = Dao.Get<RStock>(warehouseKeys.FirstOrDefault(), 1);
            if (!rstock)
                throw new Exception(Lang.First(320700, "无法确定发货的仓库。"));

            // The head's Key is read by every detail row below before the head is inserted, so it
            // must already be set when the object is constructed.
            var head = new WhSalesReturnHead
            {
                Created = now.Stamp(),
                Updated = now.Stamp(),
                Profile = this.Profile,
                UserKey = userKey,
                Stamp = now.Stamp(),
                StockKey = rstock.Key,
                BillDate = billDate,
                BatchKey = batch.Key,
                DocNo = batch.ord_no,
                OnlyNo = batch.batch_no,
            };

            var items = assemblyList.Select(x =>
            {
                // Each detail is tied to its component's pallet. A component whose pallet was not
                // returned by the pallet lookup stops the whole build with an exception.
                var pallet = insertPallets.Where(y => y.Key == x.pallet_key).FirstOrDefault();
                if (!pallet)
                    throw new Exception(Lang.First(320701, "组件【{0}】的托盘不存在。", x.serial_nbr ?? ""));

                return new WhSalesReturnSerial
                {
                    Created = now.Stamp(),
                    Updated = now.Stamp(),
                    Profile = this.Profile,
                    Status = 1,
                    HeadKey = head.Key,
                    SerialNbr = x.serial_nbr,
                    SerialKey = x.Key,
                    PalletKey = pallet.Key,
                };
            }).ToArray();

            MeltezaNccClient.SaleOutHead nccHead = null;
            MeltezaNccClient.SaleOutBody[] nccBodies = null;
            // The NCC payload is fully built before the transaction starts, so OA, factory and
            // supplier lookups can fail without touching the database.
            if (MeltezaNccClient.Required)
            {
                var oa = MeltezaOaClient.weavernorth.order_pk(user.id, batch.BillNo,
                    batch.batch_no, batch.htlx, batch.kjddjmid).data;
                var factories = Poly.ListFactory();
                var oaDep = Poly.Business.GetDepartmentById(user.department);
                if (!oaDep)
                    throw new Exception(Lang.First(320708, "账号【{0}】没有 OA 部门。", user.Name));

                var suppliers = Poly.Business.ListSupplier().ToRmSuppliers();
                // The query result is keyed by pallet key, and its value is matched against both
                // factory profiles and supplier ids.
                var profileSupplierCodes = Dao.QueryPalletSupplier(assemblyKeys);

                Dictionary<string, string> supplierCodeByPallet;
                {
                    TextSet sc = new TextSet();
                    foreach (var kvp in profileSupplierCodes)
                    {
                        var factory = factories.Where(x => x.Profile == kvp.Value).FirstOrDefault();
                        var supplier = suppliers.Where(x => x.Id == kvp.Value).FirstOrDefault();
                        // A factory's own supplier code takes precedence; the supplier's Code is
                        // used only when no factory matches the value or the factory has no code.
                        var extCode = factory?.supplier_code ?? supplier?.Code;
                        if (extCode.IsEmpty())
                            throw new Exception(Lang.First(320360, "缺少供应商 NCC 编码。"));
                        sc[kvp.Key] = extCode;
                    }
                    // The resulting map takes each pallet key to an external supplier code and is
                    // read once per detail row below.
                    supplierCodeByPallet = sc.Origin();
                }

                var oaCompanyCode = factories.Where(x => x.Profile == this.Profile).FirstOrDefault()?.oa_companycode;
                if (oaCompanyCode.IsEmpty())
                    throw new Exception(Lang.First(320709, "当前厂区没有配置 OA 厂区编码。"));

                nccHead = new MeltezaNccClient.SaleOutHead(billDate, oaCompanyCode, rstock.Code, user.workcode, oaDep.departmentcode);
                // This counter collects one count per supplier code, so each supplier becomes
                // exactly one NCC body line.
                ObjectSet<long> nccLineCtrl = new ObjectSet<long>(false);
                foreach (var x in items)
                {
                    string code;
                    // A pallet with no code, or an empty one, stops the build, because every line
                    // must name a vendor.
                    if (!supplierCodeByPallet.TryGetValue(x.PalletKey, out code))
                        throw new Exception(Lang.First(320710, "无法确定组件【{0}】的供应商。", x.SerialNbr ?? ""));
                    if (code.IsEmpty())
                        throw new Exception(Lang.First(320710, "无法确定组件【{0}】的供应商。", x.SerialNbr ?? ""));

                    // For example, three serials on pallets mapped to code S1 and two on S2 leave
                    // S1=3 and S2=2 here.
                    nccLineCtrl[code] += 1;
                }

                // Quantities are negated for the return, so the counts S1=3 and S2=2 become bodies
                // with nnum and nshouldnum "-3" and "-2". The source and contract references come
                // from the OA order lookup and are the same on every line.
                nccBodies = nccLineCtrl.Origin().Select(x => new MeltezaNccClient.SaleOutBody
                {
                    cvendorid = x.Key,
                    nnum = (0 - x.Value).ToString(),
                    nshouldnum = (0 - x.Value).ToString(),
                    norigtaxmny = "",
                    clocationid = "",
                    csourcetype = oa.ncc_order_trade,
                    csourcebillbid = oa.ncc_order_body_pk,
                    csourcebillhid = oa.ncc_order_head_pk,
                    csourcetranstype = oa.ncc_order_trade_type,
                    crowno = "",
                    vsourcerowno = oa.ncc_order_crowno,
                    cfirstbillhid = oa.ncc_contract_head_pk,
                    cfirstbillbid = oa.ncc_contract_body_pk,
                    cfirsttype = oa.ncc_contract_trade,
                    cfirsttranstype = oa.ncc_contract_trade_type,
                    vfirstrowno = oa.ncc_contract_crowno,
                    vsourcebillcode = batch.batch_no,
                    vfirstbillcode = batch.ContractNo,
                    dbizdate = billDate
                }).ToArray();
            }

            // The head insert, the bulk copy of details and the NCC call all run inside this one
            // callback, so any exception raised here surfaces inside the transaction.
            Apewer.Source.SourceUtility.InTransaction(Source, (Action)(() =>
            {
                // Insert reports failure as a message rather than throwing, so a non-empty message
                // is turned into an exception to stop the callback.
                var msg = Source.Insert(head);
                if (msg.NotEmpty())
                    throw new SqlException(msg);

                Source.BulkCopy(items);

                if (MeltezaNccClient.Required)
                {
                    var nccResp = MeltezaNccClient.saleoutext.savecheck(nccHead, nccBodies);

                    // The response is bound to the head before the success flag is checked. A bill
                    // code returned by NCC is stored on the head inside the same transaction.
                    var nccBillCode = MeltezaNccClient.SaveBinding(head, nccResp,
                        $"profile = {Profile}");
                    if (nccBillCode.NotEmpty())
                    {
                        Logger.Write("ReturnSerials", "NCC", nccBillCode);
                        Dao.SetHeadBillCode(head.Key, nccBillCode);
                    }

                    var nccRespJson = Json.From(nccResp);
                    if (!nccRespJson)
                        throw new Exception(Lang.First(320151, "调用 NCC 失败：HTTP 响应为空。"));
                    // A response that parses but reports failure raises the NCC message. When the
                    // message is absent, an empty string is substituted.
                    if (nccRespJson["success"] == "false")
                        throw new Exception(Lang.First(320711,
                            "调用 NCC 失败：{0}", nccRespJson["message"] ?? ""));
                }
                return;
            }));

            Logger.Write("ReturnSerials", "Finished");
            return head;
        }

        /// <summary>
        /// 删除退货记录和相关托盘
        /// </summary>
        /// <param name="key">单据主键</param>
        /// <returns>成功返回 null，失败返回错误信息</returns>
        public string DeleteWhSalesReturn(string key)
        {
            // Deletion reports errors as returned strings rather than exceptions; null means every
            // step succeeded.
            WhSalesReturnHead head = Dao.Get<WhSalesReturnHead>(key, 1);
            if (head == null)
                return Lang.First(320621, "单据获取失败。");

            var details = Dao.ListSerialByHeadKey(key).ToList();
            if (details.Count <= 0)
                return Lang.First(320693, "单据无组件信息。");

            // The matching inbound application is located from the head, and a return without one
            // is not deleted.
            WhApply applyInfo = Dao.GetWhApplyFromHead(head);
            if (applyInfo == null)
                return Lang.First(320694, "申请入库单获取失败。");

            // Pallet keys and detail keys are each de-duplicated once, outside the transaction,
            // before the updates use them.
            string[] palletKeys = TextUtility.Distinct(details.Select(x => x.PalletKey.SafeKey(255)));
            string[] salesKeys = TextUtility.Distinct(details.Select(x => x.Key.SafeKey(255)));
            // Inside the transaction each step stops at its first non-empty message and returns it
            // as the method's result. The order is head, detail flags, application, then pallets.
            var ret = Dao.InTransaction(() =>
            {
                // 删除退货单
                string delheadRes = Dao.Delete<WhSalesReturnHead>(head.Key);
                if (delheadRes.NotEmpty())
                    return delheadRes;

                // 释放组件到原始状态
                string aseDetailRes = Dao.updateSalesReturnSerialFlag(salesKeys);
                if (aseDetailRes.NotEmpty())
                    return aseDetailRes;

                // 删除申请单
                string delapplyRes = Dao.Delete<WhApply>(applyInfo.Key);
                if (delapplyRes.NotEmpty())
                    return delapplyRes;

                // 释放托盘到原始状态
                string palletRes = Dao.updatePalletStatus(palletKeys);
                if (palletRes.NotEmpty())
                    return palletRes;

                return null;
            });

            return ret;
        }

        /// <summary>
        /// 列出退货主表记录，按时间倒序，并附带仓库、组件数量和物料编码。
        /// </summary>
        /// <returns>退货主表记录数组。</returns>
        public WhSalesReturnHead[] ListHead()
        {
            // Heads are enriched only when some exist. An empty list is returned as it is, without
            // loading stocks or counts.
            var heads = this.List<WhSalesReturnHead>(1);
            if (heads.NotEmpty())
            {
                // Heads are sorted newest first by Stamp before the lookups are joined in.
                heads.Descend(x => x.Stamp);
                // Stocks, serial counts and material codes are each loaded once for all heads and
                // matched in memory, rather than queried per head.
                var stocks = Dao.Query<RStock>(1);
                var counts = Dao.CountSerials();
                var materialCodes = Dao.HeadMaterialCode();
                foreach (var head in heads)
                {
                    var stock = stocks.FindAll(x => x.Key == head.StockKey).FirstOrDefault();
                    if (stock)
                        head.Stock = stock;

                    // A head with no entry in the counts or material-code maps keeps whatever
                    // default value those properties already hold.
                    if (counts.TryGetValue(head.Key, out var count))
                        head.SerialsCount = count;

                    if (materialCodes.TryGetValue(head.Key, out var code))
                        head.materialCode = code;
                }
            }
            return heads;
        }

        /// <summary>
        /// 列出退货单的组件明细，并附带组件和托盘信息。
        /// </summary>
        /// <param name="headKey">退货主表主键。</param>
        /// <returns>退货组件明细数组。</returns>
        public WhSalesReturnSerial[] ListSerial(string headKey)
        {
            var serials = Dao.ListSerial(headKey);
            if (serials.IsEmpty())
                return serials;

            // Components and pallets are each fetched in one batch by key and then attached to the
            // details by matching keys.
            var asm = Source.Get<assembly_status>(serials.Select(x => x.SerialKey).ToArray(), 1);
            var pls = Source.Get<WhPackPallets>(serials.Select(x => x.PalletKey).ToArray(), 1);
            foreach (var serial in serials)
            {
                // When no matching component or pallet is found, FirstOrDefault leaves the
                // property null.
                serial.Serial = asm.FindAll(x => x.Key == serial.SerialKey).FirstOrDefault();
                serial.Pallet = pls.FindAll(x => x.Key == serial.PalletKey).FirstOrDefault();
            }

            return serials;
        }

        /// <devdoc>
        ///     <para>插入wy_in_asm_save_apply 表 </para>
        /// </devdoc>
        public string insertapply(string applyId, string fectory_oem, string nick, string name, string docNo = "", string onlyNumber = "", string supplierKey = "", string detailKey = "")
        {
            // Forwards all arguments unchanged to the accessor and returns its result string.
            return Dao.insertwyapply(applyId, fectory_oem, nick, name, docNo, onlyNumber, supplierKey, detailKey);
        }

        /// <devdoc>
        ///     <para>  动态获取表头参数和表体参数 </para>
        /// </devdoc>
        public string insertData(List<assembly_status_out> model, string applyid, string userid, string username, string docNo, string onlyNumber, string supplierKey, string detailKey, string htlx, string kjddjmid, string billDate, string stock, string location)
        {
            //对接OA 参数获取
            //采购员
            var OAUSer = Poly.Account.GetUser(userid);
            // The business service and the poly service are scoped by using blocks, and the stock
            // accessor is released in the finally block below, on every return path.
            using (MesGroup.Business.Service bs = new MesGroup.Business.Service())
            {
                //oa部门编码
                string oaBusinessDepCode = bs.GetDepartmentById(OAUSer.department)?.departmentcode;

                MesGroup.Poly.Factory factoryInfo;
                RmSuppliers[] allsuppliers = null;
                using (MesGroup.Poly.Service pservice = new MesGroup.Poly.Service())
                {
                    factoryInfo = pservice.GetFactory(Profile);
                    // A missing factory ends the call with a message before any stock or batch
                    // lookup.
                    if (factoryInfo.IsNull())
                        return Lang.First(320072, "未获取到基地信息");

                    allsuppliers = pservice.Business.ListSupplier().ToRmSuppliers();
                }

                ///NCC参数获取
                int totalCount = 0;
                var r = new RmStockAccessor(factoryInfo.Profile, Lang);
                try
                {
                    // The stock list is read as a single large page so that the chosen stock id
                    // can be mapped to its code for the NCC head.
                    var listStock = r.GetStockList(1, 99999, "false", ref totalCount);

                    WhDeliveryAccessor dao = new WhDeliveryAccessor(Source, Lang);
                    var batchinfo = dao.GetBatchBykey(detailKey);
                    if (batchinfo.IsNull())
                        return Lang.First(320354, "无批次信息");
                    // The salesperson recorded on the batch (ywy) supplies the business department
                    // used for toubucode and pk_org.
                    var batchManger = Poly.Account.GetUserByCode(batchinfo.ywy);
                    var busDep = bs.GetDepartmentById(batchManger?.department);

                    // When OA is not required, this stays an empty object and is passed on to the
                    // save step in that form.
                    object reqnccData = new object();
                    if (MeltezaOaClient.Required)
                    {

                        //获取oa 冻结参数
                        Json OAInfo = null;
                        // Any exception from the OA call is swallowed and leaves OAInfo null,
                        // which the check below turns into an error naming the document and batch.
                        // A status other than "1" instead returns the OA message directly.
                        try
                        {
                            var resOA = Json.From(MeltezaOaClient.FlowGet("/api/weavernorth/mes/pk/order_pk", OAUSer.id.ToString(), "orderNo", docNo, "onlyNo", onlyNumber, "htlx", htlx, "kjddjmid", kjddjmid));
                            if (Json.From(resOA["data"])["status"] != "1")
                                return Json.From(resOA["data"])["msg"];

                            OAInfo = Json.From(resOA["data"]);
                        }
                        catch
                        {
                        }
                        if (!OAInfo)
                            throw new Exception(Lang.First(320357, "发货通知单【{0}】【{1}】从 OA 获取发货批次行号信息失败。", docNo ?? "", onlyNumber ?? ""));

                        #region ncc 参数封装
                        var head = new
                        {
                            billtype = "001",
                            cdispatcherid = OAUSer.workcode ?? "", //人员编码
                            csrcwhcode = listStock.Find(x => x.Id == stock).Code ?? "",//调出仓库编码
                            vtrancode = factoryInfo.oa_companycode ?? "",//成本域编码
                            cdeptid = batchManger?.workcode ?? "", //业务员
                            toubucode = busDep?.departmentcode ?? "",//业务部门
                            pk_org = busDep?.departmentcode ?? "",//业务组织编码
                            cbill_type = "4C-Cxx-01",//交易类型
                            cbiller = OAUSer.workcode ?? "",//制单人
                            sourcebillcode = "2",
                            dbilldate = billDate ?? "", //订单日期
                            dapprovedate = billDate ?? "",//审核日期
                            dbizdate = billDate ?? "",
                            cdeptid_v = OAUSer.workcode ?? "",
                            cbiller_v = OAUSer.workcode ?? "",//收货人
                        };

                        // The quantity is the negated row count, so 5 submitted components give
                        // nnum and nshouldnum of -5 in a single body line.
                        var body = new
                        {
                            cbrowid = "",
                            cfreezerowid = "",
                            csourcetype = OAInfo["ncc_order_trade"] ?? "",
                            csourcebillbid = OAInfo["ncc_order_body_pk"] ?? "",
                            nnum = model.Count * -1,
                            csourcebillhid = OAInfo["ncc_order_head_pk"] ?? "",
                            csourcetranstype = OAInfo["ncc_order_trade_type"] ?? "",
                            crowno = "",
                            cvendorid = allsuppliers.Where(x => x.Id == supplierKey).FirstOrDefault().Code ?? "",//供应商编码
                            vsourcerowno = OAInfo["ncc_order_crowno"] ?? "",
                            nshouldnum = model.Count * -1,
                            cfirstbillhid = OAInfo["ncc_contract_head_pk"] ?? "",
                            cfirstbillbid = OAInfo["ncc_contract_body_pk"] ?? "",
                            cfirsttype = OAInfo["ncc_contract_trade"] ?? "",
                            cfirsttranstype = OAInfo["ncc_contract_trade_type"] ?? "",
                            vfirstrowno = OAInfo["ncc_contract_crowno"] ?? "",
                            vsourcebillcode = batchinfo.batch_no ?? "", //来源单据号
                            vfirstbillcode = batchinfo.ContractNo ?? "",//合同号
                            dbizdate = billDate ?? "" //转售日期

                        };
                        #endregion

                        // The request pairs one head with a one-element body array.
                        reqnccData = new { head = head, body = new object[] { body } };

                    }

                    #region 转库数据校验
                    //校验
                    var model1 = new WhSalesReturnHead();
                    model1.UserKey = userid;
                    model1.Stamp = DateTime.Now.Stamp();
                    model1.StockKey = stock;
                    model1.BillDate = billDate;
                    model1.BillCode = applyid;
                    model1.Profile = factoryInfo.Profile;
                    model1.DocNo = batchinfo.ord_no ?? "";  //采购订单
                    model1.OnlyNo = batchinfo.batch_no ?? "";
                    model1.BatchKey = detailKey;

                    //验证是否有托盘已经入库
                    foreach (var item in model.GroupBy(x => x.pallet_nbr).ToList())
                    {
                        // Rows are grouped by pallet number, and each group key is used as the
                        // pallet lookup key. A pallet with status 2 and Flag 1 rejects the whole
                        // import.
                        var pallet = Dao.Get<WhPackPallets>(item.Key, 1);
                        if (!pallet.IsNull() && pallet.status == 2 && pallet.Flag == 1)
                        {
                            return Lang.First(320410, "托盘【{0}】当前已经在仓库，不能重复导入", pallet.pallet_nbr);
                        }
                    }



                    #endregion

                    #region 获取工单信息
                    List<WoInfo> workOrders = new List<WoInfo>();

                    // Work orders are looked up only for three named profiles; for every other
                    // profile an empty list is passed to the save step.
                    if (Array.IndexOf(new string[] { "蠡县英利", "telratra", "tordedor" }, factoryInfo.Profile) > -1)
                    {
                        string[] woNos = TextUtility.Distinct(model.Select(x => x.workorder));

                        using (var pDao = new PolyAccessor(factoryInfo.Profile))
                        {
                            workOrders = pDao.GetWorkOrdersInfo(woNos);
                            // For example, three distinct work-order numbers with only two found
                            // return the error instead of saving.
                            if (workOrders.Count != woNos.Count())
                            {
                                return Lang.First(320868, "录入数据中工单号有不存在的情况，请检查");
                            }
                        }
                    }
                    #endregion

                    //保存数据
                    return Dao.SaveOutWarehouseData(model, workOrders, applyid, userid, username, reqnccData, stock, location, batchinfo.MaterialCode, model1, batchinfo);
                }
                finally
                {
                    ((IDisposable)r).Dispose();
                }
            }
        }

        /// <devdoc>
        ///     <para> 更新托盘绑定表获取锁 </para>
        /// </devdoc>
        public string updateapply(string applyId)
        {
            // Forwards the application id to the accessor and returns its result string unchanged.
            return Dao.updatewyapply(applyId);
        }
    }
}
