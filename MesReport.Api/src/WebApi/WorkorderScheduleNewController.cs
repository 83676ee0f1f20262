/*
 * Builds a work-order production progress report and serves it through two POST actions that share
 * one data-access instance. One returns the query rows as JSON. The other runs the same query with
 * the same four filters, writes the rows into a single-sheet .xls workbook and streams it back as
 * a file download. Errors become a Failure result in the JSON action and an empty 500 response in
 * the export action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Apewer.AspNetBridge;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Warehouse.DAL.WorkorderScheduleDal;
using One.MesReport;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 工单生产进度报表
    /// </summary>
    [RoutePrefix("api/WorkorderScheduleNew")]
    public class WorkorderScheduleNewController : BaseController
    {
        /// <summary>
        /// Created once per controller instance and used by both actions, so the JSON view and the
        /// spreadsheet read rows through the same query.
        /// </summary>
        WorkorderScheduleDal wos = new WorkorderScheduleDal();

        [Route("WorkorderScheduleNew")]
        [HttpPost]
        public IHttpActionResult QueryInfoNew(WorkorderScheduleModel model)
        {

            try
            {
                // The four filter fields are passed in this fixed order, matching the export
                // action, so both outputs cover the same rows for the same model.
                List<dynamic> result = wos.QueryInfo(model.WorkShop, model.WorkOrder, model.SaleOrder, model.TestTimeBegin);
                return Success(new DataContent<List<dynamic>>(result));
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        [HttpPost]
        [Route("WorkorderScheduleNewExcel")]
        public HttpResponseMessage DownloadPackOutReportGet(WorkorderScheduleModel model)
        {
            try
            {
                HSSFWorkbook workbook1 = new HSSFWorkbook();
                //创建新表
                workbook1.CreateSheet("工单进度报表");
                //创建格式
                ICellStyle dateStyle = workbook1.CreateCellStyle();
                // style0 is the header style: solid fill with palette index 57, bold 11-point
                // Arial, thin borders, centred. dateStyle is applied to every data cell and has
                // only thin borders and centring.
                ICellStyle style0 = workbook1.CreateCellStyle();
                style0.FillForegroundColor = (short)57;
                style0.FillPattern = FillPattern.SolidForeground;
                HSSFFont font1 = (HSSFFont)workbook1.CreateFont();
                font1.FontHeightInPoints = 11;
                font1.FontName = "Arial";
                font1.IsBold = true;
                style0.SetFont(font1);
                style0.BorderTop = BorderStyle.Thin;
                style0.BorderBottom = BorderStyle.Thin;
                style0.BorderLeft = BorderStyle.Thin;
                style0.BorderRight = BorderStyle.Thin;
                dateStyle.BorderTop = BorderStyle.Thin;
                dateStyle.BorderBottom = BorderStyle.Thin;
                dateStyle.BorderLeft = BorderStyle.Thin;
                dateStyle.BorderRight = BorderStyle.Thin;
                dateStyle.Alignment = HorizontalAlignment.Center;
                style0.Alignment = HorizontalAlignment.Center;
                //取得表
                ISheet sheet = null;
                // Index 0 is the sheet created above, the only one in the workbook.
                sheet = workbook1.GetSheetAt(0);
                //第二步创建标题行
                IRow row = null;
                List<string> title = new List<string>()
{
    "工单号",
    "订单号",
    "产品型号",
    "电池片数量",
    "组件规格",
    "包装数量",
    "生产进度",

};
                // Widths are in 1/256 of a character: 5120 gives the first column 20 characters,
                // and 5000 gives each other column about 19.5.
                sheet.SetColumnWidth(0, 5120);
                for (int i = 1; i < title.Count; i++)
                {
                    sheet.SetColumnWidth(i, 5000);
                }
                // On the freshly created empty sheet LastRowNum is 0, so the header lands in row
                // 0.
                int rowIndex = sheet.LastRowNum;
                row = sheet.CreateRow(rowIndex);
                //循环赋值
                for (int i = 0; i < title.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(title[i]);
                    row.GetCell(i).CellStyle = style0;
                }
                // ToList materialises the whole result before any data row is written.
                foreach (var item in wos.QueryInfo(model.WorkShop, model.WorkOrder, model.SaleOrder, model.TestTimeBegin).ToList())
                {
                    // Each row is appended after the last one written: the header is row 0, so the
                    // first item goes to row 1, the next to row 2, and so on.
                    int rowIndexx = sheet.LastRowNum + 1;
                    row = sheet.CreateRow(rowIndexx);
                    row.CreateCell(0).SetCellValue(item.workorder.ToString());
                    row.GetCell(0).CellStyle = dateStyle;
                    row.CreateCell(1).SetCellValue(item.sale_order.ToString());
                    row.GetCell(1).CellStyle = dateStyle;
                    row.CreateCell(2).SetCellValue(item.product_code.ToString());
                    row.GetCell(2).CellStyle = dateStyle;
                    row.CreateCell(3).SetCellValue(item.cell_qty.ToString());
                    row.GetCell(3).CellStyle = dateStyle;
                    row.CreateCell(4).SetCellValue(item.mod_spec_desc.ToString());
                    row.GetCell(4).CellStyle = dateStyle;
                    row.CreateCell(5).SetCellValue(item.bznumber.ToString());
                    row.GetCell(5).CellStyle = dateStyle;
                    // Every cell is written as text. The progress value gets a percent sign
                    // appended, e.g. 85 becomes "85%".
                    row.CreateCell(6).SetCellValue((item.schedule.ToString() + "%"));
                    row.GetCell(6).CellStyle = dateStyle;
                }
                var ms = new MemoryStream();
                workbook1.Write(ms);
                ms.Flush();
                // Rewinding is required because Write leaves the position at the end. Without it,
                // StreamContent would send an empty body.
                ms.Position = 0;

                var httpResult = new HttpResponseMessage(HttpStatusCode.OK);
                httpResult.Content = new StreamContent(ms);
                // The generic binary type together with an attachment disposition makes the client
                // save the body as a file under the given name instead of displaying it.
                httpResult.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                httpResult.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "工单进度报表.xls"
                };
                return httpResult;
            }
            catch (Exception)
            {
            }
            // Any failure while building the sheet is reported to the caller as 500 with no body.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }
}
