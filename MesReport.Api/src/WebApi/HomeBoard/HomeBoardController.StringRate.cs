/*
 * Builds a workshop's string pass-rate summary. It reads the rate for the search day and for the
 * day before from the data layer, and returns the current rate as a percentage with icon codes: 1
 * if the rate rose, 2 if it fell, 0 if unchanged. It also returns the rounded difference.
 */
using System;
using Warehouse.Models.HomeBoard;

namespace Warehouse.WebApi.HomeBoard
{
    public partial class HomeBoardController : BaseController
    {

        #region 获取串合格率



        /// <summary>
        /// 获取串合格率
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private dynamic GetStringRate(GetHomeBoardModel model)
        {
            // These placeholders are returned as they stand if any step below throws.
            string result = "-";
            int icon = 0;
            string resultDiff = "-";
            int iconDiff = 0;
            try
            {
                dynamic tempStringRate = _homeBoardDal.GetStringRate(model.SearchBeginTime, model.WorkShopId);
                result = (tempStringRate.result + "%");

                //昨天
                DateTime dt = DateTime.Parse(model.SearchBeginTime).AddDays(-1);
                // Despite its name, tempStringRateNow holds the previous day's rate;
                // SearchBeginTime must parse as a date.
                dynamic tempStringRateNow = _homeBoardDal.GetStringRate(dt.ToString("yyyy-MM-dd"), model.WorkShopId);
                if (Decimal.Parse(tempStringRate.result.ToString()) > Decimal.Parse(tempStringRateNow.result.ToString()))
                {
                    icon = 1;
                }
                else if (Decimal.Parse(tempStringRate.result.ToString()) < Decimal.Parse(tempStringRateNow.result.ToString()))
                {
                    icon = 2;
                }


                // Example: 98.5 today and 97.25 yesterday gives diff 1.25, resultDiff "1.25%" and
                // iconDiff 1.
                Decimal diff = Math.Round(Decimal.Parse(tempStringRate.result.ToString()) - Decimal.Parse(tempStringRateNow.result.ToString()), 2);
                resultDiff = diff + "%";
                if (diff > 0) { iconDiff = 1; } else if (diff < 0) { iconDiff = 2; }

            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown, so callers always get an object.
                _logger.AddErrorLog(ex, string.Format("【串合格率】{0}--{1}----{2}", model.WorkShopId, model.SearchBeginTime, ex.Message));
            }
            return new { result = result, icon = icon, resultDiff = resultDiff, iconDiff = iconDiff };
        }
        #endregion
    }
}
