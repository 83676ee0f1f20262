/*
 * Runs report queries against the production and warehouse databases and returns the rows as lists
 * of dynamic objects. Most methods open their own mesModel, get the SQL text from a ReportDal
 * builder, and run it through DynamicListFromSql with null as the parameter argument. The
 * pallet-stock and ZR inbound methods build their SQL inline instead, adding an AND clause for
 * each non-empty argument and quoting values with SqlEscape or SqlInList. OrderComponentInfo uses
 * a parameter dictionary, runs three queries, and merges per-process counts into each order row.
 * Apart from the two static helpers, calls share no state.
 */
using SelvaNor.DAL;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using Warehouse.Models;
using Warehouse.Models.DTO;
using Warehouse.WebApi.Model;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// Holds no fields, so instances can be created per call; each method disposes its context
    /// before returning.
    /// </summary>
    public class OutReportDAL
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, for example
        /// a'b becomes a''b. A null input returns null, which string concatenation then treats as
        /// empty.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into a quoted IN list. Each item is trimmed. If an item is
        /// already wrapped in one pair of quotes, that pair is removed and its doubled quotes are
        /// undoubled before the item is re-escaped. Example: " A1, 'B''2' " gives 'A1','B''2'. A
        /// value that contains a comma is split in two. A null argument throws on Split, so callers
        /// check IsNullOrEmpty first.
        /// </summary>
        private static string SqlInList(string values)
        {
            return string.Join(",", values.Split(',')
                .Select(v => v.Trim())
                .Select(v => v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'") ? v.Substring(1, v.Length - 2).Replace("''", "'") : v)
                .Select(v => "'" + SqlEscape(v) + "'"));
        }

        /// <summary>
        /// 工单跟踪表：工单（按创建时间、工单、订单筛选）的订单、客户、组件规格、订单数量、计划数量、完工与创建时间，
        /// 及当前在各工序（启用的工序，列名为工序代码）的组件数；colume 为各列的标题与取值名。
        /// </summary>
        public OrderResponse OrderComponentInfo(string start, string end, string workorder, string sales)
        {
            var ps = new Dictionary<string, object>();
            // The same where fragment and ps dictionary feed both the order query and the count
            // query. Both queries alias wo_mfg as w, so they filter the same work orders.
            var where = ps.And("w.create_date", ">=", "bt", start) + ps.And("w.create_date", "<=", "et", end) + ps.AndIn("w.workorder", "wo", SqlParameters.Unquote(workorder)) + ps.And("w.sale_order", "=", "so", sales);
            using (mesModel db = new mesModel())
            {
                // Only active processes are read, ordered by sequence and then code. This order
                // sets the order of the process columns after the fixed ones, and each
                // process_code becomes a key on every order row.
                var processes = db.DynamicListFromSql("select process_code, descriptions from mes_main.dbo.df_processes where active_flag = 1 order by process_seq, process_code");
                // The left joins keep work orders that have no product or order data, and the
                // isnull calls default those fields to empty or 0. TotalNum sums OrderData over
                // the whole sale order, so two work orders on one sale order both show the full
                // order total. Style 120 formats dates as yyyy-mm-dd hh:mi:ss.
                var orders = db.DynamicListFromSql(@"select w.workorder, w.sale_order, isnull(w.customer, '') as customer, isnull(p.mod_spec_desc, '') as mod_spec_desc, isnull(o.TotalNum, 0) as TotalNum,
  w.plan_qty, isnull(convert(varchar(100), w.create_date, 120), '') as plan_date, isnull(convert(varchar(100), w.finish_time, 120), '') as finish_time, isnull(convert(varchar(100), w.create_date, 120), '') as create_date
from mes_main.dbo.wo_mfg w
left join mes_main.dbo.config_products p on p.product_code = w.product_code
left join (select SaleOrder, sum(TotalNum) as TotalNum from mes_main.dbo.OrderData group by SaleOrder) o on o.SaleOrder = w.sale_order
where 1=1" + where + " order by w.create_date desc, w.workorder", ps);
                // Counts assembly_status rows for each work order and process. The join to wo_mfg
                // lets the shared where fragment apply here as well.
                var counts = db.DynamicListFromSql(@"select s.workorder, s.process_code, count(*) as qty
from mes_main.dbo.assembly_status s
join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
where 1=1" + where + " group by s.workorder, s.process_code", ps);
                // Each valueName must match a column alias from the order query, because the
                // client reads row values by these names.
                var colume = new List<Tableheand> {
                    new Tableheand { name = "工单号", valueName = "workorder" }, new Tableheand { name = "订单号", valueName = "sale_order" }, new Tableheand { name = "客户", valueName = "customer" },
                    new Tableheand { name = "组件规格", valueName = "mod_spec_desc" }, new Tableheand { name = "订单数量", valueName = "TotalNum" }, new Tableheand { name = "工单数量", valueName = "plan_qty" },
                    new Tableheand { name = "计划日期", valueName = "plan_date" }, new Tableheand { name = "完工时间", valueName = "finish_time" }, new Tableheand { name = "创建时间", valueName = "create_date" } };
                // Adds one header per active process, using its description as the title and its
                // code as the key that the loop below writes.
                foreach (dynamic process in processes) colume.Add(new Tableheand { name = Convert.ToString(process.descriptions), valueName = Convert.ToString(process.process_code) });
                // Each row is cast to IDictionary<string, object> so new keys can be added to it.
                // A row type that does not support that interface would throw InvalidCastException
                // here.
                foreach (IDictionary<string, object> order in orders)
                {
                    foreach (dynamic process in processes)
                    {
                        string code = Convert.ToString(process.process_code);
                        // Sums every matching count row, so a process with no modules gets 0
                        // rather than a missing key. Example: with counts (W1,P10,5) and an active
                        // P20, row W1 gets P10=5 and P20=0. The scan is linear, so the cost grows
                        // with orders × processes × count rows.
                        order[code] = counts.Where(x => (string)Convert.ToString(((dynamic)x).workorder) == Convert.ToString(order["workorder"]) && (string)Convert.ToString(((dynamic)x).process_code) == code).Sum(x => Convert.ToInt64(((dynamic)x).qty));
                    }
                }
                return new OrderResponse { colume = colume, data = orders };
            }
        }

        /// <summary>
        /// Returns rows from the SQL that ReportDal.OutReportSql builds for the pallet and the two
        /// date bounds.
        /// </summary>
        public List<dynamic> Storage(string palletnbr, string inboundDate, string outboundDate)
        {
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.OutReportSql(palletnbr, inboundDate, outboundDate);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }

        /// <summary>
        /// Same pattern as Storage, with the SQL taken from ReportDal.InStockSql.
        /// </summary>
        public List<dynamic> InStock(string palletnbr, string inboundDate, string outboundDate)
        {
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.InStockSql(palletnbr, inboundDate, outboundDate);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }

        /// <summary>
        /// Same pattern, with the SQL taken from ReportDal.ComponentTrackingStockSql using dates,
        /// work order and sale order.
        /// </summary>
        public List<dynamic> ComponentTrackingStock(string inboundDate, string outboundDate, string workorder, string saleorder)
        {
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.ComponentTrackingStockSql(inboundDate, outboundDate, workorder, saleorder);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }

        /// <summary>
        ///添加组件追溯查询入库功能 
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetWarehouseInForMITEVAN(string workorder, string saleOrder, string shiftType, string areaCode, string palletno, string inboundDate, string outboundDate)
        {

            // An empty palletno adds nothing. Otherwise it becomes an IN clause, so several
            // comma-separated pallets can be queried at once.
            string palletno_str = "";
            palletno_str += string.IsNullOrEmpty(palletno) ? "" : " AND pack.pallet_nbr in (" + SqlInList(palletno) + ")";

            // ass keeps one row per pallet and work order among pack_seq '1' rows, holding the
            // highest serial. ain is each pallet's latest stock-in log row, found by max id. bout
            // is each pallet's latest stock-out row, with its columns left null when its
            // stockouttype is 1. A pallet is kept when it has a stock-in and no bout row points at
            // that stock-in's id. The trailing 1=1 lets every later filter start with "and".
            var qrySql = @"select ass.serial_nbr,pack.pallet_nbr,pack.power_grade,pack.pallet_qty,pack.final_grade,pack.current_grade,pack.mod_color,loc.locationname,mfg.sale_order,mfg.product_code,convert(varchar(100),ain.createtime,20)  intime,convert(varchar(100),conpall.createtime,20) spelltime
                            from mes_main.dbo.pack_pallets pack
                            left join (select max(serial_nbr) as serial_nbr,pallet_nbr,pack_seq,workorder from mes_main.dbo.assembly_status where pack_seq = '1' group by workorder,pack_seq,pallet_nbr) ass on pack.pallet_nbr = ass.pallet_nbr --and pack_seq = 1
                            left join mes_main.dbo.wo_mfg mfg on mfg.workorder = ass.workorder
                            left join(select ins.*from(select palletno, max(id) as id from wh.dbo.tstockinlog group by palletno) ids left join wh.dbo.tstockinlog ins on ins.id = ids.id) ain on pack.pallet_nbr = ain.palletno
                            left join(select outs.*from(select palletno, max(id) as id from wh.dbo.tstockoutlog group by palletno) ids left join wh.dbo.tstockoutlog outs on outs.id = ids.id and outs.stockouttype != 1)  bout on bout.stockinlogid = ain.id
                            left join wh.dbo.tstoragelocation loc on loc.id = ain.storagelocationid
                            left join wh.dbo.tcontainerpallet conpall on conpall.palletno = pack.pallet_nbr
                            where bout.id is null and ain.id is not NULL AND 1=1 " + palletno_str + @"
                            ";

            // Each filter below is appended only when its argument is non-empty, with the value
            // escaped and single-quoted.
            if (!string.IsNullOrEmpty(saleOrder))
            {
                qrySql = qrySql + " and mfg.sale_order = '" + SqlEscape(saleOrder) + "'";
            }

            if (!string.IsNullOrEmpty(shiftType))
            {
                qrySql = qrySql + " and pack.shift_type =  '" + SqlEscape(shiftType) + "'";
            }

            if (!string.IsNullOrEmpty(areaCode))
            {
                qrySql = qrySql + " and mfg.area_code =   '" + SqlEscape(areaCode) + "'";
            }

            // Filters on the work order taken from the pack_seq '1' grouping, not on pack_pallets.
            if (!string.IsNullOrEmpty(workorder))
            {
                qrySql = qrySql + " and ass.workorder =  '" + SqlEscape(workorder) + "'";
            }

            // Both date bounds are inclusive and apply to the latest stock-in time. An upper bound
            // without a time part compares as midnight, which leaves out later entries that day.
            if (!string.IsNullOrEmpty(inboundDate))
            {
                qrySql = qrySql + " and  ain.createtime >='" + SqlEscape(inboundDate) + "'";
            }

            if (!string.IsNullOrEmpty(outboundDate))
            {
                qrySql = qrySql + "  and ain.createtime <='" + SqlEscape(outboundDate) + "' ";
            }

            using (mesModel db = new mesModel())
            {
                var qry = db.DynamicListFromSql(qrySql, null).ToList();

                // The totals query runs only when rows exist, so the IN list is never empty. An
                // empty result is returned without a summary row.
                if (qry.Count > 0)
                {
                    // Pallet numbers are escaped again before being embedded. A pallet that
                    // appears on several result rows is repeated in the list, which does not
                    // change the IN result.
                    var palletnos = qry.Select(s => SqlEscape((string)Convert.ToString(s.pallet_nbr)));
                    // Sums power_grade and counts rows over all assembly_status rows of these
                    // pallets. The work order, area and shift filters are not reapplied here.
                    var countqry = @"select sum(power_grade) su,count(1) cou from mes_main.dbo.assembly_status where pallet_nbr in ('" + string.Join("','", palletnos) + "')";
                    var countqrylist = db.DynamicListFromSql(countqry, null).ToList();
                    // An aggregate without GROUP BY returns one row, so this branch runs whenever
                    // the query succeeds. A null su adds only the label.
                    if (countqrylist.Count > 0)
                    {
                        var suqtys = countqrylist.FirstOrDefault().su;
                        var packqtys = countqrylist.FirstOrDefault().cou;
                        // The summary row is appended last and carries only the packingmode and
                        // serial_nbr keys. Consumers see every other column as absent on this row.
                        qry.Add(new { packingmode = "数量合计:" + packqtys, serial_nbr = "每块组件功率合计:" + suqtys });
                    }
                }
                return qry;
            }
        }
        /// <summary>
        /// Per-module counterpart of GetWarehouseInForMITEVAN. It uses the same in-stock rule and
        /// filters, adds inclusive power bounds and test data, and adds no summary row.
        /// </summary>
        public List<dynamic> GetDetaInForMITEVAN(string workorder, string saleOrder, string shiftType, string areaCode, string palletno, string inboundDate, string outboundDate, string minPower, string Maxpower)
        {

            string palletno_str = "";
            palletno_str += string.IsNullOrEmpty(palletno) ? "" : " AND pack.pallet_nbr in (" + SqlInList(palletno) + ")";

            // Starts from assembly_status, so each module is a row. A serial with several iv rows
            // appears once per iv row, and a pallet in several container rows repeats its modules.
            var qrySql = @"select ass.serial_nbr,ass.pallet_nbr,ass.product_code,conpall.containerno,ass.power_grade,ass.current_grade,ass.final_grade,pack.mod_color ,iv.voc,iv.isc,iv.pmax,iv.vpm,iv.ipm,iv.ff,convert(varchar(100),iv.wks_visit_date,20) wks_visit_date,convert(varchar(100),ass.pack_date,20) packtime,convert(varchar(100),ain.createtime,20)  intime
                               from mes_main.dbo.assembly_status ass
                               left join mes_main.dbo.pack_pallets pack on pack.pallet_nbr = ass.pallet_nbr
                               left join mes_main.dbo.wo_mfg mfg on mfg.workorder = ass.workorder
                               left join mes_level2_iface.dbo.iv iv on iv.serial_nbr =ass.serial_nbr
                               left join wh.dbo.tcontainerpallet conpall on conpall.palletno = pack.pallet_nbr
                               left join(select ins.*from(select palletno, max(id) as id from wh.dbo.tstockinlog group by palletno) ids left join wh.dbo.tstockinlog ins on ins.id = ids.id) ain on pack.pallet_nbr = ain.palletno
                               left join(select outs.*from(select palletno, max(id) as id from wh.dbo.tstockoutlog group by palletno) ids left join wh.dbo.tstockoutlog outs on outs.id = ids.id and outs.stockouttype != 1)  bout on bout.stockinlogid = ain.id
                               where bout.id is null and ain.id is not NULL AND 1=1 " + palletno_str + @"
                            ";

            if (!string.IsNullOrEmpty(saleOrder))
            {
                qrySql = qrySql + " and mfg.sale_order = '" + SqlEscape(saleOrder) + "'";
            }

            if (!string.IsNullOrEmpty(shiftType))
            {
                qrySql = qrySql + " and pack.shift_type =  '" + SqlEscape(shiftType) + "'";
            }

            if (!string.IsNullOrEmpty(areaCode))
            {
                qrySql = qrySql + " and mfg.area_code =   '" + SqlEscape(areaCode) + "'";
            }

            if (!string.IsNullOrEmpty(workorder))
            {
                qrySql = qrySql + " and ass.workorder =  '" + SqlEscape(workorder) + "'";
            }

            if (!string.IsNullOrEmpty(inboundDate))
            {
                qrySql = qrySql + " and  ain.createtime >='" + SqlEscape(inboundDate) + "'";
            }

            if (!string.IsNullOrEmpty(outboundDate))
            {
                qrySql = qrySql + "  and ain.createtime <='" + SqlEscape(outboundDate) + "' ";
            }

            // The power bounds are inclusive and are sent as quoted literals, so SQL Server
            // converts them for the comparison with power_grade.
            if (!string.IsNullOrEmpty(minPower))
            {
                qrySql = qrySql + "  and ass.power_grade >='" + SqlEscape(minPower) + "' ";
            }
            if (!string.IsNullOrEmpty(Maxpower))
            {
                qrySql = qrySql + "  and ass.power_grade <='" + SqlEscape(Maxpower) + "' ";
            }

            using (mesModel db = new mesModel())
            {
                return db.DynamicListFromSql(qrySql, null).ToList();
            }
        }

        /// <summary>
        /// 入库统计报表查询 根据工单号、侧壁标、托盘号、开始日期、结束日期
        /// </summary>
        /// <param name="workorder"></param>
        /// <param name="sourcedesc"></param>
        /// <param name="palletno"></param>
        /// <param name="inboundDate"></param>
        /// <param name="outboundDate"></param>
        /// <returns></returns>
        public List<dynamic> GetWarehouseIn(string workorder, string sourcedesc, string palletno, string inboundDate, string outboundDate)
        {
            // Delegates SQL building to ReportDal.WarehouseInSql, passing the filters unchanged.
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.WarehouseInSql(workorder,sourcedesc, palletno, inboundDate, outboundDate);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }

        /// <summary>
        /// 入库统计报表查询 根据工单号、侧壁标、托盘号、开始日期、结束日期
        /// </summary>
        /// <param name="workorder"></param>
        /// <param name="sourcedesc"></param>
        /// <param name="palletno"></param>
        /// <param name="inboundDate"></param>
        /// <param name="outboundDate"></param>
        /// <returns></returns>
        public List<dynamic> GetWarehouseInForZR(string workorder, string sourcedesc, string palletno, string inboundDate, string outboundDate)
        {
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                // Reads stock-in log rows with status 2 and groups their modules by pallet, work
                // order and grades, counting serials per group. E limits source matches to the
                // OEMCustomer group. Requiring a non-null serial drops pallets that have no
                // assembly rows.
                var Sql = @"
                select distinct C.pallet_nbr,C.workorder,count(C.serial_nbr) as qty,C.power_grade, C.current_grade, C.final_grade
                from wh.dbo.tstockinlog A 
                left join wh.dbo.tstoragelocation B on A.storagelocationid = B.id 
                left join mes_main.dbo.assembly_status C on A.palletno = C.pallet_nbr 
                left join mes_main.dbo.wo_mfg D on C.workorder = D.workorder 
                left join (select * from mes_main.dbo.df_source where source_group_name = 'OEMCustomer') E on D.customer = E.source_value
                where C.serial_nbr is not null and a.status = 2 
                ";
                // palletno is matched as a single exact value here, not as a comma list.
                if (!string.IsNullOrEmpty(palletno))
                {
                    Sql = Sql + "and A.palletno = '" + SqlEscape(palletno) + "'\n";
                }
                if (!string.IsNullOrEmpty(workorder))
                {
                    Sql = Sql + "and C.workorder = '" + SqlEscape(workorder) + "'\n";
                }
                if (!string.IsNullOrEmpty(sourcedesc))
                {
                    // When sourcedesc is set, rows without a matching E row fail this test, so the
                    // filter keeps only those customers.
                    Sql = Sql + "and E.source_desc = '" + SqlEscape(sourcedesc) + "'\n";
                }
                if (!string.IsNullOrEmpty(inboundDate))
                {
                    Sql = Sql + "and A.createtime >= '" + SqlEscape(inboundDate) + "'\n";
                }
                if (!string.IsNullOrEmpty(outboundDate))
                {
                    Sql = Sql + "and A.createtime <= '" + SqlEscape(outboundDate) + "'\n";
                }
                // GROUP BY and ORDER BY must be appended after every filter, because the filters
                // extend the WHERE clause.
                Sql += @"
                        GROUP BY C.pallet_nbr,C.workorder,C.power_grade, C.current_grade, C.final_grade
					    ORDER BY C.pallet_nbr";
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }
        /// <summary>
        /// 出库统计报表查询 根据托盘号、开始日期、结束日期
        /// </summary>
        /// <param name="palletnbr"></param>
        /// <param name="inboundDate"></param>
        /// <param name="outboundDate"></param>
        /// <returns></returns>
        public List<dynamic> GetWarehouseOut(string palletnbr, string inboundDate, string outboundDate)
        {
            // Delegates to ReportDal.WarehouseOutSql and returns a list copy of the rows.
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.WarehouseOutSql(palletnbr, inboundDate, outboundDate);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }

        /// <summary>
        /// 出库统计报表查询 根据托盘号、开始日期、结束日期
        /// </summary>
        /// <param name="palletnbr"></param>
        /// <param name="inboundDate"></param>
        /// <param name="outboundDate"></param>
        /// <returns></returns>
        public List<dynamic> GetWarehouseOutZR(string palletnbr, string inboundDate, string outboundDate)
        {
            // Same as GetWarehouseOut, but the SQL comes from WarehouseOutSqlZR.
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.WarehouseOutSqlZR(palletnbr, inboundDate, outboundDate);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }
        /// <summary>
        /// 入库统计报表查询 根据工单号、侧壁标、开始日期、结束日期、托盘号
        /// </summary>
        /// <param name="order"></param>
        /// <param name="sourcedesc"></param>
        /// <param name="startsDate"></param>
        /// <param name="endsDate"></param>
        /// <param name="palletno"></param>
        /// <returns></returns>
        public List<dynamic> GetWarehouseInOrder(string order, string sourcedesc, string startsDate, string endsDate, string palletno)
        {
            // The result is kept outside the using block, so it is returned after the context is
            // disposed, without a ToList copy.
            List<dynamic> qry = null;
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.WarehouseInOrderSql(order, sourcedesc, startsDate, endsDate, palletno);
                qry = db.DynamicListFromSql(Sql, null);
            }
            return qry;
        }

        /// <summary>
        /// 根据板件查询出入库记录
        /// </summary>
        /// <param name="order"></param>
        /// <param name="sourcedesc"></param>
        /// <param name="startsDate"></param>
        /// <param name="endsDate"></param>
        /// <param name="palletno"></param>
        /// <returns></returns>
        public List<dynamic> GETMoveRecords(string order, string sourcedesc, string startsDate, string endsDate, string palletno)
        {
            // Same shape as GetWarehouseInOrder, with the SQL taken from ReportDal.MoveRecordsSql.
            List<dynamic> qry = null;
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.MoveRecordsSql(order, sourcedesc, startsDate, endsDate, palletno);
                qry = db.DynamicListFromSql(Sql, null);
            }
            return qry;
        }

        /// <summary>
        /// 根据工单号、汇票号、起止时间、板件
        /// </summary>
        /// <param name="order"></param>
        /// <param name="sourcedesc"></param>
        /// <param name="startsDate"></param>
        /// <param name="endsDate"></param>
        /// <param name="palletno"></param>
        /// <returns></returns>
        public List<dynamic> GetInboundHistory(string order, string sourcedesc, string startsDate, string endsDate, string palletno)
        {
            // Same shape, with the SQL taken from ReportDal.InboundHistorySql.
            List<dynamic> qry = null;
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.InboundHistorySql(order, sourcedesc, startsDate, endsDate, palletno);
                qry = db.DynamicListFromSql(Sql, null);
            }
            return qry;
        }
        /// <summary>
        /// 入库统计报表查询 根据工单号、侧壁标、开始日期、结束日期、托盘号
        /// </summary>
        /// <param name="order"></param>
        /// <param name="sourcedesc"></param>
        /// <param name="startsDate"></param>
        /// <param name="endsDate"></param>
        /// <param name="palletno"></param>
        /// <returns></returns>
        public List<dynamic> GetWarehouseInOrderHP(string order, string sourcedesc, string startsDate, string endsDate,string palletno)
        {
            // Same shape, with the SQL taken from ReportDal.WarehouseInOrderHPSql, whose parameter
            // order matches this method's.
            List<dynamic> qry = null;
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.WarehouseInOrderHPSql(order, sourcedesc, startsDate, endsDate,palletno);
                qry = db.DynamicListFromSql(Sql, null);
            }
            return qry;
        }

        /// <summary>
        /// 根据托盘获取序列号
        /// </summary>
        /// <param name="palletno"></param>
        /// <returns></returns>
        public List<dynamic> GetPalletNoToSerial(string palletno)
        {
            // Returns the rows that ReportDal.PalletNoToSerialSql selects for the given pallet.
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.PalletNoToSerialSql(palletno);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }
        /// <summary>
        /// 根据托盘获取序列号
        /// </summary>
        /// <param name="palletno"></param>
        /// <returns></returns>
        public List<dynamic> GetPalletNoToSerialHP(string palletno,string finalgrade,string powergrade,string currentgrade,string cellcolor)
        {
            // Passes the pallet and the four grade and colour filters to PalletNoToSerialSqlHP in
            // the same order.
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.PalletNoToSerialSqlHP(palletno, finalgrade, powergrade, currentgrade, cellcolor);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }
        /// <summary>
        /// 获取组件类型
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetGearType()
        {
            // Takes no filters and runs the SQL from ReportDal.GearTypeSql.
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.GearTypeSql();
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取pkl测试数据概览
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetDataSummary(IvTestSummaryModel model)
        {
            // The whole model is handed to DataSummarySql, which decides which of its fields
            // filter the query.
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.DataSummarySql(model);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }

        /// <summary>
        /// Same as GetDataSummary, with the SQL taken from DataGroupTypeSql.
        /// </summary>
        public List<dynamic> GetDataGroupType(IvTestSummaryModel model)
        {
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.DataGroupTypeSql(model);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }


    }
    /// <summary>
    /// 包装产能分析
    /// </summary>
    public class PackCapacityDal
    {
        /// <summary>
        /// Single work-order overload. It passes the work order string to the matching
        /// PackCapacitySql overload.
        /// </summary>
        public List<dynamic> PackCapacity(string workshop, string workorder, string saleorder)
        {
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.PackCapacitySql(workshop, workorder,saleorder );
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }

        /// <summary>
        /// List overload. It forwards the list to the PackCapacitySql overload that takes
        /// List&lt;string&gt;, which builds the filter for several work orders.
        /// </summary>
        public List<dynamic> PackCapacity(string workshop, List<string> workorder, string saleorder)
        {
            using (mesModel db = new mesModel())
            {
                ReportDal ReportDal = new ReportDal();
                var Sql = ReportDal.PackCapacitySql(workshop, workorder, saleorder);
                return db.DynamicListFromSql(Sql, null).ToList();
            }
        }
    }
}
