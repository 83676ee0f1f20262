/*
 * Lists the components of the selected work orders that have no pallet yet and whose status is not
 * 'S'. For each one it gives the process of the station it last visited and the whole days since
 * that visit. The string overload unquotes the work-order list and passes it to the list overload.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 未包装组件：工单中还没有托盘、也未报废的组件，带最后一次过站的工序与距今的天数（dull）。
    /// </summary>
    public class UnPackComponentDal
    {
        /// <summary>
        /// Unquote accepts either "'a','b'" or "a,b". A blank list or "''" gives no values, so
        /// AndIn adds no work-order condition.
        /// </summary>
        public List<dynamic> UnPackComponent(string workshop, string workorder, string saleorder) => UnPackComponent(workshop, SqlParameters.Unquote(workorder), saleorder);

        public List<dynamic> UnPackComponent(string workshop, List<string> workorder, string saleorder)
        {
            var ps = new Dictionary<string, object>();
            var where = ps.And("w.area_code", "=", "area", workshop) + ps.AndIn("s.workorder", "wo", workorder) + ps.And("w.sale_order", "=", "so", saleorder);
            // lv keeps each serial's latest visit time, and joining back on serial and time
            // recovers that visit's station. Two visits at the same latest time give two rows.
            // dull is datediff in days, so a visit 3 days ago gives 3, and a component never
            // visited gives 0.
            var sql = @"select isnull(a.descriptions, '') as descriptions, s.workorder, isnull(w.sale_order, '') as sale_order, isnull(c.process_code, '') as process_code, s.serial_nbr,
  s.create_date, isnull(datediff(day, lv.wks_visit_date, getdate()), 0) as dull
from mes_main.dbo.assembly_status s
join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.df_areas a on a.area_code = w.area_code
left join (select serial_nbr, max(wks_visit_date) as wks_visit_date from mes_main.dbo.trace_workstation_visit group by serial_nbr) lv on lv.serial_nbr = s.serial_nbr
left join mes_main.dbo.trace_workstation_visit v on v.serial_nbr = lv.serial_nbr and v.wks_visit_date = lv.wks_visit_date
left join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
where isnull(s.pallet_nbr, '') = '' and isnull(s.serial_status, '') <> 'S'" + where + @"
order by s.workorder, s.serial_nbr";
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }
    }
}
