/*
 * Builds the comprehensive yield reports by sending SQL to the database and returning rows whose
 * shape is set by that SQL. Each public method opens its own mesModel, builds one statement, reads
 * every row into a list and disposes the context before returning. Caller values are placed inside
 * quoted literals through EscapeSql, except in ComprehensiveYieldNew, which passes them as query
 * parameters and maps the rows onto ComprehensiveYieldNewModel. Most methods call stored
 * procedures in the mes_main or wh databases. ComprehensiveYieldNew2 and ComprehensiveYieldNew3
 * carry their own shift-window batch, and ComprehensiveYieldFinalYieldNewLine picks its procedure
 * from the running profile name.
 */
using One;
using Warehouse.DAL;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// Each method opens its own mesModel and returns untyped rows whose columns are defined by the
    /// SQL or stored procedure it calls.
    /// </summary>
    public class ComprehensiveYieldDal
    {
        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted SQL literal it is spliced
        /// into. For example, O'Neil becomes O''Neil. Null is returned as null, and string
        /// concatenation turns that into an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Only the single quote is rewritten, and every other character passes through
            // unchanged. Every spliced value in this class goes through this method, so the quotes
            // that surround it in the SQL text must be single quotes for the doubling to keep the
            // value inside the literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 综合直通率数据-包装
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<object> ComprehensiveYieldNew2(string  area_code)
        {
            // The rows come from two grouped sets. In m, visits at stations whose process_code is
            // N60 are counted per half-hour bucket and labelled 'N50'. In n, qc_visit records
            // whose ReworkPorcessCode is N50 are counted per bucket. The 'N50' label on m is what
            // lets the join on process_code match n. Buckets start on the half hour, and the 23:30
            // bucket uses OR so it wraps past midnight. For example, 40 visits and 3 QC records in
            // the '09:30' bucket give 3*100.0/40 = 7.50, returned as the text '7.50'. An hour with
            // no QC rows has a null propor because of the left join.
            using (mesModel context = new mesModel())
            {
                // The batch first works out the current shift window and then computes hourly
                // yield inside it. #time is dropped before it is rebuilt so a second run on the
                // same connection does not fail on an existing temp table. Each df_shift_type row
                // gets today's date plus shift_time as its start. Its end date moves to tomorrow
                // when is_nextday = 1. If GETDATE() falls in no window, the next-day shift is
                // shifted back one day. For example, take a 20:00 to 08:00 shift checked at 02:00.
                // Today's window runs from today 20:00 to tomorrow 08:00 and does not contain
                // 02:00, so yesterday 20:00 to today 08:00 is used instead. Both date filters use
                // strict > and <, so a record stamped exactly at the shift boundary is left out.
                var sql = @"
		declare @timecount  int --时间行数
	declare @bt  nvarchar(40)--开始时间
	declare @et  nvarchar(40) --结束时间
--时间表
	if object_id('tempdb..#time') is not null  
	drop table #time
	
	SELECT convert(datetime,CONVERT(varchar(100), GETDATE(), 23)+ ' '+a.shift_time) bt
	,case
	when a.is_nextday = 1 then convert(datetime,CONVERT(varchar(100), GETDATE()+1, 23)+ ' '+a.end_time)
	else convert(datetime,CONVERT(varchar(100), GETDATE(), 23)+ ' '+a.end_time)
	end et
	,a.is_nextday
	into #time
	FROM [mes_main].[dbo].[df_shift_type] a  
		
	--判断时间
	select @timecount = COUNT(bt) from #time where GETDATE() between bt and et
	
	if @timecount=0
	begin
		select @bt=dateadd(day,-1,bt),@et=dateadd(day,-1,et) from #time where is_nextday = 1
	end
	else
	begin
		select @bt=bt,@et=et from #time where GETDATE() between bt and et
	end
	
	select m.area_code,m.process_code,m.hour as hour,
	--m.qty as fm,n.qty as fz,
	cast(Convert(decimal(18,2),(n.qty*100.0)/(m.qty*1)) as varchar) as propor 
	from (
		SELECT ab.area_code,count(ab.serial_nbr) as qty,ab.hour,ab.process_code from (SELECT  bc.area_code, ba.serial_nbr,
            case
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '23:30' or CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '00:30' then '23:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '00:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '01:30' then '00:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '01:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '02:30' then '01:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '02:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '03:30' then '02:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '03:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '04:30' then '03:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '04:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '05:30' then '04:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '05:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '06:30' then '05:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '06:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '07:30' then '06:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '07:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '08:30' then '07:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '08:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '09:30' then '08:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '09:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '10:30' then '09:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '10:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '11:30' then '10:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '11:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '12:30' then '11:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '12:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '13:30' then '12:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '13:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '14:30' then '13:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '14:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '15:30' then '14:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '15:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '16:30' then '15:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '16:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '17:30' then '16:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '17:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '18:30' then '17:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '18:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '19:30' then '18:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '19:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '20:30' then '19:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '20:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '21:30' then '20:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '21:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '22:30' then '21:30'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '22:30' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '23:30' then '22:30' end hour,
            'N50' as process_code from mes_main.dbo.trace_workstation_visit ba
		left join mes_main.dbo.assembly_status bb on bb.serial_nbr =  ba.serial_nbr
	 left join mes_main.dbo.wo_mfg bc on bc.workorder = bb.workorder
	 left join mes_main.dbo.config_workstation bd on ba.wks_id=bd.wks_id
	 where bc.area_code='" + EscapeSql(area_code) + @"'  and ba.wks_visit_date > @bt  and ba.wks_visit_date < @et and bd.process_code = 'N60') ab group by ab.area_code,ab.hour,ab.process_code 
	 
	)m 
	left join  (SELECT aa.area_code,count(aa.serial_nbr) as qty,aa.hour,aa.process_code from (select c.area_code, a.serial_nbr,case
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '23:30' or CONVERT(VARCHAR(10),a.create_date,108) < '00:30' then '23:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '00:30' and CONVERT(VARCHAR(10),a.create_date,108) < '01:30' then '00:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '01:30' and CONVERT(VARCHAR(10),a.create_date,108) < '02:30' then '01:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '02:30' and CONVERT(VARCHAR(10),a.create_date,108) < '03:30' then '02:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '03:30' and CONVERT(VARCHAR(10),a.create_date,108) < '04:30' then '03:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '04:30' and CONVERT(VARCHAR(10),a.create_date,108) < '05:30' then '04:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '05:30' and CONVERT(VARCHAR(10),a.create_date,108) < '06:30' then '05:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '06:30' and CONVERT(VARCHAR(10),a.create_date,108) < '07:30' then '06:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '07:30' and CONVERT(VARCHAR(10),a.create_date,108) < '08:30' then '07:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '08:30' and CONVERT(VARCHAR(10),a.create_date,108) < '09:30' then '08:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '09:30' and CONVERT(VARCHAR(10),a.create_date,108) < '10:30' then '09:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '10:30' and CONVERT(VARCHAR(10),a.create_date,108) < '11:30' then '10:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '11:30' and CONVERT(VARCHAR(10),a.create_date,108) < '12:30' then '11:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '12:30' and CONVERT(VARCHAR(10),a.create_date,108) < '13:30' then '12:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '13:30' and CONVERT(VARCHAR(10),a.create_date,108) < '14:30' then '13:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '14:30' and CONVERT(VARCHAR(10),a.create_date,108) < '15:30' then '14:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '15:30' and CONVERT(VARCHAR(10),a.create_date,108) < '16:30' then '15:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '16:30' and CONVERT(VARCHAR(10),a.create_date,108) < '17:30' then '16:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '17:30' and CONVERT(VARCHAR(10),a.create_date,108) < '18:30' then '17:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '18:30' and CONVERT(VARCHAR(10),a.create_date,108) < '19:30' then '18:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '19:30' and CONVERT(VARCHAR(10),a.create_date,108) < '20:30' then '19:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '20:30' and CONVERT(VARCHAR(10),a.create_date,108) < '21:30' then '20:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '21:30' and CONVERT(VARCHAR(10),a.create_date,108) < '22:30' then '21:30'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '22:30' and CONVERT(VARCHAR(10),a.create_date,108) < '23:30' then '22:30' end hour,
        a.ReworkPorcessCode as process_code
	 from mes_main.dbo.qc_visit a
	 left join mes_main.dbo.assembly_status b on b.serial_nbr =  a.serial_nbr
	 left join mes_main.dbo.wo_mfg c on c.workorder = b.workorder
		where c.area_code='" + EscapeSql(area_code) + @"' and  a.ReworkPorcessCode ='N50' and a.create_date > @bt  and a.create_date < @et ) aa group by aa.area_code,aa.hour,aa.process_code 
		) n on n.area_code = m.area_code and n.hour = m.hour and n.process_code = m.process_code 
		order by m.hour
	
                 ";
                // ToList must run inside the using block, because the rows are read through this
                // context and it is disposed when the block exits.
                return context.DynamicListFromSql(sql, null).ToList();
            } 
        }
        /// <summary>
        /// 综合直通率数据-总装
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<object> ComprehensiveYieldNew3(string area_code)
        {
            // Times are turned into hh:mi:ss text with style 108 and compared as strings. Because
            // every label is zero padded, text order matches clock order. For example, a visit at
            // 14:05:10 satisfies >= '14:00' and < '15:00', so it lands in '14'. If df_shift_type
            // yields no usable window, @bt and @et stay NULL. Every date comparison is then
            // unknown, and the method returns an empty list. When several next-day rows exist, the
            // fallback assignment keeps the values from one of them.
            using (mesModel context = new mesModel())
            {
                // This uses the same shift window and yield formula as ComprehensiveYieldNew2. The
                // difference is whole-hour buckets labelled by two-digit hour, where '23' covers
                // 23:00 to 23:59. The labels are text, so the order by m.hour sorts them as
                // strings.
                var sql = @"
		declare @timecount  int --时间行数
	declare @bt  nvarchar(40)--开始时间
	declare @et  nvarchar(40) --结束时间
--时间表
	if object_id('tempdb..#time') is not null  
	drop table #time
	
	SELECT convert(datetime,CONVERT(varchar(100), GETDATE(), 23)+ ' '+a.shift_time) bt
	,case
	when a.is_nextday = 1 then convert(datetime,CONVERT(varchar(100), GETDATE()+1, 23)+ ' '+a.end_time)
	else convert(datetime,CONVERT(varchar(100), GETDATE(), 23)+ ' '+a.end_time)
	end et
	,a.is_nextday
	into #time
	FROM [mes_main].[dbo].[df_shift_type] a  
		
	--判断时间
	select @timecount = COUNT(bt) from #time where GETDATE() between bt and et
	
	if @timecount=0
	begin
		select @bt=dateadd(day,-1,bt),@et=dateadd(day,-1,et) from #time where is_nextday = 1
	end
	else
	begin
		select @bt=bt,@et=et from #time where GETDATE() between bt and et
	end
	
	select m.area_code,m.process_code,m.hour as hour,
	--m.qty as fm,n.qty as fz,
	cast(Convert(decimal(18,2),(n.qty*100.0)/(m.qty*1)) as varchar) as propor 
	from (
		SELECT ab.area_code,count(ab.serial_nbr) as qty,ab.hour,ab.process_code from (SELECT  bc.area_code, ba.serial_nbr,
            case
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '23:00' or CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '00:00' then '23'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '00:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '01:00' then '00'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '01:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '02:00' then '01'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '02:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '03:00' then '02'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '03:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '04:00' then '03'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '04:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '05:00' then '04'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '05:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '06:00' then '05'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '06:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '07:00' then '06'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '07:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '08:00' then '07'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '08:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '09:00' then '08'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '09:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '10:00' then '09'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '10:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '11:00' then '10'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '11:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '12:00' then '11'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '12:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '13:00' then '12'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '13:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '14:00' then '13'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '14:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '15:00' then '14'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '15:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '16:00' then '15'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '16:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '17:00' then '16'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '17:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '18:00' then '17'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '18:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '19:00' then '18'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '19:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '20:00' then '19'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '20:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '21:00' then '20'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '21:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '22:00' then '21'
						when CONVERT(VARCHAR(10),ba.wks_visit_date,108) >=  '22:00' and CONVERT(VARCHAR(10),ba.wks_visit_date,108) < '23:00' then '22' end hour,
            'N50' as process_code from mes_main.dbo.trace_workstation_visit ba
		left join mes_main.dbo.assembly_status bb on bb.serial_nbr =  ba.serial_nbr
	 left join mes_main.dbo.wo_mfg bc on bc.workorder = bb.workorder
	 left join mes_main.dbo.config_workstation bd on ba.wks_id=bd.wks_id
	 where bc.area_code='" + EscapeSql(area_code) + @"'  and ba.wks_visit_date > @bt  and ba.wks_visit_date < @et and bd.process_code = 'N60') ab group by ab.area_code,ab.hour,ab.process_code 
	 
	)m 
	left join  (SELECT aa.area_code,count(aa.serial_nbr) as qty,aa.hour,aa.process_code from (select c.area_code, a.serial_nbr,case
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '23:00' or CONVERT(VARCHAR(10),a.create_date,108) < '00:00' then '23'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '00:00' and CONVERT(VARCHAR(10),a.create_date,108) < '01:00' then '00'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '01:00' and CONVERT(VARCHAR(10),a.create_date,108) < '02:00' then '01'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '02:00' and CONVERT(VARCHAR(10),a.create_date,108) < '03:00' then '02'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '03:00' and CONVERT(VARCHAR(10),a.create_date,108) < '04:00' then '03'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '04:00' and CONVERT(VARCHAR(10),a.create_date,108) < '05:00' then '04'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '05:00' and CONVERT(VARCHAR(10),a.create_date,108) < '06:00' then '05'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '06:00' and CONVERT(VARCHAR(10),a.create_date,108) < '07:00' then '06'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '07:00' and CONVERT(VARCHAR(10),a.create_date,108) < '08:00' then '07'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '08:00' and CONVERT(VARCHAR(10),a.create_date,108) < '09:00' then '08'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '09:00' and CONVERT(VARCHAR(10),a.create_date,108) < '10:00' then '09'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '10:00' and CONVERT(VARCHAR(10),a.create_date,108) < '11:00' then '10'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '11:00' and CONVERT(VARCHAR(10),a.create_date,108) < '12:00' then '11'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '12:00' and CONVERT(VARCHAR(10),a.create_date,108) < '13:00' then '12'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '13:00' and CONVERT(VARCHAR(10),a.create_date,108) < '14:00' then '13'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '14:00' and CONVERT(VARCHAR(10),a.create_date,108) < '15:00' then '14'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '15:00' and CONVERT(VARCHAR(10),a.create_date,108) < '16:00' then '15'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '16:00' and CONVERT(VARCHAR(10),a.create_date,108) < '17:00' then '16'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '17:00' and CONVERT(VARCHAR(10),a.create_date,108) < '18:00' then '17'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '18:00' and CONVERT(VARCHAR(10),a.create_date,108) < '19:00' then '18'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '19:00' and CONVERT(VARCHAR(10),a.create_date,108) < '20:00' then '19'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '20:00' and CONVERT(VARCHAR(10),a.create_date,108) < '21:00' then '20'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '21:00' and CONVERT(VARCHAR(10),a.create_date,108) < '22:00' then '21'
						when CONVERT(VARCHAR(10),a.create_date,108) >=  '22:00' and CONVERT(VARCHAR(10),a.create_date,108) < '23:00' then '22' end hour,
        a.ReworkPorcessCode as process_code
	 from mes_main.dbo.qc_visit a
	 left join mes_main.dbo.assembly_status b on b.serial_nbr =  a.serial_nbr
	 left join mes_main.dbo.wo_mfg c on c.workorder = b.workorder
		where c.area_code='" + EscapeSql(area_code) + @"' and  a.ReworkPorcessCode ='N50' and a.create_date > @bt  and a.create_date < @et ) aa group by aa.area_code,aa.hour,aa.process_code 
		) n on n.area_code = m.area_code and n.hour = m.hour and n.process_code = m.process_code 
		order by m.hour
	
                 ";
                // The rows must be materialized before the context is disposed.
                return context.DynamicListFromSql(sql, null).ToList();
            }
        }


        /// <summary>
        /// 综合直通率数据-替换时间-包装
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<object> ComprehensiveYieldNewWithTime(string area_code,string  beginTime,string endTime)
        {
            // The time range is passed as text, so how the procedure interprets it depends on its
            // own conversion of the string.
            using (mesModel context = new mesModel())
            {
                // A null argument becomes an empty literal here, not SQL NULL.
                var sql = @"EXEC mes_main.dbo.sp_report_ComprehensiveYieldWithTime @v_areacode = '" + EscapeSql(area_code) + @"',  -- varchar(50)
	                                                        @v_begintime = '"+EscapeSql(beginTime)+ @"', -- varchar(50)
	                                                        @v_endtime = '"+EscapeSql(endTime)+ @"'    -- varchar(50)";
                // Each row's columns come from the procedure's result set. Every row is read into
                // the list before the using block disposes the context.
                return context.DynamicListFromSql(sql, null).ToList();
            }
        }
        /// <summary>
        /// 综合直通率-最终产出数据-包装
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<object> ComprehensiveYieldFinalYieldNew(string area_code)
        {
            // This variant takes no time range. The procedure name ends in _Zy, which sets it
            // apart from the _Ln and unsuffixed procedures that
            // ComprehensiveYieldFinalYieldNewLine calls.
            using (mesModel context = new mesModel())
            {
                // This procedure covers the current shift for one area. The area code is always
                // sent, even when empty.
                var sql = @"exec [mes_main].[dbo].[sp_report_ComprehensiveYield_finalyield_Zy] ";
                // Null and empty both map to N'', so the procedure never sees the parameter
                // omitted.
                sql += string.IsNullOrEmpty(area_code) ? " @v_areacode = N''" : " @v_areacode =N'" + EscapeSql(area_code) + "'";
                // The N prefix sends the area code as a Unicode literal. The list is built while
                // the context is still open.
                return context.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 综合直通率-最终产出数据-替换时间-包装
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<object> ComprehensiveYieldFinalYieldWithTime(string area_code, string beginTime, string endTime)
        {
            // This mirrors ComprehensiveYieldNewWithTime but calls the final-yield procedure. The
            // procedure name must be spelled exactly as it stands for the EXEC to resolve.
            using (mesModel context = new mesModel())
            {
                // Area and time bounds are sent as quoted varchar literals. Null values arrive as
                // ''.
                var sql = @"EXEC mes_main.dbo.sp_report_ComprehensiveYield_finalyieldWitnTime @v_areacode = '" + EscapeSql(area_code) + @"',  -- varchar(50)
	                                                                   @v_begintime = '" + EscapeSql(beginTime)+ @"', -- varchar(50)
	                                                                   @v_endtime = '"+EscapeSql(endTime)+ @"'    -- varchar(50)";
                // The rows are materialized here, before the context is disposed at the end of the
                // using block.
                return context.DynamicListFromSql(sql, null).ToList();
            }
        }


        /// <summary>
        /// 综合直通率数据-包装
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<object> ComprehensiveYield(string area_code)
        {
            // The four wh procedures that follow share one pattern: a procedure name, then a
            // single @v_area_code argument that is always present.
            using (mesModel context = new mesModel())
            {
                // This procedure lives in the wh database, not mes_main, so that database must be
                // reachable from this connection.
                var sql = @"exec [wh].[dbo].[sp_ComprehensiveYield] ";
                // Unlike the mes_main procedures, the parameter here is named @v_area_code. Null
                // and empty both send N''.
                sql += string.IsNullOrEmpty(area_code) ? " @v_area_code = N''" : " @v_area_code =N'" + EscapeSql(area_code) + "'";
                // The result shape depends on sp_ComprehensiveYield, and nothing in this class
                // reads the rows.
                return context.DynamicListFromSql(sql, null).ToList();
            }
        }
        /// <summary>
        /// 综合直通率-最终产出数据-包装
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<object> ComprehensiveYieldFinalYield(string area_code)
        {
            // This pairs with ComprehensiveYield, returning final-output figures from the wh
            // database for the same area argument.
            using (mesModel context = new mesModel())
            {
                // This is also in the wh database. The parameter name must stay @v_area_code to
                // match the procedure.
                var sql = @"exec [wh].[dbo].[sp_ComprehensiveYield_finalyield] ";
                // A non-empty area code is escaped and wrapped in N'...'. A null or empty one
                // becomes N'', so the EXEC text is always complete.
                sql += string.IsNullOrEmpty(area_code) ? " @v_area_code = N''" : " @v_area_code =N'" + EscapeSql(area_code) + "'";
                // The list is filled before the context goes out of scope.
                return context.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 综合直通率返工数据-包装
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<object> ComprehensiveYieldFoldBack(string area_code)
        {
            // This uses the same single-argument pattern as the other wh procedures. Only the
            // procedure name differs.
            using (mesModel context = new mesModel())
            {
                // This returns the rework figures from the wh database.
                var sql = @"exec [wh].[dbo].[sp_ComprehensiveYield_Foldback] ";
                // The leading space keeps the argument separated from the procedure name in the
                // EXEC text.
                sql += string.IsNullOrEmpty(area_code) ? " @v_area_code = N''" : " @v_area_code =N'" + EscapeSql(area_code) + "'";
                // The rows are returned as untyped objects, with columns taken from
                // sp_ComprehensiveYield_Foldback.
                return context.DynamicListFromSql(sql, null).ToList();
            }
        }
        /// <summary>
        /// 综合直通率返修数据-包装
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<object> ComprehensiveYieldWeldBack(string area_code)
        {
            // This is the repair counterpart of ComprehensiveYieldFoldBack, using the same
            // argument handling.
            using (mesModel context = new mesModel())
            {
                // This returns the repair figures from the wh database.
                var sql = @"exec [wh].[dbo].[sp_ComprehensiveYield_Weldback] ";
                // Null and empty area codes are both sent as N''.
                sql += string.IsNullOrEmpty(area_code) ? " @v_area_code = N''" : " @v_area_code =N'" + EscapeSql(area_code) + "'";
                // The list is built inside the using block so the context is still usable while
                // the rows are read.
                return context.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 综合直通率-最终产出数据-包装
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<object> ComprehensiveYieldFinalYieldNewLine(string area_code,string line_id)
        {
            // The procedure chosen depends on the running profile, so one call can return
            // differently shaped results.
            using (mesModel context = new mesModel())
            {

                // When the profile name matches this value, line_id is ignored and the area-only
                // procedure is used.
                if(One.OneProgram.ProfileName== "蠡县英利")
                {
                    // This branch calls the unsuffixed final-yield procedure in mes_main, which
                    // takes only the area code.
                    var sql1 = @"exec [mes_main].[dbo].[sp_report_ComprehensiveYield_finalyield] ";
                    // The area is sent as N'' when empty, the same rule used everywhere else in
                    // this class.
                    sql1 += string.IsNullOrEmpty(area_code) ? " @v_areacode = N''" : " @v_areacode =N'" + EscapeSql(area_code) + "'";
                    // Returning here skips the per-line procedure, so callers on this profile get
                    // area-level rows even when they pass a line_id.
                    return context.DynamicListFromSql(sql1, null).ToList();
                }
                // Otherwise the per-line procedure gets both parameters. An empty line_id is sent
                // as N''.
                var sql = @"exec [mes_main].[dbo].[sp_report_ComprehensiveYield_finalyield_Ln] ";
                // The area argument is built exactly as in the branch above, so both procedures
                // receive it the same way.
                sql += string.IsNullOrEmpty(area_code) ? " @v_areacode = N''" : " @v_areacode =N'" + EscapeSql(area_code) + "'";
                // The leading comma is needed because this parameter follows @v_areacode in the
                // same EXEC.
                sql += string.IsNullOrEmpty(line_id) ? " ,@v_lineid=N''" : " ,@v_lineid=N'" + EscapeSql(line_id) + "'";
                // The result set comes from sp_report_ComprehensiveYield_finalyield_Ln, and its
                // columns may differ from the other branch.
                return context.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 综合良率简易趋势：当前班次内车间各小时的返修比例（%），工序 M10、M15、N50：
        /// 该小时以该工序为返修工序的 QC 记录数 / 该小时过该工序站点的组件数。
        /// </summary>
        public List<ComprehensiveYieldNewModel> ComprehensiveYieldNew(string area_code)
        {
            // The shift bounds are taken once, before the context opens, and become the @bt and
            // @et parameters. The SQL itself does no shift lookup, unlike ComprehensiveYieldNew2.
            var shift = One.MesReport.Period.Shift();
            using (mesModel context = new mesModel())
            {
                // Hours are integers 0 to 23 from datepart, and the range is half-open (>= @bt, <
                // @et), so a record at exactly the shift start counts. The denominator counts
                // distinct serials per process and hour. The numerator counts every QC record, so
                // one unit reworked twice adds 2. isnull turns hours with no QC rows into 0 rather
                // than null. For example, 50 units at M10 in hour 10 with 4 QC records give
                // 4*100.0/50 = 8.0. QC rows for other process codes find no m row and drop out.
                // The inner joins leave out serials without an assembly_status or workorder row.
                var sql = @"select m.area_code, m.process_code, m.hour, cast(isnull(n.qty, 0) * 100.0 / m.qty as float) as propor
from (
    select w.area_code, c.process_code, datepart(hour, v.wks_visit_date) as hour, count(distinct v.serial_nbr) as qty
    from mes_main.dbo.trace_workstation_visit v
    join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
    join mes_main.dbo.assembly_status s on s.serial_nbr = v.serial_nbr
    join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
    where w.area_code = @area and c.process_code in ('M10', 'M15', 'N50') and v.wks_visit_date >= @bt and v.wks_visit_date < @et
    group by w.area_code, c.process_code, datepart(hour, v.wks_visit_date)
) m
left join (
    select w.area_code, q.ReworkPorcessCode as process_code, datepart(hour, q.create_date) as hour, count(*) as qty
    from mes_main.dbo.qc_visit q
    join mes_main.dbo.assembly_status s on s.serial_nbr = q.serial_nbr
    join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
    where w.area_code = @area and q.create_date >= @bt and q.create_date < @et
    group by w.area_code, q.ReworkPorcessCode, datepart(hour, q.create_date)
) n on n.area_code = m.area_code and n.process_code = m.process_code and n.hour = m.hour
order by m.area_code, m.process_code, m.hour";
                // Values are passed as parameters rather than spliced into the text, so EscapeSql
                // is not used here. A null area becomes "", so the parameter is never null.
                var parameters = new Dictionary<string, object> { { "@area", area_code ?? "" }, { "@bt", shift.BeginDateTime }, { "@et", shift.EndDateTime } };
                // The selected column names area_code, process_code, hour and propor match the
                // model's properties. The cast to float lines propor up with the double property,
                // and datepart supplies the int for hour.
                return context.UseSource(source => source.Query<ComprehensiveYieldNewModel>(sql, parameters)).ToList();
            }
        }

        /// <summary>
        /// Holds one row of ComprehensiveYieldNew's result: one area, one process code and one
        /// clock hour with its rework percentage.
        /// </summary>
        [System.Serializable]
        public class ComprehensiveYieldNewModel
        {
           public string  area_code { get; set; }
           /// <summary>
           /// The process code is one of M10, M15 or N50, taken from the station's process_code in
           /// the visit subquery.
           /// </summary>
           public string process_code { get; set; }
           /// <summary>
           /// The hour of day is a number from 0 to 23, taken from datepart. A shift that crosses
           /// midnight therefore shows 23 followed by 0, and the query sorts these numerically.
           /// </summary>
           public int hour { get; set; }
           /// <summary>
           /// The rework share is a percentage, so 8.0 means 8 percent. It is 0 when the hour had
           /// visits but no QC records.
           /// </summary>
           public double propor { get; set; }
        }
    }
}
