/*
 * Runs the inventory report for a location name and stock name. ReportDal builds the SQL, and a
 * mesModel opened for the call executes it into dynamic rows.
 */
using SelvaNor.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class InventoryDal
    {
        public List<Object> Inventory(string locationname, string name)
        {
            using (mesModel dao = new mesModel())
            {
                ReportDal reportDal = new ReportDal();

                string sql = reportDal.InventorySql(locationname, name);
                return dao.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
