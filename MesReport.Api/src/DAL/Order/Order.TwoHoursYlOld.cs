/*
 * Builds and runs one raw SQL query that counts, for a single workshop area and for today's date
 * only, production events in each of 24 hourly buckets. A fixed 24-row list of bucket labels is
 * left-joined to five grouped subqueries: workstation visits split by process code, IV records, EL
 * records of two process codes, and packed assemblies. Because of the left joins, hours with no
 * activity still appear, with zeros. The workshop string is spliced into the query text after its
 * apostrophes are doubled, and the rows come back through a mesModel context as a list of objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Order
{
    public partial class Order
    {
        //焊接成品和亮灯
        /// <summary>
        /// 当天各小时制程数量
        /// </summary>
        public List<object> TwohoursHJYLOld(string workshop)
        {
            // The context exists only for this call and is disposed when the block ends, whether
            // the query succeeds or throws. The rows are therefore copied into a List by ToList
            // below while the context is still open.
            using (var mes = new mesModel())
            {
                // Stays null unless the query call yields a non-null sequence, so callers must
                // handle a null return as well as a list.
                List<object> result = null;
                // Doubling each apostrophe turns a value such as A'B into A''B, which keeps it
                // inside the quoted SQL literal instead of ending it early. The value is spliced
                // into 29 places: the 24 rows of the dateTimes CTE and the area filter of each of
                // the five subqueries. A null workshop skips the replace, and C# concatenation
                // inserts nothing for a null string, so the query text matches the one built for
                // an empty workshop.
                if (workshop != null) workshop = workshop.Replace("'", "''");
                // Each subquery maps the hour of its timestamp to a label one higher than that
                // hour. DATEPART(HH) 0 gives '01', 9 gives '10' (a 09:30 record lands in '10'),
                // and 23 gives '00'. The quoted bounds such as '10' are converted to int because
                // DATEPART returns int, so the comparisons are numeric. The dateTimes CTE lists
                // exactly these 24 labels, each paired with the workshop, and every subquery is
                // left-joined to it on label and area code. A record counts only when its
                // timestamp's year, month and day equal GETDATE() on the database server.
                var str = @" with dateTimes
 as(
			select '01' as times,
			'" + workshop + @"' as area_code
	        union all
	        select '02' as times,
			'" + workshop + @"' as area_code
	        union all
	        select '03' as times,
			'" + workshop + @"' as area_code
	        union all
	        select '04' as times,
			'" + workshop + @"' as area_code
	        union all
	        select '05' as times,
			'" + workshop + @"' as area_code
	        union all
	        select '06' as times,
			'" + workshop + @"' as area_code
			union all
	        select '07' as times,
			'" + workshop + @"' as area_code
			union all
	        select '08' as times,
			'" + workshop + @"' as area_code
			union all
	        select '09' as times,
			'" + workshop + @"' as area_code
			union all
	        select '10' as times,
			'" + workshop + @"' as area_code
			union all
	        select '11' as times,
			'" + workshop + @"' as area_code
			union all
	        select '12' as times,
			'" + workshop + @"' as area_code 
            union all
            select '13' as times,
			'" + workshop + @"' as area_code 
            union all
            select '14' as times,
			'" + workshop + @"' as area_code 
            union all
            select '15' as times,
			'" + workshop + @"' as area_code 
            union all
             select '16' as times,
			'" + workshop + @"' as area_code 
            union all
            select '17' as times,
			'" + workshop + @"' as area_code 
            union all
            select '18' as times,
			'" + workshop + @"' as area_code 
            union all
            select '19' as times,
			'" + workshop + @"' as area_code 
            union all
            select '20' as times,
			'" + workshop + @"' as area_code 
            union all
            select '21' as times,
			'" + workshop + @"' as area_code 
            union all
            select '22' as times,
			'" + workshop + @"' as area_code 
            union all
            select '23' as times,
			'" + workshop + @"' as area_code 
            union all
            select '00' as times,
			'" + workshop + @"' as area_code 
 )
select dateTimes.area_code,dateTimes.times,isnull(GZ.焊接, 0)  as 焊接,isnull(GZ.叠层, 0) as 叠层,isnull(GZ.层压, 0) as 层压,isnull(GZ.层压后检验, 0) as 层压后检验,isnull(GZ.装框, 0) as 装框,isnull(GZ.清洗, 0) as 清洗, isnull(IV.iv, 0) as iv,isnull(EL.el, 0) as el,isnull(GZ.全检, 0) as 全检,isnull(QEL.el, 0) as qel,isnull(BZ.bz, 0) as bz
from dateTimes
left join (
SELECT case              when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '01'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '02'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '03'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '04'           

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '05'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '06'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '07'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '08'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '09'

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

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '00'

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
			case              when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '01'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '02'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '03'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '04'           

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '05'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '06'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '07'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '08'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '09'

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

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '00'
end,b.area_code)GZ
on dateTimes.times = GZ.times and dateTimes.area_code = GZ.area_code
left join(SELECT count(serial_nbr) as iv,case              when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '01'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '02'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '03'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '04'           

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '05'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '06'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '07'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '08'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '09'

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

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '00'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[iv] a            left join mes_main.dbo.config_workstation ZD            on a.wks_id = ZD.wks_id
            where 1 = 1
           and YEAR(a.wks_visit_date) = YEAR(GETDATE()) and month(a.wks_visit_date) = month(GETDATE()) and day(a.wks_visit_date) = day(GETDATE())            
        and ZD.area_code in ('" + workshop + @"') 
            group by 
			case              when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '01'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '02'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '03'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '04'           

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '05'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '06'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '07'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '08'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '09'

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

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '00'
end,ZD.area_code)IV
on dateTimes.times = IV.times and dateTimes.area_code = IV.area_code
left join(SELECT count(serial_nbr) as el,case  
			when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '01'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '02'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '03'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '04'           

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '05'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '06'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '07'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '08'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '09'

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

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '00'
            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[el] a
           left join mes_main.dbo.config_workstation ZD            on a.wks_id = ZD.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and a.process_code = 'HEL' and ZD.area_code in ('" + workshop + @"')
            group by 
			case 
           when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '01'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '02'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '03'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '04'           

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '05'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '06'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '07'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '08'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '09'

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

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '00'
end,ZD.area_code)EL
on dateTimes.times = EL.times and dateTimes.area_code = EL.area_code
left join(SELECT count(serial_nbr) as el,case  
			when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '01'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '02'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '03'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '04'           

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '05'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '06'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '07'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '08'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '09'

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

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '00'
            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[el] a
           left join mes_main.dbo.config_workstation ZD            on a.wks_id = ZD.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and a.process_code = 'QEL' and ZD.area_code in ('" + workshop + @"') --and a.wks_id != 'QEL003'
            group by 
			case            
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '01'

            when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '02'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '03'

            when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '04'           

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '05'

            when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '06'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '07'            

            when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '08'

            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '09'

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

            when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '00'
end,ZD.area_code) QEL
on dateTimes.times = QEL.times and dateTimes.area_code = QEL.area_code
left join(SELECT count(serial_nbr) as bz,case  
			when DATEPART(HH, a.pack_date) >= '0' and DATEPART(HH, a.pack_date) < '1'  then '01'

            when DATEPART(HH, a.pack_date) >= '1' and DATEPART(HH, a.pack_date) < '2'  then '02'

            when DATEPART(HH, a.pack_date) >= '2' and DATEPART(HH, a.pack_date) < '3'  then '03'

            when DATEPART(HH, a.pack_date) >= '3' and DATEPART(HH, a.pack_date) < '4'  then '04'           

            when DATEPART(HH, a.pack_date) >= '4' and DATEPART(HH, a.pack_date) < '5'  then '05'

            when DATEPART(HH, a.pack_date) >= '5' and DATEPART(HH, a.pack_date) < '6'  then '06'

            when DATEPART(HH, a.pack_date) >= '6' and DATEPART(HH, a.pack_date) < '7'  then '07'            

            when DATEPART(HH, a.pack_date) >= '7' and DATEPART(HH, a.pack_date) < '8'  then '08'

            when DATEPART(HH, a.pack_date) >= '8' and DATEPART(HH, a.pack_date) < '9'  then '09'

            when DATEPART(HH, a.pack_date) >= '9' and DATEPART(HH, a.pack_date) < '10'  then '10'

            when DATEPART(HH, a.pack_date) >= '10' and DATEPART(HH, a.pack_date) < '11'  then '11'

            when DATEPART(HH, a.pack_date) >= '11' and DATEPART(HH, a.pack_date) < '12'  then '12'

            when DATEPART(HH, a.pack_date) >= '12' and DATEPART(HH, a.pack_date) < '13'  then '13'
  
            when DATEPART(HH, a.pack_date) >= '13' and DATEPART(HH, a.pack_date) < '14'  then '14'
 
            when DATEPART(HH, a.pack_date) >= '14' and DATEPART(HH, a.pack_date) < '15'  then '15'

            when DATEPART(HH, a.pack_date) >= '15' and DATEPART(HH, a.pack_date) < '16'  then '16'

            when DATEPART(HH, a.pack_date) >= '16' and DATEPART(HH, a.pack_date) < '17'  then '17'

            when DATEPART(HH, a.pack_date) >= '17' and DATEPART(HH, a.pack_date) < '18'  then '18'           

            when DATEPART(HH, a.pack_date) >= '18' and DATEPART(HH, a.pack_date) < '19'  then '19'

            when DATEPART(HH, a.pack_date) >= '19' and DATEPART(HH, a.pack_date) < '20'  then '20'

            when DATEPART(HH, a.pack_date) >= '20' and DATEPART(HH, a.pack_date) < '21'  then '21'            

            when DATEPART(HH, a.pack_date) >= '21' and DATEPART(HH, a.pack_date) < '22'  then '22'

            when DATEPART(HH, a.pack_date) >= '22' and DATEPART(HH, a.pack_date) < '23'  then '23'

            when DATEPART(HH, a.pack_date) >= '23' and DATEPART(HH, a.pack_date) < '24'  then '00'

            end times,
            b.area_code
            FROM[mes_main].[dbo].[assembly_status] a
			left join mes_main.dbo.wo_mfg b on a.workorder = b.workorder
            where 1 = 1
            and YEAR(a.pack_date)= YEAR(GETDATE()) and month(a.pack_date)= month(GETDATE()) and day(a.pack_date)= day(GETDATE())            
        and a.pallet_nbr is not null and b.area_code in ('" + workshop + @"')
            group by 
			case             when DATEPART(HH, a.pack_date) >= '0' and DATEPART(HH, a.pack_date) < '1'  then '01'

            when DATEPART(HH, a.pack_date) >= '1' and DATEPART(HH, a.pack_date) < '2'  then '02'

            when DATEPART(HH, a.pack_date) >= '2' and DATEPART(HH, a.pack_date) < '3'  then '03'

            when DATEPART(HH, a.pack_date) >= '3' and DATEPART(HH, a.pack_date) < '4'  then '04'           

            when DATEPART(HH, a.pack_date) >= '4' and DATEPART(HH, a.pack_date) < '5'  then '05'

            when DATEPART(HH, a.pack_date) >= '5' and DATEPART(HH, a.pack_date) < '6'  then '06'

            when DATEPART(HH, a.pack_date) >= '6' and DATEPART(HH, a.pack_date) < '7'  then '07'            

            when DATEPART(HH, a.pack_date) >= '7' and DATEPART(HH, a.pack_date) < '8'  then '08'

            when DATEPART(HH, a.pack_date) >= '8' and DATEPART(HH, a.pack_date) < '9'  then '09'

            when DATEPART(HH, a.pack_date) >= '9' and DATEPART(HH, a.pack_date) < '10'  then '10'

            when DATEPART(HH, a.pack_date) >= '10' and DATEPART(HH, a.pack_date) < '11'  then '11'

            when DATEPART(HH, a.pack_date) >= '11' and DATEPART(HH, a.pack_date) < '12'  then '12'

            when DATEPART(HH, a.pack_date) >= '12' and DATEPART(HH, a.pack_date) < '13'  then '13'
  
            when DATEPART(HH, a.pack_date) >= '13' and DATEPART(HH, a.pack_date) < '14'  then '14'
 
            when DATEPART(HH, a.pack_date) >= '14' and DATEPART(HH, a.pack_date) < '15'  then '15'

            when DATEPART(HH, a.pack_date) >= '15' and DATEPART(HH, a.pack_date) < '16'  then '16'

            when DATEPART(HH, a.pack_date) >= '16' and DATEPART(HH, a.pack_date) < '17'  then '17'

            when DATEPART(HH, a.pack_date) >= '17' and DATEPART(HH, a.pack_date) < '18'  then '18'           

            when DATEPART(HH, a.pack_date) >= '18' and DATEPART(HH, a.pack_date) < '19'  then '19'

            when DATEPART(HH, a.pack_date) >= '19' and DATEPART(HH, a.pack_date) < '20'  then '20'

            when DATEPART(HH, a.pack_date) >= '20' and DATEPART(HH, a.pack_date) < '21'  then '21'            

            when DATEPART(HH, a.pack_date) >= '21' and DATEPART(HH, a.pack_date) < '22'  then '22'

            when DATEPART(HH, a.pack_date) >= '22' and DATEPART(HH, a.pack_date) < '23'  then '23'

            when DATEPART(HH, a.pack_date) >= '23' and DATEPART(HH, a.pack_date) < '24'  then '00'
end,b.area_code) BZ
on dateTimes.times = BZ.times and dateTimes.area_code = BZ.area_code
order by dateTimes.area_code,dateTimes.times asc
";
                // Each row holds area_code, times and eleven counts, with isnull turning a missing
                // group into 0. The seven visit counts use COUNT(CASE ... THEN 1 END) on codes
                // M10, M15, N30, N40, M45, N50 and N60, so rows with other codes add nothing. iv,
                // el and qel count non-null serial_nbr values, so repeated records are counted
                // again; el is filtered to HEL and qel to QEL. For these three, the area filter on
                // the joined config_workstation drops records that have no matching workstation.
                // bz counts assembly_status rows that have a pallet number, bucketed by pack_date,
                // with the area taken from the work order.
                var list = mes.DynamicListFromSql(str);

                // When the query succeeds it yields exactly 24 rows. Each subquery groups by label
                // and area code, so it matches at most one row per CTE row and the joins cannot
                // multiply rows. The rows are sorted by times as text, so label '00' (hour 23)
                // comes first and '23' (hour 22) comes last.
                if (list != null)
                {
                    // Copies the rows into a List<object> while mes is still open. The caller then
                    // holds a materialized list rather than a sequence that would be tied to the
                    // context.
                    result = list.ToList();
                }
                // Returned from inside the using block, so the context is disposed on the way out
                // after result has been filled. A query exception is not caught here; it reaches
                // the caller after disposal, and no partial result is returned.
                return result;
            }
        }
    }
}
