/*
 * Fetches batch pass-rate rows by running SQL that ReportDal builds from three filter strings, on
 * a short-lived mesModel context.
 */
using SelvaNor.DAL;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    public class CellBatchRateDal
    {
        /// <summary>
        /// 电池批次合格率
        /// </summary>
        /// <returns></returns>
        public List<dynamic> CellBatchRate(string sale_order, string workorder, string area_code)
        {
            using (var db = new mesModel())
            {
                ReportDal service = new ReportDal();
                // The three filters go into the SQL text itself, and the null argument below
                // passes no parameters.
                string strSql = service.CellBatchRateSql(sale_order, workorder,area_code);

                return db.DynamicListFromSql(strSql, null).ToList();
            }
        }
    }
}
