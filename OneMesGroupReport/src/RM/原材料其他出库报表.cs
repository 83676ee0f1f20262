/*
 * Builds a report of posted raw-material other-stockout entries across the chosen factories and
 * saves it as JSON and as an xlsx workbook. Execute parses the query condition, loads the supplier
 * and department lists once, then for each factory builds a filtered SQL query against its RM
 * database and fills in agent supplier and missing department names. It then builds a file-name
 * suffix from the time range, factory aliases, stock names read from each warehouse database and
 * the material code. GenXlsx renders the rows, and Execute returns null on success or a message
 * string when there is nothing to report.
 */
using System;
using System.Collections.Generic;
using Apewer;
using One;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using One.Wms;
using System.Linq;

namespace One.MesGroup.Report.RM
{
    [Template("原材料其他出库报表")]
    public class 原材料其他出库报表 : TemplateBase
    {
        /// <summary>
        /// Shape of the JSON in Task.Condition; FactoryId must be non-empty, while the time, stock
        /// and material filters are optional.
        /// </summary>
        class Input
        {
            public string[] FactoryId { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
            public string[] Stocks { get; set; }
            public string MaterialCode { get; set; }
            public string[] Supplier { get; set; }
            public string[] AgentSupplierId { get; set; }
        }
        /// <summary>
        /// One row per stockout entry, with properties named after the column aliases the SQL
        /// selects; AgentSupplierName is not selected and is filled in after the query.
        /// </summary>
        class Output
        {
            public string FactoryAlias { get; set; }
            public long Created { get; set; }
            /// <summary>
            /// Formats the Created stamp as date and time with seconds for the spreadsheet's
            /// creation-time column.
            /// </summary>
            public string CreatedTime { get { return Created.DateTime().Lucid(true, time: true, second: true); } }
            public string bill_no { get; set; }
            public string bill_date { get; set; }
            public string bill_type_desc { get; set; }
            public string business_type_desc { get; set; }
            public string department_code { get; set; }
            public string department { get; set; }
            public string pick_user { get; set; }
            public string pick_user_nick { get; set; }
            public string area { get; set; }
            public string work_order { get; set; }
            public string line_area { get; set; }
            public string batch_no { get; set; }
            public string material_code { get; set; }
            public string material_type_name { get; set; }
            public string specification { get; set; }
            public string supplier { get; set; }
            public string supplierCode { get; set; }
            public string unit { get; set; }
            public string castunit { get; set; }
            public string vchangerate { get; set; }
            public string stockout_qty { get; set; }
            public double cast_stockout_qty { get; set; }
            public string stock_name { get; set; }
            public string stock_loc_name { get; set; }
            public string operator_name { get; set; }

            public string AgentSupplierId { get; set; }

