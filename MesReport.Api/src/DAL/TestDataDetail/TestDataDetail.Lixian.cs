/*
 * Builds a module test-data report for the given filters and adds derived power figures to each
 * row. QueryDataLXYL inlines the date range into an inner subquery over iv and the other filters
 * into the outer WHERE, escaping each value with SqlText and turning the lot list into an IN list
 * with SqlInList. One SQL batch fills temp tables and joins in defect text, cell attributes, the
 * latest visit per process code, and EL and QEL data for every tested module. The C# loop then
 * turns text columns into numbers and computes rated power, ROI and power loss from Pmax, cell
 * power and cell count.
 */
using Apewer;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Warehouse.DAL.TestDataDetail
{
    public partial class TestDataDetail
    {
        /// <summary>
        /// Every filter argument is optional: a null or empty one adds no condition. workshop is
        /// applied here, as wo_mfg.area_code. The returned list holds one dynamic row per result
        /// row, each with ROI, PowerLost, RatedPower and StandardPower set by the loop below.
        /// </summary>
        public List<object> QueryDataLXYL(string lot, string wo, string bt, string et, string workshop, string pallet_nbr, string sale_order, string containerno, string check_nbr, string CrysType)
        {

            // The SQL rows are read into a list with ToList and post-processed inside this using
            // block, so nothing depends on the context after it is disposed.
            using (mesModel mes = new mesModel())
            {
                // Each fragment here starts with " and" so it can follow "where 1 = 1 " in the
                // outer select that fills #finalpower.
                string wheresql = "";
                // The fragments here have no leading space and rely on the space after "where 1=1
                // " in the iv subquery. When both bounds are set, the closing quote of the first
                // literal is followed directly by "and", which SQL Server still reads as separate
                // tokens.
                string dtsql = "";
                // The end bound is only added together with the begin bound. Both go into the
                // inner iv subquery, so the date range cuts the test rows before any join.
                if (!string.IsNullOrEmpty(bt))
                {
                    // bt is compared as a quoted text literal, so it must be in a form SQL Server
                    // can convert for the comparison with wks_visit_date.
                    dtsql = dtsql + "and iv.wks_visit_date >= '" + SqlText(Convert.ToString(bt)) + "'";
                    // When et is empty, the ternary appends nothing and only the lower bound
                    // remains.
                    dtsql = dtsql + (string.IsNullOrEmpty(et) ? "" : "and iv.wks_visit_date <= '" + SqlText(Convert.ToString(et)) + "'");
                }
                // Every filter is optional and skipped on null or empty input. These conditions
                // sit in the outer WHERE after the left joins, so filtering on a joined column
                // drops modules that have no matching joined row.
                wheresql += string.IsNullOrEmpty(workshop) ? "" : " and wo.area_code = '" + SqlText(Convert.ToString(workshop)) + "'";
                // This is an exact match on wo_mfg.workorder, which is reached through
                // assembly_status. A module whose status row or work order is missing therefore
                // drops out once this filter is set.
                wheresql += string.IsNullOrEmpty(wo) ? "" : " AND wo.workorder = '" + SqlText(Convert.ToString(wo)) + "'";
                // lot is a comma-separated list of serial numbers, turned into a quoted IN list.
                wheresql += string.IsNullOrEmpty(lot) ? "" : " AND ast.serial_nbr in (" + SqlInList(Convert.ToString(lot)) + ")";
                // pal.pallet_nbr equals ast.pallet_nbr through the join, so this keeps modules on
                // that pallet that also have a pack_pallets row.
                wheresql += string.IsNullOrEmpty(pallet_nbr) ? "" : " AND pal.pallet_nbr = '" + SqlText(Convert.ToString(pallet_nbr)) + "'";
                // sale_order is read from wo_mfg, so it matches through the module's work order,
                // not through the pallet.
                wheresql += string.IsNullOrEmpty(sale_order) ? "" : " AND wo.sale_order = '" + SqlText(Convert.ToString(sale_order)) + "'";
                // tcontainerpallet is joined on ast.pallet_nbr = palletno, so modules on pallets
                // with no container row can never match a container filter.
                wheresql += string.IsNullOrEmpty(containerno) ? "" : " and wh.containerno =  '" + SqlText(Convert.ToString(containerno)) + "'";
                // check_nbr belongs to pack_pallets, so the filter matches every module on the
                // pallets that carry that number.
                wheresql += string.IsNullOrEmpty(check_nbr) ? "" : " and pal.check_nbr =  '" + SqlText(Convert.ToString(check_nbr)) + "'";
                // The filter compares crys_type_value, but the output column CrystalType shows
                // crys_type_desc. The caller must therefore pass the value code, not the text the
                // report displays.
                wheresql += string.IsNullOrEmpty(CrysType) ? "" : " and pro.crys_type_value =  '" + SqlText(Convert.ToString(CrysType)) + "'";
                // Runs as one batch on a single connection, so each temp table is dropped if it
                // exists before it is rebuilt. #finalpower holds one row per test record, #defaAll
                // the defects from H and RL visits, and #defaDetail those defects joined per
                // module as "type(position),...". STUFF removes the leading comma.
                string sql = @"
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
,ast.[power_grade]
,ast.current_grade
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
--,CONVERT(numeric(18,0),bom.serial_requirement) serial_requirement
,CASE  WHEN pro.process_type_desc like '%半片%' THEN pro.cell_qty/2  ELSE pro.cell_qty END serial_requirement
into #finalpower
from (
	select iv.*
	from mes_level2_iface.dbo.iv iv
	-- left join config_workstation wks on iv.wks_id = wks.wks_id
	where 1=1 " + dtsql + @"
) iv
left join mes_main.dbo.assembly_status ast
on ast.serial_nbr = iv.serial_nbr
left join mes_main.dbo.wo_mfg wo
on ast.workorder = wo.workorder
left join mes_main.dbo.pack_pallets pal
on pal.pallet_nbr = ast.pallet_nbr
left join [mes_main].[dbo].[df_pallet_status] pals
on pal.pallet_status = pals.pallet_status
LEFT join [mes_main].[dbo].[config_products] pro
on pro.product_code=ast.product_code
left join wh.dbo.tcontainerpallet wh
on ast.pallet_nbr =wh.palletno
--left join [mes_main].[dbo].[trace_componnet_lot] tl
--on IV.serial_nbr =tl.serial_nbr and tl.part_type='CELL'
--left join [mes_main].[dbo].[config_bom] bom
--on bom.bom_part_nbr =tl.part_nbr and bom.part_type='CELL'  and wo.product_code=bom.product_code
where 1 = 1 " + wheresql + @"

order by iv.wks_visit_date

if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#defaAll') and type='U')
begin
	drop table #defaAll   --删除临时表#finalpower
end
	select def.serial_nbr, ty.defect_type_desc,def.defect_position into #defaAll from [mes_main].[dbo].defects def
 left join [mes_main].[dbo].config_defect_type ty on def.defect_type_id =ty.defect_type_id
 left join mes_main.dbo.qc_visit qc on def.aiid = qc.aiid
where qc.visit_type in('H','RL') and def.serial_nbr in (select serial_nbr from #finalpower )

if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#defaDetail') and type='U')
begin
	drop table #defaDetail   --删除临时表#defaDetail
end

select serial_nbr,stuff((select ','+defect_type_desc+'('+defect_position+')'  from #defaAll t2 where t2.serial_nbr=t1.serial_nbr for xml path('')),1,1,'') as result into #defaDetail from #defaAll t1 group by serial_nbr


select  distinct a.serial_nbr SerialNum,
CASE a.final_grade
	WHEN 'A1' THEN ''
	ELSE de.result
END as result,
a.workorder WorkOrder,a.sale_order OrderNum
,a.pallet_nbr PalletNum,a.pallet_status_desc PalletStatus,a.pack_seq PackRank
,a.wks_visit_date TestTime,a.wks_visit_date_time Time,a.wks_id TestMachineNum,a.crys_type CrystalType
,a.container_nbr ContainerNum,b.power_grade PowerGrade,b.current_grade CurrentGrade
,a.exterior_grade AppearanceGrade,a.el_grade ElGrade,a.final_grade FinalGrade,a.serial_requirement BatteryChipCount
,a.voc VOC,a.isc ISC,a.vpm VPM,a.ipm IPM,a.pmax Pmax,a.ff FF,a.rs RS,a.rsh RSH,a.eff EFF,a.env_temp Envtmp,a.tmod Tmod, a.sun_ref
,b.cell_supplier BatteryChipManufacturers,b.cell_uop SingleChipPower,b.cell_color BatteryChipColor
,b.cell_grade BatteryChipGrade,b.cell_type BatteryChipType,b.cell_eff BatteryChipEfficiencyFile,b.cell_size BatteryChipSize
,weld.wks_id WeldFacility,CONVERT(varchar(100),weld.wks_visit_date, 120) WeldTime
,laminate.wks_id LaminateFacility,CONVERT(varchar(100),laminate.wks_visit_date, 120) LaminateTime
,lamination.wks_id LaminationFacility,CONVERT(varchar(100),lamination.wks_visit_date, 120) LaminationTime
,frame.wks_id FrameFacility,CONVERT(varchar(100),frame.wks_visit_date, 120) FrameTime
,complete.wks_id CompleteFacility,CONVERT(varchar(100),complete.wks_visit_date, 120) CompleteTime,hel.wks_id,hel.operator,CONVERT(varchar(100),hel.wks_visit_date, 120) heltime,
qelde.qeldef
 from #finalpower a
 left join #defaDetail de on a.serial_nbr=de.serial_nbr
left join (
	select iv.serial_nbr,sup.descriptions cell_supplier
	,cmc.cell_uop/*单片功率*/
	, cmc.cell_color/*电池颜色*/
	, cmc.cell_grade/*电池片等级*/
	, cmc.cell_type/*电池片类型*/
	,case when eff.attr_code = 'cell_eff' then eff.attr_value end cell_eff/*电池片效率档*/
	,case when lotsize.attr_code = 'cell_size' then lotsize.attr_value end cell_size/*片源规格*/
	,cast(ng.gear as int) power_grade,nc.gear current_grade
	-- from mes_level2_iface.dbo.iv iv
	from #finalpower iv
	left join mes_main.dbo.assembly_status a
	on iv.serial_nbr = a.serial_nbr
    left join mes_main.dbo.config_products prod
	on a.product_code = prod.product_code
	left join mes_main.dbo.wo_mfg wm
	on a.workorder = wm.workorder
	-- left join(select * from  mes_main.dbo.trace_componnet_lot where serial_nbr in (select serial_nbr from #finalpower )and part_type = 'cell') ab
	left join mes_main.dbo.trace_componnet_lot ab
	on iv.serial_nbr = ab.serial_nbr and ab.part_type = 'cell'
	left join  mes_level4_iface.dbo.master_supplier 
			sup
	on ab.supplier_code = sup.supplier_code
        left join ( select cmc.part_nbr,cmc.attr_value cell_uop	
							,MAX(case when attr.attr_code = 'cell_color' THEN  attr.attr_value else null END ) as cell_color
							,MAX(case when attr.attr_code = 'cell_grade' THEN  attr.attr_value else null END ) as cell_grade
							,MAX(case when attr.attr_code = 'cell_type' THEN  attr.attr_value else null END ) as cell_type
							from [mes_main].[dbo].[config_mat_attr] cmc
							left join[mes_main].[dbo].[config_mat_attr]	attr on cmc.part_nbr=attr.[part_nbr]
							WHERE cmc.attr_code = 'cell_uop' and cmc.part_type = 'CELL'
							GROUP BY cmc.part_nbr,cmc.attr_value) cmc 	on  ab.part_nbr=cmc.[part_nbr]
	left join[mes_main].[dbo].[config_mat_cell_attr] eff on  ab.lot_nbr=eff.lot_nbr and eff.attr_code = 'cell_eff'
	-- left join[mes_main].[dbo].[config_mat_attr] csize  --电池片面积
	-- on  ab.part_nbr=csize.[part_nbr] and csize.attr_code = 'cell_large'
    left join [mes_main].[dbo].[config_mat_attr] lotsize--子批电池片面积
	on lotsize.part_nbr = ab.part_nbr and lotsize.attr_code = 'cell_large'
	-- left join [mes_main].[dbo].[config_mat_attr] loteff --子批电池片功率
	-- on loteff.part_nbr = ab.part_nbr and loteff.attr_code = 'cell_uop'
	-- 功率档与电流档获取最新
    left join [mes_main].[dbo].[NormalGear] ng
    on ng.workorder = a.ex_workorder and ng.Type in ('NormalPowerGear')
    and  iv.pmax>=ng.Min and  iv.pmax<ng.Max
    left join  mes_main.dbo.WoSettingOption s
	on ng.OptionId=s.Id
	and s.value='≤Pmax<'
    left join mes_main.dbo.NormalGear nc
    on nc.workorder=a.ex_workorder and nc.Type in ('NormalCurrentGear')
    and nc.ManagerData=ng.Gear
    and iv.ipm>=nc.min
	and iv.ipm<nc.Max
    -- where iv.serial_nbr in (select serial_nbr from #finalpower )
) b
on a.serial_nbr = b.serial_nbr
left join (select b.* from (select MAX(aiid) aiid ,b.serial_nbr,a.process_code from mes_main.dbo.config_workstation a
  left join mes_main.dbo.trace_workstation_visit b
  on a.wks_id = b.wks_id
  where a.process_code = 'M10' and b.serial_nbr in (select serial_nbr from #finalpower)
  group by a.process_code,b.serial_nbr) a 
  left join mes_main.dbo.trace_workstation_visit b on a.aiid = b.aiid )weld
  on weld.serial_nbr = a.serial_nbr
	left join (select b.* from (select MAX(aiid) aiid ,b.serial_nbr,a.process_code from mes_main.dbo.config_workstation a
  left join mes_main.dbo.trace_workstation_visit b
  on a.wks_id = b.wks_id
  where a.process_code = 'M15' and b.serial_nbr in (select serial_nbr from #finalpower)
  group by a.process_code,b.serial_nbr) a 
  left join mes_main.dbo.trace_workstation_visit b on a.aiid = b.aiid) laminate
	on a.serial_nbr = laminate.serial_nbr
	left join (select b.* from (select MAX(aiid) aiid ,b.serial_nbr,a.process_code from mes_main.dbo.config_workstation a
  left join mes_main.dbo.trace_workstation_visit b
  on a.wks_id = b.wks_id
  where a.process_code = 'N30' and b.serial_nbr in (select serial_nbr from #finalpower)
  group by a.process_code,b.serial_nbr) a 
  left join mes_main.dbo.trace_workstation_visit b on a.aiid = b.aiid) lamination
	on a.serial_nbr = lamination.serial_nbr
	left join (select b.* from (select MAX(aiid) aiid ,b.serial_nbr,a.process_code from mes_main.dbo.config_workstation a
  left join mes_main.dbo.trace_workstation_visit b
  on a.wks_id = b.wks_id
  where a.process_code = 'M45' and b.serial_nbr in (select serial_nbr from #finalpower)
  group by a.process_code,b.serial_nbr) a 
  left join mes_main.dbo.trace_workstation_visit b on a.aiid = b.aiid) frame
	on a.serial_nbr = frame.serial_nbr
	left join (select b.* from (select MAX(aiid) aiid ,b.serial_nbr,a.process_code from mes_main.dbo.config_workstation a
  left join mes_main.dbo.trace_workstation_visit b
  on a.wks_id = b.wks_id
  where a.process_code = 'N60' and b.serial_nbr in (select serial_nbr from #finalpower)
  group by a.process_code,b.serial_nbr) a 
  left join mes_main.dbo.trace_workstation_visit b on a.aiid = b.aiid) complete
	on a.serial_nbr = complete.serial_nbr
  left join (select aa.serial_nbr,aa.wks_visit_date,bb.wks_id,bb.operator from (select a.serial_nbr,max(a.wks_visit_date) wks_visit_date from [mes_level2_iface].[dbo].[el] a
		left join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'HEL'
		where a.serial_nbr in (select serial_nbr from #finalpower )
		group by a.serial_nbr) aa
		left join (select a.wks_id,a.serial_nbr,a.wks_visit_date wks_visit_date,a.operator from [mes_level2_iface].[dbo].[el] a
		left join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'HEL'
	    where a.serial_nbr in (select serial_nbr from #finalpower )) bb
		on aa.serial_nbr = bb.serial_nbr and aa.wks_visit_date = bb.wks_visit_date) hel
	on a.serial_nbr = hel.serial_nbr
	left join (
		select serial_nbr,stuff((select ','+wks_desc+'-'+defect_type_name  from 
		(select a.serial_nbr,c.wks_desc,b.defect_type_name 
		from mes_main.dbo.defects a
		left join mes_main.dbo.config_defect_type b on b.defect_type_id=a.defect_type_id
		left join mes_main.dbo.config_workstation c on c.wks_id = a.wks_id 
		where c.process_code='QEL' and a.serial_nbr in (select serial_nbr from #finalpower )) t2 
		where t2.serial_nbr=t1.serial_nbr for xml path('')),1,1,'') as qeldef  from (
		select a.serial_nbr,c.wks_desc,b.defect_type_name 
		from mes_main.dbo.defects a
		left join mes_main.dbo.config_defect_type b on b.defect_type_id=a.defect_type_id
		left join mes_main.dbo.config_workstation c on c.wks_id = a.wks_id 
		where c.process_code='QEL' and a.serial_nbr in (select serial_nbr from #finalpower )
		) t1 group by serial_nbr ) qelde on qelde.serial_nbr = a.serial_nbr
";
                // Each row comes back as a dynamic object whose property names are the column
                // aliases in the final SELECT, so renaming an alias breaks the property access
                // below.
                List<object> results = ((IEnumerable<object>)mes.DynamicListFromSql(sql, null)).ToList();
                // The loop changes the rows in place, so the list returned below carries the
                // converted and computed values.
                foreach (dynamic item in results)
                {
                    // The temperatures arrive as VARCHAR from the SQL casts and are turned back
                    // into numbers here. Sun reference and cell power are converted the same way.
                    item.Envtmp = NumberUtility.Double(item.Envtmp);
                    // Tmod is the alias of surf_temp, which the SQL casts to VARCHAR(10) with two
                    // decimals.
                    item.Tmod = NumberUtility.Double(item.Tmod);
                    // sun_ref is selected from iv without a cast and is passed through the same
                    // conversion as the temperature fields.
                    item.sun_ref = NumberUtility.Double(item.sun_ref);
                    // SingleChipPower comes from the cell_uop attr_value of config_mat_attr. It is
                    // converted here before the next line reads it, so the two steps must stay in
                    // this order.
                    item.SingleChipPower = NumberUtility.Double(item.SingleChipPower);
                    // The three operands are kept as dynamic, so the arithmetic and Math.Round
                    // calls below are bound at run time on the types GetDouble returns.
                    dynamic singlechippower = Extensions.GetDouble(item.SingleChipPower);
                    // BatteryChipCount is serial_requirement from the SQL: cell_qty, halved when
                    // process_type_desc matches the LIKE pattern. For example, a cell_qty of 144
                    // gives 72.
                    dynamic serialrequirement = Extensions.GetDouble(item.BatteryChipCount);
                    // Pmax is the raw iv.pmax of the test record, with no grade-based scaling
                    // applied.
                    dynamic pmax = Extensions.GetDouble(item.Pmax);
                    // Rated power is cell power times cell count, for example 5.5 W x 72 = 396.
                    dynamic ratedpower = Math.Round(singlechippower * serialrequirement, 2);
                    // Worked example: with Pmax 390 and rated power 396, loss is (396 - 390) /
                    // 396, giving 1.52%, and the ratio gives 98.48%.
                    dynamic powerlost = (ratedpower - pmax) / ratedpower;//功率损耗
                    // Before rounding, ratio and powerlost sum to exactly 1, because (R - P) / R +
                    // P / R = 1 for the same rated power R.
                    dynamic ratio = pmax / ratedpower;
                    // ROI and PowerLost are returned as percentage strings rounded to two
                    // decimals. They always add up to about 100%, since both come from the same
                    // rated power.
                    item.ROI = Math.Round(ratio * 100, 2).ToString() + "%";
                    // Math.Round with no rounding mode rounds a midpoint to the even digit. A
                    // value of exactly 1.525, for example, becomes 1.52.
                    item.PowerLost = Math.Round(powerlost * 100, 2).ToString() + "%";
                    // RatedPower is passed through NumberUtility.Double like the SQL text columns,
                    // while StandardPower below keeps the value from Math.Round.
                    item.RatedPower = NumberUtility.Double(ratedpower);
                    // StandardPower keeps the raw rounded value and RatedPower the value after
                    // NumberUtility.Double.
                    item.StandardPower = ratedpower;
                }

                // Each returned row keeps every column alias of the final SELECT plus the four
                // fields set in the loop.
                return results;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil. Null gives an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            // This is used by every single-value filter above and by SqlInList for each entry of
            // the lot list.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// This is called only when lot is non-empty. Duplicate entries are kept, so "a,a" gives
        /// 'a','a', which IN treats as one value.
        /// </summary>
        private static string SqlInList(string values)
        {
            // Splits on commas, trims spaces and any surrounding single quotes, then quotes each
            // entry again. So "a, 'b'" becomes 'a','b'. An empty entry, as from a trailing comma,
            // becomes ''.
            return string.Join(",", values.Split(',').Select(v => "'" + SqlText(v.Trim().Trim('\'')) + "'"));
        }
    }
}
