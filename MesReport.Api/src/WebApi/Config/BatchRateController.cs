/*
 * Exposes the batch rate report as three GET endpoints. Each one hands its query arguments
 * unchanged to the inherited Service and wraps the result with Success. The period query takes
 * nothing, the area query takes year, month, day and hour, and the record query adds an area to
 * those four.
 */
using Apewer.AspNetBridge;
using One.MesReport;
using One;

namespace Warehouse.WebApi.Config
{
    public class BatchRateController : BaseController
    {
        /// <summary>
        /// 批间率->查询日期
        /// </summary>
        [HttpGet, Route("api/batchrate/BatchRateListPeriod")]
        public IHttpActionResult BatchRateListPeriod()
        {
            // The periods come from Service with no arguments, so the same call serves every
            // request.
            var res = Service.BatchRateListPeriod();
            return Success(res);
        }

        /// <summary>
        /// 批间率->查询车间
        /// </summary>
        [HttpGet, Route("api/batchrate/BatchRateListArea")]
        public IHttpActionResult BatchRateListArea(int year, int month, int day, int hour)
        {
            // The four integers pass through as given, with no range check here, so validating
            // them is left to Service.
            var res = Service.BatchRateListArea(year, month, day, hour);
            return Success(res);
        }

        /// <summary>
        /// 批间率->查询数据
        /// </summary>
        [HttpGet, Route("api/batchrate/BatchRateListRecord")]
        public IHttpActionResult BatchRateListRecord(int year, int month, int day, int hour, string area)
        {
            // The area string goes to Service exactly as received, which may be null or empty if
            // the caller omits it.
            var res = Service.BatchRateListRecord(year, month, day, hour, area);
            return Success(res);
        }


    }
}
