/*
 * Serves two POST endpoints under api/PQ that look up records for a set of serial numbers and
 * return the same twenty fields, either as JSON or as an Excel download. Both turn the
 * newline-separated SerialNum text into one quoted, comma-separated list and pass it to
 * pq.QueryData. An empty SerialNum sends an empty string instead. The JSON endpoint turns each
 * field into a string and puts a placeholder where a field is null. The export endpoint builds a
 * one-sheet .xls workbook with NPOI, writes a styled header row followed by one row per record,
 * and streams the file back as an attachment.
 */
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.WebApi.Model;
using Warehouse.DAL;
using System.IO;
using Warehouse.DAL.Report;
using One.MesReport;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/PQ")]
    public class PackQuestionController : BaseController
    {
        /// <summary>
        /// Static, so it is built once for the type and shared by every controller instance and
        /// request.
        /// </summary>
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());
        /// <summary>
        /// Each controller instance creates its own PQ. Both endpoints query only through it.
        /// </summary>
        private PQ pq = new PQ();

        #region 查询包装组件问题
        /// <summary>
        /// 查询包装组件问题
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("QueryPQInfoNew")]
        public IHttpActionResult QueryPQInfoNew(PQModel model)
        {
            // Any exception in parsing, querying or mapping is turned into a Failure(ex) response
            // rather than thrown to the caller.
            try
            {
                // Stays empty when SerialNum is null or empty, and that empty string is what
                // QueryData receives.
                string wherejson = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var serial = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Trimming comes before the empty check, so lines holding only whitespace are
                    // dropped. Single quotes are doubled. Example: "A1\r\nB'2\n\nA1" splits to A1,
                    // B'2, A1, then becomes A1, B''2 after escaping and Distinct.
                    var listss = serial.Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    wherejson = string.Join("','", listss);
                    // Continuing the example, the join gives A1','B''2 and wrapping it gives
                    // 'A1','B''2'.
                    wherejson = "'" + wherejson + "'";
                }
                var list = pq.QueryData(wherejson);
                var wrq = new List<object>();
                // A null field becomes a placeholder instead of null in the output. isc, pmax and
                // error_msg use "_" and every other field uses "-".
                list.ForEach((x) => {
                    wrq.Add(new {
                        serial_nbr = ((object)x.serial_nbr)?.ToString() ?? "-",
                        voc = ((object)x.voc)?.ToString() ?? "-",
                        isc = ((object)x.isc)?.ToString() ?? "_",
                        pmax = ((object)x.pmax)?.ToString() ?? "_",
                        vpm = ((object)x.vpm)?.ToString() ?? "-",
                        ipm = ((object)x.ipm)?.ToString() ?? "-",
                        ff = ((object)x.ff)?.ToString() ?? "-",
                        wks_visit_date = ((object)x.wks_visit_date)?.ToString() ?? "-",
                        return_value = ((object)x.return_value)?.ToString() ?? "-",
                        error_msg = ((object)x.error_msg)?.ToString() ?? "_",
                        exterior_grade = ((object)x.exterior_grade)?.ToString() ?? "-",
                        el_grade = ((object)x.el_grade)?.ToString() ?? "-",
                        final_grade = ((object)x.final_grade)?.ToString() ?? "-",
                        serial_status = ((object)x.serial_status)?.ToString() ?? "-",
                        process_code_desc = ((object)x.process_code_desc)?.ToString() ?? "-",
                        defect_position = ((object)x.defect_position)?.ToString() ?? "-",
                        defect_type_desc = ((object)x.defect_type_desc)?.ToString() ?? "-",
                        remark = ((object)x.remark)?.ToString() ?? "-",
                        nickname = ((object)x.nickname)?.ToString() ?? "-",
                        create_date = ((object)x.create_date)?.ToString() ?? "-"
                    });
                });
                // The rows are wrapped in an object under the key items.
                return Success(new { items = wrq});
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
        #endregion
        #region 导出包装组件问题报表
        /// <summary>
        /// The export uses the same filter rules as QueryPQInfoNew. Its columns follow headlist, in
        /// the same order as the JSON fields.
        /// </summary>
        [HttpPost]
        [Route("PQReportGetExcel")]
        public HttpResponseMessage DownloadPQReportGetExcel(PQModel model)
        {
            try
            {
                // HSSFWorkbook writes the binary .xls format, which matches the .xls file name
                // sent back.
                HSSFWorkbook book = new HSSFWorkbook();
                ISheet sheetOne = book.CreateSheet("包装组件问题报表");

                // cellStyle is used for data cells and cellStyle2 for the header row.
                var cellStyle = book.CreateCellStyle();
                var cellStyle2 = book.CreateCellStyle();

                // Solid fill with the indexed foreground colour set above, used only by header
                // cells.
                cellStyle2.FillForegroundColor = 57;
                cellStyle2.FillPattern = FillPattern.SolidForeground;

                HSSFFont Hfont = (HSSFFont)book.CreateFont();//创建字体
                Hfont.FontHeightInPoints = 11;
                Hfont.FontName = "Arial";
                Hfont.IsBold = true;
                cellStyle2.SetFont(Hfont);
                cellStyle2.BorderTop = BorderStyle.Thin;
                cellStyle2.BorderBottom = BorderStyle.Thin;
                cellStyle2.BorderLeft = BorderStyle.Thin;
                cellStyle2.BorderRight = BorderStyle.Thin;
                cellStyle.BorderTop = BorderStyle.Thin;
                cellStyle.BorderBottom = BorderStyle.Thin;
                cellStyle.BorderLeft = BorderStyle.Thin;
                cellStyle.BorderRight = BorderStyle.Thin;
                cellStyle.Alignment = HorizontalAlignment.Center;
                cellStyle2.Alignment = HorizontalAlignment.Center;
                // Sheet index 0 is the one just created, since the workbook holds only that sheet.
                ISheet sheet = null;
                sheet = book.GetSheetAt(0);
                IRow dataRow = null;
                var headlist = new List<string> {
                    "组件序列号",
                    "VOC",
                    "ISC",
                    "Pmax",
                    "VPM",
                    "IPM",
                    "FF",
                    "测试日期",
                    "分档垛位",
                    "分档错误信息",
                    "外观等级",
                    "EL等级",
                    "最终等级",
                    "组件状态",
                    "不良站点",
                    "不良位置",
                    "不良类型",
                    "不良描述",
                    "扣留人",
                    "扣留时间",
                };
                // NPOI column widths are in 1/256 of a character, so 20 * 256 makes the first
                // column 20 characters wide. The others use 20 * 250 = 5000 units, a little
                // narrower.
                sheet.SetColumnWidth(0, 20 * 256);
                for (int j = 1; j < headlist.Count; j++)
                {
                    sheet.SetColumnWidth(j, 20 * 250);
                }
                // On the fresh sheet LastRowNum is 0, so the header goes in the first row.
                var lastRowNum2 = sheet.LastRowNum;
                dataRow = sheet.CreateRow(lastRowNum2);
                for (int a = 0; a < headlist.Count; a++)
                {
                    dataRow.CreateCell(a).SetCellValue(headlist[a]);
                    dataRow.GetCell(a).CellStyle = cellStyle2;
                }
                var wherejson = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var serial = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var listss = serial.Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    wherejson = string.Join("','", listss);
                    wherejson = "'" + wherejson + "'";
                    // SerialNum is replaced with the quoted, escaped form after building.
                    model.SerialNum = wherejson;
                }
                var sumlist = pq.QueryData(wherejson);

                // Each record goes one row below the current last row: header at row 0, first
                // record at row 1, and so on.
                foreach (var item in sumlist.ToList())
                {
                    int i = sheet.LastRowNum + 1;
                    dataRow = sheet.CreateRow(i);
                    // Convert.ToString returns an empty string for null, so null fields become
                    // blank cells, unlike the "-" and "_" placeholders in the JSON endpoint.
                    dataRow.CreateCell(0).SetCellValue(Convert.ToString((object)item.serial_nbr));
                    dataRow.GetCell(0).CellStyle = cellStyle;
                    dataRow.CreateCell(1).SetCellValue(Convert.ToString((object)item.voc));
                    dataRow.GetCell(1).CellStyle = cellStyle;
                    dataRow.CreateCell(2).SetCellValue(Convert.ToString((object)item.isc));
                    dataRow.GetCell(2).CellStyle = cellStyle;
                    dataRow.CreateCell(3).SetCellValue(Convert.ToString((object)item.pmax));
                    dataRow.GetCell(3).CellStyle = cellStyle;
                    dataRow.CreateCell(4).SetCellValue(Convert.ToString((object)item.vpm));
                    dataRow.GetCell(4).CellStyle = cellStyle;
                    dataRow.CreateCell(5).SetCellValue(Convert.ToString((object)item.ipm));
                    dataRow.GetCell(5).CellStyle = cellStyle;
                    dataRow.CreateCell(6).SetCellValue(Convert.ToString((object)item.ff));
                    dataRow.GetCell(6).CellStyle = cellStyle;
                    dataRow.CreateCell(7).SetCellValue(Convert.ToString((object)item.wks_visit_date));
                    dataRow.GetCell(7).CellStyle = cellStyle;
                    dataRow.CreateCell(8).SetCellValue(Convert.ToString((object)item.return_value));
                    dataRow.GetCell(8).CellStyle = cellStyle;
                    dataRow.CreateCell(9).SetCellValue(Convert.ToString((object)item.error_msg));
                    dataRow.GetCell(9).CellStyle = cellStyle;
                    dataRow.CreateCell(10).SetCellValue(Convert.ToString((object)item.exterior_grade));
                    dataRow.GetCell(10).CellStyle = cellStyle;
                    dataRow.CreateCell(11).SetCellValue(Convert.ToString((object)item.el_grade));
                    dataRow.GetCell(11).CellStyle = cellStyle;
                    dataRow.CreateCell(12).SetCellValue(Convert.ToString((object)item.final_grade));
                    dataRow.GetCell(12).CellStyle = cellStyle;
                    dataRow.CreateCell(13).SetCellValue(Convert.ToString((object)item.serial_status));
                    dataRow.GetCell(13).CellStyle = cellStyle;
                    dataRow.CreateCell(14).SetCellValue(Convert.ToString((object)item.process_code_desc));
                    dataRow.GetCell(14).CellStyle = cellStyle;
                    dataRow.CreateCell(15).SetCellValue(Convert.ToString((object)item.defect_position));
                    dataRow.GetCell(15).CellStyle = cellStyle;
                    dataRow.CreateCell(16).SetCellValue(Convert.ToString((object)item.defect_type_desc));
                    dataRow.GetCell(16).CellStyle = cellStyle;
                    dataRow.CreateCell(17).SetCellValue(Convert.ToString((object)item.remark));
                    dataRow.GetCell(17).CellStyle = cellStyle;
                    dataRow.CreateCell(18).SetCellValue(Convert.ToString((object)item.nickname));
                    dataRow.GetCell(18).CellStyle = cellStyle;
                    dataRow.CreateCell(19).SetCellValue(Convert.ToString((object)item.create_date));
                    dataRow.GetCell(19).CellStyle = cellStyle;
                }
                //向response写入excel  
                var ms = new MemoryStream();
                // The whole workbook is written to memory before the response is built. The stream
                // is left open because StreamContent reads from it later.
                book.Write(ms);
                ms.Flush();
                // Rewinding is required: without it StreamContent would start reading at the end
                // and send an empty body.
                ms.Position = 0;
                HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                // The generic binary type and the attachment disposition make the client save the
                // body as a file named as below.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "包装组件问题.xls"
                };
                return result;
            }
            catch (Exception)
            {
                
            }
            // Reached only when the try block threw. The exception is discarded and a 500 with no
            // body is returned.
            return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }
        #endregion
    }
}
