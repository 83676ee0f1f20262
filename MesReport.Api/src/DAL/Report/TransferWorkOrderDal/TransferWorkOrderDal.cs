/*
 * Lists assemblies whose current work order differs from their previous one, with both orders'
 * sale orders, area, pallet and grades. Filters pass through parameter helpers instead of spliced
 * literals.
 */
using Apewer;
using SelvaNor.DAL;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Transactions;
namespace Warehouse.DAL.Report.TransferWorkOrderDal
{
    public class TransferWorkOrderDal
    {
        /// <summary>
        /// 转工单：原工单（ex_workorder）与现工单不同的组件，按现工单、托盘、组件（控制器拼好的引号列表）、更新时间与车间筛选。
        /// </summary>
        public System.Collections.Generic.List<object> QueryInfo(Warehouse.WebApi.Model.TransferWorkOrderModel model)
        {
            var ps = new System.Collections.Generic.Dictionary<string, object>();
            // Each helper returns a where fragment and records its value in ps under the given
            // name, so the values travel with the SQL. Unquote is applied to pallet and serial,
            // which arrive as a quoted list.
            var where = ps.AndIn("s.workorder", "wo", model.WorkOrder) + ps.AndIn("s.pallet_nbr", "pallet", SqlParameters.Unquote(model.PalletNum))
                + ps.AndIn("s.serial_nbr", "sn", SqlParameters.Unquote(model.SerialNum)) + ps.And("s.last_update", ">=", "bt", model.TestTimeBegin)
                + ps.And("s.last_update", "<=", "et", model.TestTimeEnd) + ps.And("w.area_code", "=", "area", model.WorkShop);
            // Two left joins to wo_mfg give current (w) and previous (e) order data. A workshop
            // filter on w.area_code drops rows with no current wo_mfg match. Newest updates come
            // first, with the serial breaking ties.
            var sql = @"select s.serial_nbr, s.ex_workorder, e.sale_order as ex_sale_order, s.workorder, w.sale_order, w.area_code, s.pallet_nbr, s.final_grade, s.power_grade, s.last_update
from mes_main.dbo.assembly_status s
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.wo_mfg e on e.workorder = s.ex_workorder
where isnull(s.ex_workorder, '') <> '' and s.ex_workorder <> s.workorder" + where + @"
order by s.last_update desc, s.serial_nbr";
            using (var db = new mesModel())
            {
                return System.Linq.Enumerable.ToList(db.DynamicListFromSql(sql, ps));
            }
        }
    }
}
