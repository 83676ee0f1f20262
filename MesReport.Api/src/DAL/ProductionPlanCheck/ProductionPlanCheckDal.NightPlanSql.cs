/*
 * Builds one SQL Server INSERT statement as text from a night production plan row, without running
 * it. Each of 37 positional values goes through the escaping helper and is wrapped in single
 * quotes, so every value reaches the table as a string literal.
 */
using System;

namespace Warehouse.DAL.ProductionPlanCheck
{
    public partial class ProductionPlanCheckDal
    {

        /// <summary>
        /// The argument is indexed dynamically from 0 to 36, so it must expose at least 37
        /// elements; the binding and any bad index fail only at runtime.
        /// </summary>
        public string NightProductionPlanSql(dynamic NightProductionPlan)
        {
            string sql = string.Empty;
            // No column list is given, so the values fill the table's columns in order and must
            // match its column count and order.
            sql = "insert into [wh].[dbo].[ProductionPlan] values ('" + EscapeSqlText(NightProductionPlan[0]) + "','" + EscapeSqlText(NightProductionPlan[1]) + "','" + EscapeSqlText(NightProductionPlan[2])
                          + "','" + EscapeSqlText(NightProductionPlan[3]) + "','" + EscapeSqlText(NightProductionPlan[4]) + "','" + EscapeSqlText(NightProductionPlan[5]) + "','" + EscapeSqlText(NightProductionPlan[6])
                          + "','" + EscapeSqlText(NightProductionPlan[7]) + "','" + EscapeSqlText(NightProductionPlan[8]) + "','" + EscapeSqlText(NightProductionPlan[9]) + "','" + EscapeSqlText(NightProductionPlan[10])
                          + "','" + EscapeSqlText(NightProductionPlan[11]) + "','" + EscapeSqlText(NightProductionPlan[12]) + "','" + EscapeSqlText(NightProductionPlan[13])
                          + "','" + EscapeSqlText(NightProductionPlan[14]) + "','" + EscapeSqlText(NightProductionPlan[15]) + "','" + EscapeSqlText(NightProductionPlan[16]) + "','" + EscapeSqlText(NightProductionPlan[17])
                          + "','" + EscapeSqlText(NightProductionPlan[18]) + "','" + EscapeSqlText(NightProductionPlan[19]) + "','" + EscapeSqlText(NightProductionPlan[20]) + "','" + EscapeSqlText(NightProductionPlan[21])
                          + "','" + EscapeSqlText(NightProductionPlan[22]) + "','" + EscapeSqlText(NightProductionPlan[23]) + "','" + EscapeSqlText(NightProductionPlan[24]) + "','" + EscapeSqlText(NightProductionPlan[25])
                          + "','" + EscapeSqlText(NightProductionPlan[26]) + "','" + EscapeSqlText(NightProductionPlan[27]) + "','" + EscapeSqlText(NightProductionPlan[28])
                          + "','" + EscapeSqlText(NightProductionPlan[29]) + "','" + EscapeSqlText(NightProductionPlan[30]) + "','" + EscapeSqlText(NightProductionPlan[31]) + "','" + EscapeSqlText(NightProductionPlan[32])
                          + "','" + EscapeSqlText(NightProductionPlan[33]) + "','" + EscapeSqlText(NightProductionPlan[34]) + "','" + EscapeSqlText(NightProductionPlan[35])
                          + "','" + EscapeSqlText(NightProductionPlan[36]) + "')";
            return sql;
        }

        private static string EscapeSqlText(object value)
        {
            // A null value becomes an empty string, so a missing field is inserted as '' rather
            // than NULL.
            string text = Convert.ToString(value);
            // Doubling each single quote keeps it inside the literal, e.g. it's becomes it''s.
            return text == null ? string.Empty : text.Replace("'", "''");
        }
    }
}
