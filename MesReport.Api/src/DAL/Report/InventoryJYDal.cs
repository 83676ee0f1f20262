/*
 * Runs two inventory reports with the same location and stock filters. InventoryJY and
 * InventoryDetailedJY each ask ReportDal for their own SQL text, then execute it on a mesModel
 * opened for that call and return the rows.
 */
using SelvaNor.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class InventoryJYDal
    {
        public List<Object> InventoryJY(string locationname, string name)
        {
            using (mesModel dao = new mesModel())
            {
                ReportDal reportDal = new ReportDal();

                string sql = reportDal.InventoryJYSql(locationname, name);
                return dao.DynamicListFromSql(sql).ToList();
            }
        }

        public List<Object> InventoryDetailedJY(string locationname, string name)
        {
            using (mesModel dao = new mesModel())
            {
                ReportDal reportDal = new ReportDal();

                string sql = reportDal.InventoryDetailedbJYSql(locationname, name);
                return dao.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
