/*
 * Provides read-only lookups for a manufacturing reporting API: option lists (workshops,
 * processes, shifts, grades, suppliers, source values, workstations) and two aggregate reports, a
 * per-two-hour output count for one line today and a per-workstation visit count. Every method
 * opens its own mesModel in a using block, builds a SQL string, passes it to DynamicListFromSql
 * and returns the rows as a list of objects. Caller-supplied strings are spliced into the SQL text
 * only after EscapeSqlValue doubles their single quotes. Methods share no state, so they can be
 * called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Entity;
using One;

namespace Warehouse.DAL.Order
{
    public partial class Order
    {
        #region 2h产能记录
        /// <summary>
        /// 2h产能记录查询
        /// </summary>
        /// <param name="workshop"></param>
        /// <param name="Line"></param>
        /// <returns></returns>
        public List<dynamic> TwohoursLine(string workshop,string Line)
        {
            // The context lives only for this call; the rows are copied into a new list before the
            // using block disposes it.
            using (mesModel mes = new mesModel())
            {
                
                // GZ counts today's trace_workstation_visit rows for the given workshop and line,
                // one column per process code, grouped into two-hour buckets named by their end
                // hour. The IV and EL subqueries count serial_nbr rows from the iv and el tables
                // with the same buckets, workshop and line filter. Both are left-joined to GZ on
                // times, and isnull turns a bucket with no iv or el rows into 0. A bucket appears
                // only if GZ has visits in it. Example: a visit at 13:45 has DATEPART(HH) = 13,
                // which is >= 12 and < 14, so it is counted under times '14'.
                string sql = "select GZ.times,GZ.焊接,GZ.叠层,GZ.层压,GZ.层压后检验,GZ.装框,GZ.清洗, isnull(IV.iv, 0) as iv,isnull(EL.el, 0) as el,GZ.全检 " +
                             "from( "+
                             "SELECT case  "+
                             "when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'" +
                             "when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'" +
                             "when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24' \r\n" +
                             "end times,\r\n" +
                             "            COUNT(CASE WHEN b.process_code = 'M10' THEN 1 END) AS 焊接,\r\n" +
                             "            COUNT(CASE WHEN b.process_code = 'M15' THEN 1 END) AS 叠层,\r\n" +
                             "            COUNT(CASE WHEN b.process_code = 'N30' THEN 1 END) AS 层压,\r\n" +
                             "            COUNT(CASE WHEN b.process_code = 'N40' THEN 1 END) AS 层压后检验,\r\n" +
                             "            COUNT(CASE WHEN b.process_code = 'M45' THEN 1 END) AS 装框,\r\n" +
                             "            COUNT(CASE WHEN b.process_code = 'N50' THEN 1 END) AS 清洗,\r\n" +
                             "            COUNT(CASE WHEN b.process_code = 'N60' THEN 1 END) AS 全检"+
                             "            FROM[mes_main].[dbo].[trace_workstation_visit] a"+
                             "            join mes_main.dbo.config_workstation b"+
                             "            on a.wks_id = b.wks_id " +
                             "            where YEAR(a.wks_visit_date) = YEAR(GETDATE()) and month(a.wks_visit_date) = month(GETDATE()) and day(a.wks_visit_date) = day(GETDATE())" +
                             "        " +
                             "            and b.area_code = '"+ EscapeSqlValue(workshop) +"' and b.line_id = '"+ EscapeSqlValue(Line) +"'"+
                             "            group by " +
                             "\t\t\tcase  "+
                             "when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'" +
                             "when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'" +
                             "when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24' end)GZ\r\n" +
                             "left join(SELECT count(serial_nbr) as iv,case  "+
                             "when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'" +
                             "when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'" +
                             "when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24' \r\n" +
                             "end times"+
                             "            FROM[mes_level2_iface].[dbo].[iv] a "+
                             "            left join mes_main.dbo.config_workstation ZD"+
                             "            on a.wks_id = ZD.wks_id" +
                             "            where YEAR(a.wks_visit_date) = YEAR(GETDATE()) and month(a.wks_visit_date) = month(GETDATE()) and day(a.wks_visit_date) = day(GETDATE())" +
                             "            and ZD.area_code = '" + EscapeSqlValue(workshop) + "'and ZD.line_id = '" + EscapeSqlValue(Line) +"' "+
                             "            group by " +
                             "\t\t\tcase  "+
                             "when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'" +
                             "when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'" +
                             "when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24' end)IV\r\n" +
                             "on GZ.times = IV.times\r\n" +
                             "left join(SELECT count(serial_nbr) as el,case  \r\n"                    +
                             "\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'" +
                             "when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'" +
                             "when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24' \r\n" +
                             "end times"+
                             "            FROM[mes_level2_iface].[dbo].[el] a"+
                             "           left join mes_main.dbo.config_workstation ZD"+
                             "            on a.wks_id = ZD.wks_id" +
                             "            where YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())" +
                             "            and ZD.area_code = '" + EscapeSqlValue(workshop) + "'and ZD.line_id = '" + EscapeSqlValue(Line) +"' "+
                             "            group by " +
                             "\t\t\tcase  "+
                             "when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'" +
                             "when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'" +
                             "when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22' \r\n" +
                             "\r\n when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24' end)EL\r\n" +
                             "on GZ.times = EL.times\r\n\r\n";


                // The result holds one row per non-empty bucket: times, the seven process counts,
                // iv and el. The SQL has no ORDER BY, so the bucket order is whatever the server
                // returns.
                List<dynamic> list = mes.DynamicListFromSql(sql);

                // A null result from DynamicListFromSql is passed on to the caller as null instead
                // of an empty list.
                if (list != null)
                {
                    // Each row is cast to object and copied into a new List<object>, which can be
                    // assigned to the declared List<dynamic> return type.
                    return (from o in list select (object)o).ToList();
                }

                // Callers must handle null here, separate from an empty list returned when the
                // query finds no rows.
                return null;
            }
        }

        #endregion

        /// <summary>
        /// 转义SQL字符串值中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(object value)
        {
            // Doubles every single quote so the value can sit inside a '...' SQL literal, e.g.
            // O'Brien becomes O''Brien. A null value gives null. Concatenated into the SQL, null
            // becomes an empty string, so the filter compares against ''.
            return value?.ToString()?.Replace("'", "''");
        }


        /// <summary>
        /// 查询车间
        /// </summary>
        /// <returns></returns>
        public List<dynamic> QueryWorkshop()
        {
            // Lists active workshops (areas). The area_code returned here is the value the other
            // methods take as workshop or areaCode.
            using (mesModel mes = new mesModel())
            {             
                // active_flag is compared with the string '1', so only rows with that flag value
                // are returned.
                string sql = @"SELECT area_code
            ,descriptions
             ,plant_code
             ,active_flag
             FROM mes_main.dbo.df_areas 
             WHERE active_flag='1'";
                // Same null handling as the other list methods: a null result gives null, anything
                // else is copied into a new object list.
                List<dynamic> list = mes.DynamicListFromSql(sql);
                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }
                return null;
            }
        }

        /// <summary>
        /// 查询设备代码
        /// </summary>
        /// <returns></returns>
        public List<dynamic> QueryEquipmentCode()
        {
            using (mesModel mes = new mesModel())
            {

                // DISTINCT returns each equipment code found in the laminate table once, with no
                // filter on activity.
                string sql = @"
                SELECT 
                DISTINCT([EquipmentCode])
                FROM [mes_level2_iface].[dbo].[laminate]
                ";
                // If the query returns null, the caller gets null.
                List<dynamic> list = mes.DynamicListFromSql(sql);
                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }
                return null;
            }
        }

        /// <summary>
        /// 获取工序选择列表
        /// </summary>
        /// <returns></returns>
        public List<object> GetProcessesOption()
        {
            using (mesModel mes = new mesModel())
            {
                // SELECT * returns every column of df_processes, so the shape of each row follows
                // the table definition. Only rows with active_flag = 1 are included.
                string sql = @"SELECT * FROM mes_main.dbo.df_processes WHERE active_flag = 1";
                List<dynamic> list = mes.DynamicListFromSql(sql);
                // Same pattern as QueryWorkshop: null passes through, otherwise the rows are
                // copied into a new list.
                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }
                return null;
            }
        }

        /// <summary>
        /// 通过车间和工序获取工位
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="processCode"></param>
        /// <returns></returns>
        public List<object> GetWorkStationByAreaAndProcess(string areaCode, string processCode)
        {
            // Keeps only active workstations that match both the area and the process code. Both
            // values are quote-escaped before being placed in the literals.
            string sql = @"SELECT * FROM mes_main.dbo.config_workstation WHERE area_code = '" + EscapeSqlValue(areaCode) + "' AND process_code = '" + EscapeSqlValue(processCode) + "' and active_flag = 1";
            using (mesModel mes = new mesModel())
            {
                // This method does no null check; the rows go straight into ToList, which copies
                // them into a new List<object>.
                return mes.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 获取班次选择列表
        /// </summary>
        /// <returns></returns>
        public List<object> GetShiftTypeOption(int flag)
        {
            // flag is an int and is interpolated without quotes, so callers can ask for active (1)
            // or other flag values without any escaping.
            string sql = $"SELECT * FROM mes_main.dbo.df_shift_type WHERE active_flag = {flag}";
            using (mesModel mes = new mesModel())
            {
                // The rows are copied into a new list before the context is disposed.
                return mes.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 获取外观等级列表 
        /// </summary>
        /// <returns></returns>
        public List<object> getFinalGradeOption()
        {
            // Both empty strings and NULLs are excluded, so every grade in the list is non-empty.
            string sql = @"select distinct final_grade from mes_main.dbo.assembly_status
                where final_grade <>'' and final_grade is not null
                ";
            using (mesModel mes = new mesModel())
            {
                // The distinct grades are returned in no set order, since the query has no ORDER
                // BY.
                return mes.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 获取功率等级列表 
        /// </summary>
        /// <returns></returns>
        public List<object> getPowerGradeOption()
        {
            // Only NULLs are excluded here, unlike getFinalGradeOption, so an empty-string
            // power_grade can appear as an option.
            string sql = @"select distinct power_grade from mes_main.dbo.assembly_status
                where power_grade is not null
                ";
            using (mesModel mes = new mesModel())
            {
                // Copies the distinct grades into a new list while the context is still open.
                return mes.DynamicListFromSql(sql).ToList();
            }
        }
        /// <summary>
        /// 通过ID查询车间
        /// </summary>
        /// <returns></returns>
        public List<dynamic> QueryWorkshopid(string id)
        {
            using (mesModel mes = new mesModel())
            {
                // Looks up one active area by area_code. An unknown or inactive code gives an
                // empty list, and a null id is compared as ''.
                string sql = @"SELECT 
            descriptions
             ,plant_code
             ,active_flag
             FROM mes_main.dbo.df_areas 
             WHERE active_flag='1' and area_code='" + EscapeSqlValue(id)+"'";
                // If the lookup returns null, the method returns null.
                List<dynamic> list = mes.DynamicListFromSql(sql);

                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }

        /// <summary>
        /// 班次
        /// </summary>
        /// <returns></returns>
        public List<dynamic> QueryWorkTime()
        {
            using (mesModel mes = new mesModel())
            {

                // TOP 1000 caps the number of returned shift rows. shift_time, end_time and
                // is_nextday are returned as stored, with no conversion.
                string sql = @"SELECT TOP 1000 [shift_type]
      ,[descriptions]
      ,[active_flag]
      ,[shift_time]
      ,[end_time]
      ,[is_nextday]
  FROM [mes_main].[dbo].[df_shift_type] where active_flag = 1";

                // The shift rows are returned as given by DynamicListFromSql; a null result passes
                // through as null.
                List<dynamic> list = mes.DynamicListFromSql(sql);

                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }


        /// <summary>
        /// 查询电池供应商
        /// </summary>
        /// <returns></returns>
        public List<dynamic> Querydianchi()
        {
            using (mesModel mes = new mesModel())
            {
                // Returns each distinct cell_supplier once from rows whose _flag is '1'.
                string sql = @"select distinct cell_supplier from mes_main.dbo.dicing_info_input
                                where _flag='1'";
                // If the query returns null, the caller gets null.
                List<dynamic> list = mes.DynamicListFromSql(sql);


                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }


        /// <summary>
        /// 查询班次
        /// </summary>
        /// <returns></returns>
        public List<dynamic> QueryWorkTimehs()
        {
            using (mesModel mes = new mesModel())
            {

                // Same source table and _flag filter as Querydianchi, but returns distinct
                // class_type values.
                string sql = @"select distinct class_type from mes_main.dbo.dicing_info_input
                                where _flag='1'";

                // The distinct class types are returned as a new object list, or null if the query
                // returns null.
                List<dynamic> list = mes.DynamicListFromSql(sql);

                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }

        /// <summary>
        /// 工单里面电池类型
        /// </summary>
        /// <returns></returns>
        public List<dynamic> QueryCrysType()
        {
            using (mesModel mes = new mesModel())
            {

                // Reads the df_source entries in the fixed group CRYS_TYPE. QueryDfSource runs the
                // same query for any group name.
                string sql = @"SELECT  [source_id]
      ,[source_group_name]
      ,[source_group_desc]
      ,[source_desc]
      ,[source_value]
      ,[snd_group]
      ,[active_flag]
  FROM [mes_main].[dbo].[df_source]
 where source_group_name='CRYS_TYPE' and active_flag='1'";

                // Null passes through; otherwise the rows are copied into a new list.
                List<dynamic> list = mes.DynamicListFromSql(sql);

                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }



        /// <summary>
        /// 工单里面单插数量
        /// </summary>
        /// <returns></returns>
        public List<dynamic> QueryDfSource(string type)
        {
            using (mesModel mes = new mesModel())
            {

                // type picks the source_group_name. An unknown group gives an empty list, not
                // null.
                string sql = @"SELECT  [source_id]
      ,[source_group_name]
      ,[source_group_desc]
      ,[source_desc]
      ,[source_value]
      ,[snd_group]
      ,[active_flag]
  FROM [mes_main].[dbo].[df_source]
 where source_group_name='" + EscapeSqlValue(type) + "' and active_flag='1'";

                // The rows come back with the same columns as QueryCrysType.
                List<dynamic> list = mes.DynamicListFromSql(sql);

                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }





        /// <summary>
        /// 工单里面工单类型
        /// </summary>
        /// <returns></returns>
        public List<dynamic> QueryWorkOrderType()
        {
            using (mesModel mes = new mesModel())
            {

                // Returns every column and every row of df_wo_type, with no active filter.
                string sql = @"SELECT *  FROM [mes_main].[dbo].[df_wo_type] ";

                // If the query returns null, the caller gets null.
                List<dynamic> list = mes.DynamicListFromSql(sql);

                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }


        /// <summary>
        /// Lists the id and description of workstations in one area whose process_code is M10.
        /// </summary>
        public List<dynamic> QueryMachine(dynamic areacode)
        {
            using (mesModel mes = new mesModel())
            {

                // areacode is cast to object so that EscapeSqlValue is bound at compile time and
                // the concatenation stays a plain string instead of a dynamic expression.
                string sql = @"SELECT wks_id
              ,wks_desc
              FROM mes_main.dbo.config_workstation 
              WHERE process_code='M10'and area_code='" + EscapeSqlValue((object)areacode) + "'";

                // Null passes through; otherwise the rows are copied into a new list.
                List<dynamic> list = mes.DynamicListFromSql(sql);

                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }

        /// <summary>
        /// 跟踪查询设备
        /// </summary>
        /// <returns></returns>
        public List<dynamic> QueryMachinenew(dynamic areacode)
        {
            using (mesModel mes = new mesModel())
            {

                // Same as QueryMachine but with no process filter. WHERE 1=1 leaves the area
                // condition as the only restriction, so all workstations in the area are returned.
                string sql = @"SELECT wks_id
              ,wks_desc
              FROM mes_main.dbo.config_workstation 
              WHERE 1=1 and area_code='" + EscapeSqlValue((object)areacode) + "'";

                List<dynamic> list = mes.DynamicListFromSql(sql);

                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }

        /// <summary>
        /// Lists workstations filtered by process code and/or area. Either argument may be null or
        /// empty to skip that filter, and with both empty every configured workstation is returned.
        /// </summary>
        public List<dynamic> QueryMachineByStatus(string processcode, string areacode)
        {
            using (mesModel mes = new mesModel())
            {
                // Collects the optional conditions. Each one starts with "and" so it can follow
                // the WHERE 1=1 placeholder in any combination.
                string processCodeWhere = string.Empty;
                // Example: processcode "M10" with areacode "" gives "and process_code = 'M10' ",
                // so the area filter is left out.
                if (!string.IsNullOrEmpty(processcode))
                {
                    processCodeWhere += "and process_code = '" + EscapeSqlValue(processcode) + "' ";
                }
                if (!string.IsNullOrEmpty(areacode))
                {
                    processCodeWhere += "and area_code = '" + EscapeSqlValue(areacode) + "' ";
                }
                // The trailing space after each clause keeps consecutive clauses apart when both
                // are present.
                string sql = @"SELECT wks_id
              ,wks_desc
              FROM mes_main.dbo.config_workstation 
              WHERE 1=1 " + processCodeWhere;

                // Null passes through; otherwise the rows are copied into a new list.
                List<dynamic> list = mes.DynamicListFromSql(sql);

                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }


        /// <summary>
        /// 查询工位的二维码
        /// </summary>
        /// <returns></returns>
        public List<object> StationInfos(string station,string bt,string et,string workshop,string line)
        {
            using (mesModel mes = new mesModel())
            {
                // Collects optional filters. Each non-empty argument adds one "and ..." clause,
                // appended after the WHERE 1=1 placeholder.
                string where=string.Empty;

                // station matches the process description (df_processes.descriptions) through the
                // workstation's process_code, not the workstation name.
                if(!string.IsNullOrEmpty(station))
                {
                    where+="and c.descriptions = '" + EscapeSqlValue(station) + "' ";
                }

                 // bt and et are passed as string literals and compared with wks_visit_date on the
                 // server. Both bounds are inclusive, and either may be left out to leave that
                 // side open.
                 if(!string.IsNullOrEmpty(bt))
                {
                    where+="and a.wks_visit_date >= '" + EscapeSqlValue(bt) + "' ";
                }

                 if(!string.IsNullOrEmpty(et))
                {
                    where+="and a.wks_visit_date <= '" + EscapeSqlValue(et) + "' ";
                }

                // The workshop and line filters use alias d, a second join of config_workstation
                // on the same wks_id. The filters therefore act on the visited workstation's own
                // area and line.
                if(!string.IsNullOrEmpty(workshop))
                {
                    where+="and d.area_code = '" + EscapeSqlValue(workshop) + "' ";
                }

                if(!string.IsNullOrEmpty(line))
                {
                    where+="and d.line_id = '" + EscapeSqlValue(line) + "' ";
                }


                 // Counts non-null serial_nbr visits per workstation id and description, after the
                 // optional filters. Because the filters sit in WHERE, a clause on c or d also
                 // drops rows whose left join found no match.
                 string sql = @"SELECT a.wks_id,b.wks_desc,COUNT(a.serial_nbr) as WksNbr
  FROM [mes_main].[dbo].[trace_workstation_visit] a
  LEFT JOIN mes_main.dbo.config_workstation b
  on a.wks_id = b.wks_id
  left join [mes_main].[dbo].[df_processes] c
  on b.process_code = c.process_code
 left join [mes_main].[dbo].[config_workstation] d
  on d.wks_id = a.wks_id
  where 1=1 "+where+@"
  group by a.wks_id,b.wks_desc";


 

                // The result holds one row per workstation with its WksNbr count. A null result
                // from the query is returned as null.
                List<dynamic> list = mes.DynamicListFromSql(sql);

                if (list != null)
                {
                    return (from o in list select (object)o).ToList();
                }

                return null;
            }
        }

    }
}
