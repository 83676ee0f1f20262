/*
 * Serves a POST endpoint that reports each machine's stop time, in whole minutes and as a
 * percentage of the queried period. It fetches rows through _laminatorDal.GetStringerReportNew
 * with type 3, sorts them by name and measures the period length in seconds. Each figure is then
 * built twice with the same formulas: once as per-machine objects and once as parallel arrays.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models.DeviceModel;
using Warehouse.Models;

namespace Warehouse.WebApi.DeviceReport
{
    public partial class LaminatorController : BaseController
    {

        [HttpPost, Route("api/laminator/GetStringerFaultRate")]
        public IHttpActionResult GetStringerFaultRate(SearchLaminatorReportModel model)
        {
            // 层压机停机占比
            try
            {
                if (string.IsNullOrEmpty(model.BeginTime))
                    return Failure("参数错误");
                var data = _laminatorDal.GetStringerReportNew(model, 3);

                if (data.Count == 0) return Failure("暂无数据");
                // Sorting first keeps the list entries and all three arrays in the same name
                // order.
                data = data.OrderBy(x => x.Name).ToList();

                var list = new List<object>();
                // The period ends now when EndTime is empty or in the future; otherwise it ends at
                // EndTime.
                var sumTime = string.IsNullOrEmpty(model.EndTime) || DateTime.Parse(model.EndTime) > DateTime.Now ? DateTime.Now.Subtract(DateTime.Parse(model.BeginTime)).TotalSeconds : DateTime.Parse(model.EndTime).Subtract(DateTime.Parse(model.BeginTime)).TotalSeconds;


                var NameArr = data.Select(x => x.Name.ToString()).ToArray();
                // Seconds become whole minutes, floored: a TotalTime of 150 gives 2.
                var FailureArr = data.Select(x => Math.Floor(decimal.Parse(x.TotalTime.ToString()) / 60)).ToArray();

                // The ratio is rounded to four decimals before scaling: 0.123456 becomes 0.1235,
                // then 12.35.
                var FailureRatioArr = data.Select(x => decimal.Parse((x.TotalTime / sumTime).ToString("#0.0000")) * 100).ToArray();



                data.ForEach(x =>
                {
                    list.Add(new { mechineName = x.Name.ToString(), Failure = Math.Floor(decimal.Parse(x.TotalTime.ToString()) / 60), FailureRatio = decimal.Parse((x.TotalTime / sumTime).ToString("#0.0000")) * 100 });
                });

                return Success(new { list = list, NameArr = NameArr, FailureArr = FailureArr, FailureRatioArr = FailureRatioArr });


            }
            catch (Exception e)
            {
                // Unparsable times, or a zero-length period that makes the ratio non-finite, end
                // here as a failure response.
                return Failure(e);
            }

        }
    }
}
