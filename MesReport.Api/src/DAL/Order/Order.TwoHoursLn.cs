/*
 * Builds one hourly production report for a single workshop area, covering only today's records.
 * One method, TwohoursHJLN, puts the area code into a SQL text, runs it through the mesModel
 * context and hands back the rows as a list of objects. The SQL makes three grouped subqueries
 * that each bucket records by hour of day and area: IV counts rows in the iv table, EL counts rows
 * in the el table with process code HEL, and GZ counts workstation visits for seven process codes.
 * It then joins them on hour and area. No state is shared between calls, since each call opens and
 * disposes its own model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using Apewer;
using Apewer.Supports;
using Apewer.Excels;
using One.MesReport.Web; 

namespace Warehouse.DAL.Order
{
    public partial class Order
    {
        /// <summary>
        /// Returns one row per hour and area that has at least one IV record today. Each row holds
        /// area_code, times (the hour as a string from '0' to '23'), the first six per-process
        /// visit counts, iv, el and finally the seventh per-process count. Because IV is the
        /// leftmost table and the others are LEFT JOINed onto it, an hour with EL or visit data but
        /// no IV rows produces no row at all. Returns null when the query helper yields null.
        /// </summary>
        public List<object> TwohoursHJLN(string workshop)
        {
            // A null workshop becomes an empty string, and each single quote is doubled so the
            // value stays inside the quoted literal it is spliced into. For example, A'B becomes
            // A''B, which SQL Server reads back as A'B. Because every quote is doubled, the whole
            // value is always one literal, so the IN clause matches exactly one area code, and a
            // comma-separated list is not split into several codes.
            workshop = (workshop ?? "").Replace("'", "''");
            // The model is disposed when the block exits, both on the normal return paths and when
            // the query throws.
            using (mesModel db = new mesModel())
            {
                string sql = @"select IV.area_code,IV.times,GZ.焊接,GZ.叠层,GZ.层压,GZ.层压后检验,GZ.装框,GZ.清洗, isnull(IV.iv, 0) as iv,isnull(EL.el, 0) as el,GZ.全检
from
(SELECT count(serial_nbr) as iv,case              
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '0'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '1'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '3'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '5'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '6'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '7'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '8'

            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '9'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '11'
            
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '13'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '15'

            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '16'

            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '17'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '19'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '21'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '23'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[iv] a            left join mes_main.dbo.config_workstation ZD            on a.wks_id = ZD.wks_id
            where 1 = 1
           and YEAR(a.wks_visit_date) = YEAR(GETDATE()) and month(a.wks_visit_date) = month(GETDATE()) and day(a.wks_visit_date) = day(GETDATE())            
        and ZD.area_code in ('" + workshop + @"') 
            group by 
			case              
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '0'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '1'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '3'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '5'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '6'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '7'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '8'

            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '9'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '11'
            
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '13'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '15'

            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '16'

            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '17'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '19'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '21'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '23'
end,ZD.area_code)IV
left join(SELECT count(serial_nbr) as el,case  
			when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '0'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '1'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '3'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '5'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '6'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '7'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '8'

            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '9'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '11'
            
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '13'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '15'

            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '16'

            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '17'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '19'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '21'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '23'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[el] a
           left join mes_main.dbo.config_workstation ZD            on a.wks_id = ZD.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and a.process_code = 'HEL' and ZD.area_code in ('" + workshop + @"')
            group by 
			case              
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '0'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '1'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '3'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '5'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '6'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '7'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '8'

            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '9'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '11'
            
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '13'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '15'

            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '16'

            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '17'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '19'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '21'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '23'
end,ZD.area_code)EL
on IV.times = EL.times and IV.area_code = EL.area_code
LEFT JOIN (SELECT case              
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '0'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '1'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '3'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '5'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '6'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '7'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '8'

            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '9'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '11'
            
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '13'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '15'

            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '16'

            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '17'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '19'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '21'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '23'

            end times,
            COUNT(CASE WHEN b.process_code = 'M10' THEN 1 END) AS 焊接,
            COUNT(CASE WHEN b.process_code = 'M15' THEN 1 END) AS 叠层,
            COUNT(CASE WHEN b.process_code = 'N30' THEN 1 END) AS 层压,
            COUNT(CASE WHEN b.process_code = 'N40' THEN 1 END) AS 层压后检验,
            COUNT(CASE WHEN b.process_code = 'M45' THEN 1 END) AS 装框,
            COUNT(CASE WHEN b.process_code = 'N50' THEN 1 END) AS 清洗,
            COUNT(CASE WHEN b.process_code = 'N60' THEN 1 END) AS 全检,
            b.area_code
            FROM[mes_main].[dbo].[trace_workstation_visit] a            join mes_main.dbo.config_workstation b            on a.wks_id = b.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date) = YEAR(GETDATE()) and month(a.wks_visit_date) = month(GETDATE()) and day(a.wks_visit_date) = day(GETDATE())            
        and b.area_code in ('" + workshop + @"')
            group by 
			case              
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '0'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '1'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '3'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '5'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '6'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '7'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '8'

            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '9'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '11'
            
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '13'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '15'

            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '16'

            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '17'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '19'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '21'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '23'
end,b.area_code)GZ
on GZ.times = IV.times and GZ.area_code = IV.area_code
order by GZ.area_code
";
                // Runs the assembled text through the model's dynamic-list helper with null as its
                // second argument. The area code reaches the database only through the SQL text
                // itself.
                var query = db.DynamicListFromSql(sql, null);
                // Only a null result is treated specially here. A non-null result with no rows
                // still becomes an empty list below, so callers must tell null apart from an empty
                // list.
                if (query != null)
                {
                    // ToList materialises the result into a new List<object> while the model is
                    // still open, before the using block disposes it.
                    return query.ToList();
                }

                // Reached only when the helper returned null, and the caller then receives null
                // rather than an empty list.
                return null;
            }
        }
    }
}
