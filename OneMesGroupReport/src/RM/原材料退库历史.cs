/*
 * Builds the raw-material return history report. One set of filter clauses is built from the
 * parsed Input, and for each factory with a reachable RmDB source, a query over stock returns and
 * their batch lines is run with that factory's alias. Each returned row is then filled in place
 * with a date and time split from its numeric stamp, supplier and agent-supplier names from the
 * supplier list fetched once at the start, and an auxiliary quantity from its conversion rate. The
 * combined rows are saved as JSON and as an xlsx sheet whose name carries a range, factory and
 * material suffix.
 */
using Apewer;
using Apewer.Source;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.RM
{

    [Template("原材料退库历史")]
    public class 原材料退库历史 : TemplateBase
    {
        public override string Execute()
        {
            var input = Json.From(Task.Condition).Object<Input>();
            if (input == null)
                return "系统错误：查询条件无效。";
            if (input.Factories.IsEmpty())
                return "没有指定厂区。";
            var list = new List<Output>();
            // Fetched once and keyed by Key, so each row's SupplierId and AgentSupplierId are
            // resolved by dictionary lookup instead of a query per row; a duplicate Key would make
            // ToDictionary throw.
            var suppliers = Poly.Business.ListSupplier().ToDictionary(a => a.Key);

            var wheres = new List<string>();
            // Begin and End go through DateTime.Parse, which throws on text it cannot read, and
            // Stamp() turns them into the number compared with sr._created; the lower bound is
            // inclusive and the upper bound exclusive.
            if (input.Begin.NotEmpty())
                wheres.Add($"sr._created >= {DateTime.Parse(input.Begin).Stamp()}");
            if (input.End.NotEmpty())
                wheres.Add($"sr._created < {DateTime.Parse(input.End).Stamp()}");
            // Each list filter escapes and quotes every id and joins them, so Suppliers S1 and S2
            // give "mb.SupplierId in ('S1','S2')"; a null or empty array adds no clause.
            if (input.Suppliers?.Length > 0)
                wheres.Add($"mb.SupplierId in ('{string.Join("','", input.Suppliers.Select(a => Escape(a)))}')");
            if (input.AgentsupplierId?.Length > 0)
                wheres.Add($"mb.AgentSupplierId in ('{string.Join("','", input.AgentsupplierId.Select(a => Escape(a)))}')");
            if (input.MaterialType?.Length > 0)
            {
                var materialType = string.Join("','", input.MaterialType.Select(a => Escape(a)));
                wheres.Add($"mat.MaterialTypeId in ('{materialType}')");
            }
            if (input.MaterialCode.NotEmpty())
                wheres.Add($"mb.MaterialCode = '{Escape(input.MaterialCode)}'");
            // Built once outside the factory loop, so the same filters apply to every factory's
            // query.
            var where = wheres.Count < 1 ? "" : " and " + string.Join(" and ", wheres);

            var select = string.Empty;
            foreach (var profile in input.Factories)
            {
                var factory = Poly.GetFactoryByProfile(profile);
                if (!factory || factory.RmDB.IsEmpty())
                    continue;
                var source = Poly.GetSource(factory.RmDB);
                if (!source)
                    continue;
                // Only returns with _flag 1, status 2 and an empty NworkOrder are read. Because
                // the srp._flag test sits in the join condition, a return gives one row per active
                // batch line, or one row with empty batch columns when it has none. Material,
                // stock and location data come from the batch record named by PBatchNo.
                select = $@"SELECT sr.NccStockReturnNo as NccNo,sr._created as Created,'{factory.Alias}' as FactoryAlias
,sr.WorkshopName as Department,sr.workOrder as WorkerOrder
,stock.Name as Stock,loc.LocationName as Location
,mat.MaterialTypeIdName as MatType,mb.MaterialCode as MatCode,mat.Description as MatDesc
,mat.cunitid as Unit,mat.castunitid as CastUnit,mat.vchangerate as VChangeRate
,mb.SupplierId,mb.AgentSupplierId
,srp.PBatchNo as BatchNo,srp.SumNumber as Num
from rm_stock_return sr
left join rm_stock_return_pbatch srp on sr._key = srp.StockReturnKey and srp._flag = 1
left join rm_material_batch mb on srp.PBatchNo = mb.Number -- and mb._flag = 1
left join rm_material mat on mb.MaterialCode = mat.Code -- and mat._flag = 1
left join rm_stock stock on mb.StockId= stock._key
left join rm_stock_location loc on mb.LocationId = loc._key
where sr._flag =1 and sr.status = 2 and ISNULL(sr.NworkOrder, '') = '' {where}";
                using (var db = source.Connect())
                {
                    var current = db.Query<Output>(select);
                    if (current.IsEmpty())
                        continue;

                    if (!current.IsEmpty())
                    {
                        foreach (var item in current)
                        {
                            // A zero or missing stamp leaves Date and Time at their empty
                            // defaults.
                            if (item.Created > 0)
                            {
                                var date = item.Created.DateTime();
                                item.Date = date.ToString("yyyy-MM-dd");
                                item.Time = date.ToString("HH:mm:ss");
                            }

                            // An empty id or an id missing from the dictionary gives an empty
                            // name, and a supplier without Company gives null, instead of failing.
                            if (item.SupplierId.NotEmpty())
                                item.Supplier = suppliers.ContainsKey(item.SupplierId) ? suppliers[item.SupplierId].Company?.Name : "";
                            else
                                item.Supplier = "";

                            if (item.AgentSupplierId.NotEmpty())
                                item.AgentSupplier = suppliers.ContainsKey(item.AgentSupplierId) ? suppliers[item.AgentSupplierId].Company?.Name : "";
                            else
                                item.AgentSupplier = "";

                            if (item.VChangeRate.IsRate())
                            {
                                // The rate is read as first/second, and CastNum is Num times
                                // second divided by first, rounded to two places; for rate 3/2 and
                                // Num 5 that is 5*2/3 = 3.33.
                                var vchangeRate = item.VChangeRate.Split('/');
                                // Equal halves leave CastNum equal to Num. Only the first two
                                // parts of the split are used.
                                if (vchangeRate[0].Equals(vchangeRate[1]) || vchangeRate[0].IsEmpty() || vchangeRate[1].IsEmpty())
                                    item.CastNum = item.Num;
                                else
                                    item.CastNum = Math.Round((item.Num * double.Parse(vchangeRate[1]) / double.Parse(vchangeRate[0])), 2);
                            }
                            else
                            {
                                // With no rate, or a rate that is not two numbers, CastNum equals Num.
                                item.CastNum = item.Num;
                            }
                        }
                    }
                    // No sorting is applied, so rows keep the query's order within each factory,
                    // and factories follow the input order.
                    list.AddRange(current);
                }
            }

            if (list.Count < 1)
                return "无记录。";


            // The suffix is the bracketed range, then one bracket per factory alias, then the
            // material code if given, and it is cut to 50 characters.
            var suffix = "【" + ClockUtility.DateTime(input.Begin).Lucid(true) + "-" + ClockUtility.DateTime(input.End).Lucid(true) + "】";

            foreach (var profile in input.Factories)
            {
                var factory = Poly.GetFactory(profile);
                if (factory == null) continue;
                suffix += "【" + factory.Alias;
                suffix += "】";
            }

            if (input.MaterialCode.NotEmpty())
                suffix += "【" + input.MaterialCode + "】";

            if (suffix.Length > 50)
                suffix = suffix.Substring(0, 50);//截取固定长度，超出长度的时候 桌面点击日志文件报错 文件名过长 其它软件应该也有这样的问题
            var jsonFile = Json.From(list);
            var xlsxFile = GenXlsx(list);
            SaveFile($"原材料退库历史.json", jsonFile.ToString().Bytes(), false);
            SaveFile($"原材料退库历史{suffix}.xlsx", xlsxFile, true);
            return null;
        }

        /// <summary>
        /// Doubles single quotes so a value such as A'B is written as 'A''B' and cannot end its
        /// literal early; null stays null.
        /// </summary>
        private static string Escape(string text) => text?.Replace("'", "''");

        /// <summary>
        /// Header cells use the bold, filled style0 and data cells the bordered, centered style1;
        /// the 19 header names and the 19 values per row are matched by position, so a new column
        /// needs an entry in both arrays.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            var book = new XSSFWorkbook();
            var style1 = book.CreateCellStyle();
            var style0 = book.CreateCellStyle();
            style0.FillForegroundColor = 57;
            style0.FillPattern = FillPattern.SolidForeground;

            var fontStyle = (XSSFFont)book.CreateFont();
            fontStyle.FontHeightInPoints = 11;//设置字体大小
            fontStyle.IsBold = true;//加粗
            style0.SetFont(fontStyle);//选择需要用到的字体格式
            style0.BorderTop = BorderStyle.Thin;
            style0.BorderBottom = BorderStyle.Thin;
            style0.BorderLeft = BorderStyle.Thin;
            style0.BorderRight = BorderStyle.Thin;

            style1.BorderTop = BorderStyle.Thin;
            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;

            style1.Alignment = HorizontalAlignment.Center;
            style0.Alignment = HorizontalAlignment.Center;


            var sheet = book.CreateSheet("sheet1");
            var cloumnName = new string[] { "日期", "时间", "生产基地", "退库部门", "退库工单", "仓库", "库位", "批次号", "物料类别", "料号", "描述", "退库数量", "辅数量", "单位", "辅单位", "换算率", "供应商", "代采供应商","NCC单据号" };
            var rowIndex0 = sheet.CreateRow(0);
            for (int i = 0; i < cloumnName.Length; i++)
            {
                var cell = rowIndex0.CreateCell(i);
                cell.SetCellValue(cloumnName[i]);
                cell.CellStyle = style0;
            }


            foreach (var item in list)
            {
                // Num and CastNum are written as doubles, and VChangeRate as its original text.
                sheet.AddCells(new object[] { item.Date, item.Time, item.FactoryAlias, item.Department, item.WorkerOrder, item.Stock, item.Location, item.BatchNo, item.MatType, item.MatCode, item.MatDesc, item.Num, item.CastNum, item.Unit, item.CastUnit, item.VChangeRate, item.Supplier, item.AgentSupplier, item.NccNo }, style1);
            }
            return book.ToBytes();
        }

        /// <summary>
        /// Begin and End must be text DateTime.Parse accepts; MaterialType, Suppliers and
        /// AgentsupplierId are id lists used in IN clauses, and MaterialCode must match exactly.
        /// </summary>
        class Input
        {
            public string[] Factories { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
            public string[] MaterialType { get; set; }
            public string[] Suppliers { get; set; }
            public string[] AgentsupplierId { get; set; }
            public string MaterialCode { get; set; }
        }


        /// <summary>
        /// Query fills the selected columns by name; Date, Time, Supplier, AgentSupplier and
        /// CastNum are not selected and are set afterwards in Execute, with Date and Time
        /// defaulting to empty.
        /// </summary>
        class Output
        {
            public long Created { get; set; }
            public string FactoryAlias { get; set; }
            public string Department { get; set; }
            public string WorkerOrder { get; set; }
            public string Stock { get; set; }
            public string Location { get; set; }
            public string BatchNo { get; set; }
            public string MatType { get; set; }
            public string MatCode { get; set; }
            public string MatDesc { get; set; }
            public double Num { get; set; }
            public double CastNum { get; set; }
            public string Unit { get; set; }
            public string CastUnit { get; set; }
            public string VChangeRate { get; set; }
            public string SupplierId { get; set; }
            public string AgentSupplierId { get; set; }
            public string Supplier { get; set; }
            public string AgentSupplier { get; set; }
            public string NccNo { get; set; }
            public string Date { get; set; } = "";
            public string Time { get; set; } = "";
        }
    }
}
