/*
 * Builds a raw-material transfer history report across the chosen factories and saves it as JSON
 * and as an .xlsx workbook. Unlike the outbound report, the SQL filter is built once from Input
 * before the factory loop and reused for every factory's RM database. Each factory's transfer
 * records are read into OutputNew rows, whose supplier, agent-supplier and receiving-plant IDs are
 * then replaced with names from supplier and factory dictionaries loaded once. The rows from all
 * factories are concatenated, written by GenXlsx, and saved under a name tagged with the date
 * range, factory aliases and material code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Apewer;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesGroup.Business;
using One.MesGroup.Poly;

namespace One.MesGroup.Report.RM
{
    [Template("原材料厂区调拨历史", null)]
    public class 原材料厂区调拨历史 : TemplateBase
    {
        public override string Execute()
        {
            //得到搜索条件
            var input = Apewer.Json.From(Task.Condition).Object<Input>(true, null);
            if (input == null)
                return "系统错误：查询条件无效。";
            if (input.Factories.IsEmpty())
                return "没有指定厂区。";

            var list = new List<OutputNew>();

            // Supplier IDs on batches, both SupplierId and AgentSupplierId, are resolved through
            // this map; a duplicate key would make ToDictionary throw.
            var suppliers = Poly.Business.ListSupplier(false, true).ToDictionary(a => a.Key);
            // Factories keyed by Profile, because tr.PlantArea is looked up in this map to fill
            // the receiving factory's alias.
            var factory = Poly.Business.ListFactory().ToDictionary(a => a.Profile);
            List<string> areaFlag = new List<string>();
            //厂区数据
            if (input.Begin.NotEmpty())
                areaFlag.Add($"tr.CreateTime >= '{Escape(input.Begin)}'");
            // Begin and End are quoted text literals compared with CreateTime as text, not parsed
            // stamps as in the outbound report, so they must match CreateTime's stored form; End
            // is exclusive.
            if (input.End.NotEmpty())
                areaFlag.Add($"tr.CreateTime < '{Escape(input.End)}'");
            // Supplier filter matches the batch's SupplierId; since batch is left-joined, it also
            // drops transfers with no matching batch.
            if (input.Suppliers?.Length > 0)
                areaFlag.Add("batch.SupplierId in ('" + string.Join("','", input.Suppliers.Select(x => Escape(x))) + "')");
            // Material code is an exact match here, not the substring LIKE used in the outbound
            // report, and spaces are not stripped.
            if (input.MaterialCode.NotEmpty())
                areaFlag.Add($"tr.itemNo = '{Escape(input.MaterialCode)}'");

            // Built once and inserted into every factory's query, since none of the conditions
            // depend on the factory.
            var inAreaFlag = areaFlag.Count < 1 ? "" : " and " + string.Join(" and ", areaFlag);

            foreach (var profile in input.Factories)
            {
                // Factories that fail to resolve or lack an RM database, or whose source cannot be
                // obtained, are skipped silently.
                var factorys = Poly.GetFactoryByProfile(profile);
                if (factorys == null || factorys.RmDB.IsEmpty())
                    continue;
                var source = Poly.GetSource(factorys.RmDB);
                if (source == null)
                    continue;
                //取原材料的相关信息数据.
                var getListSql = $@"SELECT left(tr.CreateTime, 10) as 'Date', SUBSTRING(tr.CreateTime, 12, 8) as 'Time','{factorys.Alias}' as FactoryAlias
,stock.Name as Stock,loc.LocationName as Location,tr.BatchNo,type.Name as 'MatType',tr.itemNo as MatCode,mat.Description as MatDesc
,tr.Num,mat.cunitid as Unit,mat.castunitid as SecUnit,batch.SupplierId,batch.AgentSupplierId,tr.PlantArea,tr.NccInReturnNo as NccNo
,case when tr.status = 0 then '待审核'  when tr.status = 1 then '审核通过' when tr.status = 2 then '待入库' when tr.status = 3 then '已撤销'
when tr.status = 4 then '拒收' else  '' end Status
from rm_transfer_record tr
left join rm_material mat on tr.itemNo = mat.code 
left join rm_material_type type on mat.MaterialTypeId = type._key
left join rm_material_batch batch on tr.BatchNo = batch.Number
left join rm_stock stock on batch.StockId= stock._key
left join rm_stock_location loc on batch.LocationId = loc._key
where tr._flag = 1 {inAreaFlag} ";

                // The query splits CreateTime into Date (first 10 characters) and Time (8
                // characters from position 12) and maps status 0 to 4 to text, any other value to
                // an empty string; rows are left unsorted.
                using (var client = source.Connect())
                {
                    var aa = client.Query<OutputNew>(getListSql);

                    if (aa.IsEmpty())
                        continue;

                    if (!aa.IsEmpty())
                        foreach (var item in aa)
                        {
                            // Unknown or empty supplier IDs become empty strings; the raw IDs
                            // remain in the row and appear in the JSON output.
                            item.Supplier = item.SupplierId.NotEmpty() ? suppliers.ContainsKey(item.SupplierId) ? suppliers[item.SupplierId].Company?.Name : "" : "";
                            item.AgentSupplier = item.AgentSupplierId.NotEmpty() ? suppliers.ContainsKey(item.AgentSupplierId) ? suppliers[item.AgentSupplierId].Company?.Name : "" : "";
                            // PlantArea holds a factory profile; it becomes that factory's alias,
                            // or an empty string when missing or unknown.
                            item.ReceiveFactory = item.PlantArea.NotEmpty() ? factory.ContainsKey(item.PlantArea) ? factory[item.PlantArea].Alias : "" : "";
                        }

                    list.AddRange(aa);
                }
            }
            // No rows from any factory means no files and this message as the result; null is
            // returned after saving.
            if (list.Count < 1)
                return "无记录。";

            var json = Apewer.Json.From(list, false, -1);
            var bytes = GenXlsx(list);
            // File-name tag starts with the Begin–End range, then one bracketed alias per
            // resolvable factory, then the material code.
            var ff = "【" + Apewer.ClockUtility.DateTime(input.Begin).Lucid(true, false, false, false) + "-" + Apewer.ClockUtility.DateTime(input.End).Lucid(true, false, false, false) + "】";

            foreach (var i in input.Factories)
            {
                var factorys = Poly.GetFactory(i);
                if (factorys == null) continue;
                ff += "【" + factorys.Alias;
                ff += "】";
            }
           
            if (input.MaterialCode.NotEmpty())
                ff += "【" + input.MaterialCode + "】";
            // The tag is cut to 50 characters, which may drop the closing bracket or later parts.
            if (ff.Length > 50)
            {
                ff = ff.Substring(0, 50);
            }

            SaveFile("原材料厂区调拨历史.json", json.ToString().Bytes(), false);
            SaveFile($"原材料厂区调拨历史{ff}.xlsx", bytes, true);
            return null;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so values fit inside '...' SQL literals; null
        /// stays null.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Same layout as the outbound workbook: a styled header in row 0, then one bordered row
        /// per record via AddCells.
        /// </summary>
        byte[] GenXlsx(List<OutputNew> list)
        {
            var workbook = new XSSFWorkbook();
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
            // 16 headers that must line up with the 16 values written per row below; Status is
            // queried but has no column, so it appears only in the JSON file.
            string[] heads = { "日期", "时间", "生产基地", "仓库","库位","批次号", "物料类别",
                "料号", "描述", "调拨数量", "单位","辅单位",
                "供应商", "代采供应商", "收货厂区", "NCC单据号" };
            var row = sheet.CreateRow(0);
            for (int j = 0; j < heads.Length; j++)
            {
                var cell = row.CreateCell(j);
                cell.SetCellValue(heads[j]);
                cell.CellStyle = cellStyle1;
            }

            foreach (var model in list)
                sheet.AddCells(new object[] { model.Date, model.Time, model.FactoryAlias, model.Stock, model.Location,
                    model.BatchNo, model.MatType, model.MatCode, model.MatDesc, model.Num, model.Unit,model.SecUnit,
                    model.Supplier, model.AgentSupplier, model.ReceiveFactory, model.NccNo },
                    cellStyle);
            return workbook.ToBytes();
        }
        /// <summary>
        /// Filter fields from the task's JSON condition; only Factories is required, and empty
        /// fields add no condition.
        /// </summary>
        private class Input
        {
            public string[] Factories { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
            public string[] Suppliers { get; set; }
            public string MaterialCode { get; set; }
        }

        private class Output
        {
            /// <summary>
            /// 厂区
            /// </summary>
            public string FactoryAlias { get; set; }
            /// <summary>
            /// 创建时间
            /// </summary>
            public string CreateTime { get; set; }
            /// <summary>
            /// 订单号
            /// </summary>
            public string TransferNo { get; set; }
            /// <summary>
            /// 收货厂区
            /// </summary>
            public string PlantArea { get; set; }
            /// <summary>
            /// 物料批次
            /// </summary>
            public string BatchNo { get; set; }
            /// <summary>
            /// 订单状态
            /// </summary>
            public string state { get; set; }
        }
        /// <summary>
        /// Filled by matching SQL aliases to property names; Supplier, AgentSupplier and
        /// ReceiveFactory are not in the query and are set afterwards from the IDs. Unit and
        /// SecUnit hold rm_material's raw cunitid and castunitid, without the rm_options lookup
        /// used in the outbound report.
        /// </summary>
        private class OutputNew
        {
            public string Date { get; set; }
            public string Time { get; set; }
            public string FactoryAlias { get; set; }
            public string Stock { get; set; }
            public string Location { get; set; }
            public string BatchNo { get; set; }
            public string MatType { get; set; }
            public string MatCode { get; set; }
            public string MatDesc { get; set; }
            public double Num { get; set; }
            public string Unit { get; set; }
            public string SecUnit { get; set; }
            public string SupplierId { get; set; }
            public string AgentSupplierId { get; set; }
            public string Supplier { get; set; }
            public string AgentSupplier { get; set; }
            public string ReceiveFactory { get; set; }
            public string PlantArea { get; set; }
            public string Status { get; set; }
            public string NccNo { get; set; }

        }
        private class AreaModel
        {
            public string code { get; set; }

            public string description { get; set; }
        }
    }
}
