/*
 * Reads the first sheet of an uploaded .xlsx file into WhOtherStockInEntry items, one per data
 * row. Row 0 is skipped as the header, and so is any row that is missing or has an empty first
 * cell. Columns are read by fixed index, so columns 1 and 9 to 15 are never read.
 */
using System.Collections.Generic;
using System.IO;
using Apewer;
using NPOI.XSSF.UserModel;

namespace One.Wms.Web
{
    public partial class WhDeliveryController
    {
        /// <summary>读取导入的其他入库组件（列同 WhOtherStockInDownload 的模板，第一行为表头）。</summary>
        List<WhOtherStockInEntry> GetWhOtherStockInExcel(byte[] data)
        {
            var list = new List<WhOtherStockInEntry>();
            using (var stream = new MemoryStream(data))
            {
                var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                // LastRowNum is the index of the last row, not a count, hence the <=. A sheet with
                // only a header yields an empty list.
                for (var i = 1; i <= sheet.LastRowNum; i++)
                {
                    var row = sheet.GetRow(i);
                    // A missing cell gives null rather than throwing. Present cells give their
                    // trimmed text.
                    string cell(int column) => row.GetCell(column)?.ToString().Trim();
                    // The row null check must come first, since cell reads from row.
                    if (row == null || cell(0).IsEmpty()) continue;
                    list.Add(new WhOtherStockInEntry
                    {
                        serial_nbr = cell(0),
                        pallet_nbr = cell(2),
                        product_code = cell(3),
                        exterior_grade = cell(4),
                        el_grade = cell(5),
                        final_grade = cell(6),
                        power_grade = cell(7).Int32(),
                        current_grade = cell(8),
                        mod_color = cell(16),
                    });
                }
            }
            return list;
        }
    }
}
