/*
 * Groups components by work order and by the calendar day they were created. For each group it
 * gives the count, the lowest and highest serial, and a prefix|suffix rule with the position and
 * length of the running number. The two public methods run the same query and differ only in the
 * name of the rule column.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 工单生码批次：工单每天生成的组件序列号，数量与起止序列号；序列号由前缀、流水号与后缀组成，before、length 为流水号的位置与长度。
    /// </summary>
    public class WorkLotDal
    {
        /// <summary>生码批次，编码规则列为 SerialCodeRule（前缀，没有时为 null）。</summary>
        public List<dynamic> WorkLot(string begintime, string endtime, string workshop, string sale_order, List<string> workorder) => Query("SerialCodeRule", begintime, endtime, workshop, sale_order, workorder);

        /// <summary>生码批次，编码规则列为 CodingRule_SM（前缀，没有时为 null）。</summary>
        public List<dynamic> WorkLotzx(string begintime, string endtime, string workshop, string sale_order, List<string> workorder) => Query("CodingRule_SM", begintime, endtime, workshop, sale_order, workorder);

        /// <summary>
        /// rule is pasted into the SQL as a column alias. Only the two constant names from the
        /// public methods reach it.
        /// </summary>
        static List<dynamic> Query(string rule, string begintime, string endtime, string workshop, string sale_order, List<string> workorder)
        {
            var ps = new Dictionary<string, object>();
            // begintime and endtime are bound as strings and compared with create_date. Either
            // bound may be left out.
            var where = ps.And("s.create_date", ">=", "bt", begintime) + ps.And("s.create_date", "<=", "et", endtime) + ps.And("w.area_code", "=", "area", workshop)
                + ps.And("w.sale_order", "=", "so", sale_order) + ps.AndIn("s.workorder", "wo", workorder);
            // Style 120 in varchar(10) keeps yyyy-mm-dd, so groups are per day. For example,
            // prefix "AB", suffix "X" and highest serial "AB00123X" give rule "AB|X", before 2 and
            // length 8-2-1=5. With no prefix the rule is null and before is 0. Start and end
            // serials come from string min and max.
            var sql = @"select a.descriptions, w.sale_order, s.workorder, count(*) as sn_qty, min(s.serial_nbr) as start_serial, max(s.serial_nbr) as end_serial,
  w.OEMcustomer, convert(varchar(10), s.create_date, 120) as create_date, w.create_date as wo_create_date, w.product_code,
  case when max(s.prefix) is null then null else concat(max(s.prefix), '|', isnull(max(s.suffix), '')) end as " + rule + @",
  isnull(len(max(s.prefix)), 0) as [before], len(max(s.serial_nbr)) - isnull(len(max(s.prefix)), 0) - isnull(len(max(s.suffix)), 0) as [length]
from mes_main.dbo.assembly_status s
join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.df_areas a on a.area_code = w.area_code
where 1=1" + where + @"
group by a.descriptions, w.sale_order, s.workorder, w.OEMcustomer, convert(varchar(10), s.create_date, 120), w.create_date, w.product_code
order by s.workorder, create_date";
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }
    }
}
