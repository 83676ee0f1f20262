/*
 * Builds an ERP client from test-environment credentials and returns the result of its Test call
 * as response data.
 */
using Apewer;
using Apewer.Web;
using One.MesGroup.Poly;
using One.MesGroup.Jalvirio;
using One.SoldeVel.Jalvirio;

namespace One.Wms.Web
{
    [Api("Test")]
    public class TestController : ApiController
    {
        public void JalvirioErpTest()
        {
            ErpClient erp = new ErpClient(ErpAuth.FromTestEnv());

            Response.Data = erp.Test();
        }
    }
}
