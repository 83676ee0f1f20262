/*
 * A single POST endpoint reads workshop and line from the JSON body and passes them to a search on
 * a data-access object created with the controller. It returns the resulting list of rows wrapped
 * in a DataContent.
 */
namespace Warehouse.WebApi.Warehouse
{
    using System.Collections.Generic;
    using System.Net.Http;
    using global::Warehouse.DAL;
    using Apewer;
    using Newtonsoft.Json;
    using System.Web;
    using Apewer.Mis;

    using Apewer.AspNetBridge;
    using Apewer.AspNetBridge.MIS;
    using System.Data.SqlClient;
    using global::Warehouse.DAL.SiteCapacityStand;


    [RoutePrefix("api/SiteCapacityStand")]
    public class SiteCapacityStandController : ApiController
    {
        SiteCapacityStandDal DT = new SiteCapacityStandDal();

        [HttpPost, Route("SiteCapacityStand")]
        public IHttpActionResult SiteCapacityStand(dynamic para)
        {
            string workshop = para.workshop;
            string line = para.line;
            List<object> obj = DT.SiteCapacityStandSearch(workshop, line);
            return Json(new DataContent<List<object>>(obj));
        }
    }

}
