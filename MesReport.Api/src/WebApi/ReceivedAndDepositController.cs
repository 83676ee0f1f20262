/*
 * Exposes one POST endpoint that reads five string fields from the request body, runs the
 * received-and-deposit report query and returns its list as JSON.
 */
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Web;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    public class ReceivedAndDepositController : Apewer.AspNetBridge.ApiController
    {
        [Route("api/ReceivedAndDeposit/ReceivedAndDeposit")]
        [HttpPost]
        public IHttpActionResult QueryInfo(dynamic para)
        {
            string locationname = para.locationname;
            string name = para.name;
            string bt = para.bt;
            string et = para.et;
            string sale_order = para.sale_order;
            // Arguments go in this order, not the order they were read above.
            var list = DT.ReceivedAndDeposit(bt, et, name, locationname, sale_order);
            return Json(list);
        }
        ReceivedAndDepositDAL DT = new ReceivedAndDepositDAL();
    }
}
