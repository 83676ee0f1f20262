/*
 * Counts, for one area code, the distinct serial numbers used and packed on each day of the
 * current Monday-to-Sunday week, plus a week total. The week bounds are worked out from the clock.
 * One SQL query per day then runs through a single Dao. Each day's two counts are stored under an
 * "MM-dd" key in two ExpandoObjects, which also get a "WK<n>" total. A column list in the same
 * order (week label first, then the seven dates) is returned with them.
 */
using One.MesReport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Warehouse.Models;
using Warehouse.Models.ReportModel;

namespace Warehouse.DAL.Report
{
    public partial class RateDal
    {
        

        /// <summary>
        /// 修2 获取最近一周线体的使用和包装数量
        /// </summary>
        /// <param name="areacode"></param>
        /// <returns>
        /// {"columns":["WK40","09-30","10-01","10-02","10-03","10-04","10-05","10-06"],
        /// "usedata":{"areacode":"R201","09-30":28959,"10-01":69359,"10-02":453114,"10-03":45735,"10-04":383,"10-05":5568,"10-06":988,"WK40":604106},
        /// "packdata":{"areacode":"R201","09-30":1351,"10-01":155,"10-02":13965,"10-03":22294,"10-04":0,"10-05":0,"10-06":0,"WK40":37765}}
        /// </returns>
        public UseAndPackDataModel GetUseAndPackData2(string areacode, string worktimestart)
        {
            UseAndPackDataModel model = new UseAndPackDataModel();
            DateTime datetime = DateTime.Now;
            System.Globalization.GregorianCalendar gc = new System.Globalization.GregorianCalendar();
            // With CalendarWeekRule.FirstDay, week 1 is the week containing 1 January even if it
            // is partial, and weeks start on Monday.
            int weekNumOfYear = gc.GetWeekOfYear(datetime,System.Globalization.CalendarWeekRule.FirstDay,DayOfWeek.Monday);
            DateTime firstDayOfWeek = new DateTime();
            DateTime lastDayOfWeek = new DateTime();
            // The "d" format gives the numeric DayOfWeek value, where Sunday is 0. Sunday is
            // therefore treated as the last day of the week, and Monday is six days earlier.
            if (Convert.ToInt32(datetime.DayOfWeek.ToString("d")) == 0)//如果当天是周日
            {
                lastDayOfWeek = datetime;
                firstDayOfWeek = lastDayOfWeek.AddDays(-6);
            }
            else
            { firstDayOfWeek = datetime.AddDays(1 - Convert.ToInt32(datetime.DayOfWeek.ToString("d"))); lastDayOfWeek = firstDayOfWeek.AddDays(6); }
            // The week label is added first, so it leads the date columns added in the loop.
            var colunms = new List<string>();
            colunms.Add("WK" + weekNumOfYear);
            // Single quotes are doubled because both values are spliced into SQL string literals.
            string safeAreacode = (areacode ?? "").Replace("'", "''");
            string safeWorktimestart = (worktimestart ?? "").Replace("'", "''");
            using (Dao dao = Dao.MesReport())
            {
                dynamic usedata = new System.Dynamic.ExpandoObject();
                dynamic packdata = new System.Dynamic.ExpandoObject();
                int alluseqty = 0;
                int allpackqty = 0;
                for (int i = 0; i < 7; i++)
                {
                    // With worktimestart "08:00", the 10-01 column covers 10-01 08:00 through
                    // 10-02 08:00, inclusive at both ends.
                    var datatime = firstDayOfWeek.AddDays(i); 
                    colunms.Add(datatime.ToString("MM-dd"));
                    string startday = datatime.ToString("yyyy-MM-dd");
                    string endday= firstDayOfWeek.AddDays(i+1).ToString("yyyy-MM-dd");   
                    // Subquery aa counts distinct serials that visited M10 workstations. Subquery
                    // bb counts those that visited N60 workstations and have an assembly_status
                    // row. The left join plus isnull gives a pack count of 0 when an area has use
                    // but no pack. An area with no M10 rows returns no row at all.
                    string sql = @"select aa.area_code,aa.qty as useqty,isnull(bb.qty,0) as packqty from( SELECT area_code,count(distinct g.[serial_nbr]) as qty from ( 
					select DISTINCT c.area_code,a.[serial_nbr] 
					FROM [mes_main].[dbo].[trace_workstation_visit] a
					--left join mes_main.dbo.wo_mfg b on a.schedule_nbr = b.workorder
					left join mes_main.dbo.config_workstation c
					on a.wks_id = c.wks_id
					where 1=1  and c.area_code is not null  and a.wks_visit_date >= '" + startday+" "+ safeWorktimestart + @"' and a.wks_visit_date <='"+ endday + " " + safeWorktimestart + @"'   and c.process_code = 'M10') g GROUP BY area_code) aa 
					left join (
					SELECT area_code,count(distinct g.[serial_nbr]) as qty from ( 
					select DISTINCT c.area_code,a.[serial_nbr] 
					FROM [mes_main].[dbo].[trace_workstation_visit] a
					--left join mes_main.dbo.wo_mfg b on a.schedule_nbr = b.workorder
					left join mes_main.dbo.config_workstation c
					on a.wks_id = c.wks_id
                    inner join mes_main.dbo.assembly_status d on d.serial_nbr=a.serial_nbr-- and d.pallet_nbr is not null and d.pallet_nbr <> ''
					where 1=1  and c.area_code is not null  and a.wks_visit_date >= '" + startday + " " + safeWorktimestart + @"' and a.wks_visit_date <='" + endday + " " + safeWorktimestart + @"'   and (c.process_code = 'N60'or c.process_code = 'N60')) g GROUP BY area_code) bb on bb.area_code = aa.area_code
					where aa.area_code = '" + safeAreacode + "'";
                    var listM = dao.DynamicListFromSql(sql,null);
                    // An empty result records 0 for both counts and leaves the week totals
                    // unchanged. Only the first row is read; grouping by area_code and filtering
                    // on one area leaves at most one row.
                    if(listM!=null && listM.Count>0)
                    {
                        (usedata as IDictionary<string, object>).Add(datatime.ToString("MM-dd"), listM[0].useqty);
                        alluseqty += listM[0].useqty;
                        (packdata as IDictionary<string, object>).Add(datatime.ToString("MM-dd"), listM[0].packqty);
                        allpackqty += listM[0].packqty;
                    }
                    else
                    {
                        (usedata as IDictionary<string,object>).Add(datatime.ToString("MM-dd"), 0);
                        (packdata as IDictionary<string, object>).Add(datatime.ToString("MM-dd"), 0);
                    }
                }
                (usedata as IDictionary<string, object>).Add("WK"+weekNumOfYear,alluseqty);
                (packdata as IDictionary<string, object>).Add("WK" + weekNumOfYear, allpackqty);
                
                // The column order matches the keys added to usedata and packdata, so callers can
                // index both objects by column.
                model.columns = colunms;
                model.usedata = usedata;
                model.packdata = packdata;
            }
            return model;
        }
    }
}
