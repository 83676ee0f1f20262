/*
 * Reports work in progress per work order. GetList splices optional filters into a single script
 * that stores in #goingnum a count of assemblies per area, work order and next process code, then
 * pivots five of those codes into named columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One.MesReport;

namespace Warehouse.DAL.Report
{
    public class WorkOrderProcessPartDal
    {
        private static string SqlEscape(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Filters on wo_mfg columns: area, work order, sale order and creation time. Each
        /// condition starts with "and" and follows "where 1=1 " in the script, so any subset
        /// combines. Returns one row per area and work order.
        /// </summary>
        public List<dynamic> GetList(WorkOrderProcessPartModel model)
        {
            string result = string.Empty;
            using (mesModel entities = new mesModel())
            {
                string strWhere = string.Empty;
                if (!string.IsNullOrEmpty(model.WorkShop))
                {
                    strWhere = strWhere + "and f.area_code  = '" + SqlEscape(model.WorkShop) + "'  ";
                }
                if (!string.IsNullOrEmpty(model.WorkOrder))
                {
                    strWhere = strWhere + "and f.workorder  = '" + SqlEscape(model.WorkOrder) + "'  ";
                }
                if (!string.IsNullOrEmpty(model.SaleOrder))
                {
                    strWhere = strWhere + "and f.sale_order  = '" + SqlEscape(model.SaleOrder) + "'  ";
                }
                // Only a lower bound on f.create_date exists; no end-time condition is built.
                if (!string.IsNullOrEmpty(model.TestTimeBegin.ToString()))
                {
                    strWhere = strWhere + "and f.create_date  >= '" + model.TestTimeBegin + "'  ";
                }
                // For each serial, a is its latest visit time and h the visit rows at that moment,
                // whose workstation supplies area_code. d is the assembly's current process in its
                // product's group, and g is the process with the next process_idx, so
                // g.process_code (ZZZD) is the next step. Only M10, M15, N30, M45 and N50 reach
                // the pivot: 3 serials next at M15 and 2 at N50 give 叠层 3, 清洗 2 and 0 elsewhere.
                // Serials with any other or no next step add nothing.
                result = 
                    " \r\nif object_id('tempdb..#goingnum') is not null  \r\n" +
                    "drop table #goingnum\r\n" +
                    "select COUNT(zzsl.serial_nbr) as going_nbr,zzsl.ZZZD,zzsl.area_code,zzsl.workorder " +
                    "into #goingnum \r\n" +
                    "from (\r\n" +
                    "				select a.serial_nbr,MAX(a.wks_visit_date) as wks_visit_date,max(g.process_code) AS ZZZD,b.area_code,f.workorder\r\n" +
				    "				from  (select serial_nbr,MAX(wks_visit_date) as wks_visit_date\r\n" +
				    "				from mes_main.dbo.trace_workstation_visit\r\n" +
				    "				group by serial_nbr) a\r\n" +
					"				left join mes_main.dbo.trace_workstation_visit h\r\n" +
                    "				on a.serial_nbr = h.serial_nbr and a.wks_visit_date = h.wks_visit_date\r\n" +
				    "				left join mes_main.dbo.assembly_status e\r\n" +
					"				on a.serial_nbr = e.serial_nbr \r\n" +
					"				left join mes_main.dbo.config_products c\r\n" +
                    "				on e.product_code = c.product_code\r\n" +
					"				left join mes_main.dbo.config_workstation b\r\n" +
                    "				on h.wks_id = b.wks_id\r\n" +
					"				left join mes_main.dbo.config_process d\r\n" +
                    "				on c.process_group_id = d.process_group_id\r\n" +
					"				and e.process_code = d.process_code\r\n" +
					"				left join mes_main.dbo.config_process g\r\n" +
					"				on c.process_group_id = g.process_group_id\r\n" +
					"				and g.process_idx-1 = d.process_idx\r\n" +
					"				LEFT JOIN mes_main.DBO.wo_mfg f\r\n" +
					"				ON f.workorder = e.workorder\r\n" +
					"				where 1=1 " + strWhere +
					"				group by a.serial_nbr,b.area_code,f.workorder\r\n" +
				    "		 )zzsl\r\n" +
				    "		 group by  zzsl.ZZZD,zzsl.area_code,zzsl.workorder\r\n" +
                    "		 \r\n" +
				    "		 select area_code,workorder\r\n" +
			        "		,sum(case when ZZZD = 'M10' then going_nbr\r\n" +
				    "				else 0\r\n" +
			        "		end) '焊接'\r\n" +
				    "		,sum(case when ZZZD = 'M15' then going_nbr\r\n" +
				    "				else 0\r\n" +
			        "		end) '叠层'\r\n" +
				    "		,sum(case when ZZZD = 'N30' then going_nbr\r\n" +
				    "				else 0\r\n" +
			        "		end) '层压'\r\n" +
				    "		,sum(case when ZZZD = 'M45' then going_nbr\r\n" +
				    "				else 0\r\n" +
			        "		end) '装框'\r\n" +
				    "		,sum(case when ZZZD = 'N50' then going_nbr\r\n" +
				    "				else 0\r\n" +
			        "		end) '清洗'\r\n" +
				    "		from #goingnum\r\n" +
				    "		--where ZZZD in ('M10','M15','N30','M45','N50')\r\n" +
				    "		group by area_code,workorder  \r\n" +
				    "		ORDER BY workorder\r\n";
                // Runs with no parameters, since every value is already in the text.
                return entities.DynamicListFromSql(result, null).ToList();
            }
        }
        }
}
