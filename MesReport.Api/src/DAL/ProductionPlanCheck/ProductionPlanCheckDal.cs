/*
 * Builds and runs the queries that read the latest monthly production plan from the ProductionPlan
 * table, for day or night shift, per workshop, year and month. Each *DT method passes the SQL text
 * from its matching *Sql method to the shared dbhelp and returns the resulting table.
 */
using One;
using System;
using System.Data;
using One.MesReport;

namespace Warehouse.DAL.ProductionPlanCheck
{
    public partial class ProductionPlanCheckDal
    {
        /// <summary>
        /// Static, so every instance and every partial file of this class, including the night-plan
        /// lookup, shares one helper.
        /// </summary>
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());

        public DataTable SearchDayMonthPlanDT(string DayWorkshop, string Dayyear, string Daymonth)
        {
            return dbhelp.ExecuteDataTable(SearchDayMonthPlanSql(DayWorkshop, Dayyear, Daymonth), null);
        }
        public string SearchDayMonthPlanSql(string DayWorkshop, string Dayyear, string Daymonth)
        {
            string SqlMonthPlan = string.Empty;

            // row_number numbers the rows of each class, workshop, year and month newest first, so
            // rw = 1 keeps only the latest plan: of two saves for one workshop and month, the
            // later createtime wins. A null argument interpolates as an empty string, so it
            // matches ''.
            SqlMonthPlan = $"select s.*\r\n" +
                           $"from (select v.*,row_number() over(partition by v.class, v.workshop, v.year, v.month order by v.createtime desc) rw\r\n" +
                           $"from [wh].[dbo].[ProductionPlan] v) s\r\n" +
                           $"where s.rw = '1' and s.class = 'day' and s.year = '{Dayyear?.Replace("'", "''")}' and s.month = '{Daymonth?.Replace("'", "''")}' and s.workshop = '{DayWorkshop?.Replace("'", "''")}'";

            return SqlMonthPlan;
        }

        public DataTable SearchNightMonthPlanDT(string NightWorkshop, string Nightyear, string Nightmonth)
        {
            return dbhelp.ExecuteDataTable(SearchNightMonthPlanSql(NightWorkshop, Nightyear, Nightmonth), null);
        }
        public string SearchNightMonthPlanSql(string NightWorkshop, string Nightyear, string Nightmonth)
        {
            string SqlMonthPlan = string.Empty;

            // This differs from the day query only in class = 'night'.
            SqlMonthPlan = $"select s.*\r\n" +
                           $"from (select v.*,row_number() over(partition by v.class, v.workshop, v.year, v.month order by v.createtime desc) rw\r\n" +
                           $"from [wh].[dbo].[ProductionPlan] v) s\r\n" +
                           $"where s.rw = '1' and s.class = 'night' and s.year = '{Nightyear?.Replace("'", "''")}' and s.month = '{Nightmonth?.Replace("'", "''")}' and s.workshop = '{NightWorkshop?.Replace("'", "''")}'";

            return SqlMonthPlan;
        }
    }
}
