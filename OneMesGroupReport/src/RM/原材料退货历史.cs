/*
 * Builds a history report of raw-material stock returns across one or more factories. Execute
 * turns the task condition into Input. For each factory that has a raw-material database, it
 * builds a SQL filter, queries the return lines and tags each row with that factory's profile and
 * alias. The combined rows are sorted newest first and get supplier names and a derived assist
 * quantity. The rows are then saved as JSON and as a workbook built by GenXlsx. A message string
 * is returned when no output can be produced, and null once both files are saved.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using One.MesReport;

namespace One.MesGroup.Report.RM
{
    [Template("原材料退货历史")]
    public class 原材料退货历史 : TemplateBase
    {
        /// <summary>
        /// Doubles single quotes so the value can sit inside a single-quoted SQL literal; a null
        /// input gives null back.
        /// </summary>
        static string Escape(string text) => text?.Replace("'", "''");

        /// <summary>
        /// Escapes each element and joins them with "','", so the caller wraps the result in
        /// ('...') to form an IN list; for example A and B'C become ('A','B''C').
        /// </summary>
        static string EscapeJoin(string[] array) => Array.ConvertAll(array, x => Escape(x)).Join("','");

        public override string Execute()
        {
            // Round-trips the condition through JSON so its keys bind to the Input property names.
            var input = Task.Condition.ToJson().Object<Input>();
            if (input == null) return "系统错误：查询条件无效。";
            if (input.Factories.IsEmpty()) return "没有指定厂区。";

            var list = new List<Output>();
            foreach (var p in input.Factories)
            {
                var f = Poly.GetFactoryByProfile(p);
                // A factory that cannot be resolved or has no raw-material database is skipped
                // silently, so the report can cover only some of the requested factories.
                if (f == null || f.RmDB.IsEmpty()) continue;
                var s = Poly.GetSource(f.RmDB);
                if (s == null) continue;
                var q = new List<string>();
                if (input.Begin.NotEmpty())
                {
                    // A date that fails to parse adds no condition and leaves that side of the
                    // range open; Begin is inclusive and End is exclusive.
                    var d = ClockUtility.Parse(input.Begin);
                    if (d != null) q.Add($"rp._created >= {d.Value.Stamp()}");

                }
                if (input.End.NotEmpty())
                {
                    var d = ClockUtility.Parse(input.End);
                    if (d != null) q.Add($"rp._created < {d.Value.Stamp()}");

                }
                // Null or empty filter arrays add no condition, so that field is not restricted.
                if (input.Supplier != null && input.Supplier.Length > 0) q.Add($"rp.supplierid in ('{EscapeJoin(input.Supplier)}')");
                if (input.secondsuppliername != null && input.secondsuppliername.Length > 0) q.Add($"rp.secondsuppliername in ('{EscapeJoin(input.secondsuppliername)}')");
                if (input.MaterialType != null && input.MaterialType.Length > 0) q.Add($"mt.name in ('{EscapeJoin(input.MaterialType)}')");
                if (input.MaterialCode.NotEmpty()) q.Add($"m.code = '{Escape(input.MaterialCode)}'");
                // Added for every factory, so only return headers with _flag = 1 are reported.
                q.Add($"r._flag = 1");
                var where = q.Count < 1 ? "" : "where " + string.Join(" and ", q);

                // The column aliases must match Output property names for Query<Output> to fill
                // them. The left joins keep a return line even when its material, unit, batch,
                // stock or location lookup finds nothing.
                var sql = $@"
select
    rp._created as created,--日期
	r.StockReturnNo as stock_return_no,
    stock.Name as stock_name, --仓库
    location.LocationName as location_name,--库位
    rp.pbatchno as batch_code,--批次号
    mt.name as mat_type_name,--物料类别
    m.code as mat_code,--料号
    m.description as mat_desc,--描述
    rp.pbatchnumber as return_main_num,--退货主数量
    op.remark as unit_main,--主单位
    op1.remark as unit,--辅单位
    m.vchangerate as conversion_rate,--换算率
    rp.supplierid as supplier_id,--供应商
    batch.AgentSupplierId as secondsuppliername,--第二供应商
	r.NccStockReturnNo as ncc_stock_return_no,--NCC退库单
	r.NccOutReturnNO as ncc_out_return_no--NCC出库单
from rm_stock_return r
left join rm_stock_return_pbatch rp on rp.StockReturnKey = r._key
left join rm_material_type mt on mt._key = rp.materialtypeid
left join rm_material m on m.code = rp.materialcode
left join rm_options op on op.code = m.cunitid
left join rm_options op1 on op1.code = m.castunitid
left join rm_material_batch batch on rp.PBatchNo = batch.Number
left join rm_stock stock on batch.StockId = stock._key
left join rm_stock_location location on batch.LocationId = location._key
{where}
";
                // One connection per factory, disposed at the end of the block, including on the
                // continue below.
                using (var cli = s.Connect())
                {
                    var arr = cli.Query<Output>(sql);
                    if (arr.IsEmpty()) continue;
                    foreach (var i in arr)
                    {
                        // The query cannot supply these, so each row is tagged with the factory it
                        // came from.
                        i.profile = f.Profile;
                        i.factory_alias = f.Alias;
                    }
                    list.AddRange(arr);
                }
            }
            if (list.Count < 1) return "无记录。";
            // Negating the comparison sorts by created timestamp in descending order, newest
            // first.
            list.Sort((a, b) => -a.created.CompareTo(b.created));
            // The supplier list is loaded once, after all factory queries, and reused for every
            // row.
            var suppliers = Poly.Business.ListSupplier(false, true);
            foreach (var item in list)
            {
                // Takes the first supplier whose Key equals the row's supplier id; the
                // null-conditional chain leaves the name null when the company is absent.
                item.supplier_name = suppliers.FindAll(x => x.Key == item.supplier_id).First()?.Company?.Name;
                item.agentsupplier_name = suppliers.FindAll(x => x.Key == item.secondsuppliername).First()?.Company?.Name;
                // A rate of the form a/b converts the main quantity to the assist quantity as main
                // * b / a. For example, rate 2/5 with main 10 gives 25. Otherwise the assist
                // quantity stays 0.
                if (item.conversion_rate.IsRate())
                {
                    var arr = item.conversion_rate.Split('/');
                    var a = double.Parse(arr[0]);
                    var b = double.Parse(arr[1]);
                    item.return_assist_num = item.return_main_num * b / a;
                }
                // Rounding happens after the derivation, so the assist value is computed from the
                // unrounded main quantity.
                item.return_main_num = Math.Round(item.return_main_num, 4);
                item.return_assist_num = Math.Round(item.return_assist_num, 4);
            }

            // Label made of the date range, the factory aliases and the material code, each in
            // brackets, cut to 50 characters below.
            var name = "【" + input.Begin.DateTime().Lucid() + "-" + input.End.DateTime().Lucid() + "】";
            foreach (var p in input.Factories)
            {
                var f = Poly.GetFactory(p);
                if (f == null) continue;
                name = name + "【" + f.Alias;
                name += "】";
            }
            if (input.MaterialCode.NotEmpty()) name = name + "【" + input.MaterialCode + "】";
            if (name.Length > 50) name = name.Substring(0, 50);

            // JSON holds every Output property, including computed and lookup fields; the workbook
            // holds only the columns chosen in GenXlsx.
            var json = Json.From(list);
            var file = GenXlsx(list);
            SaveFile("原材料退货历史.json", json.ToString().Bytes(), false);
            SaveFile("原材料退货历史.xlsx", file, true);

            // Null signals success; every failure path above returns a message instead.
            return null;
        }

        /// <summary>
        /// Writes a header row in a bold, bordered, sea-green style, then one bordered, centered
        /// row per item, and returns the workbook bytes.
        /// </summary>
        byte[] GenXlsx(List<Output> list)
        {
            var w = new XSSFWorkbook();
            var t1 = w.CreateCellStyle(); // 表格
            var t2 = w.CreateCellStyle(); // 标题
            t2.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
            t2.FillPattern = FillPattern.SolidForeground;
            var t3 = (XSSFFont)w.CreateFont();
            t3.FontHeightInPoints = 11;
            t3.IsBold = true;

            t2.SetFont(t3);
            t2.BorderTop = t2.BorderBottom = t2.BorderLeft = t2.BorderRight = BorderStyle.Thin;
            t1.BorderTop = t1.BorderBottom = t1.BorderLeft = t1.BorderRight = BorderStyle.Thin;
            t1.Alignment = t2.Alignment = HorizontalAlignment.Center;
            var s = w.CreateSheet("sheet1");
            // Eighteen headers; the object array passed to AddCells below must keep the same count
            // and order.
            var titles = new string[] { "日期", "时间", "WMS退库单耗", "NCC材料退库单号","NCC材料出库单号", "仓库", "库位", "批次号", "物料类别", "料号", "描述", "退货主数量", "退货辅数量", "供应商", "代采供应商", "主单位", "辅单位", "换算率" };
            var title = s.CreateRow(0);
            for (var i = 0; i < titles.Length; i++)
            {
                var c = title.CreateCell(i);
                c.SetCellValue(titles[i]);
                c.CellStyle = t2;
            }
            foreach (var item in list)
            {
                s.AddCells(new object[] { item.created_date, 
                    item.created_time, 
                    item.stock_return_no, 
                    item.ncc_stock_return_no,
                    item.ncc_out_return_no,
                    item.stock_name, 
                    item.location_name, 
                    item.batch_code, 
                    item.mat_type_name, 
                    item.mat_code, 
                    item.mat_desc, 
                    item.return_main_num, 
                    item.return_assist_num, 
                    item.supplier_name, 
                    item.agentsupplier_name, 
                    item.unit_main, 
                    item.unit, 
                    item.conversion_rate }, t1);
            }
            return w.ToBytes();
        }

        /// <summary>
        /// Property names are the JSON keys of the condition; Begin and End are date strings parsed
        /// by ClockUtility.
        /// </summary>
        class Input
        {
            public string[] Factories { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
            public string[] Supplier { get; set; }
            public string[] secondsuppliername { get; set; }
            public string[] MaterialType { get; set; }
            public string MaterialCode { get; set; }
        }

        /// <summary>
        /// Most properties are filled from the query aliases. profile, factory_alias, the supplier
        /// names and return_assist_num are set afterwards in Execute.
        /// </summary>
        class Output
        {
            /// <summary>
            /// A timestamp comparable with the Stamp() values used in the date filter.
            /// </summary>
            public long created { get; set; }
            /// <summary>
            /// Date and time are split from the same timestamp so the workbook shows them in
            /// separate columns.
            /// </summary>
            public string created_date => created.DateTime().Lucid(true, false, true, true);
            public string created_time => created.DateTime().Lucid(false, true, true, false);
            public string stock_name { get; set; }
            public string location_name { get; set; }
            public string batch_code { get; set; }
            public string mat_type_name { get; set; }
            public string mat_code { get; set; }
            public string mat_desc { get; set; }
            public double return_assist_num { get; set; }
            public double return_main_num { get; set; }
            public string unit_main { get; set; }
            public string unit { get; set; }
            public string conversion_rate { get; set; }
            public string batch_receive_userid { get; set; }
            public string supplier_id { get; set; }
            public string secondsuppliername { get; set; }
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string supplier_name { get; set; }
            public string agentsupplier_name { get; set; }
            public string receiver_name { get; set; }
            public string storage_in_code { get; set; }
            public string stock_return_no { get; set; }
            public string ncc_stock_return_no { get; set; }
            public string ncc_out_return_no { get; set; }

        }
    }
}
