/*
 * Serves an inbound-storage report through two POST endpoints that share one filter model and one
 * data call. Both turn the container and pallet filters into quoted, comma-separated lists before
 * passing all filters to StorageReportDAL.Storage. The first endpoint returns the rows as JSON.
 * The second writes the same rows into a single-sheet .xls workbook with centered cells and
 * streams it back as a file download. Exceptions are turned into error responses inside each
 * action.
 */
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Warehouse.DAL.Report;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using One.MesReport;

namespace Warehouse.WebApi.NewFrame.WareHouse
{
    public class DogownEntryNewController : BaseController
    {
        /// <summary>
        /// Created with the controller instance and used by both actions for the report query.
        /// </summary>
        private StorageReportDAL DT = new StorageReportDAL();
        /// <summary>
        /// 入库报表
        /// </summary>
        [Route("api/StorageReportNew/StorageReportsNew")]
        [HttpPost]
        public IHttpActionResult QualityNew(StorageReportModel model)
        {
            // Most filters pass through unchanged; only container and pallet numbers are reshaped
            // into list form.
            string TestTimeBegin = model.TestTimeBegin;
            string TestTimeEnd = model.TestTimeEnd;
            string WareHouse = model.WareHouse;
            string StorageLocation = model.StorageLocation;
            string FinalGrade = model.FinalGrade;
            string PowerGrade = model.PowerGrade;
            // Each whitespace character, such as a tab, newline or space, becomes one space, so
            // pasted lists in any layout split the same way; a null field is treated as empty.
            string ContainernoStr = Regex.Replace(model.Containerno ?? "", @"\s", " ");
            // Doubles each single quote, turns every space into a quote-comma-quote separator,
            // then wraps the whole. For example, "A1 B'2" becomes 'A1','B''2'. Empty input becomes
            // '', and two spaces in a row produce an empty '' entry between items.
            string Containerno = "'" + ContainernoStr.Replace("'", "''").Replace(" ", "','") + "'";
            string PalletnoStr = Regex.Replace(model.Palletno ?? "", @"\s", " ");
            // Same reshaping as the container list, applied to pallet numbers.
            string Palletno = "'" + PalletnoStr.Replace("'", "''").Replace(" ", "','") + "'";
            string WorkOrder = model.WorkOrder;
            string SaleOrder = model.SaleOrder;
            string WorkShop = model.WorkShop;
            string SerialNum = model.SerialNum;
            try
            {
                // The container and pallet arguments arrive already quoted, while the other
                // filters are the raw strings from the model.
                List<object> JsonList = DT.Storage(TestTimeBegin, TestTimeEnd, WareHouse, StorageLocation, Containerno, Palletno, FinalGrade, PowerGrade, WorkOrder, SaleOrder, WorkShop, SerialNum);
                return Json(JsonList);
            }
            catch (Exception ex)
            {
                // Any exception from the query is handed to the base controller's Failure helper
                // instead of escaping the action.
                return Failure(ex);
            }

        }
        /// <summary>
        /// 入库报表excel
        /// </summary>
        [Route("api/StorageReportNewExcel/StorageReportNewExcel")]
        [HttpPost]
        public HttpResponseMessage QualityStatisticsNewExcel(StorageReportModel model)
        {
            try
            {
                string TestTimeBegin = model.TestTimeBegin;
                string TestTimeEnd = model.TestTimeEnd;
                string WareHouse = model.WareHouse;
                string StorageLocation = model.StorageLocation;
                string FinalGrade = model.FinalGrade;
                string PowerGrade = model.PowerGrade;
                // Same container and pallet shaping as in the JSON action, so both endpoints query
                // with identical arguments.
                string ContainernoStr = Regex.Replace(model.Containerno ?? "", @"\s", " ");
                string Containerno = "'" + ContainernoStr.Replace("'", "''").Replace(" ", "','") + "'";
                string PalletnoStr = Regex.Replace(model.Palletno ?? "", @"\s", " ");
                string Palletno = "'" + PalletnoStr.Replace("'", "''").Replace(" ", "','") + "'";
                string WorkOrder = model.WorkOrder;
                string SaleOrder = model.SaleOrder;
                string WorkShop = model.WorkShop;
                string SerialNum = model.SerialNum;
                HSSFWorkbook workbook = new HSSFWorkbook();
                // Only one sheet is created, so GetSheetAt(0) below returns it.
                workbook.CreateSheet("耐压数据报表");
                ICellStyle BackStyle = workbook.CreateCellStyle();
                // This single style object is shared by every header and data cell.
                BackStyle.Alignment = HorizontalAlignment.Center;
                ISheet sheet = null;
                sheet = workbook.GetSheetAt(0);
                IRow row = null;
                List<string> ExcelTitle = new List<string> { "序号", "入库时间", "仓库", "库位", "订单", "工单", "柜号", "托盘号", "序列号", "开路电压Voc(V)", "短路电流Isc(A)", "工作电压Vpm(V)", "工作电流Ipm(A)", "实测功率Pmax(W)", "填充因子FF", "电流档current(A)", "产品类型", "功率档", "栅数", "等级", "组件尺寸", "接线盒类型", "状态", "车间" };
                // Starting at 1 leaves the first column, the sequence number, at its default
                // width; the other columns get 5000 units, which NPOI measures in 1/256 of a
                // character width.
                for (int i = 1; i < ExcelTitle.Count; i++)
                {
                    sheet.SetColumnWidth(i, 5000);
                }
                // On the fresh sheet this is 0, so the header goes into the first row.
                int rowCount = sheet.LastRowNum;
                row = sheet.CreateRow(rowCount);
                // The 24 titles map by position to columns 0 through 23, which the data loop fills
                // in the same order.
                for (int i = 0; i < ExcelTitle.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(ExcelTitle[i]);
                    row.GetCell(i).CellStyle = BackStyle;
                }
                // Same query as the JSON action; ToList copies the result into a new list before
                // iterating.
                List<object> JsonList = DT.Storage(TestTimeBegin, TestTimeEnd, WareHouse, StorageLocation, Containerno, Palletno, FinalGrade, PowerGrade, WorkOrder, SaleOrder, WorkShop, SerialNum).ToList();
                // Fields are read through dynamic binding by member name. A missing or null field
                // makes the ToString call throw, and the catch below then returns status 500.
                foreach (dynamic jsons in JsonList)
                {
                    // Each data row goes one past the current last row, so rows follow the header
                    // in query order.
                    int NewrowCount = sheet.LastRowNum + 1;
                    row = sheet.CreateRow(NewrowCount);
                    row.CreateCell(0).SetCellValue(jsons.id.ToString());
                    row.GetCell(0).CellStyle = BackStyle;
                    row.CreateCell(1).SetCellValue(jsons.createtime.ToString());
                    row.GetCell(1).CellStyle = BackStyle;
                    row.CreateCell(2).SetCellValue(jsons.name.ToString());
                    row.GetCell(2).CellStyle = BackStyle;
                    row.CreateCell(3).SetCellValue(jsons.locationname.ToString());
                    row.GetCell(3).CellStyle = BackStyle;
                    row.CreateCell(4).SetCellValue(jsons.sale_order.ToString());
                    row.GetCell(4).CellStyle = BackStyle;
                    row.CreateCell(5).SetCellValue(jsons.workorder.ToString());
                    row.GetCell(5).CellStyle = BackStyle;
                    row.CreateCell(6).SetCellValue(jsons.containerno.ToString());
                    row.GetCell(6).CellStyle = BackStyle;
                    row.CreateCell(7).SetCellValue(jsons.palletno.ToString());
                    row.GetCell(7).CellStyle = BackStyle;
                    row.CreateCell(8).SetCellValue(jsons.serial_nbr.ToString());
                    row.GetCell(8).CellStyle = BackStyle;
                    row.CreateCell(9).SetCellValue(jsons.voc.ToString());
                    row.GetCell(9).CellStyle = BackStyle;
                    row.CreateCell(10).SetCellValue(jsons.isc.ToString());
                    row.GetCell(10).CellStyle = BackStyle;
                    row.CreateCell(11).SetCellValue(jsons.vpm.ToString());
                    row.GetCell(11).CellStyle = BackStyle;
                    row.CreateCell(12).SetCellValue(jsons.ipm.ToString());
                    row.GetCell(12).CellStyle = BackStyle;
                    row.CreateCell(13).SetCellValue(jsons.pmax.ToString());
                    row.GetCell(13).CellStyle = BackStyle;
                    row.CreateCell(14).SetCellValue(jsons.ff.ToString());
                    row.GetCell(14).CellStyle = BackStyle;
                    row.CreateCell(15).SetCellValue(jsons.current_grade.ToString());
                    row.GetCell(15).CellStyle = BackStyle;
                    row.CreateCell(16).SetCellValue(jsons.product_code.ToString());
                    row.GetCell(16).CellStyle = BackStyle;
                    row.CreateCell(17).SetCellValue(jsons.power_grade.ToString());
                    row.GetCell(17).CellStyle = BackStyle;
                    row.CreateCell(18).SetCellValue(jsons.busbar_type_desc.ToString());
                    row.GetCell(18).CellStyle = BackStyle;
                    row.CreateCell(19).SetCellValue(jsons.final_grade.ToString());
                    row.GetCell(19).CellStyle = BackStyle;
                    row.CreateCell(20).SetCellValue(jsons.frame_type_desc.ToString());
                    row.GetCell(20).CellStyle = BackStyle;
                    row.CreateCell(21).SetCellValue(jsons.jbox_type_desc.ToString());
                    row.GetCell(21).CellStyle = BackStyle;
                    row.CreateCell(22).SetCellValue(jsons.statuss.ToString());
                    row.GetCell(22).CellStyle = BackStyle;
                    row.CreateCell(23).SetCellValue(jsons.descriptions.ToString());
                    row.GetCell(23).CellStyle = BackStyle;
                }
                // The workbook is fully serialized into memory before the response is built.
                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                // Rewinds the stream so StreamContent reads from the start; left at the end, the
                // download body would be empty.
                ms.Position = 0;
                HttpResponseMessage resultMes = new HttpResponseMessage(HttpStatusCode.OK);
                resultMes.Content = new StreamContent(ms);
                resultMes.Content.Headers.ContentType =
                    new MediaTypeHeaderValue("application/octet-stream");
                // The attachment disposition tells the browser to save the body under the given
                // file name rather than display it.
                resultMes.Content.Headers.ContentDisposition =
                    new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = "入库报表.xls"
                    };
                // Success returns from inside the try block, so the line after the catch runs only
                // on failure.
                return resultMes;
            }
            catch (Exception)
            {
            }
            // Reached only when something in the try block threw; the exception is discarded and
            // the client gets a bare 500 with no body.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }
}
