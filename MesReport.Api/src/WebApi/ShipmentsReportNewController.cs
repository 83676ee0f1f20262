/*
 * Exposes three POST endpoints for shipment reports. Each one turns request fields into arguments
 * for a data-access call and returns the resulting rows. Two data-access objects are created once
 * per controller instance, while the customized detail report builds a DepotReportDal on each
 * call. That report runs only under one profile name, and it rewrites each row's pack_date before
 * returning.
 */
using Apewer;
using Apewer.AspNetBridge;
using One;
using System;
using System.Text.RegularExpressions;
using System.Web;
using Warehouse.WebApi.Model;
using Warehouse.DAL.Report;
using Warehouse.DAL.LCL;
using One.MesReport.Web;

namespace Warehouse.WebApi {
    public class ShipmentsReportNewController : BaseController {

        private global::Warehouse.DAL.ShipmentsReportDal.ShipmentsReportDal DT =
            new global::Warehouse.DAL.ShipmentsReportDal.ShipmentsReportDal();

        private global::Warehouse.DAL.LCL.LCLMSDal DT2 = new global::Warehouse.DAL.LCL.LCLMSDal();
        private static NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 出货报表查询新
        /// </summary>
        /// <param name="model">查询参数</param>
        /// <returns></returns>
        [Route("api/ShipmentsReportNew/ShipmentsReportsNew")]
        [HttpPost]
        public IHttpActionResult QueryInfo(ShipmentReportModel model) {
            string tray = string.Empty;
            if (model.Palletno != null) {
                // Every whitespace character becomes a plain space, and single quotes are doubled
                // so each pallet number can sit inside a SQL string literal.
                tray = Regex.Replace(model.Palletno, @"\s", " ").Replace("'", "''");
            }
            // Splits the pallet numbers on spaces into a quoted, comma-separated list, for example
            // "P1 P2" becomes 'P1','P2'. Repeated spaces give empty entries, so "P1  P2" becomes
            // 'P1','','P2'.
            string str = "\'" + tray.Replace(" ", "\',\'") + "\'"; //PalletNo
            var dt = DT.ShipmentsReport(model.Stock, model.StockLocation, str);
            return Json(dt);
        }

        /// <summary>
        /// 出货报表查询 -- valbenex
        /// </summary>
        /// <param name="post">查询参数</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/shipmentReport/shipmentDetailsForZenvavia")]
        public IHttpActionResult ShipmentDetailsForZenvavia(ShipmentWaterModel post) {
            string stime = Extensions.GetText(post.BeginTime, "").TrimDate();
            string etime = Extensions.GetText(post.EndTime, "").TrimDate();
            string customerName = Extensions.GetText(post.Customer, "");
            string containerNo = Extensions.GetText(post.ContainerNo, "");
            string workorder = Extensions.GetText(post.workOrder, "");

            var DBHandle = new DepotReportDal();
            // Any other profile gets a failure message and no query is run.
            if (One.OneProgram.ProfileName == "valbenex") {
                var dt = DBHandle.JournalDetailsByModuleCountForZenvavia(stime, etime, customerName, containerNo, workorder);
                foreach (dynamic item in dt) {
                    // Rows are treated as dynamic, so pack_date is read and reassigned at runtime
                    // on whatever row type the call returns.
                    item.pack_date = ClockUtility.Lucid(item.pack_date);
                }

                return Success(dt);
            } else {
                return Failure("此报表为定制，暂不支持查询。");
            }
        }

        /// <summary>
        /// 货物出货清单
        /// </summary>
        /// <param name="container">柜号</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/shipmentReport/QueryPalletListByConatiner")]
        public IHttpActionResult GetWarehouseInOrder(string container) {
            try {
                var retdata = DT2.QueryPalletListByContainer(container);
                return Json(retdata);
            } catch (System.Exception ex) {
                // Query exceptions are returned as a failure result instead of propagating.
                return Failure(ex);
            }
        }
    }
}
