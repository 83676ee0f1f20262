/*
 * Serves dashboard yield totals from a YieldService that is created per request and disposed after
 * use. The daily endpoint returns the service's daily counts as they are. The monthly endpoint
 * groups the same daily counts by month. It keeps only the months after the month one year back.
 */
using Apewer.AspNetBridge;
using One.MesReport;
using One.MesReport.Statistics;
using System;
using System.Linq;

namespace Warehouse.WebApi.Dashboard
{
    /// <summary>
    /// 看板专用API
    /// </summary>
    public class DraradexController : BaseController
    {
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <returns>数据</returns>
        [HttpGet, Route("api/dashboard/draradex/countDailyYield")]
        public IHttpActionResult CountDailyYield()
        {
            // The using block disposes the service even if counting or Success throws.
            using (var yieldService = new YieldService())
            {
                // Both endpoints pass the same -28800 argument, so their daily figures are
                // computed the same way.
                var yield = yieldService.CountDailyYield(-28800);
                return Success(yield, true);
            }
        }


        /// <summary>
        /// 查询数据
        /// </summary>
        /// <returns>数据</returns>
        [HttpGet, Route("api/dashboard/draradex/countMonthlyYield")]
        public IHttpActionResult CountMonthlyYield()
        {
            using (var yieldService = new YieldService())
            {
                // oneYearAgo holds the same date one year earlier and only serves
                // as the cutoff.
                var oneYearAgo = DateTime.Now.AddYears(-1);
                var cutoffYear = oneYearAgo.Year;
                var cutoffMonth = oneYearAgo.Month;
                // The grouping runs over every day the service returns, and the date cutoff is
                // applied only afterwards.
                var yield = yieldService.CountDailyYield(-28800); yield = yield.GroupByMonth();
                // With today in month 5 of year Y, the cutoff is month 5 of Y-1. Month 5 of Y-1 is
                // dropped and months 6 of Y-1 through month 5 of Y are kept, which is twelve
                // months including the current one.
                yield = yield.Where(x => x.Year > cutoffYear || (x.Year == cutoffYear && x.Month > cutoffMonth)).ToArray();
                return Success(yield, true);
            }
        }


    }
}
