/*
 * Builds T-SQL text for a module's exterior and final grades and runs it through the shared
 * dbhelp. One path writes both grades onto an assembly_status row by serial number, and another
 * looks up the final grade configured for a module's EL grade, customer and a given exterior
 * grade.
 */
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Warehouse.DAL.AppDal
{
    public partial class ModuleInfoCheckDal
    {
        public DataTable ReleaseFinalGradeDT(dynamic info)
        {
            return dbhelp.ExecuteDataTable(ReleaseFinalGradeSql(info), null);
        }

        /// <summary>
        /// The dynamic members are cast to object so the EscapeSqlValue call is bound at compile
        /// time rather than dispatched at runtime.
        /// </summary>
        public string ReleaseFinalGradeSql(dynamic info)
        {
             return@"
                       update [mes_main].[dbo].[assembly_status] set exterior_grade = '"+EscapeSqlValue((object)info.exteriorGrade)+@"', final_grade = '"+EscapeSqlValue((object)info.finalGrade)+@"'
                        where serial_nbr = '"+EscapeSqlValue((object)info.module)+"'";
            
        }

        public DataTable JudgeFinalGradeDT(string serial,string exteriorGrade)
        {
            return dbhelp.ExecuteDataTable(JudgeFinalGradeSql(serial,exteriorGrade), null);
        }

        /// <summary>
        /// The filter on c.exterior_grade drops rows with no matching config entry, so an
        /// unconfigured combination yields an empty table rather than a null final_grade.
        /// </summary>
        public string JudgeFinalGradeSql(string serial, string exteriorGrade)
        {
            return @"
                      select c.final_grade
                      from [mes_main].[dbo].[assembly_status] a
                      left join mes_main.dbo.wo_mfg b
                      on a.workorder = b.workorder
                      left join mes_main.dbo.config_finalgrade c
					  on c.el_grade = a.el_grade and c.customer = b.customer
					  where a.serial_nbr = '"+EscapeSqlValue(serial)+ "' and c.exterior_grade = '" + EscapeSqlValue(exteriorGrade) + "'";

        }

        public DataTable ReleaseQcDT(dynamic info)
        {
            return dbhelp.ExecuteDataTable(ReleaseQcSql(info), null);
        }

    }
}
