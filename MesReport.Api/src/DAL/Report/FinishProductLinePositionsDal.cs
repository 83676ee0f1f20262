/*
 * Runs the finished product line position report. All seven filters (area, sale order, stations,
 * work order, container, pallet and serial) go to ReportDal, which builds the SQL, and a mesModel
 * opened for the call executes it into dynamic rows.
 */
using SelvaNor.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class FinishProductLinePositionsDal
    {
        public List<Object> FinishProductLinePositions(string area_code, string sale_order,string stations, string WorkOrder, string Container, string Palletnbr, string Serialnbr)
        {
            using (mesModel dao = new mesModel())
            {
                ReportDal reportDal = new ReportDal();

                string sql = reportDal.FinishProductLinePositionsSql( area_code,  sale_order,  stations,  WorkOrder,  Container,  Palletnbr,  Serialnbr);
                return dao.DynamicListFromSql(sql).ToList();
            }
        }
       
    }
}
