/*
 * Serves per-station first-pass data through two POST actions that both call fp.QueryInfo with the
 * workshop, station, device and test-start values from the posted model. QueryInfoNew returns the
 * rows as JSON under Rows. The Excel action writes the same rows into an in-memory .xls workbook
 * with NPOI: one styled header row, then one row per result with columns "7" to "18" shown as
 * percentages. It returns the workbook as a downloadable attachment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using One.MesReport;





namespace Warehouse.WebApi
{
    [RoutePrefix("api/FirstPassNew")]
    public class FirstPassNewController : BaseController
    {



        /// <summary>
        /// Both actions share this data-access instance.
        /// </summary>
        private global::Warehouse.DAL.FirstPassDal.FirstPassDal fp = new DAL.FirstPassDal.FirstPassDal();
        [Route("FirstPassNew")]
        [HttpPost]
        /// <summary>
        /// 取得站点直通率查询列表
        /// </summary>
        /// <returns></returns>
        public IHttpActionResult QueryInfoNew(FirstPassModel model)
        {
            try
            {
                // The four model values are passed in this order, and the list goes back to the
                // client unchanged.
                List<Object>lst= fp.QueryInfo(model.WorkShop, model.Station, model.Device, model.TestTimeBegin);
                return Success(new { Rows = lst }, false);
            }
            catch (Exception ex)
            {
                // Any exception from the query becomes a failure result instead of escaping the
                // action.
                return Failure(ex);
            }
        }


       
     
        [HttpPost]
        [Route("FirstPassNewExcel")]
        public HttpResponseMessage DownloadPackOutReportGet(FirstPassModel model )
        {

            try
            {
                //创建Excel文件的对象
                HSSFWorkbook book = new HSSFWorkbook();
                //添加一个sheet
                NPOI.SS.UserModel.ISheet isheet = book.CreateSheet("站点直通率报表");

                // There are two cell styles. style is for data cells: thin borders, centered. s is
                // for header cells: the same borders and alignment, plus a solid sea-green fill
                // and a bold 11-point Arial font.
                ICellStyle style = book.CreateCellStyle();
                ICellStyle s = book.CreateCellStyle();
                s.FillForegroundColor = HSSFColor.SeaGreen.Index;
                s.FillPattern = FillPattern.SolidForeground;
                NPOI.HSSF.UserModel.HSSFFont font = book.CreateFont() as HSSFFont;
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;
                s.SetFont(font);
                s.BorderTop = BorderStyle.Thin;
                s.BorderBottom = BorderStyle.Thin;
                s.BorderLeft = BorderStyle.Thin;
                s.BorderRight = BorderStyle.Thin;
                style.BorderTop = BorderStyle.Thin;
                style.BorderBottom = BorderStyle.Thin;
                style.BorderLeft = BorderStyle.Thin;
                style.BorderRight = BorderStyle.Thin;


                style.Alignment = HorizontalAlignment.Center;
                s.Alignment = HorizontalAlignment.Center;

                ISheet sheetHeader = null;
           

                // The workbook has only one sheet, so sheetHeader and isheet are the same sheet,
                // and the header and data rows end up together.
                sheetHeader = book.GetSheetAt(0);

                IRow Header_row = null;

                // The order of these labels must match the cell indexes used in the data loop
                // below. Index 0 is the machine id, and indexes 1 to 12 take the values keyed "7"
                // to "18".
                List<string> cli = new List<string>()
                    {
                          "机台号","7","8","9","10","11","12","13","14","15","16","17","18"

                    };

                // NPOI widths are in 1/256 of a character. 5 * 1024 = 5120 gives about 20
                // characters for the first column, and 5 * 1000 gives about 19.5 for the rest.
                sheetHeader.SetColumnWidth(0, 5 * 1024);

                for (int i = 1; i < cli.Count; i++)
                {
                    sheetHeader.SetColumnWidth(i, 5 * 1000);
                }

                // On an empty sheet LastRowNum is 0, so the header goes in row 0.
                int iipShee1tHeader = sheetHeader.LastRowNum;
                Header_row = sheetHeader.CreateRow(iipShee1tHeader);
                for (int j = 0; j < cli.Count; j++)
                {

                    Header_row.CreateCell(j).SetCellValue(cli[j]);

                    Header_row.GetCell(j).CellStyle = s;


                }




                // The query runs again here, separate from QueryInfoNew. Each item is dynamic, so
                // if a member or key is missing, the call fails only at run time. The catch below
                // then turns that into a 500.
                foreach (dynamic item in  fp.QueryInfo(model.WorkShop,model.Station,model.Device,model.TestTimeBegin).ToList() )
                {

                    // LastRowNum + 1 appends after the last row. The first data row lands at 1,
                    // just under the header.
                    int iip = isheet.LastRowNum + 1;
                    IRow Header_rowItem = isheet.CreateRow(iip);

                    Header_rowItem.CreateCell(0).SetCellValue(item.wks_id.ToString());
                    Header_rowItem.GetCell(0).CellStyle = style;
                    // Values are written as text with "%" added, so 98.5 becomes the string
                    // "98.5%", not a number Excel can calculate with.
                    Header_rowItem.CreateCell(1).SetCellValue(item.GetValue("7").ToString() + "%");
                    Header_rowItem.GetCell(1).CellStyle = style;

                    Header_rowItem.CreateCell(2).SetCellValue(item["8"].ToString() + "%");
                    Header_rowItem.GetCell(2).CellStyle = style;

                    Header_rowItem.CreateCell(3).SetCellValue(item["9"].ToString() + "%");
                    Header_rowItem.GetCell(3).CellStyle = style;

                    Header_rowItem.CreateCell(4).SetCellValue(item["10"].ToString() + "%");
                    Header_rowItem.GetCell(4).CellStyle = style;                 
                    
                    Header_rowItem.CreateCell(5).SetCellValue(item["11"].ToString() + "%");
                    Header_rowItem.GetCell(5).CellStyle = style;

                    Header_rowItem.CreateCell(6).SetCellValue(item["12"].ToString() + "%");
                    Header_rowItem.GetCell(6).CellStyle = style;

                    Header_rowItem.CreateCell(7).SetCellValue(item["13"].ToString() + "%");
                    Header_rowItem.GetCell(7).CellStyle = style;

                    Header_rowItem.CreateCell(8).SetCellValue(item["14"].ToString() + "%");
                    Header_rowItem.GetCell(8).CellStyle = style;

                    Header_rowItem.CreateCell(9).SetCellValue(item["15"].ToString() + "%");
                    Header_rowItem.GetCell(9).CellStyle = style;

                    Header_rowItem.CreateCell(10).SetCellValue(item["16"].ToString() + "%");
                    Header_rowItem.GetCell(10).CellStyle = style;

                    Header_rowItem.CreateCell(11).SetCellValue(item["17"].ToString() + "%");
                    Header_rowItem.GetCell(11).CellStyle = style;

                    Header_rowItem.CreateCell(12).SetCellValue(item["18"].ToString() + "%");
                    Header_rowItem.GetCell(12).CellStyle = style;

                }

                //写入到客户端 要调用完成 HSSFWorkbook.write() 后进行输出方法

                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                // Write puts the whole workbook into the stream. Position must go back to 0, or
                // StreamContent would read from the end and send an empty file.
                book.Write(stream);
                stream.Flush();
                stream.Position = 0;



                HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                result.Content = new StreamContent(stream);

                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // As an attachment, the browser saves the file under this name instead of showing
                // it.
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "站点直通率报表.xls"
                };
                return result;
            }
            catch (Exception)
            {

            }
            // This is reached only through the empty catch, so the client gets a bare 500 with no
            // body and no error details.
            return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }

    }
}
