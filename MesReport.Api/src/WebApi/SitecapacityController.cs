/*
 * Exposes two POST endpoints under api/Sitecapacity. Each passes the request straight to a
 * Sitecapacity data object held in an instance field and returns that object's result serialized
 * as JSON.
 */
using Apewer.AspNetBridge;

using Warehouse.DAL.Sitecapacity;
using One.MesReport;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/Sitecapacity")]
    public class SitecapacityController : ApiController
    {
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());
        global::Warehouse.DAL.Sitecapacity.Sitecapacity scp = new global::Warehouse.DAL.Sitecapacity.Sitecapacity();


        /// <summary>
        /// The body is forwarded as a dynamic object without checks, so its expected fields are set
        /// by QueryQCInfo in the data layer.
        /// </summary>
        [Route("QueryQCInfo"), HttpPost]
        public IHttpActionResult QueryQCInfo(dynamic para)
        {
            var tlist = scp.QueryQCInfo(para);

            return Json(tlist);
        }

        [Route("QueryStatus"), HttpPost]
        public IHttpActionResult QueryStatus()
        {
            var tlist = scp.QueryStatus();
            return Json(tlist);

        }

    }
}
