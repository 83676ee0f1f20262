/*
 * Reads QC inspection visits from qc_visit. One query lists distinct operators, and the other
 * returns visit rows filtered by the model's fields, joined to assembly status, work order and
 * workstation data, newest first. Each method opens and disposes its own mesModel.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report.ComponentControlRecordDal
{
    public class ComponentControlRecordDal
    {
        public List<dynamic> QueryOperator()
        {
            using (var db = new mesModel())
            {
                // Lists each operator name once, taken from the inspection visits.
                string sql = $@"select distinct operator from qc_visit";
                return db.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 组件管控记录：QC 记录，按工单、托盘、组件（控制器拼好的引号列表）、时间、车间与操作员筛选。
        /// </summary>
        public List<dynamic> QueryInfo(Warehouse.WebApi.Model.ComponentControlRecord model)
        {
            using (var db = new mesModel())
            {
                // Collects the parameter values that the filter fragments below refer to by name.
                var ps = new Dictionary<string, object>();
                var where = ps.AndIn("s.workorder", "wo", model.WorkOrder) + ps.And("s.pallet_nbr", "=", "pallet", model.PalletNum)
                    + ps.AndIn("q.serial_nbr", "sn", SqlParameters.Unquote(model.SerialNum)) + ps.And("q.create_date", ">=", "bt", model.TestTimeBegin)
                    + ps.And("q.create_date", "<=", "et", model.TestTimeEnd) + ps.And("w.area_code", "=", "area", model.WorkShop) + ps.AndIn("q.operator", "op", model.Operator);
                // Left joins keep visits that lack an assembly, work order or workstation row,
                // with those columns null; 1=1 gives the appended fragment a fixed condition to
                // follow.
                string sql = @"select q.serial_nbr, s.workorder, w.sale_order, s.pallet_nbr, q.wks_id, c.wks_desc, q.visit_type, q.serial_status, q.exterior_grade, q.el_grade,
  q.changeNumber, q.changeLot, q.operator, q.mendingoperator, q.create_date
from mes_main.dbo.qc_visit q
left join mes_main.dbo.assembly_status s on s.serial_nbr = q.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.config_workstation c on c.wks_id = q.wks_id
where 1=1" + where + @"
order by q.create_date desc";
                // Passing ps with the SQL binds the names used in the where fragment.
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }
    }
}
