/*
 * Serves the in-process stay report for components that are not yet packed, over two POST
 * endpoints that take the same filter model. Both endpoints turn the newline-separated serial
 * numbers into a quoted, comma-joined list and pass it with the other filters to the shared
 * ProductionStayDal instance. One endpoint returns the rows as JSON objects. The other writes them
 * into an HSSF .xls workbook, with a styled header row and one row per record, and streams it back
 * as a file download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using Apewer.AspNetBridge;
using Warehouse.WebApi;
using Warehouse.WebApi.Model;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using Apewer;

namespace Warehouse.WebApi
{
    public class ProductionStayController : BaseController
    {
        /// <summary>
        /// One data-access object per controller instance; both endpoints call its
        /// ProductionStayComponent with the same seven arguments.
        /// </summary>
        private DAL.Report.ProductionStayDal DT = new DAL.Report.ProductionStayDal();
        /// <summary>
        /// 在制未包装组件滞留查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Apewer.AspNetBridge.RouteAttribute("api/ProductionStay/ProductionStay")]
        [HttpPost]
        public IHttpActionResult Repair(ProductionStayModel model)
        {
            try
            {
                string strSN = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Splits on CRLF or LF, trims, doubles single quotes, then de-duplicates; e.g.
                    // "A1\r\n A1 \nB'2" gives ["A1", "B''2"].
                    List<string> lstSNTem = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    strSN = string.Join("','", lstSNTem);
                    // Wraps the joined list in outer quotes, giving "'A1','B''2'" for the example
                    // above; if every line was blank, the list is empty and this yields "''".
                    strSN = "'" + strSN + "'";
                }
                List<dynamic> lstData = DT.ProductionStayComponent(model.WorkShop, model.WorkOrder, model.Station, strSN, model.Time, model.TestTimeBegin, model.TestTimeEnd);
                List<object> lstRm = new List<object>();
                lstData.ForEach(x =>
                {
                    // Projects each dynamic row into an anonymous object and formats
                    // wks_visit_date as "yyyy-MM-dd HH:mm:ss", leaving a null date as null.
                    lstRm.Add(new { area_desc = x.area_desc, workorder = x.workorder, serial_nbr = x.serial_nbr, final_grade = x.final_grade, station_desc = x.station_desc, wks_desc = x.wks_desc, Serial_Stay_Time = x.Serial_Stay_Time, descriptions = x.descriptions, wks_visit_date = (x.wks_visit_date == null ? null : x.wks_visit_date.ToString("yyyy-MM-dd HH:mm:ss")) });
                });
                // The rows go back under the key ListDate.
                return Success(new { ListDate = lstRm }, false, false);
            }
            catch (Exception ex)
            {
                // Any exception from parsing, the query or the projection is passed to Failure.
                return Failure(ex);
            }
        }
        /// <summary>
        /// 在制滞留报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Apewer.AspNetBridge.RouteAttribute("api/ProductionStay/ProductionStayGet")]
        [HttpPost]
        public HttpResponseMessage DownloadBatchReportGet(ProductionStayModel model)
        {
            try
            {
                HSSFWorkbook hssfworkbook = new HSSFWorkbook();
                hssfworkbook.CreateSheet("在制滞留报表");

                // Used for data cells: thin borders on all sides and centred text, with no fill or
                // custom font.
                ICellStyle alignRightStyle = hssfworkbook.CreateCellStyle();
                // 指定了单元格的居中方式  
                ICellStyle alignCenterStyle = hssfworkbook.CreateCellStyle();
                // The header style gets a solid sea-green fill, bold 11pt Arial and the same thin
                // borders.
                alignCenterStyle.FillForegroundColor = HSSFColor.SeaGreen.Index;
                alignCenterStyle.FillPattern = FillPattern.SolidForeground;
                // 设置字体  
                HSSFFont hSSFFontHead = (HSSFFont)hssfworkbook.CreateFont();
                hSSFFontHead.FontHeightInPoints = 11;
                hSSFFontHead.FontName = "Arial";
                hSSFFontHead.IsBold = true;
                alignCenterStyle.SetFont(hSSFFontHead);

                alignCenterStyle.BorderTop = BorderStyle.Thin;
                alignCenterStyle.BorderBottom = BorderStyle.Thin;
                alignCenterStyle.BorderLeft = BorderStyle.Thin;
                alignCenterStyle.BorderRight = BorderStyle.Thin;
                alignRightStyle.BorderTop = BorderStyle.Thin;
                alignRightStyle.BorderBottom = BorderStyle.Thin;
                alignRightStyle.BorderLeft = BorderStyle.Thin;
                alignRightStyle.BorderRight = BorderStyle.Thin;
                alignRightStyle.Alignment = HorizontalAlignment.Center;
                alignCenterStyle.Alignment = HorizontalAlignment.Center;
                ISheet sheet = null;
                sheet = hssfworkbook.GetSheetAt(0);
                IRow row = null;
                List<string> lstTitle = new List<string> { "车间", "工单号", "组件序列号", "组件状态", "过站时间", "当前站点", "机台", "滞留时间(小时)" };
                // Starts at 1, so columns 1–7 get width 5000 and column 0 keeps the sheet default.
                for (int i = 1; i < lstTitle.Count; i++)
                {
                    sheet.SetColumnWidth(i, 5000);
                }
                // On the fresh sheet LastRowNum is 0, so the header goes in row 0.
                int number = sheet.LastRowNum;
                row = sheet.CreateRow(number);
                // The header cells follow the order of lstTitle, and the data cells below must use
                // the same column order.
                for (int j = 0; j < lstTitle.Count; j++)
                {
                    row.CreateCell(j).SetCellValue(lstTitle[j]);
                    row.GetCell(j).CellStyle = alignCenterStyle;
                }
                // 查询数据
                string strSN = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Same serial-number parsing as the JSON endpoint, so both endpoints query
                    // with identical filters.
                    List<string> lstSNTem = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    strSN = string.Join("','", lstSNTem);
                    strSN = "'" + strSN + "'";
                }
                List<dynamic> lstData = DT.ProductionStayComponent(model.WorkShop, model.WorkOrder, model.Station, strSN, model.Time, model.TestTimeBegin, model.TestTimeEnd);
                List<dynamic> lstDataDetail = lstData.ToList();
                for (int m = 0; m < lstDataDetail.Count; m++)
                {
                    // Each data row goes right after the current last row, so the rows follow the
                    // query order from row 1 onward.
                    int rowNumber = sheet.LastRowNum + 1;
                    row = sheet.CreateRow(rowNumber);
                    // The cast to object lets Convert.ToString take a null value from the dynamic
                    // row, which gives an empty cell.
                    row.CreateCell(0).SetCellValue(Convert.ToString((object)lstDataDetail[m].area_desc));
                    row.GetCell(0).CellStyle = alignRightStyle;

                    row.CreateCell(1).SetCellValue(Convert.ToString((object)lstDataDetail[m].workorder));
                    row.GetCell(1).CellStyle = alignRightStyle;

                    row.CreateCell(2).SetCellValue(Convert.ToString((object)lstDataDetail[m].serial_nbr));
                    row.GetCell(2).CellStyle = alignRightStyle;

                    row.CreateCell(3).SetCellValue(Convert.ToString((object)lstDataDetail[m].descriptions));
                    row.GetCell(3).CellStyle = alignRightStyle;

                    // Unlike the JSON endpoint, the visit date uses Convert.ToString's default
                    // format rather than "yyyy-MM-dd HH:mm:ss".
                    row.CreateCell(4).SetCellValue(Convert.ToString((object)lstDataDetail[m].wks_visit_date));
                    row.GetCell(4).CellStyle = alignRightStyle;


                    row.CreateCell(5).SetCellValue(Convert.ToString((object)lstDataDetail[m].station_desc));
                    row.GetCell(5).CellStyle = alignRightStyle;

                    row.CreateCell(6).SetCellValue(Convert.ToString((object)lstDataDetail[m].wks_desc));
                    row.GetCell(6).CellStyle = alignRightStyle;

                    row.CreateCell(7).SetCellValue(Convert.ToString((object)lstDataDetail[m].Serial_Stay_Time));
                    row.GetCell(7).CellStyle = alignRightStyle;
                }

                MemoryStream ms = new MemoryStream();
                hssfworkbook.Write(ms);
                ms.Flush();
                // Rewinds the stream after writing, because StreamContent reads from the current
                // position and would otherwise send no bytes.
                ms.Position = 0;
                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                // Sent as a generic binary attachment with a fixed .xls file name.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "生码未包装组件查询报表.xls"
                };
                return result;

            }
            catch (Exception)
            {
            }
            // Reached only when the try block throws; the exception is discarded and the client
            // gets a bare 500 with no content.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }
}
