/*
 * Reports how the serials of one area spread over power grades within a visit-date window. A
 * serial's grade is the Gear of its work order's NormalPowerGear band whose [Min, Max) range holds
 * the IV pmax, or 0 when none does. PowerDistributionNew computes counts and percentages in SQL.
 * PowerDistributionNewforZR groups by cell code and computes percentages in C#. Both double single
 * quotes in the inputs and splice them in with string.Format; bt is inclusive and et is exclusive.
 */
using System.Runtime.CompilerServices;

namespace Warehouse.DAL.Report
{
    using One;
    using One.MesReport;
    using System.Collections.Generic;
    using System.Linq;
    using System;
    public class PowerDistributionDal
    {

        #region 功率分布报表
        /// <summary>
        /// Takes the maximum matched Gear per serial, area and line, then counts serials per grade
        /// and divides by the line's distinct serial count. The area filter uses the work order's
        /// area (c.area_code), while the output area and line come from the IV workstation. Rates
        /// are truncated to 4 decimals, then cast to decimal(6,3). For example, 37 of 120 gives
        /// 30.8333… and is output as 30.833.
        /// </summary>
        public List<dynamic> PowerDistributionNew(string bt, string et, string areacode)
        {
            using (mesModel mdb = new mesModel())
            {
                //查询条件
                string select = @"select a.area_code,a.line_id,convert(nvarchar(50),a.power_grade) as power_grade,a.powerqty as qty,cast(round(cast(a.powerqty as float)/b.totalqty*100,4,1) as decimal(6,3)) rate
						from (
						select a.area_code,a.line_id,a.power_grade,count(a.serial_nbr) powerqty
						  from (select tmp.area_code,tmp.line_id,tmp.serial_nbr, Max(tmp.power_grade) power_grade from (
						  select a.serial_nbr,b.pmax,
						  case 
						  when b.pmax >= d.Min AND b.pmax < d.Max then d.Gear
						  else 0
						  end power_grade
						  ,e.area_code,e.line_id
						  from [mes_main].[dbo].[assembly_status] a
						  left join [mes_level2_iface].[dbo].[iv] b on a.serial_nbr = b.serial_nbr
						  left join mes_main.dbo.config_workstation e on b.wks_id = e.wks_id
						  LEFT JOIN mes_main.dbo.wo_mfg c on a.workorder=c.workorder
						  left join mes_main.dbo.NormalGear d on c.workorder=d.workorder and d.Type in ('NormalPowerGear')
						  where e.area_code is not null
						  and b.wks_visit_date >= '{0}' and b.wks_visit_date < '{1}'
						  and c.area_code = '{2}'
						  ) tmp
						group by serial_nbr,area_code,line_id) a
						  group by a.area_code,a.power_grade,a.line_id
						) a
						left join (
							select e.area_code,e.line_id,count(distinct a.serial_nbr) totalqty
						  from [mes_main].[dbo].[assembly_status] a
						  left join [mes_level2_iface].[dbo].[iv] b on a.serial_nbr = b.serial_nbr
						  left join mes_main.dbo.config_workstation e on b.wks_id = e.wks_id
						  LEFT JOIN mes_main.dbo.wo_mfg c on a.workorder=c.workorder
						  where e.area_code is not null
						  and b.wks_visit_date >= '{0}' and b.wks_visit_date < '{1}'
						  and c.area_code = '{2}'
						 group by e.area_code,e.line_id
						) b
						on a.area_code = b.area_code and a.line_id = b.line_id
						order by a.area_code,power_grade";
                // Null arguments format as empty text, so a missing bound compares against ''.
                select = string.Format(select, bt?.Replace("'", "''"), et?.Replace("'", "''"), areacode?.Replace("'", "''"));
                return mdb.DynamicListFromSql(select, null).ToList();
            }
        }

        public List<IvRateResponse> PowerDistributionNewforZR(string bt, string et,string areacode)
        {
            using (mesModel mdb = new mesModel())
            {
                // Filters on the workstation area (e.area_code). Grades are counted per work
                // order, then summed across work orders. power_grade becomes the cell code, '-'
                // and the grade; for example, 'A' + 'B' with grade 5 gives 'AB-5'.
                string select = @"select a.area_code,a.line_id,a.cell_qty_value + a.feature_code_value +'-'+ convert(nvarchar(50),a.power_grade) as power_grade,sum(a.asm_count) qty,(a.cell_qty_value + a.feature_code_value) as cellcode
from (
  select tmp.workorder, isnull(tmp.power_grade, '0') as power_grade, tmp.area_code, tmp.line_id, count(*) asm_count, p.cell_qty_value, p.feature_code_value
  from (
    select
      a.serial_nbr, a.workorder, 
	  max(case  when b.pmax >= d.Min AND b.pmax < d.Max then d.Gear else 0 end) power_grade,
      e.area_code, e.line_id
    from assembly_status a
    left join mes_level2_iface.dbo.iv b on a.serial_nbr = b.serial_nbr
    left join config_workstation e on b.wks_id = e.wks_id
	left join mes_main.dbo.NormalGear d on a.workorder = d.workorder and d.Type = 'NormalPowerGear'
    where e.area_code = '{2}' and b.wks_visit_date >= '{0}' and b.wks_visit_date < '{1}'
	GROUP BY a.serial_nbr,a.workorder,e.area_code,e.line_id
  ) tmp
  LEFT JOIN wo_mfg c on tmp.workorder = c.workorder
  LEFT JOIN config_products p on c.product_code = p.product_code
  group by tmp.workorder, tmp.power_grade, tmp.area_code, tmp.line_id, p.cell_qty_value, p.feature_code_value
) a
group by a.area_code,a.power_grade,a.line_id,a.cell_qty_value,a.feature_code_value
order by a.area_code,a.cell_qty_value,a.feature_code_value, a.power_grade";
                select = string.Format(select, bt?.Replace("'", "''"), et?.Replace("'", "''"), areacode?.Replace("'", "''"));

                List<IvRateResponse> zrTempQuery = mdb.Query<IvRateResponse>(select, null, false)?.ToList();
                foreach (var item in zrTempQuery)
                {
                    // The denominator is the total qty of all rows sharing this cellcode across
                    // the area's lines, so one cell code's rates add to about 100. For example,
                    // qty 30 and 10 give sum 40 and rates "75.00" and "25.00". F2 uses the current
                    // culture's decimal separator.
                    int sum = zrTempQuery.FindAll(s => s.cellcode == item.cellcode).Sum(s => s.qty);
                    item.rate = sum > 0 ? (item.qty * 100 / (double)sum).ToString("F2") : "0";
                }

                return zrTempQuery;
            }

          }
            #endregion

        }
}
