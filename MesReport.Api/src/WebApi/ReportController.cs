/*
 * Serves dashboard data over POST: the site name picks one of three data-access queries, and a
 * second action returns workshop options as display/source name pairs. Both actions share one
 * data-access instance created with the controller.
 */
using Apewer.AspNetBridge;
using Apewer.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL.Report;
using Warehouse.Models.mesMysqlModel;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/Report")]
    public class ReportController : Apewer.AspNetBridge.ApiController
    {

        [Route("Dashboard/QueryData")]
        [HttpPost]
        public IHttpActionResult QueryData(dynamic para)
        {
            string workshop = Convert.ToString(para.workshop);
            string sitename = Convert.ToString(para.sitename);
            // Matching is exact and case-sensitive; any other value falls through to the generic
            // query, which alone also receives the site name.
            if (sitename == "el")
            {
                var queryEL = dashboardDal.QueryDataEL(workshop);
                return Json(new Ret<List<object>>(queryEL));
            }
            else if (sitename == "iv")
            {
                var queryIV = dashboardDal.QueryDataIV(workshop);
                return Json(new Ret<List<object>>(queryIV));
            }
            else
            {
                var query = dashboardDal.QueryData(sitename, workshop);
                return Json(new Ret<List<object>>(query));
            }
        }
        DashboardDal dashboardDal = new DashboardDal();

        [Route("Dashboard/QueryWorkshop")]
        [HttpPost]
        public IHttpActionResult QueryWorkshop(dynamic para)
        {
            List<df_config_condition_linkage> list = dashboardDal.QueryWorkshop();
            // Each row becomes a pair whose first item is the display name and whose second is the
            // source name.
            return Json(new Ret<IEnumerable<Ret<string, string>>>(list.Select(a => new Ret<string, string>(a.PRIDISPLAYNAME, a.PRISOURCENAME))));
        }
    }
}
