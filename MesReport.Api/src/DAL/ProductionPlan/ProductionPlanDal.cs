/*
 * Imports day-shift and night-shift production plans and reads monthly planned output for a
 * workshop, year and month. Each method gets its SQL text from ProductionPlanCheckDal, runs it on
 * a new mesModel context and returns the rows as dynamic objects. Calls share no state, and each
 * one opens and disposes its own context.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL.ProductionPlanCheck;

namespace Warehouse.DAL.ProductionPlan
{
    public class ProductionPlanDal
    {
        /// <summary>
        /// 导入白班生产计划
        /// </summary>
        public List<dynamic> InsertDayProductionPlan(dynamic DayProductionPlan)
        {
            using (var db = new mesModel())
            {
                ProductionPlanCheckDal productionPlanCheckDal = new ProductionPlanCheckDal();

                string sql = productionPlanCheckDal.DayProductionPlanSql(DayProductionPlan);

                // ToList reads every row while the context is still open, because the using block
                // disposes the context as soon as the method returns.
                return db.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 导入夜班生产计划
        /// </summary>
        public List<dynamic> InsertNightProductionPlan(dynamic NightProductionPlan)
        {
            using (var db = new mesModel())
            {
                ProductionPlanCheckDal productionPlanCheckDal = new ProductionPlanCheckDal();

                // Follows the same path as the day import. The shift is set only by which builder
                // method is called.
                string sql = productionPlanCheckDal.NightProductionPlanSql(NightProductionPlan);

                return db.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 查询白班月生产计划产量
        /// </summary>
        /// <returns></returns>
        public List<dynamic> SearchDayMonthPlan(string DayWorkshop, string Dayyear, string Daymonth)
        {
            using (var db = new mesModel())
            {
                ProductionPlanCheckDal productionPlanCheckDal = new ProductionPlanCheckDal();
                // The workshop, year and month strings are passed on unchanged, so any quoting or
                // checking happens in SearchDayMonthPlanSql.
                string sql = productionPlanCheckDal.SearchDayMonthPlanSql(DayWorkshop,Dayyear,Daymonth);

                return db.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 查询夜班月生产计划产量
        /// </summary>
        /// <returns></returns>
        public List<dynamic> SearchNightMonthPlan(string NightWorkshop, string Nightyear, string Nightmonth)
        {
            using (var db = new mesModel())
            {
                ProductionPlanCheckDal productionPlanCheckDal = new ProductionPlanCheckDal();
                string sql = productionPlanCheckDal.SearchNightMonthPlanSql(NightWorkshop, Nightyear, Nightmonth);

                return db.DynamicListFromSql(sql).ToList();
            }
        }
}
}
