/*
 * Serves four MES lookup lists over HTTP; each action accepts both GET and POST on its own route.
 * Every action opens its own Service, runs one query on it and returns the result through the base
 * controller's Success, so requests share no state.
 */
using Apewer.AspNetBridge;
using One;
using One.MesMain;
using Warehouse.WebApi;

namespace Warehouse.WebApi {
    public class MesController : BaseController {

        [HttpGet]
        [HttpPost]
        [Route("api/mes/listArea")]
        public IHttpActionResult ListArea() {
            // Success is called inside the using block, so the service is still open while the
            // response is built and is disposed when the action returns.
            using (var service = new Service()) {
                var areas = service.DefinedAreas(true);
                return Success(areas, false, false);
            }
        }

        [HttpGet]
        [HttpPost]
        [Route("api/mes/listLine")]
        public IHttpActionResult ListLine() {
            // Follows the same pattern as ListArea, with one Service per request.
            using (var service = new Service()) {
                var lines = service.DefinedLines(null, true);
                return Success(lines, false, false);
            }
        }

        [HttpGet]
        [HttpPost]
        [Route("api/mes/listWorkstation")]
        public IHttpActionResult ListWorkstation() {
            using (var service = new Service()) {
                var stations = service.ConfigWorkstation(false);
                return Success(stations, false, false);
            }
        }

        [HttpGet]
        [HttpPost]
        [Route("api/mes/listProcess")]
        public IHttpActionResult ListProcess() {
            using (var service = new Service()) {
                var processes = service.DefinedProcesses(false);
                return Success(processes, false, false);
            }
        }
    }
}
