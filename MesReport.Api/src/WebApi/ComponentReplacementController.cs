/*
 * Exposes two POST endpoints that both run the same query on the shared ComponentReplacementDal
 * instance: QueryInfoNew returns the rows as JSON, and DownloadPackOutReportGet writes them into
 * an .xls workbook as a file download. QueryInfoNew first rewrites the newline-separated SerialNum
 * text into a quoted, comma-separated list before querying. DownloadPackOutReportGet passes the
 * model to the query unchanged.
 */
using Warehouse.DAL.ComponentReplacement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using Apewer.AspNetBridge;

using Warehouse.WebApi.Model;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 元器件替代
    /// </summary>
    [RoutePrefix("api/ComponentReplacement")]
    public class ComponentReplacementController : BaseController
    {
        /// <summary>
        /// One DAL instance is created with each controller instance and is used by both endpoints.
        /// </summary>
        ComponentReplacementDal CRD = new ComponentReplacementDal();
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("QueryInfoNew")]
        [HttpPost]
        public IHttpActionResult QueryInfoNew(ComponentReplacementModel model)
        {
            try
            {

                #region SN序列号
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Splits on CRLF or LF and drops empty lines, then trims each entry. The Where
                    // after the trim removes lines that held only whitespace.
                    var SN = One.OneExtensions.Distinct(model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim())).Where(s => !String.IsNullOrEmpty(s)).ToList();

                    // Each single quote is doubled before joining, so ["A1","B'2"] becomes
                    // A1','B''2, and the next line wraps it as 'A1','B''2'. If every line was
                    // blank, SN is empty and the result is ''.
                    model.SerialNum = string.Join("','", SN.Select(s => s.Replace("'", "''")));
                    model.SerialNum = "'" + model.SerialNum + "'";
                }
                #endregion


                List<dynamic> Details = new List<dynamic>();
                Details = CRD.QueryInfonew(model).ToList();

                return Success<List<dynamic>>(new DataContent<List<dynamic>>(Details), false, false);
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while parsing SerialNum, is returned through
                // Failure rather than propagated.
                return Failure(ex, null);
            }
        }

        /// <summary>
        /// 导出包装信息查询报表
        /// </summary>
        /// <returns></returns>
        [Route("ReportGet")]
        [HttpPost]
        public HttpResponseMessage DownloadPackOutReportGet(ComponentReplacementModel model)
        {
            try
            {
                // HSSF writes the legacy binary .xls format, which allows at most 65536 rows per
                // sheet. A larger result throws and ends in the 500 response below.
                HSSFWorkbook workbook = new HSSFWorkbook();
                #region 第一步：创建导出文件的工作簿
                workbook.CreateSheet("包装信息查询报表");
                #endregion

                #region 第二步：生成导出文件的样式
                ICellStyle BodyCellStyle = workbook.CreateCellStyle();
                ICellStyle HeadCellStyle = workbook.CreateCellStyle();
                HeadCellStyle.FillForegroundColor = 57;
                HeadCellStyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont HeadFont = (HSSFFont)workbook.CreateFont();
                HeadFont.FontHeightInPoints = 11;
                HeadFont.FontName = "Arial";
                HeadFont.IsBold = true;
                HeadCellStyle.SetFont(HeadFont);
                HeadCellStyle.BorderTop = BorderStyle.Thin;
                HeadCellStyle.BorderBottom = BorderStyle.Thin;
                HeadCellStyle.BorderLeft = BorderStyle.Thin;
                HeadCellStyle.BorderRight = BorderStyle.Thin;
                BodyCellStyle.BorderTop = BorderStyle.Thin;
                BodyCellStyle.BorderBottom = BorderStyle.Thin;
                BodyCellStyle.BorderLeft = BorderStyle.Thin;
                BodyCellStyle.BorderRight = BorderStyle.Thin;
                BodyCellStyle.Alignment = HorizontalAlignment.Center;
                HeadCellStyle.Alignment = HorizontalAlignment.Center;
                #endregion


                #region 第三步：生成导出文件的内容
                #region 生成标题
                ISheet sheet1 = null;
                sheet1 = workbook.GetSheetAt(0);
                IRow row1 = null;
                List<string> reportNames = new List<string>() { "托盘号", "删除时间", "删除人员", "删除计算机" };
                // Column widths are in 1/256 of a character width, so column 0 is 20 characters
                // wide and columns 1 to 3 are 5000/256, about 19.5 characters.
                sheet1.SetColumnWidth(0, 20 * 256);
                for (int i = 1; i < reportNames.Count; i++)
                {
                    sheet1.SetColumnWidth(i, 5000);
                }

                // On a sheet with no rows, LastRowNum is 0, so the header goes on row 0.
                var rowstar = sheet1.LastRowNum;
                row1 = sheet1.CreateRow(rowstar);
                for (var i = 0; i < reportNames.Count; i++)
                {
                    row1.CreateCell(i).SetCellValue(reportNames[i]);
                    row1.GetCell(i).CellStyle = HeadCellStyle;
                }
                #endregion

                #region 生成报表内容
                // The header row is already written here, so an empty result still yields a
                // workbook with headers only.
                var allStations = this.CRD.QueryInfonew(model).ToList();

                foreach (var item in allStations)
                {
                    // LastRowNum + 1 appends each record after the last row written, giving data
                    // rows 1, 2, 3 and so on.
                    var rownum = sheet1.LastRowNum + 1;
                    row1 = sheet1.CreateRow(rownum);
                    // The rows are dynamic, so a missing column name or a null value throws at
                    // runtime on this ToString call. The catch below handles that case.
                    row1.CreateCell(0).SetCellValue(item.pallet_nbr.ToString());
                    row1.GetCell(0).CellStyle = BodyCellStyle;
                    row1.CreateCell(1).SetCellValue(item.del_time.ToString());
                    row1.GetCell(1).CellStyle = BodyCellStyle;
                    row1.CreateCell(2).SetCellValue(item.worker.ToString());
                    row1.GetCell(2).CellStyle = BodyCellStyle;
                    row1.CreateCell(3).SetCellValue(item.machine_name.ToString());
                    row1.GetCell(3).CellStyle = BodyCellStyle;

                }
                #endregion
                #endregion


                #region 第四步：将创建的Excel写入到Stream中
                MemoryStream stream = new MemoryStream();
                workbook.Write(stream);
                stream.Flush();
                // Rewinding is required because Write leaves the position at the end, and
                // StreamContent would then send an empty body.
                stream.Position = 0;
                #endregion

                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);

                // The stream is not disposed here. It is owned by the response content, which
                // disposes it along with the response.
                result.Content = new StreamContent(stream);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "包装信息查询报表.xls"
                };
                return result;
            }
            catch (Exception ex)
            {
                Apewer.Logger.Write(GetType().Name, ex.ToString());
                // Unlike QueryInfoNew, failures here are only logged, under the class name, and
                // the client receives a bare 500 with no body.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }
    }
}
