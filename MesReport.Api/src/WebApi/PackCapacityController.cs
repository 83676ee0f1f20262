/*
 * Serves a packing-station capacity report: a POST action pulls three filters from a dynamic body,
 * queries a DAL, and returns the rows as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;
using System.Web;

namespace Warehouse.WebApi
{
    public class PackCapacityController : Apewer.AspNetBridge.ApiController
    {
        global::Warehouse.DAL.Report.PackCapacityDal DT = new global::Warehouse.DAL.Report.PackCapacityDal();
               //表单：包装台产能统计
        [Route("api/PackCapacity/PackCapacityStat")]
        [HttpPost]
        public IHttpActionResult Repair(dynamic para)
        {
            string workshop = para.workshop;
            string workorder = para.workorder;
            string saleorder = para.saleorder;
            // The cast throws unless the DAL returns a List<object> or null.
            List<object> list = (List<object>)DT.PackCapacity(workshop, workorder, saleorder);
            return Json(list);
        }
    }
}
