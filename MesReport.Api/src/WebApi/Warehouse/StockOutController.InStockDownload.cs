/*
 * Builds an inbound-stock report as a legacy Excel workbook and returns it as a file download for
 * a POST to api/StockOut/InStockGet. The request model's pallet number and two dates go unchanged
 * to DT.InStock, and each returned record becomes one spreadsheet row. The sheet gets a styled
 * header row first, then data rows appended below it. Finally the workbook is written into memory
 * and sent back as an attachment. All of this runs inside one try block, so the caller gets either
 * the complete file or an error status.
 */
using Apewer;
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.Warehouse
{
    /// <summary>
    /// 出库、库存、出库报表。
    /// </summary>
    public partial class StockOutController : BaseController
    {



        /// <summary>
        /// 根据条件 获取入库报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/StockOut/InStockGet"), HttpPost]
        public HttpResponseMessage DownloadBatchReportGet(InReportModel model)
        {
            // Any exception in the block, such as a null field hit by ToString or a workbook
            // error, is traced and ends in 500 Internal Server Error rather than a partial file.
            try
            {
                // HSSF writes the legacy binary .xls format, which holds at most 65536 rows per
                // sheet. With the header taking one row, more than 65535 records makes CreateRow
                // throw and the request returns an error status.
                NPOI.HSSF.UserModel.HSSFWorkbook book = new NPOI.HSSF.UserModel.HSSFWorkbook();//创建book  
                // The workbook starts empty, so this sheet is its only one, and GetSheetAt(0)
                // further down returns it.
                book.CreateSheet("入库报表");//为ExcleWork创建新工作表  
                // cs is the data-cell style, with a thin border on all four sides and centred
                // text; cs2 is the header style, with the same borders and centring plus a solid
                // sea-green fill and a bold 11-point Arial font.
                NPOI.SS.UserModel.ICellStyle cs = book.CreateCellStyle();//创建样式  
                NPOI.SS.UserModel.ICellStyle cs2 = book.CreateCellStyle();
                cs2.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
                // With a SolidForeground pattern, Excel paints the foreground colour, so the fill
                // colour goes on FillForegroundColor rather than on the background.
                cs2.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;


                // The font is registered with the workbook but attached only to cs2, so data cells
                // keep the default font.
                NPOI.HSSF.UserModel.HSSFFont font = (NPOI.HSSF.UserModel.HSSFFont)book.CreateFont();
                font.FontHeightInPoints = 11;      //字号
                font.FontName = "Arial";              //字体 
                font.IsBold = true;                        //粗体  

                cs2.SetFont(font);
                cs2.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                cs2.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                cs2.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                cs2.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                cs.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                cs.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                cs.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                cs.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                cs.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                cs2.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

                NPOI.SS.UserModel.ISheet sheet = null;
                sheet = book.GetSheetAt(0);//获取sheet  

                NPOI.SS.UserModel.IRow headerrow = null;
                // The header order defines the column layout. The label at position i names the
                // cell written with CreateCell(i) in the data loop below, so these 45 labels
                // (indices 0 to 44) must stay in step with the 45 data cells. Inserting or
                // removing a label without shifting the data indices mislabels every later column.
                var headerlist = new List<string> {
                    "组件序列号",
                "防伪码",
                "托盘号",
                "包装顺序",
                "工单号",
                "包装时间",
"测试日期时间",
"测试机台号",
"功率档位",
"电流档位",
"外观等级",
"EL等级",
"最终等级",
"VOC",
"ISC",
"Pmax",
"VPM",
"IPM",
"FF",
"RS",
"RSH",
"EFF",
"Envtmp",
"Tmod",
"电池片批号",
"单片功率",
"电池片颜色",
"电池片等级",
"电池片类型",
"电池片效率档",
"电池片厂家",
   "助焊剂厂家",
"汇流条厂家",
"互联条厂家",
"高透EVA厂家",
"白膜EVA厂家",
"背板厂家",
"玻璃厂家",
"接线盒厂家",
"长型材厂家",
"短型材厂家",
   "托盘状态",
   "订单号",
"入库时间",
"入库站点"
                };

                for (int i = 0; i < headerlist.Count; i++)
                {
                    // Widths are in 1/256ths of a character, so 5000 gives each header column
                    // about 19.5 characters (5000 / 256 ≈ 19.53).
                    sheet.SetColumnWidth(i, 5000);
                }

                // The sheet has no rows yet, so this places the header in the first row, and data
                // rows then follow directly after it.
                var x = sheet.LastRowNum;                //获取最后一行
                 headerrow = sheet.CreateRow(x);

                for (int i = 0; i < headerlist.Count; i++)
                {
                    NPOI.SS.UserModel.ICell cell = headerrow.CreateCell(i);
                    cell.SetCellValue(headerlist[i]);
                    // Fetching the cell back by index returns the cell just created, so every
                    // header cell gets the green bold style.
                    headerrow.GetCell(i).CellStyle = cs2;
                }

                // ToList materialises the full result before any row is written, so all records
                // sit in memory alongside the growing workbook. If no records come back, the file
                // still contains the header row.
                foreach (var item in DT.InStock(model.palletnbr,model.inboundDate,model.outboundDate).ToList())
                {

                    // LastRowNum + 1 appends after the last row written: the first record lands at
                    // row index 1 under the header, the second at 2, and so on.
                    int rowIndex = sheet.LastRowNum + 1;    //获取最后一行+1 开始填充数据
                    var dataRow = sheet.CreateRow(rowIndex);

                    // Every value goes through ToString and the string overload of SetCellValue,
                    // so measurements and dates land as text cells that Excel will not sort or sum
                    // as numbers.
                    dataRow.CreateCell(0).SetCellValue(item.serial_nbr.ToString()); // 按index 方式 
                    dataRow.GetCell(0).CellStyle = cs;
                    dataRow.CreateCell(1).SetCellValue(item.SecurityCode.ToString()); // 按index 方式 
                    dataRow.GetCell(1).CellStyle = cs;
                    dataRow.CreateCell(2).SetCellValue(item.pallet_nbr.ToString()); // 按index 方式 
                    dataRow.GetCell(2).CellStyle = cs;
                    dataRow.CreateCell(3).SetCellValue(item.pack_seq.ToString()); // 按index 方式 
                    dataRow.GetCell(3).CellStyle = cs;
                    dataRow.CreateCell(4).SetCellValue(item.workorder.ToString()); // 按index 方式 
                    dataRow.GetCell(4).CellStyle = cs;
                    dataRow.CreateCell(5).SetCellValue(item.pack_date.ToString()); // 按index 方式 
                    dataRow.GetCell(5).CellStyle = cs;
                    dataRow.CreateCell(6).SetCellValue(item.wks_visit_date.ToString()); // 按index 方式 
                    dataRow.GetCell(6).CellStyle = cs;
                    dataRow.CreateCell(7).SetCellValue(item.wks_id.ToString()); // 按index 方式 
                    dataRow.GetCell(7).CellStyle = cs;
                    dataRow.CreateCell(8).SetCellValue(item.power_grade.ToString()); // 按index 方式 
                    dataRow.GetCell(8).CellStyle = cs;
                    dataRow.CreateCell(9).SetCellValue(item.current_grade.ToString()); // 按index 方式 
                    dataRow.GetCell(9).CellStyle = cs;
                    dataRow.CreateCell(10).SetCellValue(item.exterior_grade.ToString()); // 按index 方式 
                    dataRow.GetCell(10).CellStyle = cs;
                    dataRow.CreateCell(11).SetCellValue(item.el_grade.ToString()); // 按index 方式 
                    dataRow.GetCell(11).CellStyle = cs;
                    dataRow.CreateCell(12).SetCellValue(item.final_grade.ToString()); // 按index 方式 
                    dataRow.GetCell(12).CellStyle = cs;
                    dataRow.CreateCell(13).SetCellValue(item.voc.ToString()); // 按index 方式 
                    dataRow.GetCell(13).CellStyle = cs;
                    dataRow.CreateCell(14).SetCellValue(item.isc.ToString()); // 按index 方式 
                    dataRow.GetCell(14).CellStyle = cs;
                    dataRow.CreateCell(15).SetCellValue(item.pmax.ToString()); // 按index 方式 
                    dataRow.GetCell(15).CellStyle = cs;
                    dataRow.CreateCell(16).SetCellValue(item.vpm.ToString()); // 按index 方式 
                    dataRow.GetCell(16).CellStyle = cs;
                    dataRow.CreateCell(17).SetCellValue(item.ipm.ToString()); // 按index 方式 
                    dataRow.GetCell(17).CellStyle = cs;
                    dataRow.CreateCell(18).SetCellValue(item.ff.ToString()); // 按index 方式 
                    dataRow.GetCell(18).CellStyle = cs;
                    dataRow.CreateCell(19).SetCellValue(item.rs.ToString()); // 按index 方式 
                    dataRow.GetCell(19).CellStyle = cs;
                    dataRow.CreateCell(20).SetCellValue(item.rsh.ToString()); // 按index 方式 
                    dataRow.GetCell(20).CellStyle = cs;
                    dataRow.CreateCell(21).SetCellValue(item.eff.ToString()); // 按index 方式 
                    dataRow.GetCell(21).CellStyle = cs;
                    dataRow.CreateCell(22).SetCellValue(item.env_temp.ToString()); // 按index 方式 
                    dataRow.GetCell(22).CellStyle = cs;
                    dataRow.CreateCell(23).SetCellValue(item.sun_ref.ToString()); // 按index 方式 
                    dataRow.GetCell(23).CellStyle = cs;
                    dataRow.CreateCell(24).SetCellValue(item.cell_part_nbr.ToString()); // 按index 方式 
                    dataRow.GetCell(24).CellStyle = cs;
                    dataRow.CreateCell(25).SetCellValue(item.batter_chip_power.ToString()); // 按index 方式 
                    dataRow.GetCell(25).CellStyle = cs;
                    dataRow.CreateCell(26).SetCellValue(item.batter_chip_color.ToString()); // 按index 方式 
                    dataRow.GetCell(26).CellStyle = cs;
                    dataRow.CreateCell(27).SetCellValue(item.batter_chip_grade.ToString()); // 按index 方式 
                    dataRow.GetCell(27).CellStyle = cs;
                    dataRow.CreateCell(28).SetCellValue(item.batter_chip_type.ToString()); // 按index 方式 
                    dataRow.GetCell(28).CellStyle = cs;
                    dataRow.CreateCell(29).SetCellValue(item.batter_chip_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(29).CellStyle = cs;
                    dataRow.CreateCell(30).SetCellValue(item.cell_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(30).CellStyle = cs;

                    // Columns 31 to 40 line up with the per-material supplier labels in the header
                    // list; as everywhere here, the pairing rests only on the index.
                    dataRow.CreateCell(31).SetCellValue(item.zhuhan_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(31).CellStyle = cs;
                     dataRow.CreateCell(32).SetCellValue(item.huiliu_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(32).CellStyle = cs;

                    dataRow.CreateCell(33).SetCellValue(item.hulianefficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(33).CellStyle = cs;
                    dataRow.CreateCell(34).SetCellValue(item.gaotou_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(34).CellStyle = cs;
                    dataRow.CreateCell(35).SetCellValue(item.baimo_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(35).CellStyle = cs;
                    dataRow.CreateCell(36).SetCellValue(item.beiban_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(36).CellStyle = cs;
                    dataRow.CreateCell(37).SetCellValue(item.boli_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(37).CellStyle = cs;
                    dataRow.CreateCell(38).SetCellValue(item.jiexianhe_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(38).CellStyle = cs;
                    dataRow.CreateCell(39).SetCellValue(item.long_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(39).CellStyle = cs;
                    dataRow.CreateCell(40).SetCellValue(item.short_efficiency.ToString()); // 按index 方式 
                    dataRow.GetCell(40).CellStyle = cs;
                    dataRow.CreateCell(41).SetCellValue(item.pallet_status.ToString()); // 按index 方式 
                    dataRow.GetCell(41).CellStyle = cs;
                    dataRow.CreateCell(42).SetCellValue(item.sale_order.ToString()); // 按index 方式 
                    dataRow.GetCell(42).CellStyle = cs;
                    dataRow.CreateCell(43).SetCellValue(item.inboundDate.ToString()); // 按index 方式 
                    dataRow.GetCell(43).CellStyle = cs;

                    // Index 44 is the last column and must stay equal to headerlist.Count - 1, so
                    // that the header and data rows have the same width.
                    dataRow.CreateCell(44).SetCellValue(item.wks_desc.ToString()); // 按index 方式 
                    dataRow.GetCell(44).CellStyle = cs;
                }


                // The workbook is serialised into memory, so the whole file exists in RAM before
                // the response is sent.
                var stream = new MemoryStream();
                book.Write(stream);
                stream.Flush();
                // Rewinding is required because Write leaves the position at the end and
                // StreamContent reads from the current position; without it the download would be
                // empty.
                stream.Position = 0;

                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                // The response content takes ownership of the stream and disposes it together with
                // the response, so the stream is not wrapped in a using block here.
                result.Content = new StreamContent(stream);
                // A generic binary media type combined with an attachment disposition makes
                // browsers save the file as 入库报表.xls instead of trying to display it.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "入库报表.xls",
                };
                return result;

            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, goes to the trace listeners,
                // while the caller receives only the status code with no detail.
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
            // This line is reached only when the try block threw, because the success path returns
            // inside it.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }







    }
}
