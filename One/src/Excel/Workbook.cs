/*
 * Wraps an NPOI workbook behind a private constructor, so instances come only from Create, which
 * picks HSSFWorkbook for xls and XSSFWorkbook otherwise. CreateSheet and Write pass straight
 * through to the wrapped book, and ToBytes uses the ExcelExtensions helper.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.IO;

namespace One.Excel
{
    /// <summary>Excel 工作簿：xlsx（默认）或 xls。</summary>
    public sealed class Workbook
    {
        Workbook(IWorkbook book)
        {
            Book = book;
        }

        /// <summary>NPOI 的工作簿。</summary>
        public IWorkbook Book { get; private set; }

        /// <summary>创建空白工作簿。</summary>
        /// <param name="xls">创建 xls 格式；否则为 xlsx 格式。</param>
        public static Workbook Create(bool xls = false)
        {
            return new Workbook(xls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook());
        }

        /// <summary>添加工作表。</summary>
        public ISheet CreateSheet(string name) => Book.CreateSheet(name);

        /// <summary>写入流。</summary>
        public void Write(Stream stream) => Book.Write(stream);

        /// <summary>工作簿文件的字节。</summary>
        public byte[] ToBytes() => Book.ToBytes();
    }
}
