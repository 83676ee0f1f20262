/*
 * Builds SQL Server report text that joins MES, IV-test, laminator-alarm and warehouse databases
 * by serial, work order, pallet and workstation. Each method concatenates a fixed query with
 * filter clauses from And and AndIn. List overloads take several work orders, and the single-value
 * overloads wrap their argument in a one-item list. Rates are worked out in SQL as percentages
 * rounded to two places, with a zero denominator giving 0.
 */
using System.Collections.Generic;

namespace SelvaNor.DAL
{
    public partial class ReportDal
    {
        /// <summary>
        /// 售后明细：组件的工单、订单、客户、托盘、柜号、出货日期、等级与 IV 测试值。sn 是控制器拼好的引号列表。
        /// </summary>
        public string AfterSaleDetailSql(string sn)
        {
            // sn is wrapped in outer quotes, so a controller value A1','A2 becomes 'A1','A2'. All
            // joins are left joins, so components with no IV test or container still appear. A
            // component with several IV rows appears once per test.
            return @"select s.serial_nbr, s.workorder, w.sale_order, w.customer, w.product_code, s.pallet_nbr, cp.containerno, c.shipdate,
  s.power_grade, s.current_grade, s.final_grade, s.el_grade, s.exterior_grade, s.pack_date,
  iv.wks_visit_date as test_date, iv.pmax, iv.voc, iv.isc, iv.vpm, iv.ipm, iv.ff
from mes_main.dbo.assembly_status s
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = s.serial_nbr
left join wh.dbo.tcontainerpallet cp on cp.palletno = s.pallet_nbr
left join wh.dbo.tcontainer c on c.containerno = cp.containerno
where 1=1" + AndIn("s.serial_nbr", "'" + sn + "'") + @"
order by s.serial_nbr";
        }

        /// <summary>条码补打记录，按工单、组件（逗号或换行分隔）与补打时间筛选。</summary>
        public string ReprintSql(string wo, string sn, string bt, string et) => ReprintSql(new List<string> { wo }, sn, bt, et);

        /// <summary>条码补打记录，按工单列表、组件（逗号或换行分隔）与补打时间筛选。</summary>
        public string ReprintSql(List<string> wo, string sn, string bt, string et)
        {
            // Carriage returns are removed, then the text is split on newlines and commas, so
            // "A1\r\nA2,A3" becomes A1, A2 and A3. A null sn becomes one empty item.
            return @"select r.serial_nbr, s.workorder, r.create_date, r.op_id, r.pc_id, r.Reason, r.PrintTemplate
from mes_main.dbo.assembly_Reprintlog r
left join mes_main.dbo.assembly_status s on s.serial_nbr = r.serial_nbr
where 1=1" + AndIn("s.workorder", wo) + AndIn("r.serial_nbr", (sn ?? "").Replace("\r", "").Split('\n', ',')) + And("r.create_date", ">=", bt) + And("r.create_date", "<=", et) + @"
order by r.create_date desc";
        }

        /// <summary>
        /// 条码与质量率：工单的生码数、过站点（station 为工序）数、该工序的不良数与良率（%）。
        /// </summary>
        public string BarCodeAndQualityRateSql(string sale_order, string workorder, string station)
        {
            // The same process condition goes into both subqueries, so the pass and defect counts
            // cover the same process. A blank station counts every process.
            var process = string.IsNullOrWhiteSpace(station) ? "" : " and c.process_code = " + Q(station);
            return @"select w.sale_order, w.workorder, w.plan_qty, count(distinct s.serial_nbr) as barcode_qty, isnull(p.pass_qty, 0) as pass_qty, isnull(d.defect_qty, 0) as defect_qty,
  case when isnull(p.pass_qty, 0) = 0 then 0 else cast(round((p.pass_qty - isnull(d.defect_qty, 0)) * 100.0 / p.pass_qty, 2) as numeric(20,2)) end as quality_rate
from mes_main.dbo.wo_mfg w
left join mes_main.dbo.assembly_status s on s.workorder = w.workorder
left join (select a.workorder, count(distinct v.serial_nbr) as pass_qty from mes_main.dbo.trace_workstation_visit v
    join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id join mes_main.dbo.assembly_status a on a.serial_nbr = v.serial_nbr
    where 1=1" + process + @" group by a.workorder) p on p.workorder = w.workorder
left join (select a.workorder, count(distinct d.serial_nbr) as defect_qty from mes_main.dbo.defects d
    join mes_main.dbo.config_workstation c on c.wks_id = d.wks_id join mes_main.dbo.assembly_status a on a.serial_nbr = d.serial_nbr
    where 1=1" + process + @" group by a.workorder) d on d.workorder = w.workorder
where 1=1" + And("w.sale_order", "=", sale_order) + AndIn("w.workorder", workorder) + @"
group by w.sale_order, w.workorder, w.plan_qty, p.pass_qty, d.defect_qty
order by w.workorder";
        }

