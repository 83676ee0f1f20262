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
using One.MesReport.Logics;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
    public class ConfigWksController : ApiController
    {
        ConfigWksDal DT = new ConfigWksDal();

        [Route("api/ConfigWks/ConfigWks"), HttpPost]
        public IHttpActionResult QueryInfo(dynamic para)
        {
            string para_area_code = para.area_code;
            List<object> transfdatas = DT.ConfigWks(para_area_code);
            return this.Json(transfdatas);
        }
    }


}
