/*
 * Marks one container as delivered and pushes the shipment to whichever external systems are
 * enabled. It checks the container's status and reads its pallet contents from the warehouse
 * database, grouped by material, order, unit, warehouse and supplier. When OA is required, it
 * fetches source and contract references from OA. If NCC is also required, it posts either one
 * general-out document for gift batches, or one sales-out document per warehouse, each followed by
 * an OA gate-pass workflow. The Velvetor, VelriVex and Jalvirio ERP services are then called, and
 * collected bill codes plus all status changes are written inside one transaction.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.VelriVex;
using One.MesGroup.Velvetor;
using One.MesGroup.Poly;
using One.MesGroup.Jalvirio;
using One.Wms.Rm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.WhDelivery
{

    public partial class WhDeliveryService : WhService
    {

        /// <summary>
        /// Returns null on success or on a repeated request, and a message when a handled step
        /// fails. Validation failures in the NCC, Velvetor and Jalvirio sections throw instead.
        /// outTime is used as text: its first ten characters become the gate-pass date, and it is
        /// parsed to a DateTime for Velvetor. creatorid resolves the acting user and is stamped on
        /// every status log entry.
        /// </summary>
        public string SetContainerDeliveredCore(WhContainer container, string creatorid, string outTime, string profile)
        {
            Logger.Write("成品销售出库", container?.Key, container?.Code, "开始设置柜的状态为已发货。");
            // The log call above uses null-conditional access, so the start of a request for a
            // missing container is still recorded before this rejection.
            if (container == null)
            {
                return Lang.First(320343, "指定的柜不存在。");
            }

            // ----------------------------
            //
            // 检查
            //
            // ----------------------------
            switch ((WhContainerStatus)container.Status)
            {
                // These statuses are the ones a container may move to delivered from; execution
                // falls through to the checks and external calls below.
                case WhContainerStatus.已装柜:
                case WhContainerStatus.已出货未上报:
                case WhContainerStatus.NCC出库被阻拦:
                case WhContainerStatus.已装车:
                case WhContainerStatus.销售出库中:
                    break;
                case WhContainerStatus.已发货:
                    return null; // 重复请求，静默成功返回，保证处理流程结束。
                // Any other status is rejected before any database query or external call is made.
                default:
                    return Lang.First(320346, "当前不支持修改状态。");
            }

            // ----------------------------
            //
            // 获取柜内托盘与组件数据
            //
            // ----------------------------
            var sql = $@"
select
    x.materialCode, x.sale_order,x.workorder,
    x.cunitid, x.vchangerate, x.castunitid,
    x.code, x.supplier, 
    count(*) as [count]
from (
    select
        d.serial_nbr, d.materialCode, d.sale_order,d.workorder,
        e.cunitid, e.vchangerate, e.castunitid,
        f.code, 
        case                                                                                -- 供应商
            when g.supplier_key is not null and g.supplier_key <> '' then g.supplier_key    -- 优先使用申请单中的供应商
            when h.local_factory is not null then h.local_factory                           -- 托盘来自移库
            when g._profile is not null then g._profile                                     -- 使用申请单的厂区（MES 申请入库）
        end as supplier
    from wh_container a
    left join wh_combine b on a._key = b.container_key
    left join wh_pack_pallets c on c._key = b.pallet_key
    left join wh_assembly_status d on d.pallet_key = c._key and d._flag = 1
    left join rm_material e on d.materialCode = e.Code
    left join rm_stock f on c.warehouse_key = f._key
    left join wh_apply g on g.applyid = c.applyId
    left join wh_cr_movepallet_log h on h._key = c.cr_key
    where a._flag = 1 and b._flag = 1 and a.code = '{container.Code?.Replace("'", "''")}'
) x
group by
    x.materialCode, x.sale_order,x.workorder,
    x.cunitid, x.vchangerate, x.castunitid,
    x.code, x.supplier
";
            // Each element is one group from the query above. count(*) counts the joined rows of
            // that group, so three active assembly rows of one material, order, work order, unit,
            // warehouse and supplier become one element with count 3. The supplier column takes
            // the apply's supplier key if non-empty, else the move log's local factory, else the
            // apply's profile, and is null when none exists. Single quotes in the container code
            // are doubled before being inlined.
            PalletData[] palletCollect = null;
            One.MesGroup.Poly.Factory factory = null;
            List<One.MesGroup.Poly.Factory> factorys = null;
            RmSuppliers[] suppliers = null;
            using (var service = new One.MesGroup.Poly.Service())
            {
                // The factory comes from the service's Profile property. factorys keeps every
                // factory so that supplier values which are factory profiles can later be mapped
                // to a company code.
                factory = service.GetFactory(Profile);
                factorys = service.ListFactory().ToList();
                if (factory.IsNull())
                {
                    return Lang.First(320072, "未获取到基地信息");
                }

                // The supplier master list serves as the fallback source of a supplier's NCC code
                // when the supplier is not a factory.
                suppliers = service.Business.ListSupplier(false, true).ToRmSuppliers();
                // The pallet query runs against the factory's own warehouse database, not the
                // default data source.
                using (var conn = service.GetSource(factory.WhDB).Connect())
                {
                    // 取出托盘信息
                    var palletList = conn.Query<PalletData>(sql);
                    if (palletList.IsNull())
                    {
                        return Lang.First(320073, "未获取到托盘数据");
                    }
                    palletCollect = palletList.ToArray();
                }
            }

            // Collects update statements for wh_delivery_batch recording the NCC result. They run
            // after the transaction, or immediately when the gift posting fails and the method
            // returns early.
            string reaultSql = "";

            // 通过 userId 获取 workcode
            var user = new One.MesGroup.Account.Service().GetUser(creatorid, false);
            // The using declaration keeps this service alive until the method exits.
            using var buss = new One.MesGroup.Business.Service();
            {
                var departmentcode = buss.GetDepartmentById(user.department)?.departmentcode;
            }

            // ----------------------------
            //
            // OA 单据
            //
            // ----------------------------

            WhContainer containerInfo = null;
            // These stay null unless OA is required. The NCC and gate-pass code that dereferences
            // them sits inside the same OA block, so they are always loaded where used.
            WhDeliveryBatch batch = null;
            WhDeliveryOrder deliveryOrder = null;
            WhTransport transport = null;
            if (MeltezaOaClient.Required)
            {
                // The container is reloaded by code to obtain its batch key, which leads in turn
                // to the batch and its delivery order.
                containerInfo = Dao.GetContainerByCode(container.Code);
                if (containerInfo.IsNull())
                {
                    return Lang.First(320353, "无柜号信息");
                }
                batch = Dao.GetBatchBykey(containerInfo.BatchKey);
                if (batch.IsNull())
                {
                    return Lang.First(320354, "无批次信息");
                }
                deliveryOrder = Dao.GetDeliverOrderBykey(batch.ord_key);
                if (deliveryOrder.IsNull())
                {
                    return Lang.First(320355, "无发货单信息");
                }
                // Logistics data is looked up by container key. It supplies plate, driver name and
                // phone for the gate pass.
                transport = Dao.GetTransportBykey(containerInfo.Key);
                if (transport.IsNull())
                {
                    return Lang.First(320356, "无物流信息");
                }
            }

            // ----------------------------
            //
            // NCC 单据回传 bill_code
            // 默认是 null，如果有值，则最后会回填到柜的单据号
            //
            // ----------------------------
            string setBillCode = null;

            // 追加到柜单据号的单据号
            List<string> appendBillCodes = new();

            // 对接返回的实际发货的柜与托盘，后续状态更新优先基于该结果
            WhContainer[] jalvirioDeliveredContainers = null;
            // Both arrays remain null unless the Jalvirio service assigns them. Null makes the
            // transaction fall back to updating this container and its own pallets.
            WhPackPallets[] jalvirioDeliveredPallets = null;

            // ----------------------------
            //
            // 生成后续需要的参数值
            //
            // ----------------------------
            if (MeltezaOaClient.Required)
            {
                Json headData = null;
                // Any exception from the OA call or from JSON parsing is swallowed here, leaving
                // headData null, which the check below turns into a thrown exception.
                try
                {
                    Logger.Write("成品销售出库", container?.Key, container?.Code, "调用 OA 获取发货通知来源单据、源头单据信息。");
                    string headInfoResult = MeltezaOaClient.FlowGet("/api/weavernorth/mes/pk/order_pk",
                        user.id.ToString(),
                        "orderNo", deliveryOrder.ord_no,
                        "onlyNo", batch.batch_no,
                        "htlx", batch.htlx,
                        "kjddjmid", batch.kjddjmid);
                    Logger.Write("成品销售出库", container?.Key, container?.Code, "收到 OA 返回的来源单据、源头单据信息。");

                    var headInfo = Json.From(headInfoResult);
                    // An OA reply whose data.status is not "1" returns OA's own msg text as the
                    // result, without throwing.
                    if (Json.From(headInfo["data"])["status"] != "1")
                    {
                        return Json.From(headInfo["data"])["msg"];
                    }

                    headData = Json.From(headInfo["data"]);
                }
                catch
                {

                }
                // Reached with a null headData when the OA call or parsing failed; this is
                // reported as an exception naming the order and batch numbers.
                if (!headData)
                {
                    throw new Exception(Lang.First(320357, "发货通知单【{0}】【{1}】从 OA 获取发货批次行号信息失败。", deliveryOrder.ord_no ?? "", batch.batch_no ?? ""));
                }

                Logger.Write("成品销售出库", container?.Key, container?.Code, "开始解析 OA 返回的来源单据、源头单据信息。");
                // The order values describe the source bill and the contract values the first
                // bill. They are copied into every sales-out body line, and orderBodyPk also goes
                // into each gate-pass detail row.
                string orderHeadPk = headData["ncc_order_head_pk"];
                string orderBodyPk = headData["ncc_order_body_pk"];
                string orderCrowNo = headData["ncc_order_crowno"];
                string orderTrade = headData["ncc_order_trade"];
                string orderTradeType = headData["ncc_order_trade_type"];
                string contractHeadPk = headData["ncc_contract_head_pk"];
                string contractBodyPk = headData["ncc_contract_body_pk"];
                string contractCrowNo = headData["ncc_contract_crowno"];
                string contractTrade = headData["ncc_contract_trade"];
                string contractTradeType = headData["ncc_contract_trade_type"];
                Logger.Write("成品销售出库", container?.Key, container?.Code, "OA 返回的来源单据、源头单据信息解析完成。");

                // NCC posting is nested inside the OA block, so it happens only when both clients
                // are required.
                if (MeltezaNccClient.Required)
                {
                    // Distinct warehouse codes of all grouped rows; the gift branch uses only the
                    // first, while the sales branch creates one document per code.
                    var stocks = TextUtility.Distinct(palletCollect.Select(x => x.Code));
                    // Gift batches (IsGift == 1) are posted as a general outbound document instead
                    // of a sales outbound.
                    if (batch.IsGift == 1)
                    {
                        // 赠品走其他出库
                        var bodies = new List<object>();
                        // One body line per grouped row, using the row's qty for both main and
                        // assistant quantity and carrying the sale order and work order in the
                        // user-defined fields.
                        foreach (var pallet in palletCollect)
                        {
                            bodies.Add(new
                            {
                                nnum = pallet.qty.ToString(),
                                cmaterialvid = pallet.materialCode,
                                vbatchcode = "",
                                cunitid = pallet.cunitid,
                                castunitid = pallet.castunitid,
                                vchangerate = pallet.vchangerate,
                                nassistnum = pallet.qty.ToString(),
                                dbizdate = outTime,
                                vbdef1 = pallet.sale_order.ToString(),
                                vbdef2 = pallet.workorder.ToString()
                            });
                        }
                        // A single document is sent whose warehouse is the first distinct code, or
                        // null when there are no rows.
                        var input = new object[] {
                            new
                            {
                                head = new
                                {
                                    pk_group = "001",
                                    cwarehouseid = stocks.First((string)null),
                                    pk_org = factory.oa_companycode,
                                    dbilldate = outTime,
                                    vnote = "",
                                    fbillflag = "2",
                                    dmakedate = outTime,
                                    cdptid = "",
                                    billmaker = user.workcode,
                                    cbizid = "",
                                    vdef1 = "",
                                    vdef2 = "",
                                    creationtime = outTime,
                                    ctrantypeid = "4I-Cxx-01",
                                    taudittime = outTime,
                                    approver = "",
                                    dauditdate = outTime
                                },
                                body = bodies.ToArray()
                            }
                        };
                        var response = new MeltezaNccClient().PostJson("/nccloud/api/ic/generaloutext/savesign", input);
                        // Response bindings are saved before the response is checked. The
                        // container binding's return value becomes setBillCode, which the
                        // transaction writes into the container's bill code.
                        MeltezaNccClient.SaveBinding<WhDeliveryBatch>(deliveryOrder?.Key, response, "Profile = " + Profile);
                        setBillCode = MeltezaNccClient.SaveBinding<WhContainer>(container, response, "Profile = " + Profile);
                        var responseJson = Json.From(response);
                        // An empty or unparsable response returns an error; bindings saved above
                        // are kept.
                        if (!responseJson)
                        {
                            return Lang.First(320151, "调用 NCC 失败：HTTP 响应为空。");
                        }
                        // On an NCC failure the error text and NccResult=3 are written at once,
                        // because the method returns before the deferred write-back. A failure of
                        // that write is only logged.
                        if (responseJson["success"] == "false")
                        {
                            Logger.Write("出货对接NCC", "/nccloud/api/ic/generaloutext/savesign", Json.From(input, false, -1, false).ToString(), responseJson["message"].ToString());
                            reaultSql += $"update wh_delivery_batch set NccErrMsg = '{responseJson["message"].ToString()?.Replace("'", "''")}',NccResult=3 where _key='{deliveryOrder.Key}'; ";
                            try
                            {
                                Execute(reaultSql);
                            }
                            catch (Exception ex)
                            {
                                Logger.Write("NCC保存回写失败", ex.Message);
                            }
                            return responseJson["message"].ToString();
                        }

                        string billNo = "";
                        string parseError = "";
                        // The type name in the response is rewritten so the deserializer maps the
                        // header into the icMaterialOutHeadVO property. A parse failure is kept in
                        // parseError instead of aborting the delivery.
                        try
                        {
                            billNo = Json.DeserializeArray<iccData>(responseJson["data"].ToString().Replace("ic.GeneralOutHeadVO", "icMaterialOutHeadVO"), false).First((iccData)null)?.icMaterialOutHeadVO?.vbillcode ?? "";
                        }
                        catch (Exception ex)
                        {
                            parseError = ex.Message;
                        }
                        // Success is recorded as NccResult=2 with the bill number and any parse
                        // error. The statement is deferred and runs after the transaction.
                        reaultSql += $"update wh_delivery_batch set  _updated = {DateTime.Now.Stamp()}, NccReturnNO = '{billNo.Replace("'", "''")}',NccResult=2,NccErrMsg = '{parseError?.Replace("'", "''")}' where _key='{deliveryOrder.Key}'; ";
                    }
                    else
                    {
                        // 按仓库生成销售出库单
                        var heads = new Dictionary<string, object>();
                        // Both maps are keyed by warehouse code; each key becomes one sales-out
                        // document with its own head and body lines.
                        var bodies = new Dictionary<string, List<object>>();
                        // Every row is validated before any NCC call. A missing warehouse or
                        // supplier therefore throws before anything is posted.
                        foreach (var pallet in palletCollect)
                        {
                            if (pallet.Code.IsEmpty())
                            {
                                throw new Exception(Lang.First(320358, "无法确定所有托盘所在的仓库，需要检查托盘信息。"));
                            }
                            if (pallet.Supplier.IsEmpty())
                            {
                                throw new Exception(Lang.First(320359, "无法确定所有组件的供应商，需要检查组件信息。"));
                            }
                        }

                        // The salesman is resolved from the batch's ywy code. Their department
                        // code fills both department fields, and becomes empty when the user or
                        // department is not found.
                        var salesman = Poly.Account.GetUserByCode(batch.ywy);
                        var salesmanDepartment = Poly.Business.GetDepartmentById(salesman?.department);
                        foreach (var stock in stocks)
                        {
                            heads.Add(stock, new
                            {
                                pk_group = "001",
                                cwhsmanagerid = user.workcode ?? "",
                                cwarehouseid = stock,
                                pk_org = factory.oa_companycode ?? "",
                                cbizid = batch.ywy ?? "",
                                cdptid = salesmanDepartment?.departmentcode ?? "",
                                cdptvid = salesmanDepartment?.departmentcode ?? "",
                                ctrantypeid = "4C-Cxx-01",
                                billmaker = user.workcode ?? "",
                                fbillflag = "2",
                                dbilldate = outTime ?? "",
                                dmakedate = outTime ?? "",
                                creationtime = outTime ?? "",
                                creator = user.workcode ?? "",
                                approver = user.workcode ?? ""
                            });
                            bodies.Add(stock, new List<object>());

                            // Rows in this warehouse are grouped by supplier so the supplier code
                            // is resolved once per group.
                            foreach (var kvp in palletCollect.Where(x => x.Code == stock).Group(x => x.Supplier))
                            {
                                // A supplier value equal to a factory profile, such as a pallet
                                // moved from another base, uses that factory's company code.
                                // Otherwise the supplier master entry with matching Id supplies
                                // its Code, and having neither throws.
                                var supplierFactory = factorys.Find(x => x.Profile == kvp.Key);
                                var supplier = CollectionUtility.FindAll(suppliers, x => x.Id == kvp.Key).First((RmSuppliers)null);
                                var supplierCode = supplierFactory?.oa_companycode ?? supplier?.Code;
                                if (supplierCode.IsEmpty())
                                {
                                    throw new Exception(Lang.First(320360, "缺少供应商 NCC 编码。"));
                                }

                                // Each grouped row becomes one body line whose should-ship and
                                // actual quantities are both the row's count.
                                foreach (var pallet in kvp.Value)
                                {
                                    bodies[stock].Add(new
                                    {
                                        cmaterialvid = "",
                                        vbatchcode = "",
                                        vsourcetype = orderTrade ?? "",
                                        csourcebillbid = orderBodyPk ?? "",
                                        nshouldnum = pallet.Count.ToString(),
                                        csourcebillhid = orderHeadPk ?? "",
                                        vsourcetrantype = orderTradeType ?? "",
                                        vnotebody = "",
                                        cvendorid = supplierCode ?? "",
                                        vsourcerowno = orderCrowNo ?? "",
                                        nnum = pallet.Count.ToString(),
                                        cfirstbillhid = contractHeadPk ?? "",
                                        cfirstbillbid = contractBodyPk ?? "",
                                        vfirsttype = contractTrade ?? "",
                                        vfirsttrantype = contractTradeType ?? "",
                                        vfirstrowno = contractCrowNo ?? "",
                                        vbdef1 = batch.batch_no ?? "",
                                        vbdef2 = batch.ContractNo ?? "",
                                        dbizdate = outTime ?? ""
                                    });
                                }
                            }
                        }

                        // Warehouses are posted one after another. A failure at a later warehouse
                        // returns after earlier warehouses' NCC documents and OA gate passes were
                        // already created, and the transaction below does not run.
                        foreach (var stock in heads.Keys)
                        {
                            var input = new { head = heads[stock], body = bodies[stock].ToArray() };
                            Logger.Write("成品销售出库", container?.Key, container?.Code, "调用 NCC 成品销售出库。", Json.From(input, false, -1, false)?.ToString());
                            var response = new MeltezaNccClient().PostJson("/nccloud/api/ic/saleoutext/savecheck", input);
                            Logger.Write("成品销售出库", container?.Key, container?.Code, "收到 NCC 成品销售出库。", response);
                            MeltezaNccClient.SaveBinding<WhDeliveryBatch>(deliveryOrder?.Key, response, "Profile = " + Profile);
                            // The bill code bound for this warehouse is collected for appending to
                            // the container's bill code in the transaction.
                            var billCode = MeltezaNccClient.SaveBinding<WhContainer>(container, response, "Profile = " + Profile);
                            var responseJson = Json.From(response);
                            if (!responseJson)
                            {
                                return Lang.First(320151, "调用 NCC 失败：HTTP 响应为空。");
                            }
                            if (responseJson["success"] == "false")
                            {
                                Logger.Write("出货对接NCC", "/nccloud/api/ic/saleoutext/savecheck", Json.From(input, false, -1, false).ToString(), responseJson["message"].ToString());
                                appendBillCodes.Add(billCode);
                                return responseJson["message"].ToString();
                            }
                            // The gate-pass header: jd takes the second underscore-separated part
                            // of the factory's OA code, so "A_B" gives "B". ckrq keeps the first
                            // ten characters of outTime. lx is delivery_type minus one, so type 2
                            // is sent as "1".
                            appendBillCodes.Add(billCode);

                            // 出门证主表
                            var mainData = new object[] {
                                new { fieldName = "sqr", fieldValue = user.id.ToString() },
                                new { fieldName = "sqdw", fieldValue = user.subcompanyid1.ToString() },
                                new { fieldName = "sqbm", fieldValue = user.department.ToString() },
                                new { fieldName = "jd", fieldValue = factory.oa_code.Split("_")[1] },
                                new { fieldName = "ckrq", fieldValue = outTime.Substring(0, 10) },
                                new { fieldName = "clmc", fieldValue = transport.AutoPlate },
                                new { fieldName = "sjxm", fieldValue = transport.DriverName },
                                new { fieldName = "lxdh", fieldValue = transport.DriverPhone },
                                new { fieldName = "sfzh", fieldValue = "" },
                                new { fieldName = "ckdh", fieldValue = container.Code },
                                new { fieldName = "lx", fieldValue = (deliveryOrder.delivery_type - 1).ToString() },
                                new { fieldName = "sfnbjy", fieldValue = "0" },
                                new { fieldName = "ck", fieldValue = stock },
                                new { fieldName = "nccdjh", fieldValue = billCode ?? "" },
                            };

                            // 出门证明细
                            var detailRecords = new List<object>();
                            // One detail row per sales-out body line. The type names are rewritten
                            // so the body array maps into icMaterialOutBodyVO. slzw multiplies the
                            // line's invoice quantity by batch.Power, so 20 × 550 gives 11000. The
                            // header ids are found by searching the whole response.
                            foreach (var bodyVO in Json.DeserializeArray<iccData>(responseJson["data"].ToString().Replace("ic.SaleOutHeadVO", "icMaterialOutHeadVO").Replace("ic.SaleOutBodyVO", "icMaterialOutBodyVO"), false).First((iccData)null)?.icMaterialOutBodyVO)
                            {
                                var fields = new object[] {
                                    new { fieldName = "khmc", fieldValue = batch.CustomerCode ?? "" },
                                    new { fieldName = "hwbh", fieldValue = batch.MaterialCode },
                                    new { fieldName = "hwmc", fieldValue = batch.DiscripTionOfGoods },
                                    new { fieldName = "slzw", fieldValue = (int.Parse(bodyVO?.ninvoicenum ?? "0") * batch.Power).ToString() },
                                    new { fieldName = "slk", fieldValue = bodyVO?.ninvoicenum ?? "0" },
                                    new { fieldName = "fhtzdh1", fieldValue = deliveryOrder.ord_no },
                                    new { fieldName = "hth", fieldValue = batch.ContractNo },
                                    new { fieldName = "ddzj", fieldValue = orderBodyPk },
                                    new { fieldName = "xsckdbtzj", fieldValue = responseJson?.FindText("cgeneralhid") ?? "" },
                                    new { fieldName = "xsckdbtzj1", fieldValue = bodyVO?.cgeneralbid ?? "" },
                                    new { fieldName = "xsckdjylx", fieldValue = responseJson?.FindText("vtrantypecode") ?? "" },
                                    new { fieldName = "onlynum", fieldValue = batch.batch_no ?? "" },
                                    new { fieldName = "htlx", fieldValue = batch.htlx ?? "" },
                                    new { fieldName = "kjddjmid", fieldValue = batch.kjddjmid ?? "" },
                                };
                                detailRecords.Add(new
                                {
                                    recordOrder = "0",
                                    workflowRequestTableFields = Json.From(fields, false, 3, true)
                                });
                            }
                            // The detail rows are wrapped as records of the form's detail table
                            // and serialized together with the header into the workflow request.
                            var detailData = new object[] {
                                new
                                {
                                    tableDBName = "formtable_main_310_dt1",
                                    workflowRequestTableRecords = Json.From(detailRecords.ToArray(), false, 3, true)
                                }
                            };

                            // 触发出门证生成
                            Logger.Write("成品销售出库", container, "开始调用OA出门证信息。");
                            // Creates an OA workflow request on form 95 titled with the container
                            // code. The NCC document for this warehouse already exists when this
                            // runs.
                            var scdk = MeltezaOaClient.FlowPost("/api/workflow/paService/doCreateRequest",
                                user.id.ToString(),
                                95, // 档案表单 ID
                                container.Code.ToString(), //档案标题
                                mainData,
                                detailData,
                                (object)null);
                            Logger.Write("成品销售出库", container, "开始解析流程建模的响应。");
                            // Any response code other than SUCCESS returns an error, leaving the
                            // already saved NCC document in place.
                            if (Json.From(scdk)["code"] != "SUCCESS")
                            {
                                return Lang.First(320080, "OA参数传递失败");
                            }
                        }
                    }
                }
            }

            // ----------------------------
            //
            // 调 ERP 出库单接口
            //
            // ----------------------------
            if (One.MesGroup.Velvetor.ErpService.Required)
            {
                // Velvetor needs a workcode and a parsable ship time. These checks throw rather
                // than return, unlike the OA checks.
                if (user == null)
                {
                    throw new Exception(Lang.First(320361, "没有对当前操作指定账号。"));
                }
                if (user.workcode.IsEmpty())
                {
                    throw new Exception(Lang.First(320362, "当前的操作账号没有 workcode 信息。"));
                }

                if (outTime.IsEmpty())
                {
                    throw new Exception(Lang.First(320363, "没有指定确认出货时间。"));
                }

                // TryParse uses the current culture, so outTime must be in a format that culture
                // accepts.
                if (!DateTime.TryParse(outTime, out var time))
                {
                    throw new Exception(Lang.First(320364, "无法解析出货时间，请检查格式。"));
                }
                var velvetorErp = new One.MesGroup.Velvetor.ErpService(Poly, factory, Dao.Source);
                // The ship result is discarded; unlike the other ERP services, nothing from
                // Velvetor is added to the container's bill codes.
                _ = velvetorErp.CreateShip(container.Code, time, user.workcode);
            }

            if (One.MesGroup.VelriVex.ErpService.Required)
            {
                // The VelriVex bill code is appended to the container only when the call returns a
                // non-empty one.
                new One.MesGroup.VelriVex.ErpService(Poly, factory, Dao.Source).ErpSalSotckOut(container.Code, out var velriVexBillCode);
                if (velriVexBillCode.NotEmpty())
                {
                    appendBillCodes.Add(velriVexBillCode);
                }
            }

            if (One.MesGroup.Jalvirio.ErpService.Required)
            {
                // 只允许出货托盘来自同一个仓库
                var containerWarehouses = TextUtility.Distinct(palletCollect.Select(x => x.Code).Where(x => x.NotEmpty()));
                // Jalvirio accepts pallets from exactly one warehouse. Pallets with an empty
                // warehouse code are ignored in this count.
                if (containerWarehouses.Length > 1)
                {
                    throw new Exception(Lang.First(320365, "发货数据存在多个仓库的发货，不允许操作。"));
                }
                if (containerWarehouses.Length < 1)
                {
                    throw new Exception(Lang.First(320076, "未选择仓库。"));
                }
                // The service is disposed right after the call. Its bill code and delivered sets
                // are captured through the out parameters before that.
                using (var jalvirioErp = new One.MesGroup.Jalvirio.ErpService(factory))
                {
                    // When Jalvirio returns containers and pallets, the status updates below use
                    // those sets instead of this container's own pallets.
                    jalvirioErp.OnContainerDelivered(container.Code, outTime, containerWarehouses, out var jalvirioBillCode, out jalvirioDeliveredContainers, out jalvirioDeliveredPallets);
                    if (jalvirioBillCode.NotEmpty())
                    {
                        appendBillCodes.Add(jalvirioBillCode);
                    }
                }
            }

            // ----------------------------
            //
            // 统一执行完成后的数据库操作
            //
            // ----------------------------
            var message = Dao.InTransaction(() =>
            {
                // The lambda's return value becomes message. A non-empty string is returned from
                // the method after the deferred NCC write-back has run.
                string msg = string.Empty;

                // 优先使用对接返回的柜数据更新状态，未返回时回退至按当前柜更新
                if (jalvirioDeliveredContainers != null)
                {
                    // With Jalvirio's set, every returned container is marked delivered in one
                    // call, without the per-container status log written in the fallback branch.
                    Dao.SetContainerStatus(jalvirioDeliveredContainers, WhContainerStatus.已发货);
                }
                else
                {
                    // 更新柜状态
                    msg = Dao.SetContainerStatus(container.Key, WhContainerStatus.已发货);
                    // A non-empty message from the DAO means the status update failed; it is
                    // returned with a prefix.
                    if (msg.NotEmpty())
                    {
                        return Lang.First(320350, "设置柜状态失败：") + msg;
                    }
                    Log("container", "柜设置状态", container.Code, container.Key, (long)WhContainerStatus.已发货, nameof(SetContainerDelivered), creatorid);
                }

                // 优先使用对接返回的托盘集合更新状态
                if (jalvirioDeliveredPallets != null)
                {
                    Dao.SetPalletStatus(jalvirioDeliveredPallets, 9);
                }
                else
                {
                    // 更新托盘状态
                    var combineList = Dao.GetPalletByContainerkey(container.Key);
                    // The empty case is skipped because an empty IN list would be invalid SQL.
                    // Keys k1 and k2 become "in ('k1', 'k2')", and status 9 is the delivered
                    // pallet status.
                    if (combineList.Count > 0)
                    {
                        var palletKeys = combineList.Select(x => x.PalletKey).ToArray();

                        string pkstr = string.Join("', '", palletKeys);
                        string setsql = $"update wh_pack_pallets set status = 9, _updated = {DateTime.Now.Stamp()} where _flag = 1 and _key in ('{pkstr}')";
                        Execute(setsql);
                    }

                    // 记录托盘变更
                    foreach (var combine in combineList)
                    {
                        // One log entry per pallet, keyed by its pallet number from the pallet
                        // detail lookup.
                        var ppallet = Dao.GetPalletDetailBykey(combine.PalletKey).FirstOrDefault();
                        Log("pallet", "托盘发货", ppallet.pallet_nbr, combine.PalletKey, 9, nameof(SetContainerDelivered), creatorid);
                    }
                }

                // NCC 返回的出货单号回写柜的单据号（如果提供）
                if (setBillCode.NotEmpty())
                {
                    // setBillCode is set only by the gift posting and overwrites the container's
                    // bill code before any appended codes are added.
                    msg = Dao.SetContainerBillCode(container.Key, setBillCode);
                    if (msg.NotEmpty())
                    {
                        return msg;
                    }
                }

                // 对接返回的出货单号追加到柜的单据号
                foreach (var appendBillCode in appendBillCodes)
                {
                    // Codes are concatenated with no separator, so an existing "A" followed by "B"
                    // becomes "AB"; a null bill code is treated as empty.
                    string appendSql = $@"update wh_container set bill_code = ISNULL(bill_code, '') +'{appendBillCode?.Replace("'", "''")}' " +
                        $" where _key='{container.Key}'";
                    Execute(appendSql);
                }

                // 设置柜单据日期
                msg = Dao.SetContainerBillDate(container.Key, outTime ?? "");
                if (msg.NotEmpty())
                {
                    return Lang.First(320351, "设置单据日期失败：") + msg;
                }
                Logger.Write("已设置柜单据日期", container.Code, outTime);

                // 批次已经是 100 发货，检查关联类型是否为发货通知
                // 是则追踪发货通知是否 100 发货，如果 100 发货则更新发货通知状态
                var containerBatch = Dao.GetBatchBykey(container.BatchKey);
                // The delivery order moves to status 9 only when all its batches are full, all its
                // containers are delivered and the order is finished; any failing check leaves it
                // unchanged without error.
                if (containerBatch != null)
                {
                    string ordKey = containerBatch.ord_key;
                    if (ordKey.NotEmpty())
                    {
                        if (Dao.IsOrderAllBatchesFull(ordKey))
                        {
                            if (Dao.IsOrderAllContainersDelivered(ordKey))
                            {
                                if (Dao.IsOrderFinishDelivered(ordKey))
                                {
                                    msg = Dao.SetDeliveryOrderStatus(ordKey, 9);
                                    if (msg.NotEmpty())
                                    {
                                        return msg;
                                    }
                                    Logger.Write("已更新发货通知单状态为已发货", ordKey);
                                }
                            }
                        }
                    }
                }

                Logger.Write(container.Code + "成品销售出库", "结束，提交事务。");
                // Null tells the caller that every step in the transaction succeeded.
                return null;
            });

            // NCC 保存返回值
            if (!reaultSql.IsEmpty())
            {
                // The NCC success record runs outside the transaction, so its failure is only
                // logged and cannot undo the delivery already committed.
                try
                {
                    Execute(reaultSql);
                }
                catch (Exception ex)
                {
                    Logger.Write("NCC保存回写失败", ex.Message);
                }
            }

            // message is non-empty only when a step inside the transaction reported a failure.
            if (message.NotEmpty())
            {
                return message;
            }
            return null;
        }

    }

}
