/*
 * Exposes one POST endpoint that reads wo, sn, bt and et from the request body, forwards them by
 * position to the reprint query, and returns the resulting rows as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;

namespace Warehouse.WebApi
{
    public class BarcodeReprintController : ApiController
    {
        private global::Warehouse.DAL.BarcodeReprint.BarcodeReprintDal DT = new global::Warehouse.DAL.BarcodeReprint.BarcodeReprintDal();

        [Route("api/BarcodeReprint/Reprint")]
        [HttpPost]
        public IHttpActionResult Reprint(dynamic para)
        {
            string wo = para.wo;
            string sn = para.sn;
            string bt = para.bt;
            string et = para.et;

            // The arguments go in the order wo, sn, bt, et, so the query's parameter order must
            // match.
            var data = DT.Reprint(wo, sn, bt, et);

            return Json<List<object>>(data);
        }
    }
}
