/*
 * Builds and runs SQL Server report queries against the MES databases and returns each result row
 * as a dynamic object. The reports are production yield per work order, first-pass rate per shift,
 * and a defect detail listing. Each public method inlines the model's time range and filters into
 * the SQL text. Every model value and list argument first passes through EscapeSqlLiteral or
 * EscapeSqlList, which double single quotes. The method then opens a new mesModel, runs the text
 * through DynamicListFromSql and disposes the context before returning. The methods share no
 * state, and the two static helpers only handle quoting.
 */
using Apewer.Data;
using Apewer.Supports;
using One;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Warehouse.Models;
using Warehouse.Models.ReportModel;

namespace Warehouse.DAL.Report
{
    public partial class RateDal
    {
        //获取生产制成率(按加工单分组)
        public List<object> AProductRate1(AProductModel model)
        {
            // The three fragments carry the same work-order filter, each written for one
            // subquery's alias: twv for production counts, asm for inspection defects and asData
            // for scrap. When no work order is given they stay empty, so the interpolation points
            // add nothing and every work order in the time window is reported.
            string workOrder = string.Empty,workOrder0 = string.Empty, workOrder1 = string.Empty;
            
            // WorkOrder must be non-null, because Count is read directly.
            if (model.WorkOrder.Count != 0)
            {
                // Each work order is escaped, and the items are joined with ',' so that wrapping
                // the result in ('...') gives a quoted SQL list. For example, A and B'C become
                // A','B''C, which turns into IN ('A','B''C').
                var workOrderList = string.Join("','", model.WorkOrder.Select(w => EscapeSqlLiteral(w)));
                workOrder = $@" and twv.schedule_nbr IN ('{workOrderList}')";
                workOrder0 = $@" and asm.workorder IN ('{workOrderList}')";
                workOrder1 = $@" and asData.workorder IN ('{workOrderList}')";
            }
#region AProduct sql
            // pq counts distinct serials that visited an active N60 workstation in the window,
            // grouped by work order and customer. Every defect and scrap subquery is left-joined
            // on workOrder, so a work order without defects still appears, with zeros from isnull.
            // Rate subtracts from 1 the defect ratio rounded to four places. For example, 200
            // produced with 3 final, 2 HEL, 1 full-scrap and 0 half-scrap defects gives 1 - 0.03 =
            // 0.97. Zero production returns 0 instead of dividing. Scrap is split by process
            // sequence: 60 and above versus below 60.
            var sql = $@"
declare @begin DateTime set @begin = '{EscapeSqlLiteral(model.BeginTime)}'
declare @end DateTime set @end = '{EscapeSqlLiteral(model.EndTime)}'

select pq.workOrder,
		pq.OEMcustomer,
	   isnull(pq.productionQuantity, 0) ProductionQuantity,
	   isnull(fi.fullInspection, 0) FullInspection,
	   isnull(hel.HELBad, 0) HELBad,
	   isnull(ai.allInspection, 0) Inspection,
	   isnull(fs.FullScrap, 0) FullScrap,
	   isnull(hs.HalfScrap, 0) HalfScrap,
	   case when isnull(pq.productionQuantity, 0) = 0 
	        then 0 
	        else (1 - ROUND( CAST(((isnull(fi.fullInspection, 0) + isnull(hel.HELBad, 0) + isnull(fs.FullScrap, 0) + isnull(hs.HalfScrap, 0) + isnull(ai.allInspection, 0)) * 1.0 / pq.productionQuantity) as float), 4))
			end Rate
from
(
--投产数量
select twv.schedule_nbr workOrder,
          wo.OEMcustomer,
	   COUNT(DISTINCT(twv.serial_nbr)) productionQuantity -- 投产数量
from mes_main.dbo.trace_workstation_visit twv
     left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
     left join mes_main.dbo.wo_mfg wo on twv.schedule_nbr = wo.workorder
	 -- left join mes_main.dbo.df_shift_type dst on dst.shift_type = twv.shift_type and dst.active_flag = 1
where cw.process_code = 'N60'
		and twv.wks_visit_date >= @begin
		and twv.wks_visit_date <= @end
		 {workOrder}
group by twv.schedule_nbr, wo.OEMcustomer
) pq

left join

(
--终检不良数量
select asm.workorder workOrder,
		  count(distinct(qch.serial_nbr)) fullInspection
from mes_main.dbo.qc_visit qch
left join mes_main.dbo.qc_visit qcr on qch.UniqueId = qcr.UniqueId
left join mes_main.dbo.config_workstation wks on qch.wks_id = wks.wks_id
left join mes_main.dbo.assembly_status asm on qch.serial_nbr = asm.serial_nbr
-- left join mes_auth.dbo.df_user du on qcr.operator = du.username
-- left join mes_main.dbo.df_shift_type st on du.shift_code = st.shift_type
where qch.visit_type = 'H' and qcr.visit_type = 'RL'
	and asm.serial_status = 'G' and asm.final_grade in ('A1','B', 'C')
	and wks.process_code in ('N60','N40','BH')
	and qcr.create_date >= @begin
	and qcr.create_date <= @end
	 {workOrder0}
	group by asm.workorder
) fi on fi.workOrder = pq.workOrder

left join

(
--后EL不良数量  
select asm.workorder workOrder,
		  count(distinct(qch.serial_nbr)) HELBad
from mes_main.dbo.qc_visit qch
left join mes_main.dbo.qc_visit qcr on qch.UniqueId = qcr.UniqueId
left join mes_main.dbo.config_workstation wks on qch.wks_id = wks.wks_id
left join mes_main.dbo.assembly_status asm on qch.serial_nbr = asm.serial_nbr
left join mes_auth.dbo.df_user du on qcr.operator = du.username
-- left join mes_main.dbo.df_shift_type st on du.shift_code = st.shift_type
where qch.visit_type = 'H' and qcr.visit_type = 'RL'
	and asm.serial_status = 'G' and asm.final_grade in ('A1','B', 'C')
	and wks.process_code in ('HEL')
	and qcr.create_date >= @begin
	and qcr.create_date <= @end
	 {workOrder0}
	group by asm.workorder
) hel on hel.workOrder = pq.workOrder

left join

(
--层压后检验不良数量
select asm.workorder workOrder,
		  -- count(distinct(qch.serial_nbr)) allInspection
		  0 allInspection
from mes_main.dbo.qc_visit qch
left join mes_main.dbo.qc_visit qcr on qch.UniqueId = qcr.UniqueId
left join mes_main.dbo.config_workstation wks on qch.wks_id = wks.wks_id
left join mes_main.dbo.assembly_status asm on qch.serial_nbr = asm.serial_nbr
left join mes_auth.dbo.df_user du on qcr.operator = du.username
-- left join mes_main.dbo.df_shift_type st on du.shift_code = st.shift_type
where qch.visit_type = 'H' and qcr.visit_type = 'RL'
	and asm.serial_status = 'G' and asm.final_grade in ('A1','B', 'C')
	and wks.process_code in ('N40')
	and qcr.create_date >= @begin
	and qcr.create_date <= @end
	 {workOrder0}
	group by asm.workorder
) ai on ai.workOrder = pq.workOrder

left join

(
-- 成品报废
select asData.workorder workOrder,
	       COUNT(DISTINCT(qc.serial_nbr)) FullScrap
from mes_main.dbo.assembly_status asData
left join mes_main.dbo.qc_visit qc on asData.serial_nbr = qc.serial_nbr and qc.visit_type = 'S'
left join mes_main.dbo.trace_workstation_visit tw on asData.serial_nbr = tw.serial_nbr
left join mes_main.dbo.df_processes dp on asData.process_code = dp.process_code
-- left join mes_auth.dbo.df_user du on qc.operator = du.username
-- left join mes_main.dbo.df_shift_type dt on du.shift_code = dt.shift_type
where dp.Seq >= 60
	and qc.create_date >= @begin
	and qc.create_date <= @end
	 {workOrder1}
group by asData.workorder
) fs on fs.workOrder = pq.workOrder

left join

(
-- 层压报废
select asData.workorder workOrder,
	       COUNT(DISTINCT(qc.serial_nbr)) HalfScrap
from mes_main.dbo.assembly_status asData
left join mes_main.dbo.qc_visit qc on asData.serial_nbr = qc.serial_nbr and qc.visit_type = 'S'
left join mes_main.dbo.trace_workstation_visit tw on asData.serial_nbr = tw.serial_nbr
left join mes_main.dbo.df_processes dp on asData.process_code = dp.process_code
-- left join mes_auth.dbo.df_user du on qc.operator = du.username
-- left join mes_main.dbo.df_shift_type dt on du.shift_code = dt.shift_type
where dp.Seq < 60
	and qc.create_date >= @begin
	and qc.create_date <= @end
	 {workOrder1}
group by asData.workorder
) hs on hs.workOrder = pq.workOrder
where 1=1 -- and sft.active_flag = 1
";
#endregion
            // A new context is created for each call and disposed by the using block. ToList
            // builds the returned list inside that block.
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }

