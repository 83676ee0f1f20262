/*
 * Reads packing, test and shipment data for finished modules from the MES databases and returns it
 * as lists of dynamic rows. Every query method except QueryInfoRR opens its own mesModel, builds
 * one SQL string and passes it to DynamicListFromSql, so nothing is shared between calls.
 * QueryInfo2 and QueryInfoZX paste filter values into the SQL text. They double single quotes and
 * expand comma lists through QuotedList. QueryInfo and QueryDetailInfo put their values in a
 * parameter dictionary that goes to DynamicListFromSql with the SQL. QueryInfoZxByLine also turns
 * each row's pallet status code into display text after the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.PackOutput
{
    /// <summary>
    /// Has no fields, so each call is independent and one instance can run several queries.
    /// </summary>
    public class PackOutput
    {
        /// <summary>
        /// Turns a comma-separated string into a SQL IN-list body. Each item is trimmed and loses
        /// one pair of surrounding single quotes if it has them, then inner quotes are doubled and
        /// the item is quoted again. For example "'a', b,it's" becomes 'a','b','it''s'. An empty
        /// item still yields '' in the list, so "a,,b" gives 'a','','b'.
        /// </summary>
        private static string QuotedList(string values)
        {
            return string.Join(",", values.Split(',')
                .Select(v => v.Trim())
                .Select(v => v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'") ? v.Substring(1, v.Length - 2) : v)
                .Select(v => "'" + v.Replace("'", "''") + "'"));
        }
        /// <summary>
        /// 成品装柜出货履历
        /// </summary>
        public List<dynamic> QueryInfo2(string workshop, string bt, string et, string lot, string container, string pallet,string check,string workorder)
        {
            // The context is disposed when the using block ends. ToList runs the query before
            // that, so the rows are fully read while the connection is still open.
            using (var db = new mesModel())
            {
                // All joins are left joins from assembly_status, so a module with no IV, pallet or
                // material record still appears with nulls. The column fff divides pmax by
                // cell_qty times cell_uop after removing 'W' from both. For example, pmax 400 with
                // cell_qty "144" and cell_uop "2.9W" gives 400/417.6, about 0.958. Both values
                // must convert to float, and a zero product makes SQL Server raise a
                // divide-by-zero error. A pallet that matches several tcontainerpallet rows
                // repeats its modules once per container.
                string sql = @"SELECT ast.[pallet_nbr]/*托盘编码*/
