/*
 * Builds an Excel 97-2003 (.xls) report of inbound warehouse records and returns it as a file
 * download from a POST endpoint. It creates one sheet, two shared cell styles and a header row
 * from a fixed list of nine labels. It then adds one data row per record that DT.GetWarehouseIn
 * returns for the request model's filters. The finished workbook is written to a memory stream,
 * which becomes the response body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One;
using One.MesReport;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.Warehouse
{
    public partial class StockOutController : BaseController
    {
        /// <summary>
        /// 下载入库报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/StockOut/WarehouseInGet")]
        [HttpPost]
        public HttpResponseMessage DownloadWarehouseInGet(WarehouseInModel model)
        {
            try
            {
                //实例化Workbook对象
                IWorkbook workbook = new HSSFWorkbook();

                //创建sheet对象
                string sheetName = "入库报表";
                workbook.CreateSheet(sheetName);

                //普通样式
                ICellStyle general = workbook.CreateCellStyle();  //创建样式对象

                //表头样式
                ICellStyle headStyle = workbook.CreateCellStyle(); //创建样式对象
                // SolidForeground fill is what makes the foreground colour visible; with no fill
                // pattern the colour is not drawn.
                headStyle.FillForegroundColor = HSSFColor.SeaGreen.Index;//背景颜色              
                headStyle.FillPattern = FillPattern.SolidForeground;//背景方式

                //表头字体样式
                HSSFFont headfont = (HSSFFont)workbook.CreateFont();//创建字体样式对象
                headfont.FontHeightInPoints = (double)11;//字体大小
                headfont.FontName = "Arial";//字体样式
                headfont.IsBold = true;//是否加粗              
                // The font and both styles are created once and shared by every cell, so the
                // workbook's style and font counts stay fixed however many rows are written.
                headStyle.SetFont(headfont);//将字体1-样式作用到表头样式

                //表头样式-边框
                headStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                headStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                headStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                headStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                //普通样式-边框
                general.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                general.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                general.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                general.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;


                //普通样式-居中
                general.Alignment = HorizontalAlignment.Center;
                //表头样式-居中
                headStyle.Alignment = HorizontalAlignment.Center;

                ISheet sheet = null;
                // A new workbook holds only the sheet created above, so index 0 is that sheet.
                sheet = workbook.GetSheetAt(0);

                IRow row = null;

                List<string> cells = new List<string>() { "序号", "序列号", "包装顺序", "工单号", "功率档位", "电流档位", "组件颜色", "最终等级", "包装日期" };

                for (int i = 0; i < cells.Count; i++)
                {
                    // Widths are in 1/256ths of a character, so 5000 gives each of the nine
                    // columns about 19.5 characters.
                    sheet.SetColumnWidth(i, 5000);
                }
                // On a sheet with no rows LastRowNum is 0, so the header lands in row 0.
                var rowIndex = sheet.LastRowNum;
                row = sheet.CreateRow(rowIndex);
                for (int i = 0; i < cells.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(cells[i]);
                    row.GetCell(i).CellStyle = headStyle;
                }
                // Every field below is read dynamically and converted with ToString, so a record
                // with a null column throws and the whole request falls through to the error
                // response.
                List<dynamic> list = DT.GetWarehouseIn(model.workorder, model.source_desc, model.palletno, model.inboundDate, model.outboundDate).ToList();
                // An empty result still yields a valid file that contains only the header row.
                foreach (var item in list)
                {
                    // Each record goes one row below the current last row: the first at 0 + 1 = 1,
                    // the next at 2, and so on.
                    var rowIndex1 = sheet.LastRowNum + 1;
                    row = sheet.CreateRow(rowIndex1);


                    // Cell indices must stay in the same order as the header labels. Every value
                    // is passed as a string, so ids, grades and dates are stored as text cells.
                    row.CreateCell(0).SetCellValue(item.id.ToString());
                    row.GetCell(0).CellStyle = general;
                    row.CreateCell(1).SetCellValue(item.serial_nbr.ToString());
                    row.GetCell(1).CellStyle = general;
                    row.CreateCell(2).SetCellValue(item.pack_seq.ToString());
                    row.GetCell(2).CellStyle = general;
                    row.CreateCell(3).SetCellValue(item.workorder.ToString());
                    row.GetCell(3).CellStyle = general;
                    row.CreateCell(4).SetCellValue(item.power_grade.ToString());
                    row.GetCell(4).CellStyle = general;
                    row.CreateCell(5).SetCellValue(item.current_grade.ToString());
                    row.GetCell(5).CellStyle = general;
                    row.CreateCell(6).SetCellValue(item.Module_Color.ToString());
                    row.GetCell(6).CellStyle = general;
                    row.CreateCell(7).SetCellValue(item.final_grade.ToString());
                    row.GetCell(7).CellStyle = general;
                    row.CreateCell(8).SetCellValue(item.pack_date.ToString());
                    row.GetCell(8).CellStyle = general;
                }

                var stream = new System.IO.MemoryStream();
                workbook.Write(stream);
                stream.Flush();
                // Rewinding is required because Write leaves the position at the end; otherwise
                // StreamContent would send an empty body.
                stream.Position = 0;

                //返回客户端文件流和响应信息
                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                // The stream is not disposed here; the response content takes it over and releases
                // it when the response is disposed.
                result.Content = new StreamContent(stream);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // The attachment disposition makes the browser save the file instead of showing
                // it, and the .xls name matches the HSSF binary format written above.
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "入库报表.xls"
                };

                return result;

            }
            catch (Exception ex)
            {
                // The exception goes to the configured trace listeners and is not rethrown, so the
                // client sees only the status code.
                System.Diagnostics.Trace.TraceError(ex.ToString());

            }
            // Reached only when the try block throws: any failure while building the workbook or
            // querying the records is traced and answered with an error status.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);

        }
    }
}
