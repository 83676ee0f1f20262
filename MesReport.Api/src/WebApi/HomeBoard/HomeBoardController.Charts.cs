/*
 * Builds the data behind the home dashboard's charts: string pass rate, the two yield-rate series,
 * the defect Pareto chart, station capacity, work-order completion, station work-in-progress and
 * power trend. Each private method takes the requested date, queries a data-access object held by
 * the controller, and wraps the rows in an anonymous object for serialization. Any exception is
 * caught, logged with the chart's label and the request values, and turned into a null result, so
 * callers must handle null for every chart.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL.HomeBoard;
using Warehouse.DAL.Report;
using Warehouse.DAL.Report.DeviceDal;
using Warehouse.Models.DeviceModel;
using Warehouse.Models.HomeBoard;
using Warehouse.WebApi.Tools;

namespace Warehouse.WebApi.HomeBoard
{
    /// <summary>
    /// 首页数据看板
    /// </summary>
    public partial class HomeBoardController : BaseController
    {
        /// <summary>
        /// 串合格率图
        /// </summary>
        private object GetStringChart(string time)
        {
            try
            {
                // A time anywhere within a day becomes that day's 00:00:00 to 23:59:59 range; an
                // unparseable string throws here and ends in the catch, returning null.
                string beginTime = DateTime.Parse(time).ToString("yyyy-MM-dd 00:00:00"), endTime = DateTime.Parse(time).ToString("yyyy-MM-dd 23:59:59");
                SearchConformityRateModel search = new SearchConformityRateModel()
                {
                    BeginTime = beginTime,
                    EndTime = endTime,
                    ShiftType = 0,
                    ScheduleNbr = ""
                };
                //查询
                var result = _conformityRateDal.GetList(search);
                // No rows gives null rather than a chart with empty arrays.
                if (!result.Any())
                {
                    return null;
                }

                // Sorting once before the projections keeps the four arrays aligned index by
                // index, so categories[i] matches checkNumData[i], prdNumData[i] and
                // qualifiedRate[i].
                result = result.OrderBy(x => x.Name).ToList();
                var categories = result.Select(x => x.Name.ToString()).ToArray();
                var checkNumData = result.Select(x => x.TotalNum.ToString()).ToArray();
                var prdNumData = result.Select(x => x.GoodNum.ToString()).ToArray();
                // The rate is rounded to four decimals through the format string and then scaled
                // to a percentage, e.g. 0.98765 becomes "0.9877" and then 98.77.
                var qualifiedRate = result.Select(x => decimal.Parse(x.Rate.ToString("#0.0000")) * 100).ToArray();

                // Counts are sent as strings while the rate stays numeric.
                return new { categories = categories, checkNumData = checkNumData, prdNumData = prdNumData, qualifiedRate = qualifiedRate };
            }
            catch (Exception ex)
            {
                // The requested time is logged alongside the message so a failing date can be
                // reproduced.
                _logger.AddErrorLog(ex, "【串合格率图】" + time + "----" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// 直通率、叠返率
        /// </summary>
        private dynamic GetStraightChart(GetHomeBoardModel model)
        {
            try
            {
                // Unlike GetStringChart, the start string has the single-digit hour "0:00:00"; the
                // end is still 23:59:59 of the same day.
                string beginTime = DateTime.Parse(model.SearchBeginTime).ToString("yyyy-MM-dd 0:00:00"), endTime = DateTime.Parse(model.SearchBeginTime).ToString("yyyy-MM-dd 23:59:59");
                // Rows are dynamic, so process_code, propor and hour are bound at run time; a row
                // lacking one of them throws and the whole chart returns null.
                List<dynamic> result = this._comprehensiveYieldDal.ComprehensiveYieldNewWithTime(model.WorkShopId.ToString(), beginTime, endTime);
                var analyes = new List<dynamic>();
                // Every row yields its own entry holding both series, so the output has one
                // element per row.
                foreach (var item in result)
                {
                    var analye = new List<dynamic>();
                    var tr = new List<dynamic>();
                    var td = new List<dynamic>();
                    // Rows with code M15 go into the list labelled 叠返率 and N50 rows into the one
                    // labelled 直通率; a row with any other code still adds an entry with two empty
                    // series.
                    if (item.process_code == "M15")
                        tr.Add(new { name = item.propor, value = item.hour });
                    if (item.process_code == "N50")
                        td.Add(new { name = item.propor, value = item.hour });

                    analye.Add(new { lab = "直通率", chartData = td });
                    analye.Add(new { lab = "叠返率", chartData = tr });

                    analyes.Add(new { analye = analye });
                }

                return new { analyes = analyes };
            }
            catch (Exception ex)
            {
                _logger.AddErrorLog(ex, $"【直通率、叠返率图】{model.WorkShopId}--{model.SearchBeginTime}----{ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// 不良柏拉图
        /// </summary>
        private dynamic GetBadChart(GetHomeBoardModel model)
        {
            try
            {
                // Same whole-day range as GetStraightChart.
                string beginTime = DateTime.Parse(model.SearchBeginTime).ToString("yyyy-MM-dd 0:00:00"), endTime = DateTime.Parse(model.SearchBeginTime).ToString("yyyy-MM-dd 23:59:59");
                var result = this._comprehensiveYieldDal.ComprehensiveYieldFinalYieldWithTime(model.WorkShopId.ToString(), beginTime, endTime);

                return new { data = result };
            }
            catch (Exception ex)
            {
                _logger.AddErrorLog(ex, $"【不良柏拉图】{model.WorkShopId}--{model.SearchBeginTime}----{ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// 站点产能
        /// </summary>
        private dynamic GetStationCapacity(GetHomeBoardModel model)
        {
            try
            {
                // SearchBeginTime is passed unchanged; no day range is built here.
                var result = this._homeBoardDal.StationCapacity(model.WorkShopId, model.SearchBeginTime);
                return new { data = result };
            }
            catch (Exception ex)
            {
                _logger.AddErrorLog(ex, $"【站点产能】{model.WorkShopId}--{model.SearchBeginTime}----{ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// 完工进度
        /// </summary>
        private dynamic GetWorkOrderFinishProcess(GetHomeBoardModel model)
        {
            try
            {
                // Only the date is sent to the query; WorkShopId appears just in the error log.
                var result = this._homeBoardDal.WorkOrderFinishProcess(model.SearchBeginTime);

                return new { data = result };
            }
            catch (Exception ex)
            {
                _logger.AddErrorLog(ex, $"【完工进度】{model.WorkShopId}--{model.SearchBeginTime}----{ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// 站点在制
        /// </summary>
        private dynamic GetStationInWork(GetHomeBoardModel model)
        {
            try
            {
                // Filters by workshop and the unchanged date string, like GetStationCapacity.
                var result = this._homeBoardDal.StationInWork(model.WorkShopId, model.SearchBeginTime);

                return new { data = result };
            }
            catch (Exception ex)
            {
                _logger.AddErrorLog(ex, $"【站点在制】{model.WorkShopId}--{model.SearchBeginTime}----{ex.Message}");
            }

            return null;
        }


        /// <summary>
        /// 功率走势
        /// </summary>
        private dynamic GetPowerTrend(GetHomeBoardModel model)
        {
            try
            {
                // As with completion progress, the query takes the date alone, so the result does
                // not depend on WorkShopId.
                var result = this._homeBoardDal.PowerTrend(model.SearchBeginTime);

                return new { data = result };
            }
            catch (Exception ex)
            {
                _logger.AddErrorLog(ex, $"【功率走势】{model.WorkShopId}--{model.SearchBeginTime}----{ex.Message}");
            }

            return null;
        }
    }
}
