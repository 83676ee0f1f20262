/*
 * Exposes the laminator list for one area under two GET routes with identical bodies; both call
 * Laminator.WebList(areacode), render it with ToString(true) and return it as text/plain.
 */
using One;
using One.MesMain;
using One.MesReport.Device;
using One.MesReport.Mes;
using Warehouse.WebApi;

using Area = One.MesMain.df_areas;


using Apewer;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi.Dashboard
{
    public class DapingController : BaseController
    {
        public DapingController()
        {
            // Initialization from One.json runs on every construction of this controller, before
            // any action executes.
            OneProgram.Initialize("One.json");
        }

        [HttpGet, Route("api/dashboard/lamination/laminator")]
        public IHttpActionResult Lamination(string areacode)
        {
            return Text(One.MesReport.Device.Laminator.WebList(areacode).ToString(true), "text/plain");
        }

        [HttpGet, Route("api/dashboard/daping/laminator")]
        public IHttpActionResult Laminator(string areacode)
        {
            return Text(One.MesReport.Device.Laminator.WebList(areacode).ToString(true), "text/plain");
        }
    }
}
