using System.Collections.Generic;
using NPOI.XSSF.UserModel;
using One;

namespace Warehouse.WebApi
{
    public partial class UtilityController
    {
        /// <summary>
        /// 把表格的各行（每行为各单元格的文本）写入一张工作表，返回 XLSX 文件。
        /// </summary>
        static byte[] GenerateExcel(List<string[]> rows)
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            // A null row is written as an empty array. The as object[] cast succeeds for string[]
            // through array covariance.
            foreach (var row in rows) sheet.AddCells((row ?? new string[0]) as object[]);
            return book.ToBytes();
        }
    }
}
