/*
 * Builds and runs two raw SQL reports over quality-control hold visits. They return dynamic rows
 * per held serial number, joined with its latest later release, its latest mend and any recorded
 * defects, newest hold first. Each method turns the request model into two filter fragments: one
 * applied to the outer hold set, and one on station process code that goes into both the hold
 * query and the defect subquery. The first method also requires a workstation visit whose process
 * is M10 and reports that station and shift. The second drops that requirement, returns blank
 * station fields and takes current grades from the assembly status instead.
 */
using Apewer;
using Newtonsoft.Json;
using Warehouse.DAL;
using Warehouse.WebApi.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;

namespace Warehouse.DAL.QC
{
    public partial class QC
    {
        /// <summary>
        /// Returns hold records restricted to serials that have a visit at a workstation whose
        /// process code is M10, with that station and its shift description as worktime. Current
        /// exterior and EL grades come from the RL visit sharing the hold row's UniqueId, so they
        /// are null when no such visit exists.
        /// </summary>
        public List<dynamic> QueryQCYLInfonew(QCNewModel model)
        {
            // Fragment spliced into the inner hold query on qc_visit a; one profile also counts
            // status S as held.
            string where = " and a.serial_status in ('H', 'G') ";
            if (One.OneProgram.ProfileName == "sytatia")
            {
                where = " and a.serial_status in ('H', 'G', 'S') ";
            }

            // Numbers each serial's hold rows by create_date, and part_list2 keeps only row 1, so
            // each serial contributes its earliest hold row. Joins such as trace_workstation_visit
            // can yield several rows per hold; ties on create_date are broken arbitrarily.
            string part_list = " ,ROW_NUMBER() over (partition by a.serial_nbr order by a.create_date) as rows ";
            string part_list2 = " where kk.rows = 1 ";
            // For this profile both fragments become blank, so every matching hold row survives
            // and only the SELECT DISTINCT collapses duplicates.
            if (One.OneProgram.ProfileName == "prinoren")
            {
                part_list = " ";
                part_list2 = " ";
            }

            using (var context = new mesModel())
            {
                string where1 = string.Empty;
                string where2 = string.Empty;

                // Both bounds are inclusive and are compared against the raw hold create_date. The
                // presence check looks only at TestTimeBegin, and TestTimeEnd is appended whenever
                // the begin value is present.
                if (!string.IsNullOrEmpty(model.TestTimeBegin.ToString()))
                {
                    where1 += "and alls.create_date >= '" + Convert.ToString(model.TestTimeBegin)?.Replace("'", "''") + "'";
                    where1 += "and alls.create_date <= '" + Convert.ToString(model.TestTimeEnd)?.Replace("'", "''") + "'";
                }

                // SerialNum is inserted verbatim between the parentheses, so the caller must
                // supply an already quoted, comma-separated list such as 'S1','S2'.
                if (!string.IsNullOrEmpty(model.SerialNum.ToString()))
                {
                    where1 += " and alls.[serial_nbr] in (" + model.SerialNum + ")";
                }

                if (!string.IsNullOrEmpty(model.WorkShop.ToString()))
                {
                    where1 += " and alls.[area_code] = '" + model.WorkShop.ToString().Replace("'", "''") + "'";
                }

                //新增工单筛选条件
                if (model.WorkOrder.Any())
                {
                    // Doubles embedded quotes and maps null entries to empty strings; for example,
                    // ["W1", "O'2"] becomes W1','O''2, which is wrapped to IN ('W1','O''2').
                    var WorkOrder = string.Join("','", model.WorkOrder.Select(w => (w ?? string.Empty).Replace("'", "''")));
                    where1 += " AND alls.schedule_nbr IN ('" + WorkOrder + "')";
                }

                // where2 filters on alias e. In the hold query e is the visit's workstation, and
                // in the defect subquery e is the defect's workstation, so one station value
                // narrows both sides.
                if (!string.IsNullOrEmpty(model.Station.ToString()))
                {
                    where2 += " AND e.process_code = '" + model.Station.ToString().Replace("'", "''") + "'";
                }

                // The alls block is the filtered hold set. pend takes the latest QC or BatchHold
                // visit of type PENDING, RL, RW or S per serial, and it counts only when it is
                // later than the hold; qcv and woer then supply that visit's status and operator
                // nickname. mend, qcv1 and woer1 likewise give the latest MEND visit's time and
                // operator. test attaches defects per serial and process description, so a serial
                // with several defects yields several rows.
                string sql = @"select distinct alls.serial_nbr,alls.wks_id,alls.descriptions worktime,alls.supplier supplier,alls.attr_value,alls.sale_order,alls.schedule_nbr,alls.dqstatus,alls.exterior_grade,alls.el_grade,alls.final_grade
  ,alls.process_code_desc,alls.original_exterior_grade,alls.original_el_grade
    --,defecttype.defect_type_name,defectposition.defect_position
  --,remark.remark,accord.according_std
  ,alls.serial_status hstatus
  --,hold.serial_status hstatus
  ,alls.nickname hperson
  --,hold.hperson
  ,alls.create_date htime
  --,CONVERT(varchar(100), hold.htime, 120) as htime
  ,qcv.serial_status rstatus,woer.nickname rperson,CONVERT(varchar(100), pend.rtime, 120) as rtime
  ,woer1.nickname AS mperson, CONVERT(varchar(100), mend.create_date, 120) as mtime
,test.defect_position,test.defect_type_name, test.remark, test.according_std
  from (  

select * from(
select distinct a.serial_nbr,b.sale_order,a.schedule_nbr,c.serial_status dqstatus,qc.exterior_grade,qc.el_grade,qc.original_exterior_grade,qc.original_el_grade,c.final_grade,b.area_code,a.create_date,g.nickname,a.serial_status,i.wks_id,st.descriptions,ms.descriptions supplier,cell.attr_value
  " + part_list + @",case
  when e.process_code = 'QC' then '品质管控'
  when a.wks_id = 'BatchHold' then '批次扣留'
  when f.process_code is null then e.process_code
  else f.descriptions
  end process_code_desc
  FROM [mes_main].[dbo].[qc_visit] a
  left join [mes_auth].[dbo].[df_user] wo
  on a.operator=wo.username 
  left join mes_main.dbo.wo_mfg b
  on a.schedule_nbr = b.workorder
  left join mes_main.dbo.assembly_status c
  on a.serial_nbr = c.serial_nbr
  left join [mes_main].[dbo].[config_workstation] e
  on a.wks_id = e.wks_id
  left join [mes_main].[dbo].[df_processes] f
  on e.process_code = f.process_code
  left join [mes_auth].[dbo].[df_user] g
  on a.operator=g.username
  left join [mes_main].[dbo].[trace_workstation_visit] h
  on h.serial_nbr = a.serial_nbr
  left join [mes_main].[dbo].[df_shift_type] st
  on st.shift_type = h.shift_type
  left join [mes_main].[dbo].[config_workstation] i
  on h.wks_id = i.wks_id
  left join [mes_main].[dbo].[trace_componnet_lot] j
  on a.serial_nbr = j.serial_nbr and j.part_type = 'CELL'
  left join [mes_main].[dbo].[config_mat_attr] cell
  on j.part_nbr =cell.part_nbr and cell.part_type='CELL' and cell.attr_code='cell_grade'
  left join [mes_level4_iface].[dbo].[master_supplier] ms
  on ms.supplier_code = j.supplier_code
  left join (select * from[mes_main].[dbo].[qc_visit] where visit_type in('RL')) qc
  on qc.serial_nbr = a.serial_nbr and qc.UniqueId = a.UniqueId
  where 1=1 and a.wks_id != 'MEND' " + where + @" and a.visit_type = 'H' and i.process_code = 'M10'
   " + where2 + @"
  --AND e.process_code = 'QC'
) kk " + part_list2 + @"
  ) alls
  left join (  select a.serial_nbr,max(a.create_date) rtime
  FROM [mes_main].[dbo].[qc_visit] a
  where a.wks_id IN ('QC', 'BatchHold') and a.visit_type in ('PENDING','RL','RW','S')
  group by a.serial_nbr) pend
  on alls.serial_nbr = pend.serial_nbr and pend.rtime > alls.create_date
  left join mes_main.dbo.qc_visit qcv
  on pend.serial_nbr = qcv.serial_nbr and pend.rtime = qcv.create_date 
   left join [mes_auth].[dbo].[df_user] woer
  on qcv.operator=woer.username 
-- 加入改片人
   LEFT JOIN
    (
        SELECT serial_nbr,
               MAX(create_date) AS create_date
        FROM mes_main.dbo.qc_visit
        WHERE wks_id = 'MEND'
        GROUP BY serial_nbr
    ) mend
        ON alls.serial_nbr = mend.serial_nbr
    LEFT JOIN mes_main.dbo.qc_visit qcv1
        ON mend.serial_nbr = qcv1.serial_nbr
           AND mend.create_date = qcv1.create_date
    LEFT JOIN mes_auth.dbo.df_user woer1
        ON woer1.username = qcv1.operator
 --2020-12-03修改为一对多关系
 left join (
select p.serial_nbr, p.according_std, p.remark, p.defect_position, d.defect_type_desc defect_type_name
,case when p.wks_id = 'QC' then '品质管控'
	WHEN p.wks_id = 'BatchHold' then '批次扣留'
	when e.process_code is null then e.process_code
  else f.descriptions
  end process_code_desc
--p.wks_id
 from mes_main.dbo.defects p left join mes_main.dbo.config_workstation e on p.wks_id = e.wks_id
 left join mes_main.dbo.config_defect_type d on p.defect_type_id = d.defect_type_id
 left join mes_main.dbo.config_workstation ee on p.wks_id = ee.wks_id
 left join [mes_main].[dbo].[df_processes] f
  on ee.process_code = f.process_code
where 1 = 1 " + where2 + @"  --AND e.process_code = 'QC'
 ) test
 on alls.serial_nbr = test.serial_nbr and alls.process_code_desc = test.process_code_desc
where 1=1" + where1;
                // DISTINCT runs in SQL, but ordering by htime (the hold create_date) happens in
                // memory after all rows are loaded.
                List<dynamic> lstData = context.DynamicListFromSql(sql, null);
                return lstData.OrderByDescending(s => s.htime).ToList();
            }
        }

