/*
 * Wraps three defect-statistics queries. Each method opens a mesModel context, asks ReportDal for
 * SQL built from its filters, runs it and copies the dynamic rows into a list before the context
 * is disposed. The methods differ only in which ReportDal builder they call and which filters they
 * pass on.
 */
using System.Collections.Generic;
using System.Linq;
using SelvaNor.DAL;
using System.Data.SqlClient;

namespace Warehouse.DAL.YL
{
    public class QualityStatisticsDal
    {
		/// <summary>
		/// 不良统计ＰＣＢ/ＣＥＬＬ
		/// </summary>
		public List<dynamic> Quality(string wo, string serialnum, string bt, string et)
        {
            using (mesModel context = new mesModel())
            {
                var _reportdal = new ReportDal();
                string sql = _reportdal.QualitySql(wo, serialnum, bt, et);
                return context.DynamicListFromSql(sql).ToList();
            }
        }

		/// <summary>
		/// 不良统计ＥＬ
		/// </summary>
		public List<dynamic> Quality2(string wo, string serialnum, string bt, string et)
		{
			using (mesModel context = new mesModel())
			{
				var _reportdal = new ReportDal();
				string sql = _reportdal.QualitySql2(wo, serialnum, bt, et);
				return context.DynamicListFromSql(sql).ToList();
			}
		}

        /// <summary>
        /// Passes flag, work-order detail and defect type along with the serial and time range; how
        /// these filter the rows is decided by QualitySql3.
        /// </summary>
        public List<dynamic> Quality3(string flag, string serialnum, string bt, string et, string workerorderdetail, string defecttype)
		{
			using (mesModel context = new mesModel())
			{
				var _reportdal = new ReportDal();
				string sql = _reportdal.QualitySql3(flag, serialnum, bt, et,workerorderdetail,defecttype);
				return context.DynamicListFromSql(sql).ToList();
			}
		}

    }
}
