/*
 * Serves a POST endpoint that returns one row per summary record from
 * `_malDistribution.GetFullInspectionBad` over a required time range. For each record it fetches
 * that row's defect counts by type and appends them as extra columns next to the fixed fields.
 * Each column is built by setting a name and then a value on a `Tool.DynamicModelHelp`, and
 * `DicProperty` is what goes into the result list.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Web;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.NewReport.TalneLinReport
{
    /// <summary>
    ///  全检不良分布
    /// </summary>
    public partial class MalDistributionController : BaseController
    {
        /// <summary>
        ///  全检不良分布
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("api/malDistribution/getFullInspectionBad")]
        public IHttpActionResult GetFullInspectionBad(MalDistributionModel model)
        {
            try
            {
                if (string.IsNullOrEmpty(model.BeginTime))
                {
                    return Failure("开始时间不能为空");
                }
                else if (string.IsNullOrEmpty(model.EndTime))
                {
                    return Failure("结束时间不能为空");
                }
                // `DateTime.Parse` throws on unparseable text, which the catch turns into the
                // generic failure message.
                DateTime beginTime = DateTime.Parse(model.BeginTime);
                DateTime endTime = DateTime.Parse(model.EndTime);
                // Equal begin and end times pass this check.
                if (beginTime > endTime)
                {
                    return Failure("开始时间不能大于结束时间");
                }
                List<object> detailList = _malDistribution.GetFullInspectionBad(model);

                List<object> list = new List<object>();
                foreach (dynamic item in detailList)
                {
                    // Narrows the defect query to the same time window plus this row's work order,
                    // shift and line, with shift and line converted to strings.
                    DetailDefectModel defectModel = new DetailDefectModel()
                    {
                        BeginTime= model.BeginTime,
                        EndTime= model.EndTime,
                        WorkOrder = item.WorkOrder,
                        ShiftCode = item.ShiftType.ToString(),
                        LineId = item.LineId.ToString(),
                    };
                    var lst = _malDistribution.GetDetailDefect(defectModel);
                    dynamic vm = new Tool.DynamicModelHelp();
                    vm.PropertyName = "WorkOrder";
                    vm.Property = item.WorkOrder;
                    vm.PropertyName = "SaleOrder";
                    vm.Property = item.SaleOrder;
                    vm.PropertyName = "ProductCode";
                    vm.Property = item.ProductCode;
                    vm.PropertyName = "ShiftType";
                    vm.Property = item.ShiftType;
                    vm.PropertyName = "ShiftName";
                    vm.Property = item.ShiftName;
                    vm.PropertyName = "LineDesc";
                    vm.Property = item.LineDesc;
                    vm.PropertyName = "VisitTotal";
                    vm.Property = item.VisitTotal;
                    vm.PropertyName = "QcTotal";
                    vm.Property = item.QcTotal;
                    vm.PropertyName = "Rate";
                    // Scales the rate to percent text with no rounding, e.g. a `rate` of 0.5
                    // becomes "50%".
                    vm.Property = item.rate  * 100+"%";
                    // Each defect type description becomes a column name, so rows can carry
                    // different column sets; a description equal to a fixed name such as "Rate"
                    // reuses that name.
                    foreach (dynamic l in lst)
                    {
                        vm.PropertyName = l.TypeDesc;
                        vm.Property = l.TypeNum;
                    }
                    list.Add(vm.DicProperty);
                }
                return Success(list);
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace, while the caller only gets a fixed message.
                _logger.Error(ex.Message+"--"+ex.StackTrace);
                return Failure("全检不良分布获取失败，请联系管理员");
            }
        }
    }
}
