/*
 * Builds an outbound stock flow report from a JSON condition holding factory ids and an optional
 * date range. Each selected factory's warehouse database is queried for two kinds of outbound
 * records combined with UNION ALL: standard sales shipments and other stock-outs, each row being
 * one pallet. The rows are kept as detail lines and also grouped into summary lines whose quantity
 * is the sum of pallet quantities. Both lists go into one QueryResult, which is saved as
 * table.json and rendered by GenXlsx into a two-sheet workbook.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.WH
{
    [Template("出库流水报表")]
    public class 出库流水报表 : TemplateBase
    {
        /// <summary>
        /// On success the output is delivered through SaveFile and null is returned. On bad input
        /// or when nothing was found, the localized message is returned as the result instead of an
        /// exception being thrown.
        /// </summary>
        public override string Execute()
        {
            // 参数
            var input = Json.From(Task.Condition).Object<Input>();
            if (input == null) return Lang.First(300040, "查询条件无效。");
            // An empty factory list is rejected here, before any database work starts.
            if (input.FactoryId == null || input.FactoryId.Length == 0) return Lang.First(300041, "未指定生产基地。");

            // 条件。
            var conditionBegin = string.Empty;
            var factories = Poly.ListFactory();
            if (input.FactoryId.NotEmpty())
            {
                // Duplicate ids are removed. Each remaining id may match either a factory's Key or
                // its Profile (see the filter below).
                var ids = TextUtility.Distinct(input.FactoryId);
                // Begin and End are parsed with Convert.ToDateTime, which throws on unparseable
                // text. They are turned into stamps because _updated is compared numerically, and
                // both bounds are inclusive. The same fragment is inserted into both halves of the
                // UNION, which is why both halves alias their header table as a.
                if (input.Begin.NotEmpty()) conditionBegin += $"  and a._updated >= {Convert.ToDateTime(input.Begin).Stamp()} ";
                if (input.End.NotEmpty()) conditionBegin += $"  and a._updated <= {Convert.ToDateTime(input.End).Stamp()} ";
                // For example, ids ["A"] keep only factories whose Key or Profile is "A". Ids that
                // match nothing are ignored, so if none match, the loop runs zero times and the
                // no-data message is returned.
                factories = factories.Where(x => ids.Contains(x.Key) || ids.Contains(x.Profile)).ToArray();
            }

            // 冗余字段用于分组
            var result = new QueryResult();
            result.detailData = new List<OriginData>();
            result.sumData = new List<Output>();
            Poly.ListFactory();
            // Each factory is queried on its own connection, and its rows are appended to the
            // shared result in factory order.
            foreach (var factory in factories)
            {
                // 获取数据。
                var sql = $@"
                  SELECT '{factory.Alias}'as factory_alias,c.product_code as 料号,d.Description as 品名,a.code as 单据号,a._updated as 出库日期,c.warehouse_name as 仓库,c.location_name as 库位,
                  '标准销售' as 单据类型,c.workorder as 工单,c.pallet_qty as 托盘数量,c.power_grade as 功率档,c.current_grade as 电流档,c.final_grade as 最终等级,c.pallet_nbr as 托盘号 FROM
                  wh_container a
                  LEFT JOIN wh_combine b
                  on a._key = b.container_key and b._flag = '1'
                  left join wh_pack_pallets c
                  on b.pallet_key = c._key and c._flag='1'
                  LEFT JOIN rm_material d
                  on c.product_code = d.Code
                  where a.status = '3' and a._flag = '1' and c.product_code is not null {conditionBegin}
                  union all--拼接-其他出库
                  SELECT '{factory.Alias}'as factory_alias,c.product_code as 料号,d.Description as 品名,a.bill_no as 单据号,a._updated as 出库日期,c.warehouse_name as 仓库,c.location_name as 库位,
                  '其他出' as 单据类型,c.workorder as 工单,c.pallet_qty as 托盘数量,c.power_grade as 功率档,c.current_grade as 电流档,c.final_grade as 最终等级,c.pallet_nbr as 托盘号 FROM
                  wh_other_stockout a
                  LEFT JOIN wh_other_stockout_entry b
                  on a._key = b.parent_key and b._flag = '1'
                  left join wh_pack_pallets c
                  on b.pallet_key = c._key and c._flag='1'
                  LEFT JOIN rm_material d
                  on c.product_code = d.Code
                  where a.status = '2' and a._flag = '1' and c.product_code is not null {conditionBegin}";
                using (var client = Poly.WhDB(factory.Key))
                {
                    // A factory with no available connection is skipped without any message.
                    if (client == null) continue;
                    using (var query = client.Query(sql))
                    {
                        // A failed query throws and aborts the whole report, discarding rows
                        // already collected from earlier factories.
                        if (!query.Success) throw new SqlException(query);
                        if (query.Rows < 1) continue;

                        // 数据。
                        var data = query.Fill<OriginData>();
                        // The raw stamp is replaced by display text before grouping. Grouping and
                        // sorting therefore work on the formatted string, not on the number.
                        foreach (var item in data) item.出库日期 = ClockUtility.DateTime(item.出库日期).Lucid();
                        // The sort is a string comparison and applies only within this factory's
                        // rows, not across factories.
                        result.detailData.AddRange(data.OrderByDescending(x => x.出库日期));

                        // 汇总
                        var sumData = data.GroupBy(x => new { x.料号, x.品名, x.仓库, x.库位, x.出库日期, x.单据类型, x.单据号, x.工单 }).Select(g => new Output
                        {
                            profile = factory.Profile,
                            factory_alias = factory.Alias,
                            料号 = g.FirstOrDefault().料号,
                            品名 = g.FirstOrDefault().品名,
                            仓库 = g.FirstOrDefault().仓库,
                            库位 = g.FirstOrDefault().库位,
                            出库日期 = g.FirstOrDefault().出库日期,
                            单据类型 = g.FirstOrDefault().单据类型,
                            单据号 = g.FirstOrDefault().单据号,
                            工单 = g.FirstOrDefault().工单,
                            出库数量 = g.Sum(a => Convert.ToInt32(a.托盘数量)).ToString()
                        }).ToList();
                        Console.WriteLine(sumData);
                        // Rows sharing all eight grouping fields become one summary line. For
                        // example, two pallets of 30 and 31 with the same bill, date, location and
                        // work order give 出库数量 "61". Profile and alias are taken from the factory,
                        // not from the rows.
                        result.sumData.AddRange(sumData.OrderByDescending(x => x.出库日期));
                    }
                }
            }
            // This check runs only after every factory has been queried.
            if (result.detailData.IsNull()) return Lang.First(300035, "没有数据。");

            // 文件 xlsx
            var fileName = $"【{DateTime.Now.Lucid()}】";
            // Only factories with an empty ParentKey add their alias, so two such factories A and
            // B give a name like 【time】【A】【B】.
            foreach (var item in factories) if (!item.ParentKey.NotEmpty()) { fileName += $"【{item.Alias}"; fileName += "】"; }
            // The single result is wrapped in a list before being serialized.
            var json = Json.From(new List<QueryResult>() { result }).ToString();
            SaveFile($"table.json", json.Bytes());
            SaveFile($"{Lang.First(300189, "出库流水报表")}{fileName}.xlsx", GenXlsx(result), true);
            return null;
        }

        /// <summary>
        /// Writes a summary sheet and a detail sheet, each with a styled header in row 0 followed
        /// by one row per record, and returns the workbook as bytes.
        /// </summary>
        private byte[] GenXlsx(QueryResult result)
        {
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var normalCellStyle = book.CreateCellStyle();
            var titleCellStyle = book.CreateCellStyle();
            // Header cells get a solid sea-green fill, a bold 11-point font, thin borders and
            // centered text. Body cells get the same borders and alignment but no fill.
            titleCellStyle.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
            titleCellStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            var font = (NPOI.XSSF.UserModel.XSSFFont)book.CreateFont();
            font.FontHeightInPoints = 11;
            font.IsBold = true;
            titleCellStyle.SetFont(font);
            titleCellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            titleCellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            titleCellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            titleCellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            normalCellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            normalCellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            normalCellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            normalCellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            normalCellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            titleCellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            //汇总
            var sumSheet = book.CreateSheet(Lang.First(300143, "汇总"));
            var colSum = new string[] { };
            // The header order must match the value order passed to AddCells below. The date
            // column comes after 工单 here, unlike the property order in the data classes.
            colSum = new string[] { Lang.First(300001, "基地"), Lang.First(300146, "料号"), Lang.First(300147, "品名"), Lang.First(300148, "仓库"), Lang.First(300149, "库位"), Lang.First(300150, "单据类型"), Lang.First(300151, "单据号"), Lang.First(300013, "工单"), Lang.First(300120, "日期"), Lang.First(300188, "出库数量") };
            var sumRow = sumSheet.CreateRow(0);
            for (int i = 0; i < colSum.Length; i++)
            {
                var cell = sumRow.CreateCell(i);
                cell.SetCellValue(colSum[i]);
                cell.CellStyle = titleCellStyle;
            }
            foreach (Output data in result.sumData)
            {
                // Each summary line adds one row in the same ten-column order as the header.
                sumSheet.AddCells(new object[] { data.factory_alias, data.料号, data.品名, data.仓库, data.库位,data.单据类型,data.单据号,data.工单, data.出库日期, data.出库数量 }, normalCellStyle);
            }

            //明细
            var detailSheet = book.CreateSheet(Lang.First(300187, "明细"));
            {
                var colDetail = new string[] { };
                {
                    // The last header, 组件数量, is filled from 托盘数量 in the row values below.
                    colDetail = new string[] { Lang.First(300001, "基地"), Lang.First(300146, "料号"), Lang.First(300147, "品名"), Lang.First(300148, "仓库"), Lang.First(300149, "库位"), Lang.First(300150, "单据类型"), Lang.First(300151, "单据号"), Lang.First(300013, "工单"), Lang.First(300120, "日期"), Lang.First(300069, "托盘号"), Lang.First(300153, "功率档"), Lang.First(300073, "电流档"), Lang.First(300076, "最终等级"), Lang.First(300159, "组件数量") };
                    var row = detailSheet.CreateRow(0);
                    for (int i = 0; i < colDetail.Length; i++)
                    {
                        var cell = row.CreateCell(i);
                        cell.SetCellValue(colDetail[i]);
                        cell.CellStyle = titleCellStyle;
                    }
                    foreach (OriginData data in result.detailData)
                    {
                        detailSheet.AddCells(new object[] { data.factory_alias, data.料号, data.品名, data.仓库, data.库位,data.单据类型, data.单据号,data.工单, data.出库日期,data.托盘号,data.功率档,data.电流档,data.最终等级, data.托盘数量 }, normalCellStyle);
                    }
                    // The workbook is returned from inside the detail sheet's nested blocks, after
                    // both sheets are filled.
                    return book.ToBytes();
                }
            }
        }

        #region 输入输出

        // 输入。
        [Serializable]
        private class Input
        {
            /// <summary>
            /// These ids are matched against a factory's Key or Profile. A null or empty array
            /// makes Execute return an error message.
            /// </summary>
            public string[] FactoryId { get; set; }
            /// <summary>
            /// Optional. It must be text that Convert.ToDateTime can parse.
            /// </summary>
            public string Begin { get; set; }
            public string End { get; set; }
        }

        // 输出。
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
            public string 出库日期 { get; set; }
            /// <summary>
            /// This holds the summed pallet quantity, stored as text.
            /// </summary>
            public string 出库数量 { get; set; }
        }

        // 输出。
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
            /// <summary>
            /// This is summed per group to produce 出库数量, and it is also written as the detail
            /// sheet's last column.
            /// </summary>
            public int 托盘数量 { get; set; }
            public string 功率档 { get; set; }
            public string 电流档 { get; set; }
            public string 最终等级 { get; set; }
            public string 出库日期 { get; set; }
        }

        // 汇总
        private class QueryResult
        {
            /// <summary>
            /// Both lists are created in Execute before any factory is queried, so they are never
            /// null when filled or written.
            /// </summary>
            public List<Output> sumData { get; set; }
            public List<OriginData> detailData { get; set; }
        }

        #endregion
    }
}
