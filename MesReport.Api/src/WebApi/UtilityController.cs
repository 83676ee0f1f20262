/*
 * Turns a posted CSV body into an XLSX download. The raw body is decoded as UTF-8 and split into
 * rows of cells by ParseCSV and ParseRowOfCsv. The rows go to GenerateExcel, and the bytes are
 * returned with the xlsx content type. CombineToCSV works in the other direction, building CSV
 * text from rows of strings.
 */
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/utility")]
    public partial class UtilityController : BaseController
    {
        const string ContentTypeXlsx = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        /// <summary>
        /// 将 CSV 转换为 XLSX 文件。
        /// </summary>
        [HttpPost, Route("GenXlsxByCsv")]
        public IHttpActionResult GenXlsxByCsv()
        {

            var body = Request.PostData;


            var bytes = GenerateExcel(ParseCSV(Encoding.UTF8.GetString(body)));
            return Bytes(bytes, ContentTypeXlsx);
        }





        static List<string[]> ParseCSV(string text)
        {
            if (string.IsNullOrEmpty(text)) return new List<string[]>();
            // Each "\r" becomes "\n" and doubled newlines collapse, so "\r\n" acts as one
            // separator. Any blank rows left over parse to empty arrays and are dropped by the
            // check below.
            var rows = text.Replace("\r", "\n").Replace("\n\n", "\n").Split('\n');
            var result = new List<string[]>();
            foreach (var item in rows)
            {
                var row = ParseRowOfCsv(item);
                if (row.Length > 0) result.Add(row);
            }
            return result;
        }

        static string[] ParseRowOfCsv(string text)
        {
            const char SEPARATOR = ',';
            const char QUOTE = '"';
            if (string.IsNullOrEmpty(text)) return new string[0];
            if (String.IsNullOrEmpty(text.Trim())) return new string[0];
            var cells = new List<string>();
            // concating is true while inside a quoted field, where commas are kept as text.
            var concating = false;
            var valueBuilder = "";
            for (var i = 0; i < text.Length; i++)
            {
                var chr = text[i];
                switch (chr)
                {
                    case QUOTE:
                        // Inside quotes, a doubled quote adds one literal quote and skips the
                        // second one. For example, """" parses to a single ".
                        if (concating && i + 1 < text.Length && text[i + 1] == QUOTE) { valueBuilder += chr; i++; continue; }
                        // An opening quote discards anything gathered earlier in the cell, so
                        // ab"cd" yields cd.
                        if (concating == false) valueBuilder = "";
                        concating = !concating;
                        continue;
                    case SEPARATOR:
                        if (concating)
                        {
                            valueBuilder += chr;
                            continue;
                        }
                        // A comma outside quotes ends the cell, and its value is trimmed.
                        cells.Add(valueBuilder.Trim());
                        valueBuilder = "";
                        continue;
                    default:
                        valueBuilder += chr;
                        continue;
                }
            }
            // The final cell is added only when it is non-empty, so "a,b," yields two cells, not
            // three.
            if (!String.IsNullOrEmpty(valueBuilder))
            {
                cells.Add(valueBuilder.Trim());
            }
            return cells.ToArray();
        }

        /// <summary>
        /// 根据列表生成 CSV 文本。
        /// </summary>
        /// <param name="table">行的集合。每行中的项代表每列的数据。</param>
        static string CombineToCSV(System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<string>> table)
        {
            // A null table gives an empty string. Null rows are skipped and null cells become
            // empty.
            if (table == null) return "";
            var rows = new List<string>();
            foreach (var row in table)
            {
                if (row == null) continue;
                var cells = new List<string>();
                foreach (var item in row)
                {
                    var cell = item ?? "";
                    if (!String.IsNullOrEmpty(cell))
                    {
                        // A cell containing a quote or a comma is wrapped in quotes, with any
                        // inner quotes backslash-escaped. For example, a"b becomes "a\"b".
                        if (cell.Contains("\"") || cell.Contains(","))
                        {
                            cell = cell.Replace("\"", "\\\"");
                            cell = "\"" + cell + "\"";
                        }
                    }
                    cells.Add(cell);
                }
                rows.Add(string.Join(",", cells));
            }
            // Rows are joined with "\n" only, with no trailing newline.
            return string.Join("\n", rows);
        }
    }
}
