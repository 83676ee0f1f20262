/*
 * Reports per-name usage for a time window: records for the request are fetched, sorted by name,
 * and each record's TotalTime becomes a floored value divided by 60 and a percentage of the window
 * length in seconds, returned as per-row objects and as parallel arrays.
 */
using Apewer.AspNetBridge;
using Warehouse.Models.DeviceModel;
using System;
using Apewer;
using System.Linq;
using System.Collections.Generic;

namespace Warehouse.WebApi.DeviceReport
{
    public partial class LaminatorController : BaseController
    {

        /// <summary>
        /// 层压机出片统计
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("api/laminator/GetStringerUseRate")]
        public IHttpActionResult GetStringerUseRate(SearchLaminatorReportModel model)
        {
            try
            {
                // BeginTime anchors the window, so without it nothing is queried.
                if (string.IsNullOrEmpty(model.BeginTime))
                {
                    return Failure("参数错误");
                }
                var res = _laminatorDal.GetStringerReportNew(model, 1);
                if (res.Count == 0)
                {
                    return Failure("暂无数据");
                }
                res = res.OrderBy(x => x.Name).ToList();
                var result = new List<dynamic>();
                // An empty or future EndTime ends the window at now; begin 08:00, now 10:00 gives
                // 7200 seconds.
                var sumTime = string.IsNullOrEmpty(model.EndTime) || DateTime.Parse(model.EndTime) > DateTime.Now ? (DateTime.Now - DateTime.Parse(model.BeginTime)).TotalSeconds : (DateTime.Parse(model.EndTime) - DateTime.Parse(model.BeginTime)).TotalSeconds;
                var xname = res.Select(x => x.Name.ToString()).ToArray();
                var floornum = res.Select(x => Math.Floor(decimal.Parse(x.TotalTime.ToString()) / 60)).ToArray();
                // Rounded to four decimals before scaling: 3600 / 7200 gives 0.5000, then 50.00.
                var UsageRate = res.Select(x => decimal.Parse((x.TotalTime / sumTime).ToString("#0.0000")) * 100).ToArray();
                
                // Each row repeats the array values, in the same sorted order.
                res.ForEach(x => result.Add(new { id = x.Name.ToString(), cdfw = Math.Floor(decimal.Parse(x.TotalTime.ToString()) / 60), xjlDay = decimal.Parse((x.TotalTime / sumTime).ToString("#0.0000")) * 100 }));
                return Success(new { result, xname, floornum, UsageRate });
            }
            catch (Exception ex)
            {
                // Unparsable dates also land here.
                return Failure(ex);
            }
        }
    }
}
