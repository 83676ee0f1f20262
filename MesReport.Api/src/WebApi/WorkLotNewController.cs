/*
 * Serves a work-order serial-registration report as three POST endpoints. All three read rows from
 * a report DAL, turn each field into text, with "-" for nulls, and derive a "current quantity"
 * from the start and end serial numbers. QueryInfo and QueryInfozx return the rows as a JSON list.
 * They differ only in the DAL query they call and in the rule column that gates the range count.
 * WorkLotNewReportGet runs the same query as QueryInfo, writes the rows into a legacy .xls
 * workbook under a styled header row, and returns the file as a download.
 */
using Apewer;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    public class WorkLotNewController : BaseController
    {
        /// <summary>
        /// One DAL instance is held by the controller and shared by all three actions. The actions
        /// keep no other state.
        /// </summary>
        global::Warehouse.DAL.Report.WorkLotDal DT = new global::Warehouse.DAL.Report.WorkLotDal();

        [Route("api/WorkLotNew/WorkLot"), HttpPost]
        public IHttpActionResult QueryInfo(WorkLotModel model)
        {
            try
            {
                // The filter values from the request body are passed through unchanged, and the
                // DAL does the filtering.
                List<dynamic> WorkLot = DT.WorkLot(model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.Sales, model.WorkOrder);
                List<dynamic> list = new List<dynamic>();
                WorkLot.ForEach(x =>
                {
                    int size = 0;
                    // With dynamic operands this compares by value, so a single-serial batch
                    // counts as 1. Two null serials also compare equal, which gives 1.
                    if (x.start_serial == x.end_serial)
                    {
                        size = 1;
                    }
                    else
                    {
                        #region 批量生产
                        // Without a coding rule there is no known numeric slice to compare, so
                        // size stays 0 and the output shows "-".
                        if (x.SerialCodeRule != null)
                        {
                            // The rule supplies the offset (before) and length of the numeric run
                            // inside the serial, and the same slice is taken from both ends.
                            dynamic before_serial = x.start_serial.Substring(x.before, x.length);
                            dynamic after_serial = x.end_serial.Substring(x.before, x.length);
                            // The count includes both ends of the range. For example, with serials
                            // "A0010" and "A0015", before=1 and length=4, the slices are "0010"
                            // and "0015", and the count is 15-10+1=6. A non-numeric slice or an
                            // out-of-range offset throws here, which ends the whole request in the
                            // catch below.
                            size = (Convert.ToInt32(after_serial) - Convert.ToInt32(before_serial)) + 1;
                        }
                        #endregion
                    }
                    // Every field becomes a string, with "-" for null, so the client always gets
                    // the same string-typed shape. A count of 0 also renders as "-".
                    list.Add(new
                    {
                        descriptions = x.descriptions == null ? "-" : x.descriptions.ToString(),
                        sale_order = x.sale_order == null ? "-" : x.sale_order.ToString(),
                        workorder = x.workorder == null ? "-" : x.workorder.ToString(),
                        sn_qty = x.sn_qty == null ? "-" : x.sn_qty.ToString(),
                        start_serial = x.start_serial == null ? "-" : x.start_serial.ToString(),
                        end_serial = x.end_serial == null ? "-" : x.end_serial.ToString(),
                        OEMcustomer = x.OEMcustomer == null ? "-" : x.OEMcustomer.ToString(),
                        create_date = x.create_date == null ? "-" : x.create_date.ToString(),
                        wo_create_date = x.wo_create_date == null ? "-" : x.wo_create_date.ToString(),
                        product_code = x.product_code == null ? "-" : x.product_code.ToString(),
                        CurrentQty = (size == 0 ? "-" : size.ToString())
                    }) ;
                });

                return Success(new { list }, false, false);

            }
            catch (Exception ex)
            {
                // Any failure, including a bad serial slice on any single row, discards the whole
                // list and returns only the error.
                return Failure(ex);
            }
        }

        [Route("api/WorkLotNew/WorkLotzx"), HttpPost]
        public IHttpActionResult QueryInfozx(WorkLotModel model)
        {
            try
            {
                // Uses the WorkLotzx query. Its rows carry CodingRule_SM rather than
                // SerialCodeRule as the gate for range counting.
                List<dynamic> WorkLot = DT.WorkLotzx(model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.Sales, model.WorkOrder);
                List<dynamic> list = new List<dynamic>();
                WorkLot.ForEach(x =>
                {
                    int size = 0;
                    if (x.start_serial == x.end_serial)
                    {
                        size = 1;
                    }
                    else
                    {
                        if (x.CodingRule_SM != null)
                        {
                            // The same slice-and-subtract logic as QueryInfo applies. For example,
                            // "X100" to "X104" with before=1 and length=3 gives 4-0... that is,
                            // 104-100+1=5.
                            dynamic before_serial = x.start_serial.Substring(x.before, x.length);
                            dynamic after_serial = x.end_serial.Substring(x.before, x.length);
                            size = (Convert.ToInt32(after_serial) - Convert.ToInt32(before_serial)) + 1;
                        }
                    }
                    list.Add(new
                    {
                        descriptions = x.descriptions == null ? "-" : x.descriptions.ToString(),
                        sale_order = x.sale_order == null ? "-" : x.sale_order.ToString(),
                        workorder = x.workorder == null ? "-" : x.workorder.ToString(),
                        sn_qty = x.sn_qty == null ? "-" : x.sn_qty.ToString(),
                        start_serial = x.start_serial == null ? "-" : x.start_serial.ToString(),
                        end_serial = x.end_serial == null ? "-" : x.end_serial.ToString(),
                        OEMcustomer = x.OEMcustomer == null ? "-" : x.OEMcustomer.ToString(),
                        create_date = x.create_date == null ? "-" : x.create_date.ToString(),
                        wo_create_date = x.wo_create_date == null ? "-" : x.wo_create_date.ToString(),
                        product_code = x.product_code == null ? "-" : x.product_code.ToString(),
                        CurrentQty = (size == 0 ? "-" : size.ToString())
                    });
                });

                return Success(new { list }, false, false);

            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }


        [Route("api/WorkLotNew/WorkLotNewReportGet"), HttpPost]
        public HttpResponseMessage WorkLotNewReportGet(WorkLotModel model)
        {
            try
            {

                // Builds an HSSF (BIFF8 .xls) workbook in memory with one sheet. The sheet is
                // fetched back by index 0 below.
                HSSFWorkbook hssfworkbook = new HSSFWorkbook();
                hssfworkbook.CreateSheet("工单条码登记报表");
                ICellStyle dateStyle = hssfworkbook.CreateCellStyle();
                // The header cells use this style, with a filled sea-green background, bold 11pt
                // Arial and thin borders. Every data cell uses dateStyle, which has only centred
                // text and thin borders.
                ICellStyle style = hssfworkbook.CreateCellStyle();
                style.FillForegroundColor = HSSFColor.SeaGreen.Index;//背景色
                style.FillPattern = FillPattern.SolidForeground;
                //设置字体
                HSSFFont font = (HSSFFont)hssfworkbook.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;//加粗
                style.SetFont(font);
                style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                dateStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                dateStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                dateStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                dateStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                //水平对齐
                dateStyle.Alignment = HorizontalAlignment.Center;
                style.Alignment = HorizontalAlignment.Center;
                NPOI.SS.UserModel.ISheet sheet1 = null;
                sheet1 = hssfworkbook.GetSheetAt(0);
                NPOI.SS.UserModel.IRow row = null;
                List<string> title = new List<string>()
                    {
                      "车间","订单","工单","生码数量","当前生码数量","起始序列号","最终序列号","客户","生码时间","工单创建时间","产品族"
                    };
                // Widths are in 1/256 of a character. Column 0 gets 20*256=5120 units (20
                // characters), and each later column gets 25*200=5000 units (about 19.5
                // characters).
                sheet1.SetColumnWidth(0, 20 * 256);
                for (int i = 1; i < title.Count; i++)
                {
                    sheet1.SetColumnWidth(i, 25 * 200);

                }


                // On a fresh sheet LastRowNum is 0, so the header lands on row 0.
                int titlenum = sheet1.LastRowNum;
                row = sheet1.CreateRow(titlenum);
                // The header text order must match the column indexes used for the data cells
                // below. Column 4 holds the computed count.
                for (int i = 0; i < title.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(title[i]);
                    row.GetCell(i).CellStyle = style;
                }

                // Uses the same query as QueryInfo, not WorkLotzx, so the export follows the
                // SerialCodeRule gating.
                List<dynamic> WorkLot = DT.WorkLot(model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.Sales, model.WorkOrder).ToList();
               
                foreach (dynamic item in WorkLot)
                {
                    int size = 0;
                    // The same counting rule as QueryInfo applies: equal serials count as 1, and
                    // otherwise the numeric slices are subtracted, inclusive of both ends, only
                    // when a rule is present.
                    if (item.start_serial == item.end_serial)
                    {
                        size = 1;
                    }
                    else
                    {
                        #region 批量生产
                        if (item.SerialCodeRule != null)
                        {
                            dynamic before_serial = item.start_serial.Substring(item.before, item.length);
                            dynamic after_serial = item.end_serial.Substring(item.before, item.length);
                            size = (Convert.ToInt32(after_serial) - Convert.ToInt32(before_serial)) + 1;
                        }
                        #endregion

                    }

                    // Each record is appended after the last existing row, so the first data row
                    // is 1, directly under the header.
                    int nums = sheet1.LastRowNum + 1;
                    row = sheet1.CreateRow(nums);

                    row.CreateCell(0).SetCellValue(item.descriptions == null ? "-" : item.descriptions.ToString());
                    row.GetCell(0).CellStyle = dateStyle;
                    row.CreateCell(1).SetCellValue(item.sale_order == null ? "-" : item.sale_order.ToString());
                    row.GetCell(1).CellStyle = dateStyle;
                    row.CreateCell(2).SetCellValue(item.workorder == null ? "-" : item.workorder.ToString());
                    row.GetCell(2).CellStyle = dateStyle;
                    row.CreateCell(3).SetCellValue(item.sn_qty == null ? "-" : item.sn_qty.ToString());
                    row.GetCell(3).CellStyle = dateStyle;
                    // A count of 0, meaning no rule or an unequal range without a rule, is written
                    // as "-". Every cell is written as text, numbers included.
                    row.CreateCell(4).SetCellValue(size == 0 ? "-" : size.ToString());
                    row.GetCell(4).CellStyle = dateStyle;
                    row.CreateCell(5).SetCellValue(item.start_serial == null ? "-" : item.start_serial.ToString());
                    row.GetCell(5).CellStyle = dateStyle;
                    row.CreateCell(6).SetCellValue(item.end_serial == null ? "-" : item.end_serial.ToString());
                    row.GetCell(6).CellStyle = dateStyle;
                    row.CreateCell(7).SetCellValue(item.OEMcustomer == null ? "-" : item.OEMcustomer.ToString());
                    row.GetCell(7).CellStyle = dateStyle;
                    row.CreateCell(8).SetCellValue(item.create_date == null ? "-" : item.create_date.ToString());
                    row.GetCell(8).CellStyle = dateStyle;
                    row.CreateCell(9).SetCellValue(item.wo_create_date == null ? "-" : item.wo_create_date.ToString());
                    row.GetCell(9).CellStyle = dateStyle;

                    row.CreateCell(10).SetCellValue(item.product_code == null ? "-" : item.product_code.ToString());
                    row.GetCell(10).CellStyle = dateStyle;
                }




                MemoryStream stream = new MemoryStream();
                hssfworkbook.Write(stream);
                stream.Flush();
                // Write leaves the position at the end. Rewinding is required, or StreamContent
                // would send an empty body.
                stream.Position = 0;
                HttpResponseMessage res = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                //构建回应内容  
                res.Content = new StreamContent(stream);

                //这里设置Header,可能客户端需要根据Header知道接收到的文件的类型等  
                res.Content.Headers.ContentType =  new MediaTypeHeaderValue("application/octet-stream");
                // "attachment" with a file name makes clients save the bytes as an .xls download
                // rather than display them. The generic octet-stream type set above carries no
                // spreadsheet hint.
                res.Content.Headers.ContentDisposition = new Apewer.AspNetBridge.ContentDispositionHeaderValue("attachment")
                {
                    FileName = "工单条码登记报表.xls"
                };
                return res;
            }
            catch (Exception) { }
            // Any failure while building the workbook is reported only as 500 with an empty body,
            // and no error detail reaches the client.
            return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);

        }

    }
}
