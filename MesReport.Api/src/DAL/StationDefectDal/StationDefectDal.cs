/*
 * Builds a defect Pareto report in one SQL batch: it counts defects per defect type under optional
 * filters, turns each count into a percentage of the total, adds a running cumulative percentage
 * and appends a summary row. The filters become AND fragments with single quotes doubled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.StationDefectDal
{
    public class StationDefectDal
    {
        public List<object> QueryData(string workshop,string line_id,string startTime, string endTime, string defectType)
        {
            using (mesModel db = new mesModel())
            {
                // An empty argument adds no condition. The start time is inclusive and the end
                // time exclusive, so consecutive windows do not overlap.
                string wheres = "";
                wheres += string.IsNullOrEmpty(workshop) ? "" : "  and c.area_code = '" + Convert.ToString(workshop).Replace("'", "''") + "'";
                wheres += string.IsNullOrEmpty(line_id) ? "" : " and d.line_id = '" + Convert.ToString(line_id).Replace("'", "''") + "'";
                wheres += string.IsNullOrEmpty(startTime) ? "" : " and a.create_date >= '" + Convert.ToString(startTime).Replace("'", "''") + "'";
                wheres += string.IsNullOrEmpty(endTime) ? "" : " and a.create_date < '" + Convert.ToString(endTime).Replace("'", "''") + "'";
                wheres += string.IsNullOrEmpty(defectType) ? "" : " and d.process_code =  '" + Convert.ToString(defectType).Replace("'", "''") + "'";
                // Each temp table is dropped if present before it is recreated, so rerunning the
                // batch on the same connection does not fail on an existing table. Rows with no
                // defect type description are excluded from every count.
                string ProbSql = @"	if object_id('tempdb..#qc_defect') is not null  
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
  where e.defect_type_desc is not null" + wheres + @"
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
    if object_id('tempdb..#total') is not null
	drop table #total
    select a.RowID,a.defect_type_desc,a.number,a.DefectProb,b.b DefectPlato
	   into #total 
       from   #DefectProb as a
       left join #final as b
       on a.RowID = b.RowID 
	select total.RowID,total.defect_type_desc,total.number,total.DefectProb,total.DefectPlato
	from #total total
	union all
	select null as RowID, '合计' as defect_type_desc,
	sum(total.number) as number, null as DefectProb , '100' as DefectPlato
 	from #total total";
                // Counts of 6, 3 and 1 give a total of 10 and DefectProb values of 60.00, 30.00
                // and 10.00. DefectPlato, the sum of DefectProb over every RowID up to each row,
                // is then 60, 90 and 100. These rows are followed by a summary row with number 10
                // and DefectPlato '100'. With no matching defects, only the summary row is
                // returned, and its number is null.
                return db.DynamicListFromSql(ProbSql, null).ToList();
            }
        }
    }
}
