/*
 * Serves a POST request that builds an EL defect distribution report for a time range and an EL
 * process code of QEL or HEL. It checks the request fields, then fetches summary rows from
 * _malDistribution.GetElBad. For each row it calls GetDetailDefect with that row's work order,
 * shift and line and the request's time range. The row's fields and its per-type defect counts are
 * written as name/value pairs into a DynamicModelHelp, whose DicProperty goes into the result list
 * returned through Success.
 */
using Warehouse.WebApi.Model;
using Warehouse.WebApi.NewReport.Tool;
using System;
using System.Collections.Generic;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi.NewReport.TalneLinReport
{
    /// <summary>
    /// 不良分布
    /// </summary>
    public partial class MalDistributionController : BaseController
    {
        /// <summary>
        /// 获取EL不良数据
        /// </summary>
        [HttpPost]
        [Route("api/malDistribution/getElBad")]
        public IHttpActionResult GetElBad(MalDistributionModel model)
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

                // Text that DateTime.Parse cannot read throws, which reaches the catch and returns
                // the generic failure instead of a specific message.
                DateTime begin = DateTime.Parse(model.BeginTime);
                DateTime end = DateTime.Parse(model.EndTime);

                // Equal begin and end times pass this check.
                if (begin > end)
                {
                    return Failure("开始时间不能大于结束时间");
                }
                // The comparison is case-sensitive, so "qel" or a null code is rejected.
                if (model.ProcessCode != "QEL" && model.ProcessCode != "HEL")
                {
                    return Failure("El类型错误，请联系管理员");
                }
                List<dynamic> handEl = _malDistribution.GetElBad(model);
                var resData = new List<object>();

                foreach (var item in handEl)
                {

                    var detailmodel = new DetailDefectModel()
                    {
                        BeginTime = model.BeginTime,
                        EndTime = model.EndTime,
                        WorkOrder = item.WorkOrder,
                        ShiftCode = item.ShiftType.ToString(),
                        LineId = item.LineId.ToString()
                    };
                    // This runs one detail query per summary row, so N rows cost N+1 queries.
                    List<dynamic> sonDetailEl = _malDistribution.GetDetailDefect(detailmodel);
                    //手动El-工单信息
                    dynamic result = new DynamicModelHelp();
                    result.PropertyName = "WorkOrder";
                    result.Property = item.WorkOrder;
                    result.PropertyName = "SaleOrder";
                    result.Property = item.SaleOrder;
                    result.PropertyName = "ProductCode";
                    result.Property = item.ProductCode;
                    result.PropertyName = "ShiftType";
                    result.Property = item.ShiftType;
                    result.PropertyName = "ShiftName";
                    result.Property = item.ShiftName;
                    result.PropertyName = "LineDesc";
                    result.Property = item.LineDesc;
                    result.PropertyName = "VisitTotal";
                    result.Property = item.VisitTotal;
                    result.PropertyName = "QcTotal";
                    result.Property = item.QcTotal;
                    result.PropertyName = "Rate";
                    // The rate is multiplied by 100 and joined with "%" using the value's default
                    // string form, with no rounding.
                    result.Property = item.rate * 100 + "%";

                    //生成手动El-工单信息-不良类型
                    //生成手动El-工单信息-不良类型-EL检测情况
                    foreach (var ii in sonDetailEl)
                    {

                        // Defect type descriptions become column names after the fixed ones, so
                        // the columns can differ from row to row.
                        result.PropertyName = ii.TypeDesc;
                        result.Property = ii.TypeNum;

                    }
                    resData.Add(result.DicProperty);
                }
                return Success(resData);
            }
            catch (Exception ex)
            {
                // The error is only logged here, and execution falls through to the failure
                // response below.
                _logger.Error(ex.Message + "--" + ex.StackTrace);
            }
            return Failure("El不良分布获取失败，请联系管理员");
        }
    }
}
