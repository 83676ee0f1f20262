/*
 * Builds a shipment summary from the warehouse databases of the requested factories and stores it
 * as files. Execute reads the JSON condition and runs one grouped SQL query for each factory whose
 * warehouse source resolves. It collects the results as Output rows, saves the list as JSON, and
 * passes it to GenXlsx for a one-sheet workbook. The workbook's file name carries the date range,
 * factory aliases and customer. A bad condition or an empty result returns a message string, and
 * success returns null.
 */
namespace One.MesGroup.Report.WH
{
    using Apewer;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO.Compression;
    using System.Linq;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;
    using One;
    using One.Excel;
    using One.MesGroup;
    using One.Wms;
    using One.MesReport;
    using Apewer.Source;

    /// <summary>
    /// 报表：发货统计
    /// </summary>
    [Template("发货统计")]
    public class 发货统计 : TemplateBase
    {


        public override string Execute()
        {
            // Turns the task's JSON condition into Input; a null result means the condition could
            // not be mapped and ends the run with a system error.
            Input input = Apewer.Json.From(Task.Condition).Object<Input>(true, null, false);
            if(input == null)
            {
                return "系统错误：查询条件无效。";
            }
            if(input.Factories.IsEmpty())
            {
                return "没有指定厂区。";
            }
            long startNotice = 0;
            // 默认起始时间为：查询当前时间向前3天的日期的begin
            // 如果用户指定了Begin查询条件，则使用用户指定的时间
            if(input.Begin.IsEmpty())
            {
                var date = DateTime.Now;
                // Worked example: a run at 15:20 on the 10th gives 15:20 on the 7th here, and
                // .Date below cuts that to 00:00 on the 7th before it becomes a stamp.
                date = date.AddDays(-3);
                startNotice = date.Date.Stamp();
            }else{
                // A supplied Begin goes through DateTime.Parse, so text it cannot parse throws
                // instead of returning a message; End below works the same way.
                startNotice = DateTime.Parse(input.Begin).Stamp();
            }
            long endNotice = 0;
            // 默认结束时间为当前时间
            if(input.End.IsEmpty())
            {
                endNotice = DateTime.Now.Stamp();
            }else{
                endNotice = DateTime.Parse(input.End).Stamp();
            }
            // 查询条件	
            string condition = "";
            if(input.Customer.NotEmpty())
            {
                // Customer is a substring match through LIKE '%…%', and doubling single quotes
                // keeps a value with an apostrophe inside the string literal.
                condition += "and do.customer like '%" + input.Customer.Replace("'", "''") + "%' ";
            }

            // Rows from every factory collect here, in the order the keys appear in
            // input.Factories.
            var list = new List<Output>();
            foreach(var key in input.Factories)
            {
                var factory = Poly.GetFactoryByKey(key);
                // A factory that does not resolve or has no warehouse database set is skipped
                // without a message, as is one whose source is not obtained.
                if(factory && factory.WhDB.NotEmpty())
                {
                    var source = Poly.GetSource(factory.WhDB);
                    if(source)
                    {
                        // Each result row is one combination of notice, sailing, order, customer
                        // and container power, spec and grade. ContainerCount counts distinct
                        // containers, and Qty counts serial records that matched, so left joins
                        // that find nothing add 0. Amount is cast to decimal before the division,
                        // so a power_grade sum of 1,100,000 gives 1.1 and not an integer quotient.
                        // DeliveryStamp is the latest pallet update in the group. The factory
                        // alias is a literal so merged rows stay traceable.
                        var sqlc = $"SELECT '{factory.Alias}' as FactoryAlias,t.notice_stamp as NoticeStamp,t.sail_stamp as SailStamp,t.order_code as OrderNo,do.customer as Customer\r\n,con.power_grade as Power,con.module_spec as ModuleSpec,con.final_grade as FinalGrade,MAX(pp._updated) as DeliveryStamp\r\n,count( DISTINCT con._key) as ContainerCount,COUNT(serial._key) as Qty,(cast(sum(serial.power_grade) as decimal) / 1000000.00) as Amount\r\nfrom wh_container con\r\nleft join wh_delivery_batch db on con.batch_key = db._key and db._flag = 1\r\nleft join wh_delivery_ord do on do._key = db.ord_key and do._flag = 1\r\nINNER JOIN wh_transport t on con._key = t.container_key\r\nleft join wh_combine comb on comb.container_key = con._key and comb._flag = 1\r\nleft join wh_pack_pallets pp on comb.pallet_key = pp._key and pp._flag = 1\r\nleft join wh_assembly_status serial on pp.pallet_nbr = serial.pallet_nbr and serial._flag = 1\r\nwhere con._flag = 1 and t._flag =1  --and t.notice_stamp >= {startNotice} and t.notice_stamp < {endNotice} -- 通知时间\r\n{condition}\r\nGROUP BY t.notice_stamp,t.sail_stamp,t.order_code,do.customer,con.power_grade,con.module_spec,con.final_grade";
                        using (var client = source.Connect())
                        {
                            // 按<通知时间>升序
                            var result = client.Query<Output>(sqlc, null).OrderBy(a => a.NoticeStamp);
                            // The sort is per factory, so the merged list is ordered inside each
                            // factory's block but not across factories; an empty result moves on
                            // to the next factory.
                            if(result.IsEmpty())
                            {
                                continue;
                            }
                            list.AddRange(result);
                        }
                    }
                }
            }
            if(list.Count < 1)
            {
                return "无记录。";
            }

            // The suffix is built from the raw Begin and End strings, not from the stamps computed
            // above, so the defaults chosen there do not show in the name.
            string name = $"【{Apewer.ClockUtility.DateTime(input.Begin).Lucid(date: true, time: false, second: false, millsecond: false)}-{Apewer.ClockUtility.DateTime(input.End).Lucid(date: true, time: false, second: false, millsecond: false)}】";
            foreach(var key in input.Factories)
            {
                // This lookup uses GetFactory, not the GetFactoryByKey used in the query loop; a
                // key it cannot resolve adds no alias.
                var factory = Poly.GetFactory(key);
                if (factory == null) continue;
                name += "【" + factory.Alias;
                name += "】";
            }
            if(input.Customer.NotEmpty())
            {
                name += "【" + input.Customer + "】";
            }
            // Windows文件名最大255字符
            if(name.Length > 50)
            {
                // The cap applies only to the bracketed suffix, because the 发货统计 prefix and .xlsx
                // are added later; a 60-character suffix keeps its first 50 characters.
                name = name.Substring(0, 50);
            }
            
            var json = Apewer.Json.From(list);
            // 生成xlsx文件
            byte[] xlsx = GenXlsx(list);
            SaveFile("发货统计.json", json.ToString().Bytes(), false);
            SaveFile("发货统计"+name+".xlsx", xlsx, true);
            return null;
        }

