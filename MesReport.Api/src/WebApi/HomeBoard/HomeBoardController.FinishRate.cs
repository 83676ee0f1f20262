/*
 * Builds the finished-product rate card for a workshop. It fetches the rate for the search day and
 * for the day before from the data layer, then returns the formatted rate, the signed difference
 * and direction flags. Any failure is logged, and the defaults are kept.
 */
using System;
using System.Web;
using Warehouse.Models;
using Warehouse.Models.HomeBoard;

namespace Warehouse.WebApi.HomeBoard
{
    /// <summary>
    /// 良率指标显示一览
    /// </summary>
    public partial class HomeBoardController : BaseController
    {

        /// <summary>
        /// 成品率
        /// </summary>
        private dynamic GetFinishProductRate(GetHomeBoardModel model)
        {
            // If the second lookup or a parse throws, value may already be set while the
            // comparison fields keep these defaults.
            string strNum = "-";
            int nStatus = 0;
            string strCompare = "-";
			int nCompare = 0;
			try
			{
				dynamic num = _homeBoardDal.GetFinishProductRate(model.SearchBeginTime, model.WorkShopId);

				strNum = num.result.ToString() + "%";

				DateTime dt = DateTime.Parse(model.SearchBeginTime).AddDays(-1);
				dynamic num2 = _homeBoardDal.GetFinishProductRate(dt.ToString("yyyy-MM-dd"), model.WorkShopId);


				// Status is 1 when the day's rate is higher, 2 when lower, 0 when equal.
				if (Decimal.Parse(num.result.ToString()) > Decimal.Parse(num2.result.ToString()))
				{
					nStatus = 1;
				}
				else if (Decimal.Parse(num.result.ToString()) < Decimal.Parse(num2.result.ToString()))
				{
					nStatus = 2;
				}

				// For 95.5 against 93.25, this gives "2.25%" and cstatus 1. A difference under
				// 0.005 rounds to 0, so cstatus stays 0 even when status is 1 or 2.
				decimal dbl = Math.Round(Decimal.Parse(num.result.ToString()) - Decimal.Parse(num2.result.ToString()), 2);

				strCompare = dbl.ToString() + "%";
				if (dbl > 0)
				{
					nCompare = 1;
				}
				else if (dbl < 0)
				{
					nCompare = 2;
				}
			}
			catch (Exception ex)
			{
				_logger.AddErrorLog(ex, $"【成品率】{model.WorkShopId}--{model.SearchBeginTime}----{ex.Message}");
			}

            return new
            {
                value = strNum,
                status = nStatus,
                compare = strCompare,
				cstatus=nCompare
            };
        }
    }
}
