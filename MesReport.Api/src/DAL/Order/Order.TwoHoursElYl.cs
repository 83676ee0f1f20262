/*
 * Runs one SQL Server query that reports, for one area, today's counts in twelve two-hour slots. A
 * common table expression lists the slot labels 2 through 24, each paired with the area. Two
 * grouped subqueries are left-joined to it. The first counts rows in the el table with process
 * code QEL. The second counts distinct serial numbers in the defects table at workstations whose
 * configured process code is QEL. The area string is pasted directly into the SQL text, and the
 * rows come back as a list of dynamic objects, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Warehouse.DAL.Order
{
    public partial class Order
    {
		 /// <summary>
		 /// Returns one row per slot with area_code, times, qel and qeldef. Every slot and area
		 /// pair appears once in the expression and at most once in each grouped subquery, so a
		 /// successful run yields exactly twelve rows ordered by slot. Isnull turns slots with no
		 /// records into 0. "Today" is decided by matching year, month and day against GETDATE(),
		 /// which is the database server's clock. Records whose workstation has no
		 /// config_workstation row are not counted, because the area_code filter cannot match a
		 /// null.
		 /// </summary>
		 public List<dynamic> TwohoursELYL(string workshop)
        {          
              // The context is disposed when this block ends, so the rows must be read into a list
              // inside it, before either return leaves the block.
              using (var db = new mesModel())
				{
								// A null workshop is treated as an empty string. Each single quote
								// is doubled because the value is placed inside quoted SQL
								// literals; for example A'1 becomes A''1, which SQL Server reads
								// back as A'1.
								string area = (workshop ?? "").Replace("'", "''");
								// Each slot is labelled by the hour that ends it. A record at
								// 09:40 has DATEPART hour 9, matches the branch from 8 to under
								// 10, and is counted in slot 10; a record at 23:59 lands in slot
								// 24. The CASE yields string labels that are compared with the
								// integer times column, and SQL Server converts them to int by
								// type precedence, so '10' joins to 10. Every fragment ends with a
								// line break, which confines each -- comment in the text to its
								// own line so the rest of the query still runs.
								string sql = "with dateTimes\r\n" +
									" as(\r\n" +
									"\t\t\tselect 2 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t        union all\r\n" +
									"\t        select 4 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t        union all\r\n" +
									"\t        select 6 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t        union all\r\n" +
									"\t        select 8 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t        union all\r\n" +
									"\t        select 10 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t        union all\r\n" +
									"\t        select 12 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t\t\tunion all\r\n" +
									"\t        select 14 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t\t\tunion all\r\n" +
									"\t        select 16 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t\t\tunion all\r\n" +
									"\t        select 18 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t\t\tunion all\r\n" +
									"\t        select 20 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t\t\tunion all\r\n" +
									"\t        select 22 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									"\t\t\tunion all\r\n" +
									"\t        select 24 as times,\r\n" +
									"\t\t\t'" + area + "' as area_code\r\n" +
									" )\r\n" +
									"select dateTimes.area_code,dateTimes.times,isnull(QEL.el, 0) as qel,isnull(QELdef.el, 0) as qeldef\r\n" +
									"\r\n" +
									"from dateTimes\r\n" +
									"left join(SELECT count(serial_nbr) as el,case  \r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'\r\n" +
									"\t\t\t\tend times,ZD.area_code\r\n" +
									"\t\t\t\tFROM[mes_level2_iface].[dbo].[el] a\r\n" +
									"\t\t\t\tleft join mes_main.dbo.config_workstation ZD on a.wks_id = ZD.wks_id\r\n" +
									"        where 1 = 1\r\n" +
									"        and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            \r\n" +
									"        and a.process_code = 'QEL' and ZD.area_code in ('" + area + "') --and a.wks_id != 'QEL003'\r\n" +
									"         group by \r\n" +
									"\t\t\tcase when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'\r\n" +
									"            when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'\r\n" +
									"            when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'\r\n" +
									"            when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'\r\n" +
									"\t\t\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'\r\n" +
									"            when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'\r\n" +
									"            when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'\r\n" +
									"            when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'\r\n" +
									"\t\t\t\t\t\twhen DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'\r\n" +
									"            when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'\r\n" +
									"            when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'\r\n" +
									"            when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'\r\n" +
									"\t\t\tend,ZD.area_code) QEL on dateTimes.times = QEL.times and dateTimes.area_code = QEL.area_code\r\n" +
									"left join(SELECT count(distinct serial_nbr) as el,case  \r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '0' and DATEPART(HH, a.create_date) < '2'  then '2'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '2' and DATEPART(HH, a.create_date) < '4'  then '4'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '4' and DATEPART(HH, a.create_date) < '6'  then '6'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '6' and DATEPART(HH, a.create_date) < '8'  then '8'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '8' and DATEPART(HH, a.create_date) < '10'  then '10'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '10' and DATEPART(HH, a.create_date) < '12'  then '12'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '12' and DATEPART(HH, a.create_date) < '14'  then '14'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '14' and DATEPART(HH, a.create_date) < '16'  then '16'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '16' and DATEPART(HH, a.create_date) < '18'  then '18'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '18' and DATEPART(HH, a.create_date) < '20'  then '20'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '20' and DATEPART(HH, a.create_date) < '22'  then '22'\r\n" +
									"\t\t\t\twhen DATEPART(HH, a.create_date)>= '22' and DATEPART(HH, a.create_date) < '24'  then '24'\r\n" +
									"\t\t\t\tend times,ZD.area_code\r\n" +
									"\t\t\t\tFROM[mes_main].[dbo].[defects] a\r\n" +
									"\t\t\t\tleft join mes_main.dbo.config_workstation ZD on a.wks_id = ZD.wks_id\r\n" +
									"        where 1 = 1\r\n" +
									"        and YEAR(a.create_date)= YEAR(GETDATE()) and month(a.create_date)= month(GETDATE()) and day(a.create_date)= day(GETDATE())            \r\n" +
									"        and ZD.process_code = 'QEL' and ZD.area_code in ('" + area + "') --and a.wks_id != 'QEL003'\r\n" +
									"        group by \r\n" +
									"\t\t\tcase when DATEPART(HH, a.create_date)>= '0' and DATEPART(HH, a.create_date) < '2'  then '2'\r\n" +
									"            when DATEPART(HH, a.create_date)>= '2' and DATEPART(HH, a.create_date) < '4'  then '4'\r\n" +
									"            when DATEPART(HH, a.create_date)>= '4' and DATEPART(HH, a.create_date) < '6'  then '6'\r\n" +
									"            when DATEPART(HH, a.create_date)>= '6' and DATEPART(HH, a.create_date) < '8'  then '8'\r\n" +
									"\t\t\t\t\t\twhen DATEPART(HH, a.create_date)>= '8' and DATEPART(HH, a.create_date) < '10'  then '10'\r\n" +
									"            when DATEPART(HH, a.create_date)>= '10' and DATEPART(HH, a.create_date) < '12'  then '12'\r\n" +
									"            when DATEPART(HH, a.create_date)>= '12' and DATEPART(HH, a.create_date) < '14'  then '14'\r\n" +
									"            when DATEPART(HH, a.create_date)>= '14' and DATEPART(HH, a.create_date) < '16'  then '16'\r\n" +
									"\t\t\t\t\t\twhen DATEPART(HH, a.create_date)>= '16' and DATEPART(HH, a.create_date) < '18'  then '18'\r\n" +
									"            when DATEPART(HH, a.create_date)>= '18' and DATEPART(HH, a.create_date) < '20'  then '20'\r\n" +
									"            when DATEPART(HH, a.create_date)>= '20' and DATEPART(HH, a.create_date) < '22'  then '22'\r\n" +
									"            when DATEPART(HH, a.create_date)>= '22' and DATEPART(HH, a.create_date) < '24'  then '24'\r\n" +
									"\t\t\tend,ZD.area_code\r\n" +
									"\t\t\t\t ) QELdef on dateTimes.times = QELdef.times and dateTimes.area_code = QELdef.area_code\r\n" +
									"\r\n" +
									"order by dateTimes.area_code,dateTimes.times";

								    // All filtering, bucketing and counting happen in the
								    // database; the C# side only collects the rows the query
								    // returns.
								    var eqpt_list = db.DynamicListFromSql(sql, null);
                    if (eqpt_list != null)
                    {
                        // ToList enumerates the rows into a new list while the context is still
                        // open.
                        return eqpt_list.ToList();
                    }
                // Reached only when the helper yields null. Callers then get null rather than an
                // empty list and must check for it before reading rows.
                return null;
            }
        }
          
    }
}
