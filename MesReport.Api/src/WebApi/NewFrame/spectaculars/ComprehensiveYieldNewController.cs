/*
 * Serves a POST endpoint that takes the rows returned by DT.ComprehensiveYieldNew for the posted
 * workshop and groups them by area code in order of first appearance. Within each area it splits
 * the rows by process code into three hourly series and returns them as JSON: a list of areas,
 * each holding three named series of RR and hour points.
 */
using Apewer.AspNetBridge;
using One;
using System.Collections.Generic;
using System;
using Warehouse.DAL.Report;
using static Warehouse.DAL.Report.ComprehensiveYieldDal;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public partial class ComprehensiveYieldNewController : ApiController
    {
        #region 综合良率简易趋势
        [HttpPost]
        [Route("api/ComprehensiveYieldNew/ComprehensiveYieldNew")]
        public IHttpActionResult ComprehensiveYield(dynamic para)
        {
            string workshop = para.workshop;
            List<ComprehensiveYieldNewModel> data = new List<ComprehensiveYieldNewModel>();
            // Every case, including default, makes the same call, so the profile name doesn't
            // change the result.
            switch (One.OneProgram.ProfileName)
            {
                case "valbenex":
                case "sytatia":
                case "dalnorix":
                    data = DT.ComprehensiveYieldNew(workshop);
                    break;
                default:
                    data = DT.ComprehensiveYieldNew(workshop);
                    break;
            }
            // areas only tracks codes already seen, for the IndexOf test; area_codes holds one
            // group per code with its rows, e.g. codes A, B, A give group A with two rows, then B
            // with one.
            List<dynamic> areas = new List<dynamic>();
            List<dynamic> area_codes = new List<dynamic>();
            for (int i = 0; i < data.Count; i++)
            {
                if (areas.IndexOf(data[i].area_code) == -1)
                {
                    List<dynamic> temp = new List<dynamic>();
                    string area = data[i].area_code;
                    temp.Add(data[i]);
                    area_codes.Add(new { area_code = area, data = temp });
                    areas.Add(area);
                }
                else
                {
                    // A linear search finds the existing group; the new row is appended to that
                    // group's list through dynamic.
                    for (int j = 0; j < area_codes.Count; j++)
                    {
                        if (area_codes[j].area_code == data[i].area_code)
                        {
                            area_codes[j].data.Add(data[i]);
                            break;
                        }
                    }
                }
            }

            List<dynamic> lists = new List<dynamic>();
            for (int index = 0; index < area_codes.Count; index++)
            {
                List<dynamic> rRate = new List<dynamic>();
                List<dynamic> rAddRate = new List<dynamic>();
                List<dynamic> straightRate = new List<dynamic>();
                for (int i = 0; i < area_codes[index].data.Count; i++)
                {
                    // Each code is tested on its own; rows with any other process code are
                    // dropped, and a code with no rows leaves its series empty.
                    if (area_codes[index].data[i].process_code == "M10")
                    {
                        // Each point pairs the row's propor as RR with its hour, kept in the order
                        // the rows arrived.
                        rRate.Add(new { RR = area_codes[index].data[i].propor, hour = area_codes[index].data[i].hour });
                    }
                    if (area_codes[index].data[i].process_code == "M15")
                    {
                        rAddRate.Add(new { RR = area_codes[index].data[i].propor, hour = area_codes[index].data[i].hour });
                    }
                    if (area_codes[index].data[i].process_code == "N50")
                    {
                        straightRate.Add(new { RR = area_codes[index].data[i].propor, hour = area_codes[index].data[i].hour });
                    }
                }

                List<dynamic> list = new List<dynamic>();
                // Series order is fixed: N50 first, then M10, then M15, whatever order the rows
                // came in.
                list.Add(new { name = "直 通 率", data = straightRate });
                list.Add(new { name = "串 返 率", data = rRate });
                list.Add(new { name = "叠 返 率", data = rAddRate });
                lists.Add(new { area_code = area_codes[index].area_code, data = list });
            }

            // With no rows the response is an empty JSON array.
            return Json(lists);
        }
        #endregion
    }
}
