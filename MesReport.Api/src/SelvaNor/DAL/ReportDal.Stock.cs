/*
 * Builds warehouse and packing report queries from the stock-in, stock-out and move logs joined to
 * the MES pallet, module and test tables. The parameters named inboundDate and outboundDate act as
 * the lower and upper bounds on the createtime of whichever log a query reads. IvGearSql builds
 * one inner per-module test query that DataSummarySql and DataGroupTypeSql both aggregate, so
 * their counts stay consistent. The single-work-order overloads wrap the value in a list and
 * delegate.
 */
using System.Collections.Generic;

namespace SelvaNor.DAL
{
    public partial class ReportDal
    {
        /// <summary>出库记录：出库单号（id）、托盘、出库时间、出库原因（出库类型）与出库人，按托盘（引号列表）与出库时间筛选。</summary>
        public string OutReportSql(string palletnbr, string inboundDate, string outboundDate)
        {
            // stockouttype 1 shows as 出货 and 2 as 退库. Any other value shows as its number in text,
            // and null shows as ''. The creating user is returned under the wks_id column.
            return @"select o.id, o.palletno as pallet_nbr, convert(varchar(100), o.createtime, 120) as outboundDate,
  case o.stockouttype when 1 then '出货' when 2 then '退库' else isnull(convert(varchar(10), o.stockouttype), '') end as outboundReason, isnull(o.createuser, '') as wks_id
from wh.dbo.tstockoutlog o
where 1=1" + AndIn("o.palletno", palletnbr) + And("o.createtime", ">=", inboundDate) + And("o.createtime", "<=", outboundDate) + @"
order by o.createtime desc";
        }

        /// <summary>
        /// 入库明细（按组件）：入库托盘中每块组件的包装、测试（IV）、等级、电池片与各物料信息，及入库时间与机台；按托盘（引号列表）与入库时间筛选。
        /// </summary>
        public string InStockSql(string palletnbr, string inboundDate, string outboundDate)
        {
            // A local helper that emits a correlated subquery: the largest part number of the
            // given part type linked to the module, or '' when there is none. type is pasted
            // inside quotes and only receives literals from this method.
            string Part(string type) => "isnull((select max(l.part_nbr) from mes_main.dbo.trace_componnet_lot l where l.serial_nbr = s.serial_nbr and l.part_type = '" + type + "'), '')";
            // The same pattern for a cell attribute, reached through the module's CELL lots. max
            // picks one value when several lots or rows match.
            string Cell(string code) => "isnull((select max(ca.attr_value) from mes_main.dbo.trace_componnet_lot l join mes_main.dbo.config_mat_cell_attr ca on ca.part_nbr = l.part_nbr and ca.lot_nbr = l.lot_nbr and ca.attr_code = '" + code + "' where l.serial_nbr = s.serial_nbr and l.part_type = 'CELL'), '')";
            // One row per module of each stocked-in pallet. A pallet stocked in twice lists its
            // modules twice, and a module with several iv rows repeats. The security code subquery
            // keeps at most one code per serial.
            return @"select s.serial_nbr, isnull(sc.SecurityCode, '') as SecurityCode, s.pallet_nbr, isnull(s.pack_seq, 0) as pack_seq, s.workorder, isnull(convert(varchar(100), s.pack_date, 120), '') as pack_date,
  isnull(convert(varchar(100), iv.wks_visit_date, 120), '') as wks_visit_date, isnull(iv.wks_id, '') as wks_id, isnull(c.wks_desc, '') as wks_desc,
  isnull(s.power_grade, '') as power_grade, isnull(s.current_grade, '') as current_grade, isnull(s.exterior_grade, '') as exterior_grade, isnull(s.el_grade, '') as el_grade, isnull(s.final_grade, '') as final_grade,
  isnull(iv.voc, 0) as voc, isnull(iv.isc, 0) as isc, isnull(iv.pmax, 0) as pmax, isnull(iv.vpm, 0) as vpm, isnull(iv.ipm, 0) as ipm, isnull(iv.ff, 0) as ff, isnull(iv.rs, 0) as rs,
  isnull(iv.rsh, 0) as rsh, isnull(iv.eff, 0) as eff, isnull(iv.env_temp, 0) as env_temp, isnull(iv.sun_ref, 0) as sun_ref,
  " + Part("CELL") + " as cell_part_nbr, " + Cell("cell_uop") + " as batter_chip_power, " + Cell("cell_color") + " as batter_chip_color, " + Cell("cell_grade") + @" as batter_chip_grade,
  " + Cell("cell_type") + " as batter_chip_type, " + Cell("cell_eff") + " as batter_chip_efficiency, " + Part("CELL") + @" as cell_efficiency,
  " + Part("Solder") + " as zhuhan_efficiency, " + Part("HUILIU") + " as huiliu_efficiency, " + Part("HULIAN") + " as hulianefficiency, " + Part("EVA2") + " as gaotou_efficiency, " + Part("EVA3") + @" as baimo_efficiency,
  " + Part("BKSHEET") + " as beiban_efficiency, " + Part("GLASS") + " as boli_efficiency, " + Part("JBOX") + " as jiexianhe_efficiency, " + Part("LFRAME") + " as long_efficiency, " + Part("SFRAME") + @" as short_efficiency,
  isnull(convert(varchar(10), p.pallet_status), '') as pallet_status, isnull(w.sale_order, '') as sale_order, isnull(convert(varchar(100), i.createtime, 120), '') as inboundDate
from wh.dbo.tstockinlog i
join mes_main.dbo.assembly_status s on s.pallet_nbr = i.palletno
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = i.palletno
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = s.serial_nbr
left join mes_main.dbo.config_workstation c on c.wks_id = iv.wks_id
left join (select serial_nbr, max(SecurityCode) as SecurityCode from mes_main.dbo.wks_SerialSecurityCode_Log group by serial_nbr) sc on sc.serial_nbr = s.serial_nbr
where 1=1" + AndIn("i.palletno", palletnbr) + And("i.createtime", ">=", inboundDate) + And("i.createtime", "<=", outboundDate) + @"
order by i.createtime desc, s.pallet_nbr, s.pack_seq";
        }

