using NPOI.XSSF.UserModel;

namespace One.Excel
{
    /// <summary>
    /// 报表的 Excel 文档。
    /// </summary>
    public static class ReportExcel
    {
        /// <summary>
        /// 在第一个工作表（没有时新建）的末尾添加表头行。
        /// </summary>
        /// <param name="xlsx">当前表格文档对象。</param>
        /// <param name="head">各列标题。</param>
        public static void AddHead(XSSFWorkbook xlsx, string[] head)
        {
            var sheet = xlsx.NumberOfSheets < 1 ? xlsx.CreateSheet() : xlsx.GetSheetAt(0);
            sheet.AddReportHead(head);
        }
    }
}
