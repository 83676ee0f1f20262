/*
 * Builds hourly capacity reports from workstation scan records. Scans are counted per time slot
 * and process, totalled cumulatively, subtracted from a target read from rule_setcapacity, and
 * turned into a remaining quantity and the hourly rate still needed. QueryInfoZx, QueryInfoLineYL
 * and QueryInfoLineBBYL each send one batch that fills session temp tables in order (#chanliang,
 * #sumchanliang, #result) and returns the branch picked by the station code.
 * QueryProductionQtyLXYLLine and QueryInfoBZLine run single grouped counts, QueryInfo does the
 * slot arithmetic in C# over parameterized counts, and QueryInfoLine reshapes QueryInfoLineBBYL
 * rows into tuples. No state survives between calls.
 */
using Apewer;
using One;
using One.MesReport;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;

namespace Warehouse.DAL.PeriodCapacityAnalysisDal
{
    /// <summary>
    /// Data access for the hourly capacity reports. Each query builds one T-SQL batch as a string
    /// and runs it through DynamicListFromSql on a new mesModel. It returns the rows as dynamic
    /// objects, so the column aliases in the SQL, including the Chinese ones, are the member names
    /// callers read.
    /// </summary>
    public class PeriodCapacityAnalysisDal
    {
        /// <summary>
        /// Doubles every single quote so the value can sit between the quotes of a T-SQL string
        /// literal. For example, a'b becomes a''b. It does nothing for a value spliced outside
        /// quotes, so every splice below keeps its own surrounding quotes in the SQL text.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            // A null value comes back as null. Callers only pass non-empty strings because each
            // splice is guarded by IsNullOrEmpty.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Report for one calendar day in twelve whole-hour slots from 8:00 to 20:00. workshop
        /// filters by area, begintime picks the day, and station picks which process column the
        /// final select returns. An empty workshop or begintime drops that filter. An empty station
        /// matches none of the six output branches, so no result set is selected.
        /// </summary>
        public List<dynamic> QueryInfoZx(string workshop, string station, string begintime)
        {
            // The context lives only for this call. ToList below forces the rows to be read before
            // it is disposed.
            using (var db = new mesModel())
            {
                // Here processcode is not a WHERE filter. It only chooses the output branch, so
                // scans of every process are still counted into the per-process columns.
                string processcode = string.Empty;
                // Each fragment starts with "and" so it can follow the fixed "WHERE 1 = 1 " in any
                // combination of filters.
                string condition = string.Empty;
                // With no workshop, scans of all areas are counted. GZ groups by area_code as
                // well, so one time slot can then yield one row per area.
                if (!string.IsNullOrEmpty(workshop))
                {
                    // The trailing spaces keep this fragment apart from whatever fragment is
                    // appended after it.
                    condition = condition + "and b.area_code  = '" + EscapeSqlString(workshop) + "'  ";

                }
                // Escaped because the value ends up inside set @process = '...' in the batch, not
                // because it filters rows.
                if (!string.IsNullOrEmpty(station))
                {
                    // The batch compares this value with six codes. M10 selects the 焊接 counts with
                    // hjavercapa and hjsurtime. M15, N30, M45, N50 and N60 use elseavercapa and
                    // elsesurtime, which is one hour larger in every slot. In the 8~9 slot, with a
                    // cumulative count of 60 against a target of 1000, M10 gives 940 / 11.5 =
                    // 81.7, shown as 82. A code using elsesurtime gives 940 / 12.5 = 75.2, shown
                    // as 75. Because @process is nvarchar(40), a longer value is cut to 40
                    // characters when it is assigned, and it then matches no branch.
                    processcode = EscapeSqlString(station);
                }
                // With an empty begintime the day filter is dropped, and scans from every day fall
                // into the same twelve hour slots.
                if (!string.IsNullOrEmpty(begintime))
                {
                    // DATEDIFF(DAY, ...) = 0 keeps scans whose calendar date equals begintime's
                    // date, so any time-of-day part of begintime is ignored. This fragment ends
                    // without a space, so it has to stay the last one appended.
                    condition = condition + "and DATEDIFF(DAY,a.wks_visit_date,'" + EscapeSqlString(begintime) + "') = 0";

                }


                // The batch runs in a fixed order. timeData supplies the twelve slot rows and GZ
                // counts scans per hour bucket and area. Their join stores one row per slot and
                // area in #chanliang, #sumchanliang adds running totals, #result derives the
                // remaining quantity and rate for every process, and the last IF block picks the
                // columns to return. Each step reads the temp table made by the step before it, so
                // no statement can move ahead of the table it reads. A slot with no scans still
                // gets a row from the LEFT JOIN, with every count 0 and area_code ''.
                string strsql = @"if object_id('tempdb..#chanliang') is not null  
	drop table #chanliang;
WITH timeData
AS (SELECT '8~9' AS times,
	'11.5' as hjsurtime,
	'12.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
   SELECT '9~10' AS times,
	'10.5' as hjsurtime,
	'11.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
    SELECT '10~11' AS times,
	'9.5' as hjsurtime,
	'10.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
    SELECT '11~12' AS times,
	'8.5' as hjsurtime,
	'9.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
    SELECT '12~13' AS times,
	'7.5' as hjsurtime,
	'8.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
    SELECT '13~14' AS times,
	'6.5' as hjsurtime,
	'7.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
    SELECT '14~15' AS times,
	'5.5' as hjsurtime,
	'6.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
    SELECT '15~16' AS times,
	'4.5' as hjsurtime,
	'5.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
    SELECT '16~17' AS times,
	'3.5' as hjsurtime,
	'4.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
    SELECT '17~18' AS times,
	'2.5' as hjsurtime,
	'3.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
    SELECT '18~19' AS times,
	'1.5' as hjsurtime,
	'2.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
    UNION ALL
    SELECT '19~20' AS times,
	'0.5' as hjsurtime,
	'1.5' as elsesurtime,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	(select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa)
	--select * from timeData

SELECT 
		row_number()OVER(order by CONVERT(decimal(18, 6), timeData.hjsurtime) desc) as RowID,
		CASE
           WHEN ISNULL(GZ.area_code, '') <> '' THEN
               GZ.area_code
           ELSE ''
       END AS area_code,
       timeData.times,
	   timeData.hjsurtime,
	   timeData.elsesurtime,
	   timeData.hjavercapa,
	   timeData.elseavercapa,
       ISNULL(GZ.焊接, 0) AS '焊接',
       ISNULL(GZ.叠层, 0) AS '叠层',
       ISNULL(GZ.层压, 0) AS '层压',
       ISNULL(GZ.装框, 0) AS '装框',
       ISNULL(GZ.清洗, 0) AS '清洗',
       ISNULL(GZ.全检, 0) AS '全检'
	   into #chanliang
FROM timeData
    LEFT JOIN
    (
        SELECT CASE
                 
                   WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                        AND DATEPART(HH, a.wks_visit_date) < '9' THEN
                       '8~9'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '9'
                        AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                       '9~10'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                        AND DATEPART(HH, a.wks_visit_date) < '11' THEN
                       '10~11'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '11'
                        AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                       '11~12'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                        AND DATEPART(HH, a.wks_visit_date) < '13' THEN
                       '12~13'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '13'
                        AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                       '13~14'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                        AND DATEPART(HH, a.wks_visit_date) < '15' THEN
                       '14~15'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '15'
                        AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                       '15~16'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                        AND DATEPART(HH, a.wks_visit_date) < '17' THEN
                       '16~17'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '17'
                        AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                       '17~18'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                        AND DATEPART(HH, a.wks_visit_date) < '19' THEN
                       '18~19'
                  WHEN DATEPART(HH, a.wks_visit_date) >= '19'
                        AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                       '19~20'
               END times,
               SUM(   CASE
                            WHEN b.process_code = 'M10' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 焊接,
               SUM(   CASE
                            WHEN b.process_code = 'M15' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 叠层,
               SUM(   CASE
                            WHEN b.process_code = 'N30' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 层压,
               SUM(   CASE
                            WHEN b.process_code = 'N40' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 层压后检验,
               SUM(   CASE
                            WHEN b.process_code = 'M45' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 装框,
               SUM(   CASE
                            WHEN b.process_code = 'N50' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 清洗,
               SUM(   CASE
                            WHEN b.process_code = 'N60' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 全检,
               b.area_code
        FROM [mes_main].[dbo].[trace_workstation_visit] a
            LEFT JOIN mes_main.dbo.config_workstation b
                ON a.wks_id = b.wks_id
        WHERE 1 = 1 " + condition + @"
        GROUP BY CASE
                   WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                        AND DATEPART(HH, a.wks_visit_date) < '9' THEN
                       '8~9'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '9'
                        AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                       '9~10'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                        AND DATEPART(HH, a.wks_visit_date) < '11' THEN
                       '10~11'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '11'
                        AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                       '11~12'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                        AND DATEPART(HH, a.wks_visit_date) < '13' THEN
                       '12~13'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '13'
                        AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                       '13~14'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                        AND DATEPART(HH, a.wks_visit_date) < '15' THEN
                       '14~15'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '15'
                        AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                       '15~16'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                        AND DATEPART(HH, a.wks_visit_date) < '17' THEN
                       '16~17'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '17'
                        AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                       '17~18'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                        AND DATEPART(HH, a.wks_visit_date) < '19' THEN
                       '18~19'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '19'
                        AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                       '19~20'
                 END,
                 b.area_code
    ) GZ
        ON GZ.times = timeData.times

		if object_id('tempdb..#sumchanliang') is not null  
	drop table #sumchanliang

			--逐行累加
	select a.RowID,sum(b.焊接) as 'sum焊接'
		,sum(b.叠层) as 'sum叠层'
		,sum(b.层压) as 'sum层压'
		,sum(b.装框) as 'sum装框'
		,sum(b.清洗) as 'sum清洗'
        ,sum(b.全检) as 'sum全检'
		into #sumchanliang
       from   #chanliang as a, #chanliang as b
       where  a.RowID>=b.RowID and (a.area_code = b.area_code or a.area_code = '' or b.area_code = '')
       group by a.RowID

	   if object_id('tempdb..#result') is not null  
	drop table #result
	   select a.area_code,a.times,a.hjsurtime,a.elsesurtime,a.hjavercapa,a.elseavercapa
	   ,a.焊接
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum焊接, 0) as '焊接剩余产量'
	   ,case when  a.hjsurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum焊接) / a.hjsurtime ,0)),0,0)
		end as '焊接剩余均产'
	   ,a.叠层
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum叠层, 0) as '叠层剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum叠层) / a.elsesurtime ,0)),0,0)
		end as '叠层剩余均产'
	   ,a.层压
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum层压, 0) as '层压剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum层压) / a.elsesurtime ,0)),0,0)
		end as '层压剩余均产'
	   ,a.装框
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum装框, 0) as '装框剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum装框) / a.elsesurtime ,0)),0,0)
		end as '装框剩余均产'
	   ,a.清洗
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum清洗, 0) as '清洗剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum清洗) / a.elsesurtime ,0)),0,0)
		end as '清洗剩余均产'
       ,a.全检
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum全检, 0) as '全检剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum全检) / a.elsesurtime ,0)),0,0)
		end as '全检剩余均产'
	    ,b.sum焊接,b.sum叠层,b.sum层压,b.sum装框,b.sum清洗,b.sum全检
		into #result
	   from #chanliang a
	   left join #sumchanliang b
	   on a.RowID = b.RowID


