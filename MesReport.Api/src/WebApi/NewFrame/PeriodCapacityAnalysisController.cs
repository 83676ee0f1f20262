/*
 * Serves a period capacity analysis report over HTTP POST. Every endpoint calls one method on the
 * shared data-access object `fp` and passes along the request model's fields. Most JSON endpoints
 * pivot the returned rows into one list per metric, wrap those lists in a single-element
 * `dataList`, and return it through `Success(..., false)`; any exception goes to `Failure(ex)`.
 * The Excel endpoint runs the same query as `QueryInfoNew`, writes an in-memory .xls workbook with
 * a styled header row and one row per result, and streams it back as a download.
 * `QueryProductionQtyLXYLLine` returns the data-access result without reshaping it.
 */
using System;
using Apewer;
using Apewer.AspNetBridge;
using System.Linq;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Warehouse.DAL.PeriodCapacityAnalysisDal;
using System.Collections.Generic;
using One.MesReport;
using One.MesReport.Web;

namespace Warehouse.WebApi.NewFrame
{
    /// <summary>
    /// Each action's `Route` is appended to this prefix, so the group-leader endpoint answers at
    /// api/PeriodCapacityAnalysisNew/PeriodCapacityAnalysisNewZx.
    /// </summary>
    [RoutePrefix("api/PeriodCapacityAnalysisNew")]
    public class PeriodCapacityAnalysisController : BaseController
    {
        /// <summary>
        /// A single data-access instance is created with the controller and used by every action
        /// below; none of them reset or replace it.
        /// </summary>
        PeriodCapacityAnalysisDal fp = new PeriodCapacityAnalysisDal();

        // POST: api/PeriodCapacityAnalysisNew/PeriodCapacityAnalysisNew
        /// <summary>
        /// 时段产能分析表
        /// </summary>
        [Route("PeriodCapacityAnalysisNew"), HttpPost]
        public IHttpActionResult QueryInfoNew(PeriodCapacityAnalysisModel model)
        {
            try
            {
                // Passes six request fields; each returned row exposes the six metrics that the
                // loop below reads by name.
                var data = fp.QueryInfo(model.WorkShop, model.Station, model.TestDateBegin, model.TestTimeBegin, model.xdata, model.Intervalhour);

                // This list only ever receives one element, so clients read the metric arrays from
                // Data[0].
                var dataList = new List<object>();

                var times = new List<object>();
                var averCapacity = new List<object>();
                var yield = new List<object>();

                var remaTime = new List<object>();
                var remaYield = new List<object>();
                var remaAverCapacity = new List<object>();

                // One pass keeps the six lists index-aligned, so element i of every list comes
                // from row i; an empty result still produces one dataList entry holding six empty
                // arrays.
                data.ForEach(x =>
                {
                    // Each value is wrapped in an object whose single property is named after the
                    // metric, so with two rows `times` becomes [{times:a},{times:b}] instead of a
                    // bare array.
                    times.Add(new { times = x.times });
                    averCapacity.Add(new { 基准均产 = x.基准均产 });
                    yield.Add(new { 时段产量 = x.时段产量 });

                    remaTime.Add(new { 剩余时间 = x.剩余时间 });
                    remaYield.Add(new { 剩余产量 = x.剩余产量 });
                    remaAverCapacity.Add(new { 剩余均产 = x.剩余均产 });
                });

                dataList.Add(new
                {
                    times = times,
                    averCapacity = averCapacity,
                    yield = yield,
                    remaTime = remaTime,
                    remaYield = remaYield,
                    remaAverCapacity = remaAverCapacity
                });

                // The payload is { Data: [ { times, averCapacity, yield, remaTime, remaYield,
                // remaAverCapacity } ] }.
                return Success(new { Data = dataList }, false);
            }
            catch (Exception ex)
            {
                // Because the try covers both the query and the reshaping, a failure in either
                // step is reported through Failure instead of propagating out of the action.
                return Failure(ex);
            }

        }

