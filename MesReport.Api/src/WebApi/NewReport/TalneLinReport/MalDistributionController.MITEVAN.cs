/*
 * Returns the full-inspection defect distribution for a time range as one flat record per summary
 * row. The request's begin and end times are checked first. Each summary row then drives a second
 * query for its own sale order and line. That query's per-defect-type counts are appended as extra
 * columns after the fixed fields. Any exception is logged and turned into a generic failure
 * message.
 */
using System;
using System.Collections.Generic;
using Warehouse.WebApi.Model;
using Warehouse.WebApi.NewReport.Tool;
using Warehouse.WebApi.Tools;
using Apewer.Web;
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;

namespace Warehouse.WebApi.NewReport.TalneLinReport
{
    public partial class MalDistributionController : BaseController
    {
        /// <summary>
        /// 获取全检不良分布
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("api/malDistribution/getFullInspectionBadMITEVAN")]
        public IHttpActionResult GetFullInspectionBadMITEVAN(MalDistributionMITEVANModel model)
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
                // An unparseable time string throws here, so the caller gets the generic failure
                // below rather than a validation message.
                DateTime startTime = DateTime.Parse(model.BeginTime);
                DateTime endTime = DateTime.Parse(model.EndTime);
                // Equal begin and end times pass this check.
                if (startTime > endTime)
                {
                    return Failure("开始时间不能大于结束时间");
                }
                // Every summary row triggers one more detail query in the loop, so the number of
                // database calls grows with the row count.
                List<dynamic> list = _malDistribution.GetFullInspectionBadMITEVAN(model);
                List<dynamic> result = new List<dynamic>();
                foreach (var item in list)
                {
                    DetailDefectMITEVANModel requestData = new DetailDefectMITEVANModel
                    {
                        BeginTime = model.BeginTime,
                        EndTime=model.EndTime,
                        SaleOrder = item.SaleOrder,
                        LineId = item.LineId.ToString()
                    };
                    List<dynamic> response = _malDistribution.GetDetailDefectMITEVAN(requestData);
                    dynamic dynamic = new DynamicModelHelp();
                    // Each column is set as a name followed by its value.
                    dynamic.PropertyName = "SaleOrder";
                    dynamic.Property = item.SaleOrder;
                    dynamic.PropertyName = "ProductCode";
                    dynamic.Property = item.ProductCode;
                    dynamic.PropertyName = "LineDesc";
                    dynamic.Property = item.LineDesc;
                    dynamic.PropertyName = "VisitTotal";
                    dynamic.Property = item.VisitTotal;
                    dynamic.PropertyName = "QcTotal";
                    dynamic.Property = item.QcTotal;
                    dynamic.PropertyName = "Rate";
                    // The ratio is scaled to a percentage and suffixed with "%" without rounding.
                    dynamic.Property = item.rate * 100 + "%";
                    foreach (var v in response)
                    {
                        // Defect type descriptions become column names, so rows can carry
                        // different column sets.
                        dynamic.PropertyName = v.TypeDesc;
                        dynamic.Property = v.TypeNum;
                    }
                    result.Add(dynamic.DicProperty);
                }
                return Success(result, false);
            }
            catch (Exception ex)
            {
                // After logging, control falls through to the failure return below.
                _logger.Error(ex.Message + "--" + ex.StackTrace);
            }
            return Failure("全检不良分布获取失败，请联系管理员");
        }

    }
}
