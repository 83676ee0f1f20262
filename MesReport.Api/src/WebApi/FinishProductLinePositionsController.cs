/*
 * Accepts a POST body with seven filter fields and copies each into a string. It passes them to
 * FinishProductLinePositionsDal and returns the rows as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 计件线上库存统计
    /// </summary>
    public class FinishProductLinePositionsController : ApiController
    {
        FinishProductLinePositionsDal DT = new FinishProductLinePositionsDal();
        #region 计件线上库存统计
        /// <summary>
        /// 计件线上库存统计
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [Route("api/FinishProductLinePositions/FinishProductLinePositions"), HttpPost]
        public IHttpActionResult Repair(dynamic para)
        {
            // para is dynamic, so these member names must match the keys the client sends and are
            // bound only at run time.
            string area_code = para.area_code;
            string sale_order = para.sale_order;
            string stations = para.stations;
            string workOrder = para.workOrder;
            string container = para.container;
            string palletnbr = para.palletnbr;
            string serialnbr = para.serialnbr;
            // The argument order must follow the DAL's parameter list, since all seven are strings
            // and a swap would still compile.
            List<dynamic> lis = DT.FinishProductLinePositions(area_code, sale_order, stations, workOrder, container, palletnbr, serialnbr);
            return Json(lis);
        }
        #endregion
    }
}