,wh.containerno as container_nbr/*柜号*/
      ,ast.[serial_nbr] /*组件序列号*/
      ,ast.[workorder]/*工单号*/
      ,wm.sale_order
      ,ast.[power_grade]/*功率档位*/
      ,ast.current_grade/*电流档位*/
       ,ast.[product_code]/*装配件号*/
       ,ast.[el_grade]/*EL等级*/
       ,ast.exterior_grade
      ,ast.[final_grade]/*外观等级*/
      ,iv.wks_id
      ,CONVERT(varchar(100), ppk.[pack_date], 120) as pack_date/*封箱时间*/
       ,cpp.[descriptions]/*功率组*/
       ,dps.[pallet_status_desc]/*托盘状态*/
        ,dst.[descriptions] shift_type/*班次*/
          , cast(iv.[pmax] as numeric(18,2)) pmax
      ,cast(iv.[voc] as numeric(18,2)) voc
      ,cast(iv.[isc] as numeric(18,2)) isc
      ,cast(iv.[ff] as numeric(18,2)) ff
      ,cast(iv.[vpm] as numeric(18,2)) vpm
      ,cast(iv.[ipm] as numeric(18,2)) ipm
      ,cast(iv.[rs] as numeric(18,2)) rs
      ,cast(iv.[rsh] as numeric(18,2)) rsh
      ,cast(iv.[eff] as numeric(18,2)) eff
      ,cast(iv.[env_temp] as numeric(18,2)) env_temp
      ,cast(iv.[surf_temp] as numeric(18,2)) surf_temp
      ,cast(iv.[temp] as numeric(18,2)) temp
      ,iv.[ivfile_path] ivfile_path
     ,ast.[pack_seq]
     ,ppk.[check_nbr]
     ,ms.[descriptions] as cell_supplier/*电池片供应商*/
     ,cmc.cell_color_desc
     ,cmc.cell_type_desc
     ,'' /*电池片档位*/
      ,[cell_uop] /*电池片效率*/
      ,iv.[pmax]/(cast(REPLACE(cp.[cell_qty],'W','') as  float)*cast(REPLACE([cell_uop],'W','') as  float)) fff /*转换效率*/
      --,cp.[cell_qty]
      ,ab.[eva_supplier_code]/*EVA供应商*/
      ,cmeva.[eva_thickness] /*EVA规格*/
      ,ab.[eva_lot_nbr]/*EVA批号*/
       ,ab.[bks_supplier_code]/*背板供应商*/
       ,cmbks.[bks_thickness] /*bks规格*/
      ,ab.[bks_lot_nbr]/*背板批号*/
      ,ab.[glass_supplier_code]/*玻璃供应商*/
      ,cmglass.glass_thickness_desc /*玻璃规格*/
      ,ab.[glass_lot_nbr]/*电池批号*/
      ,ab.[jbox_supplier_code]/*接线盒供应商*/
      ,cmjbox.jbox_model_desc/*型材规格*/
      ,ab.[jbox_lot_nbr]/*接线盒批号*/
      ,ab.[frame_supplier_code]/*型材供应商*/
      ,cmframe.frame_thickness_desc/*型材规格*/
      ,ab.[frame_lot_nbr]/*型材批号*/
      ,wm.[customer]
      ,ppk.[product_code_original]
      --,ppk.container_nbr as batch
      ,CONVERT(varchar(100),iv.wks_visit_date, 120) as wks_visit_date /*测试时间*/
  FROM[mes_main].[dbo].[assembly_status]
        ast
left join[mes_level2_iface].[dbo].[iv]
        iv
on ast.[serial_nbr]=iv.[serial_nbr]
left join[mes_main].[dbo].[pack_pallets]
        ppk
on ast.[pallet_nbr]=ppk.[pallet_nbr]
left join[mes_main].[dbo].[df_pallet_status]
        dps
on ppk.[pallet_status]=dps.[pallet_status]
left join[mes_main].[dbo].[df_shift_type]
        dst
on ppk.[shift_type]=dst.[shift_type]
left join[mes_main].[dbo].[config_power_group]
        cpp
on ppk.[power_grade_group_id]=cpp.[power_grade_group_id]
left join[mes_main].[dbo].[assembly_basis]
        ab
on ast.[serial_nbr]=ab.[serial_nbr]
left join[mes_main].[dbo].[config_mat_cell]
        cmc
on  ab.[cell_part_nbr]=cmc.[part_nbr]
left join[mes_level4_iface].[dbo].[master_supplier]
        ms
on ab.[cell_supplier_code]=ms.[supplier_code]
left join[mes_main].[dbo].[config_products]
        cp
on ab.[product_code]=cp.[product_code]
left join[mes_main].[dbo].[wo_mfg]
        wm
on ast.[workorder]=wm.[workorder]
left join[mes_main].[dbo].[config_mat_eva]
        cmeva
on ab.[eva_part_nbr]=cmeva.[part_nbr]
left join[mes_main].[dbo].[config_mat_bks]
        cmbks
on ab.[bks_part_nbr]=cmbks.[part_nbr]
left join[mes_main].[dbo].[config_mat_glass]
        cmglass
on ab.glass_part_nbr=cmglass.part_nbr
left join[mes_main].[dbo].[config_mat_frame]
        cmframe
on ab.frame_part_nbr=cmframe.part_nbr
left join[mes_main].[dbo].[config_mat_jbox]
        cmjbox
