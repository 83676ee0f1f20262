/*
 * Builds a per-module production-status spreadsheet. For each selected base it opens the
 * subscribed MES database, runs one SQL query filtered by the user's conditions and appends the
 * returned rows, then saves all rows as one .xlsx file. Condition carries the filters, and
 * RowCallanex is the output row whose property names match the query's column aliases. Escape
 * doubles single quotes in every text value placed into the SQL. Available and Execute both test
 * the same profile name, so the work runs only under callanex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.Excel;
using One.MesGroup;
using One.MesGroup.Poly;

namespace One.MesGroup.Report.MES
{
    [Template("条码级产出状态", "/report/mes/bar-code-output-status")]
    public sealed class 条码级产出状态 : TemplateBase<条码级产出状态.Condition>
    {
        /// <summary>
        /// Filters chosen by the user. An array left null or empty adds no clause, and values
        /// within one array are alternatives combined by IN or OR.
        /// </summary>
        public sealed class Condition
        {
            [Lang(300001, "生产基地")]
            [ConditionProfile]
            public string[] Profiles { get; set; }

            [Lang(300066, "开始时间")]
            public DateTime? BeginTime { get; set; }

            [Lang(300067, "结束时间")]
            public DateTime? EndTime { get; set; }

            [Lang(300002, "车间")]
            [ConditionOption("selectareas", "areaname", "areacode")]
            public string[] Areas { get; set; }

            [Lang(300111, "产线")]
            [ConditionOption("selectlines", "linename", "linecode")]
            public string[] Lines { get; set; }

            [Lang(300003, "工单号")]
            [ConditionOption("selectwos", "workorder", "workorder")]
            public string[] WorkOrders { get; set; }

            [Lang(300741, "组件序列号")]
            public string[] Serials { get; set; }

            [Lang(300742, "托盘号")]
            public string[] Pallets { get; set; }

            [Lang(111070, "电池效率")]
            [ConditionOption("selectcelleffs", "value", "value")]
            public string[] CellEffs { get; set; }
        }

        /// <summary>
        /// One spreadsheet row per query result. Each property name equals a column alias in the
        /// SQL so Fill can map it, and every field is text, including the times that the query has
        /// already formatted.
        /// </summary>
        public class RowCallanex
        {
            [Lang(230022, "组件条码")]
            [Width(200)]
            public string serial_nbr { get; set; }

            [Lang(300003, "工单号")]
            [Width(160)]
            public string workorder { get; set; }

            [Lang(250064, "等级")]
            [Width(100)]
            public string grade { get; set; }

            [Lang(300915, "铭牌档位")]
            [Width(100)]
            public string nameplate { get; set; }

            [Lang("Pmax")]
            [Width(100)]
            public string pmax { get; set; }

            [Lang(80089, "电池效率")]
            [Width(100)]
            public string cell_eff { get; set; }

            [Lang(80237, "不良原因")]
            [Width(200)]
            public string defect_reason { get; set; }

            [Lang(300916, "终检次数")]
            [Width(100)]
            public string final_inspect_count { get; set; }

            [Lang(300917, "投产时间")]
            [Width(180)]
            public string production_time { get; set; }

            [Lang(300918, "产出日期")]
            [Width(180)]
            public string output_date { get; set; }

            [Lang(300742, "托盘号")]
            [Width(200)]
            public string pallet_nbr { get; set; }
        }

        public override bool Available()
        {
            // Uses the same test as Execute, so the template is offered exactly when Execute can
            // run it.
            if (OneProgram.ProfileName == "callanex")
            {
                return true;
            }

            return false;
        }

        public override void Execute(Condition condition)
        {
            if (OneProgram.ProfileName == "callanex")
            {
                ExecuteCallanex(condition);
                return;
            }

            // Any profile other than callanex reaches here.
            throw new UnavailableException();
        }

        private void ExecuteCallanex(Condition condition)
        {
            //
            // 条件。
            //
            if (condition.Profiles.IsEmpty())
            {
                throw new ArgumentException(Lang.First(300041, "未指定生产基地。"));
            }
            // Profiles are resolved to factory entries, and the key of each entry selects a
            // database below.
            var factories = SelectFactories(condition.Profiles);
            if (factories.IsEmpty())
            {
                throw new ArgumentException(Lang.First(300042, "没有指定有效的生产基地。"));
            }

            var rows = new List<RowCallanex>();

            //
            // 读取数据。
            //
            foreach (var factory in factories)
            {
                // A null client skips that base, so the export can cover fewer bases than were
                // selected.
                using (var db = Poly.MesSubscribedDB(factory.Key))
                {
                    if (db == null)
                    {
                        continue;
                    }

                    var data = ExecuteCallanex(db, condition);
                    // Rows from all bases are concatenated in base order. Each base's block keeps
                    // the query's ordering, so the whole list is not sorted by output time across
                    // bases.
                    rows.AddRange(data);
                }
            }

            //
            // 导出 Excel 文件。
            //
            this.SaveFile(rows.ToArray(), Lang.First(300914, "条码级产出状态") + ".xlsx");
        }

        /// <summary>
        /// Runs the report query against one base and returns its rows. Each set condition adds one
        /// clause to the list, and the clauses are ANDed into the query.
        /// </summary>
        private RowCallanex[] ExecuteCallanex(IDbClient mesMain, Condition condition)
        {
            var conditions = new List<string>();

            // 时间范围基于 latest_n60_time 判断
            if (condition.BeginTime.HasValue)
            {
                // Begin is inclusive and end exclusive on the latest N60 time, so a range ending
                // at midnight and the next one starting there don't count a module twice.
                conditions.Add(" h.latest_n60_time >= '" + condition.BeginTime.Value.Sql() + "' ");
            }
            if (condition.EndTime.HasValue)
            {
                conditions.Add(" h.latest_n60_time < '" + condition.EndTime.Value.Sql() + "' ");
            }
            if (condition.Areas.NotEmpty())
            {
                // Example: Areas {"A1", "B'2"} yields k.area_code in ('A1', 'B''2'), because
                // Escape doubles the quote and Join puts "', '" between the values.
                conditions.Add(" k.area_code in ('" + One.OneExtensions.Join(condition.Areas.Map(Escape), "', '") + "') ");
            }
            if (condition.Lines.NotEmpty())
            {
                conditions.Add(" k.line_id in ('" + One.OneExtensions.Join(condition.Lines.Map(Escape), "', '") + "') ");
            }
            if (condition.WorkOrders.NotEmpty())
            {
                conditions.Add(" a.workorder in ('" + One.OneExtensions.Join(condition.WorkOrders.Map(Escape), "', '") + "') ");
            }
            if (condition.Serials.NotEmpty())
            {
                conditions.Add(" a.serial_nbr in ('" + One.OneExtensions.Join(condition.Serials.Map(Escape), "', '") + "') ");
            }
            if (condition.Pallets.NotEmpty())
            {
                // Pallet numbers match as substrings. Each value becomes a LIKE '%value%' test and
                // the tests are ORed, so "P01" also matches "XP012". Escape only doubles quotes,
                // so % or _ inside a value still act as LIKE wildcards.
                conditions.Add(" ( " + One.OneExtensions.Join(condition.Pallets.Map(pn => "a.pallet_nbr like '%" + Escape(pn) + "%'"), " or ") + " ) ");
            }
            if (condition.CellEffs.NotEmpty())
            {
                // Exact text match on the cell efficiency attribute, ORed across the chosen
                // values.
                conditions.Add(" ( " + One.OneExtensions.Join(condition.CellEffs.Map(ce => "d.attr_value = '" + Escape(ce) + "'"), " or ") + " ) ");
            }

            // The base query already ends in WHERE 1 = 1, so the first clause needs a leading AND,
            // and an empty list leaves the query unfiltered.
            var where = conditions.IsEmpty() ? "" : ("AND " + conditions.Join(" AND "));
            // Join roles: b is the newest IV record per serial (rn = 1 by visit date descending)
            // and supplies pmax. c and d attach the CELL part's cell_eff attribute, one row per
            // matching cell part. e merges all defect descriptions for the serial into one sorted
            // comma list, with STUFF removing the leading comma. h requires at least one N60 visit
            // and gives the visit count and latest time. i is the newest M15 visit, and the inner
            // join to k on i.wks_id drops modules that have no M15 visit.
            var sql = @"
SELECT
    a.serial_nbr,
    a.workorder,
    a.final_grade                      AS grade,
    a.power_grade                      AS nameplate,
    b.pmax,
    d.attr_value                       AS cell_eff,
    e.defect_type_desc_merged          AS defect_reason,
    h.n60_count                        AS final_inspect_count,
    CONVERT(VARCHAR, i.wks_visit_date, 120)   AS production_time,
    CONVERT(VARCHAR, h.latest_n60_time, 120)  AS output_date,
    a.pallet_nbr
FROM mes_main.dbo.assembly_status a
LEFT JOIN (
    SELECT serial_nbr, pmax, wks_visit_date,
           ROW_NUMBER() OVER (PARTITION BY serial_nbr ORDER BY wks_visit_date DESC) AS rn
    FROM mes_level2_iface.dbo.iv
) b ON a.serial_nbr = b.serial_nbr AND b.rn = 1
LEFT JOIN (
    SELECT serial_nbr, part_nbr
    FROM mes_main.dbo.trace_componnet_lot
    WHERE part_type = 'CELL'
) c ON a.serial_nbr = c.serial_nbr
LEFT JOIN mes_main.dbo.config_mat_attr d ON c.part_nbr = d.part_nbr AND d.part_type = 'cell_eff'
LEFT JOIN (
    SELECT qc.serial_nbr,
           STUFF((
               SELECT ',' + g2.defect_type_desc
               FROM mes_main.dbo.qc_visit qc2
               INNER JOIN mes_main.dbo.defects f2 ON f2.UniqueId = qc2.UniqueId
               INNER JOIN mes_main.dbo.config_defect_type g2 ON f2.defect_type_id = g2.defect_type_id
               WHERE qc2.serial_nbr = qc.serial_nbr
               ORDER BY g2.defect_type_desc
               FOR XML PATH('')
           ), 1, 1, '') AS defect_type_desc_merged
    FROM (SELECT DISTINCT serial_nbr FROM mes_main.dbo.qc_visit) qc
) e ON e.serial_nbr = a.serial_nbr
INNER JOIN (
    SELECT serial_nbr,
           COUNT(*)           AS n60_count,
           MAX(wks_visit_date) AS latest_n60_time
    FROM mes_main.dbo.trace_workstation_visit
    WHERE ProcessCode = 'N60'
    GROUP BY serial_nbr
) h ON a.serial_nbr = h.serial_nbr
LEFT JOIN (
    SELECT serial_nbr, wks_id, wks_visit_date,
           ROW_NUMBER() OVER (PARTITION BY serial_nbr ORDER BY wks_visit_date DESC) AS rn
    FROM mes_main.dbo.trace_workstation_visit
    WHERE ProcessCode = 'M15'
) i ON a.serial_nbr = i.serial_nbr AND i.rn = 1
INNER JOIN mes_main.dbo.config_workstation k ON k.wks_id = i.wks_id
WHERE 1 = 1
" + where + @"
ORDER BY h.latest_n60_time, a.serial_nbr
";
            var source = null as RowCallanex[];
            using (var query = mesMain.Query(sql))
            {
                // A failed query throws out of the loop in the caller, so no file is saved, even
                // if other bases already returned rows.
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                source = query.Fill<RowCallanex>();
                source.Round();
            }

            return source;
        }

        private static string Escape(string value)
        {
            // Doubling single quotes keeps the value inside its SQL string literal. A null value
            // passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
