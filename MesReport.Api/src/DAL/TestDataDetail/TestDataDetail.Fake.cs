/*
 * Builds and runs one SQL query that returns module IV test results joined with assembly,
 * work-order, material, pallet and container data, filtered by whichever optional arguments are
 * given. Filter text is built first, with each value passed through EscapeSqlLiteral, and then
 * spliced after "where 1=1" in an inner query. An outer query derives the reported pmax, voc, vpm
 * and CTM from the inner columns. Rows come back as dynamic objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Warehouse.DAL.TestDataDetail
{
    public partial class TestDataDetail
    {
        /// <summary>
        /// Each string argument adds one filter only when it is non-empty, so passing all nulls or
        /// empty strings returns every joined row. Results are sorted by the last two characters of
        /// pallet_nbr.
        /// </summary>
        public List<dynamic> QueryDataFake(string lot, string wo, string bt, string et, string workshop, string pallet_nbr, string sale_order, string containerno, string check_nbr)
        {
            #region 动态参数拼接
            // ToList runs inside this using block, so the list is built before the mesModel is
            // disposed.
            using (mesModel db = new mesModel())
            {
                // Stays empty when no filter applies; every clause begins with AND, which the
                // fixed "1=1" condition in the SQL accepts.
                string sqlWhere = "";
                // The lower and upper date bounds are added only when bt is set; the upper bound
                // also needs et set, and both are compared as text literals against wks_visit_date.
                if (!string.IsNullOrEmpty(bt))
                {
                    sqlWhere = sqlWhere + "and iv.wks_visit_date >= '" + EscapeSqlLiteral(Convert.ToString(bt)) + "'";
                    if (!string.IsNullOrEmpty(et))
                        sqlWhere = sqlWhere + "and iv.wks_visit_date <= '" + EscapeSqlLiteral(Convert.ToString(et)) + "'";
                }
                // Filters on wm or iv columns come from inner joins, so they only narrow rows that
                // already have an assembly_status and wo_mfg match.
                sqlWhere += string.IsNullOrEmpty(wo) ? "" : " AND wm.workorder = '" + EscapeSqlLiteral(Convert.ToString(wo)) + "'";
                sqlWhere += string.IsNullOrEmpty(lot) ? "" : " AND iv.serial_nbr = '" + EscapeSqlLiteral(Convert.ToString(lot)) + "'";
                sqlWhere += string.IsNullOrEmpty(pallet_nbr) ? "" : " AND bz.pallet_nbr = '" + EscapeSqlLiteral(Convert.ToString(pallet_nbr)) + "'";
                sqlWhere += string.IsNullOrEmpty(sale_order) ? "" : " AND wm.sale_order = '" + EscapeSqlLiteral(Convert.ToString(sale_order)) + "'";
                // pg is left-joined, so filtering on containerno drops rows that have no container
                // record.
                sqlWhere += string.IsNullOrEmpty(containerno) ? "" : " and pg.containerno =  '" + EscapeSqlLiteral(Convert.ToString(containerno)) + "'";
                sqlWhere += string.IsNullOrEmpty(check_nbr) ? "" : " and BZ.check_nbr =  '" + EscapeSqlLiteral(Convert.ToString(check_nbr)) + "'";
                #endregion
                // ROUND with a third argument of 1 truncates rather than rounds. For pmax 412 the
                // 410–415 branch gives 412 × 0.9879 = 407.0148, which truncates to 407.01; voc and
                // vpm use the same pmax tiers. A pmax below 405 matches no branch, so the CASE
                // yields NULL. CTM divides the inner, unscaled a.pmax by EDGL. EDGL is DPGL times
                // cell_qty. DPGL is a substring of part.descriptions that starts after the
                // position dbo.fn_find gives for '_' and 5. Its length is the gap to the position
                // for 6, less 2, or 0 when that gap is not positive.
                string sql = @"select  a.[product_code]/*组件类型*/
	   ,a.power_grade/*功率档位*/
	   ,convert(varchar(100),a.[wks_visit_date],120) as wks_visit_date/*测试时间*/
	      ,a.[wks_id]/*机台号*/
	    ,a.containerno/*柜号*/
	    ,a.pallet_nbr/*托盘号*/
	    ,a.[serial_nbr] /*组件序列号*/
	    ,case 
	    when a.[pmax] >= 405 and a.pmax < 410 then ROUND(a.pmax,2,1)
	    when a.pmax >= 410 and a.pmax < 415 then ROUND(a.pmax*0.9879,2,1)
	    when a.pmax >= 415 then ROUND(a.pmax*0.98,2,1)
	    end pmax
	    ,round(a.[isc],2,1) isc
	    ,case 
	    when a.[pmax] >= 405 and a.pmax < 410 then ROUND(a.voc,2,1)
	    when a.pmax >= 410 and a.pmax < 415 then ROUND(a.voc*0.9879,2,1)
	    when a.pmax >= 415 then ROUND(a.voc*0.98,2,1)
	    end voc
	    ,round(a.[ipm],2,1) ipm
	    ,case 
	    when a.[pmax] >= 405 and a.pmax < 410 then ROUND(a.vpm,2,1)
	    when a.pmax >= 410 and a.pmax < 415 then ROUND(a.vpm*0.9879,2,1)
	    when a.pmax >= 415 then ROUND(a.vpm*0.98,2,1)
	    end vpm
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
	  where 1=1 " + sqlWhere + @"
	  )a
    order by right(a.pallet_nbr,2)";

                // The query is passed with a null parameter argument; the filter values are
                // already embedded as quoted literals in the SQL text.
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Turns a filter value into the body of a single-quoted SQL string literal used by the
        /// clauses above.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Null becomes an empty literal, and each single quote is doubled, so ab'c becomes
            // ab''c and the quote stays inside the literal.
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
