using System;
using System.IO;
using Apewer.Source;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One;
using One.Tables;

namespace Warehouse.WebApi
{
    public partial class LanguageController
    {
        /// <summary>
        /// 导入文本字典：第一张表的首行为标题（首列为文本编号，其余各列为语言代码，例如 en、vi），其下每行一个文本；
        /// 每个有译文的单元格替换该编号与语言的译文，然后重新加载字典。
        /// </summary>
        static void ImportDict(byte[] file, IDbClient mes)
        {
            if (file == null || file.Length < 1) throw new ArgumentException("没有上传字典文件。");
            OneLanguage.Initialize(mes);
            using (var stream = new MemoryStream(file))
            {
                var sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                var header = sheet.GetRow(sheet.FirstRowNum);
                if (header == null) return;
                for (var r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
                {
                    var row = sheet.GetRow(r);
                    if (row == null || !long.TryParse(Text(row.GetCell(0)), out var id)) continue;
                    for (var c = 1; c < header.LastCellNum; c++)
                    {
                        var code = Text(header.GetCell(c)).ToLowerInvariant();
                        var text = Text(row.GetCell(c));
                        if (code.Length < 1 || text.Length < 1) continue;
                        var delete = mes.Execute("delete from one_language where _id = @id and _code = @code", new System.Collections.Generic.Dictionary<string, object> { { "@id", id }, { "@code", code } });
                        if (!delete.Success) throw new SqlException(delete);
                        var error = mes.Insert(new LanguageString { Id = id, Code = code, Text = text });
                        if (!string.IsNullOrEmpty(error)) throw new Exception(error);
                    }
                }
            }
            OneLanguage.Load(mes, true);
        }

        static string Text(ICell cell)
        {
            if (cell == null) return "";
            if (cell.CellType == CellType.Numeric) return cell.NumericCellValue.ToString();
            return (cell.ToString() ?? "").Trim();
        }
    }
}
