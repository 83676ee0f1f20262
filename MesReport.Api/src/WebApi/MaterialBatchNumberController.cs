/*
 * Exposes one POST endpoint that reads a work order from the request body and returns the DAL's
 * material batch number result for it as JSON.
 */
using Apewer;
using Newtonsoft.Json;
using Warehouse.DAL.Report;
using Warehouse.Models;
using Warehouse.Models.SearchModel;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
    public class MaterialBatchNumberController : ApiController
    {
        MaterialBatchNumberDal DT = new MaterialBatchNumberDal();
        [Route("api/MaterialBatchNumber/MaterialBatchNumber"), HttpPost]
        public IHttpActionResult Repair(dynamic para)
        {
            var wo = (string)para.workorder;
            var sel = DT.MaterialBatchNumber(wo);
            return Json(sel);
        }
    }
}
