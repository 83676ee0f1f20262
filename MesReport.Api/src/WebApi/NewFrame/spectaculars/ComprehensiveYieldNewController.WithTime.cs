/*
 * Handles a POST of a workshop and a time range and returns yield rates as JSON. The three inputs
 * are quoted and passed to DT.ComprehensiveYieldNewWithTime. The returned rows are grouped by
 * area_code in the order each code first appears. Each group is then split into three series of
 * (propor, hour) pairs, chosen by process code.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using One;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    /// <summary>
    /// 综合direct_pass（全制程）
    /// </summary>
    public partial class ComprehensiveYieldNewController : ApiController
    {
        [Route("api/ComprehensiveYieldWithTimeNew/ComprehensiveYieldWithTimeNew")]
        [HttpPost]
        /// <summary>
        /// 综合direct_pass全制程
        /// </summary>
        /// <param name="para">workshop【工段】 beginTime【起始时间】 endTime【结束时间】</param>
        public IHttpActionResult ComprehensiveYieldNewWithTime(dynamic para)
        {
            // Each value is wrapped in single quotes with embedded quotes doubled, so O'Neil
            // becomes 'O''Neil'.
            string pmc = "'" + Convert.ToString((object)para.workshop).Replace("'", "''") + "'";//工段
            string beginTime = "'" + Convert.ToString((object)para.beginTime).Replace("'", "''") + "'";//起始时间
            string endTime = "'" + Convert.ToString((object)para.endTime).Replace("'", "''") + "'";//结束时间
            List<dynamic> ds = DT.ComprehensiveYieldNewWithTime(pmc, beginTime, endTime);


            // area and allList grow together, one entry per distinct area_code. For example, rows
            // with codes A, B, A give area [A, B] and allList [A: r1, r3; B: r2].
            List<object> area = new List<object>();//各工段list
            List<dynamic> allList = new List<dynamic>();//各工段的返数
            for (int i = 0; i < ds.Count; i++)
            {
                if (area.IndexOf(ds[i].area_code) == -1)
                {
                    List<object> list = new List<object>();//工段i的返数
                    string areacode = ds[i].area_code;//记住这个工段
                    list.Add(ds[i]);
                    allList.Add(new WorkshopData<string, List<object>>(areacode, list));
                    area.Add(areacode);
                }
                else
                {
                    for (int k = 0; k < allList.Count; k++)
                    {
                        // Every group is created with one row, so data[0] always exists and its
                        // area_code identifies the group.
                        if (allList[k].data[0].area_code == ds[i].area_code)
                        {
                            allList[k].data.Add(ds[i]);//把所有工段的全部返数保存下来
                            break;
                        }
                    }
                }
            }

            List<object> dds = new List<object>();//json数据写入dds
            for (int i = 0; i < allList.Count; i++)
            {
                List<object> zhitonglv = new List<object>();//直通率结果
                List<object> M10 = new List<object>();//M10工段所需
                List<object> M15 = new List<object>();//M15工段所需
                List<object> N50 = new List<object>();//N50工段所需
                // Only rows with process code M10, M15 or N50 are kept, and rows with any other
                // code are dropped.
                for (int y = 0; y < allList[i].data.Count; y++)
                {
                    if (allList[i].data[y].process_code == "M10")
                    {
                        M10.Add(new Pair<object, object>(allList[i].data[y].propor,
                           allList[i].data[y].hour));
                    }
                    if (allList[i].data[y].process_code == "M15")
                    {
                        M15.Add(new Pair<object, object>(allList[i].data[y].propor,
                           allList[i].data[y].hour));
                    }
                    if (allList[i].data[y].process_code == "N50")
                    {
                        N50.Add(new Pair<object, object>(allList[i].data[y].propor,
                           allList[i].data[y].hour));
                    }
                }
                // The series are always added in the order N50, M10, M15, whatever order the rows
                // came in. A series can be empty if its code has no rows.
                zhitonglv.Add(new RateSeries<string, List<object>>("直 通 率", N50));

                zhitonglv.Add(new RateSeries<string, List<object>>("串 返 率", M10));

                zhitonglv.Add(new RateSeries<string, List<object>>("叠 返 率", M15));

                dds.Add(new WorkshopData<object, List<object>>(allList[i].workshop, zhitonglv));
            }
            // If the query returns no rows, this is an empty JSON array.
            return Json(dds);
        }
    }
}
