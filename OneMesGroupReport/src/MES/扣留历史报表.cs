/*
 * Builds a hold-history report of serials put on hold (serial_status H or G) from the MES
 * quality-visit records. Execute hands the inherited generic Standard routine a selector for
 * Condition.Profile and a callback that runs the private query method with a database client, the
 * parsed Condition and a factory alias. That method turns each filled-in condition field into
 * quote-escaped SQL fragments and splices them into one query. The query keeps the first matching
 * hold per serial and attaches the latest release, latest mend, grade and defect details. Each
 * result row is then mapped to a Row, and a failed query raises SqlException rather than returning
 * partial data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using One;
using One.MesReport;

using Apewer;
using Apewer.Source;

namespace One.MesGroup.Report.MES
{
    [Template("扣留历史报表", "/mes/report/QCYL")]
    public partial class 扣留历史报表 : TemplateBase
    {
        //  权限
        public override Boolean Available()
        {
            // Access is granted unconditionally; no permission check gates this report.
            return true;
        }

        //  入口
        public override String Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The callback's third argument supplies Alias, which is copied onto every returned Row as
        /// FactoryAlias.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        //  模板 实现

        static String Escape(String value)
        {
            // Doubles single quotes so a value can sit inside a '...' SQL literal, e.g. a'b
            // becomes a''b; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Filters go into three fragments: where targets the outer alias alls, sql targets the
        /// inner hold query (aliases a, b, e), and wherePE targets the defects subquery. Each
        /// fragment starts with "and" so it can follow a "1=1" placeholder.
        /// </summary>
        List<Row> Standard(IDbClient mesMain, Condition condition, String factoryAlias)
        {
            // Together with visit_type = 'H' and the exclusion of the MEND workstation, this
            // decides which visits count as holds.
            String extrInfo = " and a.serial_status in ('H', 'G') ";
            // Rows are numbered per serial by create_date after the sql filters apply, and the
            // joins to trace_workstation_visit and the cell lot can repeat one hold. Keeping rows
            // = 1 therefore leaves one row, the earliest inside the filtered window. Example:
            // holds at 09:00 and 11:00 with BeginTime 10:00 keep the 11:00 hold.
            String pendNbr = " ,ROW_NUMBER() over (partition by a.serial_nbr order by a.create_date) as rows ";
            String firstHNbr = " where kk.rows = 1 ";//2021-03-09 取第一次的“批次扣留”记录，以后扣留的就不取了
            String where = string.Empty;
            String sql = string.Empty;
            String wherePE = String.Empty;
            // Time bounds are inclusive and sent as string literals, so SQL Server must be able to
            // convert their format to a date; an empty value adds no bound.
            if (condition.BeginTime.NotEmpty())
            {
                where += " and alls.create_date >= " + "'" + Escape(condition.BeginTime) + "'";
                // The same bound is applied inside, before the first-row pick, and again on alls
                // outside.
                sql += " and a.create_date >= " + "'" + Escape(condition.BeginTime) + "'";
            }
            if (condition.EndTime.NotEmpty())
            {
                where += " and alls.create_date <= " + "'" + Escape(condition.EndTime) + "'";
                sql += " and a.create_date <= " + "'" + Escape(condition.EndTime) + "'";
            }
            if (condition.Serials.NotEmpty())
            {
                // Serials are trimmed and deduplicated before forming the IN list; area codes and
                // work orders are used as split, without trimming.
                var serials = TextUtility.Distinct(condition.Serials.SplitValues().Select(a => a.Trim()));
                where += " and alls.[serial_nbr] in " + "('" + String.Join("','", serials.Select(Escape)) + "')";
                sql += " and a.[serial_nbr] in " + "('" + String.Join("','", serials.Select(Escape)) + "')";
            }
            if (condition.AreaCodes.NotEmpty())
            {
                where += " and alls.[area_code] in " + "('" + String.Join("','", condition.AreaCodes.SplitValues().Select(Escape)) + "')";
                // area_code comes from the work order table (alias b) inside and is exposed as
                // alls.area_code outside.
                sql += " and b.[area_code] in " + "('" + String.Join("','", condition.AreaCodes.SplitValues().Select(Escape)) + "')";
            }

            if (condition.WorkOrders.NotEmpty())
            {
                where += " and alls.schedule_nbr in " + "('" + String.Join("','", condition.WorkOrders.SplitValues().Select(Escape)) + "')";
                sql += " and a.schedule_nbr in " + "('" + String.Join("','", condition.WorkOrders.SplitValues().Select(Escape)) + "')";
            }
            //工序条件
            if (condition.ProcessCode.NotEmpty())
            {
                // The same process code also filters the defects subquery, so only defects from
                // that process's workstations can attach to a hold.
                sql += " AND e.process_code = " + "'" + Escape(condition.ProcessCode) + "'";
                wherePE += " AND e.process_code = " + "'" + Escape(condition.ProcessCode) + "'";
            }
            // process_code_desc labels a hold 品质管控 for QC, 批次扣留 for BatchHold, otherwise the
            // process description. pend takes each serial's latest PENDING/RL/RW/S visit at QC or
            // BatchHold, and it only counts when it is later than the hold time; otherwise the
            // release columns are null. qcv and qcv1 are re-found by serial plus exact timestamp
            // to read status and operator. test matches defects on serial and process_code_desc,
            // so a hold with several defects yields several rows.
            String selectSql = @"select distinct alls.serial_nbr,alls.wks_id,alls.descriptions worktime,alls.supplier supplier,alls.attr_value,alls.sale_order,alls.schedule_nbr,alls.dqstatus,alls.exterior_grade,alls.el_grade,alls.final_grade
  ,alls.process_code_desc,alls.original_exterior_grade,alls.original_el_grade
    --,defecttype.defect_type_name,defectposition.defect_position
  --,remark.remark,accord.according_std
  ,alls.serial_status hstatus
  --,hold.serial_status hstatus
  ,alls.nickname hperson
  --,hold.hperson
  ,CONVERT(varchar(100), alls.create_date, 120) as htime
  --,CONVERT(varchar(100), hold.htime, 120) as htime
  ,qcv.serial_status rstatus,woer.nickname rperson,CONVERT(varchar(100), pend.rtime, 120) as rtime
  ,woer1.nickname AS mperson, CONVERT(varchar(100), mend.create_date, 120) as mtime
,test.defect_position,test.defect_type_name, test.remark, test.according_std
  from (  

select * from(
select distinct a.serial_nbr,b.sale_order,a.schedule_nbr,c.serial_status dqstatus,qc.exterior_grade,qc.el_grade,qc.original_exterior_grade,qc.original_el_grade,c.final_grade,b.area_code,a.create_date,g.nickname,a.serial_status,i.wks_id,st.descriptions,ms.descriptions supplier,cell.attr_value
  " + pendNbr + @",case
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
  on h.wks_id = i.wks_id and i.process_code = 'M10'
  left join [mes_main].[dbo].[trace_componnet_lot] j
  on a.serial_nbr = j.serial_nbr and j.part_type = 'CELL'
  left join [mes_main].[dbo].[config_mat_attr] cell
  on j.part_nbr =cell.part_nbr and cell.part_type='CELL' and cell.attr_code='cell_grade'
  left join [mes_level4_iface].[dbo].[master_supplier] ms
  on ms.supplier_code = j.supplier_code
  left join (select * from[mes_main].[dbo].[qc_visit] where visit_type in('RL')) qc
  on qc.serial_nbr = a.serial_nbr and qc.UniqueId = a.UniqueId
  where 1=1 and a.wks_id != 'MEND' " + extrInfo + @" and a.visit_type = 'H'
   " + sql + @"
  --AND e.process_code = 'QC'
) kk " + firstHNbr + @"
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
where 1 = 1 " + wherePE + @"  --AND e.process_code = 'QC'
 ) test
 on alls.serial_nbr = test.serial_nbr and alls.process_code_desc = test.process_code_desc
where 1=1 " + where;
            // The query runs on the client passed in, and the result is disposed once mapping
            // ends.
            using (var ado = mesMain.Query(selectSql))
            {
                // An unsuccessful query throws SqlException built from the result.
                if (!ado.Success)
                    throw new SqlException(ado);
                var list = new List<Row>();
                // Columns are read by the aliases in the select list, e.g. worktime fills
                // ShiftType and hperson fills HPerson.
                for (var j = 0; j < ado.Rows; j++)
                {
                    // The current status is read once because it both fills DpStatus and decides
                    // whether FinalGrade is shown.
                    var dpStatus = ado.Text(j, "dqstatus");
                    // FinalGrade is blanked while the current status is S or H; any other status
                    // shows the stored final_grade.
                    list.Add(new Row
                    {
                        FactoryAlias = factoryAlias,
                        SerialNbr = ado.Text(j, "serial_nbr"),
                        WksId = ado.Text(j, "wks_id"),
                        ShiftType = ado.Text(j, "worktime"),
                        Supplier = ado.Text(j, "supplier"),
                        AttrValue = ado.Text(j, "attr_value"),
                        WorkOrder = ado.Text(j,"schedule_nbr"),
                        SaleOrder = ado.Text(j,"sale_order"),
                        DpStatus = dpStatus,
                        OexGrade = ado.Text(j, "original_exterior_grade"),
                        ExGrade = ado.Text(j, "exterior_grade"),
                        OelGrade = ado.Text(j, "original_el_grade"),
                        ElGrade = ado.Text(j, "el_grade"),
                        FinalGrade = "S".Equals(dpStatus) || "H".Equals(dpStatus) ? "" : ado.Text(j, "final_grade"),
                        ProcessCodeDesc = ado.Text(j, "process_code_desc"),
                        DefectTypeName = ado.Text(j, "defect_type_name"),
                        DefectPosition = ado.Text(j, "defect_position"),
                        Remark = ado.Text(j, "remark"),
                        AccordingStd = ado.Text(j, "according_std"),
                        HStatus = ado.Text(j, "hstatus"),
                        HPerson = ado.Text(j, "hperson"),
                        HTime = ado.Text(j, "htime"),
                        MPerson = ado.Text(j, "mperson"),
                        MTime = ado.Text(j, "mtime"),
                        RStatus = ado.Text(j, "rstatus"),
                        RPerson = ado.Text(j, "rperson"),
                        RTime = ado.Text(j, "rtime")
                    });
                }
                // The list is empty when no hold matches the filters.
                return list;
            }

        }

        //  定义
        sealed class Condition
        {
            /// <summary>
            /// Used only as the selector handed to the generic Standard; it takes no part in the
            /// SQL.
            /// </summary>
            public String Profile { get; set; }
            /// <summary>
            /// Inclusive lower bound on the hold create_date; it is also applied to the outer
            /// result.
            /// </summary>
            public String BeginTime { get; set; }
            /// <summary>
            /// Inclusive upper bound on the hold create_date.
            /// </summary>
            public String EndTime { get; set; }

            /// <summary>
            /// Multi-valued; each split value is matched against schedule_nbr.
            /// </summary>
            public String WorkOrders { get; set; }

            /// <summary>
            /// Multi-valued list of serial numbers, deduplicated before use.
            /// </summary>
            public String Serials { get; set; }

            /// <summary>
            /// Multi-valued list matched against the work order's area_code.
            /// </summary>
            public String AreaCodes { get; set; }
            /// <summary>
            /// 工序代码
            /// </summary>
            public String ProcessCode { get; set; }

        }

        //内部类
        class Row
        {
            //工厂简称
            public String FactoryAlias { get; set; }
            //电池序列号
            public String SerialNbr { get; set; }
            //车间编号
            public String WksId { get; set; }
            //班次
            public String ShiftType { get; set; }
            //供应商
            public String Supplier { get; set; }
            //片源厂家
            public String AttrValue { get; set; }
            //工单
            public String WorkOrder { get; set; }
            //销售单号
            public String SaleOrder { get; set; }

            /// <summary>
            /// 组件扣留当前状态
            /// </summary>
            public String DpStatus { get; set; }
            //每个工序的原始外观等级
            public String OexGrade { get; set; }
            //外观等级
            public String ExGrade { get; set; }
            //每个工序的原始EL等级
            public String OelGrade { get; set; }
            //最终EL等级
            public String ElGrade { get; set; }
            //最终等级
            public String FinalGrade { get; set; }
            //工序代码
            public String ProcessCodeDesc { get; set; }
            //不良类型
            public String DefectTypeName { get; set; }
            //死点等级
            public String DefectPosition { get; set; }
            //不良备注
            public String Remark { get; set; }
            //缺陷描述
            public String AccordingStd { get; set; }
            //扣留状态
            public String HStatus { get; set; }
            //扣留人
            public String HPerson { get; set; }
            //扣留时间
            public String HTime { get; set; }
            //改片人
            public String MPerson { get; set; }
            //改片时间
            public String MTime { get; set; }
            //解除扣留状态
            public String RStatus { get; set; }
            //解除扣留人
            public String RPerson { get; set; }
            //解除扣留时间
            public String RTime { get; set; }
        }

    }
}
