/*
 * Exposes one POST endpoint that reads a work order and a test time range from a dynamic body,
 * passes them to UpshiftRateDal.Upshift and returns the rows as raw JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;
using System.Web;
using Warehouse.DAL.YL;
using Warehouse.WebApi;
using Warehouse.WebApi.Model;
using Apewer;


namespace Warehouse.WebApi.YL
{
    public class UpshiftRateController : ApiController
    {
        private UpshiftRateDal DT = new UpshiftRateDal();
        [Route("api/UpshiftRate/UpshiftRate"), HttpPost]
        public IHttpActionResult UpshiftRate(dynamic para)
        {
            // The wo, bt and et values reach the query unchanged, and no exception is caught here.
            string workorder = para.wo;
            string testTimeBegin = para.bt;
            string testTimeEnd = para.et;
            List<object> leadrate = DT.Upshift(workorder, testTimeBegin, testTimeEnd);
            return Json(leadrate);
        }
    }
}
