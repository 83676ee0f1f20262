/*
 * Loads output rows, defect counts and work-order gears for one factory, then writes derived
 * totals and rates into each row as text.
 */
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    public sealed partial class 每日每班产量报表
    {
        /// <summary>
        /// 按条件查询各基地的 QEL 首次过站产量，每行补上：功率档位（工单的 NormalPowerGear 档位）、机台过站总数（wks_nbr）、
        /// 全部机台的过站总数（qel_nbr）、机台的不良数、合格数与不良率。
        /// </summary>
        string CalviVex() => this.Standard<Condition, ProductionDailyReportModel>(x => x.Profile, (db, x, f) =>
        {
            var rows = ProductionDailyReportComponent(db, x);
            var unqualified = ProductionDailyReportunqualifiedComponent(db, x);
            var grades = ProductionDailyReportGradeComponent(db, x);
            // qel sums every row, so each row gets the same overall total; a null count adds as 0.
            var qel = rows.Sum(r => r.all_count ?? 0);
            foreach (var row in rows)
            {
                // A machine's total sums all rows that share its wks_id, so every row of one
                // machine carries the same total.
                var wks = rows.Where(r => r.wks_id == row.wks_id).Sum(r => r.all_count ?? 0);
                var bad = unqualified.Where(u => u.wks_id == row.wks_id).Sum(u => u.num ?? 0);
                row.factory_alias = f.Alias;
                // The distinct gears of the row's work order are comma-joined, giving an empty
                // string when none match.
                row.powerGrade = string.Join(",", grades.Where(g => g.WorkOrder == row.workorder).Select(g => g.Gear).Distinct());
                row.wks_nbr = wks.ToString();
                row.qel_nbr = qel.ToString();
                row.unqualified_nbr = bad.ToString();
                row.qualified_nbr = (wks - bad).ToString();
                // With wks 200 and bad 5, this gives 5×100.0/200 = "2.50%"; a zero total gives
                // "0.00%" instead of dividing by zero.
                row.unqualified_rate = wks == 0 ? "0.00%" : (bad * 100.0 / wks).ToString("0.00") + "%";
            }
            return rows;
        });
    }
}
