/*
 * Builds the SQL shared by the rate and defect-detail reports. Modules picks each serial's
 * earliest visit to a workstation of one process, optionally within an area and time bounds. Rates
 * wraps it once per period to count total and good modules, and Defects joins it to the status and
 * defect tables for a per-defect listing. Callers pass the good or bad test as SQL text over the
 * aliases these queries define.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// A级、S级、SA级良率报表与 FQC一次检（及其不良明细报表）共用的查询。
    /// 统计对象为首次过某工序站点（config_workstation.process_code）落在时段内的组件；条件的 AreaCode 为站点车间。
    /// </summary>
    internal static class QualityQuery
    {
        /// <summary>季度 1 至 4，其他值取当前季度。</summary>
        public static int Season(string season)
        {
            var value = season.Int32();
            // Outside 1 to 4 the current quarter is used: (Month + 2) / 3 with integer division,
            // e.g. August gives 10 / 3 = 3.
            return value >= 1 && value <= 4 ? value : (DateTime.Now.Month + 2) / 3;
        }

        /// <summary>首次过 @process 站点在 @begin 至 @end 之间的组件，与首次过站时间。</summary>
        static string Modules(string area, bool begin, bool end)
        {
            // Filtering min(wks_visit_date) in having, after grouping, puts each module only in
            // the period of its first visit; having 1 = 1 lets each optional bound be appended
            // with and. With no area, every area of the process counts.
            return @"select v.serial_nbr, min(v.wks_visit_date) as wks_visit_date
    from mes_main.dbo.trace_workstation_visit v
    join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
    where c.process_code = @process" + (area.IsEmpty() ? "" : " and c.area_code = @area") + @"
    group by v.serial_nbr
    having 1 = 1" + (begin ? " and min(v.wks_visit_date) >= @begin" : "") + (end ? " and min(v.wks_visit_date) <= @end" : "");
        }

        /// <summary>每个时段（start[i] 至 end[i]）一行：组件数、合格数（good 成立）与良率（%）。</summary>
        public static List<RateRow> Rates(IDbClient mesMain, string factoryAlias, List<DateTime> start, List<DateTime> end, string area, string process, string good)
        {
            // count(case ...) counts only rows where good holds, since a case with no else yields
            // null and count skips nulls; a module with no assembly_status row gets nulls in s.
            var sql = "select count(*) as total, count(case when " + good + " then 1 end) as good from (" + Modules(area, true, true) + @") m
left join mes_main.dbo.assembly_status s on s.serial_nbr = m.serial_nbr";
            var rows = new List<RateRow>();
            for (var i = 0; i < start.Count; i++)
            {
                // One query per period; end must have at least as many entries as start.
                using (var query = mesMain.Query(sql, new { process, area, begin = start[i], end = end[i] }))
                {
                    // A failed query throws, so no rows are returned for any period.
                    if (!query.Success) throw new SqlException(query);
                    var total = query.Int64(0, "total");
                    var qualified = query.Int64(0, "good");
                    // 月、周（7 天）、日（最近七天）三种时段。
                    var days = (end[i] - start[i]).TotalDays;
                    // The span picks the period type: about 30 days gives 月, 7 gives 周, 1 gives 日.
                    // With 97 good of 120, rate is 80.83; a zero total gives 0 rather than a
                    // division by zero.
                    rows.Add(new RateRow
                    {
                        factory_alias = factoryAlias,
                        period = days > 8 ? "月" : days > 2 ? "周" : "日",
                        begin_time = start[i].Sql(),
                        end_time = end[i].Sql(),
                        total = total,
                        good = qualified,
                        rate = total == 0 ? 0 : Math.Round(qualified * 100.0 / total, 2)
                    });
                }
            }
            return rows;
        }

        /// <summary>时段（range 为开始、结束时间）内 bad 成立的组件及其不良记录，一条不良一行；没有不良记录的组件一行。</summary>
        public static DefectRow[] Defects(IDbClient mesMain, string factoryAlias, string[] range, string area, string process, string bad)
        {
            // A null or short range leaves a bound null; e.g. a one-element range sets only begin.
            var begin = range != null && range.Length > 0 ? range[0] : null;
            var end = range != null && range.Length > 1 ? range[1] : null;
            // Left joins keep a module with no status or defect row as one row of nulls, which bad
            // then keeps or drops; NotEmpty decides whether Modules adds each bound.
            var sql = @"select m.serial_nbr, s.workorder, s.final_grade, convert(varchar(100), m.wks_visit_date, 120) as visit_time,
    dc.wks_desc, dg.defect_group_desc, dt.defect_type_desc, d.defect_position, convert(varchar(100), d.create_date, 120) as defect_time
from (" + Modules(area, begin.NotEmpty(), end.NotEmpty()) + @") m
left join mes_main.dbo.assembly_status s on s.serial_nbr = m.serial_nbr
left join mes_main.dbo.defects d on d.serial_nbr = m.serial_nbr
left join mes_main.dbo.config_workstation dc on dc.wks_id = d.wks_id
left join mes_main.dbo.config_defect_type dt on dt.defect_type_id = d.defect_type_id
left join mes_main.dbo.config_defect_group dg on dg.defect_group_id = dt.defect_group_id
where " + bad + @"
order by m.wks_visit_date, m.serial_nbr, d.create_date";
            using (var query = mesMain.Query(sql, new { process, area, begin, end }))
            {
                if (!query.Success) throw new SqlException(query);
                var rows = query.Fill<DefectRow>();
                // The query does not select factory_alias, so each row gets it here.
                foreach (var row in rows) row.factory_alias = factoryAlias;
                return rows;
            }
        }

        /// <summary>
        /// One row per period from Rates; begin_time and end_time are the bounds turned to text by
        /// Sql.
        /// </summary>
        public class RateRow
        {
            [Caption("生产基地")] public string factory_alias { get; set; }
            [Caption("时段")] public string period { get; set; }
            [Caption("开始时间")] public string begin_time { get; set; }
            [Caption("结束时间")] public string end_time { get; set; }
            [Caption("组件数")] public long total { get; set; }
            [Caption("合格数")] public long good { get; set; }
            [Caption("良率(%)")] public double rate { get; set; }
        }

        /// <summary>
        /// One row per defect from Defects; visit_time and defect_time use SQL Server style 120,
        /// yyyy-mm-dd hh:mi:ss.
        /// </summary>
        public class DefectRow
        {
            [Caption("生产基地")] public string factory_alias { get; set; }
            [Caption("组件条码")] public string serial_nbr { get; set; }
            [Caption("工单号")] public string workorder { get; set; }
            [Caption("最终等级")] public string final_grade { get; set; }
            [Caption("过站时间")] public string visit_time { get; set; }
            [Caption("不良站点")] public string wks_desc { get; set; }
            [Caption("不良分类")] public string defect_group_desc { get; set; }
            [Caption("不良类型")] public string defect_type_desc { get; set; }
            [Caption("不良位置")] public string defect_position { get; set; }
            [Caption("不良时间")] public string defect_time { get; set; }
        }
    }
}