        //获取一次制成率（按加工单统计）
        public List<object> AWorkOrderRate1(AWorkOrderModel model)
        {

            // Uses the same yield formula and joins as AProductRate1, with two differences. Every
            // subquery is aggregated over all work orders in the window, and any work-order filter
            // is applied only to the joined result. Final and HEL defects here count only grades B
            // and C, not A1, and no subquery joins df_user. The text ends right after the last
            // join with no where clause, so the optional filter below can append its own where.
            var sql = $@"
declare @begin DateTime set @begin = '{EscapeSqlLiteral(model.BeginTime)}'
declare @end DateTime set @end = '{EscapeSqlLiteral(model.EndTime)}'

select pq.workOrder,  
          pq.OEMcustomer,
	   isnull(pq.productionQuantity, 0) ProductionQuantity,
	   isnull(fi.fullInspection, 0) FullInspection,
	   isnull(hel.HELBad, 0) HELBad,
	   isnull(ai.allInspection, 0) Inspection,
	   isnull(fs.FullScrap, 0) FullScrap,
	   isnull(hs.HalfScrap, 0) HalfScrap,
	   case when isnull(pq.productionQuantity, 0) = 0 
	        then 0
	        else (1 - ROUND( CAST(((isnull(fi.fullInspection, 0) + isnull(hel.HELBad, 0) + isnull(fs.FullScrap, 0) + isnull(hs.HalfScrap, 0) + isnull(ai.allInspection, 0)) * 1.0 / pq.productionQuantity) as float), 4))
			end Rate
from
(
--投产数量
select twv.schedule_nbr workOrder,
           wo.OEMcustomer, 
	   COUNT(DISTINCT(twv.serial_nbr)) productionQuantity -- 投产数量
from mes_main.dbo.trace_workstation_visit twv
     left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.wo_mfg wo on twv.schedule_nbr = wo.workorder
where cw.process_code = 'N60'
 and twv.wks_visit_date >= @begin and twv.wks_visit_date <= @end
group by twv.schedule_nbr, wo.OEMcustomer
) pq

left join

(
--终检不良数量
select asm.workorder workOrder,
		  count(distinct(qch.serial_nbr)) fullInspection
from mes_main.dbo.qc_visit qch
left join mes_main.dbo.qc_visit qcr on qch.UniqueId = qcr.UniqueId
left join mes_main.dbo.config_workstation wks on qch.wks_id = wks.wks_id
left join mes_main.dbo.assembly_status asm on qch.serial_nbr = asm.serial_nbr
where qch.visit_type = 'H' and qcr.visit_type = 'RL'
	and asm.serial_status = 'G' and asm.final_grade in ('B', 'C')
	and wks.process_code in ('N60', 'N40', 'BH')
	and qcr.create_date >= @begin
	and qcr.create_date <= @end
	group by asm.workorder
) fi on fi.workOrder = pq.workOrder

left join

(
--后EL不良数量
select asm.workorder workOrder,
		  count(distinct(qch.serial_nbr)) HELBad
from mes_main.dbo.qc_visit qch
left join mes_main.dbo.qc_visit qcr on qch.UniqueId = qcr.UniqueId
left join mes_main.dbo.config_workstation wks on qch.wks_id = wks.wks_id
left join mes_main.dbo.assembly_status asm on qch.serial_nbr = asm.serial_nbr
where qch.visit_type = 'H' and qcr.visit_type = 'RL'
	and asm.serial_status = 'G' and asm.final_grade in ('B', 'C')
	and wks.process_code in ('HEL')
	and qcr.create_date >= @begin
	and qcr.create_date <= @end
	group by asm.workorder
) hel on hel.workOrder = pq.workOrder

left join

(
--层压后检验不良数量
select asm.workorder workOrder,
		  --count(distinct(qch.serial_nbr)) allInspection
			0 allInspection
from mes_main.dbo.qc_visit qch
left join mes_main.dbo.qc_visit qcr on qch.UniqueId = qcr.UniqueId
left join mes_main.dbo.config_workstation wks on qch.wks_id = wks.wks_id
left join mes_main.dbo.assembly_status asm on qch.serial_nbr = asm.serial_nbr
where qch.visit_type = 'H' and qcr.visit_type = 'RL'
	and asm.serial_status = 'G' and asm.final_grade in ('B', 'C')
	and wks.process_code in ('HEL')
	and qcr.create_date >= @begin
	and qcr.create_date <= @end
	group by asm.workorder
) ai on ai.workOrder = pq.workOrder

left join

(
-- 成品报废
select asData.workorder workOrder,
	   COUNT(DISTINCT(qc.serial_nbr)) FullScrap
from mes_main.dbo.assembly_status asData
left join mes_main.dbo.qc_visit qc on asData.serial_nbr = qc.serial_nbr and qc.visit_type = 'S'
left join mes_main.dbo.trace_workstation_visit tw on asData.serial_nbr = tw.serial_nbr
left join mes_main.dbo.df_processes dp on asData.process_code = dp.process_code
where dp.Seq >= 60 
	and qc.create_date >= @begin
	and qc.create_date <= @end
group by asData.workorder
) fs on fs.workOrder = pq.workOrder

left join

(
-- 层压报废
select asData.workorder workOrder,
	   COUNT(DISTINCT(qc.serial_nbr)) HalfScrap
from mes_main.dbo.assembly_status asData
left join mes_main.dbo.qc_visit qc on asData.serial_nbr = qc.serial_nbr and qc.visit_type = 'S'
left join mes_main.dbo.trace_workstation_visit tw on asData.serial_nbr = tw.serial_nbr
left join mes_main.dbo.df_processes dp on asData.process_code = dp.process_code
where dp.Seq < 60 
	and qc.create_date >= @begin
	and qc.create_date <= @end
group by asData.workorder
) hs on hs.workOrder = pq.workOrder
";
            // Any() also requires WorkOrder to be non-null. Without work orders, every work order
            // with N60 visits in the window is returned.
            if(model.WorkOrder.Any())
            {
                var workOrderList = string.Join("','", model.WorkOrder.Select(w => EscapeSqlLiteral(w)));
                // Filtering on pq.workOrder after the left joins keeps only the requested rows.
                // The defect and scrap subqueries are still aggregated over all work orders first.
                var whereSql = $@" where pq.workOrder IN ('{workOrderList}')";
                sql = sql + whereSql;
            }
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }

