/*
 * Looks up after-sale detail rows for one serial number. A ReportDal instance builds the SQL text,
 * and a mesModel context runs it and returns the rows as dynamic objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Warehouse.DAL.AfterSaleDetail
{
    class AfterSaleDetailDal
    {
        public List<dynamic> QueryData(string SerialNum)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal reportdal = new SelvaNor.DAL.ReportDal();

                var sqlStr = reportdal.AfterSaleDetailSql(SerialNum);
                return db.DynamicListFromSql(sqlStr).ToList();
            }
                
        }
    }
}
