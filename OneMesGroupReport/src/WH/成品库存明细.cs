/*
 * Builds a finished-goods stock report: it picks factories, finds the pallets in stock at each
 * one, reads the module serials on those pallets, and rolls them up into rows with a module count
 * and total power. Execute does the whole pass and fills the instance field type, which GenXlsx
 * then reads to choose its column layout, so GenXlsx must run after type is set. When any chosen
 * factory is 瞩日, the database groups the rows; otherwise the code reads one row per serial, adds
 * material codes from the warehouse assembly table and groups the rows in memory. The result is
 * saved both as JSON and as an .xlsx workbook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Apewer;
using Apewer.Source;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One;
using One.MesGroup;
using One.MesGroup.Poly;
using One.Wms;

namespace One.MesGroup.Report.WH
{
    [Template("成品库存明细", null)]
    public class 成品库存明细 : TemplateBase
    {
        /// <summary>
        /// Query condition read from the task's JSON.
        /// </summary>
        [Serializable]
        private class Input
        {
            public string[] Factories { get; set; }
            public string[] Stocks { get; set; }
            public string[] Workorders { get; set; }
            /// <summary>
            /// Pallet numbers as one block of text, one pallet per line.
            /// </summary>
            public string Pallets { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
        }

        /// <summary>
        /// One summary row: one set of attribute values with its module count and summed power. It
        /// is used for both the JSON file and the sheet rows.
        /// </summary>
        [Serializable]
        class Output
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }//基地
            public string serial_final { get; set; }//等级
            public string serial_power { get; set; }//档位
            public string serial_current { get; set; }//电流
            public string jbox_spec { get; set; }//接线盒型号
            public string glass_type { get; set; }//玻璃镀膜
            public string bksheet_color { get; set; }//背板颜色
            public string serial_color { get; set; }//组件颜色
            public string material_code { get; set; }//物料编码
            public string ord_code { get; set; }//订单编号
            public string wo_code { get; set; }//工单号
            public string ord_customer { get; set; }//客户
            public string prd_spec { get; set; }//产品规格
            public string prd_code { get; set; }//产品编码
            public string prd_bushar { get; set; }//栅线数
            public long serials { get; set; }//数量（块）
            public double watts { get; set; }//总功率

            /// <summary>
            /// Converts total watts to megawatts, rounded to 4 places: 1,234,567 W gives 1.2346.
            /// </summary>
            public double millian_watts => Math.Round(watts / 1000000, 4);
        }

        /// <summary>
        /// 导出Excel时的原始数据
        /// </summary>
        [Serializable]
        class OriginData
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }//基地
            /// <summary>
            /// Join key into the Serials list, which supplies material_code before grouping.
            /// </summary>
            public string serial_nbr { get; set; }//组件码
            public string serial_final { get; set; }//等级
            public string serial_power { get; set; }//档位
            public string serial_current { get; set; }//电流
            public string jbox_spec { get; set; }//接线盒型号
            public string glass_type { get; set; }//玻璃镀膜
            public string bksheet_color { get; set; }//背板颜色
            public string serial_color { get; set; }//组件颜色
            public string material_code { get; set; }//物料编码
            public string ord_code { get; set; }//订单编号
            public string wo_code { get; set; }//工单号
            public string ord_customer { get; set; }//客户
            public string prd_spec { get; set; }//产品规格
            public string prd_code { get; set; }//产品编码
            public string prd_bushar { get; set; }//栅线数
        }
        /// <summary>
        /// Maps a serial number to a material code, read from wh_assembly_status. The list is only
        /// filled in non-ZR mode.
        /// </summary>
        class Serials
        {
            public string serial_nbr { get; set; }
            public string materialCode { get; set; }
        }
        /// <summary>
        /// Either "ZR" or empty. Execute sets it and GenXlsx reads it to pick the header and cell
        /// layout.
        /// </summary>
        public string type = "";

        /// <summary>
        /// Returns the body of a SQL IN list, with the outer quotes added by the caller. A null
        /// input gives "", so the clause becomes in ('').
        /// </summary>
        private static string SqlList(IEnumerable<string> values)
        {
            if (values == null) return "";
            // Each single quote is doubled, so a value stays inside its literal: a'b becomes a''b,
            // and ["A1","B2"] joins to A1','B2.
            return string.Join("','", values.Select(v => v?.Replace("'", "''")));
        }

        /// <summary>
        /// Returns an error message as text, or null once both files are saved. SQL failures are
        /// thrown as SqlException, not returned.
        /// </summary>
        public override string Execute()
        {
            // An empty or malformed condition gives null here and ends the run with a message.
            var condition = Json.From(Task.Condition).Object<Input>(true, null, false);
            if (condition == null) return "查询条件无效。";

            // Factories matching by either Key or Profile are kept. With no factory filter, every
            // listed factory is queried.
            var factories = Poly.ListFactory();
            if (condition.Factories.NotEmpty())
            {
                var input = TextUtility.Distinct(condition.Factories);
                factories = factories.Where(x => input.Contains(x.Key) || input.Contains(x.Profile)).ToArray();
            }
            // Shared by all factories in the loop, so a serial number found at any earlier factory
            // can supply a material code later.
            List<Serials> sers = new List<Serials>();
            var list = new List<Output>();
            // Full factory list, used as fallback sources when a factory has no PolyDB of its own.
            var polyFactorys = Poly.ListFactory();
            // Decided once, before the loop, from the filtered factories.
            type = factories.Any(x => x.Alias == "瞩日") ? "ZR" : "";
            foreach (var factory in factories)
            {
                // When any requested factory is named 瞩日, type is "ZR" for every factory in the
                // loop and also decides the column layout in GenXlsx.
                if (factory.Alias == "瞩日") { type = "ZR"; }

                var whWheres = "";
                // The stock filter matches warehouse keys in rm_stock.
                if (condition.Stocks.NotEmpty())
                {
                    whWheres = " and s._key in ('" + SqlList(condition.Stocks) + "')";
                }
                var pall = "";
                // The pallet filter comes from user input; pallets is then replaced by the pallets
                // the warehouse actually holds.
                var pallets = condition.Pallets.SplitLines();
                if (pallets.NotEmpty())
                {
                    pall = " and p.pallet_nbr in ('" + SqlList(pallets) + "')";
                }
                // A factory without a warehouse database is skipped entirely.
                using (var whDb = Poly.WhDB(factory.Key))
                {
                    if (whDb == null) continue;
                    // Keeps only active pallets with status 2, 3 or 4 in active stock. Since
                    // s._flag = 1 needs a matching rm_stock row, the left join drops pallets
                    // without a warehouse.
                    pallets = whDb.Column($@"
                    select p.pallet_nbr
                    from wh_pack_pallets p
                    left join rm_stock s on p.warehouse_key = s._key
                    where s._flag = 1 {whWheres}
                    and p._flag = 1 and p.status > 1 and p.status < 5 {pall}
                    ");
                    // The ZR path needs no material lookup, because its query groups rows in the
                    // database without a material column.
                    if (type != "ZR")
                    {
                        //调用组装表 取序列号获取物料信息
                        var wheresM = $@"select distinct serial_nbr,materialCode from  wh_assembly_status where pallet_nbr in ('{SqlList(pallets)}') ";
                        var queryM = whDb.Query(wheresM);
                        if (!queryM.Success) throw new SqlException(queryM);
                        // With no assembly rows, this factory is skipped before its serials are
                        // ever queried.
                        if (queryM.Rows < 1) continue;
                        sers.AddRange(SourceUtility.Fill<Serials>(queryM).ToList());
                    }
                }


                // Duplicate pallet numbers are removed so the IN list stays short; an empty result
                // skips the factory.
                pallets = TextUtility.Distinct(pallets);

                if (pallets.IsEmpty()) continue;


                // The work-order filter is optional. Left empty, it adds no clause.
                var workorders = TextUtility.Distinct(condition.Workorders);
                string wos = workorders.IsEmpty() ? "" : $@"and wo_code in ('{SqlList(workorders)}')";


                string sql = "";
                // ZR query: the database groups rows by attributes and returns serials as count(*)
                // and watts as the bigint sum of serial_power. It has no glass_type or
                // serial_color column.
                if (type == "ZR")
                {
                    sql = $@"
select
    serial_final,wo_code, serial_power, serial_current, jbox_spec, bksheet_color,s.ord_code, ord_customer, s.prd_code, prd_busbar as prd_bushar, prd_spec,
    count(*) as serials, sum(convert(bigint, serial_power)) watts
from serial s
left join product prd on s.prd_code = prd.prd_code
left join ord on s.ord_code = ord.ord_code
where s.pallet_nbr in ('{SqlList(pallets)}') {wos}
group by serial_final, serial_power, serial_current, jbox_spec,bksheet_color,s.ord_code, ord_customer, s.prd_code, prd_busbar, prd_spec, wo_code";
                }
                else
                {
                    // Non-ZR query: one row per serial with serial_nbr, so material codes can be
                    // matched per serial before grouping in memory.
                    sql = $@"
select
    serial_nbr,serial_final,wo_code, serial_power, serial_current, jbox_spec, glass_type, bksheet_color, serial_color, s.ord_code, ord_customer, s.prd_code, prd_busbar as prd_bushar, prd_spec--,was.materialCode as material_code,count(*) as serials, sum(convert(bigint, serial_power)) watts
from serial s
left join product prd on s.prd_code = prd.prd_code
left join ord on s.ord_code = ord.ord_code
where s.pallet_nbr in ('{SqlList(pallets)}') {wos}
--group by serial_final, serial_power, serial_current, jbox_spec, glass_type, bksheet_color, serial_color, s.ord_code, ord_customer, s.prd_code, prd_busbar, prd_spec, wo_code,was.materialCode";
                }

                using (var polyDb = Poly.PolyDB(factory.Key))
                {
                    // Without its own PolyDB, the same SQL runs against every factory's PolyDB,
                    // and all rows found are labelled with the current factory.
                    if (polyDb == null)
                    {
                        // A source with no rows is skipped. A failed query throws and ends the
                        // whole run.
                        foreach (var polyFactory in polyFactorys)
                        {
                            using (var polyDbT = Poly.PolyDB(polyFactory.Key))
                            {
                                if (polyDbT == null) continue;
                                using (var query = polyDbT.Query(sql))
                                {
                                    if (!query.Success) throw new SqlException(query);
                                    if (query.Rows < 1) continue;
                                    if (type == "ZR")
                                    {
                                        var output = SourceUtility.Fill<Output>(query);
                                        foreach (var record in output)
                                        {
                                            // The SQL has no factory column, so profile and alias
                                            // come from the factory being processed.
                                            record.profile = factory.Profile;
                                            record.factory_alias = factory.Alias;
                                        }
                                        list.AddRange(output);
                                    }
                                    else
                                    {
                                        var originOutput = SourceUtility.Fill<OriginData>(query);
                                        foreach (var record in originOutput)
                                        {
                                            // Linear search over all collected serials. The first
                                            // match wins, and unmatched serials keep a null
                                            // material_code.
                                            var temp = sers.Where(x => x.serial_nbr == record.serial_nbr);
                                            if (!temp.IsEmpty())
                                            {
                                                record.material_code = temp.FirstOrDefault().materialCode;
                                            }
                                        }
                                        // Groups on 14 attributes, material_code included. Serials
                                        // with powers "450", "450" and "455", all else equal, give
                                        // two rows: 2 modules and 900 W, then 1 module and 455 W.
                                        // A null power adds 0 to watts.
                                        var output = originOutput.GroupBy(x => new { x.serial_final, x.serial_power, x.serial_current, x.jbox_spec, x.glass_type, x.bksheet_color, x.serial_color, x.ord_code, x.ord_customer, x.prd_code, x.prd_spec, x.wo_code, x.material_code, x.prd_bushar }).Select(g => new Output
                                        {
                                            profile = factory.Profile,
                                            factory_alias = factory.Alias,
                                            serial_final = g.FirstOrDefault().serial_final,
                                            serial_power = g.FirstOrDefault().serial_power,
                                            serial_current = g.FirstOrDefault().serial_current,
                                            jbox_spec = g.FirstOrDefault().jbox_spec,
                                            glass_type = g.FirstOrDefault().glass_type,
                                            bksheet_color = g.FirstOrDefault().bksheet_color,
                                            serial_color = g.FirstOrDefault().serial_color,
                                            ord_code = g.FirstOrDefault().ord_code,
                                            ord_customer = g.FirstOrDefault().ord_customer,
                                            prd_code = g.FirstOrDefault().prd_code,
                                            prd_spec = g.FirstOrDefault().prd_spec,
                                            wo_code = g.FirstOrDefault().wo_code,
                                            material_code = g.FirstOrDefault().material_code,
                                            prd_bushar = g.FirstOrDefault().prd_bushar,
                                            serials = g.Count(),
                                            watts = g.Sum(a => Convert.ToDouble(a.serial_power)),
                                        }).ToList();
                                        System.Console.WriteLine(output);

                                        list.AddRange(output);
                                    }
                                }
                            }
                        }
                        // Fallback sources are done; the factory's own query below is skipped.
                        continue;
                    }

                    using (var query = polyDb.Query(sql))
                    {
                        if (!query.Success) throw new SqlException(query);
                        // An empty result skips the factory; it is not an error.
                        if (query.Rows < 1) continue;
                        if (type == "ZR")
                        {
                            var output = SourceUtility.Fill<Output>(query);
                            foreach (var record in output)
                            {
                                record.profile = factory.Profile;
                                record.factory_alias = factory.Alias;
                            }
                            list.AddRange(output);
                        }
                        else
                        {
                            var originOutput = SourceUtility.Fill<OriginData>(query);
                            foreach (var record in originOutput)
                            {
                                var temp = sers.Where(x => x.serial_nbr == record.serial_nbr);
                                if (!temp.IsEmpty())
                                {
                                    record.material_code = temp.FirstOrDefault().materialCode;
                                }
                            }
                            var output = originOutput.GroupBy(x => new { x.serial_final, x.serial_power, x.serial_current, x.jbox_spec, x.glass_type, x.bksheet_color, x.serial_color, x.ord_code, x.ord_customer, x.prd_code, x.prd_spec, x.wo_code, x.material_code, x.prd_bushar }).Select(g => new Output
                            {
                                profile = factory.Profile,
                                factory_alias = factory.Alias,
                                serial_final = g.FirstOrDefault().serial_final,
                                serial_power = g.FirstOrDefault().serial_power,
                                serial_current = g.FirstOrDefault().serial_current,
                                jbox_spec = g.FirstOrDefault().jbox_spec,
                                glass_type = g.FirstOrDefault().glass_type,
                                bksheet_color = g.FirstOrDefault().bksheet_color,
                                serial_color = g.FirstOrDefault().serial_color,
                                ord_code = g.FirstOrDefault().ord_code,
                                ord_customer = g.FirstOrDefault().ord_customer,
                                prd_code = g.FirstOrDefault().prd_code,
                                prd_spec = g.FirstOrDefault().prd_spec,
                                wo_code = g.FirstOrDefault().wo_code,
                                material_code = g.FirstOrDefault().material_code,
                                prd_bushar = g.FirstOrDefault().prd_bushar,
                                serials = g.Count(),
                                watts = g.Sum(a => Convert.ToDouble(a.serial_power)),
                            }).ToList();
                            System.Console.WriteLine(output);

                            list.AddRange(output);
                        }
                    }
                }
            }
            // Without rows, no file is written.
            if (list.Count < 1) return "无查询结果。";

            // Builds the file label, such as 【time】【alias-stockA&stockB】. Only factories with an
            // empty ParentKey add a bracket, and stock names appear only when stocks were
            // requested.
            string name = $@"【{DateTime.Now.Lucid()}】";
            foreach (var factory in factories)
            {
                // Only factories without a parent key add a segment to the name.
                if (!factory.ParentKey.NotEmpty())
                {
                    name += $"【{factory.Alias}";

                    if (condition.Stocks != null && condition.Stocks.Length > 0)
                    {
                        name += "-";
                        // A factory with no WhDB skips its stock names; its bracket is closed
                        // before continue.
                        if (factory.WhDB.IsEmpty()) { name += "】"; continue; }
                        // Stock names come from this factory's warehouse, keeping only the
                        // requested keys and joined with &.
                        using (var c = Poly.GetSource(factory.WhDB).Connect())
                            name += c.List<RStock>().Where(x => condition.Stocks.Contains(x.Key)).Select(x => x.Name).ToList().Join("&");
                    }

                    name += "】";
                }
            }
            // The label is cut at 50 characters, which can drop a closing bracket.
            if (name.Length > 50)
            {
                name = name.Substring(0, 50);
            }

            // The same rows are also saved as JSON, before the workbook.
            var bytes = Json.From(list, false, -1, false).ToString(false).Bytes();
            SaveFile("table.json", bytes, false);
            SaveFile($"成品库存明细{name}.xlsx", GenXlsx(list), true);
            return null;
        }
        /// <summary>
        /// 生成 xlsx 文件。
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            // Header cells use a bold, sea-green, centred style with thin borders. Data cells are
            // centred with thin borders.
            var workbook = new XSSFWorkbook();
            var cellstyleH = workbook.CreateCellStyle();
            var cellstyleB = workbook.CreateCellStyle();
            cellstyleB.FillForegroundColor = HSSFColor.SeaGreen.Index;
            cellstyleB.FillPattern = FillPattern.SolidForeground;
            XSSFFont fontB = (XSSFFont)workbook.CreateFont();
            fontB.FontHeightInPoints = 11;
            fontB.IsBold = true;
            cellstyleB.SetFont(fontB);
            cellstyleB.BorderTop = BorderStyle.Thin;
            cellstyleB.BorderBottom = BorderStyle.Thin;
            cellstyleB.BorderLeft = BorderStyle.Thin;
            cellstyleB.BorderRight = BorderStyle.Thin;
            cellstyleH.BorderTop = BorderStyle.Thin;
            cellstyleH.BorderBottom = BorderStyle.Thin;
            cellstyleH.BorderLeft = BorderStyle.Thin;
            cellstyleH.BorderRight = BorderStyle.Thin;
            cellstyleH.Alignment = HorizontalAlignment.Center;
            cellstyleB.Alignment = HorizontalAlignment.Center;
            var sheet = workbook.CreateSheet("sheet1");
            // Headers and cell values below must stay in the same order and count: 15 columns in
            // ZR mode, 18 otherwise.
            string[] items = new string[] { };
            if (type == "ZR")
            {
                items = new[]{
"生产基地","销售订单号","客户名称","功率档位", "物料编码", "产品规格", "产品编码", "工单号", "栅线数量", "接线盒型号", "最终等级", "背板颜色","电流档位", "数量（块）", "兆瓦"};
            }
            else
            {
                items = new[]{
"生产基地","订单号","工单号","客户","功率等级", "物料编码", "产品规格", "产品编码", "栅线数量", "接线盒型号","玻璃镀膜", "最终等级", "认证", "背板颜色", "组件颜色", "电流等级", "数量（块）", "兆瓦"
};
            }
            // The header goes in row 0. Data rows come from AddCells, one call for each output,
            // with the data style passed last.
            IRow row = sheet.CreateRow(0); ;
            for (int i = 0; i < items.Length; i++)
            {
                var cell = row.CreateCell(i);
                cell.SetCellValue(items[i]);

                cell.CellStyle = cellstyleB;
            }
            // The ZR layout has no glass coating, certification or module colour columns, matching
            // the ZR query.
            if (type == "ZR")
            {
                foreach (var output in list)
                {
                    sheet.AddCells(
                        output.factory_alias,
                        output.ord_code,
                        output.ord_customer,
                        output.serial_power,
                        output.material_code,
                        output.prd_spec,
                        output.prd_code,
                        output.wo_code,
                        output.prd_bushar,
                        output.jbox_spec,
                        output.serial_final,
                        output.bksheet_color,
                        output.serial_current,
                        output.serials,
                        output.millian_watts
                        , cellstyleH
                        );
                }
            }
            else
            {
                // The empty string fills the 认证 column, which has no source field.
                foreach (var output in list)
                {
                    sheet.AddCells(
                        output.factory_alias,
                        output.ord_code,
                        output.wo_code,
                        output.ord_customer,
                        output.serial_power,
                        output.material_code,
                        output.prd_spec,
                        output.prd_code,
                        output.prd_bushar,
                        output.jbox_spec,
                        output.glass_type,
                        output.serial_final,
                        "",
                        output.bksheet_color,
                        output.serial_color,
                        output.serial_current,
                        output.serials,
                        output.millian_watts
                        , cellstyleH
                        );
                }
            }
            // Returns the workbook bytes, which Execute saves as the .xlsx file.
            return workbook.ToBytes();
        }
    }
}
