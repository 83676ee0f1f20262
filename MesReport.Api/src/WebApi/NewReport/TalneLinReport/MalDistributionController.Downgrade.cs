/*
 * Serves a POST endpoint for a downgrade report over a time range. It checks that both times are
 * present, parse and are in order, then gets the downgrade rows. For each row it queries defect
 * details for the same work order, shift and line. It builds one dynamic record holding fixed
 * columns plus one column per defect type. Any exception is logged and answered with a generic
 * failure.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Web;
using Warehouse.WebApi.Model;
using Warehouse.WebApi.NewReport.Tool;

namespace Warehouse.WebApi.NewReport.TalneLinReport
{
    public partial class MalDistributionController : BaseController
    {
        [HttpPost]
        [Route("api/malDistribution/getDowngrade")]
        public IHttpActionResult GetDowngrade(MalDistributionModel model)
        {
            try
            {
                // Empty checks come before parsing, so a missing time gets its own message instead
                // of a parse error.
                if (string.IsNullOrEmpty(model.BeginTime))
                {
                    return Failure("开始时间不能为空");
                }
                if (string.IsNullOrEmpty(model.EndTime))
                {
                    return Failure("结束时间不能为空");
                }
                // Unparseable text makes DateTime.Parse throw, which falls to the catch and the
                // generic failure.
                DateTime begin = DateTime.Parse(model.BeginTime);
                DateTime end = DateTime.Parse(model.EndTime);
                // Equal begin and end times pass, so a single instant is a valid range.
                if (begin > end)
                {
                    return Failure("开始时间不能大于结束时间");
                }

                var temp = _malDistribution.GetDowngrade(model);

                List<dynamic> list = new List<dynamic>();
                foreach (dynamic item in temp)
                {
                    // Reuses the request's time range so the defect lookup covers the same period
                    // as the downgrade row.
                    DetailDefectModel detail = new DetailDefectModel
                    {
                        BeginTime = model.BeginTime,
                        EndTime = model.EndTime,
                        WorkOrder = item.WorkOrder,
                        ShiftCode = item.ShiftType.ToString(),
                        LineId = item.LineId.ToString()
                    };

                    var OrderList = _malDistribution.GetDetailDefect(detail);

                    dynamic dictionary = new DynamicModelHelp(); //创建对象
                    // Each PropertyName assignment is followed by its Property assignment; the
                    // code keeps this name-then-value order for every column.
                    dictionary.PropertyName = "WorkOrder"; //创建属性并赋值
                    dictionary.Property = item.WorkOrder; //创建另一个属性并赋值
                    dictionary.PropertyName = "SaleOrder"; //创建属性并赋值
                    dictionary.Property = item.SaleOrder; //创建另一个属性并赋值
                    dictionary.PropertyName = "ProductCode"; //创建属性并赋值
                    dictionary.Property = item.ProductCode; //创建另一个属性并赋值
                    dictionary.PropertyName = "ShiftType"; //创建属性并赋值
                    dictionary.Property = item.ShiftType; //创建另一个属性并赋值
                    dictionary.PropertyName = "ShiftName"; //创建属性并赋值
                    dictionary.Property = item.ShiftName; //创建另一个属性并赋值
                    dictionary.PropertyName = "LineDesc"; //创建属性并赋值
                    dictionary.Property = item.LineDesc; //创建另一个属性并赋值
                    dictionary.PropertyName = "VisitTotal"; //创建属性并赋值
                    dictionary.Property = item.VisitTotal; //创建另一个属性并赋值
                    dictionary.PropertyName = "QcTotal";
                    dictionary.Property = item.QcTotal;
                    dictionary.PropertyName = "Rate";
                    // Rate is multiplied by 100 and joined with "%", so a fraction is returned as
                    // a percent string.
                    dictionary.Property = item.rate * 100 + "%";

                    foreach (dynamic v in OrderList)
                    {
                        // Each defect type's description becomes a column name holding that type's
                        // count, so records can have different columns.
                        dictionary.PropertyName = v.TypeDesc;
                        dictionary.Property = v.TypeNum;

                    }

                    list.Add(dictionary.DicProperty); //添加到集合
                }
                return Success(list);
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message + "--" + ex.StackTrace);
            }
            // Reached only after an exception, since the try block returns on every other path.
            return Failure("降档获取失败，请联系管理员");


        }
    }
}
