/*
 * Serves a shift production report over HTTP POST, either as JSON rows or as a downloaded .xls
 * workbook. The two JSON actions hand the request model's filters straight to the DAL and return
 * its list unchanged. The two export actions run the same ShiftProduction query as QueryInfo,
 * build NPOI cell styles and a header row at index 0, and append one styled row per result item.
 * They then write the workbook into a memory stream that becomes the response body. All four
 * actions share the one DAL instance held in a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using One.MesReport;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 班组产能报表控制器
    /// </summary>
    public class ShiftProductionnewController : BaseController
    {
        /// <summary>
        /// Shared by every action, so a change to the ShiftProduction parameters or to its row
        /// shape affects QueryInfo and both exports at once.
        /// </summary>
        ShiftProductionDal DT = new ShiftProductionDal();
        #region 组件
        /// <summary> 
        /// 查询统计数据
        /// </summary> 
        [Route("api/ShiftProductionnew/ShiftProductionnew"), HttpPost]
        public IHttpActionResult QueryInfo(ShiftModel model)
        {
            // The nine filters go in the DAL's positional order. The JSON field names are whatever
            // properties the DAL's row objects carry, and the exports below read the same names
            // (shift_name, classname, qty and so on).
            List<object> lists = DT.ShiftProduction(model.WorkShop, model.WorkTime, model.TestTimeBegin, model.TestTimeEnd,
                model.Station, model.WorkOrder, model.type, model.mod, model.WorkClass);
            return Json(lists);
        } 

        /// <summary>
        /// Summary export with four columns: shift, team, plan spec and quantity, one row per
        /// result item.
        /// </summary>
        [Route("api/ShiftProductionnew/ShiftProductionnewGet"), HttpPost]
        public HttpResponseMessage ShiftProductionnewGet(ShiftModel model)
        {
            try
            {
                // HSSF produces the binary .xls format, which matches the .xls file name set on
                // the response. Switching to XSSF without renaming the file would give a
                // mismatched extension.
                HSSFWorkbook workbook = new HSSFWorkbook();

                workbook.CreateSheet("组件班组产能报表");
                ICellStyle cellStyle = workbook.CreateCellStyle();
                ICellStyle headStyle = workbook.CreateCellStyle();
                // The fill colour only shows because the next line sets FillPattern to
                // SolidForeground. Without a pattern, the foreground colour is not drawn.
                headStyle.FillForegroundColor = 57;
                headStyle.FillPattern = FillPattern.SolidForeground;
                // The bold Arial font is attached only to headStyle, so data cells keep the
                // workbook's default font.
                HSSFFont font = (HSSFFont)workbook.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;
                headStyle.SetFont(font);
                headStyle.BorderTop = BorderStyle.Thin;
                headStyle.BorderBottom = BorderStyle.Thin;
                headStyle.BorderLeft = BorderStyle.Thin;
                headStyle.BorderRight = BorderStyle.Thin;
                cellStyle.BorderTop = BorderStyle.Thin;
                cellStyle.BorderBottom = BorderStyle.Thin;
                cellStyle.BorderLeft = BorderStyle.Thin;
                cellStyle.BorderRight = BorderStyle.Thin;
                cellStyle.Alignment = HorizontalAlignment.Center;
                headStyle.Alignment = HorizontalAlignment.Center;
                ISheet sheet = null;
                // Fetches the sheet created above; it is the workbook's only sheet, so index 0 is
                // always it.
                sheet = workbook.GetSheetAt(0);
                IRow row = null;
                List<string> str = new List<string> { "班次名称", "班组名称", "计划规格","数量" };
                // Widths are in 1/256 of a character. Column 0 gets 20 * 256 = 5120 units, about
                // 20 characters. The loop starts at 1 so column 0 keeps that width, and the others
                // get 25 * 200 = 5000 units.
                sheet.SetColumnWidth(0, 20 * 256);
                for (int i = 1; i < str.Count; i++)
                {
                    sheet.SetColumnWidth(i, 25 * 200);
                }
                // On a fresh sheet LastRowNum is 0, so the header lands on row 0.
                int rowIndex = sheet.LastRowNum;
                row = sheet.CreateRow(rowIndex);
                for (int i = 0; i < str.Count; i++)
                {
                    // Header text and cell index come from the same list position. Reordering the
                    // list without changing the data cells below would put values under the wrong
                    // headers.
                    row.CreateCell(i).SetCellValue(str[i]);
                    row.GetCell(i).CellStyle = headStyle;
                } 
                // Items are read as dynamic, so a property missing from a result row fails only at
                // run time; that exception, or a null value hitting ToString, ends in the catch
                // and returns 500 instead of a partial file.
                foreach (dynamic item in DT.ShiftProduction(model.WorkShop, model.WorkTime, model.TestTimeBegin, model.TestTimeEnd,
                model.Station, model.WorkOrder, model.type, model.mod, model.WorkClass).ToList())
                {
                    // LastRowNum + 1 appends after the last created row. The header is at row 0,
                    // so the first item goes to row 1, the next to row 2, and so on. An empty
                    // result yields a file with only the header.
                    var rowIndex6 = sheet.LastRowNum + 1;
                    row = sheet.CreateRow(rowIndex6);
                    row.CreateCell(0).SetCellValue(item.shift_name.ToString());
                    row.GetCell(0).CellStyle = cellStyle;
                    row.CreateCell(1).SetCellValue(item.classname.ToString());
                    row.GetCell(1).CellStyle = cellStyle;
                    row.CreateCell(2).SetCellValue(item.mod_spec_value.ToString());
                    row.GetCell(2).CellStyle = cellStyle;  
                    // Because quantity is written through ToString, Excel stores it as text, not
                    // as a number.
                    row.CreateCell(3).SetCellValue(item.qty.ToString());
                    row.GetCell(3).CellStyle = cellStyle; 
                }

                // The stream is handed to StreamContent, which owns it from here on, so it is not
                // disposed in this method.
                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                // Workbook.Write leaves the position at the end. Without resetting it to 0,
                // StreamContent would read from the end and send an empty body.
                ms.Position = 0;
                var result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(ms) };
                // A generic binary type together with an attachment disposition makes clients
                // download the body as a file named by FileName instead of displaying it.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "组件班组产能报表.xls" };
                return result;
            }
            catch (Exception)
            {

            }
            // Reached only after an exception, so a caller gets 500 with no body and no error
            // detail for any failure during the query or the workbook build.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }

        /// <summary>
        /// Detail export with 18 columns per serial number, built from the same query and filters
        /// as the summary. Clients reach it through the route ShiftProductiondetailnewGet, not the
        /// method name. It uses the same sheet name and file name as the summary, so both downloads
        /// arrive with the same name.
        /// </summary>
        [Route("api/ShiftProductionnew/ShiftProductiondetailnewGet"), HttpPost]
        public HttpResponseMessage ShiftProductionnewdetailGet(ShiftModel model)
        {
            try
            {
                HSSFWorkbook workbook = new HSSFWorkbook();

                workbook.CreateSheet("组件班组产能报表");
                ICellStyle cellStyle = workbook.CreateCellStyle();
                ICellStyle headStyle = workbook.CreateCellStyle();
                headStyle.FillForegroundColor = 57;
                headStyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont font = (HSSFFont)workbook.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;
                headStyle.SetFont(font);
                headStyle.BorderTop = BorderStyle.Thin;
                headStyle.BorderBottom = BorderStyle.Thin;
                headStyle.BorderLeft = BorderStyle.Thin;
                headStyle.BorderRight = BorderStyle.Thin;
                cellStyle.BorderTop = BorderStyle.Thin;
                cellStyle.BorderBottom = BorderStyle.Thin;
                cellStyle.BorderLeft = BorderStyle.Thin;
                cellStyle.BorderRight = BorderStyle.Thin;
                cellStyle.Alignment = HorizontalAlignment.Center;
                headStyle.Alignment = HorizontalAlignment.Center;
                ISheet sheet = null;
                sheet = workbook.GetSheetAt(0);
                IRow row = null;
                // Each header's position must equal the CreateCell index of its value in the loop
                // below. Adding a column needs an entry here and a cell at the same index there.
                List<string> str = new List<string> { "车间", "班次", "班组", "序列号", "站点", "机台号", "电池片效率", "电池片类型", "过站时间",
                "操作人员", "工单号", "产品型号", "批号", "版型", "供应商名称", "最终等级", "前EL等级", "前EL不良" };
                sheet.SetColumnWidth(0, 20 * 256);
                // Same widths as the summary: column 0 is wider, and every other column gets 5000
                // units.
                for (int i = 1; i < str.Count; i++)
                {
                    sheet.SetColumnWidth(i, 25 * 200);
                }
                int rowIndex = sheet.LastRowNum;
                // As in the summary, the header occupies row 0 of the empty sheet.
                row = sheet.CreateRow(rowIndex);
                for (int i = 0; i < str.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(str[i]);
                    row.GetCell(i).CellStyle = headStyle;
                }
                // Reads the per-serial fields from each dynamic item; a missing property or null
                // value throws here and the request ends as 500 with no file.
                foreach (dynamic item in DT.ShiftProduction(model.WorkShop, model.WorkTime, model.TestTimeBegin, model.TestTimeEnd,
                model.Station, model.WorkOrder, model.type, model.mod, model.WorkClass).ToList())
                {
                    // Appends below the header, so data starts at row 1.
                    var rowIndex6 = sheet.LastRowNum + 1;
                    row = sheet.CreateRow(rowIndex6);
                    row.CreateCell(0).SetCellValue(item.descriptions.ToString());
                    row.GetCell(0).CellStyle = cellStyle;
                    row.CreateCell(1).SetCellValue(item.shift_name.ToString());
                    row.GetCell(1).CellStyle = cellStyle;
                    row.CreateCell(2).SetCellValue(item.classname.ToString());
                    row.GetCell(2).CellStyle = cellStyle;
                    row.CreateCell(3).SetCellValue(item.serial_nbr.ToString());
                    row.GetCell(3).CellStyle = cellStyle;
                    row.CreateCell(4).SetCellValue(item.process_desc.ToString());
                    row.GetCell(4).CellStyle = cellStyle;
                    row.CreateCell(5).SetCellValue(item.wks_desc.ToString());
                    row.GetCell(5).CellStyle = cellStyle;
                    row.CreateCell(6).SetCellValue(item.attr_value.ToString());
                    row.GetCell(6).CellStyle = cellStyle;
                    row.CreateCell(7).SetCellValue(item.crys_type.ToString());
                    row.GetCell(7).CellStyle = cellStyle;
                    // The visit time is written as whatever text ToString gives for the value, so
                    // its format depends on the server, not on an Excel date format.
                    row.CreateCell(8).SetCellValue(item.wks_visit_date.ToString());
                    row.GetCell(8).CellStyle = cellStyle;
                    row.CreateCell(9).SetCellValue(item.nickname.ToString());
                    row.GetCell(9).CellStyle = cellStyle;
                    row.CreateCell(10).SetCellValue(item.workorder.ToString());
                    row.GetCell(10).CellStyle = cellStyle;
                    row.CreateCell(11).SetCellValue(item.product_code.ToString());
                    row.GetCell(11).CellStyle = cellStyle;
                    row.CreateCell(12).SetCellValue(item.lot_nbr.ToString());
                    row.GetCell(12).CellStyle = cellStyle;
                    row.CreateCell(13).SetCellValue(item.mod_spec_value.ToString());
                    row.GetCell(13).CellStyle = cellStyle;
                    row.CreateCell(14).SetCellValue(item.supplier_desc.ToString());
                    row.GetCell(14).CellStyle = cellStyle;
                    row.CreateCell(15).SetCellValue(item.final_grade.ToString());
                    row.GetCell(15).CellStyle = cellStyle;
                    row.CreateCell(16).SetCellValue(item.elgrade.ToString());
                    row.GetCell(16).CellStyle = cellStyle;
                    row.CreateCell(17).SetCellValue(item.defect_type_name.ToString());
                    row.GetCell(17).CellStyle = cellStyle;
                }

                // Serialisation and response building are the same as the summary export: write,
                // rewind to 0, then hand the stream to the response.
                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                ms.Position = 0;
                var result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(ms) };
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "组件班组产能报表.xls" };
                return result;
            }
            catch (Exception)
            {

            }
            // Reached only after an exception, so a caller gets 500 with no body and no error
            // detail.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
        #endregion

        #region 电池
        /// <summary> 
        /// 查询统计数据
        /// </summary> 
        [Route("api/ShiftProductionnew/ShiftProductionnewZX"), HttpPost]
        public IHttpActionResult QueryInfoZX(NewShiftModel model)
        {
            // Battery variant. It takes NewShiftModel, calls ShiftProductionZX with eight filters
            // and no WorkClass, and returns the DAL's list unchanged as JSON.
            List<object> lists = DT.ShiftProductionZX(model.WorkShop, model.WorkTime, model.TestTimeBegin, model.TestTimeEnd,
                model.Station, model.WorkOrder, model.type, model.mod);
            return Json(lists);
        }  
        #endregion
    }
}
