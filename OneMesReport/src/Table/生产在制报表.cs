/*
 * Builds and runs SQL text for a work-in-progress report. `Count` tallies each serial's latest
 * visit per process, split by area and shift. It also attaches how many unpacked serials are due
 * at each process next. `Detailed` lists unpacked serials with their latest visit and their next
 * process. Each optional string filter becomes an "and …" fragment that is spliced after a fixed
 * where clause, so an empty argument simply drops that filter. Both queries run through the `Main`
 * accessor, which this instance holds from construction until `Dispose`.
 */
using System;
using Apewer;
using Apewer.Source;

namespace One.MesReport.Table
{
    /// <summary>
    /// Each instance owns one accessor, so callers should wrap it in a using block or call Dispose
    /// once both queries have run.
    /// </summary>
    public class 生产在制报表 : IDisposable
    {
        /// <summary>
        /// Releases the accessor taken at construction, so Count and Detailed should not be called
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            Main.Dispose();
        }

        /// <summary>
        /// The field initializer runs once per instance, so every report object gets its own
        /// accessor from OneDaos.MesMain() rather than sharing one.
        /// </summary>
        OneAccessor Main = OneDaos.MesMain();

        /// <summary>
        /// All filters are strings. worktime matches the visit's shift_type, while workclass
        /// matches the operator's shift_code in df_user, so the two shift filters can be combined
        /// or used alone.
        /// </summary>
        public object[] Count(string StartDateTime, string EndDateTime, string WorkShop,string workorder, string station, string saleorder, string worktime, string workclass)
        {
            string sql_StartDateTime = "";
            if(StartDateTime.NotEmpty())
            {
                // If Parse returns null for unreadable text, no lower bound is added and no error
                // is raised.
                Class<DateTime> cls_StartDateTime = Apewer.ClockUtility.Parse(StartDateTime);
                if (cls_StartDateTime != null)
                {
                    sql_StartDateTime = "and v.wks_visit_date >= '" + cls_StartDateTime.Value.Lucid() + "'";
                }
            }
            string sql_EndDateTime = "";
            if (EndDateTime.NotEmpty())
            {
                Class<DateTime> cls_EndDateTime = Apewer.ClockUtility.Parse(EndDateTime);
                if (cls_EndDateTime != null)
                {
                    // With both bounds given, the range is half-open: a visit stamped exactly at
                    // EndDateTime is excluded, one exactly at StartDateTime is included.
                    sql_EndDateTime = "and v.wks_visit_date < '" + cls_EndDateTime.Value.Lucid() + "'";
                }
            }

            string sql_WorkShop = "";
            if(WorkShop.NotEmpty())
            {
                // Escape is applied before the value is wrapped in quotes; the same pattern is
                // used for every text filter below.
                sql_WorkShop = "and w.area_code = '" + WorkShop.Escape() + "'";
            }
            string sql_station = "";
            string sql_nextStation = "";
            if (station.NotEmpty())
            {
                // The station filter is applied twice with different meanings. Suppose station =
                // "X": the visit count keeps visits at workstations of process X. The in-progress
                // count keeps serials whose next process is X instead.
                sql_station = "and w.process_code = '" + station.Escape() + "'";
                // isnull(pc1, pc2) prefers the workorder's process group and falls back to the
                // product's, so the next process comes from the product route only when the
                // workorder route has no step at process_idx + 1.
                sql_nextStation = "and isnull(x.pc1, x.pc2) = '" + station.Escape() + "'";
            }
            string sql_saleorder = "";
            if (saleorder.NotEmpty())
            {
                // In the visit-count subquery the alias wo is wo_mfg, but in the in-progress
                // subquery it is new_workorder_info. This one fragment therefore needs a
                // sale_order column in both tables.
                sql_saleorder = "and wo.sale_order = '" + saleorder.Escape() + "'";
            }
            string sql_workorder = "";
            if (workorder.NotEmpty())
            {
                sql_workorder = "and asm.workorder = '" + workorder.Escape() + "'";
            }
            string sql_worktime = "";
            if (worktime.NotEmpty())
            {
                sql_worktime = "and v.shift_type = '" + worktime.Escape() + "'";
            }
            string sql_workclass = "";
            if (workclass.NotEmpty())
            {
                sql_workclass = "and u.shift_code = '" + workclass.Escape() + "'";
            }

