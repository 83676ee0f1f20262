/*
 * Serves a POST endpoint that passes the request model's area, line, time range and defect type to
 * the data layer, wraps the returned rows in a success response, and turns any exception into a
 * failure response.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using Warehouse.DAL.StationDefectDal;
using One.MesReport.Web;

namespace Warehouse.WebApi.NewFrame
{
    public class StationDefectNewController : BaseController
    {
        StationDefectDal db = new StationDefectDal();

        /// <summary>
        /// 查询站点不良报表新
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/StationDefectNew/QueryDataNew")]
        public IHttpActionResult QueryDataNew(StationDefectModel model)
        {
            try
            {
                // A null model throws here, inside the try, so it also comes back as a failure
                // response.
                var Query = db.QueryData(model.AreaCode, model.LineId, model.BeginTime, model.EndTime, model.DefectType);
                return Success(new DataContent<List<object>>(Query), false, false);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
    }
}