        /// <summary>
        /// Builds the workbook in memory, with a styled header at row index 0 and the data after
        /// it, then returns it as bytes.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            var book = new XSSFWorkbook();
            // data格式化
            ICellStyle center = book.CreateCellStyle();
            ICellStyle top = book.CreateCellStyle();
            // The header style gets a solid sea-green fill, a bold 11-point font, thin borders and
            // centring; data cells share only the borders and centring.
            top.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
            top.FillPattern = FillPattern.SolidForeground;
            XSSFFont font = (XSSFFont)book.CreateFont();
            font.FontHeightInPoints = 11;
            font.IsBold = true;
            top.SetFont(font);
            // 设置单元格边框样式
            top.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            top.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            top.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            top.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            center.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            center.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            center.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            center.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            // 设置单元格居中
            center.Alignment = HorizontalAlignment.Center;
            top.Alignment = HorizontalAlignment.Center;

            // 生成工作表
            ISheet sheet = book.CreateSheet("sheet1");
            // 写入表头
            var heads = new string[] { "生产基地", "通知日期", "发货日期", "船期", "销售订单号", "客户名称", "功率", "型号", "组件等级", "货柜数量", "总块数", "总量" };
            var row1 = sheet.CreateRow(0);
            for (var i = 0; i < heads.Length; i++)
            {
                var cell = row1.CreateCell(i);
                cell.SetCellValue(heads[i]);
                cell.CellStyle = top;
            }
            // 写入数据行
            foreach (var res in list)
            {
                // The twelve values follow the order of heads one to one, so a new or moved column
                // must change both arrays. The date-and-time (…Time) texts are written here, not
                // the date-only ones.
                sheet.AddCells(new object[] { res.FactoryAlias, res.NoticeTime, res.DeliveryTime, res.SailTime, res.OrderNo, res.Customer, res.Power, res.ModuleSpec, res.FinalGrade, res.ContainerCount, res.Qty, res.Amount }, center);
            }
            return book.ToBytes();
        }

        /// <summary>
        /// Factories must be non-empty; Begin, End and Customer may be left empty.
        /// </summary>
        private class Input
        {
            public string[] Factories { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
            public string Customer { get; set; }
        }

        private class Output
        {
            public string FactoryAlias { get; set; }
            public long NoticeStamp { get; set; }
            /// <summary>
            /// Each text property shows "-" when its stamp is zero or negative. The Date forms show
            /// only the date, and the Time forms add hours, minutes and seconds.
            /// </summary>
            public string NoticeDate => NoticeStamp <= 0 ? "-" : NoticeStamp.DateTime().Lucid(true, false, false, false);
            public string NoticeTime => NoticeStamp <= 0 ? "-" : NoticeStamp.DateTime().Lucid(true, true, true, false);
            public long SailStamp { get; set; }
            public string SailDate => SailStamp <= 0 ? "-" : SailStamp.DateTime().Lucid(true, false, false, false);
            public string SailTime => SailStamp <= 0 ? "-" : SailStamp.DateTime().Lucid(true, true, true, false);
            public long DeliveryStamp { get; set; }
            public string DeliveryDate => DeliveryStamp <= 0 ? "-" : DeliveryStamp.DateTime().Lucid(true, false, false, false);
            public string DeliveryTime => DeliveryStamp <= 0 ? "-" : DeliveryStamp.DateTime().Lucid(true, true, true, false);
            public string OrderNo { get; set; }
            public string Customer { get; set; }
            public string Power { get; set; }
            public string ModuleSpec { get; set; }
            public string FinalGrade { get; set; }
            public long ContainerCount { get; set; }
            public long Qty { get; set; }
            public decimal Amount { get; set; }
        }
    }
}
