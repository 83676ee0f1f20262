/*
 * Builds a raw-material stock age and shelf-life report for one or more factories. Execute picks
 * the factories, runs the same stock query against each factory's warehouse database, and gives
 * every row its factory alias, supplier names, auxiliary quantity, expiry date and storage age. It
 * then saves the rows as table.json and as an xlsx workbook built by GenXlsx. Execute returns a
 * message string when there is nothing to report and null when the files were saved.
 */
using Apewer;
using Apewer.Source;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using One.MesGroup.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Report.WH
{
    /// <summary>
    /// 报表-原材料库龄及保质期报表
    /// </summary>
    [Template("原材料库龄及保质期报表")]
    public class 原材料库龄及保质期报表 : TemplateBase
    {
        /// <summary>
        /// Query condition read from the task's JSON condition; FactoryId holds factory keys or
        /// profiles to match.
        /// </summary>
        [Serializable]
        public class PageParam
        {
            public string[] FactoryId { get; set; }
        }

        /// <summary>
        /// One report row; the property names match the SQL column aliases so Fill can map query
        /// columns onto them, while Facatory, the supplier names, AuxiliaryInventoryNum, EndTime
        /// and StorageAge are filled in afterwards by Execute.
        /// </summary>
        [Serializable]
        public class LineRecord
        {
            public string Facatory { get; set; }

            public string MaterialCode { get; set; }

            public string Wms { get; set; }

            public string MaterialGroup { get; set; }

            public string MaterialName { get; set; }

            public string Rules { get; set; }

            public string ModelNumber { get; set; }

            public string OrgSupplier { get; set; }

            public string OrgSupplierId { get; set; }

            public string Inboundsupplier { get; set; }

            public string InboundsupplierId { get; set; }

            public string InboundDate { get; set; }

            public string MainUnit { get; set; }

            public double MainInventoryNum { get; set; }

            public string AuxiliaryUnit { get; set; }

            public double AuxiliaryInventoryNum { get; set; }

            /// <summary>
            /// Read as two numbers separated by '/', used to derive AuxiliaryInventoryNum.
            /// </summary>
            public string ConversionRate { get; set; }

            public string BatchNum { get; set; }

            /// <summary>
            /// Expiry date as yyyy-MM-dd, or empty when there is no production date or the unit is
            /// not recognised.
            /// </summary>
            public string EndTime { get; set; }

            /// <summary>
            /// Text such as 1年2月3天, or "-" when the inbound date is later than the report time.
            /// </summary>
            public string StorageAge { get; set; }

            /// <summary>
            /// 生产日期
            /// </summary>
            public string ProductionTime { get; set; }

            /// <summary>
            /// 变动类型（时间的单位  day，month，year）
            /// </summary>
            public string ComputeType { get; set; }

            /// <summary>
            /// 需变动数值
            /// </summary>
            public int ComputeVal { get; set; }
        }

        /// <summary>
        /// A non-null return is a message for the user; null means both files were saved.
        /// </summary>
        public override string Execute()
        {
            PageParam query = Json.From(Task.Condition).Object<PageParam>(true, null, false);
            if (query == null)
                return "查询条件无效。";

            //工厂读取
            One.MesGroup.Poly.Factory[] factories = Poly.ListFactory();
            // Only factories with a raw-material database name take part; the others are dropped
            // before any filtering by id.
            factories = factories.Where(j => j.RmDB != "" && j.RmDB != null).ToArray();

            // When ids are given, a factory is kept if either its Key or its Profile matches one
            // of them, so both identifiers are accepted in the same list.
            if (query.FactoryId.NotEmpty())
            {
                string[] input = TextUtility.Distinct(query.FactoryId);
                factories = factories.Where(x => input.Contains(x.Key) || input.Contains(x.Profile)).ToArray();
            }
            //列集合
            List<LineRecord> list = new List<LineRecord>();

            //工厂简称
            string factAlias = string.Empty;
            // Suppliers are loaded once and searched by key for every row, both for the original
            // supplier and the inbound supplier; a key with no match leaves the name null.
            var supplierRead = Poly.Business.ListSupplier(false, true);

            // One timestamp is taken for the whole run so every row's storage age is measured from
            // the same moment.
            DateTime nowData = DateTime.Now;
            foreach (var fact in factories)
            {
                factAlias = fact.Alias;
                #region SQL

                // Selects batches with Status 5 and positive stock together with their warehouse,
                // material, material type and unit names; the aliases must keep matching
                // LineRecord property names or those columns will not be filled.
                string sql = @"SELECT
	DISTINCT i.batchnumber AS BatchNum,--批次号
	s.name AS Wms, --仓库名称
	mt.name AS MaterialGroup,--物料类别
	m.code AS MaterialCode,--料号(物料编码)
	m.description AS MaterialName,--描述(物料名称)
	b.StockNum AS MainInventoryNum,-- 当前库存数量（变动后的）
	op.remark AS MainUnit, -- 主单位（中文）
	op1.remark AS AuxiliaryUnit,-- 辅单位（中文）
	m.vchangerate AS ConversionRate,--换算
	m.Specification as Rules ,-- 规格
	m.version as ModelNumber,--型号
	b.supplierid AS OrgSupplierId, --供应商id
	b.agentsupplierid AS InboundsupplierId,-- 代供应商id
	b.ProductionTime AS ProductionTime, -- 生产日期
	b.TimeType AS ComputeType,-- 变动类型
	b.ValidTime AS ComputeVal,-- 需变动数值
	b.WarehousingTime AS InboundDate-- 母批入库时间
FROM
	rm_stock_in_log i -- 原材料入库日志
	LEFT JOIN rm_material_batch b ON b._key = i.batchid -- 母批
	LEFT JOIN rm_stock s ON s._key = b.stockid --仓库
	LEFT JOIN rm_material_type mt ON mt._key = i.materialtype -- 物料类别
	LEFT JOIN rm_material m ON m.code = b.materialcode -- 物料
	LEFT JOIN rm_options op ON op.Code = m.cunitid  and op.Status = 1 and op._flag = 1
	LEFT JOIN rm_options op1 ON op1.Code = m.castunitid and op1.Status = 1 and op1._flag = 1
WHERE
	b.Status = 5 and b.StockNum > 0
	AND i._flag = 1";

                #endregion

                // Each factory has its own warehouse connection; a factory without one is skipped
                // and the other factories are still queried.
                using (IDbClient dbClient = this.Poly.WhDB(fact.Key))
                {
                    if (dbClient == null)
                        continue;
                    #region 查询读取

                    using (IQuery ado = dbClient.Query(sql))
                    {
                        // A failed query throws and stops the whole report, so results already
                        // read from other factories are not saved.
                        if (!ado.Success)
                            throw new SqlException(ado);

                        if (ado.Rows < 1)
                            continue;
                        List<LineRecord> items = ado.Fill<LineRecord>().ToList();
                        foreach (LineRecord record in items)
                        {
                            record.Facatory = factAlias;

                            string orgName = supplierRead.Where(x => x.Key == record.OrgSupplierId).FirstOrDefault()?.Company?.Name;
                            record.OrgSupplier = orgName;

                            string inboundsupplier = supplierRead.Where(x => x.Key == record.InboundsupplierId).FirstOrDefault()?.Company?.Name;
                            record.Inboundsupplier = inboundsupplier;

                            // With no rate, or with zero or negative stock, the auxiliary quantity
                            // becomes the main quantity when it is positive and 0 otherwise.
                            if (record.ConversionRate.NotEmpty() && record.MainInventoryNum > 0)
                            {
                                //换算
                                var parts = record.ConversionRate.Split('/');
                                // ConversionRate is read as "c1/c2", and the auxiliary quantity is
                                // main * c2 / c1. Example: "1000/1" with 500 main gives 0.5. A
                                // value with no '/', a non-numeric part or a zero first part
                                // leaves the auxiliary quantity equal to the main quantity.
                                if (record.ConversionRate.IsRate())
                                    record.AuxiliaryInventoryNum = record.MainInventoryNum * double.Parse(parts[1]) / double.Parse(parts[0]);
                                else
                                    record.AuxiliaryInventoryNum = record.MainInventoryNum;
                            }
                            else
                            {
                                record.AuxiliaryInventoryNum = record.MainInventoryNum > 0 ? record.MainInventoryNum : 0;
                            }

                            if (record.ProductionTime.NotEmpty())
                            {
                                // ProductionTime arrives as text and is parsed here; ComputeType
                                // and ComputeVal decide how far the expiry date lies past it.
                                record.EndTime = GetMaterialEndTime(Convert.ToDateTime(record.ProductionTime), record.ComputeType, record.ComputeVal);
                            }
                            else
                            {
                                //无生产日期
                                record.EndTime = "";
                            }

                            // Inbound dates in the future get "-" instead of an age, so
                            // GetMaterialStorageAge is never given a negative span from this
                            // method.
                            if (Convert.ToDateTime(record.InboundDate) > nowData)
                            {
                                record.StorageAge = "-";//货龄为0
                            }
                            else
                            {
                                record.StorageAge = GetMaterialStorageAge(nowData, Convert.ToDateTime(record.InboundDate));
                            }
                        }
                        list.AddRange(items);
                        continue;
                    }

                    #endregion
                }
            }

            if (list.Count < 1)
            {
                return "无查询结果";
            }
            //截取工厂名称
            string factorys = "";
            // The file name lists only factories without a ParentKey, as 【alias】 pairs. These come
            // from the filtered factory list, including factories that returned no rows.
            foreach (var fac in factories)
            {
                if (!fac.ParentKey.NotEmpty())
                {
                    factorys += "【" + fac.Alias;
                    factorys += "】";
                }
            }
            // Long lists are cut at 50 characters, which can end the name in the middle of an
            // alias or before its closing bracket.
            if (factorys.Length > 50)
            {
                factorys = factorys.Substring(0, 50);
            }

            //结果的JSON格式
            var json = Json.From(list, false, -1, false);
            // The JSON keeps every LineRecord property, including ids, ConversionRate and the
            // expiry inputs that the workbook leaves out.
            this.SaveFile("table.json", json.ToString(false).Bytes(), false);
            //结果的Excel格式
            this.SaveFile("原材料库龄及保质期报表" + factorys + ".xlsx", GenXlsx(list), true);
            return null;
        }

        /// <summary>
        /// Writes one header row and then one row per record to a single sheet and returns the
        /// workbook as bytes.
        /// </summary>
        private byte[] GenXlsx(List<LineRecord> list)
        {
            XSSFWorkbook workbook = new XSSFWorkbook();

            var cellStyle1 = workbook.CreateCellStyle();
            // Header style: bold 11-point text on a sea-green solid fill. Both styles use thin
            // borders and centred text.
            var cellStyle = workbook.CreateCellStyle();
            cellStyle.FillForegroundColor = HSSFColor.SeaGreen.Index;
            cellStyle.FillPattern = FillPattern.SolidForeground;
            XSSFFont hssfFont = (XSSFFont)workbook.CreateFont();
            hssfFont.FontHeightInPoints = 11;
            hssfFont.IsBold = true;
            cellStyle.SetFont(hssfFont);
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle1.BorderTop = BorderStyle.Thin;
            cellStyle1.BorderBottom = BorderStyle.Thin;
            cellStyle1.BorderLeft = BorderStyle.Thin;
            cellStyle1.BorderRight = BorderStyle.Thin;
            cellStyle1.Alignment = HorizontalAlignment.Center;//水平居中
            cellStyle.Alignment = HorizontalAlignment.Center;
            var sheet = workbook.CreateSheet("sheet1");
            string[] columns = new string[] { };
            // The 17 headers must stay in the same order as the 17 values passed to AddCells
            // below, or values will appear under the wrong headings.
            columns = new string[] { "工厂", "物料编码", "仓库", "物料组", "物料名称", "规格", "型号", "原厂供应商", "入库供应商", "入库日期", "主计量单位", "库存数量（主数量）", "辅计量单位", "库存数量（辅数量）", "批次号", "到期日期", "库龄" };
            var head = sheet.CreateRow(0);
            for (int i = 0; i < columns.Length; i++)
            {
                var cell = head.CreateCell(i);
                cell.SetCellValue(columns[i]);
                cell.CellStyle = cellStyle;
            }

            foreach (LineRecord record in list)
            {
                sheet.AddCells(new object[] { record.Facatory, record.MaterialCode, record.Wms, record.MaterialGroup, record.MaterialName, record.Rules, record.ModelNumber, record.OrgSupplier, record.Inboundsupplier, record.InboundDate, record.MainUnit, record.MainInventoryNum, record.AuxiliaryUnit, record.AuxiliaryInventoryNum, record.BatchNum, record.EndTime, record.StorageAge }, cellStyle1);
            }
            return workbook.ToBytes();
        }

        /// <summary>
        /// 计算到期日期
        /// </summary>
        public string GetMaterialEndTime(DateTime pTime, string type, int val)
        {
            string res = "";
            if (string.IsNullOrWhiteSpace(type))
            {
                return res;
            }
            switch (type)
            {
                case "years":
                    res = pTime.AddYears(val).ToString("yyyy-MM-dd");
                    break;

                case "year":
                    res = pTime.AddYears(val).ToString("yyyy-MM-dd");
                    break;

                case "month":
                    res = pTime.AddMonths(val).ToString("yyyy-MM-dd");
                    break;

                case "day":
                    res = pTime.AddDays(val).ToString("yyyy-MM-dd");
                    break;

                default:
                    res = "";
                    break;
            }
            return res;
        }

        /// <summary>
        /// Uses 365-day years and 30-day months over whole days. For 400 days and 3 hours: 400 /
        /// 365 = 1 year, 35 / 30 = 1 month, 35 % 30 = 5 days, plus 1 for the leftover hours, giving
        /// 1年1月6天.
        /// </summary>
        public string GetMaterialStorageAge(DateTime bTime, DateTime sTime)
        {
            string res = "";
            var span = bTime.Subtract(sTime);
            int year = span.Days / 365;
            if (year > 0)
            {
                res += string.Format("{0}年", year);
            }
            // Because months are 30 days, a remainder of 360 to 364 days shows as 12月 rather than
            // rolling over into a year.
            int month = span.Days % 365 / 30;
            if (month > 0)
            {
                res += string.Format("{0}月", month);
            }
            var day = span.Days % 365 % 30;
            // Only the Hours part rounds up to the next day, so leftover minutes alone do not add
            // a day. A span under one hour gives an empty string.
            if (span.Hours > 0)
            {
                day = day + 1;
            }
            if (day > 0)
            {
                res += string.Format("{0}天", day);
            }
            return res;
        }
    }
}