        /// <summary>组件跟踪（入库）：工单、订单在时段内入库的托盘，带客户、订单数量、产品系列、功率档与等级。</summary>
        public string ComponentTrackingStockSql(string inboundDate, string outboundDate, string workorder, string saleorder)
        {
            // Only stock-in records with status 2, 3 or 4 count. OrderData is summed per SaleOrder
            // first, so the join adds at most one total per order. The customer description falls
            // back to the raw customer code when there is no df_source row.
            return @"select p.workorder, w.sale_order, isnull(ds.source_desc, isnull(w.customer, '')) as source_desc, isnull(o.TotalNum, 0) as TotalNum, isnull(cp.family_code, '') as family_code,
  isnull(p.power_grade, '') as Gear, i.palletno as pallet, isnull(p.final_grade, '') as final_grade
from wh.dbo.tstockinlog i
join mes_main.dbo.pack_pallets p on p.pallet_nbr = i.palletno
left join mes_main.dbo.wo_mfg w on w.workorder = p.workorder
left join mes_main.dbo.df_source ds on ds.source_value = w.customer
left join (select SaleOrder, sum(TotalNum) as TotalNum from mes_main.dbo.OrderData group by SaleOrder) o on o.SaleOrder = w.sale_order
left join mes_main.dbo.config_products cp on cp.product_code = p.product_code
where i.status in (2, 3, 4)" + And("i.createtime", ">=", inboundDate) + And("i.createtime", "<=", outboundDate) + AndIn("p.workorder", workorder) + And("w.sale_order", "=", saleorder) + @"
order by p.workorder, i.palletno";
        }

        /// <summary>入库单据明细：入库托盘中的组件，按工单、客户（名称）、托盘（引号列表）与入库时间筛选。</summary>
        public string WarehouseInSql(string workorder, string sourcedesc, string palletno, string inboundDate, string outboundDate)
        {
            // One row per module per stock-in record. sourcedesc is matched against the df_source
            // description, so with it set, customers without a df_source row are left out.
            return @"select i.id, s.serial_nbr, isnull(s.pack_seq, 0) as pack_seq, s.workorder, isnull(s.power_grade, '') as power_grade, isnull(s.current_grade, '') as current_grade,
  isnull(s.module_color, '') as Module_Color, isnull(s.final_grade, '') as final_grade, isnull(convert(varchar(100), s.pack_date, 120), '') as pack_date
from wh.dbo.tstockinlog i
join mes_main.dbo.assembly_status s on s.pallet_nbr = i.palletno
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.df_source ds on ds.source_value = w.customer
where 1=1" + AndIn("s.workorder", workorder) + And("ds.source_desc", "=", sourcedesc) + AndIn("i.palletno", palletno) + And("i.createtime", ">=", inboundDate) + And("i.createtime", "<=", outboundDate) + @"
order by i.id, s.pack_seq";
        }

