/*
 * Builds and runs one SQL Server query that reports module test output by line, shift, cell lot
 * attributes, work order and power grade over a time window. The optional shift and work-order
 * filters are quote-escaped and spliced into a shared clause. The window bounds are embedded as
 * declared variables. Detailed grouped rows are then unioned with per-line, per-grade summary
 * rows. The rows come back as untyped objects from a short-lived mesModel context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models.ReportModel;

namespace Warehouse.DAL.Report
{
    public partial class RateDal
    {
        /// <summary>
        /// The first query half groups by line, shift, supplier, cell attributes, grade, work order
        /// and both cell quantities. The second half adds one row per line and power grade, with a
        /// fixed summary suffix on DataKey, blank or '0' placeholders and an empty workorder. UNION
        /// drops duplicate rows, and the output is sorted by line id, then by Num ascending. Both
        /// halves share whereSql, so each filter narrows detail and summary rows alike.
        /// </summary>
        public List<object> GetCTMDataNew(CTMMOdel model)
        {
            // Starts empty, so with no filters only the date window and the non-empty cell
            // quantity and power grade conditions apply.
            var whereSql = "";

            if (!String.IsNullOrEmpty(model.ShiftCode))
            {
                // Single quotes are doubled so the shift code stays inside one SQL string literal.
                // The condition tests the shift row chosen by the time-based join.
                whereSql += $" and dst.shift_type = '{model.ShiftCode.Replace("'", "''")}'";
            }

            // WorkOrder must be non-null here; an empty sequence adds no work-order condition.
            if (model.WorkOrder.Any())
            {
                // Each work order is quote-escaped, with null entries turned into empty strings,
                // then joined with "','". Wrapping the result in outer quotes yields a list such
                // as 'A','B' for the IN clause.
                var workOrder = String.Join("','", model.WorkOrder.Select(w => (w ?? "").Replace("'", "''")));
                whereSql += $" and asData.workorder IN ('{workOrder}')";
            }

            // The shift join takes a row when its start and end times, placed on the visit date in
            // yyyy/mm/dd form (style 111), bracket the visit. Overnight shifts (is_nextday = 1)
            // also try a start on the prior day or an end on the next day. For a 20:00 to 08:00
            // shift, a visit at 02:00 on day D matches a start at D-1 20:00 and an end at D 08:00.
            // The tcl subquery keeps only the highest-aiid CELL row per serial. DataKey ends with
            // half the work order's cell quantity, so 144 gives 72.
            string sql = @"
declare @begin DateTime set @begin = '" + (model.BeginTime + "").Replace("'", "''") + @"'
declare @end DateTime set @end = '" + (model.EndTime + "").Replace("'", "''") + @"'
(
select dl.descriptions + '-' + dst.descriptions + '-' + ISNULL(ms.descriptions, '') + '-' + CAST(ISNULL(cmcaEff.attr_value, 0) as nvarchar) + '-' + CAST(ISNULL(cmcaUop.attr_value, 0) as nvarchar)  + '-' + CAST((CAST(wm.cell_qty as int) / 2) as nvarchar) DataKey,
       dl.line_id LineId,
       dl.descriptions LineName,
       dst.shift_type ShiftType,
       dst.descriptions ShiftName,
	   ISNULL(ms.descriptions, '') CellSupplierName,
	   ISNULL(cmcaEff.attr_value, 0) CellEff,
	   ISNULL(cmcaUop.attr_value, 0) CellUop,
	   ISNULL(cmcaSize.attr_value, 0) CellSize,
	   CAST(pr.cell_qty as int)/2 CellModel, -- 版型
	   COUNT(DISTINCT(iv.serial_nbr)) Num,
       cgrade.attr_value as CellGrade, -- 电池片等级
	   asData.power_grade PowerGrade,
	   SUM(iv.pmax) AllPower,
       wm.workorder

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

	 left join (SELECT b.* from(select max(aiid) id from mes_main.dbo.trace_componnet_lot where part_type = 'CELL' group by serial_nbr)a
             LEFT JOIN mes_main.dbo.trace_componnet_lot b on a.id =b.aiid) tcl on tcl.serial_nbr = iv.serial_nbr and tcl.part_type = 'CELL'
	 left join mes_main.dbo.pack_material_lot pml on tcl.lot_nbr = pml.lot_nbr
     left join mes_main.dbo.config_mat_cell_attr cgrade ON pml.lot_nbr=cgrade.lot_nbr AND cgrade.attr_code='cell_grade'
	 left join mes_level4_iface.dbo.master_supplier ms on ms.supplier_code = pml.supplier_code and ms.active_flag = 1
	 left join mes_main.dbo.config_mat_cell_attr cmcaEff on cmcaEff.lot_nbr = tcl.lot_nbr and cmcaEff.attr_code = 'cell_eff'
	 left join mes_main.dbo.config_mat_cell_attr cmcaUop on cmcaUop.lot_nbr = tcl.lot_nbr and cmcaUop.attr_code = 'cell_uop'
	 left join mes_main.dbo.config_mat_cell_attr cmcaSize on cmcaSize.lot_nbr = tcl.lot_nbr and cmcaSize.attr_code = 'cell_size'
	 left join mes_main.dbo.wo_mfg wm on wm.workorder = asData.workorder
     left join mes_main.dbo.config_products pr on pr.product_code = wm.product_code
where iv.wks_visit_date >= @begin
      and iv.wks_visit_date <= @end
	  and ISNULL(wm.cell_qty, '') <> ''
	  and ISNULL(asData.power_grade, '') <> ''
      " + whereSql + @"

group by dl.line_id,
         dl.descriptions,
         dst.shift_type,
         dst.descriptions,
		 ms.descriptions,
		 cmcaEff.attr_value,
		 cmcaUop.attr_value,
		 cmcaSize.attr_value,
		 wm.cell_qty,
		 asData.power_grade,
         wm.workorder,
         cgrade.attr_value,
         pr.cell_qty

)  union

(
select dl.descriptions + '-' + '汇总' DataKey,
       dl.line_id LineId,
       dl.descriptions LineName,
	   '' ShiftType,
	   '' ShiftName,
	   '' CellSupplierName,
	   '0' CellEff,
	   '0' CellUop,
	   '0' CellSize,
	   '0' CellModel,
	   COUNT(DISTINCT(iv.serial_nbr)) Num,
       '' CellGrade, -- 电池片等级
	   asData.power_grade PowerGrade,
	   SUM(iv.pmax) AllPower,
       '' as workorder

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

	 left join (SELECT b.* from(select max(aiid) id from mes_main.dbo.trace_componnet_lot where part_type = 'CELL' group by serial_nbr)a
             LEFT JOIN mes_main.dbo.trace_componnet_lot b on a.id =b.aiid) tcl on tcl.serial_nbr = iv.serial_nbr and tcl.part_type = 'CELL'
	 left join mes_main.dbo.pack_material_lot pml on tcl.lot_nbr = pml.lot_nbr
     left join mes_main.dbo.config_mat_cell_attr cgrade ON pml.lot_nbr=cgrade.lot_nbr AND cgrade.attr_code='cell_grade'
	 left join mes_level4_iface.dbo.master_supplier ms on ms.supplier_code = pml.supplier_code and ms.active_flag = 1
	 left join mes_main.dbo.config_mat_cell_attr cmcaEff on cmcaEff.lot_nbr = tcl.lot_nbr and cmcaEff.attr_code = 'cell_eff'
	 left join mes_main.dbo.config_mat_cell_attr cmcaUop on cmcaUop.lot_nbr = tcl.lot_nbr and cmcaUop.attr_code = 'cell_uop'
	 left join mes_main.dbo.config_mat_cell_attr cmcaSize on cmcaSize.lot_nbr = tcl.lot_nbr and cmcaSize.attr_code = 'cell_size'
	 left join mes_main.dbo.wo_mfg wm on wm.workorder = asData.workorder

where iv.wks_visit_date >= @begin
      and iv.wks_visit_date <= @end
	  and ISNULL(wm.cell_qty, '') <> ''
	  and ISNULL(asData.power_grade, '') <> ''
      " + whereSql + @"

group by dl.line_id,
         dl.descriptions,
		 asData.power_grade
)

order by dl.line_id,Num asc";

            // The SQL is sent with no parameters, because every value is already in the text.
            // ToList enumerates the result inside the using block, before the context is disposed.
            using (mesModel model1 = new mesModel())
            {
                return model1.DynamicListFromSql(sql, null).ToList<object>();
            }
        }
    }
}
