/*
 * Handles a POST at api/YieldByStationAndEqp/Station_capacity by handing the whole dynamic body to
 * the DAL, unparsed, and returning its result as JSON.
 */
using Apewer.AspNetBridge;
using System.Web;
using Warehouse.DAL.YieldByStationAndEqp;

namespace Warehouse.WebApi
{
    public class YieldByStationAndEqpController:ApiController
    {
        YieldByStationAndEqp YBSAE = new YieldByStationAndEqp();
        [Route("api/YieldByStationAndEqp/Station_capacity"), HttpPost]
        public IHttpActionResult Station_capacity(dynamic para)
        {
            var stw = YBSAE.Station_capacity(para);
            return Json(stw);
        }
    }
}
