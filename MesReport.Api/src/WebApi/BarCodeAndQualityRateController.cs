/*
 * Exposes one POST endpoint that reads sale_order, workorder and station from the request body,
 * passes them in that order to the barcode-and-quality-rate query, and returns the resulting rows
 * as JSON.
 */
using Apewer.AspNetBridge;
using System.Collections.Generic;

namespace Warehouse.WebApi
{
    public class BarCodeAndQualityRateController : ApiController
    {
        /// <summary>
        /// Created with each controller instance and used only by the action below.
        /// </summary>
        private DAL.Report.BarCodeAndQualityRateDal DT = new DAL.Report.BarCodeAndQualityRateDal();

        [Route("api/BarCodeAndQualityRate/BarCodeAndQualityRate")]
        [HttpPost]
        public IHttpActionResult Repair(dynamic para)
        {
            string sale_order = para.sale_order;
            string workorder = para.workorder;
            string station = para.station;

            var data = DT.BarCodeAndQualityRate(sale_order, workorder, station);

            return Json<List<object>>(data);
        }
    }
}
