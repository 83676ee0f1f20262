/*
 * Exposes warehouse and depot report queries as POST endpoints under api/DepotReport. Most actions
 * read named fields from a dynamic request body through Extensions.GetText or GetInt32. Each
 * action passes its values to the single DepotReportDal held in dao and returns that call's result
 * through Json. Two actions bind typed models instead of dynamic input. Apart from one default
 * value, no action validates or reshapes its inputs, so filtering and date handling are left
 * entirely to the data layer.
 */
using Apewer;
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;
using One.MesReport.Web;

namespace Warehouse.WebApi {
    [RoutePrefix("api/DepotReport")]
    public class DepotController : ApiController {
        /// <summary>
        /// This is the one data-access object for the controller instance, and every action uses
        /// it. The controller keeps no other state.
        /// </summary>
        DepotReportDal dao = new DepotReportDal();
        [HttpPost()]
        [Route("ListPacksInfo")]
        public IHttpActionResult ListPacksInfo(dynamic input) {
            // Dates arrive and are forwarded as text without parsing here, so the accepted format
            // is whatever the data layer handles.
            var start = Extensions.GetText(((dynamic)input).start);
            var end = Extensions.GetText(((dynamic)input).end);
            var pallet = Extensions.GetText(((dynamic)input).pallet);  //托盘
            // Shift is the only field in this controller read with GetInt32. Every other field
            // stays text.
            var shift = Extensions.GetInt32(((dynamic)input).shift);   //班次
            return Json(dao.ListPacksInfo(start, end,pallet,shift));
        }
        [HttpPost()]
        [Route("ListPalletDetail")]
        public IHttpActionResult ListPalletDetail(dynamic input) {
            var pallet = Extensions.GetText(((dynamic)input).pallet); //托盘号
            return Json(dao.ListPalletDetail(pallet));
        }
        [HttpPost()]
        [Route("PreDelivery")]
        public IHttpActionResult PreDelivery(dynamic input) {
            var state = Extensions.GetText(((dynamic)input).state);  //结案状态
            var start = Extensions.GetText(((dynamic)input).start);  //开始日期
            var end = Extensions.GetText(((dynamic)input).end);  //结束日期
            var custom = Extensions.GetText(((dynamic)input).custom); //客户名称
            var batch = Extensions.GetText(((dynamic)input).batch); //客户订单
            var container = Extensions.GetText(((dynamic)input).container);  //货柜号
            var palletno = Extensions.GetText(((dynamic)input).palletno);  //托盘编号
            // A null or empty state becomes "complete", so a caller that omits the field sends
            // "complete" to the data layer. Any other value, including whitespace, passes through
            // unchanged.
            if (string.IsNullOrEmpty(state)) { state = "complete"; }
            return Json(dao.PreDelivery(state, start, end, custom, batch, container, palletno));
        }
        [HttpPost()]
        [Route("DeliveryCount")]
        public IHttpActionResult DeliveryCount(dynamic input) {
            var start = Extensions.GetText(((dynamic)input).start);  //开始日期
            var end = Extensions.GetText(((dynamic)input).end);  //结束日期
            var custom = Extensions.GetText(((dynamic)input).custom); //客户编码
            var palletno = Extensions.GetText(((dynamic)input).palletno);  //托盘编号
            return Json(dao.DeliveryCount( start, end, custom, palletno));
        }
        [HttpPost()]
        [Route("StorageLocationSls")]
        public IHttpActionResult StorageLocationSls(dynamic input) {
            // The body is accepted but never read, because this query takes no filter.
            return Json(dao.StorageLocationSls());
        }

        [HttpPost()]
        [Route("StorageLocationPallets")]
        public IHttpActionResult StorageLocationPallets(dynamic input) {
            // Passing a dynamic argument makes the call dynamically bound, so its result is
            // dynamic. The string cast gives slid a static type, unlike the other locals here.
            var slid = (string)Extensions.GetText(((dynamic)input).slid);

            return Json(dao.StorageLocationPallets(slid));
        }

        [HttpPost()]
        [Route("ListTStock")]
        public IHttpActionResult ListTStock(dynamic input) {
            // The input is ignored, as in StorageLocationSls.
            return Json(dao.ListTStock());
        }

