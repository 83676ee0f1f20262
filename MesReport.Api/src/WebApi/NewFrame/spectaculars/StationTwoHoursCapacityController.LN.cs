/*
 * Groups the rows returned by TwohoursHJLN for the posted workshop by area_code, keeping the order
 * in which each area first appears. Each group is then reshaped into nine fixed station series,
 * where every row becomes one point per station made of that station's column value and the row's
 * times. The result is serialised as JSON: one entry per area code, each listing the stations in a
 * fixed order.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Web;
using Warehouse.WebApi.NewFrame;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public partial class StationTwoHoursCapacityController : ApiController
    {
        #region 2小时带站点的
        /// <summary>
        /// 2小时带站点的
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        [Route("api/StationCapacity/StationTwohoursCapacityLN")]
        [HttpPost]
        public IHttpActionResult TwohoursLN(dynamic para)
        {
            var workshop = Convert.ToString(para.workshop);
            List<dynamic> list1 = order.TwohoursHJLN(workshop); 
            List<object> AreaCode = new List<object>();
            List<dynamic> DataList = new List<dynamic>();
            for (int i = 0; i < list1.Count; i++)
            {
                // AreaCode mirrors the keys already in DataList, so a miss means a new group. For
                // example, rows with codes A, B, A give two groups: A holding rows 1 and 3, and B
                // holding row 2.
                if (AreaCode.IndexOf(list1[i].area_code) == -1)
                {
                    List<object> list2 = new List<object>();
                    // Assigning the dynamic value to string needs area_code to convert to string
                    // at runtime.
                    string key = list1[i].area_code;
                    list2.Add(list1[i]);
                    DataList.Add(new
                    {
                         workshop = key,
                         data = list2
                    });
                    AreaCode.Add(key);
                }
                else
                {
                    for (int j = 0; j < DataList.Count; j++)
                    {
                        // Matching on the first row of each group is enough, because every row in
                        // a group shares its area_code.
                        if (DataList[j].data[0].area_code==list1[i].area_code)
                        {
                            // data is the List<object> created for the group, so appending here
                            // grows that group's entry in place.
                            DataList[j].data.Add(list1[i]);
                            break;
                        }
                    }
                }
            }
            List<object> list = new List<object>();
            for (int k = 0; k < DataList.Count; k++)
            {
                List<object> list4 = new List<object>();
                List<object> list5 = new List<object>();
                List<object> list6 = new List<object>();
                List<object> list7 = new List<object>();
                List<object> list8 = new List<object>();
                List<object> list9 = new List<object>();
                List<object> list10 = new List<object>();
                List<object> list11 = new List<object>();
                List<object> list12 = new List<object>();
                List<object> list13 = new List<object>();
                // Each station list gets exactly one point per row in the group, in the row order
                // from the query.
                for (int n = 0; n < DataList[k].data.Count; n++)
                {
                    // name carries this station's column value for the row, and times is shared by
                    // all nine series for that row.
                    list5.Add(new { name= DataList[k].data[n].焊接, times= DataList[k].data[n].times });
                    list6.Add(new { name = DataList[k].data[n].叠层, times = DataList[k].data[n].times });
                    list7.Add(new { name = DataList[k].data[n].层压, times = DataList[k].data[n].times });
                    list8.Add(new { name = DataList[k].data[n].层压后检验, times = DataList[k].data[n].times });
                    list9.Add(new { name = DataList[k].data[n].装框, times = DataList[k].data[n].times });
                    list10.Add(new { name = DataList[k].data[n].清洗, times = DataList[k].data[n].times });
                    list11.Add(new { name = DataList[k].data[n].iv, times = DataList[k].data[n].times });
                    list12.Add(new { name = DataList[k].data[n].el, times = DataList[k].data[n].times });
                    list13.Add(new { name = DataList[k].data[n].全检, times = DataList[k].data[n].times });
                }
                // The stations are added in a fixed order with fixed labels, whatever the data
                // contains.
                list4.Add(new { station_name = "焊接", data_list = list5 });
                list4.Add(new { station_name = "叠层", data_list = list6 });
                list4.Add(new { station_name = "层压", data_list = list7 });
                list4.Add(new { station_name = "层压后检验", data_list = list8 });
                list4.Add(new { station_name = "装框", data_list = list9 });
                list4.Add(new { station_name = "清洗", data_list = list10 });
                // The iv column is published under the label IV测试, and el (next line) under EL测试.
                list4.Add(new { station_name = "IV测试", data_list = list11 });
                list4.Add(new { station_name = "EL测试", data_list = list12 });
                list4.Add(new { station_name = "全检", data_list = list13 });
                // The workshop field of each output entry holds the area code used as the group
                // key.
                list.Add(new { workshop = DataList[k].workshop, data = list4 });
            }
            return Json(list);
        }
        #endregion
    }
}
