/*
 * Builds the fragmentation report. It gets the SQL text from
 * SelvaNor.DAL.ReportDal.FragmentationSql, runs it through a mesModel context and returns every
 * row as an object. The context is disposed once the list is built.
 */
using Apewer;
using SelvaNor.DAL;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;



namespace Warehouse.DAL.Report
{
    public class FragmentationRateDal
    {
        #region 碎板率
        public List<object> Fragmentation(string machine, string workshop, string bt, string et)
        {
            using (mesModel entities = new mesModel())
            {
                SelvaNor.DAL.ReportDal bll = new SelvaNor.DAL.ReportDal(); string sqlSrt = bll.FragmentationSql(machine, workshop, bt, et);

                return entities.DynamicListFromSql(sqlSrt).ToList();

            }
        }
        #endregion
    }
}
