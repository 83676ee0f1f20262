/*
 * Builds work-order progress, daily capacity, inventory and material-traceability queries.
 * BatchRateSql and BatchRateSql2 take the same three filters: the first reports from each module's
 * current process and pallet status, the second from each module's latest workstation visit.
 * CapacitySql is shared by the front-line and back-line wrappers, which pass different process
 * lists. MaterialSql is the common body of both traceability methods, which differ only in the
 * condition text they pass. The inventory summary and detail reuse InStockLogs from the warehouse
 * queries.
 */
namespace SelvaNor.DAL
{
    public partial class ReportDal
    {
        /// <summary>
        /// 工单结批率：工单的组件数、入库数（托盘状态大于 2）、报废（组件、生码）、各当前工序在制数、包装未入库数、入库率与入库起止时间。
        /// </summary>
        public string BatchRateSql(string sale_order, string workorder, string workshop)
        {
            // workorder goes to AndIn while the other two filters use equality. All three test
            // wo_mfg columns, so when a filter is given, modules with no work-order row drop out
            // despite the left join.
            var keys = And("b.sale_order", "=", sale_order) + AndIn("b.workorder", workorder) + And("b.area_code", "=", workshop);
            // e holds each pallet's highest status and latest pack date and joins only when that
            // status exceeds 1. rk counts modules on pallets above status 2, and rkl is that count
            // over all modules to two decimals, for example 45 of 60 giving 75.00%. zjbf and smbf
            // split scrapped ('S') modules by whether their process is P01. The next six columns
            // count unscrapped, unpalletised modules at each process. bz counts unscrapped modules
            // with a pallet or at P100 whose pallet has no e row. minT and maxT span the joined
            // pallets' pack dates.
            return @"SELECT c.descriptions, b.sale_order, b.OEMcustomer, a.workorder, b.plan_qty, COUNT(a.serial_nbr) as qty,
  COUNT(case when e.palletno is not null and isnull(a.pallet_nbr, '') <> '' and e.status > 2 then 1 end) as rk,
  count(case when d.process_code != 'P01' and a.serial_status = 'S' then 1 end) as zjbf,
  count(case when d.process_code = 'P01' and a.serial_status = 'S' then 1 end) as smbf,
  count(case when d.process_code = 'P01' and a.serial_status != 'S' and isnull(a.pallet_nbr, '') = '' then 1 end) as sm,
  count(case when d.process_code = 'M10' and a.serial_status != 'S' and isnull(a.pallet_nbr, '') = '' then 1 end) as hj,
  count(case when d.process_code = 'M15' and a.serial_status != 'S' and isnull(a.pallet_nbr, '') = '' then 1 end) as dc,
  count(case when d.process_code = 'N30' and a.serial_status != 'S' and isnull(a.pallet_nbr, '') = '' then 1 end) as cy,
  count(case when d.process_code = 'M45' and a.serial_status != 'S' and isnull(a.pallet_nbr, '') = '' then 1 end) as zk,
  count(case when d.process_code = 'N50' and a.serial_status != 'S' and isnull(a.pallet_nbr, '') = '' then 1 end) as qx,
  count(case when (isnull(a.pallet_nbr, '') <> '' or a.process_code = 'P100') and a.serial_status != 'S' and e.palletno is null then 1 end) as bz,
  concat(cast(count(case when e.palletno is not null and e.status > 2 then 1 end) * 1.0 * 100 / count(a.serial_nbr) as decimal(10,2)), '%') as rkl,
  CONVERT(varchar(100), MIN(e.createtime), 120) as minT, CONVERT(varchar(100), b.finish_time, 120) as finish_time, CONVERT(varchar(100), MAX(e.createtime), 120) as maxT
FROM mes_main.dbo.assembly_status a
left join mes_main.dbo.wo_mfg b on a.workorder = b.workorder
left join mes_main.dbo.df_areas c on b.area_code = c.area_code
left join mes_main.dbo.df_processes d on a.process_code = d.process_code
left join (SELECT pallet_nbr as palletno, MAX(pallet_status) as status, max(pack_date) as createtime FROM mes_main.dbo.pack_pallets group by pallet_nbr) e
  on a.pallet_nbr = e.palletno and e.status > 1
where 1=1" + keys + @"
group by c.descriptions, b.sale_order, b.customer, a.workorder, b.plan_qty, b.create_date, b.finish_time, b.OEMcustomer
order by b.finish_time desc";
        }

