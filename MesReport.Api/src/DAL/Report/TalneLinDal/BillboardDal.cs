/*
 * Runs four SQL Server report queries over the MES databases and returns their rows as dynamic
 * lists. The queries are: visit counts per process code in two-hour windows (two variants with
 * different window edges), actual counts against the latest capacity standard, and per-work-order
 * pack and good counts. Each public method follows the same path: quote the area codes with
 * QuoteAreaCodes, double single quotes in the time strings, interpolate all three into one SQL
 * text, then run it on a new mesModel and materialize the rows. No state is kept between calls,
 * and the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report.TalneLinDal
{
    /// <summary>
    /// Stateless report query class; every method opens and disposes its own mesModel, so calls are
    /// independent of each other.
    /// </summary>
    public class BillboardDal
    {
        /// <summary>
        /// 各工站产出
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="areaCode">车间</param>
        /// <returns>各工站产出</returns>
        public List<dynamic> GetEveryStationOutputList(string beginTime, string endTime, string areaCode)
        {
            // Turns the caller's list into a ready-made IN list, e.g. "A1','A2" becomes
            // "'A1','A2'". This must happen before interpolation because the result is pasted
            // unquoted into every "in (...)" clause below.
            areaCode = QuoteAreaCodes(areaCode);
            // Doubling quotes keeps a quote inside the time text from ending the literal in the
            // declare statement. A null time stays null and interpolates as empty text.
            beginTime = beginTime?.Replace("'", "''");
            endTime = endTime?.Replace("'", "''");
            // Three sources are merged with UNION, which also drops rows repeated across or within
            // them: workstation visits for six process codes, the el table for QEL/HEL and the iv
            // table for IV. The area and process filters sit on cw columns in the WHERE clause, so
            // rows with no active workstation match are dropped. CONVERT style 108 yields hh:mm:ss
            // and CHAR(5) keeps hh:mm, so windows compare as text. Each visit is labelled with the
            // end of its two-hour window starting at 08:30: 09:15 gives '10:30', and 23:10 and
            // 00:10 both give '00:30' through the OR branch. The CASE is repeated in GROUP BY
            // because SQL Server cannot group by the select alias, so both copies must be edited
            // together. Output is ordered by ProcessCode only, so window order within a process is
            // not fixed.
            var sql = $@"
declare @begin DateTime set @begin = '{beginTime}'
declare @end DateTime set @end = '{endTime}'
--declare @areaCode Nvarchar set @areaCode = '{{areaCode}}' --多车间筛选报错

select AllData.ProcessCode,
CASE WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '08:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '10:30' THEN '10:30'
      WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '10:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '12:30' THEN '12:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '12:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '14:30' THEN '14:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '14:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '16:30' THEN '16:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '16:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '18:30' THEN '18:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '18:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '20:30' THEN '20:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '20:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '22:30' THEN '22:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '22:30' OR CONVERT(CHAR(5), AllData.CreateTime, 108) < '00:30' THEN '00:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '00:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '02:30' THEN '02:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '02:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '04:30' THEN '04:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '04:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '06:30' THEN '06:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '06:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '08:30' THEN '08:30'
 END StatisticsTime,
 COUNT(AllData.SerialNbr) Num
from
(
select * 
from
(select cw.area_code AreaCode,
       cw.process_code ProcessCode,
	   twv.wks_visit_date CreateTime,
	   twv.serial_nbr SerialNbr
from mes_main.dbo.trace_workstation_visit twv
     left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
where twv.wks_visit_date >= @begin
      and twv.wks_visit_date <= @end
	  and cw.area_code in ({areaCode})
	  and cw.process_code IN ('M10', 'M15', 'N30', 'N40', 'M45', 'N60')
) aa 
Union
(
select cw.area_code AreaCode,
       cw.process_code ProcessCode,
	   el.wks_visit_date CreateTime,
	   el.serial_nbr SerialNbr
from mes_level2_iface.dbo.el el
	 left join mes_main.dbo.config_workstation cw on el.wks_id = cw.wks_id and cw.active_flag = 1
where el.wks_visit_date >= @begin
      and el.wks_visit_date <= @end
	  and cw.area_code  in ({areaCode})
	  and cw.process_code IN ('QEL', 'HEL')
)
Union
(
select cw.area_code AreaCode,
       cw.process_code ProcessCode,
	   iv.wks_visit_date CreateTime,
	   iv.serial_nbr SerialNbr
from mes_level2_iface.dbo.iv iv
	 left join mes_main.dbo.config_workstation cw on iv.wks_id = cw.wks_id and cw.active_flag = 1
where iv.wks_visit_date >= @begin
      and iv.wks_visit_date <= @end
	  and cw.area_code  in ({areaCode})
	  and cw.process_code = 'IV'
)
) AllData
Group By 
 AllData.ProcessCode,
 CASE WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '08:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '10:30' THEN '10:30'
      WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '10:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '12:30' THEN '12:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '12:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '14:30' THEN '14:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '14:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '16:30' THEN '16:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '16:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '18:30' THEN '18:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '18:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '20:30' THEN '20:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '20:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '22:30' THEN '22:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '22:30' OR CONVERT(CHAR(5), AllData.CreateTime, 108) < '00:30' THEN '00:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '00:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '02:30' THEN '02:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '02:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '04:30' THEN '04:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '04:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '06:30' THEN '06:30'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '06:30' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '08:30' THEN '08:30'
 END

 Order By AllData.ProcessCode";

            // ToList runs inside the using so all rows are in memory before the model is disposed.
            using (mesModel model = new mesModel())
            {
                return model.DynamicListFromSql(sql, null).ToList();
            }

        }

        /// <summary>
        /// 各工站产出
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="areaCode">车间</param>
        /// <returns>各工站产出</returns>
        public List<dynamic> GetEveryStationOutputMELLADORList(string beginTime, string endTime, string areaCode)
        {
            // Same preparation as the half-hour variant; the only difference in this method is the
            // window edges in the SQL below.
            areaCode = QuoteAreaCodes(areaCode);
            beginTime = beginTime?.Replace("'", "''");
            endTime = endTime?.Replace("'", "''");
            // Same union, filters and grouping as the half-hour variant, but windows start on even
            // hours from 08:00. The '00:00' branch's "< '00:00'" test never holds for an hh:mm
            // string. This means 22:00–23:59 maps to '00:00', while 00:20 falls to the next branch
            // and maps to '02:00'. Both CASE copies must stay identical.
            var sql = $@"
declare @begin DateTime set @begin = '{beginTime}'
declare @end DateTime set @end = '{endTime}'
--declare @areaCode Nvarchar set @areaCode = '{{areaCode}}' --多车间筛选报错

select AllData.ProcessCode,
CASE WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '08:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '10:00' THEN '10:00'
      WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '10:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '12:00' THEN '12:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '12:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '14:00' THEN '14:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '14:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '16:00' THEN '16:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '16:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '18:00' THEN '18:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '18:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '20:00' THEN '20:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '20:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '22:00' THEN '22:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '22:00' OR CONVERT(CHAR(5), AllData.CreateTime, 108) < '00:00' THEN '00:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '00:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '02:00' THEN '02:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '02:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '04:00' THEN '04:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '04:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '06:00' THEN '06:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '06:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '08:00' THEN '08:00'
 END StatisticsTime,
 COUNT(AllData.SerialNbr) Num
from
(
select * 
from
(select cw.area_code AreaCode,
       cw.process_code ProcessCode,
	   twv.wks_visit_date CreateTime,
	   twv.serial_nbr SerialNbr
from mes_main.dbo.trace_workstation_visit twv
     left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
where twv.wks_visit_date >= @begin
      and twv.wks_visit_date <= @end
	  and cw.area_code in ({areaCode})
	  and cw.process_code IN ('M10', 'M15', 'N30', 'N40', 'M45', 'N60')
) aa 
Union
(
select cw.area_code AreaCode,
       cw.process_code ProcessCode,
	   el.wks_visit_date CreateTime,
	   el.serial_nbr SerialNbr
from mes_level2_iface.dbo.el el
	 left join mes_main.dbo.config_workstation cw on el.wks_id = cw.wks_id and cw.active_flag = 1
where el.wks_visit_date >= @begin
      and el.wks_visit_date <= @end
	  and cw.area_code  in ({areaCode})
	  and cw.process_code IN ('QEL', 'HEL')
)
Union
(
select cw.area_code AreaCode,
       cw.process_code ProcessCode,
	   iv.wks_visit_date CreateTime,
	   iv.serial_nbr SerialNbr
from mes_level2_iface.dbo.iv iv
	 left join mes_main.dbo.config_workstation cw on iv.wks_id = cw.wks_id and cw.active_flag = 1
where iv.wks_visit_date >= @begin
      and iv.wks_visit_date <= @end
	  and cw.area_code  in ({areaCode})
	  and cw.process_code = 'IV'
)
) AllData
Group By 
 AllData.ProcessCode,
 CASE WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '08:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '10:00' THEN '10:00'
      WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '10:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '12:00' THEN '12:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '12:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '14:00' THEN '14:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '14:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '16:00' THEN '16:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '16:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '18:00' THEN '18:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '18:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '20:00' THEN '20:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '20:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '22:00' THEN '22:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '22:00' OR CONVERT(CHAR(5), AllData.CreateTime, 108) < '00:00' THEN '00:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '00:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '02:00' THEN '02:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '02:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '04:00' THEN '04:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '04:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '06:00' THEN '06:00'
	  WHEN CONVERT(CHAR(5), AllData.CreateTime, 108) >= '06:00' AND CONVERT(CHAR(5), AllData.CreateTime, 108) < '08:00' THEN '08:00'
 END

 Order By AllData.ProcessCode";

            // Rows are materialized before the model is disposed.
            using (mesModel model = new mesModel())
            {
                return model.DynamicListFromSql(sql, null).ToList();
            }

        }

        /// <summary>
        /// 实际产能
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="areaCode">车间</param>
        /// <returns>实际产能</returns>
        public List<dynamic> GetActualCapacity(string beginTime, string endTime, string areaCode)
        {
            // The quoted area list is reused seven times in the SQL below, including twice in the
            // standard lookup.
            areaCode = QuoteAreaCodes(areaCode);
            beginTime = beginTime?.Replace("'", "''");
            endTime = endTime?.Replace("'", "''");

            // Each derived table is an aggregate without GROUP BY, so it yields exactly one row.
            // That row carries a constant N = 1, and the left joins on N line the one-row results
            // up side by side. The gz table counts visits per process code with conditional
            // COUNTs. IV, QEL and HEL come from the interface tables, and packing counts
            // assembly_status rows by pack_date whose work order is in the areas. The stand table
            // takes standard rows whose createtime equals the latest createtime among the listed
            // workshops. If several workshops share that time, several result rows come back. Each
            // ratio is actual divided by standard, rounded to 4 places, times 100 and cast to 2
            // decimals, with '%' appended. For example, 450 against 600 gives 0.75, then 75.00,
            // then '75.00%'. A missing or zero standard gives '0%' instead of a division.
            var sql = $@"
declare @begin DateTime set @begin = '{beginTime}'
declare @end DateTime set @end = '{endTime}'
-- declare @areaCode Nvarchar set @areaCode = '{{areaCode}}' --多车间查询出错

SELECT gz.焊接,
       ISNULL(stand.焊接理论, 0) 焊接理论,
	   case ISNULL(stand.焊接理论, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((gz.焊接 * 1.0 / stand.焊接理论), 4) * 100 as numeric(20, 2))) + '%') end AS 焊接比例,
	   gz.叠层,
	   ISNULL(stand.叠层理论, 0) 叠层理论,
	   case ISNULL(stand.叠层理论, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((gz.叠层 * 1.0 / stand.叠层理论), 4) * 100 as numeric(20, 2))) + '%') end AS 叠层比例,
	   gz.层压,
	   ISNULL(stand.层压理论, 0) 层压理论,
	   case ISNULL(stand.层压理论, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((gz.层压 * 1.0 / stand.层压理论), 4) * 100 as numeric(20, 2))) + '%') end AS 层压比例,
	   gz.层压后检验,
	   ISNULL(stand.层压后检验理论, 0) 层压后检验理论,
	   case ISNULL(stand.层压后检验理论, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((gz.层压后检验 * 1.0 / stand.层压后检验理论), 4) * 100 as numeric(20, 2))) + '%') end AS 层压后检验比例,
	   gz.装框,
	   ISNULL(stand.装框理论, 0) 装框理论,
	   case ISNULL(stand.装框理论, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((gz.装框 * 1.0 / stand.装框理论), 4) * 100 as numeric(20, 2))) + '%') end AS 装框比例,
	   iv.IV,
	   ISNULL(stand.IV理论, 0) IV理论,
	   case ISNULL(stand.IV理论, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((iv.IV * 1.0 / stand.IV理论), 4) * 100 as numeric(20, 2))) + '%') end AS IV比例,
	   qel.QEL 前EL,
	   ISNULL(stand.QEL理论, 0) 前EL理论,
	   case ISNULL(stand.QEL理论, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((qel.QEL * 1.0 / stand.QEL理论), 4) * 100 as numeric(20, 2))) + '%') end AS 前EL比例,
	   hel.HEL 后EL,
	   ISNULL(stand.HEL理论, 0) 后EL理论,
	   case ISNULL(stand.HEL理论, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((hel.HEL * 1.0 / stand.HEL理论), 4) * 100 as numeric(20, 2))) + '%') end AS 后EL比例,
	   gz.全检,
	   ISNULL(stand.全检理论, 0) 全检理论,
	   case ISNULL(stand.全检理论, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((gz.全检 * 1.0 / stand.全检理论), 4) * 100 as numeric(20, 2))) + '%') end AS 全检比例,
	   bz.包装,
	   ISNULL(stand.包装理论, 0) 包装理论,
	   case ISNULL(stand.包装理论, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((bz.包装 * 1.0 / stand.包装理论), 4) * 100 as numeric(20, 2))) + '%') end AS 包装比例
FROM 
(
SELECT COUNT( CASE WHEN b.process_code='M10' THEN 1 END) AS 焊接,
       COUNT( CASE WHEN b.process_code='M15' THEN 1 END) AS 叠层,
       COUNT( CASE WHEN b.process_code='N30' THEN 1 END) AS 层压,
       COUNT( CASE WHEN b.process_code='N40' THEN 1 END) AS 层压后检验,
       COUNT( CASE WHEN b.process_code='M45' THEN 1 END) AS 装框,
       COUNT( CASE WHEN b.process_code='N60' THEN 1 END) AS 全检,
       1 AS N
FROM [mes_main].[dbo].[trace_workstation_visit] a
     left join mes_main.dbo.config_workstation b on a.wks_id = b.wks_id 
where b.area_code in ({areaCode})
	  and a.wks_visit_date >= @begin
	  and a.wks_visit_date <= @end
) gz
left join
(
SELECT count(serial_nbr) as IV,
       1 AS N
FROM [mes_level2_iface].[dbo].[iv] a
     left join mes_main.dbo.config_workstation ZD on a.wks_id = ZD.wks_id
where ZD.area_code in ({areaCode})
	  and a.wks_visit_date >= @begin
	  and a.wks_visit_date <= @end
) iv on gz.N = iv.N
left join
(
SELECT count(serial_nbr) as QEL,
       1 AS N
FROM [mes_level2_iface].[dbo].[el] a
     left join mes_main.dbo.config_workstation ZD on a.wks_id=ZD.wks_id
where a.process_code = 'QEL'
      and ZD.area_code in ({areaCode})
	  and a.wks_visit_date >= @begin
	  and a.wks_visit_date <= @end
) qel on gz.N = qel.N
left join
(
SELECT count(serial_nbr) as HEL,
       1 AS N
FROM [mes_level2_iface].[dbo].[el] a
     left join mes_main.dbo.config_workstation ZD on a.wks_id=ZD.wks_id
where a.process_code = 'HEL'
      and ZD.area_code in ({areaCode})
	  and a.wks_visit_date >= @begin
	  and a.wks_visit_date <= @end
) hel on gz.N = hel.N
left join
(
SELECT count(serial_nbr) as 包装,
       1 AS N
FROM mes_main.dbo.assembly_status a
     left join mes_main.dbo.wo_mfg b on a.workorder = b.workorder
where b.area_code in ({areaCode})
	  and a.pack_date >= @begin
	  and a.pack_date <= @end
) bz on gz.N = bz.N
left join 
(
SELECT weld AS 焊接理论,
       laminate AS 叠层理论,
	   lamination AS 层压理论,
	   laminatedInspection AS 层压后检验理论,
	   frame AS 装框理论,
	   ivtest AS IV理论,
	   eltest AS QEL理论,
	   heltest AS HEL理论,
	   complete AS 全检理论,
	   pack AS 包装理论,
	   1 AS N
FROM mes_report.dbo.SiteCapacityStand
WHERE workshop in ({areaCode})
      and createtime = (SELECT MAX(createtime)
	                      FROM mes_report.dbo.SiteCapacityStand
		                 WHERE workshop in ({areaCode}))
) stand on gz.N = stand.N";

            // The list is built before the model is disposed.
            using (mesModel model = new mesModel())
            {
                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 订单产量
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="areaCode">车间</param>
        /// <returns>订单产量</returns>
        public List<dynamic> GetOrderYieldList(string beginTime, string endTime, string areaCode)
        {
            // Area codes and times are prepared the same way as in the other reports before being
            // pasted into the SQL.
            areaCode = QuoteAreaCodes(areaCode);
            beginTime = beginTime?.Replace("'", "''");
            endTime = endTime?.Replace("'", "''");

            // Rows are driven by assembly_status, so only work orders with at least one assembly
            // row appear. They are filtered by work order create_date and area, not by pack date.
            // PackNum counts rows with a pallet number, and GoodNum counts those packed rows
            // graded 'A' or 'Q0'. CustomerName comes from df_source entries in the 'OEMCustomer'
            // group and is null when no entry matches. CompleteRate is PackNum/PlanQty and
            // FinishRate is GoodNum/PackNum, each '0%' when the divisor is null or zero. For
            // example, PlanQty 200, PackNum 150 and GoodNum 147 give '75.00%' and '98.00%'.
            var sql = $@"
declare @begin DateTime set @begin = '{beginTime}'
declare @end DateTime set @end = '{endTime}'
 -- declare @areaCode Nvarchar set @areaCode = '{{areaCode}}' --多车间查询出错

select a.WorkOrder,
	   a.PlanQty,
	   a.CustomerName,
	   a.BeginTime,
	   a.PackNum,
	   a.GoodNum,
	   case ISNULL(a.PlanQty, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((a.PackNum * 1.0 / a.PlanQty), 4) * 100 as numeric(20, 2))) + '%') end AS CompleteRate,
	   case ISNULL(a.PackNum, 0) when 0 then '0%' else
			(convert(varchar(50), cast(ROUND((a.GoodNum * 1.0 / a.PackNum), 4) * 100 as numeric(20, 2))) + '%') end AS FinishRate
from
(
SELECT wo.workorder WorkOrder,
	   wo.plan_qty PlanQty,
	   ds.source_desc CustomerName,
	   wo.create_date BeginTime,
	   COUNT(case when asData.pallet_nbr is not null then 1 end) PackNum,
	   COUNT(case when asData.pallet_nbr is not null and (asData.final_grade = 'A' or asData.final_grade = 'Q0') then 1 end) GoodNum
FROM mes_main.dbo.assembly_status asData
     left join mes_main.dbo.wo_mfg wo on wo.workorder = asData.workorder
	 left join mes_main.dbo.df_source ds on wo.OEMcustomer = ds.source_value and source_group_name = 'OEMCustomer'
where wo.create_date >= @begin
      and wo.create_date <= @end
	  and wo.area_code in ({areaCode})
group by wo.workorder,
         wo.plan_qty,
		 ds.source_desc,
		 wo.create_date
) a";
            // The query returns one row per work order, materialized before disposal.
            using (mesModel model = new mesModel())
            {
                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Builds the text placed inside every SQL IN clause from the caller's area code string.
        /// The result is always at least one quoted literal: null or empty input becomes a single
        /// empty literal, so only rows with an empty area code can match.
        /// </summary>
        private static string QuoteAreaCodes(string areaCode)
        {
            // The separator is the three-character sequence quote-comma-quote, not a plain comma.
            // "A1','A2" splits into A1 and A2, while "A1,A2" stays one code and becomes 'A1,A2'.
            var codes = (areaCode ?? string.Empty).Split(new[] { "','" }, StringSplitOptions.None);
            // Each piece has its single quotes doubled, then the pieces are rejoined with
            // quote-comma-quote and wrapped in outer quotes. For example, A1 and O'K become
            // 'A1','O''K'.
            return "'" + string.Join("','", codes.Select(c => c.Replace("'", "''"))) + "'";
        }
    }


}
