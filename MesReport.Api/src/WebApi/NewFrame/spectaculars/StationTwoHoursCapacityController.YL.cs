/*
 * Returns two-hour capacity figures for the yield stations of one workshop as JSON. The POST
 * handler reads the workshop from the request body, fetches rows from order.TwohoursHJYLOld and
 * groups them by area_code in order of first appearance. Each group then becomes nine named
 * series, one per station, where every point pairs a row's station value with that row's times
 * value. The response is a list with one entry per area, each holding that area's nine series.
 */
using Apewer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using One;
using One.MesReport;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public partial class StationTwoHoursCapacityController : Apewer.AspNetBridge.ApiController
    {
        [Apewer.AspNetBridge.Route("api/StationCapacity/StationTwohoursCapacityYL")]
        [Apewer.AspNetBridge.HttpPost]
        public Apewer.AspNetBridge.IHttpActionResult TwohoursYL(dynamic para)
        {//获取良率站点对应的2小时产能
            string wokshop = Convert.ToString(para.workshop);
            List<dynamic> data = order.TwohoursHJYLOld(wokshop);
            List<dynamic> area = new List<dynamic>();
            List<dynamic> fh = new List<dynamic>();
           
            //按产线分类
            for (int i = 0; i < data.Count; i++)
            {
                // area and fh always gain an entry together, so a code missing from area has no
                // group yet and a new group starts with this row. Example: rows with codes A, B, A
                // give the groups A: [row0, row2] and B: [row1].
                if (area.IndexOf(data[i].area_code) == -1)
                {
                    List<dynamic> la = new List<dynamic>();
                    string areacode = data[i].area_code;
                    la.Add(data[i]);
                    fh.Add(new WorkshopData<string, List<dynamic>>(areacode, la));
                    area.Add(areacode);
                }
                else
                {
                    // The code is already known, so this search matches the group by its first
                    // row's area_code and appends the row to it; break stops after the single
                    // match.
                    for (int j = 0; j < fh.Count; j++)
                    {
                        if (fh[j].data[0].area_code == data[i].area_code)
                        {
                            fh[j].data.Add(data[i]);
                            break;
                        }
                    }
                }
            }//End for i
            //按站点分类
            List<dynamic> items = new List<dynamic>();
            // Each area group is turned from rows into per-station columns.
            for (int i = 0; i < fh.Count; i++)
            {
                List<dynamic> hj = new List<dynamic>();
                List<dynamic> dc = new List<dynamic>();
                List<dynamic> lit = new List<dynamic>();
                List<dynamic> qel = new List<dynamic>();
                List<dynamic> key = new List<dynamic>();
                List<dynamic> zhk = new List<dynamic>();
                List<dynamic> sj = new List<dynamic>();
                List<dynamic> eal = new List<dynamic>();
                List<dynamic> bz = new List<dynamic>();
                int zw = 0;
                // All nine lists get one point per row, so they stay equal in length and aligned
                // by row order.
                while (zw < fh[i].data.Count)
                {
                    hj.Add(new TimedValue<object, object>(fh[i].data[zw].焊接, fh[i].data[zw].times));
                    dc.Add(new TimedValue<object, object>(fh[i].data[zw].叠层, fh[i].data[zw].times));
                    qel.Add(new TimedValue<object, object>(fh[i].data[zw].层压, fh[i].data[zw].times));
                    key.Add(new TimedValue<object, object>(fh[i].data[zw].层压后检验, fh[i].data[zw].times));
                    zhk.Add(new TimedValue<object, object>(fh[i].data[zw].装框, fh[i].data[zw].times));
                    lit.Add(new TimedValue<object, object>(fh[i].data[zw].qel, fh[i].data[zw].times));
                    eal.Add(new TimedValue<object, object>(fh[i].data[zw].el, fh[i].data[zw].times));
                    sj.Add(new TimedValue<object, object>(fh[i].data[zw].iv, fh[i].data[zw].times));
                    bz.Add(new TimedValue<object, object>(fh[i].data[zw].bz, fh[i].data[zw].times));
                    zw++;
                }//End
                // Series are added in a fixed order that the response keeps. Each list's label is
                // set here and does not come from the list's variable name or from the row field
                // it was filled from.
                List<object> station = new List<object>();
                station.Add(new NamedSeries<string, List<dynamic>>("焊接", hj));
                station.Add(new NamedSeries<string, List<dynamic>>("叠层", dc));
                station.Add(new NamedSeries<string, List<dynamic>>("前EL测试", lit));
                station.Add(new NamedSeries<string, List<dynamic>>("层压", qel));
                station.Add(new NamedSeries<string, List<dynamic>>("层压后检验", key));
                station.Add(new NamedSeries<string, List<dynamic>>("装框", zhk));
                station.Add(new NamedSeries<string, List<dynamic>>("IV测试", sj));
                station.Add(new NamedSeries<string, List<dynamic>>("后EL测试", eal));
                station.Add(new NamedSeries<string, List<dynamic>>("包装", bz));
                // Adds one output entry per area group, in the same first-seen order as fh.
                items.Add(new WorkshopData<object, List<object>>(fh[i].workshop, station));
            }//End
            // If the query returns no rows, items stays empty and an empty JSON array is returned.
            return Json(items);
        }
    }
}
