/*
 * Exposes two POST endpoints that read a workshop and, for one of them, a begin and end time from
 * the request body. Each value has its single quotes removed and is wrapped in doubled quotes
 * before being passed to DT, and the result is returned as JSON.
 */
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Apewer;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public partial class ComprehensiveYieldNewController : ApiController
    {

        [Route("api/ComprehensiveYieldFinalYieldWithTimeNew/ComprehensiveYieldFinalYieldWithTimeNew")]
        [HttpPost]
        public IHttpActionResult ComprehensiveYieldFinalYieldWithTime(dynamic para)
        {
            // Prefixing an empty string turns a missing field into an empty string, so workshop
            // A'1 becomes ''A1'' and a missing workshop becomes ''''.
            string workShop = "''" + ("" + para.workshop).Replace("'", "") + "''";
            string beginTime = "''" + ("" + para.beginTime).Replace("'", "") + "''";
            string endTime = "''" + ("" + para.endTime).Replace("'", "") + "''";

            var val = this.DT.ComprehensiveYieldFinalYieldWithTime(workShop, beginTime, endTime);

            return Json(val);
        }

        [Route("api/ComprehensiveYieldFinalYieldNew/ComprehensiveYieldFinalYieldNew")]
        [HttpPost]
        public IHttpActionResult ComprehensiveYieldFinalYield(dynamic para)
        {
            string workShop = "''" + ("" + para.workshop).Replace("'", "") + "''";

            var val = this.DT.ComprehensiveYieldFinalYieldNew(workShop);

            return Json(val);
        }
    }
}
