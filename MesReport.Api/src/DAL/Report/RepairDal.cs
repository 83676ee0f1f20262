/*
 * Builds repair report rows for the MES reporting API by running SQL against mesModel and shaping
 * the results. Most methods get their SQL text from SelvaNor.DAL.ReportDal, run it with no
 * parameter dictionary, and return the dynamic rows. The RepairNew overloads and RepairNewTN also
 * add a defect_cell_qty count to each row. RepairForDc writes its own parameterised query and
 * groups the rows into per-area, per-line repair-rate totals plus a list of repaired serials. Each
 * method opens and disposes its own mesModel, so no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelvaNor;
using SelvaNor.DAL;


namespace Warehouse.DAL.Report
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of calls.
    /// </summary>
    public class RepairDal
    {
        /// <summary>
        /// Passes the four filters straight to ReportDal.RepairSql and returns the rows without
        /// changing them.
        /// </summary>
        public List<dynamic> Repair(string bt, string et, string sale_order, string workorder )
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal rd = new SelvaNor.DAL.ReportDal();
                string sql = rd.RepairSql(bt, et, sale_order, workorder);
                return db.DynamicListFromSql(sql, null).ToList();

            }
        }
        public List<dynamic> RepairNew(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation,string serialNum)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal rd = new SelvaNor.DAL.ReportDal();
                // The final null goes to the argument slot that the ten-argument overload fills
                // with defect filters, so this overload applies no defect-group filter.
                string sql = rd.RepairNewSql(bt, et, sale_order, workorder,defect,workshop,workstation,serialNum, null);
                List<dynamic> data = db.DynamicListFromSql(sql, null);
                foreach(var item in data)
                {
                    // A null or empty defect_position counts as zero defective cells, so Split is
                    // never called on null.
                    if (string.IsNullOrEmpty(item.defect_position))
                    {
                        item.defect_cell_qty = 0;
                    }
                    else
                    {
                        // Each comma-separated entry counts as one cell, so "A1,B2,C3" gives 3. An
                        // empty entry still counts, so "A1," gives 2.
                        var codeItems = item.defect_position.Split(',');
                        item.defect_cell_qty=codeItems.Length;
                    }
                }
                // ToList makes a new list but keeps the same row objects, so the rows carry the
                // defect_cell_qty values set above.
                return data.ToList();

            }
        }
        /// <summary>
        /// 返修（新）：按不良大类（列表）与不良小类（逗号分隔）筛选，其余同上。
        /// </summary>
        public List<dynamic> RepairNew(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation, string serialNum, List<string> selectDefectGroup, string selectDefectType)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal rd = new SelvaNor.DAL.ReportDal();
                // Same flow as the overload above, but the defect group list and the defect type
                // string are passed on to build the filter.
                string sql = rd.RepairNewSql(bt, et, sale_order, workorder, defect, workshop, workstation, serialNum, selectDefectGroup, selectDefectType);
                List<dynamic> data = db.DynamicListFromSql(sql, null);
                // Same cell count as the other overload, written on one line: empty gives 0,
                // otherwise the number of comma-separated entries.
                foreach (var item in data) item.defect_cell_qty = string.IsNullOrEmpty(item.defect_position) ? 0 : item.defect_position.Split(',').Length;
                return data.ToList();
            }
        }

        /// <summary>
        /// 维修率统计：时段内过 EL（QEL、HEL）的组件按车间、线别汇总，不良数，与返修（QC 的 MEND 记录）次数为 0、1、2、3 与更多的组件数和占比；
        /// SerialDetail 为有返修的组件及其返修次数。
        /// </summary>
        public One.MesReport.Web.RepairDcResponseResult RepairForDc(One.MesReport.Web.RepairDcRequest request)
        {
            var ps = new Dictionary<string, object>();
            // The area, line and time filters apply to the EL rows inside the subquery before
            // grouping. Only matching passes decide which serials appear and which workstation is
            // chosen for each.
            var where = ps.And("c.area_code", "=", "area", request?.Area) + ps.And("c.line_id", "=", "line", request?.Line)
                + ps.And("el.wks_visit_date", ">=", "bt", request?.StartTime) + ps.And("el.wks_visit_date", "<=", "et", request?.EndTime);
            // Each serial appears once. Its area and line come from its highest wks_id among the
            // filtered passes. times counts all of its MEND qc_visit rows, and defect checks for
            // any defect row, both with no time limit.
            var sql = @"select isnull(a.descriptions, c.area_code) as area_name, isnull(l.descriptions, c.line_id) as line_name, x.serial_nbr, isnull(m.times, 0) as times,
  case when exists (select 1 from mes_main.dbo.defects d where d.serial_nbr = x.serial_nbr) then 1 else 0 end as defect
from (select el.serial_nbr, max(el.wks_id) as wks_id from mes_level2_iface.dbo.el el left join mes_main.dbo.config_workstation c on c.wks_id = el.wks_id
    where el.process_code in ('QEL', 'HEL')" + where + @" group by el.serial_nbr) x
left join mes_main.dbo.config_workstation c on c.wks_id = x.wks_id
left join mes_main.dbo.df_areas a on a.area_code = c.area_code
left join mes_main.dbo.df_lines l on l.line_id = c.line_id and l.area_code = c.area_code
left join (select serial_nbr, count(*) as times from mes_main.dbo.qc_visit where wks_id = 'MEND' group by serial_nbr) m on m.serial_nbr = x.serial_nbr
order by area_name, line_name, x.serial_nbr";
            using (var db = new mesModel())
            {
                // ps carries the values the filter fragments refer to, unlike the ReportDal-based
                // methods, which pass null.
                var rows = db.DynamicListFromSql(sql, ps);
                // If the total is zero the result is "0.00%" rather than a division by zero. For
                // example, count 1 of 4 gives "25.00%".
                string Percent(double count, double all) => all > 0 ? (count * 100 / all).ToString("0.00") + "%" : "0.00%";
                var result = new One.MesReport.Web.RepairDcResponseResult { RepairDcResponse = new List<One.MesReport.Web.RepairDcResponse>(), SerialDetail = new List<object>() };
                // The group key uses the display names. Two lines with the same resolved names are
                // therefore merged into one result row.
                foreach (var group in rows.GroupBy(x => new { area = (string)Convert.ToString(x.area_name), line = (string)Convert.ToString(x.line_name) }))
                {
                    var times = group.Select(x => Convert.ToInt64(x.times)).ToList();
                    // all is the number of distinct serials in the group, and every percentage
                    // below is measured against it.
                    double all = times.Count;
                    var item = new One.MesReport.Web.RepairDcResponse
                    {
                        AreaName = group.Key.area, LineName = group.Key.line, PassCount = all, DefectCount = group.Count(x => Convert.ToInt64(x.defect) > 0),
                        ThroughQty = times.Count(x => x == 0), OnceRepairQty = times.Count(x => x == 1), SecondRepairQty = times.Count(x => x == 2),
                        ThirdRepairQty = times.Count(x => x == 3), MoreRepairQty = times.Count(x => x > 3)
                    };
                    // The five buckets (0, 1, 2, 3, more than 3 repairs) split the whole group, so
                    // their quantities add up to PassCount.
                    item.ThroughPercent = Percent(item.ThroughQty, all);
                    item.OncePercent = Percent(item.OnceRepairQty, all);
                    item.SecondPercent = Percent(item.SecondRepairQty, all);
                    item.ThirdPercent = Percent(item.ThirdRepairQty, all);
                    item.MorePercent = Percent(item.MoreRepairQty, all);
                    result.RepairDcResponse.Add(item);
                }
                // Lists every repaired serial from all groups, in the SQL order (area, line,
                // serial).
                foreach (var row in rows.Where(x => Convert.ToInt64(x.times) > 0)) result.SerialDetail.Add(new { serial_nbr = (string)row.serial_nbr, areaName = Convert.ToString(row.area_name), lineName = Convert.ToString(row.line_name), times = Convert.ToInt64(row.times) });
                return result;
            }
        }

        public List<dynamic> RepairNewTN(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation, string serialNum, List<string> selectDefects)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal rd = new SelvaNor.DAL.ReportDal();
                // Works like RepairNew, but builds its SQL with RepairNewSqlTN and a single
                // selectDefects list. It then adds the same defect_cell_qty count.
                string sql = rd.RepairNewSqlTN(bt, et, sale_order, workorder, defect, workshop, workstation, serialNum,selectDefects);
                List<dynamic> data = db.DynamicListFromSql(sql, null);
                foreach (var item in data)
                {
                    if (string.IsNullOrEmpty(item.defect_position))
                    {
                        item.defect_cell_qty = 0;
                    }
                    else
                    {
                        var codeItems = item.defect_position.Split(',');
                        item.defect_cell_qty = codeItems.Length;
                    }
                }
                return data.ToList();

            }
        }
        public List<dynamic> RepairZXNew(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal rd = new SelvaNor.DAL.ReportDal();
                // Takes no serial-number or defect-category filters and adds no defect_cell_qty.
                // The rows come back exactly as RepairNewZXSql's query returns them.
                string sql = rd.RepairNewZXSql(bt, et, sale_order, workorder, defect, workshop, workstation);
                return db.DynamicListFromSql(sql, null).ToList();

            }
        }
    }
}
