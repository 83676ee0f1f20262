/*
 * Builds queries for the sorter request log and the lot merge log. The detail variants differ only
 * in which filters they pass to StepperSelect. gradequerySql counts the same log by line and
 * returned position, using the same filter set as StepperSql.
 */
using System.Collections.Generic;

namespace SelvaNor.DAL
{
    public partial class ReportDal
    {
        /// <summary>
        /// 分选机：组件的分选请求记录（分选线体、返回的分选位置、请求时间与错误信息），按组件（引号列表）、请求时间、工单、线体、分选位置与车间筛选。
        /// </summary>
        public string StepperSql(string wo, string bt, string et, List<string> woList, string line, string returnValue, string WorkShop)
        {
            // wo filters serial numbers, not work orders; woList filters work orders. The workshop
            // is matched on the sorter line's area.
            return StepperSelect(AndIn("r.serial_nbr", wo) + And("r.request_time", ">=", bt) + And("r.request_time", "<=", et) + AndIn("s.workorder", woList)
                + And("r.line_id", "=", line) + And("r.return_value", "=", returnValue) + And("sl.area_code", "=", WorkShop));
        }

        /// <summary>分选等级查询：分选记录按线体与分选位置计数。</summary>
        public string gradequerySql(string wo, string bt, string et, List<string> woList, string line, string returnValue, string WorkShop)
        {
            // Counts distinct serials, so repeated requests of one serial to the same line and
            // position count once. A serial sent to two positions counts under both.
            return @"select r.line_id, r.return_value, isnull(p.separator_pos_desc, '') as separator_pos_desc, count(distinct r.serial_nbr) as qty
from mes_level2_iface.dbo.separator_request_log r
left join mes_main.dbo.assembly_status s on s.serial_nbr = r.serial_nbr
left join mes_level2_iface.dbo.separator_lines sl on sl.line_id = r.line_id
left join mes_level2_iface.dbo.separator_positions p on p.return_value = r.return_value
where 1=1" + AndIn("r.serial_nbr", wo) + And("r.request_time", ">=", bt) + And("r.request_time", "<=", et) + AndIn("s.workorder", woList)
                + And("r.line_id", "=", line) + And("r.return_value", "=", returnValue) + And("sl.area_code", "=", WorkShop) + @"
group by r.line_id, r.return_value, p.separator_pos_desc
order by r.line_id, r.return_value";
        }

        /// <summary>分选机（valbenex）：按组件、请求时间、工单、线体与订单筛选。</summary>
        public string StepperZRSql(string wo, string bt, string et, List<string> woList, string line, string sales)
        {
            // Filters on the sales order through the work order instead of on the workshop or the
            // position.
            return StepperSelect(AndIn("r.serial_nbr", wo) + And("r.request_time", ">=", bt) + And("r.request_time", "<=", et) + AndIn("s.workorder", woList)
                + And("r.line_id", "=", line) + And("w.sale_order", "=", sales));
        }

        /// <summary>分选机（德朗）：按组件、请求时间、工单、线体与分选位置筛选。</summary>
        public string StepperDLZXSql(string wo, string bt, string et, List<string> woList, string line, string returnValue)
        {
            // Same as StepperSql but without the workshop filter.
            return StepperSelect(AndIn("r.serial_nbr", wo) + And("r.request_time", ">=", bt) + And("r.request_time", "<=", et) + AndIn("s.workorder", woList)
                + And("r.line_id", "=", line) + And("r.return_value", "=", returnValue));
        }

        static string StepperSelect(string where)
        {
            // Left joins keep requests for serials unknown to assembly_status, with null work
            // order and grade. Style 120 formats the time as yyyy-mm-dd hh:mi:ss.
            return @"select r.serial_nbr, r.line_id, isnull(sl.line_desc, '') as line_desc, r.return_value, isnull(p.separator_pos_desc, '') as separator_pos_desc,
  convert(varchar(100), r.request_time, 120) as time, isnull(r.error_msg, '') as error_msg, s.workorder, w.sale_order, s.final_grade
from mes_level2_iface.dbo.separator_request_log r
left join mes_main.dbo.assembly_status s on s.serial_nbr = r.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_level2_iface.dbo.separator_lines sl on sl.line_id = r.line_id
left join mes_level2_iface.dbo.separator_positions p on p.return_value = r.return_value
where 1=1" + where + @"
order by r.request_time";
        }

        /// <summary>
        /// 合批记录：主批次并入被合批次的记录（人员、时间与数量），按主、被合批次、时间、工单与物料料号（包含）筛选。
        /// </summary>
        public string MergelotSql(string MainBatch, string PassiveBatch, string bt, string et, List<string> workOrder, string partNbr)
        {
            var where = And("a.Main_Batch", "=", MainBatch) + And("a.Passive_Batch", "=", PassiveBatch) + And("a.Create_Date", ">=", bt) + And("a.Create_Date", "<=", et) + AndIn("c.workorder", workOrder);
            // A contains match on the main lot's material part number, after trimming; blank input
            // adds none.
            if (!string.IsNullOrWhiteSpace(partNbr)) where += " and c.part_nbr like " + Q("%" + partNbr.Trim() + "%");
            // pack_material_lot is joined on Main_Batch. A lot number with several material rows
            // repeats the log entry, and the work order and part filters act through that join.
            return @"select a.Username as username, b.nickname, convert(varchar(100), a.Create_Date, 120) as Create_Date, a.Main_Batch, a.Passive_Batch, a.Lot_Qty
from mes_main.dbo.MergeLot_Log a
left join mes_auth.dbo.df_user b on a.Username = b.username
left join mes_main.dbo.pack_material_lot c on a.Main_Batch = c.lot_nbr
where 1=1" + where + @"
order by a.Create_Date desc";
        }
    }
}
