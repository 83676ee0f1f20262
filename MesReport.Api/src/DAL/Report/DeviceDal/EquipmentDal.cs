/*
 * Returns equipment rows for a time range, workshop, station and machine. ReportDal.EquipmentSql
 * builds the SQL, and it runs on a new mesModel context.
 */
using System.Collections.Generic;
using System.Linq;
using SelvaNor.DAL;
namespace Warehouse.DAL.Report.DeviceDal
{
    public class EquipmentDal
    {
        public List<dynamic> Equipment(string bt, string et,string workshop,string station,string machine)
        {
            using (var db = new mesModel())
            {
                ReportDal reportDal = new ReportDal();

                string sql = reportDal.EquipmentSql(bt,et, workshop, station,machine);
                return db.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
