/*
 * Serves a POST endpoint that reads a workshop from the request body and fetches rows for it
 * through order.TwohoursELYL. It groups the rows by area_code in first-seen order, then returns
 * one group's rows as a series named QEL of qel, times and qeldef values.
 */
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using One;
using One.MesReport;
using One.MesReport.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public partial class StationTwoHoursCapacityController : ApiController
    {
        #region 沅陵流程段拉出二站组件挡线装配站、电础DEF拉出段二-站及组件线出口站
        /// <summary>
        /// 沅陵流程段拉出二站组件挡线装配站、电础DEF拉出段二-站及组件线出口站
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [Route("api/StationCapacity/StationTwohoursDefYL")]
        [HttpPost]
        public IHttpActionResult TwohoursELYL(dynamic para)
        {
            string workshop = Convert.ToString(para.workshop);

            List<dynamic> data = order.TwohoursELYL(workshop);
            List<object> temp = new List<object>();
            List<dynamic> ds = new List<dynamic>();  //拉出段二-模组组件工号，挡线装配工号

            for (int i = 0; i < data.Count; i++)
            {
                // temp holds the same keys as ds, so IndexOf decides whether a row starts a new
                // group; rows with codes A, B, A give two groups, and A holds two rows.
                if (temp.IndexOf(data[i].area_code) == -1)
                {
                    List<object> ls = new List<object>();
                    string areafirst = data[i].area_code;
                    ls.Add(data[i]);
                    ds.Add(new WorkshopData<string, List<object>>(areafirst, ls));
                    temp.Add(areafirst);  
                }
                else
                {
                    // Matches on each group's first row, which every group has because it is
                    // created holding one.
                    for(int q = 0; q < ds.Count; q++)
                    {
                        if(ds[q].data[0].area_code == data[i].area_code)
                        {
                            ds[q].data.Add(data[i]);
                            break;
                        }
                    }
                }
            }
            List<object> dd = new List<object>();
            List<object> dd2 = new List<object>();

            int v = 0;
            // Only the first area found in the data is returned. If no rows come back, ds is empty
            // and the QEL list is returned empty.
            while(ds.Count > 0 && v < ds[0].data.Count)
            {
                // dd3 is the same list as dd2, not a copy, so each add lands in dd2.
                List<object> dd3 = dd2;
                dd3.Add(new QelDefects<object, object, object>(ds[0].data[v].qel, ds[0].data[v].times, ds[0].data[v].qeldef));
                v++;
            }
            dd.Add(new NamedSeries<string, List<object>>("QEL", dd2));
            // When no rows come back, the requested workshop is echoed as the key instead.
            return Json(new WorkshopData<object, List<object>>(ds.Count > 0 ? ds[0].workshop : workshop, dd));  
        }
        #endregion
    }
}
