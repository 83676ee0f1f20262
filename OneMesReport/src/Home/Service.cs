/*
 * Produces the figures behind a manufacturing report page: area and line option lists, hourly
 * good-rate series, single rate strings, defect rankings, two-hour CTM and repair rates, packed
 * counts per work order, process backlog and a power distribution. Most methods build a SQL
 * statement from the time window and, when area or line is positive, equality filters on the
 * workstation's area_code or line_id. They run it on a connection they open and dispose
 * themselves, then fold the rows into counts or ratios. Many public methods come in pairs: one
 * opens a connection and hands it to an overload that takes an open accessor or client, so a
 * caller can run several reports on one connection. The hourly series methods share the private
 * Rate helper, which buckets time-ordered rows into periods and turns defect counts into good
 * counts. The class declares no fields, so nothing is kept between calls.
 */
namespace One.MesReport.Home
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Apewer;
    using Apewer.Source;

    /// <summary>
    /// Stateless: with no fields, each call works only from its arguments and opens and disposes
    /// its own connections unless one is passed in.
    /// </summary>
    public sealed class Service
    {
        #region 页面数据库连接。

        /// <summary />
        public T UseMes<T>(Func<OneAccessor, T> func)
        {
            // A null delegate is rejected before any connection is opened.
            if (func == null) throw new ArgumentNullException("func");
            // The accessor is disposed as soon as func returns, so func must finish all of its
            // reading first; anything that still reads from the accessor after returning would
            // meet a disposed connection.
            using (var mes = OneDaos.MesMain())
            {
                return func(mes);
            }
        }

        /// <summary />
        public T UseReport<T>(Func<OneAccessor, T> func)
        {
            // Same contract as UseMes, but the accessor comes from OneDaos.MesReport instead of
            // the main database.
            if (func == null) throw new ArgumentNullException("func");
            using (var mes = OneDaos.MesReport())
            {
                return func(mes);
            }
        }

        #endregion

        #region 界面统计参数。

        /// <summary>车间和线别列表。</summary>
        public Options GetOptions()
        {
            // Areas and lines are read on one connection, and areas are loaded first because each
            // line is attached by looking up its area code among them.
            var options = new Options();
            using (var mes = OneDaos.MesMain())
            {
                // 车间。
                using (var query = mes.Query(@"select area_code, descriptions from df_areas where active_flag = 1 order by area_code "))
                {
                    // A failed query throws SqlException instead of returning partial options.
                    if (query.Success == false) throw new SqlException(query);
                    var rows = query.Rows; // 车间个数。
                    // The array is sized from the row count, so the loop fills every slot in
                    // area_code order.
                    options.Areas = new Area[rows];
                    for (int r = 0; r < query.Rows; r++)
                    {
                        var area = new Area();
                        area.Code = query.Text(r, 0);
                        area.Desc = query.Text(r, 1);
                        options.Areas[r] = area;
                    }
                }

                // 线别。
                using (var query = mes.Query(@"select line_id, descriptions, area_code from df_lines where active_flag = 1"))
                {
                    if (query.Success == false) throw new SqlException(query);
                    var rows = query.Rows; // 线别个数。
                    for (int r = 0; r < query.Rows; r++)
                    {
                        var line = new Line();
                        line.Id = query.Text(r, 0);
                        line.Desc = query.Text(r, 1);
                        var areaCode = query.Text(r, 2);
                        // Lines with no area code, or whose area is not among the active areas,
                        // are skipped rather than failing, so a line is only reported under an
                        // active area.
                        if (areaCode.IsEmpty()) continue;
                        var area = options.Areas.Find(x => x.Code == areaCode);
                        if (area == null) continue;
                        line.Area = area.Code;
                        // Push returns the grown collection, which is assigned back, so each area
                        // collects its lines one at a time; line.Area takes the matched area's
                        // code.
                        area.Lines = area.Lines.Push(line);
                    }
                }

                // 无下级线别的车间。
                options.Areas = options.Areas.FindAll(area => area.Lines.NotEmpty());

                // 排序。
                Area.Sort(options.Areas);
                // Sorting runs after the FindAll above has dropped areas without lines, so only
                // areas with at least one active line reach the caller, each with its lines
                // ordered by Line.Sort.
                foreach (var area in options.Areas)
                {
                    Line.Sort(area.Lines);
                }
            }
            return options;
        }

        #endregion

        #region 产测模组良率。

        /// <summary>产测模组产出良品的频率（秒/个），按小时。</summary>
        public Rate[] RateOfMolding(DateTime begin, DateTime end, int area, int line)
        {
            // Opens the main connection only for this call and delegates to the accessor overload,
            // which callers batching several reports can use directly.
            using (var mes = OneDaos.MesMain())
            {
                return RateOfMolding(mes, begin, end, area, line);
            }
        }

        /// <summary>产测模组产出良品的频率（秒/个），按小时。</summary>
        public Rate[] RateOfMolding(OneAccessor mes, DateTime begin, DateTime end, int area, int line)
        {
            var adds = area > 0 || line > 0 ? "left join config_workstation w on w.wks_id = el.wks_id" : "";
            var ands = area > 0 ? $"and w.area_code = '{area}'" : "";
            var ander = line > 0 ? $"and w.line_id = '{line}'" : "";

            // Each HEL row from el in [begin, end) comes back with its serial's defect count from
            // the inner query, or NULL when the serial has none; rows are ordered by visit date
            // because Rate only walks its periods forward.
            var sql = $@"
select el.wks_visit_date, el.serial_nbr, d.count
from mes_level2_iface.dbo.el el
left join (
    select d.serial_nbr, count(*) as count
    from defects d
    left join mes_level2_iface.dbo.el el on el.serial_nbr = d.serial_nbr
    where el.process_code = 'HEL'
    and el.wks_visit_date >= '{begin.Sql()}'
    and el.wks_visit_date < '{end.Sql()}'
    group by d.serial_nbr
) d on el.serial_nbr = d.serial_nbr
{adds}
where el.process_code = 'HEL'
and el.wks_visit_date >= '{begin.Sql()}'
and el.wks_visit_date < '{end.Sql()}'
{ands}
{ander}
order by el.wks_visit_date
";
            // With Rate's defaults this yields one-hour buckets whose Numerator ends up as the
            // number of rows without a defect.
            return Rate(mes, begin, end, sql);
        }

        /// <summary>汇流条串焊直通率（串焊 1 焊）。</summary>
        public Rate[] PercentOfStringPass(DateTime begin, DateTime end, int area, int line)
        {
            using (var mes = OneDaos.MesMain())
            {
                return PercentOfStringPass(mes, begin, end, area, line);
            }
        }

        /// <summary>汇流条串焊直通率（串焊 1 焊）。</summary>
        public Rate[] PercentOfStringPass(OneAccessor mes, DateTime begin, DateTime end, int area, int line)
        {
            // Returns exactly the M10 series of RateOfMoldingOnce; no separate query is built.
            return RateOfMoldingOnce(mes, begin, end, area, line);
        }

        /// <summary>模组良率（串焊 1 焊）</summary>
        public Rate[] RateOfMoldingOnce(DateTime begin, DateTime end, int area, int line)
        {
            using (var mes = OneDaos.MesMain())
            {
                return RateOfMoldingOnce(mes, begin, end, area, line);
            }
        }

        /// <summary>模组良率（串焊 1 焊）</summary>
        public Rate[] RateOfMoldingOnce(OneAccessor mes, DateTime begin, DateTime end, int area, int line)
        {
            // A null accessor fails here, before any SQL is built.
            if (mes == null) throw new ArgumentNullException(nameof(mes));

            // Unlike RateOfMolding, the workstation join below is always present, since the
            // process_code = 'M10' condition needs alias w even without an area or line filter.
            var ands = area > 0 ? $"and w.area_code = '{area}'" : "";
            var ander = line > 0 ? $"and w.line_id = '{line}'" : "";

            // The inner count only includes defects whose process_code is MENDING or MENDED, for
            // serials visiting an M10 workstation within the window; a serial with none gets NULL
            // in the third column.
            var sql = $@"
select v.wks_visit_date, v.serial_nbr, d.defects
from trace_workstation_visit v
left join (
    select d.serial_nbr, count(*) defects
    from defects d
    left join trace_workstation_visit v on d.serial_nbr = v.serial_nbr
    left join config_workstation w on w.wks_id = v.wks_id
    where w.process_code = 'M10'
    and (d.process_code = 'MENDING' or d.process_code = 'MENDED')
    and v.wks_visit_date >= '{begin.Sql()}'
    and v.wks_visit_date < '{end.Sql()}'
    group by d.serial_nbr
) d on v.serial_nbr = d.serial_nbr
left join config_workstation w on w.wks_id = v.wks_id
where w.process_code = 'M10'
and v.wks_visit_date >= '{begin.Sql()}'
and v.wks_visit_date < '{end.Sql()}'
{ands}
{ander}
order by v.wks_visit_date
";
            // The visit-ordered rows go to Rate, which counts a row as bad when its defect count
            // is positive.
            return Rate(mes, begin, end, sql);
        }

        /// <summary>模组一次检验良率。（rate）</summary>
        public Rate[] FirstPassYield(DateTime begin, DateTime end, int area, int line)
        {
            using (var mes = OneDaos.MesMain())
            {
                return FirstPassYield(mes, begin, end, area, line);
            }
        }

        /// <summary>模组一次检验良率。（rate）</summary>
        public Rate[] FirstPassYield(OneAccessor mes, DateTime begin, DateTime end, int area, int line)
        {
            // The filters are spliced inside derived table x, where alias w is in scope; the outer
            // select only adds the two counts.
            var ands = area > 0 ? $"and w.area_code = '{area}'" : "";
            var ander = line > 0 ? $"and w.line_id = '{line}'" : "";

            // A null count is read as zero, so a row is counted bad when the serial has a defect
            // or a QC hold in the window.
            var sql = $@"
select x.wks_visit_date, x.serial_nbr, isnull(x.defects, 0) + isnull(x.held, 0)
from (
    select v.wks_visit_date, v.serial_nbr, d.defects, qc.held
    from trace_workstation_visit v
    left join (
        select d.serial_nbr, count(*) as defects
        from defects d
        left join trace_workstation_visit v on d.serial_nbr = v.serial_nbr
        left join config_workstation w on w.wks_id = v.wks_id
        where w.process_code = 'N50'
        and v.wks_visit_date >= '{begin.Sql()}'
        and v.wks_visit_date < '{end.Sql()}'
        group by d.serial_nbr
    ) d on v.serial_nbr = d.serial_nbr
    left join (
        select qc.serial_nbr, count(*) as held
        from qc_visit qc
        left join trace_workstation_visit v on qc.serial_nbr = v.serial_nbr
        left join config_workstation w on w.wks_id = v.wks_id
        where w.process_code = 'N50'
        and v.wks_visit_date >= '{begin.Sql()}'
        and v.wks_visit_date < '{end.Sql()}'
        group by qc.serial_nbr
    ) qc on v.serial_nbr = qc.serial_nbr
    left join config_workstation w on w.wks_id = v.wks_id
    where w.process_code = 'N50'
    and v.wks_visit_date >= '{begin.Sql()}'
    and v.wks_visit_date < '{end.Sql()}'
    {ands}
    {ander}
) x
order by x.wks_visit_date
";
            // After Rate reverses the counts, each hourly Numerator is the number of N50 rows with
            // neither a defect nor a QC visit.
            return Rate(mes, begin, end, sql);
        }

        #endregion

        #region 电池碎片率，每小时更新。

        /// <summary>电池碎片率。</summary>
        public string CellYield(DateTime begin, DateTime end, int area, int line)
        {
            // Filters here use FragmentRecord's own AreaCode and ProductionLine columns instead of
            // a workstation join.
            string areaCode = area > 0 ? $"and AreaCode = '{area}'" : "";
            string lineId = line > 0 ? $"and ProductionLine = '{line}'" : "";
            // Only records whose StatisticsDate equals begin are averaged; each contributes
            // (ArtificialLoss + MachineLoss + StringLoss + FoldLoss) / InputQuantity rounded to
            // four places, and the query returns a single value.
            var sql = @"
            SELECT AVG(ROUND(CAST((ArtificialLoss + MachineLoss + StringLoss + FoldLoss) AS FLOAT) / CAST(InputQuantity AS FLOAT), 4)) AS '电池碎片率' 
            FROM [mes_main].[dbo].FragmentRecord 
            WHERE StatisticsDate = '" + begin.Sql() + "'" + areaCode + lineId;
            // Stays "0" when the average comes back empty, which covers the case of no matching
            // record.
            string data = "0";
            using (var mes = OneDaos.MesMain())
            {
                using (var query = mes.Query(sql))
                {
                    if (query.Success == false) throw new SqlException(query);
                    string value = query.Text(0, 0);
                    if (value.NotEmpty())
                    {
                        // The loss fraction becomes a yield percentage clamped at zero and rounded
                        // to two places: an average of 0.0123 gives (1 - 0.0123) * 100 = 98.77,
                        // and an average above 1 gives 0.
                        float floatValue = float.Parse(value);
                        floatValue = (1 - floatValue) * 100;
                        floatValue = floatValue >= 0 ? floatValue : 0;
                        floatValue = (float)Math.Round(floatValue, 2);
                        data = floatValue.ToString();
                    }
                }
                return data;
            }
        }

        #endregion

        #region 线片报废率，每小时更新。

        /// <summary>线片报废率。</summary>

        public string getFragmentRate(DateTime begin, DateTime end, int area)
        {
            // Any positive area filters on that area code.
            string areaCode = area > 0 ? $" AND AreaCode = '{area}'" : "";
            // The bounds form a half-open range on StatisticsDate, begin inclusive and end
            // exclusive; WHERE 1=1 lets every condition start with AND.
            string startTime = begin.NotNull() ? " AND StatisticsDate >= '" + begin.Sql() + "'" : "";
            string endTime = end.NotNull() ? " AND StatisticsDate < '" + end.Sql() + "'" : "";
            // Loss columns are summed across all matching records, so the rate is total losses
            // over total input rather than an average of per-record ratios as in CellYield.
            var sql = @"SELECT
    SUM(MaterialLoss) AS MaterialLoss,
    SUM(MachineLoss) AS MachineLoss,
    SUM(StringLoss) AS StringLoss,
    SUM(FoldLoss) AS FoldLoss,
    SUM(ArtificialLoss) AS ArtificialLoss,
    SUM(InputQuantity) AS InputQuantity
FROM
    FragmentRecord
WHERE 1=1
    " + areaCode + startTime + endTime;
            string data = "0";
            using (var mes = OneDaos.MesMain())
            {
                // The result row is mapped onto FragmentRecord and only the first is read; with no
                // row the answer stays "0".
                var model = mes.Query<MesMain.FragmentRecord>(sql).FirstOrDefault();
                if (model.NotNull())
                {
                    // MaterialLoss is counted here, unlike in CellYield, and numerator is a double
                    // so the division keeps its fraction. Example: losses totalling 12 over an
                    // input of 4000 give "0.0030"; a zero input gives "0.0000".
                    double numerator = model.MaterialLoss + model.MachineLoss + model.FoldLoss + model.StringLoss + model.ArtificialLoss;
                    data = (model.InputQuantity != 0 ? numerator / model.InputQuantity : 0).ToString("F4");
                }
                return data;
            }
        }

        #endregion

        #region 汇流焊返修率，每小时更新。

        /// <summary>汇流焊返修率。</summary>
        public string getStringRepairRate(DateTime begin, DateTime end, int area, int line)
        {
            // "0" is returned when either bound IsNull or the query yields no row; a row whose
            // sums are both zero gives "0.0000".
            string data = "0";
            string areaCode = area > 0 ? $" AND b.area_code = '{area}'" : "";
            string lineId = line > 0 ? $" AND b.line_id = '{line}'" : "";
            if (begin.IsNull() || end.IsNull())
            {
                return data;
            }
            // Hourly weld yield rows in the report database are summed over [begin, end) by
            // latest_create_time; the cross-database join maps equipment_code to a mes_main
            // workstation so area and line can filter.
            var sql = $@"
                SELECT
                    SUM(a.yield_ok) AS yield_ok,
                    SUM(a.yield_ng) AS yield_ng
                FROM
                    [mes_report].[dbo].[welding_hourly_yield] a
                    LEFT JOIN mes_main.dbo.config_workstation b ON b.wks_id = a.equipment_code
                WHERE
                    a.latest_create_time >= '{begin}'
                    AND a.latest_create_time < '{end}' {areaCode} {lineId}";
            // This query runs on the report connection from OneDaos.MesReport, not the main one.
            using (var mes = OneDaos.MesReport())
            {
                var query = mes.Query(sql);
                if (!query.Success)
                {
                    // A failed query throws a plain Exception whose message is the SQL text.
                    throw new Exception(sql);
                }
                else
                {
                    // SUM without GROUP BY returns exactly one row when the query succeeds, so
                    // both totals are read from row 0.
                    if (query.Rows > 0)
                    {
                        var okCount = query.Int64(0, 0);
                        var ngCount = query.Int64(0, 1);
                        // The rate is the NG share of all welds: 980 OK and 20 NG give 20 / 1000 =
                        // "0.0200".
                        var totalCount = okCount + ngCount;
                        data = (totalCount != 0 ? (double)ngCount / totalCount : 0).ToString("F4");
                    }
                }
            }
            return data;
        }

        #endregion

        #region EL 返修率，每小时更新。

        /// <summary>EL 返修率。</summary>
        public string getELRepairRate(DateTime begin, DateTime end, int area, int line)
        {
            // Area and line conditions are shared by both queries, which each alias the
            // workstation table as b.
            string areaCode = area > 0 ? $" AND b.area_code = '{area}'" : "";
            string lineId = line > 0 ? $" AND b.line_id = '{line}'" : "";
            // Two pairs of time conditions are needed because the repair query filters
            // qc_visit.create_date while the base query filters el.wks_visit_date.
            string startTime1 = begin.NotNull() ? " AND create_date >= '" + begin.Sql() + "'" : "";
            string endTime1 = end.NotNull() ? " AND create_date < '" + end.Sql() + "'" : "";
            string startTime2 = begin.NotNull() ? " AND a.wks_visit_date >= '" + begin.Sql() + "'" : "";
            string endTime2 = end.NotNull() ? " AND a.wks_visit_date < '" + end.Sql() + "'" : "";

            // Numerator source: distinct serials with a qc_visit at a QEL workstation inside the
            // window.
            var sql = @"select
    DISTINCT serial_nbr
FROM
    qc_visit a
    LEFT JOIN config_workstation b ON a.wks_id = b.wks_id
WHERE
    b.process_code = 'QEL'
" + startTime1 + endTime1 + areaCode + lineId;

            // Denominator source: distinct serials recorded in the el table at a QEL workstation
            // inside the window.
            var qlSql = @"SELECT
    DISTINCT a.serial_nbr
from
    mes_level2_iface.dbo.el a
    LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id = b.wks_id
WHERE
    b.process_code = 'QEL'" + startTime2 + endTime2 + areaCode + lineId;

            string data = "0";
            using (var mes = OneDaos.MesMain())
            {
                // Both queries select DISTINCT serial_nbr, so their row counts are serial counts:
                // 15 repaired of 300 inspected give "0.0500", and no inspected serial gives
                // "0.0000".
                var againCount = mes.Query(sql).Rows;
                var totalCount = mes.Query(qlSql).Rows;
                data = (totalCount != 0 ? (double)againCount / totalCount : 0).ToString("F4");
            }
            return data;
        }

        #endregion

        #region 组件直通率。

        /// <summary>组件直通率。</summary>
        public string getYieldRate(DateTime begin, DateTime end, int area, int line)
        {
            // The plan quantity is looked up for begin's calendar day only, with the date written
            // as year-month-day without zero padding; the area and line filters do not apply to
            // it.
            string sql2 = string.Format(@"SELECT
    PlanQty
FROM
    [mes_main].[dbo].[daily_production_qty]
WHERE
    PlanDate = '{0}-{1}-{2}' ", begin.Year, begin.Month, begin.Day);
            string data = "0";
            // count holds the OK output and count2 the plan; both start at zero so a missing row
            // leaves them there.
            long count = 0;
            int count2 = 0;
            string areaCode = area > 0 ? $" AND b.area_code = '{area}'" : "";
            string lineId = line > 0 ? $" AND b.line_id = '{line}'" : "";
            if (begin.IsNull() || end.IsNull())
            {
                return data;
            }
            // OK output is summed from overlap_hourly_yield in the report database over [begin,
            // end), optionally limited to an area or line through the workstation join.
            var sql = $@"
                SELECT
                    SUM(a.yield_ok) AS yield_ok
                FROM
                    [mes_report].[dbo].[overlap_hourly_yield] a
                    LEFT JOIN mes_main.dbo.config_workstation b ON b.wks_id = a.equipment_code
                WHERE
                    a.latest_create_time >= '{begin}'
                    AND a.latest_create_time < '{end}' {areaCode} {lineId}";
            using (var mes = OneDaos.MesReport())
            {
                var query = mes.Query(sql);
                if (!query.Success)
                {
                    // A failed query throws a plain Exception carrying the SQL text, as in
                    // getStringRepairRate.
                    throw new Exception(sql);
                }
                else
                {
                    if (query.Rows > 0)
                    {
                        count = query.Int64(0, 0);
                    }
                }
            }
            // The plan is read on a second, main-database connection after the report connection
            // has been closed.
            using (var mes = OneDaos.MesMain())
            {
                var query = mes.Query(sql2);
                if (query.Rows > 0)
                {
                    // Only the first PlanQty row is used; int.Parse throws if its text is not a
                    // whole number.
                    count2 = int.Parse(query.Text(0, 0));
                }
            }
            // Yield is output over plan: 1850 OK against a plan of 2000 give "0.9250", and a zero
            // or missing plan gives "0.0000".
            var yield = count2 != 0 ? (double)count / count2 : 0;
            data = yield.ToString("F4");
            return data;
        }

        #endregion

        #region 层叠良品率-组装良率。

        /// <summary>
        /// Combines two reject counts against one throughput count for [begin, end) and returns a
        /// percentage string with up to two decimals.
        /// </summary>
        public string AssemblyYield(DateTime begin, DateTime end, int area, int line)
        {
            // Filters target alias c, which every one of the three queries uses for
            // config_workstation.
            string areaCode = area > 0 ? $"and c.area_code = '{area}'" : "";
            string lineId = line > 0 ? $"and c.line_id = '{line}'" : "";
            // First reject count: distinct serials with a QC visit of type 'H' at an N60
            // workstation, windowed by create_date.
            var sql_1 = @"SELECT COUNT(DISTINCT q.serial_nbr) FROM [mes_main].[dbo].qc_visit q 
            LEFT JOIN [mes_main].[dbo].config_workstation c on c.wks_id = q.wks_id 
            WHERE q.visit_type = 'H' AND c.process_code = 'N60' 
            AND q.create_date >= '" + begin.Sql() + "' AND q.create_date < '" + end.Sql() + "' \r\n            " + areaCode + lineId;
            // Second reject count: distinct serials at an HEL workstation whose el_grade is
            // anything other than 'A', windowed by visit date.
            var sql_2 = @"SELECT COUNT(DISTINCT e.serial_nbr) FROM [mes_level2_iface].[dbo].el e 
            LEFT JOIN [mes_main].[dbo].config_workstation c on c.wks_id = e.wks_id 
            WHERE c.process_code = 'HEL' AND e.el_grade != 'A' 
            AND e.wks_visit_date >= '" + begin.Sql() + "' AND e.wks_visit_date < '" + end.Sql() + "'" + areaCode + lineId;
            // Base count: distinct serials traced at process N60 in the window.
            var sql_3 = @"SELECT COUNT(DISTINCT t.serial_nbr) FROM [mes_main].[dbo].trace_workstation_visit t 
            LEFT JOIN [mes_main].[dbo].config_workstation c on c.wks_id = t.wks_id 
            WHERE t.ProcessCode = 'N60' AND t.wks_visit_date >= '" + begin.Sql() + "' AND t.wks_visit_date < '" + end.Sql() + "'" + areaCode + lineId;
            string data = "0";
            using (var mes = OneDaos.MesMain())
            {
                using (var query_1 = mes.Query(sql_1))
                {
                    using (var query_2 = mes.Query(sql_2))
                    {
                        using (var query_3 = mes.Query(sql_3))
                        {
                            // All three queries are run before any is checked, and the nested
                            // using blocks dispose each of them even when a check throws.
                            if (query_1.Success == false) throw new SqlException(query_1);
                            if (query_2.Success == false) throw new SqlException(query_2);
                            if (query_3.Success == false) throw new SqlException(query_3);
                            // COUNT returns one row, so cell (0, 0) holds each total.
                            int NG_1 = int.Parse(query_1.Text(0, 0));
                            int NG_2 = int.Parse(query_2.Text(0, 0));
                            int OK = int.Parse(query_3.Text(0, 0));
                            // No N60 throughput returns "0" instead of dividing by zero.
                            if (OK == 0) return data;
                            // Example: 4 QC holds and 6 non-A EL grades over 500 traced serials
                            // give (1 - 10 / 500) * 100 = 98, written "98"; rejects exceeding the
                            // base clamp to 0.
                            float value = ((float)(NG_1 + NG_2)) / ((float)OK);
                            value = (1 - value) * 100;
                            value = value >= 0 ? value : 0;
                            value = (float)Math.Round(value, 2);
                            data = value.ToString();
                        }
                    }
                }
                return data;
            }
        }

        #endregion

        #region 按时间段统计比率。

        /// <summary>按时间段统计比率。</summary>
        private Rate[] Rate(OneAccessor mes, DateTime begin, DateTime end, string sql, double seconds = 3600, bool reverse = true)
        {
            // Rows must come ordered by time in column 0, with a serial in column 1 and a defect
            // count in column 2; periods only move forward, so a row earlier than the current
            // period is counted in the current period.
            if (mes == null) throw new ArgumentNullException(nameof(mes));

            // Keyed by period start; ContainsKey is checked before every Add, so each period gets
            // exactly one Rate.
            var dictionary = new Dictionary<DateTime, Rate>();
            // The first period spans begin to begin plus seconds, an hour by default, so its
            // boundaries follow begin's minutes rather than clock hours.
            var period = new Period(begin, begin.AddSeconds(seconds));

            using (var query = mes.Query(sql))
            {
                // A failed query throws SqlException and no partial series is returned.
                if (query.Success == false) throw new SqlException(query);

                var rows = query.Rows;
                for (int row = 0; row < rows; row++)
                {
                    Class<DateTime> time = query.DateTime(row, 0);
                    var serial = query.Text(row, 1);
                    var count = query.Int64(row, 2);

                    // Rows without a time or a serial are skipped before touching any bucket, so
                    // they count in neither numerator nor denominator.
                    if (time == null) continue;
                    if (serial.IsEmpty()) continue;

                    // 构造时间段字典。
                    if (!dictionary.ContainsKey(period.BeginDateTime))
                        dictionary.Add(period.BeginDateTime, new Rate(period, 0, 0));
                    // Periods between two rows still get a zero bucket as the loop steps past
                    // them, so gaps in production show up as 0 / 0 entries.
                    while (time.Value >= period.EndDateTime)
                    {
                        period = period.Next();
                        if (!dictionary.ContainsKey(period.BeginDateTime))
                            dictionary.Add(period.BeginDateTime, new Rate(period, 0, 0));
                    }

                    var rate = dictionary[period.BeginDateTime];
                    // A positive defect count marks the row bad once regardless of its size: a
                    // serial with 3 defects adds 1 to Numerator and 1 to Denominator.
                    if (count > 0) rate.Numerator += 1; // 不良次数。
                    rate.Denominator += 1; // 所有次数。
                }
            }

            // After the rows, buckets are added until the current period reaches end, so the
            // series covers the rest of the requested range with 0 / 0 entries.
            while (period.EndDateTime < end)
            {
                period = period.Next();
                if (!dictionary.ContainsKey(period.BeginDateTime))
                    dictionary.Add(period.BeginDateTime, new Rate(period, 0, 0));
            }
            // The array holds one Rate per period start recorded above, padding buckets included.
            var array = dictionary.Values.ToArray();

            // With reverse on, the default every caller in this class keeps, Numerator becomes the
            // good count: 10 rows with 2 bad end up as 8 / 10.
            if (reverse)
                foreach (var rate in array)
                    rate.Numerator = rate.Denominator - rate.Numerator;

            return array;
        }

        #endregion

        #region 组件不良统计，每小时更新。

        /// <summary>缺陷统计。begin/end 范围不大于 1 个月。</summary>
        public Statistics.Defect[] CountDefects(DateTime begin, DateTime end, int area, int line)
        {
            using (var mes = OneDaos.MesMain())
            {
                return CountDefects(mes, begin, end, area, line);
            }
        }

        /// <summary>缺陷统计。begin/end 范围不大于 1 个月。</summary>
        public Statistics.Defect[] CountDefects(OneAccessor mes, DateTime begin, DateTime end, int area, int line)
        {
            if (mes == null) throw new ArgumentNullException(nameof(mes));

            // Counting is delegated to DefectService; positive area and line are passed as their
            // decimal strings and anything else as null, meaning no filter.
            var service = new Statistics.DefectService(mes);
            var items = service.Count(begin, end, area > 0 ? area.ToString() : null, line > 0 ? line.ToString() : null);
            // The negated comparison orders items by Count from largest to smallest.
            items.Sort(new Comparison<Statistics.Defect>((a, b) => -a.Count.CompareTo(b.Count)));
            return items;
        }

        /// <summary>EL 缺陷统计。begin/end 范围不大于 1 个月。</summary>
        public Statistics.Defect[] CountELDefects(OneAccessor mes, DateTime begin, DateTime end, int area, int line)
        {
            if (mes == null) throw new ArgumentNullException(nameof(mes));

            var service = new Statistics.DefectService(mes);
            // Same as CountDefects, but counted through CountEL.
            var items = service.CountEL(begin, end, area > 0 ? area.ToString() : null, line > 0 ? line.ToString() : null);
            items.Sort(new Comparison<Statistics.Defect>((a, b) => -a.Count.CompareTo(b.Count)));
            return items;
        }

        /// <summary>缺陷统计（部件编号）。请确保有足够的内存，因为结果取自内存而非线程集。</summary>
        public Statistics.DefectSerial[] CountDefectSerials(DateTime begin, DateTime end, int area, int line)
        {
            using (var mes = OneDaos.MesMain())
            {
                return CountDefectSerials(mes, begin, end, area, line);
            }
        }

        /// <summary>缺陷统计（部件编号）。请确保有足够的内存，因为结果取自内存而非线程集。</summary>
        public Statistics.DefectSerial[] CountDefectSerials(OneAccessor mes, DateTime begin, DateTime end, int area, int line)
        {
            if (mes == null) throw new ArgumentNullException(nameof(mes));

            var service = new Statistics.DefectService(mes);
            // SerialCount yields per-serial items; comparing b to a sorts them by Count
            // descending, the same order as the negated form above.
            var items = service.SerialCount(begin, end, area > 0 ? area.ToString() : null, line > 0 ? line.ToString() : null);
            items.Sort(new Comparison<Statistics.DefectSerial>((a, b) => b.Count.CompareTo(a.Count)));
            return items;
        }

        /// <summary>EL 缺陷统计（部件编号）。请确保有足够的内存，因为结果取自内存而非线程集。</summary>
        public Statistics.DefectSerial[] CountELDefectSerials(OneAccessor mes, DateTime begin, DateTime end, int area, int line)
        {
            if (mes == null) throw new ArgumentNullException(nameof(mes));

            var service = new Statistics.DefectService(mes);
            // Same as CountDefectSerials, but counted through ELSerialCount.
            var items = service.ELSerialCount(begin, end, area > 0 ? area.ToString() : null, line > 0 ? line.ToString() : null);
            items.Sort(new Comparison<Statistics.DefectSerial>((a, b) => b.Count.CompareTo(a.Count)));
            return items;
        }

        #endregion

        #region 生产点产量标准。

        /// <summary>当前产量标准。</summary>
        public SiteCapacityStand GetSiteCapacityStand()
        {
            // OneSources.MesReport(true) yields an IDbClient, a different accessor type from the
            // OneDaos ones, and the using block disposes it after the lookup.
            using (var report = OneSources.MesReport(true))
            {
                return GetSiteCapacityStand(report);
            }
        }

        /// <summary>当前产量标准。</summary>
        public SiteCapacityStand GetSiteCapacityStand(IDbClient report)
        {
            // Reads from the passed client without disposing it; the caller owns its lifetime.
            return report.List<SiteCapacityStand>(0).First(null);
        }

        #endregion

        #region 每小时通过量。

        /// <summary>每小时通过量。</summary>
        public Tuple<DateTime, long>[] HourlyTrace(DateTime begin, DateTime end, string process_code, int area = 0, int line = 0)
        {
            // An empty process code is rejected before a connection is opened.
            if (process_code.IsEmpty()) throw new ArgumentNullException(nameof(process_code));

            using (var mes = OneSources.MesMain(true))
            {
                return HourlyTrace(mes, begin, end, process_code, area, line);
            }
        }

        /// <summary>每小时通过量。</summary>
        public Tuple<DateTime, long>[] HourlyTrace(IDbClient mes, DateTime begin, DateTime end, string process_code, int area = 0, int line = 0)
        {
            var service = new Statistics.YieldService(mes);
            // Area and line are passed as strings only when positive and as null otherwise, the
            // same convention as the defect counts.
            return service.HourlyTrace(begin, end, process_code, area > 0 ? area.ToString() : null, line > 0 ? line.ToString() : null);
        }

        #endregion

        #region SUN EL 工序采集电性参数数据（CTM）。

        /// <summary>SUN EL 工序采集电性参数数据（CTM） 。</summary>
        public List<MesMain.CtmResponsejx> GetCtmDataJx(string area_code, String date)
        {
            // Holds the optional area condition appended to every window query; an empty area or
            // "0" means all areas.
            String timeSql = "";
            if (area_code.NotEmpty() && area_code != "0")
            {
                // Single quotes are doubled so the area text stays inside its SQL string literal.
                timeSql += "AND b.area_code = '" + area_code.Replace("'", "''") + "'";
            }
            List<MesMain.CtmResponsejx> dataArr = new List<MesMain.CtmResponsejx>();

            // No date gives an empty list without running any query; an unparsable date makes
            // DateTime.Parse throw.
            if (date.IsEmpty())
            {
                return dataArr;
            }
            // Normalizing to yyyy-MM-dd lets the window boundaries below be built by string
            // concatenation.
            date = DateTime.Parse(date).ToString("yyyy-MM-dd");

            // 每 2 小时一段。
            var weekBuilderSQL = new[]{
                    date + " 00:00:00" ,date + " 02:00:00",date + " 04:00:00",date + " 06:00:00",
                    date + " 08:00:00" ,date + " 10:00:00",date + " 12:00:00",date + " 14:00:00",
                    date + " 16:00:00" , date + " 18:00:00" , date + " 20:00:00" , date + " 22:00:00",
                    DateTime.Parse(date).AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00"
                };

            // Thirteen boundaries give twelve two-hour windows; each pass uses boundary i - 1 as
            // start and boundary i as end, the last ending at midnight of the next day.
            for (var i = 1; i < weekBuilderSQL.Length; i++)
            {
                // For each power test in the window the query gathers the workstation's area and
                // line, the serial's work order, pmax, the cell lot's efficiency and per-cell
                // power attributes, and the product's cell count and busbar type; serials without
                // an assembly_status row are excluded by the not-null condition.
                var sql = @"SELECT
				b.area_code,--车间
				b.line_id,--线别
				line.descriptions,--线别描述
				c.workorder,--工单号
				a.serial_nbr,--组件号
				a.pmax,-- 实时功率
				f.attr_value AS effVal,--效率
				g.attr_value AS powerVal,--单片功率
				h.cell_qty_value, --电池片数
			    h.busbar_type_desc --栅线

			FROM
				mes_level2_iface.dbo.iv a -- 功率
				LEFT JOIN mes_main.dbo.config_workstation b on a.wks_id = b.wks_id --机台
				LEFT JOIN mes_main.dbo.df_lines line ON b.line_id = line.line_id --线别，车间
				LEFT JOIN mes_main.dbo.assembly_status c ON a.serial_nbr = c.serial_nbr --生码
				LEFT JOIN (
				SELECT MAX
					( wks_visit_date ) AS maxTime,
					serial_nbr,
					supplier_code,
					lot_nbr
				FROM
					mes_main.dbo.trace_componnet_lot
				WHERE
					part_type = 'CELL'
				GROUP BY
					serial_nbr,
					supplier_code,
					lot_nbr
				) e ON a.serial_nbr = e.serial_nbr --耗材
				LEFT JOIN mes_main.dbo.config_mat_cell_attr f ON e.lot_nbr = f.lot_nbr
				AND f.attr_code = 'cell_eff' --电池片效率
				LEFT JOIN mes_main.dbo.config_mat_cell_attr g ON e.lot_nbr = g.lot_nbr
				AND g.attr_code = 'cell_uop' --电池片单片功率
				LEFT JOIN mes_main.dbo.config_products h ON c.product_code = h.product_code --产品属性

			WHERE
				a.wks_visit_date >= '" + weekBuilderSQL[i - 1] + @"'
				AND a.wks_visit_date <= '" + weekBuilderSQL[i] + @"'
			    AND  c.serial_nbr is not null " + timeSql;

                // A fresh client is opened for each window and disposed at the end of that window.
                using (var mes = OneSources.MesMain(true))
                {
                    // Rows lacking per-cell power or cell count are discarded first, then rows
                    // with an empty work order, non-positive per-cell power or non-positive cell
                    // count.
                    var obj = mes.Query<MesMain.CtmSqlDataJx>(sql).Where(x => x.powerVal.NotNull() && x.cell_qty_value.NotNull()).ToList();
                    // 过滤工单为空或者为Null的数据 
                    obj = obj.FindAll(x => x.workorder.NotEmpty() && !x.workorder.IsNull());

                    // 过滤单片功率为0的数据 
                    obj = obj.FindAll(x => x.powerVal > 0);

                    // 过滤电池片数为0的数据 
                    obj = obj.FindAll(x => x.cell_qty_value > 0);

                    // Gear ranges are loaded for every work order of the window in one query, and
                    // the distinct gear names become the column list placed on each response.
                    string[] WorkOrders = obj.Select(x => x.workorder).Distinct();
                    //获取档数
                    string findGearOfPowerSql = "SELECT * FROM [dbo].[NormalGear] WHERE WorkOrder IN ('" + WorkOrders.Join("','") + "') AND Type = 'NormalPowerGear'";
                    var normalGearList = mes.Query<MesMain.NormalGear>(findGearOfPowerSql);
                    string[] Gears = normalGearList.Select(x => x.Gear).Distinct();
                    // Rows are grouped by line, id and description together, in line_id order,
                    // then by work order, giving one response per line and work order in this
                    // window.
                    if (obj.Count > 0)
                    {
                        // 以线别分组，然后继续往下分
                        foreach (var LIST in obj.OrderBy(j => j.line_id).GroupBy(j => new { j.line_id, j.descriptions }))
                        {
                            // 以工单分组
                            foreach (var item in LIST.GroupBy(a => a.workorder))
                            {
                                var responsejx = new MesMain.CtmResponsejx();

                                DateTime onDateTime = DateTime.Parse(date);

                                // Date is month-day without padding and Time runs from start hour
                                // to end hour, such as "8:00-10:00"; the last window reads
                                // "22:00-0:00" because it ends at next-day midnight.
                                responsejx.Date = onDateTime.Month.ToString() + "-" + onDateTime.Day.ToString();
                                responsejx.Time = DateTime.Parse(weekBuilderSQL[i - 1]).Hour.ToString() + ":00-" + DateTime.Parse(weekBuilderSQL[i]).Hour.ToString() + ":00";;
                                responsejx.LineDesc = LIST.Key.descriptions; //线别描述
                                // Busbar type, efficiency and per-cell power are taken from the
                                // group's first row and stand for the whole work order group.
                                responsejx.Workorder = item.First().workorder; //工单
                                responsejx.BusbarTypeDesc = item.First().busbar_type_desc.ToString();
                                var currentEff = item.First().effVal; //工单的效率
                                responsejx.Eff = item.First().effVal.ToString(); ; //工单的效率
                                responsejx.Uop = item.First().powerVal.ToString();//工单的单片功率

                                // Half the product's cell count is used as the cell factor, and
                                // theory power is per-cell power times that half.
                                responsejx.CellQtyValue = (item.First().cell_qty_value / 2).ToString();// 工单的电池片数 得出的数据先除以2。
                                responsejx.TheoryPower = (float.Parse(responsejx.Uop) * float.Parse(responsejx.CellQtyValue)).ToString("F4"); //理论功率
                                var temp = item.ToArray();
                                responsejx.TestNumber = temp.Length.ToString();  //测试数量
                                // Example: per-cell power 5.5 and 144 cells give 5.5 * 72 = 396
                                // theory power; ten tests summing 3900 W give an average of
                                // "390.00" and a CTM of 390 / 396 = "0.9848".
                                responsejx.AvgPower = (float.Parse(item.Select(x => x.pmax).Sum().ToString()) / float.Parse(responsejx.TestNumber)).ToString("F2"); //平均功率（公式：根据条件统计当前工单号下合计的pmax功率值（单位：W)/测试数量） 
                                responsejx.Ctm = ((float.Parse(item.Select(x => x.pmax).Sum().ToString()) / float.Parse(responsejx.TestNumber)) / (float.Parse(responsejx.Uop) * float.Parse(responsejx.CellQtyValue))).ToString("F4");//平均C/TM(公式: （根据条件统计当前工单号下合计的pmax功率值（单位：W) / 测试数量 / (单片功率)(电池片数  / 2)）

                                float Good = 0; //档数的总良率
                                responsejx.Gear = Gears; //档数

                                // One grade entry is made for every NormalGear row returned,
                                // across all work orders of the window, so every response lists
                                // the same gears; rows of other work orders are filled with 0 and
                                // "0%".
                                List<MesMain.PowerGrade> PowerGrades = new List<MesMain.PowerGrade>();
                                //先按工单筛选，再重筛选相应的功率档数数量及其占比
                                foreach (var normalGear in normalGearList)
                                {
                                    MesMain.PowerGrade powerGrade = new MesMain.PowerGrade();
                                    powerGrade.Gear = normalGear.Gear;

                                    if (normalGear.WorkOrder != responsejx.Workorder)
                                    {
                                        powerGrade.Count = 0;
                                        powerGrade.Rate = "0%";
                                    }
                                    else
                                    {
                                        // A test falls in a gear when Min <= pmax < Max; 7 of 10
                                        // tests in one gear give "70.00%", and Good adds up such
                                        // percentages over this work order's gears.
                                        var count = temp.Where(x => x.pmax >= normalGear.Min && x.pmax < normalGear.Max).Count();
                                        powerGrade.Count = count;
                                        powerGrade.Rate = (((float)count / float.Parse(responsejx.TestNumber)) * 100).ToString("F2") + "%";
                                        Good = Good + (((float)count / float.Parse(responsejx.TestNumber)) * 100);
                                    }
                                    PowerGrades.Add(powerGrade);
                                }
                                responsejx.PowerGrades = PowerGrades.ToArray();
                                responsejx.Good = Good.ToString("F2") + "%";
                                dataArr.Add(responsejx);
                            }

                        }
                        continue;
                    }
                }
            }
            return dataArr;
        }

        #endregion

        #region 达标产能效率。

        /// <summary>达标产能效率。</summary>
        public List<myRate> GetARate(string area, string line, String date)
        {
            String timeSql = "";
            // Area and line conditions are both optional: an empty value or "0" skips each one,
            // and single quotes in the value are doubled.
            if (area.NotEmpty() && area != "0")
            {
                timeSql += "AND b.area_code = '" + area.Replace("'", "''") + "'";
            }
            if (line.NotEmpty() && line != "0")
            {
                timeSql += "AND b.line_id = '" + line.Replace("'", "''") + "'";
            }
            List<myRate> dataArr = new List<myRate>();
            // No empty-date guard here: a null or unparsable date makes DateTime.Parse throw
            // before any query runs.
            date = DateTime.Parse(date).ToString("yyyy-MM-dd");
            // 每 2 小时一段。
            var weekBuilderSQL = new[]{
                    date + " 00:00:00" ,date + " 02:00:00",date + " 04:00:00",date + " 06:00:00",
                    date + " 08:00:00" ,date + " 10:00:00",date + " 12:00:00",date + " 14:00:00",
                    date + " 16:00:00" , date + " 18:00:00" , date + " 20:00:00" , date + " 22:00:00",
                    DateTime.Parse(date).AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00"
                };

            for (var i = 1; i < weekBuilderSQL.Length; i++)
            {
                // For each two-hour window, assembly_status rows are read for every distinct
                // serial that visited process N60 then, filtered by area and line through the
                // workstation join.
                var sql = @"SELECT
                    serial_nbr,final_grade
                FROM
                    assembly_status
                WHERE
                    serial_nbr IN (
                        SELECT
                            DISTINCT(serial_nbr)
                        FROM
                            trace_workstation_visit a
                            LEFT JOIN config_workstation b ON a.wks_id = b.wks_id
                        WHERE
                            wks_visit_date >= '" + weekBuilderSQL[i - 1] + @"'
                            AND wks_visit_date < '" + weekBuilderSQL[i] + @"'
                            AND ProcessCode = 'N60' " + timeSql + @"
                    )";

                // A new client is opened and disposed for each of the twelve windows.
                using (var mes = OneSources.MesMain(true))
                {
                    var items = mes.Query<MesMain.assembly_status>(sql).ToList();

                    // The numerator counts rows whose final_grade contains the letter A: 470 of
                    // 500 give "0.9400", and a window without serials gives "0.0000".
                    int NG_1 = items.Count(x => x.final_grade.Contains('A'));
                    int OK = items.Count();
                    double rate = 0;
                    if (OK > 0)
                    {
                        rate = Math.Round((double)NG_1 / OK, 4);
                    }

                    var info = new myRate();
                    // The label uses start and end hours as in GetCtmDataJx, so a day yields
                    // twelve entries from "0:00-2:00" to "22:00-0:00".
                    info.datetime = DateTime.Parse(weekBuilderSQL[i - 1]).Hour.ToString() + ":00-" + DateTime.Parse(weekBuilderSQL[i]).Hour.ToString() + ":00";
                    info.rate = rate.ToString("F4");
                    dataArr.Add(info);
                }
            }
            return dataArr;
        }

        #endregion

        #region 工单良品率。

        /// <summary>工单良品率</summary>
        public List<myRate> GetWoGoodRate(string area, string line, string date)
        {
            // Optional area and line conditions are built the same way as in GetARate.
            String timeSql = "";
            if (area.NotEmpty() && area != "0")
            {
                timeSql += "AND b.area_code = '" + area.Replace("'", "''") + "'";
            }
            if (line.NotEmpty() && line != "0")
            {
                timeSql += "AND b.line_id = '" + line.Replace("'", "''") + "'";
            }
            var dataArr = new List<myRate>();
            date = DateTime.Parse(date).ToString("yyyy-MM-dd");

            // One query covers the whole day from midnight to the next midnight instead of
            // two-hour windows.
            var sql = @"SELECT
        serial_nbr,workorder,final_grade 
FROM
    assembly_status
WHERE
    serial_nbr IN (
        SELECT
            DISTINCT(serial_nbr)
        FROM
            trace_workstation_visit a
            LEFT JOIN config_workstation b ON a.wks_id = b.wks_id
        WHERE
            wks_visit_date >= '" + date + @" 00:00:00'
            AND wks_visit_date < '" + DateTime.Parse(date).AddDays(1).ToString("yyyy-MM-dd") + @" 00:00:00'
            AND ProcessCode = 'N60'
   " + timeSql + @" )";


            using (var mes = OneSources.MesMain(true))
            {
                var items = mes.Query<MesMain.assembly_status>(sql).ToArray();
                // Each distinct work order among the day's rows becomes one entry; because the
                // work order came from those rows, its count OK is at least 1 and the division
                // never divides by zero.
                var WorkOrders = items.Select(x => x.workorder).Distinct();
                for (var i = 0; i < WorkOrders.Length; i++)
                {

                    string wo = WorkOrders[i];

                    var info = new myRate();
                    int NG_1 = items.Where(x => x.workorder == wo).Where(a => a.final_grade.Contains('A')).Count();
                    int OK = items.Where(x => x.workorder == wo).Count();
                    // Example: 45 of 50 rows with a grade containing A give "0.9000"; the rate is
                    // not rounded before F4 formatting.
                    double rate = (double)NG_1 / OK;
                    info.workorder = wo;
                    info.rate = rate.ToString("F4");
                    dataArr.Add(info);
                }
            }
            return dataArr;
        }

        #endregion

        #region 产品一次返修率数据。

        /// <summary>
        /// Splits the day into the same twelve two-hour windows and, for each window, reports the
        /// share of QEL-inspected serials that have exactly one QEL QC visit.
        /// </summary>
        public List<myRate> GetOnceRepair(string area, string line, String date)
        {
            String areaSql = "";
            if (area.NotEmpty() && area != "0")
            {
                areaSql += "AND b.area_code = '" + area.Replace("'", "''") + "'";
            }
            if (line.NotEmpty() && line != "0")
            {
                areaSql += "AND b.line_id = '" + line.Replace("'", "''") + "'";
            }
            var dataArr = new List<myRate>();
            date = DateTime.Parse(date).ToString("yyyy-MM-dd");

            var weekBuilderSQL = new[]{
                    date + " 00:00:00" ,date + " 02:00:00",date + " 04:00:00",date + " 06:00:00",
                    date + " 08:00:00" ,date + " 10:00:00",date + " 12:00:00",date + " 14:00:00",
                    date + " 16:00:00" , date + " 18:00:00" , date + " 20:00:00" , date + " 22:00:00",
                    DateTime.Parse(date).AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00"
                };

            for (var i = 1; i < weekBuilderSQL.Length; i++)
            {
                // Base: distinct serials recorded at process QEL in the el table during the
                // window.
                var sql = @"SELECT
    DISTINCT(serial_nbr)
FROM
    mes_level2_iface.dbo.el a
    LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id = b.wks_id
WHERE
    wks_visit_date >= '" + weekBuilderSQL[i - 1] + @"'
    AND wks_visit_date < '" + weekBuilderSQL[i] + @"'
    AND a.process_code = 'QEL'
    " + areaSql;

                // Of those serials, the ones with exactly one qc_visit row at a QEL workstation;
                // that count is not limited to the window, so QC visits from any time are
                // included.
                var sql2 = @"SELECT
    serial_nbr
FROM
    qc_visit aa
    LEFT JOIN mes_main.dbo.config_workstation bb ON aa.wks_id = bb.wks_id
WHERE
    aa.serial_nbr in (
        SELECT
            DISTINCT(serial_nbr)
        FROM
            mes_level2_iface.dbo.el a
            LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id = b.wks_id
        WHERE
            wks_visit_date >= '" + weekBuilderSQL[i - 1] + @"'
            AND wks_visit_date < '" + weekBuilderSQL[i] + @"'
            AND a.process_code = 'QEL'
            " + areaSql + @"
    )
    AND bb.process_code = 'QEL'
GROUP BY
    serial_nbr
HAVING
    COUNT(*) = 1";

                using (var mes = OneSources.MesMain(true))
                {
                    // Both row counts are serial counts, since the first query selects distinct
                    // serials and the second groups by serial: 6 of 200 give "0.0300", and an
                    // empty window gives "0.0000".
                    int AllData = mes.Query(sql).Rows;
                    int againData = mes.Query(sql2).Rows;
                    double rate = 0;
                    if (AllData > 0)
                    {
                        rate = Math.Round((double)againData / AllData, 4);
                    }
                    var info = new myRate();
                    info.datetime = DateTime.Parse(weekBuilderSQL[i - 1]).Hour.ToString() + ":00-" + DateTime.Parse(weekBuilderSQL[i]).Hour.ToString() + ":00";
                    info.rate = rate.ToString("F4");
                    dataArr.Add(info);
                }
            }
            return dataArr;
        }

        #endregion

        #region 产品二次及以上返修率数据。

        /// <summary>
        /// Uses the same windows and base query as GetOnceRepair; only the HAVING clause differs,
        /// counting serials with more than one QEL QC visit.
        /// </summary>
        public List<myRate> GetMoreRepair(string area, string line, String date)
        {
            String areaSql = "";
            if (area.NotEmpty() && area != "0")
            {
                areaSql += "AND b.area_code = '" + area.Replace("'", "''") + "'";
            }
            if (line.NotEmpty() && line != "0")
            {
                areaSql += "AND b.line_id = '" + line.Replace("'", "''") + "'";
            }
            var dataArr = new List<myRate>();
            date = DateTime.Parse(date).ToString("yyyy-MM-dd");
            var weekBuilderSQL = new[]{
                    date + " 00:00:00" ,date + " 02:00:00",date + " 04:00:00",date + " 06:00:00",
                    date + " 08:00:00" ,date + " 10:00:00",date + " 12:00:00",date + " 14:00:00",
                    date + " 16:00:00" , date + " 18:00:00" , date + " 20:00:00" , date + " 22:00:00",
                    DateTime.Parse(date).AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00"
                };

            for (var i = 1; i < weekBuilderSQL.Length; i++)
            {
                var sql = @"SELECT
    DISTINCT(serial_nbr)
FROM
    mes_level2_iface.dbo.el a
    LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id = b.wks_id
WHERE
    wks_visit_date >= '" + weekBuilderSQL[i - 1] + @"'
    AND wks_visit_date < '" + weekBuilderSQL[i] + @"'
    AND a.process_code = 'QEL'
    " + areaSql;
                // HAVING COUNT(*) > 1 makes this set disjoint from GetOnceRepair's, so for one
                // window the two rates add up to the share of inspected serials with any QEL QC
                // visit.
                var sql2 = @"SELECT
    serial_nbr
FROM
    qc_visit aa
    LEFT JOIN mes_main.dbo.config_workstation bb ON aa.wks_id = bb.wks_id
WHERE
    aa.serial_nbr in (
        SELECT
            DISTINCT(serial_nbr)
        FROM
            mes_level2_iface.dbo.el a
            LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id = b.wks_id
        WHERE
            wks_visit_date >= '" + weekBuilderSQL[i - 1] + @"'
            AND wks_visit_date < '" + weekBuilderSQL[i] + @"'
            AND a.process_code = 'QEL'
            " + areaSql + @"
    )
    AND bb.process_code = 'QEL'
GROUP BY
    serial_nbr
HAVING
    COUNT(*) > 1";

                using (var mes = OneSources.MesMain(true))
                {
                    int AllData = mes.Query(sql).Rows;
                    int againData = mes.Query(sql2).Rows;
                    double rate = 0;
                    if (AllData > 0)
                    {
                        rate = Math.Round((double)againData / AllData, 4);
                    }
                    var info = new myRate();
                    info.datetime = DateTime.Parse(weekBuilderSQL[i - 1]).Hour.ToString() + ":00-" + DateTime.Parse(weekBuilderSQL[i]).Hour.ToString() + ":00";
                    info.rate = rate.ToString("F4");
                    dataArr.Add(info);
                }
            }
            return dataArr;
        }

        #endregion

        #region 泡产能。

        /// <summary>泡产能。</summary>
        public Tuple<MesMain.wo_mfg, long>[] CountPackedOfWorkorder(int area = 0, int line = 0)
        {
            // The client from OneSources.MesMain is disposed once the overload returns.
            using (var mes = OneSources.MesMain(true))
            {
                return CountPackedOfWorkorder(mes, area, line);
            }
        }

        /// <summary>泡产能。</summary>
        public Tuple<MesMain.wo_mfg, long>[] CountPackedOfWorkorder(IDbClient mes, int area = 0, int line = 0)
        {
            var service = new MesMain.Service(mes);
            // Every work order in wo_mfg is listed and then narrowed by area only; a work order
            // missing from this list is left out of the result even if it has packed modules.
            var wos = service.List<MesMain.wo_mfg>();

            if (area > 0)
            {
                // The area filter on work orders parses area_code as Int32, matching the int
                // parameter. The line parameter is applied to the packed counts below.
                wos = wos.Where(x => x.area_code.Int32() == area).ToArray();
            }

            // 包装工单列表。
            wos.Sort(new Comparison<MesMain.wo_mfg>((a, b) => a.workorder.CompareTo(b.workorder)));

            // 包装组件数量。
            var os = new ObjectSet<long>(false, false);
            // Packed counts come from assembly_status joined to pack_pallets with pallet_status
            // above zero, grouped by work order, area and line so that the filters can be applied
            // in memory.
            using (var query = mes.Query(@"
select
    a.workorder, w.area_code, w.line_id, count(*)
from assembly_status a
left join pack_pallets p on a.pallet_nbr = p.pallet_nbr
left join config_workstation w on p.wks_id = w.wks_id
-- where a.pallet_nbr is not null or a.pallet_nbr <> ''
where p.pallet_status > 0
group by a.workorder, w.area_code, w.line_id
"))
            {
                // A failed query throws SqlException before any count is gathered.
                if (query.Success == false) throw new SqlException(query);
                var rows = query.Rows;
                for (int r = 0; r < rows; r++)
                {
                    var workorder = query.Text(r, 0);
                    var areaCode = query.Int32(r, 1);
                    var lineId = query.Int32(r, 2);
                    var count = query.Int64(r, 3);
                    // Rows without a work order are ignored.
                    if (workorder.IsEmpty()) continue;
                    if ((area <= 0 || area == areaCode) && (line <= 0 || line == lineId))
                        os[workorder] += count; // 根据区域再汇总。
                }
            }

            // 输出。
            return wos.Select(x => new Tuple<MesMain.wo_mfg, long>(x, os[x.workorder])).ToArray();
        }

        #endregion

        #region 每个工单各是处在什么工序。

        /// <summary>每个工单各是处在什么工序。</summary>
        public Tuple<string, string, long, long>[] Making(DateTime begin, DateTime end, int area = 0, int line = 0)
        {
            using (var mes = OneSources.MesMain(true))
            {
                return Making(mes, begin, end, area, line);
            }
        }

        /// <summary>每个工单各是处在什么工序。</summary>
        public Tuple<string, string, long, long>[] Making(IDbClient mes, DateTime begin, DateTime end, int area = 0, int line = 0)
        {
            // Both conditions use alias w and are spliced twice, into the trace subquery and into
            // the in-progress subquery.
            var cdArea = area > 0 ? $"and w.area_code = '{area}'" : "";
            var cdLine = line > 0 ? $"and w.line_id = '{line}'" : "";
            // trace counts, per work order and process, the serials that visited a workstation of
            // that process in [begin, end), once per serial through the grouped inner select;
            // making counts distinct unpalletized serials visited in the window, grouped by the
            // process at process_idx + 1, taken from the work order's process group and falling
            // back to the product's.
            var sql = $@"
select
    x.workorder,
    x.process_code,
    x.trace,
    isnull(y.making,0) as making
from (
    select
        asm.workorder, x.process_code, count(*) as trace
    from (
        select v.serial_nbr, w.process_code, max(v.aiid) as aiid
        from trace_workstation_visit v
        left join config_workstation w on v.wks_id = w.wks_id
        where 1 = 1
        and v.wks_visit_date >= '{begin.Sql()}'
        and v.wks_visit_date < '{end.Sql()}'
        {cdArea}
        {cdLine}
        group by v.serial_nbr, w.process_code
    ) x 
    left join assembly_status asm on asm.serial_nbr = x.serial_nbr
    group by asm.workorder, x.process_code
) x
left join (
    select
        x.workorder, x.process_code, count(*) as making
    from (
        select distinct
            asm.workorder,
            isnull(pre.process_code, pre2.process_code) as process_code,
            asm.serial_nbr
        from trace_workstation_visit v
        left join config_workstation w on v.wks_id = w.wks_id
        left join assembly_status asm on asm.serial_nbr = v.serial_nbr
        left join config_products prd on asm.product_code = prd.product_code
        left join new_workorder_info wo on wo.workorder = asm.workorder
        left join config_process pre on pre.process_group_id = wo.processgroupid and asm.process_idx + 1 = pre.process_idx
        left join config_process pre2 on pre2.process_group_id = prd.process_group_id and asm.process_idx + 1 = pre2.process_idx
        left join pack_pallets p on asm.pallet_nbr = p.pallet_nbr
        where p.pallet_nbr is null
        and v.wks_visit_date >= '{begin.Sql()}'
        and v.wks_visit_date < '{end.Sql()}'
        {cdArea}
        {cdLine}
    ) x
    group by x.workorder, x.process_code
) y on x.workorder = y.workorder and x.process_code = y.process_code
left join df_processes p on x.process_code = p.process_code
order by x.workorder, p.process_seq
";
            // Making is 0 for a work order and process with traces but nothing waiting; a pair
            // with waiting serials but no traces does not appear, because the join keeps only the
            // trace rows.
            var list = new List<Tuple<string, string, long, long>>();
            using (var query = mes.Query(sql))
            {
                // On failure the SqlException is built from the SQL text rather than from the
                // query result.
                if (query.Success == false) throw new SqlException(sql);
                var rows = query.Rows;
                for (int row = 0; row < rows; row++)
                {
                    var wo = query.Text(row, 0);
                    var pc = query.Text(row, 1);
                    var trace = query.Int64(row, 2);
                    var making = query.Int64(row, 3);
                    // Tuple order is work order, process code, trace, making, kept in the SQL's
                    // order by work order and then process_seq.
                    var item = new Tuple<string, string, long, long>(wo, pc, trace, making);
                    list.Add(item);
                }
            }
            return list.ToArray();
        }

        #endregion

        #region 组件功率档数分布（5W 为一档）。

        /// <summary>组件功率档数分布（5W 为一档）。</summary>
        public Tuple<long, long>[] PowerDist5W(DateTime begin, DateTime end, int area = 0, int line = 0)
        {
            using (var mes = OneSources.MesMain(true))
            {
                return PowerDist5W(mes, begin, end, area, line);
            }
        }

        /// <summary>组件功率档数分布（5W 为一档）。</summary>
        public Tuple<long, long>[] PowerDist5W(IDbClient mes, DateTime begin, DateTime end, int area = 0, int line = 0)
        {
            // Each filter uses alias wks and starts with a space so it appends after the date
            // condition.
            var wheres = "";
            if (area > 0) wheres += $" and wks.area_code = '{area}' ";
            if (line > 0) wheres += $" and wks.line_id = '{line}' ";
            // pmax is converted to int and lowered to a multiple of 5, so 402.7 becomes 402 and
            // lands in the 400 bucket while 405 starts the next; only serials with an
            // assembly_status row are counted.
            var sql = $@"
select x.power, count(*)
from (
    select iv.serial_nbr, convert(int, pmax) - (convert(int, pmax) % 5) as power
    from mes_level2_iface.dbo.iv iv
    left join assembly_status asm on asm.serial_nbr = iv.serial_nbr
    left join config_workstation wks on iv.wks_id = wks.wks_id
    where asm.serial_nbr is not null
    and iv.wks_visit_date >= '{begin.Sql()}' and iv.wks_visit_date < '{end.Sql()}'
    {wheres}
) x
group by x.power
order by x.power
";
            using (var query = mes.Query(sql))
            {
                // A failed query throws SqlException and no distribution is returned.
                if (query.Success == false) throw new SqlException(query);
                int rows = query.Rows;
                // One entry per bucket in ascending power order, holding the bucket's lower bound
                // first and its count second.
                var items = new Tuple<long, long>[rows];
                for (int r = 0; r < rows; r++)
                {
                    long power = query.Int64(r, 0);
                    long count = query.Int64(r, 1);
                    items[r] = new Tuple<long, long>(power, count);
                }
                return items;
            }
        }

        #endregion

        /// <summary />
        public Service()
        {
        }
    }
}
