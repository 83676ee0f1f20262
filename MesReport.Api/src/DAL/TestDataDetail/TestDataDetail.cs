/*
 * Runs a report query over module test records joined with assembly status, work order, material,
 * cell, pallet, container and part data, and returns the rows as a list. Each non-empty argument
 * adds one SQL condition, with a named parameter, to a string that is spliced into the inner query
 * after "where 1=1". The outer query derives rated power and a percentage from the part
 * description and the measured power. Rows are sorted by the last two characters of the pallet
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Data.SqlClient;
using Apewer;

namespace Warehouse.DAL.TestDataDetail
{
    public partial class TestDataDetail
    {
        /// <summary>
        /// Every argument is optional. A null or empty value adds no condition, so with all of them
        /// empty the query returns every joined row. Date bounds are passed as strings and compared
        /// with wks_visit_date on the server.
        /// </summary>
        public List<object> QueryData2(string lot, string wo, string bt, string et, string workshop, string pallet_nbr,string sale_order, string containerno,string check_nbr)
        {
            // The context is disposed when the block ends, so the result is turned into a list
            // before returning.
            using (mesModel db = new mesModel())
            {
                // Every fragment starts with " and", so it can follow "where 1=1" in any
                // combination. Each fragment gets exactly one parameter of the same name.
                string left_sql = "";
                List<SqlParameter> parameter = new List<SqlParameter>();
                // The end bound is only added together with the begin bound, when et is given. Both bounds
                // are inclusive on the test visit time.
                if (!String.IsNullOrEmpty(bt))
                {
                    left_sql += " and iv.wks_visit_date >= @bt";
                    parameter.Add(new SqlParameter("@bt", Convert.ToString(bt)));
                    // A null or empty end time adds no upper bound.
                    if (!String.IsNullOrEmpty(et))
                    {
                        left_sql += " and iv.wks_visit_date <= @et";
                        parameter.Add(new SqlParameter("@et", Convert.ToString(et)));
                    }
                }
                if (!String.IsNullOrEmpty(workshop))
                {
                    // This is a prefix match: "A1" matches area codes "A1" and "A1-2".
                    left_sql += " and wm.area_code LIKE @workshop + '%'";
                    parameter.Add(new SqlParameter("@workshop", Convert.ToString(workshop)));
                }
                if (!String.IsNullOrEmpty(wo))
                {
                    left_sql += " AND wm.workorder = @wo";
                    parameter.Add(new SqlParameter("@wo", Convert.ToString(wo)));
                }
                if (!String.IsNullOrEmpty(lot))
                {
                    left_sql += " AND iv.serial_nbr = @lot";
                    parameter.Add(new SqlParameter("@lot", Convert.ToString(lot)));
                }
                if (!String.IsNullOrEmpty(pallet_nbr))
                {
                    // BZ is left joined, but an equality test on one of its columns drops rows
                    // with no pallet, because NULL never equals a value.
                    left_sql += " AND bz.pallet_nbr = @pallet_nbr";
                    parameter.Add(new SqlParameter("@pallet_nbr", Convert.ToString(pallet_nbr)));
                }
                if (!String.IsNullOrEmpty(sale_order))
                {
                    left_sql += " AND wm.sale_order = @sale_order";
                    parameter.Add(new SqlParameter("@sale_order", Convert.ToString(sale_order)));
                }
                if (!String.IsNullOrEmpty(containerno))
                {
                    // As with the pallet filter, setting a container number drops rows that have
                    // no container record.
                    left_sql += " and pg.containerno = @containerno";
                    parameter.Add(new SqlParameter("@containerno", Convert.ToString(containerno)));
                }
                if (!String.IsNullOrEmpty(check_nbr))
                {
                    left_sql += " and BZ.check_nbr = @check_nbr";
                    parameter.Add(new SqlParameter("@check_nbr", Convert.ToString(check_nbr)));
                }


                // Both sample_status and wo_mfg are inner joins, so a serial without a status row
                // or a work order row is never returned. DPGL is the part description text
                // starting one character after the position dbo.fn_find gives for 5. Its length is
                // the gap to the position for 6, minus 2, or 0 when that gap is not positive. For
                // example, positions 10 and 15 give 3 characters starting at 11. EDGL is DPGL as
                // decimal(10,2) times cell_qty. CTM is pmax/EDGL*100 rounded to two places, with
                // '%' appended: 400/420 gives "95.24%". Style 120 makes wks_visit_date a
                // yyyy-mm-dd hh:mi:ss string.
                string sql = @"select  a.[product_code]/*组件类型*/
	   ,a.power_grade/*功率档位*/
	   ,convert(varchar(100),a.[wks_visit_date],120) as wks_visit_date/*测试时间*/
      ,a.[wks_id]/*机台号*/
    ,a.containerno/*柜号*/
    ,a.pallet_nbr/*托盘号*/
    ,a.[serial_nbr] /*组件序列号*/
    ,a.pmax
    ,a.[isc]
    ,a.voc
    ,a.[ipm]
    ,a.vpm
        ,a.[ff] 
        ,a.current_grade/*电流档位*/  
      ,a.[workorder] as workorder/*工单号*/
      ,a.cell_uop/*电池片功率*/
      ,a.cell_eff/*电池片效率*/
      --,a.[ipm]
      ,a.[rs]
      ,a.[rsh]
      ,a.[eff]
      ,a.[env_temp]
      ,a.[surf_temp]
      ,a.[temp]
      ,a.[ivfile_path] 
      ,a.[cell_part_nbr]/*电池料号*/
      ,a.[cell_lot_nbr]/*电池批号*/
      ,a.[cell_supplier_code]/*电池供应商*/
      ,a.[glass_part_nbr]/*玻璃料号*/
      ,a.[glass_supplier_code]/*玻璃供应商*/
      ,a.[glass_lot_nbr]/*电池批号*/
      ,a.[eva_part_nbr]/*EVA料号*/
      ,a.[eva_supplier_code]/*EVA供应商*/
      ,a.[eva_lot_nbr]/*EVA批号*/
      ,a.[bks_part_nbr]/*背板料号*/
      ,a.[bks_supplier_code]/*背板供应商*/
      ,a.[bks_lot_nbr]/*背板批号*/
      ,a.[frame_part_nbr]/*型材料号*/
      ,a.[frame_supplier_code]/*型材供应商*/
      ,a.[frame_lot_nbr]/*型材批号*/
      ,a.[jbox_part_nbr]/*接线盒料号*/
      ,a.[jbox_supplier_code]/*接线盒供应商*/
      ,a.[jbox_lot_nbr]/*接线盒批号*/
      ,a.[huiliu_part_nbr]
      ,a.[huiliu_supplier_code]
      ,a.[huiliu_lot_nbr]
      ,a.[hulian_part_nbr]
      ,a.[hulian_supplier_code]
      ,a.[hulian_lot_nbr]
      ,a.el_grade     
	  ,a.DPGL
	  ,a.cell_qty
	  ,a.EDGL
	  ,cast(convert(DECIMAL(18,2),a.pmax/a.EDGL*100) as varchar)+'%' as CTM
 from (select 
	   ab.[product_code]/*组件类型*/
	   ,sm.power_grade/*功率档位*/
	   ,convert(varchar(100),iv.[wks_visit_date],120) as wks_visit_date/*测试时间*/
      ,iv.[wks_id]/*机台号*/
    ,pg.containerno/*柜号*/
    ,BZ.pallet_nbr/*托盘号*/
    ,iv.[serial_nbr] /*组件序列号*/
    ,iv.[voc]
    ,iv.[isc]
    ,iv.[vpm]
        ,iv.[ipm]
        ,iv.[pmax]
        ,iv.[ff] 
        ,sm.current_grade/*电流档位*/  
      ,ab.[workorder] as workorder/*工单号*/
      ,cmc.cell_uop/*电池片功率*/
      ,cmc.cell_eff/*电池片效率*/
      --,iv.[ipm]
      ,iv.[rs]
      ,iv.[rsh]
      ,iv.[eff]
      ,iv.[env_temp]
      ,iv.[surf_temp]
      ,iv.[temp]
      ,iv.[ivfile_path] 
      ,ab.[cell_part_nbr]/*电池料号*/
      ,ab.[cell_lot_nbr]/*电池批号*/
      ,ab.[cell_supplier_code]/*电池供应商*/
      ,ab.[glass_part_nbr]/*玻璃料号*/
      ,ab.[glass_supplier_code]/*玻璃供应商*/
      ,ab.[glass_lot_nbr]/*电池批号*/
      ,ab.[eva_part_nbr]/*EVA料号*/
      ,ab.[eva_supplier_code]/*EVA供应商*/
      ,ab.[eva_lot_nbr]/*EVA批号*/
      ,ab.[bks_part_nbr]/*背板料号*/
      ,ab.[bks_supplier_code]/*背板供应商*/
      ,ab.[bks_lot_nbr]/*背板批号*/
      ,ab.[frame_part_nbr]/*型材料号*/
      ,ab.[frame_supplier_code]/*型材供应商*/
      ,ab.[frame_lot_nbr]/*型材批号*/
      ,ab.[jbox_part_nbr]/*接线盒料号*/
      ,ab.[jbox_supplier_code]/*接线盒供应商*/
      ,ab.[jbox_lot_nbr]/*接线盒批号*/
      ,ab.[huiliu_part_nbr]
      ,ab.[huiliu_supplier_code]
      ,ab.[huiliu_lot_nbr]
      ,ab.[hulian_part_nbr]
      ,ab.[hulian_supplier_code]
      ,ab.[hulian_lot_nbr]
      ,sm.el_grade     
      ,SUBSTRING(part.descriptions,dbo.fn_find('_',part.descriptions,5)+1,
case 
when dbo.fn_find('_',part.descriptions,6)-dbo.fn_find('_',part.descriptions,5) >0 then dbo.fn_find('_',part.descriptions,6)-dbo.fn_find('_',part.descriptions,5)-2
else 0
end) as DPGL
	 ,wm.cell_qty
	 ,CONVERT(decimal(10,2),SUBSTRING(part.descriptions,dbo.fn_find('_',part.descriptions,5)+1,
case 
when dbo.fn_find('_',part.descriptions,6)-dbo.fn_find('_',part.descriptions,5) >0 then dbo.fn_find('_',part.descriptions,6)-dbo.fn_find('_',part.descriptions,5)-2
else 0
end))*CONVERT(int,wm.cell_qty) as EDGL
	  from mes_level2_iface.dbo.iv iv 
	  inner join  [mes_main].[dbo].[assembly_status] sm on iv.serial_nbr = sm.serial_nbr
	  inner join  [mes_main].[dbo].[wo_mfg] wm on sm.workorder = wm.workorder
	  left join [mes_main].[dbo].[assembly_basis] ab on ab.serial_nbr=sm.serial_nbr
	  left join [mes_main].[dbo].[config_mat_cell]cmc on ab.cell_part_nbr=cmc.[part_nbr]
	  left join [mes_main].[dbo].[pack_pallets] BZ on BZ.pallet_nbr = SM.pallet_nbr
	  left join [wh].[dbo].[tcontainerpallet] PG ON PG.palletno = bz.pallet_nbr
	  left join mes_level4_iface.dbo.master_part part on ab.cell_part_nbr = part.bom_part_nbr
	  where 1=1 " + left_sql + @"
	  )a
    order by right(a.pallet_nbr,2)";
                // The SqlParameter list is only used to carry names and values. The dictionary
                // keys keep the '@' prefix, and each name is added at most once, so ToDictionary
                // gets no duplicate keys.
                return db.DynamicListFromSql(sql, parameter.ToDictionary(p => p.ParameterName, p => p.Value)).ToList();
            }
        }
    }
}