            // The same filter fragments go into both subqueries, except that the in-progress count
            // applies the station filter to the next process. Every alias the fragments use (v, w,
            // asm, wo, u) must exist in both. The first part keeps each serial's latest visit per
            // process (max aiid), then counts those visits by process, area and shift.
            var sql = @"
select
    x.process_code,
    p.descriptions as descriptions,
    a.descriptions as workshop,
    sh1.descriptions as shift_name,
    sh2.descriptions as classname,
    p.descriptions as descriptions,
    x.station_nbr,
    y.going_nbr
from (
    select
        w.process_code, w.area_code, v.shift_type, u.shift_code, count(*) as station_nbr
    from (
        select v.serial_nbr, w.process_code, max(v.aiid) as aiid
        from trace_workstation_visit v
        left join config_workstation w on v.wks_id = w.wks_id
        left join assembly_status asm on asm.serial_nbr = v.serial_nbr
        left join wo_mfg wo on wo.workorder = asm.workorder
        left join mes_auth.dbo.df_user u on u.username = v.operator
        where 1 = 1
        "+ sql_StartDateTime +@"
        " + sql_EndDateTime + @"
        " + sql_WorkShop + @"
        " + sql_station + @"
        " + sql_workorder + @"
        " + sql_saleorder + @"
        " + sql_worktime + @"
        " + sql_workclass + @"
        group by v.serial_nbr, w.process_code
    ) x 
    left join trace_workstation_visit v on v.aiid = x.aiid
    left join config_workstation w on v.wks_id = w.wks_id
    left join mes_auth.dbo.df_user u on u.username = v.operator
    group by w.process_code, w.area_code, v.shift_type, u.shift_code
) x
left join df_processes p on p.process_code = x.process_code
left join df_areas a on a.area_code = x.area_code
left join df_shift_type sh1 on sh1.shift_type = x.shift_type
left join df_shift_type sh2 on sh2.shift_type = x.shift_code
left join (
    select x.area_code, x.process_code, count(*) as going_nbr
    from (
        select
            x.area_code,
            isnull(x.pc1, x.pc2) as process_code,
            x.serial_nbr
        from (
            select distinct w.area_code, pre.process_code as pc1, pre2.process_code as pc2, v.serial_nbr
            from trace_workstation_visit v
            left join config_workstation w on v.wks_id = w.wks_id
            left join assembly_status asm on asm.serial_nbr = v.serial_nbr
            left join config_products prd on asm.product_code = prd.product_code
            left join new_workorder_info wo on wo.workorder = asm.workorder
            left join config_process pre on pre.process_group_id = wo.processgroupid and asm.process_idx + 1 = pre.process_idx
            left join config_process pre2 on pre2.process_group_id = prd.process_group_id and asm.process_idx + 1 = pre2.process_idx
            left join pack_pallets p on asm.pallet_nbr = p.pallet_nbr
            left join mes_auth.dbo.df_user u on u.username = v.operator
            where p.pallet_nbr is null
            " + sql_StartDateTime + @"
            " + sql_EndDateTime + @"
            " + sql_WorkShop + @"
            " + sql_workorder + @"
            " + sql_saleorder + @"
            " + sql_worktime + @"
            " + sql_workclass + @"
        ) x
        where (x.pc1 is not null or x.pc2 is not null)
        " + sql_nextStation + @"
    ) x
    group by x.area_code, x.process_code
) y on x.area_code = y.area_code and x.process_code = y.process_code
order by x.area_code, p.process_seq, sh1.descriptions
";
            // y is grouped only by area and process. Every shift row for the same area and process
            // therefore carries the same going_nbr. going_nbr is null where no unpacked serial is
            // due at that process.
            return Main.Dynamic(sql);
        }


        /// <summary>
        /// 获取详细
        /// </summary>
        public object[] Detailed(string begin, string end, string traceShift, string userShift, string areaCdoe, string nextProc, string order, string wo, string finalGrade)
        {

            var sql_begin = "";
            if (begin.NotEmpty())
            {
                // As in Count, an unparseable begin or end drops that bound silently instead of
                // failing.
                Class<DateTime> cls_begin = Apewer.ClockUtility.Parse(begin);
                if (cls_begin != null)
                {
                    sql_begin = "and v.wks_visit_date >= '" + cls_begin.Value.Lucid() + "'";
                }
            }
            var sql_end = "";
            if (end.NotEmpty())
            {
                Class<DateTime> cls_end = Apewer.ClockUtility.Parse(end);
                if (cls_end != null)
                {
                    sql_end = "and v.wks_visit_date < '" + cls_end.Value.Lucid() + "'";
                }
            }
            var sql_areaCdoe = "";
            if (areaCdoe.NotEmpty())
            {
                sql_areaCdoe = "and w.area_code = '" + areaCdoe.Escape() + "'";
            }
            var sql_nextProc = "";
            if (nextProc.NotEmpty())
            {
                // Unlike the other fragments, this one targets the computed next_process. It is
                // therefore appended to the outermost where clause, after the latest-visit
                // grouping has been done.
                sql_nextProc = "and x.next_process = '" + nextProc.Escape() + "'";
            }
            var sql_order = "";
            if (order.NotEmpty())
            {
                // Here wo is new_workorder_info, and this fragment filters sale_order on that
                // table.
                sql_order = "and wo.sale_order = '" + order.Escape() + "'";
            }
            var sql_wo = "";
            if (wo.NotEmpty())
            {
                sql_wo = "and asm.workorder = '" + wo.Escape() + "'";
            }

