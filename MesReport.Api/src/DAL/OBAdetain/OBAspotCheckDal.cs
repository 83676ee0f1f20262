/*
 * Builds SQL text for OBA spot checks on pallets and containers and runs it through one shared
 * DbUtility. Each public DT method passes the string from its matching Sql method to
 * ExecuteDataTable with null parameters. Each caller value is spliced into the text after SqlText
 * doubles its single quotes, or after SqlTextList quotes each comma-separated item. The pallet
 * listings share one join shape: pack_pallets plus container, work order, colour and crystal
 * descriptions, product spec, the newest stock-in log row and the newest detain record. Other
 * methods set 'H' or 'G' flags, append detain or release records and count records.
 */
using Apewer;
using Apewer.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using One.MesReport;

namespace Warehouse.DAL.OBAdetain
{
    public class OBAspotCheckDal
    {
        /// <summary>
        /// Created once when the class is first used and shared by all instances. Every query goes
        /// through this one connection source, including those that reach the wh database by
        /// three-part names.
        /// </summary>
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(object value)
        {
            // Null becomes an empty string, so the caller's surrounding quotes yield ''. Any other
            // value goes through ToString and each ' becomes '': O'K turns into O''K, which SQL
            // Server reads back as O'K inside a quoted literal.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 将逗号分隔的托盘列表逐项转义为SQL字符串列表
        /// </summary>
        private static string SqlTextList(string list)
        {
            // Each item is trimmed, quoted and rejoined with commas. For example, P1, 'P2','O''K'
            // becomes 'P1','P2','O''K'. A null list throws on Split, so the callers test
            // IsNullOrEmpty first.
            return string.Join(",", list.Split(',').Select(item =>
            {
                string value = item.Trim();
                // An item already wrapped in quotes, such as 'P2', is unwrapped and its doubled
                // quotes are undone, so SqlText does not double them a second time. A lone ' has
                // length 1, so it is kept as data and becomes ''''.
                if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                {
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                }
                // An empty item, as between the commas of a,,b, becomes the literal ''.
                return "'" + SqlText(value) + "'";
            }));
        }

        /// <summary>
        /// OBA扣留之后的可抽查托盘信息
        /// </summary>
        /// <returns></returns>
        public DataTable WaitPalletDT()
        {
            // Rows come back ordered by the newest stock-in time. Pallets with no stock-in log
            // have a null time, which SQL Server sorts first in ascending order.
            return dbhelp.ExecuteDataTable(WaitPalletSql(), null);
        }

        public string WaitPalletSql()
        {
            // Lists pallets whose oba_spot_check is null, so obaSpotCheck is always 正常托盘 (normal
            // pallet) and detainReason is always ''. Subquery f keeps only the newest tstockinlog
            // row per pallet (row_number by createtime descending, rw = 1), so its status is the
            // current warehouse state. Subquery g does the same for oba_detainpaller by
            // detaintime. The GROUP BY covers every output column plus f.createtime and acts as
            // DISTINCT.
            string sql = @"
SELECT isnull(b.containerno,'') containerno
	  ,a.[pallet_nbr] palletNbr
      ,a.[power_grade] powerGrade
      ,a.[current_grade] currentGrade
      ,a.[final_grade] FinalGrade
      ,d.source_desc color
      ,c.cell_qty cellQty
      ,e.source_desc crys
      ,pro.mod_spec_desc modSpecDesc
      ,a.pallet_qty palletQty
      ,case 
		WHEN f.status is null THEN '未入库'
		WHEN f.status = '-1' THEN '退库'
		WHEN f.status = '2' THEN '入库'
		WHEN f.status = '3' THEN '出货'
		WHEN f.status = '4' THEN '监装'
      end status
    ,case
    when a.oba_spot_check is null then '正常托盘'
    when a.oba_spot_check = 'G' then '释放'
    when a.oba_spot_check = 'H' then '扣留'
    end obaSpotCheck
    ,case
    when a.oba_spot_check is null then ''
    when a.oba_spot_check = 'G' then ''
    when a.oba_spot_check = 'H' then g.detain_reason
    end detainReason
  FROM [mes_main].[dbo].[pack_pallets] a
  left join [wh].[dbo].[tcontainerpallet] b
  on a.pallet_nbr = b.palletno
  left join [mes_main].[dbo].[wo_mfg] c
  on a.workorder = c.workorder
  left join [mes_main].[dbo].[df_source] d
  on c.mod_color = d.source_value and d.source_group_name = 'MOD_COLOR'
  left join [mes_main].[dbo].[df_source] e
  on c.crys_type = e.source_value and e.source_group_name = 'CRYS_TYPE'
  left join (select t.*
from (select u.*,row_number() over(partition by u.palletno order by u.createtime desc) rw
from [wh].[dbo].[tstockinlog] u) t
where t.rw = '1') f
  on f.palletno = a.pallet_nbr
left join mes_main.dbo.config_products pro
  on a.product_code =pro.product_code
  left join (select s.*
from (select v.*,row_number() over(partition by v.palletno order by v.detaintime desc) rw
from [wh].[dbo].[oba_detainpaller] v) s
where s.rw = '1') g
on a.pallet_nbr = g.palletno
  where a.oba_spot_check is null
group by 
  b.containerno
  ,a.[pallet_nbr]
      ,a.[power_grade]
      ,a.[current_grade]
      ,a.[final_grade]
      ,d.source_desc
      ,c.cell_qty
      ,e.source_desc
      ,a.pallet_qty
      ,f.createtime
      ,f.status
      ,a.oba_spot_check
      ,pro.mod_spec_desc
      ,g.detain_reason
  ORDER BY f.createtime
";
            return sql;
        }

        /// <summary>
        /// OBA扣留
        /// </summary>
        /// <returns></returns>
        public DataTable HoldPalletDT()
        {
            return dbhelp.ExecuteDataTable(HoldPalletSql(), null);
        }

        public string HoldPalletSql()
        {
            // The query matches WaitPalletSql except for its filter, which keeps only pallets
            // flagged 'H'. So obaSpotCheck reads 扣留 (detained), and detainReason comes from the
            // pallet's newest oba_detainpaller row, or is null if the pallet has none.
            string sql = @"
SELECT isnull(b.containerno,'') containerno
	  ,a.[pallet_nbr] palletNbr
      ,a.[power_grade] powerGrade
      ,a.[current_grade] currentGrade
      ,a.[final_grade] FinalGrade
      ,d.source_desc color
      ,c.cell_qty cellQty
      ,e.source_desc crys
      ,pro.mod_spec_desc modSpecDesc
      ,a.pallet_qty palletQty
      ,case 
		WHEN f.status is null THEN '未入库'
		WHEN f.status = '-1' THEN '退库'
		WHEN f.status = '2' THEN '入库'
		WHEN f.status = '3' THEN '出货'
		WHEN f.status = '4' THEN '监装'
      end status
    ,case
    when a.oba_spot_check is null then '正常托盘'
    when a.oba_spot_check = 'G' then '释放'
    when a.oba_spot_check = 'H' then '扣留'
    end obaSpotCheck
    ,case
    when a.oba_spot_check is null then ''
    when a.oba_spot_check = 'G' then ''
    when a.oba_spot_check = 'H' then g.detain_reason
    end detainReason
  FROM [mes_main].[dbo].[pack_pallets] a
  left join [wh].[dbo].[tcontainerpallet] b
  on a.pallet_nbr = b.palletno
  left join [mes_main].[dbo].[wo_mfg] c
  on a.workorder = c.workorder
  left join [mes_main].[dbo].[df_source] d
  on c.mod_color = d.source_value and d.source_group_name = 'MOD_COLOR'
  left join [mes_main].[dbo].[df_source] e
  on c.crys_type = e.source_value and e.source_group_name = 'CRYS_TYPE'
  left join (select t.*
from (select u.*,row_number() over(partition by u.palletno order by u.createtime desc) rw
from [wh].[dbo].[tstockinlog] u) t
where t.rw = '1') f
  on f.palletno = a.pallet_nbr
left join mes_main.dbo.config_products pro
  on a.product_code =pro.product_code
  left join (select s.*
from (select v.*,row_number() over(partition by v.palletno order by v.detaintime desc) rw
from [wh].[dbo].[oba_detainpaller] v) s
where s.rw = '1') g
on a.pallet_nbr = g.palletno
  where a.oba_spot_check = 'H'
group by 
  b.containerno
  ,a.[pallet_nbr]
      ,a.[power_grade]
      ,a.[current_grade]
      ,a.[final_grade]
      ,d.source_desc
      ,c.cell_qty
      ,e.source_desc
      ,a.pallet_qty
      ,f.createtime
      ,f.status
      ,a.oba_spot_check
      ,pro.mod_spec_desc
      ,g.detain_reason
  ORDER BY f.createtime
";
            return sql;
        }

        /// <summary>
        /// OBA扣留,按托盘和柜
        /// </summary>
        /// <returns></returns>
        public DataTable PalletDetainDT(string PalletLot, string ContainerLot, string Status)
        {
            return dbhelp.ExecuteDataTable(PalletDetainSql(PalletLot, ContainerLot, Status), null);
        }

        public string PalletDetainSql(string PalletLot, string ContainerLot, string Status)
        {
            // Conditions are appended after where 1=1, each starting with and, so any subset of
            // them forms valid SQL. With no filters, every pallet is listed.
            string wheresql = string.Empty;
            // An empty value, or the literal two-character string '', means no pallet filter.
            // Otherwise P1,P2 becomes in ('P1','P2').
            if (!string.IsNullOrEmpty(PalletLot) && PalletLot != "''")
            {
                wheresql += "and a.pallet_nbr  in (" + SqlTextList(PalletLot) + ")  ";
            }
            // A container filter applies only when Status is exactly G or H; with any other
            // Status, ContainerLot is ignored. With G, the pallets kept are those in the container
            // that are unflagged or flagged 'G'. f.status != '3' drops shipped pallets, and
            // because a comparison with NULL is not true, it also drops pallets without any
            // stock-in log.
            if((!string.IsNullOrEmpty(ContainerLot))&&(Status == "G"))
            {
                wheresql += "and b.containerno  = '"+SqlText(ContainerLot)+ "' and f.status != '3' and (a.oba_spot_check is null or a.oba_spot_check = 'G') ";
            }
            // With H, the same container and f.status rules apply, but only pallets flagged 'H'
            // are kept.
            if((!string.IsNullOrEmpty(ContainerLot)) && (Status == "H"))
            {
                wheresql += "and b.containerno  = '" + SqlText(ContainerLot) + "' and f.status != '3' and a.oba_spot_check = 'H' ";
            }

            // Pallet and container conditions are joined with AND, so giving both narrows the
            // result to the listed pallets that sit in that container.
            string sql = @"
SELECT isnull(b.containerno,'') containerno
	  ,a.[pallet_nbr] palletNbr
      ,a.[power_grade] powerGrade
      ,a.[current_grade] currentGrade
      ,a.[final_grade] FinalGrade
      ,d.source_desc color
      ,c.cell_qty cellQty
      ,e.source_desc crys
      ,pro.mod_spec_desc modSpecDesc
      ,a.pallet_qty palletQty
      ,case 
		WHEN f.status is null THEN '未入库'
		WHEN f.status = '-1' THEN '退库'
		WHEN f.status = '2' THEN '入库'
		WHEN f.status = '3' THEN '出货'
		WHEN f.status = '4' THEN '监装'
      end status
    ,case
    when a.oba_spot_check is null then '正常托盘'
    when a.oba_spot_check = 'G' then '释放'
    when a.oba_spot_check = 'H' then '扣留'
    end obaSpotCheck
    ,case
    when a.oba_spot_check is null then ''
    when a.oba_spot_check = 'G' then ''
    when a.oba_spot_check = 'H' then g.detain_reason
    end detainReason
  FROM [mes_main].[dbo].[pack_pallets] a
  left join [wh].[dbo].[tcontainerpallet] b
  on a.pallet_nbr = b.palletno
  left join [mes_main].[dbo].[wo_mfg] c
  on a.workorder = c.workorder
  left join [mes_main].[dbo].[df_source] d
  on c.mod_color = d.source_value and d.source_group_name = 'MOD_COLOR'
  left join [mes_main].[dbo].[df_source] e
  on c.crys_type = e.source_value and e.source_group_name = 'CRYS_TYPE'
  left join (select t.*
from (select u.*,row_number() over(partition by u.palletno order by u.createtime desc) rw
from [wh].[dbo].[tstockinlog] u) t
where t.rw = '1') f
  on f.palletno = a.pallet_nbr
left join mes_main.dbo.config_products pro
  on a.product_code =pro.product_code
  left join (select s.*
from (select v.*,row_number() over(partition by v.palletno order by v.detaintime desc) rw
from [wh].[dbo].[oba_detainpaller] v) s
where s.rw = '1') g
on a.pallet_nbr = g.palletno
  where 1=1 " + wheresql + @"
group by 
  b.containerno
  ,a.[pallet_nbr]
      ,a.[power_grade]
      ,a.[current_grade]
      ,a.[final_grade]
      ,d.source_desc
      ,c.cell_qty
      ,e.source_desc
      ,a.pallet_qty
      ,f.createtime
      ,f.status
      ,a.oba_spot_check
      ,pro.mod_spec_desc
      ,g.detain_reason
  ORDER BY f.createtime
";
            return sql;
        }

        /// <summary>
        /// OBA扣留时，先判断柜是否存在
        /// </summary>
        public DataTable IfContainerDT(string PalletLot, string ContainerLot)
        {
            return dbhelp.ExecuteDataTable(IfContainerSql(PalletLot, ContainerLot), null);
        }

        public string IfContainerSql(string PalletLot, string ContainerLot)
        {
            // Looks the container up in tcontainer by exact number. An empty result table means no
            // container with that number exists.
            string sql = @"select *
      from [wh].[dbo].[tcontainer]
      where containerno = '"+SqlText(ContainerLot)+"'" ;
            return sql;
        }

        /// <summary>
        /// OBA扣留时，XX柜已出货的托盘列表
        /// </summary>
        /// <param name="PalletLot"></param>
        /// <param name="ContainerLot"></param>
        /// <returns></returns>
        public DataTable IfShipmentDT(string PalletLot, string ContainerLot)
        {
            return dbhelp.ExecuteDataTable(IfShipmentSql(PalletLot, ContainerLot), null);
        }

        public string IfShipmentSql(string PalletLot, string ContainerLot)
        {
            // Lists the container's pallets whose newest stock-in log has status '3', which the
            // CASE labels 出货 (shipped). Unlike the other listings, it has no detainReason column
            // and no oba_detainpaller join. With a null or empty ContainerLot, the filter compares
            // with '', so pallets with no container row do not match.
            string sql = @"SELECT isnull(b.containerno,'') containerno
	  ,a.[pallet_nbr] palletNbr
      ,a.[power_grade] powerGrade
      ,a.[current_grade] currentGrade
      ,a.[final_grade] FinalGrade
      ,d.source_desc color
      ,c.cell_qty cellQty
      ,e.source_desc crys
      ,pro.mod_spec_desc modSpecDesc
      ,a.pallet_qty palletQty
      ,case 
		WHEN f.status is null THEN '未入库'
		WHEN f.status = '-1' THEN '退库'
		WHEN f.status = '2' THEN '入库'
		WHEN f.status = '3' THEN '出货'
		WHEN f.status = '4' THEN '监装'
      end status
    ,case
    when a.oba_spot_check is null then '正常托盘'
    when a.oba_spot_check = 'G' then '释放'
    when a.oba_spot_check = 'H' then '扣留'
    end obaSpotCheck
  FROM [mes_main].[dbo].[pack_pallets] a
  left join [wh].[dbo].[tcontainerpallet] b
  on a.pallet_nbr = b.palletno
  left join [mes_main].[dbo].[wo_mfg] c
  on a.workorder = c.workorder
  left join [mes_main].[dbo].[df_source] d
  on c.mod_color = d.source_value and d.source_group_name = 'MOD_COLOR'
  left join [mes_main].[dbo].[df_source] e
  on c.crys_type = e.source_value and e.source_group_name = 'CRYS_TYPE'
  left join (select t.*
from (select u.*,row_number() over(partition by u.palletno order by u.createtime desc) rw
from [wh].[dbo].[tstockinlog] u) t
where t.rw = '1') f
  on f.palletno = a.pallet_nbr
left join mes_main.dbo.config_products pro
  on a.product_code =pro.product_code
  where b.containerno = '" + SqlText(ContainerLot) + @"' and f.status = '3'
group by 
  b.containerno
  ,a.[pallet_nbr]
      ,a.[power_grade]
      ,a.[current_grade]
      ,a.[final_grade]
      ,d.source_desc
      ,c.cell_qty
      ,e.source_desc
      ,a.pallet_qty
      ,f.createtime
      ,f.status
      ,a.oba_spot_check
      ,pro.mod_spec_desc
  ORDER BY f.createtime";
            return sql;
        }

        /// <summary>
        /// OBA释放扣留,按托盘和柜
        /// </summary>
        /// <returns></returns>
        public DataTable PalletReleaseDT(string PalletLot, string ContainerLot, string BeginTime, string EndTime)
        {
            return dbhelp.ExecuteDataTable(PalletReleaseSql(PalletLot, ContainerLot, BeginTime, EndTime), null);
        }

        public string PalletReleaseSql(string PalletLot, string ContainerLot, string BeginTime, string EndTime)
        {
            string wheresql = string.Empty;
            // Unlike PalletDetainSql, this method does not skip the literal '': it is unwrapped to
            // an empty item and becomes in ('').
            if (!string.IsNullOrEmpty(PalletLot))
            {
                wheresql += "and a.pallet_nbr  in(" + SqlTextList(PalletLot) + ")  ";
            }
            // Both time bounds are inclusive and are compared with oba.detaintime. That alias
            // joins every detain record of the pallet, not only the newest, so a pallet is kept if
            // any of its records falls in range.
            if(!string.IsNullOrEmpty(BeginTime))
            {
                wheresql += "and oba.detaintime >= '" + SqlText(BeginTime) + "'  ";
            }
            if(!string.IsNullOrEmpty(EndTime))
            {
                wheresql += "and oba.detaintime <= '" + SqlText(EndTime) + "'  ";
            }
            // Pallets with no detain record have a null oba.detaintime and drop out once either
            // bound is given. A pallet with three detain records joins three times, but the GROUP
            // BY folds these back to one row because no oba column is grouped or selected.
            string sql = @"SELECT isnull(b.containerno,'') containerno
	  ,a.[pallet_nbr] palletNbr
      ,a.[power_grade] powerGrade
      ,a.[current_grade] currentGrade
      ,a.[final_grade] FinalGrade
      ,d.source_desc color
      ,c.cell_qty cellQty
      ,e.source_desc crys
      ,pro.mod_spec_desc modSpecDesc
      ,a.pallet_qty palletQty
      ,case 
		WHEN f.status is null THEN '未入库'
		WHEN f.status = '-1' THEN '退库'
		WHEN f.status = '2' THEN '入库'
		WHEN f.status = '3' THEN '出货'
		WHEN f.status = '4' THEN '监装'
      end status
    ,case
    when a.oba_spot_check is null then '正常托盘'
    when a.oba_spot_check = 'G' then '释放'
    when a.oba_spot_check = 'H' then '扣留'
    end obaSpotCheck
    ,case
    when a.oba_spot_check is null then ''
    when a.oba_spot_check = 'G' then ''
    when a.oba_spot_check = 'H' then g.detain_reason
    end detainReason
  FROM [mes_main].[dbo].[pack_pallets] a
  left join [wh].[dbo].[tcontainerpallet] b
  on a.pallet_nbr = b.palletno
  left join [mes_main].[dbo].[wo_mfg] c
  on a.workorder = c.workorder
  left join [mes_main].[dbo].[df_source] d
  on c.mod_color = d.source_value and d.source_group_name = 'MOD_COLOR'
  left join [mes_main].[dbo].[df_source] e
  on c.crys_type = e.source_value and e.source_group_name = 'CRYS_TYPE'
  left join (select t.*
from (select u.*,row_number() over(partition by u.palletno order by u.createtime desc) rw
from [wh].[dbo].[tstockinlog] u) t
where t.rw = '1') f
  on f.palletno = a.pallet_nbr
left join mes_main.dbo.config_products pro
  on a.product_code =pro.product_code
left join wh.dbo.oba_detainpaller oba
on oba.palletno = a.pallet_nbr
left join (select s.*
from (select v.*,row_number() over(partition by v.palletno order by v.detaintime desc) rw
from [wh].[dbo].[oba_detainpaller] v) s
where s.rw = '1') g
on a.pallet_nbr = g.palletno
  where 1=1 " + wheresql + @"
group by 
  b.containerno
  ,a.[pallet_nbr]
      ,a.[power_grade]
      ,a.[current_grade]
      ,a.[final_grade]
      ,d.source_desc
      ,c.cell_qty
      ,e.source_desc
      ,a.pallet_qty
      ,f.createtime
      ,f.status
      ,a.oba_spot_check
      ,pro.mod_spec_desc
      ,g.detain_reason
  ORDER BY f.createtime";
            return sql;
        }

        #region 一半时间：2020年9月以后
        /// <summary>
        /// 按进入OBA时间搜索库存情况
        /// </summary>
        public DataTable SearchTimeDT(string BeginTime,string EndTime)
        {
            return dbhelp.ExecuteDataTable(SearchTimeSql(BeginTime, EndTime), null);
        }

        public string SearchTimeSql(string BeginTime, string EndTime)
        {
            // Inclusive bounds on each detain record, so a pallet with any record in range
            // qualifies.
            string wheresql = string.Empty;
            if(!string.IsNullOrEmpty(BeginTime))
            {
                wheresql += "and a.detaintime >= '" + SqlText(BeginTime) + "'  ";
            }
            if (!string.IsNullOrEmpty(EndTime))
            {
                wheresql += "and a.detaintime <= '" + SqlText(EndTime) + "'  ";
            }
            // Starts from oba_detainpaller, so only pallets detained at least once appear, with
            // one row per pallet and current flag. A pallet whose flag is null, or which has no
            // pack_pallets row, shows 'wait'.
            string sql = @"select a.palletno,isnull(b.oba_spot_check,'wait') oba_spot_check
      from wh.dbo.oba_detainpaller a
      left join mes_main.dbo.pack_pallets b
      on a.palletno = b.pallet_nbr
      where 1 = 1 "+ wheresql + @"
      group by a.palletno,b.oba_spot_check ";
            return sql;
        }

        /// <summary>
        /// 扣留供OBA辅导
        /// </summary>
        /// <param name="item"></param>
        public DataTable DetainPalletDT(string item)
        {
            return dbhelp.ExecuteDataTable(DetainPalletSql(item), null);
        }

        public string DetainPalletSql(string item)
        {
            string wheresql = string.Empty;
            if (!string.IsNullOrEmpty(item))
            {
                wheresql += "and pallet_nbr  = '" + SqlText(item) + "'  ";
            }
            // Setting 'H' moves the pallet out of WaitPalletSql, which needs a null flag, and into
            // HoldPalletSql. For the container branch of PalletDetainSql, Status must be H to list
            // it.
            string sql = @"update [mes_main].[dbo].[pack_pallets] set oba_spot_check = 'H'
  where 1 = 1 " + wheresql;
            return sql;
        }

        /// <summary>
        /// 将OBA辅导结果返回
        /// </summary>
        /// <param name="pallet"></param>
        public DataTable ReleasePalletDT(string pallet)
        {
            return dbhelp.ExecuteDataTable(ReleasePalletSql(pallet), null);
        }

        public string ReleasePalletSql(string pallet)
        {
            string wheresql = string.Empty;
            if (!string.IsNullOrEmpty(pallet))
            {
                wheresql += "and pallet_nbr  = '" + SqlText(pallet) + "'  ";
            }
            // Setting 'G' takes the pallet out of both WaitPalletSql and HoldPalletSql. It is
            // still listed by PalletDetainSql with Status G, and the CASE labels it 释放 (released).
            string sql = @"update [mes_main].[dbo].[pack_pallets] set oba_spot_check = 'G'
  where 1 = 1 " + wheresql;
            return sql;
        }

        /// <summary>
        /// 抽查扣留托盘信息输入
        /// </summary>
        public DataTable SearchInfoDT(string item)
        {
            return dbhelp.ExecuteDataTable(searchInfoSql(item), null);
        }

        public string searchInfoSql(string item)
        {
            string wheresql = string.Empty;
            if (!string.IsNullOrEmpty(item))
            {
                wheresql += "and a.pallet_nbr  = '" + SqlText(item) + "'  ";
            }
            // The selected column names are the same as the first eleven members that
            // InsertIntoPalletSql and InsertIntoPalletRelSql read. Colour is matched by
            // source_group_desc rather than source_group_name, the spec comes through the work
            // order's product_code, and crys_type is the raw code rather than its description.
            // There is no grouping, so a pallet linked to two container rows returns two rows.
            string sql = @"select b.containerno,a.pallet_nbr,a.power_grade,a.current_grade
  ,a.final_grade,d.source_desc,c.cell_qty,c.crys_type,e.mod_spec_value
  ,a.pallet_qty,a.oba_spot_check
  from [mes_main].[dbo].[pack_pallets] a
  left join [wh].[dbo].[tcontainerpallet] b
  on a.pallet_nbr = b.palletno
  left join [mes_main].[dbo].[wo_mfg] c
  on a.workorder = c.workorder
  left join [mes_main].[dbo].[df_source] d
  on c.mod_color = d.source_value and d.source_group_desc = '组件颜色'
  left join [mes_main].[dbo].[config_products] e
  on c.product_code = e.product_code
  where 1 = 1 " + wheresql;
            return sql;
        }

        /// <summary>
        /// 抽查扣留托盘数量是否存在
        /// </summary>
        public DataTable SearchAmountDT(string item)
        {
            return dbhelp.ExecuteDataTable(searchAmountSql(item), null);
        }

        public string searchAmountSql(string item)
        {
            string wheresql = string.Empty;
            if (!string.IsNullOrEmpty(item))
            {
                wheresql += "and palletno  = '" + SqlText(item) + "'  ";
            }
            // count always yields exactly one row, holding 0 when nothing matches. Existence must
            // therefore be read from the counts value, not from the number of rows.
            string sql = @"select count(palletno) counts
  from [wh].[dbo].[oba_detainpaller]
  where 1 = 1 " + wheresql;
            return sql;
        }

        /// <summary>
        /// 抽查释放托盘数量是否存在
        /// </summary>
        public DataTable SearchAmountRelDT(string item)
        {
            return dbhelp.ExecuteDataTable(searchAmountRelSql(item), null);
        }

        public string searchAmountRelSql(string item)
        {
            string wheresql = string.Empty;
            if (!string.IsNullOrEmpty(item))
            {
                wheresql += "and palletno  = '" + SqlText(item) + "'  ";
            }
            // Same single-row count as searchAmountSql, but taken over oba_releasepallet.
            string sql = @"select count(palletno) counts
  from [wh].[dbo].[oba_releasepallet]
  where 1 = 1 " + wheresql;
            return sql;
        }

        /// <summary>
        /// 插入托盘数据
        /// </summary>
        /// <param name="info"></param>
        public DataTable InsertIntoPalletDT(List<dynamic> info)
        {
            return dbhelp.ExecuteDataTable(InsertIntoPalletSql(info), null);
        }

        public string InsertIntoPalletSql(List<dynamic> info)
        {
            // Only info[0] is read; an empty list throws ArgumentOutOfRangeException. Members are
            // resolved at run time through dynamic, and each value is written as a quoted string
            // literal. VALUES has no column list, so the 15 values must follow the column order of
            // oba_detainpaller: eleven pallet fields, then detainer, detaintime, detain_order and
            // detain_reason.
            string sql = "insert into [wh].[dbo].[oba_detainpaller] values ('"
            + SqlText(info[0].containerno)
            + "','"
            + SqlText(info[0].pallet_nbr)
            + "','"
            + SqlText(info[0].power_grade)
            + "','"
            + SqlText(info[0].current_grade)
            + "','"
            + SqlText(info[0].final_grade)
            + "','"
            + SqlText(info[0].source_desc)
            + "','"
            + SqlText(info[0].cell_qty)
            + "','"
            + SqlText(info[0].crys_type)
            + "','"
            + SqlText(info[0].mod_spec_value)
            + "','"
            + SqlText(info[0].pallet_qty)
            + "','"
            + SqlText(info[0].oba_spot_check)
            + "','"
            + SqlText(info[0].detainer)
            + "','"
            + SqlText(info[0].detaintime)
            + "','"
            + SqlText(info[0].detain_order)
            + "','"
            + SqlText(info[0].detain_reason)
            + "')";
            return sql;
        }
        /// <summary>
        /// 插入托盘数据，OBA释放
        /// </summary>
        /// <param name="info"></param>
        public DataTable InsertIntoPalletRelDT(List<dynamic> info)
        {
            return dbhelp.ExecuteDataTable(InsertIntoPalletRelSql(info), null);
        }

        public string InsertIntoPalletRelSql(List<dynamic> info)
        {
            // Same pattern for oba_releasepallet, with 14 values: the same eleven pallet fields,
            // then releaser, releasetime and release_order. There is no reason column, so the
            // table's column order must match these 14 values.
            string sql = "insert into [wh].[dbo].[oba_releasepallet] values ('"
            + SqlText(info[0].containerno)
            + "','"
            + SqlText(info[0].pallet_nbr)
            + "','"
            + SqlText(info[0].power_grade)
            + "','"
            + SqlText(info[0].current_grade)
            + "','"
            + SqlText(info[0].final_grade)
            + "','"
            + SqlText(info[0].source_desc)
            + "','"
            + SqlText(info[0].cell_qty)
            + "','"
            + SqlText(info[0].crys_type)
            + "','"
            + SqlText(info[0].mod_spec_value)
            + "','"
            + SqlText(info[0].pallet_qty)
            + "','"
            + SqlText(info[0].oba_spot_check)
            + "','"
            + SqlText(info[0].releaser)
            + "','"
            + SqlText(info[0].releasetime)
            + "','"
            + SqlText(info[0].release_order)
            + "')";
            return sql;
        }
        /// <summary>
        /// 更新柜oba_status = G
        /// </summary>
        /// <param name="ContainerLot"></param>
        /// <returns></returns>
        public DataTable ContainerRelDT(string ContainerLot)
        {
            return dbhelp.ExecuteDataTable(ContainerRelSql(ContainerLot), null);
        }

        public string ContainerRelSql(string ContainerLot)
        {
            string wheresql = string.Empty;
            if (!string.IsNullOrEmpty(ContainerLot))
            {
                wheresql += "and containerno  = '" + SqlText(ContainerLot) + "'  ";
            }
            // Sets the container's oba_status to 'G', the same letter used for released pallets.
            // No pallet rows are touched; each pallet's flag is changed by ReleasePalletSql.
            string sql = @"update [wh].[dbo].[tcontainer] set oba_status = 'G'
  where 1 = 1 " + wheresql;
            return sql;
        }

        /// <summary>
        /// 柜扣留
        /// </summary>
        /// <returns></returns>
        public DataTable DetainContainernoDT(string Containerno)
        {
            return dbhelp.ExecuteDataTable(DetainContainernoSql(Containerno), null);
        }

        public string DetainContainernoSql(string Containerno)
        {
            string wheresql = string.Empty;
            if (!string.IsNullOrEmpty(Containerno))
            {
                wheresql += "and containerno  = '" + SqlText(Containerno) + "'  ";
            }
            // Sets the container's oba_status to 'H', the detained letter. As with
            // ContainerRelSql, the pallets inside keep their own oba_spot_check values until
            // DetainPalletSql or ReleasePalletSql changes them.
            string sql = @"update [wh].[dbo].[tcontainer] set oba_status = 'H'
  where 1 = 1 " + wheresql;
            return sql;
        }
        #endregion
    }
}
