/*
 * Serves equipment alarm records, filtered by a time window, workshop, station and machine, either
 * as JSON or as a downloadable .xls workbook built with NPOI. Both endpoints run the same query
 * through the shared DT field and map each dynamic row onto seven positional columns. Which row
 * members are read depends on whether Station is "N30" or "M10". Any other station yields no data
 * rows.
 */
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Apewer.Web;
using System.IO;
using Apewer.AspNetBridge;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.NewFrame
{
    public class EquipmentNewController : BaseController
    {
        /// <summary>
        /// One data-access instance per controller instance, shared by both actions; its query
        /// returns untyped rows whose member names differ by station.
        /// </summary>
        DAL.Report.DeviceDal.EquipmentDal DT = new DAL.Report.DeviceDal.EquipmentDal();
        [Route("api/Equipment/EquipmentAlarm")]
        [HttpPost]
        public IHttpActionResult Equip(EuipmentModel model)
        {
            try
            {

                // The filter values from the request are passed straight through in this order:
                // begin time, end time, workshop, station, machine.
                List<dynamic> LST = DT.Equipment(model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.Station, model.Machine);

                var link = new List<dynamic>();
                // N30 rows expose EquipmentCode, wks_desc, Name and Handled. Each value is
                // stringified, and a null member becomes "-" through ?. and ??, so the client
                // never receives a null cell.
                if (model.Station == "N30")
                {
                    LST.ForEach(
                    x => link.Add(
                    new
                    {
                        pno = x.EquipmentCode?.ToString() ?? "-",
                        pnn = x.wks_desc?.ToString() ?? "-",
                        pnp = x.AlarmCode?.ToString() ?? "-",
                        pnm = x.Name?.ToString() ?? "-",
                        pnr = x.AlarmTime?.ToString() ?? "-",
                        pnq = x.HandleTime?.ToString() ?? "-",
                        pns = x.Handled?.ToString() ?? "-"
                    }
                    ));
                }

                // M10 rows use Code, EquipmentName, AlarmName and Handle for the same output
                // slots. This is a separate if rather than else-if, but the two station values
                // cannot both match.
                if (model.Station == "M10")
                {
                    LST.ForEach(
                    x => link.Add(
                    new
                    {
                        pno = x.Code?.ToString() ?? "-",
                        pnn = x.EquipmentName?.ToString() ?? "-",
                        pnp = x.AlarmCode?.ToString() ?? "-",
                        pnm = x.AlarmName?.ToString() ?? "-",
                        pnr = x.AlarmTime?.ToString() ?? "-",
                        pnq = x.HandleTime?.ToString() ?? "-",
                        pns = x.Handle?.ToString() ?? "-"
                    }
                    ));
                }


                // The rows are wrapped under the key switch0, and an unmatched station returns an
                // empty list there.
                return Success(new { switch0 = link });
            }
            catch (Exception e)
            {
                // Any exception from the query or the row mapping goes to the base controller's
                // Failure response instead of propagating.
                return Failure(e);
            }
        }

        [Route("api/Equipment/EquipmentGet")]
        [HttpPost]
        public HttpResponseMessage DownloadBatchReportGet(EuipmentModel model)
        {
            try
            {
                // The workbook has a single sheet, which is later fetched back by index 0.
                var workbook = new HSSFWorkbook();
                workbook.CreateSheet("设备报警报表");
                var cellstyleBody = workbook.CreateCellStyle();
                var cellstyleHeader = workbook.CreateCellStyle();
                var headerFont = (HSSFFont)workbook.CreateFont();
                headerFont.FontHeightInPoints = 11;
                headerFont.FontName = "Arial";
                headerFont.IsBold = true;
                // Header cells get a solid fill with palette index 57, bold 11pt Arial, thin
                // borders and centred text. Body cells only get the borders and centring.
                cellstyleHeader.FillForegroundColor = 57;
                cellstyleHeader.FillPattern = FillPattern.SolidForeground;
                cellstyleHeader.SetFont(headerFont);
                cellstyleHeader.BorderTop = BorderStyle.Thin;
                cellstyleHeader.BorderBottom = BorderStyle.Thin;
                cellstyleHeader.BorderLeft = BorderStyle.Thin;
                cellstyleHeader.BorderRight = BorderStyle.Thin;
                cellstyleBody.BorderTop = BorderStyle.Thin;
                cellstyleBody.BorderBottom = BorderStyle.Thin;
                cellstyleBody.BorderLeft = BorderStyle.Thin;
                cellstyleBody.BorderRight = BorderStyle.Thin;
                cellstyleBody.Alignment = HorizontalAlignment.Center;
                cellstyleHeader.Alignment = HorizontalAlignment.Center;
                ISheet sheet = null;
                sheet = workbook.GetSheetAt(0);
                IRow headerRow1 = null;
                List<string> headerList = new List<string>();
                // Both stations use the same seven headers. For any other station the list stays
                // empty, so the header row has no cells.
                if (model.Station == "N30")
                {
                    headerList = new List<string> { "设备编号", "设备名称", "报警编号", "报警描述", "报警时间", "解决时间", "是否已解决" };
                }
                if (model.Station == "M10")
                {
                    headerList = new List<string> { "设备编号", "设备名称", "报警编号", "报警描述", "报警时间", "解决时间", "是否已解决" };
                }
                // Starting at 1 sets widths for columns 1 through 6 of the seven headers.
                for (int i = 1; i < headerList.Count; i++)
                {
                    sheet.SetColumnWidth(i, 5000);
                }

                var LastRowNum = sheet.LastRowNum;
                // On the freshly created sheet LastRowNum is 0, so the header is placed at row 0.
                headerRow1 = sheet.CreateRow(LastRowNum);
                for (int i = 0; i < headerList.Count; i++)
                {
                    headerRow1.CreateCell(i).SetCellValue(headerList[i]);
                    headerRow1.GetCell(i).CellStyle = cellstyleHeader;
                }
                // The query runs after the header is built, so a failing query discards the partly
                // built workbook.
                List<dynamic> LST = DT.Equipment(model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.Station, model.Machine);

                if (model.Station == "N30")
                {
                    foreach (var r in LST.ToList())
                    {
                        // Each new row goes one below the current last row, so data rows land at
                        // 1, 2, 3 and so on after the header at 0.
                        var rowIndex = sheet.LastRowNum + 1;
                        var row = sheet.CreateRow(rowIndex);
                        // Unlike the JSON endpoint, there is no "-" substitution here. A null
                        // member makes ToString throw, and the request ends in the catch below.
                        row.CreateCell(0).SetCellValue(r.EquipmentCode.ToString());
                        row.GetCell(0).CellStyle = cellstyleBody;
                        row.CreateCell(1).SetCellValue(r.wks_desc.ToString());
                        row.GetCell(1).CellStyle = cellstyleBody;
                        row.CreateCell(2).SetCellValue(r.AlarmCode.ToString());
                        row.GetCell(2).CellStyle = cellstyleBody;
                        row.CreateCell(3).SetCellValue(r.Name.ToString());
                        row.GetCell(3).CellStyle = cellstyleBody;
                        row.CreateCell(4).SetCellValue(r.AlarmTime.ToString());
                        row.GetCell(4).CellStyle = cellstyleBody;
                        row.CreateCell(5).SetCellValue(r.HandleTime.ToString());
                        row.GetCell(5).CellStyle = cellstyleBody;
                        row.CreateCell(6).SetCellValue(r.Handled.ToString());
                        row.GetCell(6).CellStyle = cellstyleBody;
                    }
                }

                // The M10 branch reads the same members as the JSON endpoint's M10 mapping and
                // writes them to the same seven columns.
                if (model.Station == "M10")
                {
                    foreach (var r in LST.ToList())
                    {
                        var rowIndex = sheet.LastRowNum + 1;
                        var row = sheet.CreateRow(rowIndex);
                        row.CreateCell(0).SetCellValue(r.Code.ToString());
                        row.GetCell(0).CellStyle = cellstyleBody;
                        row.CreateCell(1).SetCellValue(r.EquipmentName.ToString());
                        row.GetCell(1).CellStyle = cellstyleBody;
                        row.CreateCell(2).SetCellValue(r.AlarmCode.ToString());
                        row.GetCell(2).CellStyle = cellstyleBody;
                        row.CreateCell(3).SetCellValue(r.AlarmName.ToString());
                        row.GetCell(3).CellStyle = cellstyleBody;

                        row.CreateCell(4).SetCellValue(r.AlarmTime.ToString());
                        row.GetCell(4).CellStyle = cellstyleBody;
                        row.CreateCell(5).SetCellValue(r.HandleTime.ToString());
                        row.GetCell(5).CellStyle = cellstyleBody;
                        row.CreateCell(6).SetCellValue(r.Handle.ToString());
                        row.GetCell(6).CellStyle = cellstyleBody;
                    }
                }
                // The stream is not disposed here because StreamContent reads from it when the
                // response is sent. Setting Position back to 0 after the write makes that read
                // start at the beginning of the file.
                var ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                ms.Position = 0;
                HttpResponseMessage httpResponseMessage = new HttpResponseMessage(System.Net.HttpStatusCode.OK)
                {
                    Content = new StreamContent(ms)
                };
                // The octet-stream type plus an attachment disposition makes clients download the
                // workbook under the given .xls file name instead of displaying it.
                httpResponseMessage.Content.Headers.ContentType = new Apewer.AspNetBridge.MediaTypeHeaderValue("application/octet-stream");
                httpResponseMessage.Content.Headers.ContentDisposition = new Apewer.AspNetBridge.ContentDispositionHeaderValue("attachment")
                {
                    FileName = "设备报警报表.xls"
                };
                return httpResponseMessage;
            }
            catch (Exception)
            {

            }
            // Any exception while building the workbook ends up here and returns 500 with no body,
            // so the client gets no error detail.
            return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }
    }
}
