/*
 * Appends rows to NPOI sheets and turns a workbook into bytes. AddReportHead and the params
 * overload of AddCells both funnel into the AddCells overload with an explicit style. That
 * overload picks the next row index and writes each value according to its type.
 */
using NPOI.SS.UserModel;
using System;
using System.IO;

namespace One
{
    /// <summary>NPOI 工作表和工作簿的扩展方法。</summary>
    public static class ExcelExtensions
    {
        /// <summary>在工作表末尾添加表头行。</summary>
        public static IRow AddReportHead(this ISheet sheet, params string[] heads)
        {
            return AddCells(sheet, heads, null);
        }

        /// <summary>在工作表末尾添加一行，依次写入各值；最后一值是 ICellStyle 时，它是各单元格的样式。</summary>
        public static IRow AddCells(this ISheet sheet, params object[] values)
        {
            // values[..^1] drops the trailing style, so AddCells(sheet, "a", 1, style) writes two
            // cells, both styled. A style in any other position is written as text through
            // ToString.
            if (values != null && values.Length > 0 && values[values.Length - 1] is ICellStyle style) return AddCells(sheet, values[..^1], style);
            return AddCells(sheet, values, null);
        }

        /// <summary>在工作表末尾添加一行，依次写入各值，并设置单元格样式。</summary>
        public static IRow AddCells(this ISheet sheet, object[] values, ICellStyle style)
        {
            if (sheet == null) throw new ArgumentNullException(nameof(sheet));
            // An empty sheet starts at row 0; otherwise the new row goes after LastRowNum, so rows
            // 0 to 4 give row 5.
            var row = sheet.CreateRow(sheet.PhysicalNumberOfRows < 1 ? 0 : sheet.LastRowNum + 1);
            if (values == null) return row;
            for (var i = 0; i < values.Length; i++)
            {
                var cell = row.CreateCell(i);
                var value = values[i];
                // Numeric types become double cells so they stay numbers in Excel. DateTime is
                // written as text in yyyy-MM-dd HH:mm:ss form, and null leaves the cell blank but
                // still styled.
                if (value is byte || value is short || value is int || value is long || value is float || value is double || value is decimal)
                    cell.SetCellValue(Convert.ToDouble(value));
                else if (value != null)
                    cell.SetCellValue(value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss") : value.ToString());
                if (style != null) cell.CellStyle = style;
            }
            return row;
        }

        /// <summary>工作簿文件的字节。</summary>
        public static byte[] ToBytes(this IWorkbook book)
        {
            if (book == null) throw new ArgumentNullException(nameof(book));
            using (var memory = new MemoryStream())
            {
                // The true argument tells NPOI to leave the stream open, so ToArray can still read
                // it.
                book.Write(memory, true);
                return memory.ToArray();
            }
        }
    }
}
