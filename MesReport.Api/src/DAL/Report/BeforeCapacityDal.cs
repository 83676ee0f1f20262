/*
 * Runs two capacity report queries, BeforeCapacity and AfterCapacity, each by asking ReportDal for
 * a prepared SQL string and running it on a fresh mesModel context.
 */
using SelvaNor.DAL;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    public class BeforeCapacityDal
    {
        /// <summary>
        /// 电池投产量
        /// </summary>
        /// <returns></returns>
        public List<object> BeforeCapacity()
        {
            using (var db = new mesModel())
            {
                ReportDal service = new ReportDal();
                string strSql = service.BeforeCapacitySql();

                // ToList reads the rows before the using block disposes the context, and the null
                // argument passes no SQL parameters.
                return db.DynamicListFromSql(strSql, null).ToList();
            }
        }
        /// <summary>
        /// 组件投产量
        /// </summary>
        /// <returns></returns>
        public List<object> AfterCapacity()
        {
            using (var db = new mesModel())
            {
                ReportDal service = new ReportDal();
                string strSql = service.AfterCapacitySql();

                return db.DynamicListFromSql(strSql, null).ToList();
            }
        }
    }
}
