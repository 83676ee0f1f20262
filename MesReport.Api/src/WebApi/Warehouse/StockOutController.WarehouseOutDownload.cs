/*
 * Builds a spreadsheet download of stock-out records. A POST body with a pallet number and inbound
 * and outbound dates is passed to DT.GetWarehouseOut, and each returned record becomes one
 * bordered row under a bold green header row on the only sheet of a new HSSF (.xls) workbook. The
 * workbook is written to a memory stream that is rewound and returned as a file attachment. Both
 * cell styles are created once and shared by every cell they apply to.
 */
using Apewer;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.Warehouse
{
    public partial class StockOutController : BaseController
    {

        [Route("api/StockOut/WarehouseOutGet"), HttpPost]
        public HttpResponseMessage DownloadWarehouseOutGet(WarehouseOutModel model)
        {
            // Any failure while building or writing the workbook is caught below, traced and
            // turned into the empty 500 reply.
            try
            {
                //创建新的.xls文件
                HSSFWorkbook wb = new HSSFWorkbook();

                //在.xls文件中创建sheet
                wb.CreateSheet("退库报表");

                //创建带边框样式
                ICellStyle Border = wb.CreateCellStyle();
                // Header style: solid sea-green fill, bold 11pt Arial, thin borders and centred
                // text. The data style Border gets only borders and centring. Sharing these two
                // objects keeps the workbook within the .xls limit on distinct cell styles.
                ICellStyle table = wb.CreateCellStyle();
                table.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
                table.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                HSSFFont font = (HSSFFont)wb.CreateFont();//创建字体
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;//设置为粗体
                table.SetFont(font);
                table.BorderTop = BorderStyle.Thin;
                table.BorderBottom = BorderStyle.Thin;
                table.BorderLeft = BorderStyle.Thin;
                table.BorderRight = BorderStyle.Thin;

                Border.BorderTop = BorderStyle.Thin;
                Border.BorderBottom = BorderStyle.Thin;
                Border.BorderLeft = BorderStyle.Thin;
                Border.BorderRight = BorderStyle.Thin;
                Border.Alignment = HorizontalAlignment.Center;
                table.Alignment = HorizontalAlignment.Center;
                //给指定的sheet添加数据
                ISheet sheet = null;
                // The sheet created above is the workbook's only sheet, so it is at index 0.
                sheet = wb.GetSheetAt(0);
                IRow Row = null;//定义行对象

                //定义表头
                List<string> data_column = new List<string>
                {
                    "库位号","产品编号","规格型号","箱号","电流档位","色号",
                    "开路电压VOC", "短路电流ISC", "最大功率PMAX", "最大功率电压VPM", "最大功率电流IPM", "填充因子", "测试时间"
                };

                //设置每一列的宽度
                for (int i = 0; i < data_column.Count; i++)
                {
                    // Width is measured in 1/256 of a character, so 5000 gives about 19.5
                    // characters for each of the 13 columns.
                    sheet.SetColumnWidth(i, 5000);
                }

                // On a freshly created, empty sheet LastRowNum is 0, so the header goes into the
                // first row.
                int currentRow = sheet.LastRowNum;//指定行数
                                              //创建表头
                Row = sheet.CreateRow(currentRow);
                for (int l = 0; l < data_column.Count; l++)
                {
                    Row.CreateCell(l).SetCellValue(data_column[l]);
                    Row.GetCell(l).CellStyle = table;
                }

                // Every field is read through dynamic and converted with ToString(), so a null
                // column value throws here and the catch turns the whole export into an empty 500
                // reply.
                List<dynamic> returnModel = DT.GetWarehouseOut(model.palletno,model.inboundDate,model.outboundDate).ToList();
                foreach (var item in returnModel)
                {
                    // Each record is appended below the last row. The header sits at row 0, so the
                    // first record goes to row 1, the next to row 2, and so on, in the order the
                    // query returns them.
                    int rowcurrent = sheet.LastRowNum + 1;//指定行数
                    Row = sheet.CreateRow(rowcurrent);
                    // Cell indexes 0 to 12 must stay in the same order as data_column, or values
                    // end up under the wrong headers.
                    Row.CreateCell(0).SetCellValue(item.locationname.ToString());
                    Row.GetCell(0).CellStyle = Border;
                    Row.CreateCell(1).SetCellValue(item.product_code.ToString());
                    Row.GetCell(1).CellStyle = Border;
                    Row.CreateCell(2).SetCellValue(item.family_code.ToString());
                    Row.GetCell(2).CellStyle = Border;
                    Row.CreateCell(3).SetCellValue(item.palletno.ToString());
                    Row.GetCell(3).CellStyle = Border;
                    Row.CreateCell(4).SetCellValue(item.current_grade.ToString());
                    Row.GetCell(4).CellStyle = Border;
                    Row.CreateCell(5).SetCellValue(item.Module_Color.ToString());
                    Row.GetCell(5).CellStyle = Border;
                    Row.CreateCell(6).SetCellValue(item.voc.ToString());
                    Row.GetCell(6).CellStyle = Border;
                    Row.CreateCell(7).SetCellValue(item.isc.ToString());
                    Row.GetCell(7).CellStyle = Border;
                    Row.CreateCell(8).SetCellValue(item.pmax.ToString());
                    Row.GetCell(8).CellStyle = Border;
                    Row.CreateCell(9).SetCellValue(item.vpm.ToString());
                    Row.GetCell(9).CellStyle = Border;
                    Row.CreateCell(10).SetCellValue(item.ipm.ToString());
                    Row.GetCell(10).CellStyle = Border;
                    Row.CreateCell(11).SetCellValue(item.ff.ToString());
                    Row.GetCell(11).CellStyle = Border;
                    Row.CreateCell(12).SetCellValue(item.wks_visit_date.ToString());
                    Row.GetCell(12).CellStyle = Border;
                }

                //输出流
                MemoryStream ms = new MemoryStream();
                // Writing leaves the stream positioned at its end.
                wb.Write(ms);
                ms.Flush();
                // Rewinding is required because StreamContent reads from the current position.
                // Left at the end, the response body would be empty.
                ms.Position = 0;
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
                // The response takes over the stream, so it is not disposed here.
                response.Content = new StreamContent(ms);
                // A generic binary type is sent. The .xls file name comes only from the
                // Content-Disposition header.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "退库报表.xls"
                };
                return response;
            }
            catch (Exception ex)
            {
                // The error is only written to the trace listeners. Nothing about it reaches the
                // caller.
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
            // Reached only when an exception was caught; the client then gets 500 Internal Server
            // Error with no file and no error text.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }

    }
}
