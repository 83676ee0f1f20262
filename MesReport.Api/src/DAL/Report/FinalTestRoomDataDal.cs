/*
 * Runs the final test room data report. ReportDal builds the SQL from the time range, workshop and
 * work order, and a mesModel opened for the call executes it into dynamic rows.
 */
using SelvaNor.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class FinalTestRoomDataDal
    {
        public List<Object> FinalTestRoomData(string bt, string et, string workshop, string workorder)
        {
            using (mesModel dao = new mesModel())
            {
                ReportDal reportDal = new ReportDal();

                string sql = reportDal.FinalTestRoomDataSql(bt, et, workshop, workorder);
                return dao.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