        // POST: api/PeriodCapacityAnalysisNew/PeriodCapacityAnalysisNewZx
        /// <summary>
        /// 时段产能分析表组长
        /// </summary>
        [Route("PeriodCapacityAnalysisNewZx"), HttpPost]
        public IHttpActionResult QueryInfoNewZx(PeriodCapacityAnalysisModel model)
        {
            try
            {
                // Unlike QueryInfoNew, only workshop, station and begin time are passed, so
                // TestDateBegin, xdata and Intervalhour in the model have no effect here.
                var data = fp.QueryInfoZx(model.WorkShop,  model.Station, model.TestTimeBegin);

                var dataList = new List<object>();

                var times = new List<object>();
                var averCapacity = new List<object>();
                var yield = new List<object>();

                var remaTime = new List<object>();
                var remaYield = new List<object>();
                var remaAverCapacity = new List<object>();

                data.ForEach(x =>
                {
                    // Uses the same six-list shape and property names as QueryInfoNew, so one
                    // client parser can read both endpoints.
                    times.Add(new { times = x.times });
                    averCapacity.Add(new { 基准均产 = x.基准均产 });
                    yield.Add(new { 时段产量 = x.时段产量 });

                    remaTime.Add(new { 剩余时间 = x.剩余时间 });
                    remaYield.Add(new { 剩余产量 = x.剩余产量 });
                    remaAverCapacity.Add(new { 剩余均产 = x.剩余均产 });
                });

                dataList.Add(new
                {
                    times = times,
                    averCapacity = averCapacity,
                    yield = yield,
                    remaTime = remaTime,
                    remaYield = remaYield,
                    remaAverCapacity = remaAverCapacity
                });

                return Success(new { Data = dataList }, false);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }

        }