        /// <summary>出库单据明细：出库托盘中的组件与其库位、产品与 IV 测试值，按托盘（引号列表）与出库时间筛选。</summary>
        public string WarehouseOutSql(string palletnbr, string inboundDate, string outboundDate)
        {
            // The storage location comes from the stock-in record that the stock-out row points
            // to. It is '' when that link or location is missing. Missing test values show as 0.
            return @"select isnull(l.locationname, '') as locationname, isnull(w.product_code, '') as product_code, isnull(cp.family_code, '') as family_code, o.palletno, s.serial_nbr,
  isnull(s.current_grade, '') as current_grade, isnull(s.module_color, '') as Module_Color, isnull(iv.voc, 0) as voc, isnull(iv.isc, 0) as isc, isnull(iv.pmax, 0) as pmax,
  isnull(iv.vpm, 0) as vpm, isnull(iv.ipm, 0) as ipm, isnull(iv.ff, 0) as ff, isnull(convert(varchar(100), iv.wks_visit_date, 120), '') as wks_visit_date
from wh.dbo.tstockoutlog o
join mes_main.dbo.assembly_status s on s.pallet_nbr = o.palletno
left join wh.dbo.tstockinlog i on i.id = o.stockinlogid
left join wh.dbo.tstoragelocation l on l.id = i.storagelocationid
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.config_products cp on cp.product_code = w.product_code
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = s.serial_nbr
where 1=1" + AndIn("o.palletno", palletnbr) + And("o.createtime", ">=", inboundDate) + And("o.createtime", "<=", outboundDate) + @"
order by o.createtime desc, o.palletno, s.pack_seq";
        }

        /// <summary>出库单据明细（按托盘汇总）：出库托盘的库位、产品、组件数与平均功率。</summary>
        public string WarehouseOutSqlZR(string palletnbr, string inboundDate, string outboundDate)
        {
            // One row per out-stock pallet, location and time. count counts module rows, so extra
            // iv rows raise it. avg skips null pmax. max picks one product when a pallet mixes
            // them.
            return @"select o.palletno, isnull(l.locationname, '') as locationname, max(w.product_code) as product_code, count(s.serial_nbr) as qty, cast(avg(iv.pmax) as numeric(20,2)) as pmax,
  convert(varchar(100), o.createtime, 120) as outboundDate
from wh.dbo.tstockoutlog o
join mes_main.dbo.assembly_status s on s.pallet_nbr = o.palletno
left join wh.dbo.tstockinlog i on i.id = o.stockinlogid
left join wh.dbo.tstoragelocation l on l.id = i.storagelocationid
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = s.serial_nbr
where 1=1" + AndIn("o.palletno", palletnbr) + And("o.createtime", ">=", inboundDate) + And("o.createtime", "<=", outboundDate) + @"
group by o.palletno, l.locationname, o.createtime
order by o.createtime desc, o.palletno";
        }

        /// <summary>入库单（按订单汇总托盘）：入库的托盘，带订单、客户、产品、档位与数量，按订单、客户（名称）、入库时间与托盘（引号列表）筛选。</summary>
        public string WarehouseInOrderSql(string order, string sourcedesc, string startsDate, string endsDate, string palletno)
        {
            // One row per qualifying stock-in record, with the pallet's quantity taken from
            // pack_pallets rather than counted from modules.
            return @"select w.sale_order, isnull(ds.source_desc, isnull(w.customer, '')) as customer, i.palletno, p.workorder, p.product_code, p.power_grade, p.current_grade, p.final_grade,
  p.pallet_qty, convert(varchar(100), i.createtime, 120) as inboundDate, isnull(l.locationname, '') as locationname
from wh.dbo.tstockinlog i
join mes_main.dbo.pack_pallets p on p.pallet_nbr = i.palletno
left join mes_main.dbo.wo_mfg w on w.workorder = p.workorder
left join mes_main.dbo.df_source ds on ds.source_value = w.customer
left join wh.dbo.tstoragelocation l on l.id = i.storagelocationid
where i.status in (2, 3, 4)" + And("w.sale_order", "=", order) + And("ds.source_desc", "=", sourcedesc) + And("i.createtime", ">=", startsDate) + And("i.createtime", "<=", endsDate) + AndIn("i.palletno", palletno) + @"
order by w.sale_order, i.createtime";
        }

