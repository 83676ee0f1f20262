/*
 * Builds T-SQL text for pallet deletion history, pallet transfer records and a workstation
 * visit-type list. Each query is run through mesModel.DynamicListFromSql, and the rows come back
 * as dynamic lists. Every query method opens its own mesModel in a using block, so calls share no
 * state. Each starts from a fixed SELECT and appends optional filters taken from
 * PackDelHistoryModel. String inputs go into the SQL as quoted literals after EscapeSql doubles
 * their single quotes, and SqlInList turns a comma-separated text into a quoted IN list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Warehouse.WebApi.Model;

namespace Warehouse.DAL.Packdalhistory
{
    public class Packdalhistory
    {
        /// <summary>
        /// Doubling each single quote keeps a value inside its literal, so O'Neil becomes O''Neil.
        /// A null input stays null, and string concatenation turns it into empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Splits on commas, trims each item, strips one pair of surrounding quotes if present,
        /// then escapes and requotes it, so " A1, 'B2' " becomes 'A1','B2'. An empty item, such as
        /// one left by a trailing comma, yields ''. A null list would throw on Split, so callers
        /// check IsNullOrEmpty first.
        /// </summary>
        private static string SqlInList(string list)
        {
            return string.Join(",", list.Split(',')
                .Select(s => s.Trim())
                .Select(s => s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'") ? s.Substring(1, s.Length - 2) : s)
                .Select(s => "'" + EscapeSql(s) + "'"));
        }

        /// <summary>
        /// para is dynamic, so lot is bound at run time. Convert.ToString turns a null lot into an
        /// empty string, which then matches only pallets with an empty number.
        /// </summary>
        public List<dynamic> QueryInfo(dynamic para)
        {
            using (mesModel entsModel = new mesModel())
            {
                // The left join keeps deletion rows whose operator has no df_user entry; for those
                // rows operator comes back null.
                string str = "SELECT \r\n                  a.[pallet_nbr]/*托盘编码*/\r\n                  ,CONVERT(varchar(100),a.del_time, 120) as del_time/*删除时间*/\r\n                  ,b.nickname [operator]/*删除人员*/\r\n                  ,a.[machine_name]/*计算机名称*/\r\n                  ,a.[wks_id]\r\n              FROM [mes_main].[dbo].[pallets_deleted_hist] a\r\n              left join [mes_auth].[dbo].[df_user] b\r\n              on a.operator=b.username\r\n              where a.[pallet_nbr]='" + EscapeSql(Convert.ToString((object)para.lot)) + "'";

                // ToList materialises the rows before the using block disposes the model; null
                // means no SQL parameters are passed.
                return entsModel.DynamicListFromSql(str, null).ToList();
            }
        }

        public List<dynamic> QueryInfonew(PackDelHistoryModel model)
        {
            using (mesModel entsModel = new mesModel())
            {
                // The 1=1 condition lets every optional filter below begin with AND, whichever of
                // them are present.
                string str = "SELECT a.[pallet_nbr]/*托盘编码*/\r\n\t\t\t\t  ,a.serial_nbr\r\n\t\t\t\t  ,a.power_grade\r\n\t\t\t\t  ,a.current_grade\r\n\t\t\t\t  ,a.final_grade\r\n\t\t\t\t  ,a.workorder\r\n                  ,CONVERT(varchar(100),a.del_time, 120) as del_time/*删除时间*/\r\n                  ,b.nickname as worker/*删除人员*/\r\n                  ,a.[machine_name]/*计算机名称*/\r\n              FROM [mes_main].[dbo].[pallets_del_his] a\r\n              left join [mes_auth].[dbo].[df_user] b\r\n              on a.operator=b.username\r\n              where 1=1 ";

                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    str += " AND a.[pallet_nbr]='" + EscapeSql(model.PalletNum) + "'";
                }

                // WorkOrder must not be null, since Any throws on null. The items are joined with
                // ',' and then wrapped, so [W1, W2] becomes ('W1','W2').
                if (model.WorkOrder.Any())
                {
                    string fy_pin = string.Join("','", model.WorkOrder.Select(w => EscapeSql(w)));
                    str += " AND a.[workorder] In ('" + fy_pin + "')";
                }

                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    str += " AND a.[serial_nbr] In (" + SqlInList(model.SerialNum) + ")";
                }

                // Both time bounds are inclusive and are passed as string literals, which SQL
                // Server converts for comparison with del_time.
                if (!string.IsNullOrEmpty(model.begintime))
                {
                    str += "and a.del_time >= '" + EscapeSql(model.begintime) + "'";
                }
                if (!string.IsNullOrEmpty(model.endtime))
                {
                    str += "and a.del_time <= '" + EscapeSql(model.endtime) + "'";
                }
                str += "order by del_time desc";
                return entsModel.DynamicListFromSql(str, null).ToList();
            }
        }

        public List<dynamic> QuerytranInfonew(PackDelHistoryModel model)
        {
            using (mesModel entsModel = new mesModel())
            {
                // Rows whose pallettranDate equals 1753-01-01, the smallest value SQL Server's
                // datetime accepts, are left out. There is no pallet filter here, and the
                // work-order filter matches ex_workorder rather than workorder.
                string str = "SELECT a.serial_nbr,c.mod_spec_desc,c.family_code,b.customer,a.power_grade,a.current_grade,a.final_grade,a.pack_date,a.workorder,a.ex_workorder,a.pallettranDate,d.nickname\r\n  FROM [mes_main].[dbo].[assembly_status] a\r\n  left join mes_main.dbo.wo_mfg b\r\n  on a.workorder = b.workorder\r\n  left join mes_main.dbo.config_products c\r\n  on c.product_code = b.product_code\r\n  left join mes_auth.dbo.df_user d\r\n  on d.username = a.username                \r\n  where 1=1 and  a.pallettranDate!= '1753-01-01 00:00:00.000'";

                if (model.WorkOrder.Any())
                {
                    string fy_pin = string.Join("','", model.WorkOrder.Select(w => EscapeSql(w)));
                    str += " AND a.[ex_workorder] In ('" + fy_pin + "')";
                }

                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    str += " AND a.[serial_nbr] In (" + SqlInList(model.SerialNum) + ")";
                }

                if (!string.IsNullOrEmpty(model.begintime))
                {
                    str += "and a.pallettranDate >= '" + EscapeSql(model.begintime) + "'";
                }
                if (!string.IsNullOrEmpty(model.endtime))
                {
                    str += "and a.pallettranDate <= '" + EscapeSql(model.endtime) + "'";
                }
                str += "order by a.pallettranDate desc";
                return entsModel.DynamicListFromSql(str, null).ToList();
            }
        }

        public List<dynamic> QueryInfonewforHP(PackDelHistoryModel model)
        {
            using (mesModel entsModel = new mesModel())
            {
                // The distinct pallet_nbr/workorder subquery lets the work-order filter reach
                // pallets_deleted_hist. A pallet recorded under several work orders returns one
                // row per work order. pallets_del_his is not qualified, so it resolves in the
                // connection's current database.
                string str = "SELECT \r\n                  a.[pallet_nbr]/*托盘编码*/\r\n                  ,CONVERT(varchar(100),a.del_time, 120) as del_time/*删除时间*/\r\n                  ,b.nickname as worker/*删除人员*/\r\n                  ,b2.nickname as audituser \r\n                  ,a.[machine_name]/*计算机名称*/\r\n                  ,a.[wks_id]\r\n              FROM [mes_main].[dbo].[pallets_deleted_hist] a\r\n              left join [mes_auth].[dbo].[df_user] b on a.operator=b.username\r\n              left join [mes_auth].[dbo].[df_user] b2 on a.audit_user=b2.username\r\n              left join (select distinct pallet_nbr,workorder from pallets_del_his) c\r\n              on a.pallet_nbr=c.pallet_nbr\r\n              where 1=1";

                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    str += " AND a.[pallet_nbr]='" + EscapeSql(model.PalletNum) + "'";
                }

                if (model.WorkOrder.Any())
                {
                    string fy_pin = string.Join("','", model.WorkOrder.Select(w => EscapeSql(w)));
                    str += " AND c.[workorder] In ('" + fy_pin + "')";
                }

                if (!string.IsNullOrEmpty(model.begintime))
                {
                    str += "and a.del_time >= '" + EscapeSql(model.begintime) + "'";
                }

                if (!string.IsNullOrEmpty(model.endtime))
                {
                    str += "and a.del_time <= '" + EscapeSql(model.endtime) + "'";
                }

                // No ORDER BY is appended here, so row order is whatever the server returns.
                return entsModel.DynamicListFromSql(str, null).ToList();
            }
        }

        /// <summary>
        /// Takes no input and returns every column of df_wks_visit_type for the four listed visit
        /// types.
        /// </summary>
        public List<dynamic> QueryStatus()
        {
            using (mesModel entsModel = new mesModel())
            {
                string str = @"select * from [mes_main].[dbo].[df_wks_visit_type] vt
where vt.visit_type in ('M','H','RL','S')";
                return entsModel.DynamicListFromSql(str, null).ToList();
            }
        }
    }
}
