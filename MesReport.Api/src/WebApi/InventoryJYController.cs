/*
 * Takes a location name and a name from the body of a POST request and passes them to a shared
 * inventory report query. It returns the resulting rows as JSON, either as a summary or as detail.
 */
using Apewer;
using Apewer.AspNetBridge;
using System.Collections.Generic;
using System.Web;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    public class InventoryJYController : ApiController
    {
        /// <summary>
        /// Created once for each controller instance and used by both actions.
        /// </summary>
        InventoryJYDal DT = new InventoryJYDal();

        /// <summary>
        /// 汇总
        /// </summary>
        [Route("api/InventoryJYReport/InventoryJYReports")]
        [HttpPost]
        public IHttpActionResult QueryInfo(dynamic para)
        {
            // The body field locationname becomes the first query argument, and name becomes the
            // second.
            string wareCode = para.locationname;
            string wareName = para.name;
            List<dynamic> List = DT.InventoryJY(wareCode, wareName);
            return Json(List);
        }
        /// <summary>
        /// 详细
        /// </summary>
        [Route("api/InventoryJYReport/InventoryDetailed")]
        [HttpPost]
        public IHttpActionResult Detailed(dynamic para)
        {
            string wareCode = para.locationname;
            string wareName = para.name;
            // Same field mapping as QueryInfo, but it calls the detail query.
            List<dynamic> List = DT.InventoryDetailedJY(wareCode, wareName);
            return Json(List);
        }

    }
}
