/*
 * Builds the capacity proportion query and runs it as a DataTable through a shared DbUtility;
 * SaleYieldDal runs the same text through mesModel. The query reads the newest SiteCapacityStand
 * row per workshop, optionally for one workshop. When none exists, it returns a single row of
 * zeros.
 */
using System;
using Apewer.Database;
using System.Data;
using System.Web;
using One.MesReport;

namespace Warehouse.DAL.spectaculars
{
    public class SaleYieldCheckDal
    {
        /// <summary>
        /// Static, so it is created once from Dao.MesMain() and shared by every call.
        /// </summary>
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());

        /// <summary>
        /// 查询产能配比表
        /// </summary>
        public DataTable SearchCapacityProportionDT(string WorkShop)
        {
            return dbhelp.ExecuteDataTable(SearchCapacityProportionSql(WorkShop));
        }

        /// <summary>
        /// 查询产能配比sql
        /// </summary>
        public string SearchCapacityProportionSql(string WorkShop)
        {
            string sqlwhere = string.Empty;
            if (!string.IsNullOrEmpty(WorkShop))
            {
                // The workshop is inlined as a literal with single quotes doubled; for example,
                // A'1 becomes 'A''1'. Unlike SiteCapacityStandSql, there is no line filter.
                sqlwhere += @"and v.workshop = '" + WorkShop.Replace("'", "''") + @"'    ";
            }
            // Unlike SiteCapacityStandSql, the output column complete carries laminatedInspection,
            // and back carries the stored complete value, ten columns in all. The zero fallback
            // row uses the same ten names, so both branches return one shape.
            string sql = @"if exists(
              select s.[weld]
                  ,s.[laminate]
                  ,s.[lamination]
                  ,s.[laminatedInspection]
                  ,s.[frame]
                  ,s.[rinse]
                  ,s.[ivtest]
                  ,s.[eltest]
                  ,s.[laminatedInspection] complete
                  ,s.[complete] back
            from (  select v.[weld]
                  ,v.[laminate]
                  ,v.[lamination]
                  ,v.[laminatedInspection]
                  ,v.[frame]
                  ,v.[rinse]
                  ,v.[ivtest]
                  ,v.[eltest]
                  ,v.[complete]
                  ,row_number() over(partition by v.workshop order by v.createtime desc) rw
                    from [mes_report].[dbo].[SiteCapacityStand] v where 1=1 " + sqlwhere + @"    ) s
            where s.rw = '1' )
            begin
               select s.[weld]
                  ,s.[laminate]
                  ,s.[lamination]
                  ,s.[laminatedInspection]
                  ,s.[frame]
                  ,s.[rinse]
                  ,s.[ivtest]
                  ,s.[eltest]
                  ,s.[laminatedInspection] complete
                  ,s.[complete] back 
            from (  select v.[weld]
                  ,v.[laminate]
                  ,v.[lamination]
                  ,v.[laminatedInspection]
                  ,v.[frame]
                  ,v.[rinse]
                  ,v.[ivtest]
                  ,v.[eltest]
                  ,v.[complete]
                  ,row_number() over(partition by v.workshop order by v.createtime desc) rw
                    from [mes_report].[dbo].[SiteCapacityStand] v where 1=1 " + sqlwhere + @"    ) s
            where s.rw = '1'
            end
            else
            select 0 as weld,0 as laminate,0 as lamination,0 as laminatedInspection,0 as frame,0 as rinse,0 as ivtest,0 as eltest,0 as complete,0 as back ";
            return sql;
        }
    }
}
