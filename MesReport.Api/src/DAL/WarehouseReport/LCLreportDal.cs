/*
 * Builds and runs ad-hoc SQL reports over warehouse and MES tables. The reports cover containers
 * and their pallets, storage locations with logged pallets, pallets not yet in a container, moves
 * between locations, container break-up history and return-to-stock logs. Each report method
 * starts from a fixed SELECT that ends in a WHERE clause (1=1, or a fixed condition), then appends
 * one "and ..." fragment per non-empty filter. This lets filters combine freely without tracking
 * whether a WHERE already exists. Text values are quoted through SqlText and comma-separated lists
 * through SqlInList. The finished string runs through DynamicListFromSql on a mesModel context,
 * which is disposed after ToList reads the rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Warehouse.Models;
using Warehouse.Models.mesModel;
using Warehouse.Models.whMS;


namespace Warehouse.DAL.WarehouseReport
{
    public class LCLreportDal
    {
        /// <summary>
        /// Lists each container with its pallets. The left join yields one row per container-pallet
        /// pair, and a container with no pallets still appears once with a null palletno unless a
        /// pallet filter is given.
        /// </summary>
        public List<dynamic> LCL(string StartDateTime, string EndDateTime, string powergrade, string palletno ,string state,string containerno)
        {
            using (mesModel base_hbk = new mesModel())
            {
                string sqlStr = string.Empty;
                string whereStr = string.Empty;            
                if (!string.IsNullOrEmpty(containerno))
                {
                    // Each filter fragment begins with "and" and ends with padding spaces, so the
                    // next appended fragment stays a separate token.
                    whereStr = whereStr + "and LCLing.containerno = '" + SqlText(containerno) + "'    ";
                }
                if (!string.IsNullOrEmpty(powergrade))
                {
                    whereStr = whereStr + "and LCLing.powergrade = '" + SqlText(powergrade) + "'    ";
                }
                if (!string.IsNullOrEmpty(palletno))
                {
                    whereStr = whereStr + "and LCLingLotid.palletno = '" + SqlText(palletno) + "'   ";
                }
                if (!string.IsNullOrEmpty(state))
                {
                    whereStr = whereStr + " and LCLing.state = '" + SqlText(state) + "'    ";
                }             
                sqlStr =@"SELECT LCLing.containerno,LCLing.state,LCLing.powergrade,LCLing.count,LCLingLotid.palletno
  FROM [wh].[dbo].[tcontainer] LCLing
  left join [wh].[dbo].[tcontainerpallet] LCLingLotid
  on LCLing.containerno = LCLingLotid.containerno
WHERE 1=1" +whereStr;
                return base_hbk.DynamicListFromSql(sqlStr).ToList();
            }
        }
        #region 待入库查询
        /// <summary>
        /// Starts from every storage location and left-joins its stock, the return-to-stock log
        /// rows for it and any container holding the logged pallet. Locations with no logged pallet
        /// still appear with nulls, unless a stock, pallet or container filter removes them.
        /// </summary>
        public List<dynamic> Tobeputinstorage(string StartDateTime, string EndDateTime, string locationname, string type,string pallet,string name,string containerno)
        {
            using (mesModel base_hbk = new mesModel())
            {
                string sqlStr = string.Empty;
                string whereStr = string.Empty;
                if (!string.IsNullOrEmpty(locationname))
                {
                    whereStr = whereStr + "and kw.locationname = '" + SqlText(locationname) + "'    ";
                }
                if (!string.IsNullOrEmpty(name))
                {
                    whereStr = whereStr + "and ck.name = '" + SqlText(name) + "'    ";
                }
                if (!string.IsNullOrEmpty(type))
                {
                    whereStr = whereStr + "and ck.type = '" + SqlText(type) + "'   ";
                }
                if (!string.IsNullOrEmpty(pallet))
                {
                    whereStr = whereStr + " and lot.pallet = '" + SqlText(pallet) + "'    ";
                } 
                if (!string.IsNullOrEmpty(containerno))
                {
                    whereStr = whereStr + " and LCL.containerno = '" + SqlText(containerno) + "'    ";
                }
                sqlStr =@"/****** Script for SelectTopNRows command from SSMS  ******/
