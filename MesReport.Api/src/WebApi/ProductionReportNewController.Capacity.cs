/*
 * Serves the HTTP endpoints for production capacity reports, a one-day production progress table,
 * target capacity updates, and fragment shift records. Each action checks its request model and
 * returns Failure with a message at the first bad field, then calls DT and wraps the result in
 * Success or Failure. For writes, an empty string from DT means success, and any other string is
 * returned as the error text. Most actions turn a caught exception into Failure(exp), while
 * SetTargetCapacity logs it and returns a fixed message.
 */
using Newtonsoft.Json.Linq;
using Warehouse.DAL.Report;
using System;
using System.Collections.Generic;
using Apewer.AspNetBridge;
using System.Dynamic;
using NLog;
using One.MesReport.Web;

namespace Warehouse.WebApi
{
	public partial class ProductionReportNewController : BaseController
	{
        /// <summary>
        /// 获取产线工序产能数据
        /// </summary>
        [HttpPost, Route("api/ProductionReportNew/productionCapacityAll")]
        public IHttpActionResult ProductionCapacity(NewProductionCapacityModel model)
        {
            try
            {
                if (string.IsNullOrEmpty(model.BeginTime))
                {
                    return Failure("开始时间不能为空");
                }
                if (string.IsNullOrEmpty(model.EndTime))
                {
                    return Failure("结束时间不能为空");
                }
                // DateTime.Parse throws on text it cannot read, and the catch below returns that
                // exception as a Failure.
                var startDate = DateTime.Parse(model.BeginTime);
                var endDate = DateTime.Parse(model.EndTime);
                if (startDate > endDate)
                {
                    return Failure("开始时间不能大于结束时间");
                }
                // AddMonths clamps to the last day of a shorter month, so the allowed span depends
                // on the start day. The test is strict, so an end exactly one month after the
                // start still passes.
                if (startDate.AddMonths(1) < endDate)
                {
                    return Failure("时间跨度不能大于一个月");
                }
                if (string.IsNullOrEmpty(model.AreaCode))
                {
                    return Failure("车间不能为空");
                }
                // The configured profile name picks the query. The two named profiles use the
                // repeat variant of the capacity query, and every other profile uses the default
                // one.
                string venderName = One.OneProgram.ProfileName;
                List<Object> result;
                if (venderName == "valbenex" || venderName == "quadaro")
                {
                    result = DT.GetAllProductionCapacityrepeat(model);
                }
                else
                {
                    result = DT.GetAllProductionCapacity(model);
                }  
                return Success(result);
            }
            catch (Exception exp)
            {
                return Failure(exp);
            }
        }

        /// <summary>
        /// 获取指定日期生产进度表格的数据
        /// </summary>
        [HttpPost, Route("api/ProductionReportNew/makingCount")]
        public IHttpActionResult MakingCount(NewProductionCapacityModel model)
        {
            try
            {
                // The literal text "Invalid date" is rejected the same way as an empty value.
                if (string.IsNullOrEmpty(model.BeginTime) || model.BeginTime == "Invalid date")
                {
                    return Failure("开始时间不能为空");
                }
                var beginTime = DateTime.Parse(model.BeginTime);
                // Only the day of BeginTime is kept, and any EndTime sent by the client is
                // overwritten. The query therefore covers that calendar day from 00:00:00 to
                // 23:59:59.
                model.BeginTime = beginTime.ToString("yyyy-MM-dd 00:00:00");
                model.EndTime = beginTime.ToString("yyyy-MM-dd 23:59:59");

                if (string.IsNullOrEmpty(model.AreaCode))
                {
                    return Failure("车间不能为空");
                }
                var result = DT.GetAllMakingCapacity(model);
                return Success(result);
            }
            catch (Exception exp)
            {
                return Failure(exp);
            }
        }
        //修改理论产能
        [Route("api/ProductionReportNew/setTargetCapacity"), HttpPost]
        public IHttpActionResult SetTargetCapacity(SetTargetCapacityModel model)
        {
            try
            {
                // Only LineId and Target are checked here. A Target of zero is refused along with
                // negative values.
                if (string.IsNullOrEmpty(model.LineId))
                {
                    return Failure("统计日期不能为空");
                }
                if (model.Target <= 0)
                {
                    return Failure("理论产能不能小于0");
                }
                var result = DT.UpdateTargetCapacity(model);
                // DT returns an empty string when the update worked, or otherwise a message that
                // is passed back to the caller.
                if (string.IsNullOrEmpty(result))
                {
                    return Success("");
                }
                return Failure(result);
            }
            catch (Exception ex)
            {
                // The error is only logged, with its message and stack trace. Control then falls
                // through to the generic failure response below.
                _logger.Error($"{ex.Message}--{ex.StackTrace}");
            }
            return Failure("更新理论产能异常，请联系管理员");
        }

        #region 碎片

        /// <summary>
        /// 获取叠片数据
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="lineId"></param>
        /// <returns></returns>
        [HttpGet, Route("api/fragment/getData")]
        public IHttpActionResult GetFragmentData([FromUri]string areaCode, [FromUri]string lineId)
        {
            try
            {
                // Neither query value is checked, so each reaches DT exactly as bound from the
                // URI, including null when it is absent.
                var result = DT.GetFragmentData(areaCode, lineId);
                return Success(result);
            }
            catch (Exception exp)
            {
                return Failure(exp);
            }
        }