            var sql_traceShift = "";
            // traceShift filters the shift recorded on the visit, while userShift filters the
            // operator's own shift_code.
            if (traceShift.NotEmpty()) sql_traceShift = "and v.shift_type = '" + traceShift.Escape() + "'";
            var sql_userShift = "";
            if (userShift.NotEmpty()) sql_userShift = "and u.shift_code = '" + userShift.Escape() + "'";

            var sql_finalGrade = "";
            // "A" keeps grade A only. "非A" and "NotA" keep any other grade, and rows with a null
            // final_grade fail the <> test and are dropped. Any other text is matched exactly.
            if (finalGrade.NotEmpty()) switch (finalGrade)
                {
                    case "A":
                        sql_finalGrade = "and asm.final_grade = 'A'";
                        break;

                    case "非A":
                    case "NotA":
                        sql_finalGrade = "and asm.final_grade <> 'A'";
                        break;

                    default:
                        sql_finalGrade = "and asm.final_grade = '" + finalGrade.Escape() + "'";
                        break;
                }

            // The inner query takes each unpacked serial's latest visit time. The result joins
            // back to trace_workstation_visit on serial and that time. If two visits share the
            // maximum timestamp, the serial appears once per visit. The next process is the step
            // at process_idx + 1, taken from the workorder route first and the product route
            // second.
            var sql = @"
select
    x.*,
    a.descriptions as area_desc,
    w.wks_desc,
    pp.descriptions as pre_process_desc, 
    np.descriptions as next_process_desc,
    vs.descriptions as trace_shift,
    us.descriptions as user_shift
from (
    select
        x.serial_nbr, x.wks_visit_date, asm.workorder, asm.final_grade, asm.el_grade,
        isnull(pre.process_code, pre2.process_code) as next_process
    from (
            select
                distinct v.serial_nbr, max(wks_visit_date) as wks_visit_date
            from trace_workstation_visit v
            left join config_workstation w on v.wks_id = w.wks_id
            left join assembly_status asm on asm.serial_nbr = v.serial_nbr
            left join config_products prd on asm.product_code = prd.product_code
            left join new_workorder_info wo on wo.workorder = asm.workorder
            left join pack_pallets p on asm.pallet_nbr = p.pallet_nbr
            left join mes_auth.dbo.df_user u on u.username = v.operator
            where p.pallet_nbr is null
            " + sql_begin + @"
            " + sql_end + @"
            " + sql_traceShift + @"
            " + sql_userShift + @"
            " + sql_areaCdoe + @"
            " + sql_order + @"
            " + sql_wo + @"
            " + sql_finalGrade + @"
    group by v.serial_nbr
    ) x
    left join assembly_status asm on asm.serial_nbr = x.serial_nbr
    left join config_products prd on asm.product_code = prd.product_code
    left join new_workorder_info wo on wo.workorder = asm.workorder
    left join config_process pre on pre.process_group_id = wo.processgroupid and asm.process_idx + 1 = pre.process_idx
    left join config_process pre2 on pre2.process_group_id = prd.process_group_id and asm.process_idx + 1 = pre2.process_idx
)x
left join trace_workstation_visit v on x.serial_nbr = v.serial_nbr and x.wks_visit_date = v.wks_visit_date
left join config_workstation w on v.wks_id = w.wks_id
left join df_areas a on a.area_code = w.area_code
left join df_processes pp on pp.process_code = w.process_code
left join df_processes np on np.process_code = x.next_process
left join mes_auth.dbo.df_user u on u.username = v.operator
left join df_shift_type vs on vs.shift_type = v.shift_type
left join df_shift_type us on us.shift_type = u.shift_code
where 1 = 1
" + sql_nextProc + @"
order by x.wks_visit_date desc
";
            // Rows come back newest visit first, as the order by sets. Column names are those of
            // the select list, including x.* from the inner query.
            return Main.Dynamic(sql);
        }

    }
}
