/*
 * Serves device fault statistics over HTTP POST. Both actions check a dictionary body, load device
 * data for an optional date, then narrow its fault-rate rows by area, optional line and optional
 * type. Gets returns each row with rounded shares and strengths plus totals. WarnFaultStop returns
 * each row's shares as fractions of the filtered group's sums.
 */
using Newtonsoft.Json;
using One.MesReport;
using System;
using System.Linq;
using System.Threading.Tasks;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi.DeviceReport
{
    /// <summary>
    /// 设备故障率和概率
    /// </summary>
    public class FaultRateController : BaseController
    {
        public FaultRateController() { }
        /// <summary>
        /// 得到所有设备类型的故障率数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ActionResult> Gets([FromBody]Dictionary data)
        {
            // A missing body is answered with code 400 before any key is read.
            if (data == null) return ActionResult.AddResult($"请求参数未设置", code: 400);
            /*生产区域*/
            var areaCode = data?["areaCode"];
            // The area code is required, so a null or empty value ends the request with 400; line,
            // type and date stay optional.
            if (string.IsNullOrEmpty(areaCode)) return ActionResult.AddResult("请求参数未设置：.areaCode.", code: 400);
            /*生产线 可选*/
            var lineId = data?["lineId"];
            /*设备类型（静态类 MesConstant 设备类型编码） 可选*/
            var typeCode = data?["TypeCode"];
            /*日期 可选*/
            var dt = await Data.DeviceInfo.GetAsync(data?["date"], QueryTimeSpan.Current);
            // Each filter is chained onto the fault-rate rows only when its value is given, so an
            // absent line or type keeps all rows for that key.
            var q = dt.FaultRates;
            // Since empty area codes were rejected above, this filter always runs.
            if (areaCode != null) q = q.Where(x => x.AreaCode == areaCode);
            if (lineId != null) q = q.Where(x => x.LineId == lineId);
            if (typeCode != null) q = q.Where(x => x.Type == typeCode);
            // Shares and strengths are rounded to whole numbers with Math.Round's default to-even
            // rule, so 12.5 becomes 12 and 13.5 becomes 14. MTBF and MTTR become null when the
            // finished count is zero, and Total adds warnings, faults and stops.
            var result = q.Select(d => new
            {
                d.Alias,
                d.ClassifiedWarnings, ShareWarnings = (int)Math.Round(d.ShareWarnings), d.ShareWarningsStandardized,
                d.ClassifiedFaults, ShareFaults = (int)Math.Round(d.ShareFaults), d.ShareFaultsStandardized,
                d.ClassifiedStops, ShareStops = (int)Math.Round(d.ShareStops), d.ShareStopsStandardized,
                WarningsStrength = (int)Math.Round(d.WarningsStrength), FaultsStrength = (int)Math.Round(d.FaultsStrength), StopsStrength = (int)Math.Round(d.StopsStrength),
                MtbfHour = d.TotalFinish == 0 ? null : d.MtbfHour,
                MttrMinute = d.TotalFinish == 0 ? null : d.MttrMinute,
                d.TotalCount,
                d.TotalFinish,
                d.TotalWarning,
                d.TotalFault,
                d.TotalStop,
                Total = d.TotalWarning + d.TotalFault + d.TotalStop
            });
            return ActionResult.AddResult(result);
        }
        /// <summary>
        /// 设备故障率
        /// </summary>
        /// <param name="data">
        /// areaCode 区划编码
        /// lineId 生产线编号  可选
        /// typeCode 设备类型编码  可选
        /// date 日期 可选
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ActionResult> WarnFaultStop([FromBody]Dictionary data)
        {
            // Checking and filtering match Gets; only the shape of the result differs.
            if (data == null) return ActionResult.AddResult($"请求参数未设置", code: 400);
            /*生产区域*/
            var areaCode = data?["areaCode"];
            if (string.IsNullOrEmpty(areaCode)) return ActionResult.AddResult("请求参数未设置：.areaCode.", code: 400);
            /*生产线 可选*/
            var lineId = data?["lineId"];
            /*设备类型（静态类 MesConstant 设备类型编码） 可选*/
            var typeCode = data?["TypeCode"];
            /*日期 可选*/
            var dt = await Data.DeviceInfo.GetAsync(data?["date"], QueryTimeSpan.Current);
            var q = dt.FaultRates;
            if (areaCode != null) q = q.Where(x => x.AreaCode == areaCode);
            if (lineId != null) q = q.Where(x => x.LineId == lineId);
            if (typeCode != null) q = q.Where(x => x.Type == typeCode);
            // Each category's shares are summed over the filtered rows, and totalSum adds the
            // three sums for the overall share.
            var warningSum = q.Sum(x => x.ShareWarnings);
            var faultSum = q.Sum(x => x.ShareFaults);
            var stopSum = q.Sum(x => x.ShareStops);
            var totalSum = warningSum + faultSum + stopSum;
            // Each row's share is divided by its category sum, so warning shares 3 and 1 give 0.75
            // and 0.25; a zero sum yields 0 instead of dividing by zero.
            var result = q.Select(d => new
            {
                d.Alias,
                d.ClassifiedWarnings,
                d.ClassifiedFaults,
                d.ClassifiedStops,
                ShareWarning = warningSum == 0 ? 0 : d.ShareWarnings / warningSum,
                ShareFault = faultSum == 0 ? 0 : d.ShareFaults / faultSum,
                ShareStop = stopSum == 0 ? 0 : d.ShareStops / stopSum,
                ShareTotal = totalSum == 0 ? 0 : (d.ShareWarnings + d.ShareFaults + d.ShareStops) / totalSum,
            });
            return ActionResult.AddResult(result);
        }
    }
}
