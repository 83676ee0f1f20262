/*
 * Runs material traceability reports. Both methods pass every filter to ReportDal to build the SQL
 * and return its rows unchanged, each in its own mesModel context. MaterialTraceabilityNew filters
 * by workstation id instead of description and adds series, sale order, work order and material
 * code.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL;
using Warehouse.Models;

namespace Warehouse.DAL.Report
{
    public class MaterialTraceabilityDal
    {
        public List<object> MaterialTraceability(string lot_nbr, string orig_batch_nbr, string serial_nbr, string bt, string et, string wks_desc, string area_code)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                string sql = dal.MaterialTraceabilitySql(lot_nbr, orig_batch_nbr, serial_nbr, bt, et, wks_desc, area_code);
                var a = db.DynamicListFromSql(sql);
                return a.ToList();
            }
        }

        public List<dynamic> MaterialTraceabilityNew(string childBatches, string orig_batch_nbr, string serial_nbr, string bt, string et, string wks_id, string area_code, string Seriers,string so,string wo,string material_code)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                // All the arguments are strings, so passing two of them in the wrong order would
                // still compile and would apply the wrong filters.
                string sql = dal.MaterialTraceabilityNewSql(childBatches, orig_batch_nbr, serial_nbr, bt, et, wks_id, area_code, Seriers, so, wo, material_code);
                var a = db.DynamicListFromSql(sql);
                return a.ToList();
            }
        }
    }
}
