/*
 * Builds SQL Server query text (dbo names, isnull) for the work-in-progress and input/output
 * detail views. The public Produinc methods take controller parameters and pass them to one visit
 * query or to the six-argument ProduincSql. When station is blank, field is used as the process
 * code. ProduincGetFrontStation finds the process before a given one, and ProduincSqlnewZY uses
 * that result as front to list components stuck between the two processes.
 */
namespace SelvaNor.DAL
{
    public partial class ReportDal
    {
        /// <summary>在制明细：当前工序为 field 的在制组件（未报废），按车间与工单筛选。</summary>
        public string PopoutDataSql(string workshop, string workorder, string field)
        {
            // isnull turns a null serial_status into an empty string, so only rows with status S
            // are excluded. A process with no description row shows its process code instead.
            return @"select b.sale_order, b.workorder, a.serial_nbr, isnull(p.descriptions, a.process_code) as descriptions, a.final_grade
from mes_main.dbo.assembly_status a
left join mes_main.dbo.wo_mfg b on a.workorder = b.workorder
left join mes_main.dbo.df_processes p on p.process_code = a.process_code
where isnull(a.serial_status, '') <> 'S'" + And("a.process_code", "=", field) + And("a.workorder", "=", workorder) + And("b.area_code", "=", workshop) + @"
order by a.serial_nbr";
        }

        /// <summary>投入产出明细：时段内过该工序（station，为空时取 field）站点的组件。</summary>
        public string ProduincSql(string workshop, string workorder, string saleorder, string station, string bt, string et, string field)
        {
            // A blank or whitespace station falls back to field, and the result goes to the
            // six-argument overload.
            return ProduincSql(workshop, workorder, saleorder, bt, et, string.IsNullOrWhiteSpace(station) ? field : station);
        }

        /// <summary>投入产出明细：同上，按班次（worktime）与班组（workclass，操作员的班组）筛选。</summary>
        public string ProduincSqlnew(string workshop, string workorder, string saleorder, string station, string bt, string et, string field, string worktime, string workclass)
        {
            // Passing null for wksid gives the same visit query without a workstation condition.
            return ProduincVisits(workshop, workorder, saleorder, station, null, bt, et, field, worktime, workclass);
        }

        /// <summary>投入产出明细（按工位）：时段内过该工位（wksid）的组件。</summary>
        public string ProduincSql2(string workshop, string workorder, string saleorder, string station, string wksid, string bt, string et, string field)
        {
            return ProduincVisits(workshop, workorder, saleorder, station, wksid, bt, et, field, null, null);
        }

        /// <summary>投入产出明细（按工位）：同上，按班次与班组筛选。</summary>
        public string ProduincSql2new(string workshop, string workorder, string saleorder, string station, string wksid, string bt, string et, string field, string worktime, string workclass)
        {
            return ProduincVisits(workshop, workorder, saleorder, station, wksid, bt, et, field, worktime, workclass);
        }

        static string ProduincVisits(string workshop, string workorder, string saleorder, string station, string wksid, string bt, string et, string field, string worktime, string workclass)
        {
            // There is one row per visit, so a component that passed the same process twice is
            // listed twice. The operator's nickname replaces the raw operator when the user is
            // found.
            return @"select v.serial_nbr, s.workorder, w.sale_order, c.process_code, v.wks_id, c.wks_desc, v.wks_visit_date, v.shift_type, isnull(u.shift_code, '') as workclass, isnull(u.nickname, v.operator) as operator, s.final_grade
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
left join mes_main.dbo.assembly_status s on s.serial_nbr = v.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_auth.dbo.df_user u on u.username = v.operator
where 1=1" + And("c.area_code", "=", workshop) + AndIn("s.workorder", workorder) + And("w.sale_order", "=", saleorder)
                + And("c.process_code", "=", string.IsNullOrWhiteSpace(station) ? field : station) + And("v.wks_id", "=", wksid) + And("v.wks_visit_date", ">=", bt)
                + And("v.wks_visit_date", "<=", et) + And("v.shift_type", "=", worktime) + And("u.shift_code", "=", workclass) + @"
order by v.wks_visit_date";
        }

        /// <summary>工单过该工序（station）站点的组件。</summary>
        public string ProduincSqlnewZR(string workorder, string station)
        {
            // Inner joins drop visits with no workstation or status row. distinct keeps one row
            // per component even when it made several visits.
            return @"select distinct v.serial_nbr, s.workorder, w.sale_order, c.process_code, s.final_grade
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
join mes_main.dbo.assembly_status s on s.serial_nbr = v.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
where 1=1" + And("s.workorder", "=", workorder) + And("c.process_code", "=", station) + @"
order by v.serial_nbr";
        }

        /// <summary>该工序的前一道工序（启用工序按顺序排列）：列 front，没有时为空。</summary>
        public string ProduincGetFrontStation(string workorder, string station)
        {
            // Picks the active process with the highest process_seq below the station's sequence.
            // Example: with sequences 10, 20 and 30 and station at 30, front is the process at 20.
            // An empty string comes back when there is none.
            return @"select isnull((select p.process_code from mes_main.dbo.df_processes p where p.active_flag = 1 and p.process_seq < (select max(q.process_seq) from mes_main.dbo.df_processes q where q.process_code = " + Q(station) + @")
  order by p.process_seq desc limit 1), '') as front";
        }

        /// <summary>工单中已过前一道工序（front）站点、还没过该工序（station）站点的组件（未报废）。</summary>
        public string ProduincSqlnewZY(string workorder, string front, string station)
        {
            // Returns components, not yet scrapped, that have a visit at front and none at
            // station.
            return @"select s.serial_nbr, s.workorder, w.sale_order, s.process_code, s.final_grade
from mes_main.dbo.assembly_status s
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
where isnull(s.serial_status, '') <> 'S'" + And("s.workorder", "=", workorder) + @"
  and exists (select 1 from mes_main.dbo.trace_workstation_visit v join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id where v.serial_nbr = s.serial_nbr and c.process_code = " + Q(front) + @")
  and not exists (select 1 from mes_main.dbo.trace_workstation_visit v join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id where v.serial_nbr = s.serial_nbr and c.process_code = " + Q(station) + @")
order by s.serial_nbr";
        }
    }
}
