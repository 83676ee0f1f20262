/*
 * Produces work-in-process statistics from MES tables. Per process and area, it counts how many
 * serial numbers have been at that station and how many are heading to it next. It also runs an
 * input/output report whose SQL text comes from ReportDal.ProduincSql. Filters are escaped with
 * SqlText and appended as "and ..." fragments. Each query runs through DynamicListFromSql on a
 * mesModel context that is disposed after the rows are read.
 */
using SelvaNor.DAL;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models;

namespace Warehouse.DAL.YL
{
    public class WIPStatisticsDal
    {
        /// <summary>
        /// The same whereStr is inserted into both subqueries. This works because both use a for
        /// trace_workstation_visit, b for config_workstation and f for wo_mfg, so renaming an alias
        /// in only one subquery breaks the filter there.
        /// </summary>
        public List<dynamic> StationNbrAndGoing(string StartDateTime, string EndDateTime, string WorkShop,string workorder,string saleorder)
        {
            using (mesModel base_hbk = new mesModel())
            {
                string sqlStr = string.Empty;              
                string whereStr = string.Empty;
                if (!string.IsNullOrEmpty(StartDateTime))
                {
                    whereStr = whereStr + " and a.wks_visit_date >= '" + SqlText(StartDateTime) + "'  ";
                }
                if (!string.IsNullOrEmpty(EndDateTime))
                {
                    whereStr = whereStr + " and a.wks_visit_date <= '" + SqlText(EndDateTime) + "' ";
                }
                if (!string.IsNullOrEmpty(WorkShop))
                {
                    whereStr = whereStr + "and b.area_code = '" + SqlText(WorkShop) + "'    ";
                }
                if (!string.IsNullOrEmpty(workorder))
                {
                    whereStr = whereStr + " and f.workorder =  '"+SqlText(workorder)+"'    ";
                }
                if (!string.IsNullOrEmpty(saleorder))
                {
                    whereStr = whereStr + " and f.sale_order = '" + SqlText(saleorder) + "'    ";
                }
                // FA first keeps the latest visit date per serial and workstation, so the date
                // filter applies to that latest visit, then counts distinct serials per process
                // and area as station_nbr. FB finds, per serial and area, the process in the
                // product's process group whose process_idx is one above the serial's current
                // process. For example, a serial at index 3 is counted under the index-4 process,
                // and these counts form going_nbr. FA and FB are matched on process code and area,
                // and rows are ordered by the last two characters of the process code.
                sqlStr = @"select FA.process_code,FA.descriptions,FA.workshop,FA.station_nbr,FB.going_nbr from
(
	SELECT  
			e.descriptions as workshop,
			e.area_code,
			b.process_code ,
			d.descriptions,				
			COUNT(distinct a.serial_nbr)as station_nbr
            FROM (select distinct serial_nbr,wks_id,max(wks_visit_date)as wks_visit_date  
            from mes_main.dbo.trace_workstation_visit
            group by serial_nbr,wks_id) a
            LEFT join mes_main.dbo.config_workstation b
            on a.wks_id = b.wks_id
            LEFT JOIN mes_main.dbo.assembly_status c
            on a.serial_nbr =c.serial_nbr
            LEFT JOIN mes_main.dbo.df_processes d
            on b.process_code  = d.process_code
            left join mes_main.dbo.df_areas e
            on b.area_code= e.area_code
            LEFT JOIN mes_main.DBO.wo_mfg f
            ON f.workorder = c.workorder
            where 1=1  " + whereStr + @"   
            group by b.process_code,b.area_code,d.descriptions,e.descriptions,e.area_code
            --order by RIGHT(b.process_code,2)
)FA	
LEFT JOIN 
(
		select COUNT(zzsl.serial_nbr) as going_nbr,zzsl.ZZZD,zzsl.area_code from
		 (
				select a.serial_nbr,MAX(a.wks_visit_date) as wks_visit_date,max(g.process_code) AS ZZZD,b.area_code
					from  mes_main.dbo.trace_workstation_visit a
					left join mes_main.dbo.assembly_status e
					on a.serial_nbr = e.serial_nbr 
					left join mes_main.dbo.config_products c
					on e.product_code = c.product_code
					left join mes_main.dbo.config_workstation b
					on a.wks_id = b.wks_id
					left join mes_main.dbo.config_process d
					on c.process_group_id = d.process_group_id
					and e.process_code = d.process_code
					left join mes_main.dbo.config_process g
					on c.process_group_id = g.process_group_id
					and g.process_idx-1 = d.process_idx
					LEFT JOIN mes_main.DBO.wo_mfg f
					ON f.workorder = e.workorder
					where 1=1 " + whereStr + @"  
					group by a.serial_nbr,b.area_code
		 )zzsl
		 group by  zzsl.ZZZD,zzsl.area_code      
)FB	
ON FA.process_code = FB.ZZZD and FA.area_code = FB.area_code
order by RIGHT(FA.process_code,2)		";
                return base_hbk.DynamicListFromSql(sqlStr, null).ToList();
            }
        }
        #region 合并处理
        //投入产出
        public List<dynamic> Produinc(string workshop, string workorder, string saleorder, string bt, string et,string field)
        {
            using (mesModel base_whReportDB = new mesModel())
            {
                string sql = string.Empty;
                ReportDal ReportDalDal = new ReportDal();
                // Only the SQL text is built by ReportDal; this method runs it on its own context
                // and returns the rows.
                sql = ReportDalDal.ProduincSql(workshop, workorder, saleorder, bt, et, field);
                return base_whReportDB.DynamicListFromSql(sql, null).ToList();
            }
        }
        #endregion

        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
