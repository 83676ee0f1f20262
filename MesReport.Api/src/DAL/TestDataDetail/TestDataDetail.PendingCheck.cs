/*
 * Lists test records from the iv table for a caller's optional filters, adding grading, pallet,
 * container, cell-lot and process-route data to each record. QueryDataDH turns each non-empty
 * argument into an AND clause, escapes its value with EscapeSqlText or EscapeSqlList, and appends
 * the clause after a fixed where 1 = 1 inside one T-SQL batch. The batch first stores the filtered
 * rows in the temporary table #finalpower. It then joins those rows to cell attributes, to the
 * latest visit at workstations with process codes M10, M15, N30 and N60, to the earliest visit at
 * M45, and to the component lot of each part type. A mesModel opened for each call runs the batch
 * and returns the rows as a list of objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using One.MesReport.Web;
using Apewer;
using NPOI.SS.Formula.Functions;
using NPOI.SS.Formula;
namespace Warehouse.DAL.TestDataDetail
{
    /// <summary>
    /// 测试数据详情页面DAL
    /// </summary>
    public partial class TestDataDetail
    {
        /// <summary>
        /// 查询待检数据
        /// </summary>
        /// <returns></returns>
        public List<object> QueryDataDH(string lot, string wo, string bt, string et, string workshop, string pallet_nbr, string sale_order, string containerno, string check_nbr, string CrysType)
        {
            // The context exists only for this call. ToList runs inside the using block, so the
            // rows are enumerated into memory before the context is disposed. Disposal also
            // happens if the query throws.
            using (mesModel m = new mesModel())
            {
                // Collects the filter fragments. Each fragment begins with AND and is appended
                // directly after where 1 = 1, so fragments can be added in any order without
                // tracking which one comes first. When every argument is null or empty, where0
                // stays empty and the batch applies no filter to the iv rows.
                var where0 = "";
                // The end date is applied only when a start date is given. A start date with an
                // empty end date leaves the range open at the end.
                if (!string.IsNullOrEmpty(bt))
                {
                    // The start value is embedded as quoted text. bt must therefore be a string
                    // that SQL Server can convert to the type of wks_visit_date, or the whole
                    // batch fails with a conversion error.
                    where0 += "and iv.wks_visit_date >= '" + EscapeSqlText(Convert.ToString(bt)) + "'";
                    // Both bounds are inclusive. If wks_visit_date holds a time of day, as its
                    // style 24 formatting below suggests, an end value given as a bare date
                    // converts to midnight, and records later on that day are excluded.
                    where0 += string.IsNullOrEmpty(et) ? "" : "and iv.wks_visit_date <= '" + EscapeSqlText(Convert.ToString(et)) + "'";
                }

                //车间
                where0 += string.IsNullOrEmpty(workshop) ? "" : " and wo.area_code = '" + EscapeSqlText(Convert.ToString(workshop)) + "'";

                //工单
                where0 += string.IsNullOrEmpty(wo) ? "" : " AND wo.workorder = '" + EscapeSqlText(Convert.ToString(wo)) + "'";

                //SerialNum
                where0 += string.IsNullOrEmpty(lot) ? "" : " AND ast.serial_nbr in (" + EscapeSqlList(Convert.ToString(lot)) + ")";

                //板号
                where0 += string.IsNullOrEmpty(pallet_nbr) ? "" : " AND pal.pallet_nbr = '" + EscapeSqlText(Convert.ToString(pallet_nbr)) + "'";

                //订单编号
                where0 += string.IsNullOrEmpty(sale_order) ? "" : " AND wo.sale_order = '" + EscapeSqlText(Convert.ToString(sale_order)) + "'";

                //集装箱号
                where0 += string.IsNullOrEmpty(containerno) ? "" : " and wh.containerno =  '" + EscapeSqlText(Convert.ToString(containerno)) + "'";

                //检验编号
                where0 += string.IsNullOrEmpty(check_nbr) ? "" : " and pal.check_nbr =  '" + EscapeSqlText(Convert.ToString(check_nbr)) + "'";

                //晶体类型
                where0 += string.IsNullOrEmpty(CrysType) ? "" : " and pro.crys_type_value =  '" + EscapeSqlText(Convert.ToString(CrysType)) + "'";

                // The batch first drops #finalPower if an earlier run in the same session left it
                // behind, so SELECT INTO can create the table again. For the work order's grade
                // group, the power grade comes from the band where lower_power <= pmax <
                // upper_power. The current grade comes from the band where lower_current <= ipm <
                // upper_current within that same power grade. A value outside every band gives
                // NULL. The test time is split into style 23 (yyyy-mm-dd) and style 24 (hh:mi:ss)
                // text, ff is multiplied by 100, and the temperatures become two-decimal text. The
                // final SELECT DISTINCT renames the columns for the caller.
                string sql = $@"					
					if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#finalPower') and type='U')
begin
	drop table #finalPower   --删除临时表#temp
end

select iv.serial_nbr,wo.workorder,wo.sale_order,ast.pallet_nbr,pals.pallet_status_desc,ast.pack_seq
--,CONVERT(varchar(100),iv.wks_visit_date, 120) as wks_visit_date
,CONVERT(varchar(100),iv.wks_visit_date, 23) as wks_visit_date
,CONVERT(varchar(100),iv.wks_visit_date, 24) as wks_visit_date_time
,iv.wks_id
,pro.crys_type_desc crys_type,wh.containerno as container_nbr
--,ast.[power_grade]
,powers.power_grade
--,ast.current_grade
,currents.current_grade
,ast.exterior_grade
,ast.[el_grade]
,ast.[final_grade]
,iv.[voc] voc
,iv.[isc] isc
,iv.[pmax] pmax
,iv.[vpm] vpm
,iv.[ipm] ipm
,iv.[ff]*100 ff
,iv.[rs] rs
,iv.[rsh] rsh
,iv.[eff] eff
,iv.sun_ref
,CAST(CONVERT(numeric(18,2),iv.env_temp) AS VARCHAR(10)) env_temp
,CAST(CONVERT(numeric(18,2),iv.[surf_temp]) AS VARCHAR(10)) tmod
,CONVERT(numeric(18,0),bom.serial_requirement) serial_requirement
into #finalpower
from mes_level2_iface.dbo.iv iv
left join mes_main.dbo.assembly_status ast
on ast.serial_nbr = iv.serial_nbr
left join mes_main.dbo.wo_mfg wo
on ast.workorder = wo.workorder
left join mes_main.dbo.config_power powers
on wo.power_grade_group_id = powers.power_grade_group_id
and iv.pmax >= powers.lower_power and iv.pmax < powers.upper_power
left join mes_main.dbo.config_power_current currents
on wo.power_grade_group_id = currents.power_grade_group_id and powers.power_grade = currents.power_grade
and iv.ipm >= currents.lower_current and iv.ipm < currents.upper_current
left join mes_main.dbo.pack_pallets pal
on pal.pallet_nbr = ast.pallet_nbr
left join [mes_main].[dbo].[df_pallet_status] pals
on pal.pallet_status = pals.pallet_status
LEFT join [mes_main].[dbo].[config_products] pro
on pro.product_code=ast.product_code
left join wh.dbo.tcontainerpallet wh
on ast.pallet_nbr =wh.palletno
left join [mes_main].[dbo].[trace_componnet_lot] tl
on IV.serial_nbr =tl.serial_nbr and tl.part_type='CELL'
left join [mes_main].[dbo].[config_bom] bom
on bom.bom_part_nbr =tl.part_nbr and bom.part_type='CELL'  and wo.product_code=bom.product_code
where 1 = 1 " + where0 + @"

order by iv.wks_visit_date


select DISTINCT a.serial_nbr SerialNum,a.workorder WorkOrder,a.sale_order OrderNum
,a.pallet_nbr PalletNum,a.pallet_status_desc PalletStatus,a.pack_seq PackRank
,a.wks_visit_date TestTime,a.wks_visit_date_time Time,a.wks_id TestMachineNum,a.crys_type CrystalType
,a.container_nbr ContainerNum,a.power_grade PowerGrade,a.current_grade CurrentGrade
,a.exterior_grade AppearanceGrade,a.el_grade ElGrade,a.final_grade FinalGrade,a.serial_requirement BatteryChipCount,a.voc VOC,a.isc ISC,a.vpm VPM,a.ipm IPM,a.pmax Pmax
,a.ff FF,a.rs RS,a.rsh RSH,a.eff EFF,a.env_temp Envtmp,a.tmod Tmod
, a.sun_ref
,b.cell_supplier BatteryChipManufacturers,b.cell_uop SingleChipPower,b.cell_color BatteryChipColor
,b.cell_grade BatteryChipGrade,b.cell_type BatteryChipType,b.cell_eff BatteryChipEfficiencyFile,b.cell_size BatteryChipSize
,b.lost,b.blost,b.EDGL RatedPower,b.fff ROI
,weld.wks_id WeldFacility,CONVERT(varchar(100),weld.wks_visit_date, 120) WeldTime
,laminate.wks_id LaminateFacility,CONVERT(varchar(100),laminate.wks_visit_date, 120) LaminateTime
,lamination.wks_id LaminationFacility,CONVERT(varchar(100),lamination.wks_visit_date, 120) LaminationTime
,frame.wks_id FrameFacility,CONVERT(varchar(100),frame.wks_visit_date, 120) FrameTime
,complete.wks_id CompleteFacility,CONVERT(varchar(100),complete.wks_visit_date, 120) CompleteTime
,cellinfo.cellpartnbr,cellinfo.celldes,cellinfo.supplier_code cellsupplier
,evainfo.evapartnbr,evainfo.evades,evainfo.supplier_code evasupplier
,eva2info.eva2partnbr,eva2info.eva2des,eva2info.supplier_code eva2supplier
,glassinfo.glasspartnbr,glassinfo.glassdes,glassinfo.supplier_code glasssupplier
,bksinfo.bkspartnbr,bksinfo.bksdes,bksinfo.supplier_code bkssupplier
,huiliuinfo.huiliupartnbr,huiliuinfo.huiliudes,huiliuinfo.supplier_code huiliusupplier
,lframeinfo.lframepartnbr,lframeinfo.lframedes,lframeinfo.supplier_code lframesupplier
,jboxinfo.jboxpartnbr,jboxinfo.jboxdes,jboxinfo.supplier_code jboxsupplier
,frameglueinfo.framegluepartnbr,frameglueinfo.framegluedes,frameglueinfo.supplier_code framegluesupplier
 from #finalpower a
left join (
	select iv.serial_nbr,ab.supplier_code cell_supplier
	,case when cmc.attr_code = 'cell_uop' then cmc.attr_value end cell_uop/*单片功率*/
	,case when color.attr_code = 'cell_color' then color.attr_value end cell_color/*电池颜色*/
	,case when grade.attr_code = 'cell_grade' then grade.attr_value end cell_grade/*电池片等级*/
	,case when type.attr_code = 'cell_type' then type.attr_value end cell_type/*电池片类型*/
	,case when eff.attr_code = 'cell_eff' then eff.attr_value end cell_eff/*电池片效率档*/
	,case when lotsize.attr_code = 'cell_size' then lotsize.attr_value end cell_size/*片源规格*/
	--,case when iv.pmax <>0 AND csize.attr_valuecode IS NOT NULL AND eff.attr_valuecode IS NOT NULL THEN
	 --  CONVERT(varchar(100),round((1-(iv.pmax/(cast(csize.attr_valuecode as float)*cast(eff.attr_valuecode as float)*prod.cell_qty/2*10)))*100,3))+'%'
     --  else
	  -- CONVERT(varchar(100),round((1-(iv.pmax/(cast(lotsize.attr_valuecode as float)*cast(loteff.attr_valuecode as float)*prod.cell_qty/2*10)))*100,3))+'%'
     --  CONVERT(varchar(100),round((1-(iv.pmax/cast(loteff.attr_valuecode as float)*prod.cell_qty/2*10)))*100,3))+'%'
	 --  end lost
	--,CASE WHEN csize.attr_valuecode IS NOT NULL AND eff.attr_valuecode IS NOT NULL then
	--   cast(csize.attr_valuecode as float)*cast(eff.attr_valuecode as float)*prod.cell_qty/2*10 
   --   ELSE 
       --cast(lotsize.attr_valuecode as float)*cast(loteff.attr_valuecode as float)*prod.cell_qty/2*10 END as blost
   --    cast(loteff.attr_valuecode as float)*prod.cell_qty/2*10 END as blost
		 , CASE WHEN loteff.attr_value IS NOT NULL AND ISNUMERIC(loteff.attr_value) = 1
		   THEN
                case when charindex('半片',prod.process_type_desc) >0
			then cast(CONVERT(numeric(18,2),ROUND(CONVERT(numeric(18,2),ISNULL(wm.cell_qty, 0)/2)* cast(
		  case when right(loteff.attr_value,1)='W' THEN left(loteff.attr_value,LEN(loteff.attr_value)-1) 
		  else loteff.attr_value
		  end
		   as float),2,1)) as varchar(10)) 
                else
            cast(CONVERT(numeric(18,2),ROUND(CONVERT(numeric(18,2),ISNULL(wm.cell_qty, 0))* cast(
		  case when right(loteff.attr_value,1)='W' THEN left(loteff.attr_value,LEN(loteff.attr_value)-1) 
		  else loteff.attr_value
		  end
		   as float),2,1)) as varchar(10)) end
        END EDGL
          -- ,CASE WHEN loteff.attr_value IS NOT NULL AND ISNUMERIC(loteff.attr_value) = 1
		--   THEN
  --              case when charindex('半片',prod.process_type_desc) >1
		--then isnull(cast(cast(iv.[pmax]*100/NULLIF(cast(CONVERT(numeric(18,2),cast(wm.cell_qty/2 as float))* cast(
		--	case when right(cmc.attr_value,1)='W' THEN left(cmc.attr_value,LEN(cmc.attr_value)-1) 
		--  else cmc.attr_value
		--  end 
		--   as float) as FLOAT),0)*100 as numeric(18,2)) as varchar(50)),0)+'%' 
  --              else
  --              isnull(cast(cast(iv.[pmax]*100/NULLIF(cast(CONVERT(numeric(18,2),wm.cell_qty)* cast(
		--	case when right(cmc.attr_value,1)='W' THEN left(cmc.attr_value,LEN(cmc.attr_value)-1) 
		--  else cmc.attr_value
		--  end 
		--   as float) as FLOAT),0)*100 as numeric(18,2)) as varchar(50)),0)+'%' 
  --              END
  --      END fff /*投入产出比*/
		  ,CASE WHEN loteff.attr_value IS NOT NULL AND ISNUMERIC(loteff.attr_value) = 1
		   THEN
                case when charindex('半片',prod.process_type_desc) >0
		then isnull(cast(iv.[pmax]/NULLIF(cast(CONVERT(numeric(18,2),cast(ISNULL(wm.cell_qty, 0)/2 as float))* cast(
			case when right(loteff.attr_value,1)='W' THEN left(loteff.attr_value,LEN(loteff.attr_value)-1) 
		  else loteff.attr_value
		  end 
		   as float) as FLOAT),0) as numeric(18,6)),0)
                else
                isnull(cast(iv.[pmax]/NULLIF(cast(CONVERT(numeric(18,2),ISNULL(wm.cell_qty, 0))* cast(
			case when right(loteff.attr_value,1)='W' THEN left(loteff.attr_value,LEN(loteff.attr_value)-1) 
		  else cmc.attr_value
		  end 
		   as float) as FLOAT),0) as numeric(18,6)),0)
                END
        END fff /*投入产出比*/
	   ,CASE WHEN loteff.attr_value IS NOT NULL AND ISNUMERIC(loteff.attr_value) = 1
		   THEN
                case when charindex('半片',prod.process_type_desc) >0
		then isnull(cast(cast(1- cast(iv.[pmax]/NULLIF(cast(CONVERT(numeric(18,2),cast(ISNULL(wm.cell_qty, 0)/2 as float))* cast(
			case when right(loteff.attr_value,1)='W' THEN left(loteff.attr_value,LEN(loteff.attr_value)-1)
		  else loteff.attr_value
		  end 
		   as float) as FLOAT),0) as numeric(18,6)) as numeric(18,6))*100 as varchar(50)),0)+'%'
                else
                isnull(cast(cast(1-cast(iv.[pmax]/NULLIF(cast(CONVERT(numeric(18,2),ISNULL(wm.cell_qty, 0))* cast(
			case when right(loteff.attr_value,1)='W' THEN left(loteff.attr_value,LEN(loteff.attr_value)-1) 
		  else loteff.attr_value
		  end 
		   as float) as FLOAT),0) as numeric(18,6)) as numeric(18,6))*100 as varchar(50)),0)+ '%'
                END
        END  lost /*封装损失*/
		,CASE WHEN loteff.attr_value IS NOT NULL AND ISNUMERIC(loteff.attr_value) = 1
		   THEN
                case when charindex('半片',prod.process_type_desc) >0
		then isnull(cast(cast(NULLIF(cast(CONVERT(numeric(18,2),cast(ISNULL(wm.cell_qty, 0)/2 as float))* cast(
			case when right(loteff.attr_value,1)='W' THEN left(loteff.attr_value,LEN(loteff.attr_value)-1) 
		  else loteff.attr_value
		  end 
		   as float) as FLOAT),0) as numeric(18,6)) as varchar(50)),0) 
                else
                isnull(cast(cast(NULLIF(cast(CONVERT(numeric(18,2),ISNULL(wm.cell_qty, 0))* cast(
			case when right(loteff.attr_value,1)='W' THEN left(loteff.attr_value,LEN(loteff.attr_value)-1) 
		  else loteff.attr_value
		  end 
		   as float) as FLOAT),0) as numeric(18,6)) as varchar(50)),0) 
                END
        END blost /*标准功率*/
	--,cast(ng.gear as int) power_grade,nc.gear current_grade
	from mes_level2_iface.dbo.iv iv
	left join mes_main.dbo.assembly_status a
	on iv.serial_nbr = a.serial_nbr
    left join mes_main.dbo.config_products prod
	on a.product_code = prod.product_code
	left join mes_main.dbo.wo_mfg wm
	on a.workorder = wm.workorder
	left join mes_main.dbo.trace_componnet_lot ab
	on iv.serial_nbr = ab.serial_nbr and ab.part_type = 'cell'
    left join[mes_main].[dbo].[config_mat_cell_attr] cmc
	on  ab.lot_nbr=cmc.[lot_nbr] and cmc.attr_code = 'cell_uop'
	left join[mes_main].[dbo].[config_mat_cell_attr] color
	on ab.lot_nbr=color.[lot_nbr] and color.attr_code = 'cell_color'
	left join[mes_main].[dbo].[config_mat_cell_attr] grade
	on  ab.lot_nbr=grade.[lot_nbr] and grade.attr_code = 'cell_grade'
	left join[mes_main].[dbo].[config_mat_cell_attr] type
	on  ab.lot_nbr=type.[lot_nbr] and type.attr_code = 'cell_type'
	left join[mes_main].[dbo].[config_mat_cell_attr] eff
	on  ab.lot_nbr=eff.[lot_nbr] and eff.attr_code = 'cell_eff'
	left join[mes_main].[dbo].[config_mat_cell_attr] csize  --电池片面积
	on  ab.lot_nbr=csize.[lot_nbr] and csize.attr_code = 'cell_large'
    left join [mes_main].[dbo].[config_mat_cell_attr] lotsize--子批电池片面积
	on lotsize.lot_nbr = ab.lot_nbr and lotsize.attr_code = 'cell_size'
	left join [mes_main].[dbo].[config_mat_cell_attr] loteff --子批电池片功率
	on loteff.lot_nbr = ab.lot_nbr and loteff.attr_code = 'cell_uop'
) b
on a.serial_nbr = b.serial_nbr
left join (select aa.serial_nbr,aa.wks_visit_date,bb.wks_id  from (select a.serial_nbr,max(a.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit a
	inner join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id and b.process_code = 'M10'
	group by a.serial_nbr) aa
	left join (select a.wks_id,a.serial_nbr,a.wks_visit_date wks_visit_date from mes_main.dbo.trace_workstation_visit a
	inner join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id and b.process_code = 'M10') bb
	on aa.serial_nbr = bb.serial_nbr and aa.wks_visit_date = bb.wks_visit_date) weld
on a.serial_nbr = weld.serial_nbr
left join (select info.serial_nbr,info.supplier_code,part.bom_part_nbr cellpartnbr,part.descriptions celldes from mes_main.dbo.trace_componnet_lot info
	left join mes_level4_iface.dbo.master_part part
	on info.part_nbr = part.bom_part_nbr
	where info.part_type = 'CELL') cellinfo
on a.serial_nbr = cellinfo.serial_nbr
left join (select aa.serial_nbr,aa.wks_visit_date,bb.wks_id  from (select a.serial_nbr,max(a.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit a
	inner join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id and b.process_code = 'M15'
	group by a.serial_nbr) aa
	left join (select a.wks_id,a.serial_nbr,a.wks_visit_date wks_visit_date from mes_main.dbo.trace_workstation_visit a
	inner join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id and b.process_code = 'M15') bb
	on aa.serial_nbr = bb.serial_nbr and aa.wks_visit_date = bb.wks_visit_date) laminate
on a.serial_nbr = laminate.serial_nbr
left join (select info.serial_nbr,info.supplier_code,part.bom_part_nbr evapartnbr,part.descriptions evades from mes_main.dbo.trace_componnet_lot info
	left join mes_level4_iface.dbo.master_part part
	on info.part_nbr = part.bom_part_nbr
	where info.part_type = 'EVA') evainfo
on a.serial_nbr = evainfo.serial_nbr
left join (select info.serial_nbr,info.supplier_code,part.bom_part_nbr eva2partnbr,part.descriptions eva2des from mes_main.dbo.trace_componnet_lot info
	left join mes_level4_iface.dbo.master_part part
	on info.part_nbr = part.bom_part_nbr
	where info.part_type = 'EVA2') eva2info
on a.serial_nbr = eva2info.serial_nbr
left join (select info.serial_nbr,info.supplier_code,part.bom_part_nbr glasspartnbr,part.descriptions glassdes from mes_main.dbo.trace_componnet_lot info
	left join mes_level4_iface.dbo.master_part part
	on info.part_nbr = part.bom_part_nbr
	where info.part_type = 'GLASS') glassinfo
on a.serial_nbr = glassinfo.serial_nbr
left join (select info.serial_nbr,info.supplier_code,part.bom_part_nbr bkspartnbr,part.descriptions bksdes from mes_main.dbo.trace_componnet_lot info
	left join mes_level4_iface.dbo.master_part part
	on info.part_nbr = part.bom_part_nbr
	where info.part_type in ('GLASS2','BKSHEET')) bksinfo
on a.serial_nbr = bksinfo.serial_nbr
left join (select info.serial_nbr,info.supplier_code,part.bom_part_nbr huiliupartnbr,part.descriptions huiliudes from mes_main.dbo.trace_componnet_lot info
	left join mes_level4_iface.dbo.master_part part
	on info.part_nbr = part.bom_part_nbr
	where info.part_type = 'HUILIU') huiliuinfo
on a.serial_nbr = huiliuinfo.serial_nbr
left join (select aa.serial_nbr,aa.wks_visit_date,bb.wks_id from (select a.serial_nbr,max(a.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit a
	inner join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id and b.process_code = 'N30'
	group by a.serial_nbr) aa
	left join (select a.wks_id,a.serial_nbr,a.wks_visit_date wks_visit_date from mes_main.dbo.trace_workstation_visit a
	inner join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id and b.process_code = 'N30') bb
	on aa.serial_nbr = bb.serial_nbr and aa.wks_visit_date = bb.wks_visit_date) lamination
on a.serial_nbr = lamination.serial_nbr
left join (select aa.serial_nbr,aa.wks_visit_date,bb.wks_id from (select a.serial_nbr,min(a.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit a
	inner join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id and b.process_code = 'M45'
	group by a.serial_nbr) aa
	left join (select a.wks_id,a.serial_nbr,a.wks_visit_date wks_visit_date from mes_main.dbo.trace_workstation_visit a
	inner join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id and b.process_code = 'M45') bb
	on aa.serial_nbr = bb.serial_nbr and aa.wks_visit_date = bb.wks_visit_date) frame
on a.serial_nbr = frame.serial_nbr
left join (select info.serial_nbr,info.supplier_code,part.bom_part_nbr lframepartnbr,part.descriptions lframedes,min(info.wks_visit_date) times from mes_main.dbo.trace_componnet_lot info
	left join mes_level4_iface.dbo.master_part part
	on info.part_nbr = part.bom_part_nbr
	where info.part_type = 'LFRAME'
	group by info.serial_nbr,info.supplier_code,part.bom_part_nbr,part.descriptions) lframeinfo
on a.serial_nbr = lframeinfo.serial_nbr
left join (select info.serial_nbr,info.supplier_code,part.bom_part_nbr jboxpartnbr,part.descriptions jboxdes,min(info.wks_visit_date) times from mes_main.dbo.trace_componnet_lot info
	left join mes_level4_iface.dbo.master_part part
	on info.part_nbr = part.bom_part_nbr
	where info.part_type = 'JBOX'
	group by info.serial_nbr,info.supplier_code,part.bom_part_nbr,part.descriptions) jboxinfo
on a.serial_nbr = jboxinfo.serial_nbr
left join (select info.serial_nbr,info.supplier_code,part.bom_part_nbr framegluepartnbr,part.descriptions framegluedes,min(info.wks_visit_date) times from mes_main.dbo.trace_componnet_lot info
	left join mes_level4_iface.dbo.master_part part
	on info.part_nbr = part.bom_part_nbr
	where info.part_type = 'FRAMEGLUE'
	group by info.serial_nbr,info.supplier_code,part.bom_part_nbr,part.descriptions) frameglueinfo
on a.serial_nbr = frameglueinfo.serial_nbr
	left join (select aa.serial_nbr,aa.wks_visit_date,bb.wks_id from (select a.serial_nbr,max(a.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit a
		inner join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'N60'
		group by a.serial_nbr) aa
		left join (select a.wks_id,a.serial_nbr,a.wks_visit_date wks_visit_date from mes_main.dbo.trace_workstation_visit a
		inner join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'N60') bb
		on aa.serial_nbr = bb.serial_nbr and aa.wks_visit_date = bb.wks_visit_date) complete
	on a.serial_nbr = complete.serial_nbr

";                          
                 // Only the final SELECT produces a result set, because the first one writes into
                 // #finalpower. EDGL is the cell lot's cell_uop value times the work order's
                 // cell_qty, halved when process_type_desc contains 半片. fff is pmax divided by
                 // EDGL, lost is (1 - fff) × 100 as text with %, and blost is EDGL as text.
                 // Example: cell_qty 144, half-cell, cell_uop 5.5 gives 72 × 5.5 = 396.00; with
                 // pmax 390, fff is 0.984848 and lost is 1.515200%. A null cell_qty becomes 0, and
                 // NULLIF then turns fff and blost into 0 and lost into 0%. A non-numeric cell_uop
                 // leaves all four columns NULL.
                 return  m.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL string literal; O'Neil
        /// becomes O''Neil. A null value returns null, which C# concatenation treats as an empty
        /// string. QueryDataDH only calls this for non-empty values.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into quoted literals for an IN clause. Each item is trimmed
        /// of spaces and then of surrounding single quotes, so callers may pass items with or
        /// without quotes: " A1, 'B2'" becomes 'A1','B2'. An empty item such as the middle of
        /// "A1,,B2" becomes ''. A null argument throws on Split, which is why QueryDataDH calls
        /// this only when lot is non-empty.
        /// </summary>
        private static string EscapeSqlList(string values)
        {
            // A quote inside an item survives both trims and is doubled by EscapeSqlText, so the
            // item O'Neil becomes 'O''Neil'. Items keep their input order and duplicates are kept.
            return string.Join(",", values.Split(',').Select(v => "'" + EscapeSqlText(v.Trim().Trim('\'')) + "'"));
        }

        /// <summary>
        /// A serializable holder for one text value. The Serializable attribute lets .NET runtime
        /// serialization write and read it.
        /// </summary>
        [Serializable]
        public class PowerGrades
        {
            /// <summary>
            /// Null until assigned.
            /// </summary>
            public string serial_power { get; set; }
        }

        /// <summary>
        /// 传入序列号
        /// 查询缺陷位置
        /// </summary>
        [Serializable]
        public class DefPosition
        {
            /// <summary>
            /// Each instance pairs one position with a single sn and a defectTypeId.
            /// </summary>
            public string position { get; set; }
            public string sn { get; set; }
            /// <summary>
            /// Being a non-nullable int, defectTypeId reads 0 when it is never set, so 0 cannot be
            /// told apart from a missing value.
            /// </summary>
            public int defectTypeId { get; set; }
        }

        /// <summary>
        /// Has the same position field as DefPosition, but sn is a list, so several sn values can
        /// be held under one position.
        /// </summary>
        [Serializable]
        public class DefPositionResult
        {
            public string position { get; set; }
            /// <summary>
            /// The list is null until assigned, so code that adds to it must create the list first.
            /// </summary>
            public List<string> sn { get; set; }
        }
    }
}