        /// <summary>
        /// Same report without the M10 visit requirement. wks_id and worktime come back as empty
        /// strings, current grades come from assembly_status, and original grades come from the
        /// hold visit itself.
        /// </summary>
        public List<dynamic> QueryQCInfonewforBBYL(QCNewModel model)
        {
            // Same held-status fragment as the first method, including status S for the one
            // profile.
            string where = " and a.serial_status in ('H', 'G') ";
            if (One.OneProgram.ProfileName == "sytatia")
            {
                where = " and a.serial_status in ('H', 'G', 'S') ";
            }

            // Unlike the first method, there is no profile switch here, so the ROW_NUMBER filter
            // always keeps one hold row per serial.
            using (var context = new mesModel())
            {
                string where1 = string.Empty;
                string where2 = string.Empty;

                // Filter building matches the first method: where1 narrows the outer hold set and
                // where2 narrows station process code in both subqueries.
                if (!string.IsNullOrEmpty(model.TestTimeBegin.ToString()))
                {
                    where1 += "and alls.create_date >= '" + Convert.ToString(model.TestTimeBegin)?.Replace("'", "''") + "'";
                    where1 += "and alls.create_date <= '" + Convert.ToString(model.TestTimeEnd)?.Replace("'", "''") + "'";
                }

                // As above, the serial list is spliced in unquoted and must already be a valid SQL
                // value list.
                if (!string.IsNullOrEmpty(model.SerialNum.ToString()))
                {
                    where1 += " and alls.[serial_nbr] in (" + model.SerialNum + ")";
                }

                if (!string.IsNullOrEmpty(model.WorkShop.ToString()))
                {
                    where1 += " and alls.[area_code] = '" + model.WorkShop.ToString().Replace("'", "''") + "'";
                }

                //新增工单筛选条件
                if (model.WorkOrder.Any())
                {
                    // Quotes are doubled and null work orders become empty strings before joining
                    // into the IN list.
                    var WorkOrder = string.Join("','", model.WorkOrder.Select(w => (w ?? string.Empty).Replace("'", "''")));
                    where1 += " AND alls.schedule_nbr IN ('" + WorkOrder + "')";
                }

                // This station filter, put into where2, is the only condition that ties the hold
                // rows to a workstation here, because no M10 check exists.
                if (!string.IsNullOrEmpty(model.Station.ToString()))
                {
                    where2 += " AND e.process_code = '" + model.Station.ToString().Replace("'", "''") + "'";
                }

                // The query shape matches the first method's: first hold per serial, latest later
                // release from pend and qcv, latest mend from mend and qcv1, and defects from
                // test. Because ROW_NUMBER is hard-coded and the trace_workstation_visit join is
                // absent, each serial has at most one base row before the defect join multiplies
                // it.
                string sql = @"select distinct alls.serial_nbr,'' as wks_id,'' as worktime,alls.supplier supplier,alls.attr_value,alls.sale_order,alls.schedule_nbr,alls.dqstatus,alls.exterior_grade,alls.el_grade,alls.final_grade
  ,alls.process_code_desc
    --,defecttype.defect_type_name,defectposition.defect_position
  --,remark.remark,accord.according_std
  ,alls.serial_status hstatus
  --,hold.serial_status hstatus
  ,alls.nickname hperson
  --,hold.hperson
  ,alls.create_date htime
  --,CONVERT(varchar(100), hold.htime, 120) as htime
  ,qcv.serial_status rstatus,woer.nickname rperson,CONVERT(varchar(100), pend.rtime, 120) as rtime
  ,woer1.nickname AS mperson, CONVERT(varchar(100), mend.create_date, 120) as mtime
,test.defect_position,test.defect_type_name, test.remark, test.according_std,alls.original_exterior_grade,alls.original_el_grade
  from (  
select * from(
select distinct a.serial_nbr,b.sale_order,a.schedule_nbr,c.serial_status dqstatus,a.original_el_grade,a.original_exterior_grade,c.exterior_grade,c.el_grade,c.final_grade,b.area_code,a.create_date,g.nickname,a.serial_status,'' as wks_id,'' as descriptions,ms.descriptions supplier,cell.attr_value
  ,ROW_NUMBER() over (partition by a.serial_nbr order by a.create_date) as rows,case
  when e.process_code = 'QC' then '品质管控'
  when a.wks_id = 'BatchHold' then '批次扣留'
  when f.process_code is null then e.process_code
  else f.descriptions
  end process_code_desc
  FROM [mes_main].[dbo].[qc_visit] a
  left join [mes_auth].[dbo].[df_user] wo
  on a.operator=wo.username 
  left join mes_main.dbo.wo_mfg b
  on a.schedule_nbr = b.workorder
  left join mes_main.dbo.assembly_status c
  on a.serial_nbr = c.serial_nbr
  left join [mes_main].[dbo].[config_workstation] e
  on a.wks_id = e.wks_id
  left join [mes_main].[dbo].[df_processes] f
  on e.process_code = f.process_code
  left join [mes_auth].[dbo].[df_user] g
  on a.operator=g.username
  left join [mes_main].[dbo].[trace_componnet_lot] j
  on a.serial_nbr = j.serial_nbr and j.part_type = 'CELL'
  left join [mes_main].[dbo].[config_mat_attr] cell
  on j.part_nbr =cell.part_nbr and cell.part_type='CELL' and cell.attr_code='cell_grade'
  left join [mes_level4_iface].[dbo].[master_supplier] ms
  on ms.supplier_code = j.supplier_code
  where 1=1 and a.wks_id != 'MEND' " + where + @" and a.visit_type = 'H' 
   " + where2 + @"
  --AND e.process_code = 'QC'
) kk where kk.rows = 1
  ) alls
  left join (  select a.serial_nbr,max(a.create_date) rtime
  FROM [mes_main].[dbo].[qc_visit] a
  where a.wks_id IN ('QC', 'BatchHold') and a.visit_type in ('PENDING','RL','RW','S')
  group by a.serial_nbr) pend
  on alls.serial_nbr = pend.serial_nbr and pend.rtime > alls.create_date
  left join mes_main.dbo.qc_visit qcv
  on pend.serial_nbr = qcv.serial_nbr and pend.rtime = qcv.create_date 
   left join [mes_auth].[dbo].[df_user] woer
  on qcv.operator=woer.username 
-- 加入改片人
   LEFT JOIN
    (
        SELECT serial_nbr,
               MAX(create_date) AS create_date
        FROM mes_main.dbo.qc_visit
        WHERE wks_id = 'MEND'
        GROUP BY serial_nbr
    ) mend
        ON alls.serial_nbr = mend.serial_nbr
    LEFT JOIN mes_main.dbo.qc_visit qcv1
        ON mend.serial_nbr = qcv1.serial_nbr
           AND mend.create_date = qcv1.create_date
    LEFT JOIN mes_auth.dbo.df_user woer1
        ON woer1.username = qcv1.operator
 --2020-12-03修改为一对多关系
 left join (
select p.serial_nbr, p.according_std, p.remark, p.defect_position, d.defect_type_desc defect_type_name
,case when p.wks_id = 'QC' then '品质管控'
	WHEN p.wks_id = 'BatchHold' then '批次扣留'
	when e.process_code is null then e.process_code
  else f.descriptions
  end process_code_desc
--p.wks_id
 from mes_main.dbo.defects p left join mes_main.dbo.config_workstation e on p.wks_id = e.wks_id
 left join mes_main.dbo.config_defect_type d on p.defect_type_id = d.defect_type_id
 left join mes_main.dbo.config_workstation ee on p.wks_id = ee.wks_id
 left join [mes_main].[dbo].[df_processes] f
  on ee.process_code = f.process_code
where 1 = 1 " + where2 + @"  --AND e.process_code = 'QC'
 ) test
 on alls.serial_nbr = test.serial_nbr and alls.process_code_desc = test.process_code_desc
where 1=1" + where1;
                // Rows are sorted newest hold first in memory. Serials with several defects keep
                // adjacent rows only if their htime values are equal.
                List<dynamic> lstData = context.DynamicListFromSql(sql, null);
                return lstData.OrderByDescending(s => s.htime).ToList();
            }
        }
    }
}
