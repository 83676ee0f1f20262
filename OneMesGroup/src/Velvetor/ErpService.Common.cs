/*
 * Builds ERP documents from warehouse and MES records and posts them through Client. It covers
 * completion reports for stock-in applications and returns, miscellaneous receipts and shipments,
 * material returns, transfers and shipments by container, plus a department lookup. Most methods
 * load rows from the warehouse database (a fresh Poly.WhDB for the factory profile, or the shared
 * WhDB) or from MesDB. They validate those rows and throw an Exception on the first problem, so
 * nothing is posted unless every check passes. They then group rows into lines, build a request
 * body with Factory.Code as the organisation, and parse Client.Post's reply into an ErpResponse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup.Velvetor.Models;
using One.MesMain;
using One.Wms;

namespace One.MesGroup.Velvetor
{
    public sealed partial class ErpService
    {

        /// <summary>
        /// 根据入库申请单创建完工报告。
        /// </summary>
        public ErpResponse<Models.CreateCompRptSrv.ResponseData> CreateCompRptSrv(string applyKey, string applyUser, string applyDep, string stockInTime, out WhPackPallets[] pallets)
        {
            // Only the application key is checked up front; user and department are checked later,
            // after the application and its pallets have loaded.
            if (applyKey.IsEmpty()) throw new ArgumentException("未指定入库申请单。");

            // The business date is taken once at entry, so the header carries the time the call
            // started rather than the time it posted.
            var now = DateTime.Now.Lucid(true, true, true, false);
            string stockIn = null;
            int qty = 0;
            string workorder = null;
            string unit = null;
            string org = Factory.Code;
            string lotNo = null;
            string user = null;
            string dept = null;
            var lines = new List<dynamic>();
            var apply = new WhApply();

            using (var db = Poly.WhDB(Factory.Profile))
            {
                // The application is read with flag 1; a missing or unflagged record stops the
                // call before any pallet is read.
                apply = db.Get<WhApply>(applyKey, 1);
                if (apply == null) throw new Exception("入库申请单不存在。");

                // The out parameter is filled here, so a caller that gets a normal return also
                // gets every active pallet of the application.
                pallets = db.Query<WhPackPallets>("select * from wh_pack_pallets where _flag = 1 and applykey = '" + SourceUtility.Escape(apply.Key, 0) + "'", null);
                if (pallets.IsEmpty()) throw new Exception("申请单中没有托盘。");

                // Every pallet must have status exactly 2; a single pallet in any other state
                // rejects the whole application, and the message lists all such pallet numbers,
                // trimmed and joined.
                var invalid = CollectionUtility.FindAll(pallets, (pallet) => !CollectionUtility.In(pallet.status, new int[] { 2 }));
                if (invalid.NotEmpty())
                {
                    var nbrs = OneExtensions.Join(OneExtensions.Trim(invalid.Select((x) => x.pallet_nbr).ToArray(), true), "，", false);
                    nbrs = string.Format("申请单中有 {0} 个托盘不是已入库状态：{1}。", invalid.Length, nbrs);
                    throw new Exception(nbrs);
                }

                user = applyUser;
                dept = applyDep;
                if (user.IsEmpty()) throw new ArgumentException("未指定入库人。");
                if (dept.IsEmpty()) throw new ArgumentException("未指定入库部门。");

                stockIn = stockInTime;
                // The total quantity feeds the header's complete, eligible and received quantities
                // alike. For example, pallets of 30, 30 and 0 give 60, while pallets that sum to 0
                // are rejected.
                qty = pallets.Sum((x) => x.pallet_qty);
                if (qty < 1) throw new Exception("组件数量无效。");

                var workorders = pallets.Select((x) => x.workorder).ToArray();
                if (workorders.IsEmpty()) throw new Exception("入库的组件没有工单。");
                // All pallets must share one work order. For example, ["A","A"] passes and yields
                // "A", but ["A","B"] throws; the work order also becomes the lot number.
                if (TextUtility.Distinct(workorders).Length > 1) throw new Exception("入库的组件属于多个工单，无法单次入库。");
                workorder = workorders.FirstOrDefault();
                if (workorder.IsEmpty()) throw new Exception("入库的组件工单号无效。");

                lotNo = workorder;
                unit = "01";

                // Warehouse records are keyed by their Key so each pallet's warehouse_key can be
                // turned into the ERP warehouse code.
                var stocks = OneExtensions.ToDictionary(db.Query<RStock>("select * from rm_stock where _flag = 1", null), (a) => a.Key);
                // One line per warehouse and location pair. For example, pallets (W1,A,30),
                // (W1,A,20) and (W1,B,10) give two lines, with 50 in bin A and 10 in bin B.
                var groups = pallets.GroupBy((a) => new { a.warehouse_key, a.location_name });
                foreach (var group in groups)
                {
                    // An unknown warehouse key yields an empty code instead of an error, so the
                    // line is still sent.
                    var whCode = stocks.ContainsKey(group.Key.warehouse_key) ? stocks[group.Key.warehouse_key].Code : "";
                    lines.Add(new
                    {
                        RcvQty = group.Sum((a) => a.pallet_qty),
                        LotNo = lotNo,
                        RcvWh = whCode,
                        RcvBin = group.Key.location_name,
                        Memo = apply.Remark ?? "",
                    });
                }
            }

            // The organisation code is checked only after the database work, so an empty
            // Factory.Code is reported after the pallet checks have passed.
            if (org.IsEmpty()) throw new Exception("组织机构代码无效。");

            // Scrap is always 0 and the header warehouse is the first line's warehouse. OutType
            // falls back to "1" when the application has none.
            var body = new
            {
                Org = org,
                BusinessDate = now,
                ActualRcvTime = stockIn,
                HandlePerson = user,
                RcvPerson = user,
                HandleDept = dept,
                MoDocNo = workorder,
                UOM = unit,
                CompleteQty = qty,
                EligibleQty = qty,
                RcvQty = qty,
                ScrapQty = 0,
                RcvOrg = org,
                OwnerOrg = org,
                RcvWh = lines.FirstOrDefault()?.RcvWh ?? "",
                Lines = lines,
                OutType = apply?.nccOutType ?? "1",
            };
            // The label passed to Post appends the application's applyId to the method name.
            return ErpResponse<Models.CreateCompRptSrv.ResponseData>.Parse(Client.Post("CreateCompRptSrv-" + apply.applyId, "/CompRpt/CreateCompRptSrv", body));
        }

        /// <summary>
        /// 根据入库申请单创建杂项收货单。
        /// </summary>
        public ErpResponse CommonCreateMiscRcvSV(string applyKey, string applyUser, string applyDep)
        {
            // Unlike CreateCompRptSrv, this neither takes nor checks a department, and the
            // quantity is not required to be positive.
            if (applyKey.IsEmpty()) throw new ArgumentException("未指定入库申请单。");

            var date = string.Empty;
            // The document type is fixed for every receipt this method creates.
            var docType = "MiscRcv003";
            var org = Factory.Code;
            var user = applyUser;

            using (var db = Poly.WhDB(Factory.Profile))
            {
                var apply = db.Get<WhApply>(applyKey, 1);
                if (apply == null) throw new Exception("入库申请单不存在。");

                var pallets = db.Query<WhPackPallets>("select * from wh_pack_pallets where _flag = 1 and applykey = '" + SourceUtility.Escape(apply.Key, 0) + "'", null);
                if (pallets.IsEmpty()) throw new Exception("申请单中没有托盘。");

                var invalid = CollectionUtility.FindAll(pallets, (pallet) => !CollectionUtility.In(pallet.status, new int[] { 2 }));
                if (invalid.NotEmpty())
                {
                    var nbrs = OneExtensions.Join(OneExtensions.Trim(invalid.Select((x) => x.pallet_nbr).ToArray(), true), "，", false);
                    nbrs = string.Format("申请单中有 {0} 个托盘不是已入库状态：{1}。", invalid.Length, nbrs);
                    throw new Exception(nbrs);
                }

                // The document date comes from the application's creation time, not from the
                // current time.
                date = apply.Created.DateTime().Lucid(true, true, true, false);

                var stocks = OneExtensions.ToDictionary(db.Query<RStock>("select * from rm_stock where _flag = 1", null), (a) => a.Key);
                // Grouping also splits by work order and product. For example, two pallets of one
                // product and work order in the same bin merge into one line, while a second
                // product in that bin gets its own line.
                var groups = pallets.GroupBy((a) => new { a.workorder, a.product_code, a.warehouse_key, a.location_name });
                var lines = new List<object>();
                foreach (var group in groups)
                {
                    var whCode = stocks.ContainsKey(group.Key.warehouse_key) ? stocks[group.Key.warehouse_key].Code : "";
                    lines.Add(new
                    {
                        Item = group.Key.product_code,
                        Qty = group.Sum((a) => a.pallet_qty),
                        Bin = group.Key.location_name,
                        Wh = whCode,
                        WhMan = user,
                        LotNo = group.Key.workorder,
                        BenefitDept = apply.BenefitDept,
                        BenefitOrg = org,
                        OwnerOrg = org,
                        Memo = "",
                    });
                }

                var body = new
                {
                    DocDate = date,
                    DocType = docType,
                    Org = org,
                    Operator = applyUser,
                    Lines = lines,
                };
                // The post happens inside the using block, so the warehouse connection stays open
                // until the ERP reply has been parsed.
                return ErpResponse.Parse(Client.Post("CommonCreateMiscRcvSV-" + apply.applyId, "/Misc/CreateMiscRcvSV", body));
            }
        }

        /// <summary>
        /// 根据退料单创建退料单据。
        /// </summary>
        public ErpResponse<Models.CreatRecedeIssueDocSV.ResponseData> CreatRecedeIssueDocSV(string backNum, string type, string workcode)
        {
            if (backNum.IsEmpty()) throw new Exception("未指定退料单号。");
            // The number is trimmed and escaped and must then equal what was passed in; any
            // difference, including surrounding spaces, rejects the call before it is used in the
            // queries below.
            if (SourceUtility.Escape(backNum.ToTrim(false), 0) != backNum) throw new Exception("退料单号【" + backNum + "】中含有无效字符。");

            Logger.Write("CreatRecedeIssueDocSV", "Begin", backNum);

            // Only the first matching return record is used; its work order and salesperson must
            // both be present.
            var back = MesDB.Query<MaterialBack>("select * from MaterialBack where backNum = '" + backNum + "'", null).FirstOrDefault();
            if (back == null) throw new Exception("退料单【" + backNum + "】不存在。");
            if (back.workOrder.IsEmpty()) throw new Exception("退料单【" + backNum + "】的工单无效。");
            if (back.username.IsEmpty()) throw new Exception("退料单【" + backNum + "】未指定业务员。");

            // The caller-supplied type becomes the DocType and must not be empty.
            var docType = type;
            if (docType.IsEmpty()) throw new Exception("单据类型不能为空。");

            // With no detail rows the loop adds nothing and the request goes out with an empty
            // Lines array.
            var details = MesDB.Query<ZPMaterialBack>("select * from ZPMaterialBack where backNum = '" + backNum + "'", null);
            var lines = new List<Models.CreatRecedeIssueDocSV.LineData>();
            foreach (var detail in details)
            {
                var line = new Models.CreatRecedeIssueDocSV.LineData();
                // Each line is tagged with its lot number.
                line.FlagLine = detail.lotNbr;

                // Each returned lot must exist as an issued lot, or the whole return is rejected.
                var lot = MesDB.Query<pack_material_lot>("select * from pack_material_lot where lot_nbr = '" + SourceUtility.Escape(detail.lotNbr, 0) + "'", null).FirstOrDefault();
                if (lot == null) throw new Exception("找不到发料批次【" + detail.lotNbr + "】的信息。");

                var backQty = Convert.ToDecimal(detail.backQty);
                // A zero quantity is rejected, as is anything above the issued lot_qty. For
                // example, with lot_qty 100 a return of 120 throws and 40 passes.
                if (backQty == decimal.Zero) throw new Exception("退料批次【" + detail.lotNbr + "】退料数量不能为0。");
                if (lot.lot_qty < backQty) throw new Exception("退料批次【" + detail.lotNbr + "】退料数量不能大于发料数量。");

                line.IssueQty = backQty;
                // Every returned line goes to the fixed warehouse "001", whatever warehouse the
                // lot came from.
                line.Wh = "001";
                lines.Add(line);
            }

            var body = new
            {
                MoDocNo = back.workOrder,
                Operator = workcode,
                DocType = docType,
                Lines = lines.ToArray(),
            };
            // Operator is the workcode argument, not the salesperson stored on the return record.
            return ErpResponse<Models.CreatRecedeIssueDocSV.ResponseData>.Parse(Client.Post("CreatRecedeIssueDocSV", "/Issue/CreatRecedeIssueDocSV", body));
        }

        /// <summary>
        /// 根据成品其他出库单创建杂项发料单。
        /// </summary>
        public ErpResponse<Models.CreateMiscShipSV.ResponseData> CreateMiscShipSV(string BillNo, string workcode)
        {
            // Only an active bill is found; the bill number is escaped before it is placed in the
            // query.
            var bill = WhDB.Query<WhOtherStockOut>("select * from wh_other_stockout where bill_no = '" + SourceUtility.Escape(BillNo, 0) + "' and _flag = 1", null).FirstOrDefault();
            if (bill == null) throw new Exception("找不到成品其他出库单【" + BillNo + "】");

            // Each entry is joined to its pallet for product, work order, location and quantity,
            // and through the pallet's warehouse to the stock code that the checks below require.
            var entries = WhDB.Query<WhOtherStockOutEntry>(@"
SELECT a.*, p.product_code, p.workorder, s.Code as stock_code, p.location_name as LocationName, p.pallet_qty
FROM wh_other_stockout_entry a
left join wh_pack_pallets p on p._key = a.pallet_key
left join rm_stock s on s._key = p.warehouse_key
where a.parent_key = '" + SourceUtility.Escape(bill.Key, 0) + "' and a._flag = 1 ", null).ToList();

            // The bill type is a key into the options table, whose Code becomes the DocType; a
            // bill without a matching active option is rejected.
            var option = WhDB.Query<ROptions>("select * from rm_options where _key = '" + SourceUtility.Escape(bill.bill_type, 0) + "' and _flag = 1", null).FirstOrDefault();
            if (option == null) throw new Exception("请选择出库类型");

            var lines = new List<Models.CreateMiscShipSV.LineData>();
            foreach (var entry in entries)
            {
                // Product, location, warehouse and benefit department must all be present on each
                // entry; the first entry missing one stops the whole bill.
                if (entry.product_code.IsEmpty()) throw new Exception("托盘【" + entry.pallet_nbr + "】产品编码不能为空");
                if (entry.LocationName.IsEmpty()) throw new Exception("托盘【" + entry.pallet_nbr + "】库位编码不能为空");
                if (entry.stock_code.IsEmpty()) throw new Exception("托盘【" + entry.pallet_nbr + "】仓库编码不能为空");
                if (entry.benefitDept.IsEmpty()) throw new Exception("托盘【" + entry.pallet_nbr + "】受益部门不能为空");

                var line = new Models.CreateMiscShipSV.LineData();
                line.DocLineNo = "";
                line.Item = entry.product_code;
                // One line per entry with no grouping, so two entries from one bin become two
                // lines.
                line.Qty = (decimal)entry.pallet_qty;
                line.Bin = entry.LocationName;
                line.wh = entry.stock_code;
                line.WhMan = workcode;
                // The work order fills both the lot and the production order number, with an empty
                // string when the pallet has none.
                line.LotNo = entry.workorder ?? "";
                line.MoDocNo = entry.workorder ?? "";
                // Every line is flagged as zero cost, and the benefit owner and benefit
                // organisation are both the current factory.
                line.IsZeroCost = 1;
                line.BenefitOwnerOrg = Factory.Code;
                line.BenefitDept = entry.benefitDept;
                line.BenefitOrg = Factory.Code;
                line.Project = "";
                line.Memo = entry.remark;
                lines.Add(line);
            }

            var body = new
            {
                DocDate = DateTime.Now,
                DocType = option?.Code ?? "",
                Org = Factory.Code,
                Operator = workcode,
                Lines = lines.ToArray(),
            };
            return ErpResponse<Models.CreateMiscShipSV.ResponseData>.Parse(Client.Post("CreateMiscShipSV", "/Misc/CreateMiscShipSV", body));
        }

        /// <summary>
        /// 创建调入单（移库）。
        /// </summary>
        public ErpResponse CreateTransferInSV(List<WhPackPallets> pallets, LocationData location, string user)
        {
            // The default document type is replaced below once the source warehouses are known.
            var date = DateTime.Now.Lucid(true, true, true, false);
            var docType = "TransIn002";
            var org = Factory.Code;
            var toWh = string.Empty;
            var toBin = location.LocationName;

            using (var db = Poly.WhDB(Factory.Profile))
            {
                var stocks = OneExtensions.ToDictionary(db.Query<RStock>("select * from rm_stock where _flag = 1", null), (a) => a.Key);
                // The target location's StockId must map to an active warehouse, or the transfer
                // is refused before any line is built.
                toWh = stocks.ContainsKey(location.StockId) ? stocks[location.StockId].Code : "";
                if (toWh.IsEmpty()) throw new Exception(Lang.First(320155, "移入仓库不存在或已删除"));

                var lines = new List<object>();
                var fromWhs = new List<string>();
                foreach (var pallet in pallets)
                {
                    // A pallet whose warehouse is unknown gets an empty source code, and that
                    // empty code still takes part in the document-type choice below.
                    var fromWh = stocks.ContainsKey(pallet.warehouse_key) ? stocks[pallet.warehouse_key].Code : "";
                    lines.Add(new
                    {
                        Item = pallet.product_code,
                        Qty = pallet.pallet_qty,
                        TransInWh = toWh,
                        TransInBin = toBin,
                        TransOutWh = fromWh,
                        TransOutBin = pallet.location_name,
                        LotNo = pallet.workorder,
                        Memo = "",
                        TransOutOrg = Factory.Code,
                    });
                    fromWhs.Add(fromWh);
                }
                // With no pallets nothing is posted and a successful response is returned
                // directly.
                if (lines.Count() < 1) return new ErpResponse() { Status = true };

                // The type depends on distinct source warehouses. For example, sources [W1,W1] to
                // W1 give TransIn003, sources [W1] to W2 give TransIn002, and sources [W1,W2] to
                // W3 keep TransIn002.
                fromWhs = TextUtility.Distinct(fromWhs).ToList();
                if (fromWhs.Count() == 1)
                {
                    if (fromWhs[0] == toWh) docType = "TransIn003";
                    else docType = "TransIn002";
                }
                else if (fromWhs.Count() > 1 && fromWhs.Contains(toWh))
                {
                    // Sources [W1,W2] moving to W2 are refused, because the batch would mix a bin
                    // move inside one warehouse with a move between warehouses.
                    throw new Exception(Lang.First(320147, "同一批次移库不支持库位及仓库同时操作"));
                }

                var body = new
                {
                    DocDate = date,
                    DocType = docType,
                    Org = org,
                    Operator = user,
                    Lines = lines,
                };
                return ErpResponse.Parse(Client.Post("CreateTransferInSV", "/TransferIn/CreateTransferInSV", body));
            }
        }

        /// <summary>
        /// 获取 ERP 中的部门信息。
        /// </summary>
        public List<Models.Option> GetDepartmentInfo()
        {
            // The request body is an empty string.
            var response = ErpResponse.Parse(Client.Post("GetDepartmentInfo ", "/DataInfo/GetDepartmentInfo", ""));
            // A failed status returns null rather than throwing, so callers must handle a null
            // list.
            if (!response.Status) return null;
            // The department list is read from the response's Data as JSON.
            return Json.DeserializeObject<List<Models.Option>>(response.Data);
        }

        /// <summary>
        /// 根据柜号创建出货单。
        /// </summary>
        public ErpResponse CreateShip(string containerCode, DateTime confirmDate, string user)
        {
            // The confirm date is normalised the same way as the business date before both go into
            // the header.
            if (containerCode.IsEmpty()) throw new ArgumentNullException("containerCode");

            string orderNo = null;
            var now = DateTime.Now.Lucid(true, true, true, false);
            var confirm = confirmDate.Lucid(true, true, true, false);
            // Pallets are reached through the container and summed per delivery order, batch, work
            // order and bin; the container code is escaped before it is placed in the query.
            var sql = @"
select
    b.ord_no, b.batch_no, p.workorder, l.LocationName, sum(p.pallet_qty) as qty
from wh_pack_pallets p
left join wh_apply a on p.applyKey = a._key and a._flag = 1
left join wh_combine r on r.pallet_key = p._key and r._flag = 1
left join wh_container c on c._key = r.container_key and c._flag = 1
left join wh_delivery_batch_detail d on d.pallet_key = p._key and d._flag = 1
left join wh_delivery_batch b on d.batch_key = b._key and b._flag = 1
left join rm_stock_location l on l._key = p.location_key and l._flag = 1
where c.code = '" + SourceUtility.Escape(containerCode, 0) + @"'
group by b.ord_no, b.batch_no, p.workorder, l.LocationName
";

            // The outer key joins batch number and work order with a newline, and each inner map
            // sums quantity per bin name.
            var batches = new Dictionary<string, Dictionary<string, long>>();
            using (var query = WhDB.Query(sql, null))
            {
                // A failed query raises SqlException carrying the statement text.
                if (!query.Success) throw new SqlException(sql, null);

                var rows = query.Rows;
                if (rows < 1) throw new Exception("根据柜号【" + containerCode + "】未能查到 ERP 需要的信息。");

                for (var i = 0; i < rows; i++)
                {
                    var ordNo = query.Text(i, "ord_no");
                    var batchNo = query.Int64(i, "batch_no");
                    var workorder = query.Text(i, "workorder");
                    var location = query.Text(i, "LocationName");
                    var qty = query.Int64(i, "qty");

                    if (ordNo.IsEmpty()) throw new Exception("根据柜号【" + containerCode + "】查询到了无效的发货通知单号。");
                    // Every row must have an order number, a non-zero batch, a work order and a
                    // bin; these checks run before zero-quantity rows are skipped.
                    if (batchNo == 0L) throw new Exception("根据柜号【" + containerCode + "】查询到了无效的批次号。");
                    if (workorder.IsEmpty()) throw new Exception("根据柜号【" + containerCode + "】查询到了无效的工单号。");
                    if (location.IsEmpty()) throw new Exception("根据柜号【" + containerCode + "】查询到了无效的库位名称。");
                    if (qty == 0L) continue;

                    // All non-zero rows must share one delivery order number, which becomes
                    // SrcDocNo; if every row has zero quantity, SrcDocNo stays null and Lines is
                    // empty.
                    if (orderNo == null) orderNo = ordNo;
                    else if (orderNo != ordNo) throw new Exception("根据柜号【" + containerCode + "】查询到了多个发货通知单号。");

                    // For example, rows (batch 5, WO1, L1, 10) and (batch 5, WO1, L2, 4) share key
                    // "5\nWO1" and give bins {L1: 10, L2: 4}.
                    var key = string.Format("{0}\n{1}", batchNo, workorder);
                    if (!batches.ContainsKey(key)) batches.Add(key, new Dictionary<string, long>());
                    if (!batches[key].ContainsKey(location)) batches[key].Add(location, 0L);
                    batches[key][location] += qty;
                }
            }

            // Each line splits its key back into batch and lot, and its Qty is the sum of its
            // bins; the example above yields Qty 14 with two bins.
            var body = new
            {
                SrcDocNo = orderNo,
                BusinessDate = now,
                ShipConfirmDate = confirm,
                Operator = user,
                Lines = batches.Select((x) => new
                {
                    BatchNo = OneExtensions.Int64(x.Key.Split('\n')[0]),
                    LotNo = x.Key.Split('\n')[1],
                    Qty = x.Value.Sum((y) => y.Value),
                    Bins = x.Value.Select((y) => new
                    {
                        Bin = y.Key,
                        Qty = y.Value,
                    }).ToArray(),
                }).ToArray(),
            };
            return ErpResponse.Parse(Client.Post("CreateShip", "/Ship/CreateShip", body));
        }

        /// <summary>
        /// 根据退库托盘创建完工报告（退库）。
        /// </summary>
        public ErpResponse<Models.CreateCompRptSrv.ResponseData> CreateCancellRptSrv(List<WhPackPallets> palletList, string applyUser, string applyDep, string backTime)
        {
            // Same flow as CreateCompRptSrv, but the pallets come from the caller and the request
            // is marked as a return.
            var now = DateTime.Now.Lucid(true, true, true, false);
            string back = null;
            int qty = 0;
            string workorder = null;
            string unit = null;
            string org = Factory.Code;
            string lotNo = null;
            string user = null;
            string dept = null;
            var lines = new List<dynamic>();
            var apply = new WhApply();

            using (var db = Poly.WhDB(Factory.Profile))
            {
                // As with stock-in, every returned pallet must still have status exactly 2.
                var invalid = palletList.FindAll((pallet) => !CollectionUtility.In(pallet.status, new int[] { 2 }));
                if (invalid.NotEmpty())
                {
                    var nbrs = OneExtensions.Join(OneExtensions.Trim(invalid.Select((x) => x.pallet_nbr).ToArray(), true), "，", false);
                    nbrs = string.Format("退库托盘中有 {0} 个托盘不是已入库状态：{1}。", invalid.Count, nbrs);
                    throw new Exception(nbrs);
                }

                user = applyUser;
                dept = applyDep;
                if (user.IsEmpty()) throw new ArgumentException("未指定入库人。");
                if (dept.IsEmpty()) throw new ArgumentException("未指定入库部门。");

                back = backTime;
                // Quantities must sum to at least 1, and all pallets must share one non-empty work
                // order, which also becomes the lot number.
                qty = palletList.Sum((x) => x.pallet_qty);
                if (qty < 1) throw new Exception("组件数量无效。");

                var workorders = palletList.Select((x) => x.workorder).ToArray();
                if (workorders.IsEmpty()) throw new Exception("入库的组件没有工单。");
                if (TextUtility.Distinct(workorders).Length > 1) throw new Exception("入库的组件属于多个工单，无法单次入库。");
                workorder = workorders.FirstOrDefault();
                if (workorder.IsEmpty()) throw new Exception("入库的组件工单号无效。");

                lotNo = workorder;
                unit = "01";

                var stocks = OneExtensions.ToDictionary(db.Query<RStock>("select * from rm_stock where _flag = 1", null), (a) => a.Key);
                // Grouping also splits by DocLineID, so pallets in the same bin that come from
                // different source lines stay separate.
                var groups = palletList.GroupBy((a) => new { a.warehouse_key, a.location_name, a.DocLineID });
                var lineIndex = 1;
                foreach (var group in groups)
                {
                    var whCode = stocks.ContainsKey(group.Key.warehouse_key) ? stocks[group.Key.warehouse_key].Code : "";
                    lines.Add(new
                    {
                        DocLineNo = lineIndex * 10,
                        RcvQty = group.Sum((a) => a.pallet_qty),
                        LotNo = lotNo,
                        RcvWh = whCode,
                        RcvBin = group.Key.location_name,
                        Memo = apply.Remark ?? "",
                        SrcDocLineID = group.Key.DocLineID.ToString(),
                    });
                    lineIndex++;
                }
            }

            if (org.IsEmpty()) throw new Exception("组织机构代码无效。");

            var body = new
            {
                Org = org,
                BusinessDate = now,
                ActualRcvTime = back,
                HandlePerson = user,
                RcvPerson = user,
                HandleDept = dept,
                MoDocNo = workorder,
                UOM = unit,
                CompleteQty = qty,
                EligibleQty = qty,
                RcvQty = qty,
                ScrapQty = 0,
                RcvOrg = org,
                OwnerOrg = org,
                RcvWh = lines.FirstOrDefault()?.RcvWh ?? "",
                Lines = lines,
                OutType = "1",
                IsReturn = 1,
                ReturnType = 1,
            };
            // This reuses the completion-report endpoint with IsReturn and ReturnType set to 1 and
            // OutType fixed at "1"; the label carries no application number.
            return ErpResponse<Models.CreateCompRptSrv.ResponseData>.Parse(Client.Post("CreateCompRptSrv", "/CompRpt/CreateCompRptSrv", body));
        }

    }
}
