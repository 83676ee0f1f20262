/*
 * Reads and writes production reporting data in SQL Server. It covers daily per-line, per-process
 * output against line targets, counts of unpacked units aged by hours since their last M15 visit,
 * line target updates, and fragment records (insert, list, report, delete), plus shift time and
 * defect type lookups. Each database method opens its own mesModel in a using block and disposes
 * it before returning, and none reads or writes a field, so the methods need no call order.
 * Queries are built as text: caller values pass through EscapeLiteral into quoted literals, and
 * optional filters are appended after a "where 1 = 1" anchor. Writes pass values as SqlParameter
 * objects instead, mapping nulls to DBNull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Apewer;
using One.MesReport.Web;

namespace Warehouse.DAL.Report
{
    public partial class ProductionReportDal
    {

        /// <summary>
        /// Every value interpolated into a quoted SQL literal in this class goes through here.
        /// </summary>
        private static string EscapeLiteral(object value)
        {
            // Doubling each single quote keeps the value inside its T-SQL '...' literal, since SQL
            // Server reads '' as one quote character; for example a'b becomes a''b and is placed
            // as 'a''b'.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Returns one row per day, process and line, counting distinct serial numbers for the area
        /// between BeginTime and EndTime, both ends inclusive. Five sources are combined by UNION,
        /// which also drops exact duplicate rows. M10/M15/M45 visits are counted by ClassTime.
        /// Other visits, except P100, are counted by wks_visit_date. P100 counts packed serials by
        /// pack_date, through the pallet's workstation. EL rows are limited to QEL/HEL, and IV rows
        /// take every process code. difNum is totalNum minus targetNum, for example 480 - 500 =
        /// -20.
        /// </summary>
        public List<object> GetAllProductionCapacity(NewProductionCapacityModel model)
        {
            // CONVERT style 111 turns each timestamp into yyyy/mm/dd text, so grouping is per
            // calendar day. Because the text is zero-padded and year-first, the later "dateStr
            // desc" text sort is newest day first. The area test sits in WHERE on the last
            // left-joined table, so a visit whose serial has no work order, or whose work order
            // has another area, adds nothing to any count. Lines without a TargetCapacity get
            // targetNum 0, so difNum equals totalNum.
            string sql = $@"
declare @begin DateTime set @begin = '{EscapeLiteral(model.BeginTime)}'
declare @end DateTime set @end = '{EscapeLiteral(model.EndTime)}'
declare @areaCode Varchar(max) set @areaCode = '{EscapeLiteral(model.AreaCode)}'

select lineName,
       dateStr,
	   processName,
	   totalNum,
	   targetNum,
	   totalNum - targetNum difNum
from (
(
-- 过站
select CONVERT(varchar(100), twv.ClassTime, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(twv.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum

from mes_main.dbo.trace_workstation_visit twv
	 left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where twv.ClassTime >= @begin
	  and twv.ClassTime <= @end
	  and wm.area_code = @areaCode
	  and dp.process_code IN ('M10', 'M15', 'M45')
group by CONVERT(varchar(100), twv.ClassTime, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
union
(
-- 二号过站
select CONVERT(varchar(100), twv.wks_visit_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(twv.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum

from mes_main.dbo.trace_workstation_visit twv
	 left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where twv.wks_visit_date >= @begin
	  and twv.wks_visit_date <= @end
	  and wm.area_code = @areaCode
	  and dp.process_code NOT IN ('M10', 'M15', 'M45','P100')
group by CONVERT(varchar(100), twv.wks_visit_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
union
(
-- 包装
select CONVERT(varchar(100), asData.pack_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(asData.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum

from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.pack_pallets pp on asData.pallet_nbr = pp.pallet_nbr
	 left join mes_main.dbo.config_workstation cw on pp.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where ISNULL(asData.pallet_nbr, '') <> ''
      and asData.pack_date >= @begin
	  and asData.pack_date <= @end
	  and wm.area_code = @areaCode 
	  and dp.process_code = 'P100' 
group by CONVERT(varchar(100), asData.pack_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)

union

(
-- 前后EL
select CONVERT(varchar(100), el.wks_visit_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(el.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum
from mes_level2_iface.dbo.el el
     left join mes_main.dbo.config_workstation cw on el.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on asData.serial_nbr = el.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where wm.area_code = @areaCode
	  and el.wks_visit_date >= @begin
	  and el.wks_visit_date <= @end
	  and el.process_code In ('QEL', 'HEL')
group by CONVERT(varchar(100), el.wks_visit_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
union
(
-- IV
select CONVERT(varchar(100), iv.wks_visit_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(iv.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum 
from mes_level2_iface.dbo.iv iv
	 left join mes_main.dbo.config_workstation cw on iv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on asData.serial_nbr = iv.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where wm.area_code = @areaCode
	  and iv.wks_visit_date >= @begin
	  and iv.wks_visit_date <= @end
group by CONVERT(varchar(100), iv.wks_visit_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
) fullData
where 1 = 1";

            // lineId, processCode and seq are columns of the derived table that the outer select
            // does not return. They can still be filtered and sorted on here, but callers see only
            // lineName, dateStr, processName, totalNum, targetNum and difNum.
            if (!string.IsNullOrEmpty(model.LineId))
            {
                sql += " and lineId = '" + EscapeLiteral(model.LineId) + "'";
            }

            if (!string.IsNullOrEmpty(model.ProcessCode))
            {
                sql += " and processCode = '" + EscapeLiteral(model.ProcessCode) + "'";
            }

            // Sorts by line, then newest day first, then the process's Seq within a day.
            sql = sql + " order by lineId, dateStr desc, seq";

            using (mesModel m = new mesModel())
            {
                // ToList enumerates the rows inside the using block, before the model is disposed.
                return m.DynamicListFromSql(sql).ToList();
            }

        }
       /// <summary>
       /// For each area, finds serials whose latest M15 visit at or before EndTime has no pallet
       /// yet. It ages them by DATEDIFF(HH, that visit, EndTime): cunt1 covers 0–11 hours, cunt2
       /// 12–23, cunt3 24–35 and cunt4 36 or more. DATEDIFF counts hour boundaries crossed, so a
       /// visit at 08:59 with EndTime 10:00 gives 2 and lands in cunt1. The inner filter keeps
       /// every latest visit at or before EndTime, so no difference is negative and cout equals
       /// cunt1+cunt2+cunt3+cunt4. BeginTime is not used by this first query.
       /// </summary>
       public List<object> GetAllMakingCapacity(NewProductionCapacityModel model)
        {
            // The inner subquery yields one row per serial, schedule number and null pallet. It
            // joins to wo_mfg on workorder = schedule_nbr, and "c.serial_nbr is not null" keeps
            // only work orders that matched a serial. The outer query sums the per-area rows
            // again, so that the optional area filter and the final GROUP BY can be appended after
            // "where 1=1".
            string sql = $@"
select a.area_code,a.area_desc,SUM(a.cout) as cout,SUM(cunt1) as cunt1,SUM(cunt2) as cunt2,SUM(cunt3) as cunt3,SUM(cunt4) as cunt4 
from (
  select a.area_code,area.descriptions as area_desc
  ,SUM(case when c.pallet_nbr is null then 1 else 0 end) as cout
 ,SUM(case when
 0 < = DATEDIFF(HH,c.wksdate,'{EscapeLiteral(model.EndTime)}')  and DATEDIFF(HH,c.wksdate,'{EscapeLiteral(model.EndTime)}') <12  and c.pallet_nbr is null then 1 else 0 end) as cunt1
 ,SUM(case when
 12 < = DATEDIFF(HH,c.wksdate,'{EscapeLiteral(model.EndTime)}')  and DATEDIFF(HH,c.wksdate,'{EscapeLiteral(model.EndTime)}') <24   and c.pallet_nbr is null then 1 else 0 end) as cunt2
 ,SUM(case when
 24 < = DATEDIFF(HH,c.wksdate,'{EscapeLiteral(model.EndTime)}')  and DATEDIFF(HH,c.wksdate,'{EscapeLiteral(model.EndTime)}') <36   and c.pallet_nbr is null then 1 else 0 end) as cunt3
 ,SUM(case when
 36 < = DATEDIFF(HH,c.wksdate,'{EscapeLiteral(model.EndTime)}')  and c.pallet_nbr is null then 1 else 0 end) as cunt4
from mes_main.dbo.wo_mfg a
left join (select a.serial_nbr,MAX(a.wks_visit_date) as wksdate,a.schedule_nbr ,c.pallet_nbr
from mes_main.dbo.trace_workstation_visit a 
left join mes_main.dbo.config_workstation b
on a.wks_id = b.wks_id
left join mes_main.dbo.assembly_status c
on c.serial_nbr = a.serial_nbr 
where a.wks_visit_date <= '{EscapeLiteral(model.EndTime)}' and b.process_code = 'M15' and  c.pallet_nbr is null  group by a.serial_nbr,a.schedule_nbr,c.pallet_nbr) c
on a.workorder = c.schedule_nbr
left join [mes_main].[dbo].[df_areas] area
on a.area_code = area.area_code
where c.serial_nbr is not null --and a.area_code = '2' --and b.pallet_nbr is null
group by a.area_code,area.descriptions) a
where 1=1 

";
           
            if (!string.IsNullOrEmpty(model.AreaCode))
            {
                sql += " and a.area_code = '" + EscapeLiteral(model.AreaCode) + "'";
            }
            // GROUP BY is appended only after any area filter, because in T-SQL the WHERE
            // conditions must come before it.
            sql = sql + "   group by a.area_code,a.area_desc";
            using (mesModel m = new mesModel())
            {
                var res = m.DynamicListFromSql(sql).ToList();
                // The second query runs only when the first returned rows; with no rows the empty
                // list is returned directly.
                if (res.Count >= 1)
                {
                    // sql2 counts per area (allcunt) the serials of the area's work orders that
                    // have an M15 visit between BeginTime and EndTime, inclusive. It joins through
                    // assembly_status on workorder and does not test pallets, so packed units are
                    // counted too.
                    string sql2 = $@"select a.area_code,area.descriptions as area_desc,COUNT(c.serial_nbr) as allcunt
                              from mes_main.dbo.wo_mfg a
                              left join mes_main.dbo.assembly_status b
                              on a.workorder = b.workorder
                              left join (select serial_nbr,MAX(a.wks_visit_date) as wksdate from mes_main.dbo.trace_workstation_visit a 
                              inner join mes_main.dbo.config_workstation b
                              on a.wks_id = b.wks_id and b.process_code = 'M15' where a.wks_visit_date >= '{EscapeLiteral(model.BeginTime)}'and a.wks_visit_date <= '{EscapeLiteral(model.EndTime)}' group by serial_nbr ) c
                              on c.serial_nbr = b.serial_nbr
                              left join [mes_main].[dbo].[df_areas] area
                              on a.area_code = area.area_code
                              where c.serial_nbr is not null
                              ";
                        if (!string.IsNullOrEmpty(model.AreaCode))
                        {
                           sql2 += " and a.area_code = '" + EscapeLiteral(model.AreaCode) + "'";
                        }

                    // sql2 ends in a newline and spaces and each appended filter starts with a
                    // space, so "group by" is always separated from the text before it.
                    sql2 = sql2 + "group by a.area_code,area.descriptions";
                    // res, sql2 and the source supplied by UseSource are handed to SetCount. res
                    // is returned afterwards, so the caller gets the rows as they stand once
                    // SetCount has run.
                    m.UseSource(source => SetCount(res, source, sql2));
                    return res;
                }
                else
                {
                    return res;
                }
               
            }
        }
        /// <summary>
        /// Same query, filters and ordering as GetAllProductionCapacity, with two differences. The
        /// M10/M15/M45 section groups and filters by wks_visit_date instead of ClassTime. The EL
        /// section uses COUNT(el.serial_nbr) without DISTINCT, so a serial seen several times at EL
        /// on one day counts once per row.
        /// </summary>
        public List<object> GetAllProductionCapacityrepeat(NewProductionCapacityModel model)
        {
            string sql = $@"
declare @begin DateTime set @begin = '{EscapeLiteral(model.BeginTime)}'
declare @end DateTime set @end = '{EscapeLiteral(model.EndTime)}'
declare @areaCode Varchar(max) set @areaCode = '{EscapeLiteral(model.AreaCode)}'

select lineName,
       dateStr,
	   processName,
	   totalNum,
	   targetNum,
	   totalNum - targetNum difNum
from (
(
-- 过站
select CONVERT(varchar(100), twv.wks_visit_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(twv.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum

from mes_main.dbo.trace_workstation_visit twv
	 left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where twv.wks_visit_date >= @begin
	  and twv.wks_visit_date <= @end
	  and wm.area_code = @areaCode
	  and dp.process_code IN ('M10', 'M15', 'M45')
group by CONVERT(varchar(100), twv.wks_visit_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
union
(
-- 二号过站
select CONVERT(varchar(100), twv.wks_visit_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(twv.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum

from mes_main.dbo.trace_workstation_visit twv
	 left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where twv.wks_visit_date >= @begin
	  and twv.wks_visit_date <= @end
	  and wm.area_code = @areaCode
	  and dp.process_code NOT IN ('M10', 'M15', 'M45','P100')
group by CONVERT(varchar(100), twv.wks_visit_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
union
(
-- 包装
select CONVERT(varchar(100), asData.pack_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(asData.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum

from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.pack_pallets pp on asData.pallet_nbr = pp.pallet_nbr
	 left join mes_main.dbo.config_workstation cw on pp.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where ISNULL(asData.pallet_nbr, '') <> ''
      and asData.pack_date >= @begin
	  and asData.pack_date <= @end
	  and wm.area_code = @areaCode 
	  and dp.process_code = 'P100' 
group by CONVERT(varchar(100), asData.pack_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)

union

(
-- 前后EL
select CONVERT(varchar(100), el.wks_visit_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(el.serial_nbr) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum
from mes_level2_iface.dbo.el el
     left join mes_main.dbo.config_workstation cw on el.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on asData.serial_nbr = el.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where wm.area_code = @areaCode
	  and el.wks_visit_date >= @begin
	  and el.wks_visit_date <= @end
	  and el.process_code In ('QEL', 'HEL')
group by CONVERT(varchar(100), el.wks_visit_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
union
(
-- IV
select CONVERT(varchar(100), iv.wks_visit_date, 111) dateStr,
       dp.descriptions processName,
	   dp.process_code processCode,
       dp.Seq seq,
	   dl.line_id lineId,
	   dl.descriptions lineName,
	   COUNT(DISTINCT(iv.serial_nbr)) totalNum,
	   ISNULL(dl.TargetCapacity, 0) targetNum 
from mes_level2_iface.dbo.iv iv
	 left join mes_main.dbo.config_workstation cw on iv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.df_lines dl on dl.line_id = cw.line_id and dl.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on asData.serial_nbr = iv.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where wm.area_code = @areaCode
	  and iv.wks_visit_date >= @begin
	  and iv.wks_visit_date <= @end
group by CONVERT(varchar(100), iv.wks_visit_date, 111),
         dp.descriptions,
		 dp.process_code,
		 dp.Seq,
		 dl.line_id,
		 dl.descriptions,
		 dl.TargetCapacity
)
) fullData
where 1 = 1";

            // The optional line and process filters and the final ordering behave exactly as in
            // GetAllProductionCapacity.
            if (!string.IsNullOrEmpty(model.LineId))
            {
                sql += " and lineId = '" + EscapeLiteral(model.LineId) + "'";
            }

            if (!string.IsNullOrEmpty(model.ProcessCode))
            {
                sql += " and processCode = '" + EscapeLiteral(model.ProcessCode) + "'";
            }

            sql = sql + " order by lineId, dateStr desc, seq";

            using (mesModel m = new mesModel())
            {
                return m.DynamicListFromSql(sql).ToList();
            }

        }
        /// <summary>
        /// Sets the TargetCapacity that both capacity queries read as targetNum. A null Target is
        /// stored as NULL, which those queries turn into 0 via ISNULL. A null LineId makes "line_id
        /// = NULL" match no row, so nothing changes.
        /// </summary>
        public string UpdateTargetCapacity(SetTargetCapacityModel model)
        {
            string sql = @"update mes_main.dbo.df_lines set TargetCapacity = @target where line_id = @lineId";
            using (mesModel m = new mesModel())
            {
                m.ExecuteSqlCommand(sql,
                    new SqlParameter("@target", (object)model.Target ?? DBNull.Value),
                    new SqlParameter("@lineId", (object)model.LineId ?? DBNull.Value));
                // The empty string is this class's completion result for writes, and
                // DeleteFragmentData returns message text instead when it has nothing to do.
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns every FragmentRecord row for the area and production line, with no date limit,
        /// plus the area and shift descriptions. Because both lookups are left joins limited to
        /// active rows, a record whose area or shift type is inactive or missing is still returned,
        /// with a null AreaName or ShiftName.
        /// </summary>
        public List<object> GetFragmentData(string areaCode, string lineId)
        {
            string sql = $@"
SELECT a.*, 
	   b.descriptions AreaName,
	   c.descriptions ShiftName
FROM mes_main.dbo.FragmentRecord a
     left join mes_main.dbo.df_areas b on a.AreaCode = b.area_code and b.active_flag = 1
	 left join mes_main.dbo.df_shift_type c on a.ShiftType = c.shift_type and c.active_flag = 1
where a.AreaCode = '{EscapeLiteral(areaCode)}'
      and a.ProductionLine = '{EscapeLiteral(lineId)}'";
            using (mesModel m = new mesModel())
            {
                return m.DynamicListFromSql(sql).ToList();
            }
        }

        public dynamic GetShiftTime(int shiftType)
        {
            // shiftType is an int, so it is placed in the SQL text as a number without quoting.
            string sql = $@"select shift_time from mes_main.dbo.df_shift_type where active_flag = 1 and shift_type = {shiftType}";
            using (mesModel m = new mesModel())
            {
                // Returns null when no active shift type matches. With no ORDER BY, which row
                // comes first is not defined if several match.
                return m.DynamicListFromSql(sql).FirstOrDefault();
            }
        }

        /// <summary>
        /// The INSERT names the 13 FragmentRecord columns it fills; the four that AddFragmentDataJX
        /// adds stay NULL. Null model fields are stored as NULL.
        /// </summary>
        public string AddFragmentData(AddFragmentModel model)
        { 
            // The time is read once so CreateTime holds this call's local server clock value.
            DateTime now = DateTime.Now;
            string sql = @"
            INSERT INTO mes_main.dbo.FragmentRecord (StatisticsDate, AreaCode, ShiftType, MaterialLoss, MachineLoss, StringLoss, LaminatedCapacity, CellCost, FoldLoss, FragmentRate, TargetRate, CreateTime, ProductionLine)
                        VALUES (
                        @statisticsDate, --StatisticsDate
                        @areaCode, --AreaCode
                        @shiftType, --ShiftType
                        @materialLoss, --MaterialLoss
                        @machineLoss, --MachineLoss
                        @stringLoss, --StringLoss
                        @laminatedCapacity, --LaminatedCapacity
                        @cellCost, --CellCost
                        @foldLoss, --FoldLoss
                        @fragmentRate, --FragmentRate
                        @targetRate, --TargetRate
                        @createTime,  --CreateTime
                        @lineId --ProductionLine
                        )";
            using (mesModel m = new mesModel())
            {
                // Casting to object before ?? is what lets a null model value become DBNull.Value.
                // An ADO.NET SqlParameter whose Value is null is sent as not supplied, so the
                // statement would fail instead of storing NULL.
                m.ExecuteSqlCommand(sql,
                    new SqlParameter("@statisticsDate", (object)model.StatisticsDate ?? DBNull.Value),
                    new SqlParameter("@areaCode", (object)model.AreaCode ?? DBNull.Value),
                    new SqlParameter("@shiftType", (object)model.ShiftType ?? DBNull.Value),
                    new SqlParameter("@materialLoss", (object)model.MaterialLoss ?? DBNull.Value),
                    new SqlParameter("@machineLoss", (object)model.MachineLoss ?? DBNull.Value),
                    new SqlParameter("@stringLoss", (object)model.StringLoss ?? DBNull.Value),
                    new SqlParameter("@laminatedCapacity", (object)model.LaminatedCapacity ?? DBNull.Value),
                    new SqlParameter("@cellCost", (object)model.CellCost ?? DBNull.Value),
                    new SqlParameter("@foldLoss", (object)model.FoldLoss ?? DBNull.Value),
                    new SqlParameter("@fragmentRate", (object)model.FragmentRate ?? DBNull.Value),
                    new SqlParameter("@targetRate", (object)model.TargetRate ?? DBNull.Value),
                    new SqlParameter("@createTime", now),
                    new SqlParameter("@lineId", (object)model.LineId ?? DBNull.Value));
                return string.Empty;
            }
        }

        /// <summary>
        /// This is AddFragmentData's insert without a column list, so values bind by position,
        /// followed by four more values: picking quantity, input quantity, artificial loss and
        /// yield. The table's column order must match all 17 values.
        /// </summary>
        public string AddFragmentDataJX(AddFragmentModel model)
        {
            // As in AddFragmentData, CreateTime is the local server time taken once per call.
            DateTime now = DateTime.Now;
            // The -- notes inside the VALUES list only label each value; binding is purely by
            // position, so adding, dropping or reordering a column in FragmentRecord shifts every
            // value after it.
            string sql = @"
            INSERT INTO mes_main.dbo.FragmentRecord
                        VALUES (
                        @statisticsDate, --StatisticsDate
                        @areaCode, --AreaCode
                        @shiftType, --ShiftType
                        @materialLoss, --MaterialLoss
                        @machineLoss, --MachineLoss
                        @stringLoss, --StringLoss
                        @laminatedCapacity, --LaminatedCapacity
                        @cellCost, --CellCost
                        @foldLoss, --FoldLoss
                        @fragmentRate, --FragmentRate
                        @targetRate, --TargetRate
                        @createTime,  --CreateTime
                        @lineId, --ProductionLine
                        @pickingQuantity,
                        @inputQuantity,
                        @artificialLoss,
                        @yield
                        )";
            using (mesModel m = new mesModel())
            {
                // Named parameters bind by name, so the order of these SqlParameter objects does
                // not have to follow the VALUES list. Each name must match its placeholder
                // exactly.
                m.ExecuteSqlCommand(sql,
                    new SqlParameter("@statisticsDate", (object)model.StatisticsDate ?? DBNull.Value),
                    new SqlParameter("@areaCode", (object)model.AreaCode ?? DBNull.Value),
                    new SqlParameter("@shiftType", (object)model.ShiftType ?? DBNull.Value),
                    new SqlParameter("@materialLoss", (object)model.MaterialLoss ?? DBNull.Value),
                    new SqlParameter("@machineLoss", (object)model.MachineLoss ?? DBNull.Value),
                    new SqlParameter("@stringLoss", (object)model.StringLoss ?? DBNull.Value),
                    new SqlParameter("@laminatedCapacity", (object)model.LaminatedCapacity ?? DBNull.Value),
                    new SqlParameter("@cellCost", (object)model.CellCost ?? DBNull.Value),
                    new SqlParameter("@foldLoss", (object)model.FoldLoss ?? DBNull.Value),
                    new SqlParameter("@fragmentRate", (object)model.FragmentRate ?? DBNull.Value),
                    new SqlParameter("@targetRate", (object)model.TargetRate ?? DBNull.Value),
                    new SqlParameter("@createTime", now),
                    new SqlParameter("@lineId", (object)model.LineId ?? DBNull.Value),
                    new SqlParameter("@pickingQuantity", (object)model.PickingQuantity ?? DBNull.Value),
                    new SqlParameter("@inputQuantity", (object)model.InputQuantity ?? DBNull.Value),
                    new SqlParameter("@artificialLoss", (object)model.ArtificialLoss ?? DBNull.Value),
                    new SqlParameter("@yield", (object)model.Yield ?? DBNull.Value));
                return string.Empty;
            }
        }

        public string DeleteFragmentData(DeleteFragmentModel model)
        {
            // ToList on a null Ids throws ArgumentNullException, so callers must always send a
            // list, possibly empty.
            List<int> ids = model.Ids.ToList();
            if (!ids.Any())
            {
                // An empty selection returns a non-empty message, while every other path returns
                // string.Empty, so callers can test for the empty string.
                return "请选择需要删除的数据";
            }

            using (mesModel m = new mesModel())
            {
                // Each id is deleted by its own statement on the same model. Ids are ints and go
                // into the SQL as bare numbers. A duplicate or unknown id simply deletes zero rows
                // and raises no error.
                foreach (int id in ids)
                {
                    string deleteSql = $@"DELETE FROM mes_main.dbo.FragmentRecord WHERE Id = {id}";
                    m.ExecuteSqlCommand(deleteSql);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns fragment records whose StatisticsDate lies between BeginTime and EndTime,
        /// inclusive, with shift and line descriptions from active lookup rows. Area, line and
        /// shift filters are added only when set, and the rows are sorted newest StatisticsDate
        /// first.
        /// </summary>
        public List<dynamic> GetFragmentReport(FragmentModel model)
        {
            string sql = $@"
select a.*,
	   b.descriptions ShiftName,
	   c.descriptions LineName
from mes_main.dbo.FragmentRecord a
     left join mes_main.dbo.df_shift_type b on a.ShiftType = b.shift_type and b.active_flag = 1
     left join mes_main.dbo.df_lines c on c.line_id = a.ProductionLine and c.active_flag = 1
where  a.StatisticsDate >= '{EscapeLiteral(model.BeginTime)}'
	  and a.StatisticsDate <= '{EscapeLiteral(model.EndTime)}'";

            if (!string.IsNullOrEmpty(model.AreaCode))
            {
                sql += " and a.AreaCode = '" + EscapeLiteral(model.AreaCode) + "'";
            }

            if (!string.IsNullOrEmpty(model.LineId))
            {
                sql += " and a.ProductionLine = '" + EscapeLiteral(model.LineId) + "'";
            }

            if (!string.IsNullOrEmpty(model.ShiftType))
            {
                // ShiftType is appended as a quoted literal, unlike GetShiftTime, which places its
                // int shift type unquoted.
                sql += " and a.ShiftType = '" + EscapeLiteral(model.ShiftType) + "'";
            }

            sql += " Order by a.StatisticsDate desc";

            using (mesModel m = new mesModel())
            {
                return m.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// Returns the distinct descriptions of active defect types that belong to active defect
        /// groups. Because "b.active_flag = 1" is in WHERE, a group with no active type yields no
        /// row, and the left join acts like an inner join.
        /// </summary>
        public List<object> GetDefectType()
        { 
            string sql = $@"
select distinct b.defect_type_desc
from mes_main.dbo.config_defect_group a
     left join mes_main.dbo.config_defect_type b on a.defect_group_id = b.defect_group_id
where a.active_flag = 1
      and b.active_flag = 1";
            using (mesModel m = new mesModel())
            {
                return m.DynamicListFromSql(sql).ToList();
            }
        }

    }
}
