/*
 * Builds the work-order completion summary: one row per work order with plan quantity, serials
 * generated, distinct serials passing each tracked process, IV and EL counts, scrap, packed and
 * warehoused quantities. Execute hands the shared Standard helper a profile selector and a
 * callback. The callback builds one SQL Server statement from the Condition filters, runs it on
 * the supplied client and fills Row objects. Filter values are spliced into the SQL text after
 * Escape doubles their single quotes. The two grade helpers follow the same query-then-fill
 * pattern but return lists instead of arrays.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using static One.OneExtensions;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// 工单达成情况
    /// </summary>
    [Template("工单达成情况", "/report/mes/WOFinishStatus")]
    public sealed partial class 工单达成情况 : TemplateBase
    {

        /// <summary>
        /// The report is offered without any condition; no permission or configuration check
        /// happens here.
        /// </summary>
        public override bool Available() => true;

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The selector hands Condition.Profile to the shared helper; the callback ignores its
        /// third argument and forwards only the client and the parsed condition.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        /// <summary>
        /// Doubling single quotes keeps a value inside its SQL string literal, e.g. a'b becomes
        /// a''b; null passes through as null.
        /// </summary>
        private static string Escape(string value) => value == null ? null : value.Replace("'", "''");

        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            // where filters the outer work-order query on alias wo; whereStr carries the same
            // work-order list into the subqueries, whose tables are aliased a.
            var where = string.Empty;
            var whereStr = string.Empty;
            // Each value from SplitValues becomes its own quoted item, so values A1 and B2 give IN
            // ('A1','B2'); Escape runs before the split, so quotes inside any value are already
            // doubled.
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                where += " and wo.workorder IN ('" + string.Join("','", Escape(condition.WorkOrders).SplitValues()) + "') ";
                whereStr += "  and a.workorder IN ('" + string.Join("','", Escape(condition.WorkOrders).SplitValues()) + "') ";
            }
            // Sale order and customer narrow only the outer query; the per-stage subqueries are
            // filtered by work order alone and are trimmed by the final joins on workorder.
            if (!string.IsNullOrEmpty(condition.SaleOrders))
            {
                where += " and wo.sale_order = '" + Escape(condition.SaleOrders) + "' ";
            }
            if (!string.IsNullOrEmpty(condition.Customer))
            {
                where += " and wo.customer = '" + Escape(condition.Customer) + "' ";
            }
            // Subquery a gives one row per work order, smNumber counting its distinct serials; b
            // to f are left-joined on workorder, so a stage without data yields null. In b, c and
            // d, whereStr follows a LEFT JOIN and lands in its ON clause, so serials of other
            // orders group under a null workorder and never match a. In b and d, per-code counts
            // become one column per code, zero elsewhere, and MAX folds them, e.g. M10=5, M15=3
            // give rows (5,0),(0,3) then m10=5, m15=3; QEL and MEL both feed qelcount, keeping the
            // larger. pmin is the lowest pmax.
            var sql = @"select 
    a.*, b.m10 hjNumber, b.m15 dcNumber, b.n30 cyNumber, b.n40 cyhjNumber, b.m45 zkNumber, b.n60 qjNumber, c.ivcount ivCount, c.pmax pmax, c.pmin pmin, d.qelcount qelNumber,d.helcount helNumber, e.scrap scrapNumber,e.pack bzNumber,f.packqty
from (
    select wo.create_date,
        ds.source_desc customer,
        dsoem.source_desc oemCustomer,
        wo.sale_order,
        wo.workorder,
        wo.product_code,
        wo.plan_qty,
        COUNT(distinct(asData.serial_nbr)) smNumber
    from mes_main.dbo.wo_mfg wo
      left join mes_main.dbo.df_source ds on ds.source_value = wo.customer
      left join mes_main.dbo.df_source dsoem on dsoem.source_value = wo.OEMcustomer
      left join mes_main.dbo.assembly_status asData on wo.workorder = asData.workorder
			where 1=1 " + where + @"
    group by wo.create_date,ds.source_desc, dsoem.source_desc,wo.sale_order,wo.workorder,wo.product_code,wo.plan_qty
) a
-- 追加各流程过站
left join (
    select x.workorder, max(x.m10) as m10, max(x.m15) as m15, max(x.n30) as n30, max(x.n40) as n40, max(x.m45) as m45, max(x.n60) as n60
    from (
        select
            x.workorder,
            case when x.process_code = 'M10' then x.count else 0 end as m10,
            case when x.process_code = 'M15' then x.count else 0 end as m15,
            case when x.process_code = 'N30' then x.count else 0 end as n30,
            case when x.process_code = 'N40' then x.count else 0 end as n40,
            case when x.process_code = 'M45' then x.count else 0 end as m45,
            case when x.process_code = 'N60' then x.count else 0 end as n60
        from (
            select a.workorder, w.process_code, count(distinct(t.serial_nbr)) as count
            from trace_workstation_visit t
            left join config_workstation w on w.wks_id = t.wks_id
            left join assembly_status a on t.serial_nbr = a.serial_nbr " + whereStr + @"
            group by a.workorder, w.process_code
        ) x
        group by x.workorder, x.process_code, x.count
    ) x
    group by x.workorder
) b on b.workorder = a.workorder

-- 追加 IV
left join (
    select a.workorder, count(*) as ivcount, max(iv.pmax) as pmax, min(iv.pmax) as pmin
    from mes_level2_iface.dbo.iv iv
    left join assembly_status a on iv.serial_nbr = a.serial_nbr " + whereStr + @"
    group by a.workorder
) c on c.workorder = a.workorder

-- 追加 EL
left join (
    select x.workorder, max(x.qelcount) as qelcount, max(x.helcount) as helcount
    from (
        select
            x.workorder,
            case when x.process_code = 'QEL' or x.process_code = 'MEL' then x.count else 0 end as qelcount,
            case when x.process_code = 'HEL' then x.count else 0 end as helcount
        from (
            select a.workorder, el.process_code, count(distinct(el.serial_nbr)) as count
            from mes_level2_iface.dbo.el el
            left join assembly_status a on el.serial_nbr = a.serial_nbr " + whereStr + @"
            group by a.workorder, el.process_code
        ) x
        group by x.workorder, x.process_code, x.count
    ) x
    group by x.workorder
) d on d.workorder = a.workorder

-- 追加生码、报废、包装数量
left join (
    select x.workorder, sum(x.scrap) as scrap, sum(x.pack) as pack
    from (
        select
            workorder,
            case when serial_status = 'S' then 1 else 0 end as scrap,
            case when pallet_nbr is null or pallet_nbr = '' then 0 else 1 end as pack
        from assembly_status a where 1=1 " + whereStr + @"
    ) x
    group by x.workorder
) e on e.workorder = a.workorder
-- 追加入库数量
left join ( select SUM(a.pallet_qty) as packqty, a.workorder from mes_main.dbo.pack_pallets a
where pallet_status > 2 " + whereStr + @"
group by a.workorder) f on f.workorder = a.workorder";
            // A failed query becomes One.SqlException; otherwise the result is filled into Row,
            // whose property names match the column aliases in the select, such as hjNumber and
            // bzNumber.
            using (var query = mesMain.Query(sql))
            {
                if (!query.Success) throw new One.SqlException(query);
                return query.Fill<Row>();
            }
        }
        /// <summary>
        /// Lists the distinct final grades configured for the customers of the matching work
        /// orders, joining config_finalgrade to wo_mfg by customer; the filters follow where 1 = 1
        /// so each can start with and.
        /// </summary>
        private List<GradeModel> GetGradeOption(IDbClient mesMain, Condition condition)
        {
            var sql = @" select distinct(final_grade) from mes_main.dbo.config_finalgrade a
                                left join mes_main.dbo.wo_mfg b on b.customer = a.customer
                                where 1 = 1";
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                sql += " and b.workorder IN ('" + string.Join("','", Escape(condition.WorkOrders).SplitValues()) + "') ";
            }

            if (!string.IsNullOrEmpty(condition.Customer))
            {
                sql += " and b.customer = '" + Escape(condition.Customer) + "'";
            }

            var list = new List<GradeModel>();
            using (var query = mesMain.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                var rows = query.Fill<GradeModel>();
                list.AddRange(rows);
                return list;
            }
        }
        /// <summary>
        /// Counts serials per final_grade for the given work orders, taking only serials whose
        /// el_grade is neither null nor empty, since ISNULL maps null to ''; WorkOrders is split
        /// and quoted as in Standard.
        /// </summary>
        private List<GradeDataModel> GetGradeData(IDbClient mesMain, Condition condition)
        {
            var sql = @" select final_grade, COUNT(1) gradeCount from mes_main.dbo.assembly_status
               where   workorder IN ('" + string.Join("','", Escape(condition.WorkOrders).SplitValues()) + @"') 
            and ISNULL(el_grade, '')  <> ''  ";
            sql += " Group by final_grade";
            var list = new List<GradeDataModel>();
            using (var query = mesMain.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                var rows = query.Fill<GradeDataModel>();
                list.AddRange(rows);
                return list;
            }
        }
        #region Types
        /// <summary>
        /// 报表条件。
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }
            /// <summary>
            /// May hold several work orders; SplitValues breaks it into the IN list.
            /// </summary>
            public string WorkOrders { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            /// <summary>
            /// Compared as one exact value against wo.sale_order, not split.
            /// </summary>
            public string SaleOrders { get; set; }
            public string Customer { get; set; }
        }

        /// <summary>
        /// Every property is a string, counts and power values included; the names match the SQL
        /// aliases.
        /// </summary>
        public class Row
        {
            public string factory_alias { get; set; }
            public string create_date { get; set; }
            public string customer { get; set; }
            public string oemCustomer { get; set; }
            public string sale_order { get; set; }
            public string workorder { get; set; }
            public string product_code { get; set; }
            public string plan_qty { get; set; }
            public string smNumber { get; set; }
            public string hjNumber { get; set; }
            public string dcNumber { get; set; }
            public string qelNumber { get; set; }
            public string cyNumber { get; set; }
            public string cyhjNumber { get; set; }
            public string zkNumber { get; set; }
            public string ivCount { get; set; }
            public string helNumber { get; set; }
            public string qjNumber { get; set; }
            public string bzNumber { get; set; }
            public string packqty { get; set; }
            public string scrapNumber { get; set; }
            public string pmax { get; set; }
            public string pmin { get; set; }
        }
        public class GradeModel
        {
            public string final_grade { get; set; }
        }
        public class GradeDataModel
        {
            public string final_grade { get; set; }
            /// <summary>
            /// Receives COUNT(1) from GetGradeData, held as text.
            /// </summary>
            public string gradeCount { get; set; }
        }
        #endregion

    }
}
