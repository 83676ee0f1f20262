/*
 * Serves workshop quality statistics over HTTP POST, either as JSON for display or as .xls
 * workbooks built with NPOI for download. Each action turns the newline-separated serial numbers
 * in the request into a quoted, comma-separated string and passes it, with the time range and
 * other filters, to the shared QualityStatisticsDal. The summary action and its export read
 * DT.Quality, and the summary action also reads DT.Quality2. The detail action and its export read
 * DT.Quality3 and use the same placeholders for null columns. The JSON actions report errors
 * through Failure, while the exports answer with a bare 500 status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Warehouse.DAL.YL;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.NewFrame
{
    /// <summary>
    /// Controller whose JSON actions wrap their results and errors with the Success and Failure
    /// helpers from BaseController.
    /// </summary>
    public class QualityStatisticsNewController : BaseController
    {

        /// <summary>
        /// Single data-access object used by all four actions; every query result in this
        /// controller comes from it.
        /// </summary>
        private QualityStatisticsDal DT = new QualityStatisticsDal();




        /// <summary>
        /// 质量统计
        /// </summary>
        [HttpPost]
        [Route("api/QualityStatistics/QualityNew")]
        public IHttpActionResult QualityNew(QualityModel model)
        {

            // The filters are read before the try block, so a null model throws here instead of
            // being turned into a Failure result.
            var workOrder = model.WorkOrder;
            var TestTimeBegin = model.TestTimeBegin;
            var TestTimeEnd = model.TestTimeEnd;
            try
            {
                // Stays empty when no serial numbers are sent, and that empty string is what the
                // query methods then receive.
                var serialnum = "";
                if (!string.IsNullOrEmpty(model.Serialnum))
                {
                    // Splits on CRLF or LF, trims each entry, doubles single quotes, removes
                    // duplicates and drops blank entries; for example "A1\r\n A2 \n\nA1\nO'K"
                    // becomes A1, A2, O''K. Trimming happens before Distinct and the blank check,
                    // so " A1" and "A1" count as one entry and whitespace-only lines are removed.
                    var list3 = model.Serialnum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    // Joining with ',' and then wrapping in quotes gives 'A1','A2','O''K', where
                    // every value sits inside its own pair of quotes.
                    serialnum = string.Join($"','", list3);
                    serialnum = $"'{serialnum}'";

                }


                // Both queries receive identical filters, and their results are returned side by
                // side rather than merged.
                var data1 = DT.Quality(workOrder, serialnum, TestTimeBegin, TestTimeEnd);

                var data2 = DT.Quality2(workOrder, serialnum, TestTimeBegin, TestTimeEnd);


                var data = new List<object>();

                // Each anonymous object carries its rows under a different property name, data1 or
                // data2, and the type tag gives the client a uniform key for telling the two sets
                // apart.
                data.Add(new { data1, type = "1" });
                data.Add(new { data2, type = "2" });
                return Success(new { items = data }, false);



            }
            catch (Exception ex)
            {
                // Parsing or query exceptions are handed to Failure, so the client gets the
                // framework's error shape instead of an unhandled error.
                return Failure(ex, null);
            }

        }


        /// <summary>
        /// 质量统计报表
        /// </summary>
        [HttpPost]
        [Route("api/QualityStatisticsNewExcel/QualityNewExcel")]
        public HttpResponseMessage QualityStatisticsNewExcel(QualityModel model)
        {
            // Builds the summary report from DT.Quality only; the Quality2 result set shown by
            // QualityNew is not part of the workbook.
            try
            {

                var workOrder = model.WorkOrder;
                var TestTimeBegin = model.TestTimeBegin;
                var TestTimeEnd = model.TestTimeEnd;
                // HSSF writes the legacy binary .xls format; the sheet created here is fetched
                // again below by index 0.
                HSSFWorkbook wb = new HSSFWorkbook();
                wb.CreateSheet("材料追溯报表");

                // Data cells get thin borders and centring; the header style adds the same
                // borders, a solid fill and bold 11-point Arial.
                ICellStyle cellDataStyle = wb.CreateCellStyle();//表格样式
                ICellStyle cellHeadStyle = wb.CreateCellStyle();
                // The fill colour is a palette index, and it only shows because the fill pattern
                // is set to SolidForeground on the next line.
                cellHeadStyle.FillForegroundColor = 57;
                cellHeadStyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont font2 = wb.CreateFont() as HSSFFont;
                font2.FontHeightInPoints = 11;
                font2.FontName = "Arial";
                font2.IsBold = true;
                cellHeadStyle.SetFont(font2);//字体样式
                cellHeadStyle.BorderTop = BorderStyle.Thin;//上边框
                cellHeadStyle.BorderBottom = BorderStyle.Thin;//下边框
                cellHeadStyle.BorderLeft = BorderStyle.Thin;//左边框
                cellHeadStyle.BorderRight = BorderStyle.Thin;//右边框
                cellDataStyle.BorderTop = BorderStyle.Thin;//上边框
                cellDataStyle.BorderBottom = BorderStyle.Thin;//下边框
                cellDataStyle.BorderLeft = BorderStyle.Thin;//左边框
                cellDataStyle.BorderRight = BorderStyle.Thin;//右边框
                cellDataStyle.Alignment = HorizontalAlignment.Center;//居中
                cellHeadStyle.Alignment = HorizontalAlignment.Center;//居中

                ISheet sheet = null;
                sheet = wb.GetSheetAt(0);
                //创建标题
                IRow head = null;
                // Twelve headers, matching the twelve cells (indices 0 to 11) that each data row
                // writes below.
                var stringList = new List<string> { "日期", "产线", "订单", "任务号", "组件版型", "报检数量", "A2快数", "总A2率", "问题明细", "块数", "问题比例", "评审走A1" };



                // Columns 1 through 11 get a width of 5000, in units of 1/256 of a character,
                // which is about 19 characters; column 0 keeps the sheet default.
                for (int h = 1; h < stringList.Count; h++)
                {
                    sheet.SetColumnWidth(h, 5000);
                }

                // On a fresh sheet LastRowNum is 0, so the header is placed in row 0.
                var iRowCount = sheet.LastRowNum;
                head = sheet.CreateRow(iRowCount);
                for (int j = 0; j < stringList.Count; j++)
                {
                    head.CreateCell(j).SetCellValue(stringList[j]);
                    head.GetCell(j).CellStyle = cellHeadStyle;
                }

                // Same serial-number parsing as in QualityNew, so both endpoints filter
                // identically for the same input.
                var serialnum = "";
                if (!string.IsNullOrEmpty(model.Serialnum))
                {
                    var list3 = model.Serialnum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serialnum = string.Join($"','", list3);
                    serialnum = $"'{serialnum}'";

                }

                foreach (var item in DT.Quality(workOrder, serialnum, TestTimeBegin, TestTimeEnd).ToList())
                {
                    // After the header, LastRowNum points at the last written row, so adding 1
                    // appends: the first data row lands at index 1, the next at 2.
                    int IRowCount = sheet.LastRowNum + 1;//索引从0开始

                    head = sheet.CreateRow(IRowCount);
                    // Cell order follows the header list; for example 订单客户名称 goes under 订单 and 工单号
                    // under 任务号, so both lists must change together.
                    head.CreateCell(0).SetCellValue(item.日期.ToString());

                    head.GetCell(0).CellStyle = cellDataStyle;

                    head.CreateCell(1).SetCellValue(item.产线.ToString());
                    head.GetCell(1).CellStyle = cellDataStyle;
                    head.CreateCell(2).SetCellValue(item.订单客户名称.ToString());
                    head.GetCell(2).CellStyle = cellDataStyle;
                    head.CreateCell(3).SetCellValue(item.工单号.ToString());
                    head.GetCell(3).CellStyle = cellDataStyle;
                    head.CreateCell(4).SetCellValue(item.组件版型.ToString());
                    head.GetCell(4).CellStyle = cellDataStyle;
                    head.CreateCell(5).SetCellValue(item.报检数量.ToString());
                    head.GetCell(5).CellStyle = cellDataStyle;
                    head.CreateCell(6).SetCellValue(item.A2块数.ToString());

                    head.GetCell(6).CellStyle = cellDataStyle;
                    head.CreateCell(7).SetCellValue(item.总A2率.ToString());
                    head.GetCell(7).CellStyle = cellDataStyle;
                    head.CreateCell(8).SetCellValue(item.问题明细.ToString());
                    head.GetCell(8).CellStyle = cellDataStyle;
                    head.CreateCell(9).SetCellValue(item.块数.ToString());
                    head.GetCell(9).CellStyle = cellDataStyle;
                    head.CreateCell(10).SetCellValue(item.问题比例.ToString());
                    head.GetCell(10).CellStyle = cellDataStyle;
                    head.CreateCell(11).SetCellValue(item.评审走A1.ToString());
                    head.GetCell(11).CellStyle = cellDataStyle;
                }


                // The whole workbook is built in memory before it is sent; nothing is written to
                // disk.
                MemoryStream ms = new MemoryStream();//内存流
                wb.Write(ms);
                ms.Flush();
                // Rewinding is required because Write leaves the position at the end, and
                // StreamContent would then send an empty body.
                ms.Position = 0;

                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                // A generic binary type together with an attachment disposition makes browsers
                // download the file under the given name; both exports use the same file name.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "车间质量问题统计报表.xls" };
                return result;
            }
            catch (Exception e)
            {
                // Any failure, including one in the query, yields a 500 with no body and no error
                // detail, unlike the JSON actions.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }



            return new HttpResponseMessage(HttpStatusCode.NoContent);

        }





        /// <summary>
        /// 质量问题明细统计
        /// </summary>
        [HttpPost]
        [Route("api/QualityStatistics/QualityDetailNew")]
        public IHttpActionResult QualityDetailNew(QualityModel model)
        {
            // As in QualityNew, these reads happen outside the try block.
            var workOrder = model.WorkOrder;
            var TestTimeBegin = model.TestTimeBegin;
            var TestTimeEnd = model.TestTimeEnd;
            try
            {
                var serialnum = "";
                if (!string.IsNullOrEmpty(model.Serialnum))
                {
                    var list3 = model.Serialnum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serialnum = string.Join($"','", list3);
                    serialnum = $"'{serialnum}'";

                }

                // The detail query takes flag, WorkerOrderDetail and DefectType together with the
                // serial list and time range.
                var data = DT.Quality3(model.flag, serialnum, TestTimeBegin, TestTimeEnd, model.WorkerOrderDetail, model.DefectType);

                List<dynamic> newdata = new List<dynamic>();

                // Each row is remapped into an object with Chinese property names, which become
                // the JSON keys the client reads.
                data.ForEach(x =>
                {
                    // Null columns become "-" for the serial, work order and defect type, and "_"
                    // for the date and position; the export below uses the same placeholders.
                    var serial = x.serial_nbr?.ToString() ?? "-";
                    var work = x.workorder?.ToString() ?? "-";
                    var deftype = x.defecttype?.ToString() ?? "-";
                    var createDate = x.create_date?.ToString() ?? "_";

                    // The serial value goes under 报废数量 and the work order under 施工代码; renaming a
                    // key changes the JSON the client receives.
                    newdata.Add(new { 报废数量 = serial, 施工代码 = work, 缺陷代码 = deftype, 报检时间 = createDate, 缺陷位置 = x.defect_position?.ToString() ?? "_" });


                });
                return Success(new { items = newdata }, false);



            }
            catch (Exception ex)
            {
                return Failure(ex, null);
            }

        }


        /// <summary>
        /// 质量问题明细统计报表导出
        /// </summary>
        [HttpPost]
        [Route("api/QualityStatisticsNewExcel/QualityDetailNewExcel")]
        public HttpResponseMessage QualityStatisticsDetailNewExcel(QualityModel model)
        {
            try
            {

                // Mirrors QualityStatisticsNewExcel, but it writes the detail rows from
                // DT.Quality3 into a five-column sheet.
                var workOrder = model.WorkOrder;
                var TestTimeBegin = model.TestTimeBegin;
                var TestTimeEnd = model.TestTimeEnd;
                HSSFWorkbook wb = new HSSFWorkbook();
                wb.CreateSheet("车间质量问题统计报表");

                ICellStyle cellDataStyle = wb.CreateCellStyle();//表格样式
                ICellStyle cellHeadStyle = wb.CreateCellStyle();
                cellHeadStyle.FillForegroundColor = 57;
                cellHeadStyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont font2 = wb.CreateFont() as HSSFFont;
                font2.FontHeightInPoints = 11;
                font2.FontName = "Arial";
                font2.IsBold = true;
                cellHeadStyle.SetFont(font2);//字体样式
                cellHeadStyle.BorderTop = BorderStyle.Thin;//上边框
                cellHeadStyle.BorderBottom = BorderStyle.Thin;//下边框
                cellHeadStyle.BorderLeft = BorderStyle.Thin;//左边框
                cellHeadStyle.BorderRight = BorderStyle.Thin;//右边框
                cellDataStyle.BorderTop = BorderStyle.Thin;//上边框
                cellDataStyle.BorderBottom = BorderStyle.Thin;//下边框
                cellDataStyle.BorderLeft = BorderStyle.Thin;//左边框
                cellDataStyle.BorderRight = BorderStyle.Thin;//右边框
                cellDataStyle.Alignment = HorizontalAlignment.Center;//居中
                cellHeadStyle.Alignment = HorizontalAlignment.Center;//居中

                ISheet sheet = null;
                sheet = wb.GetSheetAt(0);
                //创建标题
                IRow head = null;
                // Five headers, matching cells 0 to 4 in each data row below.
                var stringList = new List<string> { "序列号", "工单号", "问题描述", "记录时间", "不良位置" };


                // Column 0 holds the serial numbers and is set wider than the other columns, which
                // are set to 5000 by the loop.
                sheet.SetColumnWidth(0, 8000);
                for (int h = 1; h < stringList.Count; h++)
                {
                    sheet.SetColumnWidth(h, 5000);
                }

                var iRowCount = sheet.LastRowNum;
                head = sheet.CreateRow(iRowCount);
                for (int j = 0; j < stringList.Count; j++)
                {
                    head.CreateCell(j).SetCellValue(stringList[j]);
                    head.GetCell(j).CellStyle = cellHeadStyle;
                }

                var serialnum = "";
                if (!string.IsNullOrEmpty(model.Serialnum))
                {
                    var list3 = model.Serialnum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serialnum = string.Join($"','", list3);
                    serialnum = $"'{serialnum}'";

                }

                // Same query and filters as QualityDetailNew, so the exported rows match the rows
                // that endpoint returns.
                foreach (var item in DT.Quality3(model.flag, serialnum, TestTimeBegin, TestTimeEnd, model.WorkerOrderDetail, model.DefectType).ToList())
                {
                    int IRowCount = sheet.LastRowNum + 1;//索引从0开始

                    head = sheet.CreateRow(IRowCount);
                    // Uses the same null placeholders as the JSON detail mapping, so a blank value
                    // reads the same in both outputs.
                    head.CreateCell(0).SetCellValue(item.serial_nbr?.ToString() ?? "-");

                    head.GetCell(0).CellStyle = cellDataStyle;

                    head.CreateCell(1).SetCellValue(item.workorder?.ToString() ?? "-");
                    head.GetCell(1).CellStyle = cellDataStyle;
                    head.CreateCell(2).SetCellValue(item.defecttype?.ToString() ?? "-");
                    head.GetCell(2).CellStyle = cellDataStyle;
                    head.CreateCell(3).SetCellValue(item.create_date?.ToString() ?? "_");
                    head.GetCell(3).CellStyle = cellDataStyle;
                    head.CreateCell(4).SetCellValue(item.defect_position?.ToString() ?? "_");
                    head.GetCell(4).CellStyle = cellDataStyle;
                }


                MemoryStream ms = new MemoryStream();//内存流
                wb.Write(ms);
                ms.Flush();
                // Reset to the start so the response streams the whole workbook.
                ms.Position = 0;

                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "车间质量问题统计报表.xls" };
                return result;
            }
            catch (Exception e)
            {
                // As in the other export, the exception is not returned to the caller; only the
                // status code is sent.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }



            return new HttpResponseMessage(HttpStatusCode.NoContent);

        }


    }
}
