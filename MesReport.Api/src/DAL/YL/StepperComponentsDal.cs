/*
 * Runs work-order reports for layup and stringing modules, a grade query and a batch-merge report.
 * Every method follows the same pattern: open a mesModel context, build the SQL with the matching
 * ReportDal method from the caller's filters, execute it and return the rows as a list while the
 * context is still open. No filtering or shaping happens here, so the columns returned come
 * entirely from the ReportDal SQL.
 */
using System.Collections.Generic;
using System.Linq;
using SelvaNor.DAL;
using System.Data.SqlClient;

namespace Warehouse.DAL.YL
{
    public class StepperComponentsDal
    {
        /// <summary>
        /// 敷层叠焊组件工单
        /// </summary>
        public List<dynamic> Stepper(string wo, string bt, string et, List<string> woList, string line, string returnValue, string WorkShop)
        {
            using (mesModel context = new mesModel())
            {
                var _reportdal = new ReportDal();
                string sql = _reportdal.StepperSql(wo, bt, et, woList, line, returnValue, WorkShop);
                return context.DynamicListFromSql(sql).ToList();
            }
        }


		/// <summary>
		/// Takes the same parameters as Stepper but builds its SQL with gradequerySql.
		/// </summary>
		public List<dynamic> gradequery(string wo, string bt, string et, List<string> woList, string line, string returnValue, string WorkShop)
		{
			using (mesModel context = new mesModel())
			{
				var _reportdal = new ReportDal();
				string sql = _reportdal.gradequerySql(wo, bt, et, woList, line, returnValue, WorkShop);
				return context.DynamicListFromSql(sql).ToList();
			}
		}

        /// <summary>
        /// Has no returnValue or WorkShop parameters and passes a sales filter to StepperZRSql
        /// instead.
        /// </summary>
        public List<dynamic> StepperZR(string wo, string bt, string et, List<string> woList, string line,string sales)
        {
            using (mesModel context = new mesModel())
            {
                var _reportdal = new ReportDal();
                string sql = _reportdal.StepperZRSql(wo, bt, et, woList, line, sales);
                return context.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 敷层叠焊组件工单
        /// </summary>
        public List<dynamic> StepperDLZX(string wo, string bt, string et, List<string> woList, string line, string returnValue)
        {
            // Same as Stepper without the workshop filter, with the SQL built by StepperDLZXSql.
            using (mesModel context = new mesModel())
            {
                var _reportdal = new ReportDal();
                string sql = _reportdal.StepperDLZXSql(wo, bt, et, woList, line, returnValue);
                return context.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 晶硅组件合批
        /// </summary>
        public List<dynamic> Mergelot(string MainBatch, string PassiveBatch, string bt, string et, List<string> workOrder, string partNbr)
        {
            using (mesModel context = new mesModel())
            {
                var _reportdal = new ReportDal();
                // The main batch, passive batch, work orders and part number go unchanged to
                // MergelotSql along with the time range.
                string sql = _reportdal.MergelotSql(MainBatch, PassiveBatch, bt, et, workOrder, partNbr);
                return context.DynamicListFromSql(sql).ToList();
            }
        }

    }
}