on ab.jbox_part_nbr=cmjbox.part_nbr
left join wh.dbo.tcontainerpallet wh
on ast.pallet_nbr =wh.palletno
where 1=1 ";
                // Each filter is added only when its argument is neither null/empty nor the
                // literal two-character string ''. The non-short-circuit | is harmless here,
                // because comparing a null string with == does not throw. Escaping relies on
                // doubling single quotes inside the value.
                sql += string.IsNullOrEmpty(workshop) | workshop == "''" ? "" : " AND wm.area_code='" + Convert.ToString(workshop).Replace("'", "''") + "'";
                sql += string.IsNullOrEmpty(bt) | bt == "''" ? "" : " AND ppk.[pack_date]>='" + Convert.ToString(bt).Replace("'", "''") + "'";
                sql += string.IsNullOrEmpty(et) | et == "''" ? "" : " AND ppk.[pack_date]<='" + Convert.ToString(et).Replace("'", "''") + "'";
                // Container, pallet and serial filters accept several comma-separated values. For
                // example, container "C1,C2" adds wh.containerno in ( 'C1','C2' ).
                sql += string.IsNullOrEmpty(container) | container == "''" ? "" : " and wh.containerno in ( " + QuotedList(container) + " )";
                sql += string.IsNullOrEmpty(pallet) | pallet == "''" ? "" : " and ast.[pallet_nbr] in ( " + QuotedList(pallet) + " ) ";
                sql += string.IsNullOrEmpty(lot) | lot == "''" ? "" : " AND ast.[serial_nbr] in ( " + QuotedList(lot) + " )";
                sql += string.IsNullOrEmpty(check) | check == "''" ? "" : " AND ppk.[check_nbr]='" + Convert.ToString(check).Replace("'", "''") + "'";
                sql += string.IsNullOrEmpty(workorder) | workorder == "''" ? "" : " AND wm.workorder='" + Convert.ToString(workorder).Replace("'", "''") + "'";
                // The query string ends with "where 1=1 ", so every appended fragment can start
                // with AND without the first one needing special handling.
                return db.DynamicListFromSql(sql).ToList();
            }
        }


        /// <summary>
        /// 成品装柜出货履历
        /// </summary>
        public List<dynamic> QueryInfoZX(string workshop, string bt, string et, string lot, string container, string pallet, string check, string workorder)
        {
            using (var db = new mesModel())
            {
                // The filter fragment is built first and spliced into the batch text below. The
                // order of these assignments matters: the sql = @"..." statement reuses the
                // fragment through string concatenation.
                string sql = "";
                // Same filter rules as QueryInfo2, except that pack date and pallet come from
                // pack_pallets (ppk) rather than assembly_status.
                sql += string.IsNullOrEmpty(workshop) | workshop == "''" ? "" : " AND wm.area_code='" + Convert.ToString(workshop).Replace("'", "''") + "'";
                sql += string.IsNullOrEmpty(bt) | bt == "''" ? "" : " AND ppk.pack_date>='" + Convert.ToString(bt).Replace("'", "''") + "'";
                sql += string.IsNullOrEmpty(et) | et == "''" ? "" : " AND ppk.pack_date<='" + Convert.ToString(et).Replace("'", "''") + "'";
                sql += string.IsNullOrEmpty(container) | container == "''" ? "" : " and wh.containerno in ( " + QuotedList(container) + " )";
                sql += string.IsNullOrEmpty(pallet) | pallet == "''" ? "" : " and ppk.[pallet_nbr] in ( " + QuotedList(pallet) + " ) ";
                sql += string.IsNullOrEmpty(lot) | lot == "''" ? "" : " AND ast.[serial_nbr] in ( " + QuotedList(lot) + " )";
                sql += string.IsNullOrEmpty(check) | check == "''" ? "" : " AND ppk.[check_nbr]='" + Convert.ToString(check).Replace("'", "''") + "'";
                sql += string.IsNullOrEmpty(workorder) | workorder == "''" ? "" : " AND wm.workorder='" + Convert.ToString(workorder).Replace("'", "''") + "'";
                // The batch drops any leftover #packout in the session, fills it with one row per
                // module of each pallet plus its CELL trace record, and then adds the other
                // materials. The filters come after "where ppk.pallet_nbr is not null", so each
                // one must begin with AND. In the second SELECT, two PIVOTs over
                // trace_componnet_lot give lot numbers and part numbers per part type for each
                // serial. MAX keeps a single value when a serial has several records of one type.
                // RIGHT JOIN #packout keeps modules that have no such records. Each master_part
                // join also matches part_type, so a part number is described only by the entry of
                // its own material kind.
                sql = @"if exists (select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb..#packout') and type='U')
begin
	drop table #packout   --删除临时表#temp
end
SELECT 
        wh.containerno as container_nbr/*柜号*/
        ,ast.[pallet_nbr]/*托盘编码*/
        ,ast.[pack_seq]/*包装顺序*/
      ,ast.[workorder]/*工单号*/
      ,wm.sale_order
      ,ast.[serial_nbr] /*组件序列号*/
      ,CONVERT(varchar(100), ast.[pack_date], 120) as pack_date/*封箱时间*/
      ,CONVERT(varchar(100),iv.wks_visit_date, 120) as wks_visit_date /*测试时间*/
      ,iv.wks_id/*测试机台*/
      ,ast.[power_grade]/*功率档位*/
      ,ast.current_grade/*电流档位*/
       ,ast.[el_grade]/*EL等级*/
       ,ast.exterior_grade/*外观等级*/
      ,ast.[final_grade]/*最终等级*/
        ,iv.[pmax]
        ,iv.[ff]
        ,iv.[voc]
        ,iv.[isc]
        ,iv.[vpm]
        ,iv.[ipm]
        ,iv.[rs]
        ,iv.[rsh]
        ,iv.[eff]
        ,CAST(CONVERT(numeric(18,2),iv.[env_temp]) as varchar(10)) env_temp
        ,CAST(CONVERT(numeric(18,2),iv.[surf_temp]) as varchar(10)) tmod
        ,ab.lot_nbr cell_lot
     ,ms.[descriptions] as cell_supplier/*电池片供应商*/
	 ,cellpart.descriptions celldesc/*电池片规格*/
     ,ppk.[check_nbr]
		,ac.cell_uop,ac.cell_color,ac.cell_grade,ac.cell_type,ac.cell_eff
      ,dps.[pallet_status_desc]/*托盘状态*/
     ,cust.cust_desc customers
     ,ppk.check_nbr checknbr
	 ,pro.busbar_type_desc -- 栅线数量
	 ,pro.mod_spec_desc --组件类型
    into #packout
  FROM [mes_main].[dbo].[pack_pallets] ppk
left join [mes_main].[dbo].[assembly_status]  ast on ast.[pallet_nbr]=ppk.[pallet_nbr]
left join[mes_level2_iface].[dbo].[iv] iv on ast.[serial_nbr]=iv.[serial_nbr]
left join[mes_main].[dbo].[df_pallet_status] dps on ppk.[pallet_status]=dps.[pallet_status]
left join[mes_main].[dbo].[df_shift_type] dst on ppk.[shift_type]=dst.[shift_type]
LEFT join mes_main.dbo.trace_componnet_lot  ab on ab.serial_nbr = ast.serial_nbr and ab.part_type = 'CELL'
left join mes_level4_iface.dbo.master_part cellpart on ab.part_nbr = cellpart.bom_part_nbr
left join (SELECT  pvt.part_nbr,pvt.cell_uop,pvt.cell_color,pvt.cell_grade,pvt.cell_type,pvt.cell_eff
FROM    ( select part_nbr,attr_code,attr_value  from [mes_main].[dbo].[config_mat_cell_attr]
        ) t PIVOT( MAX(attr_value) FOR attr_code IN ( cell_uop,cell_color,cell_grade,cell_type,cell_eff ) ) AS pvt) ac on ac.part_nbr=ab.part_nbr		
left join[mes_level4_iface].[dbo].[master_supplier] ms on ab.supplier_code=ms.[supplier_code]
left join[mes_main].[dbo].[config_products] cp on ppk.[product_code]=cp.[product_code]
left join[mes_main].[dbo].[wo_mfg]  wm on ast.[workorder]=wm.[workorder]
left join mes_level4_iface.dbo.customers cust on cust.cust_id = wm.customer
left join wh.dbo.tcontainerpallet wh on ast.pallet_nbr =wh.palletno
LEFT JOIN mes_main.dbo.config_products pro ON pro.product_code = ast.product_code
where ppk.[pallet_nbr] is not null
" + sql + @"
order by ppk.end_time desc

SELECT aa.*,lotinfo.EVA evalotnbr,evapart.descriptions evadesc,lotinfo.BKSHEET bklot,bkpart.descriptions bkdesc,lotinfo.GLASS glasslotnbr,glasspart.descriptions glassdesc
,lotinfo.JBOX boxlot,jboxpart.descriptions boxdesc,lotinfo.LFRAME framelot,framepart.descriptions framedesc
,lotinfo.ABGLUE ablot,abpart.descriptions abdesc,lotinfo.FRAMEGLUE framegluelot,framegluepart.descriptions framegluedesc
FROM    ( select serial_nbr,part_type,lot_nbr  from mes_main.dbo.trace_componnet_lot  where serial_nbr in (select serial_nbr from #packout )  and part_type IN (  'EVA','BKSHEET','GLASS','JBOX','LFRAME','ABGLUE','FRAMEGLUE' ) 
        ) t PIVOT( MAX(lot_nbr) FOR part_type IN ( EVA,BKSHEET,GLASS,JBOX,LFRAME,ABGLUE,FRAMEGLUE ) ) AS lotinfo
RIGHT JOIN #packout aa on aa.serial_nbr=lotinfo.serial_nbr
left join ( select serial_nbr,part_type,part_nbr  from mes_main.dbo.trace_componnet_lot  where serial_nbr in (select serial_nbr from #packout )  and part_type IN (  'EVA','BKSHEET','GLASS','JBOX','LFRAME','ABGLUE','FRAMEGLUE' ) 
        ) t PIVOT( MAX(part_nbr) FOR part_type IN ( EVA,BKSHEET,GLASS,JBOX,LFRAME,ABGLUE,FRAMEGLUE ) ) AS partinfo
on aa.serial_nbr = partinfo.serial_nbr
left join mes_level4_iface.dbo.master_part evapart on partinfo.EVA = evapart.bom_part_nbr and evapart.part_type = 'EVA'
left join mes_level4_iface.dbo.master_part glasspart on partinfo.GLASS = glasspart.bom_part_nbr and glasspart.part_type = 'GLASS'
left join mes_level4_iface.dbo.master_part bkpart on partinfo.BKSHEET = bkpart.bom_part_nbr and bkpart.part_type = 'BKSHEET'
left join mes_level4_iface.dbo.master_part jboxpart on partinfo.JBOX = jboxpart.bom_part_nbr and jboxpart.part_type = 'JBOX'
left join mes_level4_iface.dbo.master_part framepart on partinfo.LFRAME = framepart.bom_part_nbr and framepart.part_type = 'LFRAME'
left join mes_level4_iface.dbo.master_part abpart on partinfo.ABGLUE = abpart.bom_part_nbr and abpart.part_type = 'ABGLUE'
left join mes_level4_iface.dbo.master_part framegluepart on partinfo.FRAMEGLUE = framegluepart.bom_part_nbr and framegluepart.part_type = 'FRAMEGLUE'";

                // The whole batch, with its temp table, is sent as one command, so #packout exists
                // for both of its SELECT statements.
                return db.DynamicListFromSql(sql).ToList();
            }
        }
        /// <summary>
        /// 按线别查组件包装状态明细
        /// </summary>
        public List<dynamic> QueryInfoZxByLine(string wherestr)
        {
            using (var db = new mesModel())
            {
                // wherestr is appended right after the fixed condition, so it must start with AND
                // or be empty. Requiring e.wks_id to be non-null keeps only pallets that have a
                // module with a visit at a workstation whose process_code is N50. The area comes
                // from the pallet's own workstation and the line comes from that N50 workstation.
                // Joining per serial and per visit multiplies rows, and DISTINCT folds them back
                // to one row per unique combination of area, line and pallet columns.
                string sql = @"SELECT DISTINCT h.descriptions AS area_code,g.descriptions AS line_id,f.sale_order,a.workorder,a.pallet_nbr,a.pallet_qty,a.pack_date,a.power_grade,a.current_grade,a.final_grade,a.pallet_status 
FROM mes_main.dbo.pack_pallets a
LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id = b.wks_id 
LEFT JOIN (select pallet_nbr,serial_nbr,MAX(pack_date) AS pack_date from mes_main.dbo.assembly_status group by pallet_nbr,serial_nbr) c ON c.pallet_nbr = a.pallet_nbr 
LEFT JOIN mes_main.dbo.trace_workstation_visit d ON d.serial_nbr = c.serial_nbr 
LEFT JOIN (select * from mes_main.dbo.config_workstation where process_code = 'N50') e ON e.wks_id = d.wks_id 
LEFT JOIN mes_main.dbo.wo_mfg f ON a.workorder = f.workorder
LEFT JOIN mes_main.dbo.df_areas h ON b.area_code = h.area_code
LEFT JOIN mes_main.dbo.df_lines g ON g.area_code = e.area_code AND g.line_id = e.line_id
WHERE e.wks_id is not null  " + wherestr + " ";
                // The rows are materialised before the loop because each one is changed in place.
                List<dynamic> list = db.DynamicListFromSql(sql).ToList();
                foreach (var x in list)
                {
                    // Adding "" turns the status into a string whatever its type. A numeric 3
                    // becomes "3" and matches a case, while a null becomes "" and falls to the
                    // "--" default. Codes 0 to 5 cover the sequence open, sealed, inbound
                    // requested, in stock, consolidated into a container and shipped.
                    switch ((x.pallet_status + "") as string)
                    {
                        case "0":
                            x.pallet_status = "正在包装（打开）";
                            break;
                        case "1":
                            x.pallet_status = "已封箱（满箱）,包装完成";
                            break;
                        case "2":
                            x.pallet_status = "已申请入库";
                            break;
                        case "3":
                            x.pallet_status = "已入库";
                            break;
                        case "4":
                            x.pallet_status = "已拼柜";
                            break;
                        case "5":
                            x.pallet_status = "已出货";
                            break;
                        default:
                            x.pallet_status = "--";
                            break;
                    }
                }
                // Returns a new list that holds the same row objects the loop changed.
                return list.ToList();
            }
        }
        public List<dynamic> QueryStatus()
        {
            using (var db = new mesModel())
            {
                // Only the visit types with codes M, H, RL and S are returned, with every column
                // of df_wks_visit_type.
                string sql = @"select * from [mes_main].[dbo].[df_wks_visit_type] vt
where vt.visit_type in ('M','H','RL','S')";
                return db.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 包装产出统计：托盘中每块组件的包装、测试（IV）、防伪码、电池片与柜号信息。
        /// lot、container、pallet 是控制器拼好的引号列表（'a','b'），其值作参数传入。
        /// </summary>
        public List<dynamic> QueryInfo(string workshop, string bt, string et, string lot, string container, string pallet, string check, List<string> workorder)
        {
            using (var db = new mesModel())
            {
                // The same dictionary is filled by each And/AndIn call below and then passed with
                // the SQL, so the fragments and their values must come from this one instance.
                var ps = new Dictionary<string, object>();
                // Each helper returns an AND fragment, or nothing for an unused filter, and the
                // fragments are joined in order. The workorder filter here uses a list on
                // ast.workorder instead of a single value on wm.workorder.
                var where = ps.And("wm.area_code", "=", "workshop", workshop)
                    + ps.And("ppk.pack_date", ">=", "bt", bt)
                    + ps.And("ppk.pack_date", "<=", "et", et)
                    + ps.AndIn("wh.containerno", "container", SqlParameters.Unquote(container))
                    + ps.AndIn("ppk.pallet_nbr", "pallet", SqlParameters.Unquote(pallet))
                    + ps.AndIn("ast.serial_nbr", "lot", SqlParameters.Unquote(lot))
                    + ps.And("ppk.check_nbr", "=", "check", check)
                    + ps.AndIn("ast.workorder", "wo", workorder);
                // The inner join to assembly_status drops pallets that have no modules. Security
                // codes and cell attributes are first reduced to one row per serial and per part
                // number, using MAX and a conditional-MAX pivot, so they do not multiply module
                // rows. Null text columns become '' and null measurements become 0, so every row
                // has the same shape. Rows are sorted by pallet and then by pack sequence within
                // the pallet.
                string sql = @"select ast.serial_nbr, isnull(sc.SecurityCode, '') SecurityCode, ast.pallet_nbr, isnull(ast.pack_seq, 0) pack_seq, ast.workorder, isnull(wm.sale_order, '') sale_order
      , isnull(convert(varchar(100), ast.pack_date, 120), '') pack_date, isnull(convert(varchar(100), iv.wks_visit_date, 120), '') wks_visit_date, isnull(iv.wks_id, '') wks_id
      , isnull(ast.power_grade, '') power_grade, isnull(ast.current_grade, '') current_grade, isnull(ast.exterior_grade, '') exterior_grade, isnull(ast.el_grade, '') el_grade, isnull(ast.final_grade, '') final_grade
      , isnull(iv.voc, 0) voc, isnull(iv.isc, 0) isc, isnull(iv.pmax, 0) pmax, isnull(iv.vpm, 0) vpm, isnull(iv.ipm, 0) ipm, isnull(iv.ff, 0) ff, isnull(iv.rs, 0) rs, isnull(iv.rsh, 0) rsh, isnull(iv.eff, 0) eff
      , isnull(iv.env_temp, 0) env_temp, isnull(iv.surf_temp, 0) tmod
      , isnull(cell.lot_nbr, '') cell_lot, isnull(ms.descriptions, '') cell_supplier
      , isnull(ca.cell_uop, '') cell_uop, isnull(ca.cell_color, '') cell_color, isnull(ca.cell_grade, '') cell_grade, isnull(ca.cell_type, '') cell_type, isnull(ca.cell_eff, '') cell_eff
      , isnull(dps.pallet_status_desc, '') pallet_status_desc, isnull(wh.containerno, '') container_nbr, isnull(ppk.check_nbr, '') check_nbr
from mes_main.dbo.pack_pallets ppk
join mes_main.dbo.assembly_status ast on ast.pallet_nbr = ppk.pallet_nbr
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = ast.serial_nbr
left join (select serial_nbr, max(SecurityCode) SecurityCode from mes_main.dbo.wks_SerialSecurityCode_Log group by serial_nbr) sc on sc.serial_nbr = ast.serial_nbr
left join mes_main.dbo.trace_componnet_lot cell on cell.serial_nbr = ast.serial_nbr and cell.part_type = 'CELL'
left join mes_level4_iface.dbo.master_supplier ms on ms.supplier_code = cell.supplier_code
left join (select part_nbr
      , max(case when attr_code = 'cell_uop' then attr_value end) cell_uop, max(case when attr_code = 'cell_color' then attr_value end) cell_color
      , max(case when attr_code = 'cell_grade' then attr_value end) cell_grade, max(case when attr_code = 'cell_type' then attr_value end) cell_type
      , max(case when attr_code = 'cell_eff' then attr_value end) cell_eff
    from mes_main.dbo.config_mat_cell_attr group by part_nbr) ca on ca.part_nbr = cell.part_nbr
left join mes_main.dbo.df_pallet_status dps on dps.pallet_status = ppk.pallet_status
left join mes_main.dbo.wo_mfg wm on wm.workorder = ast.workorder
left join wh.dbo.tcontainerpallet wh on wh.palletno = ast.pallet_nbr
where 1=1 " + where + @"
order by ppk.pallet_nbr, ast.pack_seq";
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }

        /// <summary>
        /// 包装产出统计（MW装箱页面）：与 QueryInfo 相同的行。
        /// </summary>
        public List<dynamic> QueryInfoRR(string workshop, string bt, string et, string lot, string container, string pallet, string check, List<string> workorder)
        {
            // Takes the same arguments and returns exactly QueryInfo's result, so any change to
            // QueryInfo also changes this query.
            return QueryInfo(workshop, bt, et, lot, container, pallet, check, workorder);
        }

        /// <summary>
        /// 包装详细信息：托盘中每块组件的 IV 测试值、档位，与耐压测试（PVM）的接地电阻、直流耐压结果。
        /// palletLikes 中的每一项按托盘号的一部分匹配。
        /// </summary>
        public List<dynamic> QueryDetailInfo(string workshop, string bt, string et, string serialNum, string containerNum, string palletNum, string check, List<string> workorder, string[] palletLikes)
        {
            using (var db = new mesModel())
            {
                var ps = new Dictionary<string, object>();
                var where = ps.And("wm.area_code", "=", "workshop", workshop)
                    + ps.And("ppk.pack_date", ">=", "bt", bt)
                    + ps.And("ppk.pack_date", "<=", "et", et)
                    + ps.AndIn("ast.serial_nbr", "sn", SqlParameters.Unquote(serialNum))
                    + ps.AndIn("wh.containerno", "container", SqlParameters.Unquote(containerNum))
                    + ps.AndIn("ppk.pallet_nbr", "pallet", SqlParameters.Unquote(palletNum))
                    + ps.And("ppk.check_nbr", "=", "check", check)
                    + ps.AndIn("ast.workorder", "wo", workorder);
                // A null array counts as empty. Entries are trimmed and blank ones are dropped, so
                // a list with only blanks adds no pallet pattern.
                var likes = (palletLikes ?? new string[0]).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                // Each pattern gets its own parameter name, @like0, @like1 and so on, and the
                // patterns are ORed inside parentheses so the other AND filters still apply to all
                // of them. For example, {" A12 ", "", "B3"} adds " and (ppk.pallet_nbr like @like0
                // or ppk.pallet_nbr like @like1)" with @like0 = "%A12%". A % or _ inside an entry
                // still acts as a wildcard.
                if (likes.Count > 0) where += " and (" + string.Join(" or ", likes.Select((x, i) => { ps["@like" + i] = "%" + x + "%"; return "ppk.pallet_nbr like @like" + i; })) + ")";
                // The PVM subquery keeps only the row with the highest id for each barcode, so
                // each module shows the results of its latest PVM record. A module with no IV or
                // PVM data still appears, with 0 or '' in those columns.
                string sql = @"select ast.pallet_nbr, ast.serial_nbr
      , isnull(iv.voc, 0) voc, isnull(iv.isc, 0) isc, isnull(iv.pmax, 0) pmax, isnull(iv.vpm, 0) vpm, isnull(iv.ipm, 0) ipm, isnull(iv.ff, 0) ff
      , isnull(ast.power_grade, '') powerGrade, isnull(ast.current_grade, '') currentGrade, isnull(ast.final_grade, '') finalGrade
      , isnull(pvm.result1, '') result1, isnull(pvm.result2, '') result2
      , isnull(convert(varchar(100), iv.wks_visit_date, 120), '') wks_visit_date
from mes_main.dbo.pack_pallets ppk
join mes_main.dbo.assembly_status ast on ast.pallet_nbr = ppk.pallet_nbr
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = ast.serial_nbr
left join (select p.barcode, p.result1, p.result2 from mes_level2_iface.dbo.PVM_Data p
    join (select barcode, max(id) id from mes_level2_iface.dbo.PVM_Data group by barcode) l on l.id = p.id) pvm on pvm.barcode = ast.serial_nbr
left join mes_main.dbo.wo_mfg wm on wm.workorder = ast.workorder
left join wh.dbo.tcontainerpallet wh on wh.palletno = ast.pallet_nbr
where 1=1 " + where + @"
order by ast.pallet_nbr, ast.pack_seq";
                // The dictionary holds both the helper values and the @like entries, and it goes
                // in with the finished SQL.
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }
    }
}
