/*
 * Works like the laminate endpoint, but on its own route and with a history data object: the same
 * four request strings are forwarded to a history query and its rows come back as JSON.
 */
using Apewer;
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;


namespace Warehouse.WebApi.NewFrame
{
     public class LaminateHistController:BaseController
    {
        LaminateHistDal DB = new LaminateHistDal();
        [Route("api/Laminate/LaminateHistData"), HttpPost]
        public IHttpActionResult QueryLaminateHistData(LaminateHisModel model)
        {
            try
            {
                // A null model throws at this first field read, and the catch turns that into a
                // failure result.
                string LotNumber = model.LotNumber;
                string EquipmentCode = model.EquipmentCode;
                string startTime = model.startTime;
                string endTime = model.endTime;
                List<object> results = DB.QueryLaminateHist(LotNumber,EquipmentCode,startTime,endTime);
                return Json(results);
            }
            catch (Exception e)
            {
                return Failure(e);
            }
        }
    }
}
