/*
 * Builds and runs one T-SQL batch that reports, per two-hour slot of a single day or night shift,
 * the cell suppliers fed, the pre-lamination EL (QEL) count with its rates for four defect types,
 * post-lamination inspection boards (N40) and the shipping EL (HEL) count with its non-grade-A
 * share. QueryData first builds an area/line filter and the shift-specific pieces: CASE branches
 * that turn an hour into a slot label, a fixed list of slot rows and a time window. It then
 * splices them into the batch through string.Format placeholders. The batch fills temp tables and
 * left-joins them onto the slot list, so every slot yields a row even without data.
 */
using Newtonsoft.Json;
using Apewer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.SerialELDefectRecodeDal
{
    /// <summary>
    /// Holds no state; each call opens its own mesModel context and disposes it before returning.
    /// </summary>
    public class SerialELDefectRecodeDal
    {
        /// <summary>
        /// 根据车间、产线查询电池片进料，组件EL的数量、比例
        /// </summary>
        /// <param name="workshop"></param>
        /// <param name="line_id"></param>
        /// <param name="dateTime"></param>
        /// <param name="shiftType"></param>
        /// <returns></returns>
        public List<object> QueryData(string workshop, string line_id, string dateTime, string shiftType)
        {
            // The context lives only for this call; ToList runs inside the using block, so the
            // rows are materialised before disposal.
            using (var db = new mesModel())
            {
                // Doubling single quotes keeps a quote in the date text from ending the SQL
                // literal it is placed into, which is the window bounds and the dates column of
                // the slot rows.
                dateTime = dateTime == null ? null : dateTime.Replace("'", "''");
                var strSql = "";
                strSql = "";
                // The fragment fills placeholder {1} in every temp-table query after a fixed WHERE
                // condition, which is why it starts with "and". An empty workshop or line adds
                // nothing, so all areas or lines are counted. For example, workshop "2" and line
                // "1" give "  and b.area_code = '2' and b.line_id = '1'". Here b is
                // config_workstation, joined by wks_id in each query.
                strSql += string.IsNullOrEmpty(workshop) ? "" : "  and b.area_code = '" + Convert.ToString(workshop).Replace("'", "''") + "'";
                strSql += string.IsNullOrEmpty(line_id) ? "" : " and b.line_id = '" + Convert.ToString(line_id).Replace("'", "''") + "'";


                // times and times2 hold the WHEN branches of a CASE. times reads wks_visit_date
                // for the EL and supplier tables, and times2 reads create_date for the defect
                // tables. dt_time holds the slot rows, and s_time and e_time bound the query
                // window.
                string times = "";
                string times2 = "";
                string s_time = "";
                string e_time = "";
                string dt_time = "";
                // A null or empty shiftType counts as the day shift; any value other than "day"
                // selects the night shift.
                if (shiftType == "day" || string.IsNullOrEmpty(shiftType))
                {
                    // DATEPART returns an int, so each quoted hour literal is converted to a
                    // number. An event at 09:30 has hour 9 and gets '8:00~10:00'. Hours that match
                    // no branch make the CASE yield NULL, and such rows never join to a slot.
                    times = string.Format(@"
                        WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                            AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                            '8:00~10:00'
                        WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                            AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                            '10:00~12:00'
                        WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                            AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                            '12:00~14:00'
                        WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                            AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                            '14:00~16:00'
                        WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                            AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                            '16:00~18:00'
                        WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                            AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                            '18:00~20:00'");
                    times2 = string.Format(@"
                        WHEN DATEPART(HH, a.create_date) >= '8'
                            AND DATEPART(HH, a.create_date) < '10' THEN
                            '8:00~10:00'
                        WHEN DATEPART(HH, a.create_date) >= '10'
                            AND DATEPART(HH, a.create_date) < '12' THEN
                            '10:00~12:00'
                        WHEN DATEPART(HH, a.create_date) >= '12'
                            AND DATEPART(HH, a.create_date) < '14' THEN
                            '12:00~14:00'
                        WHEN DATEPART(HH, a.create_date) >= '14'
                            AND DATEPART(HH, a.create_date) < '16' THEN
                            '14:00~16:00'
                        WHEN DATEPART(HH, a.create_date) >= '16'
                            AND DATEPART(HH, a.create_date) < '18' THEN
                            '16:00~18:00'
                        WHEN DATEPART(HH, a.create_date) >= '18'
                            AND DATEPART(HH, a.create_date) < '20' THEN
                            '18:00~20:00'");
                    // Six literal rows, all dated with the requested day and labelled as the day
                    // shift, form the dateTimes CTE. The final SELECT starts from this list and
                    // left-joins everything else, so each slot appears once even when it is empty.
                    // Counts then fall back to 0 through isnull.
                    dt_time = string.Format(@"
                        select '{0}' as dates,
	                    '8:00~10:00' as times,
						'白班' as shift
	                    union all
	                    select '{0}' as dates,
	                    '10:00~12:00' as times,
						'白班' as shift
	                    union all
	                    select '{0}' as dates,
	                    '12:00~14:00' as times,
						'白班' as shift
	                    union all
	                    select '{0}' as dates,
	                    '14:00~16:00' as times,
						'白班' as shift
	                    union all
	                    select '{0}' as dates,
	                    '16:00~18:00' as times,
						'白班' as shift
	                    union all
	                    select '{0}' as dates,
	                    '18:00~20:00' as times,
						'白班' as shift", dateTime);
                    // The window is [date 08:00, date 20:00), and the queries compare with <, so a
                    // record at exactly 20:00:00 is left out, matching the last slot's < 20 bound.
                    s_time = string.Format(dateTime + " 08:00:00");
                    e_time = string.Format(dateTime + " 20:00:00");
                }
                else
                {
                    // Night slots cross midnight. The hour alone picks the label, and the CONVERT
                    // style 23 date column supplies the day, so 01:15 on the following day becomes
                    // that day's '00:00~02:00'.
                    times = string.Format(@"
                        WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                            AND DATEPART(HH, a.wks_visit_date) < '22' THEN
                            '20:00~22:00'
                        WHEN DATEPART(HH, a.wks_visit_date) >= '22'
                            AND DATEPART(HH, a.wks_visit_date) < '24' THEN
                            '22:00~24:00'
                        WHEN DATEPART(HH, a.wks_visit_date) >= '00'
                            AND DATEPART(HH, a.wks_visit_date) < '02' THEN
                            '00:00~02:00'
                        WHEN DATEPART(HH, a.wks_visit_date) >= '02'
                            AND DATEPART(HH, a.wks_visit_date) < '04' THEN
                            '02:00~04:00'
                        WHEN DATEPART(HH, a.wks_visit_date) >= '04'
                            AND DATEPART(HH, a.wks_visit_date) < '06' THEN
                            '04:00~06:00'
                        WHEN DATEPART(HH, a.wks_visit_date) >= '06'
                            AND DATEPART(HH, a.wks_visit_date) < '08' THEN
                            '06:00~08:00'");
                    times2 = string.Format(@"
                        WHEN DATEPART(HH, a.create_date) >= '20'
                            AND DATEPART(HH, a.create_date) < '22' THEN
                            '20:00~22:00'
                        WHEN DATEPART(HH, a.create_date) >= '22'
                            AND DATEPART(HH, a.create_date) < '24' THEN
                            '22:00~24:00'
                        WHEN DATEPART(HH, a.create_date) >= '00'
                            AND DATEPART(HH, a.create_date) < '02' THEN
                            '00:00~02:00'
                        WHEN DATEPART(HH, a.create_date) >= '02'
                            AND DATEPART(HH, a.create_date) < '04' THEN
                            '02:00~04:00'
                        WHEN DATEPART(HH, a.create_date) >= '04'
                            AND DATEPART(HH, a.create_date) < '06' THEN
                            '04:00~06:00'
                        WHEN DATEPART(HH, a.create_date) >= '06'
                            AND DATEPART(HH, a.create_date) < '08' THEN
                            '06:00~08:00'");
                    // The first two slots carry the requested date {0}, and the four after
                    // midnight carry the next day {1}. The next day is formatted yyyy-MM-dd to
                    // match the style 23 text in the temp tables, because a slot joins only when
                    // both date and label agree. For a requested day D, 20:00–24:00 rows are dated
                    // D and 00:00–08:00 rows D+1. Convert.ToDateTime throws a FormatException on
                    // text it cannot parse.
                    dt_time = string.Format(@"
                        select '{0}' as dates,
	                    '20:00~22:00' as times,
						'晚班' as shift
	                    union all
	                    select '{0}' as dates,
	                    '22:00~24:00' as times,
						'晚班' as shift
	                    union all
	                    select '{1}' as dates,
	                    '00:00~02:00' as times,
						'晚班' as shift
	                    union all
	                    select '{1}' as dates,
	                    '02:00~04:00' as times,
						'晚班' as shift
	                    union all
	                    select '{1}' as dates,
	                    '04:00~06:00' as times,
						'晚班' as shift
	                    union all
	                    select '{1}' as dates,
	                    '06:00~08:00' as times,
						'晚班' as shift", dateTime, Convert.ToDateTime(dateTime).AddDays(1).ToString("yyyy-MM-dd"));
                    // Both bounds are plain text compared with datetime columns, so they depend on
                    // SQL Server converting 'yyyy-MM-dd HH:mm:ss'. The end bound is on the next
                    // calendar day.
                    s_time = string.Format(dateTime + " 08:00:00");
                    e_time = string.Format(Convert.ToDateTime(dateTime).AddDays(1).ToString("yyyy-MM-dd") + " 20:00:00");
                }



                // Placeholders: {0} and {4} are the slot branches for wks_visit_date and
                // create_date, {1} is the filter, {2} and {3} are the window, and {5} is the slot
                // rows. Each temp table is dropped first if it exists, so SELECT INTO does not
                // fail on a rerun in the same session. Suppliers are grouped by name, then joined
                // with commas by FOR XML PATH, and STUFF strips the leading comma. A rate of 3
                // defects over 200 QEL panels is 3*1.0/200*100 = 1.5, giving '1.5000%'. derated
                // counts HEL rows whose el_grade is not 'A', and NULL grades are not counted.
                var sql = string.Format(@"	--电池片厂家信息
if object_id('tempdb..#supplier') is not null  
	drop table #supplier
select CONVERT(varchar(100),a.wks_visit_date,23) dates
,case
	{0}
end times
,c.descriptions supplier
into #supplier
from [mes_main].[dbo].[trace_componnet_lot] a
left join mes_level4_iface.dbo.master_supplier c
on a.supplier_code = c.supplier_code
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
where a.part_type = 'CELL'
--and b.area_code = '2'
--and b.line_id = '1'
{1}
and wks_visit_date >= '{2}'
and wks_visit_date < '{3}'
group by CONVERT(varchar(100),a.wks_visit_date,23)
,case
	{0}
end
,c.descriptions;

 --前EL信息
 if object_id('tempdb..#qelAll') is not null  
	drop table #qelAll
 select CONVERT(varchar(100),a.wks_visit_date,23) dates
,case
	{0}
end times,
'层压前EL' as qel,
count(distinct serial_nbr) qelNumber
into #qelAll
from mes_level2_iface.dbo.el a
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
where a.process_code = 'QEL'
--and b.area_code = '1'
--and b.line_id = '1'
{1}
and a.wks_visit_date >= '{2}'
and a.wks_visit_date < '{3}'
group by CONVERT(varchar(100),a.wks_visit_date,23)
,case
	{0}
end;


--查询QEL不良

 if object_id('tempdb..#qelDefect') is not null  
	drop table #qelDefect;
select CONVERT(varchar(100),a.create_date,23) dates
,case
	{4}
end times,
--c.defect_type_desc,
count(serial_nbr) qelDefect,
SUM(CASE
    WHEN c.defect_type_desc = '隐裂' THEN
        1
    ELSE
        0
    END
) AS 隐裂,
SUM(CASE
    WHEN c.defect_type_desc = '虚焊' THEN
        1
    ELSE
        0
    END
) AS 虚焊,
SUM(CASE
    WHEN c.defect_type_desc = '短路' THEN
        1
    ELSE
        0
    END
) AS 短路,
SUM(CASE
    WHEN c.defect_type_desc = '开焊' THEN
        1
    ELSE
        0
    END
) AS 开焊
into #qelDefect
from  mes_main.dbo.defects a
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
left join mes_main.dbo.config_defect_type c
on a.defect_type_id = c.defect_type_id
where b.process_code = 'QEL'
and c.defect_type_desc in ('隐裂','虚焊','短路','开焊')
--and b.area_code = '1'
--and b.line_id = '1'
{1}
and a.create_date >= '{2}'
and a.create_date < '{3}'
group by CONVERT(varchar(100),a.create_date,23)
,case
	{4}
end;

 --层压后检验不良板
  if object_id('tempdb..#cyqcDefect') is not null  
	drop table #cyqcDefect;
select CONVERT(varchar(100),a.create_date,23) dates
,case
	{4}
end times,
'层压后检板' as cyqc,
count(distinct serial_nbr) cyqcDefect
into #cyqcDefect
from  mes_main.dbo.defects a
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
where b.process_code = 'N40'
--and b.area_code = '1'
--and b.line_id = '1'
{1}
and a.create_date >= '{2}'
and a.create_date < '{3}'
group by CONVERT(varchar(100),a.create_date,23)
,case
	{4}
end;

 --后EL信息
 if object_id('tempdb..#helAll') is not null  
	drop table #helAll
 select CONVERT(varchar(100),a.wks_visit_date,23) dates
,case
	{0}
end times,
'出货EL' as hel,
count(distinct serial_nbr) helNumber,
SUM(CASE
    WHEN a.el_grade <> 'A' THEN
        1
    ELSE
        0
    END
) AS derated
into #helAll
from mes_level2_iface.dbo.el a
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
where a.process_code = 'HEL'
--and b.area_code = '1'
--and b.line_id = '1'
{1}
and a.wks_visit_date >= '{2}'
and a.wks_visit_date < '{3}'
group by CONVERT(varchar(100),a.wks_visit_date,23)
,case
	{0}
end;

 with dateTimes
 as(
	{5}
 )
select a.dates,a.shift,a.times,b.suppliers
 ,isnull(c.qel,'层压前EL') qel,isnull(c.qelNumber, 0) qelNumber
 ,case
 when d.qelDefect <= 0 or c.qelNumber <= 0 then '0%'
 else cast(convert(DECIMAL(18,4),d.qelDefect*1.0/c.qelNumber*1.0*100) as varchar)+'%'
 end qelDefectRate
 ,case
 when d.隐裂 <= 0 or c.qelNumber <= 0 then '0%'
 else cast(convert(DECIMAL(18,4),d.隐裂*1.0/c.qelNumber*1.0*100) as varchar)+'%'
 end subfissureRate
 ,case
 when d.虚焊 <= 0 or c.qelNumber <= 0 then '0%'
 else cast(convert(DECIMAL(18,4),d.虚焊*1.0/c.qelNumber*1.0*100) as varchar)+'%'
 end soldRate
 ,case
 when d.短路 <= 0 or c.qelNumber <= 0 then '0%'
 else cast(convert(DECIMAL(18,4),d.短路*1.0/c.qelNumber*1.0*100) as varchar)+'%'
 end shortRate
 ,case
 when d.开焊 <= 0 or c.qelNumber <= 0 then '0%'
 else cast(convert(DECIMAL(18,4),d.开焊*1.0/c.qelNumber*1.0*100) as varchar)+'%'
 end breakRate
 ,isnull(e.cyqc,'层压后检板') cyqc,isnull(e.cyqcDefect,0) cyqcDefect
 ,isnull(f.hel,'出货EL') hel,isnull(f.helNumber,0) helNumber,isnull(f.derated,0) derated
 ,g.defectRate
 from dateTimes a
 left join (select dates,times,
        stuff((select ','+supplier from  #supplier  
            where a.dates=dates and a.times=times
            for xml path('')),1,1,'') as suppliers   
 from #supplier a
 group by a.dates,a.times ) b
 on a.dates = b.dates and a.times = b.times
 left join #qelAll c
 on a.dates = c.dates and a.times = c.times
 left join (select dates,times,sum(隐裂) 隐裂,sum(虚焊) 虚焊,sum(短路) 短路,sum(开焊) 开焊, qelDefect from #qelDefect
	group by dates,times,qelDefect) d
 on a.dates = d.dates and a.times = d.times
 left join #cyqcDefect e
 on a.dates = e.dates and a.times = e.times
 left join #helAll f
 on a.dates = f.dates and a.times = f.times
 left join (select dates,times,
	 case
	 when derated <= 0 or helNumber <= 0 then '0%'
	 else cast(convert(DECIMAL(18,4),derated*1.0/helNumber*1.0*100) as varchar)+'%'
	 end defectRate
	 from #helAll) g
 on a.dates = g.dates and a.times = g.times
 ", times, strSql, s_time, e_time, times2, dt_time);

                // Every joined temp table has at most one row per date and slot, so the final
                // SELECT returns one row per slot, six in all. Each row is handed back as an
                // object in the list.
                return db.DynamicListFromSql(sql).ToList<object>();
            }
        }
    }
}
