/*
 * Serves GET api/board/listAreas: a Service built over default(IDbClient), which is null, supplies
 * ListAreas, and the using block disposes it after Success wraps the result.
 */
using Apewer.AspNetBridge;
using Apewer.Source;
using One.MesReport.Mes;

namespace Warehouse.WebApi.Dashboard
{
    public class BoardController : BaseController
    {
        [HttpGet, Route("api/board/listAreas")]
        public IHttpActionResult ListAreas()
        {
            using (var service = new Service(default(IDbClient)))
            {
                var areas = service.ListAreas();
                return Success(areas, true, true);
            }
        }
    }
}
