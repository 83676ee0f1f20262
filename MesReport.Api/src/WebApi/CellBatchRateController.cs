/*
 * Exposes one POST endpoint that reads sales, wo and workshop from the request body, passes them
 * in that order to the cell batch-rate query, and returns the resulting rows as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;

namespace Warehouse.WebApi
{
    public class CellBatchRateController : ApiController
    {
        private DAL.Report.CellBatchRateDal DT = new DAL.Report.CellBatchRateDal();

        [Route("api/CellBatchRate/CellBatchRate")]
        [HttpPost]
        public IHttpActionResult Repair(dynamic para)
        {
            string sales = para.sales;
            string wo = para.wo;
            string workshop = para.workshop;

            var data = DT.CellBatchRate(sales, wo, workshop);

            return Json<List<object>>(data);
        }
    }
}