            public string AgentSupplierName { get; set; }

        }
        public override string Execute()
        {
            var input = Apewer.Json.From(Task.Condition).Object<Input>();
            if (input == null) { return "系统错误：查询条件无效。"; }

            if (input.FactoryId.IsEmpty()) { return "没有指定厂区。"; }

            var result = new List<Output>();
            // Built once before the factory loop so every factory reuses it; ToDictionary throws
            // if two suppliers share a Key.
            var supplierDict = Poly.Business.ListSupplier(false, true)
                                            .ToDictionary(a => a.Key);
            // Fallback source of department names for rows whose department code finds no match in
            // rm_options.
            var dics=Poly.Business.GetDepartment();
            foreach (var factoryid in input.FactoryId)
            {
                var factory = Poly.GetFactoryByProfile(factoryid);
                // Factories without a profile or RM database are skipped silently, and so are
                // those whose source cannot be opened below.
                if (!factory || factory.RmDB.IsEmpty()) { continue; }
                var source = Poly.GetSource(factory.RmDB);
                if (!source) { continue; }

                var wheres = new List<string>();
                if (input.StartTime.NotEmpty())
                {
                    var time = Apewer.ClockUtility.Parse(input.StartTime);
                    // Start is inclusive and end exclusive, both compared as stamps on the entry's
                    // _created; a time that fails to parse simply adds no filter.
                    if (time != null) { wheres.Add($"b._created >= {time.Value.Stamp()}"); }
                }
                if (input.EndTime.NotEmpty())
                {
                    var time = Apewer.ClockUtility.Parse(input.EndTime);
                    if (time != null) { wheres.Add($"b._created < {time.Value.Stamp()}"); }
                }
                if (input.Stocks?.Length>0)
                {
                    // Single quotes are doubled so each id stays one SQL string literal, e.g.
                    // ["A","B'1"] gives e.StockId in ('A','B''1').
                    wheres.Add($"e.StockId in ('{input.Stocks.Select(s => s?.Replace("'", "''")).ToArray().Join("','")}')");
                }
                if (input.MaterialCode.NotEmpty())
                {
                    // Spaces are stripped before the substring match; this changes input itself,
                    // so the file-name suffix later shows the stripped code too.
                    input.MaterialCode = input.MaterialCode.Replace(" ", "");
                    wheres.Add($"b.material_code like '%{input.MaterialCode.Replace("'", "''")}%'");
                }
                // Each clause is prefixed with " and " because the SQL already has a WHERE with
                // the flag and status conditions.
                var where = wheres.Count < 1 ? "" : " and " + string.Join(" and ",wheres);
                // The factory alias is written into the SQL as a literal column. bill_type 0/1/2
                // maps to a text label and anything else to empty. pick_user_nick falls back to
                // pick_user when it is null or empty. Because b._flag = 1 sits in the WHERE,
                // headers with no matching entry drop out despite the left join.
                var sql = $@"
                   SELECT  '{factory.Alias}' FactoryAlias,
                    a.bill_no,
                    a.bill_date,
                    CASE a.bill_type
	                    WHEN 0 THEN '其他出库'
		                    WHEN 1 THEN '生产领用'
		                    WHEN 2 THEN '领料退库'
	                    ELSE ''
                    END bill_type_desc,
                    c.Remark as business_type_desc,
                    a.department_code,
                    d.Remark as department,
                    a.pick_user,
                    CASE
	                    WHEN a.pick_user_nick is null or a.pick_user_nick='' THEN a.pick_user
	                    ELSE a.pick_user_nick
                    END pick_user_nick,
                    a.work_order,
                    a.line_area,
                    a.area,
                    b.batch_no,
                    b.material_code,
                    b.material_type_name,
                    b.specification,
                    b.supplier,
                    b.supplierCode,
                    b.unit,b.castunit,b.vchangerate,
                    b.stockout_qty,b.cast_stockout_qty,
                    b.stock_name,
                    b.stock_loc_name,
                    a.operator_name,
                    b._created Created,
                    e.AgentSupplierId
                    from rm_other_stockout a
                    left join rm_other_stockout_entry b on b.parent_key = a._key
                    left join rm_options c on c._key = a.business_type
                    left join rm_options d on d.code = a.department_code
                    left join rm_material_batch e on e.Number = b.batch_no
                    where a._flag = 1 and b._flag = 1 and a.status = 1 
                    {where}";
                using (var db = source.Connect())
                {
                    // Sorting is per factory only; result keeps factories in input order, so it is
                    // not sorted by time overall.
                    var list = db.Query<Output>(sql).OrderBy(a => a.Created);
                    if (list.IsEmpty()) { continue; }

                    if (!list.IsEmpty())
                    {
                        foreach (var record in list)
                        {
                            // An agent supplier id missing from the dictionary gives an empty
                            // name, while a null id leaves the name null.
                            if (record.AgentSupplierId != null)
                            {
                                record.AgentSupplierName = supplierDict.ContainsKey(record.AgentSupplierId) ? supplierDict[record.AgentSupplierId].Company?.Name : "";
                            }
                            if(record.department.IsEmpty())
                            {
                                // A department matches on either departmentcode or Key, and the
                                // first match supplies the name.
                                var dic = dics.Where(x => x.departmentcode == record.department_code || x.Key == record.department_code).ToList();
                                if (dic.Count > 0)
                                {
                                    record.department = dic.First(null).departmentname;
                                }
                            }
                        }
                     
                    }
                    result.AddRange(list);
                }
            }
            // No rows across all factories means no files are saved.
            if (result.Count < 1) { return "无记录。"; }
          
            // Suffix starts with the bracketed start-end range, e.g.
            // 【start-end】【F1-StockA&StockB】【code】.
            string stockname = "【" + Apewer.ClockUtility.DateTime(input.StartTime).Lucid() + "-" + Apewer.ClockUtility.DateTime(input.EndTime).Lucid() +"】";
         
            // Factories are resolved again here, so a factory with a profile but no RM database
            // still shows its alias in the name.
            foreach (var i in input.FactoryId)
            {
                var f = Poly.GetFactoryByProfile(i);
                if (f == null) continue;
                stockname += "【" + f?.Alias;
                if (input.Stocks?.Length > 0)
                {
                    stockname += "-";
                    // Without a warehouse database or source the bracket is closed with no stock
                    // names.
                    if (f.WhDB.IsEmpty()) { stockname += "】"; continue; }
                    var source = Poly.GetSource(f.WhDB);
                    if (!source) { stockname += "】"; continue; }

                    using (var client = source.Connect())
                    {
                        // Looks up the display names of the requested stock ids in this factory's
                        // warehouse database and joins them with &.
                        string stocks = client.List<RStock>().Where(x => input.Stocks.Contains(x.Key)).Select(x => x.Name).ToList().Join("&");
                        stockname += stocks;
                    }
                }
                stockname += "】";
            }
            if (input.MaterialCode.NotEmpty())
            {
                stockname += "【" + input.MaterialCode + "】";
            }
            // Long suffixes are cut at 50 characters, which can drop closing brackets or part of a
            // name.
            if (stockname.Length > 50)
            {
                stockname=stockname.Substring(0, 50);
            }
            // The JSON file holds every collected row, including fields that the workbook leaves
            // out.
            var json = Apewer.Json.From(result, false);
            var xlsx = GenXlsx(result);

            SaveFile("原材料其他出库报表.json", json.ToString().Bytes());
            SaveFile("原材料其他出库报表" + stockname + ".xlsx", xlsx, true);
            return null;
        }
        /// <summary>
        /// Creates a workbook with one sheet: a bold, sea-green, bordered header row, then one
        /// bordered, centred row per record, returned as bytes.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var style = book.CreateCellStyle();
            var head = book.CreateCellStyle();
            head.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
            head.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            var font = (NPOI.XSSF.UserModel.XSSFFont)book.CreateFont();
            font.FontHeightInPoints = (11);
            font.IsBold = true;
            head.SetFont(font);
            head.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            head.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            head.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            head.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            head.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            var sheet = book.CreateSheet("sheet1");
            // There are 25 headers, and their order must match the value array below column for
            // column, e.g. 车间 pairs with area and 代采供应商 with AgentSupplierName.
            var headtexts = new[] { "生产基地", "创建时间", "单据号", "单据日期", "单据类型", "业务类型", "领用部门", "领用人","批次号", "物料编码","主数量", "辅数量", "物料类型", "规格型号", "供应商", "代采供应商", "主单位", "辅单位", "换算率", "仓库", "库位", "车间", "工单号", "线边仓", "操作员" };
            var headrow = sheet.CreateRow(0);
            for (int i = 0; i < headtexts.Length; i++)
            {
                var cell = headrow.CreateCell(i);
                cell.SetCellValue(headtexts[i]);
                cell.CellStyle = head;
            }

            foreach (var a in list)
            {
                // Any column added or moved here must also be changed in headtexts, or headers and
                // values will no longer line up.
                sheet.AddCells(new object[] { a.FactoryAlias, a.CreatedTime, a.bill_no, a.bill_date, a.bill_type_desc, a.business_type_desc, a.department, a.pick_user_nick,
                   a.batch_no, a.material_code, a.stockout_qty, a.cast_stockout_qty, a.material_type_name, a.specification, a.supplier, a.AgentSupplierName, a.unit, a.castunit, a.vchangerate,
                    a.stock_name, a.stock_loc_name, a.area, a.work_order, a.line_area, a.operator_name }, style);
            }


            return book.ToBytes();
        }
    }
}
