/*
 * Builds a per-workshop power distribution report from the rows returned by PowerDistributionDal
 * for a time range and workshop. Rows are first grouped by area_code into table entries in order
 * of first appearance, then each group's rows are regrouped by line_id while distinct power
 * grades, their rates and every row's qty are gathered into that group's lists. The result is
 * returned as JSON together with the "ip" setting.
 */
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using One;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public class PowerDistributionNewController : ApiController
    {
        /// <summary>
        /// One data-access instance is created per controller instance and used only by
        /// PowerDistribution.
        /// </summary>
        PowerDistributionDal DT = new PowerDistributionDal();

        //车间  功率分布
        [Route("api/PowerDistributionNew/PowerDistributionNew"), HttpPost]
        public IHttpActionResult PowerDistribution(dynamic para)
        {
            // The body is read dynamically, so a missing property yields null here rather than an
            // error.
            string beginTime = para.beginTime;
            string endTime = para.endTime;
            string workshop = para.workshop;

            //step 1
            List<dynamic> dt = DT.PowerDistributionNew(beginTime, endTime, workshop);//功率分布
            List<dynamic> area_codeList = new List<dynamic>();
            List<dynamic> table = new List<dynamic>();
            string workshop1 = string.Empty;
            List<dynamic> res;

            // First pass: rows with area_codes 1, 2, 1 give two table entries in that order, the
            // "1" entry holding rows 0 and 2.
            for (int i = 0; i < dt.Count; i++)
            {
                if (area_codeList.IndexOf(dt[i].area_code) == -1)
                {
                    List<dynamic> data = new List<dynamic>();
                    string s = dt[i].area_code;
                    data.Add(dt[i]);
                    string powerGradeTitle = string.Empty;
                    // Area codes other than "1" to "5" keep an empty title but still get their own
                    // entry.
                    switch (s)
                    {
                        case "1": powerGradeTitle = "一车间功率分布";
                            break;
                        case "2": powerGradeTitle = "二车间功率分布";
                            break;
                        case "3": powerGradeTitle = "三车间功率分布";
                            break;
                        case "4": powerGradeTitle = "四车间功率分布";
                            break;
                        case "5": powerGradeTitle = "五车间功率分布";
                            break;
                    }

                    // The qty, powergrade and rate lists start empty and are filled in the second
                    // pass through dynamic access.
                    table.Add(new
                    {
                        qty = new List<dynamic>(),
                        powergrade = new List<dynamic>(),
                        rate = new List<dynamic>(),
                        title = powerGradeTitle,
                        workshop = s,
                        data
                    });
                    area_codeList.Add(s);//table添加分区编码
                }
                else
                {
                    for (int a = 0; a < table.Count; a++)
                    {
                        // Each entry's first data row carries its area code, so it serves as the
                        // lookup key for later rows.
                        if (table[a].data[0].area_code == dt[i].area_code)
                        {
                            table[a].data.Add(dt[i]);
                            break;
                        }
                    }
                }
            }
            res = new List<dynamic>();
            for (int i = 0; i < table.Count; i++)
            {
                List<dynamic> lineList = new List<dynamic>();
                List<dynamic> lineIds = new List<dynamic>();
                List<dynamic> powerGrades = new List<dynamic>();
                int j = 0;
                // Second pass over one workshop's rows, in DAL order; line groups also keep the
                // order in which lines first appear.
                while (j < table[i].data.Count)
                {
                    if (lineIds.IndexOf(table[i].data[j].line_id) == -1)
                    {
                        List<dynamic> lineData = new List<dynamic>();
                        lineData.Add(table[i].data[j]);
                        lineList.Add(new
                        {
                            line = table[i].data[j].line_id,
                            data = lineData
                        });
                        lineIds.Add(table[i].data[j].line_id);
                    }
                    else
                    {
                        for (int l = 0; l < lineList.Count; l++)
                        {
                            if (lineList[l].line == table[i].data[j].line_id)
                            {
                                lineList[l].data.Add(table[i].data[j]);
                                break;
                            }
                        }
                    }
                    // Only the first row seen for a power grade adds that grade and its rate, so
                    // later rows with the same grade contribute nothing to rate.
                    if (powerGrades.IndexOf(table[i].data[j].power_grade) == -1)
                    {
                        table[i].powergrade.Add(table[i].data[j].power_grade);
                        table[i].rate.Add(table[i].data[j].rate);
                        powerGrades.Add(table[i].data[j].power_grade);
                    }
                    // qty gets one entry per row, so with rows of grades A, A, B the qty list has
                    // three values while powergrade and rate have two.
                    table[i].qty.Add(table[i].data[j].qty);
                    j++;
                }
                res.Add(new
                {
                    qty = table[i].qty,
                    workshop = table[i].workshop,
                    powergrade = table[i].powergrade,
                    title = table[i].title,
                    line = lineList,
                    rate = table[i].rate
                });
            }
            // The response's ip value comes from the application settings, not from the request.
            workshop1 = One.OneProgram.Settings("ip");
            return Json(new
            {
                data = res,
                ip = workshop1
            });
        }
    }
}
