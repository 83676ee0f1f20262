/*
 * Exposes POST endpoints that look up packing deletion history through one shared data-access
 * object, and an endpoint that exports the same lookup as an Excel file. The two query actions and
 * the export normalize the newline-separated serial numbers the same way before the data layer
 * sees them. The query actions wrap results with Success or Failure from the base controller. The
 * export builds an .xls workbook in memory and streams it back as a file download.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 画面功能描述：包装删除历史不调用原有查询接口
    /// </summary>
    [RoutePrefix("api/PackDelHistoryNew")]
    public class PackDelHistoryNewController : BaseController
    {
        /// <summary>
        /// Data-access object that every action in this controller uses; a new one is created with
        /// each controller instance.
        /// </summary>
        global::Warehouse.DAL.Packdalhistory.Packdalhistory PDH = new DAL.Packdalhistory.Packdalhistory();
        /// <summary>
        ///根据序列号查看托盘箱号
        /// </summary>
        /// <returns></returns>
        [Route("QueryInfoNew"), HttpPost]
        public IHttpActionResult QueryInfoNew(PackDelHistoryModel model)
        {
            try
            {
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Splits on CRLF or LF, trims each entry, doubles single quotes, drops
                    // duplicates, then drops entries that became empty after trimming. For
                    // example, "A1\r\n A1 \nB'2" becomes ["A1", "B''2"].
                    List<string> Snumlist = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                        .ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().ToList().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    // Produces a quoted, comma-separated list, so the example becomes 'A1','B''2'.
                    // If every line was blank, the list is empty and SerialNum becomes the
                    // two-character string ''.
                    model.SerialNum = string.Join("','", Snumlist); model.SerialNum = "'" + model.SerialNum + "'";
                }
                List<object> list = new List<object>();
                // The data layer receives the model with SerialNum already rewritten, and any
                // other filter fields unchanged.
                list = PDH.QueryInfonew(model).ToList();
                return Success(new DataContent<List<object>> (list));
            }
            catch (Exception ex)
            {
                // Any exception from normalization or the data layer comes back as a failure
                // result instead of escaping the action.
                return Failure(ex);
            }
        }

        /// <summary>
        ///根据托盘箱号查询包装移库信息
        /// </summary>
        /// <returns></returns>
        [Route("QueryTranInfoNew"), HttpPost]
        public IHttpActionResult QueryTranInfoNew(PackDelHistoryModel model)
        {
            try
            {
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Same serial-number normalization as QueryInfoNew, but the rewritten model
                    // goes to QuerytranInfonew.
                    List<string> Snumlist = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                        .ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().ToList().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    model.SerialNum = string.Join("','", Snumlist); model.SerialNum = "'" + model.SerialNum + "'";
                }
                List<object> list = new List<object>();
                list = PDH.QuerytranInfonew(model).ToList();
                return Success(new DataContent<List<object>>(list));
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        ///包装状态强制包装查询
        /// </summary>
        /// <returns></returns>
        [Route("QueryStatus"), HttpPost]
        public IHttpActionResult QueryStatus()
        {
            // Unlike the other query actions, this one has no try/catch and returns the raw list
            // as JSON, without the Success or DataContent wrapper.
            List<object> li = PDH.QueryStatus();
            return Json(li);
        }


        /// <summary>
        /// 报表下载
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("PackDelHistoryReportGet")]
        public HttpResponseMessage DownloadPackOutReportGet(PackDelHistoryModel model)
        {
            try
            {
                // HSSFWorkbook writes the legacy binary .xls format, which matches the .xls file
                // name set on the response.
                NPOI.HSSF.UserModel.HSSFWorkbook NewBook = new NPOI.HSSF.UserModel.HSSFWorkbook();

                NewBook.CreateSheet("包装信息查询报表");

                NPOI.SS.UserModel.ICellStyle Normal_rightstyle = NewBook.CreateCellStyle();
                NPOI.SS.UserModel.ICellStyle Header_rightstyle = NewBook.CreateCellStyle();

                Header_rightstyle.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
                Header_rightstyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                NPOI.HSSF.UserModel.HSSFFont Header_rightfont = (NPOI.HSSF.UserModel.HSSFFont)NewBook.CreateFont();
                Header_rightfont.FontHeightInPoints = 11;
                Header_rightfont.FontName = "Arial";
                Header_rightfont.IsBold = true;
                Header_rightstyle.SetFont(Header_rightfont);
                Header_rightstyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                Header_rightstyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                Header_rightstyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                Header_rightstyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

                Normal_rightstyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                Normal_rightstyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                Normal_rightstyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                Normal_rightstyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                Normal_rightstyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                Header_rightstyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;


                NPOI.SS.UserModel.ISheet RightSheet = null;

                RightSheet = NewBook.GetSheetAt(0);

                NPOI.SS.UserModel.IRow Rrightsheeprow = null;

                List<string> RightSheethead = new List<string>() { "托盘号", "删除时间", "删除人员", "删除计算机" };

                // Column widths are in 1/256ths of a character, so 5120 is 20 characters and 5000
                // is about 19.5. The loop starts at 1 because column 0 is set here.
                RightSheet.SetColumnWidth(0, 5120);
                for (int i = 1; i < RightSheethead.Count; i++)
                {
                    RightSheet.SetColumnWidth(i, 5000);
                }

                // On a freshly created, empty sheet LastRowNum is 0, so the header row is written
                // at row 0.
                int rightrow = RightSheet.LastRowNum;
                Rrightsheeprow = RightSheet.CreateRow(rightrow);
                for (int i = 0; i < RightSheethead.Count; i++)
                {
                    Rrightsheeprow.CreateCell(i).SetCellValue(RightSheethead[i]);
                    Rrightsheeprow.GetCell(i).CellStyle = Header_rightstyle;
                }
                //查询数据
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Uses the same normalization and the same QueryInfonew call as QueryInfoNew,
                    // so the exported rows match that endpoint's results.
                    List<string> Snumlist = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                        .ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().ToList().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    model.SerialNum = string.Join("','", Snumlist); model.SerialNum = "'" + model.SerialNum + "'";
                }
                var list = PDH.QueryInfonew(model).ToList();
                int rightrow1 = 0;

                foreach (dynamic item in list)
                {
                    // Each data row goes directly after the current last row, so the first item
                    // lands on row 1, below the header.
                    rightrow1 = RightSheet.LastRowNum + 1;
                    Rrightsheeprow = RightSheet.CreateRow(rightrow1);

                    // Row objects are read dynamically, so each one must expose pallet_nbr,
                    // del_time, worker and machine_name at runtime. The four columns follow the
                    // header order.
                    Rrightsheeprow.CreateCell(0).SetCellValue(item.pallet_nbr.ToString());
                    Rrightsheeprow.GetCell(0).CellStyle = Normal_rightstyle;
                    Rrightsheeprow.CreateCell(1).SetCellValue(item.del_time.ToString());
                    Rrightsheeprow.GetCell(1).CellStyle = Normal_rightstyle;
                    Rrightsheeprow.CreateCell(2).SetCellValue(item.worker.ToString());
                    Rrightsheeprow.GetCell(2).CellStyle = Normal_rightstyle;
                    Rrightsheeprow.CreateCell(3).SetCellValue(item.machine_name.ToString());
                    Rrightsheeprow.GetCell(3).CellStyle = Normal_rightstyle;
                }

                MemoryStream ms = new MemoryStream();
                NewBook.Write(ms);
                ms.Flush();
                // Rewinds the stream after writing. Without this, StreamContent would start
                // reading at the end and the download would be empty.
                ms.Position = 0;

                var result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);

                result.Content = new StreamContent(ms);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "包装信息查询报表.xls"
                };
                return result;
            }
            catch (Exception)
            {
            }
            // Reached only when the try block threw; the exception is discarded, and the client
            // gets a bare 500 with no body.
            return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }
    }
}
