using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using One;

namespace Warehouse.WebApi
{
    public class PopoutdataNewController : BaseController
    {
        /// <summary>
        /// Single data-access instance held by the controller; every action below sends its filters
        /// to one of its methods and only shapes the result into JSON or a spreadsheet.
        /// </summary>
        private global::Warehouse.DAL.Report.PopoutdataDal DT = new global::Warehouse.DAL.Report.PopoutdataDal();

        /// <summary>
        /// Returns the rows from DT.Popoutdata as JSON, filtered by the posted workshop, work order
        /// and field values only; any other properties on the model are ignored here.
        /// </summary>
        [Route("api/Popoutdatanew/Popoutdatanew")]
        [HttpPost]
        public IHttpActionResult Popoutdata(global::Warehouse.WebApi.Model.BatchRateModel model)
        {
            List<Object> list = DT.Popoutdata(model.WorkShop, model.WorkOrder, model.field);
            return Json(list);
        }

        [Route("api/ProduincNew/ProduincNew")]
        [HttpPost]
        public IHttpActionResult Produincnew(global::Warehouse.WebApi.Model.StationNbrAndGoingWKSNew model)
        {
            // The nine model values are passed in a fixed positional order that must match
            // Produincnew's parameter list; the spreadsheet export further down repeats this exact
            // call, so a change to the filters has to be made in both places.
            List<Object> list = DT.Produincnew(model.WorkShop,model.WorkOrder,model.Sales, model.Station,model.TestTimeBegin, model.TestTimeEnd, model.field,model.WorkTime,model.WorkClass);
            return Json(list);
        }

        [Route("api/ProduincNew/ProduincNewZY")]
        [HttpPost]
        public IHttpActionResult ProduincnewZY(global::Warehouse.WebApi.Model.StationNbrAndGoingWKSNew model)
        {
            // Assigned in both branches below, so it is always set before being serialized.
            List<Object> list;
            if (One.OneProgram.ProfileName == "valbenex")
            {
                list = DT.ProduincnewZY(model.WorkShop, model.WorkOrder, model.Sales, model.Station, model.TestTimeBegin, model.TestTimeEnd, model.field, model.WorkTime, model.WorkClass);
            }
            else
            {
                list = DT.ProduincnewZY(model.WorkShop, model.WorkOrder, model.Sales, model.Station, model.TestTimeBegin, model.TestTimeEnd, model.field, model.WorkTime, model.WorkClass);
            }
            // The list is returned as JSON unchanged, so an empty result gives an empty JSON array
            // rather than an error.
            return Json(list);
        }

