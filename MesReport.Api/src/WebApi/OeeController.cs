/*
 * Serves two GET endpoints for welding machine OEE data: one loads the current shift's machines,
 * applies the welding configs to them through SetProperties and returns them, the other returns
 * the configs alone.
 */
using One.MesReport;
using One.MesReport.Device;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
    public class OeeController : BaseController
    {
        [HttpGet]
        [Route("api/oee/weldingmachine")]
        public IHttpActionResult WeldingMachine()
        {
            OeeWeldingMachine[] machines = OeeWelding.ListOeeWeldingMachine(OeeShift.Now());
            OeeWeldingConfig[] configs = OeeWelding.ListOeeWeldingConfig();
            OeeWelding.SetProperties(machines, configs);
            return Success(machines);
        }

        [HttpGet]
        [Route("api/oee/listweldingconfig")]
        public IHttpActionResult ListWeldingConfig()
        {
            OeeWeldingConfig[] list = OeeWelding.ListOeeWeldingConfig();
            return Success(list);
        }
    }
}
