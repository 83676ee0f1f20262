/*
 * Runs the fragment rate report for a time range and area. ReportDal builds the SQL, and a
 * mesModel opened for the call executes it into dynamic rows.
 */
using SelvaNor.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class FragmentRateReportDal
    {
        public List<Object> FragmentRateReport(string bt, string et, string area)
        {
            using (mesModel dao = new mesModel())
            {
                ReportDal reportDal = new ReportDal();

                string sql = reportDal.FragmentRateReportSql(bt, et, area);
                return dao.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