        [HttpPost()]
        [Route("FinishedInventory")]
        public IHttpActionResult FinishedInventory(dynamic input) {
            var tstock = Extensions.GetText(((dynamic)input).tstock);
            var workorder = Extensions.GetText(((dynamic)input).workorder);
            var palletno = Extensions.GetText(((dynamic)input).palletno);
            return Json(dao.FinishedInventory(tstock, workorder, palletno));
        }

        [HttpPost()]
        [Route("FinishedInventoryLX")]
        public IHttpActionResult FinishedInventoryLX(dynamic input) {
            var tstock = Extensions.GetText(((dynamic)input).tstock);
            var workorder = Extensions.GetText(((dynamic)input).workorder);
            var palletno = Extensions.GetText(((dynamic)input).palletno);
            // This reads the same three filters as FinishedInventory but calls the data layer's LX
            // variant. Holding the result in a local before Json changes nothing about the output.
            var result = dao.FinishedInventoryLX(tstock, workorder, palletno);
            return Json(result);
        }


        [HttpPost()]
        [Route("StorageApplied")]
        public IHttpActionResult StorageApplied(WarehouseOutModel input) {
              // The framework binds the typed WarehouseOutModel, which is then passed whole to the
              // data layer. No fields are extracted here.
              return Json(dao.StorageApplied(input));
        }


        /// <summary>
        /// 出库退料跟踪表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost()]
        [Route("StockInData")]
        public IHttpActionResult StockInData(StockDataNewModel model) {
            // The seven model properties are passed by position, so their order must match the
            // data-layer parameters. Swapping two parameters of the same type would still compile
            // without warning.
            var list = dao.StockInData(model.start, model.end, model.pallet, model.serial, model.order, model.workorder, model.stockId);

            return Json(list);
        }

        #region 仓库申请单 
        [HttpPost()]
        [Route("WarehousingApply")]
        public IHttpActionResult WarehousingApply(dynamic input) {
            // WarehousingApply and WarehousingApplication read the same seven fields, including
            // the grade bounds as text. They differ only in which data-layer method they call.
            var BeginTime = Extensions.GetText(((dynamic)input).BeginTime);
            var EndTime = Extensions.GetText(((dynamic)input).EndTime);
            var  WorkShop=Extensions.GetText(((dynamic)input).WorkShop);
            var ShiftType = Extensions.GetText(((dynamic)input).ShiftType);
            var WorkOrder = Extensions.GetText(((dynamic)input).WorkOrder);
            var MaxGrade = Extensions.GetText(((dynamic)input).MaxGrade);
            var MinGrade = Extensions.GetText(((dynamic)input).MinGrade);

            return Json(dao.WarehousingApply(BeginTime, EndTime, WorkShop, ShiftType, WorkOrder, MaxGrade, MinGrade));
        }
        /// <summary>
        /// 仓库申请单
        /// </summary>
        /// <param name="input"></param>
        [HttpPost()]
        [Route("WarehousingApplication")]
        public IHttpActionResult WarehousingApplication(dynamic input) {

            var BeginTime = Extensions.GetText(((dynamic)input).BeginTime);
            var EndTime = Extensions.GetText(((dynamic)input).EndTime);
            var WorkShop = Extensions.GetText(((dynamic)input).WorkShop);
            var ShiftType = Extensions.GetText(((dynamic)input).ShiftType);
            var WorkOrder = Extensions.GetText(((dynamic)input).WorkOrder);
            var MaxGrade = Extensions.GetText(((dynamic)input).MaxGrade);
            var MinGrade = Extensions.GetText(((dynamic)input).MinGrade);

            return Json(dao.WarehousingApplication(BeginTime, EndTime, WorkShop, ShiftType, WorkOrder, MaxGrade, MinGrade));
        }
        #endregion
        #region 发货数量统计
        [HttpPost()]
        [Route("DeliverStatistics")]
        public IHttpActionResult DeliverStatistics(dynamic input) {
            // Besides the time range, SaleName is the only filter sent for delivery statistics.
            var BeginTime = Extensions.GetText(((dynamic)input).BeginTime);
            var EndTime = Extensions.GetText(((dynamic)input).EndTime);
            var SaleName = Extensions.GetText(((dynamic)input).SaleName);
            return Json(dao.DeliverStatistics(BeginTime, EndTime, SaleName));
        }
        #endregion


    }
}
