/*
 * Builds the text of quality report queries and returns it without running it; the caller executes
 * it. Each method starts from a fixed select and appends filter fragments from the And and AndIn
 * helpers after a where clause, so callers shape the result only through the arguments. Where two
 * parts of one query must cover the same rows, the filter fragment is built once and placed in
 * both. Rates and percentages are computed in the database, cast to numeric(20,2), and guarded so
 * that a zero base gives 0 instead of a division error.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelvaNor.DAL
{
    public partial class ReportDal
    {
        /// <summary>
        /// 碎板率：碎片导入记录中各机台的投入电池片数、碎片合计与碎片率（‰），按机台、车间与班次日期筛选。
        /// </summary>
        public string FragmentationSql(string machine, string workshop, string bt, string et)
        {
            // One row per machine and area pair. The rate is per mille: defects times 1000 over
            // cells input, so 3 defects in 2000 cells gives 1.50. When a pair's input sums to 0,
            // the case returns 0 instead of dividing.
            return @"select f.WksId, f.AreaCode, sum(f.CellInput) as CellInput, sum(f.TotalDefect) as TotalDefect,
  case when sum(f.CellInput) > 0 then cast(round(sum(f.TotalDefect) * 1000.0 / sum(f.CellInput), 2) as numeric(20,2)) else 0 end as rate
from mes_main.dbo.defect_fragment_import f
where 1=1" + And("f.WksId", "=", machine) + And("f.AreaCode", "=", workshop) + And("f.ShiftDate", ">=", bt) + And("f.ShiftDate", "<=", et) + @"
group by f.WksId, f.AreaCode
order by f.AreaCode, f.WksId";
        }

        /// <summary>
        /// 员工产量：各员工（过站操作员）的焊接（M10）、叠层（M15）、层压后检（N40）、装框（M45）数量与改片（QC 修补）数量；
        /// worker、Nicker 是控制器拼好的引号列表，wt 为班次，worklclass 为班组。
        /// </summary>
        public string OperatorQualitySql(string worker, string wt, string bt, string et, string worklclass, string Nicker)
        {
            // These date and shift conditions are spliced only into the workstation-visit branch
            // below. The mending branch filters on q.create_date and has no shift condition, so a
            // shift filter never removes mending counts.
            var time = And("v.wks_visit_date", ">=", bt) + And("v.wks_visit_date", "<=", et) + And("v.shift_type", "=", wt);
            // Each visit row carries a 1 in at most one process column: M10, M15, N40 or M45. A
            // visit at any other process adds an all-zero row, which can still make its operator
            // appear with zero totals. Mending rows add 1 to the mend column only. Summing the
            // union per operator gives the counts. Because df_user is left joined, a nickname or
            // shift_code condition cannot hold for an operator with no user row, since those
            // columns are then null.
            return @"select o.operator as 工号, isnull(u.nickname, '') as 姓名, isnull(u.shift_code, '') as 班组,
  isnull(sum(o.m10), 0) as 焊接数量, isnull(sum(o.m15), 0) as 叠层数量, isnull(sum(o.n40), 0) as 层压后检数量, isnull(sum(o.mend), 0) as 改片数量, isnull(sum(o.m45), 0) as 装框数量
from (
    select v.operator, case when c.process_code = 'M10' then 1 else 0 end as m10, case when c.process_code = 'M15' then 1 else 0 end as m15,
      case when c.process_code = 'N40' then 1 else 0 end as n40, case when c.process_code = 'M45' then 1 else 0 end as m45, 0 as mend
    from mes_main.dbo.trace_workstation_visit v
    join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
    where isnull(v.operator, '') <> ''" + time + @"
    union all
    select q.mendingoperator, 0, 0, 0, 0, 1
    from mes_main.dbo.qc_visit q
    where isnull(q.mendingoperator, '') <> ''" + And("q.create_date", ">=", bt) + And("q.create_date", "<=", et) + @"
) o
left join mes_auth.dbo.df_user u on u.username = o.operator
where 1=1" + AndIn("o.operator", worker) + AndIn("u.nickname", Nicker) + And("u.shift_code", "=", worklclass) + @"
group by o.operator, u.nickname, u.shift_code
order by o.operator";
        }

        /// <summary>报表可选的工序（启用的）。</summary>
        public string OptionReportSql()
        {
            // Ordered by process_seq so the options follow the process order, with process_code
            // breaking ties.
            return "select process_code, descriptions from mes_main.dbo.df_processes where active_flag = 1 order by process_seq, process_code";
        }

        /// <summary>
        /// 生产成品判定站滞留：最后一次过站在该工序（station）的组件，及其滞留时长（小时，至今）；time 为最短滞留时长（小时）。
        /// </summary>
        public string ProductionComponentSql(string workshop, List<string> workorder, string station, string serial, string time, string bt, string et)
        {
            // time is read as decimal hours with the current culture and turned into whole minutes
            // by truncation. So 1.5 gives 90 and 0.75 gives 45, while 0.01 gives 0. A value that
            // is empty or not numeric adds no stay condition at all.
            var stay = decimal.TryParse(time, out var hours) ? " and datediff(minute, lv.wks_visit_date, getdate()) >= " + ((int)(hours * 60)).ToString() : "";
            // lv holds each serial's latest visit time. Joining back on serial and time recovers
            // that visit's station, so the station filter means the process of the last visit. If
            // two visits share the latest time, the serial appears twice. The stay is minutes
            // divided by 60, so 150 minutes shows as 2.50. bt and et bound that last visit, not
            // any earlier one.
            return @"select a.descriptions as area_desc, s.workorder, s.serial_nbr, s.final_grade, p.descriptions as station_desc, c.wks_desc,
  cast(round(datediff(minute, lv.wks_visit_date, getdate()) / 60.0, 2) as numeric(20,2)) as Serial_Stay_Time, p.descriptions, lv.wks_visit_date
from (select serial_nbr, max(wks_visit_date) as wks_visit_date from mes_main.dbo.trace_workstation_visit group by serial_nbr) lv
join mes_main.dbo.trace_workstation_visit v on v.serial_nbr = lv.serial_nbr and v.wks_visit_date = lv.wks_visit_date
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
join mes_main.dbo.assembly_status s on s.serial_nbr = lv.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.df_areas a on a.area_code = w.area_code
left join mes_main.dbo.df_processes p on p.process_code = c.process_code
where 1=1" + And("w.area_code", "=", workshop) + AndIn("s.workorder", workorder) + And("c.process_code", "=", station) + AndIn("s.serial_nbr", serial)
                + And("lv.wks_visit_date", ">=", bt) + And("lv.wks_visit_date", "<=", et) + stay + @"
order by lv.wks_visit_date";
        }

        /// <summary>
        /// 每日跟单表：时段内 IV 测试的组件（或给定托盘中的组件）的测试值、EL 机台、电池片厂家、托盘、订单与客户。
        /// </summary>
        public string VelriBexSql(string bt, string et, string PalletLot)
        {
            // ctm is pmax times 100 over the cell power times the product's cell count, with 'W'
            // stripped from the attribute. For example, pmax 400 with "5.6W" and 72 cells gives
            // 400·100/403.2 = 99.21. It is null when pmax or the attribute is missing or the cell
            // count is 0 or null. The where on iv.serial_nbr turns the iv left join into a
            // required match. A serial with several iv rows or several CELL lots appears once per
            // combination.
            return @"select iv.wks_visit_date, s.serial_nbr, s.workorder, isnull(iv.wks_id, '') as ivwks_id, iv.env_temp, iv.sun_ref, iv.ff, iv.eff, iv.isc, iv.ipm, iv.voc, iv.vpm, iv.surf_temp,
  ca.attr_value, case when iv.pmax is null or ca.attr_value is null or isnull(cast(p.cell_qty as float), 0) = 0 then null else cast(round(iv.pmax * 100.0 / (cast(replace(ca.attr_value, 'W', '') as float) * cast(p.cell_qty as float)), 2) as numeric(20,2)) end as ctm, iv.rs, iv.rsh,
  l.supplier_code as cell_supplier_code, s.serial_status, el.wks_id as elwks_id, null as ivfile_path, s.pallet_nbr, s.final_grade, null as cir_no,
  isnull(w.sale_order, '') as sale_order_no, isnull(s.power_grade, '') as power_grade, isnull(w.sale_order, '') as contract_no, isnull(w.customer, '') as customer_name
from mes_main.dbo.assembly_status s
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = s.serial_nbr
left join (select serial_nbr, max(wks_id) as wks_id from mes_level2_iface.dbo.el group by serial_nbr) el on el.serial_nbr = s.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.config_products p on p.product_code = w.product_code
left join mes_main.dbo.trace_componnet_lot l on l.serial_nbr = s.serial_nbr and l.part_type = 'CELL'
left join mes_main.dbo.config_mat_cell_attr ca on ca.part_nbr = l.part_nbr and ca.lot_nbr = l.lot_nbr and ca.attr_code = 'cell_uop'
where iv.serial_nbr is not null" + And("iv.wks_visit_date", ">=", bt) + And("iv.wks_visit_date", "<=", et) + AndIn("s.pallet_nbr", PalletLot) + @"
order by iv.wks_visit_date";
        }

        /// <summary>升档率：工单时段内 IV 测试的组件按功率档计数（name 为功率档，grade 为占比 %）。</summary>
        public string UpshiftSql(string wo, string bt, string et) => UpshiftSql(new List<string> { wo }, bt, et);

        /// <summary>升档率：工单时段内 IV 测试的组件按功率档计数（name 为功率档，grade 为占比 %）。</summary>
        public string UpshiftSql(List<string> wo, string bt, string et)
        {
            // The same fragment filters both the outer rows and the denominator subquery below.
            // Its aliases s and iv are reused inside that subquery so the fragment fits both
            // places, and each share is taken of exactly the same set.
            var where = AndIn("s.workorder", wo) + And("iv.wks_visit_date", ">=", bt) + And("iv.wks_visit_date", "<=", et);
            // grade is a grade's count over the total, so 30 of 120 gives 25.00. With no matching
            // rows there are no groups, so the subquery divisor is never used. A null power_grade
            // is shown as an empty name. A serial with several iv rows in range counts once per
            // row, in both the count and the total.
            return @"select isnull(s.power_grade, '') as name, count(*) as num,
  cast(round(count(*) * 100.0 / (select count(*) from mes_main.dbo.assembly_status s join mes_level2_iface.dbo.iv iv on iv.serial_nbr = s.serial_nbr where 1=1" + where + @"), 2) as numeric(20,2)) as grade
from mes_main.dbo.assembly_status s
join mes_level2_iface.dbo.iv iv on iv.serial_nbr = s.serial_nbr
where 1=1" + where + @"
group by s.power_grade
order by s.power_grade";
        }

        /// <summary>
        /// 投入产出明细：时段内过该工序（field 为工序代码）站点的组件。
        /// </summary>
        public string ProduincSql(string workshop, string workorder, string saleorder, string bt, string et, string field)
        {
            // One row per visit, so a serial that passes the process several times appears several
            // times. The workshop filter uses the workstation's area, not the work order's.
            // Conditions on s.workorder or w.sale_order drop visits whose serial has no matching
            // status or order row.
            return @"select v.serial_nbr, s.workorder, w.sale_order, c.process_code, v.wks_id, c.wks_desc, v.wks_visit_date, s.final_grade
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
left join mes_main.dbo.assembly_status s on s.serial_nbr = v.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
where 1=1" + And("c.area_code", "=", workshop) + AndIn("s.workorder", workorder) + And("w.sale_order", "=", saleorder) + And("v.wks_visit_date", ">=", bt) + And("v.wks_visit_date", "<=", et) + And("c.process_code", "=", field) + @"
order by v.wks_visit_date";
        }

        /// <summary>
        /// 一次合格率（按月逐日，该月每天一行，没有数据的天为 0）：EL 测试数与 Q2 数、终检（QC）数与 Q0/Q2/Q3 数，EL 一次合格率与终检成品率（%）。time 为 yyyy-MM。
        /// </summary>
        public string FirstPassYieldSql(string workshop, string time)
        {
            // Values of 7 or more characters, such as yyyy/MM/dd, are cut to their first seven
            // characters, and slashes become dashes, giving yyyy-MM. Shorter values, including
            // null, pass through unchanged.
            var month = (time ?? "").Length >= 7 ? time.Substring(0, 7).Replace('/', '-') : time;
            // The same area fragment goes into both the EL and the QC subquery. Each of them left
            // joins config_workstation as c, so it tests the area of the station that made the
            // record.
            var area = And("c.area_code", "=", workshop);
            // ParseExact throws if month is null or not in yyyy-MM form, so a bad time stops the
            // query from being built at all.
            var first = System.DateTime.ParseExact(month + "-01", "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // One literal select per day, joined by union all: 30 for a 30-day month, and 29 for a
            // leap-year February. The quoted '/' keeps slashes whatever the culture's date
            // separator is. The result then matches convert style 111, which the subqueries use as
            // their join key.
            var days = string.Join(" union all ", Enumerable.Range(0, System.DateTime.DaysInMonth(first.Year, first.Month)).Select(i => "select " + Q(first.AddDays(i).ToString("yyyy'/'MM'/'dd")) + " as datetimes"));
            // firstpass is EL tests minus Q2 over all EL tests, so 200 tests with 6 Q2 gives
            // 97.00. productpass is Q0 over all final inspections. The subqueries keep only
            // records whose style-120 yyyy-mm prefix equals month. Days with no records get 0 from
            // the isnull defaults.
            return @"select d.datetimes, isnull(e.allelqty, 0) as allelqty, isnull(e.elq2qty, 0) as elq2qty,
  isnull(q.allfqcqty, 0) as allfqcqty, isnull(q.q0fqcqty, 0) as q0fqcqty, isnull(q.q2fqcqty, 0) as q2fqcqty, isnull(q.q3fqcqty, 0) as q3fqcqty,
  case when isnull(e.allelqty, 0) = 0 then 0 else cast(round((e.allelqty - e.elq2qty) * 100.0 / e.allelqty, 2) as numeric(20,2)) end as firstpass,
  case when isnull(q.allfqcqty, 0) = 0 then 0 else cast(round(q.q0fqcqty * 100.0 / q.allfqcqty, 2) as numeric(20,2)) end as productpass
from (" + days + @") d
left join (
    select convert(varchar(10), el.wks_visit_date, 111) as datetimes, count(*) as allelqty, count(case when el.el_grade = 'Q2' then 1 end) as elq2qty
    from mes_level2_iface.dbo.el el
    left join mes_main.dbo.config_workstation c on c.wks_id = el.wks_id
    where convert(varchar(7), el.wks_visit_date, 120) = " + Q(month) + area + @"
    group by convert(varchar(10), el.wks_visit_date, 111)
) e on e.datetimes = d.datetimes
left join (
    select convert(varchar(10), qv.create_date, 111) as datetimes, count(*) as allfqcqty, count(case when qv.exterior_grade = 'Q0' then 1 end) as q0fqcqty,
      count(case when qv.exterior_grade = 'Q2' then 1 end) as q2fqcqty, count(case when qv.exterior_grade = 'Q3' then 1 end) as q3fqcqty
    from mes_main.dbo.qc_visit qv
    left join mes_main.dbo.config_workstation c on c.wks_id = qv.wks_id
    where convert(varchar(7), qv.create_date, 120) = " + Q(month) + area + @"
    group by convert(varchar(10), qv.create_date, 111)
) q on q.datetimes = d.datetimes
order by d.datetimes";
        }

        /// <summary>线位：订单、工单组件不良的位置与次数。</summary>
        public string LinePositionsSql(string sale_order, string workorder)
        {
            // One row per defect position with its count, most frequent first, with ties ordered
            // by position. Defects with an empty or null position are left out.
            return @"select d.defect_position, count(*) as qty
from mes_main.dbo.defects d
join mes_main.dbo.assembly_status s on s.serial_nbr = d.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
where isnull(d.defect_position, '') <> ''" + And("w.sale_order", "=", sale_order) + AndIn("s.workorder", workorder) + @"
group by d.defect_position
order by qty desc, d.defect_position";
        }

        /// <summary>不良位置（defect_position，逗号分隔的电池片位置），按产品、机台与不良时间筛选。</summary>
        public string GetDefectPositions(Warehouse.Models.SearchModel.SearchModel search)
        {
            // Returns one row per defect with the position text unsplit and in no set order. When
            // search is null, the null-conditional passes null for every filter value.
            return @"select d.defect_position
from mes_main.dbo.defects d
join mes_main.dbo.assembly_status s on s.serial_nbr = d.serial_nbr
where isnull(d.defect_position, '') <> ''" + And("s.product_code", "=", search?.ProductCode) + And("d.wks_id", "=", search?.Machine)
                + And("d.create_date", ">=", search?.StartDate) + And("d.create_date", "<=", search?.EndDate);
        }

        /// <summary>产品及其电池片数量。</summary>
        public string GetProductList()
        {
            return "select product_code, cell_qty, mod_spec_desc from mes_main.dbo.config_products order by product_code";
        }

        /// <summary>
        /// 质量统计（按日、线别、工单与问题）：QC 报检的组件数、外观 A2 的组件数与 A2 率，各不良类型的块数与比例，与评审后最终等级为 A1 的 A2 组件数。
        /// </summary>
        public string QualitySql(string wo, string serialnum, string bt, string et)
        {
            // Built once and used in both subqueries below. Both alias qc_visit as q and
            // assembly_status as s, so the totals and the per-type counts come from the same QC
            // records.
            var where = AndIn("s.workorder", wo) + AndIn("q.serial_nbr", serialnum) + And("q.create_date", ">=", bt) + And("q.create_date", "<=", et);
            // t counts distinct serials per day, line, customer, work order and product. d counts
            // distinct serials per defect type per day, line and work order. Joining them repeats
            // each t row once per defect type. A group with no defects keeps one row with an empty
            // type and 0. The A2 rate is A2 over inspected, so 5 of 200 gives 2.50%. Both sides
            // map a null line to '', so such rows still join. Defects are joined by serial only,
            // so a serial's defects count whenever they were recorded.
            return @"select t.日期, t.产线, t.订单客户名称, t.工单号, t.组件版型, t.报检数量, t.A2块数,
  concat(cast(case when t.报检数量 = 0 then 0 else t.A2块数 * 100.0 / t.报检数量 end as numeric(20,2)), '%') as 总A2率,
  isnull(d.defect_type_desc, '') as 问题明细, isnull(d.qty, 0) as 块数,
  concat(cast(case when t.报检数量 = 0 then 0 else isnull(d.qty, 0) * 100.0 / t.报检数量 end as numeric(20,2)), '%') as 问题比例, t.评审走A1
from (
    select convert(varchar(10), q.create_date, 120) as 日期, isnull(c.line_id, '') as 产线, isnull(w.customer, '') as 订单客户名称, s.workorder as 工单号, isnull(w.product_code, '') as 组件版型,
      count(distinct q.serial_nbr) as 报检数量, count(distinct case when q.exterior_grade = 'A2' then q.serial_nbr end) as A2块数,
      count(distinct case when q.exterior_grade = 'A2' and s.final_grade = 'A1' then q.serial_nbr end) as 评审走A1
    from mes_main.dbo.qc_visit q
    join mes_main.dbo.assembly_status s on s.serial_nbr = q.serial_nbr
    left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
    left join mes_main.dbo.config_workstation c on c.wks_id = q.wks_id
    where 1=1" + where + @"
    group by convert(varchar(10), q.create_date, 120), c.line_id, w.customer, s.workorder, w.product_code
) t
left join (
    select convert(varchar(10), q.create_date, 120) as day, isnull(c.line_id, '') as line_id, s.workorder, dt.defect_type_desc, count(distinct q.serial_nbr) as qty
    from mes_main.dbo.qc_visit q
    join mes_main.dbo.assembly_status s on s.serial_nbr = q.serial_nbr
    left join mes_main.dbo.config_workstation c on c.wks_id = q.wks_id
    join mes_main.dbo.defects df on df.serial_nbr = q.serial_nbr
    join mes_main.dbo.config_defect_type dt on dt.defect_type_id = df.defect_type_id
    where 1=1" + where + @"
    group by convert(varchar(10), q.create_date, 120), c.line_id, s.workorder, dt.defect_type_desc
) d on d.day = t.日期 and d.line_id = t.产线 and d.workorder = t.工单号
order by t.日期, t.产线, t.工单号, 块数 desc";
        }

        /// <summary>质量统计汇总：时段内 QC 报检组件的各不良类型的块数。</summary>
        public string QualitySql2(string wo, string serialnum, string bt, string et)
        {
            // Serials inspected without any defect row are left out by the inner joins. A serial
            // counts once per defect type, but it can count under several types.
            return @"select dt.defect_type_desc as 问题明细, count(distinct q.serial_nbr) as 块数
from mes_main.dbo.qc_visit q
join mes_main.dbo.assembly_status s on s.serial_nbr = q.serial_nbr
join mes_main.dbo.defects df on df.serial_nbr = q.serial_nbr
join mes_main.dbo.config_defect_type dt on dt.defect_type_id = df.defect_type_id
where 1=1" + AndIn("s.workorder", wo) + AndIn("q.serial_nbr", serialnum) + And("q.create_date", ">=", bt) + And("q.create_date", "<=", et) + @"
group by dt.defect_type_desc
order by 块数 desc";
        }

        /// <summary>
        /// 质量明细：QC 报检的组件及其不良；flag 为外观等级，workerorderdetail 为工单，defecttype 为不良类型名称。
        /// </summary>
        public string QualitySql3(string flag, string serialnum, string bt, string et, string workerorderdetail, string defecttype)
        {
            // Left joins keep inspected serials without defects, with an empty type. A defecttype
            // condition on dt removes those rows. A serial yields one row per QC record per
            // defect.
            return @"select q.serial_nbr, s.workorder, isnull(dt.defect_type_desc, '') as defecttype, q.create_date, isnull(df.defect_position, '') as defect_position
from mes_main.dbo.qc_visit q
join mes_main.dbo.assembly_status s on s.serial_nbr = q.serial_nbr
left join mes_main.dbo.defects df on df.serial_nbr = q.serial_nbr
left join mes_main.dbo.config_defect_type dt on dt.defect_type_id = df.defect_type_id
where 1=1" + And("q.exterior_grade", "=", flag) + AndIn("q.serial_nbr", serialnum) + And("q.create_date", ">=", bt) + And("q.create_date", "<=", et)
                + And("s.workorder", "=", workerorderdetail) + And("dt.defect_type_desc", "=", defecttype) + @"
order by q.create_date";
        }
    }
}
