/*
 * Handles a POST at api/WorkLot/WorkLot by passing the body's date range, workshop and sales order
 * straight to WorkLotDal.WorkLot and returning its list as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;
using System.Web;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    public class WorkLotController : ApiController
    {
        private WorkLotDal DT = new WorkLotDal();
        [Route("api/WorkLot/WorkLot"), HttpPost]
        public IHttpActionResult QueryInfo(dynamic para) 
        {
            string begintime = para.begintime;
            string endtime = para.endtime;
            string workshop = para.workshop;
            string sale_order = para.sale_order;
            // WorkLot takes a list of work orders, but this endpoint only ever fills it with the
            // single workorder field.
            List<string> wo = new List<string>();
                wo.Add(para.workorder);
            List<object> s = DT.WorkLot(begintime, endtime, workshop, sale_order,wo);
            return Json(s);
        }
    }
}