        /// <summary>
        /// 电池片批次不良率：工单领用的电池片批次（来源批次）的发料、使用、剩余、退料与损耗数量，单片功率，与损耗率（%）。
        /// </summary>
        public string CellBatchRateSql(string sale_order, string workorder, string area_code)
        {
            // DFX is issued minus used, surplus and returned: 1000 - 900 - 50 - 20 = 30. BLL is
            // damage over used: 18 * 100.0 / 900 = 2.00, and 0 when used is 0.
            return @"select a.descriptions as area_descriptions, isnull(b.StockName, '') as wks_desc, b.orig_batch_nbr, b.supplier_code,
  isnull(t.attr_value, '') as Cell_type, isnull(b.used_qty, 0) as SS, isnull(u.attr_value, '') as DPGL, isnull(b.originIssue_qty, 0) as nbr,
  isnull(b.surplus_qty, 0) as FZPS, isnull(b.damage_qty, 0) as LLBL, isnull(b.back_qty, 0) as CFX, isnull(b.originIssue_qty, 0) - isnull(b.used_qty, 0) - isnull(b.surplus_qty, 0) - isnull(b.back_qty, 0) as DFX,
  isnull(b.damage_qty, 0) as BF,
  case when isnull(b.used_qty, 0) = 0 then 0 else cast(round(isnull(b.damage_qty, 0) * 100.0 / b.used_qty, 2) as numeric(20,2)) end as BLL
from mes_main.dbo.batches_OriginBatches b
join mes_main.dbo.wo_mfg w on w.workorder = b.workorder
left join mes_main.dbo.df_areas a on a.area_code = w.area_code
left join mes_main.dbo.config_mat_attr t on t.part_nbr = b.part_nbr and t.attr_code = 'cell_type'
left join mes_main.dbo.config_mat_cell_attr u on u.part_nbr = b.part_nbr and u.lot_nbr = b.orig_batch_nbr and u.attr_code = 'cell_uop'
where b.part_type = 'CELL'" + And("w.sale_order", "=", sale_order) + AndIn("w.workorder", workorder) + And("w.area_code", "=", area_code) + @"
order by b.workorder, b.orig_batch_nbr";
        }

        /// <summary>当月每天在车间工序（station）过站的组件数。</summary>
        public string CurEverydayStationCapacitySql(string workshop, string station, string year, string month)
        {
            // year and month are compared with datepart, and rows are grouped by day of the month,
            // so a day with no visits has no row.
            return @"select c.area_code, c.process_code, datepart(day, v.wks_visit_date) as day, count(distinct v.serial_nbr) as qty
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
where datepart(year, v.wks_visit_date) = " + Q(year) + " and datepart(month, v.wks_visit_date) = " + Q(month) + And("c.area_code", "=", workshop) + And("c.process_code", "=", station) + @"
group by c.area_code, c.process_code, datepart(day, v.wks_visit_date)
order by c.area_code, c.process_code, day";
        }

        /// <summary>每日包装完成：工单的计划数、时段内包装数与完成率（%）。</summary>
        public string DayPackCompleteSql(string workshop, string workorder, string saleorder, string startData, string endData) => DayPackCompleteSql(workshop, new List<string> { workorder }, saleorder, startData, endData);

        /// <summary>每日包装完成：工单的计划数、时段内包装数与完成率（%）。</summary>
        public string DayPackCompleteSql(string workshop, List<string> workorderList, string saleorder, string startData, string endData)
        {
            return @"select a.descriptions, w.workorder, w.sale_order, w.plan_qty as number, count(s.serial_nbr) as pack,
  case when isnull(w.plan_qty, 0) = 0 then 0 else cast(round(count(s.serial_nbr) * 100.0 / w.plan_qty, 2) as numeric(20,2)) end as prop
from mes_main.dbo.wo_mfg w
left join mes_main.dbo.df_areas a on a.area_code = w.area_code
left join mes_main.dbo.assembly_status s on s.workorder = w.workorder and isnull(s.pallet_nbr, '') <> ''" + And("s.pack_date", ">=", startData) + And("s.pack_date", "<=", endData) + @"
where 1=1" + And("w.area_code", "=", workshop) + AndIn("w.workorder", workorderList) + And("w.sale_order", "=", saleorder) + @"
group by a.descriptions, w.workorder, w.sale_order, w.plan_qty
order by w.workorder";
        }

