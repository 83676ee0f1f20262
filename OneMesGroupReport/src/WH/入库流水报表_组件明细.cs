/*
 * Returns the component-serial rows behind one summary row of the inbound-flow report. The task
 * condition is read in the summary row's shape, and its document number, warehouse, location and
 * work order become exact-match filters. Each factory matching the profile is queried in turn, and
 * the results collect in one list saved as table.json. Each returned row is one component serial
 * joined through its pallet, so the pallet fields repeat for every component on that pallet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;
using One.MesGroup.Poly;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace One.MesGroup.Report.WH
{
    [Template("入库流水报表_组件明细")]
    public class 入库流水报表_组件明细 : TemplateBase
    {
        [Serializable]
        private class Input
        {
            public string[] FactoryId { get; set; }

            public string Begin { get; set; }

            public string End { get; set; }
        }

        /// <summary>
        /// Carries the same fields as a summary row of the inbound-flow report; Execute reads the
        /// task condition in this shape.
        /// </summary>
        [Serializable]
        private class Output
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string 料号 { get; set; }
            public string 品名 { get; set; }
            public string 仓库 { get; set; }
            public string 库位 { get; set; }
            public string 单据类型 { get; set; }
            public string 单据号 { get; set; }
            public string 工单 { get; set; }
            public string 入库时间 { get; set; }
            public string 入库数量 { get; set; }
        }

        /// <summary>
        /// Adds 组件序列号 to the pallet fields; a pallet holding n components yields n rows that share
        /// the same 托盘数量.
        /// </summary>
        [Serializable]
        private class OriginData
        {
            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string 料号 { get; set; }
            public string 品名 { get; set; }
            public string 仓库 { get; set; }
            public string 库位 { get; set; }
            public string 单据类型 { get; set; }
            public string 单据号 { get; set; }
            public string 托盘号 { get; set; }
            public string 工单 { get; set; }
            public int 托盘数量 { get; set; }
            public string 功率档 { get; set; }
            public string 电流档 { get; set; }
            public string 最终等级 { get; set; }
            public string 入库时间 { get; set; }
            public string 组件序列号 { get; set; }
        }

        private class QueryResult
        {
            public List<OriginData> detailData { get; set; }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example, a'b
        /// becomes a''b. Null stays null, which string concatenation turns into an empty literal
        /// ''.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public override string Execute()
        {
            var cfg = Json.From(Task.Condition).Object<Output>(true);
            if (cfg == null)
            {
                return "查询条件无效。";
            }
            // Only the document number is required. An empty warehouse, location or work order is
            // still compared with =, so it matches only rows whose column is an empty string.
            if (string.IsNullOrEmpty(cfg.单据号))
            {
                return "单据号信息不能为空。";
            }
            var factories = Poly.ListFactory();
            // Matching uses Profile equality only, not keys. Without a profile, every factory is
            // queried.
            if (cfg.profile.NotEmpty())
            {
                var input = cfg.profile;            
                factories = factories.Where(x => input == x.Profile).ToArray();
            }
            var result = new QueryResult();
            result.detailData = new List<OriginData>();
            var sjs = Poly.ListFactory();
            String query;
            foreach (var factory in factories)
            {
                // Joins the component table on the pallet key. Because d.ex_workorder is tested in
                // WHERE, pallets without a matching component row are dropped. Each filter is an
                // exact equality on an escaped field.
                query = @"
                   SELECT  '" + factory.Alias + @"'as factory_alias,b.product_code as 料号,c.Description as 品名,b.warehouse_name as 仓库,b.location_name as 库位,a._updated as 入库时间,
                   case when a.applyType = 'Mes' then '生产入库' when a.applyType ='WY' then '委外入库'  when a.applyType ='CG' then '采购入库' END 单据类型,a.applyid as 单据号,b.pallet_nbr as 托盘号,b.pallet_qty as 托盘数量,b.workorder as 工单
                   ,b.power_grade as 功率档,b.current_grade as 电流档,b.final_grade as 最终等级,d.serial_nbr 组件序列号
                   from wh_apply a
                   left join wh_pack_pallets b
                   on a.applyid = b.applyId and b._flag='1'
                   left join rm_material c
                   on b.product_code = c.Code
                   left join wh_assembly_status d
                   on b._key = d.pallet_key
                   where a.status = '2' and a._flag ='1' and b._flag='1' and a.applyid = '"+Escape(cfg.单据号) +"' and b.warehouse_name = '"+ Escape(cfg.仓库) + "' and b.location_name = '" + Escape(cfg.库位)+ "' and d.ex_workorder = '" + Escape(cfg.工单)+ "'";

                // As in the summary report, a factory without a database is skipped, and a failed
                // query throws and ends the run.
                using (var dbWh = Poly.WhDB(factory.Key))
                {
                    if (dbWh is null)
                        continue;
                    using (var reader = dbWh.Query(query))
                    {
                        if (!reader.Success)
                            throw new SqlException(reader);

                        if (reader.Rows < 1)
                            continue;

                        var datas = reader.Fill<OriginData>();

                        foreach (var item in datas)
                        {
                            item.入库时间 = ClockUtility.DateTime(item.入库时间).Lucid();
                        }

                        // Rows are added in query order, with no sorting, after each time has been
                        // rewritten as display text.
                        result.detailData.AddRange(datas);
                    }
                }
            }

            // An empty result returns a message string instead of saving a file.
            if (result.detailData.IsNull())
            {
                return "无查询结果。";
            }

            var json = Json.From(new List<QueryResult>() { result });

            // Execute saves only the JSON table and produces no workbook.
            SaveFile("table.json", json.ToString(false).Bytes(), false);
            return null;
        }

        /// <summary>
        /// Uses the same two styles as the summary report. The 汇总 sheet receives only its header
        /// row, while the 明细 sheet gets one row per component, with the pallet quantity in the last
        /// column.
        /// </summary>
        private byte[] GenXlsx(QueryResult result)
        {
            XSSFWorkbook wb = new XSSFWorkbook();
            ICellStyle style = wb.CreateCellStyle();
            ICellStyle firstRow_style = wb.CreateCellStyle();
            firstRow_style.FillForegroundColor = 57;
            firstRow_style.FillPattern = FillPattern.SolidForeground;
            XSSFFont font = (XSSFFont)wb.CreateFont();
            font.FontHeightInPoints = 11;
            font.IsBold = true;
            firstRow_style.SetFont(font);
            firstRow_style.BorderTop = BorderStyle.Thin;
            firstRow_style.BorderBottom = BorderStyle.Thin;
            firstRow_style.BorderLeft = BorderStyle.Thin;
            firstRow_style.BorderRight = BorderStyle.Thin;
            style.BorderTop = BorderStyle.Thin;
            style.BorderBottom = BorderStyle.Thin;
            style.BorderLeft = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.Alignment = HorizontalAlignment.Center;
            firstRow_style.Alignment = HorizontalAlignment.Center;
            //汇总sheet
            ISheet sheet = wb.CreateSheet("汇总");
            var header = new String[] { "基地", "料号", "品名", "仓库", "库位", "单据类型", "单据号",
             "工单", "日期", "收数量" };
            IRow firstRow = sheet.CreateRow(0);
            for (int i = 0; i < header.Length; i++)
            {
                ICell cell = firstRow.CreateCell(i);
                cell.SetCellValue(header[i]);
                cell.CellStyle = firstRow_style;
            }

            //明细sheet
            ISheet sheet2 = wb.CreateSheet("明细");
            // Fourteen headers line up by position with the fourteen values written per row below.
            var header2 = new String[] { "基地", "料号", "品名", "仓库", "库位", "单据类型", "单据号",
             "工单", "日期", "托盘号","功率档","电流档","最终等级","组件数量" };
            IRow firstRow2 = sheet2.CreateRow(0);
            for (int i = 0; i < header2.Length; i++)
            {
                ICell cell = firstRow2.CreateCell(i);
                cell.SetCellValue(header2[i]);
                cell.CellStyle = firstRow_style;
            }

            foreach (var obj in result.detailData)
            {
                sheet2.AddCells(new object[] { obj.factory_alias,
                obj.料号,obj.品名, obj.仓库, obj.库位, obj.单据类型, obj.单据号,
             obj.工单, obj.入库时间, obj.托盘号,obj.功率档, obj.电流档, obj.最终等级,
             obj.托盘数量
            }, style);
            }

            return wb.ToBytes();

        }

    }
}
