/*
 * Holds the DbUtility over Dao.MesMain() that the ModuleInfoCheckDal queries run on, and builds
 * the insert of one qc_visit row.
 */
using System;
using System.Data.SqlClient;
using One.MesReport;

namespace Warehouse.DAL.AppDal
{
   public partial class ModuleInfoCheckDal
    {
        static DbUtility dbhelp = new DbUtility(Dao.MesMain());
        /// <summary>
        /// Each column value is read from a member of the dynamic info object at run time and
        /// passed through SqlText.
        /// </summary>
        public string ReleaseQcSql(dynamic info) {
            return @"
                    insert into [mes_main].[dbo].[qc_visit] (serial_nbr,schedule_nbr,serial_status,create_date,visit_type,wks_id,exterior_grade) values 
                    ('"+SqlText(info.module)+"','"+SqlText(info.workorder)+"','"+SqlText(info.serial_status)+"','"+SqlText(info.create_time)+"','"+SqlText(info.visit_type)+"','"+SqlText(info.wks_id)+"','"+SqlText(info.exteriorGrade)+"')";
        }
    }
}
