/*
 * Reports packing progress for each work order by counting palletized serials against the planned
 * quantity, with optional filters added to the SQL text as escaped literals.
 */
using System.Collections.Generic;
using System.Linq;
using One.MesReport;

namespace Warehouse.DAL.WorkorderScheduleDal
{
    public class WorkorderScheduleDal
    {
        public List<dynamic> QueryInfo(string workshop, string workorder, string saleorder, string begintime)
        {
            using (var context = new mesModel())
            {
                // Each filter brings its own leading "and ", so any combination can be appended
                // straight after the fixed where clause; null or empty arguments add nothing.
                string condition = string.Empty;
                if (!string.IsNullOrEmpty(workshop))
                {
                    condition = condition + "and b.area_code  = '" + Quote(workshop) + "'  ";
                }
                if (!string.IsNullOrEmpty(workorder))
                {
                    condition = condition + "and b.workorder  = '" + Quote(workorder) + "'  ";
                }
                if (!string.IsNullOrEmpty(saleorder))
                {
                    condition = condition + "and b.sale_order  = '" + Quote(saleorder) + "'  ";
                }
                if (!string.IsNullOrEmpty(begintime))
                {
                    condition = condition + "and b.create_date >= '" + Quote(begintime) + "'  ";
                }

                // schedule is the packed count over plan_qty as a percentage, truncated to two
                // decimals by round's third argument: 37 of 150 gives 24.666… and then 24.66.
                // plan_qty <> 0 keeps the division defined.
                string sqlstr = @"select b.workorder,b.sale_order,b.product_code,b.cell_qty,c.mod_spec_desc,count(a.serial_nbr) bznumber,b.plan_qty
, round(convert(float,(CONVERT(decimal(18,6),count(a.serial_nbr))/b.plan_qty))*100,2,1) schedule
from mes_main.dbo.assembly_status a
left join mes_main.dbo.wo_mfg b
on a.workorder = b.workorder
left join mes_main.dbo.config_products c
on b.product_code = c.product_code
where a.pallet_nbr is not null and b.plan_qty <> 0 " + condition + @"
group by b.workorder,b.sale_order,b.product_code,b.cell_qty,c.mod_spec_desc,b.plan_qty";

                return context.DynamicListFromSql(sqlstr, null).ToList();
            }

        }

        /// <summary>
        /// Doubles single quotes so a value such as O'B stays one SQL literal, 'O''B'; null passes
        /// through unchanged.
        /// </summary>
        private static string Quote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
