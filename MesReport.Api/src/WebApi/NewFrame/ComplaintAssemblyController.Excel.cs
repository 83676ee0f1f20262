/*
 * Builds an .xls workbook of complaint-assembly records for serial numbers posted by the client
 * and returns it as a file download. The action styles one sheet, writes a 38-column header row,
 * turns the newline-separated serial numbers into a quoted, comma-joined list, passes that to
 * ComplaintAssemblyDal.ComplaintAssembly, and appends one row per returned record. The workbook is
 * written into a memory stream that becomes the response body. Any exception along the way yields
 * an empty 500 response instead.
 */
using Apewer.AspNetBridge;
using One;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using System.IO;
using NPOI.SS.Util;

namespace Warehouse.WebApi.NewFrame
{
    public partial class ComplaintAssemblyController : BaseController
    {
        /// <summary>
        /// serialNo carries serial numbers one per line; a null or empty value leaves the filter
        /// string empty.
        /// </summary>
        [Apewer.AspNetBridge.HttpPost, Apewer.AspNetBridge.Route("ComplaintAssemblyExcel")]
        public Apewer.AspNetBridge.HttpResponseMessage DownloadComplaintAssembly(string serialNo)
        {
            try
            {
                // HSSFWorkbook writes the binary .xls format, which caps a sheet at 65,536 rows,
                // so a larger result throws and is turned into the 500 response below.
                var workbook = new HSSFWorkbook();
                var sheet = workbook.CreateSheet("组件防伪码报表");
                // Data-cell style: thin borders on all four sides, centered.
                var cellNomal = workbook.CreateCellStyle();
                // Header style: solid fill with palette color index 57, bold 11-point Arial, thin
                // borders, centered. Both styles are created once and shared by every cell instead
                // of one per cell.
                var cellStyle = workbook.CreateCellStyle();
                cellStyle.FillForegroundColor = 57;
                cellStyle.FillPattern = FillPattern.SolidForeground;
                var fontH = (HSSFFont)workbook.CreateFont();
                fontH.FontHeightInPoints = 11;
                fontH.FontName = "Arial";
                fontH.IsBold = true;
                cellStyle.SetFont(fontH);
                cellStyle.BorderTop = BorderStyle.Thin;
                cellStyle.BorderBottom = BorderStyle.Thin;
                cellStyle.BorderLeft = BorderStyle.Thin;
                cellStyle.BorderRight = BorderStyle.Thin;
                cellNomal.BorderTop = BorderStyle.Thin;
                cellNomal.BorderBottom = BorderStyle.Thin;
                cellNomal.BorderLeft = BorderStyle.Thin;
                cellNomal.BorderRight = BorderStyle.Thin;
                cellNomal.Alignment = HorizontalAlignment.Center;
                cellStyle.Alignment = HorizontalAlignment.Center;
                ISheet sheetow = null;
                // The workbook holds only the sheet created above, so index 0 returns that same
                // sheet.
                sheetow = workbook.GetSheetAt(0);

                var row1 = (IRow)null;
                var headerList = new List<string>()
                {
                    "产品编号","计划规格","电池编号","电池厂商","电池效率范围","电池批次","质量等级","EVA批次","EVA厂商","背板批次","背板厂商","玻璃批次","玻璃厂商","焊带厂商","焊带批次","边框厂商","边框批次","接线盒厂商","接线盒批次",
                    "标称功率","入库规格型号","VOC","ISC","Vm","Im","FF","Pmax","箱号","发货单号","发货日期","发货客户","合同号","合同批次","同批发货数量","退货单号","退货日期","退货客户","退货原因"
                };
                // Widths are in 1/256 of a character, so 20 * 256 = 5120 gives column 0 a
                // 20-character width; the other columns get 20 * 250 = 5000, slightly narrower.
                sheetow.SetColumnWidth(0, 20 * 256);

                // Starting at 1 and stopping before Count covers columns 1 to 37, so all 38 header
                // columns get a width.
                for (int first = 1; first < headerList.Count; first++)
                {
                    sheetow.SetColumnWidth(first, 20 * 250);
                }

                // On the fresh sheet LastRowNum is 0, so the header lands in row 0.
                var lastRowIdx = sheetow.LastRowNum;
                row1 = sheetow.CreateRow(lastRowIdx);
                // The header order fixes the column indices used in the data loop; inserting a
                // header means shifting every index there.
                for (var second = 0; second < headerList.Count; second++)
                {
                    row1.CreateCell(second).SetCellValue(headerList[second]);
                    row1.GetCell(second).CellStyle = cellStyle;
                }

                var serialstr = "";
                // Example: "A1\r\nB'2\n A1 " splits to "A1", "B'2", " A1 ", then trims, escapes
                // and deduplicates to "A1", "B''2", and joins to 'A1','B''2'.
                if (!string.IsNullOrEmpty(serialNo))
                {
                    var sta = serialNo.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Single quotes are doubled as in SQL string literals. Trim runs before
                    // Distinct so padded duplicates merge, and the blank filter drops lines of
                    // spaces that survived RemoveEmptyEntries.
                    var xl = sta.Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serialstr = string.Join("','", xl);
                    // If every line was blank, xl is empty and serialstr becomes a pair of quotes
                    // with nothing between them.
                    serialstr = "'" + serialstr + "'";
                }
                // The data layer receives the already quoted list, or an empty string when
                // serialNo was null or empty.
                var iexportdata = ComplaintAssemblyDal.ComplaintAssembly(serialstr);
                // ToList materializes the results before any rows are written.
                foreach (var x in iexportdata.ToList())
                {
                    // Each record goes one row below the current last row, so records fill rows 1,
                    // 2, 3 and so on under the header.
                    var newLastRowIdx = sheetow.LastRowNum + 1;
                    row1 = sheetow.CreateRow(newLastRowIdx);
                    // Every field goes through ToString, so numbers and dates are stored as text
                    // cells; a field holding a null reference throws here and ends in the 500
                    // response.
                    row1.CreateCell(0).SetCellValue(x.serialnbr.ToString());
                    row1.GetCell(0).CellStyle = cellNomal;
                    row1.CreateCell(1).SetCellValue(x.modspecvalue.ToString());
                    row1.GetCell(1).CellStyle = cellNomal;
                    row1.CreateCell(2).SetCellValue(x.cellPart.ToString());
                    row1.GetCell(2).CellStyle = cellNomal;
                    row1.CreateCell(3).SetCellValue(x.cellSuppler.ToString());
                    row1.GetCell(3).CellStyle = cellNomal;
                    row1.CreateCell(4).SetCellValue(x.currentgrade.ToString());
                    row1.GetCell(4).CellStyle = cellNomal;
                    row1.CreateCell(5).SetCellValue(x.cellLot.ToString());
                    row1.GetCell(5).CellStyle = cellNomal;
                    row1.CreateCell(6).SetCellValue(x.finalgrade.ToString());
                    row1.GetCell(6).CellStyle = cellNomal;
                    row1.CreateCell(7).SetCellValue(x.evaLot.ToString());
                    row1.GetCell(7).CellStyle = cellNomal;
                    row1.CreateCell(8).SetCellValue(x.evaSuppler.ToString());
                    row1.GetCell(8).CellStyle = cellNomal;
                    row1.CreateCell(9).SetCellValue(x.bksLot.ToString());
                    row1.GetCell(9).CellStyle = cellNomal;
                    row1.CreateCell(10).SetCellValue(x.bksSuppler.ToString());
                    row1.GetCell(10).CellStyle = cellNomal;
                    row1.CreateCell(11).SetCellValue(x.galssLot.ToString());
                    row1.GetCell(11).CellStyle = cellNomal;
                    row1.CreateCell(12).SetCellValue(x.galssSuppler.ToString());
                    row1.GetCell(12).CellStyle = cellNomal;
                    row1.CreateCell(13).SetCellValue(x.hulianSuppler.ToString());
                    row1.GetCell(13).CellStyle = cellNomal;
                    row1.CreateCell(14).SetCellValue(x.hulianLot.ToString());
                    row1.GetCell(14).CellStyle = cellNomal;
                    row1.CreateCell(15).SetCellValue(x.lframeSuppler.ToString());
                    row1.GetCell(15).CellStyle = cellNomal;
                    row1.CreateCell(16).SetCellValue(x.lframeLot.ToString());
                    row1.GetCell(16).CellStyle = cellNomal;
                    row1.CreateCell(17).SetCellValue(x.jboxSuppler.ToString());
                    row1.GetCell(17).CellStyle = cellNomal;
                    row1.CreateCell(18).SetCellValue(x.jboxLot.ToString());
                    row1.GetCell(18).CellStyle = cellNomal;
                    row1.CreateCell(19).SetCellValue(x.ratedPower.ToString());
                    row1.GetCell(19).CellStyle = cellNomal;
                    // Column 20 reuses modspecvalue, the same value written to column 1.
                    row1.CreateCell(20).SetCellValue(x.modspecvalue.ToString());
                    row1.GetCell(20).CellStyle = cellNomal;
                    row1.CreateCell(21).SetCellValue(x.voc.ToString());
                    row1.GetCell(21).CellStyle = cellNomal;
                    row1.CreateCell(22).SetCellValue(x.isc.ToString());
                    row1.GetCell(22).CellStyle = cellNomal;
                    row1.CreateCell(23).SetCellValue(x.vpm.ToString());
                    row1.GetCell(23).CellStyle = cellNomal;
                    row1.CreateCell(24).SetCellValue(x.ipm.ToString());
                    row1.GetCell(24).CellStyle = cellNomal;
                    row1.CreateCell(25).SetCellValue(x.ff.ToString());
                    row1.GetCell(25).CellStyle = cellNomal;
                    row1.CreateCell(26).SetCellValue(x.pmax.ToString());
                    row1.GetCell(26).CellStyle = cellNomal;
                    row1.CreateCell(27).SetCellValue(x.containerno.ToString());
                    row1.GetCell(27).CellStyle = cellNomal;
                    row1.CreateCell(28).SetCellValue(x.shipmentcarton.ToString());
                    row1.GetCell(28).CellStyle = cellNomal;
                    row1.CreateCell(29).SetCellValue(x.shipmenttime.ToString());
                    row1.GetCell(29).CellStyle = cellNomal;
                    row1.CreateCell(30).SetCellValue(x.shipmentuser.ToString());
                    row1.GetCell(30).CellStyle = cellNomal;
                    row1.CreateCell(31).SetCellValue(x.billlading.ToString());
                    row1.GetCell(31).CellStyle = cellNomal;
                    row1.CreateCell(32).SetCellValue(x.batchnumber.ToString());
                    row1.GetCell(32).CellStyle = cellNomal;
                    row1.CreateCell(33).SetCellValue(x.count.ToString());
                    row1.GetCell(33).CellStyle = cellNomal;
                    // Columns 34 to 37 get empty strings so they still carry the bordered data
                    // style under their headers.
                    row1.CreateCell(34).SetCellValue("");
                    row1.GetCell(34).CellStyle = cellNomal;
                    row1.CreateCell(35).SetCellValue("");
                    row1.GetCell(35).CellStyle = cellNomal;
                    row1.CreateCell(36).SetCellValue("");
                    row1.GetCell(36).CellStyle = cellNomal;
                    row1.CreateCell(37).SetCellValue("");
                    row1.GetCell(37).CellStyle = cellNomal;
                }
                // The whole workbook is built in memory before it is sent.
                var ms = new MemoryStream();
                ((NPOI.POIDocument)workbook).Write(ms);
                ms.Flush();
                // Rewinding is required because writing leaves the position at the end, and
                // StreamContent would otherwise send an empty body.
                ms.Position = 0;
                var response = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                response.Content = new StreamContent(ms);
                // The octet-stream type together with the attachment disposition makes the browser
                // save the file rather than open it.
                response.Content.Headers.ContentType = new Apewer.AspNetBridge.MediaTypeHeaderValue("application/octet-stream");//标明如果文件流会下载文件而不是打开文件
                response.Content.Headers.ContentDisposition = new Apewer.AspNetBridge.ContentDispositionHeaderValue("attachment")
                {
                    FileName = "投诉组件信息报表.xls" //指定文件名
                };
                return response;
            }
            catch (System.Exception)
            {
                // The exception is discarded, so the client gets a bare 500 with no body and no
                // detail.
                return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
            }
            return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent);
        }
    }
}
