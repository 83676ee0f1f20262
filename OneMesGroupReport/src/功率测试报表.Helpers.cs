/*
 * Helpers for the power test report: one matches a Pmaxs record against a dynamic row on seven
 * grouping fields, and the other writes the summary and detail row lists into an xlsx workbook
 * returned as bytes.
 */
using System.Collections.Generic;
using Apewer;
using One;
using One.MesGroup;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesReport;

namespace One.MesGroup.Report
{
    public partial class 功率测试报表 : TemplateBase
    {

        private static bool IsSameGroup(Pmaxs x, dynamic item)
        {
            // A match needs all seven fields to be equal, and with dynamic each comparison is
            // bound at runtime.
            return x.factoryname == item.factoryname
                && x.areaname == item.areaname
                && x.linename == item.linename
                && x.prd_code == item.prd_code
                && x.cell_supname == item.cell_supname
                && x.cell_eff == item.cell_eff
                && x.cell_uop == item.cell_uop;
        }

        /// <summary>
        /// 生成报表文件：汇总（collectList）和按日期的明细（list）各占一个工作表，列为查询结果的各列。
        /// </summary>
        private byte[] GenerateXlsx(List<ObjectSet> list, List<ObjectSet> collectList, List<PowerGrades> grades)
        {
            var workbook = new XSSFWorkbook();
            // The summary sheet is created before the detail sheet, which sets their order in the
            // workbook.
            foreach (var (title, rows) in new[] { ("汇总", collectList), ("明细", list) })
            {
                var sheet = workbook.CreateSheet(title);
                // An empty list still leaves its sheet in the workbook, just with no header or
                // rows.
                if (rows.Count < 1) continue;
                // Column names come only from the first row, and every later row is read by those
                // keys in that order.
                var fields = new List<string>(rows[0].Origin().Keys);
                sheet.AddReportHead(fields.ToArray());
                foreach (var row in rows) sheet.AddCells(fields.ConvertAll(x => row[x]).ToArray());
            }
            return workbook.ToBytes();
        }

    }
}
