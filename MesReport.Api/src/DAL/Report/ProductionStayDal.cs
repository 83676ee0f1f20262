/*
 * Runs the finished-product judgement station query: ReportDal.ProductionComponentSql builds the
 * SQL text from workshop, work orders, station, serial, time and shift bounds, and mesModel
 * executes it, returning the rows as a list.
 */
using System.Collections.Generic;
using System.Linq;
using SelvaNor.DAL;
using Warehouse.WebApi.Model;
using SelvaNor;

namespace Warehouse.DAL.Report
{
    public class ProductionStayDal
    {
        #region 生产成品判定站
        /// <summary>
        /// 生产成品判定站
        /// </summary>
        /// <returns></returns>
        public List<object> ProductionStayComponent(string workshop, List<string> workorder, string station, string serial, string time,string bt,string et)
        {
            using (var dao = new mesModel())
            {
                string sql = new ReportDal().ProductionComponentSql(workshop, workorder, station, serial, time, bt, et);
              
                return dao.DynamicListFromSql(sql).ToList();

            }
        }
        #endregion
    }
}
