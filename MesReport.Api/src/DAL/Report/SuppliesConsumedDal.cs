/*
 * Builds one parameterised query that lists material use per work order. It returns one row for
 * each BOM part of a work order and each original batch drawn for that part. The sale order,
 * work-order list and workshop filters all test columns of wo_mfg, and a filter that is not given
 * adds no condition.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 物料消耗：工单 BOM 的每个物料与其领用批次的发料（SQJC）、使用（real_nbr）、消耗（使用与损坏之和）、来料不良（损坏，LLBL）与结余（JY）数量；
    /// 批次记录不分制程不良与报废，ZCBL、BF 为 0。
    /// </summary>
    public class SuppliesConsumedDal
    {
        public List<dynamic> SuppliesConsumed(string sale_order, string workorder, string workshop)
        {
            var ps = new Dictionary<string, object>();
            // Each helper adds a parameter and returns " and ..." only when its value is given.
            // For example, "'W1','W2'" becomes " and w.workorder in (@wo0,@wo1)", and a blank
            // workshop adds nothing.
            var where = ps.And("w.sale_order", "=", "so", sale_order) + ps.AndIn("w.workorder", "wo", SqlParameters.Unquote(workorder)) + ps.And("w.area_code", "=", "area", workshop);
            // The batch table is left-joined, so a part with several batches gives several rows. A
            // part with none gives one row with an empty batch and zero quantities. For example,
            // used 10 and damaged 2 gives real_nbr 10, LLBL 2 and consume 12.
            var sql = @"select isnull(a.descriptions, '') as workshop, isnull(w.OEMcustomer, '') as OEMcustomer, b.workorder, b.bom_part_nbr as part_nbr, isnull(b.part_type, '') as part_type,
  isnull(p.descriptions, '') as descriptions, isnull(b.is_primary, 0) as is_primary, isnull(b.primary_part, '') as primary_part, isnull(b.serial_requirement, '') as serial_requirement,
  isnull(b.uom, '') as uom, isnull(o.orig_batch_nbr, '') as orig_batch_nbr, isnull(o.originIssue_qty, 0) as SQJC, isnull(o.used_qty, 0) as real_nbr,
  isnull(o.used_qty, 0) + isnull(o.damage_qty, 0) as consume, isnull(o.damage_qty, 0) as LLBL, 0 as ZCBL, 0 as BF, isnull(o.surplus_qty, 0) as JY
from mes_main.dbo.config_bom_mfg b
join mes_main.dbo.wo_mfg w on w.workorder = b.workorder
left join mes_main.dbo.df_areas a on a.area_code = w.area_code
left join mes_level4_iface.dbo.master_part p on p.bom_part_nbr = b.bom_part_nbr
left join mes_main.dbo.batches_OriginBatches o on o.workorder = b.workorder and o.part_nbr = b.bom_part_nbr
where 1=1" + where + @"
order by b.workorder, b.part_type, b.bom_part_nbr, o.orig_batch_nbr";
            using (var db = new mesModel())
            {
                // ToList makes the result a List before the using block disposes the context.
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }
    }
}
