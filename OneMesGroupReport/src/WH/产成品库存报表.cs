/*
 * Builds a finished-goods stock report from the query conditions in the task. Execute reads the
 * conditions and picks the plants. It runs one parameterised pallet and serial query against each
 * plant's warehouse database, then groups the rows into summary lines per material, order, stock,
 * grade and source plant. After every plant is read, it adds customer names, cast quantities and
 * source-plant aliases. Last it builds a title tag and saves a JSON dump and a two-sheet workbook.
 * The shared list datalist carries results from the query loop to enrichment and output, so
 * calcCastQty and GenXlsx run only after all plants are aggregated.
 */
using Apewer;
using Apewer.Source;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Apewer.Source.SourceUtility;
using static System.Convert;

namespace One.MesGroup.Report.WH
{
    [Template("产成品库存报表")]
    public class 产成品库存报表 : TemplateBase
    {
        public string type = "";
        /// <summary>
        /// Deserialised from the task's JSON condition. The array fields may be null or empty, and
        /// an empty FactoryId or Stocks adds no restriction.
        /// </summary>
        [Serializable]
        class Input
        {
            public string[] FactoryId { get; set; }
            public string[] Stocks { get; set; }
            public string[] Orders { get; set; }
            public string MaterialCode { get; set; }
        }
        [Serializable]
        class Output
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string StockName { get; set; }
            public string serial_final { get; set; }
            public string MaterialCode { get; set; }
            public string Description { get; set; }
            public string Specification { get; set; }
            public string cunit { get; set; }
            public string castunit { get; set; }
            public string vchangerate { get; set; }
            public string from_profile { get; set; }
            public string sale_order { get; set; }
            public string ord_customer { get; set; }

            /// <summary>
            /// Every assigned value passes through Round(4) before it is stored. It is set from the
            /// row count of a group, which is an int widened to double.
            /// </summary>
            private double _number;
            public double count { get { return _number; } set { _number = value.Round(4); } }

            private double _cast_number;
            public double castcount { get { return _cast_number; } set { _cast_number = value.Round(4); } }

