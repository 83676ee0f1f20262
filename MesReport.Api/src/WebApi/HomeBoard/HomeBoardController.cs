/*
 * Serves two home board endpoints: a GET that returns the target capacity from the data layer, and
 * a POST that checks a workshop and start time and then builds a dashboard payload. On the POST
 * path, a series of helper methods is called in turn, each given the request model or just its
 * start time. Fields are then read off their dynamic results and packed into one anonymous object.
 * Both actions catch exceptions, log them and answer with Failure.
 */
using Apewer.AspNetBridge;
using Warehouse.DAL;
using Warehouse.Models;
using System;
using Warehouse.DAL.HomeBoard;
using Warehouse.Models.HomeBoard;
using Warehouse.WebApi.Tools;

namespace Warehouse.WebApi.HomeBoard
{
    public partial class HomeBoardController : BaseController
    {
        /// <summary>
        /// 获取目标产能
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("api/homeBoard/getTarget")]
        public IHttpActionResult GetTarget()
        {
            // The try covers the data call, so a database or mapping error becomes a logged
            // Failure response instead of leaving the action.
            try
            {
                var result = _homeBoardDal.GetTarget();
                // A null result from the data layer counts as nothing found and gets a Failure
                // message rather than an empty Success.
                return result != null ? Success(result) : Failure("获取不到");
            }
            catch (Exception ex)
            {
                // The log text carries both the message and the stack trace under the action's
                // label, along with the exception object itself.
                _logger.AddErrorLog(ex, $"【获取目标产能】{ex.Message}--{ex.StackTrace}");
                return Failure(ex);
            }

        }

        /// <summary>
        /// 获取首页数据
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("api/homeBoard/getData")]
        public IHttpActionResult GetHomeBoardData(GetHomeBoardModel model)
        {
            try
            {
                // Checks run in order: a workshop id of zero or below is rejected first, then a
                // null or empty start time. The dashboard is built only when both pass; for
                // example, WorkShopId 3 with SearchBeginTime "" returns the start-time failure.
                if (model.WorkShopId <= 0)
                    return Failure("未指定车间");
                if (string.IsNullOrEmpty(model.SearchBeginTime))
                    return Failure("未指定开始时间");

                // GetCommonData returns dynamic, and its member reads are bound at runtime. A
                // helper result missing an expected member therefore throws here, and the catch
                // below turns that into a Failure.
                var commonModel = GetCommonData(model);
                return Success(commonModel);
            }
            catch (Exception ex)
            {
                // The log text records the request's workshop id and start time, so a failed
                // dashboard load can be matched to its inputs.
                _logger.AddErrorLog(ex, $"【主体】{model.WorkShopId}--{model.SearchBeginTime}----{ex.Message}");
                return Failure(ex);
            }
        }



        /// <summary>
        /// 获取公共信息
        /// </summary>
        /// <returns></returns>
        private dynamic GetCommonData(GetHomeBoardModel model)
        {
            // The eleven helper calls run in sequence, and all their results are collected before
            // any member is read from them.
            var finishProductRate = GetFinishProductRate(model);

            var stringRate = GetStringRate(model);

            var onceRate = GetOnceRate(model);

            var straightRate = GetStraightRate(model);

            // Unlike its neighbours, the string chart helper receives only the start time, so the
            // workshop id does not reach it.
            var stringChart = GetStringChart(model.SearchBeginTime);

            var straightChart = GetStraightChart(model);

            var badChart = GetBadChart(model);

            var stationCapacity = GetStationCapacity(model);

            var workOrderFinishProcess = GetWorkOrderFinishProcess(model);

            var stationInWork = GetStationInWork(model);

            var powerTrend = GetPowerTrend(model);

            // Each rate group holds the current value, its trend, and the change from the
            // previous day with its trend, each group under names of its own.
            var currentMonthRate = finishProductRate.value;
            var currentMonthGrow = finishProductRate.status;
            var currentMonthThanRate = finishProductRate.compare;
            var currentMonthThanGrow = finishProductRate.cstatus;

            var stringCrowRate = stringRate.result;
            var stringCrowGrow = stringRate.icon;
            var stringCrowThanRate = stringRate.resultDiff;
            var stringCrowThanGrow = stringRate.iconDiff;

            var onceRatePercent = onceRate.BeforeOnceDefectRate;
            var onceRateGrow = onceRate.boforeOnceRateFlag;
            var onceRateThanRate = onceRate.RateComparisonBeforeDay;
            var onceRateThanGrow = onceRate.onceRateFlag;

            var straightRatePercent = straightRate.straightRate;
            var straightRateGrow = straightRate.straightRateTrend;
            var straightRateThanRate = straightRate.straightRateDiffer;
            var straightRateThanGrow = straightRate.straightRateDifferTrend;

            // The string chart result is passed through whole, while each other chart or list
            // below is reduced to a single member, analyes or data.
            var stringData = stringChart;

            var straightData = straightChart.analyes;

            var badPowerInfo = badChart.data;

            var stationNameInfo = stationCapacity.data;

            var workOrderCode = workOrderFinishProcess.data;

            var stationoInWorkInfo = stationInWork.data;

            var powerList = powerTrend.data;

            // Four rate groups of four values each are followed by seven chart and list entries.
            // The property names here, not the local names above, are the ones placed in the
            // returned object.
            return new
            {
                //平均产能
                CurrentMonthRate = currentMonthRate,
                CurrentMonthGrow = currentMonthGrow,
                CurrentMonthThanRate = currentMonthThanRate,
                CurrentMonthThanGrow = currentMonthThanGrow,
                //月度达成率
                StringCrowRate = stringCrowRate,
                StringCrowGrow = stringCrowGrow,
                StringCrowThanRate = stringCrowThanRate,
                StringCrowThanGrow = stringCrowThanGrow,
                //一次下线率
                OnceRatePercent = onceRatePercent,
                OnceRateGrow = onceRateGrow,
                OnceRateThanRate = onceRateThanRate,
                OnceRateThanGrow= onceRateThanGrow,
                //直通率
                StraightRatePercent = straightRatePercent,
                StraightRateGrow = straightRateGrow,
                StraightRateThanRate = straightRateThanRate,
                StraightRateThanGrow = straightRateThanGrow,
                //折线图
                StringEchart = stringData,
                //柱状图
                StraightCrowChart = straightData,
                //每日不良项目统计
                BadPowerInfo = badPowerInfo,
                //饼状图
                StationNameInfo = stationNameInfo,
                //工单完成
                WorkOrderCode = workOrderCode,
                //进度跟踪
                StationoInWorkInfo = stationoInWorkInfo,
                //实力动向
                PowerList = powerList
            };
        }
    }
}
