/*
 * Exposes one POST endpoint that reads seven string filters from the body (lot_nbr,
 * orig_batch_nbr, serial_nbr, bt, et, wks_desc, area_code) and returns the DAL's material
 * traceability result as JSON.
 */
using Apewer;
using Newtonsoft.Json;
using Warehouse.DAL.Report;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
    public class MaterialTraceabilityController : ApiController
    {
        MaterialTraceabilityDal DT = new MaterialTraceabilityDal();
        [Route("api/MaterialTraceability/MaterialTraceability"), HttpPost]
        public IHttpActionResult QueryInfo(dynamic para)
        {
            var ln = (string)para.lot_nbr;
            var obn = (string)para.orig_batch_nbr;
            var sn = (string)para.serial_nbr;
            var bt = (string)para.bt;
            var et = (string)para.et;
            var ws = (string)para.wks_desc;
            var ac = (string)para.area_code;
            // The filters are passed by position in this order, so reordering these arguments
            // changes which parameter each value binds to.
            var sel = DT.MaterialTraceability(ln, obn, sn, bt, et, ws, ac);
            return Json(sel);
        }
    }
}
