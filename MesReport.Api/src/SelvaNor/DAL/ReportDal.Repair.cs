/*
 * Builds the repair report query. Each public variant assembles its own filter string and passes
 * it to RepairSelect, which places it after a fixed select over defect records. RepairWhere holds
 * the filters the newer variants share, and it adds a contains match on the defect type name.
 */
using System.Collections.Generic;

namespace SelvaNor.DAL
{
    public partial class ReportDal
    {
        /// <summary>
        /// 返修：时段内的不良记录，带组件的订单、工单、电池片数量与颜色、工艺类型、电池片料号与批号、不良大类与小类、位置、焊接机台、
        /// 测试机台，及返修（QC 的 MEND 记录）的人员与是否返修。
        /// </summary>
        public string RepairSql(string bt, string et, string sale_order, string workorder)
        {
            // Uses only date, order and work order filters, without the workshop, station or
            // defect-name filters of RepairWhere.
            return RepairSelect(And("d.create_date", ">=", bt) + And("d.create_date", "<=", et) + And("w.sale_order", "=", sale_order) + AndIn("s.workorder", workorder));
        }

        /// <summary>返修（新）：同上，按不良类型（名称包含）、车间、测试工序、组件（引号列表）、不良大类与不良小类筛选。</summary>
        public string RepairNewSql(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation, string serialNum, List<string> selectDefects, string selectDefectType = null)
        {
            // selectDefectType is split on commas without trimming, so "3,7" gives ["3","7"]. A
            // null value becomes "", whose Split yields a one-element array holding an empty
            // string, and that array is what AndIn receives.
            return RepairSelect(RepairWhere(bt, et, sale_order, workorder, defect, workshop, workstation) + AndIn("d.serial_nbr", serialNum) + AndIn("g.defect_group_id", selectDefects)
                + AndIn("t.defect_type_id", (selectDefectType ?? "").Split(',')));
        }

        /// <summary>返修（按不良大类）：同上。</summary>
        public string RepairNewSqlTN(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation, string serialNum, List<string> selectDefects)
        {
            // Passes no selectDefectType, so the parameter keeps its default of null.
            return RepairNewSql(bt, et, sale_order, workorder, defect, workshop, workstation, serialNum, selectDefects);
        }

        /// <summary>返修（组件）：按订单、工单、不良类型、车间与测试工序筛选。</summary>
        public string RepairNewZXSql(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation)
        {
            return RepairSelect(RepairWhere(bt, et, sale_order, workorder, defect, workshop, workstation));
        }

        static string RepairWhere(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation)
        {
            // c is the workstation that recorded the defect (d.wks_id). The workshop and
            // workstation filters therefore select where the defect was found.
            var where = And("d.create_date", ">=", bt) + And("d.create_date", "<=", et) + And("w.sale_order", "=", sale_order) + AndIn("s.workorder", workorder)
                + And("c.area_code", "=", workshop) + And("c.process_code", "=", workstation);
            // The text is trimmed and wrapped in % for a contains match, so " crack " matches any
            // type name containing "crack". Blank input adds no condition.
            if (!string.IsNullOrWhiteSpace(defect)) where += " and t.defect_type_desc like " + Q("%" + defect.Trim() + "%");
            return where;
        }

        static string RepairSelect(string where)
        {
            // weld reduces each serial's M10 visits to one station with max, and m reduces its QC
            // records at MEND to one operator, preferring mendingoperator over operator. This
            // keeps them to one row per serial. IsMend is 是 whenever any MEND record exists. A
            // serial with several CELL lots repeats each defect row.
            return @"select d.serial_nbr, w.sale_order, s.workorder, isnull(p.cell_qty, '') as cell_qty, isnull(ds.source_desc, isnull(s.module_color, '')) as source_desc, isnull(p.process_type_desc, '') as process_type_desc,
  isnull(l.part_nbr, '') as part_nbr, isnull(l.lot_nbr, '') as lot_nbr, isnull(g.defect_group_desc, '') as defect_group_desc, isnull(t.defect_type_desc, '') as defect_type_desc,
  isnull(d.defect_position, '') as defect_position, isnull(weld.wks_id, '') as WeldWks, isnull(d.wks_id, '') as wks_id,
  isnull(m.operator, '') as name, isnull(u.nickname, '') as nickname, case when m.serial_nbr is null then '否' else '是' end as IsMend, d.create_date
from mes_main.dbo.defects d
left join mes_main.dbo.assembly_status s on s.serial_nbr = d.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.config_products p on p.product_code = w.product_code
left join mes_main.dbo.df_source ds on ds.source_value = s.module_color
left join mes_main.dbo.trace_componnet_lot l on l.serial_nbr = d.serial_nbr and l.part_type = 'CELL'
left join mes_main.dbo.config_defect_type t on t.defect_type_id = d.defect_type_id
left join mes_main.dbo.config_defect_group g on g.defect_group_id = t.defect_group_id
left join mes_main.dbo.config_workstation c on c.wks_id = d.wks_id
left join (select v.serial_nbr, max(v.wks_id) as wks_id from mes_main.dbo.trace_workstation_visit v join mes_main.dbo.config_workstation x on x.wks_id = v.wks_id and x.process_code = 'M10' group by v.serial_nbr) weld on weld.serial_nbr = d.serial_nbr
left join (select serial_nbr, max(isnull(mendingoperator, operator)) as operator from mes_main.dbo.qc_visit where wks_id = 'MEND' group by serial_nbr) m on m.serial_nbr = d.serial_nbr
left join mes_auth.dbo.df_user u on u.username = m.operator
where 1=1" + where + @"
order by d.create_date desc";
        }
    }
}
