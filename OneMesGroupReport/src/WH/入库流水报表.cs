/*
 * Builds an inbound-flow report for one or more selected factories over an optional time window,
 * and saves it both as a JSON table and as an Excel workbook. Execute parses the task condition
 * and narrows the factory list to the requested keys or profiles. It then runs the same warehouse
 * query against each factory's database and rewrites each timestamp as display text. Pallet rows
 * are kept as detail and are also grouped, with their pallet quantities summed, into summary rows.
 * Both lists collect in one QueryResult, which GenXlsx turns into a summary sheet and a
 * pallet-detail sheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;
using One.MesGroup.Poly;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.HSSF.Extractor;
using NPOI.HPSF;

namespace One.MesGroup.Report.WH
{
    [Template("入库流水报表")]
    public class 入库流水报表 : TemplateBase
    {
        /// <summary>
        /// Query condition read from the task's JSON: factory keys or profiles to include, plus
        /// optional begin and end strings that must be parseable by Convert.ToDateTime.
        /// </summary>
        [Serializable]
        private class Input
        {
            public string[] FactoryId { get; set; }

            public string Begin { get; set; }

            public string End { get; set; }
        }

        /// <summary>
        /// One summary row per distinct group of detail rows; 入库数量 holds the summed pallet quantity
        /// as text, and profile comes from the factory rather than from the rows.
        /// </summary>
        [Serializable]
        private class Output
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string 料号 { get; set; }
            public string 品名 { get; set; }
            public string 仓库 { get; set; }
            public string 库位 { get; set; }
            public string 单据类型 { get; set; }
            public string 单据号 { get; set; }
            public string 工单 { get; set; }
            public string 入库时间 { get; set; }
            public string 入库数量 { get; set; }
        }

        /// <summary>
        /// One pallet row, filled from the query columns by their aliases; the query selects no
        /// profile column, and 入库时间 first holds the raw a._updated value before it is rewritten as
        /// display text.
        /// </summary>
        [Serializable]
        private class OriginData
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string 料号 { get; set; }    
            public string 品名 { get; set; }
            public string 仓库 { get; set; }
            public string 库位 { get; set; }
            public string 单据类型 { get; set; }
            public string 单据号 { get; set; }
            public string 托盘号 { get; set; }
            public string 工单 { get; set; }
            public int 托盘数量 { get; set; }
            public string 功率档 { get; set; }
            public string 电流档 { get; set; }
            public string 最终等级 { get; set; }
            public string 入库时间 { get; set; }
        }

        /// <summary>
        /// Single accumulator shared by all factories in the loop; it is serialized as the only
        /// element of a list into table.json and also passed to GenXlsx.
        /// </summary>
        private class QueryResult
        {
            public List<Output> sumData { get; set; }
            public List<OriginData> detailData { get; set; }
        }

        public override string Execute()
        {
            // A null result means the condition could not be read into Input, and a localized
            // error message is returned instead of a report.
            var cfg = Json.From(Task.Condition).Object<Input>(true);
            if (cfg == null)
            {
                return Lang.First(300040L, "查询条件无效。");
            }
            if (cfg.FactoryId == null || cfg.FactoryId.Length == 0)
            {
                return Lang.First(300041L, "未指定生产基地。");
            }
            // Extra SQL predicates appended to every factory's query; when neither bound is given
            // it stays empty and no time filter applies.
            var whereValue = "";
            var factories = Poly.ListFactory();
            if (cfg.FactoryId.NotEmpty())
            {
                var input = TextUtility.Distinct(cfg.FactoryId);
                if (cfg.Begin.NotEmpty())
                {
                    // Both bounds compare a._updated against Stamp() values and are inclusive; a
                    // Begin or End that cannot be parsed makes Convert.ToDateTime throw before any
                    // query runs.
                    whereValue += $"  and a._updated >= {Convert.ToDateTime(cfg.Begin).Stamp()} ";
                }
                if (cfg.End.NotEmpty())
                {
                    whereValue += $"  and a._updated <= {Convert.ToDateTime(cfg.End).Stamp()} ";
                }
                // A factory is kept when either its Key or its Profile appears in the requested
                // ids, so a caller may mix both kinds of id in one condition.
                factories = factories.Where(x => input.Contains(x.Key) || input.Contains(x.Profile)).ToArray();
            }
            var result = new QueryResult();
            result.detailData = new List<OriginData>();
            result.sumData = new List<Output>();
            var sjs = Poly.ListFactory();
            String query;
            foreach (var factory in factories)
            {
                // The factory alias is embedded as a literal column so every row carries its
                // factory name. Only applications with status '2' and flag '1' are read. Because
                // b._flag is also tested in WHERE, applications without an active pallet row are
                // dropped despite the left join. applyType Mes, WY and CG map to labels, and any
                // other type yields a null 单据类型.
                query = @"
                   SELECT  '" + factory.Alias + @"'as factory_alias,b.product_code as 料号,c.Description as 品名,b.warehouse_name as 仓库,b.location_name as 库位,a._updated as 入库时间,
                   case when a.applyType = 'Mes' then '生产入库' when a.applyType ='WY' then '委外入库'  when a.applyType ='CG' then '采购入库' END 单据类型,a.applyid as 单据号,b.pallet_nbr as 托盘号,b.pallet_qty as 托盘数量,b.workorder as 工单
                   ,b.power_grade as 功率档,b.current_grade as 电流档,b.final_grade as 最终等级
                   from wh_apply a
                   left join wh_pack_pallets b
                   on a.applyid = b.applyId and b._flag='1'
                   left join rm_material c
                   on b.product_code = c.Code
                   where a.status = '2' and a._flag ='1' and b._flag='1' "+ whereValue +"";

                // Factories without a warehouse database are skipped. A failed query throws
                // instead, which ends the whole report.
                using (var dbWh = Poly.WhDB(factory.Key))
                {
                    if (dbWh is null)
                        continue;
                    using (var reader = dbWh.Query(query))
                    {
                        if (!reader.Success)
                            throw new SqlException(reader);

                        if (reader.Rows < 1)
                            continue;

                        var datas = reader.Fill<OriginData>();

                        foreach (var item in datas)
                        {
                            // Converted before sorting and grouping, so the orderings below
                            // compare the display text, not the raw value.
                            item.入库时间 = ClockUtility.DateTime(item.入库时间).Lucid();
                        }

                        // Sorting happens per factory, so the combined list keeps the factories in
                        // loop order, each one newest first.
                        result.detailData.AddRange(datas.OrderByDescending(x => x.入库时间));
                        // Rows sharing item, name, warehouse, location, time, document type,
                        // document and work order collapse into one. For example, pallets of 30,
                        // 30 and 20 under the same key give 入库数量 "80". Because 入库时间 is part of the
                        // key, the same document written at different times gives separate rows.
                        var sumTemp = datas.GroupBy(x => new { x.料号, x.品名, x.仓库, x.库位, x.入库时间, x.单据类型, x.单据号, x.工单 }).Select(g => new Output {
                                profile = factory.Profile,
                                factory_alias = factory.Alias,
                                料号 = g.FirstOrDefault().料号,
                                品名 = g.FirstOrDefault().品名,
                                仓库 = g.FirstOrDefault().仓库,
                                库位 = g.FirstOrDefault().库位,
                                入库时间 = g.FirstOrDefault().入库时间,
                                单据类型 = g.FirstOrDefault().单据类型,
                                单据号 = g.FirstOrDefault().单据号,
                                工单 = g.FirstOrDefault().工单,
                                入库数量 = g.Sum(a => Convert.ToInt32(a.托盘数量)).ToString()
                            }).ToList();
                        Console.WriteLine(sumTemp);
                        result.sumData.AddRange(sumTemp.OrderByDescending(x => x.入库时间));
                    }
                }
            }

            if (result.detailData.IsNull())
            {
                return Lang.First(300035L, "没有数据。");
            }

            // File-name suffix: generation time, then the alias of each selected factory with no
            // parent key. For example, top-level factories A and B give 【time】【A】【B】.
            var suffix = $"【{DateTime.Now.Lucid()}】";
            foreach (var value in factories)
            {
                if (!value.ParentKey.NotEmpty())
                {
                    suffix += "【" + value.Alias; ;
                    suffix += "】";
                }
            }

            var json = Json.From(new List<QueryResult>() { result });

            SaveFile("table.json", json.ToString(false).Bytes(), false);
            SaveFile(Lang.First(300163L, "入库流水报表") + suffix + ".xlsx", GenXlsx(result), true);
            return null;
        }

        /// <summary>
        /// Builds an xlsx with two sheets sharing two styles: a bold, filled, bordered header style
        /// and a centred, bordered body style. On each sheet the header array and the value arrays
        /// passed to AddCells line up by position, so a column added to one must be added to the
        /// other.
        /// </summary>
        private byte[] GenXlsx(QueryResult result)
        {
            XSSFWorkbook wb = new XSSFWorkbook();
            ICellStyle style = wb.CreateCellStyle();
            ICellStyle firstRow_style = wb.CreateCellStyle();
            firstRow_style.FillForegroundColor = 57;
            firstRow_style.FillPattern = FillPattern.SolidForeground;
            XSSFFont font = (XSSFFont)wb.CreateFont();
            font.FontHeightInPoints = 11;
            font.IsBold = true;
            firstRow_style.SetFont(font);
            firstRow_style.BorderTop = BorderStyle.Thin;
            firstRow_style.BorderBottom = BorderStyle.Thin;
            firstRow_style.BorderLeft = BorderStyle.Thin;
            firstRow_style.BorderRight = BorderStyle.Thin;
            style.BorderTop = BorderStyle.Thin;
            style.BorderBottom = BorderStyle.Thin;
            style.BorderLeft = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.Alignment = HorizontalAlignment.Center;
            firstRow_style.Alignment = HorizontalAlignment.Center;
            //汇总sheet
            ISheet sheet = wb.CreateSheet(Lang.First(300143L, "汇总"));

            var header = new String[] {};

            // Ten headers matching the ten values per summary row below; the 日期 column shows 入库时间.
            header = new String[] { Lang.First(300009L, "基地"), Lang.First(300146L, "料号"), Lang.First(300147L, "品名"), Lang.First(300148L, "仓库"), Lang.First(300149L, "库位"), Lang.First(300150L, "单据类型"), Lang.First(300151L, "单据号"),
             Lang.First(300013L, "工单"), Lang.First(300120L, "日期"), Lang.First(300016L, "入库数量") };

            IRow firstRow = sheet.CreateRow(0);
            for (int i = 0; i < header.Length; i++)
            {
                ICell cell = firstRow.CreateCell(i);
                cell.SetCellValue(header[i]);
                cell.CellStyle = firstRow_style;
            }

            foreach (var obj in result.sumData)
            {
                sheet.AddCells(new object[] { obj.factory_alias,
                obj.料号,obj.品名, obj.仓库, obj.库位, obj.单据类型, obj.单据号,
             obj.工单, obj.入库时间, obj.入库数量
            }, style);
            }
            //明细sheet
            ISheet sheet2 = wb.CreateSheet(Lang.First(300144L, "托盘明细"));

            var header2 = new String[] { };

            // Fourteen headers matching the fourteen values per detail row; the last column,
            // labelled as a component count, carries 托盘数量.
            header2 = new String[] { Lang.First(300009L, "基地"), Lang.First(300146L, "料号"), Lang.First(300147L, "品名"), Lang.First(300148L, "仓库"), Lang.First(300149L, "库位"), Lang.First(300150L, "单据类型"), Lang.First(300151L, "单据号"),
             Lang.First(300013L, "工单"), Lang.First(300120L, "日期"), Lang.First(300069L, "托盘号"), Lang.First(300153L, "功率档"), Lang.First(300073L, "电流档"), Lang.First(300076L, "最终等级"), Lang.First(300159L, "组件数量") };

            IRow firstRow2 = sheet2.CreateRow(0);
            for (int i = 0; i < header2.Length; i++)
            {
                ICell cell = firstRow2.CreateCell(i);
                cell.SetCellValue(header2[i]);
                cell.CellStyle = firstRow_style;
            }

            foreach (var obj in result.detailData)
            {
                sheet2.AddCells(new object[] { obj.factory_alias,
                obj.料号,obj.品名, obj.仓库, obj.库位, obj.单据类型, obj.单据号,
             obj.工单, obj.入库时间, obj.托盘号,obj.功率档, obj.电流档, obj.最终等级,
             obj.托盘数量
            }, style);
            }

            // Returns the workbook serialized to bytes for SaveFile.
            return wb.ToBytes();

        }

    }
}
