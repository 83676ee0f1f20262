/*
 * Builds one row per filtered work order. The inner query x counts, per work order, its serials,
 * the serials on pallets, the A-grade palletised ones, scrapped ones, distinct serials with
 * defects, rework at M10 and M15, and quantity stocked in. Block o totals the same kind of figures
 * per sale order. g and v flatten grade counts and process pass counts into "key:qty" lists. The
 * outer select turns the counts into two-decimal percentages and gives 0 whenever the divisor is
 * 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 工单结批明细：每个工单一行，前 20 列依次为订单号、订单数量、订单成品数、入库总数、订单进度、部门、工单号、工单日期、组件型号、
    /// 工单数量、生码数量、成品数、进度、入库数、入库率、串返率、叠返率、报废、成品率、直通率（比率为 %），
    /// 另有 workorder_grade（各最终等级的数量）与 workorder_wks（各工序过站数）。
    /// </summary>
    public class WorkOrderBatchDal
    {
        /// <summary>
        /// workOrder may be a quoted or plain comma list. workTimeBegin and workTimeEnd bound the
        /// work order's create_date.
        /// </summary>
        public List<object> WorkOrderBatchNew(string workShop, string sales, string workOrder, string workTimeBegin, string workTimeEnd)
        {
            var ps = new Dictionary<string, object>();
            // These conditions go only into x. Block o has no filter, so order_qty sums plan_qty
            // over every work order of the sale order, including work orders outside the filter.
            var where = ps.And("w.area_code", "=", "area", workShop) + ps.And("w.sale_order", "=", "so", sales)
                + ps.AndIn("w.workorder", "wo", SqlParameters.Unquote(workOrder)) + ps.And("w.create_date", ">=", "bt", workTimeBegin) + ps.And("w.create_date", "<=", "et", workTimeEnd);
            // For example, plan 100 with 80 palletised gives progress 80.00, and 200 serials with
            // 10 having defects gives first_pass_rate 95.00. good_qty matches any final_grade
            // containing "A". Stocked-in quantity sums pallet_qty of pallets with a stock-in log
            // status of 2, 3 or 4. Serials with no grade are listed under an empty name, for
            // example ":5".
            var sql = @"select x.sale_order, o.order_qty, o.order_finished, o.order_instock,
  case when o.order_qty = 0 then 0 else cast(round(o.order_finished * 100.0 / o.order_qty, 2) as numeric(20,2)) end as order_progress,
  x.area_desc, x.workorder, x.create_date, x.product_code, x.plan_qty, x.barcode_qty, x.finished_qty,
  case when x.plan_qty = 0 then 0 else cast(round(x.finished_qty * 100.0 / x.plan_qty, 2) as numeric(20,2)) end as progress,
  x.instock_qty,
  case when x.finished_qty = 0 then 0 else cast(round(x.instock_qty * 100.0 / x.finished_qty, 2) as numeric(20,2)) end as instock_rate,
  case when x.barcode_qty = 0 then 0 else cast(round(x.string_rework * 100.0 / x.barcode_qty, 2) as numeric(20,2)) end as string_rework_rate,
  case when x.barcode_qty = 0 then 0 else cast(round(x.layup_rework * 100.0 / x.barcode_qty, 2) as numeric(20,2)) end as layup_rework_rate,
  x.scrap_qty,
  case when x.finished_qty = 0 then 0 else cast(round(x.good_qty * 100.0 / x.finished_qty, 2) as numeric(20,2)) end as yield_rate,
  case when x.barcode_qty = 0 then 0 else cast(round((x.barcode_qty - x.defect_qty) * 100.0 / x.barcode_qty, 2) as numeric(20,2)) end as first_pass_rate,
  isnull(g.grades, '') as workorder_grade, isnull(v.passes, '') as workorder_wks
from (
    select w.sale_order, a.descriptions as area_desc, w.workorder, w.create_date, w.product_code, isnull(w.plan_qty, 0) as plan_qty,
      (select count(*) from mes_main.dbo.assembly_status s where s.workorder = w.workorder) as barcode_qty,
      (select count(*) from mes_main.dbo.assembly_status s where s.workorder = w.workorder and isnull(s.pallet_nbr, '') <> '') as finished_qty,
      (select count(*) from mes_main.dbo.assembly_status s where s.workorder = w.workorder and isnull(s.pallet_nbr, '') <> '' and s.final_grade like '%A%') as good_qty,
      (select count(*) from mes_main.dbo.assembly_status s where s.workorder = w.workorder and s.serial_status = 'S') as scrap_qty,
      (select count(distinct d.serial_nbr) from mes_main.dbo.defects d join mes_main.dbo.assembly_status s on s.serial_nbr = d.serial_nbr where s.workorder = w.workorder) as defect_qty,
      (select count(distinct q.serial_nbr) from mes_main.dbo.qc_visit q join mes_main.dbo.assembly_status s on s.serial_nbr = q.serial_nbr where s.workorder = w.workorder and q.ReworkPorcessCode = 'M10') as string_rework,
      (select count(distinct q.serial_nbr) from mes_main.dbo.qc_visit q join mes_main.dbo.assembly_status s on s.serial_nbr = q.serial_nbr where s.workorder = w.workorder and q.ReworkPorcessCode = 'M15') as layup_rework,
      isnull((select sum(p.pallet_qty) from mes_main.dbo.pack_pallets p where p.workorder = w.workorder
          and exists (select 1 from wh.dbo.tstockinlog i where i.palletno = p.pallet_nbr and i.status in (2, 3, 4))), 0) as instock_qty
    from mes_main.dbo.wo_mfg w
    left join mes_main.dbo.df_areas a on a.area_code = w.area_code
    where 1=1" + where + @"
) x
left join (
    select w.sale_order, sum(isnull(w.plan_qty, 0)) as order_qty,
      (select count(*) from mes_main.dbo.assembly_status s join mes_main.dbo.wo_mfg o on o.workorder = s.workorder where o.sale_order = w.sale_order and isnull(s.pallet_nbr, '') <> '') as order_finished,
      isnull((select sum(p.pallet_qty) from mes_main.dbo.pack_pallets p join mes_main.dbo.wo_mfg o on o.workorder = p.workorder where o.sale_order = w.sale_order
          and exists (select 1 from wh.dbo.tstockinlog i where i.palletno = p.pallet_nbr and i.status in (2, 3, 4))), 0) as order_instock
    from mes_main.dbo.wo_mfg w group by w.sale_order
) o on o.sale_order = x.sale_order
left join (
    select t.workorder, group_concat(concat(t.final_grade, ':', t.qty) order by t.final_grade separator ',') as grades
    from (select workorder, isnull(final_grade, '') as final_grade, count(*) as qty from mes_main.dbo.assembly_status group by workorder, isnull(final_grade, '')) t
    group by t.workorder
) g on g.workorder = x.workorder
left join (
    select t.workorder, group_concat(concat(t.process_code, ':', t.qty) order by t.process_code separator ',') as passes
    from (select s.workorder, c.process_code, count(distinct v.serial_nbr) as qty from mes_main.dbo.trace_workstation_visit v
        join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id join mes_main.dbo.assembly_status s on s.serial_nbr = v.serial_nbr group by s.workorder, c.process_code) t
    group by t.workorder
) v on v.workorder = x.workorder
order by x.sale_order, x.workorder";
            // Each row holds the columns of the outer select, in that order.
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }
    }
}