        //获取一次报废率（按班次统计）
        public List<object> OnceRate(AProductModel model)
        {

            // Rows are per shift. Production quantity uses M15 visits and compares whole days: the
            // two DateDiff tests keep a ClassTime from the begin day through the end day, ignoring
            // the time of day. Defect subqueries take the shift from the operator's df_user record
            // and skip operators without a shift code. They join a serial's RL visit only when it
            // is that serial's latest qc_visit. Rate multiplies two pass rates: allNum 100 with 2
            // final defects and helNum 50 with 1 HEL defect gives 0.98 × 0.98 = 0.9604. A zero
            // total gives 0. Inspection is returned but not used in Rate.
            var sql = $@"
declare @begin DateTime set @begin = '{EscapeSqlLiteral(model.BeginTime)}'
declare @end DateTime set @end = '{EscapeSqlLiteral(model.EndTime)}'

select pq.shiftCode,
       pq.shiftName,
	   isnull(pq.productionQuantity, 0) ProductionQuantity,
	   isnull(allData.allNum, 0) AllNum,
	   isnull(helData.helNum, 0) HELNum,
	   isnull(fi.fullInspection, 0) FullInspection,
	   isnull(hel.HELBad, 0) HELBad,
	   isnull(ai.allInspection, 0) Inspection,
	   case when (isnull(allData.allNum, 0) = 0 or isnull(helData.helNum, 0) = 0) 
	        then 0 
	        else ROUND(CAST((1 - isnull(fi.fullInspection, 0) * 1.0 / allNum) * (1 - isnull(hel.HELBad, 0) * 1.0 / HELNum) as float), 4)
			end Rate
from
(
--投产数量
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   COUNT(DISTINCT(twv.serial_nbr)) productionQuantity -- 投产数量
from mes_main.dbo.trace_workstation_visit twv
     left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = twv.shift_type and dst.active_flag = 1
where cw.process_code = 'M15'
	  and DateDiff(DAY, twv.ClassTime, @begin) <= 0
	  and DateDiff(DAY, twv.ClassTime, @end) >= 0
group by dst.shift_type,
         dst.descriptions
) pq

left join

(
--终检不良数量
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   COUNT(DISTINCT(qv.serial_nbr)) fullInspection
from mes_main.dbo.qc_visit qv
     left join mes_main.dbo.assembly_status asData on qv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.qc_visit qvRl on qv.serial_nbr = qvRl.serial_nbr 
	           and qvRl.visit_type = 'RL' 
			   and qvRl.create_date = (select MAX(create_date) from mes_main.dbo.qc_visit where serial_nbr = qv.serial_nbr)
	 left join mes_main.dbo.config_workstation cw on qv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_auth.dbo.df_user du on qv.operator = du.username and du.IsActive = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = du.shift_code and dst.active_flag = 1
where qv.visit_type = 'H'
	  and asData.final_grade <> 'A'
      and cw.process_code = 'N60'  -- HEL   N40
	  and ISNULL(du.shift_code, '') <> ''
      and qvRL.create_date >= @begin
	  and qvRL.create_date <= @end
group by dst.shift_type,
         dst.descriptions
) fi on fi.shiftCode = pq.shiftCode

left join

(
--后EL不良数量
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   COUNT(DISTINCT(qv.serial_nbr)) HELBad 
from mes_main.dbo.qc_visit qv
     left join mes_main.dbo.assembly_status asData on qv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.qc_visit qvRl on qv.serial_nbr = qvRl.serial_nbr 
	           and qvRl.visit_type = 'RL' 
			   and qvRl.create_date = (select MAX(create_date) from mes_main.dbo.qc_visit where serial_nbr = qv.serial_nbr)
	 left join mes_main.dbo.config_workstation cw on qv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_auth.dbo.df_user du on qv.operator = du.username and du.IsActive = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = du.shift_code and dst.active_flag = 1
where qv.visit_type = 'H'
	  and asData.final_grade <> 'A'
      and cw.process_code = 'HEL' 
	  and ISNULL(du.shift_code, '') <> ''
      and qvRL.create_date >= @begin
	  and qvRL.create_date <= @end
group by dst.shift_type,
         dst.descriptions
) hel on hel.shiftCode = pq.shiftCode

left join

(
--层压后检验不良数量
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   COUNT(DISTINCT(qv.serial_nbr)) allInspection 
from mes_main.dbo.qc_visit qv
     left join mes_main.dbo.assembly_status asData on qv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.qc_visit qvRl on qv.serial_nbr = qvRl.serial_nbr 
	           and qvRl.visit_type = 'RL' 
			   and qvRl.create_date = (select MAX(create_date) from mes_main.dbo.qc_visit where serial_nbr = qv.serial_nbr)
	 left join mes_main.dbo.config_workstation cw on qv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_auth.dbo.df_user du on qv.operator = du.username and du.IsActive = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = du.shift_code and dst.active_flag = 1
where qv.visit_type = 'H'
	  and asData.final_grade <> 'A'
      and cw.process_code = 'N40' 
	  and ISNULL(du.shift_code, '') <> ''
      and qvRl.create_date >= @begin
	  and qvRl.create_date <= @end
group by dst.shift_type,
         dst.descriptions
) ai on ai.shiftCode = pq.shiftCode

left join 

(
-- 全检过站总数
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   COUNT(DISTINCT(twv.serial_nbr)) allNum
from mes_main.dbo.trace_workstation_visit twv
     left join mes_main.dbo.config_workstation cw on twv.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = twv.shift_type and dst.active_flag = 1
where cw.process_code = 'N60'
	  and twv.wks_visit_date >= @begin
	  and twv.wks_visit_date <= @end
group by dst.shift_type,
         dst.descriptions
) allData on allData.shiftCode = pq.shiftCode

left join

(
-- 后EL过站总数
select dst.shift_type shiftCode,  -- 班次
       dst.descriptions shiftName,
	   COUNT(DISTINCT(el.serial_nbr)) helNum
from mes_level2_iface.dbo.el el
	 left join mes_auth.dbo.df_user du on el.operator = du.username and du.IsActive = 1
     left join mes_main.dbo.config_workstation cw on el.wks_id = cw.wks_id and cw.active_flag = 1
	 left join mes_main.dbo.df_shift_type dst on dst.shift_type = du.shift_code and dst.active_flag = 1
where cw.process_code = 'HEL'
	  and el.wks_visit_date >= @begin
	  and el.wks_visit_date <= @end
group by dst.shift_type,
         dst.descriptions
) helData on helData.shiftCode = pq.shiftCode";
            // A null or empty ShiftCode returns every shift. The SQL ends at the last join, so
            // this where is the statement's only where clause.
            if(!string.IsNullOrEmpty(model.ShiftCode))
            {
                // The shift code is escaped like all other inlined values, so a quote inside it
                // cannot end the literal.
                var whereSql = $@" where pq.shiftCode = '{EscapeSqlLiteral(model.ShiftCode)}'";
                sql = sql + whereSql;
            }
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// snList and palletList arrive already joined with ',' between items and without the outer
        /// quotes. EscapeSqlList splits them on that separator to escape each item before the
        /// ('...') wrapper is added.
        /// </summary>
        public List<object> GetDefectDetail(DefectDetailModel model,string snList,string palletList)
        {
            // Produces one row per serial and defect record, because assembly_status is
            // left-joined to its defects and their lookup tables. processCode falls back to 前EL
            // and userName to 系统执行 when the joined value is null. retime gathers every MEND
            // qc_visit time of the serial as ',t1,t2' through for xml path, and STUFF removes the
            // first character to leave 't1,t2'. where 1=1 lets each optional filter below start
            // with and.
            var sql = $@"
               select a.serial_nbr, a.pallet_nbr, a.power_grade, a.current_grade, a.workorder, a.el_grade, a.exterior_grade, a.final_grade,
               b.defect_position,CONVERT(VARCHAR(100), b.create_date,20) create_date,b.remark,
               c.defect_type_desc,
               d.defect_group_desc,
               ISNULL(e.descriptions, '前EL') processCode,
               ISNULL(f.nickname, '系统执行') userName,
               g.sale_order,
               h.wks_desc,
               STUFF((select ',' + CONVERT(VARCHAR(100),k.create_date,20) from   [mes_main].[dbo].[qc_visit] k where a.serial_nbr = k.serial_nbr and k.wks_id = 'MEND' for xml path('')), 1, 1, '') AS retime
               from mes_main.dbo.assembly_status a
               left join mes_main.dbo.defects b on a.serial_nbr = b.serial_nbr
               left join mes_main.dbo.config_defect_type c on b.defect_type_id = c.defect_type_id
               left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
               left join mes_main.dbo.df_processes e on b.process_code = e.process_code
               left join mes_auth.dbo.df_user f on b.operator = f.username
               left join mes_main.dbo.wo_mfg g on a.workorder = g.workorder
               left join mes_main.dbo.config_workstation h on b.wks_id = h.wks_id
               where 1=1
            ";
            // Each filter is appended only when its value is present. Filters on b, g or h columns
            // test left-joined values, so once such a filter applies, serials without a matching
            // defect or lookup row drop out.
            if (!string.IsNullOrEmpty(model.AreaCode))
            {
                sql = sql + $" and g.area_code = '{EscapeSqlLiteral(model.AreaCode)}'";
            }
            if (!string.IsNullOrEmpty(model.FinallGrade))
            {
                sql = sql + $" and a.final_grade = '{EscapeSqlLiteral(model.FinallGrade)}'";
            }
            // A non-empty snList adds an IN list of serial numbers. palletList below works the
            // same way for pallets.
            if (!string.IsNullOrEmpty(snList))
            {
                sql = sql + $" and a.serial_nbr in ('{EscapeSqlList(snList)}')";
            }
            if (!string.IsNullOrEmpty(model.WksId))
            {
                sql = sql + $" and b.wks_id = '{EscapeSqlLiteral(model.WksId)}'";
            }
            if (!string.IsNullOrEmpty(model.ProcessCode))
            {
                sql = sql + $" and h.process_code = '{EscapeSqlLiteral(model.ProcessCode)}'";
            }
            if (!string.IsNullOrEmpty(palletList))
            {
                sql = sql + $" and a.pallet_nbr in ('{EscapeSqlList(palletList)}')";
            }
            // The bounds are inlined as string literals that SQL Server converts for comparison
            // with create_date. Either bound may be given without the other, and both are
            // inclusive.
            if (!string.IsNullOrEmpty(model.BeginTime))
            {
                sql = sql + $" and b.create_date >= '{EscapeSqlLiteral(model.BeginTime)}'";
            }
            if (!string.IsNullOrEmpty(model.EndTime))
            {
                sql = sql + $" and b.create_date <= '{EscapeSqlLiteral(model.EndTime)}'";
            }
            // WorkOrder must be non-null. An empty list adds no filter.
            if (model.WorkOrder.Any())
            {
                var workOrderList = string.Join("','", model.WorkOrder.Select(w => EscapeSqlLiteral(w)));
                sql = sql + $" and a.workOrder IN ('{workOrderList}')";
            }
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }

        //转义SQL字符串中的单引号
        private static string EscapeSqlLiteral(object value)
        {
            // Doubling each single quote keeps the value inside its surrounding quotes: A'B
            // becomes A''B. Convert.ToString turns a null object into an empty string, so a null
            // value becomes '' in the SQL.
            return Convert.ToString(value)?.Replace("'", "''");
        }

        //转义以 ',' 连接的列表中每一项的单引号
        private static string EscapeSqlList(string list)
        {
            // Splits on the ',' separator, escapes each item and rejoins with the same separator,
            // so A','B'C becomes A','B''C. Quotes that belong to the separator stay single, so the
            // item boundaries survive escaping.
            return string.Join("','", list.Split(new[] { "','" }, StringSplitOptions.None).Select(s => EscapeSqlLiteral(s)));
        }
    }
}
