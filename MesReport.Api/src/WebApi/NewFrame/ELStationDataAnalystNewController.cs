/*
 * Exposes one POST endpoint, api/ELStationDataAnalystNew/ELStationDataAnalystNew. It passes the
 * posted ELStationDataAnalystNew model to the data-access layer and returns the resulting list as
 * param in a success response. If anything throws, it logs the exception's message and stack trace
 * and returns a failure result.
 */
using Apewer.AspNetBridge;
using NLog;
using One;
using System;
using System.Collections.Generic;
using Warehouse.DAL.ELStationDataAnalyst;
using One.MesReport;
using One.MesReport.Web;

namespace Warehouse.WebApi.NewFrame
{
    [RoutePrefix("api/ELStationDataAnalystNew")]
    public class ELStationDataAnalystNewController : BaseController
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private ELStationDataAnalystDal ELStationDataAnalystDal = new ELStationDataAnalystDal();
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());
        [HttpPost, Route("ELStationDataAnalystNew")]
        public IHttpActionResult QueryQCInfoNew(ELStationDataAnalystNew model)
        {
            // The query's exceptions are caught here, so the client gets a Failure result and the
            // error is logged.
            try
            {
                List<object> result = ELStationDataAnalystDal.ELStationDataAnalystNew(model);
                return Success(new { param = result });  //这里相当于把我们我们返回的result值，赋予给返回值param，返回的param是一个参数化类型，所以我们用Success这个方法和返回参数param
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message + "--" + ex.StackTrace);
                return Failure(ex);
            }
        }
    }
}