        /// <summary>入库单（按订单、功率档汇总）：入库托盘数与组件数。</summary>
        public string WarehouseInOrderHPSql(string order, string sourcedesc, string startsDate, string endsDate, string palletno)
        {
            // pallets counts stock-in records, so a pallet stocked in twice counts twice. qty sums
            // pallet_qty with null as 0. Both ds.source_desc and w.customer are grouped because
            // the customer column uses both.
            return @"select w.sale_order, isnull(ds.source_desc, isnull(w.customer, '')) as customer, p.product_code, p.power_grade, p.current_grade, p.final_grade, count(*) as pallets, sum(isnull(p.pallet_qty, 0)) as qty
from wh.dbo.tstockinlog i
join mes_main.dbo.pack_pallets p on p.pallet_nbr = i.palletno
left join mes_main.dbo.wo_mfg w on w.workorder = p.workorder
left join mes_main.dbo.df_source ds on ds.source_value = w.customer
where i.status in (2, 3, 4)" + And("w.sale_order", "=", order) + And("ds.source_desc", "=", sourcedesc) + And("i.createtime", ">=", startsDate) + And("i.createtime", "<=", endsDate) + AndIn("i.palletno", palletno) + @"
group by w.sale_order, ds.source_desc, w.customer, p.product_code, p.power_grade, p.current_grade, p.final_grade
order by w.sale_order, p.power_grade";
        }

        /// <summary>移库记录：托盘的原库位、新库位、移库人与时间。</summary>
        public string MoveRecordsSql(string order, string sourcedesc, string startsDate, string endsDate, string palletno)
        {
            // Everything past the move log is left joined, so moves of pallets not in pack_pallets
            // stay listed unless an order or customer filter is set.
            return @"select m.id, m.pallet, isnull(o.locationname, '') as oldlocation, isnull(n.locationname, '') as newlocation, m.createuser, convert(varchar(100), m.createtime, 120) as createtime, m.remark,
  w.sale_order, isnull(ds.source_desc, isnull(w.customer, '')) as customer
from wh.dbo.tmovestocklog m
left join wh.dbo.tstoragelocation o on o.id = m.oldstoragelocationid
left join wh.dbo.tstoragelocation n on n.id = m.newstoragelocationid
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = m.pallet
left join mes_main.dbo.wo_mfg w on w.workorder = p.workorder
left join mes_main.dbo.df_source ds on ds.source_value = w.customer
where 1=1" + And("w.sale_order", "=", order) + And("ds.source_desc", "=", sourcedesc) + And("m.createtime", ">=", startsDate) + And("m.createtime", "<=", endsDate) + AndIn("m.pallet", palletno) + @"
order by m.createtime desc";
        }

        /// <summary>入库历史：托盘的每次入库（含已出库的）与状态、库位和操作人。</summary>
        public string InboundHistorySql(string order, string sourcedesc, string startsDate, string endsDate, string palletno)
        {
            // Unlike the in-order queries, this one has no status condition, so every stock-in
            // record is listed.
            return @"select i.id, i.palletno, i.status, isnull(l.locationname, '') as locationname, i.createuser, convert(varchar(100), i.createtime, 120) as createtime,
  w.sale_order, isnull(ds.source_desc, isnull(w.customer, '')) as customer, p.workorder, p.pallet_qty
from wh.dbo.tstockinlog i
left join wh.dbo.tstoragelocation l on l.id = i.storagelocationid
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = i.palletno
left join mes_main.dbo.wo_mfg w on w.workorder = p.workorder
left join mes_main.dbo.df_source ds on ds.source_value = w.customer
where 1=1" + And("w.sale_order", "=", order) + And("ds.source_desc", "=", sourcedesc) + And("i.createtime", ">=", startsDate) + And("i.createtime", "<=", endsDate) + AndIn("i.palletno", palletno) + @"
order by i.createtime desc";
        }

