/*
 * Returns upshift-rate rows for a single work order or a list of them. Both overloads build the
 * SQL with the matching UpshiftSql overload and run it inside a mesModel context that is disposed
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using SelvaNor.DAL;
using One;
using System.Data.SqlClient;

namespace Warehouse.DAL.YL
{
    public class UpshiftRateDal
    {
        public List<dynamic> Upshift(string wo, string bt, string et)
        {
            using (mesModel context = new mesModel())
            {
                var _reportdal = new ReportDal();
                string sql = _reportdal.UpshiftSql(wo, bt, et);
                return context.DynamicListFromSql(sql).ToList();
            }
        }
        /// <summary>
        /// The list overload lets a caller pass several work orders in one query.
        /// </summary>
        public List<dynamic> Upshift(List<string> wo, string bt, string et)
        {
            using (mesModel context = new mesModel())
            {
                var _reportdal = new ReportDal();
                string sql = _reportdal.UpshiftSql(wo, bt, et);
                return context.DynamicListFromSql(sql).ToList();
            }
        }
	}
}
