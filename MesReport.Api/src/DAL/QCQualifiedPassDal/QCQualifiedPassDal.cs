/*
 * Computes pass percentages for a production line by day, by month or by time slot, comparing
 * defect counts with a throughput count taken from a second station table. Each public method
 * follows the same path. It doubles single quotes in its arguments with EscapeSql, then builds
 * optional AND clauses for workshop, line and date range. It then chooses a set of time buckets
 * and splices everything into one multi-statement T-SQL batch. The batch goes to a new mesModel
 * instance, and the result of DynamicListFromSql comes back as a list. The class keeps no fields,
 * and every batch drops and recreates the temp tables it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.Interoperation;
using Apewer.Source;
using One;
using System.Data.SqlClient;

namespace Warehouse.DAL.QCQualifiedPassDal
{
    /// <summary>
    /// Has no instance state. Each query method creates its own mesModel inside a using block and
    /// disposes it before returning.
    /// </summary>
    public class QCQualifiedPassDal
    {
        /// <summary>
        /// Doubles every single quote, so ab'c becomes ab''c and stays inside the quoted T-SQL
        /// literal it is pasted into. A null argument comes back as null, and the callers then
        /// treat it as "no filter" through string.IsNullOrEmpty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one row per calendar day of the requested month, with the columns days
        /// (yyyy-mm-dd), number (defects), elnumber (throughput) and qualified (percentage).
        /// </summary>
        public List<Object> QueryData(string workshop, string line_id, string year,string month)
        {
            // Escaping must stay ahead of every concatenation below, because each argument is
            // inserted between single quotes in the batch text.
            workshop = EscapeSql(workshop);
            line_id = EscapeSql(line_id);
            year = EscapeSql(year);
            month = EscapeSql(month);
            // ToList runs inside the using block, so the rows are materialized before the mesModel
            // instance is disposed.
            using (mesModel mm = new mesModel())
            {
                // Builds the optional defect filters on aliases c (area_code from the work order
                // join), d (line_id from the workstation join) and a (create_date). An empty or
                // null argument adds nothing, so with no arguments only the process-code condition
                // in the batch applies.
                string sql1 = "";
                sql1 +=  string.IsNullOrEmpty(workshop) ? "" : "  and c.area_code = '" + Convert.ToString(workshop) + "'";
                sql1 +=  string.IsNullOrEmpty(line_id) ? "" : " and d.line_id = '" + Convert.ToString(line_id) + "'";
                // year() and month() return int, so SQL Server converts the quoted value to int
                // before comparing, and "3" and "03" filter the same rows.
                sql1 +=  string.IsNullOrEmpty(year) ? "" : " and year(a.create_date) = '" + Convert.ToString(year) + "'";
                sql1 +=  string.IsNullOrEmpty(month) ? "" : " and month(a.create_date) =  '" + Convert.ToString(month) + "'";


                // Builds the same filters for the throughput query, where the workstation alias is
                // b and the date column is wks_visit_date. The aliases differ from sql1, so the
                // two strings cannot be swapped.
                string sql2 = "";
                sql2 +=  string.IsNullOrEmpty(workshop) ? "" : "  and b.area_code = '" + Convert.ToString(workshop) + "'";
                sql2 +=  string.IsNullOrEmpty(line_id) ? "" : " and b.line_id = '" + Convert.ToString(line_id) + "'";
                sql2 +=  string.IsNullOrEmpty(year) ? "" : " and year(a.wks_visit_date) = '" + Convert.ToString(year) + "'";
                sql2 +=  string.IsNullOrEmpty(month) ? "" : " and month(a.wks_visit_date) =  '" + Convert.ToString(month) + "'";
                // Builds the start of the day list as text. For example, year "2024" and month "3"
                // give "2024-3-01", which under the default US date settings is 1 March 2024. Both
                // year and month are needed here to form a start date.
                var sTime = year + "-" + month + "-01";

                // eTime is raw T-SQL, not a date value. It is spliced unquoted after "set @etime="
                // and marks the exclusive end of the day list.
                var eTime = "";
                // Compares with the year and month of the machine running this code as plain
                // strings. The current-month branch is taken only when month has no leading zero:
                // "3" can match, while "03" falls through and lists the whole month.
                if (year == DateTime.Now.Year.ToString())
                {
                    if (month == DateTime.Now.Month.ToString())
                    {
                        // For the current month the list ends today. On 15 March, style 23 turns
                        // tomorrow into "yyyy-03-16", and the loop in the batch then produces days
                        // 1 through 15. GETDATE() here is the database server's clock.
                        eTime = "convert(varchar(10), DATEADD(DAY,1,GETDATE()), 23)";
                    }
                    else
                    {
                        // Past months of the current year end at the first day of the next month:
                        // @stime 1 March gives @etime 1 April and 31 day rows. The expression
                        // names @stime, so it works only because the batch sets @stime before
                        // @etime.
                        eTime = "DATEADD(M,1,@stime)";
                    }
                }
                else
                {
                    // Months of any other year also get a full month, ending at the first of the
                    // following month.
                    eTime = "DATEADD(M,1,@stime)";
                }

            // #Day gets the start date first. The loop then adds one day while @stime is before
            // @etime minus one day, so the last row is the day before @etime. Defects at N60 or QC
            // (plus sql1) are counted per day into #day_defect, and HEL throughput (plus sql2)
            // into #day_el. Both use the style-23 text yyyy-mm-dd as their key, so they match #Day
            // by string equality. Left joins from #Day keep every day, even one with no records.
            var sql = @"	--年、月都选定
	if object_id('tempdb..#Day') is not null  
		drop table #Day
	create table #Day
	(
	 days varchar(50)
	)

	declare @stime datetime;
	declare @etime datetime
	set @stime ='" + sTime + @"'
	set @etime=" + eTime + @"
	--DATEADD(M,1,@stime)
	insert into #Day (days)
	select convert(varchar(100),@stime,23)

	while @stime<DATEADD(DAY,-1,@etime)
	begin
	insert into #Day (days)
	select convert(varchar(100),DATEADD(DAY,1,@stime),23)
	set @stime=DATEADD(DAY,1,@stime)
	end
	--查询指定年月每一天的不良
	if object_id('tempdb..#day_defect') is not null  
	drop table #day_defect
	SELECT count(a.[serial_nbr]) number,convert(varchar(100),a.create_date,23) createtime
	into #day_defect
	FROM [mes_main].[dbo].[defects] a
	left join mes_main.dbo.assembly_status b
	on a.serial_nbr = b.serial_nbr
	left join mes_main.dbo.wo_mfg c
	on b.workorder = c.workorder
	left join mes_main.dbo.config_workstation d
	on a.wks_id = d.wks_id
	left join mes_main.dbo.config_defect_type e
	on a.defect_type_id = e.defect_type_id
	where d.process_code in ('N60','QC')
	--and e.defect_type_desc is not null
	--and c.area_code = '1'
	--and CONVERT(varchar(7) ,a.create_date, 120) = '2021-10'
	--and year(a.create_date) = '2021'
	--and month(a.create_date) = '10'
	--and d.line_id = '1'
	" + sql1 + @"
	group by convert(varchar(100),a.create_date,23)
	--查询指定年月每一天的el过站总数
	if object_id('tempdb..#day_el') is not null  
	drop table #day_el
	select count(a.serial_nbr) elnumber,convert(varchar(100),a.wks_visit_date,23) wks_visit_date
	into #day_el
	from mes_level2_iface.dbo.el a
	left join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id
	where b.process_code = 'HEL'
	" + sql2 + @"
	--and area_code = '1'
	--and b.line_id = '1'
	--CONVERT(varchar(7) ,wks_visit_date, 120) = '2021-10'
	--and year(wks_visit_date) = '2021'
	--and month(wks_visit_date) = '10'
	group by convert(varchar(100),wks_visit_date,23)
	--计算比例
	select a.days
	,b.number,c.elnumber
	,case
		when b.number is null and c.elnumber is not null then '100'
		when b.number is not null and c.elnumber is null then '0'
		when b.number is null and c.elnumber is null then '100'
		else case when round((1 - (CAST(b.number AS FLOAT)/c.elnumber))*100,2) < 0 then '0'
			 else round((1 - (CAST(b.number AS FLOAT)/c.elnumber))*100,2)
			 end
	end qualified
	from #Day a
	left join #day_defect b
	on a.days = b.createtime
	left join #day_el c
	on a.days = c.wks_visit_date ";

                // qualified is the non-defect share of throughput, rounded to two places. With 5
                // defects and elnumber 200, (1 - 5/200)*100 = 97.5. A day with throughput but no
                // defects gives 100, as does a day with neither; defects without throughput give
                // 0; a negative result, such as 250 against 200, is clamped to 0. The CASE mixes
                // text and float branches, so SQL Server returns float.
                return mm.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Returns one row per month of the requested year, with the month label yyyy-mm exposed
        /// under the same column name days that the daily query uses, alongside number, elnumber
        /// and qualified.
        /// </summary>
        public List<Object> QueryDataYear(string workshop, string line_id, string year, string month)
        {
            // Escaped before being concatenated into quoted literals in the filters below.
            workshop = EscapeSql(workshop);
            line_id = EscapeSql(line_id);
            year = EscapeSql(year);
            using (mesModel mm = new mesModel())
            {
                // Builds the same defect filters as the daily query, but with the year alone, so
                // counts span the whole calendar year.
                string sql1 = "";
                sql1 += string.IsNullOrEmpty(workshop) ? "" : "  and c.area_code = '" + Convert.ToString(workshop) + "'";
                sql1 += string.IsNullOrEmpty(line_id) ? "" : " and d.line_id = '" + Convert.ToString(line_id) + "'";
                sql1 += string.IsNullOrEmpty(year) ? "" : " and year(a.create_date) = '" + Convert.ToString(year) + "'";


                // Builds the throughput filters on alias b and wks_visit_date, matching the
                // aliases of the throughput query in the batch.
                string sql2 = "";
                sql2 += string.IsNullOrEmpty(workshop) ? "" : "  and b.area_code = '" + Convert.ToString(workshop) + "'";
                sql2 += string.IsNullOrEmpty(line_id) ? "" : " and b.line_id = '" + Convert.ToString(line_id) + "'";
                sql2 += string.IsNullOrEmpty(year) ? "" : " and year(a.wks_visit_date) = '" + Convert.ToString(year) + "'";
                // Builds the start of the month list. For example, "2024" gives "2024-01-01", so
                // year must be supplied to form a start date.
                var sTime = year + "-01-01";

                // eTime is T-SQL text assigned to @emonth, which is the exclusive end of the month
                // list.
                var eTime = "";
                // Compares with the current year of the machine running this code as text, for
                // example "2024".
                if(year == DateTime.Now.Year.ToString())
                {
                    // Style 23 cut to 8 characters keeps "yyyy-mm-", and appending "01" gives the
                    // first of the current month. On 15 June 2024 this yields 2024-06-01, so
                    // @emonth is 1 July 2024 and January to June are listed.
                    eTime = "DATEADD(M,1,convert(varchar(8), getdate(), 23) + '01')";
                }
                else
                {
                    // Other years list all twelve months, because @emonth becomes 1 January of the
                    // following year. The expression names @smonth, which the batch sets before
                    // @emonth.
                    eTime = "DATEADD(YEAR,1,@smonth)";
                }

                // #Month starts with the start month as yyyy-mm, which is style 120 cut to 7
                // characters. The loop appends the next month while @smonth is before @emonth
                // minus one month, so the last row is the month before @emonth. Defects at N60 or
                // QC and HEL throughput are grouped by the same yyyy-mm text into #month_defect
                // and #month_el. The final select left joins both of them to #Month.
                var sql = @"	--年选定，月不选（年不是当前年）
	if object_id('tempdb..#Month') is not null  
		drop table #Month
	create table #Month
	(
		months varchar(50)
	)

	declare @smonth datetime;
	declare @emonth datetime
	set @smonth ='" + sTime + @"'
	set @emonth=" + eTime + @"
	--DATEADD(YEAR,1,@smonth)
	insert into #Month (months)
	select convert(varchar(7),@smonth,120)

	while @smonth<DATEADD(M,-1,@emonth)
	begin
	insert into #Month (months)
	select convert(varchar(7),DATEADD(M,1,@smonth),120)
	set @smonth=DATEADD(M,1,@smonth)
	end
	--查询指定年每一月的不良数
	if object_id('tempdb..#month_defect') is not null  
	drop table #month_defect
	SELECT count(a.[serial_nbr]) number,convert(varchar(7),a.create_date,120) createtime
	into #month_defect
	FROM [mes_main].[dbo].[defects] a
	left join mes_main.dbo.assembly_status b
	on a.serial_nbr = b.serial_nbr
	left join mes_main.dbo.wo_mfg c
	on b.workorder = c.workorder
	left join mes_main.dbo.config_workstation d
	on a.wks_id = d.wks_id
	left join mes_main.dbo.config_defect_type e
	on a.defect_type_id = e.defect_type_id
	where d.process_code in ('N60','QC')
	--and e.defect_type_desc is not null
	--and c.area_code = '1'
	--and year(a.create_date) = '2021'
	--and d.line_id = '1'
	" + sql1 + @"
	group by convert(varchar(7),a.create_date,120)
	--查询指定年每一月的el过站总数
	if object_id('tempdb..#month_el') is not null  
	drop table #month_el
	select count(serial_nbr) elnumber,convert(varchar(7),wks_visit_date,120) wks_visit_date
	into #month_el
	from mes_level2_iface.dbo.el a
	left join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id
	where b.process_code = 'HEL'
	" + sql2 + @"
	--and b.area_code = '1'
	--and b.line_id = '1'
	--and year(a.wks_visit_date) = '2021'
	group by convert(varchar(7),wks_visit_date,120)
	--计算比例
	select a.months days
	,b.number,c.elnumber
	,case
		when b.number is null and c.elnumber is not null then '100'
		when b.number is not null and c.elnumber is null then '0'
		when b.number is null and c.elnumber is null then '100'
		else round((1 - (CAST(b.number AS FLOAT)/c.elnumber))*100,2)
	end qualified
	from #Month a
	left join #month_defect b
	on a.months = b.createtime
	left join #month_el c
	on a.months = c.wks_visit_date ";


                // Uses the same null rules as the daily query: no defects gives 100 and no
                // throughput gives 0. Unlike the daily query, the ELSE branch has no clamp, so 250
                // defects against 200 yield -25.
                return mm.DynamicListFromSql(sql, null).ToList();
            }
        }


        /// <summary>
        /// Returns pass percentages per clock hour for either the 08–19 or the 20–07 window,
        /// comparing N60 defects with HEL throughput. The rows carry times (0–24), number, capacity
        /// and prop.
        /// </summary>
        public List<Object> QueryDataLine(string workshop, string line_id, string testTimeBegin, string testTimeEnd)
        {
            // Escaped before any of these values reach a quoted literal in the batch.
            workshop = EscapeSql(workshop);
            line_id = EscapeSql(line_id);
            testTimeBegin = EscapeSql(testTimeBegin);
            testTimeEnd = EscapeSql(testTimeEnd);
            using (mesModel mm = new mesModel())
            {

                // Applies both date bounds inclusively (>= and <=) to defect create_date. The text
                // is converted to datetime by SQL Server during the comparison.
                string sql1 = "";
                sql1 += string.IsNullOrEmpty(workshop) ? "" : "  and c.area_code = '" + Convert.ToString(workshop) + "'";
                sql1 += string.IsNullOrEmpty(line_id) ? "" : " and d.line_id = '" + Convert.ToString(line_id) + "'";
                sql1 += string.IsNullOrEmpty(testTimeBegin) ? "" : " and a.create_date >= '" + Convert.ToString(testTimeBegin) + "'";
                sql1 += string.IsNullOrEmpty(testTimeEnd) ? "" : " and a.create_date <=  '" + Convert.ToString(testTimeEnd) + "'";


                // Applies the same inclusive bounds to throughput wks_visit_date, on alias b for
                // area and line.
                string sql2 = "";
                sql2 += string.IsNullOrEmpty(workshop) ? "" : "  and b.area_code = '" + Convert.ToString(workshop) + "'";
                sql2 += string.IsNullOrEmpty(line_id) ? "" : " and b.line_id = '" + Convert.ToString(line_id) + "'";
                sql2 += string.IsNullOrEmpty(testTimeBegin) ? "" : " and a.wks_visit_date >= '" + Convert.ToString(testTimeBegin) + "'";
                sql2 += string.IsNullOrEmpty(testTimeEnd) ? "" : " and a.wks_visit_date <=  '" + Convert.ToString(testTimeEnd) + "'";

                // time11 and time22 hold the WHEN arms of a CASE that maps a timestamp to its hour
                // label. time11 reads create_date for defects, and time22 reads wks_visit_date for
                // throughput.
                var time11 = "";
                var time22 = "";

                // Chooses the window from the start time alone. A start hour below 12 selects the
                // 08–19 arms; anything else selects the 20–07 arms. Convert.ToDateTime throws
                // FormatException on an empty or unparseable string. A null start gives
                // DateTime.MinValue, whose hour 0 selects the 08–19 arms.
                if (Convert.ToDateTime(testTimeBegin).Hour < 12)
                {
                    // Each arm compares DATEPART(HH, ...) with a quoted number that SQL Server
                    // converts to int. A record at 08:45 has hour 8 and gets the label '8'. Hours
                    // outside these arms match no WHEN, so the CASE yields NULL and they form a
                    // NULL group that never joins to #Times.
                    time11 += @"when DATEPART(HH, a.create_date) >= '8' and DATEPART(HH, a.create_date) < '9'  then '8'

					when DATEPART(HH, a.create_date) >= '9' and DATEPART(HH, a.create_date) < '10'  then '9'

					when DATEPART(HH, a.create_date) >= '10' and DATEPART(HH, a.create_date) < '11'  then '10'

					when DATEPART(HH, a.create_date) >= '11' and DATEPART(HH, a.create_date) < '12'  then '11'


					when DATEPART(HH, a.create_date) >= '12' and DATEPART(HH, a.create_date) < '13'  then '12'

					when DATEPART(HH, a.create_date) >= '13' and DATEPART(HH, a.create_date) < '14'  then '13'

					when DATEPART(HH, a.create_date) >= '14' and DATEPART(HH, a.create_date) < '15'  then '14'

					when DATEPART(HH, a.create_date) >= '15' and DATEPART(HH, a.create_date) < '16'  then '15'


					when DATEPART(HH, a.create_date) >= '16' and DATEPART(HH, a.create_date) < '17'  then '16'

					when DATEPART(HH, a.create_date) >= '17' and DATEPART(HH, a.create_date) < '18'  then '17'

					when DATEPART(HH, a.create_date) >= '18' and DATEPART(HH, a.create_date) < '19'  then '18'

					when DATEPART(HH, a.create_date) >= '19' and DATEPART(HH, a.create_date) < '20'  then '19'";

                    // Uses the same twelve arms over wks_visit_date. The labels must stay
                    // identical to time11, so that defects and capacity for an hour land in the
                    // same #Times row.
                    time22 += @"when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '8'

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

					when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '19'";
                }
                else
                {
                    // Builds the window arms for hours 20–23 and then 0–7; a record at 02:10 gets
                    // the label '2'. The CASE looks only at the hour, so which calendar dates
                    // contribute is decided entirely by the bounds in sql1 and sql2.
                    time11 += @"when DATEPART(HH, a.create_date) >= '20' and DATEPART(HH, a.create_date) < '21'  then '20'

					when DATEPART(HH, a.create_date) >= '21' and DATEPART(HH, a.create_date) < '22'  then '21'

					when DATEPART(HH, a.create_date) >= '22' and DATEPART(HH, a.create_date) < '23'  then '22'

					when DATEPART(HH, a.create_date) >= '23' and DATEPART(HH, a.create_date) < '24'  then '23'

					when DATEPART(HH, a.create_date) >= '0' and DATEPART(HH, a.create_date) < '1'  then '0'

					when DATEPART(HH, a.create_date) >= '1' and DATEPART(HH, a.create_date) < '2'  then '1'

					when DATEPART(HH, a.create_date) >= '2' and DATEPART(HH, a.create_date) < '3'  then '2'

					when DATEPART(HH, a.create_date) >= '3' and DATEPART(HH, a.create_date) < '4'  then '3'

					when DATEPART(HH, a.create_date) >= '4' and DATEPART(HH, a.create_date) < '5'  then '4'

					when DATEPART(HH, a.create_date) >= '5' and DATEPART(HH, a.create_date) < '6'  then '5'

					when DATEPART(HH, a.create_date) >= '6' and DATEPART(HH, a.create_date) < '7'  then '6'

					when DATEPART(HH, a.create_date) >= '7' and DATEPART(HH, a.create_date) < '8'  then '7'";

                    // Builds the throughput arms for the 20–07 window, keyed on wks_visit_date
                    // with the same labels as time11.
                    time22 += @"when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '20'

					when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '21'

					when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '22'

					when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '23'

					when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '0'

					when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '1'

					when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '2'

					when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '3'

					when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '4'

					when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '5'

					when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '6'

					when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '7'";
                }

                // #Times holds the integers 0 through 24 (25 rows), so every hour appears even
                // with no records. The text labels convert to int when joined against it.
                // #time_defect counts N60 defects per label, grouping by the same CASE text, and
                // #time_el counts HEL throughput per label. Hours outside the chosen window get
                // NULL number and capacity.
                var sql = @"	-- 定义时间表
if object_id('tempdb..#Times') is not null  
		drop table #Times
create table #Times
(
	times int
)
declare @i int  
set @i=0
while @i<=24
begin
    insert into #Times select @i
    set @i=@i + 1
end
-- 查询全检时间段的不良
if object_id('tempdb..#time_defect') is not null  
	drop table #time_defect
SELECT case
				" + time11 + @"

            end times
			,count(a.[serial_nbr]) number
	into #time_defect
	FROM [mes_main].[dbo].[defects] a
	left join mes_main.dbo.assembly_status b
	on a.serial_nbr = b.serial_nbr
	left join mes_main.dbo.wo_mfg c
	on b.workorder = c.workorder
	left join mes_main.dbo.config_workstation d
	on a.wks_id = d.wks_id
	left join mes_main.dbo.config_defect_type e
	on a.defect_type_id = e.defect_type_id
	where d.process_code in ('N60')
	" + sql1 + @"
	--and c.area_code = '1'
	--and d.line_id = '1'
	--and a.create_date >= '2021-11-02 08:00:00'
	--and a.create_date <= '2021-11-02 20:00:00'
	group by case
				" + time11 + @"

            end

-- 查询后EL时段产能
if object_id('tempdb..#time_el') is not null  
	drop table #time_el
select case              
				" + time22 + @"

            end times,COUNT(a.serial_nbr) capacity
into #time_el
from mes_level2_iface.dbo.el a
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
where b.process_code = 'HEL'
" + sql2 + @"
--and b.area_code = '1'
--and b.line_id = '1'
--and a.wks_visit_date >= '2021-11-02 08:00:00'
--and a.wks_visit_date <= '2021-11-02 20:00:00'
group by case             
				" + time22 + @"

            end

			select a.times,b.number,c.capacity,
			case
				when (case when capacity is null then 0 else capacity end - case when number is null then 0 else number end) <= 0 then 100
				else round(cast((case when capacity is null then 0 else capacity end - case when number is null then 0 else number end) as float) / capacity *100,2)
			end prop
			from #Times a
			left join #time_defect b
			on a.times = b.times
			left join #time_el c
			on a.times = c.times
 ";
                // prop is (capacity - number) / capacity * 100, rounded to two places, with
                // missing counts read as 0; capacity 200 and number 5 give 97.5. When the
                // difference is zero or negative, including every hour without capacity, prop is
                // 100. The ELSE branch is therefore reached only with a positive capacity.
                return mm.DynamicListFromSql(sql, null).ToList();
            }
        }

            /// <summary>
            /// Produces the same hourly report as QueryDataLine, but each slot starts on the half
            /// hour, for example 07:30–08:30 labelled '7:30', and #Times holds text labels instead
            /// of integers.
            /// </summary>
            public List<Object> QueryDataLineYL(string workshop, string line_id, string testTimeBegin, string testTimeEnd)
            {
                // Escaped before these values are inserted between quotes in the batch.
                workshop = EscapeSql(workshop);
                line_id = EscapeSql(line_id);
                testTimeBegin = EscapeSql(testTimeBegin);
                testTimeEnd = EscapeSql(testTimeEnd);
                using (mesModel mm = new mesModel())
                {

                    // Builds the defect filters on aliases c, d and a, with both create_date
                    // bounds inclusive.
                    string sql1 = "";
                    sql1 += string.IsNullOrEmpty(workshop) ? "" : "  and c.area_code = '" + Convert.ToString(workshop) + "'";
                    sql1 += string.IsNullOrEmpty(line_id) ? "" : " and d.line_id = '" + Convert.ToString(line_id) + "'";
                    sql1 += string.IsNullOrEmpty(testTimeBegin) ? "" : " and a.create_date >= '" + Convert.ToString(testTimeBegin) + "'";
                    sql1 += string.IsNullOrEmpty(testTimeEnd) ? "" : " and a.create_date <=  '" + Convert.ToString(testTimeEnd) + "'";


                    // Builds the throughput filters on alias b, with both wks_visit_date bounds
                    // inclusive.
                    string sql2 = "";
                    sql2 += string.IsNullOrEmpty(workshop) ? "" : "  and b.area_code = '" + Convert.ToString(workshop) + "'";
                    sql2 += string.IsNullOrEmpty(line_id) ? "" : " and b.line_id = '" + Convert.ToString(line_id) + "'";
                    sql2 += string.IsNullOrEmpty(testTimeBegin) ? "" : " and a.wks_visit_date >= '" + Convert.ToString(testTimeBegin) + "'";
                    sql2 += string.IsNullOrEmpty(testTimeEnd) ? "" : " and a.wks_visit_date <=  '" + Convert.ToString(testTimeEnd) + "'";

                    // Hold the WHEN arms that map a timestamp to its half-hour slot label, for
                    // defects and for throughput respectively.
                    var time11 = "";
                    var time22 = "";

                    // Uses the same noon cut-off on the start hour as QueryDataLine, with the same
                    // FormatException for an empty or unparseable start.
                    if (Convert.ToDateTime(testTimeBegin).Hour < 12)
                    {
                        // Style 8 gives hh:mi:ss with a leading zero, so plain string comparison
                        // orders times correctly: '08:45:10' is >= '08:30' and < '09:30' and gets
                        // the label '8:30'. The label has no leading zero so that it equals the
                        // text stored in #Times.
                        time11 += @"when CONVERT(varchar,a.create_date, 8) >= '07:30' and CONVERT(varchar , a.create_date, 8) < '08:30'  then '7:30'

					when CONVERT(varchar,a.create_date, 8) >= '08:30' and CONVERT(varchar,a.create_date, 8) < '09:30'  then '8:30'

					when CONVERT(varchar,a.create_date, 8) >= '09:30' and CONVERT(varchar,a.create_date, 8) < '10:30'  then '9:30'

					when CONVERT(varchar,a.create_date, 8) >= '10:30' and CONVERT(varchar,a.create_date, 8) < '11:30'  then '10:30'


					when CONVERT(varchar,a.create_date, 8) >= '11:30' and CONVERT(varchar,a.create_date, 8) < '12:30'  then '11:30'

					when CONVERT(varchar,a.create_date, 8) >= '12:30' and CONVERT(varchar,a.create_date, 8) < '13:30'  then '12:30'

					when CONVERT(varchar,a.create_date, 8) >= '13:30' and CONVERT(varchar,a.create_date, 8) < '14:30'  then '13:30'

					when CONVERT(varchar,a.create_date, 8) >= '14:30' and CONVERT(varchar,a.create_date, 8) < '15:30'  then '14:30'


					when CONVERT(varchar,a.create_date, 8) >= '15:30' and CONVERT(varchar,a.create_date, 8) < '16:30'  then '15:30'

					when CONVERT(varchar,a.create_date, 8) >= '16:30' and CONVERT(varchar,a.create_date, 8) < '17:30'  then '16:30'

					when CONVERT(varchar,a.create_date, 8) >= '17:30' and CONVERT(varchar,a.create_date, 8) < '18:30'  then '17:30'

					when CONVERT(varchar,a.create_date, 8) >= '18:30' and CONVERT(varchar,a.create_date, 8) < '19:30'  then '18:30'";

                        // Uses the throughput arms over wks_visit_date. Their labels must equal
                        // time11's exactly for the two counts to join on the same slot.
                        time22 += @"when  CONVERT(varchar,a.wks_visit_date, 8) >= '07:30' and CONVERT(varchar,a.wks_visit_date, 8) < '08:30'  then '7:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '08:30' and CONVERT(varchar,a.wks_visit_date, 8) < '09:30'  then '8:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '09:30' and CONVERT(varchar,a.wks_visit_date, 8) < '10:30'  then '9:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '10:30' and CONVERT(varchar,a.wks_visit_date, 8) < '11:30'  then '10:30'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '11:30' and CONVERT(varchar,a.wks_visit_date, 8) < '12:30'  then '11:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '12:30' and CONVERT(varchar,a.wks_visit_date, 8) < '13:30'  then '12:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '13:30' and CONVERT(varchar,a.wks_visit_date, 8) < '14:30'  then '13:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '14:30' and CONVERT(varchar,a.wks_visit_date, 8) < '15:30'  then '14:30'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '15:30' and CONVERT(varchar,a.wks_visit_date, 8) < '16:30'  then '15:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '16:30' and CONVERT(varchar,a.wks_visit_date, 8) < '17:30'  then '16:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '17:30' and CONVERT(varchar,a.wks_visit_date, 8) < '18:30'  then '17:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '18:30' and CONVERT(varchar,a.wks_visit_date, 8) < '19:30'  then '18:30'";
                    }
                    else
                    {
                        // Builds the night arms from 19:30 around to 07:30. The '24:00' upper test
                        // holds for every style-8 time after 23:30, because the hour text never
                        // exceeds '23'.
                        time11 += @"when  CONVERT(varchar,a.create_date, 8) >= '19:30' and CONVERT(varchar,a.create_date, 8) < '20:30'  then '19:30'

					when CONVERT(varchar,a.create_date, 8) >= '20:30' and CONVERT(varchar,a.create_date, 8) < '21:30'  then '20:30'

					when CONVERT(varchar,a.create_date, 8) >= '21:30' and CONVERT(varchar,a.create_date, 8) < '22:30'  then '21:30'

					when CONVERT(varchar,a.create_date, 8) >= '22:30' and CONVERT(varchar,a.create_date, 8) < '23:30'  then '22:30'


					when CONVERT(varchar,a.create_date, 8) >= '23:30' and CONVERT(varchar,a.create_date, 8) < '24:00'  then '23:30'

					when CONVERT(varchar,a.create_date, 8) >= '00:30' and CONVERT(varchar,a.create_date, 8) < '01:30'  then '0:30'

					when CONVERT(varchar,a.create_date, 8) >= '01:30' and CONVERT(varchar,a.create_date, 8) < '02:30'  then '1:30'

					when CONVERT(varchar,a.create_date, 8) >= '02:30' and CONVERT(varchar,a.create_date, 8) < '03:30'  then '2:30'


					when CONVERT(varchar,a.create_date, 8) >= '03:30' and CONVERT(varchar,a.create_date, 8) < '04:30'  then '3:30'

					when CONVERT(varchar,a.create_date, 8) >= '04:30' and CONVERT(varchar,a.create_date, 8) < '05:30'  then '4:30'

					when CONVERT(varchar,a.create_date, 8) >= '05:30' and CONVERT(varchar,a.create_date, 8) < '06:30'  then '5:30'

					when CONVERT(varchar,a.create_date, 8) >= '06:30' and CONVERT(varchar,a.create_date, 8) < '07:30'  then '6:30'";

                        // Builds the throughput counterpart of the night arms, keyed on
                        // wks_visit_date.
                        time22 += @"when  CONVERT(varchar,a.wks_visit_date, 8) >= '19:30' and CONVERT(varchar,a.wks_visit_date, 8) < '20:30'  then '19:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '20:30' and CONVERT(varchar,a.wks_visit_date, 8) < '21:30'  then '20:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '21:30' and CONVERT(varchar,a.wks_visit_date, 8) < '22:30'  then '21:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '22:30' and CONVERT(varchar,a.wks_visit_date, 8) < '23:30'  then '22:30'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '23:30' and CONVERT(varchar,a.wks_visit_date, 8) < '24:00'  then '23:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '00:30' and CONVERT(varchar,a.wks_visit_date, 8) < '01:30'  then '0:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '01:30' and CONVERT(varchar,a.wks_visit_date, 8) < '02:30'  then '1:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '02:30' and CONVERT(varchar,a.wks_visit_date, 8) < '03:30'  then '2:30'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '03:30' and CONVERT(varchar,a.wks_visit_date, 8) < '04:30'  then '3:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '04:30' and CONVERT(varchar,a.wks_visit_date, 8) < '05:30'  then '4:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '05:30' and CONVERT(varchar,a.wks_visit_date, 8) < '06:30'  then '5:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '06:30' and CONVERT(varchar,a.wks_visit_date, 8) < '7:30'  then '6:30'";
                    }

                    // @m starts at '0:30'. After each insert @i is incremented and @m becomes @i
                    // followed by ':30', so the 25 rows run '0:30', '1:30' through '24:30'. These
                    // rows join the CASE labels by exact text, so '7:30' matches where '07:30'
                    // would not. The counting steps and the prop formula are the same as in
                    // QueryDataLine.
                    var sql = @"	-- 定义时间表
if object_id('tempdb..#Times') is not null  
		drop table #Times
create table #Times
(
	times varchar(50)
)
declare @i int  
declare @m varchar(50)
set @i=0
set @m = '0:30'
while @i<=24
begin
    insert into #Times select @m
    set @i=@i + 1 set @m = CONVERT(varchar(50),@i) + ':30'
end
-- 查询全检时间段的不良
if object_id('tempdb..#time_defect') is not null  
	drop table #time_defect
SELECT case
				" + time11 + @"

            end times
			,count(a.[serial_nbr]) number
	into #time_defect
	FROM [mes_main].[dbo].[defects] a
	left join mes_main.dbo.assembly_status b
	on a.serial_nbr = b.serial_nbr
	left join mes_main.dbo.wo_mfg c
	on b.workorder = c.workorder
	left join mes_main.dbo.config_workstation d
	on a.wks_id = d.wks_id
	left join mes_main.dbo.config_defect_type e
	on a.defect_type_id = e.defect_type_id
	where d.process_code in ('N60')
	" + sql1 + @"
	--and c.area_code = '1'
	--and d.line_id = '1'
	--and a.create_date >= '2021-11-02 08:00:00'
	--and a.create_date <= '2021-11-02 20:00:00'
	group by case
				" + time11 + @"

            end

-- 查询后EL时段产能
if object_id('tempdb..#time_el') is not null  
	drop table #time_el
select case              
				" + time22 + @"

            end times,COUNT(a.serial_nbr) capacity
into #time_el
from mes_level2_iface.dbo.el a
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
where b.process_code = 'HEL'
" + sql2 + @"
--and b.area_code = '1'
--and b.line_id = '1'
--and a.wks_visit_date >= '2021-11-02 08:00:00'
--and a.wks_visit_date <= '2021-11-02 20:00:00'
group by case             
				" + time22 + @"

            end

			select a.times,b.number,c.capacity,
			case
				when (case when capacity is null then 0 else capacity end - case when number is null then 0 else number end) <= 0 then 100
				else round(cast((case when capacity is null then 0 else capacity end - case when number is null then 0 else number end) as float) / capacity *100,2)
			end prop
			from #Times a
			left join #time_defect b
			on a.times = b.times
			left join #time_el c
			on a.times = c.times
 ";
                    // Returns one row per #Times label. Labels outside the chosen window have NULL
                    // counts, and since both counts read as 0 their prop is 100.
                    return mm.DynamicListFromSql(sql, null).ToList();
                }
            }

            /// <summary>
            /// Produces an hourly report in the shape of QueryDataLine, but defects come from
            /// process N40, and capacity comes from trace_workstation_visit rows at process N30.
            /// </summary>
            public List<Object> CYQueryDataLine(string workshop, string line_id, string testTimeBegin, string testTimeEnd)
        {
            // Escaped before being pasted between quotes in the filters and batch.
            workshop = EscapeSql(workshop);
            line_id = EscapeSql(line_id);
            testTimeBegin = EscapeSql(testTimeBegin);
            testTimeEnd = EscapeSql(testTimeEnd);
            using (mesModel mm = new mesModel())
            {

                    // Builds the defect filters with create_date bounded inclusively on both ends.
                    string sql1 = "";
                    sql1 += string.IsNullOrEmpty(workshop) ? "" : "  and c.area_code = '" + Convert.ToString(workshop) + "'";
                    sql1 += string.IsNullOrEmpty(line_id) ? "" : " and d.line_id = '" + Convert.ToString(line_id) + "'";
                    sql1 += string.IsNullOrEmpty(testTimeBegin) ? "" : " and a.create_date >= '" + Convert.ToString(testTimeBegin) + "'";
                    sql1 += string.IsNullOrEmpty(testTimeEnd) ? "" : " and a.create_date <=  '" + Convert.ToString(testTimeEnd) + "'";


                    // Here the throughput end bound is exclusive (<), while the defect end bound
                    // above stays inclusive (<=). A visit stamped exactly at testTimeEnd is
                    // therefore left out of capacity.
                    string sql2 = "";
                    sql2 += string.IsNullOrEmpty(workshop) ? "" : "  and b.area_code = '" + Convert.ToString(workshop) + "'";
                    sql2 += string.IsNullOrEmpty(line_id) ? "" : " and b.line_id = '" + Convert.ToString(line_id) + "'";
                    sql2 += string.IsNullOrEmpty(testTimeBegin) ? "" : " and a.wks_visit_date >= '" + Convert.ToString(testTimeBegin) + "'";
                    sql2 += string.IsNullOrEmpty(testTimeEnd) ? "" : " and a.wks_visit_date <  '" + Convert.ToString(testTimeEnd) + "'";

                    // Hold the hour-label WHEN arms for the defect and capacity queries.
                    var time11 = "";
                    var time22 = "";

                    // A start hour below 12 selects the 08–19 arms, and any later hour selects the
                    // 20–07 arms. An empty start throws FormatException here.
                    if (Convert.ToDateTime(testTimeBegin).Hour < 12)
                    {
                        // Gives each defect hour its integer-like label, for example 13:20 becomes
                        // '13', which joins to the int column of #Times.
                        time11 += @"when DATEPART(HH, a.create_date) >= '8' and DATEPART(HH, a.create_date) < '9'  then '8'

					when DATEPART(HH, a.create_date) >= '9' and DATEPART(HH, a.create_date) < '10'  then '9'

					when DATEPART(HH, a.create_date) >= '10' and DATEPART(HH, a.create_date) < '11'  then '10'

					when DATEPART(HH, a.create_date) >= '11' and DATEPART(HH, a.create_date) < '12'  then '11'


					when DATEPART(HH, a.create_date) >= '12' and DATEPART(HH, a.create_date) < '13'  then '12'

					when DATEPART(HH, a.create_date) >= '13' and DATEPART(HH, a.create_date) < '14'  then '13'

					when DATEPART(HH, a.create_date) >= '14' and DATEPART(HH, a.create_date) < '15'  then '14'

					when DATEPART(HH, a.create_date) >= '15' and DATEPART(HH, a.create_date) < '16'  then '15'


					when DATEPART(HH, a.create_date) >= '16' and DATEPART(HH, a.create_date) < '17'  then '16'

					when DATEPART(HH, a.create_date) >= '17' and DATEPART(HH, a.create_date) < '18'  then '17'

					when DATEPART(HH, a.create_date) >= '18' and DATEPART(HH, a.create_date) < '19'  then '18'

					when DATEPART(HH, a.create_date) >= '19' and DATEPART(HH, a.create_date) < '20'  then '19'";

                        // Builds the capacity arms over wks_visit_date, with labels matching
                        // time11.
                        time22 += @"when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '9'  then '8'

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

					when DATEPART(HH, a.wks_visit_date) >= '19' and DATEPART(HH, a.wks_visit_date) < '20'  then '19'";
                    }
                    else
                    {
                        // Builds the 20–07 defect arms; a record at 05:59 falls in the '5' bucket.
                        time11 += @"when DATEPART(HH, a.create_date) >= '20' and DATEPART(HH, a.create_date) < '21'  then '20'

					when DATEPART(HH, a.create_date) >= '21' and DATEPART(HH, a.create_date) < '22'  then '21'

					when DATEPART(HH, a.create_date) >= '22' and DATEPART(HH, a.create_date) < '23'  then '22'

					when DATEPART(HH, a.create_date) >= '23' and DATEPART(HH, a.create_date) < '24'  then '23'

					when DATEPART(HH, a.create_date) >= '0' and DATEPART(HH, a.create_date) < '1'  then '0'

					when DATEPART(HH, a.create_date) >= '1' and DATEPART(HH, a.create_date) < '2'  then '1'

					when DATEPART(HH, a.create_date) >= '2' and DATEPART(HH, a.create_date) < '3'  then '2'

					when DATEPART(HH, a.create_date) >= '3' and DATEPART(HH, a.create_date) < '4'  then '3'

					when DATEPART(HH, a.create_date) >= '4' and DATEPART(HH, a.create_date) < '5'  then '4'

					when DATEPART(HH, a.create_date) >= '5' and DATEPART(HH, a.create_date) < '6'  then '5'

					when DATEPART(HH, a.create_date) >= '6' and DATEPART(HH, a.create_date) < '7'  then '6'

					when DATEPART(HH, a.create_date) >= '7' and DATEPART(HH, a.create_date) < '8'  then '7'";

                        // Builds the 20–07 capacity arms, keyed on wks_visit_date of the visit
                        // table.
                        time22 += @"when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '21'  then '20'

					when DATEPART(HH, a.wks_visit_date) >= '21' and DATEPART(HH, a.wks_visit_date) < '22'  then '21'

					when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '23'  then '22'

					when DATEPART(HH, a.wks_visit_date) >= '23' and DATEPART(HH, a.wks_visit_date) < '24'  then '23'

					when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '1'  then '0'

					when DATEPART(HH, a.wks_visit_date) >= '1' and DATEPART(HH, a.wks_visit_date) < '2'  then '1'

					when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '3'  then '2'

					when DATEPART(HH, a.wks_visit_date) >= '3' and DATEPART(HH, a.wks_visit_date) < '4'  then '3'

					when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '5'  then '4'

					when DATEPART(HH, a.wks_visit_date) >= '5' and DATEPART(HH, a.wks_visit_date) < '6'  then '5'

					when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '7'  then '6'

					when DATEPART(HH, a.wks_visit_date) >= '7' and DATEPART(HH, a.wks_visit_date) < '8'  then '7'";
                }

                // #Times again holds the integers 0–24. Capacity per hour is counted from N30
                // visits in trace_workstation_visit into #lamination, which the final select joins
                // in place of the HEL counts. prop uses the same formula as QueryDataLine, so 300
                // visits and 6 defects in an hour give (300 - 6) / 300 * 100 = 98.
                var sql = @"	-- 定义时间表
if object_id('tempdb..#Times') is not null  
		drop table #Times
create table #Times
(
	times int
)
declare @i int  
set @i=0
while @i<=24
begin
    insert into #Times select @i
    set @i=@i + 1
end
-- 查询全检时间段的不良
if object_id('tempdb..#time_defect') is not null  
	drop table #time_defect
SELECT case
				" + time11 + @"

            end times
			,count(a.[serial_nbr]) number
	into #time_defect
	FROM [mes_main].[dbo].[defects] a
	left join mes_main.dbo.assembly_status b
	on a.serial_nbr = b.serial_nbr
	left join mes_main.dbo.wo_mfg c
	on b.workorder = c.workorder
	left join mes_main.dbo.config_workstation d
	on a.wks_id = d.wks_id
	left join mes_main.dbo.config_defect_type e
	on a.defect_type_id = e.defect_type_id
	where d.process_code in ('N40')
	" + sql1 + @"
	--and c.area_code = '1'
	--and d.line_id = '1'
	--and a.create_date >= '2021-11-02 08:00:00'
	--and a.create_date <= '2021-11-02 20:00:00'
	group by case
				" + time11 + @"

            end

-- 查询层压过站产能
if object_id('tempdb..#time_el') is not null  
	drop table #lamination
select case              
				" + time22 + @"

            end times,COUNT(a.serial_nbr) capacity
into #lamination
from mes_main.dbo.trace_workstation_visit a
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
where b.process_code = 'N30'
" + sql2 + @"
--and b.area_code = '1'
--and b.line_id = '1'
--and a.wks_visit_date >= '2021-11-02 08:00:00'
--and a.wks_visit_date <= '2021-11-02 20:00:00'
group by case             
				" + time22 + @"

            end

			select a.times,b.number,c.capacity,
			case
				when (case when capacity is null then 0 else capacity end - case when number is null then 0 else number end) <= 0 then 100
				else round(cast((case when capacity is null then 0 else capacity end - case when number is null then 0 else number end) as float) / capacity *100,2)
			end prop
			from #Times a
			left join #time_defect b
			on a.times = b.times
			left join #lamination c
			on a.times = c.times
 ";
                // Returns the hourly rows produced by the last select of the batch.
                return mm.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Produces half-hour slots like QueryDataLineYL, over N40 defects and N30 visits from
        /// trace_workstation_visit.
        /// </summary>
        public List<Object> CYQueryDataLineYL(string workshop, string line_id, string testTimeBegin, string testTimeEnd)
        {
            // Escaped before being inserted between single quotes below.
            workshop = EscapeSql(workshop);
            line_id = EscapeSql(line_id);
            testTimeBegin = EscapeSql(testTimeBegin);
            testTimeEnd = EscapeSql(testTimeEnd);
            using (mesModel mm = new mesModel())
            {

                // Builds the defect filters with both create_date bounds inclusive.
                string sql1 = "";
                sql1 += string.IsNullOrEmpty(workshop) ? "" : "  and c.area_code = '" + Convert.ToString(workshop) + "'";
                sql1 += string.IsNullOrEmpty(line_id) ? "" : " and d.line_id = '" + Convert.ToString(line_id) + "'";
                sql1 += string.IsNullOrEmpty(testTimeBegin) ? "" : " and a.create_date >= '" + Convert.ToString(testTimeBegin) + "'";
                sql1 += string.IsNullOrEmpty(testTimeEnd) ? "" : " and a.create_date <=  '" + Convert.ToString(testTimeEnd) + "'";


                // Builds the capacity filters; the upper wks_visit_date bound is exclusive here,
                // unlike the defect bound.
                string sql2 = "";
                sql2 += string.IsNullOrEmpty(workshop) ? "" : "  and b.area_code = '" + Convert.ToString(workshop) + "'";
                sql2 += string.IsNullOrEmpty(line_id) ? "" : " and b.line_id = '" + Convert.ToString(line_id) + "'";
                sql2 += string.IsNullOrEmpty(testTimeBegin) ? "" : " and a.wks_visit_date >= '" + Convert.ToString(testTimeBegin) + "'";
                sql2 += string.IsNullOrEmpty(testTimeEnd) ? "" : " and a.wks_visit_date <  '" + Convert.ToString(testTimeEnd) + "'";


                    // Hold the half-hour slot arms for defects and visits.
                    var time11 = "";
                    var time22 = "";

                    // The cut-off here is 19 rather than 12. A start of 08:00 or 18:59 takes the
                    // 07:30–19:30 arms, and a start at 19:00 or later takes the 19:30–07:30 arms.
                    if (Convert.ToDateTime(testTimeBegin).Hour < 19)
                    {
                        // Labels defects by style-8 text. For example, '12:40:00' falls between
                        // '12:30' and '13:30' and becomes '12:30'.
                        time11 += @"when CONVERT(varchar,a.create_date, 8) >= '07:30' and CONVERT(varchar , a.create_date, 8) < '08:30'  then '7:30'

					when CONVERT(varchar,a.create_date, 8) >= '08:30' and CONVERT(varchar,a.create_date, 8) < '09:30'  then '8:30'

					when CONVERT(varchar,a.create_date, 8) >= '09:30' and CONVERT(varchar,a.create_date, 8) < '10:30'  then '9:30'

					when CONVERT(varchar,a.create_date, 8) >= '10:30' and CONVERT(varchar,a.create_date, 8) < '11:30'  then '10:30'


					when CONVERT(varchar,a.create_date, 8) >= '11:30' and CONVERT(varchar,a.create_date, 8) < '12:30'  then '11:30'

					when CONVERT(varchar,a.create_date, 8) >= '12:30' and CONVERT(varchar,a.create_date, 8) < '13:30'  then '12:30'

					when CONVERT(varchar,a.create_date, 8) >= '13:30' and CONVERT(varchar,a.create_date, 8) < '14:30'  then '13:30'

					when CONVERT(varchar,a.create_date, 8) >= '14:30' and CONVERT(varchar,a.create_date, 8) < '15:30'  then '14:30'


					when CONVERT(varchar,a.create_date, 8) >= '15:30' and CONVERT(varchar,a.create_date, 8) < '16:30'  then '15:30'

					when CONVERT(varchar,a.create_date, 8) >= '16:30' and CONVERT(varchar,a.create_date, 8) < '17:30'  then '16:30'

					when CONVERT(varchar,a.create_date, 8) >= '17:30' and CONVERT(varchar,a.create_date, 8) < '18:30'  then '17:30'

					when CONVERT(varchar,a.create_date, 8) >= '18:30' and CONVERT(varchar,a.create_date, 8) < '19:30'  then '18:30'";

                        // Builds the visit arms with the same labels, so each slot's capacity
                        // meets its defect count in #Times.
                        time22 += @"when  CONVERT(varchar,a.wks_visit_date, 8) >= '07:30' and CONVERT(varchar,a.wks_visit_date, 8) < '08:30'  then '7:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '08:30' and CONVERT(varchar,a.wks_visit_date, 8) < '09:30'  then '8:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '09:30' and CONVERT(varchar,a.wks_visit_date, 8) < '10:30'  then '9:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '10:30' and CONVERT(varchar,a.wks_visit_date, 8) < '11:30'  then '10:30'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '11:30' and CONVERT(varchar,a.wks_visit_date, 8) < '12:30'  then '11:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '12:30' and CONVERT(varchar,a.wks_visit_date, 8) < '13:30'  then '12:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '13:30' and CONVERT(varchar,a.wks_visit_date, 8) < '14:30'  then '13:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '14:30' and CONVERT(varchar,a.wks_visit_date, 8) < '15:30'  then '14:30'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '15:30' and CONVERT(varchar,a.wks_visit_date, 8) < '16:30'  then '15:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '16:30' and CONVERT(varchar,a.wks_visit_date, 8) < '17:30'  then '16:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '17:30' and CONVERT(varchar,a.wks_visit_date, 8) < '18:30'  then '17:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '18:30' and CONVERT(varchar,a.wks_visit_date, 8) < '19:30'  then '18:30'";
                    }
                    else
                    {
                        // Builds the night defect arms, running from 19:30 across midnight to
                        // 07:30.
                        time11 += @"when  CONVERT(varchar,a.create_date, 8) >= '19:30' and CONVERT(varchar,a.create_date, 8) < '20:30'  then '19:30'

					when CONVERT(varchar,a.create_date, 8) >= '20:30' and CONVERT(varchar,a.create_date, 8) < '21:30'  then '20:30'

					when CONVERT(varchar,a.create_date, 8) >= '21:30' and CONVERT(varchar,a.create_date, 8) < '22:30'  then '21:30'

					when CONVERT(varchar,a.create_date, 8) >= '22:30' and CONVERT(varchar,a.create_date, 8) < '23:30'  then '22:30'


					when CONVERT(varchar,a.create_date, 8) >= '23:30' and CONVERT(varchar,a.create_date, 8) < '24:00'  then '23:30'

					when CONVERT(varchar,a.create_date, 8) >= '00:30' and CONVERT(varchar,a.create_date, 8) < '01:30'  then '0:30'

					when CONVERT(varchar,a.create_date, 8) >= '01:30' and CONVERT(varchar,a.create_date, 8) < '02:30'  then '1:30'

					when CONVERT(varchar,a.create_date, 8) >= '02:30' and CONVERT(varchar,a.create_date, 8) < '03:30'  then '2:30'


					when CONVERT(varchar,a.create_date, 8) >= '03:30' and CONVERT(varchar,a.create_date, 8) < '04:30'  then '3:30'

					when CONVERT(varchar,a.create_date, 8) >= '04:30' and CONVERT(varchar,a.create_date, 8) < '05:30'  then '4:30'

					when CONVERT(varchar,a.create_date, 8) >= '05:30' and CONVERT(varchar,a.create_date, 8) < '06:30'  then '5:30'

					when CONVERT(varchar,a.create_date, 8) >= '06:30' and CONVERT(varchar,a.create_date, 8) < '07:30'  then '6:30'";

                        // Builds the night visit arms over wks_visit_date.
                        time22 += @"when  CONVERT(varchar,a.wks_visit_date, 8) >= '19:30' and CONVERT(varchar,a.wks_visit_date, 8) < '20:30'  then '19:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '20:30' and CONVERT(varchar,a.wks_visit_date, 8) < '21:30'  then '20:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '21:30' and CONVERT(varchar,a.wks_visit_date, 8) < '22:30'  then '21:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '22:30' and CONVERT(varchar,a.wks_visit_date, 8) < '23:30'  then '22:30'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '23:30' and CONVERT(varchar,a.wks_visit_date, 8) < '24:00'  then '23:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '00:30' and CONVERT(varchar,a.wks_visit_date, 8) < '01:30'  then '0:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '01:30' and CONVERT(varchar,a.wks_visit_date, 8) < '02:30'  then '1:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '02:30' and CONVERT(varchar,a.wks_visit_date, 8) < '03:30'  then '2:30'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '03:30' and CONVERT(varchar,a.wks_visit_date, 8) < '04:30'  then '3:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '04:30' and CONVERT(varchar,a.wks_visit_date, 8) < '05:30'  then '4:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '05:30' and CONVERT(varchar,a.wks_visit_date, 8) < '06:30'  then '5:30'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '06:30' and CONVERT(varchar,a.wks_visit_date, 8) < '7:30'  then '6:30'";
                    }

                    // #Times holds '0:30' through '24:30', as in QueryDataLineYL. #lamination is
                    // dropped under its own name before SELECT INTO recreates it. That drop is
                    // needed because SELECT INTO fails when the temp table already exists in the
                    // session. prop behaves as in QueryDataLine: with no visits in a slot it is
                    // 100.
                    var sql = @"	-- 定义时间表
if object_id('tempdb..#Times') is not null  
		drop table #Times
create table #Times
(
	times varchar(50)
)
declare @i int  
declare @m varchar(50)
set @i=0
set @m = '0:30'
while @i<=24
begin
    insert into #Times select @m
    set @i=@i + 1 set @m = CONVERT(varchar(50),@i) + ':30'
end
-- 查询全检时间段的不良
if object_id('tempdb..#time_defect') is not null  
	drop table #time_defect
SELECT case
				" + time11 + @"

            end times
			,count(a.[serial_nbr]) number
	into #time_defect
	FROM [mes_main].[dbo].[defects] a
	left join mes_main.dbo.assembly_status b
	on a.serial_nbr = b.serial_nbr
	left join mes_main.dbo.wo_mfg c
	on b.workorder = c.workorder
	left join mes_main.dbo.config_workstation d
	on a.wks_id = d.wks_id
	left join mes_main.dbo.config_defect_type e
	on a.defect_type_id = e.defect_type_id
	where d.process_code in ('N40')
	" + sql1 + @"
	--and c.area_code = '1'
	--and d.line_id = '1'
	--and a.create_date >= '2021-11-02 08:00:00'
	--and a.create_date <= '2021-11-02 20:00:00'
	group by case
				" + time11 + @"

            end

-- 查询层压过站产能
if object_id('tempdb..#lamination') is not null  
	drop table #lamination
select case              
				" + time22 + @"

            end times,COUNT(a.serial_nbr) capacity
into #lamination
from mes_main.dbo.trace_workstation_visit a
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
where b.process_code = 'N30'
" + sql2 + @"
--and b.area_code = '1'
--and b.line_id = '1'
--and a.wks_visit_date >= '2021-11-02 08:00:00'
--and a.wks_visit_date <= '2021-11-02 20:00:00'
group by case             
				" + time22 + @"

            end

			select a.times,b.number,c.capacity,
			case
				when (case when capacity is null then 0 else capacity end - case when number is null then 0 else number end) <= 0 then 100
				else round(cast((case when capacity is null then 0 else capacity end - case when number is null then 0 else number end) as float) / capacity *100,2)
			end prop
			from #Times a
			left join #time_defect b
			on a.times = b.times
			left join #lamination c
			on a.times = c.times
 ";
                // Returns the half-hour rows with times, number, capacity and prop.
                return mm.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Works like CYQueryDataLineYL, but slots start on the full hour, for example 08:00–09:00
        /// labelled '8:00', and the window switches at 20:00.
        /// </summary>
        public List<Object> CYQueryDataLineBBYL(string workshop, string line_id, string testTimeBegin, string testTimeEnd)
        {
            // Escaped before being pasted between quotes in the filters.
            workshop = EscapeSql(workshop);
            line_id = EscapeSql(line_id);
            testTimeBegin = EscapeSql(testTimeBegin);
            testTimeEnd = EscapeSql(testTimeEnd);
            using (mesModel mm = new mesModel())
            {

                // Builds the defect filters with both create_date bounds inclusive.
                string sql1 = "";
                sql1 += string.IsNullOrEmpty(workshop) ? "" : "  and c.area_code = '" + Convert.ToString(workshop) + "'";
                sql1 += string.IsNullOrEmpty(line_id) ? "" : " and d.line_id = '" + Convert.ToString(line_id) + "'";
                sql1 += string.IsNullOrEmpty(testTimeBegin) ? "" : " and a.create_date >= '" + Convert.ToString(testTimeBegin) + "'";
                sql1 += string.IsNullOrEmpty(testTimeEnd) ? "" : " and a.create_date <=  '" + Convert.ToString(testTimeEnd) + "'";


                // Builds the visit filters, with an exclusive upper wks_visit_date bound.
                string sql2 = "";
                sql2 += string.IsNullOrEmpty(workshop) ? "" : "  and b.area_code = '" + Convert.ToString(workshop) + "'";
                sql2 += string.IsNullOrEmpty(line_id) ? "" : " and b.line_id = '" + Convert.ToString(line_id) + "'";
                sql2 += string.IsNullOrEmpty(testTimeBegin) ? "" : " and a.wks_visit_date >= '" + Convert.ToString(testTimeBegin) + "'";
                sql2 += string.IsNullOrEmpty(testTimeEnd) ? "" : " and a.wks_visit_date <  '" + Convert.ToString(testTimeEnd) + "'";

                    // Hold the full-hour slot arms for defects and visits.
                    var time11 = "";
                    var time22 = "";

                    // Start hours before 20 take the 08:00–20:00 arms and later ones take the
                    // 20:00–08:00 arms. A start of 19:30 therefore still gets the day arms.
                    if (Convert.ToDateTime(testTimeBegin).Hour < 20)
                    {
                        // '08:15:00' is >= '08:00' and < '09:00' as text, so it gets the label
                        // '8:00'. Between them, the two branches cover all 24 hours.
                        time11 += @"when CONVERT(varchar,a.create_date, 8) >= '08:00' and CONVERT(varchar , a.create_date, 8) < '09:00'  then '8:00'

					when CONVERT(varchar,a.create_date, 8) >= '09:00' and CONVERT(varchar,a.create_date, 8) < '10:00'  then '9:00'

					when CONVERT(varchar,a.create_date, 8) >= '10:00' and CONVERT(varchar,a.create_date, 8) < '11:00'  then '10:00'

					when CONVERT(varchar,a.create_date, 8) >= '11:00' and CONVERT(varchar,a.create_date, 8) < '12:00'  then '11:00'


					when CONVERT(varchar,a.create_date, 8) >= '12:00' and CONVERT(varchar,a.create_date, 8) < '13:00'  then '12:00'

					when CONVERT(varchar,a.create_date, 8) >= '13:00' and CONVERT(varchar,a.create_date, 8) < '14:00'  then '13:00'

					when CONVERT(varchar,a.create_date, 8) >= '14:00' and CONVERT(varchar,a.create_date, 8) < '15:00'  then '14:00'

					when CONVERT(varchar,a.create_date, 8) >= '15:00' and CONVERT(varchar,a.create_date, 8) < '16:00'  then '15:00'


					when CONVERT(varchar,a.create_date, 8) >= '16:00' and CONVERT(varchar,a.create_date, 8) < '17:00'  then '16:00'

					when CONVERT(varchar,a.create_date, 8) >= '17:00' and CONVERT(varchar,a.create_date, 8) < '18:00'  then '17:00'

					when CONVERT(varchar,a.create_date, 8) >= '18:00' and CONVERT(varchar,a.create_date, 8) < '19:00'  then '18:00'

					when CONVERT(varchar,a.create_date, 8) >= '19:00' and CONVERT(varchar,a.create_date, 8) < '20:00'  then '19:00'";

                        // Builds the visit arms with labels identical to time11.
                        time22 += @"when  CONVERT(varchar,a.wks_visit_date, 8) >= '08:00' and CONVERT(varchar,a.wks_visit_date, 8) < '09:00'  then '8:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '09:00' and CONVERT(varchar,a.wks_visit_date, 8) < '10:00'  then '9:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '10:00' and CONVERT(varchar,a.wks_visit_date, 8) < '11:00'  then '10:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '11:00' and CONVERT(varchar,a.wks_visit_date, 8) < '12:00'  then '11:00'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '12:00' and CONVERT(varchar,a.wks_visit_date, 8) < '13:00'  then '12:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '13:00' and CONVERT(varchar,a.wks_visit_date, 8) < '14:00'  then '13:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '14:00' and CONVERT(varchar,a.wks_visit_date, 8) < '15:00'  then '14:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '15:00' and CONVERT(varchar,a.wks_visit_date, 8) < '16:00'  then '15:00'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '16:00' and CONVERT(varchar,a.wks_visit_date, 8) < '17:00'  then '16:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '17:00' and CONVERT(varchar,a.wks_visit_date, 8) < '18:00'  then '17:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '18:00' and CONVERT(varchar,a.wks_visit_date, 8) < '19:00'  then '18:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '19:00' and CONVERT(varchar,a.wks_visit_date, 8) < '20:00'  then '19:00'";
                    }
                    else
                    {
                        // Builds the night defect arms from 20:00 through 07:00, including the
                        // 00:00–01:00 slot labelled '0:00'.
                        time11 += @"when  CONVERT(varchar,a.create_date, 8) >= '20:00' and CONVERT(varchar,a.create_date, 8) < '21:00'  then '20:00'

					when CONVERT(varchar,a.create_date, 8) >= '21:00' and CONVERT(varchar,a.create_date, 8) < '22:00'  then '21:00'

					when CONVERT(varchar,a.create_date, 8) >= '22:00' and CONVERT(varchar,a.create_date, 8) < '23:00'  then '22:00'

					when CONVERT(varchar,a.create_date, 8) >= '23:00' and CONVERT(varchar,a.create_date, 8) < '24:00'  then '23:00'


					when CONVERT(varchar,a.create_date, 8) >= '00:00' and CONVERT(varchar,a.create_date, 8) < '01:00'  then '0:00'

					when CONVERT(varchar,a.create_date, 8) >= '01:00' and CONVERT(varchar,a.create_date, 8) < '02:00'  then '1:00'

					when CONVERT(varchar,a.create_date, 8) >= '02:00' and CONVERT(varchar,a.create_date, 8) < '03:00'  then '2:00'

					when CONVERT(varchar,a.create_date, 8) >= '03:00' and CONVERT(varchar,a.create_date, 8) < '04:00'  then '3:00'


					when CONVERT(varchar,a.create_date, 8) >= '04:00' and CONVERT(varchar,a.create_date, 8) < '05:00'  then '4:00'

					when CONVERT(varchar,a.create_date, 8) >= '05:00' and CONVERT(varchar,a.create_date, 8) < '06:00'  then '5:00'

					when CONVERT(varchar,a.create_date, 8) >= '06:00' and CONVERT(varchar,a.create_date, 8) < '07:00'  then '6:00'

					when CONVERT(varchar,a.create_date, 8) >= '07:00' and CONVERT(varchar,a.create_date, 8) < '08:00'  then '7:00'";

                        // Builds the night visit arms, keyed on wks_visit_date with the same
                        // labels.
                        time22 += @"when  CONVERT(varchar,a.wks_visit_date, 8) >= '20:00' and CONVERT(varchar,a.wks_visit_date, 8) < '21:00'  then '20:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '21:00' and CONVERT(varchar,a.wks_visit_date, 8) < '22:00'  then '21:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '22:00' and CONVERT(varchar,a.wks_visit_date, 8) < '23:00'  then '22:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '23:00' and CONVERT(varchar,a.wks_visit_date, 8) < '24:00'  then '23:00'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '00:00' and CONVERT(varchar,a.wks_visit_date, 8) < '01:00'  then '0:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '01:00' and CONVERT(varchar,a.wks_visit_date, 8) < '02:00'  then '1:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '02:00' and CONVERT(varchar,a.wks_visit_date, 8) < '03:00'  then '2:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '03:00' and CONVERT(varchar,a.wks_visit_date, 8) < '04:00'  then '3:00'


					when CONVERT(varchar,a.wks_visit_date, 8) >= '04:00' and CONVERT(varchar,a.wks_visit_date, 8) < '05:00'  then '4:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '05:00' and CONVERT(varchar,a.wks_visit_date, 8) < '06:00'  then '5:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '06:00' and CONVERT(varchar,a.wks_visit_date, 8) < '07:00'  then '6:00'

					when CONVERT(varchar,a.wks_visit_date, 8) >= '07:00' and CONVERT(varchar,a.wks_visit_date, 8) < '08:00'  then '7:00'";
                    }

                    // #Times is built like the other text-label variants but with ':00', giving
                    // '0:00' through '24:00' (25 rows). The CASE labels must match these strings
                    // exactly for the joins to find them.
                    var sql = @"	-- 定义时间表
if object_id('tempdb..#Times') is not null  
		drop table #Times
create table #Times
(
	times varchar(50)
)
declare @i int  
declare @m varchar(50)
set @i=0
set @m = '0:00'
while @i<=24
begin
    insert into #Times select @m
    set @i=@i + 1 set @m = CONVERT(varchar(50),@i) + ':00'
end
-- 查询全检时间段的不良
if object_id('tempdb..#time_defect') is not null  
	drop table #time_defect
SELECT case
				" + time11 + @"

            end times
			,count(a.[serial_nbr]) number
	into #time_defect
	FROM [mes_main].[dbo].[defects] a
	left join mes_main.dbo.assembly_status b
	on a.serial_nbr = b.serial_nbr
	left join mes_main.dbo.wo_mfg c
	on b.workorder = c.workorder
	left join mes_main.dbo.config_workstation d
	on a.wks_id = d.wks_id
	left join mes_main.dbo.config_defect_type e
	on a.defect_type_id = e.defect_type_id
	where d.process_code in ('N40')
	" + sql1 + @"
	--and c.area_code = '1'
	--and d.line_id = '1'
	--and a.create_date >= '2021-11-02 08:00:00'
	--and a.create_date <= '2021-11-02 20:00:00'
	group by case
				" + time11 + @"

            end

-- 查询层压过站产能
if object_id('tempdb..#lamination') is not null  
	drop table #lamination
select case              
				" + time22 + @"

            end times,COUNT(a.serial_nbr) capacity
into #lamination
from mes_main.dbo.trace_workstation_visit a
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
where b.process_code = 'N30'
" + sql2 + @"
--and b.area_code = '1'
--and b.line_id = '1'
--and a.wks_visit_date >= '2021-11-02 08:00:00'
--and a.wks_visit_date <= '2021-11-02 20:00:00'
group by case             
				" + time22 + @"

            end

			select a.times,b.number,c.capacity,
			case
				when (case when capacity is null then 0 else capacity end - case when number is null then 0 else number end) <= 0 then 100
				else round(cast((case when capacity is null then 0 else capacity end - case when number is null then 0 else number end) as float) / capacity *100,2)
			end prop
			from #Times a
			left join #time_defect b
			on a.times = b.times
			left join #lamination c
			on a.times = c.times
 ";
                // Returns the full-hour rows with times, number, capacity and prop.
                return mm.DynamicListFromSql(sql, null).ToList();
            }
        }
    }
}
