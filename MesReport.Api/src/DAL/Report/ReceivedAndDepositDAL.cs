/*
 * Builds the received, issued and stock report. ReportDal turns the date range and filters into
 * SQL text, which runs on a mesModel context, and each row comes back as an untyped object.
 */
using SelvaNor.DAL;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web;

namespace Warehouse.DAL.Report
{
    public class ReceivedAndDepositDAL
    {
        /// <summary>
        /// 收发存报表
        /// </summary>
        /// <param name="bt"></param>
        /// <param name="et"></param>
        /// <param name="name"></param>
        /// <param name="locationname"></param>
        /// <param name="sale_order"></param>
        /// <returns></returns>
        public List<object> ReceivedAndDeposit(string bt, string et, string name, string locationname,string sale_order)
        {
            using (mesModel mes = new mesModel())
            {
                ReportDal reportDal = new ReportDal();
                string reportSql = reportDal.receivedanddepositSql(bt, et, name, locationname, sale_order);
                // ToList reads every row before the using block disposes the context, so callers
                // never enumerate against a disposed context.
                return mes.DynamicListFromSql(reportSql, null).ToList();
            }
        }
    }
}
