/*
 * Query endpoints of the stock-out report controller. Each action copies the filter fields from
 * its posted model, passes them to a DT query, and returns the result through Json. Any exception
 * raised inside the try is turned into a Failure(ex) reply. The pack-number endpoints first turn a
 * newline-separated text box into a quoted, comma-joined list before querying, and the
 * warehouse-in detail endpoint picks its query from the active profile name.
 */
using System;
using System.Collections.Generic;
using Apewer.Web;
using Apewer.AspNetBridge;
using Warehouse.WebApi.Model;
using System.Data;
using One;
using Warehouse.Models.DTO;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using Apewer;
using System.Linq;
using Newtonsoft.Json;

namespace Warehouse.WebApi.Warehouse
{
    /// <summary>
    /// 报表接口
    /// </summary>
    public partial class StockOutController : BaseController
    {
        /// <summary>
        /// 出入库汇总表
        /// </summary>
        /// <param name="model"></param>
        [HttpPost, Route("api/StockOut/GetAllOutStock")]
        public IHttpActionResult GetAllOutStock(OutReportModel model)
        {
            // These reads sit outside the try, so a null model throws past the catch instead of
            // being answered with Failure; the same holds for the other actions that read fields
            // before try.
            string pallet_nbr = model.pallet_nbr;
            string start = model.inboundDate;
            string end = model.outboundDate;

            try
            {
                // The list from DT.Storage is serialised as returned; no paging, sorting or
                // filtering happens here.
                List<object> lStock = DT.Storage(pallet_nbr, start, end);
                return Json(lStock);
            }
            catch(Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        /// 出入库汇总表
        /// </summary>
        /// <param name="model"></param>
        [HttpPost, Route("api/StockOut/GetAllInStock")]
        public IHttpActionResult GetAllInStock(InReportModel model)
        {
            string pallet_nbr = model.pallet_nbr;
            string start = model.inboundDate;
            string end = model.outboundDate;

            try
            {
                List<object> lStock = DT.InStock(pallet_nbr, start, end);
                return Json(lStock);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        /// 部件追踪表
        /// </summary>
        /// <param name="model"></param>
        [HttpPost, Route("api/StockOut/GetAllComponentTracking")]
        public IHttpActionResult GetAllComponentTracking(ComponentTrackingModel model)
        {
            string start = model.inboundDate;
            string end = model.outboundDate;
            string workorder = model.workorder;
            string sale_order = model.sale_order;
            try
            {
                // The argument order here is start, end, workorder, sale_order, unlike the
                // pallet-first order of the stock summary queries, so keep it in step with the DT
                // signature.
                List<object> lStock = DT.ComponentTrackingStock(start, end, workorder, sale_order);
                return Json(lStock);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        /// 工单跟踪表
        /// </summary>
        /// <param name="model"></param>
        [HttpPost, Route("api/Order/CompletionInfo")]
        public IHttpActionResult OrderCompletion(OrderTrackingModel model)
        {
            string start = model.TestTimeBegin;
            string end = model.TestTimeEnd;
            string workorder = model.workorder;
            string Sales = model.Sales;
            try
            {
                // This query yields a single OrderResponse object rather than a list, so the JSON
                // body is an object, not an array.
                OrderResponse dt = DT.OrderComponentInfo(start, end, workorder, Sales);
                
                return Json(dt);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, under the report title, before the full
                // exception goes to Failure.
                Logger.Write(this, "工单跟踪表", ex.Message);
                return Failure(ex);
            }
        }

        /// <summary>
        /// 入库单据明细
        /// </summary>
        /// <param name="model"></param>
        [HttpPost, Route("api/StockOut/GetWarehouseIn")]
        public IHttpActionResult GetWarehouseIn(WarehouseInModel model)
        {
            string palletno = model.palletno;
            string workorder = model.workorder;
            string source_desc = model.source_desc;
            string inboundDate = model.inboundDate;
            string outboundDate = model.outboundDate;
            try
            {
                List<object> dt = new List<object>();
                // The profile name "valbenex" switches to the ZR query with the same arguments in
                // the same order; any other profile uses the standard query.
                if(One.OneProgram.ProfileName== "valbenex")
                {
                    dt = DT.GetWarehouseInForZR(workorder, source_desc, palletno, inboundDate, outboundDate);
                }
                else
                {
                    dt = DT.GetWarehouseIn(workorder, source_desc, palletno, inboundDate, outboundDate);
                }
                
                return Json(dt);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
        /// <summary>
        /// 入库单据明细（包箱）
        /// </summary>
        /// <param name="model"></param>
        [HttpPost, Route("api/StockIn/GetMITEVANStockIn")]
        public IHttpActionResult GetWarehouseInForMITEVAN(InStockModel model)
        {
   
            try
            {
                string pack_nbrs = "";
                if (!string.IsNullOrEmpty(model.pack_nbr))
                {
                    // Lines are split on CRLF or LF, trimmed, single quotes doubled, duplicates
                    // removed, and blank results dropped. For example "A1\r\n A1 \n'B" gives A1
                    // and ''B.
                    var pack_nbrList = model.pack_nbr.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x=>x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    pack_nbrs = string.Join("','", pack_nbrList);
                    // Wrapping the joined list gives 'A1','''B' for that example. An empty or null
                    // pack_nbr leaves pack_nbrs as "". Input made only of blank lines yields an
                    // empty list, so the result is '' (two quotes) rather than "".
                    pack_nbrs = "'" + pack_nbrs + "'";
                }


                List<object> dt = DT.GetWarehouseInForMITEVAN(model.workorder,model.sale_order,model.shift_type,model.area_code, pack_nbrs, model.inboundDate, model.outboundDate);

                return Json(dt);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        /// 入库单据明细功率段与功率汇总（包箱）
        /// </summary>
        /// <param name="model"></param>
        [HttpPost, Route("api/StockIn/GetMITEVANStockInDetail")]
        public IHttpActionResult GetWarehouseInForMITEVAN(InStockDetailModel model)
        {

            try
            {
                string pack_nbrs = "";
                if (!string.IsNullOrEmpty(model.pack_nbr))
                {
                    // Same pack-number preparation as the GetMITEVANStockIn action; the two
                    // overloads are told apart by model type and route.
                    var pack_nbrList = model.pack_nbr.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    pack_nbrs = string.Join("','", pack_nbrList);
                    pack_nbrs = "'" + pack_nbrs + "'";
                }


                // This query also takes minPower and maxPower for the power-range summary, after
                // the date range.
                List<object> dt = DT.GetDetaInForMITEVAN(model.workorder,model.sale_order,model.shift_type,model.area_code, pack_nbrs, model.inboundDate, model.outboundDate,model.minPower,model.maxPower);

                return Json(dt);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        /// 出库单据明细
        /// </summary>
        /// <param name="model"></param>
        [HttpPost, Route("api/StockOut/GetWarehouseOut")]
        public IHttpActionResult GetWarehouseOut(WarehouseOutModel model)
        {
            string palletno = model.palletno;
            // Only the two outbound-detail actions pass their dates through TrimDate; the other
            // actions forward the date strings unchanged.
            string inboundDate = model.inboundDate.TrimDate();
            string outboundDate = model.outboundDate.TrimDate();
            try
            {
                List<object> dt = DT.GetWarehouseOut(palletno, inboundDate, outboundDate);
                return Json(dt);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        /// 出库单据明细
        /// </summary>
        /// <param name="model"></param>
        [HttpPost, Route("api/StockOut/GetWarehouseOutZR")]
        public IHttpActionResult GetWarehouseOutZR(WarehouseOutModel model)
        {
            string palletno = model.palletno;
            string inboundDate = model.inboundDate.TrimDate();
            string outboundDate = model.outboundDate.TrimDate();
            try
            {
                // Same inputs as GetWarehouseOut; only the DT query called differs.
                List<object> dt = DT.GetWarehouseOutZR(palletno, inboundDate, outboundDate);
                return Json(dt);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        /// 入库单据报表
        /// </summary>
        /// <param name="model"></param>
        [HttpPost, Route("api/StockOut/GetWarehouseInOrder")]
        public IHttpActionResult GetWarehouseInOrder(dynamic model)
        {
            // The model is dynamic, so the posted JSON must carry the members order, source_desc,
            // start, end and palletno, each read through GetText. Note that order feeds workorder
            // and that palletno is passed last to the query.
            string workorder = GetText(model.order);
            string cust_order_nbr = GetText(model.source_desc);
            string start = GetText(model.start);
            string end = GetText(model.end);
            string palletno = GetText(model.palletno);
            try
            {
                List<object> dt = DT.GetWarehouseInOrder(workorder, cust_order_nbr,start, end, palletno);
                return Json(dt);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
    }

}
