/*
 * Serves packing-detail reports over HTTP POST, reading through one shared
 * `DAL.PackOutput.PackOutput` instance. The query and download endpoints turn multi-line serial,
 * container and pallet inputs into quoted, comma-separated lists with single quotes doubled, and
 * pass them with the other filters to the same DAL query. The query endpoint returns the rows as
 * JSON. The download endpoint writes them into a one-sheet .xls workbook held in memory and
 * streams it as an attachment. A third endpoint returns the status list as JSON.
 */
using Apewer;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using One;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Warehouse.WebApi
{
    /// <summary>
    /// Each action's Route value is appended to this prefix, so the query action is reached at
    /// QueryDetailInfoNew rather than by its method name.
    /// </summary>
    [Apewer.AspNetBridge.RoutePrefix("api/PackOutputDetailNew")]
    public class PackOutputDetailNewController : BaseController
    {
        /// <summary>
        /// Every DAL call in this controller goes through this one instance, created together with
        /// the controller.
        /// </summary>
        private DAL.PackOutput.PackOutput Pot = new DAL.PackOutput.PackOutput();

        /// <summary>
        /// 包装详细信息查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Apewer.AspNetBridge.Route("QueryDetailInfoNew")]
        [Apewer.AspNetBridge.HttpPost]
        public Apewer.AspNetBridge.IHttpActionResult QueryDetailInfo(Model.PackOutputDetailControllerModel model)
        {
            try
            {
                {
                    var serialNum = "";
                    if (!string.IsNullOrEmpty(model.SerialNum))
                    {
                        var snList = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(x=>x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                        // If every line was whitespace, snList is empty and the result becomes ''
                        // (one empty quoted value), not the empty string used when no input was
                        // given.
                        serialNum = string.Join("','", snList);
                        serialNum = "'" + serialNum + "'";
                    }
                    var containerNum = "";
                    if (!string.IsNullOrEmpty(model.ContainerNum))
                    {
                        var snList = model.ContainerNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                        containerNum = string.Join("','", snList);
                        containerNum = "'" + containerNum + "'";
                    }
                    var palletNum = "";
                    if (!string.IsNullOrEmpty(model.PalletNum))
                    {
                        var snList = model.PalletNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                        palletNum = string.Join("','", snList);
                        palletNum = "'" + palletNum + "'";
                    }
                    // Unlike the three exact-match lists, PalletLike is only split into lines and
                    // is not quoted or escaped here.
                    var palletLikes = model.PalletLike.SplitLines();

                    // Arguments are positional, so their order must match the DAL method's
                    // parameter order; empty strings mean no serial, container or pallet filter
                    // was supplied.
                    var test = Pot.QueryDetailInfo(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, serialNum, containerNum, palletNum, model.Checkno, model.WorkOrder, palletLikes);
                    return Json(test);
                }
            }
            catch (Exception ex)
            {
                // Errors from input handling or the query are turned into the base controller's
                // failure result instead of propagating.
                return Failure(ex);
            }
        }

        /// <summary>
        /// 包装详细信息查询--下载
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Apewer.AspNetBridge.HttpPost()]
        [Apewer.AspNetBridge.Route("DownloadPackOutReportDetailGet")]
        public Apewer.AspNetBridge.HttpResponseMessage DownloadPackOutReportDetailGet(Model.PackOutputDetailControllerModel model)
        {
            try
            {
                // HSSF writes the binary .xls format, which matches the .xls file name given at
                // the end.
                HSSFWorkbook xssfworkbook = new HSSFWorkbook();
                xssfworkbook.CreateSheet("包装详细信息查询报表");
                // cs styles data cells and cs2 styles the header (bold 11pt Arial on a solid
                // sea-green fill); both get thin borders and centred text.
                ICellStyle cs = xssfworkbook.CreateCellStyle();
                ICellStyle cs2 = xssfworkbook.CreateCellStyle();
                cs2.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
                cs2.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;

                HSSFFont font = (HSSFFont)xssfworkbook.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;
                cs2.SetFont(font);

                cs2.BorderTop = BorderStyle.Thin;
                cs2.BorderBottom = BorderStyle.Thin;
                cs2.BorderLeft = BorderStyle.Thin;
                cs2.BorderRight = BorderStyle.Thin;
                cs.BorderTop = BorderStyle.Thin;
                cs.BorderBottom = BorderStyle.Thin;
                cs.BorderLeft = BorderStyle.Thin;
                cs.BorderRight = BorderStyle.Thin;
                cs.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                cs2.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

                ISheet sheet = null;
                // Index 0 is the sheet created just above.
                sheet = xssfworkbook.GetSheetAt(0);
                IRow row1 = null;

                // The 14 headers must stay in the same order as the cell indexes 0–13 written for
                // each data row below.
                var xx = new List<string> { "托盘号", "组件序列号", "VOC", "ISC", "Pmax", "VPM", "IPM", "FF", "功率档", "电流档", "最终等级",
                                                "接地电阻测试", "直流耐压测试","测试日期时间"};
                //设置宽度
                sheet.SetColumnWidth(0, 5120);
                // Widths are in 1/256 of a character: column 0 gets 5120 (20 characters) for
                // pallet numbers, the rest 4000 (about 15.6).
                for (int i = 1; i < xx.Count; i++)
                {
                    sheet.SetColumnWidth(i, 4000);
                }
                //添加标头
                var rowNumh = sheet.LastRowNum;
                // On a sheet with no rows, LastRowNum is 0, so the header goes in row 0 and data
                // rows start at row 1.
                row1 = sheet.CreateRow(rowNumh);
                for (int i = 0; i < xx.Count; i++)
                {
                    row1.CreateCell(i).SetCellValue(xx[i]);
                    row1.GetCell(i).CellStyle = cs2;
                }

                // These filters are built exactly as in QueryDetailInfo, so the file holds the
                // same rows as the on-screen query; change both together.
                var serialNum = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var snList = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serialNum = string.Join("','", snList);
                    serialNum = "'" + serialNum + "'";
                }
                var containerNum = "";
                if (!string.IsNullOrEmpty(model.ContainerNum))
                {
                    var snList = model.ContainerNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    containerNum = string.Join("','", snList);
                    containerNum = "'" + containerNum + "'";
                }
                var palletNum = "";
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    var snList = model.PalletNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    palletNum = string.Join("','", snList);
                    palletNum = "'" + palletNum + "'";
                }
                var palletLikes = model.PalletLike.SplitLines();

                // Rows are read as dynamic, so each property name used below must exist on the DAL
                // rows; a missing name throws at run time and ends in the 500 response.
                foreach (dynamic item in Pot.QueryDetailInfo(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, serialNum, containerNum, palletNum, model.Checkno, model.WorkOrder, palletLikes).ToList())
                {
                    // Each row goes one below the last, so row positions depend on the header
                    // having been written first.
                    var rowNum = sheet.LastRowNum + 1;
                    row1 = sheet.CreateRow(rowNum);

                    row1.CreateCell(0).SetCellValue(item.pallet_nbr.ToString());
                    row1.GetCell(0).CellStyle = cs;

                    row1.CreateCell(1).SetCellValue(item.serial_nbr.ToString());
                    row1.GetCell(1).CellStyle = cs;

                    // Measurement columns become numeric cells: an empty value becomes 0,
                    // otherwise double.Parse under the server culture, e.g. "45.2" → 45.2; a
                    // non-numeric value throws and the whole download fails.
                    row1.CreateCell(2).SetCellValue(string.IsNullOrEmpty(item.voc.ToString()) ? 0 : double.Parse(item.voc.ToString()));
                    row1.GetCell(2).CellStyle = cs;

                    row1.CreateCell(3).SetCellValue(string.IsNullOrEmpty(item.isc.ToString()) ? 0 : double.Parse(item.isc.ToString()));
                    row1.GetCell(3).CellStyle = cs;

                    row1.CreateCell(4).SetCellValue(string.IsNullOrEmpty(item.pmax.ToString()) ? 0 : double.Parse(item.pmax.ToString()));
                    row1.GetCell(4).CellStyle = cs;

                    row1.CreateCell(5).SetCellValue(string.IsNullOrEmpty(item.vpm.ToString()) ? 0 : double.Parse(item.vpm.ToString()));
                    row1.GetCell(5).CellStyle = cs;

                    row1.CreateCell(6).SetCellValue(string.IsNullOrEmpty(item.ipm.ToString()) ? 0 : double.Parse(item.ipm.ToString()));
                    row1.GetCell(6).CellStyle = cs;

                    row1.CreateCell(7).SetCellValue(string.IsNullOrEmpty(item.ff.ToString()) ? 0 : double.Parse(item.ff.ToString()));
                    row1.GetCell(7).CellStyle = cs;

                    // Grades and test results are written as text, with no parsing.
                    row1.CreateCell(8).SetCellValue(item.powerGrade.ToString());
                    row1.GetCell(8).CellStyle = cs;

                    row1.CreateCell(9).SetCellValue(item.currentGrade.ToString());
                    row1.GetCell(9).CellStyle = cs;

                    row1.CreateCell(10).SetCellValue(item.finalGrade.ToString());
                    row1.GetCell(10).CellStyle = cs;

                    row1.CreateCell(11).SetCellValue(item.result1.ToString());
                    row1.GetCell(11).CellStyle = cs;

                    row1.CreateCell(12).SetCellValue(item.result2.ToString());
                    row1.GetCell(12).CellStyle = cs;

                    // The test date is written as ToString text, so its format follows the value's
                    // type and the server culture, and Excel sees it as text rather than a date.
                    row1.CreateCell(13).SetCellValue(item.wks_visit_date.ToString());
                    row1.GetCell(13).CellStyle = cs;
                }
                // The whole workbook is held in memory before sending, so memory use grows with
                // the number of result rows.
                MemoryStream ms = new MemoryStream();

                xssfworkbook.Write(ms);
                ms.Flush();
                // Rewinding is needed because Write leaves the position at the end; otherwise the
                // response stream would read zero bytes.
                ms.Position = 0;
                var httpResponse = new Apewer.AspNetBridge.HttpResponseMessage(System.Net.HttpStatusCode.OK);
                httpResponse.Content = new Apewer.AspNetBridge.StreamContent((Stream)ms);
                httpResponse.Content.Headers.ContentType = new Apewer.AspNetBridge.MediaTypeHeaderValue("application/octet-stream");
                // "attachment" asks the browser to save the content as a file under the given name
                // rather than display it.
                httpResponse.Content.Headers.ContentDisposition = new Apewer.AspNetBridge.ContentDispositionHeaderValue("attachment")
                {
                    FileName = "包装详细信息查询报表.xls"
                };
                return httpResponse;
            }
            catch (Exception ex)
            {
                // Failures return status 500 with the exception message as plain text in place of
                // a workbook.
                var errorResponse = new Apewer.AspNetBridge.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
                errorResponse.Content = new Apewer.AspNetBridge.StreamContent((Stream)new MemoryStream(System.Text.Encoding.UTF8.GetBytes(ex.Message)));
                errorResponse.Content.Headers.ContentType = new Apewer.AspNetBridge.MediaTypeHeaderValue("text/plain");
                return errorResponse;
            }
            return new Apewer.AspNetBridge.HttpResponseMessage(System.Net.HttpStatusCode.NoContent);
        }

        /// <summary>
        /// 查询状态列表
        /// </summary>
        /// <returns></returns>
        [Apewer.AspNetBridge.Route("QueryStatus")]
        [Apewer.AspNetBridge.HttpPost]
        public Apewer.AspNetBridge.IHttpActionResult QueryStatus()
        {
            // There is no try/catch here, so an exception from the DAL is not passed through
            // Failure as it is in the other actions.
            var Data = Pot.QueryStatus();
            return Json(Data);
        }


    }
}
