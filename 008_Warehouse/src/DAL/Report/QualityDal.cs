using System.Collections.Generic;
using System.Linq;
using SelvaNor.DAL;
using Warehouse.WebApi.Model;
using One.MesReport;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 质量查询
    /// </summary>
    class QualityDal
    {

        /// <summary>
        /// 由sql连接查询MES
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private static List<object> QueryMes(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return new List<object>();

            using (var dao = Dao.MesMain())
            { return dao.DynamicListFromSql(sql).ToList(); }
        }

       
    }
   
}
