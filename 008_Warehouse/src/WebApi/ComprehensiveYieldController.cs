using System.Collections.Generic;
using Apewer.AspNetBridge;
using Warehouse.Common.Linq;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Common;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using One.Excel;
using One.Watchman;

using One;
using One.MesReport.Daos;
using One.MesReport.Logics;
using One.MesReport.Logics.Common.TreeStructure;
using One.MesReport.Web.Apis;
using One.Mvc;
using System.Data.SqlClient;

namespace Warehouse.WebApi
{
    public class ComprehensiveYieldController : ApiController
    {
        ComprehensiveYieldDal DT = new ComprehensiveYieldDal();

        [Route("api/ComprehensiveYield/ComprehensiveYield"), HttpPost]
        public IHttpActionResult ComprehensiveYield(dynamic para)
        {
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
