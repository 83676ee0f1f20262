/*
 * Looks up material batch records for one work order or for a list of them, using SQL built by
 * ReportDal. GetMaterial lists the materials bound to a work order at one process with its own
 * parameterized query. Each call opens and disposes its own mesModel context.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL;
using Warehouse.Models;

namespace Warehouse.DAL.Report
{
    public class MaterialBatchNumberDal
    {
        public List<object> MaterialBatchNumber(string workorder)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                string sql = dal.MaterialBatchNumberSql(workorder);
                var a = db.DynamicListFromSql(sql);
                return a.ToList();
            }
        }

        /// <summary>
        /// This overload hands the whole list to ReportDal's list form of MaterialBatchNumberSql,
        /// so the SQL is run once for all the work orders.
        /// </summary>
        public List<object> MaterialBatchNumber(List<string> workorder)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                string sql = dal.MaterialBatchNumberSql(workorder);
                var a = db.DynamicListFromSql(sql);
                return a.ToList();
            }
        }

        /// <summary>
        /// 过站物料：工单在该工序（M10、M15 等）绑定物料的记录。
        /// </summary>
        public List<object> GetMaterial(string workorder, string process)
        {
            using (var db = new mesModel())
            {
                var sql = @"select WorkOrder, ProcessCode, PartType, PartDetail, LotNbr, AreaCode, Line, ShiftType, ChangeType, LogDate, LogTime
from mes_main.dbo.material_binding_log
where WorkOrder = @workorder and ProcessCode = @process
order by LogStamp";
                // Both values are sent as parameters rather than spliced into the text. A null
                // work order is sent as "", while a null process is passed as is. Rows are ordered
                // by LogStamp, so bindings come back in logged order.
                return db.DynamicListFromSql(sql, new Dictionary<string, object> { { "@workorder", workorder ?? "" }, { "@process", process } }).ToList();
            }
        }
    }
}