        /// <summary>托盘中的组件（托盘为引号列表）。</summary>
        public string PalletNoToSerialSql(string palletno)
        {
            return @"select s.pallet_nbr, s.serial_nbr, s.pack_seq, s.workorder, s.power_grade, s.current_grade, s.final_grade, s.module_color
from mes_main.dbo.assembly_status s
where 1=1" + AndIn("s.pallet_nbr", palletno) + @"
order by s.pallet_nbr, s.pack_seq";
        }

        /// <summary>托盘中的组件，按最终等级、功率档、电流档与颜色筛选。</summary>
        public string PalletNoToSerialSqlHP(string palletno, string finalgrade, string powergrade, string currentgrade, string cellcolor)
        {
            // Each grade and colour filter is an exact match on the module's status row.
            return @"select s.pallet_nbr, s.serial_nbr, s.pack_seq, s.workorder, s.power_grade, s.current_grade, s.final_grade, s.module_color
from mes_main.dbo.assembly_status s
where 1=1" + AndIn("s.pallet_nbr", palletno) + And("s.final_grade", "=", finalgrade) + And("s.power_grade", "=", powergrade) + And("s.current_grade", "=", currentgrade)
                + And("s.module_color", "=", cellcolor) + @"
order by s.pallet_nbr, s.pack_seq";
        }

        /// <summary>功率档（工单的 NormalPowerGear 中出现过的档位）。</summary>
        public string GearTypeSql()
        {
            // Distinct across every work order's gear rows, so one list serves all orders.
            return "select distinct Gear from mes_main.dbo.NormalGear where Type = 'NormalPowerGear' order by Gear";
        }

        /// <summary>IV 测试的组件与其功率档（其功率范围所在的档，没有时为 0）、线别、电池片厂家、效率与功率，按测试机台、班次与测试时间筛选。</summary>
        static string IvGearSql(Warehouse.WebApi.Model.IvTestSummaryModel model)
        {
            // Gear is the largest gear of the module's work order whose range holds pmax,
            // half-open as Min ≤ pmax < Max. With Min 400 and Max 405, 402.7 falls in and 405 does
            // not. It is '0' when no range matches. The shift comes from the visit with the same
            // serial, station and time. A left join there keeps tests without such a visit unless
            // a shift is given.
            return @"select iv.serial_nbr, isnull(c.line_id, '') as line_id, isnull(l.supplier_code, '') as supplier_code, isnull(eff.attr_value, '') as effvalue, isnull(uop.attr_value, '') as attr_value,
  isnull(p.cell_qty, '') as cell_qty, iv.pmax, iv.ff, iv.isc, iv.voc, iv.ipm, iv.vpm, iv.temp, iv.env_temp,
  isnull((select max(g.Gear) from mes_main.dbo.NormalGear g where g.WorkOrder = s.workorder and g.Type = 'NormalPowerGear' and iv.pmax >= g.Min and iv.pmax < g.Max), '0') as Gear
from mes_level2_iface.dbo.iv iv
left join mes_main.dbo.assembly_status s on s.serial_nbr = iv.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.config_products p on p.product_code = w.product_code
left join mes_main.dbo.config_workstation c on c.wks_id = iv.wks_id
left join mes_main.dbo.trace_componnet_lot l on l.serial_nbr = iv.serial_nbr and l.part_type = 'CELL'
left join mes_main.dbo.config_mat_cell_attr eff on eff.part_nbr = l.part_nbr and eff.lot_nbr = l.lot_nbr and eff.attr_code = 'cell_eff'
left join mes_main.dbo.config_mat_cell_attr uop on uop.part_nbr = l.part_nbr and uop.lot_nbr = l.lot_nbr and uop.attr_code = 'cell_uop'
left join mes_main.dbo.trace_workstation_visit v on v.serial_nbr = iv.serial_nbr and v.wks_id = iv.wks_id and v.wks_visit_date = iv.wks_visit_date
where 1=1" + And("iv.wks_id", "=", model?.wks_id) + And("v.shift_type", "=", model?.WorkTime) + And("iv.wks_visit_date", ">=", model?.inboundDate) + And("iv.wks_visit_date", "<=", model?.outboundDate);
        }

