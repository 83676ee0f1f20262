/*
 * Builds the home board's first-time forming rate figures. It reads the rate for the search date
 * and the previous day, then derives a percentage difference and up/down flags.
 */
using One;
using System;
using System.Web;
using Warehouse.Models;
using Warehouse.Models.HomeBoard;

namespace Warehouse.WebApi.HomeBoard
{
    /// <summary>
    /// 主看板
    /// </summary>
    public partial class HomeBoardController : BaseController
    {
        private dynamic GetOnceRate(GetHomeBoardModel model)
        {
            // The caller gets these "-" and 0 defaults if a lookup or parse throws.
            string onceRate = "-";
            int onceRateFlag = 0;
            string rateComparisonBeforeDay = "-";
            int beforeOncRateFlag = 0;
            try
            {
                var beforeOnceRateResult = _homeBoardDal.GetOnceRate(model.SearchBeginTime, model.WorkShopId);
                onceRate = beforeOnceRateResult.result.ToString() + "%";
                // SearchBeginTime must parse as a date.
                var yesterday = DateTime.Parse(model.SearchBeginTime).AddDays(-1);
                var yseterdayResult = _homeBoardDal.GetOnceRate(yesterday.ToString("yyyy-MM-dd"), model.WorkShopId);
                if (decimal.Parse(beforeOnceRateResult.result.ToString()) > decimal.Parse(yseterdayResult.result.ToString()))
                {
                    // 1 means higher than the previous day, 2 lower, 0 equal.
                    beforeOncRateFlag = 1;
                }
                else if (decimal.Parse(beforeOnceRateResult.result.ToString()) < decimal.Parse(yseterdayResult.result.ToString()))
                {
                    beforeOncRateFlag = 2;
                }
                // A 0.004 difference rounds to 0.00, so onceRateFlag can stay 0 while
                // beforeOncRateFlag is set.
                decimal comparisonResult = Math.Round(decimal.Parse(beforeOnceRateResult.result.ToString()) - decimal.Parse(yseterdayResult.result.ToString()), 2);
                rateComparisonBeforeDay = $"{comparisonResult}%";
                if (comparisonResult > 0) onceRateFlag = 1;
                else if (comparisonResult < 0) onceRateFlag = 2;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. If only the previous-day lookup fails, onceRate
                // is kept but the comparison stays "-".
                _logger.AddErrorLog(ex, $"【一次成型率】{model.WorkShopId}--{model.SearchBeginTime}----{ex.Message}");
            }
            return new
            {
                //昨日一次成型率
                BeforeOnceDefectRate = onceRate,
                boforeOnceRateFlag = beforeOncRateFlag,
                //一次成型率环比昨日
                RateComparisonBeforeDay = rateComparisonBeforeDay,
                onceRateFlag = onceRateFlag
            };
        }
    }
}
