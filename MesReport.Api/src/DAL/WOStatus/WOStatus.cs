/*
 * Builds and runs two read-only report queries. Each starts from a fixed SQL text ending in "where
 * 1=1", appends an AND clause for each filter argument that has a value, adds a descending sort
 * and runs the text through the model's DynamicListFromSql. The model is disposed when the call
 * ends. Filter values are placed in the SQL as quoted literals by the two private helpers.
 */
using One;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.WOStatus
{
    public class WOStatus
    {
        //订单组件进度
        public List<dynamic> WOStatusInfo(List<string> woList, string woend, string sales,string Serials,string BeginTime,string EndTime)
        {
            using (mesModel db = new mesModel())
            {
                // Shows a fixed packed label as process_code whenever the serial has a pallet
                // number, and otherwise the process description.
                string sql = @"select distinct a.serial_nbr,a.workorder,b.sale_order,convert(varchar(100), a.last_update,120) wks_visit_date
,s.descriptions,a.exterior_grade,a.el_grade,a.final_grade,d.pmax,
case when ISNULL(a.pallet_nbr, '') <> '' then '已包装'
else e.descriptions end as process_code
from mes_main.dbo.assembly_status a 
left join mes_main.dbo.wo_mfg b on a.workorder = b.workorder
left join [mes_level2_iface].[dbo].[iv] d on a.serial_nbr = d.serial_nbr
left join  mes_main.dbo.df_serial_status s on s.serial_status =a.serial_status
left join [mes_main].[dbo].[df_processes] e on a.process_code = e.process_code 
where 1=1";
                // woList must not be null; an empty list adds no work-order filter.
                if (woList.Any())
                {
                    // For ["A","B'C"] this yields A','B''C, so the clause reads IN ('A','B''C').
                    var wos = string.Join("','", woList.Select(w => Escape(w)));
                    sql += " and a.workorder IN ('" + wos + "')";
                }
                if (!string.IsNullOrEmpty(Serials))
                    sql += " and a.serial_nbr in ( " + EscapeList(Serials) + ")";
                if (!string.IsNullOrEmpty(sales))
                    sql += " and b.sale_order = '" + Escape(sales) + "'";
                if (!string.IsNullOrEmpty(BeginTime))
                    sql += " and wks_visit_date  >= '" + Escape(BeginTime) + "'";
                if (!string.IsNullOrEmpty(EndTime))
                    sql += " and wks_visit_date  <= '" + Escape(EndTime) + "'";
                sql += " order by wks_visit_date desc";
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }

        //包装明细查询
        public List<object> PackingDetailInfo(string WorkOrder, string SerialNum,string BeginTime,string EndTime)
        {
            using (mesModel db = new mesModel())
            {
                // Returns qrCode in place of SecurityCode when SecurityCode holds one particular
                // placeholder value.
                string sql = @"select  a.serial_nbr ,case when c.SecurityCode = '未录入'  then c.qrCode  else c.SecurityCode end as qrCode ,
a.pallet_nbr,a.product_code ,
a.exterior_grade ,a.el_grade,a.final_grade ,a.power_grade ,a.current_grade ,d.pmax ,
d.voc ,d.isc ,d.vpm ,d.ipm ,d.ff ,d.eff 
from 
mes_main.dbo.assembly_status a
left join mes_main.dbo.pack_pallets b
on a.pallet_nbr = b.pallet_nbr
left join(select distinct serial_nbr,SecurityCode,qrCode from mes_main.dbo.wks_SerialSecurityCode_Log group by serial_nbr,SecurityCode,qrCode) c
on a.serial_nbr = c.serial_nbr
left join mes_level2_iface.dbo.iv d
on a.serial_nbr = d.serial_nbr
where 1=1";
                if (!string.IsNullOrEmpty(WorkOrder))
                    sql += " and a.workorder ='" + Escape(WorkOrder)+"'";
                if (!string.IsNullOrEmpty(SerialNum))
                    sql += " and a.serial_nbr in ( " + EscapeList(SerialNum) + ")";
                if (!string.IsNullOrEmpty(BeginTime))
                    sql += " and b.end_time  >= '" + Escape(BeginTime) + "'";
                if (!string.IsNullOrEmpty(EndTime))
                    sql += " and b.end_time  <= '" + Escape(EndTime) + "'";
                sql += " order by b.end_time  desc";
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Null becomes an empty string, and each single quote is doubled so the value stays inside
        /// one SQL string literal; for example, O'Brien becomes O''Brien.
        /// </summary>
        private static string Escape(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        private static string EscapeList(string list)
        {
            // Each comma-separated item is trimmed of spaces, then of quotes, then escaped and
            // requoted, so " a1, 'b2' " becomes 'a1','b2'.
            var items = list.Split(',').Select(s => "'" + Escape(s.Trim().Trim('\'')) + "'");
            return string.Join(",", items);
        }
    }
}
