/*
 * Builds a per-day production report over a date range from several factory databases and saves it
 * as JSON. Execute reads the begin and end dates from the task condition and seeds rows from the
 * plan totals. For each factory that has both databases set, it merges input quantities from the
 * production database and stocked-in quantities from the warehouse database into one list keyed by
 * profile and date. It then scales the figures, sums them per date, lays out four fixed profile
 * columns with totals and a running cumulative figure, and writes every list into table.json. The
 * nested classes carry rows between these stages, and GenXlsx turns a result into a two-sheet
 * workbook.
 */
using Apewer;
using Apewer.IO;
using Apewer.Source;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One;
using One.MesGroup.Poly;
using One.MesReport;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Report.WH
{
    /// <summary>组件生产日报表。</summary>
    [Template("组件生产日报表", null)]
    public class 组件生产日报表 : TemplateBase
    {
        /// <summary>
        /// Returns a message string when the condition is unusable and null once table.json has
        /// been saved. A failed query on any factory throws SqlException, so no file is written for
        /// that run.
        /// </summary>
        public override string Execute()
        {
            // The task condition is JSON text with Begin and End properties; if it yields no
            // object, Execute stops with a message before any database is touched.
            var input = Apewer.Json.From(Task.Condition).Object<Input>();
            if (input == null) 
            { return "查询条件无效。"; }

            if (input.Begin.IsEmpty()) 
            { return "请选择开始日期"; }

            if (input.End.IsEmpty()) 
            { return "请选择结束日期"; }

            // Both bounds are reformatted through Lucid. Later queries append " 08:00:00" to these
            // values, so they must hold only a date.
            input.Begin = ClockUtility.DateTime(input.Begin).Lucid(true, false, false, false);
            input.End = ClockUtility.DateTime(input.End).Lucid(true, false, false, false);
            // Only factories with both a production and a warehouse database are queried. The full
            // list on the next line is kept separately so that aliases can still be looked up by
            // profile for any factory.
            var listFactory = Poly.ListFactory().Where(x => x.PolyDB.NotEmpty() && x.WhDB.NotEmpty());
            var allFactories = Poly.ListFactory();
            var result = new QueryResult();
           
            // listData is the working table of the report: one row per profile and production
            // date, shared by the plan, input and warehouse steps.
            var listData = new List<OriginData>();
            var listWY = new List<WYOutput>();
            result.sumData = new List<Output>();
            
            //生产计划
            var listPlan = Poly.Melteza.getPlanSum(input.Begin, input.End);
            // Plan rows are added first, so the later merges find them by profile and date and
            // fill in their quantities instead of adding new rows.
            foreach(var plan in listPlan)
            {
                var dt_plan = new OriginData
                {
                    profile = plan.Profile,
                    factory_alias = plan.Alias,
                    prd_date = plan.Date,
                    plan_qty = plan.PlanQty,
                };
                listData.Add(dt_plan);
            }

            foreach (var factory in listFactory)
            {
                // The production day runs from 08:00 to 08:00. A record whose hour is above 7
                // keeps its own date, while one at 07:30 counts toward the previous day. Input is
                // the wattage with its "W" removed, times cells divided by split; both counts are
                // integers in SQL, so the division truncates. For example, "5.5W" with 144 cells
                // and split 2 gives 5.5 × 72 = 396. The stamp window is end-exclusive and keeps
                // only rows with _flag = 1.
                var sql = $@"SELECT x._profile as profile,x.prd_date,
                            sum(x.input_qty) as input_qty
                            from(
	                            SELECT s._profile,
	                            CASE
		                            WHEN DATEPART(HOUR, s.m10_lucid) >7 THEN SUBSTRING(s.m10_lucid, 0, 11)
		                            ELSE CONVERT(nvarchar(100), DATEADD(DAY, -1,SUBSTRING(s.m10_lucid, 0, 11)),23)
	                            END as prd_date,
	                            (CONVERT(FLOAT,ISNULL(REPLACE(s.cell_uop,'W',''),0)) * (CONVERT(INT,prd.prd_cells) / CONVERT(INT,prd.prd_split))) as input_qty
	                            from serial  s
	                            LEFT JOIN product prd on prd.prd_code = s.prd_code
	                            where s.m10_stamp>= {ClockUtility.DateTime(input.Begin + " 08:00:00").Stamp()}  and s.m10_stamp <  {ClockUtility.DateTime(input.End + " 08:00:00").Stamp()} and s._flag = 1
                            ) x
                            GROUP BY  x._profile,x.prd_date";
                using (var poly = Poly.PolyDB(factory.Key))
                using (var qry = poly.Query(sql))
                {
                    if (!qry.Success) { throw new SqlException(qry); }
                    // When a factory returns no input rows, no input figures are merged and its
                    // warehouse queries still run.
                    if (qry.Rows > 0)
                    foreach (var item in qry.Fill<OriginData>())
                    {
                        // The alias is resolved from the full factory list by profile, so it is
                        // null when no factory has that profile.
                        item.factory_alias = allFactories.Where(x => x.Profile == item.profile).FirstOrDefault()?.Alias;
                        // The query groups by profile and date, so each pair arrives once per
                        // factory. An existing row therefore has its input overwritten rather than
                        // added to.
                        var index = listData.FindIndex(x => x.profile == item.profile && x.prd_date == item.prd_date);
                        if (index > -1)
                        {
                            listData[index].input_qty = item.input_qty;
                        }
                        else
                        {
                            var dt_input = new OriginData
                            {
                                profile = item.profile,
                                factory_alias = item.factory_alias,
                                prd_date = item.prd_date,
                                input_qty = item.input_qty,
                            };
                            listData.Add(dt_input);
                        }
                    }
                }
                // Single quotes are doubled because alias and profile are embedded in the SQL
                // below as string literals. Each warehouse row is labelled with the factory being
                // queried.
                var factoryAlias = factory.Alias?.Replace("'", "''");
                var factoryProfile = factory.Profile?.Replace("'", "''");
                // Stock-in rows are split by iswy: power_grade is summed into prd_qty when iswy is
                // 0 and into wy_qty when it is 1. prd_date is the first ten characters of the
                // confirm time, with no 08:00 shift, and the window runs from Begin to End,
                // end-exclusive.
                var sql2 = $@"SELECT x.profile,'{factoryAlias}' as factory_alias,x.prd_date,
                            sum(
                            CASE x.iswy
	                            WHEN 0 THEN CONVERT(INT,x.power_grade)
	                            ELSE 0
                            END) as prd_qty,
                            sum(
                            CASE x.iswy
	                            WHEN 1 THEN CONVERT(INT,x.power_grade)
	                            ELSE 0
                            END) as wy_qty
                                from (
	                            SELECT '{factoryProfile}' as profile,
	                            SUBSTRING(y.confirm_stockin_time, 0, 11)  as prd_date,
	                            a.iswy,a.power_grade
	                            FROM wh_assembly_status a	
	                            INNER JOIN wh_apply y on y.applyid = a.applyId
	                            INNER JOIN rm_material m on a.materialCode = m.Code 
	                            where  y.confirm_stockin_stamp >= {ClockUtility.DateTime(input.Begin).Stamp()} and y.confirm_stockin_stamp < {ClockUtility.DateTime(input.End).Stamp()}
                            ) x
                            GROUP BY x.profile,x.prd_date
                            ORDER BY prd_date";
                using (var wh = Poly.WhDB(factory.Key))
                using (var qry2 = wh.Query(sql2))
                {
                    if (!qry2.Success) { throw new SqlException(qry2); }
                    // continue moves on to the next factory, so when no stock-in rows come back,
                    // the per-material query below is not run for this factory.
                    if (qry2.Rows < 1) { continue; }
                    foreach (var item in qry2.Fill<OriginData>())
                    {
                        item.factory_alias = allFactories.Where(x => x.Profile == item.profile).FirstOrDefault().Alias;
                        var index = listData.FindIndex(x => x.profile == item.profile && x.prd_date == item.prd_date);
                        if (index > -1)
                        {
                            // Both warehouse figures replace any earlier values on the matching
                            // row, while plan and input figures already on it are kept.
                            listData[index].prd_qty = item.prd_qty;
                            listData[index].wy_qty = item.wy_qty;
                        }
                        else
                        {
                            OriginData dt = new OriginData()
                            {
                                profile = item.profile,
                                factory_alias = item.factory_alias,
                                prd_date = item.prd_date,
                                prd_qty = item.prd_qty,
                                wy_qty = item.wy_qty,
                            };
                            listData.Add(dt);
                        }
                    }
                }
                // Lists only iswy = 1 stock-ins, per profile, date and material, with the
                // material's code, description and specification. The profile is taken from the
                // apply row's _profile column rather than from the factory being queried.
                var sql3 = $@"select
                         x._profile as profile,
                         x.prd_date,
                         sum(x.wy_qty) as wy_qty,
                         x.Code as mat_code,x.Description as mat_desc,x.Specification as mat_spec
                        from (
	                        SELECT 
	                        y._profile,
	                        SUBSTRING(y.confirm_stockin_time, 0, 11)  as prd_date,
	                        CONVERT(INT,a.power_grade) as wy_qty,
	                        m.Code,m.Description,m.Specification
	                        FROM wh_assembly_status a
	                        INNER JOIN wh_apply y on y.applyid = a.applyId
	                        INNER JOIN rm_material m on a.materialCode = m.Code 
	                        where a.iswy = 1  and y.confirm_stockin_stamp >= {ClockUtility.DateTime(input.Begin).Stamp()} and y.confirm_stockin_stamp < {ClockUtility.DateTime(input.End).Stamp()}
                        ) x 
                        GROUP BY x._profile,x.prd_date,x.Code,x.Description,x.Specification";
                using (var wh = Poly.WhDB(factory.Key))
                using (var qry3 = wh.Query(sql3))
                {
                    if (!qry3.Success) { throw new SqlException(qry3); }
                    if (qry3.Rows < 1) { continue; }
                    var resultWY = qry3.Fill<WYOutput>();
                    if(resultWY.Length != 0)
                    {
                        foreach(var item in resultWY)
                        {
                            var wyFactory = allFactories.Where(x => x.Profile == item.profile).FirstOrDefault();
                            item.factory_alias = wyFactory.Alias;
                            // Scales each per-material total by one million and keeps four
                            // decimals, so 396000 becomes 0.396. These rows are kept apart from
                            // listData and go out as wyData.
                            item.wy_qty = (item.wy_qty/1000000).Round(4);
                        }
                        listWY.AddRange(resultWY);
                    }
                }
            }
            if (listData.IsNull()) { return "无查询结果。"; }
            // prd_date is text. Ordering it as a string matches date order for the yyyy-mm-dd form
            // the queries produce.
            listData = listData.OrderBy(x => x.prd_date).ToList();
            foreach(var item in listData)
            {
                // Input, production and wy figures are divided by one million and rounded to four
                // decimals. plan_qty is left as getPlanSum returned it.
                item.input_qty = (item.input_qty / 1000000).Round(4);
                item.prd_qty = (item.prd_qty / 1000000).Round(4);
                item.wy_qty = (item.wy_qty / 1000000).Round(4);
            }
            result.detailData = listData;

            //汇总
            var sumData = listData.GroupBy(x => new
            {
                x.prd_date,
            }).Select(g => new Output()
            {
                prd_date = g.FirstOrDefault().prd_date,
                plan_qty = g.Sum(a => a.plan_qty),
                input_qty = g.Sum(a => a.input_qty),
                prd_qty = g.Sum(a => a.prd_qty),
                wy_qty = g.Sum(a => a.wy_qty),
            }).OrderBy(x => x.prd_date).ToList();
            foreach (var prdData in sumData)
            {
                // output_qty is the scaled stocked-in total: production plus wy quantity. For
                // example, 1.2 plus 0.05 gives 1.25.
                prdData.output_qty = (prdData.prd_qty + prdData.wy_qty).Round(4);
                prdData.prd_qty = prdData.prd_qty.Round(4);
                prdData.wy_qty = prdData.wy_qty.Round(4);
                prdData.input_qty = prdData.input_qty.Round(4);
            }
            result.sumData.AddRange(sumData);

            // Builds one row per summary date with fixed column groups for four profiles. A
            // profile with no row on that date contributes zeros.
            var listOut = new List<PrdData>();
            foreach (var item in result.sumData)
            {

                PrdData output = new PrdData();
                output.prd_date = item.prd_date;
                // The first group matches any profile containing the fixed text, while the other
                // three need an exact profile match. In every group only the first matching row
                // for the date is used.
                var fz = listData.Where(x => x.profile.IndexOf("英利集团") > -1 && x.prd_date == item.prd_date).FirstOrDefault();
                output.fz_plan_qty = fz.IsNull() ? 0 : fz.plan_qty;
                output.fz_input_qty = fz.IsNull() ? 0 : fz.input_qty;
                output.fz_prd_qty = fz.IsNull() ? 0 : fz.prd_qty;
                var lx = listData.Where(x => x.profile == "蠡县英利" && x.prd_date == item.prd_date).FirstOrDefault();
                output.lx_plan_qty = lx.IsNull() ? 0 : lx.plan_qty;
                output.lx_input_qty = lx.IsNull() ? 0 : lx.input_qty;
                output.lx_prd_qty = lx.IsNull() ? 0 : lx.prd_qty;
                var tj = listData.Where(x => x.profile == "telratra" && x.prd_date == item.prd_date).FirstOrDefault();
                output.tj_plan_qty = tj.IsNull() ? 0 : tj.plan_qty;
                output.tj_input_qty = tj.IsNull() ? 0 : tj.input_qty;
                output.tj_prd_qty = tj.IsNull() ? 0 : tj.prd_qty;
                var hs = listData.Where(x => x.profile == "tordedor" && x.prd_date == item.prd_date).FirstOrDefault();
                output.hs_plan_qty = hs.IsNull() ? 0 : hs.plan_qty;
                output.hs_input_qty = hs.IsNull() ? 0 : hs.input_qty;
                output.hs_prd_qty = hs.IsNull() ? 0 : hs.prd_qty;
                listOut.Add(output);
            }
            // Totals add the four profile groups. Profiles outside these groups do not appear in
            // these totals, though they are counted in sumData.
            foreach(var item in listOut)
            {
                item.total_plan_qty = (item.fz_plan_qty + item.lx_plan_qty + item.tj_plan_qty + item.hs_plan_qty).Round(4);
                item.total_input_qty = (item.fz_input_qty + item.lx_input_qty + item.tj_input_qty + item.hs_input_qty).Round(4);
                item.total_prd_qty = (item.fz_prd_qty + item.lx_prd_qty + item.tj_prd_qty + item.hs_prd_qty).Round(4); 
                // PrdData does not override equality, so IndexOf finds this exact object, which
                // gives its position in the date-ordered list.
                var index = listOut.IndexOf(item);
                if (index > 0)
                {
                    // lj_prd_qty is a running total. Daily totals of 1.0, 1.5 and 0.8 give 1.0,
                    // 2.5 and 3.3, because each row adds the previous row's cumulative value,
                    // which the loop has already set.
                    item.lj_prd_qty = (item.total_prd_qty + listOut[index - 1].lj_prd_qty).Round(4);
                }
                else
                {
                    item.lj_prd_qty = item.total_prd_qty.Round(4);
                }
            }
            result.prdData = listOut;
            result.wyData = listWY;
            // Builds a bracketed label from the current time and the aliases of queried factories
            // that have no parent key.
            string text = $@"【{DateTime.Now.Lucid(true)}】";
            foreach (var factory in listFactory)
            {
                if (!factory.ParentKey.NotEmpty())
                {
                    text += $@"【{factory.Alias}";
                    text += "】";
                }
            } 
            // The result is wrapped in a single-element list before serialization, so table.json
            // holds an array with one object containing sumData, detailData, prdData and wyData.
            var json = Json.From(new List<QueryResult> { result }, false, -1, false);
            SaveFile("table.json", json.ToString(false).Bytes(), false);
            return null;
        }

        /// <summary>
        /// Holds the date range read from the task condition; both values are required by Execute.
        /// </summary>
        [Serializable]
        private class Input
        {
            public string Begin { get; set; }
            public string End { get; set; }
        }
        /// <summary>
        /// One summary row per date. profile and factory_alias stay unset because the grouping
        /// fills only the date and the summed quantities.
        /// </summary>
        [Serializable]
        private class Output
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string prd_date { get; set; }
            public double plan_qty { get; set; }
            public double input_qty { get; set; }
            public double output_qty { get; set; }
            public double prd_qty { get; set; }
            public double wy_qty { get; set; }
        }
        /// <summary>
        /// One row per factory, date and material for wy stock-ins. Its property names match the
        /// column aliases of the per-material query.
        /// </summary>
        [Serializable]
        private class WYOutput
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string prd_date { get; set; }
            public double plan_qty { get; set; }
            public double input_qty { get; set; }
            public double wy_qty { get; set; }
            public string mat_code { get; set; }
            public string mat_desc { get; set; }
            public string mat_spec { get; set; }
        }
        /// <summary>
        /// The merged row keyed by profile and date. Its property names match the column aliases of
        /// the input and stock-in queries, and output_qty is not set on these rows.
        /// </summary>
        [Serializable]
        private class OriginData
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string prd_date { get; set; }
            public double plan_qty { get; set; }
            public double input_qty { get; set; }
            public double output_qty { get; set; }
            public double prd_qty { get; set; }
            public double wy_qty { get; set; }
        }
        /// <summary>
        /// One row per date. The fz, lx, tj and hs groups correspond to the four profile matches in
        /// Execute, total_* sums them, and lj_prd_qty is the cumulative production total.
        /// </summary>
        [Serializable]
        private class PrdData
        {
            public string prd_date { get; set; }
            public double fz_plan_qty { get; set; }
            public double fz_input_qty { get; set; }
            public double fz_prd_qty { get; set; }
            public double lx_plan_qty { get; set; }
            public double lx_input_qty { get; set; }
            public double lx_prd_qty { get; set; }
            public double tj_plan_qty { get; set; }
            public double tj_input_qty { get; set; }
            public double tj_prd_qty { get; set; }
            public double hs_plan_qty { get; set; }
            public double hs_input_qty { get; set; }
            public double hs_prd_qty { get; set; }
            public double total_plan_qty { get; set; }
            public double total_input_qty { get; set; }
            public double total_prd_qty { get; set; }
            public double lj_prd_qty { get; set; }
        }
        /// <summary>
        /// The single object written to table.json, holding the summary, detail, per-profile and
        /// per-material lists.
        /// </summary>
        private class QueryResult
        {
            public List<Output> sumData { get; set; }
            public List<OriginData> detailData { get; set; }
            public List<PrdData> prdData { get; set; }
            public List<WYOutput> wyData { get; set; }
        }

        /// <summary>
        /// Builds an XLSX workbook with a summary sheet and a detail sheet. Each sheet gets a
        /// styled header row, followed by one data row per entry, and the workbook is returned as
        /// bytes.
        /// </summary>
        private byte[] GenXlsx(QueryResult result)
        {
            IWorkbook wb = new XSSFWorkbook();
            ICellStyle cellStyle = wb.CreateCellStyle();
            // cellStyleSum is the bold, filled and bordered style used for header cells. cellStyle
            // is the bordered, centred style used for data rows.
            ICellStyle cellStyleSum = wb.CreateCellStyle();
            cellStyleSum.FillForegroundColor = (short)57;
            cellStyleSum.FillPattern = FillPattern.SolidForeground;
            XSSFFont fontSum = (XSSFFont)wb.CreateFont();
            fontSum.FontHeightInPoints = 11;
            fontSum.IsBold = true;
            cellStyleSum.SetFont(fontSum);
            cellStyleSum.BorderTop = BorderStyle.Thin;
            cellStyleSum.BorderBottom = BorderStyle.Thin;
            cellStyleSum.BorderLeft = BorderStyle.Thin;
            cellStyleSum.BorderRight = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyleSum.Alignment = HorizontalAlignment.Center;
            //汇总
            var sheet1 = wb.CreateSheet("汇总");
            //表头
            string[] columnHeaders = new string[] {};
            columnHeaders = new string[] { "生产基地", "仓库", "物料编码", "组件规格", "最终等级", "功率等级", "客户", "块数"};
            var NPIRow = sheet1.CreateRow(0);
            for (int i = 0; i < columnHeaders.Length; i++)
            {
                var cell = NPIRow.CreateCell(i);
                cell.SetCellValue(columnHeaders[i]);
                cell.CellStyle = cellStyleSum;
            }
            // Each summary entry adds one row under the header, holding the factory alias in the
            // body style.
            foreach (var item in result.sumData)
            {
                sheet1.AddCells(new object[] { item.factory_alias }, cellStyle);
            }

            //明细
            var sheet2 = wb.CreateSheet("明细");
            //表头
            string[] columnHeaders2 = new string[] { };
            columnHeaders2 = new string[] { "生产基地", "仓库", "物料编码", "组件规格", "最终等级", "功率等级", "客户", "托盘号","组件序列号"};
            var NPIRow2 = sheet2.CreateRow(0);
            for (int i = 0; i < columnHeaders2.Length; i++)
            {
                var cell = NPIRow2.CreateCell(i);
                cell.SetCellValue(columnHeaders2[i]);
                cell.CellStyle = cellStyleSum;
            }
            // Each detail entry likewise adds one row holding its factory alias.
            foreach (var item in result.detailData)
            {
                sheet2.AddCells(new object[] { item.factory_alias}, cellStyle);
            }
            return wb.ToBytes();
        }
    }
}
