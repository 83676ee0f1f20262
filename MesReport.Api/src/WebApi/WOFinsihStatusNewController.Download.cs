/*
 * Builds a legacy Excel (.xls) report of work-order completion figures for the posted filter and
 * returns it as a file download. The query results fill one sheet: first a styled header row of
 * fifteen titles, then one bordered row per record, with each value written as text. The finished
 * workbook is written into an in-memory stream that becomes the response body. Any failure along
 * the way ends in the shared catch, which returns a bare 500.
 */
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Web;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using Warehouse.WebApi.Model;
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Warehouse.WebApi
{
    public partial class WOFinsihStatusNewController : BaseController
    {
        #region 导出报表
        /// <summary>
        /// 导出报表
        /// </summary>
        /// <param name="model">查询条件</param>
        [HttpPost]
        [Route("getShowDownload")]
        public HttpResponseMessage GetShowDownload(WOFinsihStatusModel model)
        {
            try
            {
                // HSSF writes the binary .xls format, which matches the download file name; that
                // format holds at most 65,536 rows per sheet, so a larger result set makes
                // CreateRow throw and the export ends in the catch.
                HSSFWorkbook workbook = new HSSFWorkbook();
                workbook.CreateSheet("工单达成报表");
                // Two styles are created once and shared by every cell: borderStyle for data
                // cells, and titleStyle, which adds a fill and a bold font for the header. The
                // .xls format limits how many distinct styles a workbook may hold, so they are not
                // created per cell.
                ICellStyle borderStyle = workbook.CreateCellStyle();
                ICellStyle titleStyle = workbook.CreateCellStyle();
                titleStyle.FillForegroundColor = HSSFColor.SeaGreen.Index;
                // The solid pattern is what makes the foreground colour show as a cell fill;
                // without it the header would stay unfilled.
                titleStyle.FillPattern = FillPattern.SolidForeground;
                var font = (HSSFFont)workbook.CreateFont();      //创建字体
                font.FontHeightInPoints = 11;                    //字体大小
                font.FontName = "Arial";                        //字体名称
                font.IsBold = true;
                titleStyle.SetFont(font);
                titleStyle.BorderTop = BorderStyle.Thin;
                titleStyle.BorderBottom = BorderStyle.Thin;
                titleStyle.BorderLeft = BorderStyle.Thin;
                titleStyle.BorderRight = BorderStyle.Thin;
                borderStyle.BorderTop = BorderStyle.Thin;
                borderStyle.BorderBottom = BorderStyle.Thin;
                borderStyle.BorderLeft = BorderStyle.Thin;
                borderStyle.BorderRight = BorderStyle.Thin;
                borderStyle.Alignment = HorizontalAlignment.Center;
                titleStyle.Alignment = HorizontalAlignment.Center;
                ISheet sheet1 = null;
                sheet1 = workbook.GetSheetAt(0);
                IRow row1 = null;
                List<string> titleList = new List<string>() { "工单日期", "客户", "订单号", "工单号", "生产批次", "组件功率", "工单数量", "叠层数量", "装框数量", "清洗数量", "电池片厂家", "电池片档位", "测试功率", "组件等级分布", "产品型号" };
                // Widths are in 1/256 of a character, so 20 * 256 = 5120 gives column 0 about 20
                // characters, and 5000 gives the others about 19.5.
                sheet1.SetColumnWidth(0, 20 * 256);
                // The loop starts at 1 so that column 0 keeps its wider width.
                for (int i = 1; i < titleList.Count; i++)
                {
                    sheet1.SetColumnWidth(i, 5000);
                }
                // On the new, empty sheet LastRowNum is 0, so the header goes into row 0.
                int rowCount = sheet1.LastRowNum;        //总行数
                row1 = sheet1.CreateRow(rowCount);
                for (int t = 0; t < titleList.Count; t++)
                {
                    row1.CreateCell(t).SetCellValue(titleList[t]);
                    row1.GetCell(t).CellStyle = titleStyle;
                }
                // The model's filter fields are passed straight through, so a null model throws
                // here and the request gets the bare 500; ToList runs the query before any data
                // row is written.
                var list = scp.QueryInfo(model.WorkOrder, model.Sales, model.Customer, model.TestTimeBegin, model.TestTimeEnd).ToList();
                foreach (var item in list)
                {
                    // After the header exists, LastRowNum is 0, so the first record lands in row
                    // 1, the next in row 2, and so on.
                    int i = sheet1.LastRowNum + 1;//索引号,总行数
                    #region 组件等级分布
                    // The value must hold at least three '|'-separated parts, or indexing throws
                    // and the whole export ends in the catch below with 500 and no body; for
                    // example "10|2|0" gives A=10, B=2, C=0.
                    string[] gradeqty = item.gradeqty.Split('|');
                    item.A = gradeqty[0];
                    item.B = gradeqty[1];
                    item.C = gradeqty[2];
                    #endregion
                    // The test-power string follows the same three-part rule as the grade string
                    // above: for example "455|440|448" gives max 455, min 440, avg 448.
                    string[] testpower = item.testpower.Split('|');
                    item.max = testpower[0];
                    item.min = testpower[1];
                    item.avg = testpower[2];
                    row1 = sheet1.CreateRow(i);
                    #region 工单日期
                    // Cells are created out of column order; the index given to CreateCell sets
                    // each value's column, and those indexes match the positions in titleList (4
                    // is the batch column, 14 the product model). Each field goes through
                    // ToString, so a null reference field throws and the export fails.
                    row1.CreateCell(0).SetCellValue(item.create_date.ToString());
                    row1.GetCell(0).CellStyle = borderStyle;
                    #endregion
                    #region 生产批次  
                    row1.CreateCell(4).SetCellValue(item.firstlottime.ToString());
                    row1.GetCell(4).CellStyle = borderStyle;
                    #endregion
                    #region 客户
                    row1.CreateCell(1).SetCellValue(item.customer.ToString());
                    row1.GetCell(1).CellStyle = borderStyle;
                    #endregion
                    #region 订单号
                    row1.CreateCell(2).SetCellValue(item.sale_order.ToString());
                    row1.GetCell(2).CellStyle = borderStyle;
                    #endregion
                    #region 工单号
                    row1.CreateCell(3).SetCellValue(item.workorder.ToString());
                    row1.GetCell(3).CellStyle = borderStyle;
                    #endregion
                    #region 功率
                    row1.CreateCell(5).SetCellValue(item.firstlot.ToString());
                    row1.GetCell(5).CellStyle = borderStyle;
                    #endregion
                    #region 产品型号
                    row1.CreateCell(14).SetCellValue(item.product_code.ToString());
                    row1.GetCell(14).CellStyle = borderStyle;
                    #endregion
                    #region 工单数量
                    row1.CreateCell(6).SetCellValue(item.plan_qty.ToString());
                    row1.GetCell(6).CellStyle = borderStyle;
                    #endregion
                    #region 叠层数量
                    row1.CreateCell(7).SetCellValue(item.laminationqty.ToString());
                    row1.GetCell(7).CellStyle = borderStyle;
                    #endregion
                    #region 装框数量
                    row1.CreateCell(8).SetCellValue(item.ZKT.ToString());
                    row1.GetCell(8).CellStyle = borderStyle;
                    #endregion
                    #region 清洗数量
                    row1.CreateCell(9).SetCellValue(item.QXT.ToString());
                    row1.GetCell(9).CellStyle = borderStyle;
                    #endregion
                    #region 电池片厂家
                    row1.CreateCell(10).SetCellValue(item.cell_supplier_desc.ToString());
                    row1.GetCell(10).CellStyle = borderStyle;
                    #endregion
                    #region 电池片级别
                    row1.CreateCell(11).SetCellValue(item.cell_uop.ToString());
                    row1.GetCell(11).CellStyle = borderStyle;
                    #endregion
                    #region 组件等级分布
                    // Columns 13 and 12 get the raw '|'-joined strings, not the parts split out
                    // above.
                    row1.CreateCell(13).SetCellValue(item.gradeqty.ToString());
                    row1.GetCell(13).CellStyle = borderStyle;
                    #endregion
                    #region 测试功率
                    row1.CreateCell(12).SetCellValue(item.testpower.ToString());
                    row1.GetCell(12).CellStyle = borderStyle;
                    #endregion
                }
                // The stream is not disposed here, because the response content reads from it
                // after this method returns.
                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                // Writing leaves the position at the end of the stream, so it is reset to 0;
                // otherwise StreamContent would send an empty body.
                ms.Position = 0;
                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                // The generic binary type, together with the attachment disposition and its file
                // name, makes the client save the bytes as a file instead of showing them.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "工单达成情况报表.xls"
                };
                return result;
            }
            catch (Exception)
            {

            }
            // Any exception raised while the sheet is being built or written ends up here, so the
            // caller gets 500 with no body and no error detail.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
        #endregion
    }
}
