/*
 * Builds and runs one SQL Server query that reports, for a single area code and the current
 * calendar day, how many workstation visits each hour saw at seven process codes. Beside those it
 * gives hourly counts from the iv table and from the el table, split by process code HEL and QEL.
 * TwohoursHSYL opens a mesModel, escapes the workshop argument, splices it into the query text
 * four times and hands the text to DynamicListFromSql. It returns one row per area code and hour
 * bucket that had visits, or null when the helper yields null. Nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json;

//数据访问命名空间
namespace Warehouse.DAL.Order
{
    /// <summary>
    ///  数据访问类: Order
    /// </summary>
    public partial class Order
    {
        /// <summary>
        /// 产量层叠比监控看板
        /// </summary>
        public List<object> TwohoursHSYL(string workshop)
        {
            // The mesModel instance lives only for this call. The using block disposes it whenever
            // the method leaves: through the return inside the if, by falling through to the final
            // return, or when the query throws. No exception is caught here.
            using (var MyGzOrderdata = new mesModel())
            {
                // A null workshop is treated as an empty string, and every single quote is doubled
                // so the value stays inside one SQL string literal. For example, O'B becomes O''B
                // and the filter reads in ('O''B'). The whole value sits between one pair of
                // quotes, so a comma-separated text such as A1,A2 is compared as one literal and
                // each call matches at most one area code. The same escaped value is spliced into
                // all four subqueries. If one filter were changed without the others, the IV, EL
                // or QEL columns would fall back to 0 for areas the main subquery keeps.
                string safeWorkshop = (workshop ?? string.Empty).Replace("'", "''");
                // Every subquery buckets visits by hour with the same CASE: hour h from
                // DATEPART(HH) maps to the string h+1, so a visit at 14:37 lands in bucket '15'
                // and one at 00:05 in '1'. The literals are converted to int for the comparison,
                // but times itself is text. ORDER BY uses only area_code, so rows within one area
                // come in no guaranteed hour order. The date filter compares year, month and day
                // with GETDATE(), so only the database server's current calendar day counts. GZ
                // drives the result: an hour with iv or el records but no trace_workstation_visit
                // rows produces no row.
                string sql = @"select GZ.area_code,GZ.times,GZ.焊接,GZ.叠层,GZ.层压,GZ.层压后检验,GZ.装框,GZ.清洗, isnull(IV.iv, 0) as iv,isnull(EL.el, 0) as el,GZ.全检,isnull(QEL.el, 0) as qel
from(
SELECT case              
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '1'
            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'
            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '3'
            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'
            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '5'
            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'
            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '7'       
            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '9'
            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'
            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '11'
            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '13'
            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'
            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '15'     
            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '17'
            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'
            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '19'
            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'
            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '21'
            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'
            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '23'
            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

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
        and b.area_code in ('" + safeWorkshop + @"')
            group by 
			case             
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '1'
            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'
            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '3'
            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'
            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '5'
            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'
            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '7'       
            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '9'
            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'
            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '11'
            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '13'
            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'
            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '15'     
            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '17'
            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'
            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '19'
            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'
            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '21'
            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'
            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '23'
            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'
end,b.area_code)GZ
left join(SELECT count(serial_nbr) as iv,case              
            
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '1'
            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'
            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '3'
            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'
            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '5'
            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'
            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '7'       
            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '9'
            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'
            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '11'
            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '13'
            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'
            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '15'     
            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '17'
            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'
            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '19'
            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'
            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '21'
            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'
            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '23'
            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[iv] a            left join mes_main.dbo.config_workstation ZD            on a.wks_id = ZD.wks_id
            where 1 = 1
           and YEAR(a.wks_visit_date) = YEAR(GETDATE()) and month(a.wks_visit_date) = month(GETDATE()) and day(a.wks_visit_date) = day(GETDATE())            
        and ZD.area_code in ('" + safeWorkshop + @"') 
            group by 
			case                         
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '1'
            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'
            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '3'
            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'
            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '5'
            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'
            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '7'       
            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '9'
            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'
            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '11'
            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '13'
            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'
            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '15'     
            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '17'
            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'
            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '19'
            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'
            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '21'
            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'
            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '23'
            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

end,ZD.area_code)IV
on GZ.times = IV.times and GZ.area_code = IV.area_code
left join(SELECT count(serial_nbr) as el,case  
			when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '1'
            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'
            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '3'
            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'
            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '5'
            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'
            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '7'       
            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '9'
            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'
            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '11'
            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '13'
            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'
            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '15'     
            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '17'
            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'
            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '19'
            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'
            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '21'
            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'
            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '23'
            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[el] a
           left join mes_main.dbo.config_workstation ZD            on a.wks_id = ZD.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and a.process_code = 'HEL' and ZD.area_code in ('" + safeWorkshop + @"')
            group by 
			case             
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '1'
            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'
            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '3'
            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'
            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '5'
            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'
            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '7'       
            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '9'
            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'
            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '11'
            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '13'
            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'
            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '15'     
            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '17'
            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'
            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '19'
            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'
            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '21'
            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'
            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '23'
            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

end,ZD.area_code)EL
on GZ.times = EL.times and GZ.area_code = EL.area_code
left join(SELECT count(serial_nbr) as el,case  
			when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '1'
            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'
            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '3'
            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'
            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '5'
            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'
            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '7'       
            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '9'
            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'
            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '11'
            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '13'
            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'
            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '15'     
            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '17'
            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'
            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '19'
            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'
            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '21'
            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'
            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '23'
            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[el] a
           left join mes_main.dbo.config_workstation ZD            on a.wks_id = ZD.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and a.process_code = 'QEL' and ZD.area_code in ('" + safeWorkshop + @"')
            group by 
			case              
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '1'
            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'
            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '3'
            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'
            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '5'
            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'
            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '7'       
            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '9'
            when DATEPART(HH, a.wks_visit_date) >= '9' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'
            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '11'  then '11'
            when DATEPART(HH, a.wks_visit_date) >= '11' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'
            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '13'  then '13'
            when DATEPART(HH, a.wks_visit_date) >= '13' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'
            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '15'  then '15'     
            when DATEPART(HH, a.wks_visit_date) >= '15' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '17'  then '17'
            when DATEPART(HH, a.wks_visit_date) >= '17' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'
            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '19'  then '19'
            when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'
            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '21'
            when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'
            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '23'
            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

end,ZD.area_code) QEL
on GZ.times = QEL.times and GZ.area_code = QEL.area_code
order by GZ.area_code

";

                // The second argument is null; the workshop value reaches the query only through
                // the spliced text. Each row has twelve columns: area_code, times, six process
                // counts, iv, el, the seventh process count 全检, then qel. Each COUNT(CASE ...)
                // counts only rows whose process_code matches, so a visit at another code adds
                // nothing to it. The iv, el and qel values come from left joins on times and
                // area_code wrapped in isnull, so an hour with 40 M10 visits but no el rows shows
                // el as 0, not null. In those three subqueries the filter on ZD.area_code also
                // drops records whose wks_id has no workstation row, despite the left join.
                List<object> list = MyGzOrderdata.DynamicListFromSql(sql, null);
                // Only a non-null result is returned. When DynamicListFromSql yields null, control
                // leaves the using block, the model is disposed, and the method falls through to
                // return null.
                if (list != null)
                {
                    // ToList copies the row references into a new List, so the caller gets a list
                    // separate from the one the helper returned, though the row objects are the
                    // same references. Leaving through this return disposes the model after the
                    // copy is made.
                    return list.ToList();
                }
            }

            // Reached only when the helper returned null, because the non-null path returns inside
            // the using block. Callers must check for null before using the result. Query errors
            // are not caught here and reach the caller as exceptions rather than as null.
            return null;
        }
    }
}
