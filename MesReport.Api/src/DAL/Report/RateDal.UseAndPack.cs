/*
 * Builds a one-week report of loading and unloading counts for one production area. For each day
 * from Monday to Sunday of the current week it runs one SQL query. The query counts distinct
 * serial numbers seen at workstations of the loading process code, and distinct serials seen at
 * P100 or P101 workstations that have a pallet number. Both counts go into two dynamic objects
 * keyed by the "MM-dd" day label, and a week total keyed "WK" plus the week number is added last.
 * The header list starts with that same week key, followed by the seven day labels.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using One;
using Warehouse.Models.ReportModel;
using One.MesReport;

namespace Warehouse.DAL.Report
{
    public partial class RateDal
    {
        /// <summary>
        /// 产线上下料表数据
        /// </summary>
        /// <param name="areacode">产线，如SMT</param>
        /// <param name="worktimestart">格式"08:30"</param>
        /// <returns></returns>
        public UseAndPackDataModel GetUseAndPackData(string  areacode, string worktimestart)
        {
            UseAndPackDataModel model = new UseAndPackDataModel();
            //计算周次
            var today = System.DateTime.Now;
            GregorianCalendar g = new GregorianCalendar();
            //C700制程工序代码每个工厂不一样
            var processcode = "M10";
            // The loading process code depends on the running profile name, so both profiles share
            // the same query.
            if (OneProgram.ProfileName == "calbedor")
            {
                processcode = "M15";
            }
            // With CalendarWeekRule.FirstDay, week 1 starts on January 1, and later weeks begin on
            // Mondays.
            int weekOfYear = g.GetWeekOfYear(today, System.Globalization.CalendarWeekRule.FirstDay, System.DayOfWeek.Monday);
            System.DateTime monday;//本周起点
            System.DateTime sunday;//本周末
            // ToString("d") gives the numeric enum value, where Sunday is 0. On a Wednesday (3),
            // monday becomes today plus 1 minus 3, which is two days back. On a Sunday, Monday is
            // six days back. The time of day is kept here, but the date-only formats below drop
            // it.
            if (System.Convert.ToInt32(today.DayOfWeek.ToString("d")) == 0)
            {
                sunday = today;
                monday = sunday.AddDays(-6);
            }
            else
            {
                monday = today.AddDays(1 - System.Convert.ToInt32(today.DayOfWeek.ToString("d")));
                sunday = monday.AddDays(6);
            }

            // Doubling apostrophes lets these values sit inside the quoted SQL literals built
            // below. A null input stays null.
            string safeArea = areacode?.Replace("'", "''");
            string safeWorkTime = worktimestart?.Replace("'", "''");

            List<string> columns = new List<string>();//表头
            columns.Add("WK"+weekOfYear.ToString());
            using (var dao = Dao.MesReport())
            {
                dynamic use = new ExpandoObject();//上料数据
                dynamic pack = new ExpandoObject();//下料数据
                int useqty = 0;
                int packqty = 0;
                for (int i = 0; i < 7; i++)
                {
                    var dt = monday.AddDays(i);//遍历本周一到周日
                    columns.Add(dt.ToString("MM-dd"));
                    string startTime = dt.ToString("yyyy-MM-dd");
                    // Each day's window runs from that date at worktimestart to the next date at
                    // the same time. With "08:30", the window runs from 08:30 to 08:30 the
                    // following day, so night-shift visits count under the day the shift began.
                    string endTime = monday.AddDays(i + 1).ToString("yyyy-MM-dd");
                    string sql = $@"select aa.area_code,aa.qty as useqty,bb.qty as packqty from( SELECT area_code,count(distinct g.[serial_nbr]) as qty from ( 
					select DISTINCT c.area_code,a.[serial_nbr] 
					FROM [mes_main].[dbo].[trace_workstation_visit] a
					--left join mes_main.dbo.wo_mfg b on a.schedule_nbr = b.workorder
					left join mes_main.dbo.config_workstation c
					on a.wks_id = c.wks_id
					where 1=1  and c.area_code is not null  and a.wks_visit_date >= '{startTime} {safeWorkTime}' and a.wks_visit_date <='{endTime} {safeWorkTime}'   and c.process_code = '{processcode}') g GROUP BY area_code) aa 
					left join (
					SELECT area_code,count(distinct g.[serial_nbr]) as qty from ( 
					select DISTINCT c.area_code,a.[serial_nbr] 
					FROM [mes_main].[dbo].[trace_workstation_visit] a
					--left join mes_main.dbo.wo_mfg b on a.schedule_nbr = b.workorder
					left join mes_main.dbo.config_workstation c
					on a.wks_id = c.wks_id
                    inner join mes_main.dbo.assembly_status d on d.serial_nbr=a.serial_nbr and d.pallet_nbr is not null and d.pallet_nbr <> ''
					where 1=1  and c.area_code is not null  and a.wks_visit_date >= '{startTime} {safeWorkTime}' and a.wks_visit_date <='{endTime} {safeWorkTime}'   and (c.process_code = 'P100'or c.process_code = 'P101')) g GROUP BY area_code) bb on bb.area_code = aa.area_code
					where aa.area_code = '{safeArea}'";
                    // The outer where clause keeps only the requested area, so only the first row
                    // is read.
                    var infolist = dao.DynamicListFromSql(sql, null);
                    // When the area has no loading visits that day, both day entries are set to 0.
                    if (infolist != null && infolist.Count > 0)
                    {
                        //上料
                        ((IDictionary<string, object>)use).Add(dt.ToString("MM-dd"), infolist[0].useqty);
                        useqty += infolist[0].useqty;
                        //下料
                        ((IDictionary<string, object>)pack).Add(dt.ToString("MM-dd"), infolist[0].packqty);
                        // The pack side is a left join, so packqty is null when no pallet-assigned
                        // serials exist. The null is stored as the day entry, but it adds 0 to the
                        // week total.
                        packqty += infolist[0].packqty ?? 0;

                    }
                    else
                    {
                        ((IDictionary<string, object>)use).Add(dt.ToString("MM-dd"), 0);
                        ((IDictionary<string, object>)pack).Add(dt.ToString("MM-dd"), 0);
                    }

                }
                ((IDictionary<string, object>)use).Add("WK" + weekOfYear.ToString(), useqty);
                ((IDictionary<string, object>)pack).Add("WK" + weekOfYear.ToString(), packqty);
                // The column order matches the key order in both objects: the week key first, then
                // Monday to Sunday.
                model.columns = columns;
                model.usedata = use;
                model.packdata = pack;
            }
            return model;
        }
    }
}
