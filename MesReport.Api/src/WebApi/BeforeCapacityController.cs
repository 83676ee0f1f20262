/*
 * Exposes two POST endpoints, BeforeCapacity and AfterCapacity, that each call a parameterless
 * query on the controller's DAL object and return its rows as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;

namespace Warehouse.WebApi
{
    public class BeforeCapacityController : ApiController
    {
        private DAL.Report.BeforeCapacityDal DT = new DAL.Report.BeforeCapacityDal();

        [Route("api/BeforeCapacity/BeforeCapacity")]
        [HttpPost]
        public IHttpActionResult Repair(dynamic para)
        {
            var data = DT.BeforeCapacity();

            return Json<List<object>>(data);
        }

        [Route("api/BeforeCapacity/AfterCapacity")]
        [HttpPost]
        public IHttpActionResult After(dynamic para)
        {
            // Uses the same DT field as the BeforeCapacity action.
            var data = DT.AfterCapacity();

            return Json<List<object>>(data);
        }
    }
}
