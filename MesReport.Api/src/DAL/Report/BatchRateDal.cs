/*
 * Builds SQL text for work-order production and quality reports and runs it through
 * DynamicListFromSql, returning dynamic rows. Every public method opens its own mesModel in a
 * using block, so no state is shared between calls. BatchRate merges two result sets whose SQL
 * comes from ReportDal. FinalizeWorkOrder counts serials per work order and category in one
 * grouped query, while GetFinalizeMain lists only work-order header rows. The per-work-order
 * Get*List methods return the serial rows behind those categories, and text filters built here go
 * through EscapeSql before being placed inside single quotes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class BatchRateDal
    {
        /// <summary>
        /// Doubles every single quote so a value can sit inside a '...' SQL literal, e.g. A'1
        /// becomes A''1. A null input returns null, and C# interpolation turns that null into an
        /// empty string, so the literal becomes ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        #region 质量报表
        /// <summary>
        /// Returns the rows of the first query, each given two extra properties, QJ and CYHJY,
        /// taken from the second query's row with the same workorder.
        /// </summary>
        public List<dynamic> BatchRate(string sale_order, string workorder, string workshop)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal reportDal = new SelvaNor.DAL.ReportDal();
                // Both SQL strings come from ReportDal and get the same three filters, so the two
                // result sets cover the same work orders.
                string sql = reportDal.BatchRateSql(sale_order, workorder, workshop);
                string sql2 = reportDal.BatchRateSql2(sale_order, workorder, workshop);
                // 第一结果集
                var datalistone = db.DynamicListFromSql(sql, null).ToList<dynamic>();

                // The second set is only used for lookups; its rows are never returned directly.
                var datalisttwo = db.DynamicListFromSql(sql2, null).ToList<dynamic>();
                if (datalistone.Count != 0)
                {
                    foreach (var item in datalistone)
                    {
                        // Find returns the first match, so if the second set has several rows for
                        // one workorder, only the first one's values are used. With no match, ?.
                        // makes QJ and CYHJY null instead of throwing. Find scans the whole second
                        // list, once for each of the two assignments.
                        item.QJ = datalisttwo.Find(x => x.workorder == item.workorder)?.QJ;
                        item.CYHJY = datalisttwo.Find(x => x.workorder == item.workorder)?.CYHJY;

                    }
                }

                return datalistone;
            }
        }
        #endregion

        #region 完工列表
        /// <summary>
        /// 完工列表列表
        /// </summary>
        /// <param name="workShop">车间</param>
        /// <param name="workOrder">工单</param>
        /// <param name="saleOrder">订单号</param>
        /// <returns></returns>
        public List<dynamic> FinalizeWorkOrder(string workShop, string workOrder, string saleOrder)
        {
            using (var db = new mesModel())
            {
                // Groups the joined rows by work order and counts serials per category with
                // COUNT(distinct CASE ... END). The joins to visits, el, iv and the stock-in log
                // can repeat a serial many times, e.g. 3 visits × 2 el rows gives 6 rows, and
                // distinct counts it once. A CASE without ELSE gives NULL, which COUNT skips, so
                // rows that fail a condition add nothing. Status 'S' rows only feed the two scrap
                // columns. ISNULL(pallet_nbr, '') treats NULL and empty alike as having no pallet.
                string sql_sgd = @"
select area.descriptions areaName,
	   ds.source_desc customer,
	   wo.sale_order,
	   wo.workorder,
	   wo.plan_qty,
	   COUNT(distinct(case when asData.serial_status <> 'S' then asData.serial_nbr end)) totalNumber,
	   COUNT(distinct(case when asData.serial_status <> 'S' and ISNULL(asData.pallet_nbr, '') <> '' and stockLog.status = 2 then asData.serial_nbr end)) rkNumber,
	   COUNT(distinct(case when asData.serial_status = 'S' and asData.process_code = 'P01' then asData.serial_nbr end)) tmbfNumber,
	   COUNT(distinct(case when asData.serial_status = 'S' and asData.process_code <> 'P01' then asData.serial_nbr end)) zjbfNumber,
	   COUNT(distinct(case when asData.serial_status <> 'S' and asData.process_code = 'P01' and ISNULL(asData.pallet_nbr, '') = '' then asData.serial_nbr end)) smNumber,
	   COUNT(distinct(case when cws.process_code = 'M10' and asData.serial_status <> 'S' and asData.process_code = 'M10' and ISNULL(asData.pallet_nbr, '') = '' then asData.serial_nbr end)) hjNumber,
	   COUNT(distinct(case when cws.process_code = 'M15' and asData.serial_status <> 'S' and asData.process_code = 'M15' and ISNULL(asData.pallet_nbr, '') = '' then asData.serial_nbr end)) dcNumber,
	   COUNT(distinct(case when el.process_code = 'QEL' and asData.serial_status <> 'S' and asData.process_code = 'M15' and ISNULL(asData.pallet_nbr, '') = '' and cws.process_code NOT IN ('N30', 'N40') then el.serial_nbr end)) qelNumber,
	   COUNT(distinct(case when cws.process_code = 'N30' and asData.serial_status <> 'S' and asData.process_code = 'M15' and ISNULL(asData.pallet_nbr, '') = '' then asData.serial_nbr end)) cyNumber,
	   COUNT(distinct(case when cws.process_code = 'N40' and asData.serial_status <> 'S' and asData.process_code = 'M15' and ISNULL(asData.pallet_nbr, '') = '' then asData.serial_nbr end)) cyhjNumber,
	   COUNT(distinct(case when cws.process_code = 'M45' and asData.serial_status <> 'S' and asData.process_code = 'M45' and ISNULL(asData.pallet_nbr, '') = '' then asData.serial_nbr end)) zkNumber,
	   COUNT(distinct(case when asData.serial_status <> 'S' and asData.process_code = 'M45' and ISNULL(asData.pallet_nbr, '') = '' and el.process_code <> 'HEL' then iv.serial_nbr end)) ivNumber,
	   COUNT(distinct(case when el.process_code = 'HEL' and asData.serial_status <> 'S' and asData.process_code = 'M45' and ISNULL(asData.pallet_nbr, '') = '' then el.serial_nbr end)) helNumber,
	   COUNT(distinct(case when cws.process_code = 'N60' and asData.serial_status <> 'S' and asData.process_code = 'M45' and ISNULL(asData.pallet_nbr, '') = '' then asData.serial_nbr end)) qjNumber,
	   COUNT(distinct(case when ISNULL(asData.pallet_nbr, '') <> '' and asData.serial_status <> 'S' and asData.process_code = 'M45' then asData.serial_nbr end)) bzNumber,
	   MIN(stockLog.createtime) startTime,
	   wo.finish_time,
	   MAX(stockLog.createtime) endTime
from mes_main.dbo.wo_mfg wo
     left join mes_main.dbo.df_areas area on wo.area_code = area.area_code
	 left join mes_main.dbo.df_source ds on ds.source_value = wo.customer
	 left join mes_main.dbo.assembly_status asData on wo.workorder = asData.workorder
	 left join mes_main.dbo.trace_workstation_visit twv on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cws on cws.active_flag = 1 and cws.wks_id = twv.wks_id
	 left join mes_level2_iface.dbo.el el on el.serial_nbr = asData.serial_nbr
	 left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.tstockinlog stockLog on stockLog.palletno = asData.pallet_nbr

where 1 = 1 ";

                // Filters are appended after "where 1 = 1", so each can start with " and". They
                // must be added before the group by text below, because that text ends the WHERE
                // clause. An empty or null argument adds no filter.
                if (!string.IsNullOrEmpty(workShop))
                {
                    sql_sgd += $" and wo.area_code = '{EscapeSql(workShop)}' ";
                }

                if (!string.IsNullOrEmpty(workOrder))
                {
                    // Only one work order fits here: the value becomes the single item of the IN
                    // list.
                    sql_sgd += $" and wo.workorder in ('{EscapeSql(workOrder)}')";
                }

                if (!string.IsNullOrEmpty(saleOrder))
                {
                    sql_sgd += $" and wo.sale_order = '{EscapeSql(saleOrder)}' ";
                }

                // The ORDER BY uses wo.create_date, so it also has to appear in the GROUP BY, just
                // as product_code is grouped without being selected. startTime and endTime are the
                // first and last stock-in log times and come back NULL when no pallet has a log
                // row.
                sql_sgd += @" 
group by area.descriptions,
         ds.source_desc,
		 wo.sale_order,
		 wo.workorder,
		 wo.product_code,
		 wo.plan_qty,
		 wo.create_date,
		 wo.finish_time
Order by wo.create_date desc";
                return db.DynamicListFromSql(sql_sgd, null).ToList<dynamic>();
            }
        }

        /// <summary>
        /// Lists work-order header rows with area, customer and OEM customer names, and does no
        /// per-serial counting. The three filters combine with AND, and an empty list or empty
        /// strings leave that filter out.
        /// </summary>
        public List<dynamic> GetFinalizeMain(string workShop, List<string> workOrderList, string saleOrder)
        {
            // df_source is joined twice under different aliases, once on customer and once on
            // OEMcustomer, so both descriptions come from the same lookup table.
            string sql = @"
select area.descriptions areaName,
	   ds.source_desc customer,
	   dsOEM.source_desc oemCustomer,
	   wo.sale_order,
	   wo.workorder,
	   wo.plan_qty,
	   wo.finish_time,
	   wo.create_date
from mes_main.dbo.wo_mfg wo
     left join mes_main.dbo.df_areas area on wo.area_code = area.area_code
	 left join mes_main.dbo.df_source ds on ds.source_value = wo.customer
	 left join mes_main.dbo.df_source dsOEM on dsOEM.source_value = wo.OEMcustomer

where 1 = 1";

            if (!string.IsNullOrEmpty(workShop))
            {
                sql += $" and wo.area_code = '{EscapeSql(workShop)}' ";
            }

            // workOrderList must not be null, because Any() on null throws; an empty list means no
            // work-order filter.
            if (workOrderList.Any())
            {
                // Each item is escaped and the items are joined with "','". The outer quotes then
                // close the list, e.g. ["A","B"] gives IN ('A','B').
                var workOrderListStr = string.Join("','", workOrderList.Select(EscapeSql));
                sql += $" and wo.workorder IN ('{workOrderListStr}') ";
            }

            if (!string.IsNullOrEmpty(saleOrder))
            {
                sql += $" and wo.sale_order = '{EscapeSql(saleOrder)}' ";
            }

            sql += " Order by wo.create_date desc";

            // The SQL is fully built before the context is opened, so the connection is held only
            // while the query runs.
            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql, null).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取总序列号
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetTotalSerialList(string workOrder)
        {
            // Returns every assembly_status row of the work order, including status 'S'.
            string sql = $@"select serial_nbr, workorder, final_grade from mes_main.dbo.assembly_status where workorder = '{EscapeSql(workOrder)}'";

            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取入库数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetStockInList(string workOrder)
        {
            // Serials that have a pallet and are not status 'S', each with its pallet's stock-in
            // time, sorted from earliest to latest. The stockLog.status = 2 test in WHERE drops
            // serials without such a log row even though the join is LEFT. The rows are not
            // deduplicated, so a serial appears once per matching log row for its pallet.
            string sql = $@"
select
    asData.serial_nbr,
    asData.workorder,
    asData.final_grade,
    stockLog.createtime
from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.tstockinlog stockLog on stockLog.palletno = asData.pallet_nbr
where workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') <> '' 
	  and stockLog.status = 2
order by stockLog.createtime";

            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取直接报废数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetZjBfList(string workOrder)
        {
            // Status 'S' serials whose process_code is anything but 'P01'. Together with
            // GetTmBfList, which takes exactly 'P01', this splits every 'S' serial into one of the
            // two lists. These lists match zjbfNumber and tmbfNumber in FinalizeWorkOrder.
            string sql = $@"
select serial_nbr, workorder, final_grade
from mes_main.dbo.assembly_status
where workorder = '{EscapeSql(workOrder)}' and serial_status = 'S' and process_code <> 'P01'";

            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取投料报废数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetTmBfList(string workOrder)
        {
            // Status 'S' serials whose process_code is 'P01'; see GetZjBfList for the
            // complementary set.
            string sql = $@"
select serial_nbr, workorder, final_grade
from mes_main.dbo.assembly_status 
where workorder = '{EscapeSql(workOrder)}' and serial_status = 'S' and process_code = 'P01'";

            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取手贴数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetSmList(string workOrder)
        {
            // Each LEFT JOIN followed by "is null" keeps only serials with no row at all in that
            // table, so the result is serials with no workstation visit, no el record and no iv
            // record. They must also not be status 'S' and have no pallet. This differs from
            // smNumber in FinalizeWorkOrder, which selects by process_code = 'P01' instead.
            string sql = $@"
select asData.serial_nbr, asData.workorder, asData.final_grade
from mes_main.dbo.assembly_status asData
left join mes_main.dbo.trace_workstation_visit a on a.serial_nbr = asData.serial_nbr
left join  mes_level2_iface.dbo.el b on b.serial_nbr = asData.serial_nbr
left join mes_level2_iface.dbo.iv c on c.serial_nbr = asData.serial_nbr 
where asData.workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') = ''  
		and a.serial_nbr is null and b.serial_nbr is null and c.serial_nbr is null";

            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取黑胶已电数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetHjList(string workOrder)
        {
            // Joining visits can return a serial several times. row_number restarts per serial_nbr
            // and orders by create_date descending, and KeyId < 2 keeps only row 1, so each serial
            // appears once. The serial must have a visit to an active workstation with process
            // code M10. The first NOT EXISTS drops serials that also visited M15, N30, N40, M45 or
            // N60, and the next two drop serials with any el or iv row. A serial with visits to
            // both M10 and M15 is therefore listed by GetDcList, not here.
            string sql = $@"
select * from(
select asData.serial_nbr, asData.workorder, asData.final_grade, row_number() over(partition by asData.serial_nbr order by asData.create_date desc) as KeyId
from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.trace_workstation_visit twv on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cws on cws.active_flag = 1 and cws.wks_id = twv.wks_id
where asData.workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') = ''
	  and cws.process_code = 'M10'
	  and NOT EXISTS (select 1 
	                    from mes_main.dbo.trace_workstation_visit a 
		                     left join mes_main.dbo.config_workstation b 
			                        on b.active_flag = 1 
									   and b.wks_id = a.wks_id 
					   where a.serial_nbr = asData.serial_nbr
							 and (b.process_code ='M15' or b.process_code ='N30' or b.process_code ='N40' or b.process_code ='M45' or b.process_code ='N60' ))
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.el where serial_nbr = asData.serial_nbr)
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.iv where serial_nbr = asData.serial_nbr)
) a
where a.KeyId < 2";

            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取电晶数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetDcList(string workOrder)
        {
            // Same one-row-per-serial pattern as GetHjList, for visits with process code M15.
            // Serials that also visited N30, N40, M45 or N60 are dropped, as are serials with any
            // el or iv row. The same sequence of codes is used by the next methods, each excluding
            // the codes that follow it.
            string sql = $@"
select * from(
select asData.serial_nbr, asData.workorder, asData.final_grade, row_number() over(partition by asData.serial_nbr order by asData.create_date desc) as KeyId
from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.trace_workstation_visit twv on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cws on cws.active_flag = 1 and cws.wks_id = twv.wks_id
where asData.workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') = ''
	  and cws.process_code = 'M15'
	  and NOT EXISTS (select 1 
	                    from mes_main.dbo.trace_workstation_visit a 
		                     left join mes_main.dbo.config_workstation b 
			                        on b.active_flag = 1 
									   and b.wks_id = a.wks_id 
					   where a.serial_nbr = asData.serial_nbr
							 and  (b.process_code ='N30' or b.process_code ='N40' or b.process_code ='M45' or b.process_code ='N60' ) )
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.el where serial_nbr = asData.serial_nbr)
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.iv where serial_nbr = asData.serial_nbr)
) a
where a.KeyId < 2";


            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取qel数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetQelList(string workOrder)
        {
            // Holds the list of el process codes placed directly into the IN (...) clause below.
            // It is a fixed constant chosen by profile, not caller input, so it is not passed
            // through EscapeSql.
            var strin = "'QEL','ZWG','FWG'";
            // For this one profile name the list is replaced by a single code; every other profile
            // uses the three-code list.
            if (One.OneProgram.ProfileName == "valbenex")
            {
                strin = "'MEL'";
            }
            // Selects serials with an el row in the chosen codes that are not status 'S' and have
            // no pallet. Serials that visited N30, N40, M45 or N60, or that have an el row with
            // code HEL or any iv row, are dropped. Unlike the visit-based lists, no workstation
            // visit is required here. The el join can repeat a serial, so row_number keeps one row
            // per serial.
            string sql = $@"
select * from(
select asData.serial_nbr, asData.workorder, asData.final_grade, row_number() over(partition by asData.serial_nbr order by asData.create_date desc) as KeyId
from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.trace_workstation_visit twv on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cws on cws.active_flag = 1 and cws.wks_id = twv.wks_id
	 left join mes_level2_iface.dbo.el el on el.serial_nbr = asData.serial_nbr
where asData.workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') = ''
	  and el.process_code in( {strin})
      and el.serial_nbr IS NOT NULL
	  and NOT EXISTS (select 1 
	                    from mes_main.dbo.trace_workstation_visit a 
		                     left join mes_main.dbo.config_workstation b 
			                        on b.active_flag = 1 
									   and b.wks_id = a.wks_id 
					   where a.serial_nbr = asData.serial_nbr
							 and (b.process_code ='N30' or b.process_code ='N40' or b.process_code ='M45' or b.process_code ='N60' ))
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.el where serial_nbr = asData.serial_nbr and process_code = 'HEL')
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.iv where serial_nbr = asData.serial_nbr)
) a
where a.KeyId < 2";


            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取裁样数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetCyList(string workOrder)
        {
            // Serials with a visit to process code N30 and no visit to N40, M45 or N60. Only el
            // rows with code HEL exclude a serial here, while any iv row does.
            string sql = $@"
select * from(
select asData.serial_nbr, asData.workorder, asData.final_grade, row_number() over(partition by asData.serial_nbr order by asData.create_date desc) as KeyId
from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.trace_workstation_visit twv on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cws on cws.active_flag = 1 and cws.wks_id = twv.wks_id
where asData.workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') = ''
	  and cws.process_code = 'N30'
	  and NOT EXISTS (select 1 
	                    from mes_main.dbo.trace_workstation_visit a 
		                     left join mes_main.dbo.config_workstation b 
			                        on b.active_flag = 1 
									   and b.wks_id = a.wks_id 
					   where a.serial_nbr = asData.serial_nbr
							 and (b.process_code = 'N40' or b.process_code ='M45' or b.process_code ='N60'))
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.el where serial_nbr = asData.serial_nbr and process_code = 'HEL')
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.iv where serial_nbr = asData.serial_nbr)
) a
where a.KeyId < 2";


            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取裁样黑胶数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetCyHjList(string workOrder)
        {
            // Serials with a visit to process code N40 and no visit to M45 or N60. Serials with an
            // HEL el row or any iv row are dropped, the same as in GetCyList.
            string sql = $@"
select * from(
select asData.serial_nbr, asData.workorder, asData.final_grade, row_number() over(partition by asData.serial_nbr order by asData.create_date desc) as KeyId
from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.trace_workstation_visit twv on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cws on cws.active_flag = 1 and cws.wks_id = twv.wks_id
where asData.workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') = ''
	  and cws.process_code = 'N40'
	  and NOT EXISTS (select 1 
	                    from mes_main.dbo.trace_workstation_visit a 
		                     left join mes_main.dbo.config_workstation b 
			                        on b.active_flag = 1 
									   and b.wks_id = a.wks_id 
					   where a.serial_nbr = asData.serial_nbr
							 and (b.process_code ='M45' or b.process_code = 'N60'))
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.el where serial_nbr = asData.serial_nbr and process_code = 'HEL')
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.iv where serial_nbr = asData.serial_nbr)
) a
where a.KeyId < 2";


            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取整卡数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetZkList(string workOrder)
        {
            // Serials with a visit to process code M45 and no visit to N60. Serials with an HEL el
            // row or any iv row are dropped.
            string sql = $@"
select * from(
select asData.serial_nbr, asData.workorder, asData.final_grade, row_number() over(partition by asData.serial_nbr order by asData.create_date desc) as KeyId
from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.trace_workstation_visit twv on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cws on cws.active_flag = 1 and cws.wks_id = twv.wks_id
where asData.workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') = ''
	  and cws.process_code = 'M45'
	  and NOT EXISTS (select 1 
	                    from mes_main.dbo.trace_workstation_visit a 
		                     left join mes_main.dbo.config_workstation b 
			                        on b.active_flag = 1 
									   and b.wks_id = a.wks_id 
					   where a.serial_nbr = asData.serial_nbr
							 and b.process_code ='N60')
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.el where serial_nbr = asData.serial_nbr and process_code = 'HEL')
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.iv where serial_nbr = asData.serial_nbr)
) a
where a.KeyId < 2";


            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取IV数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetIvList(string workOrder)
        {
            // Requires at least one iv row, with no workstation visit needed. Serials that visited
            // N60 or have an HEL el row are dropped. Several iv rows per serial collapse to one
            // through KeyId.
            string sql = $@"
select * from(
select asData.serial_nbr, asData.workorder, asData.final_grade, row_number() over(partition by asData.serial_nbr order by asData.create_date desc) as KeyId
from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.trace_workstation_visit twv on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cws on cws.active_flag = 1 and cws.wks_id = twv.wks_id
	 left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = asData.serial_nbr
where asData.workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') = ''
	  and iv.serial_nbr IS NOT NULL
	  and NOT EXISTS (select 1 
	                    from mes_main.dbo.trace_workstation_visit a 
		                     left join mes_main.dbo.config_workstation b 
			                        on b.active_flag = 1 
									   and b.wks_id = a.wks_id 
					   where a.serial_nbr = asData.serial_nbr
							 and b.process_code ='N60')
	  and NOT EXISTS (select 1 from mes_level2_iface.dbo.el where serial_nbr = asData.serial_nbr and process_code = 'HEL')
) a
where a.KeyId < 2";


            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取高光数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetHelList(string workOrder)
        {
            // Requires an el row with code HEL, and drops only serials that visited N60. A serial
            // can therefore appear both here and in lists that do not exclude HEL, such as
            // GetQjList.
            string sql = $@"
select * from(
select asData.serial_nbr, asData.workorder, asData.final_grade, row_number() over(partition by asData.serial_nbr order by asData.create_date desc) as KeyId
from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.trace_workstation_visit twv on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cws on cws.active_flag = 1 and cws.wks_id = twv.wks_id
	 left join mes_level2_iface.dbo.el el on el.serial_nbr = asData.serial_nbr
where asData.workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') = ''
	  and el.process_code = 'HEL'
	  and el.serial_nbr IS NOT NULL
	  and NOT EXISTS (select 1 
	                    from mes_main.dbo.trace_workstation_visit a 
		                     left join mes_main.dbo.config_workstation b 
			                        on b.active_flag = 1 
									   and b.wks_id = a.wks_id 
					   where a.serial_nbr = asData.serial_nbr
							 and b.process_code ='N60')
) a
where a.KeyId < 2";


            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取全检数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetQjList(string workOrder)
        {
            // Returns every assembly_status column plus the workstation id and description of an
            // N60 visit. The rows therefore have a wider shape than the other lists. No
            // later-stage exclusion applies, and serials only need to be non-'S' with no pallet.
            string sql = $@"
select * from(
select cws.wks_id, cws.wks_desc, asData.*, row_number() over(partition by asData.serial_nbr order by asData.create_date desc) as KeyId
from mes_main.dbo.assembly_status asData
	 left join mes_main.dbo.trace_workstation_visit twv on twv.serial_nbr = asData.serial_nbr
	 left join mes_main.dbo.config_workstation cws on cws.active_flag = 1 and cws.wks_id = twv.wks_id
where asData.workorder = '{EscapeSql(workOrder)}'
	  and asData.serial_status <> 'S' 
	  and ISNULL(asData.pallet_nbr, '') = ''
	  and cws.process_code = 'N60'
) a
where a.KeyId < 2";


            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }

        /// <summary>
        /// 获取保证数量
        /// </summary>
        /// <param name="workOrder"></param>
        /// <returns></returns>
        public List<dynamic> GetBzList(string workOrder)
        {
            // Non-'S' serials that have a non-empty pallet. Unlike bzNumber in FinalizeWorkOrder,
            // no process_code = 'M45' condition is applied, so this list can hold more serials
            // than that count.
            string sql = $@"select serial_nbr, workorder, final_grade from mes_main.dbo.assembly_status where serial_status <> 'S' and ISNULL(pallet_nbr, '') <> '' and workorder = '{EscapeSql(workOrder)}'";

            using (var db = new mesModel())
            {
                # region 查询执行
                return db.DynamicListFromSql(sql).ToList<dynamic>();
                # endregion
            }
        }
        #endregion
    }
}
