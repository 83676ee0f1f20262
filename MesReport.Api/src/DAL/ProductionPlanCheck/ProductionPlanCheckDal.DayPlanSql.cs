/*
 * Builds the text of one SQL Server INSERT into the ProductionPlan table from 37 positional
 * values. Each value passes through QuoteValue, which turns it into text and doubles any single
 * quote, and is then wrapped in single quotes.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;


namespace Warehouse.DAL.ProductionPlanCheck
{
    public partial class ProductionPlanCheckDal
    {

        /// <summary>
        /// DayProductionPlan must be indexable from 0 to 36. With fewer elements, the dynamic
        /// indexing throws at runtime. The statement has no column list, so element order must
        /// match the table's column order.
        /// </summary>
        public string DayProductionPlanSql(dynamic DayProductionPlan)
        {
            // Every value becomes a quoted string literal, and SQL Server converts it to the
            // column's type. For example, ab'c becomes 'ab''c'.
            string sql = @"insert into [wh].[dbo].[ProductionPlan] values ('" + QuoteValue(DayProductionPlan[0]) + "','" + QuoteValue(DayProductionPlan[1]) 
                + "','" + QuoteValue(DayProductionPlan[2]) + "','" + QuoteValue(DayProductionPlan[3]) + "','" + QuoteValue(DayProductionPlan[4]) + "','" + QuoteValue(DayProductionPlan[5])
                            + "','" + QuoteValue(DayProductionPlan[6]) + "','" + QuoteValue(DayProductionPlan[7]) + "','" + QuoteValue(DayProductionPlan[8]) + "','" + QuoteValue(DayProductionPlan[9])
                            + "','" + QuoteValue(DayProductionPlan[10]) + "','" + QuoteValue(DayProductionPlan[11]) + "','" + QuoteValue(DayProductionPlan[12]) + "','" + QuoteValue(DayProductionPlan[13])
                            + "','" + QuoteValue(DayProductionPlan[14]) + "','" + QuoteValue(DayProductionPlan[15]) + "','" + QuoteValue(DayProductionPlan[16]) + "','" + QuoteValue(DayProductionPlan[17])
                            + "','" + QuoteValue(DayProductionPlan[18]) + "','" + QuoteValue(DayProductionPlan[19]) + "','" + QuoteValue(DayProductionPlan[20]) + "','" + QuoteValue(DayProductionPlan[21])
                            + "','" + QuoteValue(DayProductionPlan[22]) + "','" + QuoteValue(DayProductionPlan[23]) + "','" + QuoteValue(DayProductionPlan[24]) + "','" + QuoteValue(DayProductionPlan[25])
                            + "','" + QuoteValue(DayProductionPlan[26]) + "','" + QuoteValue(DayProductionPlan[27]) + "','" + QuoteValue(DayProductionPlan[28]) + "','" + QuoteValue(DayProductionPlan[29])
                            + "','" + QuoteValue(DayProductionPlan[30]) + "','" + QuoteValue(DayProductionPlan[31]) + "','" + QuoteValue(DayProductionPlan[32]) + "','" + QuoteValue(DayProductionPlan[33])
                            + "','" + QuoteValue(DayProductionPlan[34]) + "','" + QuoteValue(DayProductionPlan[35])+ "','" + QuoteValue(DayProductionPlan[36]) + "')";


            // Only the statement text is returned; nothing is executed here.
            return sql;

        }

        /// <summary>
        /// A null value yields an empty string, so that column receives '' rather than NULL.
        /// </summary>
        private static string QuoteValue(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // ToString uses the current culture, so the decimal 1.5 can become "1,5".
            return value.ToString().Replace("'", "''");
        }




    }
}
