/*
 * Runs the daily station capacity query for a workshop, station, year and month. ReportDal builds
 * the SQL text, and a mesModel opened for the call executes it and returns dynamic rows.
 */
using SelvaNor.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class CurEverydayStationCapacityDal
    {
        public List<Object> CurEverydayStationCapacity(string workshop, string station , string year,string month)
        {
            using (mesModel dao = new mesModel())
            {
                ReportDal reportDal = new ReportDal();

                string sql = reportDal.CurEverydayStationCapacitySql(workshop,station, year, month);

                return dao.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
