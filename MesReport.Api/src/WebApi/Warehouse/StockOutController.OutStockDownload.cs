/*
 * Builds a one-sheet .xls report of return-to-stock records in memory and sends it as a file
 * download. The POST body supplies a pallet number and two dates, which are passed to DT.Storage.
 * Each record returned becomes one row of five text cells under a bold, green-filled header row.
 * The finished workbook is written to a memory stream, rewound and attached to a 200 response, and
 * any exception yields a bare 500 instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.Warehouse
{
    public partial class StockOutController : BaseController
    {

        /// <summary>
        /// 下载退库报表
        /// </summary>
        /// <returns></returns>
        [Apewer.AspNetBridge.Route("api/StockOut/OutStockGet")]
        [Apewer.AspNetBridge.HttpPost]
        public HttpResponseMessage DownloadOutStockGetGet(OutReportModel model)
        {
            // Any failure, including a null model or a null field hit by ToString, is traced and
            // falls through to 500 Internal Server Error.
            try
            {

                #region Excle格式设置   
                // This is an old-format HSSF workbook, which matches the .xls file name sent
                // below, and the sheet fetched by index 0 further down is the one created here.
                HSSFWorkbook workbook = new HSSFWorkbook();
                workbook.CreateSheet("退库报表");
                // Both styles are created once and shared by every cell rather than made per cell,
                // so the workbook's style table stays the same size however many rows are written.
                ICellStyle cellContentStyle = workbook.CreateCellStyle();
                ICellStyle headerStyle = workbook.CreateCellStyle();
                headerStyle.FillForegroundColor = HSSFColor.SeaGreen.Index;
                headerStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                HSSFFont headerFont = (HSSFFont)workbook.CreateFont();
                headerFont.FontHeightInPoints = 11d;
                headerFont.FontName = "Arial";
                headerFont.IsBold = true;
                headerStyle.SetFont(headerFont);
                headerStyle.BorderTop = BorderStyle.Thin;
                headerStyle.BorderBottom = BorderStyle.Thin;
                headerStyle.BorderLeft = BorderStyle.Thin;
                headerStyle.BorderRight = BorderStyle.Thin;
                cellContentStyle.BorderTop = BorderStyle.Thin;
                cellContentStyle.BorderBottom = BorderStyle.Thin;
                cellContentStyle.BorderLeft = BorderStyle.Thin;
                cellContentStyle.BorderRight = BorderStyle.Thin;
                cellContentStyle.Alignment = HorizontalAlignment.Center;
                headerStyle.Alignment = HorizontalAlignment.Center;
                ISheet sheet = null;
                sheet = workbook.GetSheetAt(0);
                IRow dataRow = null;
                List<string> rowTitleList = new List<string>()
                {
                    "序号",
                    "托盘号",
                    "退库时间",
                    "退库原因",
                    "机台号"
                };
                // Widths are in 1/256ths of a character, so 5000 gives each of the five columns
                // about 19 characters.
                for (int j = 0; j < rowTitleList.Count; j++) sheet.SetColumnWidth(j, 5000);
                // On a fresh sheet LastRowNum is 0, so the header lands on row 0.
                var rowIndex = sheet.LastRowNum;
                //创建一个表头
                dataRow = sheet.CreateRow(rowIndex);
                for (int j = 0; j < rowTitleList.Count; j++)
                {
                    dataRow.CreateCell(j).SetCellValue(rowTitleList[j]);
                    dataRow.GetCell(j).CellStyle = headerStyle;
                }
                // The filter values come straight from the request body, with model.inboundDate
                // and model.outboundDate passed in that order.
                var ListData = DT.Storage(model.palletnbr, model.inboundDate, model.outboundDate);
                foreach (var model1 in ListData.ToList())
                {
                    // Each record goes one row below the last row written: the header is at 0, the
                    // first record at 1, the second at 2. An empty result leaves a sheet with only
                    // the header.
                    rowIndex = sheet.LastRowNum + 1;
                    dataRow = sheet.CreateRow(rowIndex);
                    // Cell indexes here must follow the order of rowTitleList, since nothing ties
                    // them together. Every value is stored as text through ToString, so numbers
                    // and dates arrive in the sheet as strings.
                    dataRow.CreateCell(0).SetCellValue(model1.id.ToString());
                    dataRow.GetCell(0).CellStyle = cellContentStyle;
                    dataRow.CreateCell(1).SetCellValue(model1.pallet_nbr.ToString());
                    dataRow.GetCell(1).CellStyle = cellContentStyle;

                    dataRow.CreateCell(2).SetCellValue(model1.outboundDate.ToString());
                    dataRow.GetCell(2).CellStyle = cellContentStyle;

                    dataRow.CreateCell(3).SetCellValue(model1.outboundReason.ToString());
                    dataRow.GetCell(3).CellStyle = cellContentStyle;
                    dataRow.CreateCell(4).SetCellValue(model1.wks_id.ToString());
                    dataRow.GetCell(4).CellStyle = cellContentStyle;

                }
                #endregion
                #region 导出文件
                var ms = new System.IO.MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                // The stream is rewound after the write. Without this, StreamContent would start
                // reading at the end and send an empty body.
                ms.Position = 0;
                var response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Content = new StreamContent(ms);
                // The generic binary type and the attachment disposition make clients save the
                // file under the given name rather than display it.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "退库报表.xls"
                };
                return response;
                #endregion
            }
            catch (Exception ex)
            { System.Diagnostics.Trace.TraceError(ex.ToString()); }
            // This line is reached only after the catch, and the error response carries no body or
            // detail.
            return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }
    }
}
