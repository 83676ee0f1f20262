/*
 * Builds reporting queries over the MES databases and returns each result as a list of dynamic
 * rows from DynamicListFromSql. Every method opens its own context in a using block, builds one
 * SQL text, runs it and disposes the context before returning, so calls share no state and need no
 * set order. The three order-level methods report completion as a packed or palletized count over
 * a planned quantity, and yield as a good-grade count over that packed count, both as two-decimal
 * percentage strings. The other two list module details for an order or lot, and count today's
 * station passes per two-hour slot for one area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
namespace Warehouse.DAL.Order
{
    public partial class Order
    {
        public List<object> QueryOrderInfoByArea(string workshop)
        {
            using (var model = new mesModel())
            {
                string workCondition = string.Empty;
                string wsCondition = string.Empty;
                string workareaCondition = string.Empty;
                // The fragments hold only a named placeholder, never the workshop text itself; the
                // value is always bound as a parameter when the query runs.
                if(!string.IsNullOrEmpty(workshop))
                {
                    workCondition = "and a.area_code = @workshop ";
                    wsCondition = "and wo.area_code = @workshop ";
                    workareaCondition = "and b.area_code = @workshop ";
                }


                // pallqty counts rows with a pallet number, and Goodqty counts those whose
                // final_grade contains A or equals Q0. Example: planqty 60, pallqty 45 and Goodqty
                // 44 give completion 45*100.00/60 = 75.00% and yield 44*100.00/45 = 97.777…,
                // rounded to 97.78%. The outer filter drops orders with no palletized rows, so the
                // yield divisor's fallback of 1 is never reached.
                var sql = $@"select final.workorder,final.OEMcustomer,final.planqty,final.pallqty
,convert(varchar(50),cast(ROUND((final.pallqty*100.00/final.planqty),2) as numeric(20,2)))+'%' as completion 
,convert(varchar(50),cast(ROUND((final.Goodqty*100.00/
    case
      when final.pallqty = 0 then 1
      else final.pallqty
    end
),2) as numeric(20,2)))+'%' as yield 
from
(
      SELECT b.OEMcustomer,b.workorder,c.planqty,count(case when a.pallet_nbr is not null then 1 end) pallqty
      ,count(case when a.pallet_nbr is not null and (a.final_grade like '%A%' or a.final_grade = 'Q0') then 1 end) Goodqty
      ,MIN(b.create_date) as create_date
        FROM [mes_main].[dbo].[assembly_status] a
        left join mes_main.dbo.wo_mfg b
        on a.workorder =b.workorder
        left join 
        (
          SELECT a.workorder,SUM(plan_qty) as planqty
          FROM [mes_main].[dbo].[wo_mfg] a
          where 1=1
          {workCondition}
          group by a.workorder 
        ) c
        on b.workorder = c.workorder and b.workorder != ''
        where b.workorder in 
          (select wo.workorder from mes_main.dbo.wo_mfg wo 
          where wo.wo_status = 'O'and wo.workorder != '' {wsCondition}
          )
        {workareaCondition}
        group by b.workorder,b.OEMcustomer,c.planqty
) final
where final.pallqty != 0

";

                // @workshop is bound even when no fragment refers to it; a null workshop is sent
                // as an empty string.
                var result = model.DynamicListFromSql(sql, new Dictionary<string, object> { { "@workshop", workshop ?? "" } });
                // A null result is passed on to the caller as null rather than as an empty list.
                if (result != null)
                {
                    return result.ToList();
                }
                return null;
            }
        }

        /// <summary>
        /// Reports sale orders from the js_mes tables that have a df_wo_info row with State 'open'
        /// created within the last three months. It returns expected quantity, packed module count,
        /// completion and good-grade rate per sale order. It takes no area filter.
        /// </summary>
        public List<object> QueryStockInfoByPalletL6()
        {
            // Runs against mymesModel, and the SQL uses MySQL functions (ifnull, CONCAT, date_add,
            // now) rather than the SQL Server functions used in the other methods.
            using (var model = new mymesModel())
            {
                // A sums qty per sale_order. B sums per-work-order counts of packed modules from
                // rt_mid_packing. D counts packed modules graded A, OK, Q1 or ok. Example:
                // expected 200, packed 150 and good 147 give 150/200*100 = 75.00% and 147/150*100
                // = 98.00%. When a sale order has no B or D row, the left join yields null, CONCAT
                // returns null, and ifnull substitutes 0 or '0.00%'.
                var sql = $@"SELEct A.sale_order,A.预计数量 as expected_nbr,A.customer,A.Create_Date,ifnull(B.包装数量,0) as pack_nbr,
ifnull(CONCAT(ROUND(B.包装数量/A.预计数量*100,2),'%'),'0.00%') AS 完成率,
ifnull(CONCAT(ROUND(D.良品数量/B.包装数量*100,2),'%'),'0.00%') AS 成品率
				FROM (select b.sale_order,SUM(b.qty) as 预计数量,b.customer,b.Create_Date from  js_mes.df_wo_info b
						group by sale_order) A
				left join (select a.sale_order,sum(b.serial_nbr) as 包装数量 from
                                      js_mes.df_wo_info a
                               left join (SELECT WorkOrder_ID as workorder,COUNT(Module_ID) as serial_nbr
                               from js_mes.rt_mid_packing 
                               group by workorder_id
                                    ) b
							on a.workorder_id=b.workorder
					group by sale_order) B
				on A.sale_order=B.sale_order
 left join(SELECT b.sale_order,count(a.module_id) as 不良数量
FROM js_mes.rt_mid_packing a
join lotbasis b
on a.module_id=b.module_id
where b.status !='A'
group by b.sale_order ) C
  on C.sale_order=A.sale_order
  left join(SELECT count(a.Module_ID) as 良品数量,b.sale_order FROM  js_mes.rt_mid_packing a
left join js_mes.df_wo_info b
on a.workorder_id= b.workorder_id
where a.Module_Grade in('A','OK','Q1','ok')
group by b.sale_order) D
   on D.sale_order=A.sale_order
   where A.sale_order in (SELECT sale_order FROM js_mes.df_wo_info where State = 'open' and Create_Date>= date_add(now(), interval -3 month))
 


";
                // Unlike the other methods, no parameter dictionary is passed, because the SQL has
                // no placeholders.
                var result = model.DynamicListFromSql(sql);
                if (result != null)
                {
                    return result.ToList();
                }
                // A null result reaches the caller as null.
                return null;
            }
        }

        /// <summary>
        /// 订单完成情况（MES）：近三个月有开立（O）工单的订单，预计数量、包装数量、完成率与成品率（A 级或 Q0 占包装数），车间为空时不限。
        /// </summary>
        public List<object> QueryStockInfoByPallet(string workshop)
        {
            // The doc comment above is the only description of this query; the notes below follow
            // its SQL.
            using (var model = new mesModel())
            {
                // An empty @workshop disables the area test, and only sale orders grouped from
                // that area count toward the expected quantity. The packed-count subquery b has no
                // area filter, so it counts every palletized module of the sale order.
                // expected_nbr > 0 keeps the completion division from dividing by zero. A zero
                // pack count is replaced by 1 as the yield divisor, so yield then reads 0.00%.
                // Example: expected 120, packed 90 and good 88 give 75.00% and 97.78%. Rows come
                // newest first by each order's earliest create_date.
                var sql = @"select a.sale_order, a.expected_nbr, a.customer, a.Create_Date, isnull(b.pack_nbr, 0) as pack_nbr,
  concat(cast(round(isnull(b.pack_nbr, 0) * 100.0 / a.expected_nbr, 2) as numeric(20,2)), '%') as 完成率,
  concat(cast(round(isnull(b.good_nbr, 0) * 100.0 / (case when isnull(b.pack_nbr, 0) = 0 then 1 else b.pack_nbr end), 2) as numeric(20,2)), '%') as 成品率
from (
    select wo.sale_order, sum(wo.plan_qty) as expected_nbr, max(wo.customer) as customer, min(wo.create_date) as Create_Date
    from mes_main.dbo.wo_mfg wo
    where (@workshop = '' or wo.area_code = @workshop)
    group by wo.sale_order
) a
left join (
    select wo.sale_order, count(*) as pack_nbr, count(case when s.final_grade like '%A%' or s.final_grade = 'Q0' then 1 end) as good_nbr
    from mes_main.dbo.assembly_status s
    join mes_main.dbo.wo_mfg wo on wo.workorder = s.workorder
    where isnull(s.pallet_nbr, '') <> ''
    group by wo.sale_order
) b on b.sale_order = a.sale_order
where a.expected_nbr > 0 and a.sale_order in (select sale_order from mes_main.dbo.wo_mfg where wo_status = 'O' and create_date >= dateadd(month, -3, getdate()))
order by a.Create_Date desc";
                // A null workshop is bound as an empty string, which selects all areas.
                return model.DynamicListFromSql(sql, new Dictionary<string, object> { { "@workshop", workshop ?? "" } }).ToList();
            }
        }

        /// <summary>
        /// 订单及批次信息（对外接口）：订单下或该批次（组件序列号）的组件，带工单、产品、托盘、等级、封箱时间与功率。
        /// </summary>
        public List<dynamic> QueryInfo(string salesorder, string lot)
        {
            // Returns one row per module of the given sale order and/or serial number (lot),
            // ordered by work order and then serial number.
            using (var model = new mesModel())
            {
                // ps collects the parameters that the And calls register under the names so and
                // lot, and it is passed to the query below.
                var ps = new Dictionary<string, object>();
                // Each And call yields text that is appended after "where 1=1", so whatever comes
                // back extends that clause directly.
                var where = ps.And("w.sale_order", "=", "so", salesorder) + ps.And("s.serial_nbr", "=", "lot", lot);
                // If neither call produced any text, the query is skipped and an empty list is
                // returned, so the unfiltered module table is never read.
                if (where.Length < 1) return new List<dynamic>();
                // The inner join to wo_mfg keeps only modules whose work order exists there. The
                // left join to iv keeps modules without an iv row, and those rows carry a null
                // pmax.
                var sql = @"select w.sale_order, s.workorder, s.serial_nbr as lot, w.product_code, s.pallet_nbr, s.final_grade, s.power_grade, s.current_grade, s.pack_date, iv.pmax
from mes_main.dbo.assembly_status s
join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = s.serial_nbr
where 1=1" + where + @"
order by s.workorder, s.serial_nbr";
                return model.DynamicListFromSql(sql, ps).ToList();
            }
        }

        /// <summary>
        /// Counts today's passes for one area in two-hour slots: station visits per process code
        /// (M10, M15, N30, N40, M45, N50, N60), plus iv rows, el rows with process_code HEL (el)
        /// and el rows with QEL (qel). Each slot is labelled by its end hour, so a visit at 13:40
        /// falls in slot '14' and one at 23:05 in slot '24'. Because DATEPART returns an int, SQL
        /// Server converts the quoted bounds such as '10' to numbers, so the comparisons are
        /// numeric.
        /// </summary>
        public List<dynamic> TwohoursHJ(string workshop)
        {
            using (var model = new mesModel())
            {
                // Doubling each single quote keeps a quote inside the area name from ending the
                // quoted literal it is placed into. A null workshop stays null and is interpolated
                // as nothing, which leaves area_code in (''), so only rows whose area code is
                // empty can match.
                var safeWorkshop = workshop?.Replace("'", "''");

                // "Today" is matched by comparing year, month and day of wks_visit_date with
                // GETDATE(). GZ drives the result: the IV, EL and QEL counts join only on a
                // matching slot and area_code, so a slot with test records but no station visits
                // produces no row. A slot with visits but no test records shows 0 through isnull.
                // Rows are ordered by area_code only.
                var sql = $@"select GZ.area_code,GZ.times,GZ.焊接,GZ.叠层,GZ.层压,GZ.层压后检验,GZ.装框,GZ.清洗, isnull(IV.iv, 0) as iv,isnull(EL.el, 0) as el,GZ.全检,isnull(QEL.el, 0) as qel
from(
SELECT case
              when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            COUNT(CASE WHEN b.process_code = 'M10' THEN 1 END) AS 焊接,
            COUNT(CASE WHEN b.process_code = 'M15' THEN 1 END) AS 叠层,
            COUNT(CASE WHEN b.process_code = 'N30' THEN 1 END) AS 层压,
            COUNT(CASE WHEN b.process_code = 'N40' THEN 1 END) AS 层压后检验,
            COUNT(CASE WHEN b.process_code = 'M45' THEN 1 END) AS 装框,
            COUNT(CASE WHEN b.process_code = 'N50' THEN 1 END) AS 清洗,
            COUNT(CASE WHEN b.process_code = 'N60' THEN 1 END) AS 全检,
            b.area_code
            FROM[mes_main].[dbo].[trace_workstation_visit] a
            join mes_main.dbo.config_workstation b
            on a.wks_id = b.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date) = YEAR(GETDATE()) and month(a.wks_visit_date) = month(GETDATE()) and day(a.wks_visit_date) = day(GETDATE())            
        and b.area_code in ('{safeWorkshop}')
            group by 
			case
              when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'
end,b.area_code)GZ
left join(SELECT count(serial_nbr) as iv,case
              when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[iv] a
            left join mes_main.dbo.config_workstation ZD
            on a.wks_id = ZD.wks_id
            where 1 = 1
           and YEAR(a.wks_visit_date) = YEAR(GETDATE()) and month(a.wks_visit_date) = month(GETDATE()) and day(a.wks_visit_date) = day(GETDATE())            
        and ZD.area_code in ('{safeWorkshop}') 
            group by 
			case
              when DATEPART(HH, a.wks_visit_date) >= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date) >= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date) >= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date) >= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date) >= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date) >= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date) >= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date) >= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date) >= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date) >= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date) >= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date) >= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'
end,ZD.area_code)IV
on GZ.times = IV.times and GZ.area_code = IV.area_code
left join(SELECT count(serial_nbr) as el,case  
			when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[el] a
           left join mes_main.dbo.config_workstation ZD
            on a.wks_id = ZD.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and a.process_code = 'HEL' and ZD.area_code in ('{safeWorkshop}')
            group by 
			case              when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'
end,ZD.area_code)EL
on GZ.times = EL.times and GZ.area_code = EL.area_code
left join(SELECT count(serial_nbr) as el,case  
			when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'

            end times,
            ZD.area_code
            FROM[mes_level2_iface].[dbo].[el] a
           left join mes_main.dbo.config_workstation ZD
            on a.wks_id = ZD.wks_id
            where 1 = 1
            and YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())            
        and a.process_code = 'QEL' and ZD.area_code in ('{safeWorkshop}')
            group by 
			case              when DATEPART(HH, a.wks_visit_date)>= '0' and DATEPART(HH, a.wks_visit_date) < '2'  then '2'

            when DATEPART(HH, a.wks_visit_date)>= '2' and DATEPART(HH, a.wks_visit_date) < '4'  then '4'

            when DATEPART(HH, a.wks_visit_date)>= '4' and DATEPART(HH, a.wks_visit_date) < '6'  then '6'

            when DATEPART(HH, a.wks_visit_date)>= '6' and DATEPART(HH, a.wks_visit_date) < '8'  then '8'
            when DATEPART(HH, a.wks_visit_date)>= '8' and DATEPART(HH, a.wks_visit_date) < '10'  then '10'

            when DATEPART(HH, a.wks_visit_date)>= '10' and DATEPART(HH, a.wks_visit_date) < '12'  then '12'

            when DATEPART(HH, a.wks_visit_date)>= '12' and DATEPART(HH, a.wks_visit_date) < '14'  then '14'

            when DATEPART(HH, a.wks_visit_date)>= '14' and DATEPART(HH, a.wks_visit_date) < '16'  then '16'
            when DATEPART(HH, a.wks_visit_date)>= '16' and DATEPART(HH, a.wks_visit_date) < '18'  then '18'

            when DATEPART(HH, a.wks_visit_date)>= '18' and DATEPART(HH, a.wks_visit_date) < '20'  then '20'

            when DATEPART(HH, a.wks_visit_date)>= '20' and DATEPART(HH, a.wks_visit_date) < '22'  then '22'

            when DATEPART(HH, a.wks_visit_date)>= '22' and DATEPART(HH, a.wks_visit_date) < '24'  then '24'
end,ZD.area_code) QEL
on GZ.times = QEL.times and GZ.area_code = QEL.area_code
order by GZ.area_code

";
                // The area value is already inside the SQL text, so no parameter dictionary is
                // passed.
                var result = model.DynamicListFromSql(sql);
                if (result != null)
                {
                    return result.ToList();
                }
                // A null result is returned to the caller as null.
                return null;
            }
        }




    }

}
