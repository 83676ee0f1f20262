/*
 * Builds the raw-material transfer history report. The JSON condition is parsed into Input, and
 * for each listed factory that resolves to a source with an RmDB, one query over
 * rm_transfer_record is run. That query is joined to the material, type, stock and location
 * tables, and its rows are appended to one shared list. When rows were collected, the list is
 * saved as a JSON file and as an xlsx sheet from GenXlsx, and null is returned; every other return
 * is a message string.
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
    [Template("原材料移库历史")]
    public class 原材料移库历史 : TemplateBase
    {
        public override string Execute()
        {
            // A null result means the condition text could not be read as an Input; both early
            // returns hand back a message instead of null.
            var input = Json.From(Task.Condition).Object<Input>();
            if (input == null)
                return "系统错误：查询条件无效。";
            if (input.Factories.IsEmpty())
                return "没有指定厂区。";
            var list = new List<Output>();

            var suppliers = Poly.Business.ListSupplier().ToDictionary(a => a.Key);
            foreach (var profile in input.Factories)
            {
                var factory = Poly.GetFactoryByProfile(profile);
                // Factories that cannot be resolved or have no RmDB name are skipped quietly, so a
                // request naming only such factories ends in the no-records message.
                if (!factory || factory.RmDB.IsEmpty())
                    continue;
                var source = Poly.GetSource(factory.RmDB);
                if (!source)
                    continue;

                // The clauses depend only on input but are rebuilt for each factory; Begin and End
                // are escaped, quoted and compared as text literals against CreateTime, and both
                // bounds are inclusive.
                var wheres = new List<string>();
                if (input.Begin.NotEmpty())
                    wheres.Add($"a.CreateTime >= '{Escape(input.Begin)}'");
                if (input.End.NotEmpty())
                    wheres.Add($"a.CreateTime <= '{Escape(input.End)}'");
                if (input.MaterialCode.NotEmpty())
                    wheres.Add($"a.[ItemNo] = '{Escape(input.MaterialCode)}'");
                // With no filters the query ends in "where 1=1"; otherwise each clause follows "
                // and ", so MaterialCode X gives "where 1=1  and a.[ItemNo] = 'X'".
                var where = wheres.Count < 1 ? "" : " and " + string.Join(" and ", wheres);

                // The factory alias is written in as a constant column so every row records its
                // factory, and the column names are chosen to match Output's properties so
                // Query<Output> can fill them.
                var select = $@"
                    select '{factory.Alias}' as FactoryAlias
                   ,a.[CreateTime] --移库时间
                   ,a.[BatchNo]--物料批次
                   ,a.[ItemNo] --料号
	               ,b.Description -- 料号描述
	               ,c.Name --物料类别
                   ,a.[Warehouse]--原仓库
                   ,a.[Location]--原库位
                   ,d.Name as NewWarehouse--新仓库
                   ,e.LocationName as NewLocation--新库位
                   ,a.[Num] -- 收货数量]
	               ,d.Factory as NewFactory -- 新厂区
                   FROM [rm_transfer_record] a
                   left join  rm_material b
                   on a.ItemNo = b.Code
                   left join rm_material_type c
                   on b.MaterialTypeId = c._key
                   left join rm_stock d
                   on d._key = a.NewWarehouse
                   left join rm_stock_location e
                   on e._key = a.NewLocation 
                   where 1=1 {where}";
                using (var db = source.Connect())
                {
                    // Sorting is per factory and on the CreateTime text, and each factory's rows
                    // are appended in turn, so the combined list is grouped by factory rather than
                    // sorted by time overall.
                    var current = db.Query<Output>(select)
                        .OrderBy(a => a.CreateTime);
                    if (current.IsEmpty())
                        continue;

                    list.AddRange(current);
                }
            }

            if (list.Count < 1)
                return "无记录。";


            // The xlsx name suffix is the bracketed range, then one bracket per alias that
            // GetFactory finds, then the material code if given.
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

            // The cut counts characters, so it can fall inside a bracket and drop later aliases or
            // the material code.
            if (suffix.Length > 50)
                suffix = suffix.Substring(0, 50);//截取固定长度，超出长度的时候 桌面点击日志文件报错 文件名过长 其它软件应该也有这样的问题
            var jsonFile = Json.From(list);
            var xlsxFile = GenXlsx(list);
            // Only the xlsx name carries the suffix; the JSON name is the same on every run.
            SaveFile($"原材料移库历史.json", jsonFile.ToString().Bytes(), false);
            SaveFile($"原材料移库历史{suffix}.xlsx", xlsxFile, true);
            return null;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal, for example
        /// A'B becomes A''B; null stays null.
        /// </summary>
        private static string Escape(string text) => text?.Replace("'", "''");

        /// <summary>
        /// Writes a bold, filled header row in style0 and one bordered, centered row per item in
        /// style1; the header names and the values passed to AddCells are matched by position, so
        /// both lists must keep the same 13 columns in the same order.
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
            var cloumnName = new string[] { "生产基地", "移库日期", "移库时间", "物料批次", "物料号", "物料描述", "物料类别", "收货数量", "原仓库", "原库位", "新厂区", "新仓库", "新库位" };
            var rowIndex0 = sheet.CreateRow(0);
            for (int i = 0; i < cloumnName.Length; i++)
            {
                var cell = rowIndex0.CreateCell(i);
                cell.SetCellValue(cloumnName[i]);
                cell.CellStyle = style0;
            }


            foreach (var item in list)
            {
                sheet.AddCells(new object[] { item.FactoryAlias, item.CreatedDate, item.CreatedTime, item.BatchNo, item.ItemNo, item.Description, item.Name, item.Num, item.Warehouse, item.Location, item.NewFactory, item.NewWarehouse, item.NewLocation}, style1);
            }
            return book.ToBytes();
        }

        class Input
        {
            public string[] Factories { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
            public string MaterialCode { get; set; }
        }


        /// <summary>
        /// Filled from the query columns by name; CreatedDate and CreatedTime are recomputed from
        /// CreateTime on every read, and Num is kept as text.
        /// </summary>
        class Output
        {
            public string FactoryAlias { get; set; }
            public string CreateTime { get; set; }
            public string CreatedDate => ClockUtility.DateTime(CreateTime).Lucid(true, false, true, true);
            public string CreatedTime => ClockUtility.DateTime(CreateTime).Lucid(false, true, true, false);
            public string BatchNo { get; set; }
            public string ItemNo { get; set; }
            public string Description { get; set; }
            public string Name { get; set; }
            public string Warehouse { get; set; }
            public string Location { get; set; }
            public string NewWarehouse { get; set; }
            public string NewLocation { get; set; }
            public string Num { get; set; }
            public string NewFactory { get; set; }
        }

        class AreaModel
        {
            public string code { get; set; }
            public string description { get; set; }
        }
    }
}