        /// <summary>IV 测试汇总：按线别、电池片厂家与效率的组件数（num、GearCountAll）与各测试值的平均。</summary>
        public string DataSummarySql(Warehouse.WebApi.Model.IvTestSummaryModel model)
        {
            // num and GearCountAll are the same count. Averages ignore nulls and are rounded by
            // the numeric(20,2) cast. attr_value and cell_qty take the max within each line,
            // supplier and efficiency group.
            return @"select x.line_id, x.supplier_code, x.effvalue, max(x.attr_value) as attr_value, max(x.cell_qty) as cell_qty, count(*) as num, count(*) as GearCountAll,
  cast(avg(x.pmax) as numeric(20,2)) as pmax, cast(avg(x.ff) as numeric(20,2)) as ff, cast(avg(x.isc) as numeric(20,2)) as isc, cast(avg(x.voc) as numeric(20,2)) as voc,
  cast(avg(x.ipm) as numeric(20,2)) as ipm, cast(avg(x.vpm) as numeric(20,2)) as vpm, cast(avg(x.temp) as numeric(20,2)) as temp, cast(avg(x.env_temp) as numeric(20,2)) as env_temp
from (" + IvGearSql(model) + @") x
group by x.line_id, x.supplier_code, x.effvalue
order by x.line_id, x.supplier_code, x.effvalue";
        }

        /// <summary>IV 测试汇总的功率档分布：按线别、电池片厂家、效率与功率档的组件数（GearCount）。</summary>
        public string DataGroupTypeSql(Warehouse.WebApi.Model.IvTestSummaryModel model)
        {
            // Uses the same inner query as DataSummarySql, so for each line, supplier and
            // efficiency, the GearCount values add up to its num.
            return @"select x.line_id, x.supplier_code, x.effvalue, x.Gear, count(*) as GearCount
from (" + IvGearSql(model) + @") x
group by x.line_id, x.supplier_code, x.effvalue, x.Gear
order by x.line_id, x.supplier_code, x.effvalue, x.Gear";
        }

        /// <summary>包装产能：工单的计划数、包装数与按功率档、电流档、等级的包装数。</summary>
        public string PackCapacitySql(string workshop, string workorder, string saleorder) => PackCapacitySql(workshop, new List<string> { workorder }, saleorder);

        /// <summary>
        /// 包装产能：工单的订单、工单类型、计划数，及按功率组（功率档）、电流组与等级的包装组件数，与该功率档的功率范围。
        /// </summary>
        public string PackCapacitySql(string workshop, List<string> workorder, string saleorder)
        {
            // A module counts as packed when its pallet_nbr is not empty. lowPower and upPower are
            // the range of the module's power grade in its work order's gear table, or '' when
            // that grade has none. A work order appears once per power, current and final grade
            // combination.
            return @"select a.descriptions, w.sale_order, w.workorder, isnull(t.descriptions, isnull(w.workorder_type, '')) as workType, w.plan_qty,
  isnull(s.power_grade, '') as powerGroup, isnull(s.current_grade, '') as currentGroup, isnull(s.final_grade, '') as grade, count(*) as pack_qty,
  isnull((select max(g.Min) from mes_main.dbo.NormalGear g where g.WorkOrder = w.workorder and g.Type = 'NormalPowerGear' and g.Gear = s.power_grade), '') as lowPower,
  isnull((select max(g.Max) from mes_main.dbo.NormalGear g where g.WorkOrder = w.workorder and g.Type = 'NormalPowerGear' and g.Gear = s.power_grade), '') as upPower
from mes_main.dbo.assembly_status s
join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.df_areas a on a.area_code = w.area_code
left join mes_main.dbo.df_wo_type t on t.workorder_type = w.workorder_type
where isnull(s.pallet_nbr, '') <> ''" + And("w.area_code", "=", workshop) + AndIn("w.workorder", workorder) + And("w.sale_order", "=", saleorder) + @"
group by a.descriptions, w.sale_order, w.workorder, t.descriptions, w.workorder_type, w.plan_qty, s.power_grade, s.current_grade, s.final_grade
order by w.workorder, s.power_grade, s.current_grade, s.final_grade";
        }
    }
}
