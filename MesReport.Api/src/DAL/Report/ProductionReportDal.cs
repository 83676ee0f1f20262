/*
 * Builds report queries for the MES database as T-SQL text and returns their rows as dynamic
 * objects. Each public method turns its filter arguments into " and ..." fragments, passes text
 * values through EscapeSql (or EscapeSqlList for a quoted list), splices the fragments into a
 * fixed query after a "where 1=1" anchor, and runs the query on a new mesModel that is created and
 * disposed inside the call. The reports cover per-process and per-workstation unit counts, the
 * number of units whose next step is a process, finished modules by grade and pack month, welding
 * and layup times per module, raw-material batch and lot balances, and daily output per process
 * and shift. These methods use no fields, so each call is independent of the others.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using One.MesReport.Web;

namespace Warehouse.DAL.Report
{
    public partial class ProductionReportDal
    {
        /// <summary>
        /// Doubles every single quote so the value stays inside one quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null stays null, and string concatenation then inserts it as empty
        /// text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Expects items already joined with quote-comma-quote separators and no outer quotes, as
        /// the caller wraps the result in IN ('...'). It splits on a quote, optional spaces, a
        /// comma, optional spaces and a quote, escapes each item, and rejoins with "','". Example:
        /// A1' , 'B'2 splits into A1 and B'2, which become A1','B''2. Input with no separator is
        /// treated as a single item. A null argument would make Regex.Split throw, so callers check
        /// for blank input first.
        /// </summary>
        private static string EscapeSqlList(string joined)
        {
            return string.Join("','", Regex.Split(joined, @"'\s*,\s*'").Select(EscapeSql));
        }

        /// <summary>
        /// 设备查看
        /// </summary>
        /// <param name="StartDateTime">开始时间</param>
        /// <param name="EndDateTime">结束时间</param>
        /// <param name="WorkShop">车间</param>
        /// <param name="station">工序</param>
        /// <param name="workorder">工单基</param>
        /// <param name="saleorder">销售订单</param>
        /// <param name="worktime">班次</param>
        /// <returns></returns>
        public List<object> StationNbrAndGoing(string StartDateTime, string EndDateTime, string WorkShop, string workorder, string station,string saleorder,string worktime,string workclass)
        {
            using (var conn = new mesModel())
            {
                var sql = string.Empty;
                var sqlSum = string.Empty;
                // Row "a" holds the latest visit date for each serial, workstation, shift and
                // operator group, so the date range tests that latest date. Example: visits at
                // 08:00 and 09:00 in the same group give 09:00, and an end bound of 08:30 drops
                // the whole group.
                if (!string.IsNullOrEmpty(StartDateTime))
                {
                    sqlSum = sqlSum + " and a.wks_visit_date >= '" + EscapeSql(StartDateTime) + "'  ";
                }
                if (!string.IsNullOrEmpty(EndDateTime))
                {
                    sqlSum = sqlSum + " and a.wks_visit_date <= '" + EscapeSql(EndDateTime) + "' ";
                }
                if (!string.IsNullOrEmpty(WorkShop))
                {
                    // Fragments that start with "and" and no space rely on the trailing spaces
                    // left by the previous fragment or by "where 1=1  ".
                    sqlSum = sqlSum + "and b.area_code = '" + EscapeSql(WorkShop) + "'    ";
                }
                if (!string.IsNullOrEmpty(station))
                {
                    sqlSum = sqlSum + "and d.process_code = '" + EscapeSql(station) + "'   ";
                }
                if (!string.IsNullOrEmpty(workorder))
                {
                    sqlSum = sqlSum + " and f.workorder =  '" + EscapeSql(workorder) + "'    ";
                }
                if (!string.IsNullOrEmpty(saleorder))
                {
                    sqlSum = sqlSum + " and f.sale_order = '" + EscapeSql(saleorder) + "'    ";
                }
                if (!string.IsNullOrEmpty(worktime))
                {
                    sqlSum = sqlSum + " and a.shift_type = '" + EscapeSql(worktime) + "'    ";
                }
                if (!string.IsNullOrEmpty(workclass))
                {
                    sqlSum = sqlSum + " and us.shift_code  = '" + EscapeSql(workclass) + "'";
                }

                // The same filter text goes into both subqueries, so every alias it uses (a, b, d,
                // f, us) must exist in each. In FA, d is df_processes; in FB, d is config_process
                // for the unit's current process. FA counts distinct serials per process, area,
                // shift and class as station_nbr. In FB, g is the process whose process_idx is one
                // above the current one in the product's process group, so ZZZD is the unit's next
                // process. going_nbr counts the units whose next process is that step. Rows sort
                // by the last two characters of the process code, e.g. M10 sorts by 10.
                sql = @"select FA.process_code,FA.descriptions,FA.workshop,FA.shift_name,FA.classname,FA.station_nbr,FB.going_nbr from
(
	SELECT  
			e.descriptions as workshop,
			e.area_code,
			b.process_code ,
			d.descriptions,		
            sh.descriptions classname,	
			shift.descriptions shift_name,
			COUNT(distinct a.serial_nbr)as station_nbr
            FROM (select distinct serial_nbr,operator,wks_id,shift_type,max(wks_visit_date)as wks_visit_date  
            from mes_main.dbo.trace_workstation_visit
            group by serial_nbr,wks_id,shift_type,operator) a
            left join [mes_main].[dbo].[df_shift_type] shift
            on a.shift_type=shift.shift_type
            LEFT join mes_main.dbo.config_workstation b
            on a.wks_id = b.wks_id
            LEFT JOIN mes_main.dbo.assembly_status c
            on a.serial_nbr =c.serial_nbr
            LEFT JOIN mes_main.dbo.df_processes d
            on b.process_code  = d.process_code
            left join mes_main.dbo.df_areas e
            on b.area_code= e.area_code
            LEFT JOIN mes_main.DBO.wo_mfg f
            ON f.workorder = c.workorder
            left join [mes_auth].[dbo].[df_user] us
            on us.username = a.operator
            left join [mes_main].[dbo].[df_shift_type] sh
            on us.shift_code=sh.shift_type
            where 1=1  " + sqlSum + @"   
            group by b.process_code,b.area_code,d.descriptions,e.descriptions,e.area_code,shift.descriptions,sh.descriptions
            --order by RIGHT(b.process_code,2)
)FA	
LEFT JOIN 
(
		select COUNT(zzsl.serial_nbr) as going_nbr,zzsl.ZZZD,zzsl.area_code from
		 (
				select a.serial_nbr,MAX(a.wks_visit_date) as wks_visit_date,max(g.process_code) AS ZZZD,b.area_code
					from  (select serial_nbr,MAX(wks_visit_date) as wks_visit_date,shift_type,operator
					from mes_main.dbo.trace_workstation_visit
					group by serial_nbr,shift_type,operator) a
					left join mes_main.dbo.trace_workstation_visit h
					on a.serial_nbr = h.serial_nbr and a.wks_visit_date = h.wks_visit_date
                    --left join [mes_main].[dbo].[df_shift_type] time
                   -- on a.shift_type=time.shift_type
					left join mes_main.dbo.assembly_status e
					on a.serial_nbr = e.serial_nbr 
					left join mes_main.dbo.config_products c
					on e.product_code = c.product_code
					left join mes_main.dbo.config_workstation b
					on h.wks_id = b.wks_id
					left join mes_main.dbo.config_process d
					on c.process_group_id = d.process_group_id
					and e.process_code = d.process_code
					left join mes_main.dbo.config_process g
					on c.process_group_id = g.process_group_id
					and g.process_idx-1 = d.process_idx
					LEFT JOIN mes_main.DBO.wo_mfg f
					ON f.workorder = e.workorder
                    left join [mes_auth].[dbo].[df_user] us
                    on us.username = a.operator
                    left join [mes_main].[dbo].[df_shift_type] sh
                    on us.shift_code=sh.shift_type
					where 1=1  " + sqlSum + @"
					group by a.serial_nbr,b.area_code
		 )zzsl
		 group by  zzsl.ZZZD,zzsl.area_code      
)FB	
ON FA.process_code = FB.ZZZD and FA.area_code = FB.area_code
order by RIGHT(FA.process_code,2)		";
                // Each row is one FA group. going_nbr is null when no unit is heading to that
                // process in that area, because FB is left-joined.
                return conn.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 设备查看
        /// </summary>
        /// <param name="StartDateTime">开始时间</param>
        /// <param name="EndDateTime">结束时间</param>
        /// <param name="WorkShop">车间</param>
        /// <param name="station">工序</param>
        /// <param name="workorder">工单基</param>
        /// <param name="saleorder">销售订单</param>
        /// <param name="worktime">班次</param>
        /// <returns></returns>
        public List<object> StationNbrAndGoingtest(string StartDateTime, string EndDateTime, string WorkShop, string station, string wks_id, string workorder, string saleorder, string worktime, string workclass)
        {
            using (var conn = new mesModel())
            {
                var sql = string.Empty;
                var sqlSum = string.Empty;
                if (!string.IsNullOrEmpty(StartDateTime))
                {
                    sqlSum = sqlSum + " and a.wks_visit_date >= '" + EscapeSql(StartDateTime) + "'  ";
                }
                if (!string.IsNullOrEmpty(EndDateTime))
                {
                    sqlSum = sqlSum + " and a.wks_visit_date <= '" + EscapeSql(EndDateTime) + "' ";
                }
                if (!string.IsNullOrEmpty(WorkShop))
                {
                    sqlSum = sqlSum + "and b.area_code = '" + EscapeSql(WorkShop) + "'    ";
                }
                if (!string.IsNullOrEmpty(station))
                {
                    sqlSum = sqlSum + "and b.process_code = '" + EscapeSql(station) + "'   ";
                }
                // Unlike StationNbrAndGoing, this overload can filter by workstation id, and it
                // filters the work order on assembly_status (c) rather than wo_mfg (f).
                if (!string.IsNullOrEmpty(wks_id))
                {
                    sqlSum = sqlSum + "and b.wks_id = '" + EscapeSql(wks_id) + "'   ";
                }
                if (!string.IsNullOrEmpty(workorder))
                {
                    sqlSum = sqlSum + " and c.workorder =  '" + EscapeSql(workorder) + "'    ";
                }
                if (!string.IsNullOrEmpty(saleorder))
                {
                    sqlSum = sqlSum + " and f.sale_order = '" + EscapeSql(saleorder) + "'    ";
                }
                if (!string.IsNullOrEmpty(worktime))
                {
                    sqlSum = sqlSum + " and a.shift_type = '" + EscapeSql(worktime) + "'    ";
                }
                if (!string.IsNullOrEmpty(workclass))
                {
                    sqlSum = sqlSum + " and us.shift_code  = '" + EscapeSql(workclass) + "'";
                }
                // A null or empty station passes this check, so the query runs for all processes.
                if (station != "QEL" && station != "HEL" && station != "IV")
                {
                    // Rows are grouped per workstation as well as per process, area, shift and
                    // class. wke_nbr is the number of distinct serials at that workstation.
                    // station_nbr adds up the wke_nbr values of every row with the same process
                    // code, across workstations, areas and shifts. Example: M10 rows with 5 and 3
                    // serials both show station_nbr 8. A serial seen at two workstations of the
                    // same process is counted in each. going_nbr counts joined rows where the
                    // unit's current process equals the workstation's process; it does not count
                    // distinct serials.
                    sql = @"SELECT
 e.descriptions as workshop,
				b.process_code ,
					d.descriptions,
					b.wks_desc,	
                    shift.descriptions shift_name,
					sh.descriptions classname,
--COUNT( a.serial_nbr)over( PARTITION BY a.wks_id) as wks_nbr,			
COUNT(distinct a.serial_nbr) as wke_nbr ,
sum(COUNT(distinct a.serial_nbr))over(PARTITION BY b.process_code)as station_nbr ,
count( case when c.process_code = b.process_code then 1 end) as going_nbr
            FROM(select distinct serial_nbr, wks_id,shift_type,max(wks_visit_date) as wks_visit_date,operator
            from mes_main.dbo.trace_workstation_visit
            group by serial_nbr, wks_id,shift_type,operator) a
            left join [mes_main].[dbo].[df_shift_type] shift
            on a.shift_type=shift.shift_type
             LEFT join mes_main.dbo.config_workstation b
            on a.wks_id = b.wks_id
            LEFT JOIN mes_main.dbo.assembly_status c
            on a.serial_nbr = c.serial_nbr
            LEFT JOIN mes_main.dbo.df_processes d
            on b.process_code = d.process_code
            left join mes_main.dbo.df_areas e
            on b.area_code = e.area_code
            LEFT JOIN mes_main.DBO.wo_mfg f
            ON f.workorder = c.workorder
            left join [mes_auth].[dbo].[df_user] us
            on us.username = a.operator
            left join [mes_main].[dbo].[df_shift_type] sh
            on us.shift_code=sh.shift_type
            where 1 = 1 " + sqlSum + @"
            group by b.process_code,b.area_code,d.descriptions,e.descriptions,sh.descriptions,shift.descriptions
            ,a.wks_id,b.wks_desc
            ";
                }
                // QEL, HEL and IV build no query here, so they give no rows.
                if (string.IsNullOrEmpty(sql)) return new List<object>();
                return conn.DynamicListFromSql(sql, null).ToList();
            }
        }


        /// <summary>
        /// 设备查看
        /// </summary>
        /// <param name="StartDateTime">开始时间</param>
        /// <param name="EndDateTime">结束时间</param>
        /// <param name="WorkShop">车间</param>
        /// <param name="station">工序</param>
        /// <param name="workorder">工单基</param>
        /// <param name="saleorder">销售订单</param>
        /// <param name="worktime">班次</param>
        /// <returns></returns>
        public List<object> StationNbrAndGoingtest(string StartDateTime, string EndDateTime, string WorkShop, string station, string workorder, string saleorder, string worktime)
        {
            using (var conn = new mesModel())
            {
                // This overload has no workclass or wks_id filter and joins no user or shift-name
                // tables, so its rows carry wks_id instead of shift and class names.
                var sql = string.Empty;
                var sqlSum = string.Empty;
                if (!string.IsNullOrEmpty(StartDateTime))
                {
                    sqlSum = sqlSum + " and a.wks_visit_date >= '" + EscapeSql(StartDateTime) + "'  ";
                }
                if (!string.IsNullOrEmpty(EndDateTime))
                {
                    sqlSum = sqlSum + " and a.wks_visit_date <= '" + EscapeSql(EndDateTime) + "' ";
                }
                if (!string.IsNullOrEmpty(WorkShop))
                {
                    sqlSum = sqlSum + "and b.area_code = '" + EscapeSql(WorkShop) + "'    ";
                }
                if (!string.IsNullOrEmpty(station))
                {
                    sqlSum = sqlSum + "and b.process_code = '" + EscapeSql(station) + "'   ";
                }
                if (!string.IsNullOrEmpty(workorder))
                {
                    sqlSum = sqlSum + " and c.workorder =  '" + EscapeSql(workorder) + "'    ";
                }
                if (!string.IsNullOrEmpty(saleorder))
                {
                    sqlSum = sqlSum + " and f.sale_order = '" + EscapeSql(saleorder) + "'    ";
                }
                if (!string.IsNullOrEmpty(worktime))
                {
                    sqlSum = sqlSum + " and a.shift_type = '" + EscapeSql(worktime) + "'    ";
                }
                // The inner select does not group by operator, so a serial has one row per
                // workstation and shift. Otherwise the counts follow the nine-argument overload:
                // wke_nbr per workstation, station_nbr summed per process code, and going_nbr
                // counting rows whose current process matches.
                sql = @"SELECT
 e.descriptions as workshop,
				b.process_code ,
					d.descriptions,
					a.wks_id,
                    b.wks_desc,
--COUNT( a.serial_nbr)over( PARTITION BY a.wks_id) as wks_nbr,			
COUNT(distinct a.serial_nbr) as wke_nbr ,
sum(COUNT(distinct a.serial_nbr))over(PARTITION BY b.process_code)as station_nbr ,
count( case when c.process_code = b.process_code then 1 end) as going_nbr
            FROM(select distinct serial_nbr, wks_id,shift_type,max(wks_visit_date) as wks_visit_date
            from mes_main.dbo.trace_workstation_visit
            group by serial_nbr, wks_id,shift_type) a
             LEFT join mes_main.dbo.config_workstation b
            on a.wks_id = b.wks_id
            LEFT JOIN mes_main.dbo.assembly_status c
            on a.serial_nbr = c.serial_nbr
            LEFT JOIN mes_main.dbo.df_processes d
            on b.process_code = d.process_code
            left join mes_main.dbo.df_areas e
            on b.area_code = e.area_code
            LEFT JOIN mes_main.DBO.wo_mfg f
            ON f.workorder = c.workorder
            where 1 = 1 " + sqlSum + @"
            group by b.process_code,b.area_code,d.descriptions,e.descriptions
            ,a.wks_id,b.wks_desc
            ";
                return conn.DynamicListFromSql(sql, null).ToList();
            }
        }



        /// <summary>
        /// 成品组件打印
        /// </summary>
        /// <param name="WorkOrder">工单号</param>
        /// <param name="PalletNbr">物料托</param>
        /// <param name="BeginTime">托盘生成时间</param>
        /// <returns></returns>
        public List<dynamic> GetFinishedComponent(string WorkOrder, string PalletNbr, string BeginTime)
        {
            using (var conn = new mesModel())
            {
                // whereSql1 filters units inside the inner query. whereSql2 filters the derived
                // rows after pallet and pack-month columns exist, so pack_date can be compared
                // against its formatted text.
                var whereSql1 = string.Empty;
                var whereSql2 = string.Empty;
                if (!string.IsNullOrEmpty(WorkOrder))
                {
                    // The whole value is escaped as one literal, so text containing
                    // quote-separated items matches as a single string, not as a list.
                    whereSql1 = whereSql1 + " and  c.workorder in ('" + EscapeSql(WorkOrder) + "')";
                }
                if (!string.IsNullOrEmpty(PalletNbr))
                {
                    whereSql2 = whereSql2 + " and gro.pallet_nbr in ('" + EscapeSql(PalletNbr) + "')";
                }
                if (!string.IsNullOrEmpty(BeginTime))
                {
                    // pack_date is CONVERT style 120 cut to seven characters (yyyy-mm), so
                    // BeginTime must be given as a year-month in that form to match.
                    whereSql2 = whereSql2 + " and gro.pack_date ='" + EscapeSql(BeginTime) + "'";
                }
                // Units without a pallet are dropped. Grouping leaves out pallet_nbr, so cell_qty
                // adds up the units of all pallets that share an order, grade, product, work order
                // and pack month. Results are ordered by work order and then power grade.
                var sql = @"select gro.sale_order, gro.source_desc, gro.power_grade, gro.mod_spec_desc as family_code
	, gro.product_code, gro.final_grade
	, gro.current_grade, count(*) cell_qty,gro.workorder,gro.pack_date
from (
    select distinct 
        c.serial_nbr, c.workorder,d.sale_order, e.customer as source_desc, pallet.power_grade, g.mod_spec_desc, c.product_code,c.pallet_nbr,
		pallet.final_grade, c.module_color, pallet.current_grade,
        CONVERT(varchar(7), pallet.pack_date, 120) as pack_date
    from mes_main.dbo.assembly_status c
    left join mes_main.dbo.new_workorder_info d 
	on c.workorder = d.workorder 
    left join mes_main.dbo.wo_mfg e 
	on e.workorder = c.workorder
    left join [mes_main].[dbo].[pack_pallets] pallet 
	on pallet.pallet_nbr = c.pallet_nbr
    left join mes_main.dbo.orderdata f 
	on f.saleorder = e.sale_order
    left join mes_main.dbo.config_products g 
	on c.product_code = g.product_code
    where 1=1 " + whereSql1 + ") gro where gro.pallet_nbr is not null" + whereSql2 + @"
group by
    gro.sale_order, gro.source_desc, gro.power_grade, gro.mod_spec_desc, 
	gro.product_code,gro.workorder,gro.pack_date,--gro.pallet_nbr,
	gro.final_grade, gro.current_grade
order by gro.workorder,gro.power_grade";
                return conn.DynamicListFromSql(sql, null).ToList();
            }
        }


        /// <summary>
        /// 组件虚拟id打印
        /// </summary>
        /// <param name="request">查询条件</param>
        /// <param name="joinIds">组件序列号</param>
        /// <returns></returns>
        public List<object> getComponentVirtualId(VirtualIdGetRequest request, string joinIds)
        {
            // whereSql2 is copied into both the welding (M10) and layup (M15) visit subqueries so
            // they only read the requested serials. whereSql filters the final joined rows.
            var whereSql = "";
            var whereSql2 = "";
            if (!string.IsNullOrWhiteSpace(joinIds))
            { 
                var idList = EscapeSqlList(joinIds);
                whereSql = whereSql + " AND A.serial_nbr IN ('" + idList + "')";
                whereSql2 = whereSql2 + " AND a.serial_nbr in ('" + idList + "')";
            }
            // request must not be null, since its properties are read directly. WorkShop is
            // matched against the area of the unit's work order.
            if (!string.IsNullOrWhiteSpace(request.WorkShop))
            {
                whereSql = whereSql + " and A.area_code = '" + EscapeSql(request.WorkShop) + "'";
            }
            if (!string.IsNullOrWhiteSpace(request.Online))
            {
                // Filters on J columns sit in the outer WHERE, so setting Online or the time range
                // also drops modules that have no M15 visit.
                whereSql = whereSql + " and J.line_id = '" + EscapeSql(request.Online) + "'";
            }
            if (!string.IsNullOrWhiteSpace(request.WorkOrder))
            {
                whereSql = whereSql + " and A.workorder = '" + EscapeSql(request.WorkOrder) + "'";
            }
            // The range applies only when both bounds are given, and the end bound is excluded.
            // layer_time is text in yyyy-mm-dd hh:mi:ss form, so the bounds are compared as
            // strings and need that same layout.
            if (!string.IsNullOrEmpty(request.BeginTime) && !string.IsNullOrEmpty(request.EndTime))
            {
                whereSql = whereSql + " and J.layer_time >= '" + EscapeSql(request.BeginTime) + "'";
                whereSql = whereSql + " and J.layer_time < '" + EscapeSql(request.EndTime) + "'";
            }
            // A module with several M10 or M15 visits produces one row for each pairing of those
            // visits. zr21000 comes from compose_hist matched on the module's vid.
            string sql = $@"SELECT A.serial_nbr,A.workorder,A.vid,G.welding_time,J.layer_time,J.叠层机台名称,G.焊接机台名称,A.zr21000
from(
 SELECT 
a.serial_nbr,a.vid,c.descriptions,c.area_code,a.workorder,compose.zr21000
 FROM mes_main.dbo.assembly_status a
 LEFT JOIN mes_main.dbo.wo_mfg b 
ON a.workorder=b.workorder
 LEFT JOIN mes_main.dbo.df_areas c 
ON b.area_code=c.area_code
left join [mes_main].[dbo].[config_products] e 
on a.product_code = e.product_code
left join [mes_main].[dbo].[df_serial_status] f 
on a.serial_status = f.serial_status
left join mes_level2_iface.dbo.compose_hist compose
on compose.virtual_id = a.vid
--group by a.pallet_nbr,a.serial_nbr,c.descriptions,a.workorder
 )A
LEFT JOIN (
	SELECT a.serial_nbr,CONVERT(varchar(100),a.wks_visit_date, 120) welding_time,b.wks_id 焊接机台编号,b.wks_desc 焊接机台名称,a.operator 焊接人员编号,wo.nickname 焊接操作人员,c.descriptions 焊接操作班次
	FROM mes_main.dbo.trace_workstation_visit a
	left join [mes_auth].[dbo].[df_user] wo on a.operator=wo.username
	left join mes_main.dbo.assembly_status ass on ass.serial_nbr=a.serial_nbr
	left join [mes_main].[dbo].[wo_mfg] wof on wof.workorder=ass.workorder
	LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id=b.wks_id
	LEFT JOIN mes_main.dbo.df_shift_type c ON a.shift_type=c.shift_type
	WHERE  b.process_code='M10'{whereSql2}
	-- ORDER BY a.wks_visit_date desc
)G ON A.serial_nbr = G.serial_nbr
LEFT JOIN (
	SELECT a.serial_nbr,CONVERT(varchar(100),a.wks_visit_date, 120) layer_time,b.wks_id 叠层机台编号,b.wks_desc 叠层机台名称,a.operator 叠层人员编号,wo.nickname 叠层操作人员,c.descriptions 叠层操作班次,b.line_id
	FROM mes_main.dbo.trace_workstation_visit a
	left join [mes_auth].[dbo].[df_user] wo on a.operator=wo.username
	LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id=b.wks_id
	LEFT JOIN mes_main.dbo.df_shift_type c ON a.shift_type=c.shift_type
	WHERE b.process_code='M15'{whereSql2}
	-- ORDER BY a.wks_visit_date desc
)J ON A.serial_nbr = J.serial_nbr
WHERE 1 = 1{whereSql}";

            // The connection is opened only after the SQL text is complete, and it is disposed
            // once the rows are listed.
            using (var conn = new mesModel())
            {
                return conn.DynamicListFromSql(sql, null).ToList();
            }
        }
        /// <summary>
        /// 获取原材料批次
        /// </summary>
        /// <param name="request">查询原材料批次实体类</param>
        /// <returns></returns>
        public List<object> getBatchOfRawMaterial(BatchofRawMaterialRequest request)
        {
            var whereSql = "";
            if (!string.IsNullOrWhiteSpace(request.WorkOrder))
            {
                whereSql = whereSql + " and bo.workorder = '" + EscapeSql(request.WorkOrder) + "'";
            }
            if (!string.IsNullOrWhiteSpace(request.TypeOfMaterial))
            {
                // LIKE gets the value without added wildcards, so it matches exactly unless the
                // caller puts in % or _.
                whereSql = whereSql + " and cb.part_type_desc like '" + EscapeSql(request.TypeOfMaterial) + "'";
            }
            if (!string.IsNullOrWhiteSpace(request.BeginTime) && !string.IsNullOrWhiteSpace(request.EndTime))
            {
                // BETWEEN includes both ends, and the range applies only when both bounds are
                // non-blank.
                whereSql = whereSql + " and bo.CreateDate between '" + EscapeSql(request.BeginTime) + "' and '" + EscapeSql(request.EndTime) + "'";
            }

            // Grouping by every selected column makes identical rows collapse into one. A batch
            // without lots still appears once, with null lot columns, because of the left join.
            string sql = $@"
            SELECT 
	nwi.sale_order,
	--订单号'
	bo.workorder ,
	-- '工单号'
	cb.part_type_desc,
	--  '物料类别'
	bo.orig_batch_nbr,
	-- 母批号
	bo.originIssue_qty,
	-- 母批总数量
	bo.surplus_qty,
	-- 剩余数量
	bo.CreateDate,
	-- 创建时间
	pml.lot_nbr,
	-- 子批号
	pml.lot_qty,
	-- 子批数量
	pml.lot_qty_remaining,
	-- 子批剩余数量
	pml.create_date
	-- 子批创建时间
	FROM [mes_main].[dbo].[batches_OriginBatches] as bo 
	LEFT JOIN [mes_main].[dbo].[New_WorkOrder_info] as nwi ON bo.workorder = nwi.workorder
	LEFT JOIN [mes_main].[dbo].[config_bom_mfg] as cb ON bo.part_type = cb.part_type
	LEFT JOIN [mes_main].[dbo].[pack_material_lot] as pml ON bo.orig_batch_nbr = pml.orig_batch_nbr
	where 1 = 1{whereSql}
	GROUP BY
	nwi.sale_order,
	bo.workorder,
	cb.part_type_desc,
	bo.orig_batch_nbr,
	bo.originIssue_qty,
	bo.surplus_qty,
	bo.CreateDate,
	pml.lot_qty,
	pml.lot_nbr,
	pml.lot_qty_remaining,
	pml.create_date;
";

            using (var conn = new mesModel())
            {
                // The query has no ORDER BY, so the numbering below follows the order in which the
                // database returns rows.
                var list = conn.DynamicListFromSql(sql, null).ToList();
                if (list.Count() > 0)
                {
                    // Each row gets a num member: 1 for the first row, 2 for the second, and so
                    // on.
                    var num = 1;
                    list.ForEach(item =>
                    {
                        ((dynamic)item).num = num;
                        num++;
                    });
                }
                
                return list;
            }
        }
        /// <summary>
        /// 获取产能产出报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<object> GetProductionCapacity(ProductionCapacityModel model)
        {
            // BeginTime, EndTime and AreaCode are always applied; a null value becomes an empty
            // literal. TargetNum is inserted unescaped as a constant column on every row. The
            // active_flag tests sit in the join conditions, so a visit to an inactive shift,
            // workstation or process is kept with null names instead of being dropped. The test on
            // wm.area_code in WHERE drops visits whose unit has no work order row.
            var getSql = $@"
select CONVERT(varchar(100), twv.ClassTime, 111) dateStr,
       dp.descriptions processName,
       dp.process_seq seq,
	   dst.descriptions className,
	   COUNT(DISTINCT(twv.serial_nbr)) totalNum,
	   {model.TargetNum} targetNum

from mes_main.dbo.trace_workstation_visit twv
	 left join mes_main.dbo.df_shift_type dst on twv.shift_type = dst.shift_type and dst.active_flag = 1
	 left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.assembly_status asData on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where twv.ClassTime >= '{EscapeSql(model.BeginTime)}'
	  and twv.ClassTime <= '{EscapeSql(model.EndTime)}'
	  and wm.area_code = '{EscapeSql(model.AreaCode)}'";
            // Rows whose shift or process was nulled by an inactive flag fail these filters, so
            // they drop out once a filter is set.
            if (!string.IsNullOrEmpty(model.ShiftType))
            {
                getSql += @" and dst.shift_type = '" + EscapeSql(model.ShiftType) + "'";
            }
            if(!string.IsNullOrEmpty(model.ProcessCode))
            {
                getSql += @" and dp.process_code = '" + EscapeSql(model.ProcessCode) + "'";
            }
            // Rows are grouped by the ClassTime calendar day in yyyy/mm/dd form (style 111),
            // process and shift. totalNum is the number of distinct serials visited in each group.
            getSql +=$@" 
group by CONVERT(varchar(100), twv.ClassTime, 111),
         dp.descriptions,
		 dp.process_seq,
		 dst.descriptions";


            using (var conn = new mesModel())
            {
                return conn.DynamicListFromSql(getSql, null).ToList();
            }
        }


        public List<object> GetProductionCapacityPack(ProductionCapacityModel model)
        {
            // Counts packed units by pack day instead of by trace visit. Shift and workstation
            // come from the unit's pallet, so the process filter refers to the packing
            // workstation's process.
            var getSql = $@"
select CONVERT(varchar(100), asData.pack_date, 111) dateStr,
       dp.descriptions processName,
       dp.process_seq seq,
	   dst.descriptions className,
	   COUNT(DISTINCT(asData.serial_nbr)) totalNum,
	   {model.TargetNum} targetNum

from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.pack_pallets pp on asData.pallet_nbr = pp.pallet_nbr
	 left join mes_main.dbo.df_shift_type dst on pp.shift_type = dst.shift_type and dst.active_flag = 1
	 left join mes_main.dbo.config_workstation cw on pp.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_processes dp on cw.process_code = dp.process_code and dp.active_flag = 1
	 left join mes_main.dbo.wo_mfg wm on asData.workorder = wm.workorder

where ISNULL(asData.pallet_nbr, '') <> ''
      and asData.pack_date >= '{EscapeSql(model.BeginTime)}'
	  and asData.pack_date <= '{EscapeSql(model.EndTime)}'
	  and wm.area_code = '{EscapeSql(model.AreaCode)}'";
            // As in GetProductionCapacity, these filters are optional and are added after the
            // fixed conditions.
            if (!string.IsNullOrEmpty(model.ShiftType))
            {
                getSql += @" and dst.shift_type = '" + EscapeSql(model.ShiftType) + "'";
            }
            if (!string.IsNullOrEmpty(model.ProcessCode))
            {
                getSql += @" and dp.process_code = '" + EscapeSql(model.ProcessCode) + "'";
            }
            // Rows are grouped by pack_date day (style 111), process and shift. totalNum is the
            // number of distinct packed serials in each group.
            getSql += $@" 
group by CONVERT(varchar(100), asData.pack_date, 111),
         dp.descriptions,
		 dp.process_seq,
		 dst.descriptions";


            using (var conn = new mesModel())
            {
                return conn.DynamicListFromSql(getSql, null).ToList();
            }
        }


    }
}
