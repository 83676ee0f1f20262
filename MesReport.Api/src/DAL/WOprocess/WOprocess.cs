/*
 * Reads work-order progress from the MES database as dynamic rows, opening a new mesModel context
 * on each call and disposing it before returning. QueryInfo puts a caller-supplied list of work
 * orders into one SQL text and returns per-step module counts plus a packing row. Getprocess
 * returns the process configuration table unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using One.MesReport;

namespace Warehouse.DAL.WOprocess
{
    public class WOprocess
    {
        public List<dynamic> QueryInfo(List<string> workOrderList)
        {
            // Single quotes are doubled and the items are joined so the SQL reads ('A','B''C') for
            // inputs A and B'C; a null item becomes empty, and an empty list gives (''), which
            // matches only blank work orders.
            string wolist = string.Join("','", workOrderList.Select(w => w == null ? null : w.Replace("'", "''")));
            using (var context = new mesModel())
            {
                // The first branch counts serials per work order under the step after each
                // serial's current one (g.process_idx + 1 in the same group); the filters on h
                // also drop rows with no next step, since comparing NULL is never true. The union
                // adds one row per work order counting palletized serials, labelled P100 with
                // index 1000.
                string sqlstr = @"SELECT wo.workorder as wo,da.descriptions as areas,h.process_code,dp.descriptions as site,count(a.serial_nbr) as module,
                                g.process_idx
								from mes_main.dbo.wo_mfg wo
								left join mes_main.dbo.New_WorkOrder_info inf on wo.workorder=inf.workorder
								left join mes_main.dbo.df_areas da on da.area_code = wo.area_code
								left join mes_main.dbo.assembly_status a on wo.workorder=a.workorder
								left join mes_main.dbo.config_process g on a.process_code = g.process_code and inf.ProcessGroupId=g.process_group_id
                left join mes_main.dbo.config_process h on g.process_idx + 1 = h.process_idx and h.process_group_id=g.process_group_id
								left join mes_main.dbo.df_processes dp on h.process_code=dp.process_code								
								where wo.workorder in ('" + wolist + @"')  and h.process_code <>'P100' and h.process_code <>'P101'
								GROUP BY wo.workorder,da.descriptions,h.process_code,dp.descriptions,g.process_idx
								union all
								select a.workorder as wo,c.descriptions as areas,'P100' as process_code, '包装' as site, a.count as module, 1000 as process_idx
                from (
                    select workorder, count(*) as count from mes_main.dbo.assembly_status
                    where  (pallet_nbr is not null and pallet_nbr != '') and workorder IN ('" + wolist + @"')
                    group by workorder
                ) a
                left join mes_main.dbo.wo_mfg b on b.workorder = a.workorder
                left join mes_main.dbo.df_areas c on c.area_code = b.area_code
                order by g.process_idx
                ";

                return context.DynamicListFromSql(sqlstr, null).ToList();
            }
        }

        public List<dynamic> Getprocess()
        {
            using (var context = new mesModel())
            {
                string sqlstr = "select * from mes_main.dbo.config_process";
                return context.DynamicListFromSql(sqlstr, null).ToList();
            }
        }
    }
}