	   declare @process  nvarchar(40)--站点区分
	   set @process = '" + processcode + @"'
	   if @process = 'M10'
	   begin
		select times,hjavercapa 基准均产,焊接 时段产量,hjsurtime 剩余时间,case when 焊接剩余产量 < 0 then 0 else 焊接剩余产量 end 剩余产量,case when 焊接剩余均产 < 0 then 0 else 焊接剩余均产 end 剩余均产
		from #result
	   end
	   if @process = 'M15'
	   begin
		select times,elseavercapa 基准均产,叠层 时段产量,elsesurtime 剩余时间,case when 叠层剩余产量 < 0 then 0 else 叠层剩余产量 end 剩余产量,case when 叠层剩余均产 < 0 then 0 else 叠层剩余均产 end 剩余均产
		from #result
	   end
	   if @process = 'N30'
	   begin
		select times,elseavercapa 基准均产,层压 时段产量,elsesurtime 剩余时间,case when 层压剩余产量 < 0 then 0 else 层压剩余产量 end 剩余产量,case when 层压剩余均产 < 0 then 0 else 层压剩余均产 end 剩余均产
		from #result
	   end
	   if @process = 'M45'
	   begin
		select times,elseavercapa 基准均产,装框 时段产量,elsesurtime 剩余时间,case when 装框剩余产量 < 0 then 0 else 装框剩余产量 end 剩余产量,case when 装框剩余均产 < 0 then 0 else 装框剩余均产 end 剩余均产
		from #result
	   end
	   if @process = 'N50'
	   begin
		select times,elseavercapa 基准均产,清洗 时段产量,elsesurtime 剩余时间,case when 清洗剩余产量 < 0 then 0 else 清洗剩余产量 end 剩余产量,case when 清洗剩余均产 < 0 then 0 else 清洗剩余均产 end 剩余均产
		from #result
	   end
       if @process = 'N60'
	   begin
		select times,elseavercapa 基准均产,全检 时段产量,elsesurtime 剩余时间,case when 全检剩余产量 < 0 then 0 else 全检剩余产量 end 剩余产量,case when 全检剩余均产 < 0 then 0 else 全检剩余均产 end 剩余均产
		from #result
	   end



";
                // Only the one output branch that matched produces rows. The drops and SELECT ...
                // INTO statements before it return no result set.
                return db.DynamicListFromSql(strsql).ToList();
            }
        }



        /// <summary>
        /// Shift report in one-hour slots starting on the half hour, chosen by begintime's hour: 6
        /// or 7 for day shift, 18 or 19 for night shift. begintime must be a non-empty parseable
        /// date, because DateTime.Parse below runs unconditionally and throws on null or on a bad
        /// format. endtime bounds the scan window, and the slots themselves ignore the date.
        /// </summary>
        public List<dynamic> QueryInfoLineYL(string workshop, string lineid, string station, string begintime,string endtime)
        {
            // Disposed on return. The rows are fully read by ToList before that.
            using (var db = new mesModel())
            {
                // As in QueryInfoZx, station only picks the output column and does not filter the
                // scans.
                string processcode = string.Empty;
                // The fragments are appended in a fixed order: area, line, start, then end. They
                // are spliced after WHERE 1 = 1 inside the GZ subquery, so they narrow the scans
                // before any bucketing or counting. The start and end fragments have no space
                // between them. Text such as '...'and a.wks_visit_date still parses, because the
                // closing quote ends the literal token. Slots whose scans are all filtered out
                // still appear, since timeData is the left side of the join that builds
                // #chanliang.
                string condition = string.Empty;
                // The leading "and" relies on "WHERE 1 = 1 ", and the trailing spaces separate
                // this fragment from the next one.
                if (!string.IsNullOrEmpty(workshop))
                {
                    // b is the LEFT JOINed config_workstation row. An area filter therefore also
                    // drops scans whose wks_id has no config row, because a NULL area compared
                    // with the quoted value is never true. Without a workshop value those scans
                    // stay in. They carry a NULL process_code, add 0 to each process count, and
                    // fall under area_code '' once the batch's CASE maps the NULL area.
                    condition = condition + "and b.area_code  = '" + EscapeSqlString(workshop) + "'  ";
                }
                // Filters on config_workstation.line_id, the line of the scanning workstation.
                if (!string.IsNullOrEmpty(lineid))
                {
                    // The line filter applies together with the area filter, and both must hold. A
                    // line that belongs to a different area leaves GZ empty but raises no error.
                    // timeData still supplies every slot through the LEFT JOIN, each count is 0,
                    // and the remaining quantity equals the full target. For example, with a
                    // target of 1000 and station M15, the first hour-6 slot shows 1000 remaining
                    // and a rate of 1000 / 13.5 = 74.07, shown as 74.
                    condition = condition + "and b.line_id  = '" + EscapeSqlString(lineid) + "'  ";
                }
                // Escaped because it is placed inside the quoted set @process value.
                if (!string.IsNullOrEmpty(station))
                {
                    // The value picks one of six output branches after #result is built. #result
                    // holds totals and rates for all six processes whatever the station is. M10
                    // reads the 焊接 columns with hjsurtime. M15, N30, M45, N50 and N60 read their
                    // own columns with elsesurtime, which is one hour larger. In the first slot of
                    // the hour-6 list, M10 has 12.5 hours and the other codes 13.5. With 1000
                    // still to make, the rates are therefore 80 and 74.07, shown as 74.
                    processcode = EscapeSqlString(station);
                }
                // begintime here is both a SQL filter and the selector of the slot list. An empty
                // value skips this fragment, but Parse below still throws.
                if (!string.IsNullOrEmpty(begintime))
                {
                    // The window is half-open: a scan at exactly endtime is excluded, so
                    // back-to-back shifts do not count a scan twice.
                    condition = condition + "and a.wks_visit_date >='"+EscapeSqlString(begintime)+"'";
                }
                // Both bounds are quoted text that SQL Server converts to the column's date type
                // under the session's date settings. begintime is also read in C# by
                // DateTime.Parse under the current culture, so it must make sense on both sides. A
                // string that SQL Server cannot convert stops the batch with a conversion error.
                // If endtime is not after begintime, the window is empty, every slot shows zero
                // production, and the full target remains.
                if (!string.IsNullOrEmpty(endtime))
                {
                    // Without endtime, scans from later days at the same time of day fall into
                    // this shift's slots, because the buckets compare time of day only.
                    condition = condition + "and a.wks_visit_date <'"+EscapeSqlString(endtime)+"'";
                }


                // julitime supplies the rows of the timeData CTE, and whenthenhourtime the WHEN
                // branches of the bucketing CASE. whenthenhourtime is spliced into both the SELECT
                // and the GROUP BY, so the two stay identical.
                string julitime = "";
                // Both strings stay empty for any start hour other than 6, 7, 18 or 19. The batch
                // then contains "WITH timeData AS ( )" and "CASE END", which SQL Server rejects,
                // so such a call produces no rows. Each branch of the hour test sets both strings,
                // so the timeData labels and the CASE labels always come from the same branch. The
                // descending hjsurtime values in that branch fix the RowIDs.
                string whenthenhourtime = "";
                // Hour.ToString() has no leading zero, so the test is against "6", not "06". Other
                // start hours leave julitime empty, which gives the WITH clause no body. Parse
                // uses the current culture, so the begintime format must suit the server's
                // culture.
                if (System.DateTime.Parse(begintime).Hour.ToString()=="6")
                {
                    // Thirteen slots from 6:30 to 19:30. hjsurtime drops by one per slot from 12.5
                    // to 0.5, and elsesurtime is one more in each row. RowID follows hjsurtime
                    // descending, so these values must keep falling in clock order for the running
                    // totals to accumulate in time order.
                    julitime = @"
                        SELECT '6:30~7:30' AS times,
	                    '12.5' as hjsurtime,
	                    '13.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '7:30~8:30' AS times,
	                    '11.5' as hjsurtime,
	                    '12.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '8:30~9:30' AS times,
	                    '10.5' as hjsurtime,
	                    '11.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '9:30~10:30' AS times,
	                    '9.5' as hjsurtime,
	                    '10.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '10:30~11:30' AS times,
	                    '8.5' as hjsurtime,
	                    '9.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '11:30~12:30' AS times,
	                    '7.5' as hjsurtime,
	                    '8.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '12:30~13:30' AS times,
	                    '6.5' as hjsurtime,
	                    '7.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '13:30~14:30' AS times,
	                    '5.5' as hjsurtime,
	                    '6.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '14:30~15:30' AS times,
	                    '4.5' as hjsurtime,
	                    '5.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '15:30~16:30' AS times,
	                    '3.5' as hjsurtime,
	                    '4.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '16:30~17:30' AS times,
	                    '2.5' as hjsurtime,
	                    '3.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '17:30~18:30' AS times,
	                    '1.5' as hjsurtime,
	                    '2.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '18:30~19:30' AS times,
	                    '0.5' as hjsurtime,
	                    '1.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa";

                    // Style 8 formats the visit time as zero-padded 24-hour hh:mi:ss, so comparing
                    // it as text with 'hh:mm' follows the clock. For example, '07:29:59' < '07:30'
                    // and '07:30:00' >= '07:30'. The THEN labels omit the leading zero
                    // ('6:30~7:30') just like the julitime rows. The join is on this text, so the
                    // two lists must change together. Scans before 06:30 or from 19:30 on match no
                    // branch and are left out of every slot.
                    whenthenhourtime = @"
                            WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '06:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '07:30' THEN
                            '6:30~7:30'
                         WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '07:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '08:30' THEN
                            '7:30~8:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '08:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '09:30' THEN
                            '8:30~9:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '09:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '10:30' THEN
                            '9:30~10:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '10:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '11:30' THEN
                            '10:30~11:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '11:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '12:30' THEN
                            '11:30~12:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '12:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '13:30' THEN
                            '12:30~13:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '13:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '14:30' THEN
                            '13:30~14:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '14:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '15:30' THEN
                            '14:30~15:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '15:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '16:30' THEN
                            '15:30~16:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '16:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '17:30' THEN
                            '16:30~17:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '17:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '18:30' THEN
                            '17:30~18:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '18:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '19:30' THEN
                            '18:30~19:30'
                        --WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                        --    AND DATEPART(HH, a.wks_visit_date) < '21' THEN
                        --   '20~21'";

                }else if (System.DateTime.Parse(begintime).Hour.ToString() == "7")
                {
                    // The hour-7 start has twelve slots from 7:30 to 19:30, so the first slot
                    // already has 11.5 remaining. From 8:30 on the rows are the same as in the
                    // hour-6 list.
                    julitime = @"
                        SELECT '7:30~8:30' AS times,
	                    '11.5' as hjsurtime,
	                    '12.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '8:30~9:30' AS times,
	                    '10.5' as hjsurtime,
	                    '11.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '9:30~10:30' AS times,
	                    '9.5' as hjsurtime,
	                    '10.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '10:30~11:30' AS times,
	                    '8.5' as hjsurtime,
	                    '9.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '11:30~12:30' AS times,
	                    '7.5' as hjsurtime,
	                    '8.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '12:30~13:30' AS times,
	                    '6.5' as hjsurtime,
	                    '7.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '13:30~14:30' AS times,
	                    '5.5' as hjsurtime,
	                    '6.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '14:30~15:30' AS times,
	                    '4.5' as hjsurtime,
	                    '5.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '15:30~16:30' AS times,
	                    '3.5' as hjsurtime,
	                    '4.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '16:30~17:30' AS times,
	                    '2.5' as hjsurtime,
	                    '3.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '17:30~18:30' AS times,
	                    '1.5' as hjsurtime,
	                    '2.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '18:30~19:30' AS times,
	                    '0.5' as hjsurtime,
	                    '1.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa";

                    // The same buckets as the hour-6 list minus the 6:30 slot. Scans between 07:00
                    // and 07:30 match no branch and are not counted.
                    whenthenhourtime = @"
                         WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '07:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '08:30' THEN
                            '7:30~8:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '08:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '09:30' THEN
                            '8:30~9:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '09:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '10:30' THEN
                            '9:30~10:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '10:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '11:30' THEN
                            '10:30~11:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '11:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '12:30' THEN
                            '11:30~12:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '12:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '13:30' THEN
                            '12:30~13:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '13:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '14:30' THEN
                            '13:30~14:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '14:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '15:30' THEN
                            '14:30~15:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '15:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '16:30' THEN
                            '15:30~16:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '16:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '17:30' THEN
                            '16:30~17:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '17:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '18:30' THEN
                            '17:30~18:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '18:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '19:30' THEN
                            '18:30~19:30'
                        --WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                        --    AND DATEPART(HH, a.wks_visit_date) < '21' THEN
                        --   '20~21'";
                }
                else if (System.DateTime.Parse(begintime).Hour.ToString() == "18")
                {
                    // The night shift runs from 18:30 to 07:30 the next morning in thirteen slots.
                    // Labels after midnight carry a leading zero ('00:30~01:30'), unlike the
                    // day-shift labels, and the WHEN labels must use the same spelling. RowID
                    // still follows clock order because hjsurtime keeps falling across midnight,
                    // 7.5 at '23:30~00:30' then 6.5 at '00:30~01:30'.
                    julitime = @"
                        SELECT '18:30~19:30' AS times,
	                    '12.5' as hjsurtime,
	                    '13.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '19:30~20:30' AS times,
	                    '11.5' as hjsurtime,
	                    '12.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '20:30~21:30' AS times,
	                    '10.5' as hjsurtime,
	                    '11.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '21:30~22:30' AS times,
	                    '9.5' as hjsurtime,
	                    '10.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '22:30~23:30' AS times,
	                    '8.5' as hjsurtime,
	                    '9.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '23:30~00:30' AS times,
	                    '7.5' as hjsurtime,
	                    '8.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '00:30~01:30' AS times,
	                    '6.5' as hjsurtime,
	                    '7.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '01:30~02:30' AS times,
	                    '5.5' as hjsurtime,
	                    '6.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '02:30~03:30' AS times,
	                    '4.5' as hjsurtime,
	                    '5.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '03:30~04:30' AS times,
	                    '3.5' as hjsurtime,
	                    '4.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '04:30~05:30' AS times,
	                    '2.5' as hjsurtime,
	                    '3.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '05:30~06:30' AS times,
	                    '1.5' as hjsurtime,
	                    '2.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '06:30~07:30' AS times,
	                    '0.5' as hjsurtime,
	                    '1.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa";

                    // The buckets compare time of day only, so '00:30' to '07:30' scans fall into
                    // this shift whatever their date. The begintime/endtime window is what limits
                    // them to the night after begintime.
                    whenthenhourtime = @"
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '18:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '19:30' THEN
                            '18:30~19:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '19:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '20:30' THEN
                            '19:30~20:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '20:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '21:30' THEN
                            '20:30~21:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '21:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '22:30' THEN
                            '21:30~22:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '22:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '23:30' THEN
                            '22:30~23:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '23:30'
                            OR CONVERT(varchar ,a.wks_visit_date, 8) < '00:30' THEN
                            '23:30~00:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '00:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '01:30' THEN
                            '00:30~01:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '01:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '02:30' THEN
                            '01:30~02:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '02:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '03:30' THEN
                            '02:30~03:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '03:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '04:30' THEN
                            '03:30~04:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '04:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '05:30' THEN
                            '04:30~05:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '05:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '06:30' THEN
                            '05:30~06:30'
                      WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '06:30'
                          AND CONVERT(varchar ,a.wks_visit_date, 8) < '07:30' THEN
                           '06:30~07:30'";
                }
                else if (System.DateTime.Parse(begintime).Hour.ToString() == "19")
                {
                    // The hour-19 start has twelve slots from 19:30 to 07:30, starting at 11.5
                    // remaining. From 20:30 on the rows are the same as in the hour-18 list.
                    julitime = @"
                        SELECT '19:30~20:30' AS times,
	                    '11.5' as hjsurtime,
	                    '12.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '20:30~21:30' AS times,
	                    '10.5' as hjsurtime,
	                    '11.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '21:30~22:30' AS times,
	                    '9.5' as hjsurtime,
	                    '10.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '22:30~23:30' AS times,
	                    '8.5' as hjsurtime,
	                    '9.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '23:30~00:30' AS times,
	                    '7.5' as hjsurtime,
	                    '8.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '00:30~01:30' AS times,
	                    '6.5' as hjsurtime,
	                    '7.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '01:30~02:30' AS times,
	                    '5.5' as hjsurtime,
	                    '6.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '02:30~03:30' AS times,
	                    '4.5' as hjsurtime,
	                    '5.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '03:30~04:30' AS times,
	                    '3.5' as hjsurtime,
	                    '4.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '04:30~05:30' AS times,
	                    '2.5' as hjsurtime,
	                    '3.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '05:30~06:30' AS times,
	                    '1.5' as hjsurtime,
	                    '2.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '06:30~07:30' AS times,
	                    '0.5' as hjsurtime,
	                    '1.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa";

                    // The same buckets as the hour-18 list without the 18:30 slot. Scans between
                    // 19:00 and 19:30 are not counted in any slot.
                    whenthenhourtime = @"
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '19:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '20:30' THEN
                            '19:30~20:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '20:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '21:30' THEN
                            '20:30~21:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '21:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '22:30' THEN
                            '21:30~22:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '22:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '23:30' THEN
                            '22:30~23:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '23:30'
                            OR CONVERT(varchar ,a.wks_visit_date, 8) < '00:30' THEN
                            '23:30~00:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '00:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '01:30' THEN
                            '00:30~01:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '01:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '02:30' THEN
                            '01:30~02:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '02:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '03:30' THEN
                            '02:30~03:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '03:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '04:30' THEN
                            '03:30~04:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '04:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '05:30' THEN
                            '04:30~05:30'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '05:30'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '06:30' THEN
                            '05:30~06:30'
                      WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '06:30'
                          AND CONVERT(varchar ,a.wks_visit_date, 8) < '07:30' THEN
                           '06:30~07:30'";
                }



                // The same pipeline as QueryInfoZx: drop the temp tables, count per slot, take the
                // running total, then work out the remaining quantity and required rate. The slot
                // rows and buckets are injected from julitime and whenthenhourtime. The ORDER BY
                // on the SELECT ... INTO statements does not fix the row order of the new tables,
                // so the final branch orders by RowID again to return the slots in clock order.
                // RowID is carried into #result only so that final ORDER BY has a column to use.
                // Example: with a target of 1000, counts 60 and 50 in the first two slots, and
                // station M15 on the hour-6 list, the second row shows cumulative 110, remaining
                // 890, and a rate of 890 / 12.5 = 71.2, shown as 71.
                string strsql = @"if object_id('tempdb..#chanliang') is not null  
	drop table #chanliang;
WITH timeData
AS (" + julitime + @"
)
SELECT 
		row_number()OVER(order by CONVERT(decimal(18, 6), timeData.hjsurtime) desc) as RowID,
		CASE
           WHEN ISNULL(GZ.area_code, '') <> '' THEN
               GZ.area_code
           ELSE ''
       END AS area_code,
       timeData.times,
	   timeData.hjsurtime,
	   timeData.elsesurtime,
	   timeData.hjavercapa,
	   timeData.elseavercapa,
       ISNULL(GZ.焊接, 0) AS '焊接',
       ISNULL(GZ.叠层, 0) AS '叠层',
       ISNULL(GZ.层压, 0) AS '层压',
       ISNULL(GZ.装框, 0) AS '装框',
       ISNULL(GZ.清洗, 0) AS '清洗',
       ISNULL(GZ.全检, 0) AS '全检'
	   into #chanliang
FROM timeData
    LEFT JOIN
    (
        SELECT CASE " + whenthenhourtime+ @" 
               END times,
               SUM(   CASE
                            WHEN b.process_code = 'M10' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 焊接,
               SUM(   CASE
                            WHEN b.process_code = 'M15' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 叠层,
               SUM(   CASE
                            WHEN b.process_code = 'N30' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 层压,
               SUM(   CASE
                            WHEN b.process_code = 'N40' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 层压后检验,
               SUM(   CASE
                            WHEN b.process_code = 'M45' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 装框,
               SUM(   CASE
                            WHEN b.process_code = 'N50' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 清洗,
               SUM(   CASE
                            WHEN b.process_code = 'N60' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 全检,
               b.area_code
        FROM [mes_main].[dbo].[trace_workstation_visit] a
            LEFT JOIN mes_main.dbo.config_workstation b
                ON a.wks_id = b.wks_id
        WHERE 1 = 1 " + condition + @"
        GROUP BY CASE " + whenthenhourtime + @" 
                 END,
                 b.area_code
    ) GZ
        ON GZ.times = timeData.times

		if object_id('tempdb..#sumchanliang') is not null  
	drop table #sumchanliang

			--逐行累加
	select a.RowID,sum(b.焊接) as 'sum焊接'
		,sum(b.叠层) as 'sum叠层'
		,sum(b.层压) as 'sum层压'
		,sum(b.装框) as 'sum装框'
		,sum(b.清洗) as 'sum清洗'
        ,sum(b.全检) as 'sum全检'
		into #sumchanliang
       from   #chanliang as a, #chanliang as b
       where  a.RowID>=b.RowID and (a.area_code = b.area_code or a.area_code = '' or b.area_code = '')
       group by a.RowID
       order by a.RowID asc

	   if object_id('tempdb..#result') is not null  
	drop table #result
	   select a.area_code,a.times,a.hjsurtime,a.elsesurtime,a.hjavercapa,a.elseavercapa
	   ,a.焊接
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum焊接, 0) as '焊接剩余产量'
	   ,case when  a.hjsurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum焊接) / a.hjsurtime ,0)),0,0)
		end as '焊接剩余均产'
	   ,a.叠层
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum叠层, 0) as '叠层剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum叠层) / a.elsesurtime ,0)),0,0)
		end as '叠层剩余均产'
	   ,a.层压
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum层压, 0) as '层压剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum层压) / a.elsesurtime ,0)),0,0)
		end as '层压剩余均产'
	   ,a.装框
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum装框, 0) as '装框剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum装框) / a.elsesurtime ,0)),0,0)
		end as '装框剩余均产'
	   ,a.清洗
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum清洗, 0) as '清洗剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum清洗) / a.elsesurtime ,0)),0,0)
		end as '清洗剩余均产'
       ,a.全检
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum全检, 0) as '全检剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum全检) / a.elsesurtime ,0)),0,0)
		end as '全检剩余均产'
	    ,b.sum焊接,b.sum叠层,b.sum层压,b.sum装框,b.sum清洗,b.sum全检,a.RowID
		into #result
	   from #chanliang a
	   left join #sumchanliang b
	   on a.RowID = b.RowID
       order by a.RowID asc


	   declare @process  nvarchar(40)--站点区分
	   set @process = '" + processcode+ @"'
	   if @process = 'M10'
	   begin
		select times,hjavercapa 基准均产,焊接 时段产量,hjsurtime 剩余时间,case when 焊接剩余产量 < 0 then 0 else 焊接剩余产量 end 剩余产量,case when 焊接剩余均产 < 0 then 0 else 焊接剩余均产 end 剩余均产
		from #result order by RowID asc
	   end
	   if @process = 'M15'
	   begin
		select times,elseavercapa 基准均产,叠层 时段产量,elsesurtime 剩余时间,case when 叠层剩余产量 < 0 then 0 else 叠层剩余产量 end 剩余产量,case when 叠层剩余均产 < 0 then 0 else 叠层剩余均产 end 剩余均产
		from #result order by RowID asc
	   end
	   if @process = 'N30'
	   begin
		select times,elseavercapa 基准均产,层压 时段产量,elsesurtime 剩余时间,case when 层压剩余产量 < 0 then 0 else 层压剩余产量 end 剩余产量,case when 层压剩余均产 < 0 then 0 else 层压剩余均产 end 剩余均产
		from #result order by RowID asc
	   end
	   if @process = 'M45'
	   begin
		select times,elseavercapa 基准均产,装框 时段产量,elsesurtime 剩余时间,case when 装框剩余产量 < 0 then 0 else 装框剩余产量 end 剩余产量,case when 装框剩余均产 < 0 then 0 else 装框剩余均产 end 剩余均产
		from #result order by RowID asc
	   end
	   if @process = 'N50'
	   begin
		select times,elseavercapa 基准均产,清洗 时段产量,elsesurtime 剩余时间,case when 清洗剩余产量 < 0 then 0 else 清洗剩余产量 end 剩余产量,case when 清洗剩余均产 < 0 then 0 else 清洗剩余均产 end 剩余均产
		from #result order by RowID asc
	   end
       if @process = 'N60'
	   begin
		select times,elseavercapa 基准均产,全检 时段产量,elsesurtime 剩余时间,case when 全检剩余产量 < 0 then 0 else 全检剩余产量 end 剩余产量,case when 全检剩余均产 < 0 then 0 else 全检剩余均产 end 剩余均产
		from #result order by RowID asc
	   end



