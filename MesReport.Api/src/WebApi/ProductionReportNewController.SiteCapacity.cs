/*
 * Three POST endpoints of the production report controller. The site capacity endpoint takes the
 * rows from DT.GetSiteCapacityReport and builds a one-sheet legacy .xls workbook in memory with a
 * styled header row and bordered data rows. It streams the workbook back as a file download. The
 * two repair detail endpoints pass their model to matching DT calls and wrap the result with
 * Success, or the exception with Failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.AspNetBridge;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using One;
using Warehouse.WebApi;
using Warehouse.DAL.Report;
using One.MesReport;
using One.MesReport.Web;
namespace Warehouse.WebApi
{
    public partial class ProductionReportNewController : BaseController
    {
        #region 站点产能报表
        /// <summary>
        /// 站点产能报表下载
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns> 
        [HttpPost, Route("api/ProductionReportNew/getSiteCapacityExcel")]
        public HttpResponseMessage DownloadSiteCapacity(SiteCapacityModel mode)
        {
            try
            {
                #region 生成excel
                // HSSFWorkbook writes the binary .xls format, which matches the file name given in
                // the response header.
                var workbook = new HSSFWorkbook();
                var sheet = workbook.CreateSheet("站点产能报表");
                // Two styles are shared by every cell: style for data cells, and headerStyle,
                // which adds a solid sea-green fill and a bold 11-point Arial font.
                var style = workbook.CreateCellStyle();
                var headerStyle = workbook.CreateCellStyle();
                headerStyle.FillForegroundColor = HSSFColor.SeaGreen.Index;
                headerStyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont font = (HSSFFont)workbook.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;
                headerStyle.SetFont(font);

                headerStyle.BorderTop = BorderStyle.Thin;
                headerStyle.BorderBottom = BorderStyle.Thin; ;
                headerStyle.BorderLeft = BorderStyle.Thin;
                headerStyle.BorderRight = BorderStyle.Thin;

                style.BorderTop = BorderStyle.Thin;
                style.BorderBottom = BorderStyle.Thin; ;
                style.BorderLeft = BorderStyle.Thin;
                style.BorderRight = BorderStyle.Thin;

                style.Alignment = HorizontalAlignment.Center;
                headerStyle.Alignment = HorizontalAlignment.Center;


                ISheet excelSheets = null;
                // The workbook holds only the sheet created above, so index 0 returns that same
                // sheet.
                excelSheets = workbook.GetSheetAt(0);

                IRow row = null;

                List<string> header = new List<string>();
                // A non-empty ProcessCode adds the machine column, giving four columns instead of
                // three. The data loop later uses header.Count > 3 to choose the matching cell
                // layout, so the two must stay in step.
                if (!string.IsNullOrEmpty(mode.ProcessCode))
                {
                    header = new List<string> { "车间", "站点", "机台号", "产能" };
                }
                else
                {
                    header = new List<string> { "车间", "站点", "产能" };
                }



                // Widths are in 1/256 of a character, so 5120 is 20 characters for the workshop
                // column and 5000 is about 19.5 for each of the others.
                excelSheets.SetColumnWidth(0, 5120);
                for (var i = 1; i < header.Count; i++)
                {
                    excelSheets.SetColumnWidth(i, 5000);
                }

                // On a freshly created sheet LastRowNum is 0, so the header goes into row 0.
                int rowIndex = excelSheets.LastRowNum;
                row = excelSheets.CreateRow(rowIndex);
                for (var i = 0; i < header.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(header[i]);
                    row.GetCell(i).CellStyle = headerStyle;
                }

                foreach (var item in DT.GetSiteCapacityReport(mode).ToList())
                {
                    // Each row is appended after the current last row. With the header at 0, data
                    // rows become 1, 2, 3 and so on.
                    rowIndex = excelSheets.LastRowNum + 1;
                    row = excelSheets.CreateRow(rowIndex);
                    row.CreateCell(0).SetCellValue(DT.dynamicToString(item.areaName.ToString()));
                    row.GetCell(0).CellStyle = style;

                    row.CreateCell(1).SetCellValue(DT.dynamicToString(item.descriptions.ToString()));
                    row.GetCell(1).CellStyle = style;

                    // With four columns the machine id fills column 2 and capacity moves to column
                    // 3. With three columns capacity sits in column 2.
                    if (header.Count > 3)
                    {
                        row.CreateCell(2).SetCellValue(DT.dynamicToString(item.wks_id.ToString()));
                        row.GetCell(2).CellStyle = style;

                        // qty is passed to dynamicToString directly, while the text fields call
                        // ToString first.
                        row.CreateCell(3).SetCellValue(DT.dynamicToString(item.qty));
                        row.GetCell(3).CellStyle = style;
                    }
                    else
                    {
                        row.CreateCell(2).SetCellValue(DT.dynamicToString(item.qty));
                        row.GetCell(2).CellStyle = style;
                    }

                }

                // The stream is left open because StreamContent reads from it when the response is
                // sent.
                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                // Write leaves the position at the end of the stream. Without rewinding to 0, the
                // response body would be empty.
                ms.Position = 0;
                var result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                // The octet-stream type and the attachment disposition make the client save the
                // body as 站点产能报表.xls rather than display it.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "站点产能报表.xls" };
                #endregion
                return result;
            }
            catch (Exception ex)
            {
                var error = new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
                // The exception message is returned as a UTF-8 plain-text body.
                error.Content = new StreamContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(ex.Message)));
                error.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                return error;
            }
            // Any exception while building or writing the workbook is answered above with a 500
            // response that carries the error message.
            return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent);
        }
        #endregion

        #region 维修明细
        /// <summary>
        /// 质量维修明细
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("api/ProductionReportNew/getRepairDetailZR")]
        public IHttpActionResult getRepairDetailZR(RepairDetailModel model)
        {

            try
            {
                // The model is passed through unchanged, and whatever DT.getRepairDetailZR returns
                // is wrapped by Success.
                var Result = DT.getRepairDetailZR(model);
                return Success(Result);
            }
            catch (Exception ex)
            {
                // Any exception from the query is turned into the controller's Failure result
                // instead of propagating.
                return Failure(ex);
            }
        }


        /// <summary>
        /// 汽维修明细
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("api/ProductionReportNew/getRepairDetailQW")]
        public IHttpActionResult getRepairDetailQW(RepairDetailModel model)
        {

            try
            {
                // Same pattern as the ZR endpoint, using the QW query on the same
                // RepairDetailModel.
                var Result = DT.getRepairDetailQW(model);
                return Success(Result);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
        #endregion

    }

}
