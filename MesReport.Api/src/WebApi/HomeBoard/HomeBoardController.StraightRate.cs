/*
 * Builds the straight-through rate card for a workshop's home board. It fetches the rate for the
 * search day and for the day before from the data layer, then compares the two. It returns the
 * day's rate, the difference from the day before, and a trend code for each.
 */
using Newtonsoft.Json;
using System;
using Warehouse.Models.HomeBoard;

namespace Warehouse.WebApi.HomeBoard
{
    public partial class HomeBoardController : BaseController
    {
        private dynamic GetStraightRate(GetHomeBoardModel model)
        {
            //直通率
            string straightRate = "-";
            // Trend codes: 0 means equal or not computed, 1 means higher than the day before, 2
            // means lower.
            int straightRateTrend = 0;
            string straightRateDiffer = "-";
            int straightRateDifferTrend = 0;
            try
            {
                dynamic straightRateResult = _homeBoardDal.GetStraightRate(model.SearchBeginTime, model.WorkShopId);
                straightRate = straightRateResult.result.ToString() + "%";
                // SearchBeginTime must parse as a date. If it doesn't, the catch below leaves the
                // defaults of "-" and 0.
                DateTime yesterday = DateTime.Parse(model.SearchBeginTime).AddDays(-1);
                dynamic straightYesterdayRateResult = _homeBoardDal.GetStraightRate(yesterday.ToString("yyyy-MM-dd"), model.WorkShopId);
                if (Decimal.Parse(straightRateResult.result.ToString()) > Decimal.Parse(straightYesterdayRateResult.result.ToString()))
                {
                    straightRateTrend = 1;
                }
                else if (Decimal.Parse(straightRateResult.result.ToString()) < Decimal.Parse(straightYesterdayRateResult.result.ToString()))
                {
                    straightRateTrend = 2;
                }
                // Example: 95.5 today minus 93.25 the day before gives 2.25, shown as "2.25%" with
                // trend 1.
                decimal straightRateDifferResult = decimal.Round(Decimal.Parse(straightRateResult.result.ToString()) - Decimal.Parse(straightYesterdayRateResult.result.ToString()), 2);
                straightRateDiffer = straightRateDifferResult.ToString() + "%";
                if (straightRateDifferResult > 0)
                {
                    straightRateDifferTrend = 1;
                }
                else if (straightRateDifferResult < 0)
                {
                    straightRateDifferTrend = 2;
                }
            }
            catch (Exception ex)
            {
                // Values assigned before a failure are kept. For example, straightRate may be set
                // while the difference stays "-".
                _logger.AddErrorLog(ex, string.Format("【直通率】{0}--{1}----{2}", model.WorkShopId, model.SearchBeginTime, ex.Message));
            }
            return new
            {
                straightRate,
                straightRateTrend,
                straightRateDiffer,
                straightRateDifferTrend,
            };
        }
    }
}
