/*
 * Serves a POST endpoint that reads machine, workshop, bt and et from a dynamic body and returns
 * the fragmentation data layer's result list as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    public class FragmentationRateApiController : ApiController
    {
        private FragmentationRateDal DT = new FragmentationRateDal();

        [Route("api/FragmentationRate/FragmentationRate")]
        [HttpPost]
        public IHttpActionResult Fragment(dynamic para)
        {
            var s1 = (string)para.machine;
            var s2 = (string)para.workshop;
            var s3 = (string)para.bt;
            var s4 = (string)para.et;
            // Arguments go in positional order: machine, workshop, bt, et.
            List<object> list = DT.Fragmentation(s1, s2, s3, s4);
            return Json(list);
        }
    }
}
