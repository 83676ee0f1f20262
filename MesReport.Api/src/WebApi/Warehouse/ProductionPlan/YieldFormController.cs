using Apewer.AspNetBridge;
using Warehouse.DAL.YieldForm;
using System.Collections.Generic;

namespace Warehouse.WebApi.Warehouse.ProductionPlan
{
    /// <summary>
    /// 产量统计表数据接口
    /// </summary>
    [RoutePrefix("api/YieldForm")]
    public class YieldFormController : ApiController
    {
        YieldFormDal DT = new YieldFormDal();

        #region 日计划和月计划

        /// <summary>
        /// 日计划和月计划报表
        /// </summary>
        /// <param name="para">params{workshop:"4",monthCondition:{year:"2021",month:"08"},weekCondition:{},dayCondition:{}}</param>
        /// <returns></returns>
        [Route("YieldFormInfo")]
        [HttpPost]
        public IHttpActionResult DayProductionPlan(dynamic para)
        {
            string workshop_ = para.workshop;
            var monthCondition_ = para.monthCondition;
            string year = monthCondition_.year;
            string month = monthCondition_.month;
            // weekCondition and dayCondition are read but not used.
            var weekCondition_ = para.weekCondition;
            var dayCondition_ = para.dayCondition;
            List<object> list = new List<object>();
            Dictionary<string, object> dict = new Dictionary<string, object>();
            List<object> rlist = DT.DayMonthFormInfo(workshop_, year, month);
            int sumCount_day = 0;
            // Only the first element of rlist is summed; an empty result gives a total of zero.
            // Each entry's Value must parse as an int, or a null or non-numeric
            // value throws, and a large total can overflow silently.
            if (rlist != null && rlist.Count > 0)
            {
                foreach (var item in (dynamic)rlist[0])
                {
                    int temp = int.Parse(item.Value);
                    sumCount_day += temp;
                }
            }
            // The workshop label and the total go into the response. For workshop "4" the label is
            // "组件4部".
            dict.Add("workshop", "组件" + workshop_ + "部");
            dict.Add("sumCount_day", sumCount_day);
            list.Add(dict);
            var dd = new { status = "success", data = list };

            return Json(dd);
        }
        #endregion
    }
}
