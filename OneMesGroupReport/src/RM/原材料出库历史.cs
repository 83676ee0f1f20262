/*
 * Builds a raw-material outbound history report for one or more factories and saves it as a JSON
 * file and an .xlsx workbook. Execute parses the task condition into Input and loads suppliers
 * once. For each factory it reads workshop names from the factory's Poly database, then queries
 * stock-out logs from its RM database with SQL filters built from the input. It then swaps
 * supplier and workshop codes for names, derives the secondary quantity from the conversion rate,
 * and collects the rows. GenXlsx writes the rows under a fixed header, and a file-name tag is
 * built from the dates, factories, workshops, material code and work order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.Excel;
using System.Linq;
using XLSX = NPOI.XSSF.UserModel.XSSFWorkbook;
using One.MesFactory;
using Apewer;

namespace One.MesGroup.Report.RM
{
    [Template("原材料出库历史", null)]
    public class 原材料出库历史 : TemplateBase
    {
        public override string Execute()
        {
            // The task condition is JSON; a condition that yields no Input object stops the report
            // with an error message before any database is touched.
            var input = Apewer.Json.From(Task.Condition).Object<Input>(true, null);
            if (input == null)
                return "系统错误：查询条件无效。";
            if (input.Factories.IsEmpty())
                return "没有指定厂区。";

            var list = new List<Output>();

            // Suppliers are loaded once for all factories and keyed by Key so supplier IDs on each
            // row can be replaced by company names; ToDictionary throws if two suppliers share a
            // key.
            var suppliers = Poly.Business.ListSupplier(false, true).ToDictionary(a => a.Key);

            foreach (var profile in input.Factories)
            {
                // A factory that cannot be resolved from the profile or has no RM database is
                // skipped silently, so a bad profile gives fewer rows rather than an error.
                var factory = base.Poly.GetFactoryByProfile(profile);
                if (factory == null || factory.RmDB.IsEmpty())
                    continue;

                var source = base.Poly.GetSource(factory.RmDB);
                if (source == null)
                    continue;

                // The Poly source is only needed for workshop names, yet a factory without one is
                // skipped entirely, so none of its outbound rows appear.
                var area = base.Poly.GetSource(factory.PolyDB);
                if (area == null)
                    continue;

                //车间数据

                Dictionary<string, AreaModel> areaDict = new Dictionary<string, AreaModel>();

                // Workshop code to description map, used later to replace sol.AreaCode on each
                // row; only rows with _flag = 1 are read, and a duplicate code would make
                // ToDictionary throw.
                using (var client = area.Connect())
                {
                    // 查找数据
                    var sc = $@"select area_code as code,area_desc as description
                        from area where _flag = 1 ";

                    // AreaModel properties are matched by the SQL aliases code and description, so
                    // renaming either side breaks the mapping.
                    areaDict = client.Query<AreaModel>(sc).ToDictionary(a => a.code);
                }

                //再取原材料的相关信息数据.
                var areaFlag = new List<string>();

                //建立查询条件集合
                if (input.Begin.NotEmpty())
                {
                    // A Begin that fails to parse adds no lower bound instead of failing; the
                    // bound compares sol._updated with the numeric stamp of the time, the same
                    // form later read into Output.Created.
                    var time = Apewer.ClockUtility.Parse(input.Begin);
                    if (time != null)
                        areaFlag.Add($"sol._updated >= {time.Value.Stamp()}");
                }
                // End is an exclusive upper bound, so End set to a day's midnight leaves out that
                // day.
                if (input.End.NotEmpty())
                {
                    var time = Apewer.ClockUtility.Parse(input.End);
                    if (time != null)
                        areaFlag.Add($"sol._updated < {time.Value.Stamp()}");
                }
                // Each selected workshop is escaped and quoted into an IN list, e.g. ["A","B"]
                // becomes sol.AreaCode in ('A','B').
                if (input.workshops?.Length > 0)
                    areaFlag.Add("sol.AreaCode in ('" + string.Join("','", input.workshops.Select(x => Escape(x))) + "')");
                // Work order and, below, material code are substring matches via LIKE '%...%',
                // while the other filters need exact values.
                if (input.Workorder?.Length > 0)
                    areaFlag.Add($"sol.WorkOrder like '%{Escape(input.Workorder)}%'");
                // The supplier filter applies to the batch's SupplierId, not to any field of the
                // log row.
                if (input.Supplier?.Length > 0)
                    areaFlag.Add("b.SupplierId in ('" + string.Join("','", input.Supplier.Select(x => Escape(x))) + "')");
                if (input.SecondSupplierId?.Length > 0)
                    areaFlag.Add("sol.SecondSupplier in ('" + string.Join("','", input.SecondSupplierId.Select(x => Escape(x))) + "')");
                // e is left-joined, so an exact match on e._key also drops every row whose batch
                // has no active stock record; the same holds for the location filter on f.
                if (input.StockId.NotEmpty())
                    areaFlag.Add($"e._key = '{Escape(input.StockId)}'");
                if (input.LocationId?.Length > 0)
                    areaFlag.Add("f._key in ('" + string.Join("','", input.LocationId.Select(x => Escape(x))) + "')");
                if (input.MaterialCode.NotEmpty())
                {
                    // Spaces are stripped and written back into input.MaterialCode, so the
                    // file-name tag built later shows the code without spaces too.
                    input.MaterialCode = input.MaterialCode.Replace(" ", "");
                    areaFlag.Add($"sol.MaterialCode like '%{Escape(input.MaterialCode)}%'");
                }

                //时间、工单和线边仓可以进来判断
                var inAreaFlag = areaFlag.Count < 1 ? "" : " and " + string.Join(" and ", areaFlag);

                // The factory alias is embedded as a literal column so rows from different
                // factories stay distinguishable after merging; the inner join keeps only log rows
                // whose BatchId matches a batch, and only logs with Status = 1 and _flag = 1 are
                // read.
                string getListSql = $@"
                    select '{ factory.Alias }' as FactoryAlias, sol._updated as Created,sol.AreaCode as Area,sol.WorkOrder,sol.LineStockName as LineArea,sol.StockName as Warehouse
                    ,f.LocationName AS Location,sol.BatchNumber as BatchNum,sol.SubBatchNumber as SubBatchNum,sol.MaterialCode as MaterialCode,g.Name AS MaterialTypeDesc
                    ,c.Description AS MaterialDesc, sol.StockOutQty as StockOutQty,b.SupplierBatchNumber as SupplierBatchNum,b.SupplierId AS Supplier,sol.SecondSupplier as SecondSupplier,
                    op.remark as cunitid,op1.remark as castunitid,c.vchangerate as conversion_rate, b.agentsupplierid as agentsupplier_id,sol.operatorcode as Consignor,b.document_no as DocumentNo
                    from rm_stock_out_log sol
                    inner join rm_material_batch b on b._key = sol.BatchId 
                    left join rm_material c on c.Code= sol.MaterialCode and c.Status = 1
                    left join rm_stock e on e._key =b.StockId and e.Status = 1
                    left join rm_stock_location f on f._key = b.LocationId and f.Status = 1
                    left join rm_material_type g on g._key = b.MaterialTypeId and g.Status = 1
                    left join rm_options op on op._key = c.cunitid
                    left join rm_options op1 on op1._key = c.castunitid
                    where sol.Status=1 and sol._flag=1 {inAreaFlag}";

                // Each factory's RM connection is opened and disposed per factory; the continue
                // below leaves the using block, so the client is still disposed.
                using (var client = source.Connect())
                {
                    // Rows are sorted by Created within each factory only; the final list is the
                    // factories' blocks in input order, not one global time order.
                    var aa = client.Query<Output>(getListSql).OrderBy(a => a.Created);

                    if (aa.IsEmpty())
                        continue;

                    if (!aa.IsEmpty())
                        foreach (var item in aa)
                        {
                            // A workshop code missing from areaDict becomes an empty string, so
                            // the sheet never shows raw codes.
                            item.Area = item.Area.IsEmpty() ? "" : areaDict.ContainsKey(item.Area) ? areaDict[item.Area].description : "";
                            // Supplier IDs become company names; an unknown ID or empty value
                            // becomes an empty string.
                            item.Supplier = item.Supplier.IsEmpty() ? "" : suppliers.ContainsKey(item.Supplier) ? suppliers[item.Supplier].Company?.Name : "";
                            // A null SecondSupplier stays null, and an ID absent from the supplier
                            // map is set to null rather than an empty string.
                            if (item.SecondSupplier != null)
                                item.SecondSupplier = item.SecondSupplier.IsEmpty() ? "" : suppliers.ContainsKey(item.SecondSupplier) ? suppliers[item.SecondSupplier].Company?.Name : null;
                            // StockOutSqty is only set here; rows whose conversion_rate fails
                            // IsRate keep a secondary quantity of 0.
                            if (item.conversion_rate.IsRate())
                            {
                                // conversion_rate is read as "main/secondary", so the secondary
                                // quantity is qty * second / first, e.g. "2/5" with qty 10 gives
                                // 25. A value without a slash or with a non-number converts nothing.
                                var beifen = item.conversion_rate.Split('/');
                                var StockOutNow = double.Parse(beifen[0]);
                                var Stockoutlater = double.Parse(beifen[1]);
                                item.StockOutSqty = item.StockOutQty * Stockoutlater / StockOutNow;
                            }

                            // Both quantities are rounded to 4 decimals after the conversion, so
                            // the ratio is applied to the unrounded main quantity.
                            item.StockOutQty = Math.Round(item.StockOutQty, 4);
                            item.StockOutSqty = Math.Round(item.StockOutSqty, 4);
                        }

                    list.AddRange(aa);
                }
            }

            // When no factory returned rows, nothing is saved and the message is the result; a
            // null result means files were produced.
            if (list.Count < 1)
                return "无记录。";

            // The JSON holds the same rows as the workbook, including fields such as
            // SupplierBatchNum and agentsupplier_id that are not sheet columns.
            var json = Apewer.Json.From(list, false, -1);
            var bytes = GenXlsx(list);

            // File-name tag starts with the Begin–End range in brackets, followed by one bracket
            // per factory and brackets for material code and work order.
            var ff = "【" + Apewer.ClockUtility.DateTime(input.Begin).Lucid(true, false, false, false) + "-" + Apewer.ClockUtility.DateTime(input.End).Lucid(true, false, false, false) + "】";

            foreach (var i in input.Factories)
            {
                // Factories are looked up again with GetFactory here, a different call from the
                // GetFactoryByProfile used for the query; unresolved ones add nothing to the tag.
                var factory = base.Poly.GetFactory(i);
                if (factory == null)
                    continue;
                ff += "【" + factory.Alias;
                // With workshops selected, the factory's matching area descriptions are appended
                // joined by "&", e.g. two workshops give "-Name1&Name2".
                if (input.workshops?.Length > 0)
                {
                    ff += "-";
                    if (factory.PolyDB.IsEmpty())
                        continue;
                    var areaSource = base.Poly.GetSource(factory.PolyDB);
                    if (areaSource == null)
                        continue;
                    using (var client = areaSource.Connect())
                    {
                        // All areas are listed and then filtered in memory to the selected codes.
                        var f = client.List<One.MesFactory.Area>().Where(x => input.workshops.IndexOf(x.area_code) > -1).Select(x => x.area_desc).ToList().Join("&");
                        ff += f;
                    } 
                }
                ff += "】";
            }
            if (input.MaterialCode.NotEmpty())
                ff += "【" + input.MaterialCode + "】";
            if (input.Workorder.NotEmpty())
                ff += "【" + input.Workorder + "】";
            // The tag is cut to its first 50 characters, which can cut off a closing bracket.
            if(ff.Length > 50)
            {
                ff = ff.Substring(0, 50);
            }

            SaveFile("原材料出库历史.json", json.ToString().Bytes(), false);
            SaveFile($"原材料出库历史{ff}.xlsx", bytes, true);
            return null;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so a value can sit inside a '...' SQL literal,
        /// e.g. O'Neil becomes O''Neil; null stays null.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Builds a single-sheet workbook: a bold, filled header row in row 0, then one bordered,
        /// centred row per Output via AddCells, returned as bytes.
        /// </summary>
        byte[] GenXlsx(List<Output> list)
        {
            var workbook = new XLSX();
            var cellStyle = workbook.CreateCellStyle();
            var cellStyle1 = workbook.CreateCellStyle();
            cellStyle1.FillForegroundColor = IndexedColors.LightCornflowerBlue.Index;
            cellStyle1.FillPattern = FillPattern.SolidForeground;
            var xlsxFont = (XSSFFont)workbook.CreateFont();
            xlsxFont.FontHeightInPoints = 11;
            xlsxFont.IsBold = true;
            cellStyle1.SetFont(xlsxFont);
            cellStyle1.BorderTop = BorderStyle.Thin;
            cellStyle1.BorderBottom = BorderStyle.Thin;
            cellStyle1.BorderLeft = BorderStyle.Thin;
            cellStyle1.BorderRight = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle1.Alignment = HorizontalAlignment.Center;
            //创建Sheet
            var sheet = (ISheet)workbook.CreateSheet("sheet1");
            // 22 headers; the object array written per row below must keep the same order and
            // count, or values land under the wrong heading.
            string[] heads = { "日期", "时间", "生产基地", "仓库","库位","批次号", "子批次号", "物料类别",
                "料号", "物料描述", "发料主数量", "发料辅数量",
                "主单位", "辅单位", "换算率", "供应商","代采供应商", "发料车间","线边仓", "工单","发货人","到货单单据号"};
            var row = sheet.CreateRow(0);
            for (int j = 0; j < heads.Length; j++) 
            {
                var cell = row.CreateCell(j);
                cell.SetCellValue(heads[j]);
                cell.CellStyle = cellStyle1;
            }
            foreach (var model in list)
                sheet.AddCells(new object[] { model.CreatedDate, model.CreatedTime, model.FactoryAlias, model.Warehouse, model.Location,
                    model.BatchNum, model.SubBatchNum, model.MaterialTypeDesc, model.MaterialCode, model.MaterialDesc, model.StockOutQty, model.StockOutSqty,
                    model.cunitid, model.castunitid, model.conversion_rate, model.Supplier,model.SecondSupplier,model.Area, model.LineArea,
                    model.WorkOrder,model.Consignor,model.DocumentNo
                    }, cellStyle);
            return workbook.ToBytes();
        }

        /// <summary>
        /// Filter fields read from the task's JSON condition; only Factories is required, and every
        /// other empty or null field adds no SQL condition.
        /// </summary>
        private class Input
        {
            public string[] Factories { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
            public string[] workshops { get; set; }
            public string Workorder { get; set; }
            public string[] Supplier { get; set; }
            public string[] SecondSupplierId { get; set; } 
            public string MaterialCode { get; set; }
            public string StockId { get; set; }
            public string[] LocationId { get; set; }
        }

        /// <summary>
        /// Row model filled by matching SQL column aliases to property names; Area, Supplier,
        /// SecondSupplier and StockOutSqty are rewritten after loading.
        /// </summary>
        private class Output
        {
            public string FactoryAlias { get; set; }
            /// <summary>
            /// 日期
            /// </summary>
            public long Created { get; set; }
            /// <summary>
            /// 日期
            /// </summary>
            public string CreatedDate => Apewer.ClockUtility.DateTime(Created).Lucid(true, false, true, true);
            /// <summary>
            /// 时间
            /// </summary>
            public string CreatedTime => Apewer.ClockUtility.DateTime(Created).Lucid(false, true, true, false);
            /// <summary>
            /// 车间
            /// </summary>
            public string Area { get; set; }

            public string AreaDesc { get; set; }
            /// <summary>
            /// 工单号
            /// </summary>
            public string WorkOrder { get; set; }
            /// <summary>
            /// 线边仓
            /// </summary>
            public string LineArea { get; set; }
            /// <summary>
            /// 仓库
            /// </summary>
            public string Warehouse { get; set; }
            /// <summary>
            /// 库位
            /// </summary>
            public string Location { get; set; }
            /// <summary>
            /// 批次
            /// </summary>
            public string BatchNum { get; set; }
            /// <summary>
            /// 子批次
            /// </summary>
            public string SubBatchNum { get; set; }
            /// <summary>
            /// 料号
            /// </summary>
            public string MaterialCode { get; set; }
            /// <summary>
            /// 物料类型
            /// </summary>
            public string MaterialTypeDesc { get; set; }
            /// <summary>
            /// 物料描述
            /// </summary>
            public string MaterialDesc { get; set; }
            
            /// <summary>
            /// 出库量
            /// </summary>
            public double StockOutQty { get; set; }
            /// <summary>
            /// 出库辅数量
            /// </summary>
            public double StockOutSqty { get; set; }
            /// <summary>
            /// Text read from rm_material.vchangerate in the form "main/secondary"; the raw text is
            /// also written to the 换算率 column.
            /// </summary>
            public string conversion_rate { get; set; }
            /// <summary>
            /// 供应商批次
            /// </summary>
            public string SupplierBatchNum { get; set; }
            /// <summary>
            /// 代采供应商_id
            /// </summary>
            public string agentsupplier_id { get; set; }
            /// <summary>
            /// 供应商
            /// </summary>
            public string Supplier { get; set; }
            /// <summary>
            /// 发料人
            /// </summary>
            public string Consignor { get; set; }
            /// <summary>
            /// 代采供应商
            /// </summary>
            public string SecondSupplier { get; set; }
            /// <summary>
            /// 主单位
            /// </summary>
            public string cunitid { get; set; }
            /// <summary>
            /// 辅单位
            /// </summary>
            public string castunitid { get; set; }
            /// <summary>
            /// 到货单单据号
            /// </summary>
            public string DocumentNo { get; set; }
        }
        /// <summary>
        /// Target of the workshop query; the property names must equal the SQL aliases code and
        /// description.
        /// </summary>
        private class AreaModel
        {
           public string code { get; set; }

            public string description { get; set; }
        }
    }
}