";
                // Returns the rows of the one output branch picked by processcode. An unmatched or
                // empty station selects nothing.
                return db.DynamicListFromSql(strsql).ToList();
            }
        }


        /// <summary>
        /// Shift report in whole-hour slots, chosen by begintime's hour: 7 or 8 for day shift, 19
        /// or 20 for night shift. It has the same preconditions as QueryInfoLineYL: begintime must
        /// parse, and its hour must be one of these four.
        /// </summary>
        public List<dynamic> QueryInfoLineBBYL(string workshop, string lineid, string station, string begintime, string endtime)
        {
            // Disposed on return, after ToList has read the rows.
            using (var db = new mesModel())
            {
                // station only picks the output branch and does not filter the counted scans.
                string processcode = string.Empty;
                // The fragments are appended in the order area, line, start, end. They are spliced
                // after WHERE 1 = 1 in GZ, so they remove scans before the CASE sorts them into
                // whole-hour slots. Each fragment begins with "and" and needs no separator,
                // because the earlier text ends either in spaces or in a closing quote. A slot
                // that loses all its scans to these filters still shows, with count 0, because
                // timeData drives the join.
                string condition = string.Empty;
                // Area of the scanning workstation. The trailing spaces separate this fragment
                // from the next one.
                if (!string.IsNullOrEmpty(workshop))
                {
                    // The area comes from the LEFT JOINed config_workstation row b. With a
                    // workshop value, a scan whose wks_id has no config row is therefore removed
                    // along with scans of other areas. With no workshop value, scans of every area
                    // are counted. GZ then yields one row per slot and area, so the output can
                    // list the same slot label more than once, each row with the counts and
                    // running totals of its own area.
                    condition = condition + "and b.area_code  = '" + EscapeSqlString(workshop) + "'  ";
                }
                // Line of the scanning workstation.
                if (!string.IsNullOrEmpty(lineid))
                {
                    // This filter applies on top of the area filter. If the line is not in the
                    // given area, GZ is empty, and every slot returns with count 0 and the full
                    // target remaining. For example, with a target of 1000 and station M10, the
                    // first slot of the hour-7 list shows 1000 remaining and a rate of 1000 / 12.5
                    // = 80. No error signals the mismatch.
                    condition = condition + "and b.line_id  = '" + EscapeSqlString(lineid) + "'  ";
                }
                // Escaped for the quoted set @process value in the batch.
                if (!string.IsNullOrEmpty(station))
                {
                    // Only the output branch depends on this value, because #result computes
                    // totals and rates for all six processes. In the hour-19 list, '23:00~00:00'
                    // is RowID 5, with 8.5 hours for M10 and 9.5 for the other codes. With 850
                    // still to make, M10 therefore shows 100, and the other codes show 850 / 9.5 =
                    // 89.47, shown as 89.
                    processcode = EscapeSqlString(station);
                }
                // An empty begintime drops this filter, but the Parse below still needs a value.
                if (!string.IsNullOrEmpty(begintime))
                {
                    // Inclusive start of the half-open scan window.
                    condition = condition + "and a.wks_visit_date >='" + EscapeSqlString(begintime) + "'";
                }
                // For a night shift, begintime at 19:00 on one day and endtime at 08:00 the next
                // covers the whole hour-19 list. A scan at 07:59:59 is inside the window and lands
                // in '07:00~08:00'. A scan at exactly 08:00:00 is outside both the window and
                // every bucket. Both bounds are converted from text by SQL Server, so a value it
                // cannot read stops the batch with a conversion error.
                if (!string.IsNullOrEmpty(endtime))
                {
                    // Exclusive end, so a scan exactly at endtime belongs to the next window.
                    condition = condition + "and a.wks_visit_date <'" + EscapeSqlString(endtime) + "'";
                }


                // Both strings are spliced into the same batch text as in QueryInfoLineYL.
                // whenthenhourtime appears in both the SELECT and the GROUP BY.
                string julitime = "";
                // For any start hour other than 7, 8, 19 or 20, julitime and whenthenhourtime both
                // stay empty. The batch then carries an empty CTE body and a CASE with no WHEN,
                // which SQL Server rejects. Around midnight, style 8 text decides the slot.
                // '23:59:59' is at least '23:00', so it falls in '23:00~00:00'. '00:00:00' is
                // greater than the text '00:00' and below '01:00', so it starts '00:00~01:00'.
                string whenthenhourtime = "";
                // The test is against "7" because Hour.ToString() has no leading zero. Any hour
                // other than 7, 8, 19 or 20 leaves julitime empty.
                if (System.DateTime.Parse(begintime).Hour.ToString() == "7")
                {
                    // Thirteen slots from 7:00 to 20:00. hjsurtime falls from 12.5 to 0.5 and
                    // elsesurtime is one more in each row. Labels have no leading zero and must
                    // match the WHEN labels exactly.
                    julitime = @"
                        SELECT '7:00~8:00' AS times,
	                    '12.5' as hjsurtime,
	                    '13.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '8:00~9:00' AS times,
	                    '11.5' as hjsurtime,
	                    '12.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '9:00~10:00' AS times,
	                    '10.5' as hjsurtime,
	                    '11.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '10:00~11:00' AS times,
	                    '9.5' as hjsurtime,
	                    '10.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '11:00~12:00' AS times,
	                    '8.5' as hjsurtime,
	                    '9.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '12:00~13:00' AS times,
	                    '7.5' as hjsurtime,
	                    '8.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '13:00~14:00' AS times,
	                    '6.5' as hjsurtime,
	                    '7.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '14:00~15:00' AS times,
	                    '5.5' as hjsurtime,
	                    '6.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '15:00~16:00' AS times,
	                    '4.5' as hjsurtime,
	                    '5.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '16:00~17:00' AS times,
	                    '3.5' as hjsurtime,
	                    '4.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '17:00~18:00' AS times,
	                    '2.5' as hjsurtime,
	                    '3.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '18:00~19:00' AS times,
	                    '1.5' as hjsurtime,
	                    '2.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '19:00~20:00' AS times,
	                    '0.5' as hjsurtime,
	                    '1.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa";

                    // Compares the zero-padded hh:mi:ss text of each scan time with 'hh:mm'
                    // bounds. For example, '07:59:59' lands in '7:00~8:00' and '08:00:00' in the
                    // next slot. Scans from 20:00 on match no branch.
                    whenthenhourtime = @"
                            WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '07:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '08:00' THEN
                            '7:00~8:00'
                         WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '08:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '09:0' THEN
                            '8:00~9:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '09:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '10:00' THEN
                            '9:00~10:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '10:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '11:00' THEN
                            '10:00~11:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '11:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '12:00' THEN
                            '11:00~12:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '12:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '13:00' THEN
                            '12:00~13:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '13:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '14:00' THEN
                            '13:00~14:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '14:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '15:00' THEN
                            '14:00~15:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '15:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '16:00' THEN
                            '15:00~16:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '16:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '17:00' THEN
                            '16:00~17:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '17:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '18:00' THEN
                            '17:00~18:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '18:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '19:00' THEN
                            '18:00~19:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '19:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '20:00' THEN
                            '19:00~20:00'
                        --WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                        --    AND DATEPART(HH, a.wks_visit_date) < '21' THEN
                        --   '20~21'";

                }
                else if (System.DateTime.Parse(begintime).Hour.ToString() == "8")
                {
                    // The hour-8 start has twelve slots from 8:00 to 20:00, starting at 11.5
                    // remaining. Its tail is the same as the hour-7 list.
                    julitime = @"
                        SELECT '8:00~9:00' AS times,
	                    '11.5' as hjsurtime,
	                    '12.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '9:00~10:00' AS times,
	                    '10.5' as hjsurtime,
	                    '11.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '10:00~11:00' AS times,
	                    '9.5' as hjsurtime,
	                    '10.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '11:00~12:00' AS times,
	                    '8.5' as hjsurtime,
	                    '9.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '12:00~13:00' AS times,
	                    '7.5' as hjsurtime,
	                    '8.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '13:00~14:00' AS times,
	                    '6.5' as hjsurtime,
	                    '7.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '14:00~15:00' AS times,
	                    '5.5' as hjsurtime,
	                    '6.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '15:00~16:00' AS times,
	                    '4.5' as hjsurtime,
	                    '5.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '16:00~17:00' AS times,
	                    '3.5' as hjsurtime,
	                    '4.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '17:00~18:00' AS times,
	                    '2.5' as hjsurtime,
	                    '3.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '18:00~19:00' AS times,
	                    '1.5' as hjsurtime,
	                    '2.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '19:00~20:00' AS times,
	                    '0.5' as hjsurtime,
	                    '1.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa";

                    // The same buckets as the hour-7 list minus the 7:00 slot. Scans between 07:00
                    // and 08:00 are not counted.
                    whenthenhourtime = @"
                         WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '08:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '09:00' THEN
                            '8:00~9:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '09:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '10:00' THEN
                            '9:00~10:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '10:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '11:00' THEN
                            '10:00~11:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '11:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '12:00' THEN
                            '11:00~12:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '12:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '13:00' THEN
                            '12:00~13:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '13:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '14:00' THEN
                            '13:00~14:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '14:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '15:00' THEN
                            '14:00~15:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '15:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '16:00' THEN
                            '15:00~16:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '16:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '17:00' THEN
                            '16:00~17:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '17:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '18:00' THEN
                            '17:00~18:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '18:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '19:00' THEN
                            '18:00~19:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '19:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '20:00' THEN
                            '19:00~20:00'
                        --WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                        --    AND DATEPART(HH, a.wks_visit_date) < '21' THEN
                        --   '20~21'";
                }
                else if (System.DateTime.Parse(begintime).Hour.ToString() == "19")
                {
                    // Thirteen night slots from 19:00 to 08:00 the next morning. Labels after
                    // midnight carry a leading zero ('00:00~01:00'), and the WHEN labels must
                    // spell them the same way. hjsurtime keeps falling across midnight, so RowID
                    // stays in clock order.
                    julitime = @"
                        SELECT '19:00~20:00' AS times,
	                    '12.5' as hjsurtime,
	                    '13.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '20:00~21:00' AS times,
	                    '11.5' as hjsurtime,
	                    '12.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '21:00~22:00' AS times,
	                    '10.5' as hjsurtime,
	                    '11.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '22:00~23:00' AS times,
	                    '9.5' as hjsurtime,
	                    '10.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '23:00~00:00' AS times,
	                    '8.5' as hjsurtime,
	                    '9.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '00:00~01:00' AS times,
	                    '7.5' as hjsurtime,
	                    '8.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '01:00~02:00' AS times,
	                    '6.5' as hjsurtime,
	                    '7.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '02:00~03:00' AS times,
	                    '5.5' as hjsurtime,
	                    '6.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '03:00~04:00' AS times,
	                    '4.5' as hjsurtime,
	                    '5.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '04:00~05:00' AS times,
	                    '3.5' as hjsurtime,
	                    '4.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '05:00~06:00' AS times,
	                    '2.5' as hjsurtime,
	                    '3.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '06:00~07:00' AS times,
	                    '1.5' as hjsurtime,
	                    '2.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '07:00~08:00' AS times,
	                    '0.5' as hjsurtime,
	                    '1.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa";

                    // The buckets use time of day only. The begintime/endtime window is what keeps
                    // early-morning scans to the night that follows begintime.
                    whenthenhourtime = @"
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '19:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '20:00' THEN
                            '19:00~20:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '20:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '21:00' THEN
                            '20:00~21:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '21:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '22:00' THEN
                            '21:00~22:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '22:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '23:00' THEN
                            '22:00~23:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '23:00'
                            OR CONVERT(varchar ,a.wks_visit_date, 8) < '00:00' THEN
                            '23:00~00:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '00:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '01:00' THEN
                            '00:00~01:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '01:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '02:00' THEN
                            '01:00~02:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '02:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '03:00' THEN
                            '02:00~03:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '03:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '04:00' THEN
                            '03:00~04:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '04:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '05:00' THEN
                            '04:00~05:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '05:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '06:00' THEN
                            '05:00~06:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '06:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '07:00' THEN
                            '06:00~07:00'
                      WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '07:00'
                          AND CONVERT(varchar ,a.wks_visit_date, 8) < '08:00' THEN
                           '07:00~08:00'";
                } else if (System.DateTime.Parse(begintime).Hour.ToString() == "20")
                {
                    // The hour-20 start has twelve slots from 20:00 to 08:00, starting at 11.5
                    // remaining. From 21:00 on the rows match the hour-19 list.
                    julitime = @"
                        SELECT '20:00~21:00' AS times,
	                    '11.5' as hjsurtime,
	                    '12.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '21:00~22:00' AS times,
	                    '10.5' as hjsurtime,
	                    '11.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '22:00~23:00' AS times,
	                    '9.5' as hjsurtime,
	                    '10.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '23:00~00:00' AS times,
	                    '8.5' as hjsurtime,
	                    '9.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '00:00~01:00' AS times,
	                    '7.5' as hjsurtime,
	                    '8.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '01:00~02:00' AS times,
	                    '6.5' as hjsurtime,
	                    '7.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '02:00~03:00' AS times,
	                    '5.5' as hjsurtime,
	                    '6.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '03:00~04:00' AS times,
	                    '4.5' as hjsurtime,
	                    '5.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '04:00~05:00' AS times,
	                    '3.5' as hjsurtime,
	                    '4.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '05:00~06:00' AS times,
	                    '2.5' as hjsurtime,
	                    '3.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '06:00~07:00' AS times,
	                    '1.5' as hjsurtime,
	                    '2.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa
                        UNION ALL
                        SELECT '07:00~08:00' AS times,
	                    '0.5' as hjsurtime,
	                    '1.5' as elsesurtime,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '焊接') as hjavercapa,
	                    (select value from [mes_main].[dbo].[rule_setcapacity] where type = '其他') as elseavercapa";

                    // The same night buckets as the hour-19 list without the 19:00 slot. Scans
                    // between 19:00 and 20:00 are left out.
                    whenthenhourtime = @"
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '20:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '21:00' THEN
                            '20:00~21:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '21:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '22:00' THEN
                            '21:00~22:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '22:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '23:00' THEN
                            '22:00~23:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '23:00'
                            OR CONVERT(varchar ,a.wks_visit_date, 8) < '00:00' THEN
                            '23:00~00:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '00:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '01:00' THEN
                            '00:00~01:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '01:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '02:00' THEN
                            '01:00~02:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '02:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '03: 00' THEN
                            '02:00~03:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '03:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '04:00' THEN
                            '03:00~04:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '04:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '05:00' THEN
                            '04:00~05:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '05:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '06:00' THEN
                            '05:00~06:00'
                        WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '06:00'
                            AND CONVERT(varchar ,a.wks_visit_date, 8) < '07:00' THEN
                            '06:00~07:00'
                      WHEN CONVERT(varchar ,a.wks_visit_date, 8) >= '07:00'
                          AND CONVERT(varchar ,a.wks_visit_date, 8) < '08:00' THEN
                           '07:00~08:00'";
                }



                // The same pipeline as QueryInfoLineYL with whole-hour slots. The final branch
                // orders by RowID because the ORDER BY on SELECT ... INTO does not fix the order
                // of the temp tables. Example on the hour-7 list for M10: with a target of 1000
                // and a cumulative 90 after '7:00~8:00', the remaining quantity is 910 and the
                // rate is 910 / 12.5 = 72.8, shown as 73.
                string strsql = @"if object_id('tempdb..#chanliang') is not null  
	drop table #chanliang;
WITH timeData
AS (" + julitime + @"
)
SELECT 
		row_number()OVER(order by CONVERT(decimal(18, 6), timeData.hjsurtime) desc) as RowID,
		CASE
           WHEN ISNULL(GZ.area_code, '') <> '' THEN
               GZ.area_code
           ELSE ''
       END AS area_code,
       timeData.times,
	   timeData.hjsurtime,
	   timeData.elsesurtime,
	   timeData.hjavercapa,
	   timeData.elseavercapa,
       ISNULL(GZ.焊接, 0) AS '焊接',
       ISNULL(GZ.叠层, 0) AS '叠层',
       ISNULL(GZ.层压, 0) AS '层压',
       ISNULL(GZ.装框, 0) AS '装框',
       ISNULL(GZ.清洗, 0) AS '清洗',
       ISNULL(GZ.全检, 0) AS '全检'
	   into #chanliang
FROM timeData
    LEFT JOIN
    (
        SELECT CASE " + whenthenhourtime + @" 
               END times,
               SUM(   CASE
                            WHEN b.process_code = 'M10' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 焊接,
               SUM(   CASE
                            WHEN b.process_code = 'M15' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 叠层,
               SUM(   CASE
                            WHEN b.process_code = 'N30' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 层压,
               SUM(   CASE
                            WHEN b.process_code = 'N40' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 层压后检验,
               SUM(   CASE
                            WHEN b.process_code = 'M45' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 装框,
               SUM(   CASE
                            WHEN b.process_code = 'N50' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 清洗,
               SUM(   CASE
                            WHEN b.process_code = 'N60' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 全检,
               b.area_code
        FROM [mes_main].[dbo].[trace_workstation_visit] a
            LEFT JOIN mes_main.dbo.config_workstation b
                ON a.wks_id = b.wks_id
        WHERE 1 = 1 " + condition + @"
        GROUP BY CASE " + whenthenhourtime + @" 
                 END,
                 b.area_code
    ) GZ
        ON GZ.times = timeData.times

		if object_id('tempdb..#sumchanliang') is not null  
	drop table #sumchanliang

			--逐行累加
	select a.RowID,sum(b.焊接) as 'sum焊接'
		,sum(b.叠层) as 'sum叠层'
		,sum(b.层压) as 'sum层压'
		,sum(b.装框) as 'sum装框'
		,sum(b.清洗) as 'sum清洗'
        ,sum(b.全检) as 'sum全检'
		into #sumchanliang
       from   #chanliang as a, #chanliang as b
       where  a.RowID>=b.RowID and (a.area_code = b.area_code or a.area_code = '' or b.area_code = '')
       group by a.RowID
       order by a.RowID asc

	   if object_id('tempdb..#result') is not null  
	drop table #result
	   select a.area_code,a.times,a.hjsurtime,a.elsesurtime,a.hjavercapa,a.elseavercapa
	   ,a.焊接
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum焊接, 0) as '焊接剩余产量'
	   ,case when  a.hjsurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum焊接) / a.hjsurtime ,0)),0,0)
		end as '焊接剩余均产'
	   ,a.叠层
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum叠层, 0) as '叠层剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum叠层) / a.elsesurtime ,0)),0,0)
		end as '叠层剩余均产'
	   ,a.层压
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum层压, 0) as '层压剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum层压) / a.elsesurtime ,0)),0,0)
		end as '层压剩余均产'
	   ,a.装框
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum装框, 0) as '装框剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum装框) / a.elsesurtime ,0)),0,0)
		end as '装框剩余均产'
	   ,a.清洗
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum清洗, 0) as '清洗剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum清洗) / a.elsesurtime ,0)),0,0)
		end as '清洗剩余均产'
       ,a.全检
	   ,(select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - ISNULL(b.sum全检, 0) as '全检剩余产量'
	   ,case when  a.elsesurtime='0' then 0
			else round(CONVERT(FLOAT,round(CONVERT(decimal(18, 6), (select value from [mes_main].[dbo].[rule_setcapacity] where type = '目标产能') - b.sum全检) / a.elsesurtime ,0)),0,0)
		end as '全检剩余均产'
	    ,b.sum焊接,b.sum叠层,b.sum层压,b.sum装框,b.sum清洗,b.sum全检,a.RowID
		into #result
	   from #chanliang a
	   left join #sumchanliang b
	   on a.RowID = b.RowID
       order by a.RowID asc


	   declare @process  nvarchar(40)--站点区分
	   set @process = '" + processcode + @"'
	   if @process = 'M10'
	   begin
		select times,hjavercapa 基准均产,焊接 时段产量,hjsurtime 剩余时间,case when 焊接剩余产量 < 0 then 0 else 焊接剩余产量 end 剩余产量,case when 焊接剩余均产 < 0 then 0 else 焊接剩余均产 end 剩余均产
		from #result order by RowID asc
	   end
	   if @process = 'M15'
	   begin
		select times,elseavercapa 基准均产,叠层 时段产量,elsesurtime 剩余时间,case when 叠层剩余产量 < 0 then 0 else 叠层剩余产量 end 剩余产量,case when 叠层剩余均产 < 0 then 0 else 叠层剩余均产 end 剩余均产
		from #result order by RowID asc
	   end
	   if @process = 'N30'
	   begin
		select times,elseavercapa 基准均产,层压 时段产量,elsesurtime 剩余时间,case when 层压剩余产量 < 0 then 0 else 层压剩余产量 end 剩余产量,case when 层压剩余均产 < 0 then 0 else 层压剩余均产 end 剩余均产
		from #result order by RowID asc
	   end
	   if @process = 'M45'
	   begin
		select times,elseavercapa 基准均产,装框 时段产量,elsesurtime 剩余时间,case when 装框剩余产量 < 0 then 0 else 装框剩余产量 end 剩余产量,case when 装框剩余均产 < 0 then 0 else 装框剩余均产 end 剩余均产
		from #result order by RowID asc
	   end
	   if @process = 'N50'
	   begin
		select times,elseavercapa 基准均产,清洗 时段产量,elsesurtime 剩余时间,case when 清洗剩余产量 < 0 then 0 else 清洗剩余产量 end 剩余产量,case when 清洗剩余均产 < 0 then 0 else 清洗剩余均产 end 剩余均产
		from #result order by RowID asc
	   end
       if @process = 'N60'
	   begin
		select times,elseavercapa 基准均产,全检 时段产量,elsesurtime 剩余时间,case when 全检剩余产量 < 0 then 0 else 全检剩余产量 end 剩余产量,case when 全检剩余均产 < 0 then 0 else 全检剩余均产 end 剩余均产
		from #result order by RowID asc
	   end



";
                // Only the branch chosen by processcode returns rows.
                return db.DynamicListFromSql(strsql).ToList();
            }
        }




        /// <summary>
        /// Units per production line for a time window. Unlike the other queries, station here is a
        /// WHERE filter on process_code, and begintime is optional, with no Parse and no fixed slot
        /// list.
        /// </summary>
        public List<dynamic> QueryProductionQtyLXYLLine(string workshop, string station, string begintime,string endtime)
        {
            // Disposed on return, after ToList has read the rows.
            using (var db = new mesModel())
            {
                // Unused here, because station goes straight into the WHERE fragment below.
                string processcode = string.Empty;
                // condition is appended after "where 1=1  " and filters scans before they are
                // grouped by line. The area and process fragments begin with a space. The time
                // fragments begin directly with "and". That still parses, whether it follows the
                // template's own spaces or the closing quote of an earlier fragment. With every
                // argument empty, condition stays empty and the count covers every scan in the
                // table.
                string condition = string.Empty;
                // b is the LEFT JOINed config_workstation row, so an area filter also drops scans
                // whose wks_id has no config row. Without a workshop value those scans stay in.
                // Their line_id and area_code are NULL, so the df_lines and df_areas lookups find
                // nothing. They are then counted in a group whose two descriptions are NULL and
                // whose line label is NULL.
                if (!string.IsNullOrEmpty(workshop))
                {
                    // This and the next fragment start with a space. The time fragments below do
                    // not, so they are appended last.
                    condition = condition + " and b.area_code  = '" + EscapeSqlString(workshop) + "'";
                }
                // The count is per line, so a unit is counted once on each line where it was
                // scanned within the filters. Example: a unit scanned at M10 and N30 on one line
                // counts 1 for that line with no station and 1 with station N30. With station M45
                // it is left out if it never reached M45. A unit scanned on two lines adds 1 to
                // each, so the row totals can exceed the number of distinct units.
                if (!string.IsNullOrEmpty(station))
                {
                    // Restricts the count to scans at one process. Without it, a unit scanned at
                    // several stations of a line is still counted once, because the count is
                    // distinct.
                    condition = condition + " and b.process_code='" + EscapeSqlString(station)+"'";
                }
                // begintime is optional here and is never parsed in C#. Any text that SQL Server
                // can convert to a date works, and an empty value counts from the earliest scan.
                // SQL Server converts the text under the session's date settings, and a value it
                // cannot read stops the query with a conversion error.
                if (!string.IsNullOrEmpty(begintime))
                {
                    // Inclusive start of the half-open window on visit time.
                    condition =condition+ "and a.wks_visit_date >='"+EscapeSqlString(begintime)+"'";
                }
                // The lookup is grouped by the pair of descriptions but returned as their
                // concatenation. Two pairs can therefore show the same label: area 'A' with line
                // 'B1' and area 'AB' with line '1' both read 'AB1', and they come back as two
                // separate rows. count(distinct) also skips scans with a NULL serial_nbr. With an
                // empty endtime, the window runs to the latest scan.
                if (!string.IsNullOrEmpty(endtime))
                {
                    // Exclusive end. A scan at exactly endtime is not counted.
                    condition =condition+ "and a.wks_visit_date <'"+EscapeSqlString(endtime)+"'";
                }

                // count(distinct serial_nbr) counts each unit once per line however often it was
                // scanned. The line label joins the area description and the line description.
                // Under SQL Server's default CONCAT_NULL_YIELDS_NULL, it is NULL when either
                // lookup row is missing. Such scans are grouped under a NULL label, and one label
                // per description pair is returned.
                string strsql = @"
                    SELECT count(distinct a.serial_nbr) as qty, d.descriptions + c.descriptions as line 
                    from  mes_main.dbo.trace_workstation_visit a 
                    LEFT JOIN mes_main.dbo.config_workstation b on a.wks_id = b.wks_id
                    LEFT JOIN mes_main.dbo.df_lines c on b.line_id = c.line_id
                    LEFT JOIN mes_main.dbo.df_areas d on b.area_code = d.area_code
                    where 1=1  " + condition+ @" 
                    GROUP BY c.descriptions,d.descriptions
                    ";

                // Rows come back in no particular order, because the query has no ORDER BY.
                return db.DynamicListFromSql(strsql).ToList();
            }
        }



        /// <summary>
        /// Units packed per clock hour of a 12-hour shift, from assembly_status pack times. The
        /// pack is linked to its workstation through pack_pallets. begintime must be a non-empty
        /// parseable date whose hour is 8 or 20, because Parse runs unconditionally and other hours
        /// leave julitime empty.
        /// </summary>
        public List<dynamic> QueryInfoBZLine(string workshop, string lineid, string station, string begintime, string endtime)
        {
            // Disposed on return, after ToList has read the rows.
            using (var db = new mesModel())
            {
                string processcode = string.Empty;
                // condition is appended after "where a.pallet_nbr is not null". It filters on c,
                // the pallet's workstation, and on a.pack_date. For example, with begintime 08:00,
                // endtime 20:00 and packs at 08:10, 08:50 and 09:05, the rows are hour 8 with 2
                // and hour 9 with 1. For a start hour other than 8 or 20, julitime stays empty,
                // and the batch carries an empty CTE body that SQL Server rejects.
                string condition = string.Empty;
                // Alias c is the workstation of the pallet, so the area and line filters apply to
                // where units were packed.
                if (!string.IsNullOrEmpty(workshop))
                {
                    // The trailing spaces separate this fragment from the next one.
                    condition = condition + "and c.area_code  = '" + EscapeSqlString(workshop) + "'  ";
                }
                // c is reached through pack_pallets. If a unit's pallet has no pack_pallets row,
                // or its workstation has no config row, c is NULL, and any area or line filter
                // removes the unit. With neither filter such a unit is still counted under its
                // pack hour, because the WHERE then tests only pallet_nbr and the time bounds.
                if (!string.IsNullOrEmpty(lineid))
                {
                    // Line of the packing workstation.
                    condition = condition + "and c.line_id  = '" + EscapeSqlString(lineid) + "'  ";
                }
                if (!string.IsNullOrEmpty(station))
                {
                    processcode = EscapeSqlString(station);
                }
                // The time filters use pack_date, not the station visit date used by the other
                // queries.
                if (!string.IsNullOrEmpty(begintime))
                {
                    // Inclusive start of the half-open pack window.
                    condition = condition + "and a.pack_date >='" + EscapeSqlString(begintime) + "'";
                }
                // For a night shift with begintime 20:00 and endtime 08:00 the next day, a pack at
                // 07:59 counts in hour 7 and a pack at 08:00 is excluded. Without endtime, packs
                // from hours 20 to 7 on every later day add to the same rows. Packs in hours 8 to
                // 19 match no hour of the night list and drop out.
                if (!string.IsNullOrEmpty(endtime))
                {
                    // Exclusive end. A unit packed exactly at endtime falls in the next window.
                    condition = condition + "and a.pack_date <'" + EscapeSqlString(endtime) + "'";
                }


                // Holds the integer hours of the shift. They are joined to datepart(hh,
                // pack_date), so they are numbers here, not text labels.
                string julitime = "";
                // The test is against "8" because Hour.ToString() has no leading zero.
                if (System.DateTime.Parse(begintime).Hour.ToString() == "8")
                {
                    // Hours 8 through 19. Each value covers that whole clock hour, so 8 takes
                    // packs from 08:00:00 to 08:59:59.
                    julitime = @"
                        SELECT 8 AS times
                        UNION ALL
                        SELECT 9 AS times
                        UNION ALL
                        SELECT 10 AS times
                        UNION ALL
                        SELECT 11 AS times
                        UNION ALL
                        SELECT 12 AS times
                        UNION ALL
                        SELECT 13 AS times
                        UNION ALL
                        SELECT 14 AS times
                        UNION ALL
                        SELECT 15 AS times
                        UNION ALL
                        SELECT 16 AS times
                        UNION ALL
                        SELECT 17 AS times
                        UNION ALL
                        SELECT 18 AS times
                        UNION ALL
                        SELECT 19 AS times";
                }
                else if (System.DateTime.Parse(begintime).Hour.ToString() == "20")
                {
                    // Night hours 20 through 23, then 0 through 7. The rows are listed in clock
                    // order, but the result is grouped and returned without an ORDER BY. The hour
                    // match ignores the date, so only the pack_date window keeps one night's packs
                    // apart from other days'.
                    julitime = @"
                        SELECT 20 AS times
                        UNION ALL
                        SELECT 21 AS times
                        UNION ALL
                        SELECT 22 AS times
                        UNION ALL
                        SELECT 23 AS times
                        UNION ALL
                        SELECT 0 AS times
                        UNION ALL
                        SELECT 1 AS times
                        UNION ALL
                        SELECT 2 AS times
                        UNION ALL
                        SELECT 3 AS times
                        UNION ALL
                        SELECT 4 AS times
                        UNION ALL
                        SELECT 5 AS times
                        UNION ALL
                        SELECT 6 AS times
                        UNION ALL
                        SELECT 7 AS times";
                }



                // count(a.serial_nbr) counts every packed row with a serial, not distinct units.
                // The pallet_nbr is not null test and the c filters apply after the outer joins,
                // so an hour with no matching pack returns no row rather than a 0 row. The GROUP
                // BY on d.times gives one row per hour that had packs.
                string strsql = @"
                    if object_id('tempdb..#times') is not null  
	                    drop table #times;
                    WITH timeData
                    AS (
	                    " + julitime + @"
                    )
                    SELECT count(a.serial_nbr) 时段产量,d.times
                      FROM timeData d
                      left join (select *,datepart(hh,pack_date) times from [mes_main].[dbo].[assembly_status]) a
                      on a.times = d.times
                      left join mes_main.dbo.pack_pallets b
                      on a.pallet_nbr = b.pallet_nbr
                      left join mes_main.dbo.config_workstation c
                      on b.wks_id = c.wks_id
                      where a.pallet_nbr is not null 
                      " + condition + @"
                      --and c.area_code = '1'
                      --and c.line_id = '1'
                      --and a.pack_date >= '2021-11-14 08:00:00'
                      --and a.pack_date < '2021-11-14 20:00:00'
                      group by d.times

";
                // Rows are read here before the context is disposed. Their order is whatever the
                // grouping produced.
                return db.DynamicListFromSql(strsql).ToList();
            }
        }







        /// <summary>
        /// 时段产能分析表。xdata 为要查询的时段（"8~9" 或 "8:00~9:00"，按钟点），班次从 testdate 当日 testtime（HHmm）起，共
        /// intervalhour 小时；早于班次起点的时段算次日。每个时段一行：times、基准均产（rule_setcapacity 的焊接或其他）、
        /// 时段产量（该工序站点的过站次数）、剩余时间（时段末到班次末的小时数）、剩余产量（目标产能减累计产量，不小于 0）、
        /// 剩余均产（剩余产量 / 剩余时间，取整；剩余时间为 0 时为 0）。workshop 为空时不筛选车间。
        /// </summary>
        public List<dynamic> QueryInfo(string workshop, string station, string testdate, string testtime, string[] xdata, int intervalhour)
        {
            // begin is the shift start: the date part of testdate plus testtime read as a TimeSpan
            // in the exact form hhmm, hours then minutes with no separator. '0830' gives 08:30 and
            // '2000' gives 20:00. '08:30' does not fit the format and throws FormatException, as
            // does a testdate that DateTime.Parse cannot read in the current culture. .Date
            // discards any time in testdate, so only testtime sets the clock time.
            var begin = System.DateTime.Parse(testdate).Date + System.TimeSpan.ParseExact(testtime, "hhmm", null);
            // shiftEnd is begin plus intervalhour hours and may fall on the next day. Each slot's
            // remaining time is measured up to it. With begin at 20:00 and intervalhour 12,
            // shiftEnd is 08:00 the next morning. A slot that ends at or after shiftEnd gets a
            // remaining time of 0 and a rate of 0.
            var shiftEnd = begin.AddHours(intervalhour);
            // @area and @process are the only values shared by every per-slot SELECT. Null
            // arguments become '', so both parameters always carry a value. An empty @area
            // switches the area test off through (@area = '' or ...). An empty @process keeps the
            // process test, which then matches only workstations whose process_code equals ''.
            var parameters = new Dictionary<string, object> { { "@area", workshop ?? "" }, { "@process", station ?? "" } };
            // ends keeps each slot's end time at the slot's index, which is the same number used
            // in its @t, @b and @e names and in its slot column. The result loop uses that index
            // to find the end again.
            var ends = new List<System.DateTime>();
            // selects holds one complete SELECT per slot. They are later joined with UNION ALL
            // into a single statement, so all slots are counted by one query.
            var selects = new List<string>();
            // A null xdata counts as no slots, and a null element throws NullReferenceException at
            // Split. Slots are handled in the order given, and the running total below accumulates
            // in that order, not in clock order. Listing '9~10' before '8~9' therefore adds the
            // 9~10 count first.
            foreach (var slot in xdata ?? new string[0])
            {
                // Each label is split on '~' into start and end. A part containing ':' is read by
                // TimeSpan.Parse, so '7:30' is 7 h 30 min. Any other part is a whole number of
                // hours, so '8' is 8 h. '8~9' gives 08:00 and 09:00, and '23:30~00:30' gives 23:30
                // and 00:30. A label without '~' has one part, so bounds[1] throws
                // IndexOutOfRangeException. A part such as '8.5' makes int.Parse throw
                // FormatException.
                var bounds = slot.Split('~').Select(x => x.Contains(":") ? System.TimeSpan.Parse(x) : System.TimeSpan.FromHours(int.Parse(x))).ToArray();
                // start places the slot on the shift's first calendar day. The next line moves it
                // a day forward when needed.
                var start = begin.Date + bounds[0];
                // A slot whose whole first hour lies at or before begin moves to the next day,
                // which places night-shift labels after midnight. With begin at 20:00, '1~2' first
                // gives 01:00 on the same day, and since 02:00 <= 20:00 it becomes 01:00 the next
                // day. '19:30~20:30' stays on the first day because 20:30 is after 20:00. With
                // begin at 08:00, '8~9' stays because 09:00 is after 08:00. The test uses one
                // hour, not the slot's own length.
                if (start.AddHours(1) <= begin) start = start.AddDays(1);
                // The slot length is end minus start when the end is later, and otherwise a day is
                // added, which covers labels that cross midnight. '23~0' gives 0 - 23 = -23 h,
                // plus 24 h = 1 h, so it ends at 00:00 the next day. '8~9' gives 1 h. Equal
                // bounds, such as '8~8', give a full 24 hours.
                var end = start + (bounds[1] > bounds[0] ? bounds[1] - bounds[0] : bounds[1] - bounds[0] + System.TimeSpan.FromDays(1));
                // i is the slot's position among the parsed slots. It suffixes the parameter names
                // and is written as the literal slot column, so it must be read before ends grows.
                var i = ends.Count;
                // The label is passed as a parameter and comes back in the times column exactly as
                // the caller wrote it, whatever characters it holds.
                parameters.Add("@t" + i, slot);
                // @b holds the slot start as a DateTime, and the query keeps visits at or after
                // it.
                parameters.Add("@b" + i, start);
                // @e is the exclusive upper bound. A visit exactly at a slot's end is not counted
                // in that slot, so two windows that meet end to start never share a scan.
                parameters.Add("@e" + i, end);
                // The end is stored at index i, matching the slot number written into this SELECT.
                ends.Add(end);
                // Each SELECT has count(*) and no GROUP BY, so it always returns exactly one row,
                // with qty 0 when nothing matches. Every slot therefore yields one result row. The
                // inner join drops scans whose wks_id has no config_workstation row. Only i, an
                // int, is spliced into the text, and every caller value travels as a parameter.
                selects.Add(@"select " + i + @" as slot, @t" + i + @" as times, count(*) as qty
from mes_main.dbo.trace_workstation_visit a
join mes_main.dbo.config_workstation b on a.wks_id = b.wks_id
where b.process_code = @process and (@area = '' or b.area_code = @area) and a.wks_visit_date >= @b" + i + " and a.wks_visit_date < @e" + i);
            }
            // list is returned whether or not any slot produced rows.
            var list = new List<dynamic>();
            // With no slots the union would be empty text, so the method returns the empty list
            // before it opens a database context.
            if (selects.Count == 0) return list;
            // One context serves both the rule lookup and the slot counts, and it is disposed
            // after the loop. The rows are copied into ExpandoObjects first, so the returned list
            // holds plain values.
            using (var db = new mesModel())
            {
                // rule maps each type in rule_setcapacity to its value as a double. The base rate
                // and the target are then read once, not once per slot.
                var rule = new Dictionary<string, double>();
                foreach (var x in db.DynamicListFromSql("select type, value from mes_main.dbo.rule_setcapacity")) rule[(string)x.type] = System.Convert.ToDouble(x.value);
                // The base rate follows the same rule as the batches: M10 reads '焊接', and any
                // other station, including an empty one, reads '其他'. A missing key leaves aver at
                // 0, the default TryGetValue assigns.
                rule.TryGetValue(station == "M10" ? "焊接" : "其他", out var aver);
                // A missing '目标产能' row leaves target at 0. Every remaining quantity is then
                // clamped to 0, and every rate is 0.
                rule.TryGetValue("目标产能", out var target);
                // sum is the running total. It grows in result-row order, which "order by slot"
                // ties to the order of xdata.
                double sum = 0;
                // The UNION ALL branches are joined with newlines and ordered by slot, the literal
                // index column, so rows come back in the order the slots were given. A label that
                // occurs twice in xdata is counted twice, once per position, and both counts enter
                // the running total.
                foreach (var x in db.DynamicListFromSql(string.Join("\nunion all\n", selects) + "\norder by slot", parameters))
                {
                    // count(*) comes back as an integer and is widened to double, so the
                    // subtraction and division below use floating-point arithmetic.
                    double qty = System.Convert.ToDouble(x.qty);
                    // slot is the index written into the SQL. It finds this slot's end time in
                    // ends.
                    int slot = System.Convert.ToInt32(x.slot);
                    // The running total includes the current slot, so the remaining quantity is
                    // what is still missing after this slot ends. Counts of 60, 50 and 70 give
                    // totals of 60, 110 and 180.
                    sum += qty;
                    // The remaining time is the hours from this slot's end to the shift end, never
                    // below 0. With begin at 08:00 and intervalhour 12, '8~9' ends at 09:00 and
                    // leaves 11 hours, while '19~20' leaves 0. A slot past the shift end, such as
                    // '21~22' on that shift, also gets 0 rather than a negative value.
                    var surtime = System.Math.Max(0, (shiftEnd - ends[slot]).TotalHours);
                    // The remaining quantity is the target minus the running total, held at 0 once
                    // the target is reached. A target of 1000 with a total of 110 gives 890, and
                    // with a total of 1200 gives 0.
                    var rema = System.Math.Max(0, target - sum);
                    // Using the IDictionary view of an ExpandoObject allows keys chosen at run
                    // time, including the Chinese names. Callers read them as dynamic members, as
                    // they do with the rows of the other queries.
                    IDictionary<string, object> row = new ExpandoObject();
                    // times echoes the label returned through @t, so it matches the caller's label
                    // text.
                    row["times"] = x.times;
                    // 基准均产 is the same configured base rate on every row.
                    row["基准均产"] = aver;
                    // 时段产量 is this slot's own count, not the running total.
                    row["时段产量"] = qty;
                    // 剩余时间 is in hours and may be fractional, such as 10.5 for a slot that ends on
                    // the half hour.
                    row["剩余时间"] = surtime;
                    // 剩余产量 never drops below 0, because of the clamp above.
                    row["剩余产量"] = rema;
                    // The rate spreads the remaining quantity over the remaining hours. Math.Round
                    // with no mode rounds a .5 to the nearest even number, so 84.5 becomes 84 and
                    // 85.5 becomes 86. For example, 890 remaining with 10 hours left gives 89.
                    // When no time is left the rate is 0, which also avoids dividing by zero.
                    row["剩余均产"] = surtime == 0 ? 0 : System.Math.Round(rema / surtime);
                    // Rows are added in result-set order, which follows xdata.
                    list.Add(row);
                }
            }
            // An empty list means no slots were passed. A slot with no scans still has a row, with
            // 时段产量 0.
            return list;
        }

        /// <summary>
        /// 时段产能分析表-线体，按元组给出：Item1 到 Item6 依次为 times、基准均产、时段产量、剩余时间、剩余产量、剩余均产，
        /// 取自 QueryInfoLineBBYL（整点时段）。
        /// </summary>
        public List<System.Tuple<object, object, object, object, object, object>> QueryInfoLine(string workshop, string lineid, string station, string begintime, string endtime)
        {
            // Each dynamic row from QueryInfoLineBBYL is copied by member name into a six-item
            // tuple. The aliases times, 基准均产, 时段产量, 剩余时间, 剩余产量 and 剩余均产 in that batch's output
            // branches therefore have to keep their spelling. The members bind at run time, so a
            // renamed alias is not caught when the code is compiled. When the station matches no
            // branch, the source list is empty and so is this one. The preconditions of
            // QueryInfoLineBBYL also hold here: begintime must parse, and its hour must be 7, 8,
            // 19 or 20.
            return QueryInfoLineBBYL(workshop, lineid, station, begintime, endtime).Select(x => new System.Tuple<object, object, object, object, object, object>(x.times, x.基准均产, x.时段产量, x.剩余时间, x.剩余产量, x.剩余均产)).ToList();
        }
    }
}
