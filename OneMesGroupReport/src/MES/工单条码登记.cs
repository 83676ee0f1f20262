/*
 * Lists serial-number ranges registered against work orders. Execute passes the profile and a
 * callback to the inherited Standard helper. The callback builds optional filters, queries the
 * work orders joined to their assembled serials and maps the grouped result to Row. Each row
 * carries the lowest and highest serial per creation time and the offset and length of the serial
 * section in its coding rule.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    /// <summary>
	/// 工单条码登记
	/// </summary>
    [Template("工单条码登记", "/report/mes/WorkOrderLotQty")]
    public sealed partial class 工单条码登记 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            // Every filter is optional and appended after 'where 1=1'. The date bounds apply to
            // the serial's create_date in assembly_status, and the other three filters apply to
            // wo_mfg columns.
            var keys = string.Empty;

            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                // A non-empty but unparsable time throws rather than being ignored, so a mistyped
                // bound never widens the result.
                var beginTime = ClockUtility.Parse(condition.BeginTime);
                if (beginTime == null)
                {
                    throw new Exception(Lang.First(300087, "时间不存在"));
                }
              
                keys += " and b.create_date > = '" + beginTime.Sql() + "'  ";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                var endTime = ClockUtility.Parse(condition.EndTime);
                if (endTime == null)
                {
                    throw new Exception(Lang.First(300087, "时间不存在"));
                }

                keys += " and b.create_date < =  '" + endTime.Sql() + "'  ";
            }
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                // The area, sales order and work order filters share one pattern: the text is
                // split by SplitValues, each value is escaped and quoted, and they are joined into
                // an IN list, so values A1 and A2 give IN ('A1','A2').
                keys += " and a.area_code  IN ('" + string.Join("','", condition.AreaCodes.SplitValues().Select(x => SourceUtility.Escape(x))) + "')  ";
            }
            if (!string.IsNullOrEmpty(condition.SaleOrders))
            {
                keys += " and a.sale_order IN ('" + string.Join("','", condition.SaleOrders.SplitValues().Select(x => SourceUtility.Escape(x))) + "')  ";
            }

            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                keys += " and a.workorder IN ('" + string.Join("','", condition.WorkOrders.SplitValues().Select(x => SourceUtility.Escape(x))) + "')  ";
            }

            // The grouping includes b.create_date, so a work order yields one row per distinct
            // serial creation time, with min and max serial_nbr as that range. ISNULL shows the
            // raw OEMcustomer code when df_source has no description. Subquery k takes the rule
            // section described as 流水码 and sets before to the summed lengths of the sections with
            // lower sequence numbers. With sections of lengths 4 and 6 ahead and its own length 5,
            // before is 10 and length is 5. CONVERT style 120 renders dates as yyyy-mm-dd hh:mi:ss
            // text.
            var SQLCommand = @"select c.descriptions,a.sale_order,a.workorder,a.plan_qty,a.sn_qty,min(b.serial_nbr) start_serial,max(b.serial_nbr) end_serial,ISNULL(m.source_desc, a.OEMcustomer) OEMcustomer,
CONVERT(varchar(100), b.create_date, 120) as create_date,CONVERT(varchar(100), a.create_date, 120) as wo_create_date ,
--(a.plan_qty-a.sn_qty)as noqty,
a.product_code,i.SerialCodeRule,k.length,k.before
--min(b.serial_nbr)+'--'+
--max(b.serial_nbr) as qujian
from  mes_main.dbo.wo_mfg a
LEFT JOIN mes_main.dbo.assembly_basis bs ON a.workorder = bs.workorder
left join mes_main.dbo.assembly_status b
on b.serial_nbr = bs.serial_nbr
left join mes_main.dbo.df_areas c
on a.area_code = c.area_code
left join mes_main.[dbo].[df_source] m on a.OEMcustomer = m.source_value
left join  mes_main.[dbo].New_WorkOrder_info i on i.workorder=a.workorder
left join (select CodingRule_Code,CodeSection_Lenght length,(SELECT sum(CodeSection_Lenght) FROM mes_main.dbo.rule_CodeSectionConfig WHERE CodingRule_Code =r.CodingRule_Code and CodeSection_Seq<r.CodeSection_Seq) before from mes_main.dbo.rule_CodeSectionConfig r where CodeSection_Decs='流水码'
) k on k.CodingRule_Code=i.SerialCodeRule
where 1=1 " + keys + @"
group by c.descriptions,a.workorder,a.sale_order,a.create_date,a.plan_qty,a.sn_qty,b.create_date
,m.source_desc,a.product_code,i.SerialCodeRule,k.length,k.before,a.OEMcustomer order by b.create_date desc";
            // A failed query throws SqlException built from the query; otherwise the rows are
            // filled into Row.
            using (Apewer.Source.IQuery SQLQuery = mesMain.Query(SQLCommand, null))
                if (!SQLQuery.Success)
                    throw new SqlException(SQLQuery);
                else
                    return SQLQuery.Fill<Row>();
        }

        public sealed class Condition
        {
            public string Profile { get; set; }
            public string SaleOrders { get; set; }
            public string WorkOrders { get; set; }
            public string AreaCodes { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
        }
        public class Row
        {
            public string factory_alias { get; set; }
            public string descriptions { get; set; }
            public string sale_order { get; set; }
            public string workorder { get; set; }
            public string sn_qty { get; set; }
            public string start_serial { get; set; }
            public string end_serial { get; set; }
            public string OEMcustomer { get; set; }
            public string create_date { get; set; }
            public string wo_create_date { get; set; }
            public string product_code { get; set; }
            public string count { get; set; }
            public string SerialCodeRule { get; set; }
            public int before { get; set; }
            public int  length { get; set; }
        }
    }
}
