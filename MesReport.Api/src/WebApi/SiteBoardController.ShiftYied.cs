using System.Collections.Generic;
using One;
using One.MesReport;
using One.MesReport.Model;

namespace Warehouse.WebApi
{
    public partial class SiteBoardController
    {
        /// <summary>
        /// 班次内各工艺流程的缓存数量：班次内有过站的组件，按其在班次内最后一次过站所在的工艺计数（车间为空时不限）。
        /// </summary>
        private ShiftDayProcess ShiftYied(Period period, string areaCode)
        {
            // A null areaCode becomes "", which the query's @area = '' test reads as all
            // workshops.
            var parameters = new Dictionary<string, object> { { "@begin", period.BeginDateTime }, { "@end", period.EndDateTime }, { "@area", areaCode ?? "" } };
            // The left join from df_processes lists every active process, with 0 when nothing
            // matched, since count skips null serials. The window is [begin, end). A serial with
            // two visits at the same latest time is counted once per such visit.
            var sql = @"
select p.descriptions, count(x.serial_nbr) as num
from df_processes p
left join (
    select v.serial_nbr, w.process_code
    from (
        select v.serial_nbr, max(v.wks_visit_date) as wks_visit_date
        from trace_workstation_visit v
        left join config_workstation w on w.wks_id = v.wks_id
        where v.wks_visit_date >= @begin and v.wks_visit_date < @end and (@area = '' or w.area_code = @area)
        group by v.serial_nbr
    ) last
    join trace_workstation_visit v on v.serial_nbr = last.serial_nbr and v.wks_visit_date = last.wks_visit_date
    join config_workstation w on w.wks_id = v.wks_id
) x on x.process_code = p.process_code
where p.active_flag = 1
group by p.process_code, p.descriptions, p.process_seq
order by p.process_seq, p.process_code
";
            var result = new ShiftDayProcess { shiftName = period.shiftName, list = new List<ProcessData>() };
            using (var database = OneSources.MesMain())
            using (var table = database.Query(sql, parameters))
            {
                // A failed query throws rather than returning a partial list.
                if (!table.Success) throw new SqlException(table);
                for (var r = 0; r < table.Rows; r++) result.list.Add(new ProcessData { processName = table.Text(r, 0), num = table.Int64(r, 1) });
            }
            return result;
        }
    }
}
