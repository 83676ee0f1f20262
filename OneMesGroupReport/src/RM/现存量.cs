/*
 * Builds a stock-on-hand report for raw-material batches across one or more factories. Execute
 * reads the task condition into Input and queries each factory's RM database with the same
 * filters. It tags every row with its factory, then fills in supplier names and the assist-unit
 * quantity. The rows are saved as JSON and as a workbook from GenXlsx, named after the date range,
 * the factory aliases and the material code.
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
    [Template("现存量")]
    public class 现存量 : TemplateBase
    {
        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal; null stays null.
        /// </summary>
        static string Escape(string text) => text?.Replace("'", "''");

        /// <summary>
        /// Escapes each value, then joins with "','"; with the quotes around it in the query,
        /// ["A","B'C"] becomes 'A','B''C'.
        /// </summary>
        static string EscapeJoin(string[] array) => Array.ConvertAll(array, x => Escape(x)).Join("','");

        /// <summary>
        /// A non-null return is a message for the user; null is returned after both files are
        /// saved.
        /// </summary>
        public override string Execute()
        {
            var input = Task.Condition.ToJson().Object<Input>();
            if (input == null) return "系统错误：查询条件无效。";
            if (input.Factories.IsEmpty()) return "没有指定厂区。";

            var list = new List<Output>();
            foreach (var p in input.Factories)
            {
                var f = Poly.GetFactoryByProfile(p);
                // Factories that can't be resolved, or that have no RM database, are skipped
                // silently rather than failing the report.
                if (f == null || f.RmDB.IsEmpty()) continue;
                var s = Poly.GetSource(f.RmDB);
                if (s == null) continue;
                var q = new List<string>();
                // Null or empty supplier arrays add no filter, so all suppliers are included.
                if (input.SupplierId != null && input.SupplierId.Length > 0) q.Add($"b.supplierid in ('{EscapeJoin(input.SupplierId)}')");
                if (input.AgentsupplierId != null && input.AgentsupplierId.Length > 0) q.Add($"b.agentsupplierid in ('{EscapeJoin(input.AgentsupplierId)}')");
                if (input.MaterialCode.NotEmpty()) q.Add($"b.materialcode = '" + Escape(input.MaterialCode) + "'");
                // Fixed filter: only batches with _flag 1, positive stock, status 5 and a
                // non-empty number.
                q.Add($"b._flag = 1 and b.stocknum > 0 and b.status = 5 and b.number <> ''");
                var where = q.Count < 1 ? "" : "where " + string.Join(" and ", q);

                var sql = $@"
select
    '{Escape(f.Alias)}' as inventory_organization,--库存组织
    s.name as warehouse,--仓库
    b.materialcode as mat_code,--物料编码
    m.materialtypeidname as mat_name,--物料名称
    m.specification as specifications,--规格
    m.description as mat_type_name,--型号
    o.remark as main_unit,--主单位
    o1.remark as assist_unit,--辅单位
    m.vchangerate as conversion_rate,--换算率
    b.supplierid as supplier_id, -- 供应商
    b.agentsupplierid as agentsupplier_id,--代采供应商
    b.stocknum as balance_mian_num--结存主数量
from rm_material_batch b
left join rm_material_type mt on b.materialtypeid = mt._key
left join rm_material m on m.code = b.materialcode
left join rm_stock s on s._key = b.stockid
left join rm_stock_location l on l._key = b.locationid
left join rm_options o on o._key = m.unit
left join rm_options o1 on o1.Code = m.castunitid and o1._flag = 1
{where}
";
                // The connection is disposed after each factory, including when the loop continues
                // on an empty result.
                using (var cli = s.Connect())
                {
                    var arr = cli.Query<Output>(sql);
                    if (arr.IsEmpty()) continue;
                    foreach (var i in arr)
                    {
                        // Rows from different databases are merged into one list, so each row
                        // keeps the profile and alias it came from.
                        i.profile = f.Profile;
                        i.factory_alias = f.Alias;
                    }
                    list.AddRange(arr);
                }
            }
            if (list.Count < 1) return "无记录。";

            var suppliers = Poly.Business.ListSupplier(false, true);
            Poly.Account.AllUser(true, false);
            foreach (var item in list)
            {
                // Supplier names are looked up in memory against one supplier list fetched once
                // for all rows.
                item.supplier_name = suppliers.FindAll(x => x.Key == item.supplier_id).First()?.Company?.Name;
                item.agentsupplier_name = suppliers.FindAll(x => x.Key == item.agentsupplier_id).First()?.Company?.Name;
                if (item.conversion_rate.IsRate())
                {
                    // The rate is split on '/' into a and b, and assist = main × b / a; e.g.
                    // "10/1" with a main quantity of 25 gives 25 × 1 / 10 = 2.5. When IsRate
                    // rejects the rate, the assist quantity stays 0.
                    var arr = item.conversion_rate.Split('/');
                    var a = double.Parse(arr[0]);
                    var b = double.Parse(arr[1]);
                    item.balance_assist_num = item.balance_mian_num * b / a;
                }
                // Rounding to 4 places happens only after the assist quantity is derived, so that
                // result uses the unrounded main quantity.
                item.balance_mian_num = Math.Round(item.balance_mian_num, 4);
                item.balance_assist_num = Math.Round(item.balance_assist_num, 4);
            }

            var json = Json.From(list);
            var file = GenXlsx(list);
            var name = "【" + input.Begin.DateTime().Lucid() + "-" + input.End.DateTime().Lucid() + "】";
            // Factories that GetFactory doesn't resolve add nothing to the file name.
            foreach (var p in input.Factories)
            {
                var f = Poly.GetFactory(p);
                if (f == null) continue;
                name = name + "【" + f.Alias;
                name += "】";
            }
            if (input.MaterialCode.NotEmpty()) name = name + "【" + input.MaterialCode + "】";
            // The name is cut to its first 50 characters, which can drop trailing factories or the
            // material code.
            if (name.Length > 50) name = name.Substring(0, 50);

            SaveFile("现存量.json", json.ToString().Bytes(), false);
            SaveFile("现存量" + name + ".xlsx", file, true);

            return null;
        }

        /// <summary>
        /// Writes one sheet with a bold sea-green header row and bordered, centred data cells, and
        /// returns the workbook bytes.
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
            // The order of these 13 titles must match the order of the values passed to AddCells
            // below.
            var titles = new string[] { "库存组织", "仓库", "物料编码", "物料名称", "规格", "型号","主单位", "辅单位", "换算率", "供应商", "代采供应商", "结存主数量", "结存辅数量" };
            var title = s.CreateRow(0);
            for (var i = 0; i < titles.Length; i++)
            {
                var c = title.CreateCell(i);
                c.SetCellValue(titles[i]);
                c.CellStyle = t2;
            }
            foreach (var item in list)
            {
                // profile and factory_alias are left out here and appear only in the JSON output.
                s.AddCells(new object[] { item.inventory_organization,
                    item.warehouse,
                    item.mat_code,
                    item.mat_name,
                    item.specifications,
                    item.mat_type_name,
                    item.main_unit,
                    item.assist_unit,
                    item.conversion_rate,
                    item.supplier_name,
                    item.agentsupplier_name,
                    item.balance_mian_num,
                    item.balance_assist_num }, t1);
            }
            return w.ToBytes();
        }

        /// <summary>
        /// Deserialized from the task condition; Begin and End are used only in the file name.
        /// </summary>
        class Input
        {
            public string[] Factories { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
            public string Workorder { get; set; }
            public string[] SupplierId { get; set; }
            public string[] AgentsupplierId { get; set; }
            public string MaterialCode { get; set; }
        }

        /// <summary>
        /// The query's column aliases match these property names; the remaining fields are filled
        /// in Execute after the query.
        /// </summary>
        class Output
        {
            public string inventory_organization { get; set; }
            public string warehouse { get; set; }
            public string mat_code { get; set; }
            public string mat_name { get; set; }
            public string specifications { get; set; }
            public string mat_type_name { get; set; }
            public string main_unit { get; set; }
            public string assist_unit { get; set; }
            public string conversion_rate { get; set; }
            public string supplier_id { get; set; }
            public string agentsupplier_id { get; set; }
            public double balance_mian_num { get; set; }
            public double balance_assist_num { get; set; }
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string supplier_name { get; set; }
            public string agentsupplier_name { get; set; }

        }
    }
}