        // POST: api/PeriodCapacityAnalysisNew/PeriodCapacityAnalysisNewExcel
        /// <summary>
        /// 时段产能分析表导出excel
        /// </summary>
        [HttpPost]
        [Route("PeriodCapacityAnalysisNewExcel")]
        public HttpResponseMessage DownloadPackOutReportGet(PeriodCapacityAnalysisModel model)
        {
            try
            {
                // HSSF writes the binary .xls format, which matches the .xls file name set on the
                // response.
                HSSFWorkbook workBook = new HSSFWorkbook();

                //创建数据sheet
                workBook.CreateSheet("时段产能分析报表");

                //数据表格样式
                ICellStyle format = workBook.CreateCellStyle();
                //表头
                ICellStyle title = workBook.CreateCellStyle();


                // A foreground colour is only painted when FillPattern is SolidForeground, so
                // these two settings have to be made together.
                title.FillForegroundColor = 57;
                title.FillPattern = FillPattern.SolidForeground;

                // The cast works because an HSSF workbook creates HSSF fonts.
                HSSFFont fontTitle = (HSSFFont)workBook.CreateFont();

                fontTitle.FontHeightInPoints = 11; //设置字体大小  
                fontTitle.FontName = "Arial"; //字体名称  
                fontTitle.IsBold = true; //是否粗体显示  
                title.SetFont(fontTitle);


                //表头边框
                title.BorderTop = BorderStyle.Thin;
                title.BorderBottom = BorderStyle.Thin;
                title.BorderLeft = BorderStyle.Thin;
                title.BorderRight = BorderStyle.Thin;

                //表格边框
                format.BorderTop = BorderStyle.Thin;
                format.BorderBottom = BorderStyle.Thin;
                format.BorderLeft = BorderStyle.Thin;
                format.BorderRight = BorderStyle.Thin;

                format.Alignment = HorizontalAlignment.Center;
                title.Alignment = HorizontalAlignment.Center;

                //获取数据sheet
                ISheet sheet = null;

                // Index 0 is the sheet created just above, since the workbook holds no other
                // sheet.
                sheet = workBook.GetSheetAt(0);

                IRow row = null;



                //导出excel获取时段产能分析数据
                var exportList = new List<string> { "时间段", "7~8", "8~9", "9~10", "10~11", "11~12", "12~13", "13~14", "14~15", "15~16", "16~17", "17~18", "18~19" };

                //设置第一列excel表格宽度  
                sheet.SetColumnWidth(0, 20 * 256);
                //设置列宽
                for (var i = 1; i < exportList.Count; i++)
                {
                    // Widths are measured in 1/256 of a character; 5000 is about 19.5 characters,
                    // a little narrower than column 0's 20 * 256 = 5120.
                    sheet.SetColumnWidth(i, 5000);
                }

                // On a sheet that has no rows yet, LastRowNum is 0, so the header row lands at row
                // 0.
                int rowIndex = sheet.LastRowNum;

                row = sheet.CreateRow(rowIndex);

                //游览列名放表格首
                for (int i = 0; i < exportList.Count; i++)
                {
                    // Header cell i lines up with data column i, and labels 1 to 12 are the same
                    // keys that each data row reads through GetValue below.
                    row.CreateCell(i).SetCellValue(exportList[i]);
                    //给单元格赋值样式
                    row.GetCell(i).CellStyle = title;
                }

                // Runs the same query with the same arguments as the QueryInfoNew endpoint; here
                // each row is read through wks_id and GetValue with the slot labels as keys.
                var exportData = fp.QueryInfo(model.WorkShop, model.Station, model.TestDateBegin, model.TestTimeBegin, model.xdata, model.Intervalhour);

                foreach (var item in exportData.ToList())
                {

                    // Each item is appended after the current last row: the header is row 0, so
                    // the first item goes to row 1, the next to row 2, and so on.
                    int rowl = sheet.LastRowNum + 1;
                    row = sheet.CreateRow(rowl);

                    // Column 0 holds wks_id as text, beneath the first header label.
                    row.CreateCell(0).SetCellValue(item.wks_id.ToString());
                    row.GetCell(0).CellStyle = format;

                    // Each slot value is written as text with a "%" suffix, so the spreadsheet
                    // cells hold strings, not numbers; GetValue throws if the row has no such slot
                    // key and the whole export falls to the 500 path.
                    row.CreateCell(1).SetCellValue(item.GetValue("7~8").ToString() + "%");
                    row.GetCell(1).CellStyle = format;

                    row.CreateCell(2).SetCellValue(item.GetValue("8~9").ToString() + "%");
                    row.GetCell(2).CellStyle = format;

                    row.CreateCell(3).SetCellValue(item.GetValue("9~10").ToString() + "%");
                    row.GetCell(3).CellStyle = format;

                    row.CreateCell(4).SetCellValue(item.GetValue("10~11").ToString() + "%");
                    row.GetCell(4).CellStyle = format;

                    row.CreateCell(5).SetCellValue(item.GetValue("11~12").ToString() + "%");
                    row.GetCell(5).CellStyle = format;

                    row.CreateCell(6).SetCellValue(item.GetValue("12~13").ToString() + "%");
                    row.GetCell(6).CellStyle = format;

                    row.CreateCell(7).SetCellValue(item.GetValue("13~14").ToString() + "%");
                    row.GetCell(7).CellStyle = format;

                    row.CreateCell(8).SetCellValue(item.GetValue("14~15").ToString() + "%");
                    row.GetCell(8).CellStyle = format;

                    row.CreateCell(9).SetCellValue(item.GetValue("15~16").ToString() + "%");
                    row.GetCell(9).CellStyle = format;

                    row.CreateCell(10).SetCellValue(item.GetValue("16~17").ToString() + "%");
                    row.GetCell(10).CellStyle = format;

                    row.CreateCell(11).SetCellValue(item.GetValue("17~18").ToString() + "%");
                    row.GetCell(11).CellStyle = format;

                    row.CreateCell(12).SetCellValue(item.GetValue("18~19").ToString() + "%");
                    // Columns 1 to 12 follow the order of exportList; if a slot is added to or
                    // removed from the header, a matching cell has to be written here, or the
                    // columns fall out of line.
                    row.GetCell(12).CellStyle = format;
                }

                //导出
                MemoryStream ms = new MemoryStream();

                // Writing leaves the stream positioned at its end.
                workBook.Write(ms);

                ms.Flush();

                // Rewinding is required because StreamContent reads from the current position;
                // without it the downloaded file would be empty.
                ms.Position = 0;

                HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);

                // The response content now owns the stream and disposes it along with the
                // response.
                result.Content = new StreamContent(ms);

                // A generic binary type is used, so the client relies on the .xls file name to
                // open the file correctly.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                // An attachment disposition makes the browser save the workbook under this name
                // instead of showing it inline.
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "时段产能分析报表.xls"
                };

