/*
 * Counts distinct modules visiting a workshop's process stations on one day, either per hour or
 * per shift. Both queries share Where for the area, process and day bounds, and Query for
 * execution.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 工序班次产量：某天（ytd）车间工序（station）站点过站的组件数。
    /// </summary>
    public class StationClassYieldDal
    {
        /// <summary>各小时的产量；time 为班次时只算该班次的过站。</summary>
        public List<object> StationClassYield(string workshop, string station, string ytd, string time)
        {
            var ps = new Dictionary<string, object>();
            // The shift filter is added only here, so StationTotalCapacity always spans every
            // shift of the day.
            var where = Where(ps, workshop, station, ytd) + ps.And("v.shift_type", "=", "shift", time);
            // Hours are datepart values from 0 to 23, and an hour with no visits is absent rather
            // than zero.
            return Query(@"select datepart(hour, v.wks_visit_date) as hour, count(distinct v.serial_nbr) as qty
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
where 1=1" + where + @"
group by datepart(hour, v.wks_visit_date)
order by hour", ps);
        }

        /// <summary>各班次的产量。</summary>
        public List<object> StationTotalCapacity(string workshop, string station, string ytd)
        {
            var ps = new Dictionary<string, object>();
            return Query(@"select v.shift_type, isnull(st.descriptions, '') as shift_name, count(distinct v.serial_nbr) as qty
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
left join mes_main.dbo.df_shift_type st on st.shift_type = v.shift_type
where 1=1" + Where(ps, workshop, station, ytd) + @"
group by v.shift_type, st.descriptions
order by v.shift_type", ps);
        }

        static string Where(Dictionary<string, object> ps, string workshop, string station, string ytd)
        {
            var where = ps.And("c.area_code", "=", "area", workshop) + ps.And("c.process_code", "=", "station", station);
            // An empty or unparsable ytd adds no date bound, so the query covers all visits.
            // Otherwise the window is half-open, from midnight of that day up to the next
            // midnight, and any time part of ytd is dropped.
            if (System.DateTime.TryParse(ytd, out var day))
            {
                where += " and v.wks_visit_date >= @day and v.wks_visit_date < @next";
                ps["@day"] = day.Date;
                ps["@next"] = day.Date.AddDays(1);
            }
            return where;
        }

        static List<object> Query(string sql, Dictionary<string, object> ps)
        {
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }
    }
}
