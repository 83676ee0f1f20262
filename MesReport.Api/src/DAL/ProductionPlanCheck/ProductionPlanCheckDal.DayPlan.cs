/*
 * Returns the day production plan as a DataTable by passing the SQL text from DayProductionPlanSql
 * to the shared dbhelp executor.
 */
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Security.Policy;

namespace Warehouse.DAL.ProductionPlanCheck
{
    public partial class ProductionPlanCheckDal
    {
        /// <summary>
        /// 查询当日生产计划
        /// </summary>
        public DataTable DayProductionPlanDT(dynamic DayProductionPlan)
        {
            // No parameters are passed, so values from DayProductionPlan reach the query only
            // through the generated SQL text.
            return dbhelp.ExecuteDataTable(DayProductionPlanSql(DayProductionPlan), null);
        }
    }
}
