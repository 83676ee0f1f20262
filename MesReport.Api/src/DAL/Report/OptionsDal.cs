/*
 * Returns the option report rows built by ReportDal.OptionReportSql, running the query in a
 * mesModel context opened and disposed for each call.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL;
using Warehouse.Models;

namespace Warehouse.DAL.Report
{
    public class OptionsDal
    {
        public List<object> OptionReport()
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                string sql = dal.OptionReportSql();
                var a = db.DynamicListFromSql(sql);
                return a.ToList();
            }
        }
    }
}
