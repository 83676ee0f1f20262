/*
 * Builds a per-hour first-pass rate report for workstations. QueryInfo turns the optional filters
 * into an extra SQL condition, runs one batch against the MES database and returns the pivoted
 * rows. The batch puts each workstation visit between 07:00 and 18:59 into an hour bucket. For
 * each hour and workstation it computes the share of visited serials that are in good status with
 * no QC visit and no defect record. It then pivots those shares into one row per workstation, with
 * columns '7' to '18'.
 */
using Apewer;
using Apewer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.FirstPassDal
{
    /// <summary>
    /// 获取一次通过率data
    /// </summary>
    public class FirstPassDal
    {
        /// <summary>
        /// 获取数据
        /// </summary>
        public List<dynamic> QueryInfo(string workshop, string station, string device, string begintime)
        {
            using (var db = new mesModel())
            {
                // Each clause starts with "and" and ends with spaces, so it can be appended
                // straight after the fixed hour condition in the batch. With no filters it stays
                // empty and the batch covers every workstation and every day.
                var where = string.Empty;
                if (!string.IsNullOrEmpty(workshop))//车间
                {
                    where = where + "and b.area_code  = " + $"'{Escape(workshop)}'" + "  ";
                }
                if (!string.IsNullOrEmpty(station))//工序
                {
                    where = where + "and b.process_code = " + $"'{Escape(station)}'" + "  ";
                }
                if (!string.IsNullOrEmpty(device))//设备
                {
                    where = where + "and a.wks_id  = " + $"'{Escape(device)}'" + "  ";
                }
                // DATEDIFF by DAY equal to zero keeps visits on the same calendar day as
                // begintime, whatever its time part. Without a date filter, visits from all days
                // fall into the same hour buckets.
                if (!string.IsNullOrEmpty(begintime))//日期
                {
                    where = where + "and DATEDIFF(DAY,a.wks_visit_date,'" + Escape(begintime) + "') = 0";
                }

                // The hour CASE maps hours 7 through 18 to their label, and the outer WHERE drops
                // other hours, so times is never null in #temppp. A bucket's rate is good serials
                // over all serials in the same (times, wks_id) group, times 100, rounded to two
                // decimals: 50 visits with 40 good, defect-free serials gives 80.00. Hours with no
                // qualifying rows join as null wks_id and are removed by the final filter, and
                // hours missing for a workstation read as 0 through MAX(CASE ... ELSE 0).
                var strSql = $@"
if object_id('tempdb..#temppp') is not null  
	drop table #temppp
select CASE
			WHEN DATEPART(HH, a.wks_visit_date) >= '7'
				AND DATEPART(HH, a.wks_visit_date) < '8' THEN
				'7'
			WHEN DATEPART(HH, a.wks_visit_date) >= '8'
				AND DATEPART(HH, a.wks_visit_date) < '9' THEN
				'8'
			WHEN DATEPART(HH, a.wks_visit_date) >= '9'
				AND DATEPART(HH, a.wks_visit_date) < '10' THEN
				'9'
			WHEN DATEPART(HH, a.wks_visit_date) >= '10'
				AND DATEPART(HH, a.wks_visit_date) < '11' THEN
				'10'
			WHEN DATEPART(HH, a.wks_visit_date) >= '11'
				AND DATEPART(HH, a.wks_visit_date) < '12' THEN
				'11'
			WHEN DATEPART(HH, a.wks_visit_date) >= '12'
				AND DATEPART(HH, a.wks_visit_date) < '13' THEN
				'12'
			WHEN DATEPART(HH, a.wks_visit_date) >= '13'
				AND DATEPART(HH, a.wks_visit_date) < '14' THEN
				'13'
			WHEN DATEPART(HH, a.wks_visit_date) >= '14'
				AND DATEPART(HH, a.wks_visit_date) < '15' THEN
				'14'
			WHEN DATEPART(HH, a.wks_visit_date) >= '15'
				AND DATEPART(HH, a.wks_visit_date) < '16' THEN
				'15'
			WHEN DATEPART(HH, a.wks_visit_date) >= '16'
				AND DATEPART(HH, a.wks_visit_date) < '17' THEN
				'16'
			WHEN DATEPART(HH, a.wks_visit_date) >= '17'
				AND DATEPART(HH, a.wks_visit_date) < '18' THEN
				'17'
			WHEN DATEPART(HH, a.wks_visit_date) >= '18'
				AND DATEPART(HH, a.wks_visit_date) < '19' THEN
				'18'
		END times,b.wks_id, a.serial_nbr
		into #temppp
from mes_main.dbo.trace_workstation_visit a
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
where DATEPART(HH, a.wks_visit_date) >= '7'
and DATEPART(HH, a.wks_visit_date) < '19' {where}

if object_id('tempdb..#finaltest') is not null  
	drop table #finaltest;

WITH timeData
AS (SELECT '7' AS times
    UNION ALL
    SELECT '8' AS times
    UNION ALL
    SELECT '9' AS times
    UNION ALL
    SELECT '10' AS times
    UNION ALL
    SELECT '11' AS times
    UNION ALL
    SELECT '12' AS times
    UNION ALL
    SELECT '13' AS times
    UNION ALL
    SELECT '14' AS times
    UNION ALL
    SELECT '15' AS times
    UNION ALL
    SELECT '16' AS times
    UNION ALL
    SELECT '17' AS times
    UNION ALL
    SELECT '18' AS times)
	
	select a.times,b.wks_id
	,case when b.ZTrate is null then 0
			else b.ZTrate
		end ZTrate
	into #finaltest
	from timeData a
	left join 
(select d.times, d.wks_id,CONVERT(float, Convert(decimal(18,2),count(a.serial_nbr)*100.00/e.num)) as ZTrate
from #temppp d
left join mes_main.dbo.assembly_status a
on a.serial_nbr = d.serial_nbr
left join mes_main.dbo.qc_visit b
on a.serial_nbr = b.serial_nbr
left join mes_main.dbo.defects c
on a.serial_nbr = c.serial_nbr 
left join (select times,wks_id,count(serial_nbr) num from #temppp group by times,wks_id) e
on d.times = e.times and d.wks_id = e.wks_id
where a.serial_status = 'G' 
AND b.serial_nbr is null and c.serial_nbr is null
and a.serial_nbr in(select serial_nbr from #temppp)
group by d.times,e.num,d.wks_id) b
on a.times = b.times

select wks_id
	,max(case when times = '7' then ZTrate else 0 end) '7'
	,max(case when times = '8' then ZTrate else 0 end) '8'
	,max(case when times = '9' then ZTrate else 0 end) '9'
	,max(case when times = '10' then ZTrate else 0 end) '10'
	,max(case when times = '11' then ZTrate else 0 end) '11'
	,max(case when times = '12' then ZTrate else 0 end) '12'
	,max(case when times = '13' then ZTrate else 0 end) '13'
	,max(case when times = '14' then ZTrate else 0 end) '14'
	,max(case when times = '15' then ZTrate else 0 end) '15'
	,max(case when times = '16' then ZTrate else 0 end) '16'
	,max(case when times = '17' then ZTrate else 0 end) '17'
	,max(case when times = '18' then ZTrate else 0 end) '18'
 from #finaltest
 where wks_id is not null
 group by wks_id
";
                // Each returned row holds wks_id and twelve float columns named '7' to '18'.
                List<dynamic> rowDatas = db.DynamicListFromSql(strSql).ToList();
                return rowDatas;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its SQL string literal; every call site
        /// checks the value for null or empty first.
        /// </summary>
        private static string Escape(string value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
