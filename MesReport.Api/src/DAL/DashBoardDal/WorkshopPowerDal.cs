/*
 * Feeds the workshop power dashboard through the mes_main Dao. It returns the active lines with
 * their workshop, and the IV test results in a time window with each module's power grade. Both
 * methods map rows straight onto the WorkshopPower models.
 */
using System.Linq;
using One;
using One.MesReport;

namespace Warehouse.DAL.DashBoardDal
{
    public class WorkshopPowerDal
    {
        public Warehouse.Models.Dashboard.WorkshopPower.LineModel[] QueryLine()
        {
            // Both the line and its area must have active_flag 1; ordering by area then line keeps
            // lines grouped under their workshop.
            string sql = @"
select
    line.line_id, line.descriptions as line_desc,
    area.area_code, area.descriptions as area_desc
from mes_main.dbo.df_lines line
left join mes_main.dbo.df_areas area on line.area_code = area.area_code
where line.active_flag = 1 and area.active_flag = 1
order by area.area_code, line.line_id
";
            using (var dao = Dao.MesMain())
            {
                return dao.Query<Warehouse.Models.Dashboard.WorkshopPower.LineModel>(sql);
            }
        }

        /// <summary>
        /// 时段内的 IV 测试：组件取其功率范围所在的最高档（工单的 NormalPowerGear，最小值含、最大值不含；都不在时为 0 档），车间与线别取测试机台的。
        /// </summary>
        public Warehouse.Models.Dashboard.WorkshopPower.IvModel[] QueryIv(System.DateTime begin, System.DateTime end)
        {
            // Each serial collapses to one row. For example, pmax 405.3 against gear 1 (400 to
            // 405) and gear 2 (405 to 410) gives grade 2. With no NormalGear rows for the work
            // order, no comparison holds and the grade is 0. The time window includes begin and
            // excludes end.
            string sql = @"
select b.serial_nbr, max(b.wks_id) as wks_id, max(b.wks_visit_date) as wks_visit_date, max(b.pmax) as pmax,
    max(case when b.pmax >= d.Min and b.pmax < d.Max then d.Gear else 0 end) as power_grade,
    max(e.area_code) as area_code, max(e.line_id) as line_id
from mes_level2_iface.dbo.iv b
left join mes_main.dbo.assembly_status a on a.serial_nbr = b.serial_nbr
left join mes_main.dbo.config_workstation e on b.wks_id = e.wks_id
left join mes_main.dbo.NormalGear d on a.workorder = d.WorkOrder and d.Type = 'NormalPowerGear'
where e.area_code is not null and b.wks_visit_date >= @begin and b.wks_visit_date < @end
group by b.serial_nbr
";
            using (var dao = Dao.MesMain())
            {
                return dao.UseSource(source => source.Query<Warehouse.Models.Dashboard.WorkshopPower.IvModel>(sql, new System.Collections.Generic.Dictionary<string, object> { { "@begin", begin }, { "@end", end } }));
            }
        }
    }
}
