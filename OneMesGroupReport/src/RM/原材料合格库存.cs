/*
 * Builds a qualified raw-material stock report across one or more plants and saves it as JSON and
 * as an Excel workbook. Execute parses the query condition, builds one shared SQL filter, and for
 * each plant runs two queries against its raw-material database. The first returns batch rows with
 * their sub-batches for the detail list. The second returns one row per batch, which is grouped
 * into summary rows. After all plants are read, supplier names and secondary quantities are filled
 * in, a file name is built from the time, plants, stock and material code, and GenXlsx renders
 * both lists into two sheets.
 */
using Apewer;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using One.MesReport;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace One.MesGroup.Report.RM
{
    [Template("原材料合格库存")]
    public class 原材料合格库存 : TemplateBase
    {
        /// <summary>
        /// Query condition parsed from the task's JSON; Factories holds plant profiles, and
        /// LocationId values are matched against the location table's _key column.
        /// </summary>
        class Input
        {
            public string[] Factories { get; set; }
            public string[] MaterialType { get; set; }
            public string StockId { get; set; }
            public string MaterialCode { get; set; }
            public string[] LocationId { get; set; }   //库位
        }

        /// <summary>
        /// Result of the report: gather feeds the summary sheet and details feeds the detail sheet,
        /// and the whole object is also serialized to the JSON file.
        /// </summary>
        class Output
        {
            public List<Gather> gather { get; set; }
            public List<Details> details { get; set; }
        }

        /// <summary>
        /// Summary row for one material, supplier, agent supplier and stock name within one plant;
        /// StockNum and CastStockNum pass through Round() on every set, so the stored value is
        /// always the rounded one.
        /// </summary>
        class Gather
        {
            double _Number;
            double _CNumber;

            public string Code { get; set; }
            public string Description { get; set; }
            public string Specification { get; set; }
            public string MaterialType { get; set; }
            public string cunit { get; set; }
            public string castunit { get; set; }
            /// <summary>
            /// Text ratio in the form "main/secondary", read by calcCastQty to derive CastStockNum.
            /// </summary>
            public string vchangerate { get; set; }
            public string SupplierId { get; set; }
            public string SupplierName { get; set; }
            public string AgentSupplierId { get; set; }
            public string AgentSupplierName { get; set; }
            public string StockName { get; set; }
            public string LocationName { get; set; }

            public double StockNum
            {
                get { return _Number; }
                set { _Number = value.Round(); }
            }
            public double CastStockNum
            {
                get { return _CNumber; }
                set { _CNumber = value.Round(); }
            }

            public string profile { get; set; }
            public string factory_alias { get; set; }
        }

        /// <summary>
        /// Detail row for one batch, or one batch and sub-batch pair; the three quantities are
        /// rounded in their setters like the summary row.
        /// </summary>
        class Details
        {
            double _Number1;
            double _Number2;
            double _Number3;

            public string Code { get; set; }
            public string Description { get; set; }
            public string Specification { get; set; }
            public string MaterialType { get; set; }
            public string cunit { get; set; }
            public string castunit { get; set; }
            public string vchangerate { get; set; }
            public string SupplierId { get; set; }
            public string SupplierName { get; set; }
            public string AgentSupplierId { get; set; }
            public string AgentSupplierName { get; set; }
            public string BatchNo { get; set; }
            public double FormerReceiveNum
            {
                get { return _Number1; }
                set { _Number1 = value.Round(); }
            }
            public double StockNum
            {
                get { return _Number2; }
                set { _Number2 = value.Round(); }
            }
            public string StockName { get; set; }
            public string LocationName { get; set; }
            public string SubNumber { get; set; }
            public double SubStockNum
            {
                get { return _Number3; }
                set { _Number3 = value.Round(); }
            }

            public string profile { get; set; }
            public string factory_alias { get; set; }
        }

        /// <summary>
        /// Returns an error text when the condition is invalid, names no plant or yields no detail
        /// rows; otherwise saves the two files and returns null.
        /// </summary>
        public override string Execute()
        {
            var input = Json.From(base.Task.Condition).Object<Input>(true, null, false);
            if (input == null) return "系统错误：查询条件无效。";
            // At least one plant is required. A null MaterialType array adds no type filter.
            if (input.Factories.IsEmpty()) return $"没有指定厂区。";

            // Lists accumulate rows from every plant, so each row carries its own profile and
            // alias to tell plants apart.
            var output = new Output();
            var gather = new List<Gather>();
            var details = new List<Details>();
            // A plant whose lookup returns null, has no RmDB, or has no source is skipped with no
            // error and adds no rows.
            foreach (var profile in input.Factories)
            {
                var factory = base.Poly.GetFactoryByProfile(profile);
                if (factory != null && factory.RmDB.NotEmpty())
                {
                    var source = base.Poly.GetSource(factory.RmDB);
                    if (source != null)
                    {
                        // Each fragment starts with " and " so it can be appended straight after
                        // the fixed conditions in both queries; an empty filter leaves them
                        // unchanged.
                        var where = string.Empty;
                        //仓库
                        if (input.StockId.NotEmpty())
                            where += $" and c.StockId = '{Escape(input.StockId)}'";

                        //物料类型
                        if (input.MaterialType != null && input.MaterialType.Any())
                        {
                            // Joined with "','" and wrapped in quotes, so types A and B give
                            // ('A','B').
                            var mtypes = string.Join("','", input.MaterialType.Select(Escape));
                            where += $" and a.MaterialTypeId in ('{mtypes}')";
                        }

                        //料号
                        if (input.MaterialCode.NotEmpty())
                        {
                            // Spaces are removed in place on the input, so the file name built
                            // later also shows the stripped code once any plant reached this step.
                            input.MaterialCode = input.MaterialCode.Replace(" ", "");
                            where += $" and a.code like '%{Escape(input.MaterialCode)}%'";
                        }

                        // 库位
                        if (input.LocationId != null && input.LocationId.Length > 0)
                            where += $" and loca._key in ('{input.LocationId.Select(Escape).ToArray().Join("','", false)}')";

                        #region
                        // Sub-batch conditions sit in the ON clause, so a batch with no qualifying
                        // sub-batch still returns one row with null SubNumber and SubStockNum,
                        // while a batch with three sub-batches returns three rows. The WHERE
                        // conditions on c keep only active batches with positive stock and status
                        // 5.
                        var afterSql = $@"SELECT distinct a.Code 
                                                    ,a.Description
                                                    ,a.Specification
                                                    ,a.vchangerate
                                                    ,type.Name as MaterialType
                                                    --,b.Remark as unit
                                                    ,u1.Remark as cunit
                                                    ,u2.Remark as castunit
                                                    ,c.Number as BatchNo
                                                    ,c.SupplierId
                                                    ,c.AgentSupplierId
                                                    ,c.FormerReceiveNum
                                                    , CONVERT(float,c.StockNum) as StockNum
                                                    ,stoc.Name as StockName
                                                    ,loca.LocationName
                                                    ,sub.SubNumber
                                                    ,CONVERT(float,sub.StockNum) as SubStockNum
                                                    FROM [rm_material] a
                                                    left join rm_material_type type  on a.MaterialTypeId = type._key
                                                    --left join rm_options b on a.Unit = b._key
                                                    left join rm_options u1 on a.cunitid = u1.Code
                                                    left join rm_options u2 on a.castunitid = u2.Code
                                                    left join rm_material_batch c on c.MaterialCode = a.Code and c.MaterialTypeId = a.MaterialTypeId
                                                    left join rm_stock stoc on stoc._key = c.StockId
                                                    left join rm_stock_location loca on c.LocationId = loca._key
                                                    left join rm_material_sub_batch sub on sub.BatchId = c._key and sub._flag = 1 and sub.StockOutStatus = 0  and sub.StockNum is not null  and sub.StockNum > 0
                                                    where a._flag= 1 and c._flag=1 and c.StockNum is not null  and c.StockNum > 0 and c.Status=5 {where}
                                                    order by a.Code desc";

                        // Same filter as afterSql without the sub-batch join, so each batch
                        // appears once; DISTINCT still merges rows whose selected columns all
                        // match.
                        var beforeSql = $@"SELECT distinct a.Code 
                                                    ,a.Description
                                                    ,a.Specification
                                                    ,a.vchangerate
                                                    ,type.Name as MaterialType
                                                    --,b.Remark as unit
                                                    ,u1.Remark as cunit
                                                    ,u2.Remark as castunit
                                                    ,c.Number as BatchNo
                                                    ,c.SupplierId
                                                    ,c.AgentSupplierId
                                                    ,c.FormerReceiveNum
                                                    , CONVERT(float,c.StockNum) as StockNum
                                                    ,stoc.Name as StockName
                                                    ,loca.LocationName
                                                    FROM [rm_material] a
                                                    left join rm_material_type type  on a.MaterialTypeId = type._key
                                                    --left join rm_options b on a.Unit = b._key
                                                    left join rm_options u1 on a.cunitid = u1.Code
                                                    left join rm_options u2 on a.castunitid = u2.Code
                                                    left join rm_material_batch c on c.MaterialCode = a.Code and c.MaterialTypeId = a.MaterialTypeId
                                                    left join rm_stock stoc on stoc._key = c.StockId
                                                    left join rm_stock_location loca on c.LocationId = loca._key
                                                    where a._flag= 1 and c._flag=1 and c.StockNum is not null  and c.StockNum > 0 and c.Status=5 {where}
                                                    order by a.Code desc";
                        #endregion
                        // Both queries run on one connection that is disposed after the plant is
                        // done, including when continue leaves the block early.
                        using (var db = source.Connect())
                        {
                            var list = db.Query<Details>(afterSql).ToList();
                            // With no detail rows the plant is skipped before the batch-level
                            // query is run, since both queries share the same batch conditions.
                            if (list.IsEmpty()) continue;

                            foreach (var d in list)
                            {
                                // Plant identity is not in the query result, so it is stamped on
                                // each row before the rows are merged.
                                d.profile = factory.Profile;
                                d.factory_alias = factory.Alias;
                            }

                            details.AddRange(list);

                            // Summary is built from the batch-level rows, because in the detail
                            // rows a batch's StockNum repeats once per sub-batch; a batch of 100
                            // with three sub-batches would sum to 300 instead of 100.
                            var beforeList = db.Query<Details>(beforeSql).ToList();
                            if (beforeList.IsEmpty()) continue;
                            foreach (var d in beforeList)
                            {
                                d.profile = factory.Profile;
                                d.factory_alias = factory.Alias;
                            }

                            // Rows sharing code, supplier, agent supplier and stock name form one
                            // summary row; descriptive fields come from the first row and StockNum
                            // is the sum over all batches in the group.
                            var group = beforeList.GroupBy(x => new { x.Code, x.SupplierId, x.AgentSupplierId,x.StockName })
                        .Select(g => new Gather
                        {
                            profile = factory.Profile,
                            factory_alias = factory.Alias,
                            MaterialType = g.FirstOrDefault().MaterialType,
                            Code = g.FirstOrDefault().Code,
                            Description = g.FirstOrDefault().Description,
                            Specification = g.FirstOrDefault().Specification,
                            vchangerate=g.FirstOrDefault().vchangerate,
                            cunit = g.FirstOrDefault().cunit,
                            castunit = g.FirstOrDefault().castunit,
                            SupplierId = g.FirstOrDefault().SupplierId,
                            AgentSupplierId = g.FirstOrDefault().AgentSupplierId,
                            StockName = g.FirstOrDefault().StockName,
                            StockNum = g.Sum(a => Convert.ToDouble(a.StockNum)),
                        }).ToList();

                            gather.AddRange(group);

                        }
                    }
                }
            }

            // Only detail rows are counted here; summary rows are only added for plants that also
            // returned detail rows.
            if (details.Count < 1) return $"无记录。";

            output.details = details;
            output.gather = gather;

            // Suppliers and users are loaded once for all plants rather than inside the row loops.
            var suppliers = base.Poly.Business.ListSupplier();
            var users = base.Poly.Account.AllUser();

            foreach (var item in output.gather)
            {
                // When no supplier has this key, or the supplier has no company, the name is left
                // null.
                item.SupplierName = suppliers.FindAll(x => x.Key == item.SupplierId).FirstOrDefault()?.Company?.Name;
                item.AgentSupplierName = suppliers.FindAll(x => x.Key == item.AgentSupplierId).FirstOrDefault()?.Company?.Name;
                // Secondary quantity is derived from the already summed and rounded StockNum.
                item.CastStockNum = calcCastQty(item.StockNum, item.vchangerate);
            }
            // Detail rows get supplier names only; no secondary quantity is computed for them.
            foreach (var item in output.details)
            {
                item.SupplierName = suppliers.FindAll(x => x.Key == item.SupplierId).FirstOrDefault()?.Company?.Name;
                item.AgentSupplierName = suppliers.FindAll(x => x.Key == item.AgentSupplierId).FirstOrDefault()?.Company?.Name;
                
            }
            // Name parts are each wrapped in 【】 and appended in order: time, then one part per
            // plant, then the material code.
            var fileName = $"【{DateTime.Now.Lucid()}】";
            foreach (var id in input.Factories)
            {
                // Plants are looked up again from the same input strings; an id that returns no
                // plant adds nothing to the name.
                var fac = Poly.GetFactory(id);
                if (fac == null) continue;
                fileName += $"【{fac.Alias}";
                // With a stock filter the plant part becomes 【alias-stock names】, and without one
                // just 【alias】.
                if (!input.StockId.IsNull() && input.StockId.Length > 0)
                {
                    fileName = fileName + "-";
                    // A plant with no WhDB skips its stock names; its "】" is closed before
                    // continue.
                    if (fac.WhDB.IsEmpty()) { fileName += "】"; continue; }
                    var wh = Poly.GetSource(fac.WhDB);
                    using (var db = wh.Connect())
                    {
                        // Names of warehouse stocks whose Key equals StockId are joined with "&";
                        // when none match the part ends as "alias-】".
                        var stock = db.List<RStock>().Where(x => input.StockId == x.Key).Select(x => x.Name).Join("&");
                        fileName = fileName + stock;
                    }
                }
                fileName = fileName + "】";
            };
            if (input.MaterialCode.NotEmpty())
            {
                fileName = fileName + $"【{input.MaterialCode}】";
            }
            // Truncation counts characters, so a 60-character name keeps its first 50 and may lose
            // closing brackets or the material code.
            if (fileName.Length > 50)
            {
                fileName = fileName.Substring(0, 50);
            }
            // Both outputs are built from the same object after names and secondary quantities are
            // filled in.
            var json = Json.From(output);
            var xlsx = GenXlsx(output);

            // JSON always uses a fixed name, while the workbook name carries the built suffix.
            SaveFile("原材料合格库存.json", json.ToString().Bytes(), false);
            SaveFile($"原材料合格库存{fileName}.xlsx", xlsx, true);
            return null;
        }

        #region  //计算辅数量
        /// <param name="qty">数量</param>
        /// <param name="vchangerate">主单位/辅单位 = 50/1000   </param>
        private double calcCastQty(double qty, string vchangerate)
        {
            // An empty ratio or one that fails IsRate leaves the quantity unchanged. For "50/1000"
            // and qty 10 the result is 10 × 1000 / 50 = 200, so the second part is divided by the
            // first.
            if (vchangerate.IsEmpty())
                return qty;

            // Split runs before the IsRate check, but its parts are only read once the ratio has
            // passed that check.
            var vchangetmp = vchangerate.Split("/");

            if (!vchangerate.IsRate())
                return qty;

            return qty * Convert.ToDouble(vchangetmp[1]) /
            Convert.ToDouble(vchangetmp[0]);
        }

        #endregion

        #region  //获取excel数据
        /// <summary>
        /// Writes the summary list to sheet1 with 11 columns and the detail list to sheet2 with 14
        /// columns. Each data array passed to AddCells must keep the same order and count as its
        /// title array, or values land under the wrong header.
        /// </summary>
        private byte[] GenXlsx(Output list)
        {
            // style1 is used for data cells and headStyle for title cells. Both share thin borders
            // and centered text, and headStyle adds a sea-green solid fill and a bold 11-point
            // font.
            var workbook = new XSSFWorkbook();
            var style1 = workbook.CreateCellStyle();
            var headStyle = workbook.CreateCellStyle();
            headStyle.FillForegroundColor = IndexedColors.SeaGreen.Index;
            headStyle.FillPattern = FillPattern.SolidForeground;
            var headerFont = (XSSFFont)workbook.CreateFont();
            headerFont.FontHeightInPoints = 11;
            headerFont.IsBold = true;
            headStyle.SetFont(headerFont);
            headStyle.BorderTop = headStyle.BorderBottom = headStyle.BorderLeft = headStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            style1.BorderTop = style1.BorderBottom = style1.BorderLeft = style1.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            style1.Alignment = headStyle.Alignment = HorizontalAlignment.Center;

            // 仓库数据表
            var wareSheet = workbook.CreateSheet("sheet1");
            string[] rtitles = { "物料类别", "料号", "描述", "型号", "主单位", "辅单位", "供应商", "代采供应商", "剩余库存", "辅数量", "仓库" };
            // Titles fill row 0, and AddCells writes the data rows below it.
            var row1 = wareSheet.CreateRow(0);
            for (var i = 0; i < rtitles.Length; i++)
            {
                var cell = row1.CreateCell(i);
                cell.SetCellValue(rtitles[i]);
                cell.CellStyle = headStyle;
            }

            // Columns follow rtitles: type, code, description, specification, two units, supplier,
            // agent supplier, stock, secondary quantity, stock name.
            foreach (var d in list.gather)
            {
                wareSheet.AddCells(new object[] { d.MaterialType, d.Code, d.Description, d.Specification,
                    d.cunit, d.castunit, d.SupplierName,
                    d.AgentSupplierName, d.StockNum, d.CastStockNum,d.StockName}, style1);
            }
            // 明细表
            var outSheet = workbook.CreateSheet("sheet2");
            string[] titles = { "物料类别", "料号", "描述", "型号","主单位", "辅单位", "供应商", "代采供应商", "批次号", "剩余库存", "子批次号", "子批库存", "仓库", "库位"};
            var row = outSheet.CreateRow(0);
            for (var i = 0; i < titles.Length; i++)
            {
                var cell = row.CreateCell(i);
                cell.SetCellValue(titles[i]);
                cell.CellStyle = headStyle;
            }
            // Columns follow titles, adding batch number, sub-batch number, sub-batch stock and
            // location name to the summary's material and supplier columns.
            foreach (var d in list.details)
            {
                outSheet.AddCells(new object[] { d.MaterialType, d.Code, d.Description, d.Specification,
                    d.cunit, d.castunit, d.SupplierName,
                    d.AgentSupplierName, d.BatchNo, d.StockNum, d.SubNumber, d.SubStockNum,d.StockName, d.LocationName}, style1);
            }
            // Workbook is returned as bytes so Execute can save it through SaveFile.
            return workbook.ToBytes();
        }
        #endregion 

        #region 公共

        #region 批次状态
        /// <summary>
        /// Maps batch status codes 1 to 8 to labels, and any other code to its number as text; code
        /// 5 is the "已入库" state that both queries filter on.
        /// </summary>
        static string Status(long value)
        {
            switch (value)
            {
                case 1: return "已收货";
                case 2: return "待检验";
                case 3: return "已检验";
                case 4: return "待入库";
                case 5: return "已入库";
                case 6: return "已出货";
                case 7: return "退货";
                case 8: return "调拨中";
                default: return value.ToString();
            }
        }
        #endregion

        #region 转义
        /// <summary>
        /// Doubles each single quote so a value keeps its quotes inside the quoted SQL literals
        /// built in Execute; null input returns null.
        /// </summary>
        static string Escape(string text)
        {
            return text?.Replace("'", "''");
        }
        #endregion

        #endregion
    }
}
