/*
 * Serves a packing-capacity report through two POST endpoints that pass the workshop, work order
 * and sales filters from the request to the same data-access call. Repair returns the rows as JSON
 * objects. PackCapacityNewReportGet writes the same eleven fields into an NPOI .xls workbook and
 * streams it back as a file download. Both endpoints replace each null field with "-", so the JSON
 * list and the spreadsheet show the same placeholder. The only shared state is the data-access
 * instance held in a field.
 */
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Data.SqlClient;
using Apewer.Threading;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.OpenXmlFormats.Dml;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using Warehouse.DAL;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;
using Formatting = Newtonsoft.Json.Formatting;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 包装产能报表控制
    /// </summary>
    public class PackCapacityNewController : BaseController
    {


        /// <summary>
        /// Both endpoints call PackCapacity on this instance with the same three filters, so the
        /// JSON list and the spreadsheet are built from the same query.
        /// </summary>
        PackCapacityDal DT = new PackCapacityDal();
        /// <summary>
        /// 包装产能统计
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/PackCapacityNew/PackCapacityStatNew")]
        [HttpPost]
        public IHttpActionResult Repair(PackCapacityModel model)
        {
            // A null model, or any exception from the query or the row mapping, lands in the catch
            // and becomes a Failure response instead of escaping the action.
            try
            {
                var ss = DT.PackCapacity(model.WorkShop,model.WorkOrder,model.Sales);
                // Each row is copied into an anonymous object so the serialized property names are
                // the lower-case names below and every null becomes "-". For example, a row with
                // grade null and pack_qty set is sent with grade "-" and its pack_qty unchanged.
                List<object> newBuildQuery = new List<object>();
                ss.ForEach(x =>
                {

                    var description = x.descriptions ?? "-";
                    var workorder = x.workorder ?? "-";
                    var sale_order = x.sale_order ?? "-";
                    var plan_qty = x.plan_qty ?? "-";
                    var pack_qty = x.pack_qty ?? "-";

                    var powerGroup = x.powerGroup ?? "-";
                    var currentGroup = x.currentGroup ?? "-";
                    var grade = x.grade ?? "-";

                    var lowPower = x.lowPower ?? "-";
                    var upPower = x.upPower ?? "-";
                    var workType = x.workType ?? "-";
                    // The download writes these same fields, in this order, as columns 0 to 10.
                    newBuildQuery.Add(new
                    {
                        descriptions = description,
                        workorder = workorder,
                        sale_order = sale_order,
                        plan_qty = plan_qty,
                        pack_qty = pack_qty,
                        powerGroup = powerGroup,
                        currentGroup = currentGroup,
                        grade = grade,
                        lowPower = lowPower,
                        upPower = upPower,
                        workType = workType,
                    });
                });

                // The rows are wrapped under a "list" key, and an empty query result gives an
                // empty list rather than a failure.
                return Success(new { list = newBuildQuery });

            }


            catch (Exception ex)
            {

                // Failure receives the exception itself, so the caller gets an error reported by
                // the base controller, unlike the download's empty 500.
                return Failure(ex);
            }
        }



        /// <summary>
        /// 下载包装产能
        /// </summary>
        /// <returns></returns>
        [Route("api/PackCapacityNew/PackCapacityNewReportGet")]
        [HttpPost]
        public HttpResponseMessage PackCapacityNewReportGet(PackCapacityModel model)
        {

            try
            {
                // HSSFWorkbook writes the binary Excel format, which matches the .xls file name
                // set on the response.
                HSSFWorkbook book = new HSSFWorkbook(); //创建工作簿
                // This is the only sheet created, so the GetSheetAt(0) call below returns this
                // same sheet.
                var sheet2 = book.CreateSheet("包装产能报表");

                // styleContent is used for data cells and has thin borders with centered text.
                // center is used for the header and adds bold 11-point Arial on a solid sea-green
                // fill.
                ICellStyle styleContent = book.CreateCellStyle();

                ICellStyle center = book.CreateCellStyle();
                center.FillForegroundColor = HSSFColor.SeaGreen.Index;
                // The solid fill pattern is what makes FillForegroundColor visible; with no
                // pattern the color is not painted.
                center.FillPattern = FillPattern.SolidForeground;

                HSSFFont font = (HSSFFont)book.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;

                center.SetFont(font);
                center.BorderTop = BorderStyle.Thin;         //上边框
                center.BorderBottom = BorderStyle.Thin;      //下边框
                center.BorderLeft = BorderStyle.Thin;        //左边框
                center.BorderRight = BorderStyle.Thin;

                styleContent.BorderTop = BorderStyle.Thin;         //上边框
                styleContent.BorderBottom = BorderStyle.Thin;      //下边框
                styleContent.BorderLeft = BorderStyle.Thin;        //左边框
                styleContent.BorderRight = BorderStyle.Thin;       //右边框

                styleContent.Alignment = HorizontalAlignment.Center;     //居中
                center.Alignment = HorizontalAlignment.Center;     //居中

                ISheet sheet = null;

                sheet = book.GetSheetAt(0);
                IRow row1 = null;
                // There are eleven header titles, matching the cells 0 to 10 written for each data
                // row. Adding a column means adding a title here and a cell in the row loop.
                var a = new List<string>() { "车间", "工单号", "订单号", "工单总数量", "包装数量", "功率档位", "电流档位", "等级", "功率下线", "功率上线", "工单类型" };
                // Widths are in units of 1/256 of a character, so 5000 is about 19.5 characters.
                // The loop starts at 1, so column 0 keeps the default width.
                for (int col = 1; col < a.Count; col++)
                {
                    sheet.SetColumnWidth(col, 5000);
                }

                //工单主表行
                var curIndexTitle = sheet.LastRowNum;
                // On a new sheet LastRowNum is 0, so the header is placed in row 0.
                row1 = sheet.CreateRow(curIndexTitle);//声明主表行
                for (var j = 0; j < a.Count; j++)
                {
                    row1.CreateCell(j).SetCellValue(a[j]);
                    row1.GetCell(j).CellStyle = center;

                }

                var FXWorkOrderNews = DT.PackCapacity(model.WorkShop, model.WorkOrder, model.Sales).ToList();
                //总表数据
                foreach (var itemFXWorkOrderNews in FXWorkOrderNews)
                {
                    // After the header, LastRowNum + 1 gives rows 1, 2, 3 and so on, one per query
                    // row in query order.
                    int curIndex = sheet.LastRowNum + 1;
                    row1 = sheet.CreateRow(curIndex);//声明主表行
                    // As in the JSON endpoint, each null field is written as "-".
                    row1.CreateCell(0).SetCellValue((itemFXWorkOrderNews.descriptions ?? "-").ToString());
                    // Every data cell reuses the one styleContent object, so the workbook holds a
                    // single style entry for all data cells.
                    row1.GetCell(0).CellStyle = styleContent;

                    row1.CreateCell(1).SetCellValue((itemFXWorkOrderNews.workorder ?? "-").ToString());
                    row1.GetCell(1).CellStyle = styleContent;
                    row1.CreateCell(2).SetCellValue((itemFXWorkOrderNews.sale_order ?? "-").ToString());
                    row1.GetCell(2).CellStyle = styleContent;

                    row1.CreateCell(3).SetCellValue((itemFXWorkOrderNews.plan_qty ?? "-").ToString());
                    row1.GetCell(3).CellStyle = styleContent;

                    row1.CreateCell(4).SetCellValue((itemFXWorkOrderNews.pack_qty ?? "-").ToString());
                    row1.GetCell(4).CellStyle = styleContent;

                    row1.CreateCell(5).SetCellValue((itemFXWorkOrderNews.powerGroup ?? "-").ToString());
                    row1.GetCell(5).CellStyle = styleContent;

                    row1.CreateCell(6).SetCellValue((itemFXWorkOrderNews.currentGroup ?? "-").ToString());
                    row1.GetCell(6).CellStyle = styleContent;

                    row1.CreateCell(7).SetCellValue((itemFXWorkOrderNews.grade ?? "-").ToString());
                    row1.GetCell(7).CellStyle = styleContent;

                    row1.CreateCell(8).SetCellValue((itemFXWorkOrderNews.lowPower ?? "-").ToString());
                    row1.GetCell(8).CellStyle = styleContent;

                    row1.CreateCell(9).SetCellValue((itemFXWorkOrderNews.upPower ?? "-").ToString());
                    row1.GetCell(9).CellStyle = styleContent;

                    row1.CreateCell(10).SetCellValue((itemFXWorkOrderNews.workType ?? "-").ToString());
                    row1.GetCell(10).CellStyle = styleContent;

                }

                // The whole workbook is buffered in memory before anything is sent, so a large
                // result is held in full.
                var ms = new MemoryStream();
                book.Write(ms);
                ms.Flush();
                // After Write the position sits at the end of the stream. Without this rewind,
                // StreamContent would send from there and the body would be empty.
                ms.Position = 0;


                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                // The octet-stream type with an attachment disposition makes browsers save the
                // file under the given name instead of displaying it.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "包装产能报表.xls"
                };

                return result;

            }
            catch (Exception)
            {
            }

            // Reached only when building the workbook threw; an empty 500 is returned, so the client
            // sees an error status but no file and no message.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }

    }
}
