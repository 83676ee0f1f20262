/*
 * Serves a daily production-versus-packing report through two POST endpoints that run the same
 * query with the same five filter fields from the request model. One endpoint maps each returned
 * row to six string fields and wraps them in Success, or in Failure on an exception. The other
 * writes the same six fields under a header row into a single-sheet legacy .xls workbook and
 * streams it back as a file attachment. Both read rows dynamically by column name and substitute
 * "-" for null values, so the JSON and the spreadsheet show identical text for a given row.
 */
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    public class DayPackCompleteNewController : BaseController
    {
        /// <summary>
        /// One query object per controller instance, used by both actions; neither action keeps any
        /// other state between calls.
        /// </summary>
        DayPackCompleteDal DT = new DayPackCompleteDal();
        /// <summary>
        /// 查询显示
        /// </summary>
        [Route("api/DayPackCompleteNew/DayPackCompleteNew")]
        [HttpPost]
        public IHttpActionResult Repair(DayPackCompleteNewModel model)
        {
            try
            {
                // All five filters pass straight through from the model; how empty or null filters
                // are treated is decided inside the query call.
                var A = DT.DayPackComplete(model.WorkShop, model.WorkOrder, model.Sales, model.testTimeBegin, model.testTimeEnd);
                List<object> C = new List<object>();
                // Each row is read dynamically by column name (descriptions, workorder,
                // sale_order, number, pack, prop); a missing column throws at runtime and is
                // returned through Failure. A null column value falls back to "-".
                A.ForEach((dynamic r) => C.Add(new
                {
                    workshop = r.descriptions?.ToString() ?? "-",
                    workorder = r.workorder?.ToString() ?? "-",
                    sales = r.sale_order?.ToString() ?? "-",
                    number = r.number?.ToString() ?? "-",
                    pack = r.pack?.ToString() ?? "-",
                    prop = r.prop?.ToString() ?? "-"
                }));
                // The rows go under a Data property, so the client receives them as an array
                // inside the Success payload; an empty result gives an empty array, not an error.
                return Success(new
                {
                    Data = C
                });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }


        /// <summary>
        /// 批次报表
        /// </summary>
        [Route("api/DayPackCompleteNew/DayPackCompleteNewReportGet")]
        [HttpPost]
        public HttpResponseMessage DownloadBatchReportGet(DayPackCompleteNewModel model)
        {
            try
            {
                // HSSFWorkbook produces the binary .xls format, which matches the .xls file name
                // and octet-stream type set on the response.
                HSSFWorkbook workbook = new HSSFWorkbook();   // 创建工作簿对象 
                ISheet sheetRecord = workbook.CreateSheet("每日投产包装完成率报表");
                // style4 is for data cells (thin border, centered) and style5 for header cells,
                // which add a solid sea-green fill and bold 11-point Arial.
                ICellStyle style4 = workbook.CreateCellStyle();
                ICellStyle style5 = workbook.CreateCellStyle();
                style5.FillForegroundColor = HSSFColor.SeaGreen.Index;
                style5.FillPattern = FillPattern.SolidForeground;
                HSSFFont Font5 = (HSSFFont)workbook.CreateFont(); // 创建字体样式
                Font5.FontHeightInPoints = 11;//字号
                Font5.FontName = "Arial";
                Font5.IsBold = true;
                style5.SetFont(Font5);
                style5.BorderTop = BorderStyle.Thin;
                style5.BorderBottom = BorderStyle.Thin;
                style5.BorderLeft = BorderStyle.Thin;
                style5.BorderRight = BorderStyle.Thin;
                style4.BorderTop = BorderStyle.Thin;
                style4.BorderBottom = BorderStyle.Thin;
                style4.BorderLeft = BorderStyle.Thin;
                style4.BorderRight = BorderStyle.Thin;
                style4.Alignment = HorizontalAlignment.Center;
                style5.Alignment = HorizontalAlignment.Center;
                ISheet sheet1 = null;
                // The workbook holds only the sheet created above, so index 0 returns that same
                // sheet.
                sheet1 = workbook.GetSheetAt(0);
                IRow row1 = null;
                //表头
                List<string> tableheadername = new List<string>() {
                "车间","工单号","订单号","投产数量","包装数量","包装完成率"
                };
                // The loop starts at 1, so columns 1 to 5 get width 5000 (units of 1/256 of a
                // character, about 19 characters) while column 0 keeps the default width.
                for (int i = 1; i < tableheadername.Count; i++)
                {
                    sheet1.SetColumnWidth(i, 5000);
                }
                // On a sheet with no rows LastRowNum is 0, so the header lands on row 0.
                int number1 = sheet1.LastRowNum;
                row1 = sheet1.CreateRow(number1);
                for (int j = 0; j < tableheadername.Count; j++)
                {
                    row1.CreateCell(j).SetCellValue(tableheadername[j]);
                    row1.GetCell(j).CellStyle = style5;
                }

                //表数据
                var A = DT.DayPackComplete(model.WorkShop, model.WorkOrder, model.Sales, model.testTimeBegin, model.testTimeEnd);

                var tablerows = A.ToList();
                foreach (dynamic f in tablerows)
                {
                    // Each data row goes one below the last: after the header at row 0 the first
                    // record is row 1 and the next is row 2, keeping records in query order.
                    int number2 = sheet1.LastRowNum + 1;
                    row1 = sheet1.CreateRow(number2);

                    row1.CreateCell(0).SetCellValue(f.descriptions?.ToString() ?? "-");
                    row1.GetCell(0).CellStyle = style4;
                    row1.CreateCell(1).SetCellValue(f.workorder?.ToString() ?? "-");
                    row1.GetCell(1).CellStyle = style4;
                    row1.CreateCell(2).SetCellValue(f.sale_order?.ToString() ?? "-");
                    row1.GetCell(2).CellStyle = style4;
                    // Quantities and the rate are written as text via ToString, so these
                    // spreadsheet cells hold strings, not numbers.
                    row1.CreateCell(3).SetCellValue(f.number?.ToString() ?? "-");
                    row1.GetCell(3).CellStyle = style4;
                    row1.CreateCell(4).SetCellValue(f.pack?.ToString() ?? "-");
                    row1.GetCell(4).CellStyle = style4;
                    row1.CreateCell(5).SetCellValue(f.prop?.ToString() ?? "-");
                    row1.GetCell(5).CellStyle = style4;
                }
                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                // The position is reset to 0 after writing so StreamContent reads the workbook
                // from its start; left at the end, the response body would be empty.
                ms.Position = 0;
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Content = new StreamContent(ms);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // The attachment disposition with a file name makes browsers save the response as
                // a download rather than display it.
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "每日投产包装完成率报表.xls"
                };
                return response;
            }
            catch (Exception)
            {

            }
            // Any failure, in the query or in building the workbook, ends here as 500 with no body
            // and no error detail, unlike the query endpoint which returns Failure(ex).
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);

        }
    }
}
