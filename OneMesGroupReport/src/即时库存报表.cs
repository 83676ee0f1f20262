/*
 * Builds the real-time inventory report. For each selected factory it sums pallet quantities by
 * workorder, product, power, current and final grade from the warehouse database, and it loads
 * work orders, orders and products from that factory's Poly database into per-profile sets. It
 * then enriches every row by looking it up first in its own factory's data and then in any other
 * factory's data. Finally it computes megawatts from power grade and stock and writes a JSON dump
 * and an xlsx sheet. Rows carry the factory Profile until the enrichment loop replaces it with the
 * alias, so the lookups must run before that replacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Apewer;
using Apewer.IO;
using Apewer.Web;
using Apewer.Source;
using NPOI.XSSF.UserModel;
using Apewer.Excel;
using NPOI.SS.UserModel;
using One.MesFactory;
using One.MesGroup.Poly;
using One;

namespace One.MesGroup.Report
{
    [Template("即时库存报表")]
    public class 即时库存报表 : TemplateBase
    {
        public override string Execute()
        {
            return ExecuteWms();
        }
        private string ExecuteWms()
        {
            // Parses the task condition into Condition; a null result ends the run with a message.
            var condition = Apewer.Json.From(base.Task.Condition).Object<Condition>(true);
            if (condition == null)
                return "查询条件无效。";

            // Both filters are split on commas and quote characters and de-duplicated before being
            // joined into IN lists.
            var woarray = TextUtility.Distinct(condition.wo.Split(new char[] { '\'', ',' }));
            var gradearray = TextUtility.Distinct(condition.finalgrade.Split(new char[] { '\'', ',' }));

            var factorys = base.Poly.GetFactoryByKeyString(condition.factorykey);

            var output = new List<OutputItem>();
            // Keyed by factory Profile; each entry holds that factory's full list so later lookups
            // can search one factory or all of them.
            var codes = new ObjectSet<Product[]>();
            var orders = new ObjectSet<Order[]>();
            var workorders = new ObjectSet<Workorder[]>();

            // 遍历所有厂区，读取出现指定零件的数据。
            foreach (var factory in factorys)
            {
                var source = base.Poly.GetSource(factory.WhDB);
                if (source)
                {
                    // The optional filters are applied to the outer grouping keys, so the sums in
                    // the subqueries are still taken over all live pallets.
                    var wheres = new List<string>();
                    if (woarray.NotEmpty()) wheres.Add($"x.workorder in ('{woarray.Join("','")}')");
                    if (gradearray.NotEmpty()) wheres.Add($"x.final_grade in ('{gradearray.Join("','")}')");

                    var where = "";
                    if (wheres.NotEmpty()) where = "where " + wheres.Join(" and ");

                    // x lists each distinct grade combination of live pallets; b sums quantities
                    // in status -1/-2 as count_back; i splits quantities into count_in, count_out
                    // and count_cur by status as the inline comments describe. Combinations that
                    // have no returned pallets get count_back 0 through isnull.
                    var sql = $@"
select
    x.product_code, x.workorder, x.final_grade, x.power_grade, x.current_grade,
    isnull(b.count_back, 0) as count_back, i.count_in, i.count_out, i.count_cur
from (
    select distinct
        workorder, product_code, power_grade, current_grade, final_grade
    from wh_pack_pallets
    where _flag = 1
) x
left join (
    select workorder, product_code, power_grade, current_grade, final_grade, sum(pallet_qty) as count_back
    from wh_pack_pallets
    where _flag = 1 and [status] in (-1, -2)
    group by workorder, product_code, power_grade, current_grade, final_grade
) b on x.workorder = b.workorder and x.product_code = b.product_code and x.power_grade = b.power_grade and x.current_grade = b.current_grade and x.final_grade = b.final_grade
left join (
    select
        x.workorder, x.product_code, x.power_grade, x.current_grade, x.final_grade,
        sum(x.count_in) as count_in, sum(x.count_out) as count_out, sum(x.count_cur) as count_cur
    from (
        select
            workorder, product_code, power_grade, current_grade, final_grade,
            case when [status] in (-1, -2, 2, 3, 4, 5, 9, 21, 22) then pallet_qty else 0 end count_in, -- 有过入库动作
            case when [status] in (5, 9, 22) then pallet_qty else 0 end count_out, -- 有出库动作
            case when [status] in (2, 3, 4, 21) then pallet_qty else 0 end count_cur -- 库存
        from wh_pack_pallets
        where _flag = 1
    ) x
    group by x.workorder, x.product_code, x.power_grade, x.current_grade, x.final_grade
) i on x.workorder = i.workorder and x.product_code = i.product_code and x.power_grade = i.power_grade and x.current_grade = i.current_grade and x.final_grade = i.final_grade
{where}
order by x.product_code, x.workorder, x.final_grade, x.power_grade, x.current_grade
";
                    using (var db = source.Connect())
                    {
                        // Column names such as product_code and count_in land in OutputItem
                        // through its alias properties; profile is set to the Profile so that the
                        // enrichment loop can find this factory's lookup data.
                        var records_factory = db.Query<OutputItem>(sql);
                        foreach (var record_factory in records_factory)
                            record_factory.profile = factory.Profile;
                        output.AddRange(records_factory);
                    }


                    // 查询物料信息。
                    var polyDB = base.Poly.GetSource(factory.PolyDB);
                    if (polyDB)
                    {
                        using (var db = polyDB.Connect())
                        {
                            // Work orders, orders and products are loaded with the same argument
                            // and stored under the factory Profile.
                            workorders[factory.Profile] = db.List<Workorder>(0b_0001);
                            orders[factory.Profile] = db.List<Order>(0b_0001);
                            codes[factory.Profile] = db.List<Product>(0b_0001);
                        }
                    }
                }
            }


            // 填充名称型属性
            foreach (var record in output)
            {
                // The Profile is kept in a local because record.profile is replaced by the alias
                // on the next lines while the lookups still need the Profile.
                var profile = record.profile;

                // 基地名称
                var factory = factorys.Where(x => x.Profile == profile).ToArray().FirstOrDefault();

                record.profile = factory.Alias;

                // 工单
                Workorder workorder = null;
                // Looks in the record's own factory first; the loop below searches every factory's
                // list only when that finds nothing and stops at the first match.
                if ((workorders[profile]) != null) workorder = (workorders[profile]).Where(x => x.wo_code == record.workorder).ToArray().FirstOrDefault();


                if (!workorder)
                {
                    foreach (var value in workorders.Origin().Values)
                    {
                        workorder = value.Where(x => x.wo_code == record.wo_code).ToArray().FirstOrDefault();
                        if (workorder) break;
                    }
                }


                if (workorder)
                {
                    // The order code and OEM come only from the matched work order; without one
                    // they stay unset.
                    record.ord_code = workorder.wo_ord_code;
                    record.wo_oem = workorder.wo_oem;
                }

                // 订单
                Order order = null;
                // The order is found the same way, keyed by the order code taken from the work
                // order.
                if ((orders[profile]) != null) order = (orders[profile]).Where(x => x.ord_code == record.ord_code).ToArray().FirstOrDefault();

                if (!order)
                {
                    foreach (var value in orders.Origin().Values)
                    {
                        order = value.Where(x => x.ord_code == record.ord_code).ToArray().FirstOrDefault();
                        if (order) break;
                    }
                }


                // 物料Model
                Product code = null;
                // The product is matched on product_code the same way; description, family and
                // spec stay empty if no factory has it.
                if ((codes[profile]) != null) code = (codes[profile]).Where(x => x.prd_code == record.product_code).ToArray().FirstOrDefault();

                if (!code)
                {
                    foreach (var value in codes.Origin().Values)
                    {
                        code = value.Where(x => x.prd_code == record.product_code).ToArray().FirstOrDefault();
                        if (code) break;
                    }
                }

                // 物料
                if (code)
                {
                    record.prd_desc = code.prd_desc;
                    record.prd_family = code.prd_family;
                    record.prd_spec = code.prd_spec;
                }



                // Stock in megawatts: power grade times stock count divided by one million,
                // rounded to 4 places; e.g. "550" × 3600 = 1,980,000 → 1.98.
                record.millian_watts = Math.Round(record.power_grade.Double() * record.stockCount.Double() / 1000000, 4);

            }

            // 筛选报表名子
            var filename = "【" + DateTime.Now.Lucid(true) + "】";
            foreach (var item in factorys)
            {
                if (!item.ParentKey.NotEmpty())
                {
                    filename += "【" + item.Alias;
                    filename += "】";
                }
            }

            // The empty check comes after the file name is built but before any file is written.
            if (output.Count < 1) return "无数据。";

            // Truncates to 50 characters, as in the other report.
            if (filename.Length > 50) filename = filename.Substring(0, 50);

            // 输出Excel。
            var excel = GenerateXlsx(output);
            SaveFile($"即时库存报表.json", Apewer.Json.From(output).ToString().Bytes());
            SaveFile($"即时库存报表{filename}.xlsx", excel);


            return null;
        }
        /// <summary>
        /// 生成 Excel 文件字节
        /// </summary>
        private byte[] GenerateXlsx(List<OutputItem> list)
        {
            var book = new XSSFWorkbook();

            var styleCommon = book.CreateCellStyle();

            var styleHeader = book.CreateCellStyle();
            styleHeader.FillForegroundColor = 57;
            styleHeader.FillPattern = FillPattern.SolidForeground;
            var font1 = (XSSFFont)book.CreateFont();
            font1.FontHeightInPoints = 11;
            font1.IsBold = true;
            styleHeader.SetFont(font1);
            styleHeader.BorderTop = BorderStyle.Thin;
            styleHeader.BorderBottom = BorderStyle.Thin;
            styleHeader.BorderLeft = BorderStyle.Thin;
            styleHeader.BorderRight = BorderStyle.Thin;
            styleCommon.BorderTop = BorderStyle.Thin;
            styleCommon.BorderBottom = BorderStyle.Thin;
            styleCommon.BorderLeft = BorderStyle.Thin;
            styleCommon.BorderRight = BorderStyle.Thin;
            styleCommon.Alignment = HorizontalAlignment.Center;
            styleHeader.Alignment = HorizontalAlignment.Center;

            // The sheet has 16 columns, and each row array below lists its values in the same
            // order as the headers.
            var sheet = book.CreateSheet("组件跟踪报表");

            var headers = new string[] { "序号", "生产基地", "销售订单号", "工单号", "产品编码", "产品描述", "产品系列", "规格型号", "功率档位", "客户名称", "组件等级", "入库数量", "出货数量", "退库数量", "库存数量", "库存兆瓦数" };
            var header = sheet.CreateRow(0);
            for (int i = 0; i < headers.Length; i++)
            {
                var cell = header.CreateCell(i);
                cell.SetCellValue(headers[i]);
                cell.CellStyle = styleHeader;
            }

            var index = 0;
            foreach (var item in list)
            {
                sheet.AddCells(new object[] { ++index,
                    item.profile,
                    item.ord_code,
                    item.wo_code,
                    item.prd_code,
                    item.prd_desc,
                    item.prd_family,
                    item.prd_spec,
                    item.power_grade,
                    item.wo_oem,
                    item.final_grade,
                    item.warehousCount,
                    item.deliverCount,
                    item.backCount,
                    item.stockCount,
                    item.millian_watts }, styleCommon);
            }

            return book.ToBytes();
        }

    }



    /// <summary>
    /// Only factorykey, wo and finalgrade are read by the report; wo and finalgrade are split
    /// without a null check.
    /// </summary>
    [Serializable]
    public class Condition
    {
        public string factorykey { get; set; } // 厂区标识 
        public string begintime { get; set; } // 开始时间 2023-08-03             
        public string endtime { get; set; }
        public string wo { get; set; } // 工单号 P0405,P0103 多个以,分割
        public string saleorder { get; set; } // 销售订单号
        public string finalgrade { get; set; }// 最终等级
    }

    [Serializable]
    public class OutputItem
    {
        /// <summary>
        /// Holds the factory Profile after the query and the factory alias after enrichment.
        /// </summary>
        public string profile { get; set; }
        public string ord_code { get; set; }
        public string wo_code { get; set; }
        public string wo_oem { get; set; }
        /// <summary>
        /// Default 0 shown; the report never assigns this value.
        /// </summary>
        public long ord_total { get; set; } = 0;
        public string prd_spec { get; set; }
        public string prd_code { get; set; }
        public string prd_family { get; set; }
        public string prd_desc { get; set; }
        public string power_grade { get; set; }
        public string current_grade { get; set; }
        public string final_grade { get; set; }

        public string _action { get; set; }
        public long packCount { get; set; }
        public long warehousCount { get; set; }
        public long stockCount { get; set; }
        public long inspectCount { get; set; }
        public long deliverCount { get; set; }
        public long backCount { get; set; }
        /// <summary>
        /// Filled in the enrichment loop from power_grade and stockCount.
        /// </summary>
        public double millian_watts { get; set; } = 0;


        /// <summary>
        /// Aliases that let SQL column names fill the same storage as the report field names, e.g.
        /// count_cur sets stockCount.
        /// </summary>
        public string product_code { get { return this.prd_code; } set { this.prd_code = value; } }
        public string workorder { get { return this.wo_code; } set { this.wo_code = value; } }
        public long count_back { get { return this.backCount; } set { this.backCount = value; } }
        public long count_in { get { return this.warehousCount; } set { this.warehousCount = value; } }
        public long count_out { get { return this.deliverCount; } set { this.deliverCount = value; } }
        public long count_cur { get { return this.stockCount; } set { this.stockCount = value; } }
    }
}
