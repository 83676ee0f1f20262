/*
 * Produces a warehouse location report. For each requested factory that has a warehouse database,
 * it builds shared filter text, runs a grouped summary query by location, workorder, power grade,
 * customer and pallet status, then runs a per-pallet detail query on the same connection. Summary
 * rows from all factories collect in one list and detail rows in another. Both lists go into a
 * JSON file, while only the summary becomes an xlsx sheet. The file name carries today's date, the
 * factory aliases and the text filters, cut to 50 characters.
 */
namespace One.MesGroup.Report.WH
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Apewer;
    using Apewer.Source;
    using One.MesFactory;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;
    using One.MesGroup.Poly;

    [Template("库位报表")]
    public class 库位报表 : TemplateBase
    {
        /// <summary>
        /// Builds the location summary sheet and a JSON file holding both the summary and the
        /// per-pallet detail.
        /// </summary>
        public override string Execute()
        {
            var input = Json.From(Task.Condition).Object<FHParams>(true);
            // A condition that does not deserialize to FHParams ends the run with a message before
            // any database is touched.
            if (input is null) return "系统错误：查询条件无效。";

            // With no factory keys there is nothing to query, so the run stops here instead of
            // reporting an empty result.
            if (input.Factories.IsEmpty()) return "没有指定厂区。";

            // Summary and detail rows are gathered separately across all factories, each factory
            // appending its own rows in the order the keys are given.
            var results = new List<Output>();
            var results2 = new List<OutputDetail>();
            foreach (var factoryKey in input.Factories)
            {
                // Factories are resolved by profile key here; an unknown key, or a factory with no
                // warehouse database name, is skipped without any message.
                var factory = Poly.GetFactoryByProfile(factoryKey);
                if (!!factory && !factory.WhDB.IsEmpty())
                {
                    // 仓库数据
                    Source whSource = Poly.GetSource(factory.WhDB);
                    // Each filter is added twice: prefixed a. for the detail query on pallets, and
                    // b. for the summary query where pallets are b.
                    if ((Record)whSource)
                    {
                        // Both strings start empty, so with no optional filters the queries run
                        // with only their fixed status and flag conditions.
                        string wh_apply_condition = string.Empty;
                        string wh_pallets_condition = string.Empty;

                        // Each text value has its single quotes doubled before it is embedded in a
                        // SQL literal, e.g. O'Neil becomes O''Neil.
                        if (input.OrderNo.NotEmpty())
                        {
                            wh_pallets_condition += $"  and a.ord_code = '{input.OrderNo.Replace("'", "''")}'";
                            wh_apply_condition += $"  and b.ord_code = '{input.OrderNo.Replace("'", "''")}'";
                        }
                        if (input.Workorder.NotEmpty())
                        {
                            wh_pallets_condition += $" and a.workorder =  '{input.Workorder.Replace("'", "''")}'";
                            wh_apply_condition += $" and b.workorder =  '{input.Workorder.Replace("'", "''")}'";
                        }
                        if (input.PalletNo.NotEmpty())
                        {
                            wh_pallets_condition += $" and a.pallet_nbr =  '{input.PalletNo.Replace("'", "''")}'";
                            wh_apply_condition += $" and b.pallet_nbr =  '{input.PalletNo.Replace("'", "''")}'";
                        }
                        if (input.Customer.NotEmpty())
                        {
                            // Customer is matched by substring in both queries, while order
                            // number, workorder and pallet number must match exactly.
                            wh_pallets_condition += $" and a.customerdesc like '%{input.Customer.Replace("'", "''")}%'";
                            wh_apply_condition += $" and b.customerdesc like '%{input.Customer.Replace("'", "''")}%'";
                        }
                        if (input.LocationKey.NotEmpty())
                        {
                            wh_pallets_condition += $" and a.location_key =  '{input.LocationKey.Replace("'", "''")}'";
                            // In the summary query a is the location table, so LocationKey matches
                            // its _key by substring, while the detail query requires an exact
                            // location_key.
                            wh_apply_condition += $" and a._key like '%{input.LocationKey.Replace("'", "''")}%'";
                        }

                        // Statuses 3 and 4 collapse to 1 and 21 stays 21, while grouping still
                        // uses the raw status, so 3 and 4 produce separate rows with the same
                        // iscombine. pallet_qty sums modules; qty counts pallets.
                        string sql = $@"
                    select '{factory.Alias}' as factoryAlias,
                    a.LocationName as location_name,
                    b.workorder,
                    b.power_grade,
                    b.customerdesc,
					sum(b.pallet_qty) as pallet_qty,
                    CASE
	                    WHEN b.status = 3 or b.status = 4  THEN 1 --已拼柜
						when b.status = 21 then 21
	                    ELSE 0 --未拼柜
                    END as iscombine,
                    COUNT(b.pallet_qty) as qty
                    from rm_stock_location a
                    left join wh_pack_pallets b on b.location_key = a._key
                    where b.status in(2,3,4,21) and a._flag = 1 and b._flag = 1
                    {wh_apply_condition}
                    GROUP BY a.LocationName,b.workorder,b.power_grade,b.customerdesc,b.status
                    order by a.LocationName";


                        // The inner join drops pallets with no live wh_apply row, so the detail
                        // can hold fewer pallets than the summary.
                        string sql2 = $@"
                    select '{factory.Alias}' as factoryAlias,
                    a.pallet_nbr,
                    a.workorder,
                    a.pack_date,
                    a.customer,
                    a.customerdesc,
                    a.power_grade,
                    a.current_grade,
                    a.final_grade,
                    a.mod_color,
                    a.pallet_qty,
                    a.warehouse_key,
                    a.warehouse_name,
                    a.location_key,
                    a.location_name,
                   a.status
                    from wh_pack_pallets a 
                    inner join wh_apply b on  b._key = a.applyKey
                    where a.status in(2,3,4,21)  and a._flag = 1 and b._flag =1 
                    {wh_pallets_condition} 
                    order by a._updated desc";

                        // One connection serves both queries and is disposed when the block exits,
                        // including on either continue path.
                        using (var mes = whSource.Connect())
                        {
                            // The summary WHERE tests b columns, so despite the left join a
                            // location with no qualifying pallet yields no row. Each factory is
                            // sorted on its own, so the combined list runs factory by factory,
                            // then by location.
                            var list = mes.Query<Output>(sql).OrderBy(a => a.location_name);
                            // A factory with no summary rows is skipped without running the detail
                            // query.
                            if (list.IsEmpty()) continue;
                            results.AddRange(list);

                            // OrderBy is a stable sort, so pallets at the same location keep the
                            // query's most-recently-updated-first order.
                            var list2 = mes.Query<OutputDetail>(sql2).OrderBy(a => a.location_name);
                            // continue here only skips detail for this factory; its summary rows
                            // are already added.
                            if (list2.IsEmpty()) continue;
                            results2.AddRange(list2);
                        }
                    }
                }
            }

            // Only the summary decides whether there is a record; the detail list may be empty.
            if (results.Count < 1) return "无记录。";
            // Result wraps both lists so a single JSON file carries the summary and the detail
            // side by side.
            var _res = new Result();

            _res.list = results;
            _res.detail = results2;
            // Unlike the other report, the file name carries today's date, since this report has
            // no date range.
            var keyDesc = "【" + DateTime.Now.Lucid(true) + "】";
            // Keys are resolved again with GetFactory rather than GetFactoryByProfile, so the
            // aliases in the name come from this lookup; a key it cannot resolve adds nothing.
            foreach (var item in input.Factories)
            {
                Factory factory = Poly.GetFactory(item);
                if (factory == null) continue;
                keyDesc += "【" + factory.Alias;
                keyDesc += "】";
            }
            // Text filters are appended in a fixed order of customer, pallet, workorder and order;
            // LocationKey never appears in the name.
            if (input.Customer.NotEmpty()) keyDesc += "【" + input.Customer + "】";
            if (input.PalletNo.NotEmpty()) keyDesc += "【" + input.PalletNo + "】";
            if (input.Workorder.NotEmpty()) keyDesc += "【" + input.Workorder + "】";
            if (input.OrderNo.NotEmpty()) keyDesc += "【" + input.OrderNo + "】";

            // A 70-character suffix keeps only its first 50 characters and loses the last 20,
            // which may cut an alias or filter inside its brackets.
            if (keyDesc.Length > 50)
            {
                keyDesc = keyDesc.Substring(0, 50);
            }
            var json = Json.From(_res, false);

            // Only the summary goes to Excel; the detail is written to the JSON file alone.
            var bytes = GenXlsx(results);
            // Both files are written only after GenXlsx has returned, so a failure while building
            // the sheet leaves neither file saved.
            SaveFile("库位报表.json", json.ToString().Bytes(), false);
            SaveFile("库位报表" + keyDesc + ".xlsx", bytes, true);
            // Null tells the caller the run succeeded; each early exit above returns a message
            // string instead.
            return null;
        }

        /// <summary>
        /// Builds one sheet with a bold, filled, bordered header row and then one bordered, centred
        /// row per summary item, and returns the workbook as bytes.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            // 创建一个excel
            var workbook = new XSSFWorkbook();
            ICellStyle cellStyle = workbook.CreateCellStyle();
            ICellStyle cellStyle2 = workbook.CreateCellStyle();
            // Fill colour index 57 with a solid pattern goes only on the header style; data cells
            // get borders and centring but no fill.
            cellStyle2.FillForegroundColor = (short)57;
            cellStyle2.FillPattern = FillPattern.SolidForeground;
            // The bold 11-point font is created once and attached only to the header style.
            XSSFFont font2 = (XSSFFont)workbook.CreateFont();
            font2.FontHeightInPoints = (double)11f;
            font2.IsBold = true;
            cellStyle2.SetFont(font2);
            cellStyle2.BorderTop = BorderStyle.Thin;
            cellStyle2.BorderBottom = BorderStyle.Thin;
            cellStyle2.BorderLeft = BorderStyle.Thin;
            cellStyle2.BorderRight = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle2.Alignment = HorizontalAlignment.Center;

            var sheet = workbook.CreateSheet("sheet1");
            // There are eight columns. Output's current_grade, final_grade and mod_color never
            // appear because the summary query does not select them.
            string[] headers = new string[] { "生产基地", "库位", "工单号", "功率档", "组件数量", "客户", "是否拼柜", "托盘数量" };
            var headerRow = sheet.CreateRow(0);
            for (var i = 0; i < headers.Length; i++)
            {
                var header = headerRow.CreateCell(i);
                header.SetCellValue(headers[i]);
                header.CellStyle = cellStyle2;
            }
            // Execute calls this only when there is at least one summary row, so the sheet always
            // has data under its header.
            foreach (var item in list)
            {
                // Values are written in header order; pallet_qty is the module count and qty the
                // pallet count.
                sheet.AddCells(new object[] { item.factoryAlias, item.location_name, item.workorder, item.power_grade, item.pallet_qty, item.customerdesc, item.iscombine, item.qty }, cellStyle);
            }
            return workbook.ToBytes();
        }

        /// <summary>
        /// Deserialized from the task condition. Every filter except Factories is optional, and an
        /// empty value leaves its clause out of both queries.
        /// </summary>
        class FHParams
        {
            public string[] Factories { get; set; }
            public string LocationKey { get; set; }
            public string OrderNo { get; set; }
            public string Workorder { get; set; } // 工单号（规格型号）
            public string PalletNo { get; set; }
            public string Customer { get; set; }
        }

        /// <summary>
        /// Serialized to the JSON file: list holds the summary rows and detail the per-pallet rows,
        /// both gathered from all factories.
        /// </summary>
        class Result
        {
            public List<Output> list { get; set; }
            public List<OutputDetail> detail { get; set; }
        }


        /// <summary>
        /// Receives the summary query's columns. iscombine is a string although the SQL yields 1,
        /// 21 or 0, and current_grade, final_grade and mod_color stay unset because that query
        /// never selects them.
        /// </summary>
        class Output
        {
            public string factoryAlias { get; set; }
            public string location_name { get; set; }
            public string workorder { get; set; }
            public string power_grade { get; set; }
            public long pallet_qty { get; set; }
            public string current_grade { get; set; }
            public string final_grade { get; set; }
            public string mod_color { get; set; }
            public string customerdesc { get; set; }
            public long qty { get; set; }
            public string iscombine { get; set; }
        }
        /// <summary>
        /// Receives the detail query's columns. Because of that query's filter, status holds 2, 3,
        /// 4 or 21, kept as a string.
        /// </summary>
        class OutputDetail
        {
            public string factoryAlias { get; set; }
            public string pallet_nbr { get; set; }
            public long pallet_qty { get; set; }
            public string workorder { get; set; }
            public string pack_date { get; set; }
            public string customer { get; set; }
            public string customerdesc { get; set; }
            public string power_grade { get; set; }
            public string current_grade { get; set; }
            public string final_grade { get; set; }
            public string mod_color { get; set; }
            public string warehouse_key { get; set; }
            public string warehouse_name { get; set; }
            public string location_key { get; set; }
            public string location_name { get; set; }

            public string status { get; set; }
        }

        class AreaModel
        {
            public string code { get; set; }
            public string description { get; set; }
        }
    }
}
