/*
 * Production report available only for profiles containing a fixed substring; Execute delegates to
 * CalviVex. Three query helpers each take a database client and the condition, build T-SQL, run
 * it, throw SqlException on failure and return typed rows as a list: pass counts at the QEL
 * process grouped by spec, work order, status, supplier, cell power and workstation;
 * per-workstation counts of defective serials; and work-order-to-gear pairs. The first two share
 * the same optional begin and end bounds on the visit date of each serial's deduplicated history
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One;
using One.Excel;
using One.MesGroup;
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;

namespace One.MesGroup.Report.MES
{
    [Template("每日每班产量报表", "/report/mes/lp/ProductionDailyReport")]
    public sealed partial class 每日每班产量报表 : TemplateBase
    {
        /// <summary>
        /// BeginTime and EndTime are parsed with ClockUtility; an empty value leaves that side of
        /// the date range open.
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
        }
        /// <summary>
        /// 数据列模型
        /// </summary>
        public class ProductionDailyReportModel
        {
            public string factory_alias { set; get; }
            public string mod_spec_desc { set; get; }
            public string workorder { set; get; }
            public string powerGrade { set; get; }
            public string grade { set; get; }
            public string cell_supplier { set; get; }
            public string cell_uop { set; get; }
            public long? all_count { set; get; }
            public string wks_id { set; get; }
            public string wks_desc { set; get; }
            public string qualified_nbr { set; get; }
            public string unqualified_nbr { set; get; }
            public string unqualified_rate { set; get; }
            public string qel_nbr { set; get; }
            public string wks_nbr { set; get; }
        }

        /// <summary>
        /// num is the count of distinct defective serials for one wks_id.
        /// </summary>
        public class unqualifiedModel
        {
            public int? num { set; get; }
            public string wks_id { set; get; }
        }
        public class gradeModel
        {
            /// <summary>
            /// WorkOrder and Gear carry the same names as the NormalGear columns selected by the
            /// gear query.
            /// </summary>
            public string WorkOrder { get; set; }
            public string Gear { get; set; }
        }

        //简介:检查当前配置下可用性。
        public override bool Available()
        {
            // string.Contains is an ordinal, case-sensitive match, so a profile differing only in
            // letter case is reported unavailable.
            if (Profile.Contains("telvofen"))
            {
                return true;
            }
            return false;
        }

        //简介:执行函数。
        public override string Execute()
        {
            return CalviVex();
        }

        //System.Collections.Generic.List<ProductionDailyReportModel>对象用来存查出来的数据。
        List<ProductionDailyReportModel> ProductionDailyReportComponent(IDbClient mesMain, Condition condition)
        {
            string queryConditional = string.Empty;
            // Both bounds are inclusive and compare against wks_visit_date of the single history
            // row kept for each serial.
            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                Apewer.Class<DateTime> time1 = ClockUtility.Parse(condition.BeginTime);
                // A null parse result stops the report with an exception before any SQL is built.
                if (time1 == null) { throw new Exception("时间格式转化失败"); }
                queryConditional += $" and elh.wks_visit_date >= '{time1.Sql()}'  ";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                Apewer.Class<DateTime> time2 = ClockUtility.Parse(condition.EndTime);
                queryConditional += $" and elh.wks_visit_date <= '{time2.Sql()}'  ";
            }

            // MIN(aiid) per serial_nbr keeps one el_hist row for each serial, and the QEL and date
            // filters apply to that kept row afterwards, so a serial whose kept row belongs to
            // another process is not counted. count(serial_nbr) counts joined rows, so a serial
            // with cell lots from two suppliers adds one to each supplier's group.
            string cmdtext = $@" select 
			pro_cfg.mod_spec_desc --规格
    ,el_list.serial_status as grade
	,el_list.workorder --工单号
	, '' as powerGrade --功率
    ,'' as grade_blank --等级
	,supplier.descriptions as cell_supplier --电池片厂家
	,cmc.attr_value as cell_uop --单片功率 
	,count(el_list.serial_nbr) as all_count --过站总数
	,el_list.wks_id	
	,station.wks_desc --线别
	from 	
	(	select   ass.serial_status,ass.product_code,ass.workorder,elh.serial_nbr,elh.wks_id 
	   from mes_main.dbo.assembly_status ass --生码表 
	  left join    
	( select b.* from	 (select  MIN(aiid)  as id,serial_nbr from mes_level2_iface.dbo.el_hist 	 GROUP BY serial_nbr) a LEFT JOIN mes_level2_iface.dbo.el_hist b on a.id = b.aiid )  elh
			on ass.serial_nbr=elh.serial_nbr 
		  where elh.process_code='QEL'  
       {queryConditional}
       	) el_list --过站表去重
		 left join  mes_main.dbo.New_ProductAuthorizedState  product on product.product_code=el_list.product_code and product.authorized_state =1 --产品表
		left join  mes_main.dbo.config_products pro_cfg on pro_cfg.product_code=product.product_code --产品配置表
	  left join  (select distinct serial_nbr,lot_nbr,supplier_code,part_nbr from mes_main.dbo.trace_componnet_lot where part_type='CELL' )tl on el_list.serial_nbr =tl.serial_nbr --过站物料信息
left join mes_level4_iface.dbo.master_supplier supplier on tl.supplier_code = supplier.supplier_code --厂家信息
left join mes_main.dbo.config_mat_attr cmc on tl.part_nbr = cmc.part_nbr  and cmc.attr_code = 'cell_uop' --物料属性
 left join mes_main.dbo.config_workstation station on station.wks_id=el_list.wks_id --机台名称
group by pro_cfg.mod_spec_desc,supplier.descriptions,cmc.attr_value,el_list.wks_id,el_list.workorder,station.wks_desc,el_list.serial_status
order by wks_id,workorder,cell_supplier	";

            // The using block disposes the query result once its rows have been copied out.
            using (IQuery query = mesMain.Query(cmdtext))
            {
                //false说明查询失败。
                if (!query.Success)
                {
                    // SqlException is built from the failed query so its error reaches the caller
                    // instead of an empty report.
                    throw new SqlException(query);
                }

                ProductionDailyReportModel[] rows = query.Fill<ProductionDailyReportModel>();
                List<ProductionDailyReportModel> records = new List<ProductionDailyReportModel>();
                // Fill yields an array, which is copied into a new list for the caller.
                records.AddRange(rows);

                return records;
            }
        }

        List<unqualifiedModel> ProductionDailyReportunqualifiedComponent(IDbClient mesMain, Condition condition)
        {
            string queryConditional = string.Empty;
            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                Apewer.Class<DateTime> time1 = ClockUtility.Parse(condition.BeginTime);
                if (time1 == null) { throw new Exception("时间格式转化失败"); }
                queryConditional += $" and elh.wks_visit_date >= '{time1.Sql()}'  ";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                Apewer.Class<DateTime> time2 = ClockUtility.Parse(condition.EndTime);
                // Same inclusive end bound as the pass-count query, so both result sets cover one
                // window.
                queryConditional += $" and elh.wks_visit_date <= '{time2.Sql()}'  ";
            }
            // Uses the same one-row-per-serial history and filters as the pass-count query, then
            // counts distinct serials per workstation.
            string cmdtext = $@"   select count(distinct elh.serial_nbr) as num,elh.wks_id from
        (select elh.serial_nbr, elh.wks_id
   from mes_main.dbo.assembly_status ass --生码表
  left join

(select b.* from    (select MIN(aiid)  as id, serial_nbr from mes_level2_iface.dbo.el_hist GROUP BY serial_nbr) a LEFT JOIN mes_level2_iface.dbo.el_hist b on a.id = b.aiid)  elh
     on ass.serial_nbr=elh.serial_nbr
  where elh.process_code='QEL'   {queryConditional} ";

            // This is an inner join to defects; a serial with several defect rows is counted
            // once, and a workstation with no defects returns no row instead of a zero.
            cmdtext += $"\t) elh\r\n             join mes_main.dbo.defects defects\r\n\r\n                on elh.serial_nbr=defects.serial_nbr\r\n                    GROUP BY elh.wks_id";
            using (IQuery query = mesMain.Query(cmdtext))
            {
                //false说明查询失败。
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                unqualifiedModel[] rows = query.Fill<unqualifiedModel>();
                List<unqualifiedModel> records = new List<unqualifiedModel>();
                records.AddRange(rows);

                return records;
            }
        }

        /// <summary>
        /// The condition is not consulted: every NormalPowerGear row is returned whatever the date
        /// range.
        /// </summary>
        List<gradeModel> ProductionDailyReportGradeComponent(IDbClient mesMain, Condition condition)
        {

            string cmdtext = $@"select WorkOrder,Gear from mes_main.dbo.NormalGear where  type='NormalPowerGear' ";
            using (IQuery query = mesMain.Query(cmdtext))
            {
                //false说明查询失败。
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                gradeModel[] rows = query.Fill<gradeModel>();
                List<gradeModel> records = new List<gradeModel>();
                records.AddRange(rows);

                return records;
            }
        }
    }
}