        /// <summary>
        /// 设备报警：层压机报警记录（GalvevexLaminator），机台的车间与工序取自 MES 的工作站；按报警时间、车间、工序与机台筛选。
        /// </summary>
        public string EquipmentSql(string bt, string et, string workshop, string station, string machine)
        {
            // EquipmentCode is matched to a MES workstation id. Several columns are repeated under
            // a second alias for different readers. HandleTime uses style 120 text, or an empty
            // string when it is null.
            return @"select a.EquipmentCode, a.EquipmentCode as Code, isnull(c.wks_desc, '') as wks_desc, isnull(c.wks_desc, '') as EquipmentName,
  a.AlarmCode, isnull(n.Name, '') as Name, isnull(n.Name, '') as AlarmName, a.AlarmTime, isnull(convert(varchar(100), a.HandleTime, 120), '') as HandleTime,
  a.IsHandled as Handled, a.IsHandled as Handle
from GalvevexLaminator.dbo.EquipmentAlarm a
left join GalvevexLaminator.dbo.AlarmCode n on n.Code = a.AlarmCode
left join mes_main.dbo.config_workstation c on c.wks_id = a.EquipmentCode
where 1=1" + And("a.AlarmTime", ">=", bt) + And("a.AlarmTime", "<=", et) + And("c.area_code", "=", workshop) + And("c.process_code", "=", station) + And("a.EquipmentCode", "=", machine) + @"
order by a.AlarmTime desc";
        }

        /// <summary>终检室数据：时段内的 IV 测试，带工单与等级。</summary>
        public string FinalTestRoomDataSql(string bt, string et, string workshop, string workorder)
        {
            // IV test rows drive the query, and work order and grade come from left joins by
            // serial number.
            return @"select iv.serial_nbr, s.workorder, w.area_code, iv.wks_id, iv.wks_visit_date, iv.pmax, iv.voc, iv.isc, iv.vpm, iv.ipm, iv.ff, iv.rs, iv.rsh, iv.eff,
  s.power_grade, s.current_grade, s.el_grade, s.exterior_grade, s.final_grade
from mes_level2_iface.dbo.iv iv
left join mes_main.dbo.assembly_status s on s.serial_nbr = iv.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
where 1=1" + And("iv.wks_visit_date", ">=", bt) + And("iv.wks_visit_date", "<=", et) + And("w.area_code", "=", workshop) + AndIn("s.workorder", workorder) + @"
order by iv.wks_visit_date";
        }

        /// <summary>
        /// 成品线位：组件最后一次过站的工序与时间，及其托盘、柜号与托盘状态；stations 按该工序筛选（逗号分隔）。
        /// </summary>
        public string FinishProductLinePositionsSql(string area_code, string sale_order, string stations, string WorkOrder, string Container, string Palletnbr, string Serialnbr)
        {
            // The latest visit date per serial is found first and then joined back to get that
            // visit's workstation. If two visits share the same latest time, the component appears
            // once for each of them.
            return @"select s.serial_nbr, s.workorder, w.sale_order, w.area_code, s.pallet_nbr, cp.containerno, c.process_code, p.descriptions as process_desc, lv.wks_visit_date, s.final_grade, pp.pallet_status
from mes_main.dbo.assembly_status s
join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join (select serial_nbr, max(wks_visit_date) as wks_visit_date from mes_main.dbo.trace_workstation_visit group by serial_nbr) lv on lv.serial_nbr = s.serial_nbr
left join mes_main.dbo.trace_workstation_visit v on v.serial_nbr = lv.serial_nbr and v.wks_visit_date = lv.wks_visit_date
left join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
left join mes_main.dbo.df_processes p on p.process_code = c.process_code
left join mes_main.dbo.pack_pallets pp on pp.pallet_nbr = s.pallet_nbr
left join wh.dbo.tcontainerpallet cp on cp.palletno = s.pallet_nbr
where 1=1" + And("w.area_code", "=", area_code) + And("w.sale_order", "=", sale_order) + AndIn("c.process_code", stations) + AndIn("s.workorder", WorkOrder)
                + AndIn("cp.containerno", Container) + AndIn("s.pallet_nbr", Palletnbr) + AndIn("s.serial_nbr", Serialnbr) + @"
order by s.serial_nbr";
        }
    }
}
