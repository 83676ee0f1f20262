/*
 * Builds SQL text for lookups of active defect groups and defect types, and for an insert into
 * qc_visit, and runs the lookups through dbhelp.ExecuteDataTable with no parameters. Each value is
 * run through SqlText and concatenated inside single quotes. Both lookups return value/text column
 * pairs.
 */
using System;
using System.Linq;
using System.Data;

namespace Warehouse.DAL.AppDal
{
    public partial class ModuleInfoCheckDal
    {
        public string HoldsQcSql(dynamic info)
        {
            // A null member makes SqlText return null, which concatenates as empty text, so that
            // column gets '' rather than NULL.
            return @"
                       insert into [mes_main].[dbo].[qc_visit] (serial_nbr,schedule_nbr,serial_status,create_date,visit_type,wks_id) values ('" + SqlText(info.module) + "','" + SqlText(info.workorder) + "','" + SqlText(info.serial_status) + "','" + SqlText(info.create_time) + "','" + SqlText(info.visit_type) + "','" + SqlText(info.wks_id) + "')";
        }

        private static string SqlText(object value)
        {
            // Doubling quotes keeps a value inside its SQL literal, e.g. O'Neil becomes O''Neil.
            return value == null ? null : value.ToString().Replace("'", "''");
        }
        //搜索
        public DataTable searchBigBadDT()
        {
            return dbhelp.ExecuteDataTable(searchBigBadSql(), null);
        }
        public string searchBigBadSql()
        {
            return @"
                select defect_group_id value,defect_group_desc text
                from [mes_main].[dbo].[config_defect_group]
                where active_flag = '1'";
        }
        //小不良
        public DataTable searchSmallBadDT(string BigBad)
        {
            return dbhelp.ExecuteDataTable(searchSmallBadSql(BigBad), null);
        }

        public string searchSmallBadSql(string BigBad)
        {
            return @"
                SELECT [defect_type_id] value
                ,[defect_type_desc] text
                FROM [mes_main].[dbo].[config_defect_type]
                where active_flag = '1' and defect_group_id = '" + SqlText(BigBad) + "'";
        }
        //新增不良品
        public DataTable addBadnesssDT(dynamic defectInfo)
        {
            return dbhelp.ExecuteDataTable(addBadnesssSql(defectInfo), null);
        }
    }
}
