/*
 * Serves a work-order process report over HTTP POST: it checks the request model, loads rows
 * through WorkOrderProcessPartDal, sorts them by work order and returns one array per column. Rows
 * reach the client as parallel arrays, so the same index in each array refers to the same work
 * order.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Warehouse.Models;
using Warehouse.DAL.Report;
using One.MesReport;

namespace Warehouse.WebApi.NewFrame
{
    /// <summary>
    /// Relies on Success and Failure from BaseController to wrap every response.
    /// </summary>
    public class WorkOrderProcessPartController : BaseController
    {

        #region 工单工艺报表
        /// <summary>
        /// Each controller instance creates its own DAL object and uses it for the query.
        /// </summary>
        private WorkOrderProcessPartDal _workorderprocessPartDal = new WorkOrderProcessPartDal();
        [HttpPost, Route("api/workorderprocess/GetworkorderProcessPart")]
        public IHttpActionResult GetworkorderProcessPart(WorkOrderProcessPartModel model)
        {
            try
            {

                //判断所需字段是否为空
                if (string.IsNullOrEmpty(model.WorkShop))
                {
                    // WorkOrder, SaleOrder and TestTimeBegin are required only when WorkShop is
                    // empty; if a workshop is given, the request passes with none of them.
                    if (string.IsNullOrEmpty(model.WorkOrder) || string.IsNullOrEmpty(model.SaleOrder) || string.IsNullOrEmpty(model.TestTimeBegin.ToString()))
                    {
                        return Failure("参数异常");
                    }
                }
                //获取数据
                var list = _workorderprocessPartDal.GetList(model);
                // Holds a reference to the list as returned by the DAL; because list is reassigned
                // to a sorted copy below, the count field in the response keeps the unsorted rows
                // rather than a number.
                var count = list;
                #region 处理数据

                // An empty result returns a failure message instead of a success with empty
                // arrays.
                if (!list.Any())
                {
                    return Failure("暂无数据");
                }

                //根据工单做升序
                list = list.OrderBy(x => x.workorder).ToList();

                //工单集合
                var workorder = list.Select(x => x.workorder.ToString()).ToArray();
                //焊接集合
                var productionline = list.Select(x => x.焊接.ToString()).ToArray();
                //叠层集合
                var layout = list.Select(x => x.叠层.ToString()).ToArray();
                //层压集合
                var laminate = list.Select(x => x.层压.ToString()).ToArray();
                //装框集合
                var clip = list.Select(x => x.装框.ToString()).ToArray();
                //清洗集合
                var clean = list.Select(x => x.清洗.ToString()).ToArray();

                //获取集合之和
                var weldCollection = list.Select(x => x.焊接.ToString()).ToList();
                var weldNum = 0f;
                weldCollection.ForEach(x => weldNum += float.Parse(x.ToString()));
                var layoutCollection = list.Select(x => x.叠层.ToString()).ToList();
                var layoutNum = 0f;
                layoutCollection.ForEach(x => layoutNum += float.Parse(x.ToString()));
                var laminateCollection = list.Select(x => x.层压.ToString()).ToList();
                var laminateNum = 0f;
                laminateCollection.ForEach(x => laminateNum += float.Parse(x.ToString()));
                var frameCollection = list.Select(x => x.装框.ToString()).ToList();
                var frameNum = 0f;
                frameCollection.ForEach(x => frameNum += float.Parse(x.ToString()));
                var cleanCollection = list.Select(x => x.清洗.ToString()).ToList();
                var cleanNum = 0f;
                cleanCollection.ForEach(x => cleanNum += float.Parse(x.ToString()));
                List<object> dataSource = new List<object>();
                list.ForEach(x =>
                {
                    dataSource.Add(
                        new
                        {
                            x.workorder,
                            x.焊接,
                            x.叠层,
                            x.层压,
                            x.装框,
                            x.清洗
                        }
                    );
                });
                #endregion
                // The productionline array holds the 焊接 values and clip holds the 装框 values; each
                // array follows the ascending work-order sort.
                return Success(new
                {
                    count,
                    workorder,
                    productionline,
                    layout,
                    laminate,
                    clip,
                    clean
                });
            }
            catch (Exception ex)
            {
                // Any exception raised above, including number parsing errors in the sum loops,
                // becomes a failure response.
                return Failure(ex);
            }
        }
    }
    #endregion
}
