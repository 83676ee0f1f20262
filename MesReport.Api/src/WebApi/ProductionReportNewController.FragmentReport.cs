/*
 * Validates a posted time range and workshop code, loads fragment report rows through
 * DT.GetFragmentReport, and reshapes each row for the response. Each row gets a key joining its
 * statistics date and shift type, and three rates become percentage strings. Validation messages,
 * successes and any thrown exception all come back through the Success and Failure helpers.
 */
using Apewer;
using Apewer.Web;
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using Warehouse.WebApi;
using One.MesReport.Web;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 裁材机生产报表
    /// </summary>
    public partial class ProductionReportNewController : BaseController
    {
        #region 裁断生产报表

        /// <summary>
        /// 车间裁断生产报表
        /// </summary>
        [HttpPost, Route("api/fragment/getFragmentReport")]
        public IHttpActionResult GetFragmentReport(FragmentModel model)
        {
            // Any exception raised below, including an unparseable time string, is turned into a
            // Failure response by the catch.
            try
            {
                if(string.IsNullOrEmpty(model.BeginTime))
                {
                    return Failure("开始时间不能为空");
                }
                if(string.IsNullOrEmpty(model.EndTime))
                {
                    return Failure("结束时间不能为空");
                }
                var beginDate = DateTime.Parse(model.BeginTime);
                var endDate = DateTime.Parse(model.EndTime);
                if (beginDate > endDate)
                {
                    return Failure("开始时间不能大于结束时间");
                }
                // The comparison is strict, so an end exactly one calendar month after the begin
                // is still accepted.
                if (beginDate.AddMonths(1) < endDate)
                {
                    return Failure("时间跨度不能大于一个月");
                }
                if (string.IsNullOrEmpty(model.AreaCode))
                {
                    return Failure("车间不能为空");
                }
                var data = DT.GetFragmentReport(model);
                List<object> result = new List<object>();
                // Rates are fractions scaled to percent and rounded to two decimals, so 0.123456
                // becomes "12.35%"; the first value is a key such as "date|shiftType".
                data.ForEach(item => result.Add(new FragmentReportRow<string, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object>($"{item.StatisticsDate}|{item.ShiftType}", item.StatisticsDate, item.ShiftName, item.LineName, item.MaterialLoss, item.MachineLoss, item.StringLoss, item.FoldLoss, item.LaminatedCapacity, item.CellCost, item.PickingQuantity, item.InputQuantity, item.ArtificialLoss, $"{Math.Round(decimal.Parse(item.FragmentRate.ToString()) * 100, 2)}%", $"{Math.Round(decimal.Parse(item.Yield.ToString()) * 100, 2)}%", $"{Math.Round(decimal.Parse(item.TargetRate.ToString()) * 100, 2)}%")));
                return Success(result);
            }
            catch(Exception ex)
            {
                return Failure(ex);
            }
        }

        #endregion
    }
}
