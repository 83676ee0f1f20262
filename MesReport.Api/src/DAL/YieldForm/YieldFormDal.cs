/*
 * Runs the monthly yield report. YieldFormCheckDal builds the SQL for the given workshop, year and
 * month, and the rows are read through DynamicListFromSql on a mesModel context that is disposed
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL.YieldFormCheck;
using Warehouse.Models;

namespace Warehouse.DAL.YieldForm
{
    public class YieldFormDal
    {
        public List<dynamic> DayMonthFormInfo(string WorkShop, string MonthYear, string MonthMonth)
        {
            using (mesModel base_whReportDB = new mesModel())
            {
                YieldFormCheckDal YieldFormCheckDal = new YieldFormCheckDal();
                string sql = YieldFormCheckDal.MonthFormInfoSql(WorkShop, MonthYear, MonthMonth);
                return base_whReportDB.DynamicListFromSql(sql, null).ToList();
            }
        }
    }
}
