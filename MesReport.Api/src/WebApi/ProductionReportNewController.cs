/*
 * Serves the production report endpoints over HTTP POST. Two queries go through a 生产在制报表 object
 * that is disposed once its result is wrapped, and one returns DT.StationNbrAndGoingtest output as
 * raw JSON. The finished-component query turns newline-separated work order and pallet inputs into
 * quote-escaped lists, then reshapes each returned row into a numbered object under rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using One;
using One.MesReport.Table;
using Warehouse.WebApi.Model;
using Warehouse.WebApi;
using Warehouse.DAL.Report;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 生产报表
    /// </summary>
    public partial class ProductionReportNewController : BaseController
    {
        /// <summary>
        /// Instance field, so each controller instance gets its own ProductionReportDal.
        /// GetWorkOrderDetailByProcess in the WorkOrder part declares a local DT that hides this
        /// field inside that method.
        /// </summary>
        ProductionReportDal DT = new ProductionReportDal();
        #region 在制品报表
        /// <summary>
        /// 查询工站台数报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("api/ProductionReportNew/StationNbrAndGoingNew")]
        public IHttpActionResult QueryInfo(ProductionReportModel model)
        {
            // The using block disposes the report object after Count has run and Success has built
            // the response.
            using (var a = new 生产在制报表())
            {
                var data = a.Count(model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, 
                    model.WorkOrder, model.Station, model.Sales, model.WorkTime, model.WorkClass);
                return Success(new { rows = data });
            }
        }

        /// <summary>
        /// 查询工站工单详情报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("api/ProductionReportNew/StationDetailedNew")]  //QueryStatus
        public IHttpActionResult QueryStatus(dynamic model)
        {
            using (var a = new 生产在制报表())
            {
                // Members of the dynamic model are bound at run time. The as string cast yields
                // null rather than throwing when a value is not a string.
                var data = a.Detailed(model.begin as string, model.end as string, model.traceShift as string,
                    model.userShift as string, model.areaCode as string, model.nextProc as string, model.order as string, model.wo as string, model.finalGrade as string);
                return Success(data);
            }
        }

        /// <summary>
        /// 测试过站状态详情
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/ProductionReportNew/StationNbrAndGoingWKSNew"), HttpPost]
        public IHttpActionResult QueryInfoWKS(StationNbrAndGoingWKSNew model)
        {
            var data = DT.StationNbrAndGoingtest(model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.Station, model.Machine, model.WorkOrder, model.Sales, model.WorkTime, model.WorkClass);
            // Returned through Json rather than Success, so the payload is the bare query result
            // with no wrapper.
            return Json(data);
        }
        #endregion

        #region 成品报表
        /// <summary>
        /// 查询成品报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("api/ProductionReportNew/getFinishedComponent")]
        public IHttpActionResult GetFinishedComponent(FinishedComponentModel model)
        {
            try
            {
                // Splits on CRLF or LF, trims each entry, removes duplicates, drops entries that
                // are empty after trimming, doubles single quotes and joins with ','. Example:
                // "A1\n A1 \n\nB'2" gives A1','B''2. No outer quotes are added here. Distinct runs
                // after the trim, so " A1 " and "A1" count as one entry.
                var workOrder = string.IsNullOrEmpty(model.WorkOrder) ? "" : string.Join("','", model.WorkOrder.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => (x.Trim())).Distinct().Where(s => !string.IsNullOrEmpty(s)).Select(QuoteLiteral).ToList());
                var palletNbr = string.IsNullOrEmpty(model.PalletNbr) ? "" : string.Join("','", model.PalletNbr.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => (x.Trim())).Distinct().Where(s => !string.IsNullOrEmpty(s)).Select(QuoteLiteral).ToList());
                var dt = DT.GetFinishedComponent(workOrder, palletNbr, model.BeginTime);
                List<object> lData = new List<object>();
                var i = 0;
                dt.ForEach(item =>
                {
                    // The counter is incremented before the row is added, so no is 1-based.
                    i++;
                    // The computation is packageWatt = power_grade × cell_qty / 1,000,000.0; the
                    // floating divisor avoids integer division. Example: 550 and 31 give 0.01705.
                    lData.Add(new
                    {
                        no = i,
                        packDate = item.pack_date,
                        saleOrder = item.sale_order,
                        typeName = item.source_desc,
                        powerGrade = item.power_grade,
                        familyCode = item.family_code,
                        productCode = item.product_code,
                        workorder = item.workorder,
                        finalGrade = item.final_grade,
                        currentGrade = item.current_grade,
                        qty = item.cell_qty,
                        packageWatt = item.power_grade * item.cell_qty / 1000000.0
                    });
                });
                return Success(new { rows = lData }, false, false);
            }
            catch (Exception ex)
            {
                // Any exception returns a Failure response, including a null model or an error
                // raised by GetFinishedComponent.
                return Failure(ex);
            }
        }

        /// <summary>
        /// Only doubles embedded single quotes. Callers add the separators and any surrounding
        /// quotes themselves.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value.Replace("'", "''");
        }
        #endregion
    }
}
