/*
 * Lists QC-station visits one row per serial number, with defect details, hold data and the latest
 * release-type visit, for a report query. The optional filters in the dynamic `para` are appended
 * as `and ...` fragments after a fixed `where 1 = 1`. The finished SQL string runs through the
 * `mesModel` context and comes back as a list of dynamic rows.
 */
using One;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Warehouse.DAL.QC
{
    public partial class QC
    {
        /// <summary>
        /// Reads `begintime`, `endtime`, `serialno`, `workshop` and `workorder` from `para`, and
        /// calls `ToString()` on four of them, so those members must exist and be non-null.
        /// </summary>
        public List<dynamic> QueryQCInfo(dynamic para)
        {
            // The context lives only for this call and is disposed once the results are
            // materialised by `ToList()`.
            using (var db = new mesModel())
            {
                // Collects filter fragments. Each refers to the `alls` alias, because it is
                // appended after the outer `where 1 = 1`.
                string where = string.Empty;
                // Only `begintime` is tested, but when it is set both bounds are added. Each
                // value's single quotes are doubled, as T-SQL string literals require.
                if (!string.IsNullOrEmpty(para.begintime.ToString()))
                {
                    where += "and alls.create_date >= '" + Convert.ToString(para.begintime).Replace("'", "''") + "'";
                    where += "and alls.create_date <= '" + Convert.ToString(para.endtime).Replace("'", "''") + "'";
                }
                // An empty serial number adds no condition, so every QC serial is returned.
                if (!string.IsNullOrEmpty(para.serialno.ToString()))
                {
                    where += " and alls.[serial_nbr] = '" + Convert.ToString(para.serialno).Replace("'", "''") + "'";
                }
                // The workshop matches `area_code`, which `alls` takes from `wo_mfg` via
                // `schedule_nbr = workorder`.
                if (!string.IsNullOrEmpty(para.workshop.ToString()))
                {
                    where += " and alls.[area_code] = '" + Convert.ToString(para.workshop).Replace("'", "''") + "'";
                }
                // The work order filter compares it with `schedule_nbr` on the QC visit.
                if (!string.IsNullOrEmpty(para.workorder.ToString()))
                {
                    where += " AND alls.schedule_nbr = '" + Convert.ToString(para.workorder).Replace("'", "''") + "'";
                }
                // `alls` is every visit with `wks_id = 'QC'`, plus its order and assembly status.
                // The five `defects` subqueries first group by serial and one field, then join the
                // distinct values with `STUFF(... FOR XML PATH(''))`. For example, types Scratch
                // and Dent become ",Scratch,Dent", and `STUFF` removes the leading comma to give
                // "Scratch,Dent". `hold` adds visits of type `H`, and each such visit can add
                // another row. `pend` takes the latest `create_date` among PENDING/RL/RW/S visits,
                // then joins back to `qc_visit` to read that visit's status and operator.
                // `distinct` merges rows that are left identical.
                string sql = @"select distinct alls.serial_nbr,alls.sale_order,alls.schedule_nbr,alls.dqstatus,alls.final_grade
  ,code.process_code_desc,defecttype.defect_type_name,defectposition.defect_position
  ,remark.remark,accord.according_std
  ,hold.serial_status hstatus,hold.hperson,hold.htime
  ,qcv.serial_status rstatus,woer.nickname rperson,pend.rtime
  from (  select a.serial_nbr,b.sale_order,a.schedule_nbr,c.serial_status dqstatus,c.final_grade,a.create_date,b.area_code
  FROM [mes_main].[dbo].[qc_visit] a
  left join [mes_auth].[dbo].[df_user] wo
  on a.operator=wo.username 
  left join mes_main.dbo.wo_mfg b
  on a.schedule_nbr = b.workorder
  left join mes_main.dbo.assembly_status c
  on a.serial_nbr = c.serial_nbr
  where a.wks_id = 'QC') alls
  left join (  select aa.serial_nbr, process_code_desc = (stuff((select ',' + bb.process_code_desc from (select p.serial_nbr,p.process_code_desc from 
mes_main.dbo.defects p
  where 1 = 1 and p.wks_id = 'QC'
  group by p.serial_nbr,p.process_code_desc  ) bb where bb.serial_nbr =   
aa.serial_nbr for xml path('')),1,1,'')) from (select p.serial_nbr,p.process_code_desc from 
mes_main.dbo.defects p
  where 1 = 1 and p.wks_id = 'QC'    
  group by p.serial_nbr,p.process_code_desc  ) aa
  where aa.serial_nbr != ''
  group by aa.serial_nbr ) code
  on alls.serial_nbr = code.serial_nbr
  left join (  select aa.serial_nbr, defect_type_name = (stuff((select ',' + bb.defect_type_name from (select p.serial_nbr,d.defect_type_name from 
mes_main.dbo.defects p
left join mes_main.dbo.config_defect_type d
  on p.defect_type_id = d.defect_type_id
  where 1 = 1 and p.wks_id = 'QC'  
  group by p.serial_nbr,d.defect_type_name  ) bb where bb.serial_nbr =   
aa.serial_nbr for xml path('')),1,1,'')) from (select p.serial_nbr,d.defect_type_name from 
mes_main.dbo.defects p
left join mes_main.dbo.config_defect_type d
  on p.defect_type_id = d.defect_type_id
  where 1 = 1 and p.wks_id = 'QC'    
  group by p.serial_nbr,d.defect_type_name  ) aa
  where aa.serial_nbr != ''
  group by aa.serial_nbr ) defecttype
  on alls.serial_nbr = defecttype.serial_nbr
  left join (select aa.serial_nbr, defect_position = (stuff((select ',' + bb.defect_position from (select p.serial_nbr,p.defect_position from 
mes_main.dbo.defects p
  where 1 = 1 and p.wks_id = 'QC'
  group by p.serial_nbr,p.defect_position  ) bb where bb.serial_nbr =   
aa.serial_nbr for xml path('')),1,1,'')) from (select p.serial_nbr,p.defect_position from 
mes_main.dbo.defects p
  where 1 = 1 and p.wks_id = 'QC'    
  group by p.serial_nbr,p.defect_position  ) aa
  where aa.serial_nbr != ''
  group by aa.serial_nbr ) defectposition
  on alls.serial_nbr = defectposition.serial_nbr
  left join (select aa.serial_nbr, remark = (stuff((select ',' + bb.remark from (select p.serial_nbr,p.remark from 
mes_main.dbo.defects p
  where 1 = 1 and p.wks_id = 'QC'
  group by p.serial_nbr,p.remark  ) bb where bb.serial_nbr =   
aa.serial_nbr for xml path('')),1,1,'')) from (select p.serial_nbr,p.remark from 
mes_main.dbo.defects p
  where 1 = 1 and p.wks_id = 'QC'    
  group by p.serial_nbr,p.remark  ) aa
  where aa.serial_nbr != ''
  group by aa.serial_nbr ) remark
  on alls.serial_nbr = remark.serial_nbr
  left join (  select aa.serial_nbr, according_std = (stuff((select ',' + bb.according_std from (select p.serial_nbr,p.according_std from 
mes_main.dbo.defects p
  where 1 = 1 and p.wks_id = 'QC'
  group by p.serial_nbr,p.according_std  ) bb where bb.serial_nbr =   
aa.serial_nbr for xml path('')),1,1,'')) from (select p.serial_nbr,p.according_std from 
mes_main.dbo.defects p
  where 1 = 1 and p.wks_id = 'QC'    
  group by p.serial_nbr,p.according_std  ) aa
  where aa.serial_nbr != ''
  group by aa.serial_nbr ) accord
  on alls.serial_nbr = accord.serial_nbr
  left join (select a.serial_nbr,a.create_date htime,a.serial_status,wo.nickname hperson
  FROM [mes_main].[dbo].[qc_visit] a
  left join [mes_auth].[dbo].[df_user] wo
  on a.operator=wo.username
  where a.wks_id = 'QC' and a.visit_type = 'H') hold
  on alls.serial_nbr = hold.serial_nbr
  left join (  select a.serial_nbr,max(a.create_date) rtime
  FROM [mes_main].[dbo].[qc_visit] a
  where a.wks_id = 'QC' and a.visit_type in ('PENDING','RL','RW','S')
  group by a.serial_nbr) pend
  on alls.serial_nbr = pend.serial_nbr
  left join mes_main.dbo.qc_visit qcv
  on pend.serial_nbr = qcv.serial_nbr and pend.rtime = qcv.create_date 
  left join [mes_auth].[dbo].[df_user] woer
  on qcv.operator=woer.username
  where 1 = 1 " + where;
                // No parameters are passed (`null`), because every filter value is already inlined
                // into `sql`.
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }
    }
}
