/*
 * Builds and runs read-only SQL report queries against the MES databases. They cover a defect
 * listing for serials with defects, tied to each serial's last visit at an M10-process station; a
 * per-shift first-pass rate from HEL and N60 results; the distinct normal power gears seen at IV
 * test; and IV counts and power grouped by line, shift and cell attributes. Each public method
 * adds optional filters from its model to a fixed query text, passing values through EscapeSql or
 * EscapeSqlList. It then opens its own mesModel and returns DynamicListFromSql's rows as a list.
 * The methods share no state and need no call order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Warehouse.Models.ReportModel;
namespace Warehouse.DAL.Report
{
    public partial class RateDal
    {
        /// <summary>
        /// 串焊机瑕疵明细（统计N工站第一段不良）
        /// </summary>
        public List<object> GetDefectDetailTN(DefectDetailModel model, string snList, string palletList)
        {
            // The innermost query selects distinct serials that have defect rows. For each of
            // them, the middle query keeps the largest aiid among its visits to M10-process
            // stations, and that visit row supplies the hj* columns: station, visit time, operator
            // nickname and the operator's shift description. retime gathers every MEND qc_visit
            // date of the serial into one string built from comma-prefixed pieces.
            // STUFF(...,1,1,'') drops the first character, so ",A,B" becomes "A,B".
            string sql = @"
                 select  x.serial_nbr, w.wks_desc hjwks, t.wks_visit_date hjtime, u.nickname hjname, s.descriptions hjdesc,a.serial_nbr, a.pallet_nbr, a.power_grade, a.current_grade, a.workorder, a.el_grade, a.exterior_grade, a.final_grade,
               b.defect_position,CONVERT(VARCHAR(100), b.create_date,20) create_date,b.remark,
               c.defect_type_desc,
               d.defect_group_desc,
               ISNULL(e.descriptions, '前EL') processCode,
               ISNULL(f.nickname, '系统执行') userName,
               g.sale_order,
               h.wks_desc,
               STUFF((select ',' + CONVERT(VARCHAR(100),k.create_date,20) from   [mes_main].[dbo].[qc_visit] k where a.serial_nbr = k.serial_nbr and k.wks_id = 'MEND' for xml path('')), 1, 1, '') AS retime
      from (
       select t.serial_nbr, max(t.aiid) as aiid
       from trace_workstation_visit t
       left join config_workstation w on t.wks_id = w.wks_id
       where t.serial_nbr in (
        select distinct a.serial_nbr
        from mes_main.dbo.defects a
        left join config_workstation b on a.wks_id = b.wks_id
        where 1=1
            ";
            // The clauses added up to the IN list's close sit inside the innermost subquery, so a
            // and b there mean defects and its workstation config. t.wks_id refers to the middle
            // query's visit row.
            if (!string.IsNullOrEmpty(model.AreaCode))
            {
                sql += " and b.area_code = '" + EscapeSql(model.AreaCode) + "'";
            }
            if (!string.IsNullOrEmpty(snList))
            {
                sql += " and a.serial_nbr in ('" + EscapeSqlList(snList) + "')";
            }
            if (!string.IsNullOrEmpty(model.WksId))
            {
                sql += " and t.wks_id = '" + EscapeSql(model.WksId) + "'";
            }
            if (!string.IsNullOrEmpty(model.ProcessCode))
            {
                sql += " and b.process_code = '" + EscapeSql(model.ProcessCode) + "'";
            }
            // The times go in as string literals, so SQL Server converts them to the column type,
            // and a string it cannot parse makes the query fail when it runs.
            if (!string.IsNullOrEmpty(model.BeginTime))
            {
                sql += " and a.create_date >= '" + EscapeSql(model.BeginTime) + "'";
            }
            if (!string.IsNullOrEmpty(model.EndTime))
            {
                sql += " and a.create_date <= '" + EscapeSql(model.EndTime) + "'";
            }
            // Closes the serial subquery and limits the visits to M10-process stations. Grouping
            // by serial then gives one row per serial, carrying its highest aiid. The defects join
            // that follows gives one output row for each defect row of the serial.
            sql += @") and w.process_code = 'M10'
        group by t.serial_nbr
     ) x
     left join trace_workstation_visit t on x.aiid = t.aiid
     left join config_workstation w on w.wks_id = t.wks_id
     left join mes_auth.dbo.df_user u on u.username = t.operator
     left join df_shift_type s on u.shift_code = s.shift_type


     left join mes_main.dbo.defects b on x.serial_nbr = b.serial_nbr
     left join mes_main.dbo.assembly_status a on a.serial_nbr = b.serial_nbr
               left join mes_main.dbo.config_defect_type c on b.defect_type_id = c.defect_type_id
               left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
               left join mes_main.dbo.df_processes e on b.process_code = e.process_code
               left join mes_auth.dbo.df_user f on b.operator = f.username
               left join mes_main.dbo.wo_mfg g on a.workorder = g.workorder
               left join mes_main.dbo.config_workstation h on b.wks_id = h.wks_id
     where 1=1";
            // These clauses go in the outer WHERE and test columns of the left-joined
            // assembly_status a and defects b. While any of them is set, rows whose joined columns
            // are null drop out. The time and serial filters repeat the inner ones against the
            // outer defect rows, so only defects inside the window are listed, not every defect of
            // the chosen serials.
            if (!string.IsNullOrEmpty(palletList))
            {
                sql += " and a.pallet_nbr in ('" + EscapeSqlList(palletList) + "')";
            }
            if (!string.IsNullOrEmpty(model.FinallGrade))
            {
                sql += " and a.final_grade = '" + EscapeSql(model.FinallGrade) + "'";
            }
            if (!string.IsNullOrEmpty(model.BeginTime))
            {
                sql += " and b.create_date >= '" + EscapeSql(model.BeginTime) + "'";
            }
            if (!string.IsNullOrEmpty(model.EndTime))
            {
                sql += " and b.create_date <= '" + EscapeSql(model.EndTime) + "'";
            }
            if (!string.IsNullOrEmpty(snList))
            {
                sql += " and b.serial_nbr in ('" + EscapeSqlList(snList) + "')";
            }
            // WorkOrder is enumerated without a null check, so it must be a non-null collection.
            // An empty one adds no filter. Each item is quote-doubled and joined with "','", so
            // [W1, W2] gives IN ('W1','W2').
            if (model.WorkOrder.Any())
            {
                string arrStr = string.Join("','", model.WorkOrder.Select(w => EscapeSql(w)));
                sql += " and a.workOrder IN ('" + arrStr + "')";
            }

            // ToList runs inside the using block, so the rows are read in full before the context
            // is disposed.
            using (mesModel MesModel = new mesModel())
            {
                return MesModel.DynamicListFromSql(sql, null).ToList();
            }
        }


        /// <summary>
        /// 一次直通率和包装一次直通率新公式
        /// </summary>
        public List<object> OnceRateNew(AProductModel model)
        {
            // BeginTime and EndTime are assigned to T-SQL DateTime variables, so both must be
            // convertible by SQL Server. main lists every active shift, and the four count
            // subqueries are left-joined to it by shift code, so a shift with no activity shows
            // zeros through isnull. Rate is (1 - FullInspection/AllNum) * (1 - HELBad/HELNum),
            // rounded to 4 places. For example, AllNum 200, FullInspection 10, HELNum 100 and
            // HELBad 5 give 0.95 * 0.95 = 0.9025. If either total is zero, Rate is 0 and no
            // division takes place.
            string sql = @"
declare @begin DateTime set @begin = '"+ EscapeSql(model.BeginTime) + @"'
declare @end DateTime set @end = '" + EscapeSql(model.EndTime) + @"'

select main.shiftCode,
       main.shiftName,
	   isnull(helData.helNum, 0) HELNum,
	   isnull(hel.HELBad, 0) HELBad,
	   isnull(allData.allNum, 0) AllNum,
	   isnull(fi.fullInspection, 0) FullInspection,
	    case when (isnull(allData.allNum, 0) = 0 or isnull(helData.helNum, 0) = 0) 
	        then 0 
	        else ROUND(CAST((1 - isnull(fi.fullInspection, 0) * 1.0 / allNum) * (1 - isnull(hel.HELBad, 0) * 1.0 / HELNum) as float), 4)
			end Rate
from 
(
-- 班次
select shift_type shiftCode,
       descriptions shiftName
from mes_main.dbo.df_shift_type
where active_flag = 1
) main

left join 

(
-- 后EL过站总数
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   COUNT(DISTINCT(el.serial_nbr)) helNum
from mes_level2_iface.dbo.el el
	 left join mes_auth.dbo.df_user du on el.operator = du.username and du.IsActive = 1
     left join mes_main.dbo.config_workstation cw on el.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = du.shift_code and dst.active_flag = 1
where cw.process_code = 'HEL'
	  and el.wks_visit_date >= @begin
	  and el.wks_visit_date <= @end
group by dst.shift_type,
         dst.descriptions
) helData on helData.shiftCode = main.shiftCode

left join

(
--后EL不良数量
select shiftCode,  -- 班次
       shiftName,
	   COUNT(DISTINCT(aa.serial_nbr)) HELBad
from(
select shiftCode,  -- 班次
       shiftName,
	   serial_nbr
from
(
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   qv.serial_nbr
from mes_main.dbo.qc_visit qv
     left join mes_main.dbo.assembly_status asData on qv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.qc_visit qvRl on qv.serial_nbr = qvRl.serial_nbr 
	           and qvRl.visit_type = 'RL' 
			   and qvRl.create_date = (select MAX(create_date) from mes_main.dbo.qc_visit where serial_nbr = qv.serial_nbr)
	 left join mes_main.dbo.config_workstation cw on qv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_auth.dbo.df_user du on qv.operator = du.username and du.IsActive = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = du.shift_code and dst.active_flag = 1
where qv.visit_type = 'H'
      and qv.create_date = (select MAX(q.create_date) 
	                          from mes_main.dbo.qc_visit q
							       left join mes_main.dbo.config_workstation c on q.wks_id = c.wks_id and c.active_flag = 1
							 where q.serial_nbr = qv.serial_nbr and c.process_code IN ('HEL', 'N60'))
	  and asData.final_grade <> 'A'
      and cw.process_code = 'HEL' 
	  and ISNULL(du.shift_code, '') <> ''
      and qvRL.create_date >= @begin
	  and qvRL.create_date <= @end
) aa

Union

(
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   qv.serial_nbr
from mes_main.dbo.qc_visit qv
     left join mes_main.dbo.assembly_status asData on qv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cw on qv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_auth.dbo.df_user du on qv.operator = du.username and du.IsActive = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = du.shift_code and dst.active_flag = 1
where qv.visit_type = 'H'
      and qv.create_date = (select MAX(q.create_date) 
	                          from mes_main.dbo.qc_visit q
							       left join mes_main.dbo.config_workstation c on q.wks_id = c.wks_id and c.active_flag = 1
							 where q.serial_nbr = qv.serial_nbr and c.process_code IN ('HEL', 'N60'))
      and cw.process_code = 'HEL' 
	  and ISNULL(du.shift_code, '') <> ''
      and qv.create_date >= @begin
	  and qv.create_date <= @end
)
) aa
group by aa.shiftCode,
         aa.shiftName
) hel on hel.shiftCode = main.shiftCode

left join 

(
-- 全检过站总数
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   COUNT(DISTINCT(twv.serial_nbr)) allNum
from mes_main.dbo.trace_workstation_visit twv
     left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = twv.shift_type and dst.active_flag = 1
where cw.process_code = 'N60'
	  and twv.wks_visit_date >= @begin
	  and twv.wks_visit_date <= @end
group by dst.shift_type,
         dst.descriptions
) allData on allData.shiftCode = main.shiftCode

left join 

(
--终检不良数量
select aa.shiftCode,
	   aa.shiftName,
	   COUNT(DISTINCT(aa.serial_nbr)) fullInspection
from
(
select shiftCode,
       shiftName,
	   serial_nbr
from
(
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   qv.serial_nbr
from mes_main.dbo.qc_visit qv
     left join mes_main.dbo.assembly_status asData on qv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.qc_visit qvRl on qv.serial_nbr = qvRl.serial_nbr 
	           and qvRl.visit_type = 'RL' 
			   and qvRl.create_date = (select MAX(create_date) from mes_main.dbo.qc_visit where serial_nbr = qv.serial_nbr)
	 left join mes_main.dbo.config_workstation cw on qv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_auth.dbo.df_user du on qv.operator = du.username and du.IsActive = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = du.shift_code and dst.active_flag = 1
where qv.visit_type = 'H'
      and qv.create_date = (select MAX(q.create_date) 
	                          from mes_main.dbo.qc_visit q
							       left join mes_main.dbo.config_workstation c on q.wks_id = c.wks_id and c.active_flag = 1
							 where q.serial_nbr = qv.serial_nbr and c.process_code IN ('HEL', 'N60'))
	  and asData.final_grade <> 'A'
      and cw.process_code = 'N60'
	  and ISNULL(du.shift_code, '') <> ''
      and qvRL.create_date >= @begin
	  and qvRL.create_date <= @end
) aa
Union
(
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   qv.serial_nbr
from mes_main.dbo.qc_visit qv
     left join mes_main.dbo.assembly_status asData on qv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cw on qv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_auth.dbo.df_user du on qv.operator = du.username and du.IsActive = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = du.shift_code and dst.active_flag = 1
where qv.visit_type = 'H'
      and qv.create_date = (select MAX(q.create_date) 
	                          from mes_main.dbo.qc_visit q
							       left join mes_main.dbo.config_workstation c on q.wks_id = c.wks_id and c.active_flag = 1
							 where q.serial_nbr = qv.serial_nbr and c.process_code IN ('HEL', 'N60'))
      and cw.process_code = 'N60'
	  and ISNULL(du.shift_code, '') <> ''
      and qv.create_date >= @begin
	  and qv.create_date <= @end
)
Union
(
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   defect.serial_nbr
from mes_main.dbo.defects defect
     left join mes_main.dbo.assembly_status asData on defect.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cw on defect.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_auth.dbo.df_user du on defect.operator = du.username and du.IsActive = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = du.shift_code and dst.active_flag = 1
where cw.process_code = 'N60'
      and defect.create_date = (select MAX(d.create_date) 
	                          from mes_main.dbo.defects d
							       left join mes_main.dbo.config_workstation c on d.wks_id = c.wks_id and c.active_flag = 1
							 where d.serial_nbr = defect.serial_nbr and c.process_code IN ('HEL', 'N60'))
	  and ISNULL(du.shift_code, '') <> ''
      and defect.create_date >= @begin
	  and defect.create_date <= @end
)
) aa
group by aa.shiftCode,
         aa.shiftName
) fi on fi.shiftCode = main.shiftCode";
            // The clause is appended after the last join, so it narrows main to a single shift.
            // Without it, every active shift is returned. In the count subqueries, HEL and N60
            // pass totals count distinct serials. The bad counts use UNION, so a serial found by
            // more than one branch counts once per shift. The branches keep a serial only when its
            // latest HEL/N60 record is at the station being counted and the operator has a shift
            // code. The N60 bad count also includes serials whose latest HEL/N60 defect is at N60.
            if (!string.IsNullOrEmpty(model.ShiftCode))
            {
                sql += " where main.shiftCode = '" + EscapeSql(model.ShiftCode) + "'";
            }
            using (mesModel MesModel = new mesModel())
            {
                return MesModel.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 功率档位
        /// </summary>
        public List<object> GetPowerGrade(CTMMOdel model)
        {
            // Returns the distinct NormalPowerGear values for the work orders of modules that
            // passed IV within the window. The gear table is left-joined, but the ISNULL(ng.Gear,
            // '') <> '' test removes serials without a non-empty gear.
            string sql = @"
select DISTINCT(ng.Gear)
from mes_level2_iface.dbo.iv iv 
     left join mes_main.dbo.assembly_status asData on asData.serial_nbr = iv.serial_nbr
     left join mes_auth.dbo.df_user us on iv.operator = us.username
	 left join mes_main.dbo.config_workstation cw on iv.wks_id = cw.wks_id
	 left join mes_main.dbo.df_lines dl on cw.line_id = dl.line_id and dl.active_flag = 1
	 left join mes_main.dbo.NormalGear ng on ng.WorkOrder = asData.workorder and ng.Type = 'NormalPowerGear'
where iv.wks_visit_date >= '" + EscapeSql(model.BeginTime) + @"'
      and iv.wks_visit_date <= '" + EscapeSql(model.EndTime) + @"'
	  and ISNULL(ng.Gear, '') <> ''";
            // The shift here is the IV operator's shift_code from df_user. It does not depend on
            // the visit time, so when this filter is set, visits whose operator has no user row
            // are excluded.
            if (!string.IsNullOrEmpty(model.ShiftCode))
            {
                sql += " and us.shift_code = '" + EscapeSql(model.ShiftCode) + "'";
            }
            // Same rule as the other work order filters: the collection must be non-null, an empty
            // one adds nothing, and each item is quote-doubled.
            if (model.WorkOrder.Any())
            {
                string arrStr = string.Join("','", model.WorkOrder.Select(w => EscapeSql(w)));
                sql += " and asData.workorder IN ('" + arrStr + "')";
            }
            using (mesModel MesModel = new mesModel())
            {
                return MesModel.DynamicListFromSql(sql, null).ToList();
            }
        }


        /// <summary>
        /// 获取CT数据
        /// </summary>
        public List<object> GetCTMData(CTMMOdel model)
        {
            // DataKey joins the line, shift, supplier, cell efficiency, cell uop and CellModel
            // with '-'. CellModel is cell_qty cast to int and divided by 2 in integer arithmetic,
            // so 144 and 145 both give 72. A missing supplier becomes '' and missing attributes
            // become 0. The shift join matches a shift when the visit time falls in [date +
            // shift_time, date + end_time). For is_nextday shifts, the start is also tried one day
            // earlier and the end one day later. Num counts distinct serials and AllPower sums
            // pmax for each group.
            string sql = @"
select dl.descriptions + '-' + dst.descriptions + '-' + ISNULL(ms.descriptions, '') + '-' + CAST(ISNULL(cmcaEff.attr_value, 0) as nvarchar) + '-' + CAST(ISNULL(cmcaUop.attr_value, 0) as nvarchar)  + '-' + CAST((CAST(wm.cell_qty as int) / 2) as nvarchar) DataKey,
       dl.line_id LineId,
       dl.descriptions LineName,
       dst.shift_type ShiftType,
       dst.descriptions ShiftName,
	   ISNULL(ms.descriptions, '') CellSupplierName,
	   ISNULL(cmcaEff.attr_value, 0) CellEff,
	   ISNULL(cmcaUop.attr_value, 0) CellUop,
	   ISNULL(cmcaSize.attr_value, 0) CellSize,
	   CAST(wm.cell_qty as int) / 2 CellModel, -- 版型
	   COUNT(DISTINCT(iv.serial_nbr)) Num,
	   asData.power_grade PowerGrade,
	   SUM(iv.pmax) AllPower

from mes_level2_iface.dbo.iv iv 
     left join mes_main.dbo.assembly_status asData on asData.serial_nbr = iv.serial_nbr
	 left join mes_main.dbo.config_workstation cw on iv.wks_id = cw.wks_id
	 left join mes_main.dbo.df_lines dl on cw.line_id = dl.line_id and dl.active_flag = 1

	 left join mes_main.dbo.df_shift_type dst 
	        on dst.active_flag = 1
			   and (dst.is_nextday = 0 and dst.active_flag = 1
			        and CONVERT(varchar(100), iv.wks_visit_date, 111) + ' ' + dst.shift_time <= iv.wks_visit_date
					and CONVERT(varchar(100), iv.wks_visit_date, 111) + ' ' + dst.end_time > iv.wks_visit_date)
			   or ((dst.is_nextday = 1 
			        and dst.active_flag = 1 
					and CONVERT(varchar(100), DATEADD(DAY, -CAST(dst.is_nextday as int), iv.wks_visit_date), 111) + ' ' + dst.shift_time <= iv.wks_visit_date
					and CONVERT(varchar(100), iv.wks_visit_date, 111) + ' ' + dst.end_time > iv.wks_visit_date)
				or (dst.is_nextday = 1 
			        and dst.active_flag = 1 
					and CONVERT(varchar(100), iv.wks_visit_date, 111) + ' ' + dst.shift_time <= iv.wks_visit_date
					and CONVERT(varchar(100), DATEADD(DAY, CAST(dst.is_nextday as int), iv.wks_visit_date), 111) + ' ' + dst.end_time > iv.wks_visit_date)
			   )

	 left join mes_main.dbo.trace_componnet_lot tcl on tcl.serial_nbr = iv.serial_nbr and tcl.part_type = 'CELL'
	 left join mes_main.dbo.pack_material_lot pml on tcl.lot_nbr = pml.lot_nbr
	 left join mes_level4_iface.dbo.master_supplier ms on ms.supplier_code = pml.supplier_code and ms.active_flag = 1
	 left join mes_main.dbo.config_mat_cell_attr cmcaEff on cmcaEff.lot_nbr = tcl.lot_nbr and cmcaEff.attr_code = 'cell_eff'
	 left join mes_main.dbo.config_mat_cell_attr cmcaUop on cmcaUop.lot_nbr = tcl.lot_nbr and cmcaUop.attr_code = 'cell_uop'
	 left join mes_main.dbo.config_mat_cell_attr cmcaSize on cmcaSize.lot_nbr = tcl.lot_nbr and cmcaSize.attr_code = 'cell_size'
	 left join mes_main.dbo.wo_mfg wm on wm.workorder = asData.workorder

where iv.wks_visit_date >= '"+ EscapeSql(model.BeginTime) + @"'
      and iv.wks_visit_date <= '" + EscapeSql(model.EndTime) + @"'
	  and ISNULL(wm.cell_qty, '') <> ''
	  and ISNULL(asData.power_grade, '') <> ''
";
            // Filters on the shift chosen by the time match in the join, unlike GetPowerGrade,
            // which uses the operator's shift code.
            if (!string.IsNullOrEmpty(model.ShiftCode))
            {
                sql += " and dst.shift_type = '" + EscapeSql(model.ShiftCode) + "'";
            }
            if (model.WorkOrder.Any())
            {
                string arrStr = string.Join("','", model.WorkOrder.Select(w => EscapeSql(w)));
                sql += " and asData.workorder IN ('" + arrStr + "')";
            }
            // Every non-aggregated select column must appear in the GROUP BY. Because CellSize and
            // PowerGrade are grouped but not part of DataKey, two rows can share a DataKey and
            // differ only in those fields. Rows come back ordered by line id.
            sql += @" group by dl.line_id,
         dl.descriptions,
         dst.shift_type,
         dst.descriptions,
		 ms.descriptions,
		 cmcaEff.attr_value,
		 cmcaUop.attr_value,
		 cmcaSize.attr_value,
		 wm.cell_qty,
		 asData.power_grade
order by dl.line_id";

            using (mesModel MesModel = new mesModel())
            {
                return MesModel.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a T-SQL string literal, so a'b
        /// becomes a''b. A null input returns null, which C# concatenation turns into an empty
        /// string in the query text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
