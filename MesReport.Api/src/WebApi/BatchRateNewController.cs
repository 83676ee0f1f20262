/*
 * Serves a POST endpoint that returns per-work-order completion counts filtered by workshop, work
 * order and sales order. ShowData passes the request model to FinalizeWorkOrder, which queries
 * BatchRateDal and copies each returned row into a new object, adding a stocked-percentage string.
 * The list comes back wrapped as { list } in a success response, and any exception is returned as
 * a failure response instead.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Apewer;
using Apewer.AspNetBridge;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 批次完工率表 控制器
    /// </summary>
    /// <summary>
    /// 批次完工率_控制器
    /// </summary>
    public class BatchRateNewController : BaseController
    {
        #region 批次_成品单出入库

        /// <summary>
        /// 批次_成品单出入库
        /// </summary>
        /// <param name="model">批次_成品单出入库</param>
        /// <returns>数据集</returns>
        /// <remarks>2022.11.15</remarks>
        [HttpPost, Route("api/finalize/showData")]
        public IHttpActionResult ShowData(BatchRateModel model)
        {
            // The try covers both the database query and the per-row mapping, since both run
            // inside FinalizeWorkOrder.
            try
            {

                var list = FinalizeWorkOrder(model);
                return Success(new { list });
            }
            catch (Exception e)
            {
                return Failure(e);
            }
        }
        #endregion 批次_成品单出入库


        /// <summary>
        /// A single data-access instance is created with each controller instance and used by every
        /// FinalizeWorkOrder call on it.
        /// </summary>
        private DAL.Report.BatchRateDal DT = new DAL.Report.BatchRateDal();
        public List<object> FinalizeWorkOrder(BatchRateModel model)
        { 
            // Only WorkShop, WorkOrder and Sales reach the query, and a null model throws here.
            var list = DT.FinalizeWorkOrder(model.WorkShop, model.WorkOrder, model.Sales);
            List<object> newlist = new List<object>();
            // Rows are read as dynamic, so a missing column only shows up at runtime, as an
            // exception caught by ShowData.
            foreach (dynamic item in list)
            {
                // rkbf is the stocked share: the rkNumber/totalNumber ratio is rounded to four
                // decimals before scaling, so the string keeps at most two decimals, e.g. 37/120 =
                // 0.30833… rounds to 0.3083 and becomes "30.83%". A zero totalNumber gives
                // "0%" for that row without dividing.
                newlist.Add(new
                {
                    areaName = item.areaName,
                    customer = item.customer,
                    sale_order = item.sale_order,
                    workorder = item.workorder,
                    plan_qty = item.plan_qty,
                    totalNumber = item.totalNumber,
                    rkNumber = item.rkNumber,
                    rkbf = Apewer.NumberUtility.Decimal(item.totalNumber) == 0 ? "0%" : Math.Round(Apewer.NumberUtility.Decimal(item.rkNumber)/Apewer.NumberUtility.Decimal(item.totalNumber),4)*100+"%",
                    tmbfNumber = item.tmbfNumber,
                    zjbfNumber = item.zjbfNumber,
                    smNumber = item.smNumber,
                    hjNumber = item.hjNumber,
                    dcNumber = item.dcNumber,
                    qelNumber = item.qelNumber,
                    cyNumber = item.cyNumber,
                    cyhjNumber = item.cyhjNumber,
                    zkNumber = item.zkNumber,
                    ivNumber = item.ivNumber,
                    helNumber = item.helNumber,
                    qjNumber = item.qjNumber,
                    bzNumber = item.bzNumber,
                    startTime = item.startTime,
                    finish_time = item.finish_time,
                    endTime = item.endTime,
                });
            }
            // Rows keep the order the data layer returned them in, and no rows gives an empty list
            // rather than null.
            return newlist;
        }

    }

}
