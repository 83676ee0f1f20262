using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL;
using Warehouse.Models;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// Material batch number report, for one work order or for a list of them. Both overloads pass
    /// the input straight to ReportDal for the SQL.
    /// </summary>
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
    }
}