        [Route("api/ProduincNew/ProduincNewGet")]
        [HttpPost]
        public HttpResponseMessage ProduincNewGet(global::Warehouse.WebApi.Model.StationNbrAndGoingWKSNew model)
        {
           
            // Any exception while building the sheet or reading rows is caught, and the request
            // then falls through to the 500 Internal Server Error return below.
            try
            {//创建excel
                // HSSF writes the legacy binary .xls format, which is why the download name ends
                // in .xls; a sheet is capped at 65536 rows, so a larger query result throws and
                // ends as 500.
                NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
                // This is the workbook's only sheet, which is why GetSheetAt(0) further down
                // returns this same sheet.
                NPOI.SS.UserModel.ISheet sheet1 = hssfworkbook.CreateSheet("站点过站报表");

                // Body-cell style: thin borders and centered text, with no fill or font change,
                // unlike the header style built next.
                NPOI.SS.UserModel.ICellStyle style2 = hssfworkbook.CreateCellStyle();

                //写标题通用行样式
                NPOI.SS.UserModel.ICellStyle style1 = hssfworkbook.CreateCellStyle();
                // The fill color takes effect only because FillPattern is set to SolidForeground
                // on the next line; without a pattern the header cells stay unfilled.
                style1.FillForegroundColor = 57;
                style1.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                NPOI.HSSF.UserModel.HSSFFont font = (NPOI.HSSF.UserModel.HSSFFont)hssfworkbook.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold= true;
                style1.SetFont(font);
                style1.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                style1.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style1.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style1.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

                style2.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                style1.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

                NPOI.SS.UserModel.ISheet isheet = null;
                isheet = hssfworkbook.GetSheetAt(0);

                NPOI.SS.UserModel.IRow Row = null;
                // Header captions; their order must match the cell indices 0 to 9 written for each
                // data row in the loop below, or values land under the wrong heading.
                List<string> List = new List<string>() { "站点","组件序列号","操作人员编号","操作人员","班次", "班组","设备", "工单","订单", "过站时间"};
                // Column widths are in 1/256ths of a character, so 20 * 256 gives the first column
                // 20 characters and 5000 gives each other column about 19.5 (5000 / 256).
                isheet.SetColumnWidth(0, 20 * 256);
                for (int l = 1; l < List.Count; l++)
                {
                    isheet.SetColumnWidth(l, 5000);
                }
                // On a sheet with no rows LastRowNum is 0, so the header is created as row 0.
                int index = isheet.LastRowNum;
                Row = isheet.CreateRow(index);
                for (int v = 0; v < List.Count; v++)
                {
                    Row.CreateCell(v).SetCellValue(List[v]);
                    Row.GetCell(v).CellStyle = style1;
                }
                // Same query and argument order as the Produincnew JSON endpoint; ToList
                // materializes it before rows are written.
                List<object> LIst = DT.Produincnew(model.WorkShop, model.WorkOrder, model.Sales, model.Station, model.TestTimeBegin, model.TestTimeEnd, model.field, model.WorkTime, model.WorkClass).ToList();
                // Rows are read through dynamic, so each record must expose every property named
                // below; a missing property or a null value makes ToString fail at run time, and
                // the whole export returns 500.
                foreach (dynamic obj in LIst)
                {
                    // Appending at LastRowNum + 1 places the first record in row 1 under the
                    // header, the next in row 2, and so on.
                    int lastrow = isheet.LastRowNum + 1;
                    Row = isheet.CreateRow(lastrow);

                    Row.CreateCell(0).SetCellValue(obj.station.ToString());

                    Row.CreateCell(1).SetCellValue(obj.serial_nbr.ToString());

                    Row.CreateCell(2).SetCellValue(obj.opnum.ToString());

                    Row.CreateCell(3).SetCellValue(obj.worker.ToString());

                    Row.CreateCell(4).SetCellValue(obj.worktime.ToString());

                    Row.CreateCell(5).SetCellValue(obj.classname.ToString());

                    Row.CreateCell(6).SetCellValue(obj.wks_desc.ToString());

                    Row.CreateCell(7).SetCellValue(obj.workorder.ToString());

                    Row.CreateCell(8).SetCellValue(obj.sale_order.ToString());

                    Row.CreateCell(9).SetCellValue(obj.wks_visit_date.ToString());
                    
                 


                    // Styles are set after every cell of the row exists, because GetCell returns
                    // the cell created above for that index.
                    Row.GetCell(0).CellStyle = style2;
                    Row.GetCell(1).CellStyle = style2;
                    Row.GetCell(2).CellStyle = style2;
                    Row.GetCell(3).CellStyle = style2;
                    Row.GetCell(4).CellStyle = style2;
                    Row.GetCell(5).CellStyle = style2;
                    Row.GetCell(6).CellStyle = style2;
                    Row.GetCell(7).CellStyle = style2;
                    Row.GetCell(8).CellStyle = style2;
                    Row.GetCell(9).CellStyle = style2;
                }
                // The whole workbook is written into memory before anything is sent, so the
                // response size grows with the row count.
                MemoryStream ms = new MemoryStream();
                hssfworkbook.Write(ms);
                ms.Flush();
                // Rewinding to 0 is required: after Write the position is at the end, and
                // StreamContent would send an empty body.
                ms.Position = 0;
                var result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                // A generic binary type plus an attachment disposition makes the browser save the
                // file under the given name instead of displaying it.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "站点过站报表.xls"
                };
                return result;
            }
            catch (Exception ex)
            {
                
            }
            // Reached only when the try block threw; the response carries no body or error detail.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }






        /// <summary>
        /// Same as Produincnew except that Machine is also passed, placed right after Station.
        /// </summary>
        [Route("api/ProduincNew/Produinc2")]
        [HttpPost]
        public IHttpActionResult Produinc2new(global::Warehouse.WebApi.Model.StationNbrAndGoingWKSNew model)
        {
            // Positional order must match Produinc2new's parameters, and the export below repeats
            // this call.
            List<Object> list = DT.Produinc2new(model.WorkShop,model.WorkOrder,model.Sales, model.Station,model.Machine, model.TestTimeBegin, model.TestTimeEnd, model.field,model.WorkTime,model.WorkClass);
            return Json(list);
        }

