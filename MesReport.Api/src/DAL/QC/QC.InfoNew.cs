/*
 * Builds and runs one raw SQL report of quality-control hold visits, one row per distinct
 * combination of serial, order, status, defect summaries, hold details and latest release details.
 * Request values become two filter strings. One filter is spliced into every inner subquery that
 * joins the workstation table, and the other goes into the outer WHERE. The assembled text is run
 * through the data context, and its rows come back as a list of objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.QC
{
    public partial class QC
    {
        /// <summary>
        /// Every member read from para (TestTimeBegin, TestTimeEnd, SerialNum, WorkShop, WorkOrder,
        /// Station) must exist and be non-null, because ToString is called on each; an empty string
        /// skips that filter.
        /// </summary>
        public List<object> QueryQCInfonew(dynamic para)
        {
            // ToList enumerates the rows before the using block disposes the context.
            using (var entities = new mesModel())
            {
                // strWhere filters the outer query on columns of the alls set; strWhere1 filters
                // on e.process_code inside each subquery.
                string strWhere = string.Empty;
                string strWhere1 = string.Empty;

                // Only the begin value is checked, yet both bounds are appended, so a non-empty
                // begin always adds the end bound too; both comparisons are inclusive.
                if (!string.IsNullOrEmpty(para.TestTimeBegin.ToString()))
                {
                    // Each embedded value has its single quotes doubled, so O'Neil becomes O''Neil
                    // inside the literal.
                    strWhere += "and alls.create_date >= '" + Convert.ToString($"{para.TestTimeBegin}").Replace("'", "''") + "'";
                    strWhere += "and alls.create_date <= '" + Convert.ToString($"{para.TestTimeEnd}").Replace("'", "''") + "'";
                }
                if (!string.IsNullOrEmpty(para.SerialNum.ToString()))
                {
                    strWhere += $" and alls.[serial_nbr] = '{Convert.ToString($"{para.SerialNum}").Replace("'", "''")}'";
                }
                if (!string.IsNullOrEmpty(para.WorkShop.ToString()))
                {
                    strWhere += $" and alls.[area_code] = '{Convert.ToString($"{para.WorkShop}").Replace("'", "''")}'";
                }
                if (!string.IsNullOrEmpty(para.WorkOrder.ToString()))
                {
                    strWhere += $" AND alls.schedule_nbr = '{Convert.ToString($"{para.WorkOrder}").Replace("'", "''")}'";
                }
                if (!string.IsNullOrEmpty(para.Station.ToString()))
                {
                    // The station filter narrows the base hold visits, all five defect
                    // aggregations and the hold join, but not the pending or release lookups.
                    strWhere1 += $" AND e.process_code = '{Convert.ToString($"{para.Station}").Replace("'", "''")}'";
                }

                // The alls set holds visits of type 'H'. Five left joins each build one comma list
                // per serial from defects: FOR XML PATH turns values X and Y into ",X,Y", and
                // STUFF drops the first character to give "X,Y". Of these columns,
                // process_code_desc is kept only when the list still starts with a comma, which is
                // then removed, so ",A,B" becomes "A,B" and "A,B" becomes null. The hold subquery
                // supplies every hold visit's time, status and operator nickname. The pend
                // subquery takes the latest create_date per serial among QC-workstation visits of
                // types PENDING, RL, RW and S, and then joins back to qc_visit on serial and that
                // time to fetch its status and operator. Several hold visits for one serial give
                // several rows, and DISTINCT removes only exact duplicates.
                var querysql = @"
select distinct alls.serial_nbr,alls.sale_order,alls.schedule_nbr,alls.dqstatus,alls.final_grade
  ,case when code.process_code_desc is not null and left(code.process_code_desc,1)=',' then substring(code.process_code_desc,2,len(code.process_code_desc)-1)  end process_code_desc,defecttype.defect_type_desc,defectposition.defect_position
  ,remark.remark,accord.according_std
  ,hold.serial_status hstatus,hold.hperson,CONVERT(varchar(100), hold.htime, 120) as htime
  ,qcv.serial_status rstatus,woer.nickname rperson,CONVERT(varchar(100), pend.rtime, 120) as rtime
  from (  select a.serial_nbr,b.sale_order,a.schedule_nbr,c.serial_status dqstatus,c.final_grade,a.create_date,b.area_code
  FROM [mes_main].[dbo].[qc_visit] a
  left join [mes_auth].[dbo].[df_user] wo
  on a.operator=wo.username 
  left join mes_main.dbo.wo_mfg b
  on a.schedule_nbr = b.workorder
  left join mes_main.dbo.assembly_status c
  on a.serial_nbr = c.serial_nbr
  left join [mes_main].[dbo].[config_workstation] e
  on a.wks_id = e.wks_id
  where 1=1 and a.visit_type = 'H' " + strWhere1 + ") alls" + @"
  left join (  select aa.serial_nbr, process_code_desc = (stuff((select ',' + bb.process_code_desc from (select p.serial_nbr,p.process_code_desc from 
mes_main.dbo.defects p
left join [mes_main].[dbo].[config_workstation] e
  on p.wks_id = e.wks_id
  where 1 = 1 " + strWhere1 + @"
  group by p.serial_nbr,p.process_code_desc  ) bb where bb.serial_nbr =   
aa.serial_nbr for xml path('')),1,1,'')) from (select p.serial_nbr,p.process_code_desc from 
mes_main.dbo.defects p
left join [mes_main].[dbo].[config_workstation] e
  on p.wks_id = e.wks_id
  where 1 = 1 " + strWhere1 + @"    
  group by p.serial_nbr,p.process_code_desc  ) aa
  where aa.serial_nbr != ''
  group by aa.serial_nbr ) code
  on alls.serial_nbr = code.serial_nbr
  left join (  select aa.serial_nbr, defect_type_desc = (stuff((select ',' + bb.defect_type_desc from (select p.serial_nbr,d.defect_type_desc from 
mes_main.dbo.defects p
left join mes_main.dbo.config_defect_type d
  on p.defect_type_id = d.defect_type_id
left join [mes_main].[dbo].[config_workstation] e
  on p.wks_id = e.wks_id
  where 1 = 1 " + strWhere1 + @"   
  group by p.serial_nbr,d.defect_type_desc  ) bb where bb.serial_nbr =   
aa.serial_nbr for xml path('')),1,1,'')) from (select p.serial_nbr,d.defect_type_desc from 
mes_main.dbo.defects p
left join mes_main.dbo.config_defect_type d
  on p.defect_type_id = d.defect_type_id
left join [mes_main].[dbo].[config_workstation] e
  on p.wks_id = e.wks_id
  where 1 = 1 " + strWhere1 + @"     
  group by p.serial_nbr,d.defect_type_desc  ) aa
  where aa.serial_nbr != ''
  group by aa.serial_nbr ) defecttype
  on alls.serial_nbr = defecttype.serial_nbr
  left join (select aa.serial_nbr, defect_position = (stuff((select ',' + bb.defect_position from (select p.serial_nbr,p.defect_position from 
mes_main.dbo.defects p
left join [mes_main].[dbo].[config_workstation] e
  on p.wks_id = e.wks_id
  where 1 = 1 " + strWhere1 + @"
  group by p.serial_nbr,p.defect_position  ) bb where bb.serial_nbr =   
aa.serial_nbr for xml path('')),1,1,'')) from (select p.serial_nbr,p.defect_position from 
mes_main.dbo.defects p
left join [mes_main].[dbo].[config_workstation] e
  on p.wks_id = e.wks_id
  where 1 = 1 " + strWhere1 + @"    
  group by p.serial_nbr,p.defect_position  ) aa
  where aa.serial_nbr != ''
  group by aa.serial_nbr ) defectposition
  on alls.serial_nbr = defectposition.serial_nbr
  left join (select aa.serial_nbr, remark = (stuff((select ',' + bb.remark from (select p.serial_nbr,p.remark from 
mes_main.dbo.defects p
left join [mes_main].[dbo].[config_workstation] e
  on p.wks_id = e.wks_id
  where 1 = 1 " + strWhere1 + @"
  group by p.serial_nbr,p.remark  ) bb where bb.serial_nbr =   
aa.serial_nbr for xml path('')),1,1,'')) from (select p.serial_nbr,p.remark from 
mes_main.dbo.defects p
left join [mes_main].[dbo].[config_workstation] e
  on p.wks_id = e.wks_id
  where 1 = 1 " + strWhere1 + @"    
  group by p.serial_nbr,p.remark  ) aa
  where aa.serial_nbr != ''
  group by aa.serial_nbr ) remark
  on alls.serial_nbr = remark.serial_nbr
  left join (  select aa.serial_nbr, according_std = (stuff((select ',' + bb.according_std from (select p.serial_nbr,p.according_std from 
mes_main.dbo.defects p
left join [mes_main].[dbo].[config_workstation] e
  on p.wks_id = e.wks_id
  where 1 = 1 " + strWhere1 + @"
  group by p.serial_nbr,p.according_std  ) bb where bb.serial_nbr =   
aa.serial_nbr for xml path('')),1,1,'')) from (select p.serial_nbr,p.according_std from 
mes_main.dbo.defects p
left join [mes_main].[dbo].[config_workstation] e
  on p.wks_id = e.wks_id
  where 1 = 1 " + strWhere1 + @"    
  group by p.serial_nbr,p.according_std  ) aa
  where aa.serial_nbr != ''
  group by aa.serial_nbr ) accord
  on alls.serial_nbr = accord.serial_nbr
  left join (select a.serial_nbr,a.create_date htime,a.serial_status,wow.nickname hperson
  FROM [mes_main].[dbo].[qc_visit] a
  left join [mes_auth].[dbo].[df_user] wow
  on a.operator=wow.username
  left join [mes_main].[dbo].[config_workstation] e
  on a.wks_id = e.wks_id
  where a.visit_type = 'H' " + strWhere1 + @" ) hold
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
  where 1 = 1 " + strWhere;
                // The full statement text is passed to DynamicListFromSql, and its result is
                // enumerated into the returned list.
                return entities.DynamicListFromSql(querysql).ToList();
            }

        }
    }
}
