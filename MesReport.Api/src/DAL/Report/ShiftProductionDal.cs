/*
 * Reports module throughput per shift from workstation visits. The public overload turns the
 * quoted work-order string into a list and delegates to the private overload. That overload builds
 * one shared FROM and filter block, then picks either a detail select or a grouped summary
 * according to type. ShiftProductionZX reuses it without a team filter.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 班组产能：时段内在工序（station）站点过站的组件，按班次、班组（操作员的班组）与组件规格汇总（qty）；type 为 1 时返回每次过站的明细。
    /// 两种行都带齐全部列，汇总行中只属于明细的列为空。
    /// </summary>
    public class ShiftProductionDal
    {
        public List<object> ShiftProduction(string workshop, string worktime, string bt, string et, string station, string workorder, string type, string mod, string workclass)
        {
            // SqlParameters.Unquote turns the controller's quoted list into separate work orders,
            // and passing the resulting List<string> binds to the private overload.
            return ShiftProduction(workshop, worktime, bt, et, station, SqlParameters.Unquote(workorder), type, mod, workclass);
        }

        List<object> ShiftProduction(string workshop, string worktime, string bt, string et, string station, List<string> workorder, string type, string mod, string workclass)
        {
            var ps = new Dictionary<string, object>();
            // Filter fragments and their values build up in ps together, so ps must accompany the
            // SQL.
            var where = ps.And("c.area_code", "=", "area", workshop) + ps.And("v.shift_type", "=", "shift", worktime) + ps.And("v.wks_visit_date", ">=", "bt", bt)
                + ps.And("v.wks_visit_date", "<=", "et", et) + ps.And("c.process_code", "=", "station", station) + ps.AndIn("s.workorder", "wo", workorder)
                + ps.And("p.mod_spec_value", "=", "mod", mod) + ps.And("u.shift_code", "=", "class", workclass);
            // Cell lots are joined only for part_type CELL, and their attribute only for cell_uop,
            // which gives the attr_value column. The user join supplies the team (shift_code) that
            // workclass filters on.
            var from = @"
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
left join mes_main.dbo.df_areas a on a.area_code = c.area_code
left join mes_main.dbo.df_processes dp on dp.process_code = c.process_code
left join mes_main.dbo.df_shift_type st on st.shift_type = v.shift_type
left join mes_main.dbo.assembly_status s on s.serial_nbr = v.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.config_products p on p.product_code = w.product_code
left join mes_auth.dbo.df_user u on u.username = v.operator
left join mes_main.dbo.trace_componnet_lot l on l.serial_nbr = v.serial_nbr and l.part_type = 'CELL'
left join mes_main.dbo.config_mat_cell_attr ca on ca.part_nbr = l.part_nbr and ca.lot_nbr = l.lot_nbr and ca.attr_code = 'cell_uop'
where 1=1" + where;
            // Type 1 returns one row per visit with qty 1. Any other value, null included, groups
            // by shift, team and module spec and counts distinct serials, so extra join rows do
            // not inflate qty. Area is not grouped, so it is taken as max(descriptions).
            var sql = type == "1"
                ? @"select isnull(a.descriptions, '') as descriptions, isnull(st.descriptions, '') as shift_name, isnull(u.shift_code, '') as classname, isnull(p.mod_spec_value, '') as mod_spec_value, 1 as qty,
  v.serial_nbr, isnull(dp.descriptions, '') as process_desc, isnull(c.wks_desc, '') as wks_desc, isnull(ca.attr_value, '') as attr_value, isnull(w.crys_type, '') as crys_type,
  v.wks_visit_date, isnull(u.nickname, '') as nickname, isnull(s.workorder, '') as workorder, isnull(w.product_code, '') as product_code" + from + " order by v.wks_visit_date"
                : @"select isnull(max(a.descriptions), '') as descriptions, isnull(st.descriptions, '') as shift_name, isnull(u.shift_code, '') as classname, isnull(p.mod_spec_value, '') as mod_spec_value,
  count(distinct v.serial_nbr) as qty, '' as serial_nbr, '' as process_desc, '' as wks_desc, '' as attr_value, '' as crys_type, '' as wks_visit_date, '' as nickname, '' as workorder, '' as product_code" + from + @"
group by st.descriptions, u.shift_code, p.mod_spec_value
order by shift_name, classname, mod_spec_value";
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }

        /// <summary>电池片车间的班次产能：同上，不分班组。</summary>
        public List<object> ShiftProductionZX(string workshop, string worktime, string bt, string et, string station, List<string> workorder, string type, string mod)
        {
            // A null workclass leaves the team unfiltered.
            return ShiftProduction(workshop, worktime, bt, et, station, workorder, type, mod, null);
        }
    }
}
