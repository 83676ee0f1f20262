/*
 * Builds the reprint query SQL through ReportDal.ReprintSql and runs it on a new mesModel context,
 * returning the rows as objects; the two overloads differ only in taking a single work order or a
 * list of them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.BarcodeReprint
{
    public class BarcodeReprintDal
    {
        public List<object> Reprint(string wo, string sn, string bt, string et)
        {
            using (mesModel db = new mesModel())
            {
                SelvaNor.DAL.ReportDal reportDal = new SelvaNor.DAL.ReportDal();
                
                string sql = reportDal.ReprintSql(wo,sn, bt, et);
                // ToList runs inside the using block, so the rows are collected before the context
                // is disposed.
                return db.DynamicListFromSql(sql).ToList();
            }
        }
        public List<object> Reprint(List<string> wo, string sn, string bt, string et)
        {
            using (mesModel db = new mesModel())
            {
                SelvaNor.DAL.ReportDal reportDal = new SelvaNor.DAL.ReportDal();

                // The list is passed to the matching ReprintSql overload.
                string sql = reportDal.ReprintSql(wo, sn, bt, et);
                return db.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
