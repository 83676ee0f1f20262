/*
 * Serves one POST endpoint that reads workshop, station, year and month as strings from a dynamic
 * JSON body. It passes them in that order to CurEverydayStationCapacity and returns its list as
 * JSON. Year and month are not parsed or range-checked here.
 */
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;
using System.Collections.Generic;

using Apewer;

using One;
using Newtonsoft.Json;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
    public class CurEverydayStationCapacityController : ApiController
    {
        CurEverydayStationCapacityDal DT = new CurEverydayStationCapacityDal();

        [Route("api/CurEverydayStationCapacity/CurEverydayStationCapacity"), HttpPost]
        public IHttpActionResult Repair(dynamic para)
        {
            string para_workshop = para.workshop;
            string para_station = para.station;
            string para_year = para.year;
            string para_month = para.month;
            List<object> transfdatas = DT.CurEverydayStationCapacity(para_workshop, para_station, para_year, para_month);
            return this.Json(transfdatas);
        }
    }
}
