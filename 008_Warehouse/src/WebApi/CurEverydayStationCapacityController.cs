using Warehouse.CoreLib;
using Warehouse.DAL.Report;
using Warehouse.Entity;
using Warehouse.WebApi.Encryption;
using Warehouse.WebApi.Model;
using Warehouse.WebApi.Model.SA;
using System.Collections.Generic;

using Apewer;
using Warehouse.Common.Linq;

using One;
using One.MesReport.Daos;
using One.MesReport.Web.Apis;
using One.Mvc;
using Fr;
using One.MesReport.Logics.Cache;
using Newtonsoft.Json;
using One.MesReport.Logics;using Apewer.AspNetBridge;
using One.Plugin;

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
