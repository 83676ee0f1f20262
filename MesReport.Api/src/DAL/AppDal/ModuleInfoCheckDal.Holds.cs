/*
 * Builds the SQL that marks a serial as held and records a QC visit, and runs a QC query through
 * the shared dbhelp helper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Apewer.Database;

namespace Warehouse.DAL.AppDal
{
   public partial class ModuleInfoCheckDal
    {
        /// <summary>
        /// Returns one two-statement batch; the info members are bound at runtime, and each value
        /// is quoted only after passing through EscapeSql.
        /// </summary>
        public string HoldsSql(string serial, dynamic info)
        {
            return @"
                        --生码表更新扣留状态
                        update [mes_main].[dbo].[assembly_status] set serial_status = 'H'
                        where serial_nbr = '"+EscapeSql(serial)+ @"';
                        --qc表插入扣留记录
                        insert into [mes_main].[dbo].[qc_visit] (serial_nbr,schedule_nbr,serial_status,create_date,visit_type,wks_id) values ('" + EscapeSql(info.module) + "','" + EscapeSql(info.workorder) + "','" + EscapeSql(info.serial_status) + "','" + EscapeSql(info.create_time) + "','" + EscapeSql(info.visit_type) + "','" + EscapeSql(info.wks_id) + "')";
        }

        public DataTable HoldsQcDT(dynamic info)
        {
            return dbhelp.ExecuteDataTable(this.HoldsQcSql(info), null);
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its literal, so O'Neil becomes O''Neil; a
        /// null value becomes an empty string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

    }
}
