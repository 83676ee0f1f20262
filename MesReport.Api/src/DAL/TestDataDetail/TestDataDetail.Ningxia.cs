/*
 * Builds and runs a multi-statement SQL Server batch that returns per-module test records with
 * grades, cell attributes, station history and defect text, then derives power ratios in C#.
 * QueryDataNXYL turns each non-empty filter argument into an AND fragment appended after "where 1
 * = 1" over the IV measurement table. The batch fills #finalpower, collects those serials' defects
 * into #defaAll and #defaDetail, and joins these with cell attributes, gear tables and latest
 * station visits. Each returned row is then changed in place with numeric conversions and computed
 * members. SqlList builds the quoted IN list for the lot filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using Apewer;

namespace Warehouse.DAL.TestDataDetail
{
    public partial class TestDataDetail
    {
        /// <summary>
        /// Every argument is optional: a null or empty value adds no condition, so passing all of
        /// them empty returns every IV row the joins reach. lot may hold several comma-separated
        /// serial numbers, while every other filter is an exact match on one column. bt and et are
        /// compared as text against wks_visit_date.
        /// </summary>
        public List<dynamic> QueryDataNXYL(string lot, string wo, string bt, string et, string workshop, string pallet_nbr,string sale_order,
            string containerno, string check_nbr, string CrysType)
        {

            // The context is disposed at the end of this block, and the rows are read with ToList
            // inside it.
            using (var dbContext = new mesModel())
            {
                // Each fragment carries its own leading "and", so strWhere can be appended
                // straight after "where 1 = 1" without checking whether an earlier filter was
                // added.
                string strWhere = "";
                //测试时间段
                if (!string.IsNullOrEmpty(bt))
                {
                    // The time filter is applied only when bt is set, and et is used as the upper
                    // bound only when it is set too.
                    strWhere += "and iv.wks_visit_date >= '" + SqlText(Convert.ToString(bt)) + "'";
                    // With bt = "2024-01-01" and et empty, only the lower bound is emitted, so
                    // every test from that time on matches.
                    strWhere += string.IsNullOrEmpty(et) ? "" : "and iv.wks_visit_date <= '" + SqlText(Convert.ToString(et)) + "'";
                }

                //车间
                strWhere += string.IsNullOrEmpty(workshop) ? "" : " and wo.area_code = '" + SqlText(Convert.ToString(workshop)) + "'";
                //工单
                strWhere += string.IsNullOrEmpty(wo) ? "" : " AND wo.workorder = '" + SqlText(Convert.ToString(wo)) + "'";
                //子批
                strWhere += string.IsNullOrEmpty(lot) ? "" : " AND ast.serial_nbr in (" + SqlList(Convert.ToString(lot)) + ")";
                //托盘编码
                strWhere += string.IsNullOrEmpty(pallet_nbr) ? "" : " AND pal.pallet_nbr = '" + SqlText(Convert.ToString(pallet_nbr)) + "'";
                //订单号
                strWhere += string.IsNullOrEmpty(sale_order) ? "" : " AND wo.sale_order = '" + SqlText(Convert.ToString(sale_order)) + "'";
                //柜号
                strWhere += string.IsNullOrEmpty(containerno) ? "" : " and wh.containerno =  '" + SqlText(Convert.ToString(containerno)) + "'";
                //检验单号
                strWhere += string.IsNullOrEmpty(check_nbr) ? "" : " and pal.check_nbr =  '" + SqlText(Convert.ToString(check_nbr)) + "'";
                //晶型
                strWhere += string.IsNullOrEmpty(CrysType) ? "" : " and pro.crys_type_value =  '" + SqlText(Convert.ToString(CrysType)) + "'";

                // The batch drops each temp table if it already exists before recreating it with
                // SELECT INTO, so a second call on the same session does not fail on an existing
                // #finalpower, #defaAll or #defaDetail. serial_requirement is cell_qty halved when
                // process_type_desc contains '半片', for example 144 becomes 72. In #defaDetail, FOR
                // XML PATH joins a serial's defects as ",desc(pos),desc(pos)" and STUFF removes
                // the first comma. The final select blanks result when final_grade is 'A1'. Gear
                // columns come from NormalGear ranges keyed on ex_workorder, with Min <= pmax <
                // Max for power, and ManagerData equal to that power gear with Min <= ipm < Max
                // for current. The weld, laminate, lamination, frame and complete columns each
                // take the latest visit to a workstation with process code M10, M15, N30, M45 or
                // N60. qeldef lists "wks_desc-defect_type_name" pairs for QEL defects.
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
,iv.[ff] ff
,iv.[rs] rs
,iv.[rsh] rsh
,iv.[eff] eff
,iv.sun_ref
,CAST(CONVERT(numeric(18,2),iv.env_temp) AS VARCHAR(10)) env_temp
,CAST(CONVERT(numeric(18,2),iv.[surf_temp]) AS VARCHAR(10)) tmod
--,CONVERT(numeric(18,0),bom.serial_requirement) serial_requirement
,CASE  WHEN pro.process_type_desc like '%半片%' THEN pro.cell_qty/2  ELSE pro.cell_qty END serial_requirement
into #finalpower
from mes_level2_iface.dbo.iv iv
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
left join [mes_main].[dbo].[trace_componnet_lot] tl
on IV.serial_nbr =tl.serial_nbr and tl.part_type='CELL'
left join [mes_main].[dbo].[config_bom] bom
on bom.bom_part_nbr =tl.part_nbr and bom.part_type='CELL'  and wo.product_code=bom.product_code
where 1 = 1 " + strWhere + @"

order by iv.wks_visit_date

if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#defaAll') and type='U')
begin
	drop table #defaAll   --删除临时表#finalpower
end
	select def.serial_nbr, ty.defect_type_name,ty.defect_type_desc,def.defect_position into #defaAll from [mes_main].[dbo].defects def
 left join [mes_main].[dbo].config_defect_type ty on def.defect_type_id =ty.defect_type_id
where serial_nbr in (select serial_nbr from #finalpower )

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
,complete.wks_id CompleteFacility,CONVERT(varchar(100),complete.wks_visit_date, 120) CompleteTime,
qelde.qeldef
 from #finalpower a
 left join #defaDetail de on a.serial_nbr=de.serial_nbr
left join (
	select iv.serial_nbr,ab.supplier_code cell_supplier
	,case when cmc.attr_code = 'cell_uop' then cmc.attr_value end cell_uop/*单片功率*/
	,case when color.attr_code = 'cell_color' then color.attr_value end cell_color/*电池颜色*/
	,case when grade.attr_code = 'cell_grade' then grade.attr_value end cell_grade/*电池片等级*/
	,case when type.attr_code = 'cell_type' then type.attr_value end cell_type/*电池片类型*/
	,case when eff.attr_code = 'cell_eff' then eff.attr_value end cell_eff/*电池片效率档*/
	,case when lotsize.attr_code = 'cell_size' then lotsize.attr_value end cell_size/*片源规格*/
	,cast(ng.gear as int) power_grade,nc.gear current_grade
	from mes_level2_iface.dbo.iv iv
	left join mes_main.dbo.assembly_status a
	on iv.serial_nbr = a.serial_nbr
    left join mes_main.dbo.config_products prod
	on a.product_code = prod.product_code
	left join mes_main.dbo.wo_mfg wm
	on a.workorder = wm.workorder
	left join mes_main.dbo.trace_componnet_lot ab
	on iv.serial_nbr = ab.serial_nbr and ab.part_type = 'cell'
    left join[mes_main].[dbo].[config_mat_cell_attr]
			cmc
	on  ab.lot_nbr=cmc.lot_nbr and cmc.attr_code = 'cell_uop'
	left join[mes_main].[dbo].[config_mat_attr]
			color
	on ab.part_nbr=color.[part_nbr] and color.attr_code = 'cell_color'
	left join[mes_main].[dbo].[config_mat_attr]
			grade
	on  ab.part_nbr=grade.[part_nbr] and grade.attr_code = 'cell_grade'
	left join[mes_main].[dbo].[config_mat_attr]
			type
	on  ab.part_nbr=type.[part_nbr] and type.attr_code = 'cell_type'
	left join[mes_main].[dbo].[config_mat_cell_attr]
			eff
	on  ab.lot_nbr=eff.lot_nbr and eff.attr_code = 'cell_eff'
	left join[mes_main].[dbo].[config_mat_attr]
			csize  --电池片面积
	on  ab.part_nbr=csize.[part_nbr] and csize.attr_code = 'cell_large'
    left join [mes_main].[dbo].[config_mat_attr] lotsize--子批电池片面积
	on lotsize.part_nbr = ab.part_nbr and lotsize.attr_code = 'cell_large'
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
	left join (select aa.serial_nbr,aa.wks_visit_date,bb.wks_id  from (select a.serial_nbr,max(a.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit a
		inner join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'M15'
		group by a.serial_nbr) aa
		left join (select a.wks_id,a.serial_nbr,a.wks_visit_date wks_visit_date from mes_main.dbo.trace_workstation_visit a
		inner join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'M15') bb
		on aa.serial_nbr = bb.serial_nbr and aa.wks_visit_date = bb.wks_visit_date) laminate
	on a.serial_nbr = laminate.serial_nbr
	left join (select aa.serial_nbr,aa.wks_visit_date,bb.wks_id from (select a.serial_nbr,max(a.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit a
		inner join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'N30'
		group by a.serial_nbr) aa
		left join (select a.wks_id,a.serial_nbr,a.wks_visit_date wks_visit_date from mes_main.dbo.trace_workstation_visit a
		inner join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'N30') bb
		on aa.serial_nbr = bb.serial_nbr and aa.wks_visit_date = bb.wks_visit_date) lamination
	on a.serial_nbr = lamination.serial_nbr
	left join (select aa.serial_nbr,aa.wks_visit_date,bb.wks_id from (select a.serial_nbr,max(a.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit a
		inner join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'M45'
		group by a.serial_nbr) aa
		left join (select a.wks_id,a.serial_nbr,a.wks_visit_date wks_visit_date from mes_main.dbo.trace_workstation_visit a
		inner join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'M45') bb
		on aa.serial_nbr = bb.serial_nbr and aa.wks_visit_date = bb.wks_visit_date) frame
	on a.serial_nbr = frame.serial_nbr
	left join (select aa.serial_nbr,aa.wks_visit_date,bb.wks_id from (select a.serial_nbr,max(a.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit a
		inner join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'N60'
		group by a.serial_nbr) aa
		left join (select a.wks_id,a.serial_nbr,a.wks_visit_date wks_visit_date from mes_main.dbo.trace_workstation_visit a
		inner join mes_main.dbo.config_workstation b
		on a.wks_id = b.wks_id and b.process_code = 'N60') bb
		on aa.serial_nbr = bb.serial_nbr and aa.wks_visit_date = bb.wks_visit_date) complete
	on a.serial_nbr = complete.serial_nbr
	left join (
		select serial_nbr,stuff((select ','+wks_desc+'-'+defect_type_name  from 
		(select a.serial_nbr,c.wks_desc,b.defect_type_name 
		from mes_main.dbo.defects a
		left join mes_main.dbo.config_defect_type b on b.defect_type_id=a.defect_type_id
		left join mes_main.dbo.config_workstation c on c.wks_id = a.wks_id 
		where a.process_code='QEL') t2 
		where t2.serial_nbr=t1.serial_nbr for xml path('')),1,1,'') as qeldef  from (
		select a.serial_nbr,c.wks_desc,b.defect_type_name 
		from mes_main.dbo.defects a
		left join mes_main.dbo.config_defect_type b on b.defect_type_id=a.defect_type_id
		left join mes_main.dbo.config_workstation c on c.wks_id = a.wks_id 
		where a.process_code='QEL'
		) t1 group by serial_nbr ) qelde on qelde.serial_nbr = a.serial_nbr
";
                // The result columns are the aliases in the final select, such as SerialNum, Pmax,
                // Envtmp and BatteryChipCount, and the loop below reads them by those names.
                var query = dbContext.DynamicListFromSql(sql).ToList();
                // Each row is changed in place, adding ROI, PowerLost, RatedPower and
                // StandardPower, so the list returned carries both the SQL columns and these
                // derived values.
                foreach (dynamic item in query)
                {
                    // Envtmp and Tmod come back as varchar because the SQL casts them to
                    // VARCHAR(10), so they are turned into numbers here.
                    item.Envtmp = Apewer.NumberUtility.Double(item.Envtmp);
                    item.Tmod = Apewer.NumberUtility.Double(item.Tmod);
                    item.sun_ref = Apewer.NumberUtility.Double(item.sun_ref);
                    // SingleChipPower is attr_value from the cell attribute table, read as a
                    // number.
                    item.SingleChipPower = Apewer.NumberUtility.Double(item.SingleChipPower);
                    // BatteryChipCount is the serial_requirement from the SQL, which is already
                    // halved for half-cut products.
                    var chipCount = Extensions.GetDouble(item.BatteryChipCount);
                    var pmax = Extensions.GetDouble(item.Pmax);
                    // BatteryChipEfficiencyFile is the cell_eff attribute of the module's cell
                    // lot.
                    var effFile = Extensions.GetDouble(item.BatteryChipEfficiencyFile);
                    // Worked example: effFile 23 and chipCount 144 give 33014.55 * 23 * 72 /
                    // 100000 = 546.720948, rounded to 546.72. Math.Round without a mode rounds an
                    // exact midpoint to the even digit.
                    var standardPower = Math.Round(33014.55 * effFile * (chipCount / 2) / 100000, 2);
                    // With standardPower 546.72 and pmax 540, lostRate is 6.72 / 546.72 ≈
                    // 0.012291, shown below as "1.23%". A negative value means pmax exceeded the
                    // standard power.
                    var lostRate = (standardPower - pmax) / standardPower;
                    // For the same numbers, powerRate is 540 / 546.72 ≈ 0.987708, shown as
                    // "98.77%". lostRate and powerRate always add up to 1. Division on doubles
                    // does not throw, so a zero standardPower gives infinity or NaN rather than an
                    // exception.
                    var powerRate = pmax / standardPower;
                    // ROI and PowerLost are strings with a percent sign, not numbers, so any
                    // sorting or sums on them must parse them first.
                    item.ROI = Math.Round(powerRate * 100, 2).ToString() + "%";
                    item.PowerLost = Math.Round(lostRate * 100, 2).ToString() + "%";
                    // RatedPower goes through NumberUtility.Double, while StandardPower holds the
                    // raw rounded double.
                    item.RatedPower = Apewer.NumberUtility.Double(standardPower);
                    item.StandardPower = standardPower;
                } 

                // The list holds one entry per distinct combination of selected columns, so a
                // serial can appear more than once if a join yields several differing values.
                return query;
            }
        }

        /// <summary>
        /// Turns a comma-separated value into a comma-separated list of single-quoted items for an
        /// SQL IN clause. Each piece has its whitespace trimmed first and then its surrounding
        /// single quotes, so " 'A1' ,B2" becomes the items A1 and B2, each passed through SqlText
        /// and wrapped in quotes.
        /// </summary>
        private static string SqlList(string value)
        {
            // A null input gives a null result. QueryDataNXYL calls this only when lot is
            // non-empty.
            if (value == null) return null;
            // Empty pieces are kept: "A,,B" yields three items, the middle one being the quoted
            // result of SqlText on an empty string. Inner spaces survive, because " ' A ' " trims
            // to "' A '" and then to " A ".
            return string.Join(",", value.Split(',').Select(x => "'" + SqlText(x.Trim().Trim('\'')) + "'"));
        }
    }
}
