/*
 * Serves four POST report endpoints. Each reads a workshop value from a loosely typed JSON body,
 * hands it to a different method of one shared data-access object and serialises the list that
 * comes back. Routes are set in full on each action rather than through a prefix. There is no
 * try/catch, so errors are not turned into the Success/Failure responses used by the other
 * controllers.
 */
using System.Collections.Generic;
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

using One;
using System.Data.SqlClient;

namespace Warehouse.WebApi
{
    public class ComprehensiveYieldController : ApiController
    {
        ComprehensiveYieldDal DT = new ComprehensiveYieldDal();

        [Route("api/ComprehensiveYield/ComprehensiveYield"), HttpPost]
        public IHttpActionResult ComprehensiveYield(dynamic para)
        {
            // Because para is dynamic, the workshop member is looked up and converted to string
            // only at run time.
            string workshop = para.workshop;
            List<object> transfdatas = DT.ComprehensiveYield(workshop);
            return this.Json(transfdatas);
        }

        [Route("api/ComprehensiveYieldFinalYield/ComprehensiveYieldFinalYield"), HttpPost]
        public IHttpActionResult ComprehensiveYieldFinalYield(dynamic para)
        {
            string workshop = para.workshop;
            List<object> transfdatas = DT.ComprehensiveYieldFinalYield(workshop);
            return this.Json(transfdatas);
        }

        [Route("api/ComprehensiveYieldFoldBack/ComprehensiveYieldFoldBack"), HttpPost]
        public IHttpActionResult StorageComprehensiveYieldFoldBackReport(dynamic para)
        {
            string workshop = para.workshop;
            List<object> transfdatas = DT.ComprehensiveYieldFoldBack(workshop);
            return this.Json(transfdatas);
        }

        [Route("api/ComprehensiveYieldWeldBack/ComprehensiveYieldWeldBack"), HttpPost]
        public IHttpActionResult ComprehensiveYieldWeldBack(dynamic para)
        {
            string workshop = para.workshop;
            List<object> transfdatas = DT.ComprehensiveYieldWeldBack(workshop);
            return this.Json(transfdatas);
        }
    }
}
