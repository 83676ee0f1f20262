/*
 * Serves the sorting-machine module query reports as HTTP endpoints: four JSON actions and one
 * action that downloads the same data as an .xls workbook. Every action first turns the
 * newline-separated serial numbers in the request model into a single quoted, comma-separated
 * string. It then passes that string with the model's filter fields to one of the data-access
 * methods on the shared DT instance. The JSON actions return the rows as they come back. The
 * download action writes them row by row into an NPOI sheet and streams the workbook as a file
 * attachment.
 */
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Warehouse.DAL.YL;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.NewFrame
{
    /// <summary>
    /// 分档机组件查询报表
    /// </summary>
    public class StepperComponentsNewController : BaseController
    {
         /// <summary>
         /// Created with the controller and used by every action below. Each action calls exactly
         /// one query method on it and does no other data access.
         /// </summary>
         StepperComponentsDal DT = new global::Warehouse.DAL.YL.StepperComponentsDal();
        /// <summary>
        /// 分档机组件查询报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/StepperComponents/StepperComponents")]
        [HttpPost]
        public IHttpActionResult Stepper(StepperComponentModel model)
        {
            try
            {
                // Stays empty when no serial numbers were given, so the query method receives ""
                // instead of a list.
                string serial = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Input may use Windows or Unix line endings. Splitting on both turns each
                    // pasted line into one entry, and RemoveEmptyEntries drops blank lines.
                    var Serials = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Trimming happens before Distinct, so " A1 " and "A1" collapse into one
                    // entry. Each single quote is doubled, and lines that were only whitespace are
                    // removed after trimming.
                    var sers = Serials.Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    // Worked example: input "A1\r\nB'2\n A1 " gives the list [A1, B''2], so the
                    // joined and wrapped result is 'A1','B''2'. If every line was whitespace, the
                    // list is empty and the result is the two characters ''.
                    serial = string.Join("','", sers);
                    serial = "'" + serial + "'";

                }

                // The query method receives the serial string together with the test-time range,
                // work order, line, return value and workshop filters from the model.
                var DataList = DT.Stepper(serial, model.TestTimeBegin, model.TestTimeEnd, model.WorkOrder, model.Line, model.ReturnValue, model.WorkShop);

                return Json(DataList);
            }
            catch (Exception exception)
            {
                // Any exception from parsing or the query is handed to Failure from BaseController
                // instead of being rethrown.
                return Failure(exception);
            }

        }

        /// <summary>
        /// 分档机组件查询报表(技改)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/StepperComponents/GradingQuery")]
        public IHttpActionResult GradingQuery(StepperComponentModel model)
        {
            try
            {
                // Prepares the serial string the same way as Stepper, then calls gradequery with
                // the same filter set.
                string serial = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var Serials = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var sers = Serials.Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serial = string.Join("','", sers);
                    serial = "'" + serial + "'";

                }

                var DataList = DT.gradequery( serial, model.TestTimeBegin, model.TestTimeEnd,model.WorkOrder, model.Line, model.ReturnValue, model.WorkShop);

                return Json(DataList);
            }
            catch (Exception exception)
            {
                return Failure(exception);
            }
        }

        /// <summary>
        /// 分档机组件查询报表(制绒)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/StepperComponents/StepperComponentsZR")]
        [HttpPost]
        public IHttpActionResult StepperZR(StepperComponentModel model)
        {
            try
            {
                // Prepares the serial string the same way as Stepper. The call below passes Sales
                // instead of ReturnValue and WorkShop.
                string serial = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var Serials = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var sers = Serials.Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serial = string.Join("','", sers);
                    serial = "'" + serial + "'";

                }

                var DataList = DT.StepperZR(serial, model.TestTimeBegin, model.TestTimeEnd, model.WorkOrder, model.Line, model.Sales);

                return Json(DataList);
            }
            catch (Exception exception)
            {
                return Failure(exception);
            }

        }

        /// <summary>
        /// 分档机组件查询报表(多栏智能)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/StepperComponents/StepperComponentsDLZX")]
        [HttpPost]
        public IHttpActionResult StepperDLZX(StepperComponentModel model)
        {
            try
            {
                // Prepares the serial string the same way as Stepper. The call below passes no
                // WorkShop filter.
                string serial = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var Serials = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var sers = Serials.Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serial = string.Join("','", sers);
                    serial = "'" + serial + "'";

                }

                var DataList = DT.StepperDLZX(serial, model.TestTimeBegin, model.TestTimeEnd, model.WorkOrder, model.Line, model.ReturnValue);

                return Json(DataList);
            }
            catch (Exception exception)
            {
                return Failure(exception);
            }

        }

        /// <summary>
        /// 下载分档机组件查询报表报表GET
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/StepperComponents/StepperComponentsGet")]
        [HttpPost]
        public HttpResponseMessage DownloadStepperComponentsReportGet(StepperComponentModel model)
        {
            try
            {
                // Builds an .xls workbook in memory with one sheet. The sheet is fetched back by
                // index 0 further down.
                var hssfworkbook = new HSSFWorkbook();
                hssfworkbook.CreateSheet("分档机组件查询报表");

                // Two styles are used: a bold, sea-green, bordered header style and a bordered,
                // centred style for data cells.
                ICellStyle cellStyle_List = hssfworkbook.CreateCellStyle();
                ICellStyle cellStyle_Head = hssfworkbook.CreateCellStyle();
                cellStyle_Head.FillForegroundColor = HSSFColor.SeaGreen.Index;
                cellStyle_Head.FillPattern = FillPattern.SolidForeground;
                HSSFFont fontTitle = (HSSFFont)hssfworkbook.CreateFont();
                fontTitle.FontHeightInPoints = 11;
                fontTitle.FontName = "Arial";
                fontTitle.IsBold = true;
                cellStyle_Head.SetFont(fontTitle);
                cellStyle_Head.BorderTop = BorderStyle.Thin;//细实线 
                cellStyle_Head.BorderBottom = BorderStyle.Thin;
                cellStyle_Head.BorderLeft = BorderStyle.Thin;
                cellStyle_Head.BorderRight = BorderStyle.Thin;

                cellStyle_List.BorderTop = BorderStyle.Thin;//细实线 
                cellStyle_List.BorderBottom = BorderStyle.Thin;
                cellStyle_List.BorderLeft = BorderStyle.Thin;
                cellStyle_List.BorderRight = BorderStyle.Thin;
                cellStyle_List.Alignment = HorizontalAlignment.Center;
                cellStyle_Head.Alignment = HorizontalAlignment.Center;
                ISheet sheet = null;
                sheet = hssfworkbook.GetSheetAt(0);

                IRow dataRow = null;
                int rowIndex = 0;
                List<string> excelHeadList = new List<string> { "组件序列号", "线别", "位置", "时间", "错误信息" };
                // NPOI column widths are in 1/256 of a character. 5120 makes the serial number
                // column 20 characters wide, and the other four columns get 5000.
                sheet.SetColumnWidth(0, 5120);
                for (int i = 1; i < excelHeadList.Count; i++)
                {
                    sheet.SetColumnWidth(i, 5000);
                }
                // On a freshly created sheet LastRowNum is 0, so the header row is written at row
                // 0.
                rowIndex = sheet.LastRowNum;
                dataRow = sheet.CreateRow(rowIndex);
                for (var i = 0; i < excelHeadList.Count; i++)
                {

                    dataRow.CreateCell(i).SetCellValue(excelHeadList[i]);
                    dataRow.GetCell(i).CellStyle = cellStyle_Head;
                }

                string serial = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var Serials = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var sers = Serials.Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serial = string.Join("','", sers);
                    serial = "'" + serial + "'";

                }
                // Runs the same query as the Stepper action, so the file holds the same rows as
                // that action's JSON.
                var T = DT.Stepper(serial, model.TestTimeBegin, model.TestTimeEnd, model.WorkOrder, model.Line, model.ReturnValue, model.WorkShop);

                // Each item is read dynamically by field name. A missing field or a null value
                // throws, and the whole download then ends in the 500 response.
                foreach (dynamic item in T.ToList())
                {
                    // Each data row goes one below the current last row, so the rows land at 1, 2,
                    // 3 and so on, after the header.
                    rowIndex = sheet.LastRowNum + 1;
                    dataRow = sheet.CreateRow(rowIndex);
                    // The five cells follow the order of excelHeadList: serial, line, position
                    // (return_value), time and error message.
                    dataRow.CreateCell(0).SetCellValue(item.serial_nbr.ToString());
                    dataRow.GetCell(0).CellStyle = cellStyle_List;
                    dataRow.CreateCell(1).SetCellValue(item.line_id.ToString());
                    dataRow.GetCell(1).CellStyle = cellStyle_List;
                    dataRow.CreateCell(2).SetCellValue(item.return_value.ToString());
                    dataRow.GetCell(2).CellStyle = cellStyle_List;
                    dataRow.CreateCell(3).SetCellValue(item.time.ToString());
                    dataRow.GetCell(3).CellStyle = cellStyle_List;
                    dataRow.CreateCell(4).SetCellValue(item.error_msg.ToString());
                    dataRow.GetCell(4).CellStyle = cellStyle_List;

                }

                // The workbook is written into a memory stream that the response content takes
                // over.
                MemoryStream file = new MemoryStream();
                hssfworkbook.Write(file);
                file.Flush();
                // Rewinding is required because Write leaves the position at the end. Without it
                // StreamContent would send an empty body.
                file.Position = 0;
                var result = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StreamContent(file)
                };
                // A generic binary content type with an attachment disposition makes the client
                // save the response as a file under the given .xls name.
                result.Content.Headers.ContentType =
                    new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition =
                    new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = $"分档机组件查询报表.xls"
                    };
                return result;

            }
            catch (Exception e)
            {
            }

            // Reached only when something inside the try threw. The exception is discarded and the
            // caller receives a bare 500 with no body.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }
}
