/*
 * Reports rows of rm_other_stockin_entry joined to their rm_other_stockin bill, material type and
 * option labels, taken from the RM database of each requested factory. Execute filters them by
 * bill date and material code, tags each row with its factory alias and merges the rows without
 * sorting. The result is saved as JSON and, through GenXlsx, as a styled worksheet. The
 * worksheet's file name carries the date range, the factory aliases and the material code, cut to
 * 50 characters.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup.Report.RM
{
    [Template("原材料其他入库报表", null)]
    public class 原材料其他入库报表 : TemplateBase
    {
        /// <summary>
        /// Read from Task.Condition. FactoryId is required; StartTime, EndTime and MaterialCode add
        /// filters when they have content.
        /// </summary>
        class Input
        {
            /// <summary>
            /// 厂区
            /// </summary>
            public string[] FactoryId { get; set; }
            /// <summary>
            /// 起始时间。
            /// </summary>
            public string StartTime { get; set; }
            /// <summary>
            /// 结束时间。
            /// </summary>
            public string EndTime { get; set; }
            /// <summary>
            /// 仓库
            /// </summary>
            public string[] Stocks { get; set; }
            /// <summary>
            /// 物料编码
            /// </summary>
            public string MaterialCode { get; set; }
            /// <summary>
            /// 供应商
            /// </summary>
            public string[] Supplier { get; set; }
            /// <summary>
            /// 代采供应商
            /// </summary>
            public string[] AgentSupplierId { get; set; }
        }

        /// <summary>
        /// One entry row. Every property except FactoryAlias is filled by column name from the
        /// query, and FactoryAlias is set per factory in Execute.
        /// </summary>
        class Output
        {
            /// <summary>
            /// 厂区别名
            /// </summary>
            public string FactoryAlias { get; set; }
            /// <summary>
            /// 单据号
            /// </summary>
            public string bill_no { get; set; }
            /// <summary>
            /// 单据日期
            /// </summary>
            public string bill_date { get; set; }
            /// <summary>
            /// 单据类型
            /// </summary>
            public string bill_type_desc { get; set; }
            /// <summary>
            /// 业务类型
            /// </summary>
            public string business_type_desc { get; set; }
            /// <summary>
            /// 操作人员
            /// </summary>
            public string operator_name { get; set; }
            /// <summary>
            /// 收货部门
            /// </summary>
            public string receive_dept_name { get; set; }
            /// <summary>
            /// 批次号
            /// </summary>
            public string batch_no { get; set; }
            /// <summary>
            /// 物料编码
            /// </summary>
            public string material_code { get; set; }
            /// <summary>
            /// 物料类别
            /// </summary>
            public string material_type { get; set; }
            /// <summary>
            /// 规格型号
            /// </summary>
            public string specification { get; set; }
            /// <summary>
            /// 仓库
            /// </summary>
            public string stock_name { get; set; }
            /// <summary>
            /// 库位
            /// </summary>
            public string stock_loc_name { get; set; }
            /// <summary>
            /// 需求数量
            /// </summary>
            public double receivable_qty { get; set; }
            /// <summary>
            /// 主数量
            /// </summary>
            public double stockin_qty { get; set; }
            /// <summary>
            /// 辅数量
            /// </summary>
            public double cast_stockin_qty { get; set; }
            /// <summary>
            /// 计量单位
            /// </summary>
            public string unit { get; set; }
            /// <summary>
            /// 辅单位
            /// </summary>
            public string castunit { get; set; }
            /// <summary>
            /// 换算率
            /// </summary>
            public string vchangerate { get; set; }
            /// <summary>
            /// 供应商
            /// </summary>
            public string supplier { get; set; }
            /// <summary>
            /// 保质期
            /// </summary>
            public string quality_keep { get; set; }
        }

        /// <summary>
        /// Doubles single quotes so the material code stays inside its SQL string literal; null
        /// passes through as null.
        /// </summary>
        private static string QuoteText(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Returns a message on an unreadable condition, a missing factory or no rows, and null
        /// once both files are saved.
        /// </summary>
        public override string Execute()
        {
            var form = Apewer.Json.From(Task.Condition).Object<Input>(true);

            if (form == null) return ("系统错误：查询条件无效。");

            if (form.FactoryId.IsEmpty()) return ("没有指定厂区。");

            var logs = new List<Output>();

            var departments = Poly.Business.GetDepartment();

            // Factories that do not resolve, have no RM database name or whose source is
            // unavailable are skipped without a message.
            foreach (var factoryId in form.FactoryId)
            {
                var factory = Poly.GetFactoryByProfile(factoryId);

                if (factory && !factory.RmDB.IsEmpty())
                {
                    var db = Poly.GetSource(factory.RmDB);

                    if (db)
                    {
                        var wheres = new List<string>();

                        // 起始时间。
                        if (form.StartTime.NotEmpty())
                        {
                            var dateTime = Apewer.ClockUtility.Parse(form.StartTime);
                            // The bound is formatted date-time text compared with b.bill_date, not
                            // a stamp; an unparsable StartTime adds no bound.
                            if (dateTime != null) { wheres.Add(string.Concat("b.bill_date >= '", dateTime.Value.Lucid(true, true, true, true), "'")); }
                        }

                        // 结束时间。
                        if (form.EndTime.NotEmpty())
                        {
                            var dateTime = Apewer.ClockUtility.Parse(form.EndTime);
                            // Exclusive upper bound; with the inclusive start, a range from one
                            // midnight to the next covers exactly that day.
                            if (dateTime != null) { wheres.Add(string.Concat("b.bill_date < '", dateTime.Value.Lucid(true, true, true, true), "'")); }
                        }
                        // 物料编码
                        if (form.MaterialCode.NotEmpty()) { form.MaterialCode = form.MaterialCode.Replace(" ", ""); wheres.Add("a.material_code like '%" + QuoteText(form.MaterialCode) + "%'"); }

                        // The SQL already has a where clause with the two _flag conditions, so
                        // filters are appended with a leading and. Example: a MaterialCode of AB
                        // gives " and a.material_code like '%AB%'"; with no filters the text is
                        // empty.
                        var where = wheres.Count < 1 ? "" : $"{" and "}{string.Join(" and ", wheres)}";

                        // 查询语句
                        var sql = $@"
                   select 
                    b.bill_no,
                    b.bill_date,
                    CASE b.bill_type
	                    WHEN 0 THEN '其他入库'
	                    WHEN 1 THEN '采购入库'
	                    WHEN 2 THEN '资产入库'
	                    ELSE ''
                    END bill_type_desc,
                    d.Remark  as business_type_desc,
                    b.operator_name,
                    e.Remark  as receive_dept_name,
                    a.batch_no,
                    a.material_code,
                    c.Name as material_type,
                    a.specification,
                    a.stock_name,
                    a.stock_loc_name,
                    a.receivable_qty,
                    a.stockin_qty,
                    a.cast_stockin_qty,
                    a.unit,
                    a.castunit,
                    a.vchangerate,
                    a.supplier,
                    CASE a.quality_keep_unit
	                    WHEN 'year' THEN CONVERT(VARCHAR,a.quality_keep_number)   + '年'
	                    WHEN 'month' THEN CONVERT(VARCHAR,a.quality_keep_number)   + '月'
	                    WHEN 'day' THEN CONVERT(VARCHAR,a.quality_keep_number)   + '天'
	                    WHEN 'hour' THEN CONVERT(VARCHAR,a.quality_keep_number)   + '小时'
	                    ELSE ''
                    END quality_keep
                    from rm_other_stockin_entry a 
                    left join rm_other_stockin b on a.parent_key = b._key
                    left join rm_material_type c on a.material_typeid = c._key
                    left join rm_options d on b.business_type = d._key
                    left join rm_options e on b.receive_dept = e._key
                    where b._flag = 1 and a._flag = 1
                    {where}";

                        // The query above turns bill_type 0, 1 and 2 into text labels and any
                        // other value into empty text. It builds quality_keep by appending a unit
                        // suffix to quality_keep_number, e.g. 6 with unit month gives 6月; any
                        // other unit gives empty text.
                        using (var connect = db.Connect())
                        {
                            var result = connect.Query<Output>(sql);

                            if (result.IsEmpty()) continue;

                            foreach (var item in result)
                            {
                                // The query returns no factory column, so the alias is stamped
                                // here to tell factories apart in the merged list.
                                item.FactoryAlias = factory.Alias;
                            }

                            logs.AddRange(result);
                        }
                    }
                }
            }

            // Nothing sorts the rows, so they stay in factory order, then query order. An empty
            // result writes no files.
            if (logs.Count < 1) return ("无记录。");

            var name = $"【{ Apewer.ClockUtility.DateTime(form.StartTime).Lucid(true)}-{ Apewer.ClockUtility.DateTime(form.EndTime).Lucid(true)}】";

            // GetFactoryByProfile is used again here; because of ?., a factory that does not
            // resolve still adds an empty 【】 pair.
            foreach (var factoryid in form.FactoryId)
            {
                var factory = Poly.GetFactoryByProfile(factoryid);
                name += $"【{factory?.Alias}";
                name += $"】";
            }
            // This is the space-stripped code, since rows exist only if the loop built the filter
            // for at least one factory.
            if (form.MaterialCode.NotEmpty()) { name += $"【{form.MaterialCode}】"; }
            // Keeps the first 50 characters, which can drop later aliases, the material code or a
            // closing 】.
            if (name.Length > 50) { name = name.Substring(0, 50); }

            // JSON
            var json = Apewer.Json.From(logs, false);

            // XLSX
            var xlsx = GenXlsx(logs);

            // Only the XLSX name carries the suffix; the two calls differ in their final SaveFile
            // flag.
            SaveFile("原材料其他入库报表.json", json.ToString().Bytes(), false);
            SaveFile($"原材料其他入库报表{name}.xlsx", xlsx, true);

            return null;
        }
        /// <summary>
        /// Builds one sheet with 21 titles in row 0 and one row per entry. The AddCells array must
        /// match titles by position, and its order differs from the Output declaration; for
        /// example, stock and location come after the conversion rate.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            var document = new NPOI.XSSF.UserModel.XSSFWorkbook();

            // Data cells get thin borders and centered text only; titleStyle adds a solid fill and
            // a bold 11-point font on top of the same borders.
            var borderStyle = document.CreateCellStyle();

            var titleStyle = document.CreateCellStyle();
            titleStyle.FillForegroundColor = 57;
            titleStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            var titleFont = (NPOI.XSSF.UserModel.XSSFFont)document.CreateFont();
            titleFont.FontHeightInPoints = 11;
            titleFont.IsBold = true;
            titleStyle.SetFont(titleFont);
            titleStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            titleStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            titleStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            titleStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            titleStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            borderStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            borderStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            borderStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            borderStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            borderStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

            var sheet = document.CreateSheet("sheet1");

            var titles = new string[] { "生产基地", "单据号", "单据日期", "单据类型", "业务类型", "操作人员", "收货部门", "批次号", "物料编码", "物料类别", "规格型号", "应收数量", "实收数量", "辅数量", "单位", "辅单位", "换算率", "仓库", "库位", "供应商", "保质期", };

            var titlerow = sheet.CreateRow(0);

            for (int i = 0; i < titles.Length; i++)
            {
                var cell = titlerow.CreateCell(i);
                cell.SetCellValue(titles[i]);
                cell.CellStyle = titleStyle;
            }

            foreach (var item in list)
            {
                // receivable_qty, stockin_qty and cast_stockin_qty go in as double under the
                // titles 应收数量, 实收数量 and 辅数量; everything else is text.
                sheet.AddCells(new object[] { item.FactoryAlias, item.bill_no, item.bill_date, item.bill_type_desc, item.business_type_desc, item.operator_name, item.receive_dept_name, item.batch_no, item.material_code, item.material_type, item.specification, item.receivable_qty, item.stockin_qty, item.cast_stockin_qty, item.unit, item.castunit, item.vchangerate, item.stock_name, item.stock_loc_name, item.supplier, item.quality_keep }, borderStyle);
            }

            return document.ToBytes();
        }
    }
}
