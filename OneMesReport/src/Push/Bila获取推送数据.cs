/*
 * Produces a daily count of modules per power gear, renders it as HTML or as an Excel workbook,
 * and supplies the mail recipients for it. The query method's list feeds either renderer
 * unchanged, and contacts come from a separate report database. Both accessors are created with
 * each instance, and Dispose releases Main.
 */
using Apewer;
using One.Excel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace One.MesReport.Push
{
    public class Bila获取推送数据 : IDisposable
    {
        /// <summary>
        /// Main serves the gear query; Report serves only the contact lookup.
        /// </summary>
        private One.OneAccessor Main = One.OneDaos.MesMain();
        private One.OneAccessor Report = One.OneDaos.MesReport();


        public void Dispose()
        {
            Main.Dispose();
        }

        /// <summary>
        /// The window runs from yesterday 08:00 to today 08:00. Only each serial's newest IV record
        /// in it counts (ROW_NUMBER by serial, newest first, row 1). That record is traced to its
        /// work order and matched to the gear whose range holds pmax, with Min inclusive and Max
        /// exclusive. Serials without a matching gear are dropped.
        /// </summary>
        public List<车间功率分布> 获取车间功率分布数据()
        {
            var result = new List<车间功率分布>();
            var sql = $@"select cast(d.Gear as int) power_grade,count(a.serial_nbr) number FROM 
            (select * from (
                SELECT ROW_NUMBER() OVER (PARTITION BY serial_nbr ORDER BY wks_visit_date desc) AS row_num, * from [mes_level2_iface].[dbo].[iv] where wks_visit_date >= '{DateTime.Today.AddDays(-1).AddHours(8)}' and wks_visit_date < '{DateTime.Today.AddHours(8)}'
                ) temp
            where temp.ROW_NUM=1 
            ) a
            left join mes_main.dbo.assembly_status b on a.serial_nbr=b.serial_nbr
            left join mes_main.dbo.wo_mfg c on b.workorder = c.workorder
            left join mes_main.dbo.NormalGear d on d.[Type] = 'NormalPowerGear' and d.WorkOrder = c.workorder and d.Min <= a.pmax and d.Max > a.pmax
            where d.Gear is not null
            group by d.Gear";
            Logger.Write(this, "车间功率分布sql", sql);
            return Main.Query<车间功率分布>(sql).ToList();
        }

        public class 车间功率分布 { public int power_grade { get; set; } public int number { get; set; } }

        /// <summary>
        /// A null or empty list yields a bare empty table without the html wrapper.
        /// </summary>
        public string GenHtml(List<车间功率分布> result)
        {
            string esc(string @as)
            {
                if (string.IsNullOrEmpty(@as))
                    return string.Empty;
                return @as.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
            }
            if (result == null || result.Count == 0)
                return "<table></table>";
            var html = new StringBuilder();
            html.Append("<html><table border=\"1\" cellpadding=\"4\" cellspacing=\"0\" style=\"margin-top: 10px\">\n");
            html.Append("<thead><tr style=\"background-color: #e5e5e5\">");
            // Each distinct grade, in ascending order, becomes one column; the query groups by
            // gear, so each grade has one row.
            var powerGrades = result.Select(x => x.power_grade).Distinct().OrderBy(x => x).ToList();
            html.Append("<th>efficiency</th>");
            foreach (var grade in powerGrades)
            {
                html.Append($"<th>grade_{grade}W</th>");
            }
            html.Append("<th>total</th>");
            html.Append("<th>over_540W</th>");
            html.Append("</tr></thead>\n");
            html.Append("<tbody>\n");
            // total counts only grades strictly above 540 and fills the over_540W column, while
            // sum counts all grades and fills the total column. Example: 535→20 and 545→30 give
            // sum 50 and total 30, percentages of 40.00% and 60.00%, and over_540W of 60.00%.
            int total = result.Where(x => x.power_grade > 540).Sum(x => x.number);
            int sum = result.Sum(x => x.number);
            html.Append("<tr>");
            html.Append("<td>quantity</td>");
            foreach (var grade in powerGrades)
            {
                var item = result.FirstOrDefault(x => x.power_grade == grade);
                int quantity = item?.number ?? 0;
                html.AppendFormat("<td>{0}</td>", esc(Convert.ToString(quantity)));
            }
            html.Append($"<td>{sum}</td>");
            html.Append($"<td>{total}</td>");
            html.Append("</tr>\n");
            html.Append("<tr>");
            html.Append("<td>proportion</td>");
            foreach (var grade in powerGrades)
            {
                var item = result.FirstOrDefault(x => x.power_grade == grade);
                var proportion = sum > 0 ? ((double)(item?.number ?? 0) / sum * 100) : 0;
                html.AppendFormat("<td>{0}</td>", esc(proportion.ToString("F2") + "%"));
            }
            // A blank cell under the total column keeps the percentage row aligned with the
            // header.
            html.Append("<td></td>");
            var totalProportion = sum > 0 ? (double)total / sum * 100 : 0;
            html.Append("<td>" + totalProportion.ToString("F2") + "%</td>");
            html.Append("</tr>\n");
            html.Append("</tbody>\n");
            html.Append("</table></html>");
            return html.ToString();
        }

        /// <summary>
        /// Writes one sheet: a header row, then one row per item in list order; a null list throws.
        /// </summary>
        public byte[] GenXlsx(List<车间功率分布> result)
        {

            Workbook wb = Workbook.Create(false);
            ISheet worksheet = wb.CreateSheet("生产在制明细");

            worksheet.AddReportHead(
              "效率档", "数量");
            foreach (车间功率分布 item in result)
            {
                worksheet.AddCells(new object[] { item.power_grade, item.number });
            }
            return wb.ToBytes();
        }

        public class workorders { public string workorder { get; set; } }

        /// <summary>
        /// Returns address and nick of each email_contact row with _flag = 1.
        /// </summary>
        public List<email_contact> EmailContact()
        {
            var result = new List<email_contact>();
            var sql = @"select address,nick from email_contact where _flag = 1";
            return Report.Query<email_contact>(sql).ToList();
        }

        public class email_contact { public string address { get; set; } public string nick { get; set; } }
    }
}
