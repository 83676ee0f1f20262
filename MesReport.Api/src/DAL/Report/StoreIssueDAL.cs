/*
 * Lists packaging material lots issued to work orders from mes_main.pack_material_lot. They are
 * filtered by an optional create-date range, part, work order and lot, and each part's description
 * is looked up in master_part.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 仓库发料：发到工单的物料批次（包装物料批次），按发料时间、料号、工单与批号筛选。
    /// </summary>
    public class StoreIssueDAL
    {
        public List<object> StoreIssue(string bt, string et, string part_nbr, string workorder, string lot_nbr)
        {
            var ps = new Dictionary<string, object>();
            var where = ps.And("m.create_date", ">=", "bt", bt) + ps.And("m.create_date", "<=", "et", et) + ps.And("m.part_nbr", "=", "part", part_nbr)
                + ps.And("m.workorder", "=", "wo", workorder) + ps.And("m.lot_nbr", "=", "lot", lot_nbr);
            // master_part is left-joined, so a lot whose part has no master record still appears
            // with a null description; rows come newest first.
            var sql = @"select m.workorder, m.part_nbr, p.descriptions, m.lot_nbr, m.supplier_lot, m.orig_batch_nbr, m.supplier_code, m.lot_qty, m.lot_qty_remaining, m.back_qty, m.uom,
  m.operator, m.wks_id, m.create_date
from mes_main.dbo.pack_material_lot m
left join mes_level4_iface.dbo.master_part p on p.bom_part_nbr = m.part_nbr
where 1=1" + where + @"
order by m.create_date desc";
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }
    }
}
