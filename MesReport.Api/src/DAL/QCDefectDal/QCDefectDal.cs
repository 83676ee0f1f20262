/*
 * Produces a Pareto table of defect types recorded at workstations with process code N60 or QC.
 * QueryData adds optional filters. The batch then counts defects per type, ranks the types by
 * count, computes each type's percentage of all defects and a running total of those percentages.
 * It returns one row per type, with RowID, description, count, share and cumulative share.
 */
using Apewer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.QCDefectDal
{
    public class QCDefectDal
    {
        /// <summary>
        /// 获取数据
        /// </summary>
        public List<dynamic> QueryData(string workshop, string line_id, string dateTime, string defectType)
        {
            {
                using (var db = new mesModel())
                {
                    // Clauses are spliced in after the fixed "is not null" condition and before
                    // GROUP BY. dateTime must equal the first seven characters of the style-120
                    // date, a year-month value such as 2021-10.
                    string where = "";
                    where += String.IsNullOrEmpty(workshop) ? "" : "  and c.area_code = " + "'" + Escape(workshop) + "'";

                    where += String.IsNullOrEmpty(line_id) ? "" : " and d.line_id = " + "'" + Escape(line_id) + "'";
                    where += String.IsNullOrEmpty(dateTime) ? "" : " and CONVERT(varchar(7) ,a.create_date, 120) = " + "'" + Escape(dateTime) + "'";
                    where += String.IsNullOrEmpty(defectType) ? "" : " and e.defect_type_desc =  " + "'" + Escape(defectType) + "'";




                    // The running total comes from a self-join in which each RowID sums its own
                    // share and the share of every higher-ranked row. Counts 50, 30 and 20 give
                    // shares 50.00, 30.00 and 20.00, and DefectPlato 50.00, 80.00 and 100.00.
                    // Types with equal counts get row numbers in no fixed order.
                    string sql2 = $@"
	if object_id('tempdb..#qc_defect') is not null  
	drop table #qc_defect
SELECT count(a.[serial_nbr]) number,e.defect_type_desc
  into #qc_defect
  FROM [mes_main].[dbo].[defects] a
  left join mes_main.dbo.assembly_status b
  on a.serial_nbr = b.serial_nbr
  left join mes_main.dbo.wo_mfg c
  on b.workorder = c.workorder
  left join mes_main.dbo.config_workstation d
  on a.wks_id = d.wks_id
  left join mes_main.dbo.config_defect_type e
  on a.defect_type_id = e.defect_type_id
  left join mes_main.dbo.config_defect_group f
  on e.defect_group_id = f.defect_group_id
  where d.process_code in ('N60','QC')
  and e.defect_type_desc is not null" + where + @"
  --and year(a.create_date) = '2021'
  --and month(a.create_date) = '10'
  group by e.defect_type_desc
  order by number desc

  --不良总数
  declare @allnbr  int
  select @allnbr = sum(number) from #qc_defect

  --不良占比
  if object_id('tempdb..#DefectProb') is not null  
	drop table #DefectProb
  select row_number()OVER(order by qcdefect.number DESC) as RowID,qcdefect.number,qcdefect.defect_type_desc,Convert(decimal(18,2),qcdefect.number*100.0/@allnbr) as DefectProb
		into #DefectProb
		from
		#qc_defect qcdefect
		group by qcdefect.number,qcdefect.defect_type_desc
		order by qcdefect.number desc
		
	--逐行累加
	if object_id('tempdb..#final') is not null  
	drop table #final
	select a.RowID,sum(b.DefectProb) as b
	into #final
       from   #DefectProb as a, #DefectProb as b
       where  a.RowID>=b.RowID
       group by a.RowID
    --最终结果
    select a.RowID,a.defect_type_desc,a.number,a.DefectProb,b.b DefectPlato
       from   #DefectProb as a
       left join #final as b
       on a.RowID = b.RowID ";



                    List<dynamic> rowDatas = db.DynamicListFromSql(sql2).ToList();
                    return rowDatas;
                }
                 
            }
        }

        /// <summary>
        /// Doubles single quotes so each filter value stays inside its SQL literal; it is called
        /// only for non-empty values.
        /// </summary>
        private static string Escape(string value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
