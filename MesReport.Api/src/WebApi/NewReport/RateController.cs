/*
 * Builds a CTM yield report as a legacy binary .xls workbook and returns it as a file download
 * over HTTP POST. The request filters go to the data layer, which returns one dynamic record per
 * row and, through a ref list, the names of extra band columns. The method styles a header row of
 * eight fixed titles followed by those band names, writes one styled row per record, then streams
 * the workbook back. Any exception is logged and turned into a bare 500 response.
 */
using System;
using System.IO;
using Apewer;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System.Net;
using Warehouse.Models.ReportModel;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace Warehouse.WebApi.NewReport
{
    /// <summary>
    /// Controller whose single action turns rate-report data into a downloadable spreadsheet.
    /// </summary>
    public class RateController : BaseController
    {
        /// <summary>
        /// Each controller instance creates its own data-access object for the report queries.
        /// </summary>
        private global::Warehouse.DAL.Report.RateDal _rate = new global::Warehouse.DAL.Report.RateDal();

        /// <summary>
        /// Passes each filter field of the request straight to GetCTMData in a fixed order; the
        /// whole workbook is built in memory before anything is sent.
        /// </summary>
        [HttpPost]
        [Route("api/rate/getCTMLNdownLoad")]//电池片入库电池片良率报表导出
        public HttpResponseMessage DownloadCTMReport(CTMRequest model)
        {
            try
            {
                var excelBook = new HSSFWorkbook(); //创建项目
                excelBook.CreateSheet("入库报表");//创建sheet表
                // cellStyle is used for data cells and cellStyletitle for the header; below, both
                // get thin borders on all four sides and centered text.
                ICellStyle cellStyle = excelBook.CreateCellStyle();//创建格式
                ICellStyle cellStyletitle = excelBook.CreateCellStyle();//创建格式
                cellStyletitle.FillForegroundColor = HSSFColor.SeaGreen.Index;//单元格内背景颜色                                                                                 
                // Excel shows a fill colour only when a fill pattern is set, so SolidForeground is
                // what makes the sea-green header background visible.
                cellStyletitle.FillPattern = FillPattern.SolidForeground;
                HSSFFont ObjFont = (HSSFFont)excelBook.CreateFont();
                ObjFont.FontHeightInPoints = 11;//字体大小
                ObjFont.FontName = "Arial";//字体
                ObjFont.IsBold = true;
                cellStyletitle.SetFont(ObjFont);
                cellStyletitle.BorderTop = BorderStyle.Thin;
                cellStyletitle.BorderBottom = BorderStyle.Thin;
                cellStyletitle.BorderLeft = BorderStyle.Thin;
                cellStyletitle.BorderRight = BorderStyle.Thin;
                cellStyle.BorderTop = BorderStyle.Thin;
                cellStyle.BorderBottom = BorderStyle.Thin;
                cellStyle.BorderLeft = BorderStyle.Thin;
                cellStyle.BorderRight = BorderStyle.Thin;
                cellStyle.Alignment = HorizontalAlignment.Center;
                cellStyletitle.Alignment = HorizontalAlignment.Center;
                ISheet sheet1 = null;
                // The sheet created above is the only one, so index 0 is that sheet.
                sheet1 = excelBook.GetSheetAt(0);
                IRow row;
                var title = new List<string>() {
"电池片功率(W)",
"电池片转换效率",
"理论功率(W)",
"测试平均功率(W)",
"统计数量（PCS）",
"CTM平均值",
"功率档分布百分比",
"总体占比" };
                List<string> resultAdd = new List<string>();
                // resultAdd is passed by ref; what it holds after the call decides both the extra
                // header titles and the dictionary keys read for each row, in that order.
                List<dynamic> resultAll = _rate.GetCTMData(model.workshop, model.time, model.crystal, model.plateType, model.manufactor, model.orderType, model.floorNum, model.ceilNum, ref resultAdd);
                List<List<object>> result = new List<List<object>>();
                foreach (var item in resultAll)
                {
                    List<object> temp = new List<object>();
                    foreach (PropertyInfo pi in item.GetType().GetProperties())
                    {
                        MethodInfo mi = pi.GetGetMethod();
                        if (mi != null)
                        {
                            temp.Add(mi.Invoke(item, null));
                        }
                    }
                    result.Add(temp);
                }
                // Union keeps the first occurrence of each string, so a band name that repeats, or
                // matches a fixed title, appears only once in the header.
                title = title.Union(resultAdd).ToList();  //表头拼接
                for (int i = 0; i < title.Count; i++)
                {
                    // Widths are in 1/256 of a character, so 5000 gives every header column about
                    // 19.5 characters.
                    sheet1.SetColumnWidth(i, 5000);
                }
                // On an empty sheet LastRowNum is 0, so the header lands in row 0 and each data
                // row below takes LastRowNum + 1, that is 1, 2, 3 and so on; with no records the
                // file holds only the header.
                var Rowindex = sheet1.LastRowNum;
                row = sheet1.CreateRow(Rowindex); //创建一行作为表头
                for (int i = 0; i < title.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(title[i]);
                    row.GetCell(i).CellStyle = cellStyletitle;
                }
                foreach (var batch_id in resultAll.ToList())
                {
                    int rowindex = sheet1.LastRowNum + 1;
                    row = sheet1.CreateRow(rowindex);//创建新的一行
                    // The members are bound at run time. If a record lacks a member, a
                    // RuntimeBinderException is thrown. If a value is null, ToString throws
                    // NullReferenceException. Either one ends in the catch and the 500 response,
                    // so one bad record loses the whole file.
                    row.CreateCell(0).SetCellValue(batch_id.cell_power.ToString());
                    row.GetCell(0).CellStyle = cellStyle;
                    row.CreateCell(1).SetCellValue(batch_id.cell_efficiency.ToString());
                    row.GetCell(1).CellStyle = cellStyle;
                    row.CreateCell(2).SetCellValue(batch_id.theoretical_power.ToString());
                    row.GetCell(2).CellStyle = cellStyle;
                    row.CreateCell(3).SetCellValue(batch_id.test_average_power.ToString());
                    row.GetCell(3).CellStyle = cellStyle;
                    row.CreateCell(4).SetCellValue(batch_id.quantity.ToString());
                    row.GetCell(4).CellStyle = cellStyle;
                    row.CreateCell(5).SetCellValue(batch_id.ctmAverage.ToString());
                    row.GetCell(5).CellStyle = cellStyle;
                    row.CreateCell(6).SetCellValue(batch_id.weightPercent.ToString());
                    row.GetCell(6).CellStyle = cellStyle;
                    // The band counts follow the eight fixed headers; band "300-305" is column _300_305.
                    for (int i = 0; i < resultAdd.Count; i++)
                    {
                        // The cast needs each record to implement IDictionary<string, object>; a
                        // record that doesn't throws InvalidCastException, and a missing band key
                        // throws KeyNotFoundException, both ending in the 500 response.
                        row.CreateCell(8 + i).SetCellValue(((IDictionary<string, object>)batch_id)["_" + resultAdd[i].Replace("-", "_")].ToString());
                        row.GetCell(8 + i).CellStyle = cellStyle;
                    }
                }

                var ms = new MemoryStream();
                excelBook.Write(ms);
                ms.Flush();
                // Writing leaves the position at the end; rewinding to 0 lets StreamContent send
                // the bytes from the start instead of an empty body.
                ms.Position = 0;
                var result1 = new HttpResponseMessage(HttpStatusCode.OK);
                result1.Content = new StreamContent(ms);
                // The generic binary type with an attachment disposition makes browsers save the
                // response as a file rather than display it.
                result1.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result1.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "入库报表.xls"
                };
                return result1;
            }
            catch (Exception e)
            {
                // The full exception text is logged under the controller's class name, since the
                // client receives none of it.
                Logger.Write(GetType().Name, e.ToString());
            }
            // This line is reached only when the try block throws. The caller then gets an error
            // status with no body.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }
}
