/*
 * Runs the daily packing completion report. Each overload asks ReportDal for the SQL text, one
 * with a single work order and one with a list of them, then executes it on a new mesModel and
 * returns the rows as objects.
 */
using SelvaNor.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class DayPackCompleteDal
    {
        public List<Object> DayPackComplete(string workshop, string workorder, string saleorder, string startData, string endData)
        {
            using (mesModel dao = new mesModel())
            {
                ReportDal reportDal = new ReportDal();

                string sql = reportDal.DayPackCompleteSql( workshop,  workorder,  saleorder,  startData,  endData);

                return dao.DynamicListFromSql(sql).ToList();
            }
        }
        /// <summary>
        /// Follows the same flow as the single work order overload. How the list turns into a
        /// condition is decided inside ReportDal.DayPackCompleteSql.
        /// </summary>
        public List<Object> DayPackComplete(string workshop, List<string> workorderList, string saleorder, string startData, string endData)
        {
            using (mesModel dao = new mesModel())
            {
                ReportDal reportDal = new ReportDal();

                string sql = reportDal.DayPackCompleteSql(workshop, workorderList, saleorder, startData, endData);

                return dao.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
