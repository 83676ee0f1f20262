/*
 * Serves a POST endpoint that reports post-lamination inspection defects for a time range. It
 * first checks that both bounds are present, parse, and are in order. It then loads summary rows
 * per work order, shift and line, and queries the defect breakdown for each row. Each row's fixed
 * fields and its per-defect-type counts are flattened into one object, and the list is returned as
 * a success.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Extensions;
using Apewer.SystemBridge;
using Warehouse.WebApi.NewReport.Tool;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.NewReport.TalneLinReport
{
    /// <summary>
    /// 不良品数据服务类
    /// </summary>
    public partial class MalDistributionController : BaseController
    {

        #region 层压后检验不良分布统计 
        [Route("api/malDistribution/getInspectionAfterLaminationBad")]
        [HttpPost]
        public IHttpActionResult GetInspectionAfterLaminationBad(MalDistributionModel model)
        {
            // An unparsable time string makes DateTime.Parse throw, so it lands in the catch below
            // rather than producing a validation message.
            try
            {
                if (String.IsNullOrEmpty(model.BeginTime))
                    return Failure("开始时间不能为空");
                if (String.IsNullOrEmpty(model.EndTime))
                    return Failure("结束时间不能为空");
                var beginTime = DateTime.Parse(model.BeginTime);
                var endTime = DateTime.Parse(model.EndTime);
                // Equal begin and end times pass this check.
                if (beginTime > endTime)
                    return Failure("开始时间不能大于结束时间");
                var pl = _malDistribution.GetInspectionAfterLaminationBad(model);
                List<object> list = new List<object>();
                foreach (dynamic item in pl)
                {
                    // The detail query uses the same range plus this row's work order, shift and
                    // line, so its counts belong to this summary row.
                    DetailDefectModel det = new DetailDefectModel()
                    {
                        BeginTime = model.BeginTime,
                        EndTime = model.EndTime,
                        WorkOrder = item.WorkOrder,
                        ShiftCode = item.ShiftType.ToString(),
                        LineId = item.LineId.ToString(),
                    };
                    var d1 = _malDistribution.GetDetailDefect(det);
                    // Each field is written as a name followed by its value, so every value
                    // assignment must come after its name.
                    dynamic DynamicModelHelp = new Tool.DynamicModelHelp();
                    DynamicModelHelp.PropertyName = "WorkOrder";
                    DynamicModelHelp.Property = item.WorkOrder;
                    DynamicModelHelp.PropertyName = "SaleOrder";
                    DynamicModelHelp.Property = item.SaleOrder;
                    DynamicModelHelp.PropertyName = "ProductCode";
                    DynamicModelHelp.Property = item.ProductCode;
                    DynamicModelHelp.PropertyName = "ShiftType";
                    DynamicModelHelp.Property = item.ShiftType;
                    DynamicModelHelp.PropertyName = "ShiftName";
                    DynamicModelHelp.Property = item.ShiftName;
                    DynamicModelHelp.PropertyName = "LineDesc";
                    DynamicModelHelp.Property = item.LineDesc;
                    DynamicModelHelp.PropertyName = "VisitTotal";
                    DynamicModelHelp.Property = item.VisitTotal;
                    DynamicModelHelp.PropertyName = "QcTotal";
                    DynamicModelHelp.Property = item.QcTotal;
                    DynamicModelHelp.PropertyName = "Rate";
                    // The ratio is scaled to a percentage string, e.g. a rate of 0.5 becomes
                    // "50%".
                    DynamicModelHelp.Property = item.rate * 100 + "%";
                    foreach (dynamic n in d1)
                    {
                        // Defect type descriptions become extra columns, so the set of columns
                        // varies with the defects found.
                        DynamicModelHelp.PropertyName = n.TypeDesc;
                        DynamicModelHelp.Property = n.TypeNum;
                    }
                    list.Add(DynamicModelHelp.DicProperty);
                }
                return Success(list);
            }
            catch (Exception e)
            {
                // The failure return below is reached only after an exception, since the try block
                // returns on every other path.
                _logger.Error(e.Message + "--" + e.StackTrace);
            }
            return Failure("层压后检验不良分布获取失败，请联系管理员");
        }
        #endregion
    }
}
