using Apewer;
using System.Data;
using Apewer.Web;
using Apewer.Extensions;


namespace Warehouse.DAL.ProductionPlanCheck
{
    public partial class ProductionPlanCheckDal
    {
        /// <summary>
        /// 获取每日生产计划表数据
        /// </summary>
        /// <param name="NightProductionPlan"></param>
        /// <returns></returns>
        public DataTable NightProductionPlanDT(dynamic NightProductionPlan)
        {
            // Because the argument is dynamic, the call to NightProductionPlanSql is bound at
            // runtime, so a mismatched argument fails here rather than at compile time.
            return dbhelp.ExecuteDataTable(NightProductionPlanSql(NightProductionPlan), null);
        }

    }
}