        /// <summary>
        /// 添加班次数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("api/fragment/addData")]
        public IHttpActionResult AddFragmentData(AddFragmentModel model)
        {
            try
            {
                if (string.IsNullOrEmpty(model.StatisticsDate))
                {
                    return Failure("统计日期不能为空");
                }
                if (string.IsNullOrEmpty(model.AreaCode))
                {
                    return Failure("车间不能为空，请选择");
                }
                if (string.IsNullOrEmpty(model.LineId))
                {
                    return Failure("产线不能为空，请选择");
                }
                // Shift types start at 1, so zero or a negative value means no shift was chosen.
                if (model.ShiftType <= 0)
                {
                    return Failure("班次数据异常，请重新选择班次");
                }
                if (model.LaminatedCapacity < 0)
                {
                    return Failure("叠层产能数量不能小于0");
                }
                if (model.CellCost < 0)
                {
                    return Failure("电池片消耗数不能小于0");
                }
                // The rate stays zero when LaminatedCapacity is 0, which avoids dividing by it.
                model.FragmentRate = decimal.Zero;
                if (model.LaminatedCapacity != 0)
                {
                    // The three losses are summed and divided by LaminatedCapacity, the quotient
                    // is rounded to four places, and that is divided by CellCost. For example,
                    // losses 3+2+1 over capacity 1000 give 0.006, and with CellCost 2 the rate is
                    // 0.003. A CellCost of 0 makes the result non-finite, so decimal.Parse throws
                    // and the catch returns a Failure.
                    model.FragmentRate = decimal.Parse((Math.Round((model.MachineLoss + model.StringLoss + model.FoldLoss) * 1.0f / model.LaminatedCapacity, 4) / model.CellCost).ToString());
                }
                // TargetRate arrives as a percentage and is stored as a fraction, so 98 becomes
                // 0.98.
                model.TargetRate = model.TargetRate / 100;

                var shift_time = DT.GetShiftTime(model.ShiftType);
                var createdTime = DateTime.Parse(model.StatisticsDate).ToString("yyyy/MM/dd");
                // StatisticsDate is rebuilt from the date part plus the shift's start time. A
                // shift time that renders as 08:00 gives the date followed by 08:00:00.
                model.StatisticsDate = string.Format("{0} {1}:00", createdTime, shift_time.shift_time.ToString());

                var result = DT.AddFragmentData(model);
                if (string.IsNullOrEmpty(result))
                {
                    return Success("");
                }
                return Failure(result);
            }
            catch (Exception exp)
            {
                return Failure(exp);
            }
        }

        /// <summary>
        ///  添加班次数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("api/fragment/addDataJX")]
        public IHttpActionResult AddFragmentDataJX(AddFragmentModel model)
        {
            try
            {
                if (string.IsNullOrEmpty(model.StatisticsDate))
                {
                    return Failure("统计日期不能为空");
                }
                if (string.IsNullOrEmpty(model.AreaCode))
                {
                    return Failure("车间不能为空，请选择");
                }
                if (string.IsNullOrEmpty(model.LineId))
                {
                    return Failure("产线不能为空，请选择");
                }
                if (model.ShiftType <= 0)
                {
                    return Failure("班次数据异常，请重新选择班次");
                }
                if (model.LaminatedCapacity < 0)
                {
                    return Failure("叠层产能数量不能小于0");
                }
                if (model.CellCost < 0)
                {
                    return Failure("电池片消耗数不能小于0");
                }
                model.FragmentRate = decimal.Zero;
                if (model.InputQuantity != 0)
                {
                    // The divisor here is InputQuantity, the field tested above, and
                    // ArtificialLoss is included. A zero InputQuantity leaves the rate at 0.
                    model.FragmentRate = decimal.Parse(Math.Round((model.MachineLoss + model.StringLoss + model.FoldLoss + model.ArtificialLoss) * 1.0f / model.InputQuantity, 4).ToString());
                }
                model.TargetRate = model.TargetRate / 100;
                // Yield is the complement of the fragment rate, so a rate of 0.012 gives 0.988. A
                // zero InputQuantity leaves the yield at 1.
                model.Yield = Decimal.One - model.FragmentRate;
                DT.GetShiftTime(model.ShiftType);

                // StatisticsDate goes to DT as received in this variant. AddFragmentData instead
                // replaces the time part with the shift start time.
                var result = DT.AddFragmentDataJX(model);
                if (string.IsNullOrEmpty(result))
                {
                    return Success("");
                }
                return Failure(result);
            }
            catch (Exception exp)
            {
                return Failure(exp);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("api/fragment/deleteData")]
        public IHttpActionResult DeleteFragmentData(DeleteFragmentModel model)
        {
            try
            {
                // No field of the model is checked before the delete. The outcome depends entirely
                // on the string DT returns.
                var result = DT.DeleteFragmentData(model);
                if (string.IsNullOrEmpty(result))
                {
                    return Success("");
                }
                return Failure(result);
            }
            catch (Exception exp)
            {
                return Failure(exp);
            }
        }
        #endregion
    }
}
