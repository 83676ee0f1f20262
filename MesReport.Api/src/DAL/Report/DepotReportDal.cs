/*
 * Serves warehouse and shipping reports over the wh and mes_main databases: pallet contents,
 * storage locations, stocks, stock-in and stock-out logs, container shipments, current inventory
 * and storage applications. Almost every method builds one SQL string and runs it through
 * QueryMes, which opens a MesMain Dao per call and returns dynamic rows; NumByContainer maps rows
 * to a typed array instead. Some methods pair a where fragment with a parameter dictionary built
 * by And/AndIn extensions, and others inline values after Escape. The three current-stock views
 * share the InStock subquery, so they agree on what counts as in stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One;
using One.MesMain;
using Warehouse.Models;
using Warehouse.Models.DTO;
using Warehouse.Models.mesMysqlModel;
using Warehouse.WebApi.Model;
using One.MesReport;

namespace Warehouse.DAL.Report
{
    class DepotReportDal
    {
        /// <summary>
        /// 运行 SQL，将非空结果类型转换为最简单的结构，并返回。
        /// </summary>
        static List<object> QueryMes(string sql, Dictionary<string, object> parameters = null)
        {
            // Check sql.
            if(string.IsNullOrEmpty(sql)) { return new List<object>(); }
            // A null or empty sql returns an empty list without opening a connection. Otherwise
            // one Dao is opened for this single query and disposed afterwards. parameters defaults
            // to null for callers that inline their values, such as ListPalletDetail and
            // StorageApplied.
            using(Dao dao = Dao.MesMain())
            {
                // Query...
                return dao.DynamicListFromSql(sql, parameters).ToList();
            }
        }

        #region 托盘详情
        public object ListPalletDetail(string pallet)
        {
            // The pallet number is inlined into the quoted literal after Escape, rather than bound
            // as a parameter.
            pallet = pallet.Escape();
            string line1 = "select serial_nbr, pack_seq, workorder, power_grade, current_grade, Module_Color, final_grade, pack_date";
            string line2 = "from assembly_status";
            string line3 = $"where pallet_nbr = '{pallet}'";
            string line4 = "order by pack_seq";

            // Joining with newlines keeps the clauses apart. The result is one row per module on
            // the pallet, in packing sequence order.
            string sql = string.Join("\n", line1, line2, line3, line4);
            return QueryMes(sql);
        }

        #endregion
        #region 储位管理
        public List<object> StorageLocationSls()
        {
            // Only locations whose stock has type 成品仓 and whose Status is not 9 are returned.
            // Because b.type is tested in the where clause, locations without a matching stock row
            // are dropped even though the join is a left join. a.* follows the aliased columns, so
            // callers get slid, slname, sid and sname plus every raw column.
            List<object> query = QueryMes(@"
select a.id as slid, a.locationname as slname, a.stockid as sid, b.name as sname, a.*
from wh.dbo.tstoragelocation a
left join wh.dbo.tstock b on a.stockid = b. id
where b.type = '成品仓'  and a.Status!=9
order by sname, slname
");
            // The capacity is preset to the row count, which is the upper bound after filtering.
            var list = new List<object>(query.Count);
            foreach(dynamic x in query)
            {
                // A row is dropped only when deleted comes back as a long equal to 1. Any other
                // type or value, including null, keeps the row; a deleted of 1 typed as int, for
                // example, would stay.
                if(!(x.deleted is long && x.deleted == 1)) { list.Add(x); }
            }
            return list;
        }
        #endregion

        #region 仓库管理
        public List<object> ListTStock()
        {
            // Only stocks with Status '1' are listed, in alphabetical order by name.
            return QueryMes("select * from wh.dbo.tstock where Status = '1' order by name asc");
        }
        #endregion

        /// <summary>
        /// 叫车时间查询，组成 packno → deliverytime 的哈希表。
        /// </summary>
        public Dictionary<string, object> AllDeliveryTime()
        {
            // Only stockouttype 1 rows are read. deliverytime is createtime formatted with style
            // 20, yyyy-mm-dd hh:mi:ss.
            List<object> query = QueryMes("select palletno, createtime, convert(varchar(100), createtime, 20) as deliverytime from wh.dbo.tstockoutlog where stockouttype = 1");
            // The capacity is sized to the row count, the most entries the map can receive.
            Dictionary<string, object> dictionary = new Dictionary<string, object>(query.Count);
            foreach(dynamic q in query)
            {
                var packno = q.palletno;
                var deliverytime = q.deliverytime;
                // Null or empty pallet numbers are skipped. For a pallet seen twice, the first row
                // the database returns wins and later ones are ignored. The query has no order by,
                // so which delivery time is kept depends on row order.
                if(!string.IsNullOrEmpty(packno) && !dictionary.ContainsKey(packno)) { dictionary.Add(packno, deliverytime); }
            }
            return dictionary;
        }

        /// <summary>
        /// 应出库单查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public List<object> StorageApplied(WarehouseOutModel input)
        {
            string where = string.Empty;
            // A non-empty palletno is matched as a substring of the applied pallet, so 'P01' finds
            // any pallet containing P01.
            if (!string.IsNullOrEmpty(input.palletno))
            {
                where += " and pallet like '%" + input.palletno.Escape() + "%' ";
            }
            // The date range applies only when both ends are given, and then both bounds on
            // a.createtime are inclusive; one date alone adds no filter.
            if (!string.IsNullOrEmpty(input.inboundDate) && !string.IsNullOrEmpty(input.outboundDate))
            {
                where += "  and a.createtime >= '" + input.inboundDate.Escape() + "' and a.createtime <= '" + input.outboundDate.Escape() + "'";
            }
            // For each applied pallet, c is its latest stock-in log (max id per palletno) and d
            // the stock-out against that log. A pallet is listed while it is not counted as in
            // stock (no stock-in, or a stock-in status below 0 or above 4) and has no stock-out or
            // only a stockouttype 2 one. e.pallet_nbr is not null keeps only pallets present in
            // pack_pallets. b groups application rows by applyid, pallet and status, so two
            // statuses for one pallet give two rows.
            return QueryMes(@"
select
  b.status as _apply, c.status as _in, d.stockouttype as _out,
  a.applyid, a.status, a.createuser, CONVERT(varchar(120),a.createtime, 20) as createtime, a.shift_type,
  b.pallet, 
  e.pallet_nbr, e.pallet_qty, e.product_code, e.workorder, e.power_grade, e.final_grade, e.current_grade, e.final_grade,
  f.nickname, g.mod_spec_value,ds.source_desc as oemCustomer,
  h.Customer,g.family_code
from wh.dbo.tapplyidinfo a
left join (select applyid,pallet,status, max(id) as id from wh.dbo.tapplystoragein group by pallet,status,applyid) b on b.applyid = a.applyid
left join (select ins.* from(select palletno, max(id) as id from wh.dbo.tstockinlog group by palletno) ids left join wh.dbo.tstockinlog ins on ins.id = ids.id) c on b.pallet = c.palletno
left join wh.dbo.tstockoutlog d on d.stockinlogid = c.id
left join mes_main.dbo.pack_pallets e on b.pallet = e.pallet_nbr
left join mes_auth.dbo.df_user f on a.createuser = f.username
LEFT JOIN mes_main.dbo.wo_mfg wm ON e.workorder=wm.workorder
LEFT JOIN mes_main.dbo.df_source ds ON wm.OEMcustomer=ds.source_value
left join mes_main.dbo.config_products g on e.product_code = g.product_code
--LEFT JOIN (select distinct Customer,ProductCode from mes_main.dbo.OrderData) h on h.ProductCode = g.product_code
LEFT JOIN (select distinct Customer,SaleOrder from mes_main.dbo.OrderData) h on h.SaleOrder = wm.sale_order

where --b.status = 1 and 
(c.status is null or c.status < 0 or c.status > 4)
and (d.stockouttype is null or d.stockouttype = 2)
and e.pallet_nbr is not null " + where + @" order by a.createtime desc, b.id desc ");
        }

        /// <summary>
        /// 在库托盘：每个托盘最后一次入库记录（已入库状态 2、3、4），且该次入库之后没有出库记录。
        /// </summary>
        const string InStock = @"(select ins.* from (select palletno, max(id) as id from wh.dbo.tstockinlog group by palletno) ids
    join wh.dbo.tstockinlog ins on ins.id = ids.id
    where ins.status in (2, 3, 4) and not exists (select 1 from wh.dbo.tstockoutlog o where o.stockinlogid = ins.id))";

        #region 包装托盘
        /// <summary>
        /// 包装托盘列表：按封箱时间、托盘号（包含）和班次（大于 0 时）筛选。
        /// </summary>
        public List<object> ListPacksInfo(string start, string end, string pallet, int shift)
        {
            var ps = new Dictionary<string, object>();
            // The where text and ps are built together: each And call gets the column, operator,
            // parameter name and value, and the fragment it returns is appended here. The same ps
            // is passed to QueryMes with the SQL, so the two must stay paired.
            var where = ps.And("p.pack_date", ">=", "start", start) + ps.And("p.pack_date", "<=", "end", end);
            // The pallet is trimmed and wrapped in % wildcards, so any pallet number containing
            // the text matches.
            if (!string.IsNullOrEmpty(pallet)) { where += " and p.pallet_nbr like @pallet"; ps["@pallet"] = "%" + pallet.Trim() + "%"; }
            // A shift of 0 or less means all shifts.
            if (shift > 0) { where += " and p.shift_type = @shift"; ps["@shift"] = shift; }
            return QueryMes(@"
select p.pallet_nbr, p.workorder, p.product_code, p.pallet_qty, p.power_grade, p.current_grade, p.final_grade, p.check_nbr,
  convert(varchar(100), p.pack_date, 120) as pack_date, p.shift_type, st.descriptions as shift_desc, p.pallet_status, ps.pallet_status_desc
from mes_main.dbo.pack_pallets p
left join mes_main.dbo.df_shift_type st on st.shift_type = p.shift_type
left join mes_main.dbo.df_pallet_status ps on ps.pallet_status = p.pallet_status
where 1=1 " + where + " order by p.pack_date desc, p.pallet_nbr", ps);
        }
        #endregion

        #region 出货
        /// <summary>
        /// 预出货查询：柜子（结案状态 complete 为已出货的柜子，其它为未出货的柜子）及其托盘，按通知时间、客户、客户订单、柜号、托盘号筛选。
        /// </summary>
        public List<object> PreDelivery(string state, string start, string end, string custom, string batch, string container, string palletno)
        {
            var ps = new Dictionary<string, object>();
            // Only the exact state "complete" selects containers with a shipdate. Any other value,
            // including null, selects containers whose shipdate is null or an empty string,
            // because isnull turns null into ''.
            var where = state == "complete" ? " and isnull(c.shipdate, '') <> ''" : " and isnull(c.shipdate, '') = ''";
            where += ps.And("c.noticetime", ">=", "start", start) + ps.And("c.noticetime", "<=", "end", end)
                + ps.And("c.customno", "=", "custom", custom) + ps.And("c.batchnumber", "=", "batch", batch)
                + ps.And("c.containerno", "=", "container", container) + ps.And("cp.palletno", "=", "palletno", palletno);
            // The inner join to tcontainerpallet gives one row per pallet in a container, so
            // containers without pallets do not appear. Pallet details are left-joined and can be
            // null.
            return QueryMes(@"
select c.containerno, c.state, c.customno, c.batchnumber, c.billlading, convert(varchar(100), c.noticetime, 120) as noticetime, convert(varchar(100), c.shipdate, 120) as shipdate,
  c.plateno, c.driver, cp.palletno, p.workorder, p.pallet_qty, p.power_grade, p.final_grade, p.current_grade
from wh.dbo.tcontainer c
join wh.dbo.tcontainerpallet cp on cp.containerno = c.containerno
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = cp.palletno
where 1=1 " + where + " order by c.noticetime desc, c.containerno, cp.palletno", ps);
        }

        /// <summary>
        /// 发货数量：出库（stockouttype = 1）的托盘与组件数，按客户与日期汇总。
        /// </summary>
        public List<object> DeliveryCount(string start, string end, string custom, string palletno)
        {
            var ps = new Dictionary<string, object>();
            // All four filters go through And on ps, and the customer filter is matched against
            // wm.customer from the work order.
            var where = ps.And("o.createtime", ">=", "start", start) + ps.And("o.createtime", "<=", "end", end)
                + ps.And("wm.customer", "=", "custom", custom) + ps.And("o.palletno", "=", "palletno", palletno);
            // deliverydate keeps the first 10 characters of style 120, yyyy-mm-dd, so totals are
            // per calendar day. Pallets are counted distinct, but modules sum pallet_qty over
            // every stock-out row, with a missing quantity counted as 0. A pallet with two
            // stock-out rows on the same day therefore counts once in pallets and twice in
            // modules.
            return QueryMes(@"
select wm.customer, convert(varchar(10), o.createtime, 120) as deliverydate, count(distinct o.palletno) as pallets, sum(isnull(p.pallet_qty, 0)) as modules
from wh.dbo.tstockoutlog o
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = o.palletno
left join mes_main.dbo.wo_mfg wm on wm.workorder = p.workorder
where o.stockouttype = 1 " + where + @"
group by wm.customer, convert(varchar(10), o.createtime, 120)
order by deliverydate, wm.customer", ps);
        }

        /// <summary>
        /// 发货数量统计：出库的组件数，按订单（客户）汇总。
        /// </summary>
        public List<object> DeliverStatistics(string beginTime, string endTime, string saleName)
        {
            var ps = new Dictionary<string, object>();
            var where = ps.And("o.createtime", ">=", "begin", beginTime) + ps.And("o.createtime", "<=", "end", endTime) + ps.And("wm.sale_order", "=", "sale", saleName);
            // Unlike DeliveryCount there is no per-day split: each sale order, customer and
            // product code gets one total for the whole range. Pallets whose work order has no
            // wo_mfg row all fall into a single group with null keys.
            return QueryMes(@"
select wm.sale_order, wm.customer, wm.product_code, count(distinct o.palletno) as pallets, sum(isnull(p.pallet_qty, 0)) as modules
from wh.dbo.tstockoutlog o
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = o.palletno
left join mes_main.dbo.wo_mfg wm on wm.workorder = p.workorder
where o.stockouttype = 1 " + where + @"
group by wm.sale_order, wm.customer, wm.product_code
order by wm.sale_order", ps);
        }

        /// <summary>
        /// 发货流水（按组件）：已装柜托盘中的每块组件，按包装时间、客户、柜号、工单筛选。
        /// </summary>
        public List<object> JournalDetailsByModuleCountForZenvavia(string stime, string etime, string customerName, string containerNo, string workorder)
        {
            var ps = new Dictionary<string, object>();
            var where = ps.And("a.pack_date", ">=", "stime", stime) + ps.And("a.pack_date", "<=", "etime", etime)
                + ps.And("wm.customer", "=", "customer", customerName) + ps.And("cp.containerno", "=", "container", containerNo) + ps.And("a.workorder", "=", "workorder", workorder);
            // The inner joins keep only modules on pallets that are in a container. The time
            // filter is on the module's pack_date, not on the shipment. There is one row per
            // module, ordered by container, pallet and pack sequence.
            return QueryMes(@"
select cp.containerno, cp.palletno, a.serial_nbr, a.workorder, wm.sale_order, wm.customer, a.power_grade, a.current_grade, a.final_grade, a.pack_date
from wh.dbo.tcontainerpallet cp
join mes_main.dbo.assembly_status a on a.pallet_nbr = cp.palletno
left join mes_main.dbo.wo_mfg wm on wm.workorder = a.workorder
where 1=1 " + where + " order by cp.containerno, cp.palletno, a.pack_seq", ps);
        }
        #endregion

        #region 库存
        /// <summary>
        /// 储位中的在库托盘。
        /// </summary>
        public List<object> StorageLocationPallets(string slid)
        {
            var ps = new Dictionary<string, object> { { "@slid", slid } };
            // slid is bound as a parameter and matched against the storage location on each
            // pallet's latest stock-in. A pallet that was moved therefore appears only under its
            // newest location.
            return QueryMes(@"
select s.palletno, convert(varchar(100), s.createtime, 120) as createtime, s.createuser, p.workorder, p.product_code, p.pallet_qty, p.power_grade, p.current_grade, p.final_grade
from " + InStock + @" s
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = s.palletno
where s.storagelocationid = @slid
order by s.createtime", ps);
        }

        /// <summary>
        /// 成品库存：在库托盘，带仓库、储位、入库时间与托盘信息，按仓库、工单、托盘号筛选。
        /// </summary>
        public List<object> FinishedInventory(string tstock, string workorder, string palletno)
        {
            var ps = new Dictionary<string, object>();
            // tstock is compared with t.id, the stock's id, not its name.
            var where = ps.And("t.id", "=", "tstock", tstock) + ps.And("p.workorder", "=", "workorder", workorder) + ps.And("s.palletno", "=", "palletno", palletno);
            // Location and stock are left-joined, so an in-stock pallet whose location row is
            // missing still appears, with null stock and location names. A tstock filter excludes
            // such pallets, because t.id is then null.
            return QueryMes(@"
select t.name as stockname, l.locationname, s.palletno, convert(varchar(100), s.createtime, 120) as instocktime, s.createuser,
  p.workorder, wm.sale_order, wm.customer, p.product_code, p.pallet_qty, p.power_grade, p.current_grade, p.final_grade, p.cell_color, p.mod_color
from " + InStock + @" s
left join wh.dbo.tstoragelocation l on l.id = s.storagelocationid
left join wh.dbo.tstock t on t.id = l.stockid
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = s.palletno
left join mes_main.dbo.wo_mfg wm on wm.workorder = p.workorder
where 1=1 " + where + " order by t.name, l.locationname, s.palletno", ps);
        }

        /// <summary>
        /// 成品库存汇总：在库的托盘数与组件数，按仓库、工单、产品、功率档、等级汇总。
        /// </summary>
        public List<object> FinishedInventoryLX(string tstock, string workorder, string palletno)
        {
            var ps = new Dictionary<string, object>();
            var where = ps.And("t.id", "=", "tstock", tstock) + ps.And("p.workorder", "=", "workorder", workorder) + ps.And("s.palletno", "=", "palletno", palletno);
            // count(*) counts in-stock pallets per group even when pack_pallets has no row for
            // them. For those pallets modules adds 0 and the grouping keys are null.
            return QueryMes(@"
select t.name as stockname, p.workorder, p.product_code, p.power_grade, p.final_grade, count(*) as pallets, sum(isnull(p.pallet_qty, 0)) as modules
from " + InStock + @" s
left join wh.dbo.tstoragelocation l on l.id = s.storagelocationid
left join wh.dbo.tstock t on t.id = l.stockid
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = s.palletno
where 1=1 " + where + @"
group by t.name, p.workorder, p.product_code, p.power_grade, p.final_grade
order by t.name, p.workorder, p.power_grade", ps);
        }

        /// <summary>
        /// 出库退料跟踪表：入库记录及其出库记录（出库类型），按入库时间、托盘、组件、订单、工单、仓库筛选。
        /// </summary>
        public List<object> StockInData(string start, string end, string pallet, string serial, string order, string workorder, List<string> stockId)
        {
            var ps = new Dictionary<string, object>();
            // stockId goes to AndIn on l.stockid. Unlike the inventory views this reads every
            // stock-in record, not only the latest. A pallet stocked in twice gives two rows, and
            // a stock-in with several stock-out rows gives one row per stock-out.
            var where = ps.And("i.createtime", ">=", "start", start) + ps.And("i.createtime", "<=", "end", end) + ps.And("i.palletno", "=", "pallet", pallet)
                + ps.And("wm.sale_order", "=", "order", order) + ps.And("p.workorder", "=", "workorder", workorder) + ps.AndIn("l.stockid", "stock", stockId);
            // The serial filter keeps pallets that contain that module through exists, so rows
            // stay one per stock-in rather than one per module. The serial is trimmed before
            // binding.
            if (!string.IsNullOrEmpty(serial)) { where += " and exists (select 1 from mes_main.dbo.assembly_status a where a.pallet_nbr = i.palletno and a.serial_nbr = @serial)"; ps["@serial"] = serial.Trim(); }
            return QueryMes(@"
select i.id, i.palletno, i.status, convert(varchar(100), i.createtime, 120) as instocktime, i.createuser as instockuser, t.name as stockname, l.locationname,
  o.stockouttype, convert(varchar(100), o.createtime, 120) as outstocktime, o.createuser as outstockuser,
  p.workorder, wm.sale_order, p.pallet_qty, p.power_grade, p.final_grade
from wh.dbo.tstockinlog i
left join wh.dbo.tstockoutlog o on o.stockinlogid = i.id
left join wh.dbo.tstoragelocation l on l.id = i.storagelocationid
left join wh.dbo.tstock t on t.id = l.stockid
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = i.palletno
left join mes_main.dbo.wo_mfg wm on wm.workorder = p.workorder
where 1=1 " + where + " order by i.createtime desc, i.id desc", ps);
        }
        #endregion

        #region 仓库申请单
        /// <summary>
        /// 仓库申请单：入库申请中的托盘，按申请时间、车间、班次、工单与功率档范围筛选。
        /// </summary>
        public List<object> WarehousingApply(string beginTime, string endTime, string workShop, string shiftType, string workOrder, string maxGrade, string minGrade)
        {
            var ps = new Dictionary<string, object>();
            // The inner join gives one row per applied pallet and drops applications with no
            // pallets. ApplyWhere receives ps while the SQL string is built. That argument is
            // evaluated before QueryMes runs, so its parameters are in ps by the time the query
            // executes.
            return QueryMes(@"
select a.applyid, a.area_code, a.createuser, convert(varchar(100), a.createtime, 120) as createtime, a.status,
  b.pallet, p.workorder, p.product_code, p.pallet_qty, p.power_grade, p.current_grade, p.final_grade, p.shift_type
from wh.dbo.tapplyidinfo a
join wh.dbo.tapplystoragein b on b.applyid = a.applyid
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = b.pallet
where 1=1 " + ApplyWhere(ps, beginTime, endTime, workShop, shiftType, workOrder, maxGrade, minGrade) + " order by a.createtime desc, a.applyid, b.pallet", ps);
        }

        /// <summary>
        /// 仓库申请单汇总：每张申请单的托盘数与组件数。
        /// </summary>
        public List<object> WarehousingApplication(string beginTime, string endTime, string workShop, string shiftType, string workOrder, string maxGrade, string minGrade)
        {
            var ps = new Dictionary<string, object>();
            // Grouping by application and work order means an application with pallets from two
            // work orders yields two rows. count(b.pallet) counts applied pallets; pallets missing
            // from pack_pallets are still counted but add 0 modules.
            return QueryMes(@"
select a.applyid, a.area_code, a.createuser, convert(varchar(100), a.createtime, 120) as createtime, a.status, p.workorder,
  count(b.pallet) as pallets, sum(isnull(p.pallet_qty, 0)) as modules, min(p.power_grade) as min_grade, max(p.power_grade) as max_grade
from wh.dbo.tapplyidinfo a
join wh.dbo.tapplystoragein b on b.applyid = a.applyid
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = b.pallet
where 1=1 " + ApplyWhere(ps, beginTime, endTime, workShop, shiftType, workOrder, maxGrade, minGrade) + @"
group by a.applyid, a.area_code, a.createuser, a.createtime, a.status, p.workorder
order by a.createtime desc, a.applyid", ps);
        }

        static string ApplyWhere(Dictionary<string, object> ps, string beginTime, string endTime, string workShop, string shiftType, string workOrder, string maxGrade, string minGrade)
        {
            // The filter is shared by both application reports. power_grade is cast to
            // decimal(18,2) so the bounds compare as numbers: with min 400 and max 410, a pallet
            // graded 405 passes. Both bounds are inclusive and each is its own And call, so either
            // can be given alone.
            return ps.And("a.createtime", ">=", "begin", beginTime) + ps.And("a.createtime", "<=", "end", endTime) + ps.And("a.area_code", "=", "area", workShop)
                + ps.And("p.shift_type", "=", "shift", shiftType) + ps.And("p.workorder", "=", "workorder", workOrder)
                + ps.And("cast(p.power_grade as decimal(18,2))", "<=", "max", maxGrade) + ps.And("cast(p.power_grade as decimal(18,2))", ">=", "min", minGrade);
        }
        #endregion

        /// <summary>
        /// 按柜号统计托盘组件数量
        /// </summary>
        /// <returns></returns>
        public WorkOrderContainerno[] NumByContainer()
        {
            // Sums module counts per container from tcontainerpallet. Pallets without a
            // pack_pallets row add nothing, and a container where none of the pallets are found
            // gets a null sum.
            var sql = @"
select c.containerno,sum(p.pallet_qty) counts  from wh.[dbo].[tcontainerpallet]  c
left join mes_main.dbo.pack_pallets p on c.palletno=p.pallet_nbr
group by c.containerno
";
            // Rows are read as WorkOrderContainerno through Dao.Query instead of the dynamic
            // QueryMes path, and returned as an array.
            using (var dao = Dao.MesMain())
            {
                return dao.Query<WorkOrderContainerno>(sql);
            }
        }
    }
}
