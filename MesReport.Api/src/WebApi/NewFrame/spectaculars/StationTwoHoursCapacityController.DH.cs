/*
 * Exposes a POST endpoint that turns one workshop's time-slot station output rows into chart-ready
 * JSON. Rows from order.TwohoursHJDH are grouped by area_code, in the order each code first
 * appears. Each group is then split into nine named station series of value/time points. The
 * second pass reads areaGroups in that same order to build the response.
 */
using System;
using System.Collections.Generic;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public partial class StationTwoHoursCapacityController : ApiController
    {
        #region 站点两小时产能

        [Route("api/StationCapacity/StationTwohoursCapacityDH")]
        [HttpPost]
        public IHttpActionResult TwohoursDH(dynamic para)
        {
            #region
            // The request body must carry a workshop field, which is converted to a string and
            // passed straight to the row query.
            string workshop = Convert.ToString(para.workshop);
            List<dynamic> areacode = order.TwohoursHJDH(workshop);
            List<object> codes = new List<object>();
            List<dynamic> areaGroups = new List<dynamic>();
            for (int i = 0; i < areacode.Count; i++)
            {
                // codes mirrors the area codes already grouped, so a miss here starts a new group;
                // rows with codes A, B, A yield group A holding rows one and three, then group B
                // holding row two.
                if (codes.IndexOf(areacode[i].area_code) == -1)
                {
                    List<object> groupRows = new List<object>();
                    string name = areacode[i].area_code;
                    groupRows.Add(areacode[i]);
                    // The group's workshop property holds the area code, and that is the label
                    // each block carries in the response.
                    areaGroups.Add(new
                    {
                        workshop = name,
                        data = groupRows
                    });
                    codes.Add(name);
                }
                else
                {
                    for (int j = 0; j < areaGroups.Count; j++)
                    {
                        // Groups are matched by their first row's area_code, which is the code
                        // recorded in codes, so one group matches and the loop stops there.
                        if (areaGroups[j].data[0].area_code == areacode[i].area_code)
                        {
                            areaGroups[j].data.Add(areacode[i]);
                            break;  
                        }
                    }
                }
            }
            List<object> lastResult = new List<object>();
            for (int o = 0; o < areaGroups.Count; o++)
            {
                List<object> list = new List<object>();

                List<object> list1 = new List<object>();
                List<object> list2 = new List<object>();
                List<object> list3 = new List<object>();
                List<object> list4 = new List<object>();
                List<object> list5 = new List<object>();
                List<object> list6 = new List<object>();
                List<object> list7 = new List<object>();
                List<object> list8 = new List<object>();
                List<object> list9 = new List<object>();
                // Each series gets one point per row in query order, so all nine share the same
                // length and sequence of times.
                for (int i = 0; i < areaGroups[o].data.Count; i++)
                {
                    list1.Add(new { cpiccurrent = areaGroups[o].data[i].焊接, times = areaGroups[o].data[i].times });
                    list2.Add(new { cpiccurrent = areaGroups[o].data[i].叠层, times = areaGroups[o].data[i].times });
                    list4.Add(new { cpiccurrent = areaGroups[o].data[i].层压, times = areaGroups[o].data[i].times });
                    list5.Add(new { cpiccurrent = areaGroups[o].data[i].装框, times = areaGroups[o].data[i].times });
                    list3.Add(new { cpiccurrent = areaGroups[o].data[i].qel, times = areaGroups[o].data[i].times });
                    list8.Add(new { cpiccurrent = areaGroups[o].data[i].全检, times = areaGroups[o].data[i].times });
                    list7.Add(new { cpiccurrent = areaGroups[o].data[i].el, times = areaGroups[o].data[i].times });
                    list6.Add(new { cpiccurrent = areaGroups[o].data[i].iv, times = areaGroups[o].data[i].times });
                    list9.Add(new { cpiccurrent = areaGroups[o].data[i].bz, times = areaGroups[o].data[i].times });
                }
                // The Add calls below fix the output order, not the list numbering; list3 holds
                // the qel values and is emitted third under its QEL label.
                list.Add(new { name = "焊接", data = list1 });
                list.Add(new { name = "叠层", data = list2 });
                list.Add(new { name = "QEL测试", data = list3 });
                list.Add(new { name = "层压", data = list4 });
                list.Add(new { name = "装框", data = list5 });
                list.Add(new { name = "IV测试", data = list6 });
                list.Add(new { name = "HEL测试", data = list7 });
                list.Add(new { name = "全检", data = list8 });
                list.Add(new { name = "包装", data = list9 });
                lastResult.Add(new
                {
                    workshop = areaGroups[o].workshop,
                    data =list
                }
                );
            }
            #endregion
            // The response is an array with one entry per area code, each holding the nine series.
            return Json(lastResult);
        }
        #endregion
    }
}
