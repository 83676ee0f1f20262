/*
 * Fetches operator quality report rows. All six filters go to ReportDal.OperatorQualitySql, and
 * the resulting SQL runs in a mesModel context opened for this call.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL;
using Warehouse.Models;

namespace Warehouse.DAL.Report
{
    public class OperatorQualityDal
    {
        public List<dynamic> OperatorQuality(string worker, string wt, string bt, string et,string worklclass, string Nicker)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                string sql = dal.OperatorQualitySql(worker, wt, bt, et, worklclass, Nicker);
                var a = db.DynamicListFromSql(sql);
                return a.ToList();
            }
        }
    }
}