            /// <summary>
            /// Holds the serial rows merged into this line. Sheet2 and the JSON dump expand them
            /// again, one row per serial.
            /// </summary>
            public List<OriginData> details { get; set; }
        }
        /// <summary>
        /// Holds one row per serial from the warehouse query, mapped by column name. profile and
        /// factory_alias are not query columns and are stamped afterwards.
        /// </summary>
        [Serializable]
        class OriginData
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string serial_nbr { get; set; }
            public string pallet_nbr { get; set; }
            public string serial_final { get; set; }
            public string serial_power { get; set; }
            public string serial_current { get; set; }
            public string jbox_spec { get; set; }
            public string glass_type { get; set; }
            public string bksheet_color { get; set; }
            public string serial_color { get; set; }
            public string StockName { get; set; }
            public string LocationName { get; set; }
            public string MaterialCode { get; set; }
            public string Description { get; set; }
            public string Specification { get; set; }
            public string cunit { get; set; }
            public string castunit { get; set; }
            public string vchangerate { get; set; }
            public string from_profile { get; set; }
            public string sale_order { get; set; }
            public string workorder { get; set; }
            public string ord_customer { get; set; }
        }
        class Serials
        {
            public string serial_nbr { get; set; }
            public string materialCode { get; set; }

        }

        public override string Execute()
        {
            // A non-null return value is the message shown to the caller. Success saves the files
            // and returns null.
            var condition = Json.From(Task.Condition).Object<Input>();
            if (condition == null)
            {
                return "查询条件无效。";
            }

            Factory[] fs = Poly.ListFactory();
            // fs keeps every plant for the later alias lookup of source plants. fsk is narrowed to
            // the requested plants and drives the queries and the title.
            Factory[] fsk = fs;
            if (condition.FactoryId.NotEmpty())
            {
                string[] input = TextUtility.Distinct(condition.FactoryId);
                // A requested id matches either a plant Key or a Profile. For example, an input of
                // a profile name selects that plant even if its key differs.
                fsk = fsk.Where(x => input.Contains(x.Key) || input.Contains(x.Profile)).ToArray();
            }

            List<Output> datalist = new List<Output>();
            foreach (var factory in fsk)
            {
                // The parameters and the filter are rebuilt for each plant because each plant gets
                // its own connection and query.
                var parameters = new List<IDataParameter>();
                string filter = "";
                // Stock keys are bound as numbered parameters (@stock0, @stock1, ...) in one IN
                // list. A null Stocks list adds no stock filter.
                if (condition.Stocks != null && condition.Stocks.Length > 0)
                {
                    var stockNames = new List<string>();
                    for (int i = 0; i < condition.Stocks.Length; i++)
                    {
                        stockNames.Add($"@stock{i}");
                        parameters.Add(new System.Data.SqlClient.SqlParameter($"@stock{i}", condition.Stocks[i] ?? ""));
                    }
                    filter += $" and pp.warehouse_key in ({string.Join(",", stockNames)})";
                }
                var code = condition.MaterialCode;
                if (code.NotEmpty())
                {
                    // The wildcards are joined inside SQL so the code stays a bound parameter.
                    // This is a substring match, so "M12" also matches "AM123".
                    filter += " and asb.materialCode like '%' + @code + '%'";
                    parameters.Add(new System.Data.SqlClient.SqlParameter("@code", code));
                }

                // Orders are deduplicated first, so an order listed twice binds only one
                // parameter.
                string[] orders = TextUtility.Distinct(condition.Orders);
                if (orders.Length > 0)
                {
                    var orderNames = new List<string>();
                    for (int i = 0; i < orders.Length; i++)
                    {
                        orderNames.Add($"@order{i}");
                        parameters.Add(new System.Data.SqlClient.SqlParameter($"@order{i}", orders[i] ?? ""));
                    }
                    filter += $"and asb.sale_order in ({string.Join(",", orderNames)})";
                }
                // Requiring g.status = 2 and asb._flag = 1 in WHERE drops pallets that have no
                // wh_apply or assembly row, despite the LEFT JOINs. MaterialCode falls back to
                // product_code when it is empty, and Description and Specification fall back to
                // the product_code material. The unit columns and vchangerate come only from the
                // materialCode material.
                string sql = @$"SELECT  asb.serial_nbr
                                        ,case when asb.materialCode = '' or asb.materialCode is null then asb.product_code else asb.materialCode end as MaterialCode
                                        ,asb.sale_order
                                        ,pp.pallet_nbr
                                        ,pp.warehouse_name as StockName
                                        ,pp.location_name as LocationName
                                        ,case when m.Description = '' or m.Description is null then m2.Description else m.Description end as Description
                                        ,case when m.Specification = '' or m.Specification is null then m2.Specification else m.Specification end as Specification
                                        ,isnull(g._profile, h.local_factory) as from_profile
                                        ,asb.final_grade as serial_final
                                        ,asb.power_grade as serial_power
                                        ,asb.current_grade as serial_current
										,pp.mod_color as serial_color
                                        ,asb.workorder
                                        ,u1.Remark as cunit
                                        ,u2.Remark as castunit
                                        ,m.vchangerate
                                        from wh_pack_pallets pp
                                        left join wh_assembly_status asb on asb.pallet_nbr = pp.pallet_nbr and asb.pallet_key = pp._key
                                        LEFT JOIN rm_material m on asb.materialCode = m.Code
										LEFT JOIN rm_material m2 on asb.product_code = m2.Code
                                        LEFT JOIN rm_options u1 on u1.Code = m.cunitid
                                        LEFT JOIN rm_options u2 on u2.Code = m.castunitid
                                        LEFT JOIN wh_apply g on g.applyid = pp.applyId
                                        LEFT JOIN wh_cr_movepallet_log h on h._key = pp.cr_key 
                                        where pp.status in (2,3,4,21) and g.status = 2 and pp._flag = 1 and asb._flag = 1   {filter} ";

                using IDbClient db = Poly.WhDB(factory.Key);
                // A plant with no warehouse client adds nothing and raises no error.
                if (db == null) continue;

                using IQuery query = db.Query(sql, parameters);
                // A failed query on any plant stops the whole report before any file is saved.
                if (!query.Success)
                    throw new SqlException(query);
                if (query.Rows < 1)
                    continue;
                var dt = SourceUtility.Fill<OriginData>(query);
                foreach (OriginData item in dt)
                {
                    // Each row is tagged with the plant it was read from, since the query does not
                    // return it.
                    item.profile = factory.Profile;
                    item.factory_alias = factory.Alias;
                }


                // Example: three serials with the same material, order, stock, final grade and
                // source profile give one Output with count 3 and three details. The other fields
                // are copied from the first row of the group, so rows that differ only in
                // Description show the first row's text.
                List<Output> listc = dt.GroupBy(x => new { x.MaterialCode, x.sale_order, x.StockName, x.serial_final, x.from_profile }).
                                      Select(g => new Output()
                                      {
                                          profile = factory.Profile,
                                          factory_alias = factory.Alias,
                                          MaterialCode = g.FirstOrDefault().MaterialCode,
                                          Description = g.FirstOrDefault().Description,
                                          Specification = g.FirstOrDefault().Specification,
                                          cunit = g.FirstOrDefault().cunit,
                                          castunit = g.FirstOrDefault().castunit,
                                          sale_order = g.FirstOrDefault().sale_order,
                                          from_profile = g.FirstOrDefault().from_profile,
                                          StockName = g.FirstOrDefault().StockName,
                                          serial_final = g.FirstOrDefault().serial_final,
                                          vchangerate = g.FirstOrDefault().vchangerate,
                                          count = g.Count(),
                                          details = g.ToList()
                                      }).ToList();
                datalist.AddRange(listc);
            }

            // The check runs after all plants, so the message is returned only when every plant
            // gave no rows.
            if (datalist.Count < 1)
                return "无查询结果。";

            // The full sale-order list is loaded once and matched in memory for every line.
            var sales = Poly.Oa.List<SaleOrder>().ToList();
            foreach (Output item in datalist)
            {
                item.castcount = calcCastQty(item.count, item.vchangerate);
                // The customer comes from the first sale order whose number equals the line's
                // order.
                item.ord_customer = sales.FindAll(x => x.sale_nbr == item.sale_order)?.First(null)?.customer;
                // The raw profile is swapped for an alias only after grouping, so the grouping
                // used profiles. The lookup uses fs, so a source plant outside the selection still
                // resolves. An unmatched profile becomes null.
                item.from_profile = fs.FirstOrDefault(x => x.Profile == item.from_profile)?.Alias;
                foreach (var d in item.details)
                {
                    // The customer is copied down so the detail rows in the JSON dump carry it
                    // too.
                    d.ord_customer = item.ord_customer;
                }
            }

            // The title tag is made of the current time, the top-level plants with any chosen
            // stock names, and the material code.
            string value = $"【{DateTime.Now.Lucid()}】";

            foreach (Factory factory in fsk)
            {

                // Only plants with an empty ParentKey add a bracket to the title.
                if (!factory.ParentKey.NotEmpty())
                {
                    value += $"【{factory.Alias}";
                    if (condition.Stocks != null && condition.Stocks.Length > 0)
                    {
                        value += $"-";
                        // A plant without WhDB skips its stock names; its bracket is closed
                        // before continue.
                        if (factory.WhDB.IsEmpty())
                        {
                            value += $"】";
                            continue;
                        }

                        using (var db = Poly.GetSource(factory.WhDB).Connect())
                        {

                            // Stock keys that this plant's source does not know are dropped. If
                            // none match, nothing follows the "-".
                            var names = db.List<One.Wms.RStock>(0).Where(x => condition.Stocks.Contains(x.Key)).Select(x => x.Name).ToList();
                            string stocks = names.Join("&");
                            value += $"{stocks}";
                        }
                    }
                    value += $"】";
                }
            }
            if (condition.MaterialCode.NotEmpty())
            {
                value += $"【{condition.MaterialCode}】";
            }
            // The tag is cut to its first 50 characters to keep the file name bounded, even if
            // that cuts inside a bracket.
            if (value.Length > 50)
            {
                value = value.Substring(0, 50);
            }

            // The grouped lines, details included, are serialised after enrichment, so customers
            // and aliases are in the dump.
            Json json = Json.From(datalist);
            SaveFile("table.json", json.ToString().Bytes(), false);
            SaveFile($"产成品库存报表{value}.xlsx", GenXlsx(datalist), true);
            return null;
        }

        /// <summary>
        /// Turns a group's serial count into the cast unit using the material's rate text. An empty
        /// rate returns the count unchanged.
        /// </summary>
        private double calcCastQty(double qty, string vchangerate)
        {
            if (vchangerate.IsEmpty())
                return qty;

            // The rate is read as "a/b" and the cast quantity is qty * b / a. For example, 120
            // pieces with rate "1/0.5" give 120 * 0.5 / 1 = 60. A value with no slash falls back
            // to the plain count, as does a value that is not two numbers.
            var rates = vchangerate.Split("/");
            if (!vchangerate.IsRate())
                return qty;
            else
                return qty * ToDouble(rates[1]) / ToDouble(rates[0]);
        }

        /// <summary>
        /// Builds an in-memory workbook. sheet1 has one summary row per Output and sheet2 has one
        /// row per serial in each Output's details. Both sheets share the same bordered, centred
        /// cell styles.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            ICellStyle styleWithoutFill = workbook.CreateCellStyle();
            ICellStyle styleGreenHeader = workbook.CreateCellStyle();
            // A fill colour shows only with a fill pattern set, so SolidForeground is required for
            // the green header.
            styleGreenHeader.FillForegroundColor = IndexedColors.SeaGreen.Index;
            styleGreenHeader.FillPattern = FillPattern.SolidForeground;
            XSSFFont font = (XSSFFont)workbook.CreateFont();
            font.FontHeightInPoints = 11;
            font.IsBold = true;
            styleGreenHeader.SetFont(font);

            styleGreenHeader.BorderTop = BorderStyle.Thin;
            styleGreenHeader.BorderBottom = BorderStyle.Thin;
            styleGreenHeader.BorderLeft = BorderStyle.Thin;
            styleGreenHeader.BorderRight = BorderStyle.Thin;
            styleWithoutFill.BorderTop = BorderStyle.Thin;
            styleWithoutFill.BorderBottom = BorderStyle.Thin;
            styleWithoutFill.BorderLeft = BorderStyle.Thin;
            styleWithoutFill.BorderRight = BorderStyle.Thin;

            //设置单元格居中
            styleWithoutFill.Alignment = HorizontalAlignment.Center;
            styleGreenHeader.Alignment = HorizontalAlignment.Center;
            var sheet1 = workbook.CreateSheet("sheet1");

            //汇总表头
            string[] headers = { "生产基地", "仓库（WMS）", "物料编码", "订单号", "客户名称", "规格型号", "供应商", "组件等级", "主单位", "单位", "主数量", "数量" };
            var header = sheet1.CreateRow(0);
            for (int i = 0; i < headers.Length; i++)
            {
                var cell = header.CreateCell(i);
                cell.SetCellValue(headers[i]);
                cell.CellStyle = styleGreenHeader;
            }
            foreach (Output item in list)
            {
                // The values follow the headers column by column. The supplier column gets
                // from_profile, which by now holds a plant alias or null. The last two columns are
                // the main and cast quantities.
                sheet1.AddCells(new object[] { item.factory_alias, item.StockName, item.MaterialCode, item.sale_order, item.ord_customer, item.Specification, item.from_profile, item.serial_final, item.cunit, item.castunit, item.count, item.castcount }, styleWithoutFill);
            }
            var sheet2 = workbook.CreateSheet("sheet2");
            string[] headers1 = { "生产基地", "仓库（WMS）", "库位", "组件序列号", "物料编码", "托盘号", "订单号", "工单号", "客户名称", "物料描述", "规格型号", "组件等级", "主单位", "单位" };
            //组列表头
            {
                var header1 = sheet2.CreateRow(0);
                for (int i = 0; i < headers1.Length; i++)
                {
                    var cell = header1.CreateCell(i);
                    cell.SetCellValue(headers1[i]);
                    cell.CellStyle = styleGreenHeader;
                }
                foreach (var item in list)
                {
                    foreach (var data in item.details)
                    {
                        // The plant, stock, order and customer columns come from the group.
                        // Location, serial, pallet, work order, description and units come from
                        // each serial row.
                        sheet2.AddCells(new object[] { item.factory_alias, item.StockName, data.LocationName, data.serial_nbr, data.MaterialCode, data.pallet_nbr, item.sale_order, data.workorder, item.ord_customer, data.Description, data.Specification, data.serial_final, data.cunit, data.castunit }, styleWithoutFill);
                    }
                }
                return workbook.ToBytes();
            }
        }
    }
}