SELECT kw.locationname,ck.name,ck.type,lot.pallet,LCL.containerno,LCL.createuser,LCL.status
  FROM [wh].[dbo].[tstoragelocation] KW
  left join [wh].[dbo].[tstock] CK
  on kw.stockid =ck.id
  left join [wh].[dbo].[treturnstocklog] lot
  on kw.id =lot.storagelocationid
  left join [wh].[dbo].[tcontainerpallet] LCL
  on lot.pallet =LCL.palletno
  WHERE 1=1" + whereStr;
                return base_hbk.DynamicListFromSql(sqlStr).ToList();
            }
        }
        #endregion

        /// <summary>
        /// Lists packed pallets that are not in any container. After the two left joins,
        /// c.containerno is null keeps only pallets with no tcontainerpallet row, or whose
        /// container has no row in tcontainer.
        /// </summary>
        public List<dynamic> Tospellark(string StartDateTime, string EndDateTime, string workorder, string power_grade, string pallet_nbr, string product_code,string final_grade,string current_grade)
        {
            using (mesModel base_hbk = new mesModel())
            {
                string sqlStr = string.Empty;
                string whereStr = string.Empty;
                if (!string.IsNullOrEmpty(StartDateTime))
                {
                    // The >= and <= comparisons make both date bounds inclusive.
                    whereStr = whereStr + " and a.pack_date >= '" + SqlText(StartDateTime) + "'  ";
                }
                if (!string.IsNullOrEmpty(EndDateTime))
                {
                    whereStr = whereStr + " and a.pack_date <= '" + SqlText(EndDateTime) + "' ";
                }
                if (!string.IsNullOrEmpty(workorder))
                {
                    // workorder may hold several comma-separated values; SqlInList turns "W1, W2"
                    // into 'W1','W2' for the IN list.
                    whereStr = whereStr + "and a.workorder in ("+ SqlInList(workorder) + ")    ";
                }
                if (!string.IsNullOrEmpty(product_code))
                {
                    whereStr = whereStr + "and a.product_code = '" + SqlText(product_code) + "'    ";
                }
                if (!string.IsNullOrEmpty(power_grade))
                {
                    whereStr = whereStr + "and a.power_grade = '" + SqlText(power_grade) + "'   ";
                }
                if (!string.IsNullOrEmpty(pallet_nbr))
                {
                    whereStr = whereStr + " and a.pallet_nbr in ("+ SqlInList(pallet_nbr) + ")    ";
                }
                if (!string.IsNullOrEmpty(final_grade))
                {
                    whereStr = whereStr + " and a.final_grade = '"+ SqlText(final_grade) + "'    ";
                }
                if (!string.IsNullOrEmpty(current_grade))
                {
                    whereStr = whereStr + " and a.current_grade = '" + SqlText(current_grade) + "'    ";
                }
                sqlStr =@"select a.pallet_nbr,a.pack_date,a.product_code,a.workorder,a.power_grade,a.final_grade,current_grade from mes_main.dbo.pack_pallets a
left join wh.dbo.tcontainerpallet b
on a.pallet_nbr = b.palletno
left join wh.dbo.tcontainer c
on b.containerno = c.containerno
where c.containerno is null "+ whereStr;
                return base_hbk.DynamicListFromSql(sqlStr).ToList();
            }
        }

        #region 移库查询
        /// <summary>
        /// Joins the move log to tstoragelocation twice, once for the old and once for the new
        /// location, and to tusers for the creating user's name. The old and new parameters are
        /// matched against location names, not ids.
        /// </summary>
        public List<dynamic> tmovestocklog(string StartDateTime, string EndDateTime, string oldstoragelocationid, string newstoragelocationid, string pallet)
        {
            using (mesModel base_hbk = new mesModel())
            {
                string sqlStr = string.Empty;
                string whereStr = string.Empty;
                if (!string.IsNullOrEmpty(StartDateTime))
                {
                    whereStr = whereStr + " and a.createtime >= '" + SqlText(StartDateTime) + "'  ";
                }
                if (!string.IsNullOrEmpty(EndDateTime))
                {
                    whereStr = whereStr + " and a.createtime <= '" + SqlText(EndDateTime) + "' ";
                }
                if (!string.IsNullOrEmpty(oldstoragelocationid))
                {
                    whereStr = whereStr + "and b.locationname = '" + SqlText(oldstoragelocationid) + "'    ";
                }
                if (!string.IsNullOrEmpty(newstoragelocationid))
                {
                    whereStr = whereStr + "and c.locationname = '" + SqlText(newstoragelocationid) + "'   ";
                }
                if (!string.IsNullOrEmpty(pallet))
                {
                    whereStr = whereStr + " and a.pallet in (" + SqlInList(pallet) + ") ";
                }

                sqlStr =@"SELECT a.pallet,b.locationname,c.locationname,d.Username,a.createtime
  FROM wh.dbo.tmovestocklog a
  left join wh.dbo.tstoragelocation b
  on a.oldstoragelocationid = b.id
  left join wh.dbo.tstoragelocation c
  on a.newstoragelocationid = c.id
  left join wh.dbo.tusers d
  on a.createuser =d.UserId
  where 1=1 "+ whereStr;

                return base_hbk.DynamicListFromSql(sqlStr).ToList();
            }
        }
        #endregion

        #region 拆垛历史查询
        /// <summary>
        /// Reads the container break-up log. The container and pallet filters each accept a
        /// comma-separated list, and both date bounds are inclusive.
        /// </summary>
        public List<dynamic> delcontainerlog(string StartDateTime, string EndDateTime, string container, string pallet)
        {
            using (mesModel base_hbk = new mesModel())
            {
                string sqlStr = string.Empty;
                string whereStr = string.Empty;
                if (!string.IsNullOrEmpty(StartDateTime))
                {
                    whereStr = whereStr + " and a.createtime >= '" + SqlText(StartDateTime) + "'  ";
                }
                if (!string.IsNullOrEmpty(EndDateTime))
                {
                    whereStr = whereStr + " and a.createtime <= '" + SqlText(EndDateTime) + "' ";
                }
                if (!string.IsNullOrEmpty(container))
                {
                    whereStr = whereStr + " and a.container in (" + SqlInList(container) + ") ";
                }
                if (!string.IsNullOrEmpty(pallet))
                {
                    whereStr = whereStr + " and a.pallet in (" + SqlInList(pallet) + ") ";
                }

                sqlStr =@"SELECT a.pallet,a.container,a.createuser,a.createtime,remark
  FROM [wh].[dbo].[tdelcontainerlog] a
  where 1=1 "+ whereStr;
                return base_hbk.DynamicListFromSql(sqlStr).ToList();
            }

        }
        #endregion
        /// <summary>
        /// Reads the return-to-stock log. It returns the raw storagelocationid rather than a
        /// location name because no location table is joined.
        /// </summary>
        public List<dynamic> returnstocklog(string StartDateTime, string EndDateTime, string pallet)
        {
            using (mesModel base_hbk = new mesModel())
            {
                string sqlStr = string.Empty;
                string whereStr = string.Empty;
                if (!string.IsNullOrEmpty(StartDateTime))
                {
                    whereStr = whereStr + " and a.createtime >= '" + SqlText(StartDateTime) + "'  ";
                }
                if (!string.IsNullOrEmpty(EndDateTime))
                {
                    whereStr = whereStr + " and a.createtime <= '" + SqlText(EndDateTime) + "' ";
                }
                if (!string.IsNullOrEmpty(pallet))
                {
                    whereStr = whereStr + " and a.pallet in (" + SqlInList(pallet) + ") ";
                }

                sqlStr =@"SELECT a.pallet,a.storagelocationid,a.createuser,a.createtime
  FROM [wh].[dbo].[treturnstocklog] a
  where 1=1 "+ whereStr;
                return base_hbk.DynamicListFromSql(sqlStr).ToList();
            }

        }

        /// <summary>
        /// Doubles every single quote so the value stays inside its quoted literal, e.g. A'B
        /// becomes A''B; null is returned as null. Callers only pass values already checked to be
        /// non-empty.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Splits on commas, trims each entry and drops blank ones. It then strips one pair of
        /// surrounding quotes, undoing doubled quotes inside, and escapes and re-quotes each value.
        /// Example: "A1, 'B2',,C'3" becomes 'A1','B2','C''3'. An input with no non-blank entries,
        /// such as ",", yields an empty string. Callers pass only non-empty strings, since a null
        /// would make Split throw.
        /// </summary>
        private static string SqlInList(string values)
        {
            return string.Join(",", values.Split(',')
                .Select(v => v.Trim())
                .Where(v => v.Length > 0)
                .Select(v => v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'") ? v.Substring(1, v.Length - 2).Replace("''", "'") : v)
                .Select(v => "'" + SqlText(v) + "'"));
        }

    }
}
