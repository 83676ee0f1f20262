/*
 * Builds defect reports for production lines as T-SQL batches and runs each one through a new
 * mesModel, returning the rows as a list. Request values are escaped by EscapeSql and spliced into
 * quoted literals; the one exception is the shift code of GetFullInspectionBadMITEVAN, which is
 * sent as the @shift parameter. The distribution methods share one shape. A res derived table
 * counts defective serial numbers at one process code, and a trace derived table counts the serial
 * numbers seen there. The two are left-joined on order keys, and the rate is 1 minus defects over
 * visits. The detail methods count defects per defect type for one order and one line.
 */
using Warehouse.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report.TalneLinDal
{
    /// <summary>
    /// 不良分布
    /// </summary>
    public class MalDistributionDal
    {
        /// <summary>
        /// Doubles each single quote so the value can be placed inside a quoted literal; a null
        /// value becomes an empty string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 获取全检工位不良明细
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<object> GetDetailDefect(DetailDefectModel model)
        {
            // Both time bounds are inclusive. The WHERE conditions on wm, cw and du keep only rows
            // whose work order, line and operator shift match the request. Rows with a null or
            // empty defect type description are removed before COUNT(1) counts the joined defect
            // rows for each type.
            string sql = $@"
select cdt.defect_type_desc TypeDesc,
	   COUNT(1) TypeNum
from mes_main.dbo.defects def
     left join mes_main.dbo.config_defect_type cdt on def.defect_type_id = cdt.defect_type_id and cdt.active_flag = 1
	 left join mes_main.dbo.config_workstation cw on def.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on def.serial_nbr = asData.serial_nbr
	 left join mes_auth.dbo.df_user du on def.operator = du.username
	 right join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder
where wm.workorder = '{EscapeSql(model.WorkOrder)}'
      and def.create_date >= '{EscapeSql(model.BeginTime)}' and def.create_date <= '{EscapeSql(model.EndTime)}'
	  and ISNULL(cdt.defect_type_desc, '') <> ''
	  and cw.line_id = '{EscapeSql(model.LineId)}'
	  and du.shift_code = '{EscapeSql(model.ShiftCode)}'
Group by cdt.defect_type_desc";

            using (var mesMode = new mesModel())
            {
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 全检工位不良分布
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<object> GetFullInspectionBad(MalDistributionModel model)
        {
            // BeginTime and EndTime are converted to DateTime when @begin and @end are set, and
            // both bounds are inclusive. res also groups by serial number, so each res row is one
            // defective serial with QcTotal 1, and SUM(QcTotal) counts distinct defective serials
            // however many defects each has. trace counts distinct serials that visited 'N60'
            // workstations, per order and shift. res carries no shift, so each res row pairs with
            // every trace shift row for the same sale order, work order and product. For example,
            // 3 defective serials against a visit total of 200 give rate 1 - 3/200 = 0.985; with
            // no trace match, VisitTotal and rate are NULL.
            var sql = $@"
begin
	declare @begin DateTime set @begin = '{EscapeSql(model.BeginTime)}' 
	declare @end DateTime set @end = '{EscapeSql(model.EndTime)}' 

	select 
		res.SaleOrder,
		res.WorkOrder,
		res.ProductCode, 
		ShiftType,
        ShiftName,
        LineId,
		LineDesc,
		trace.visit_total as VisitTotal,
		SUM(QcTotal) as QcTotal,
		1 - CONVERT(float, SUM(QcTotal)) / CONVERT(float, trace.visit_total) as rate 
	from (
		select ISNULL(wm.sale_order, '') as SaleOrder, wm.workorder as WorkOrder, wm.product_code as ProductCode, d.serial_nbr,
        dl.line_id LineId,
		dl.descriptions as LineDesc,
		COUNT(distinct(d.serial_nbr)) as QcTotal
		from defects d
		left join assembly_status st
		on st.serial_nbr = d.serial_nbr
		right join wo_mfg wm
		on st.workorder = wm.workorder
		left join config_workstation cw 
		on cw.wks_id = d.wks_id
		left join df_lines dl
		on dl.line_id = cw.line_id
		where d.wks_id IN (select wks_id from config_workstation where process_code = 'N60') -- 加上时间
		and d.create_date >= @begin and d.create_date <= @end
		group by ISNULL(wm.sale_order, ''), wm.workorder, wm.product_code, dl.line_id, dl.descriptions, d.serial_nbr
	) res
	-- 通过过站信息反推获取到订单和总数
	left join (
		select ISNULL(wm.sale_order, '') as SaleOrder,
        ISNULL(wm.workorder, '') as WorkOrder,
		ISNULL(wm.product_code, '') as ProductCode,
		twv.shift_type ShiftType,
        dft.descriptions ShiftName,
		COUNT(distinct(twv.serial_nbr)) as visit_total 
		from trace_workstation_visit twv
		left join assembly_status assem 
		on twv.serial_nbr = assem.serial_nbr
        left join mes_main.dbo.df_shift_type dft on twv.shift_type = dft.shift_type and dft.active_flag = 1
		right join wo_mfg wm
		on assem.workorder = wm.workorder
		where twv.wks_id IN (select wks_id from config_workstation where process_code = 'N60') -- 加上时间区间
		and twv.wks_visit_date >= @begin and twv.wks_visit_date <= @end
		group by ISNULL(wm.sale_order, ''), ISNULL(wm.workorder, ''), ISNULL(wm.product_code, ''), twv.shift_type, dft.descriptions
	) trace
	on trace.SaleOrder = res.SaleOrder and trace.ProductCode = res.ProductCode and trace.WorkOrder = res.WorkOrder
	where 1 = 1
	";

            // ShiftCode is compared as a quoted string with trace.ShiftType. Because this tests a
            // trace column, res rows with no matching trace row drop out when the filter is set.
            // An empty or null ShiftCode skips the filter.
            if (!string.IsNullOrEmpty(model.ShiftCode))
            {
                sql += $" and trace.ShiftType = '{EscapeSql(model.ShiftCode)}'";
            }

            // A null or empty work-order list skips this filter.
            if (model.WorkOrder != null && model.WorkOrder.Any())
            {
                // Joining with "','" and wrapping the result in quotes turns ["A", "B"] into IN
                // ('A','B').
                var workOrder = string.Join("','", model.WorkOrder.Select(w => EscapeSql(w)));
                sql += $" and trace.WorkOrder IN ('{workOrder}')";
            }

            // The outer GROUP BY has to come after every optional WHERE condition, and the "end"
            // closes the "begin" opened at the top of the batch.
            sql += @" group by res.SaleOrder, res.WorkOrder, res.ProductCode, trace.ShiftType, trace.ShiftName, res.LineId, res.LineDesc, trace.visit_total, QcTotal
end";


            using (var mesMode = new mesModel())
            {
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Pass rate per sale order, product and line. Defects still come from 'N60' workstations,
        /// while the visit total counts distinct serials recorded in el_hist at 'HEL' workstations.
        /// Both sides are grouped by line, so the join also matches on LineId. There is no
        /// work-order column, so SaleOrder is the list filter.
        /// </summary>
        public List<object> GetFullInspectionBadMITEVAN(MalDistributionMITEVANModel model)
        {
            // @shift is not declared in the batch; it arrives as a parameter from the dictionary
            // passed below. The shift test applies only to the el_hist visit count, not to the
            // defect count in res. For example, 4 defective serials and 400 counted serials give
            // rate 1 - 4/400 = 0.99.
            var sql = $@"
	begin
	declare @begin DateTime set @begin = '{EscapeSql(model.BeginTime)}' 
	declare @end DateTime set @end = '{EscapeSql(model.EndTime)}' 

	select 
		res.SaleOrder,
		res.ProductCode, 
		--res.ShiftType as ShiftCode,
        -- res.ShiftName,
        res.LineId,
		LineDesc,
		trace.visit_total as VisitTotal,
		SUM(QcTotal) as QcTotal,
		1 - CONVERT(float, SUM(QcTotal)) / CONVERT(float, trace.visit_total) as rate 
	from (
		select ISNULL(wm.sale_order, '') as SaleOrder, wm.product_code as ProductCode, d.serial_nbr,
        dl.line_id LineId,
		dl.descriptions as LineDesc,
	--	dft.shift_type ShiftType,dft.descriptions ShiftName,
		COUNT(distinct(d.serial_nbr)) as QcTotal
		from defects d
		left join assembly_status st
		on st.serial_nbr = d.serial_nbr
		right join wo_mfg wm
		on st.workorder = wm.workorder
		left join config_workstation cw 
		on cw.wks_id = d.wks_id
		left join df_lines dl
		on dl.line_id = cw.line_id
		--left join mes_auth.dbo.df_user du on du.username = d.operator
		--left join mes_main.dbo.df_shift_type dft on du.shift_code = dft.shift_type and dft.active_flag = 1

		where d.wks_id IN (select wks_id from config_workstation where process_code = 'N60') -- 加上时间
		and d.create_date >= @begin and d.create_date <= @end
		group by ISNULL(wm.sale_order, ''),  wm.product_code, dl.line_id, dl.descriptions, d.serial_nbr
		-- ,dft.shift_type,dft.descriptions 
	) res
	-- 通过过站信息反推获取到订单和总数
	left join (
		select ISNULL(wm.sale_order, '') as SaleOrder,
       -- ISNULL(wm.workorder, '') as WorkOrder,
		ISNULL(wm.product_code, '') as ProductCode,
		--dft.shift_type ShiftType,
        --dft.descriptions ShiftName,
		COUNT(distinct(deh.serial_nbr)) as visit_total,
		dl.line_id LineId
		from [mes_level2_iface].[dbo].[el_hist] deh
		left join assembly_status assem 
		on deh.serial_nbr = assem.serial_nbr 
		left join mes_auth.dbo.df_user du on du.username = deh.operator 
        --left join mes_main.dbo.df_shift_type dft on du.shift_code = dft.shift_type and dft.active_flag = 1
		left join config_workstation cw 
		on cw.wks_id = deh.wks_id
		left join df_lines dl
		on dl.line_id = cw.line_id
		right join wo_mfg wm
		on assem.workorder = wm.workorder
		where deh.wks_id IN (select wks_id from config_workstation where process_code = 'HEL') 
		-- and shift_type is not null 
		and deh.wks_visit_date >= @begin and deh.wks_visit_date <= @end
		and (@shift = '' or du.shift_code = @shift)
		group by ISNULL(wm.sale_order, ''),  ISNULL(wm.product_code, ''),dl.line_id
		-- , dft.shift_type, dft.descriptions
		
		
	) trace
	on trace.SaleOrder = res.SaleOrder and trace.ProductCode = res.ProductCode   and trace.LineId = res.LineId
	where 1 = 1
	 
	";

            // A null or empty list skips the filter. Otherwise ["S1", "S2"] becomes IN ('S1','S2')
            // on trace.SaleOrder, which also drops res rows that have no trace match.
            if (model.SaleOrder != null && model.SaleOrder.Any())
            {
                var saleOrder = string.Join("','", model.SaleOrder.Select(s => EscapeSql(s)));
                sql += $" and trace.SaleOrder IN ('{saleOrder}')";
            }

            // Must follow all optional filters and close the begin block.
            sql += @" group by res.SaleOrder,  res.ProductCode, res.LineId, res.LineDesc, trace.visit_total, QcTotal
end";


            // A null ShiftCode is passed as an empty string, so the @shift = '' test holds and no
            // shift filter applies.
            using (var mesMode = new mesModel())
            {
                // A shift code keeps the HEL readings of the operators of that shift; an empty one keeps all.
                return mesMode.DynamicListFromSql(sql, new Dictionary<string, object> { { "@shift", model.ShiftCode ?? "" } }).ToList();
            }
        }

        /// <summary>
        /// 获取全检工位不良明细
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<object> GetDetailDefectMITEVAN(DetailDefectMITEVANModel model)
        {
            // Unlike GetDetailDefect, this keys on sale order instead of work order, limits
            // defects to 'N60' workstations and applies no shift filter. Time bounds are
            // inclusive, and records with a null or empty type description are dropped.
            string sql = $@"
select cdt.defect_type_desc TypeDesc,
	   COUNT(1) TypeNum
	 from mes_main.dbo.defects def
     left join mes_main.dbo.config_defect_type cdt on def.defect_type_id = cdt.defect_type_id and cdt.active_flag = 1
	 left join mes_main.dbo.config_workstation cw on def.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on def.serial_nbr = asData.serial_nbr
	 -- left join mes_auth.dbo.df_user du on def.operator = du.username
	 right join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder
	 where wm.sale_order = '{EscapeSql(model.SaleOrder)}'
     and def.create_date >= '{EscapeSql(model.BeginTime)}' and def.create_date <= '{EscapeSql(model.EndTime)}'
	 and ISNULL(cdt.defect_type_desc, '') <> ''
	 and cw.line_id = '{EscapeSql(model.LineId)}'
	 and def.wks_id IN (select wks_id from config_workstation where process_code = 'N60')
	 -- and du.shift_code = ''
	 Group by cdt.defect_type_desc";

            // The rows are read into the list before mesModel is disposed.
            using (var mesMode = new mesModel())
            {
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }



        /// <summary>
        /// 叠后检不良分布
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<object> GetInspectionAfterLaminationBad(MalDistributionModel model)
        {
            // Same structure as GetFullInspectionBad, but both the defect count and the visit
            // count come from 'N40' workstations. Each defective serial counts once, and each res
            // row pairs with every trace shift row of the same order.
            var sql = $@"
begin
	declare @begin DateTime set @begin = '{EscapeSql(model.BeginTime)}' 
	declare @end DateTime set @end = '{EscapeSql(model.EndTime)}' 

	select 
		res.SaleOrder,
		res.WorkOrder,
		res.ProductCode, 
		ShiftType,
        ShiftName,
		LineId,
		LineDesc,
		trace.visit_total as VisitTotal,
		SUM(QcTotal) as QcTotal,
		1 - CONVERT(float, SUM(QcTotal)) / CONVERT(float, trace.visit_total) as rate 
	from (
		select ISNULL(wm.sale_order, '') as SaleOrder,
		       wm.workorder as WorkOrder,
			   wm.product_code as ProductCode,
			   d.serial_nbr,
			   dl.line_id LineId,
			   dl.descriptions as LineDesc,
			   COUNT(distinct(d.serial_nbr)) as QcTotal
		from defects d
		left join assembly_status st
		on st.serial_nbr = d.serial_nbr
		right join wo_mfg wm
		on st.workorder = wm.workorder
		left join config_workstation cw 
		on cw.wks_id = d.wks_id
		left join df_lines dl
		on dl.line_id = cw.line_id
		where d.wks_id IN (select wks_id from config_workstation where process_code = 'N40') -- 加上时间
		and d.create_date >= @begin and d.create_date <= @end
		group by ISNULL(wm.sale_order, ''), wm.workorder, wm.product_code, dl.line_id, dl.descriptions, d.serial_nbr
	) res
	-- 通过过站信息反推获取到订单和总数
	left join (
		select ISNULL(wm.sale_order, '') as SaleOrder,
               ISNULL(wm.workorder, '') as WorkOrder,
		       ISNULL(wm.product_code, '') as ProductCode,
			   twv.shift_type ShiftType,
			   dft.descriptions ShiftName,
			   COUNT(distinct(twv.serial_nbr)) as visit_total 
	    from trace_workstation_visit twv
		left join assembly_status assem 
		on twv.serial_nbr = assem.serial_nbr
		left join mes_main.dbo.df_shift_type dft on twv.shift_type = dft.shift_type and dft.active_flag = 1
		right join wo_mfg wm
		on assem.workorder = wm.workorder
		where twv.wks_id IN (select wks_id from config_workstation where process_code = 'N40') -- 加上时间区间
		and twv.wks_visit_date >= @begin and twv.wks_visit_date <= @end
		group by ISNULL(wm.sale_order, ''), ISNULL(wm.workorder, ''), ISNULL(wm.product_code, ''), twv.shift_type, dft.descriptions
	) trace
	on trace.SaleOrder = res.SaleOrder and trace.ProductCode = res.ProductCode and trace.WorkOrder = res.WorkOrder
	where 1 = 1";

            // Compared with trace.ShiftType as a quoted string; an empty or null ShiftCode keeps
            // all shifts.
            if (!string.IsNullOrEmpty(model.ShiftCode))
            {
                sql += $" and trace.ShiftType = '{EscapeSql(model.ShiftCode)}'";
            }

            // A null or empty list skips this filter; otherwise the escaped values are quoted and
            // comma-joined into an IN list.
            if (model.WorkOrder != null && model.WorkOrder.Any())
            {
                var workOrder = string.Join("','", model.WorkOrder.Select(w => EscapeSql(w)));
                sql += $" and trace.WorkOrder IN ('{workOrder}')";
            }

            // Appended after every optional filter so the grouping closes the statement, and "end"
            // closes the batch.
            sql += @" group by res.SaleOrder, res.WorkOrder, res.ProductCode, trace.ShiftType, trace.ShiftName, res.LineId, res.LineDesc, trace.visit_total, QcTotal
end";

            using (var mesMode = new mesModel())
            {
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// EL表漏检不良
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<object> GetElBad(MalDistributionModel model)
        {
            // The process code comes from the request as @processCode, and visit totals come from
            // mes_level2_iface.dbo.el. Each defect and each el reading gets a shift by matching
            // its time against df_shift_type windows. CONVERT style 111 gives a yyyy/mm/dd string,
            // to which shift_time or end_time is appended. When is_nextday is 0 the window falls
            // within one day. When it is 1, either the start moves back a day (for times after
            // midnight) or the end moves forward a day (for times before midnight). For example, a
            // 20:00–08:00 shift covers 02:00. The join also matches shift type and name, so
            // defects and visits are paired per shift.
            var sql = $@"
begin
	declare @begin DateTime set @begin = '{EscapeSql(model.BeginTime)}' 
	declare @end DateTime set @end = '{EscapeSql(model.EndTime)}' 
	declare @processCode nvarchar(50) set @processCode = '{EscapeSql(model.ProcessCode)}' 

	                select  res.SaleOrder, res.WorkOrder, res.ProductCode,  ShiftType, ShiftName, LineId, LineDesc, trace.visit_total as VisitTotal, SUM(QcTotal) as QcTotal, 1 - CONVERT(float, SUM(QcTotal)) / CONVERT(float, trace.visit_total) as rate 
	  from (
	SELECT ISNULL( wm.sale_order, '' ) AS SaleOrder, wm.workorder AS WorkOrder, wm.product_code AS ProductCode, d.serial_nbr, dl.line_id LineId, dl.descriptions AS LineDesc,
		COUNT ( DISTINCT ( d.serial_nbr )) AS QcTotal ,dst.shift_type, dst.descriptions
	FROM defects d
		LEFT JOIN assembly_status st ON st.serial_nbr = d.serial_nbr
		RIGHT JOIN wo_mfg wm ON st.workorder = wm.workorder
		LEFT JOIN config_workstation cw ON cw.wks_id = d.wks_id
		LEFT JOIN df_lines dl ON dl.line_id = cw.line_id 
				left join mes_main.dbo.df_shift_type dst  on dst.active_flag = 1 and (dst.is_nextday = 0 and dst.active_flag = 1  and CONVERT(varchar(100), d.create_date, 111) + ' ' + dst.shift_time <= d.create_date and CONVERT(varchar(100),d.create_date, 111) + ' ' + dst.end_time > d.create_date) or ((dst.is_nextday = 1  and dst.active_flag = 1  and CONVERT(varchar(100), DATEADD(DAY, -CAST(dst.is_nextday as int), d.create_date), 111) + ' ' + dst.shift_time <= d.create_date and CONVERT(varchar(100), d.create_date, 111) + ' ' + dst.end_time > d.create_date) or (dst.is_nextday = 1  and dst.active_flag = 1  and CONVERT(varchar(100), d.create_date, 111) + ' ' + dst.shift_time <= d.create_date and CONVERT(varchar(100), DATEADD(DAY, CAST(dst.is_nextday as int), d.create_date), 111) + ' ' + dst.end_time > d.create_date))
	WHERE d.wks_id IN ( SELECT wks_id FROM config_workstation WHERE process_code = @processCode )  AND d.create_date >= @BEGIN AND d.create_date <= @END 
		GROUP BY ISNULL( wm.sale_order, '' ), wm.workorder, wm.product_code, dl.line_id, dl.descriptions, d.serial_nbr, dst.shift_type, dst.descriptions
	                ) res
	                -- 通过EL表反推获取到订单和总数
	                left join (
		                select ISNULL(wm.sale_order, '') as SaleOrder, ISNULL(wm.workorder, '') as WorkOrder, ISNULL(wm.product_code, '') as ProductCode,  dst.shift_type ShiftType, dst.descriptions ShiftName, ISNULL(COUNT(distinct(el.serial_nbr)), 0) as visit_total
		                from mes_level2_iface.dbo.el el
		                left join assembly_status assem  on el.serial_nbr = assem.serial_nbr
						        left join mes_main.dbo.df_shift_type dst  on dst.active_flag = 1 and (dst.is_nextday = 0 and dst.active_flag = 1  and CONVERT(varchar(100), el.wks_visit_date, 111) + ' ' + dst.shift_time <= el.wks_visit_date and CONVERT(varchar(100), el.wks_visit_date, 111) + ' ' + dst.end_time > el.wks_visit_date) or ((dst.is_nextday = 1  and dst.active_flag = 1  and CONVERT(varchar(100), DATEADD(DAY, -CAST(dst.is_nextday as int), el.wks_visit_date), 111) + ' ' + dst.shift_time <= el.wks_visit_date and CONVERT(varchar(100), el.wks_visit_date, 111) + ' ' + dst.end_time > el.wks_visit_date) or (dst.is_nextday = 1  and dst.active_flag = 1  and CONVERT(varchar(100), el.wks_visit_date, 111) + ' ' + dst.shift_time <= el.wks_visit_date and CONVERT(varchar(100), DATEADD(DAY, CAST(dst.is_nextday as int), el.wks_visit_date), 111) + ' ' + dst.end_time > el.wks_visit_date))

		                right join wo_mfg wm
		                on assem.workorder = wm.workorder
		                where el.wks_id in (select wks_id from config_workstation where process_code = @processCode)
		                and el.wks_visit_date >= @begin and el.wks_visit_date <= @end
		                group by ISNULL(wm.sale_order, ''), ISNULL(wm.workorder, ''), ISNULL(wm.product_code, ''), dst.shift_type, dst.descriptions
	                ) trace
	                on trace.SaleOrder = res.SaleOrder and trace.ProductCode = res.ProductCode and trace.WorkOrder = res.WorkOrder and trace.ShiftType = res.shift_type and trace.ShiftName = res.descriptions
					where 1 = 1";
            // ShiftCode is compared with trace.ShiftType, the shift found from the reading time.
            // An empty or null ShiftCode keeps all shifts.
            if (!string.IsNullOrEmpty(model.ShiftCode))
            {
                sql += $" and trace.ShiftType = '{EscapeSql(model.ShiftCode)}'";
            }

            // A null or empty list skips this filter; ["A", "B"] becomes IN ('A','B') on
            // trace.WorkOrder.
            if (model.WorkOrder != null && model.WorkOrder.Any())
            {
                var workOrder = string.Join("','", model.WorkOrder.Select(w => EscapeSql(w)));
                sql += $" and trace.WorkOrder IN ('{workOrder}')";
            }

            // Must stay after every optional filter; "end" closes the batch opened with "begin".
            sql += @" group by res.SaleOrder, res.WorkOrder, res.ProductCode, trace.ShiftType, trace.ShiftName, res.LineId, res.LineDesc, trace.visit_total, QcTotal
end";

            // The rows are read into the list before mesModel is disposed.
            using (var mesMode = new mesModel())
            {
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 工位降级
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<object> GetDowngrade(MalDistributionModel model)
        {
            // Builds the same query logic as GetFullInspectionBad: defects and visits are both
            // counted at 'N60' workstations, each defective serial counts once, and the rate is 1
            // minus defective serials over visited serials for the order and shift.
            var sql = $@"
begin
	declare @begin DateTime set @begin = '{EscapeSql(model.BeginTime)}' 
	declare @end DateTime set @end = '{EscapeSql(model.EndTime)}' 

	select 
		res.SaleOrder,
		res.WorkOrder,
		res.ProductCode, 
		ShiftType,
        ShiftName,
		LineId,
		LineDesc,
		trace.visit_total as VisitTotal,
		SUM(QcTotal) as QcTotal,
		1 - CONVERT(float, SUM(QcTotal)) / CONVERT(float, trace.visit_total) as rate 
	from (
		select ISNULL(wm.sale_order, '') as SaleOrder, wm.workorder as WorkOrder, wm.product_code as ProductCode, d.serial_nbr,
		dl.line_id LineId,
		dl.descriptions as LineDesc,
		COUNT(distinct(d.serial_nbr)) as QcTotal
		from defects d
		left join assembly_status st
		on st.serial_nbr = d.serial_nbr
		right join wo_mfg wm
		on st.workorder = wm.workorder
		left join config_workstation cw 
		on cw.wks_id = d.wks_id
		left join df_lines dl
		on dl.line_id = cw.line_id
		where d.wks_id IN (select wks_id from config_workstation where process_code = 'N60') -- 加上时间
		and d.create_date >= @begin and d.create_date <= @end
		group by ISNULL(wm.sale_order, ''), wm.workorder, wm.product_code, dl.line_id, dl.descriptions, d.serial_nbr
	) res
	-- 通过过站信息反推获取到订单和总数
	left join (
		select ISNULL(wm.sale_order, '') as SaleOrder,
		ISNULL(wm.workorder, '') as WorkOrder,
		ISNULL(wm.product_code, '') as ProductCode,
		twv.shift_type ShiftType,
        dft.descriptions ShiftName,
		COUNT(distinct(twv.serial_nbr)) as visit_total 
		from trace_workstation_visit twv
		left join assembly_status assem 
		on twv.serial_nbr = assem.serial_nbr
        left join mes_main.dbo.df_shift_type dft on twv.shift_type = dft.shift_type and dft.active_flag = 1
		right join wo_mfg wm
		on assem.workorder = wm.workorder
		where twv.wks_id IN (select wks_id from config_workstation where process_code = 'N60') -- 加上时间区间
		and twv.wks_visit_date >= @begin and twv.wks_visit_date <= @end
		group by ISNULL(wm.sale_order, ''), ISNULL(wm.workorder, ''), ISNULL(wm.product_code, ''), twv.shift_type, dft.descriptions
	) trace
	on trace.SaleOrder = res.SaleOrder and trace.ProductCode = res.ProductCode and trace.WorkOrder = res.WorkOrder
	where 1 = 1";

            // Compared as a quoted string with trace.ShiftType; an empty or null ShiftCode keeps
            // all shifts.
            if (!string.IsNullOrEmpty(model.ShiftCode))
            {
                sql += $" and trace.ShiftType = '{EscapeSql(model.ShiftCode)}'";
            }

            // A null or empty list skips this filter; otherwise the escaped work orders form a
            // quoted IN list.
            if (model.WorkOrder != null && model.WorkOrder.Any())
            {
                var workOrder = string.Join("','", model.WorkOrder.Select(w => EscapeSql(w)));
                sql += $" and trace.WorkOrder IN ('{workOrder}')";
            }

            // Appended after every optional filter, closing the statement and the begin block.
            sql += @" group by res.SaleOrder, res.WorkOrder, res.ProductCode, trace.ShiftType, trace.ShiftName, res.LineId, res.LineDesc, trace.visit_total, QcTotal
end";

            // The rows are read into the list before mesModel is disposed.
            using (var mesMode = new mesModel())
            {
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }
    }
}
