/*
 * Builds the site capacity standard query and runs it as a DataTable through a shared DbUtility;
 * SiteCapacityStandDal runs the same text through mesModel instead. The SQL returns the newest
 * SiteCapacityStand row per workshop that passes the optional workshop and line filters. When
 * nothing matches, it returns one row of zeros.
 */
using System;
using Apewer.Database;
using System.Data;
using System.Web;
using One.MesReport;

namespace Warehouse.DAL.SiteCapacityStandCheck
{
    public class SiteCapacityStandCheckDal 
    {
        /// <summary>
        /// Static, so it is created once from Dao.MesMain() and shared by every instance and call.
        /// </summary>
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());

        /// <summary>
        /// 查询现场产能核算报表
        /// </summary>
        public DataTable SiteCapacityStandDT(string workshop, string line)
        {
            return dbhelp.ExecuteDataTable(SiteCapacityStandSql(workshop, line));
        }

        /// <summary>
        /// 查询现场产能核算报表
        /// </summary>
        public string SiteCapacityStandSql(string workshop, string line)
        {
            string sqlWhere = string.Empty;
            if (!string.IsNullOrEmpty(workshop))
            {
                // Values are inlined as literals with single quotes doubled; for example, A'1
                // becomes 'A''1'.
                sqlWhere += @"and v.workshop = '" + workshop.Replace("'", "''") + @"'    ";
            }
            if (!string.IsNullOrEmpty(line))
            {
                sqlWhere += @"and v.line = '" + line.Replace("'", "''") + @"'    ";
            }
            // The same filtered subquery appears twice: once inside IF EXISTS and once to select.
            // row_number per workshop, ordered by createtime descending, keeps the newest row of
            // each workshop. With no workshop filter, the result has one row per workshop.
            string sql = @"  
if exists(
  select s.[weld]
      ,s.[laminate]
      ,s.[lamination]
      ,s.[laminatedInspection]
      ,s.[frame]
      ,s.[rinse]
      ,s.[ivtest]
      ,s.[eltest]
      ,s.[complete]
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
        from [mes_report].[dbo].[SiteCapacityStand] v where 1=1 " + sqlWhere + @"    ) s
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
      ,s.[complete]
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
        from [mes_report].[dbo].[SiteCapacityStand] v where 1=1 " + sqlWhere + @"    ) s
where s.rw = '1'
end
else
select 0 as weld,0 as laminate,0 as lamination,0 as laminatedInspection,0 as frame,0 as rinse,0 as ivtest,0 as eltest,0 as complete ";
            return sql;
        }
    }
}
