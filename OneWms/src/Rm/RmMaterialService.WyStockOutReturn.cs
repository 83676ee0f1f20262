/*
 * Supports undoing outsourced negative stock-out bills and looking up purchase returns.
 * ReturnWyStockOutReturn and DelWyStockOutReturn follow the same order. They load the bill, check
 * every authorized batch, and then run the local updates inside accessor.InTransaction. When
 * MeltezaNccClient.Required is set, they then ask NCC to delete its linked document, still inside
 * that same lambda. GetCGReturnList and GetCGReturnDetail set display flags by comparing absolute
 * planned and finished quantities. GetPalletsForCGReturn keeps only stocked pallets whose resolved
 * supplier code and material code match the request.
 */
using Apewer;
using One.MesGroup;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public partial class RmMaterialService : ServiceBase
    {
        /// <summary>
        /// 委外材料退货
        /// </summary>
        public string ReturnWyStockOutReturn(string profile, string key)
        {

            using (var accessor = new RmMaterialAccessor(profile, Lang))
            {

                // Collects the batch rows to write back in the transaction. They are only changed
                // in memory until every entry has passed the check.
                List<RMaterialBatch> batchList = new List<RMaterialBatch>();
                // 获取出库单数据
                RWyStockOut stockOutModel = accessor.GetRWyStockOut(key);
                // A missing bill stops here before any batch is read.
                if (stockOutModel.IsNull())
                {
                    return "委外（负数）出库单不存在";
                }
                // Only the log rows with action "confirm" are re-flagged later. Other log rows for
                // the bill are left as they are.
                List<RWyStockOutLog> confirmList = accessor.GetStockWyOutByBillNo(stockOutModel.bill_no).Where(x => x.action == "confirm").ToList();

                List<RWyStockOutEntryAuthorizedState> entryList = accessor.GetWyAuthorizedStateEntryList(key);

                foreach (var entry in entryList)
                {
                    var result = accessor.GetBatchInfo(entry.batch_no);
                    var resultItem = result?.FirstOrDefault();
                    // A batch passes only if it exists, has Status 5 and its StockNum equals
                    // FormerReceiveNum. For example, StockNum 10 with FormerReceiveNum 10 passes,
                    // but StockNum 8 fails.
                    if (resultItem != null && resultItem.Status == 5 && resultItem.StockNum == resultItem.FormerReceiveNum)
                    {
                        resultItem.Flag = 2;
                        batchList.Add(resultItem);
                    }
                    else
                    {
                        // The first failing batch ends the method before any write. Batches
                        // already flagged in memory are then simply dropped.
                        return "委外（负数）出库单中批次" + entry.batch_no + "存在数量不等于退库数量问题，不支持单据退回";
                    }
                }

                // Each step returns its error text at once, and the lambda returns null when every
                // step succeeds. The entity update reports errors as a string, while the list
                // updates return an object with Success and Message.
                return accessor.InTransaction<string>(() =>
                {
                    // Here the bill is reset by setting status to "0" rather than by flagging it.
                    // Its Flag and the log table are left as they are, apart from the confirm
                    // rows.
                    stockOutModel.status = "0";
                    var result = accessor.Update(stockOutModel);
                    if (result.NotEmpty())
                    {
                        return result;
                    }
                    // An empty confirm list or batch list still goes through Update.
                    confirmList.ForEach(x => x.Flag = 2);
                    var result1 = accessor.Update<RWyStockOutLog>(confirmList);
                    if (!result1.Success)
                    {
                        return result1.Message;
                    }

                    var result3 = accessor.Update(batchList);
                    if (!result3.Success)
                    {
                        return result3.Message;
                    }
                    Logger.Write("开始对接委外材料（负数）发料删除--WMS退回");
                    // The NCC delete is sent only after all local updates have succeeded. With NCC
                    // not required, the local changes alone decide the result.
                    if (MeltezaNccClient.Required)
                    {
                        // 判断出库单NCC（负数）发料单主键
                        if (stockOutModel.NccCgeneralhid.IsNull() || stockOutModel.NccCgeneralhid.IsEmpty())
                        {
                            // Without a stored NCC header key there is nothing to name in the
                            // delete request, so the lambda returns an error instead.
                            return "委外（负数）出库单据" + stockOutModel.bill_no + "未存储NCC（负数）发料单主键，不支持删除NCC" + stockOutModel.NccReturnNO + "委外（负数）发料单。";
                        }

                        // The delete request carries exactly one key, the bill's NccCgeneralhid,
                        // wrapped as an array in u.
                        u<string[]> r = new u<string[]>(
                    new List<string> { stockOutModel.NccCgeneralhid }.ToArray()
                        );

                        var ncc = new MeltezaNccClient();
                        Json responseJson = Json.From(ncc.PostJson("/nccloud/api/ic/materialoutext/operation/delete", r));
                        if (responseJson["success"] != "true")
                        {
                            // The whole response is kept for the log. It is cut just before the
                            // errorStack field when that marker appears after position 0. For
                            // example, a string ending in ,"message":"x","errorStack":"... keeps
                            // everything up to "x.
                            var errorMessage = responseJson.ToString();
                            // 尝试去除不必要信息
                            var ii = errorMessage.IndexOf("\",\"errorStack\":\"");
                            if (ii > 0)
                            {
                                errorMessage = errorMessage.Substring(0, ii);
                            }

                            Logger.Write("删除委外材料（负数）发料对接NCC--WMS退回"
                                , "/nccloud/api/ic/materialoutext/operation/delete"
                                , "删除委外材料（负数）发料对接NCC"
                                , Json.From(r, false).ToString()
                                , errorMessage
                            );
                            // The caller receives only the NCC message field, while the log keeps
                            // the request JSON and the trimmed response.
                            return "退回材料（负数）发料对接NCC删除单据返回错误" + responseJson["message"].ToString();
                        }
                        else
                        {
                            Logger.Write("WMS单据" + stockOutModel.bill_no + "删除NCC委外材料（负数）发料单" + stockOutModel.NccReturnNO + "成功--WMS退回");
                        }
                    }

                    // null means success to callers; any non-null string is an error message.
                    return null;
                });
            }
        }

        /// <summary>
        /// 委外材料（负数）出库删除
        /// </summary>
        public string DelWyStockOutReturn(string profile, string key)
        {

            using (var accessor = new RmMaterialAccessor(profile, Lang))
            {

                // The batch check below is the same as in ReturnWyStockOutReturn, so a bill that
                // cannot be returned cannot be deleted either.
                List<RMaterialBatch> batchList = new List<RMaterialBatch>();
                // 获取出库单数据
                RWyStockOut stockOutModel = accessor.GetRWyStockOut(key);
                if (stockOutModel.IsNull())
                {
                    return "委外（负数）出库单不存在";
                }
                List<RWyStockOutLog> confirmList = accessor.GetStockWyOutByBillNo(stockOutModel.bill_no).Where(x => x.action == "confirm").ToList();

                List<RWyStockOutEntryAuthorizedState> entryList = accessor.GetWyAuthorizedStateEntryList(key);

                foreach (var entry in entryList)
                {
                    var result = accessor.GetBatchInfo(entry.batch_no);
                    var resultItem = result?.FirstOrDefault();
                    if (resultItem != null && resultItem.Status == 5 && resultItem.StockNum == resultItem.FormerReceiveNum)
                    {
                        resultItem.Flag = 2;
                        batchList.Add(resultItem);
                    }
                    else
                    {
                        return "委外（负数）出库单中批次" + entry.batch_no + "存在数量不等于退库数量问题，不支持单据退回";
                    }
                }

                return accessor.InTransaction<string>(() =>
                {
                    // The delete is recorded by setting Flag 2 on the bill itself, while its
                    // status is left unchanged.
                    stockOutModel.Flag = 2;
                    var result = accessor.Update<RWyStockOut>(stockOutModel);
                    if (result.NotEmpty())
                    {
                        return result;
                    }
                    // A new log row records the delete by copying the bill's header fields, with
                    // action "delete" and status "0". The bill date goes through
                    // Convert.ToDateTime and Lucid, so an unparsable bill_date throws inside the
                    // transaction.
                    RWyStockOutLog log = new RWyStockOutLog()
                    {
                        bill_no = stockOutModel.bill_no,
                        bill_date = Convert.ToDateTime(stockOutModel.bill_date).Lucid(true, true, true, false),
                        work_order = stockOutModel.work_order,
                        sale_order = stockOutModel.sale_order,
                        work_qty = stockOutModel.work_qty,
                        remark = stockOutModel.remark,
                        status = "0",
                        operator_code = stockOutModel.operator_code,
                        operator_name = stockOutModel.operator_name,
                        stock_id = stockOutModel.stock_id,
                        stock_name = stockOutModel.stock_name,
                        location_name = stockOutModel.location_name,
                        location_id = stockOutModel.location_id,
                        receive_factory_id = stockOutModel.receive_factory_id,
                        receive_factory_name = stockOutModel.receive_factory_name,
                        action = "delete",
                    };
                    // Insert reports failure as a non-empty string, like the entity Update above.
                    var result4 = accessor.Insert(log, false);
                    if (!result4.IsEmpty())
                    {
                        return result4;
                    }
                    // The batches are updated only after the bill and the new log row have been
                    // written.
                    var result3 = accessor.Update(batchList);
                    if (!result3.Success)
                    {
                        return result3.Message;
                    }
                    Logger.Write("开始对接委外材料（负数）发料删除--WMS删除");
                    // This NCC step works the same way as in ReturnWyStockOutReturn and posts to
                    // the same delete endpoint. Only the log texts and error texts differ.
                    if (MeltezaNccClient.Required)
                    {
                        // 判断出库单NCC（负数）发料单主键
                        if (stockOutModel.NccCgeneralhid.IsNull() || stockOutModel.NccCgeneralhid.IsEmpty())
                        {
                            return "委外出库单据" + stockOutModel.bill_no + "发料时未存储NCC（负数）发料单主键，不支持删除NCC" + stockOutModel.NccReturnNO + "（负数）发料单。";
                        }

                        u<string[]> r = new u<string[]>(
                    new List<string> { stockOutModel.NccCgeneralhid }.ToArray()
                        );

                        var ncc = new MeltezaNccClient();
                        Json responseJson = Json.From(ncc.PostJson("/nccloud/api/ic/materialoutext/operation/delete", r));
                        if (responseJson["success"] != "true")
                        {
                            var errorMessage = responseJson.ToString();
                            // 尝试去除不必要信息
                            var ii = errorMessage.IndexOf("\",\"errorStack\":\"");
                            if (ii > 0)
                            {
                                errorMessage = errorMessage.Substring(0, ii);
                            }

                            Logger.Write("删除委外材料（负数）发料对接NCC--WMS删除"
                                , "/nccloud/api/ic/materialoutext/operation/delete"
                                , "删除委外材料（负数）发料对接NCC"
                                , Json.From(r, false).ToString()
                                , errorMessage
                            );
                            return "退回材料（负数）发料对接NCC删除单据返回错误" + responseJson["message"].ToString();
                        }
                        else
                        {
                            Logger.Write("WMS单据" + stockOutModel.bill_no + "删除NCC委外材料（负数）发料单" + stockOutModel.NccReturnNO + "成功--WMS删除");
                        }
                    }
                    // null signals that the delete and any NCC removal both succeeded.
                    return null;
                });
            }
        }

        /// <summary>
        /// 获取采购退货列表
        /// </summary>
        /// <returns></returns>
        public List<CGReturnListResponse> GetCGReturnList(string profile, string type)
        {
            // Callers always get a list back, which is empty when GetCGNotice returns no rows.
            List<CGReturnListResponse> result = new List<CGReturnListResponse>();
            using (var accessor = new RmMaterialAccessor(profile, Lang))
            {
                var list = accessor.GetCGNotice(type);
                if (list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        // Quantities are compared by absolute value because return quantities may
                        // be negative. For example, PlanNum -5 with FinishedNum -5 gives IsEnd
                        // true, while -5 with -3 gives false.
                        item.IsEnd = Math.Abs(item.PlanNum) == Math.Abs(item.FinishedNum);
                    }

                    result.AddRange(list);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取采购退货详情列表
        /// </summary>
        /// <returns></returns>
        public List<CGRetrunDetailResponse> GetCGReturnDetail(string profile, string key, string no)
        {
            List<CGRetrunDetailResponse> result = new List<CGRetrunDetailResponse>();

            using (var accessor = new RmMaterialAccessor(profile, Lang))
            {
                // The key must resolve to an arrival whose document_no equals no. Otherwise the
                // method throws a localized exception instead of returning an empty list.
                var arrival = accessor.GetArrivalByKey(key);
                if (arrival == null)
                {
                    throw new Exception(Lang.First(320750, "未找到对应退货单。"));
                }
                if (arrival.document_no != no)
                {
                    throw new Exception(Lang.First(320751, "查询退货单失败。"));
                }

                var list = accessor.GetArrivalDetailByArrivalKey(key);
                if (list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        // A line stays selectable while some quantity is still open. For example,
                        // PlanNum -10 with FinishedNum -4 gives true, while -10 with -10 gives
                        // false.
                        item.CanSelect = Math.Abs(item.PlanNum) > Math.Abs(item.FinishedNum);
                    }
                }

                // The detail rows are added whether or not any were found.
                result.AddRange(list);
            }
            return result;
        }


        /// <summary>
        /// 根据规则查询托盘数据
        /// </summary>
        /// <param name="blur"></param>在库中任意位置
        /// <param name="precision"></param>精准条码
        /// <returns></returns>
        public List<WhPackPallets> GetPalletsForCGReturn(string profile, string blur, string precision, string stockId, string materialCode, string supplierCode)
        {
            // The Poly service stays open for the whole loop because each pallet's supplier is
            // resolved through it.
            List<WhPackPallets> result = new List<WhPackPallets>();
            using (var poly = new MesGroup.Poly.Service())
            {
                using (var accessor = new RmMaterialAccessor(profile, Lang))
                {
                    // Passes 2 as the status argument together with the fuzzy and exact barcode
                    // filters. An empty result throws before any supplier or material lookups run.
                    var pallets = accessor.GetPallets(blur, precision, stockId, 2);
                    if (pallets.Count() == 0)
                    {
                        throw new Exception(Lang.First(320748, "当前托盘数据不存在库存中。"));
                    }
                    // 1、查托盘供应商信息
                    var palletsDicSupplier = accessor.Source.Dictionary<string, string>(@"
                select 
                a._key, 
                case                                                                                -- 供应商
                    when c.supplier_key is not null and c.supplier_key <> '' then c.supplier_key    -- 优先使用申请单中的供应商
                    when h.local_factory is not null then h.local_factory 
                    else ''
                end
                from wh_pack_pallets a
                left join wh_apply c on a.applyKey = c._key
                left join wh_cr_movepallet_log h on h._key = a.cr_key
                where a._flag = 1 and a.status = 2 and a._key in ('" + pallets.Select(x => x.Key).Distinct().Select(x => x?.Replace("'", "''")).ToArray().Join("','") + @"')
                ", x => x as string ?? "", x => x as string ?? "");

                    // 2、查采购组件物料码
                    var palletMatdDic = accessor.Source.Dictionary<string, string>(@"
                select 
                a._key, 
                d.materialCode
                from wh_pack_pallets a
                left join wh_apply c on a.applyKey = c._key
                left join wh_assembly_status d on a._key = d.pallet_key
                where a._flag = 1 and a.status = 2 and a._key in ('" + pallets.Select(x => x.Key).Distinct().Select(x => x?.Replace("'", "''")).ToArray().Join("','") + @"')
                ", x => x as string ?? "", x => x as string ?? "");

                    // 3、根据供应商编号找供应商key-》mesSuppliers 公用的有指定key主键
                    var wmsSuppliers = new RmSupplierService().GetPage(profile);
                    // Two dictionaries feed this loop, both keyed by pallet _key and limited to
                    // rows with _flag 1 and status 2. The first holds the supplier value, taken
                    // from the apply's supplier_key when present, else from the move log's
                    // local_factory, else an empty string. The second holds the material code from
                    // the assembly status. The keys are put into the SQL IN list with single
                    // quotes doubled, and null column values become empty strings.
                    foreach (var item in pallets)
                    {
                        palletsDicSupplier.TryGetValue(item.Key, out var supplier);    // 可能是个key 可能是个名字。。。
                        var mSupplier = poly.GetFactoryByProfile(supplier);
                        // This fallback looks up the WMS supplier list from GetPage by Id,
                        // matching the same supplier value, and takes its Code.
                        var wSupplier = (wmsSuppliers
                            .FindAll(x => x.Id == supplier)
                            .FirstOrDefault())?.Code;

                        // The supplier code from the Poly factory lookup wins, and the WMS code is
                        // used only when that lookup gives null. For example, if the factory
                        // lookup finds nothing and the WMS supplier with Id S1 has Code V01, then
                        // sNo is V01.
                        var sNo = mSupplier?.supplier_code ?? wSupplier;
                        palletMatdDic.TryGetValue(item.Key, out var ma);
                        // A pallet is kept only when both the resolved supplier code and its
                        // material code equal the requested values exactly. A pallet missing from
                        // a dictionary compares as null.
                        if (sNo == supplierCode && ma == materialCode)
                        {
                            result.Add(item);
                        }
                    }
                    // An empty result becomes an exception, so callers never receive an empty list
                    // from this method.
                    if (result.Count() == 0)
                    {
                        throw new Exception(Lang.First(320749, "当前托盘数据供应商或物料编码不满足退货要求,或托盘不是采购组件不能退货。"));
                    }
                }
                return result;
            }
        }
    }
}