                // On success the method returns from here, so the return after the catch runs only
                // on the error path.
                return result;


            }
            catch (Exception)
            {
            }

            // Reached only when building the workbook throws: the catch discards the exception, so
            // the caller gets an empty 500 without an error body, unlike the JSON endpoints
            // which return Failure(ex).
            return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }
        #region 线体
        // POST: api/PeriodCapacityAnalysisNew/PeriodCapacityAnalysisNewLine
        /// <summary>
        /// 时段产能分析表-线体
        /// </summary>
        [Route("PeriodCapacityAnalysisNewLine"), HttpPost]
        public IHttpActionResult QueryInfoLineNew(PeriodCapacityAnalysisLineModel model)
        {
            try
            {
                // The line variant passes a line id and both begin and end times; its rows are
                // tuples, and Item1 to Item6 are mapped below to the same metric names as the
                // other endpoints.
                var data = fp.QueryInfoLine(model.WorkShop, model.LineId, model.Station, model.TestTimeBegin, model.TestTimeEnd);

                var dataList = new List<object>();

                var times = new List<object>();
                var averCapacity = new List<object>();
                var yield = new List<object>();

                var remaTime = new List<object>();
                var remaYield = new List<object>();
                var remaAverCapacity = new List<object>();

                data.ForEach(x =>
                {
                    // Reading by tuple position means the order of the items returned by
                    // QueryInfoLine has to match this mapping, otherwise values end up under the
                    // wrong metric names.
                    times.Add(new { times = x.Item1 });
                    averCapacity.Add(new { 基准均产 = x.Item2 });
                    yield.Add(new { 时段产量 = x.Item3 });

                    remaTime.Add(new { 剩余时间 = x.Item4 });
                    remaYield.Add(new { 剩余产量 = x.Item5 });
                    remaAverCapacity.Add(new { 剩余均产 = x.Item6 });
                });

                dataList.Add(new
                {
                    times = times,
                    averCapacity = averCapacity,
                    yield = yield,
                    remaTime = remaTime,
                    remaYield = remaYield,
                    remaAverCapacity = remaAverCapacity
                });

                return Success(new { Data = dataList }, false);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }

        }
        #endregion

        #region 线体预览
        // POST: api/PeriodCapacityAnalysisNew/PeriodCapacityAnalysisNewLineYL
        /// <summary>
        /// 时段产能分析表-线体
        /// </summary>
        [Route("PeriodCapacityAnalysisNewLineYL"), HttpPost]
        public IHttpActionResult QueryInfoLineYLNew(PeriodCapacityAnalysisLineModel model)
        {
            try
            {
                // Takes the same arguments as QueryInfoLine, but its rows expose named properties
                // instead of tuple items; the response shape is identical.
                var data = fp.QueryInfoLineYL(model.WorkShop, model.LineId, model.Station,  model.TestTimeBegin, model.TestTimeEnd);

                var dataList = new List<object>();

                var times = new List<object>();
                var averCapacity = new List<object>();
                var yield = new List<object>();

                var remaTime = new List<object>();
                var remaYield = new List<object>();
                var remaAverCapacity = new List<object>();

                data.ForEach(x =>
                {
                    times.Add(new { times = x.times });
                    averCapacity.Add(new { 基准均产 = x.基准均产 });
                    yield.Add(new { 时段产量 = x.时段产量 });

                    remaTime.Add(new { 剩余时间 = x.剩余时间 });
                    remaYield.Add(new { 剩余产量 = x.剩余产量 });
                    remaAverCapacity.Add(new { 剩余均产 = x.剩余均产 });
                });

                dataList.Add(new
                {
                    times = times,
                    averCapacity = averCapacity,
                    yield = yield,
                    remaTime = remaTime,
                    remaYield = remaYield,
                    remaAverCapacity = remaAverCapacity
                });

                return Success(new { Data = dataList }, false);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }

        }
        #endregion

        #region 线体良率
        // POST: api/PeriodCapacityAnalysisNew/PeriodCapacityAnalysisNewLineBBYL
        /// <summary>
        /// 时段产能分析表-线体
        /// </summary>
        [Route("PeriodCapacityAnalysisNewLineBBYL"), HttpPost]
        public IHttpActionResult QueryInfoLineBBYLNew(PeriodCapacityAnalysisLineModel model)
        {
            try
            {
                // Same inputs and response shape as the line preview endpoint; only the
                // data-access method differs.
                var data = fp.QueryInfoLineBBYL(model.WorkShop, model.LineId, model.Station,  model.TestTimeBegin, model.TestTimeEnd);

                var dataList = new List<object>();

                var times = new List<object>();
                var averCapacity = new List<object>();
                var yield = new List<object>();

                var remaTime = new List<object>();
                var remaYield = new List<object>();
                var remaAverCapacity = new List<object>();

                data.ForEach(x =>
                {
                    times.Add(new { times = x.times });
                    averCapacity.Add(new { 基准均产 = x.基准均产 });
                    yield.Add(new { 时段产量 = x.时段产量 });

                    remaTime.Add(new { 剩余时间 = x.剩余时间 });
                    remaYield.Add(new { 剩余产量 = x.剩余产量 });
                    remaAverCapacity.Add(new { 剩余均产 = x.剩余均产 });
                });

                dataList.Add(new
                {
                    times = times,
                    averCapacity = averCapacity,
                    yield = yield,
                    remaTime = remaTime,
                    remaYield = remaYield,
                    remaAverCapacity = remaAverCapacity
                });

                return Success(new { Data = dataList }, false);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }

        }
        #endregion

        #region 线体组长
        // POST: api/PeriodCapacityAnalysisNew/PeriodCapacityAnalysisNewLineBZ
        /// <summary>
        /// 时段产能分析表组长
        /// </summary>
        [Route("PeriodCapacityAnalysisNewLineBZ"), HttpPost]
        public IHttpActionResult QueryInfoBZLineNew(PeriodCapacityAnalysisLineModel model)
        {
            try
            {
                // This variant returns only two of the metrics, so clients must not expect
                // averCapacity or the remaining-value arrays in Data[0].
                var data = fp.QueryInfoBZLine(model.WorkShop, model.LineId, model.Station, model.TestTimeBegin, model.TestTimeEnd);

                var dataList = new List<object>();

                var times = new List<object>();
                var yield = new List<object>();

                data.ForEach(x =>
                {
                    times.Add(new { times = x.times });
                    yield.Add(new { 时段产量 = x.时段产量 });
                });

                // The payload carries just times and yield, still index-aligned and wrapped in a
                // single-element list.
                dataList.Add(new
                {
                    times = times,
                    yield = yield,
                });

                return Success(new { Data = dataList }, false);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }

        }
        #endregion

        #region
        // POST: api/PeriodCapacityAnalysisNew/QueryProductionQtyLXYLLine
        /// <summary>
        /// 产量-时段产量分析报表-线形图数据
        /// </summary>
        [Route("QueryProductionQtyLXYLLine"), HttpPost]
        public IHttpActionResult QueryProductionQtyLXYLLine(PeriodCapacityAnalysisLineModel model)
        {
            try
            {
                // LineId is not passed here, even though the model carries it.
                var data = fp.QueryProductionQtyLXYLLine(model.WorkShop, model.Station, model.TestTimeBegin, model.TestTimeEnd);
                // The data-access result is returned as-is, without the Data wrapper or the
                // per-metric lists the other endpoints use.
                return Success(data, false);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }

        }
        #endregion
    }
}
