/*
 * Serves one POST endpoint that reads area_code from a dynamic JSON body, passes it to ConfigWks
 * on the data-access object and returns the resulting list as JSON, with no error handling.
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
