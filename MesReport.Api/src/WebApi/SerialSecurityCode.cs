/*
 * Maps the api/SerialSecurityCode route prefix to a BaseController subclass that declares only an
 * empty constructor.
 */
using Apewer.AspNetBridge;
using Apewer.Web;
using One.MesReport;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/SerialSecurityCode")]
    public class SerialSecurityCode: BaseController
    {
        public SerialSecurityCode()
        {
        }

    }
}
