/*
 * Exposes one POST endpoint that reads sale_order, workorder and workshop from the request body,
 * passes them in that order to the batch-rate query, and returns the resulting rows as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;

namespace Warehouse.WebApi
{
    public class BatchRateController : ApiController
    {
        private DAL.Report.BatchRateDal DT = new DAL.Report.BatchRateDal();

        [Route("api/BatchRate/BatchRate")]
        [HttpPost]
        public IHttpActionResult Repair(dynamic para)
        {
            string sale_order = para.sale_order;
            string workorder = para.workorder;
            string workshop = para.workshop;

            var data = DT.BatchRate(sale_order, workorder, workshop);

            return Json<List<object>>(data);
        }
    }
}
