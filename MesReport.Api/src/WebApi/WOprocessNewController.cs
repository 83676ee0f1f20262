/*
 * Looks up a work order's per-site records through one shared data-access object and returns them
 * either as JSON or as a downloadable .xls sheet. QueryInfoNew maps each record to a compact
 * anonymous object inside a try/catch that turns exceptions into a Failure result.
 * DownloadPackOutReportGet builds an NPOI workbook in memory: it sets up styles, writes a header
 * row, appends one row per record, then streams the bytes back as an attachment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.AspNetBridge;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    public partial class WOFinsihStatusNewController : BaseController
    {
    }
    /// <summary>
    /// 在线工单查询
    /// </summary>
    [RoutePrefix("api/WOprocessNew")]
    public class WOprocessNewController : BaseController
    {
        /// <summary>
        /// One instance per controller object, shared by both actions; each action passes only
        /// model.WorkOrder to QueryInfo.
        /// </summary>
        global::Warehouse.DAL.WOprocess.WOprocess wop = new global::Warehouse.DAL.WOprocess.WOprocess();
        /// <summary>
        /// 根据工单查询对应的资料并返回页面指定数据数据（新）
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("QueryInfoNew"), HttpPost]
        public IHttpActionResult QueryInfoNew(WOprocessModel model)
        {
            try
            {
                var r = wop.QueryInfo(model.WorkOrder);
                var rlist = new List<object>();
                r.ForEach(x =>
                {

                    // Keys a to e keep the JSON small, so the page must read them positionally: a
                    // is site, b is process_code, c is module, d is areas and e is wo. Null fields
                    // become "-", so a column never comes back empty.
                    rlist.Add(new { a = (x.site ?? "-"), b = (x.process_code ?? "-"), c = (x.module ?? "-"), d = (x.areas ?? "-"), e = x.wo ?? "-" });
                }
                );
                return Success(new { retdata = rlist }, false);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }

        }
        /// <summary>
        /// 导出报表
        /// </summary>
        /// <returns></returns>
        [Route("WOprocessReportGet"), HttpPost]
        public Apewer.AspNetBridge.HttpResponseMessage DownloadPackOutReportGet(WOprocessModel model)
        {
            NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook;
            hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sheetTab = hssfworkbook.CreateSheet("工单各站点在制报表");//创建sheet表    
            var cellStyle = hssfworkbook.CreateCellStyle();
            var cellHeaderStyle = hssfworkbook.CreateCellStyle();
            // The fill colour only shows because FillPattern is set to SolidForeground on the next
            // line; without that pattern the background stays blank.
            cellHeaderStyle.FillForegroundColor = 57;
            cellHeaderStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            var headerFont = (hssfworkbook.CreateFont() as NPOI.HSSF.UserModel.HSSFFont);
            headerFont.FontHeightInPoints = 11;
            headerFont.FontName = "Arial";
            headerFont.IsBold = true;
            cellHeaderStyle.SetFont(headerFont);

            cellHeaderStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            cellHeaderStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            cellHeaderStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            cellHeaderStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            cellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            cellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellHeaderStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

            NPOI.SS.UserModel.ISheet sheet = null;
            // The workbook holds only the sheet created above, so index 0 returns that same sheet.
            sheet = hssfworkbook.GetSheetAt(0);

            NPOI.SS.UserModel.IRow rowitem = null;
            List<String> titles = new List<string> { "站点", "未过站数量", "车间", "工单" };
            // Widths are in 1/256 of a character, so column 0 is 20 characters wide and the other
            // three columns get 5000 units, about 19.5 characters.
            sheet.SetColumnWidth(0, 20 * 256);
            for (int i = 1; i < titles.Count; i++)
            {

                sheet.SetColumnWidth(i, 5000);
            }
            // On a new empty sheet LastRowNum is 0, so the header is written to row 0.
            int rowindex = sheet.LastRowNum;
            rowitem = sheet.CreateRow(rowindex);
            for (int t = 0; t < titles.Count; t++)
            {
                rowitem.CreateCell(t).SetCellValue(titles[t]);
                rowitem.GetCell(t).CellStyle = cellHeaderStyle;
            }
            // The query is not wrapped in try/catch here, so any exception propagates instead of
            // going through Failure.
            var r = wop.QueryInfo(model.WorkOrder).ToList();
            r.ForEach(item =>
            {
                // Each record is appended after the current last row: the first goes to row 1, the
                // second to row 2, and so on.
                var index = sheet.LastRowNum + 1;
                rowitem = sheet.CreateRow(index);
                rowitem.CreateCell(0).SetCellValue(item.site);
                rowitem.GetCell(0).CellStyle = cellStyle;
                // Columns are filled with site, module, areas and wo in that order; process_code
                // is not written to the sheet.
                rowitem.CreateCell(1).SetCellValue(item.module);
                rowitem.GetCell(1).CellStyle = cellStyle;
                rowitem.CreateCell(2).SetCellValue(item.areas);
                rowitem.GetCell(2).CellStyle = cellStyle;
                rowitem.CreateCell(3).SetCellValue(item.wo);
                rowitem.GetCell(3).CellStyle = cellStyle;
            }
            );
            // The whole workbook is serialized into memory before the response is built, so its
            // size is bounded only by the number of records returned.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            hssfworkbook.Write(ms);
            ms.Flush();
            ms.Position = 0;//设置文件流初始位置。使其从0开始读取，否则导出excel文件会打不开。       
            Apewer.AspNetBridge.HttpResponseMessage result = new Apewer.AspNetBridge.HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new Apewer.AspNetBridge.StreamContent(ms);
            // The octet-stream type together with the attachment disposition makes the browser
            // save the .xls file rather than display it.
            result.Content.Headers.ContentType = new Apewer.AspNetBridge.MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new Apewer.AspNetBridge.ContentDispositionHeaderValue("attachment")
            {
                FileName = "工单各站点在制报表.xls"
            };
            return result;
        }
    }
}
