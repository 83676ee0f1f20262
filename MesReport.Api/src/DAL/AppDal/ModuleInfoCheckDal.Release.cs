/*
 * Builds the text of one SQL batch that releases a serial, by setting its status to G, writing
 * exterior and final grades, and inserting a release row into qc_visit; every value is quoted
 * inline after escaping.
 */
using System;

namespace Warehouse.DAL.AppDal
{
    public partial class ModuleInfoCheckDal
    {
        /// <summary>
        /// Members of info are bound at run time, so the object passed in must carry each property
        /// the text reads.
        /// </summary>
        public string ReleaseSql(string serial, dynamic info)
        {
            // The status update matches on serial, while the grade update and insert use
            // info.module.
            return "\r\n                        --更新生码表\r\n                        update [mes_main].[dbo].[assembly_status] set serial_status = 'G'\r\n                        where serial_nbr = '" + EscapeSqlValue(serial) + "';\r\n                        --更新外观等级和最终等级\r\n                        update [mes_main].[dbo].[assembly_status] set exterior_grade = '" + EscapeSqlValue(info.exteriorGrade) + "', final_grade = '" + EscapeSqlValue(info.finalGrade) + "'\r\n                        where serial_nbr = '" + EscapeSqlValue(info.module) + "';\r\n                        --qc表插入释放数据\r\n                        insert into [mes_main].[dbo].[qc_visit] (serial_nbr,schedule_nbr,serial_status,create_date,visit_type,wks_id,exterior_grade) values ('" + EscapeSqlValue(info.module) + "','" + EscapeSqlValue(info.workorder) + "','" + EscapeSqlValue(info.serial_status) + "','" + EscapeSqlValue(info.create_time) + "','" + EscapeSqlValue(info.visit_type) + "','" + EscapeSqlValue(info.wks_id) + "','" + EscapeSqlValue(info.exteriorGrade) + "')";
        }

        private static string EscapeSqlValue(object value)
        {
            // Doubling single quotes turns A'B into A''B; a null value becomes an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }

    }
}
