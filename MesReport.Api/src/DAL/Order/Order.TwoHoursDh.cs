/*
 * Builds a same-day production report for a set of workshop areas, split into two-hour slots per
 * area code, by running one raw SQL statement and returning its rows. The caller's area list is
 * escaped once and spliced into five IN filters, one in each subquery. A driving subquery counts
 * workstation visits per process code. Four more count IV records, EL records for the HEL and QEL
 * process codes, and packed records that have a pallet number, each bucketed and grouped the same
 * way. These four are left-joined to the driving subquery on slot and area. The rows come back as
 * a list of dynamic objects, or as null when the query helper returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Order
{
    public partial class Order
    {
        /// <summary>
        /// Takes workshop as one string of area codes separated by the three characters quote,
        /// comma, quote, which is the shape the SQL IN list needs, for example A1','A2. Each
        /// returned element is one row of the joined query: area_code, the slot label times, six
        /// visit counts, and the iv, el, qel and bz counts. A row exists only for a slot and area
        /// where the driving visit subquery found at least one visit. Counts that appear only in
        /// the IV, EL or packing tables for some other slot are dropped.
        /// </summary>
        public List<Object> TwohoursHJDH(string workshop)
        {

            // The context is created for each call and disposed when the using block ends. Every
            // read of the result must therefore happen inside this block, which is why the rows
            // are copied into a list before returning.
            using (var db = new mesModel())
            {
                // Splits on the quote-comma-quote separator, doubles any single quote left inside
                // each code, then rejoins the pieces with the same separator. The string can then
                // sit between the literal quotes that the SQL wraps around it. For example,
                // A1','O'K splits into A1 and O'K, becomes A1','O''K, and gives in ('A1','O''K').
                // A null workshop becomes the empty string and gives in (''), which matches only
                // rows whose area_code is empty. A stray leading or trailing quote is doubled
                // rather than read as a separator.
                var areaList = string.Join("','", (workshop ?? "").Split(new[] { "','" }, StringSplitOptions.None).Select(w => w.Replace("'", "''")));

                // Each subquery maps the hour of its date column to a two-hour slot labelled by
                // that slot's exclusive upper hour: hour 0 or 1 gives '2', 13 gives '14', and 23
                // gives '24'. The quoted bounds are compared against the integer from DATEPART,
                // and SQL Server converts them to numbers. The same CASE is repeated in GROUP BY
                // because SQL Server cannot group by a select alias. Each subquery keeps only
                // today's rows by matching year, month and day against GETDATE() on the database
                // server. In GZ, COUNT over CASE without ELSE counts only matching rows, so each
                // named column counts one process code.
                var sql = @"select GZ.area_code,GZ.times,GZ.焊接,GZ.叠层,GZ.层压,GZ.装框,GZ.清洗, isnull(IV.iv, 0) as iv,isnull(EL.el, 0) as el,GZ.全检,isnull(QEL.el, 0) as qel,isnull(BZ.bz, 0) as bz
from(
SELECT case  
            when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            COUNT(CASE WHEN b.process_code = 'M10' THEN 1 END) AS 焊接,
            COUNT(CASE WHEN b.process_code = 'M15' THEN 1 END) AS 叠层,
            COUNT(CASE WHEN b.process_code = 'N30' THEN 1 END) AS 层压,
            COUNT(CASE WHEN b.process_code = 'M45' THEN 1 END) AS 装框,
            COUNT(CASE WHEN b.process_code = 'N50' THEN 1 END) AS 清洗,
            COUNT(CASE WHEN b.process_code = 'N60' THEN 1 END) AS 全检,
            b.area_code
            FROM[mes_main].[dbo].[trace_workstation_visit] a
            join mes_main.dbo.config_workstation b
            on a.wks_id = b.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and b.area_code in ('" + areaList + @"')
            group by 
			case              when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'
end,b.area_code)GZ
left join(SELECT count(serial_nbr) as iv,case  
            when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[iv] a
            left join mes_main.dbo.config_workstation ZD
            on a.wks_id = ZD.wks_id
            where 1 = 1
           and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and ZD.area_code in ('" + areaList + @"') 
            group by 
			case              when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'
end,ZD.area_code)IV
on GZ.times = IV.times and GZ.area_code = IV.area_code
left join(SELECT count(serial_nbr) as el,case  
			when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[el] a
           left join mes_main.dbo.config_workstation ZD
            on a.wks_id = ZD.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and a.process_code = 'HEL' and ZD.area_code in ('" + areaList + @"')
            group by 
			case              when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'
end,ZD.area_code)EL
on GZ.times = EL.times and GZ.area_code = EL.area_code
left join(SELECT count(serial_nbr) as el,case  
			when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[el] a
           left join mes_main.dbo.config_workstation ZD
            on a.wks_id = ZD.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and a.process_code = 'QEL' and ZD.area_code in ('" + areaList + @"')
            group by 
			case              when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'
end,ZD.area_code) QEL
on GZ.times = QEL.times and GZ.area_code = QEL.area_code
left join(SELECT count(serial_nbr) as bz,case  
			when DATEPART(HH, a.pack_date)>= '0' and DATEPART(HH, a.pack_date) < '2'  then '2'

            when DATEPART(HH, a.pack_date)>= '2' and DATEPART(HH, a.pack_date) < '4'  then '4'

            when DATEPART(HH, a.pack_date)>= '4' and DATEPART(HH, a.pack_date) < '6'  then '6'

            when DATEPART(HH, a.pack_date)>= '6' and DATEPART(HH, a.pack_date) < '8'  then '8'
            when DATEPART(HH, a.pack_date)>= '8' and DATEPART(HH, a.pack_date) < '10'  then '10'

            when DATEPART(HH, a.pack_date)>= '10' and DATEPART(HH, a.pack_date) < '12'  then '12'

            when DATEPART(HH, a.pack_date)>= '12' and DATEPART(HH, a.pack_date) < '14'  then '14'

            when DATEPART(HH, a.pack_date)>= '14' and DATEPART(HH, a.pack_date) < '16'  then '16'
            when DATEPART(HH, a.pack_date)>= '16' and DATEPART(HH, a.pack_date) < '18'  then '18'

            when DATEPART(HH, a.pack_date)>= '18' and DATEPART(HH, a.pack_date) < '20'  then '20'

            when DATEPART(HH, a.pack_date)>= '20' and DATEPART(HH, a.pack_date) < '22'  then '22'

            when DATEPART(HH, a.pack_date)>= '22' and DATEPART(HH, a.pack_date) < '24'  then '24'

            end times,
            b.area_code
            FROM[mes_main].[dbo].[assembly_status] a
			left join mes_main.dbo.wo_mfg b on a.workorder = b.workorder
            where 1 = 1
            and YEAR(a.pack_date)= YEAR(GETDATE()) and month(a.pack_date)= month(GETDATE()) and day(a.pack_date)= day(GETDATE())            
        and a.pallet_nbr is not null and b.area_code in ('" + areaList + @"')
            group by 
			case              when DATEPART(HH, a.pack_date)>= '0' and DATEPART(HH, a.pack_date) < '2'  then '2'

            when DATEPART(HH, a.pack_date)>= '2' and DATEPART(HH, a.pack_date) < '4'  then '4'

            when DATEPART(HH, a.pack_date)>= '4' and DATEPART(HH, a.pack_date) < '6'  then '6'

            when DATEPART(HH, a.pack_date)>= '6' and DATEPART(HH, a.pack_date) < '8'  then '8'
            when DATEPART(HH, a.pack_date)>= '8' and DATEPART(HH, a.pack_date) < '10'  then '10'

            when DATEPART(HH, a.pack_date)>= '10' and DATEPART(HH, a.pack_date) < '12'  then '12'

            when DATEPART(HH, a.pack_date)>= '12' and DATEPART(HH, a.pack_date) < '14'  then '14'

            when DATEPART(HH, a.pack_date)>= '14' and DATEPART(HH, a.pack_date) < '16'  then '16'
            when DATEPART(HH, a.pack_date)>= '16' and DATEPART(HH, a.pack_date) < '18'  then '18'

            when DATEPART(HH, a.pack_date)>= '18' and DATEPART(HH, a.pack_date) < '20'  then '20'

            when DATEPART(HH, a.pack_date)>= '20' and DATEPART(HH, a.pack_date) < '22'  then '22'

            when DATEPART(HH, a.pack_date)>= '22' and DATEPART(HH, a.pack_date) < '24'  then '24'
end,b.area_code) BZ
on GZ.times = BZ.times and GZ.area_code = BZ.area_code
order by GZ.area_code
";
                // The whole statement is passed with null as the second argument. The area codes
                // are already inlined by the escaping step, and the day comes from the database
                // clock. In the result, isnull turns a slot missing from IV, EL, QEL or BZ into 0.
                // Rows are ordered by area_code only, so the query does not fix the order of slots
                // within an area. The IV, EL and QEL subqueries filter on the left-joined
                // workstation's area_code, so visits whose wks_id has no configured workstation
                // are excluded. BZ takes its area from the work order instead.
                var res = db.DynamicListFromSql(sql, null);
                // A null from the helper is passed on as null rather than turned into an empty
                // list, so callers have to handle both a null return and a list with no rows.
                if (res != null)
                {
                    // ToList copies the rows into a new list while db is still open, before the
                    // using block disposes it.
                    return res.ToList();
                }
                // Reached only when the helper returned null.
                return null;
            }
        }

    }
}
