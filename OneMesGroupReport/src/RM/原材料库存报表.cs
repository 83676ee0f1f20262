/*
 * Builds a raw-material stock report across the factories named in the task condition. For each
 * factory with a stock database, it queries summed batch stock per material, supplier and
 * warehouse into Output rows. Once all factories are read, it fills in supplier names, derives
 * secondary-unit quantities and megawatt equivalents from the conversion rate, and drops rows with
 * no positive main quantity. The final list is saved both as JSON and as an XLSX sheet built by
 * GenXlsx.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using One.MesGroup.Business;

namespace One.MesGroup.Report.RM
{
    [Template("原材料库存报表")]
    public class 原材料库存报表 : TemplateBase
    {
        /// <summary>
        /// Deserialized from Task.Condition; each Factories entry is a profile that is resolved to
        /// a factory in turn.
        /// </summary>
        private class Input
        {
            public string[] Factories { get; set; }
        }

        /// <summary>
        /// One report row; property names match the SQL column aliases so Query&lt;Output&gt; can
        /// fill them. The supplier and agent supplier names, assist_num and megawatt are set after
        /// the query.
        /// </summary>
        private class Output
        {
            public string inventory_organization { get; set; }//工厂
            public string warehouse { get; set; }//仓库
            public string ma_code { get; set; }//物料编码
            public string ma_name { get; set; }//物料名称
            public string mat_name { get; set; }//物料组 
            public string specification { get; set; }//规格
            public string version { get; set; }//型号
            public string supplier_id { get; set; }//原厂供应商
            public string agentsupplier_id { get; set; }//入库供应商
            public string supplier_name { get; set; }//原厂供应商
            public string agentsupplier_name { get; set; }//入库供应商
            public string main_unit { get; set; }//主计量单位
            public string assist_unit { get; set; }//辅计量单位
            /// <summary>
            /// Text read from m.vchangerate; when IsRate accepts it, it is split on '/' into two
            /// numbers.
            /// </summary>
            public string conversion_rate { get; set; }
            public double main_num { get; set; }//库存数量(主数量)
            public double assist_num { get; set; }//库存数量(辅数量)
            public double megawatt { get; set; }//折合兆瓦
            public string availableDays { get; set; }//可用天数
            public string safetyStock { get; set; }//安全库存
        }
        /// <summary>
        /// Returns an error text for an invalid condition, "无记录。" when no factory yields rows, and
        /// null after both files are saved.
        /// </summary>
        public override string Execute()
        {
            var input = Task.Condition.ToObject<Input>();
            if (input == null) { return "系统错误：查询条件无效。"; }
            List<Output> res = new List<Output>();
            foreach (var profile in input.Factories)
            {
                var factory = Poly.GetFactoryByProfile(profile);
                // Factories that cannot be resolved, have an empty RmDB, or have no data source
                // are skipped rather than failing the whole report.
                if (factory == null || factory.RmDB.IsEmpty()) { continue; }
                var source = Poly.GetSource(factory.RmDB);
                if (source == null) { continue; }
                // The factory alias is embedded as a constant column so rows from different
                // factories stay distinguishable after merging. Only batches with _flag=1,
                // Status=5, positive StockNum and a non-empty number are counted, and stock is
                // summed per material, supplier, agent supplier and warehouse group.
                var sql = @"
select 
	'" + factory.Alias + @"' as inventory_organization--工厂
	,b.materialCode as ma_code--物料编码
	,s.name as warehouse--仓库
	,b.MaterialTypeId--物料组id
	,mt.Name as mat_name--物料组
	,m.description as ma_name--物料名称
	,m.Specification as  specification--规格
	,m.version as  version--型号
	,b.SupplierId  as supplier_id--原材料供应商
	,b.AgentSupplierId as agentsupplier_id--入库供应商
	,o.remark as main_unit--主计量单位
	,SUM(b.stocknum) as main_num--库存数量(主数量)
	,o1.remark as assist_unit--辅计量单位
	,m.vchangerate as conversion_rate--换算率
	--库存数量(辅数量)

	from rm_material_batch b
	left join  rm_material_type mt on mt._key = b.materialtypeid
	left join  rm_material m on m.code = b.materialCode
    left join rm_stock s on s._key = b.stockid
	left join  rm_options o on o._key = m.unit
    left join  rm_options o1 on o1.Code = m.castunitid and o1._flag = 1
	
	where  b._flag=1  and b.Status=5 and b.StockNum > 0 and b.number !=''
	
	GROUP BY b.MaterialTypeId ,b.materialCode,b.SupplierId,b.AgentSupplierId,s.name
	,mt.Name,m.description,m.Specification,m.version,o.remark,o1.remark,m.vchangerate 
	order by b.materialCode desc
	
";
                using (var c = source.Connect())
                {
                    var outputs = c.Query<Output>(sql);
                    // An empty result for one factory only skips it; other factories are still
                    // queried.
                    if (outputs.IsEmpty()) { continue; }
                    res.AddRange(outputs);
                }
            }
            if (res.Count < 1) { return "无记录。"; }
            // Loaded once after all factories are queried, so the lookup is not repeated per
            // factory.
            var supplierList = Poly.Business.ListSupplier(false, true);
            foreach (var item in res)
            {
                // A supplier id with no match in the list leaves the name null instead of
                // throwing.
                item.supplier_name = supplierList.FindAll(x => x.Key == item.supplier_id).FirstOrDefault()?.Company?.Name;
                item.agentsupplier_name = supplierList.FindAll(x => x.Key == item.agentsupplier_id).FirstOrDefault()?.Company?.Name;
                // assist_num = main_num × second part ÷ first part; for a rate "2/5" and main_num
                // 10, assist_num = 10 × 5 / 2 = 25. Without a valid rate, assist_num stays 0 and
                // main_num is left unrounded.
                if (item.conversion_rate.IsRate())
                {
                    var strArr = item.conversion_rate.Split('/');
                    var numerator = double.Parse(strArr[0]);
                    var numeratorRate = double.Parse(strArr[1]);
                    item.assist_num = item.main_num * numeratorRate / numerator;
                    item.main_num = Math.Round(item.main_num, 4);
                    item.assist_num = Math.Round(item.assist_num, 4);
                }

                // Megawatt is only filled for material groups whose name contains "电池片"; for all
                // others it stays 0. It uses main_num after the rounding above, and without a
                // valid rate it equals the main quantity.
                if (item.mat_name != null && item.mat_name.Contains("电池片"))
                {
                    if (item.conversion_rate.IsRate())
                    {
                        var strArr = item.conversion_rate.Split('/');
                        var numerator = double.Parse(strArr[0]);
                        var numeratorRate = double.Parse(strArr[1]);
                        item.megawatt = Math.Round(item.main_num * numeratorRate / numerator, 4);
                    }
                    else
                    {
                        item.megawatt = item.main_num;
                    }
                }
            }
            // Applied after the conversions, so rows whose summed main quantity is not positive
            // never reach the files.
            res = res.Where(a => a.main_num > 0).ToList();
            string fileName = DateTime.Now.Lucid(true, false, false, false) ?? "";
            foreach (var profile in input.Factories)
            {
                var factory = Poly.GetFactory(profile);
                if (factory == null) continue;
                fileName += "【" + factory.Alias;
                fileName += "】";
            }
            // Caps the combined timestamp and factory-alias text at 50 characters.
            if (fileName.Length > 50)
            {
                fileName = fileName.Substring(0, 50);
            }
            var jsonRes = Apewer.Json.From(res);
            var xmlbyte = GenXlsx(res);

            // Both outputs use fixed names; the JSON holds the same filtered rows as the
            // spreadsheet.
            SaveFile("原材料库存报表.json", jsonRes.ToString().Bytes(), false);
            SaveFile($"原材料库存报表" + ".xlsx", xmlbyte, true);
            return null;
        }

        /// <summary>
        /// Writes a single sheet with one bold, filled, bordered header row at index 0, then one
        /// bordered, centered row per record.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            XSSFWorkbook xssfworkbook = new XSSFWorkbook();
            ICellStyle cellStyle = xssfworkbook.CreateCellStyle();
            ICellStyle headStyle = xssfworkbook.CreateCellStyle();
            headStyle.FillForegroundColor = 57;
            headStyle.FillPattern = FillPattern.SolidForeground;
            IFont font = xssfworkbook.CreateFont();
            font.FontHeightInPoints = 11;
            font.IsBold = true;
            headStyle.SetFont(font);
            headStyle.BorderTop = BorderStyle.Thin;
            headStyle.BorderBottom = BorderStyle.Thin;
            headStyle.BorderLeft = BorderStyle.Thin;
            headStyle.BorderRight = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.Alignment = HorizontalAlignment.Center;
            headStyle.Alignment = HorizontalAlignment.Center;
            var sheet = xssfworkbook.CreateSheet("sheet1");
            // Column order here must match the value order passed to AddCells below, or values
            // land under the wrong headings.
            string[] titles = new string[] { "工厂", "物料编码", "仓库", "物料组", "物料名称", "规格", "型号", "原厂供应商", "入库供应商", "主计量单位", "库存数量(主数量)", "辅计量单位", "库存数量(辅数量)", "折合兆瓦", "安全库存" };
            IRow headerRow = sheet.CreateRow(0);
            for (int i = 0; i < titles.Length; i++)
            {
                ICell titleCell = headerRow.CreateCell(i);
                titleCell.SetCellValue(titles[i]);
                titleCell.CellStyle = headStyle;
            }
            // Values are passed as objects, so the numeric quantities keep their double values
            // alongside the text fields.
            foreach (var item in list)
            {
                sheet.AddCells(new object[]
                {
                    item.inventory_organization,
                    item.ma_code,
                    item.warehouse,
                    item.mat_name,
                    item.ma_name,
                    item.specification,
                    item.version,
                    item.supplier_name,
                    item.agentsupplier_name,
                    item.main_unit,
                    item.main_num,
                    item.assist_unit,
                    item.assist_num,
                    item.megawatt,
                    item.safetyStock
                }, cellStyle);
            }

            return xssfworkbook.ToBytes();
        }
    }
}