        /// <summary>工单结批率：最后一次过站在清洁（N60）或包装（P100）、层压后检（N40）且未包装、未报废的组件数（QJ、CYHJY）。</summary>
        public string BatchRateSql2(string sale_order, string workorder, string workshop)
        {
            // These are the same filters as BatchRateSql, aliased on d, the work-order table here.
            var key = And("d.sale_order", "=", sale_order) + AndIn("d.workorder", workorder) + And("d.area_code", "=", workshop);
            // a gives each module's latest visit time; joining back on serial and that time yields
            // the latest visit row, and two visits with the same time would both join and count
            // twice. The workstation's process decides the column: N60 or P100 goes to QJ, N40 to
            // CYHJY. Scrapped and palletised modules are excluded from both.
            return @"select d.workorder,
  COUNT(case when (b.process_code = 'N60' or b.process_code = 'P100') and c.serial_status != 'S' and isnull(c.pallet_nbr, '') = '' then 1 end) as QJ,
  COUNT(case when b.process_code = 'N40' and c.serial_status != 'S' and isnull(c.pallet_nbr, '') = '' then 1 end) as CYHJY
from (select serial_nbr, MAX(wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit group by serial_nbr) a
left join mes_main.dbo.trace_workstation_visit e on a.serial_nbr = e.serial_nbr and a.wks_visit_date = e.wks_visit_date
left join mes_main.dbo.config_workstation b on e.wks_id = b.wks_id
left join mes_main.dbo.assembly_status c on a.serial_nbr = c.serial_nbr
left join mes_main.dbo.wo_mfg d on c.workorder = d.workorder
where 1 = 1" + key + @"
group by d.workorder";
        }

        /// <summary>前道产能：今天各车间焊接（M10）、叠层（M15）、层压（N30）过站的组件数。</summary>
        public string BeforeCapacitySql() => CapacitySql("'M10', 'M15', 'N30'");

        /// <summary>后道产能：今天各车间层压后检（N40）、装框（M45）、清洗（N50）、终检（N60）过站的组件数。</summary>
        public string AfterCapacitySql() => CapacitySql("'N40', 'M45', 'N50', 'N60'");

        /// <summary>
        /// processes is inserted verbatim into an IN list, so it must already be comma-separated
        /// quoted codes, as both wrappers pass.
        /// </summary>
        static string CapacitySql(string processes)
        {
            // "Today" means a visit at or after today's date as yyyy-mm-dd text, that is, from
            // midnight. Distinct serials make a module that passes one process twice count once
            // per area and process.
            return @"select c.area_code, a.descriptions as area_desc, c.process_code, p.descriptions as process_desc, count(distinct v.serial_nbr) as qty
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
left join mes_main.dbo.df_areas a on a.area_code = c.area_code
left join mes_main.dbo.df_processes p on p.process_code = c.process_code
where v.wks_visit_date >= convert(varchar(10), getdate(), 120) and c.process_code in (" + processes + @")
group by c.area_code, a.descriptions, c.process_code, p.descriptions
order by c.area_code, c.process_code";
        }

        /// <summary>库存汇总：在库托盘数与组件数，按仓库、库位、产品、功率档与等级汇总。</summary>
        public string InventoryJYSql(string locationname, string name)
        {
            // Each InStockLogs row is one in-stock pallet, so count(*) gives pallets per group.
            // Pallets without a pack_pallets row fall under null product and grade and add 0
            // modules.
            return @"select t.name, l.locationname, p.product_code, p.power_grade, p.final_grade, count(*) as pallets, sum(isnull(p.pallet_qty, 0)) as modules
from " + InStockLogs + @" s
left join wh.dbo.tstoragelocation l on l.id = s.storagelocationid
left join wh.dbo.tstock t on t.id = l.stockid
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = s.palletno
where 1=1" + And("l.locationname", "=", locationname) + And("t.name", "=", name) + @"
group by t.name, l.locationname, p.product_code, p.power_grade, p.final_grade
order by t.name, l.locationname, p.product_code, p.power_grade";
        }

        /// <summary>库存明细：在库托盘中的每块组件。</summary>
        public string InventoryDetailedbJYSql(string locationname, string name)
        {
            // The inner join yields one row per module on each in-stock pallet, ordered by
            // pack_seq within the pallet; pallets with no module rows are omitted.
            return @"select t.name, l.locationname, s.palletno, s.createtime as instocktime, a.serial_nbr, a.workorder, w.sale_order, w.product_code, a.power_grade, a.current_grade, a.final_grade
from " + InStockLogs + @" s
left join wh.dbo.tstoragelocation l on l.id = s.storagelocationid
left join wh.dbo.tstock t on t.id = l.stockid
join mes_main.dbo.assembly_status a on a.pallet_nbr = s.palletno
left join mes_main.dbo.wo_mfg w on w.workorder = a.workorder
where 1=1" + And("l.locationname", "=", locationname) + And("t.name", "=", name) + @"
order by t.name, l.locationname, s.palletno, a.pack_seq";
        }

        /// <summary>
        /// 材料追溯：物料批次用在哪些组件上，带组件的工单、当前工序、物料类型与规格、厂家、机台、等级、托盘，及托盘是否入库、出货。
        /// </summary>
        public string MaterialTraceabilitySql(string lot_nbr, string orig_batch_nbr, string serial_nbr, string bt, string et, string wks_desc, string area_code)
        {
            // Lot and serial go through AndIn, so each may name several values. The time range
            // applies to the material visit date, and the workstation is matched by its
            // description.
            return MaterialSql(AndIn("b.lot_nbr", lot_nbr) + And("a.orig_batch_nbr", "=", orig_batch_nbr) + AndIn("b.serial_nbr", serial_nbr) + And("b.wks_visit_date", ">=", bt)
                + And("b.wks_visit_date", "<=", et) + And("g.wks_desc", "=", wks_desc) + And("g.area_code", "=", area_code));
        }

        /// <summary>
        /// 材料追溯（新）：同上，按子批次与组件（引号列表）、母批次、机台、车间、订单、工单与物料料号筛选。
        /// </summary>
        public string MaterialTraceabilityNewSql(string childBatches, string orig_batch_nbr, string serial_nbr, string bt, string et, string wks_id, string area_code, string Seriers, string so, string wo, string material_code)
        {
            // serial_nbr by equality and Seriers as a list both filter b.serial_nbr and must both
            // hold. The workstation is matched by id here, with sale order, work order and
            // material part number added.
            return MaterialSql(AndIn("b.lot_nbr", childBatches) + And("a.orig_batch_nbr", "=", orig_batch_nbr) + And("b.serial_nbr", "=", serial_nbr) + AndIn("b.serial_nbr", Seriers)
                + And("b.wks_visit_date", ">=", bt) + And("b.wks_visit_date", "<=", et) + And("b.wks_id", "=", wks_id) + And("g.area_code", "=", area_code)
                + And("w.sale_order", "=", so) + And("c.workorder", "=", wo) + And("b.part_nbr", "=", material_code));
        }

        /// <summary>
        /// where is appended after the fixed condition c.serial_nbr is not null, so it must be
        /// empty or a run of further conditions.
        /// </summary>
        static string MaterialSql(string where)
        {
            // The not-null test on c makes the module join required, dropping trace rows with no
            // module status. e keeps only pallets above status 2, so isstock is 是 when such a
            // pallet exists and isshimp is 是 above status 3; a module with no pallet shows 无.
            // part_size reads the attribute named after the lowercased part type, for example
            // 'EVA' looking up eva_type. Several matching rows in a or h repeat the trace row.
            return @"select c.workorder, w.sale_order, f.descriptions, b.part_type, b.part_nbr, isnull(h.attr_value, '') as part_size, a.supplier_lot, ms.descriptions as supplier,
  b.lot_nbr, a.orig_batch_nbr, b.serial_nbr, g.wks_desc, c.final_grade, isnull(c.pallet_nbr, '无') as pallet_nbr,
  case when e.palletno is not null then '是' else '否' end as isstock, case when e.status > 3 then '是' else '否' end as isshimp,
  CONVERT(varchar(100), b.wks_visit_date, 120) as create_date
from mes_main.dbo.trace_componnet_lot b
left join mes_main.dbo.pack_material_lot a on a.lot_nbr = b.lot_nbr
left join mes_level4_iface.dbo.master_supplier ms on b.supplier_code = ms.supplier_code
left join mes_main.dbo.assembly_status c on b.serial_nbr = c.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = c.workorder
left join (SELECT pallet_nbr as palletno, MAX(pallet_status) as status FROM mes_main.dbo.pack_pallets group by pallet_nbr) e on c.pallet_nbr = e.palletno and e.status > 2
left join mes_main.dbo.df_processes f on c.process_code = f.process_code
left join mes_main.dbo.config_workstation g on b.wks_id = g.wks_id
left join mes_main.dbo.config_mat_attr h on h.part_nbr = b.part_nbr and h.attr_code = concat(lower(b.part_type), '_type')
where c.serial_nbr is not null" + where + @"
order by b.lot_nbr, b.serial_nbr";
        }
    }
}
