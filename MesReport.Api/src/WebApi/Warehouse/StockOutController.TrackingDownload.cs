/*
 * Builds a single-sheet .xls report of component tracking records and returns it to the caller as
 * a file download. Two cell styles are prepared first: cellStyle (filled, bold Arial 11, bordered,
 * centered) for the header and CellStyle (bordered, centered only) for data cells. A header row of
 * eight titles is written, then the records returned by DT.ComponentTrackingStock for the model's
 * dates, work order and sales order are appended one row each in the same column order. The
 * finished workbook is serialized to memory and sent as an octet-stream attachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Apewer.AspNetBridge;
using Apewer;
using Warehouse.WebApi.Model;
using Newtonsoft.Json;
using One;
using Apewer.Web;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Microsoft.Win32;

namespace Warehouse.WebApi.Warehouse
{
    public partial class StockOutController : BaseController
    {

        /// <summary>
        /// Accepts the filter model in the POST body; the response is the file itself rather than
        /// JSON.
        /// </summary>
        [Route("api/StockOut/ComponentTrackingGet")]
        [HttpPost]
        public HttpResponseMessage DownloadComponentTrackingGet(ComponentTrackingModel model)
        {
            try
            {
                // 初始化一个工作簿
                var workbook = new HSSFWorkbook();

                // 创建一个工作表
                workbook.CreateSheet("组件追踪单报表");

                //创建单元格样式
                ICellStyle CellStyle = workbook.CreateCellStyle();
                ICellStyle cellStyle = workbook.CreateCellStyle();
                // Palette index 57 of the HSSF colour palette; it only shows because the fill
                // pattern below is solid foreground.
                cellStyle.FillForegroundColor = 57;
                cellStyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont fontstyle = (HSSFFont)workbook.CreateFont();
                fontstyle.FontHeightInPoints = 11;
                fontstyle.FontName = "Arial";
                fontstyle.IsBold = true;
                cellStyle.SetFont(fontstyle);




                cellStyle.BorderTop = (BorderStyle)NPOI.SS.UserModel.BorderStyle.Thin; //上边框 
                cellStyle.BorderBottom = (BorderStyle)NPOI.SS.UserModel.BorderStyle.Thin; //下边框 
                cellStyle.BorderLeft = (BorderStyle)NPOI.SS.UserModel.BorderStyle.Thin; //左边框 
                cellStyle.BorderRight = (BorderStyle)NPOI.SS.UserModel.BorderStyle.Thin; //右边框

                // Data cells get the same thin borders as the header but no fill or bold font, so
                // the two style objects must stay separate.
                CellStyle.BorderTop = (BorderStyle)NPOI.SS.UserModel.BorderStyle.Thin; //上边框 
                CellStyle.BorderBottom = (BorderStyle)NPOI.SS.UserModel.BorderStyle.Thin; //下边框 
                CellStyle.BorderLeft = (BorderStyle)NPOI.SS.UserModel.BorderStyle.Thin; //左边框 
                CellStyle.BorderRight = (BorderStyle)NPOI.SS.UserModel.BorderStyle.Thin; //右边框

                CellStyle.Alignment = HorizontalAlignment.Center;
                cellStyle.Alignment = HorizontalAlignment.Center;


                // The sheet is fetched back by index 0, which is the one created above because the
                // workbook holds no other sheet.
                ISheet sheet = null;

                //装载sheet
                sheet = workbook.GetSheetAt(0);

                IRow row = null;
                List<string> thTitle = new List<string>()
                        {
                            "任务单号","销售订单号","客户名","订单数量","规格型号","功率","入库数","最终等级"
                        };
                //设置列宽
                for (int i = 0; i < thTitle.Count; i++)
                {
                    // Widths are in 1/256 of a character, so 20 * 250 = 5000 gives about 19.5
                    // characters per column.
                    sheet.SetColumnWidth(i, 20 * 250);
                }


                //创建表头
                var h3index = sheet.LastRowNum;
                // On a fresh sheet LastRowNum is 0, so the header lands in row 0.
                row = sheet.CreateRow(h3index);
                for (int i = 0; i < thTitle.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(thTitle[i]);
                    row.GetCell(i).CellStyle = cellStyle;
                }


                var list = DT.ComponentTrackingStock(model.inboundDate,model.outboundDate,model.workorder,model.sale_order).ToList();
                foreach (var item in list)
                {
                    // Each record goes below the last written row: with the header at 0 the first
                    // record is row 1, the second row 2, and so on. An empty result leaves a
                    // header-only file.
                    int k = sheet.LastRowNum + 1;
                    row = sheet.CreateRow(k);//生成一个新行
                    // Cell order here must match thTitle; every value is written as text,
                    // including counts such as TotalNum, so Excel treats them as strings rather
                    // than numbers.
                    row.CreateCell(0).SetCellValue(item.workorder.ToString());
                    row.GetCell(0).CellStyle = CellStyle;
                    row.CreateCell(1).SetCellValue(item.sale_order.ToString());
                    row.GetCell(1).CellStyle = CellStyle;
                    row.CreateCell(2).SetCellValue(item.source_desc.ToString());
                    row.GetCell(2).CellStyle = CellStyle;
                    row.CreateCell(3).SetCellValue(item.TotalNum.ToString());
                    row.GetCell(3).CellStyle = CellStyle;
                    row.CreateCell(4).SetCellValue(item.family_code.ToString());
                    row.GetCell(4).CellStyle = CellStyle;
                    row.CreateCell(5).SetCellValue(item.Gear.ToString());
                    row.GetCell(5).CellStyle = CellStyle;
                    row.CreateCell(6).SetCellValue(item.pallet.ToString());
                    row.GetCell(6).CellStyle = CellStyle;
                    row.CreateCell(7).SetCellValue(item.final_grade.ToString());
                    row.GetCell(7).CellStyle = CellStyle;
                  
                }


                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                // Rewinding to 0 lets the response content read the workbook from its first byte.
                ms.Position = 0;
                var result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new Apewer.AspNetBridge.StreamContent(ms);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "组件追踪单报表.xls"
                };
                return result;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
            // Any failure during building or writing the workbook is traced here, and the client
            // gets 500 with no body, never a partial file.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);


        }
    }
}
