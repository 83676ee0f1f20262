/*
 * Exposes a POST endpoint at api/PressureResistant/QueryData. It reads a begin time, an end time
 * and a whitespace-separated list of serial numbers from a dynamic request body. It turns the
 * serial numbers into a quoted, comma-separated SQL list and returns, as JSON, the rows that the
 * PressureResistant data object yields for that list and time range.
 */
using Apewer;
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Warehouse.DAL;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 耐压试验监视器
    /// </summary>
    [RoutePrefix("api/PressureResistant")]
    public class PressureResistantController : ApiController
    {
        #region 最新的代码

        #region 定义变量

        PressureResistant db = new PressureResistant();

        #endregion
        /// <summary>
        /// 根据查询条件查询集合
        /// </summary>
        /// <param name="para">开始时间、结束时间、序列号</param>
        /// <returns></returns>
        [Apewer.AspNetBridge.Route("QueryData")]
        [HttpPost]
        public IHttpActionResult QueryData(dynamic para)
        {
            string endtime = para.endtime;
            string productionStr = para.serialno;
            string begintime = para.begintime;
            string seriesnameSql = string.Empty;
            // An empty serial-number string passes an empty list to the data layer.
            if (productionStr == "")
            {
                seriesnameSql = "";
            }
            else
            {
                // Doubles each single quote so a value like O'K stays inside its literal, then
                // turns every whitespace character, such as a tab or newline, into a plain space
                // so one split rule covers them all.
                string result = Regex.Replace(productionStr.Replace("'", "''"), @"\s", " ");
                // Example: "A1 B2" becomes 'A1','B2'; two adjacent spaces would yield an empty ''
                // item between them.
                seriesnameSql = "'" + result.Replace(" ", "','") + "'";
            }
            List<object> lstdata = db.QueryData(seriesnameSql, begintime, endtime);
            return Json(lstdata);
        }


        #endregion
    }
}
