/*
 * Serves a container-consolidation (拼柜) report through two POST actions that take the same request
 * model: one returns the matching rows as data, and the other renders them into an .xls workbook
 * sent as a download. Both turn the newline-separated container and pallet inputs into one quoted,
 * comma-separated list each, with embedded single quotes doubled. They pass these lists, the time
 * range and the work order to QueryInfo on the shared LessCon instance. The export builds its
 * sheet in a fixed order: styles, column widths, header row, one row per query result, and then it
 * streams the workbook from memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Warehouse.DAL.LessContainerReport;
using One.MesReport;

namespace Warehouse.WebApi.NewFrame.WareHouse
{
    /// <summary>
    /// 拼柜信息查询
    /// </summary>
    [RoutePrefix("api/LessContainerReportNew")]
    public class LessContainerReportController : BaseController
    {
        /// <summary>
        /// The data-access object both actions share; QueryInfo is the only call made on it here.
        /// </summary>
        private LessContainerReportDal LessCon = new LessContainerReportDal();

        /// <summary>
        /// 条件查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>

        [Route("QueryInfoNew")]
        [HttpPost]
        public IHttpActionResult QueryInfoNew(LessContainerReportControllerModel model)
        {
            try
            {

                // Stays empty when no container numbers were given, and QueryInfo then receives
                // the empty string.
                string containers = "";
                if (!string.IsNullOrEmpty(model.ContainerNum))
                {
                    // Splits on CRLF or LF, trims each line and doubles single quotes, removes
                    // duplicates, then drops lines that were blank. For the lines C1, " c2 ", O'K
                    // and C1 this gives C1, c2, O''K. Trimming runs before Distinct, so values
                    // that differ only by surrounding spaces collapse into one.
                    List<string> containerList = model.ContainerNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    containers = string.Join("','", containerList);
                    // Quotes every item: the list above becomes 'C1','c2','O''K'. If every line
                    // was blank, the list is empty and the result is just two quote characters.
                    containers = "'" + containers + "'";

                }

                string pallets = "";
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    // Same normalization as the container list, applied to pallet numbers.
                    List<string> palletList = model.PalletNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    pallets = string.Join("','", palletList);
                    pallets = "'" + pallets + "'";

                }

                // The time range and work order are passed as received; only the two list fields
                // are preprocessed.
                var info = LessCon.QueryInfo(model.TestTimeBegin, model.TestTimeEnd, containers, pallets, model.WorkOrder);
                return Success(new { info }, false, false);

            }
            catch (Exception ex)
            {
                // Any exception, whether from list building or the query, goes to the base
                // controller's Failure instead of propagating.
                return Failure(ex);
            }
        }



        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("DownloadLessContainer")]
        public HttpResponseMessage DownloadPackOutReportGet(LessContainerReportControllerModel model)
        {
            try
            {
                // HSSFWorkbook writes the binary .xls format, which matches the file name set on
                // the response.
                var book = new HSSFWorkbook();
                book.CreateSheet("拼柜信息报表");
                // Two styles: header cells get a solid fill, bold 11-point Arial and thin borders;
                // data cells get thin borders only. Both are centered.
                var borderStylePlain = book.CreateCellStyle();
                var borderStyleHeader = book.CreateCellStyle();
                borderStyleHeader.FillForegroundColor = 57;
                borderStyleHeader.FillPattern = FillPattern.SolidForeground;
                HSSFFont fontHeader = (HSSFFont)book.CreateFont();
                fontHeader.FontHeightInPoints = 11;
                fontHeader.FontName = "Arial";
                fontHeader.IsBold = true;
                borderStyleHeader.SetFont(fontHeader);
                borderStyleHeader.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                borderStyleHeader.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                borderStyleHeader.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                borderStyleHeader.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

                borderStylePlain.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                borderStylePlain.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                borderStylePlain.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                borderStylePlain.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

                borderStylePlain.Alignment = HorizontalAlignment.Center;
                borderStyleHeader.Alignment = HorizontalAlignment.Center;

                ISheet sheet = null;
                // The sheet created just above is the only one, so index 0 is that sheet.
                sheet = book.GetSheetAt(0);

                IRow row = null;

                // The column order here must match the cell indexes 0 to 9 written for each data
                // row below.
                List<string> title = new List<string>()
                {
                    "柜号","托盘号","工单号","功率档", "电流档", "组件等级", "包装数量", "拼柜顺序", "拼柜时间", "柜号状态"
                };

                // Widths are in 1/256 of a character: the first column is 20 characters wide, and
                // the other nine get 5000 units, about 19.5 characters.
                sheet.SetColumnWidth(0, 20 * 256);
                for (int i = 1; i < title.Count; i++)
                {
                    sheet.SetColumnWidth(i, 10 * 500);
                }

                // On the new, empty sheet LastRowNum is 0, so the header goes on row 0.
                int count = sheet.LastRowNum;
                row = sheet.CreateRow(count);
                for (int i = 0; i < title.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(title[i]);
                    row.GetCell(i).CellStyle = borderStyleHeader;
                }


                // Same list building as QueryInfoNew, so the exported rows match what that action
                // returns for the same model.
                string containers = "";
                if (!string.IsNullOrEmpty(model.ContainerNum))
                {
                    List<string> containerList = model.ContainerNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    containers = string.Join("','", containerList);
                    containers = "'" + containers + "'";

                }

                string pallets = "";
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    List<string> palletList = model.PalletNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    pallets = string.Join("','", palletList);
                    pallets = "'" + pallets + "'";

                }

                // Rows are dynamic, so the member names read below (containerno, palletno and so
                // on) are resolved at run time, not checked at compile time.
                List<dynamic> info = LessCon.QueryInfo(model.TestTimeBegin, model.TestTimeEnd, containers, pallets, model.WorkOrder).ToList();

                foreach (var item in info)
                {
                    // LastRowNum + 1 appends after the header and earlier rows: the first data row
                    // is 1, the next is 2, and so on.
                    var rownum = sheet.LastRowNum + 1;
                    row = sheet.CreateRow(rownum);

                    // Every value goes through ToString, so every cell, including quantity, order
                    // and time, holds text formatted by that value's own ToString.
                    row.CreateCell(0).SetCellValue(item.containerno.ToString());
                    row.GetCell(0).CellStyle = borderStylePlain;

                    row.CreateCell(1).SetCellValue(item.palletno.ToString());
                    row.GetCell(1).CellStyle = borderStylePlain;

                    row.CreateCell(2).SetCellValue(item.workorder.ToString());
                    row.GetCell(2).CellStyle = borderStylePlain;

                    row.CreateCell(3).SetCellValue(item.power_grade.ToString());
                    row.GetCell(3).CellStyle = borderStylePlain;

                    row.CreateCell(4).SetCellValue(item.current_grade.ToString());
                    row.GetCell(4).CellStyle = borderStylePlain;

                    row.CreateCell(5).SetCellValue(item.final_grade.ToString());
                    row.GetCell(5).CellStyle = borderStylePlain;

                    row.CreateCell(6).SetCellValue(item.pallet_qty.ToString());
                    row.GetCell(6).CellStyle = borderStylePlain;

                    row.CreateCell(7).SetCellValue(item.subid.ToString());
                    row.GetCell(7).CellStyle = borderStylePlain;

                    row.CreateCell(8).SetCellValue(item.less_date.ToString());
                    row.GetCell(8).CellStyle = borderStylePlain;

                    row.CreateCell(9).SetCellValue(item.states.ToString());
                    row.GetCell(9).CellStyle = borderStylePlain;

                }

                MemoryStream ms = new MemoryStream();
                // The whole workbook is written into memory before any of the response is sent.
                book.Write(ms);
                ms.Flush();
                // Rewinding is required because StreamContent reads from the current position,
                // which after Write is the end; skipping it would send an empty file.
                ms.Position = 0;
                HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                // A generic binary type with an attachment disposition makes the browser download
                // the file under the given name.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "拼柜信息报表.xls"
                };
                return result;
            }
            catch (Exception)
            {

            }
            // Reached only after an exception was caught; this 500 response carries no body or
            // error detail.
            return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }


    }
}
