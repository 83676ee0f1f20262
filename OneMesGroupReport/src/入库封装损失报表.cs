/*
 * Builds the packing-loss report. It reads begin and end times, factory profiles, workshop areas
 * and a material code from the task condition. Each factory's database is queried for module
 * packing totals grouped by material, size, work order and cell power, and the results are saved
 * as a JSON dump and a styled xlsx file. Execute drives the flow, QueryDSD yields one Response per
 * group, and GenerateXlsx writes a header plus one row per Response. Theoretical power, actual
 * power and decline rate are computed on Response each time they are read, never stored.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report
{
    /// <summary>
    /// 入库封装损失报表。
    /// </summary>
    [Template("入库封装损失报表")]
    public class 入库封装损失报表 : TemplateBase
    {
        /// <summary>
        /// 执行这个模板任务。
        /// </summary>
        public override string Execute()
        {
            // 获取查询条件。
            var condition = Apewer.Json.From(Task.Condition).Object<Condition>();
            // Returned strings become the task's message; the null at the end signals success.
            if (condition == null) return "查询条件无效。";

            // 解析起始时间。
            var begin = Apewer.ClockUtility.Parse(condition.Begin);
            // 解析结束时间。
            var end = Apewer.ClockUtility.Parse(condition.End);
            // 没有起始时间时返回。
            if (begin == null) return "没有指定起始时间。";
            // 没有结束时间时返回。
            if (end == null) return "没有指定结束时间。";
            // 获取工厂。
            var factories = Poly.GetFactoriesByProfile(condition.Factories);
            // An empty profile selection falls back to all factories, and only factories with a
            // configured database are then kept.
            if (factories.IsEmpty()) factories = Poly.ListFactory();
            factories = factories.FindAll((Poly.Factory x) => x.PolyDB.NotEmpty());
            // If no factory is left after filtering, nothing can be queried.
            if (factories.Select(x => x.Profile).ToArray().IsEmpty()) return "没有指定厂区";
            // 要返回的记录。
            var result = new List<Response>();
            // 遍历工厂。
            foreach (Poly.Factory factory in factories)
            {
                // 具有数据库的工厂。
                if (!factory.PolyDB.IsEmpty())
                {
                    // The source is tested through its boolean conversion before connecting; a
                    // false value skips the factory silently.
                    var source = Poly.GetSource(factory.PolyDB);
                    if (source)
                    {
                        using (var client = source.Connect())
                        {
                            // 获取记录。
                            var records = QueryDSD(factory, client, begin.Value.Stamp(), end.Value.Stamp(), condition.Areas, condition.MaterialCode);
                            // Times are passed as stamps and compared with the stored pack stamp;
                            // QueryDSD returns nothing when begin is not before end.
                            if (records.Count > 0) result.AddRange(records);
                        }
                    }
                }
            }

            // 没有记录时返回。
            if (result.Count == 0) return "无数据";

            // The name tail starts with the bracketed date range, formatted from the raw condition
            // strings.
            var tail = "【" + Apewer.ClockUtility.DateTime(condition.Begin).Lucid(true, false, false, false) + "-" + Apewer.ClockUtility.DateTime(condition.End).Lucid(true, false, false, false) + "】";
            foreach (var fac in factories)
            {
                // Only factories with an empty parent key add their alias to the name; factories
                // with a parent key are left out.
                if (!fac.ParentKey.NotEmpty())
                {
                    tail += "【" + fac.Alias;
                    tail += "】";
                }
            }
            // 文件名最大50个字符
            if (tail.Length > 50)
                tail = tail.Substring(0, 50);
            

            // 保存 Json。
            SaveFile("入库封装损失报表.json", Apewer.Json.From(result, false).ToString().Bytes(), false);
            // Building the workbook reads the derived power properties, so a bad cell power value
            // throws here, after the JSON file is already saved.
            SaveFile("入库封装损失报表" + tail + ".xlsx", GenerateXlsx(result), true);
            return null;
        }

        byte[] GenerateXlsx(List<Response> list)
        {
            XSSFWorkbook xlsx = new XSSFWorkbook();
            // Two styles are made: a bordered, centered one for data and a bordered, centered,
            // bold, filled one for the header.
            var styleNews = xlsx.CreateCellStyle();
            var styleHead = xlsx.CreateCellStyle();
            styleHead.FillForegroundColor = (short)57;
            styleHead.FillPattern = FillPattern.SolidForeground;
            var font = (XSSFFont)xlsx.CreateFont();
            font.FontHeightInPoints = 11;
            font.IsBold = true;
            styleHead.SetFont(font);
            styleHead.BorderTop = BorderStyle.Thin;
            styleHead.BorderBottom = BorderStyle.Thin;
            styleHead.BorderLeft = BorderStyle.Thin;
            styleHead.BorderRight = BorderStyle.Thin;
            styleNews.BorderTop = BorderStyle.Thin;
            styleNews.BorderBottom = BorderStyle.Thin;
            styleNews.BorderLeft = BorderStyle.Thin;
            styleNews.BorderRight = BorderStyle.Thin;
            styleNews.Alignment = HorizontalAlignment.Center;
            styleHead.Alignment = HorizontalAlignment.Center;
            var sheet = xlsx.CreateSheet("入库封装损失报表");
            // Header order must match the value order passed to AddCells below; col maps each
            // header to the same column index.
            var head = new string[] { "基地名称", "物料编码", "单片功率", "规格型号", "工单", "入库组件数", "理论功率", "实际功率", "衰减率" };
            var col = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
            IRow rowHead = sheet.CreateRow(0);
            for (var cellIndex = 0; cellIndex < head.Length; cellIndex++)
            {
                var cell1 = rowHead.CreateCell(col[cellIndex]);
                cell1.SetCellValue(head[cellIndex]);
                cell1.CellStyle = styleHead;
            }
            foreach (var item in list)
            {
                // Each Response becomes one row below the header, and the derived
                // TheoreticalPower, ActualPower and DeclineRate are evaluated here.
                sheet.AddCells(new object[] { item.FactoryName, item.MaterialCode, item.CellUop, item.Size, item.WorkOrder, item.SerialCount, item.TheoreticalPower, item.ActualPower, item.DeclineRate}, styleNews);
            }
            return xlsx.ToBytes();
        }

        /// <summary>
        /// 查询库房削封数据库。
        /// <para>begin 应小于 end；如果不满足，则直接返回一个空集合。</para>
        /// </summary>
        /// <param name="dbClient">套版位置数据库 "mes_report" 的客户端。</param>
        /// <param name="begin">起始入库时间。</param>
        /// <param name="end">结束入库时间。</param>
        /// <param name="factory">工厂。</param>
        /// <param name="areas">车间仓库号。</param>
        /// <returns>查询结果。</returns>
        List<Response> QueryDSD(Poly.Factory factory, Apewer.Source.IDbClient dbClient, long begin, long end, string[] areas, string materialCode)
        {
            // An empty or reversed time range returns no rows without touching the database.
            if (begin >= end) return new List<Response>();
            if (dbClient == null) throw new System.ArgumentNullException("dbClient", "数据库 mes_report 的客户端无效。");
            var AreaSql = "";
            // Optional filters are added as SQL fragments with single quotes doubled, e.g.
            // material O'K becomes 'O''K'.
            if (materialCode.NotEmpty())
            {
                AreaSql += "AND s.cell_part = '" + materialCode.Replace("'", "''") + "'";
            }
            if (areas != null && areas.Length != 0)
            {
                // Null area codes become empty strings; each code is quoted and joined into one IN
                // list.
                AreaSql += "AND w.wo_area_code IN (" + string.Join(",", areas.Select(x => "'" + (x ?? "").Replace("'", "''") + "'")) + ")";
            }
            // Both time bounds are exclusive, so a module packed exactly at begin or end is left
            // out. Size falls back to spec when it is an empty string, and each group gets the
            // module count, the maximum cell count and the summed pmax.
            var sql = $@"SELECT s.cell_part AS '物料编码',CASE 
	                        WHEN s.cell_size = '' THEN s.cell_spec
	                        ELSE s.cell_size
                        END
                         AS '规格型号',s.wo_code AS '工单',COUNT(s.serial_nbr) AS '组件数量',s.cell_uop AS '单片功率',MAX(p.prd_cells) AS '片数',SUM(s.iv_pmax) AS '总功率' 
                        FROM [dbo].[serial] s
                        LEFT JOIN [dbo].[product] p ON p.prd_code = s.prd_code
                        Left Join [dbo].[workorder] w ON w.wo_code = s.wo_code
                        WHERE s.serial_pack_stamp > {begin} and s.serial_pack_stamp < {end} {AreaSql}
                        GROUP BY s.cell_part,s.cell_size,s.cell_spec,s.wo_code,s.cell_uop";
            var result = new List<Response>();
            using (var table = dbClient.Query(sql))
            {
                // A failed query throws with the table's result instead of returning partial data.
                if (!table.Success) throw new One.SqlException(table);
                // Each grouped row becomes one Response tagged with the factory alias.
                for (var i = 0; i < table.Rows; i++)
                {
                    var response = new Response();
                    response.MaterialCode = table.Text(i, "物料编码");
                    response.CellUop = table.Text(i, "单片功率");
                    response.Size = table.Text(i, "规格型号");
                    response.WorkOrder = table.Text(i, "工单");
                    response.SerialCount = table.Int32(i, "组件数量");
                    response.CellNumber = table.Int32(i, "片数");
                    response.PowerTotal = table.Double(i, "总功率");
                    response.FactoryName = factory.Alias;
                    result.Add(response);
                }
            }
            return result;
        }

        /// <summary>
        /// One grouped report line. QueryDSD fills the stored properties, and the last three are
        /// recomputed on every read.
        /// </summary>
        private class Response
        {
            public string FactoryName { get; set; }
            public string MaterialCode { get; set; }
            public string CellUop { get; set; }
            public string Size { get; set; }
            public string WorkOrder { get; set; }
            public int SerialCount { get; set; }
            public int CellNumber { get; set; }
            public double PowerTotal { get; set; }
            public double TheoreticalPower
            {
                get
                {
                    try
                    {
                        // Example: CellUop "5.5" and CellNumber 144 give 5.5 × 144 / 2 = 396. Any
                        // failure, such as a non-numeric CellUop, is rethrown as
                        // InvalidOperationException.
                        return System.Math.Round(double.Parse(CellUop) * CellNumber / 2d, 4);
                    }
                    catch (System.Exception)
                    {
                        throw new System.InvalidOperationException("电池片单片功率数据维护异常。");
                    }
                }
            }
            public double ActualPower
            {
                get
                {
                    // Example: PowerTotal 7840.8 over 20 modules gives 392.04.
                    return System.Math.Round(PowerTotal / SerialCount, 4);
                }
            }
            public string DeclineRate
            {
                get
                {
                    // Uses the already rounded powers. Example: 1 − 392.04 / 396 = 0.01, times
                    // 100, formats as "1%".
                    return System.Math.Round((1d - ActualPower / TheoreticalPower) * 100d, 2).ToString() + "%";
                }
            }
        }

        /// <summary>
        /// Shape of the task condition JSON. Begin and End are strings parsed later, and empty
        /// Factories or Areas impose no restriction.
        /// </summary>
        private class Condition
        {
            public string Begin { get; set; }
            public string End { get; set; }
            public string[] Factories { get; set; }
            public string[] Areas { get; set; }
            public string MaterialCode { get; set; }
        }

    }
}
