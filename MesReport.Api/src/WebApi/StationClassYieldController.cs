/*
 * Serves per-station production statistics over two POST routes. Each route reads string fields
 * from the dynamic request body, passes them by position to one StationClassYieldDal instance, and
 * returns its result as JSON.
 */
using Warehouse.DAL.Report;
using Apewer.AspNetBridge;


namespace Warehouse.WebApi
{
    /// <summary>
    /// 各站类别产量统计
    /// </summary>
    public class StationClassYieldController : ApiController
    {

        StationClassYieldDal DT = new StationClassYieldDal();
        /// <summary>
        /// The Route attribute, not the method name, fixes the URL. This call passes time on top of
        /// the three fields that TotalCapacity uses.
        /// </summary>
        [Route("api/StationClassYield/StationClassYield"), HttpPost]
        public IHttpActionResult Repair(dynamic para)
        {
            string workshop = para.workshop;
            string station = para.station;
            string ytd = para.ytd;
            string time = para.time;
            // All four arguments are strings, so swapping two of them still compiles and only
            // shows up in the query results.
            var tlist = DT.StationClassYield(workshop, station, ytd, time);
            return Json(tlist);
        }

        /// <summary>
        /// 各站产量统计
        /// </summary>
        [Route("api/StationClassYield/StationTotalCapacity"), HttpPost]
        public IHttpActionResult TotalCapacity(dynamic para)
        {
            string workshop = para.workshop;
            string station = para.station;
            string ytd = para.ytd;
            var tlist = DT.StationTotalCapacity(workshop, station, ytd);
            return Json(tlist);
        }
    }

}
