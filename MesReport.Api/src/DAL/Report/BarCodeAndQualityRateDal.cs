/*
 * Runs the barcode and quality-rate report. ReportDal.BarCodeAndQualityRateSql builds the SQL text
 * from the sales order, work order and station, and the text is then executed on a mesModel
 * context and returned as dynamic rows.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq;
using System.Web;
using System.Data.Entity;
using Newtonsoft.Json;
using One;
using System.Data.SqlClient;
using System.Data.Entity.Validation;

namespace Warehouse.DAL.Report
{
    public class BarCodeAndQualityRateDal
    {
        public List<dynamic> BarCodeAndQualityRate(string sale_order, string workorder, string station)
        {
                    using (mesModel model = new mesModel())
            {
                SelvaNor.DAL.ReportDal b = new SelvaNor.DAL.ReportDal();
                string s = b.BarCodeAndQualityRateSql(sale_order, workorder, station);
                // ToList reads all rows before the context is disposed.
                return model.DynamicListFromSql(s).ToList();
            }
        }
    }
}
