/*
 * Builds the packing information report as an Excel (.xls) file and returns it as a download. It
 * first creates a header style and a body style and writes one header row of 34 titles. It then
 * turns the newline-separated serial, container and pallet inputs into quoted, comma-separated
 * lists. These lists go to Pot.QueryInfo together with the other filter fields, and each record it
 * returns becomes one styled row. The finished workbook is written to memory and sent back as an
 * attachment; if anything fails along the way, the method returns HTTP 500 instead.
 */
using Apewer;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using One;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    public partial class PackOutputNewController : BaseController
    {

        #region 包装查询

        /// <summary>
        /// 包装信息查询报表
        /// </summary>
        [HttpPost]
        [Route("DownloadPackOutReportGet")]
        public HttpResponseMessage DownloadPackOutReportGet(PackOutputNewModel model)
        {
            // Any exception raised in this block, including ones from the query or from parsing
            // values, is dropped here, and control goes to the 500 response at the end of the
            // method.
            try
            {
                // HSSFWorkbook writes the legacy binary Excel format, which is why the download
                // name ends in .xls.
                var workbook = new HSSFWorkbook();
                var sheet = workbook.CreateSheet("包装信息查询报表");

                // 定义表格样式
                var cellStyle = workbook.CreateCellStyle();
                var headerStyle = workbook.CreateCellStyle();
                // The fill colour is an index into the workbook palette, and it only shows when a
                // fill pattern such as SolidForeground is also set.
                headerStyle.FillForegroundColor = 57;
                headerStyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont font = (HSSFFont)workbook.CreateFont();
                //字体大小
                font.FontHeightInPoints = 11;
                //字体类型
                font.FontName = "Arial";
                //加粗
                font.IsBold = true;
                // 设置表头单元格样式
                headerStyle.SetFont(font);
                // Thin borders on all four sides of both styles give every header and data cell an
                // outline.
                headerStyle.BorderTop = BorderStyle.Thin;
                headerStyle.BorderBottom = BorderStyle.Thin;
                headerStyle.BorderLeft = BorderStyle.Thin;
                headerStyle.BorderRight = BorderStyle.Thin;
                cellStyle.BorderTop = BorderStyle.Thin;
                cellStyle.BorderBottom = BorderStyle.Thin;
                cellStyle.BorderLeft = BorderStyle.Thin;
                cellStyle.BorderRight = BorderStyle.Thin;
                // The chained assignment centres text in both the body style and the header style.
                cellStyle.Alignment = headerStyle.Alignment = HorizontalAlignment.Center;

                // 获取第1个sheet
                var sheet0 = null as ISheet;
                // The workbook has only the one sheet created above, so sheet0 and sheet refer to
                // the same sheet.
                sheet0 = workbook.GetSheetAt(0);


                var row = null as IRow;
                // The position of each title must match the cell index the data loop writes for
                // that field (0 to 33). Adding, removing or reordering a column means changing
                // both places.
                var headerArr = new List<string>() { "组件序列号", "防伪码", "托盘号", "包装顺序", "工单号", "包装时间", "测试日期时间", "测试机台号", "功率档位", "电流档位", "外观等级", "EL等级", "最终等级", "VOC", "ISC", "Pmax", "VPM", "IPM", "FF", "RS", "RSH", "EFF", "Envtmp", "Tmod", "电池片批号", "电池片厂家", "单片功率", "电池片颜色", "电池片等级", "电池片类型", "电池片效率档", "托盘状态", "柜号", "订单号" };
                // Widths are in 1/256 of a character width: 20 * 256 = 5120 makes the first column
                // 20 characters wide, and 20 * 250 = 5000 makes each of the others about 19.5.
                sheet0.SetColumnWidth(0, 20 * 256);
                for (var i = 1; i < headerArr.Count; i++)
                {

                    sheet0.SetColumnWidth(i, 20 * 250);
                }
                // The new sheet has no rows yet, so LastRowNum is 0 and the header goes into row
                // 0.
                int rowIndex = sheet0.LastRowNum;
                row = sheet0.CreateRow(rowIndex);
                for (var i = 0; i < headerArr.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(headerArr[i]);
                    row.GetCell(i).CellStyle = headerStyle;
                }
                var serial_nbrs = ""; //组件序列号
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Blank lines are removed, each entry is trimmed, and each single quote is
                    // doubled; duplicates are removed only after trimming. For example,
                    // "A1\r\nB'2\n\n A1" becomes ["A1", "B''2"] and is joined as A1','B''2.
                    List<string> serial_nbrList = (model.SerialNum).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serial_nbrs = string.Join("','", serial_nbrList);
                    // Adding the outer quotes gives 'A1','B''2'. If every line was whitespace, the
                    // list is empty and the result is two single quotes rather than an empty
                    // string.
                    serial_nbrs = "'" + serial_nbrs + "'";
                }

                var container_nbrs = ""; //柜号
                if (!string.IsNullOrEmpty(model.ContainerNum))
                {
                    // The container numbers follow the same split, trim, quote-doubling,
                    // de-duplication and wrapping steps as the serial numbers.
                    List<string> container_nbrList = (model.ContainerNum).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    container_nbrs = string.Join("','", container_nbrList);
                    container_nbrs = "'" + container_nbrs + "'";
                }

                var pallet_nbrs = ""; //托盘号
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    // The pallet numbers are built the same way. A list whose input field was null
                    // or empty stays an empty string.
                    List<string> pallet_nbrList = (model.PalletNum).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    pallet_nbrs = string.Join("','", pallet_nbrList);
                    pallet_nbrs = "'" + pallet_nbrs + "'";
                }
                // The three quoted lists are passed as strings, along with the workshop, the test
                // time range, Checkno and the work order from the request.
                var dataInfo = Pot.QueryInfo(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, serial_nbrs, container_nbrs, pallet_nbrs, model.Checkno, model.WorkOrder);

                // ToList reads every record into memory before any rows are written.
                foreach (var packOutputInfo in dataInfo.ToList())
                {
                    // Each record goes one row below the current last row, so the first record
                    // lands in row 1, directly under the header.
                    int RowIndex = sheet0.LastRowNum + 1;
                    row = sheet0.CreateRow(RowIndex);
                    // Every field is turned into text with ToString, so a null field throws here
                    // and the request ends with the 500 response.
                    row.CreateCell(0).SetCellValue(packOutputInfo.serial_nbr.ToString());
                    row.GetCell(0).CellStyle = cellStyle;
                    row.CreateCell(1).SetCellValue(packOutputInfo.SecurityCode.ToString());
                    row.GetCell(1).CellStyle = cellStyle;
                    row.CreateCell(2).SetCellValue(packOutputInfo.pallet_nbr.ToString());
                    row.GetCell(2).CellStyle = cellStyle;
                    row.CreateCell(3).SetCellValue(packOutputInfo.pack_seq.ToString());
                    row.GetCell(3).CellStyle = cellStyle;
                    row.CreateCell(4).SetCellValue(packOutputInfo.workorder.ToString());
                    row.GetCell(4).CellStyle = cellStyle;
                    row.CreateCell(5).SetCellValue(packOutputInfo.pack_date.ToString());
                    row.GetCell(5).CellStyle = cellStyle;
                    row.CreateCell(6).SetCellValue(packOutputInfo.wks_visit_date.ToString());
                    row.GetCell(6).CellStyle = cellStyle;
                    row.CreateCell(7).SetCellValue(packOutputInfo.wks_id.ToString());
                    row.GetCell(7).CellStyle = cellStyle;
                    row.CreateCell(8).SetCellValue(packOutputInfo.power_grade.ToString());
                    row.GetCell(8).CellStyle = cellStyle;
                    row.CreateCell(9).SetCellValue(packOutputInfo.current_grade.ToString());
                    row.GetCell(9).CellStyle = cellStyle;
                    row.CreateCell(10).SetCellValue(packOutputInfo.exterior_grade.ToString());
                    row.GetCell(10).CellStyle = cellStyle;
                    row.CreateCell(11).SetCellValue(packOutputInfo.el_grade.ToString());
                    row.GetCell(11).CellStyle = cellStyle;
                    row.CreateCell(12).SetCellValue(packOutputInfo.final_grade.ToString());
                    row.GetCell(12).CellStyle = cellStyle;
                    // Columns 13 to 23 are written as numbers so that Excel can calculate with
                    // them. An empty value becomes 0, and "12.5" becomes 12.5. Text that
                    // double.Parse cannot read with the current culture throws and ends in the 500
                    // response.
                    row.CreateCell(13).SetCellValue(string.IsNullOrEmpty(packOutputInfo.voc.ToString()) ? 0 : double.Parse(packOutputInfo.voc.ToString()));
                    row.GetCell(13).CellStyle = cellStyle;
                    row.CreateCell(14).SetCellValue(string.IsNullOrEmpty(packOutputInfo.isc.ToString()) ? 0 : double.Parse(packOutputInfo.isc.ToString()));
                    row.GetCell(14).CellStyle = cellStyle;
                    row.CreateCell(15).SetCellValue(string.IsNullOrEmpty(packOutputInfo.pmax.ToString()) ? 0 : double.Parse(packOutputInfo.pmax.ToString()));
                    row.GetCell(15).CellStyle = cellStyle;
                    row.CreateCell(16).SetCellValue(string.IsNullOrEmpty(packOutputInfo.vpm.ToString()) ? 0 : double.Parse(packOutputInfo.vpm.ToString()));
                    row.GetCell(16).CellStyle = cellStyle;
                    row.CreateCell(17).SetCellValue(string.IsNullOrEmpty(packOutputInfo.ipm.ToString()) ? 0 : double.Parse(packOutputInfo.ipm.ToString()));
                    row.GetCell(17).CellStyle = cellStyle;
                    row.CreateCell(18).SetCellValue(string.IsNullOrEmpty(packOutputInfo.ff.ToString()) ? 0 : double.Parse(packOutputInfo.ff.ToString()));
                    row.GetCell(18).CellStyle = cellStyle;
                    row.CreateCell(19).SetCellValue(string.IsNullOrEmpty(packOutputInfo.rs.ToString()) ? 0 : double.Parse(packOutputInfo.rs.ToString()));
                    row.GetCell(19).CellStyle = cellStyle;
                    row.CreateCell(20).SetCellValue(string.IsNullOrEmpty(packOutputInfo.rsh.ToString()) ? 0 : double.Parse(packOutputInfo.rsh.ToString()));
                    row.GetCell(20).CellStyle = cellStyle;
                    row.CreateCell(21).SetCellValue(string.IsNullOrEmpty(packOutputInfo.eff.ToString()) ? 0 : double.Parse(packOutputInfo.eff.ToString()));
                    row.GetCell(21).CellStyle = cellStyle;
                    row.CreateCell(22).SetCellValue(string.IsNullOrEmpty(packOutputInfo.env_temp.ToString()) ? 0 : double.Parse(packOutputInfo.env_temp.ToString()));
                    row.GetCell(22).CellStyle = cellStyle;
                    row.CreateCell(23).SetCellValue(string.IsNullOrEmpty(packOutputInfo.tmod.ToString()) ? 0 : double.Parse(packOutputInfo.tmod.ToString()));
                    row.GetCell(23).CellStyle = cellStyle;
                    // From this column on, values are written as text again, like columns 0 to 12.
                    row.CreateCell(24).SetCellValue(packOutputInfo.cell_lot.ToString());
                    row.GetCell(24).CellStyle = cellStyle;
                    row.CreateCell(25).SetCellValue(packOutputInfo.cell_supplier.ToString());
                    row.GetCell(25).CellStyle = cellStyle;
                    row.CreateCell(26).SetCellValue(packOutputInfo.cell_uop.ToString());
                    row.GetCell(26).CellStyle = cellStyle;
                    row.CreateCell(27).SetCellValue(packOutputInfo.cell_color.ToString());
                    row.GetCell(27).CellStyle = cellStyle;
                    row.CreateCell(28).SetCellValue(packOutputInfo.cell_grade.ToString());
                    row.GetCell(28).CellStyle = cellStyle;
                    row.CreateCell(29).SetCellValue(packOutputInfo.cell_type.ToString());
                    row.GetCell(29).CellStyle = cellStyle;
                    row.CreateCell(30).SetCellValue(packOutputInfo.cell_eff.ToString());
                    row.GetCell(30).CellStyle = cellStyle;
                    row.CreateCell(31).SetCellValue(packOutputInfo.pallet_status_desc.ToString());
                    row.GetCell(31).CellStyle = cellStyle;
                    row.CreateCell(32).SetCellValue(packOutputInfo.container_nbr.ToString());
                    row.GetCell(32).CellStyle = cellStyle;
                    row.CreateCell(33).SetCellValue(packOutputInfo.sale_order.ToString());
                    row.GetCell(33).CellStyle = cellStyle;
                }
                MemoryStream ms = new MemoryStream();
                // The whole workbook is written into the memory stream in one step.
                workbook.Write(ms);
                ms.Flush();
                // Rewinding the stream is needed because writing leaves the position at the end;
                // without it, the response would read nothing and send an empty file.
                ms.Position = 0;
                HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                // The memory stream is handed to the response content and is not disposed here, so
                // it stays open while the response is sent.
                result.Content = new Apewer.AspNetBridge.StreamContent(ms);
                // The octet-stream type together with an attachment disposition makes the client
                // save the body as a file under the given name instead of displaying it.
                result.Content.Headers.ContentType = new Apewer.AspNetBridge.MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new Apewer.AspNetBridge.ContentDispositionHeaderValue("attachment")
                {
                    FileName = "包装信息查询报表.xls"
                };
                return result;
            }
            catch (Exception)
            {
            }
            // This line is reached only after an exception. It returns status 500 with no body,
            // and the exception details are not passed on.
            return new Apewer.AspNetBridge.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }


        #endregion


    }
}
