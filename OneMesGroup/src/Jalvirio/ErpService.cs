/*
 * Turns rows from the WMS and MES databases into ERP interface requests and sends them through the
 * ERP client. It handles a material code lookup, pallet stock-in notices, material returns,
 * delivery print notices and container shipments. The constructor opens the WMS and MES sources
 * and keeps the factory, whose Code and Profile go into every request and query. The public
 * methods gather data through the private query helpers into header, line and detail structures,
 * then call the ERP client. A response code other than 200 becomes an exception, except in
 * OnPalletStockIn, which returns the error message instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using One.MesGroup.Business;
using One.MesMain;
using One.Wms;
using Service = One.MesGroup.Poly.Service;

namespace One.MesGroup.Jalvirio
{
    /// <summary>
    /// 为 ERP 服务提供方法。
    /// </summary>
    public sealed class ErpService : IDisposable
    {
        /// <summary>
        /// WMS 配置。
        /// </summary>
        Service Poly;

        /// <summary>
        /// 数据源：WMS。
        /// </summary>
        IDbClient Wh;

        /// <summary>
        /// 数据源：MES。
        /// </summary>
        IDbClient Mes;

        /// <summary>
        /// ERP 接口客户端。
        /// </summary>
        ErpClient Erp;

        /// <summary>
        /// 线体配置。
        /// </summary>
        Factory Factory;

        /// <summary>
        /// 当前配置是否需要此服务。
        /// </summary>
        public static bool Required
        {
            get
            {
                // Matching ignores case because the profile name is lowered first; the two listed
                // names give true and any other profile name gives false.
                switch (OneProgram.ProfileName.Lower())
                {
                    case "jalvirio": return true;
                    case "segtest": return true;
                    default: return false;
                }
            }
        }

        // Method: Constructors and destructor.

        /// <summary>
        /// 初始化当前类的新实例。
        /// </summary>
        public ErpService(Factory factory)
        {
            // The ERP client is created outside the try block. If any step inside the try throws,
            // isDone stays false and the finally block calls Dispose before the exception
            // propagates, so a source that was already opened is released. Fields not yet assigned
            // at that point are still null.
            Erp = new ErpClient();
            bool isDone = false;
            try
            {
                Poly = new Service();
                // The WMS source is picked by the factory's WhDB setting and connected at once;
                // the MES client is taken from the Poly service by the factory profile.
                Wh = Poly.GetSource(factory.WhDB).Connect();
                Mes = Poly.MesDB(factory.Profile);
                // The query helpers below read Factory.Profile and Factory.Code, so every method
                // depends on the constructor having finished.
                Factory = factory;
                isDone = true;
            }
            finally { if (!isDone) Dispose(); }
        }

        /// <summary>
        /// 关闭当前对象占用的所有资源。
        /// </summary>
        public void Dispose()
        {
            // Only the Poly service and the WMS connection are handed to RuntimeUtility.Dispose
            // here.
            RuntimeUtility.Dispose(Poly);
            RuntimeUtility.Dispose(Wh);
        }

        // Method: 接口（属于 ERP）。

        /// <summary>
        /// 获取料号信息。
        /// </summary>
        /// <returns>料号相关信息。</returns>
        public string GetMaterialInfo(string productCode, int powerGrade, string finalGrade)
        {
            if (productCode.IsEmpty()) throw new ArgumentNullException("productCode");
            if (finalGrade.IsEmpty()) throw new ArgumentNullException("finalGrade");
            // The power grade must fit 0 to 32767; for example, 32768 or -1 throws before any ERP
            // call.
            if (powerGrade < 0 || powerGrade > 32767) throw new ArgumentOutOfRangeException("powerGrade");
            ErpModels.inf05_request request = new ErpModels.inf05_request(productCode, powerGrade, finalGrade);
            ErpModels.inf05_response response = Erp.Inf05(request);
            // A non-200 code throws with the ERP error text. A 200 response with exactly one data
            // item yields that item's itemcode2, and zero or several items yield an empty string.
            if (response.code != 200) throw new Exception(response.errorMessage);
            if (response.code == 200 && response.data.Length == 1) return response.data.First().itemcode2;
            return "";
        }

        /// <summary>
        /// 获取 ERP 中已入库的托盘编号。
        /// </summary>
        /// <returns>已入库的托盘编号, 未入库返回空集合。</returns>
        string[] ReturnedWithErp(string[] pallets)
        {
            // Each pallet number is escaped and the numbers are joined into a quoted IN list. A
            // pallet counts as already stocked into ERP when its active pallet row links to an
            // apply whose nccstorageincode is non-empty. Column returns the first selected column,
            // the pallet numbers.
            string sql = $@"
select p.pallet_nbr, a.nccstorageincode
from wh_pack_pallets p
left join wh_apply a on p.applyKey = a._key
where p._flag = 1 -- and p.status in (-1, -2)
and a.nccstorageincode is not null and a.nccstorageincode <> ''
and pallet_nbr in ('{pallets.Map((x) => SourceUtility.Escape(x, 0)).Join("', '")}')
";
            return Wh.Column(sql);
        }

        /// <summary>
        /// 托盘入库单明细。
        /// </summary>
        /// <param name="stockinTime">(可选) 入库时间。</param>
        /// <param name="applyData">入库申请单数据。</param>
        /// <param name="material">物料数据。</param>
        /// <param name="woCode">工单编号。</param>
        /// <param name="pallets">托盘编号。</param>
        /// <param name="docNo">ERP 生成的单据编号。</param>
        public string OnPalletStockIn(WhApply applyData, string stockinTime, RMaterial material, string woCode, List<WhPackPallets> pallets, out string docNo)
        {
            // The return value is an error message, and null means nothing failed. An empty pallet
            // list sends nothing and leaves docNo empty.
            if (pallets.IsEmpty())
            {
                docNo = "";
                return null;
            }

            // SAW.
            string[] returned = ReturnedWithErp(pallets.Map((x) => x.pallet_nbr));
            // Logs the pallet numbers that ERP already holds, joined into one entry.
            Logger.Write("Jalvirio.ErpService", nameof(OnPalletStockIn), "Returned", returned.Join());

            // When every pallet was already stocked in ERP, the list is empty after filtering and
            // the method returns null without sending a request.
            pallets = pallets.FindAll((x) => !returned.Contains(x.pallet_nbr)); // 过滤掉已入库的托盘。
            if (pallets.IsEmpty())
            {
                docNo = "";
                return null;
            }

            // INIT.
            docNo = string.Empty;
            ErpModels.inf11_request inf11 = new ErpModels.inf11_request();         // ERP 接口的头数据(入库通知单)
            // Serial rows are fetched by pallet key but grouped by pallet number; the loop below
            // looks them up by pallet_nbr.
            Dictionary<string, assembly_status[]> serials = QueryPalletSerialData(pallets);
            QueryStockLocations();
            List<RStock> stocks = QueryStocks();
            // The source stock is the one whose Area equals the apply's workshop. If none matches,
            // Find gives null and the header location becomes an empty string.
            RStock stock = stocks.Find((x) => x.Area == applyData.workshopId);      // 仓库
            // A null or unparseable stock-in time falls back to the current local time.
            if (!DateTime.TryParse(stockinTime, out DateTime stockinTimeDate)) stockinTimeDate = DateTime.Now;

            // 报文：表头。
            inf11.subsidiary = Factory.Code ?? "";
            inf11.externalId = applyData.applyId ?? "";
            inf11.tranDate = stockinTimeDate;
            inf11.item = material.Code ?? "";
            inf11.billofmaterials = "";
            inf11.billofmaterialsrevision = "";
            inf11.units = material.cunitid;
            inf11.location = stock.NotNull() ? stock.Code : ""; // 以前用的是申请单的仓库，仓库区域不对（麦头/包装料库/成品库）。
            // The destination is resolved from the first remaining pallet's warehouse_key. The
            // code is filled only when exactly one stock has that key; zero or duplicate matches
            // leave it empty.
            inf11.tolocatoin = stocks.Where((x) => x.Key == pallets.First().warehouse_key).Count() == 1 ? stocks.Find((x) => x.Key == pallets.First().warehouse_key).Code : "";

            // 报文：表身。
            List<ErpModels.inf11_line> lines = new List<ErpModels.inf11_line>();
            int lineId = 1;
            // Sorting by pallet number fixes the order in which line ids are handed out.
            pallets = pallets.OrderBy((a) => a.pallet_nbr).ToList();
            pallets.ForEach((item) =>
            {
                // A pallet with no serial rows adds no line at all to the request.
                if (serials.ContainsKey(item.pallet_nbr))
                {
                    // 流程单条码列表.
                    string[] serialNbrs = serials[item.pallet_nbr].Select((x) => x.serial_nbr).ToArray();
                    // Electrical data is queried from MES once per pallet, for that pallet's
                    // serials only.
                    var serialInfo = QuerySerialInfo(serialNbrs);

                    // 流程单条码 按照 工单号 分组.
                    var groups = serials[item.pallet_nbr].ToList().GroupBy((x) => x.workorder).AsEnumerable();
                    string[] workorders = groups.Select((x) => x.Key).ToArray();

                    // 流程单条码组 对应的工单信息.
                    List<Biz_WorkOrder> bizWorkorderInfo = QueryBizWorkorderInfo(workorders);

                    // 组装明细.
                    groups.ForEach((item2) =>
                    {
                        // 表身.
                        ErpModels.inf11_line line = new ErpModels.inf11_line();
                        // Re-selects this pallet's serials for the group's work order, which are
                        // the same rows the group holds.
                        var serialArray = serials[item.pallet_nbr].ToList().Where((x) => x.workorder == item2.Key);
                        line.invdetLineid = lineId;
                        line.invdetNumber = item.pallet_nbr;
                        line.invdetExpDate = DateTime.Now;
                        // The line quantity is the serial count, and each detail below carries
                        // quantity 1. So the quantity always equals the number of detail entries.
                        line.invdetQuantity = serialArray.Count();
                        line.bin = "";
                        line.invdetwoid = bizWorkorderInfo.Find((x) => x.WoCode == item2.Key)?.Id ?? "";

                        // 表身详情列表.
                        List<ErpModels.inf11_detail> inventoryDetail = new List<ErpModels.inf11_detail>();
                        lineId++;

                        // 表身详情.
                        int lineId2 = 1;
                        foreach (assembly_status x in serialArray)
                        {
                            ErpModels.inf11_detail detail = new ErpModels.inf11_detail();
                            detail.SNlineid = lineId2;
                            detail.SN = x.serial_nbr;
                            detail.SNqty = 1;
                            // The array indices follow the order QuerySerialInfo builds: pmax,
                            // voc, isc, vpm, ipm, ff map to Pm, Voc, Isc, Vm, Im, FF. A serial
                            // absent from that result keeps default values and no color version.
                            if (serialInfo.TryGetValue(x.serial_nbr, out Tuple<double[], string> v))
                            {
                                detail.Pm = v.Item1[0];
                                detail.Voc = v.Item1[1];
                                detail.Isc = v.Item1[2];
                                detail.Vm = v.Item1[3];
                                detail.Im = v.Item1[4];
                                detail.FF = v.Item1[5];
                                detail.Colorversion = v.Item2;
                            }
                            inventoryDetail.Add(detail);
                            lineId2++;
                        }

                        line.inventoryDetail = inventoryDetail.ToArray();
                        lines.Add(line);
                    });
                }
            });
            inf11.line = lines.ToArray();

            // Try ERP, then result.
            try
            {
                // Exceptions from the ERP call, including the one raised here for a non-200 code,
                // are caught and their message returned. docNo is set only when the code is 200
                // and trainId is non-empty; otherwise it stays empty even though the method
                // returns null.
                var response = Erp.Inf11(inf11);
                if (response.code != 200) throw new Exception(response.errorMsg);
                if (response.code == 200 && response.trainId.NotEmpty()) docNo = response.trainId;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// 退料。
        /// </summary>
        /// <param name="woCode">工单编号。</param>
        /// <param name="newWorkorder">新工单</param>
        /// <param name="backNum">退料单号</param>
        public void OnStockReturn(string woCode, string backNum, string newWorkorder)
        {
            if (backNum.IsEmpty()) throw new Exception("未指定退料单号。");
            // The return number must be unchanged by trimming and escaping. Leading or trailing
            // blanks, or any character that escaping alters, are rejected, and only then is the
            // number put directly into the queries below.
            if (SourceUtility.Escape(backNum.ToTrim(), 0) != backNum) throw new Exception("退料单号【" + backNum + "】中含有无效字符。");
            // The return header must exist in MES before any detail rows are read.
            if (Mes.Query<MesMain.MaterialBack>("select * from MaterialBack where backNum = '" + backNum + "'").First() == null) throw new Exception("退料单【" + backNum + "】不存在。");

            // DATA.
            BatchMaterialBack[] batchs = Mes.Query<BatchMaterialBack>("select * from BatchMaterialBack where backNum = '" + backNum + "'");        // MesMain 的批次
            ZPMaterialBack[] backs = Mes.Query<ZPMaterialBack>("select * from ZPMaterialBack where backNum = '" + backNum + "'");                  // 整盘退【忽略】

            string[] materialLots = TextUtility.Distinct(batchs.Select((a) => a.origLot));
            // The original batches are limited to this work order and the distinct original lots
            // of the return. ToDictionary throws if two rows share an orig_batch_nbr.
            Dictionary<string, batches_OriginBatches> originInfos = Mes.Query<batches_OriginBatches>("select * from batches_OriginBatches where workorder= '" + SourceUtility.Escape(woCode, 0) + "' and orig_batch_nbr in ('" + string.Join("','", materialLots.Select((a) => SourceUtility.Escape(a, 0))) + "')").ToDictionary((a) => a.orig_batch_nbr);

            // The original work order must be found both through the Poly service and in MES
            // wo_mfg; either missing aborts before the request is built.
            Biz_WorkOrder woInfo = Poly.QueryBizWorkOrder(woCode, Factory.Profile);     // 原工单
            if (woInfo.IsNull()) throw new Exception("工单:" + woCode + " 在ERP查询不到单据");

            wo_mfg workorderInfo = Mes.Query<wo_mfg>("select * from wo_mfg where workorder= '" + SourceUtility.Escape(woCode, 0) + "'").First();
            if (workorderInfo.IsNull()) throw new Exception("工单:" + woCode + " 在MES中未查询到，请检查！");

            // An empty instance is kept when no new work order is given, so newwoid falls back to
            // an empty string.
            Biz_WorkOrder newWoInfo = new Biz_WorkOrder();     // 新工单若存在
            if (newWorkorder.NotEmpty() && newWorkorder.NotNull())
            {
                newWoInfo = Poly.QueryBizWorkOrder(newWorkorder, Factory.Profile);
                if (newWoInfo.IsNull()) throw new Exception("工单:" + newWorkorder + " 在ERP查询不到单据");
                if (Mes.Query<wo_mfg>("select * from wo_mfg where workorder= '" + SourceUtility.Escape(newWorkorder, 0) + "'").First().IsNull()) throw new Exception("工单:" + newWorkorder + " 在MES中未查询到，请检查！");
            }
            List<RStock> stocks = QueryStocks();
            // The source location is the stock whose Area equals the MES work order's area_code,
            // and it is empty when none matches.
            RStock stock = stocks.Find((x) => x.Area == workorderInfo.area_code);

            // REQUEST.
            ErpModels.inf10_request inf10;
            inf10 = new ErpModels.inf10_request();    // ERP 接口的头数据(库存转移单)
            inf10.subsidiary = Factory.Code ?? "";
            inf10.externalId = backNum;
            inf10.tranDate = DateTime.Now;
            // Transfer type 2 is used without a new work order and 7 with one; with type 7 the new
            // work order's id also goes into newwoid.
            inf10.tranType = newWorkorder.IsNull() || newWorkorder.IsEmpty() ? 2 : 7;
            inf10.fromLocation = stock.NotNull() ? stock.Code : "";
            inf10.toLocatiom = "";
            inf10.woId = woInfo.Id ?? "";
            inf10.memo = "";
            inf10.newwoid = newWoInfo.Id ?? "";
            List<ErpModels.inf10_line> inf10Line = new List<ErpModels.inf10_line>();
            int lineId = 1;
            foreach (var batch in batchs)                 // nested: loop batchs
            {
                // The batch's materialLot is matched as a material code in WMS and needs a
                // non-empty validTime. A failed batch throws and aborts the whole return before
                // ERP is called.
                if (Wh.Query<RMaterial>("SELECT * FROM rm_material WHERE code = '" + SourceUtility.Escape(batch.materialLot, 0) + "' and validTime <> '' and validTime is not null").Count() == 0)
                {
                    throw new Exception("物料编码" + batch.materialLot + "基础信息不存在，请检查！");
                }

                // Every returned batch must name an original lot issued to this work order.
                if (!originInfos.ContainsKey(batch.origLot)) throw new Exception("退料批次" + batch.origLot + ":不存在工单" + woCode + "原材料批次中");
                batches_OriginBatches itemInfo = originInfos[batch.origLot];
                var rm_zpMaterialBack = backs.FindAll((x) => x.origId == batch.origId).Sum((x) => x.backQty);
                // Quantity is the batch's back quantity plus all whole-tray returns with the same
                // origId, rounded to 6 decimals. For example, 1.5 plus tray rows of 0.25 and 0.25
                // gives 2.
                double zpQty = (batch.backQty + rm_zpMaterialBack).Round(6);

                ErpModels.inf10_line line = new ErpModels.inf10_line();
                line.lineId = lineId.ToString();
                line.lineitemId = batch.materialLot;
                // The unit comes from the original batch row, not from the material record.
                line.lineUnits = itemInfo.uom;
                line.lineQuantity = zpQty;
                lineId++;
                // Each line carries exactly one inventory detail, holding the original lot and the
                // same quantity as the line.
                line.Inventorydetail = new[]{
                    new ErpModels.inf10_invdet()
                    {
                        invdetLineid = "1",
                        invdetNumber = batch.origLot,
                        invdetExpDate = "",
                        invdetQuantity = zpQty,
                        invdetBin = ""
                    }
                };
                inf10Line.Add(line);
            }             // nested: loop batchs

            // 进入报文
            inf10.line = inf10Line.ToArray();

            // 进入ERP
            try
            {
                // A non-200 response throws with the ERP message. The catch re-throws a plain
                // Exception carrying only the message text, so callers see that message rather
                // than the original exception type.
                var response = Erp.Inf10(inf10);
                if (response.code != 200) throw new Exception(response.message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 提醒ERP进行发货打印
        /// </summary>
        public void OnDeliveryOrderChecked(string shipnote, string status)
        {
            // The ship note and status are passed to the ERP print notice unchanged, and a non-200
            // code is raised as an exception with the ERP message.
            var request = new ErpModels.inf13_request(shipnote, status);
            try
            {
                var response = Erp.Inf13(request);
                if (response.code != 200) throw new Exception(response.message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 集装柜发货单接口。
        /// </summary>
        /// <param name="containerCode">柜号</param>
        /// <param name="outTime">出库时间</param>
        /// <param name="StockCodes">出库地点</param>
        /// <param name="docNo">ERP 生成的单号。</param>
        /// <param name="deliveredContainers">已开始炉的集装柜。</param>
        /// <param name="deliveredPallets">已开始盘的托盘。</param>
        public void OnContainerDelivered(string containerCode, string outTime, string[] StockCodes, out string docNo, out WhContainer[] deliveredContainers, out WhPackPallets[] deliveredPallets)
        {
            // CHECK-INPUTS.
            if (containerCode.IsEmpty()) throw new Exception("柜号" + containerCode + "参数未传递！");

            // QUERY.
            QueryStockLocations();

            // Only an active container is accepted. From its batch the code reaches the delivery
            // order and then every batch of that order, so the shipment covers the whole delivery
            // order, not only this container.
            WhContainer containerInfo = Wh.Query<WhContainer>("select * from wh_container where _flag = 1 and code = '" + SourceUtility.Escape(containerCode, 0) + "'").FirstOrDefault();
            if (containerInfo == null) throw new Exception("柜号【" + containerCode + "】不存在。");

            WhDeliveryBatch batchInfo = Wh.Get<WhDeliveryBatch>(containerInfo.BatchKey);
            if (batchInfo == null) throw new Exception("柜号【" + containerCode + "】未能查到发货批次相关信息");

            WhDeliveryOrder deliveryOrder = Wh.Get<WhDeliveryOrder>(batchInfo.ord_key);
            if (deliveryOrder == null) throw new Exception("发货通知单不存在。");

            WhDeliveryBatch[] batches = Wh.Query<WhDeliveryBatch>("select * from wh_delivery_batch where _flag = 1 and ord_key = '" + deliveryOrder.Key + "'");
            if (batches.IsEmpty()) throw new Exception("发货通知单【" + deliveryOrder.ord_no + "】不存在发货批次。");

            WhDeliveryBatchDetail[] details = Wh.Query<WhDeliveryBatchDetail>("select * from wh_delivery_batch_detail where _flag = 1 and batch_key in ('" + batches.Map((b) => b.Key).Join("', '") + "')");
            if (details.IsEmpty()) throw new Exception("发货通知单【" + deliveryOrder.ord_no + "】未入批。");

            // Collects every active container linked through an active batch to the same delivery
            // order.
            WhContainer[] containers = Wh.Query<WhContainer>("select c.* from wh_container c left join wh_delivery_batch b on b._flag = 1 and b._key = c.batch_key where c._flag = 1 and b.ord_key = '" + deliveryOrder.Key + "'");
            if (containers.IsEmpty()) throw new Exception("发货通知单【" + deliveryOrder.ord_no + "】没有柜。");

            WhCombine[] combines = Wh.Query<WhCombine>("select * from wh_combine where _flag = 1 and container_key in ('" + containers.Map((x) => x.Key).Join("', '") + "')");
            // Pallets are those combined into any of the order's containers through active combine
            // rows.
            WhPackPallets[] pallets = Wh.Query<WhPackPallets>("select p.* from wh_pack_pallets p left join wh_combine c on c._flag = 1 and c.pallet_key = p._key where p._flag = 1 and c.container_key in ('" + containers.Map((x) => x.Key).Join("', '") + "')");
            if (pallets.IsEmpty()) throw new Exception("发货通知单【" + deliveryOrder.ord_no + "】没有已拼柜的托盘。");

            // CHECK.
            // nested: check batches
            string[] unfullBatches = batches.FindAll((x) => x.status == 1 /*未满(1)*/).Map((x) => x.batch_no);
            // Any batch with status 1 (not full) blocks shipment, and their batch numbers are
            // listed in the message.
            if (unfullBatches.NotEmpty()) throw new Exception("发货通知单【" + deliveryOrder.ord_no + "】的批次未满：" + unfullBatches.Join());

            // nested: check pallets
            string[] combinesPalletKey = combines.Map((c) => c.PalletKey);
            // Every batch detail's pallet must appear in a combine row of the order's containers;
            // otherwise the unmatched pallet numbers are reported.
            WhDeliveryBatchDetail[] uncombinedDetails = details.FindAll((d) => !combinesPalletKey.Contains(d.pallet_key));
            if (uncombinedDetails.Length != 0) throw new Exception("发货通知单【" + deliveryOrder.ord_no + "】中存在未拼柜的托盘：" + uncombinedDetails.Map((x) => x.pallet_nbr).Join());

            // nested: check containers
            WhContainer[] unusableContainers = containers.FindAll((x) => x.StatusEnum != WhContainerStatus.Closed /*已关闭(2)*/);
            // Every container of the order must be Closed. The error joins one sentence per other
            // container, giving its code and status description.
            if (unusableContainers.Length != 0) throw new Exception(unusableContainers.Map((x) => "柜【" + x.Code + "】为“" + x.StatusEnum.Desc() + "”状态，无法发货。").Join());

            // PREPARE.
            Class<DateTime> tranDate = ClockUtility.Parse(outTime);
            // The external id joins a compact form of the current time with the container code, so
            // repeated calls for one container get different ids.
            string externalId = DateTime.Now.Compact(true, true, true, true) + "-" + containerCode;

            // ERP.
            ErpModels.inf15_request inf15 = new ErpModels.inf15_request();
            inf15.subsidiary = Factory.Code ?? "";
            inf15.externalId = externalId;
            inf15.tranDate = tranDate is null ? DateTime.Now : tranDate.Value;
            inf15.shippingnote = deliveryOrder.ord_no;
            // Only the first stock code is sent as the shipping location.
            inf15.Location = StockCodes.First() ?? "";
            inf15.memo = "";
            // Lines are numbered from 1 in batch order by pre-increment.
            int lineId = 0;
            inf15.line = batches.Map((batch) =>
            {
                // NESTED: find RMaterial.
                RMaterial[] materials = Wh.Query<RMaterial>("select * from rm_material where _flag = 1 and rm_profile = '" + Factory.Profile + "' and code = '" + SourceUtility.Escape(batch.MaterialCode, 0) + "'");
                if (materials.Length < 1) throw new Exception("物料编码【" + batch.MaterialCode + "】不存在。");
                if (materials.Length > 1) throw new Exception("物料编码【" + batch.MaterialCode + "】存在多条记录，请联系技术部门检查物料信息配置。");
                RMaterial material = materials.First();

                // NESTED: query pallets.
                WhPackPallets[] batchPallets = details.FindAll((d) => d.batch_key == batch.Key).Map((d) => pallets.Find((p) => p.Key == d.pallet_key));
                int quantity = batchPallets.Sum((p) => p.pallet_qty);

                ErpModels.inf15_line inf15Line;
                inf15Line = new ErpModels.inf15_line();
                inf15Line.lineId = ++lineId;
                inf15Line.shippingnotelist = batch.batch_no;
                inf15Line.soId = batch.BillNo;
                inf15Line.lineitemId = batch.MaterialCode;
                inf15Line.lineUnits = material.cunitid ?? "";
                inf15Line.lineQuantity = quantity;
                // Detail ids restart at 1 for every batch line.
                int invdetLineid = 0;
                inf15Line.Inventorydetail = batchPallets.Map((p) => new ErpModels.inf15_detail
                {
                    invdetLineid = ++invdetLineid,
                    invdetNumber = p.pallet_nbr,
                    invdetExpDate = tranDate is null ? DateTime.Now : tranDate.Value,
                    invdetQuantity = p.pallet_qty,
                    bin = ""
                });

                return inf15Line;
            });

            // 进入ERP
            ErpModels.inf15_response response = Erp.Inf15(inf15);
            // ERP errors propagate here without being wrapped. The out values are set only after a
            // 200 response, with docNo falling back to an empty string when trainId is null.
            if (response.code != 200) throw new Exception(response.message);
            docNo = response.trainId ?? "";
            deliveredContainers = containers;
            deliveredPallets = pallets;
        }

        /// <summary>
        /// 查询托盘序列信息。
        /// </summary>
        /// <param name="pallets">托盘。</param>
        Dictionary<string, assembly_status[]> QueryPalletSerialData(List<WhPackPallets> pallets)
        {
            // Pallet keys are escaped, quoted and joined to form the IN list of the query.
            string nbrsCompat = pallets.Map((x) => "'" + SourceUtility.Escape(x.Key, 0) + "'").Join();
            string condition = "where _flag = 1 and pallet_key in (" + nbrsCompat + ")";
            string sql;
            sql = "select * from wh_assembly_status " + condition;
            Dictionary<string, List<assembly_status>> group = new Dictionary<string, List<assembly_status>>();
            using (var q = Wh.Query(sql))
            {
                for (int i = 0; i < q.Rows; i++)
                {
                    string pallet_nbr = q.Text(i, "pallet_nbr");
                    // Each row is converted by filling the whole result and taking the entry at
                    // the same index i.
                    var status = SourceUtility.Fill<assembly_status>(q)[i];
                    // The first row of a pallet number creates its list, and later rows of the
                    // same pallet append to it.
                    if (!group.TryGetValue(pallet_nbr, out List<assembly_status> s))
                    {
                        s = new List<assembly_status>();
                        group.Add(pallet_nbr, s);
                    }
                    s.Add(status);
                }
            }
            // The lists are turned into arrays, keyed by pallet number, for the caller.
            Dictionary<string, assembly_status[]> result = new Dictionary<string, assembly_status[]>();
            group.ForEach((kvp) =>
            {
                result.Add(kvp.Key, kvp.Value.ToArray());
            });
            return result;
        }

        /// <summary>
        /// 查询仓库与库位信息。
        /// </summary>
        Dictionary<string, string> QueryStockLocations()
        {
            // Maps each active location key of the factory profile to its location name;
            // Dictionary.Add throws on a duplicate key.
            RStockLocation[] locations = Wh.Query<RStockLocation>("select * from rm_stock_location where _flag = 1 and rm_profile = '" + Factory.Profile + "'");
            Dictionary<string, string> dic = new Dictionary<string, string>();
            locations.ForEach((a) => { dic.Add(a.Key, a.LocationName); });
            return dic;
        }

        /// <summary>
        /// 查询仓库信息。
        /// </summary>
        List<RStock> QueryStocks() => Wh.Query<RStock>("select * from rm_stock where _flag = 1 and rm_profile = '" + Factory.Profile + "'").ToList();

        /// <summary>
        /// 查询发货信息。
        /// </summary>
        void QueryDeliveryBatchInfo(string containerCode, out string containerKey, out string batchNo, out string deliveryOrderNo, out string deliveryOrderNumber, out string billNo, out string materialCode)
        {
            // All outputs start as empty strings and stay so when the query fails or finds no
            // container.
            deliveryOrderNo = batchNo = containerKey = deliveryOrderNumber = billNo = materialCode = string.Empty;
            string sql = $@"SELECT c._key,b.batch_no,b.ord_no,o.only_number,b.bill_no,b.material_code from wh_container c
left join wh_delivery_batch b on c.batch_key = b._key
left join wh_delivery_ord o on b.ord_key = o._key
where c.code = '{SourceUtility.Escape(containerCode, 0)}'";

            // The left joins still return the container row when it has no batch or delivery
            // order. Only the first row is read.
            IQuery batch = Wh.Query(sql);
            if (batch.Success && batch.Rows > 0)
            {
                containerKey = batch.Text(0, "_key");
                batchNo = batch.Text(0, "batch_no");
                deliveryOrderNo = batch.Text(0, "ord_no");
                deliveryOrderNumber = batch.Text(0, "only_number") ?? "";
                billNo = batch.Text(0, "bill_no") ?? "";
                materialCode = batch.Text(0, "material_code") ?? "";
            }
        }

        /// <summary>
        /// 根据拼柜信息查询托盘明细。
        /// </summary>
        List<WhPackPallets> QueryPalletByContainer(string containerKey)
        {
            // Starts from active combine rows of the container; the left join still yields a row
            // when the linked pallet is missing.
            string sql = $@"SELECT p.* from wh_combine c
left join wh_pack_pallets p on c.pallet_key = p._key
where c.container_key = '{SourceUtility.Escape(containerKey, 0)}' and c._flag = 1";
            return Wh.Query<WhPackPallets>(sql).ToList();
        }

        /// <summary>
        /// 查询产品主数据。
        /// </summary>
        List<RMaterial> QueryMaterial(string materialCode) => Wh.Query<RMaterial>("select * from rm_material where _flag = 1 and rm_profile = '" + Factory.Profile + "' and code = '" + SourceUtility.Escape(materialCode, 0) + "'").ToList();

        /// <summary>
        /// 查询条码生产信息。
        /// </summary>
        /// <param name="serials">条码。</param>
        Dictionary<string, Tuple<double[], string>> QuerySerialInfo(string[] serials)
        {
            // An empty serial list returns an empty dictionary without querying MES.
            if (serials.IsEmpty()) return new Dictionary<string, Tuple<double[], string>>();
            // The IV values come from a table in the mes_level2_iface database. Both joins are
            // left joins, so a serial without IV or work-order rows still appears in the result.
            string sql = $@"
select asm.serial_nbr, iv.pmax, iv.voc, iv.isc, iv.ff, iv.vpm, iv.ipm, wo.mod_color
from assembly_status asm
left join wo_mfg wo on asm.workorder = wo.workorder
left join mes_level2_iface.dbo.iv iv on asm.serial_nbr = iv.serial_nbr
where asm.serial_nbr in ('{serials.Map((x) => SourceUtility.Escape(x, 0)).Join("', '")}')";

            Dictionary<string, Tuple<double[], string>> result = new Dictionary<string, Tuple<double[], string>>();
            using (IQuery q = Mes.Query(sql))
            {
                for (int i = 0; i < q.Rows; i++)
                {
                    string serial_nbr = q.Text(i, "serial_nbr");

                    double pmax = q.Double(i, "pmax");
                    double voc = q.Double(i, "voc");
                    double isc = q.Double(i, "isc");
                    double vpm = q.Double(i, "vpm");
                    double ipm = q.Double(i, "ipm");
                    double ff = q.Double(i, "ff");

                    // This order (pmax, voc, isc, vpm, ipm, ff) is the index contract that
                    // OnPalletStockIn reads by position.
                    double[] array = new double[] { pmax, voc, isc, vpm, ipm, ff };
                    string colorVersion = q.Text(i, "mod_color");
                    // Dictionary.Add throws when the joins return two rows for one serial number.
                    result.Add(serial_nbr, new Tuple<double[], string>(array, colorVersion));
                }
            }
            return result;
        }

        /// <summary>
        /// 查询工单相关信息。
        /// </summary>
        /// <param name="workorders">工单编号。</param>
        List<Biz_WorkOrder> QueryBizWorkorderInfo(string[] workorders)
        {
            // Delegates the whole lookup to the Poly service, with no profile passed.
            return Poly.QueryBizWorkOrders(workorders);
        }
    }
}