        [Route("api/ProduincNew/Produinc2NewGet")]
        [HttpPost]
        public HttpResponseMessage ProduincNew2Get(global::Warehouse.WebApi.Model.StationNbrAndGoingWKSNew model)
        {

            try
            {//创建excel
                // Builds the same kind of .xls download as ProduincNewGet, with the same sheet
                // name, styles and file name, but six columns fed from Produinc2new.
                NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
                NPOI.SS.UserModel.ISheet sheet1 = hssfworkbook.CreateSheet("站点过站报表");

                // Body-cell style with thin borders and centered text, applied to each data cell.
                NPOI.SS.UserModel.ICellStyle style2 = hssfworkbook.CreateCellStyle();

                //写标题通用行样式
                NPOI.SS.UserModel.ICellStyle style1 = hssfworkbook.CreateCellStyle();
                // Header fill, visible only because of the solid fill pattern set next.
                style1.FillForegroundColor = 57;
                style1.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                NPOI.HSSF.UserModel.HSSFFont font = (NPOI.HSSF.UserModel.HSSFFont)hssfworkbook.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;
                style1.SetFont(font);
                style1.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                style1.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style1.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style1.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

                style2.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                style1.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

                NPOI.SS.UserModel.ISheet isheet = null;
                isheet = hssfworkbook.GetSheetAt(0);

                NPOI.SS.UserModel.IRow Row = null;
                // Six captions mapped to cells 0 to 5 in the loop; this set has no station,
                // equipment, work-order or sales-order column.
                List<string> List = new List<string>() {"组件序列号", "操作人员编号", "操作人员", "班次", "班组", "过站时间"};
                // First column, here the serial number, gets 20 characters; the other five get
                // about 19.5 characters each (5000 / 256).
                isheet.SetColumnWidth(0, 20 * 256);
                for (int l = 1; l < List.Count; l++)
                {
                    isheet.SetColumnWidth(l, 5000);
                }
                // Empty sheet, so the header goes into row 0 and data starts at row 1.
                int index = isheet.LastRowNum;
                Row = isheet.CreateRow(index);
                for (int v = 0; v < List.Count; v++)
                {
                    Row.CreateCell(v).SetCellValue(List[v]);
                    Row.GetCell(v).CellStyle = style1;
                }
                // Query results are materialized before any data row is written; an exception here
                // also ends the request with 500.
                List<object> LIst = DT.Produinc2new(model.WorkShop, model.WorkOrder, model.Sales, model.Station, model.Machine, model.TestTimeBegin, model.TestTimeEnd, model.field, model.WorkTime, model.WorkClass).ToList();
                // Each record must expose the six properties read below; a missing property or a
                // null value ends the export as 500.
                foreach (dynamic obj in LIst)
                {
                    // Each record is appended one row below the current last row.
                    int lastrow = isheet.LastRowNum + 1;
                    Row = isheet.CreateRow(lastrow);

                    Row.CreateCell(0).SetCellValue(obj.serial_nbr.ToString());

                    Row.CreateCell(1).SetCellValue(obj.opnum.ToString());

                    Row.CreateCell(2).SetCellValue(obj.worker.ToString());
                    Row.CreateCell(3).SetCellValue(obj.worktime.ToString());
                    

                    Row.CreateCell(4).SetCellValue(obj.classname.ToString());

                    Row.CreateCell(5).SetCellValue(obj.wks_visit_date.ToString());




                    // Cells 0 to 5 all exist at this point, so GetCell cannot return null here.
                    Row.GetCell(0).CellStyle = style2;
                    Row.GetCell(1).CellStyle = style2;
                    Row.GetCell(2).CellStyle = style2;
                    Row.GetCell(3).CellStyle = style2;
                    Row.GetCell(4).CellStyle = style2;
                    Row.GetCell(5).CellStyle = style2;
                }
                MemoryStream ms = new MemoryStream();
                hssfworkbook.Write(ms);
                ms.Flush();
                // The stream must be rewound before it is handed to StreamContent, otherwise the
                // download is empty.
                ms.Position = 0;
                var result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "站点过站报表.xls"
                };
                return result;
            }
            catch (Exception ex)
            {

            }
            // Only reached after an exception; the caller gets a bare 500 with no file.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }


    }
}
