/*
 * Serves a POST by copying the lot, equipment and time-range strings from the body into a laminate
 * query, then returning its rows as JSON, or a failure result if any step throws.
 */
using Apewer;
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;


namespace Warehouse.WebApi.NewFrame
{
     public class LaminateController:BaseController
    {
        LaminateDal DB = new LaminateDal();
        [Route("api/Laminate/LaminateData"), HttpPost]
        public IHttpActionResult QueryLaminateData(LaminateModel model)
        {
            try
            {
                string LotNumber = model.LotNumber;
                string EquipmentCode = model.EquipmentCode;
                string startTime = model.startTime;
                string endTime = model.endTime;
                // The strings are passed on in the order lot, equipment, start, end, without being
                // parsed or checked here.
                List<object> results = DB.QueryLaminate(LotNumber,EquipmentCode,startTime,endTime);
                return Json(results);
            }
            catch (Exception e)
            {
                return Failure(e);
            }
        }
    }
}
