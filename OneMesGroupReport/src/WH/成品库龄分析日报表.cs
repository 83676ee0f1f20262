/*
 * Builds a daily finished-goods stock-age report. Execute reads the query condition (factories and
 * a date), then runs one SQL query per selected factory against that factory's warehouse database,
 * summing pallet quantities per product and work order into six age bands as of the date. Each
 * result row is labelled with its factory and given a work order type, order code and customer
 * from work order and order lists read through Poly. The combined rows are saved as table.json and
 * passed to GenXlsx, which renders them into a one-sheet workbook saved under a name built from
 * the factories and date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup.Poly;
using One.MesFactory;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace One.MesGroup.Report.WH
{
    /// <summary>
    /// 成品库龄分析日报表
    /// </summary>
    [Template("成品库龄分析日报表")]
    public class 成品库龄分析日报表 : TemplateBase
    {

        /// <summary>
        /// 报表类型。
        /// </summary>
        public string type = "";


        /// <summary>
        /// 查询条件。
        /// </summary>
        [Serializable]
        class Input
        {

            /// <summary>
            /// 生产基地。
            /// </summary>
            public string[] Factories { get; set; }

            /// <summary>
            /// 日期。
            /// </summary>
            public string Date { get; set; }

        }

        /// <summary>
        /// 输出结果。
        /// </summary>
        [Serializable]
        class Output
        {
            /// <summary>
            /// 基地编码
            /// </summary>
            public string factorycode { get; set; }

            /// <summary>
            /// 基地名称
            /// </summary>
            public string factoryname { get; set; }
            /// <summary>
            /// 库位
            /// </summary>
            public string location { get; set; }
            /// <summary>
            /// 产品编码
            /// </summary>
            public string prd_code { get; set; }

            /// <summary>
            /// 产品名称
            /// </summary>
            public string prd_desc { get; set; }

            /// <summary>
            /// 工单
            /// </summary>
            public string workorder { get; set; }

            /// <summary>
            /// 订单
            /// </summary>
            public string order_code { get; set; }

            /// <summary>
            /// 客户
            /// </summary>
            public string customer { get; set; }

            /// <summary>
            /// 工单类型
            /// </summary>
            public string wo_type { get; set; }

            /// <summary>
            /// 库存
            /// </summary>
            public long ? stockqty { get; set; }

            /// <summary>
            /// 30天内库存
            /// </summary>
            public long? stockqty_lv1 { get; set; }

            /// <summary>
            /// 30-60天内库存
            /// </summary>
            public long? stockqty_lv2 { get; set; }

            /// <summary>
            /// 60-90天内库存
            /// </summary>
            public long? stockqty_lv3 { get; set; }

            /// <summary>
            /// 90-120天内库存
            /// </summary>
            public long? stockqty_lv4 { get; set; }

            /// <summary>
            /// 120-180天内库存
            /// </summary>
            public long? stockqty_lv5 { get; set; }

            /// <summary>
            /// 超180天内库存
            /// </summary>
            public long ? stockqty_lv6 { get; set; }
          

           
        }




        /// <summary>
        /// 执行。
        /// </summary>
        /// <returns></returns>
        public override string Execute()
        {
            // Parses the task's JSON condition into Input; a null result stops with a message
            // before any database is touched.
            Input condition = Json.From(Task.Condition).Object<Input>(true, null, false);
            if (condition == null) { return "查询条件无效。"; }

            // Starts from every factory Poly.ListFactory returns, so the report covers all of them
            // when Factories has no entries.
            var factories = Poly.ListFactory();
            if (condition.Factories.NotEmpty())
            {
                // Duplicates are dropped first, and a factory is kept if either its Key or its
                // Profile appears in the request, so callers may name factories by either one.
                var input = TextUtility.Distinct(condition.Factories);
                factories = factories.Where(x => input.Contains(x.Key) || input.Contains(x.Profile)).ToArray();
            }
            // The date is checked before any query runs, because it is the reference point for
            // every age band.
            if (condition.Date.IsEmpty()) { return "请选择查询日期"; }
            // The SQL divides (cdt - _created) by 1000 before comparing with whole days of 86400
            // seconds, so both values are treated as milliseconds. For example, a pallet created
            // 45 days before cdt gives 45*86400 seconds, which is over 30*86400 and at most
            // 60*86400, so it lands in stockqty_lv2.
            var cdt = ClockUtility.DateTime(condition.Date).Stamp();
            var list = new List<Output>();
            // cdt is written straight into the SQL text for the band arithmetic and the outtime
            // test, and is also bound as @cdt for the creation filter. The inner union takes each
            // pallet's latest move, other-stockout or container-delivered time. A pallet counts as
            // stock only if that time is after cdt or it has none, so pallets that left before the
            // date drop out.
            foreach (var fac in factories)
            {

                // Each band's upper bound is inclusive, so stock exactly 30 days old counts in the
                // first band and stock exactly 180 days old counts in the fifth. A null creation
                // time is read as 0, which puts such pallets in the over-180 band. Pallets made after
                // the date (@cdt) were not in stock on it and are left out.
                var sql = $@"SELECT a.product_code as prd_code,
                                a.product_desc as prd_desc,
                                a.workorder,
                                sum(a.pallet_qty) as stockqty,
                                sum(case when ({cdt} - ISNULL(a._created, 0))/1000 <= (30 * 86400)  then a.pallet_qty else 0 end ) as stockqty_lv1,
                                sum(case when ({cdt} - ISNULL(a._created, 0))/1000 > (30* 86400) and ({cdt} - ISNULL(a._created, 0))/1000  <= (60* 86400) then a.pallet_qty else 0 end ) as stockqty_lv2,
                                sum(case when ({cdt} - ISNULL(a._created, 0))/1000 > (60* 86400) and ({cdt} - ISNULL(a._created, 0))/1000  <= (90* 86400 ) then a.pallet_qty else 0 end ) as stockqty_lv3,
                                sum(case when ({cdt} - ISNULL(a._created, 0))/1000 > (90* 86400) and ({cdt} - ISNULL(a._created, 0))/1000  <= (120* 86400 ) then a.pallet_qty else 0 end ) as stockqty_lv4,
                                sum(case when ({cdt} - ISNULL(a._created, 0))/1000 > (120 * 86400) and ({cdt} - ISNULL(a._created, 0))/1000 <= (180* 86400) then a.pallet_qty else 0 end ) as stockqty_lv5,
                                sum(case when ({cdt} - ISNULL(a._created, 0))/1000 > (180 * 86400) then a.pallet_qty else 0 end ) as stockqty_lv6
                                from wh_pack_pallets a
                                left join (
	                                select u.pallet_key,MAX(u._created) as outtime from (
	                                --托盘移库时间
	                                select pallet_key,_created from wh_cr_movepallet_log  where  _flag=1  and status =1 and local_factory='telratra' 
	                                UNION
	                                -- 成品其他出库时间
	                                select pallet_key,_created from wh_other_stockout_entry  where  _flag=1 
	                                UNION
	                                --托盘出货时间
	                                select b.pallet_key,a._created from wh_model_log a 
	                                left join wh_combine b on a._headkey = b.container_key 
	                                left join wh_container c on a._headkey = c._key 
	                                where  a._action = '柜设置状态' and a._status = 3 and a._flag = 1 and b._flag = 1 and c._flag = 1 and a._model='container' and _value like 'SetContainerDelivered' 
	                                ) u 
	                                GROUP BY u.pallet_key 
                                ) b on b.pallet_key = a._key
                                where 1 = 1 and a._flag = 1 and a.status > -1 and (b.outtime > {cdt} or b.outtime is null ) and ISNULL(a._created, 0) <= @cdt
                                GROUP BY a.product_code,a.product_desc,a.workorder";


                // c?.Query yields null when WhDB gives no connection; both objects are disposed
                // before the next factory is queried.
                using (var c = Poly.WhDB(fac.Key))
                using (var q = c?.Query(sql, new Dictionary<string, object> { { "@cdt", cdt } }))
                {
                    // A factory without a warehouse database has no stock to report.
                    if (q == null) { continue; }

                    // A failed query aborts the whole report with SqlException instead of skipping
                    // the factory, so no files are written.
                    if (!q.Success) { throw new SqlException(q); }
                    if (q.Rows < 1) { continue; }
                    // The SQL aliases match Output property names. factorycode, factoryname,
                    // wo_type, order_code and customer are not selected and stay empty until they
                    // are set below.
                    var rows = q.Fill<Output>();
                    foreach (var row in rows)
                    {
                        // factorycode takes the factory's Profile and factoryname its Alias; only
                        // the name is written to the workbook.
                        row.factorycode = fac.Profile;
                        row.factoryname = fac.Alias;
                    }
                    // The lookup lists are reloaded for each factory that returned rows. If
                    // Poly.GetSource yields a source for this factory's PolyDB, its full Workorder
                    // and Order lists are used. Otherwise the lists are merged from every selected
                    // factory with a PolyDB, so work orders are matched across all of them.
                    var wolist = new List<Workorder>();
                    var orders  = new List<One.MesFactory.Order>();
                    var poly = Poly.GetSource(fac.PolyDB);
                    if(poly)
                    using (var plc = poly.Connect())
                    {
                            wolist = plc.List<Workorder>().ToList();
                        orders = plc.List<One.MesFactory.Order>().ToList();
                    }
                    else
                    foreach (var plf in factories.Where(x => x.PolyDB.NotEmpty()))
                    {

                            using (var plc = Poly.PolyDB(plf.Key))
                            {
                                wolist.AddRange(plc.List<Workorder>());
                                orders.AddRange(plc.List<One.MesFactory.Order>());
                            }
                        }

                    foreach (var item in rows)
                    {
                        if (item.workorder.NotEmpty())
                        {
                            // Find takes the first work order with this code; if none is found,
                            // wo_type, order_code and customer stay null.
                            var wo = wolist.Find(x => x.wo_code == item.workorder);
                            if (wo.NotNull())
                            {
                                item.wo_type = wo.wo_type_desc;
                                // The order is matched through the work order's wo_ord_code. If no
                                // order matches, order_code and customer become null while wo_type
                                // is still set.
                                var ord = orders.Find(x => x.ord_code == wo.wo_ord_code);
                                item.order_code = ord?.ord_code;
                                item.customer = ord?.ord_customer;

                            }
                        }
                    }
                    list.AddRange(rows);

                }
            }

            // Rows from all factories are checked together, so this message appears only when no
            // factory had stock on the date.
            if (list.Count < 1) { return "无查询结果。"; }

            
            // The file name suffix lists the alias of each selected factory with no ParentKey in
            // brackets, followed by the date formatted by Lucid.
            var desc = "";
            foreach (var x in factories)
            {
                if (!x.ParentKey.NotEmpty())
                {
                    desc += "【" + x.Alias;
                    desc += "】";
                }
               
            }
            if (condition.Date.NotEmpty()){ 
            desc += "【" + ClockUtility.DateTime(condition.Date).Lucid(true, false, false, false) + "】";
            }

            // The suffix is cut to 50 characters, which can split a bracket pair when many
            // factories are selected.
            if (desc.Length > 50)
            {
                desc = desc.Substring(0, 50);
            }

            // The same rows are saved as JSON and as a workbook. Null is returned after both
            // saves, while each earlier exit returns a message text.
            var json = Json.From(list);
            SaveFile("table.json", json.ToString(false).Bytes(), false);
            SaveFile("成品库龄分析日报表" + desc + ".xlsx", GenXlsx(list), true);
            return null;
        }
        private byte[] GenXlsx(List<Output> list)
        {
            // Builds one sheet: a bold, filled header row at row 0, then one row per Output in
            // list order.
            var exls = new XSSFWorkbook();

            var cs = exls.CreateCellStyle();
            // cs1 styles the header cells with fill colour index 57 and a bold 11-point font, and
            // cs styles the data cells. Both get thin borders on all four sides and centred text.
            var cs1 = exls.CreateCellStyle();//单元格样式
            cs1.FillForegroundColor = (short)57;
            cs1.FillPattern = FillPattern.SolidForeground;
            var font = (XSSFFont)exls.CreateFont();
            font.FontHeightInPoints = 11;
            font.IsBold = true;
            cs1.SetFont(font);
            cs1.BorderTop = BorderStyle.Thin;//上边框
            cs1.BorderBottom = BorderStyle.Thin;//下边框
            cs1.BorderLeft = BorderStyle.Thin;//左边框
            cs1.BorderRight = BorderStyle.Thin;//右边框
            cs.BorderTop = BorderStyle.Thin;//上边框
            cs.BorderBottom = BorderStyle.Thin;//下边框
            cs.BorderLeft = BorderStyle.Thin;//左边框
            cs.BorderRight = BorderStyle.Thin;//右边框
            cs.Alignment = HorizontalAlignment.Center;
            cs1.Alignment = HorizontalAlignment.Center;
            var sheet = exls.CreateSheet("sheet1");

            string[] Titles = new string[] { };
                // Column order here must match the value order in the AddCells call below;
                // inserting a title shifts the meaning of every later column.
                Titles = new string[] { "生产基地", "产品编码", "规格型号", "工单号", "订单号", "客户","工单类型", "当前库存", "30天内库存数量", "31-60天内库存数量", "61-90天内库存数量", "91-120天内库存数量", "121-180天内库存数量", "超180天内库存数量", "组件颜色", "电流等级","数量（块）","兆瓦" };
            
            var row = sheet.CreateRow(0);
            for (var k = 0; k < Titles.Length; k++)
            {
                var cell = row.CreateCell(k);
                cell.SetCellValue(Titles[k]);
                cell.CellStyle = cs1;
            }

            foreach (var data in list)
            {
                // Values are passed in header order with the body style. Quantities and lookup
                // fields that stayed null are passed as null.
                sheet.AddCells(new object[] { data.factoryname, data.prd_code, data.prd_desc, data.workorder, data.order_code, data.customer, data.wo_type , data.stockqty , data.stockqty_lv1 , data.stockqty_lv2, data.stockqty_lv3 , data.stockqty_lv4, data.stockqty_lv5, data.stockqty_lv6 }, cs) ;
            }

            // The finished workbook is returned as bytes for SaveFile to store as the .xlsx
            // output.
            return exls.ToBytes();
        }
    }
}
