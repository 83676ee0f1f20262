/*
 * Builds a single-sheet .xls workbook in memory and returns it as a downloadable attachment. The
 * sheet has one styled header row of 28 field names, then one bordered row for each item returned
 * by DT.Search for the requested time range and optional pallet list. Cell positions in each data
 * row line up with the header by index. If anything fails while the file is being built, the
 * exception is swallowed and the method returns a bare 500 with no body.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using Warehouse.WebApi.Model;
using Apewer.Excel;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using NPOI.HSSF.Util;
using System.Collections.Generic;
using System.Data;
namespace Warehouse.WebApi.QCReport
{
    /// <summary>
    /// 事业部报表
    /// </summary>
    public partial class VelriBexNewController : BaseController
    {

        [Route("api/VelriBexNew/VelriBexNewGet")]
        [HttpPost]
        public HttpResponseMessage DownloadFinalPowerTestReportGet(VelriBexModel model)
        {
            try
            {
                // The sheet is created here and read back with GetSheetAt(0), so the workbook
                // holds exactly one sheet.
                var hssfworkbook = new HSSFWorkbook();
                hssfworkbook.CreateSheet("远航光能报表");
                #region 导出
                // Both styles are created once and shared by every cell. The xls format caps how
                // many distinct cell styles a workbook may hold, so creating them inside the row
                // loop could exceed that cap. cellStyle is the header style: bold 11-point Arial,
                // sea-green solid fill, thin borders, centered. style3 is the data style: thin
                // borders, centered.
                ICellStyle style3 = hssfworkbook.CreateCellStyle();
                ICellStyle cellStyle = hssfworkbook.CreateCellStyle();
                cellStyle.FillForegroundColor = HSSFColor.SeaGreen.Index;
                cellStyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont fontStyle = (HSSFFont)hssfworkbook.CreateFont();
                fontStyle.FontHeightInPoints = (Double)11;
                fontStyle.FontName = "Arial";
                fontStyle.IsBold = true;
                cellStyle.SetFont(fontStyle);
                cellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                cellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                cellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                cellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

                style3.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                style3.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style3.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style3.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                style3.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                cellStyle.Alignment = HorizontalAlignment.Center;
                ISheet sheet1 = null;
                sheet1 = hssfworkbook.GetSheetAt(0);
                IRow headerRow = null;
               // The header row takes these names in order, as columns 0 to 27. The data loop
               // below writes cells 0 to 27, so adding or moving a column means changing both
               // places.
               var fieldNames = new List<string> { "TTIME", "LOT_NUM", "WORK_ORDER_NO", "DEVICENUM", "AMBIENTTEMP", "INTENSITY", "FF", "EFF", "ISC", "IPM", "VOC", "'VPM", "SENSORTEMP", "VC_CELLEFF", "DEC_CTM", "RS", "RSH", "SUPPLIER_NAME", "RESULT", "TYPE", "IV_TEST_KEY", "PALLET_NO", "PRO_LEVEL", "CIR_NO", "SALE_ORDER_NO", "MODEL_NAME", "CONTRACT_NO", "CUSTOMER_NAME" };
                // NPOI widths are in 1/256ths of a character, so column 0 gets 20 characters. The
                // loop starts at 1 so that column 0 keeps this width and every other column gets
                // 6000 units.
                sheet1.SetColumnWidth(0, 256 * 20);
                for (int i = 1; i < fieldNames.Count; i++)
                {
                    sheet1.SetColumnWidth(i, 6000);
                }
                // On the freshly created sheet LastRowNum is 0, so the header goes on row 0.
                var headerRowIndex = sheet1.LastRowNum;
                headerRow = sheet1.CreateRow(headerRowIndex);
                for (int i = 0; i < fieldNames.Count; i++)
                {
                    headerRow.CreateCell(i).SetCellValue(fieldNames[i]);
                    headerRow.GetCell(i).CellStyle = cellStyle;

                }
                // When PalletNum is null or empty, str stays empty and is passed to DT.Search as
                // it is.
                var str = "";
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    // The input is split on CRLF or LF, trimmed and has its quotes doubled before
                    // Distinct, so duplicates are compared after cleaning. Entries that are empty
                    // after trimming are dropped.
                    string input = model.PalletNum;
                    // 按换行符分割并清理每个项目
                    List<string> lists = input.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                                              .ToList()
                                              .Select(x => x.Trim().Replace("'", "''"))           // 先清理两端空格
                                              .Distinct()                        // 首先去重
                                              .Where(s => !string.IsNullOrEmpty(s)) // 过滤空字符串
                                              .ToList();
                    // 连接成用逗号分隔的字符串（每个元素用单引号包裹）
                    str = string.Join("','", lists);
                    // The outer quotes complete the list. Example: "P1\nP2" becomes 'P1','P2'.
                    str = "'" + str + "'";
                }
                var data = DT.Search(model.TestTimeBegin,model.TestTimeEnd,str).ToList();
                foreach (var item in data)
                {
                    // Each row goes one below the current last row, so data starts on row 1,
                    // directly under the header. headerRow is reused here to hold the data row.
                    var itemIndex = sheet1.LastRowNum + 1;
                    headerRow = sheet1.CreateRow(itemIndex);
                    // Columns 0 to 12 and 24 to 27 call ToString on the value directly, so a null
                    // in any of them throws. The catch then turns the whole download into a 500.
                    headerRow.CreateCell(0).SetCellValue(item.wks_visit_date.ToString());
                    headerRow.GetCell(0).CellStyle = style3;

                    headerRow.CreateCell(1).SetCellValue(item.serial_nbr.ToString());
                    headerRow.GetCell(1).CellStyle = style3;

                    headerRow.CreateCell(2).SetCellValue(item.workorder.ToString());
                    headerRow.GetCell(2).CellStyle = style3;

                    headerRow.CreateCell(3).SetCellValue(item.ivwks_id.ToString());
                    headerRow.GetCell(3).CellStyle = style3;

                    headerRow.CreateCell(4).SetCellValue(item.env_temp.ToString());
                    headerRow.GetCell(4).CellStyle = style3;

                    headerRow.CreateCell(5).SetCellValue(item.sun_ref.ToString());
                    headerRow.GetCell(5).CellStyle = style3;

                    headerRow.CreateCell(6).SetCellValue(item.ff.ToString());
                    headerRow.GetCell(6).CellStyle = style3;

                    headerRow.CreateCell(7).SetCellValue(item.eff.ToString());
                    headerRow.GetCell(7).CellStyle = style3;

                    headerRow.CreateCell(8).SetCellValue(item.isc.ToString());
                    headerRow.GetCell(8).CellStyle = style3;

                    headerRow.CreateCell(9).SetCellValue(item.ipm.ToString());
                    headerRow.GetCell(9).CellStyle = style3;

                    headerRow.CreateCell(10).SetCellValue(item.voc.ToString());
                    headerRow.GetCell(10).CellStyle = style3;

                    headerRow.CreateCell(11).SetCellValue(item.vpm.ToString());
                    headerRow.GetCell(11).CellStyle = style3;

                    headerRow.CreateCell(12).SetCellValue(item.surf_temp.ToString());
                    headerRow.GetCell(12).CellStyle = style3;

                    // Columns 13 to 23 go through Convert.ToString(object), which returns an empty
                    // string for null, so missing values become blank cells.
                    headerRow.CreateCell(13).SetCellValue(Convert.ToString((object)item.attr_value));
                    headerRow.GetCell(13).CellStyle = style3;

                    headerRow.CreateCell(14).SetCellValue(Convert.ToString((object)item.ctm));
                    headerRow.GetCell(14).CellStyle = style3;

                    headerRow.CreateCell(15).SetCellValue(Convert.ToString((object)item.rs));
                    headerRow.GetCell(15).CellStyle = style3;

                    headerRow.CreateCell(16).SetCellValue(Convert.ToString((object)item.rsh));
                    headerRow.GetCell(16).CellStyle = style3;

                    headerRow.CreateCell(17).SetCellValue(Convert.ToString((object)item.cell_supplier_code));
                    headerRow.GetCell(17).CellStyle = style3;

                    headerRow.CreateCell(18).SetCellValue(Convert.ToString((object)item.serial_status));
                    headerRow.GetCell(18).CellStyle = style3;

                    headerRow.CreateCell(19).SetCellValue(Convert.ToString((object)item.elwks_id));
                    headerRow.GetCell(19).CellStyle = style3;

                    headerRow.CreateCell(20).SetCellValue(Convert.ToString((object)item.ivfile_path));
                    headerRow.GetCell(20).CellStyle = style3;

                    headerRow.CreateCell(21).SetCellValue(Convert.ToString((object)item.pallet_nbr));
                    headerRow.GetCell(21).CellStyle = style3;

                    headerRow.CreateCell(22).SetCellValue(Convert.ToString((object)item.final_grade));
                    headerRow.GetCell(22).CellStyle = style3;

                    headerRow.CreateCell(23).SetCellValue(Convert.ToString((object)item.cir_no));
                    headerRow.GetCell(23).CellStyle = style3;

                    headerRow.CreateCell(24).SetCellValue(item.sale_order_no.ToString());
                    headerRow.GetCell(24).CellStyle = style3;

                    headerRow.CreateCell(25).SetCellValue(item.power_grade.ToString());
                    headerRow.GetCell(25).CellStyle = style3;

                    headerRow.CreateCell(26).SetCellValue(item.contract_no.ToString());
                    headerRow.GetCell(26).CellStyle = style3;

                    headerRow.CreateCell(27).SetCellValue(item.customer_name.ToString());
                    headerRow.GetCell(27).CellStyle = style3;
                }
                // The stream is not disposed here because StreamContent reads from it when the
                // response is sent.
                var fileStream = new MemoryStream();
                hssfworkbook.Write(fileStream);
                fileStream.Flush();
                // Rewinding is needed because Write leaves the position at the end; without it
                // StreamContent would send an empty body.
                fileStream.Position = 0;
                HttpResponseMessage httpResult = new HttpResponseMessage(HttpStatusCode.OK);
                httpResult.Content = new StreamContent(fileStream);
                // The generic binary type, together with the attachment disposition and file name,
                // makes the client save the result as a file rather than display it.
                httpResult.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                httpResult.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                httpResult.Content.Headers.ContentDisposition.FileName = "远航光能报表.xls";
                return httpResult;
                #endregion
            }
            catch (System.Exception)
            {
            }
            // Reached only through the empty catch, since the try block always returns. The caller
            // gets a 500 status with no error detail.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }
}
