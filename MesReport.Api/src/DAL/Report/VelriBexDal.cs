/*
 * Runs two reports through mesModel. Search takes its SQL text from
 * SelvaNor.DAL.ReportDal.VelriBexSql, and GetFourBoard executes the stored procedure
 * sp_get_wk2shp_prd_data. Both return each row as a dynamic object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    public class VelriBexDal
    {
        private static string SqlEscape(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        #region 每日跟单表
        public List<dynamic> Search(string bt, string et, string PalletLot)
        {

            using (mesModel entities = new mesModel())
            {

                SelvaNor.DAL.ReportDal bll = new SelvaNor.DAL.ReportDal(); string sqlSrt = bll.VelriBexSql(bt, et, PalletLot);

                return entities.DynamicListFromSql(sqlSrt).ToList();
            }
        }
        #endregion

        #region 四板退回整线MES监控报表
        public List<object> GetFourBoard(string type, string workshop)
        {
            using (mesModel entities = new mesModel())
            {
                SelvaNor.DAL.ReportDal bll = new SelvaNor.DAL.ReportDal();

                string sqlSrt = "exec wh.[dbo].[sp_get_wk2shp_prd_data] ";

                // Both parameters are always passed as N'' Unicode literals. A null or empty
                // argument becomes an empty literal; other values are quote-doubled by SqlEscape.
                sqlSrt += string.IsNullOrEmpty(type) ? " @p_execItem=N''" : " @p_execItem =N'" + SqlEscape(type) + "'";

                sqlSrt += string.IsNullOrEmpty(workshop) ? " ,@p_workshop=N''" : " ,@p_workshop=N'" + SqlEscape(workshop) + "'";

                return entities.DynamicListFromSql(sqlSrt).ToList();
            }
        }
        #endregion
    }
}
