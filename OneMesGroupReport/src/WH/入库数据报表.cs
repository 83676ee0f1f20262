/*
 * Builds a warehouse inbound report. For each requested factory profile it opens that factory's
 * warehouse database and reads the pallet inbound-confirmation log rows, joined to pallet details
 * and narrowed by the optional time, order, work order and pallet filters. The rows from all
 * factories are gathered into one list. Execute drives the whole flow, and GenXlsx only turns the
 * finished list into a spreadsheet. The list is saved twice, as a JSON file and as an .xlsx file
 * whose name carries a bracketed summary of the filters. Bad or empty input stops early with a
 * message string.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using NPOI.XSSF.UserModel;
using One;
using NPOI.SS.UserModel;

namespace One.MesGroup.Report.WH
{
    /// <summary>
    /// 重构入库数据导出报表
    /// </summary>
    [Template("入库数据报表")]
    public class 入库数据报表 : TemplateBase
    {
        
        /// <summary>
        /// 导出报表前端参数类
        /// </summary>
        class FHParams
        {
            /// <summary>
            /// 厂区
            /// </summary>
            public string[] Factories { get; set; }

            /// <summary>
            /// 起始时间
            /// </summary>
            public string Begin { get; set; }
            /// <summary>
            /// 结束时间
            /// </summary>
            public string End { get; set; }
            /// <summary>
            /// 工单号
            /// </summary>
            public string Workorder { get; set; }
            /// <summary>
            /// 订单号
            /// </summary>
            public string OrderNo { get; set; }
            /// <summary>
            /// 托盘号
            /// </summary>
            public string PalletNo { get; set; }

            /// <summary>
            /// 条码流水
            /// </summary>
            public string Serial { get; set; }
        }

        /// <summary>
        /// One report row; the SQL aliases its columns to these property names. createTime holds
        /// the raw _created value, and the two read-only properties re-derive their text from it on
        /// every read.
        /// </summary>
        class Output
        {
            public string factoryAlias { get; set; }
            public string createTime { get; set; }
            /// <summary>
            /// createdDate is the value the spreadsheet's 入库日期 column shows.
            /// </summary>
            public string createdDate
            {
                get { return ClockUtility.DateTime(createTime).Lucid(true, false, true, true); }
            }
            public string createdTime
            {
                get { return ClockUtility.DateTime(createTime).Lucid(false, true, true, false); }
            }
            public string pallet_nbr { get; set; }
            public string pallet_qty { get; set; }
            /// <summary>
            /// 工单号
            /// </summary>
            public string workorder { get; set; }
            /// <summary>
            /// 功率档
            /// </summary>
            public string power_grade { get; set; }
            /// <summary>
            /// 电流档
            /// </summary>
            public string current_grade { get; set; }
            /// <summary>
            /// 等级
            /// </summary>
            public string final_grade { get; set; }
            /// <summary>
            /// 客户代码
            /// </summary>
            public string customer { get; set; }
            /// <summary>
            /// 客户简称
            /// </summary>
            public string customerdesc { get; set; }
            /// <summary>
            /// 电池片颜色
            /// </summary>
            public string mod_color { get; set; }
        }

        public override string Execute()
        {
            //收集参数
            var inputValue = Json.From(Task.Condition).Object<FHParams>(true);
            // A condition that does not parse into FHParams ends the run with an error message
            // before any database is opened.
            if (inputValue == null)
            {
                return "系统错误：查询条件无效。";
            }
            // At least one factory profile is required, because every query runs against one
            // factory's database.
            if (inputValue.Factories.IsEmpty())
            {
                return "没有指定厂区。";
            }
            // Rows from every factory collect here, in the order the profiles are listed.
            var pallet_listAll = new List<Output>();
            foreach (var profileName in inputValue.Factories)
            {
                var factory = base.Poly.GetFactoryByProfile(profileName);
                // Unknown profiles are skipped: work goes on only when the factory, viewed as a
                // Record, tests true. The same test guards the data source below.
                if ((Record)factory)
                {
                    // Factories with no warehouse database configured add no rows.
                    if (factory.WhDB.IsEmpty())
                        continue;

                    var source = base.Poly.GetSource(factory.WhDB);
                    if ((Record)source)
                    {
                        // Each clause starts with 'and' so it can follow the fixed where condition
                        // directly. Begin and End go through Convert.ToDateTime, which throws on
                        // text it cannot read, and are compared as stamps against a._created. Text
                        // values have single quotes doubled before being quoted.
                        var filter_0 = string.Empty;
                        if (inputValue.Begin.NotEmpty())
                        {
                            filter_0 += $"  and a._created >= {System.Convert.ToDateTime(inputValue.Begin).Stamp()} ";
                        }
                        if (inputValue.End.NotEmpty())
                        {
                            filter_0 += $"  and a._created <= {System.Convert.ToDateTime(inputValue.End).Stamp()} ";
                        }
                        if (inputValue.OrderNo.NotEmpty())
                        {
                            filter_0 += $"  and b.ord_code = '{inputValue.OrderNo.Replace("'", "''")}'";
                        }
                        if (inputValue.Workorder.NotEmpty())
                        {
                            filter_0 += $" and b.workorder =  '{inputValue.Workorder.Replace("'", "''")}'";
                        }
                        if (inputValue.PalletNo.NotEmpty())
                        {
                            filter_0 += $" and b.pallet_nbr =  '{inputValue.PalletNo.Replace("'", "''")}'";
                        }
                       
                        // The factory alias is written into the select as a literal, so every row
                        // records its source factory. Only pallet-model log rows with the one
                        // confirmation action are kept. The newline after the trailing SQL comment
                        // keeps filter_0 outside that comment; on the same line the filters would
                        // be silently ignored.
                        var sql = @"
                    select '"+factory.Alias+ @"' as factoryAlias,
                    b.pallet_nbr,
                    a._created as createTime,
                    b.pallet_qty,
                    b.workorder,
                    b.power_grade,
                    b.current_grade,
                    b.final_grade,
                    b.customer,
                    b.customerdesc,
                    b.mod_color
                    FROM wh_model_log a
                    left join wh_pack_pallets b on b.pallet_nbr = a._head
                    where a._model='pallet' and a._action ='成品实物入库确认' --and a._action ='成品入库确认' 
                    "+ filter_0+ @" ";
                        using (var wh = source.Connect())
                        {
                            var query = wh.Query<Output>(sql);
                            // createTime is a string, so this sort is by text and only within one
                            // factory. The combined list is grouped by factory in profile order,
                            // not sorted by time overall.
                            var listPalletWorks = query.OrderBy(a => a.createTime);
                            if (listPalletWorks.IsEmpty())
                            {
                                // Leaving the loop here still disposes the connection through the
                                // using block.
                                continue;
                            }
                            pallet_listAll.AddRange(listPalletWorks);
                        }
                    }
                }
            }

            // If no factory returned rows, no files are written.
            if (pallet_listAll.Count < 1)
            {
                return "无记录。";
            }
            // The file-name suffix starts with the Begin and End dates in one bracket pair. It
            // then adds the alias of each profile that resolves and any pallet, work order or
            // order filter, e.g. 【begin-end】【alias】【pallet】.
            var date = $"【{ClockUtility.DateTime(inputValue.Begin).Lucid(true, false, false, false)}-{ClockUtility.DateTime(inputValue.End).Lucid(true, false, false, false)}】";
            foreach (var profileName in inputValue.Factories)
            {
                var factoryInfo = base.Poly.GetFactory(profileName);
                if (factoryInfo == null) continue;
                date += $"【{factoryInfo.Alias}";
                date += "】";
            }
            if (inputValue.PalletNo.NotEmpty())
            { date += $"【{inputValue.PalletNo}】"; }
            if (inputValue.Workorder.NotEmpty())
            { date += $"【{inputValue.Workorder}】"; }
            if (inputValue.OrderNo.NotEmpty())
            { date += $"【{inputValue.OrderNo}】"; }

            // The suffix is cut to its first 50 characters, which can end it inside a bracket
            // pair.
            if (date.Length > 50)
            {
                date = date.Substring(0, 50);
            }
            // The JSON file and the spreadsheet come from the same list, so both hold the same
            // rows in the same order.
            var json = Json.From(pallet_listAll);
            var xlsx = GenXlsx(pallet_listAll);
            SaveFile("入库数据报表.json", json.ToString().Bytes(), false);
            SaveFile("入库数据报表" + date + ".xlsx", xlsx, true);
          
            // null is returned only on this path; every early exit returns a message.
            return null;
        }

        /// <summary>
        /// Writes one header row and then one row per list item on a single sheet, and returns the
        /// workbook as bytes. Only position links a value to its heading, so headValue and the
        /// values passed to AddCells must keep the same order: ten of each, with customerdesc under
        /// 客户.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            //导出文件
            IWorkbook workbook = new XSSFWorkbook();
            // dateStyle is for the data cells: thin borders, centered. dateHeadStyle adds a solid
            // fill and a bold 11-point font for the header row.
            ICellStyle dateStyle = workbook.CreateCellStyle();
            ICellStyle dateHeadStyle = workbook.CreateCellStyle();
            dateHeadStyle.FillForegroundColor = 57;
            dateHeadStyle.FillPattern = FillPattern.SolidForeground;
            var dateFont = (workbook.CreateFont() as XSSFFont);
            dateFont.FontHeightInPoints = 11;
            dateFont.IsBold = true;
            dateHeadStyle.SetFont(dateFont);
            dateHeadStyle.BorderTop = BorderStyle.Thin;
            dateHeadStyle.BorderBottom = BorderStyle.Thin;
            dateHeadStyle.BorderLeft = BorderStyle.Thin;
            dateHeadStyle.BorderRight = BorderStyle.Thin;
            dateStyle.BorderTop = BorderStyle.Thin;
            dateStyle.BorderBottom = BorderStyle.Thin;
            dateStyle.BorderLeft = BorderStyle.Thin;
            dateStyle.BorderRight = BorderStyle.Thin;

            dateStyle.Alignment = HorizontalAlignment.Center;
            dateHeadStyle.Alignment = HorizontalAlignment.Center;
            ISheet Sheet1 = workbook.CreateSheet("sheet1");
            string[] headValue = new string[] { "生产基地", "托盘号", "入库日期", "托盘数量", "工单号", "功率档", "电流档", "组件等级", "组件颜色", "客户" };
            var headNameRow0 = Sheet1.CreateRow(0);

            for (int j = 0; j < headValue.Length; j++)
            {
                var cell = headNameRow0.CreateCell(j);
                cell.SetCellValue(headValue[j]);
                cell.CellStyle = dateHeadStyle;
            }
            foreach (var history in list)
            {
                Sheet1.AddCells(new object[] { history.factoryAlias, history.pallet_nbr,history.createdDate, 
                    history.pallet_qty, history.workorder, history.power_grade, history.current_grade, history.final_grade, history.mod_color,
                    history.customerdesc}, dateStyle);

            }

            return workbook.ToBytes();
        }

        class AreaModel
        {
            /// <summary>
            /// 编码
            /// </summary>
            public string code { get; set; }
            /// <summary>
            /// 描述
            /// </summary>
            public string description { get; set; }
        }
    }
}
