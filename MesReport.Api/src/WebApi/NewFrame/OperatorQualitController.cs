/*
 * Serves an employee output report through two POST endpoints: one returns the query rows as a
 * success result, and the other renders the same rows into an .xls workbook and sends it as a file
 * download. Both endpoints turn the multi-line Worker and NickName inputs into quoted,
 * comma-separated lists in the same way. They pass these lists, along with the time and class
 * filters, to the shared OperatorQualityDal instance. The download action builds the styles and
 * header row first, then appends one styled row per result, and writes the workbook to memory only
 * after all rows are added.
 */
using One.MesReport;
using Warehouse.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.AspNetBridge;
using Warehouse.DAL;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Apewer;


namespace Warehouse.WebApi.NewFrame
{
    public class OperatorQualitController : BaseController
    {
          /// <summary>
          /// Report query object shared by both actions, which call it with the same six arguments
          /// in the same order.
          /// </summary>
          global::Warehouse.DAL.Report.OperatorQualityDal DT = new DAL.Report.OperatorQualityDal();
        /// <summary>
        /// 员工产量
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Apewer.AspNetBridge.Route("api/OperatorQualit/OperatorQualitdata")]
        [HttpPost]
        public IHttpActionResult OperatorQualit(OperatorQualityModel model)
        {
            try
            {
                #region
               
                // An empty string here means the filter was not supplied, and it is passed on
                // without quotes.
                var worker = "";
                var NickName = "";
                if (!string.IsNullOrEmpty(model.Worker))
                {
                    // Splits on either line ending, trims each entry, doubles any single quote and
                    // removes duplicates. For example, "A01\r\nA02\nA01 " becomes the list A01,
                    // A02.
                    var workers = model.Worker.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    worker = String.Join("','", workers);
                    // Adds the outer quotes, so A01, A02 becomes 'A01','A02'. If every line was
                    // blank after trimming, the list is empty and the result is just two quote
                    // characters.
                    worker = "'"+ worker +"'";
                }
                if (!string.IsNullOrEmpty(model.NickName))
                {
                    var NickNames = model.NickName.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    NickName = String.Join("','", NickNames);
                    NickName = "'" + NickName + "'";
                }
                // The NickName argument comes last here, even though it is prepared right after
                // worker.
                var dt = DT.OperatorQuality(worker, model.WorkTime, model.TestTimeBegin, model.TestTimeEnd, model.WorkClass, NickName);
                
                return this.Success(dt);
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from splitting or from the query is returned through Failure
                // instead of propagating.
                return this.Failure(ex);
            }
        }
        //下载员工产量
        [Apewer.AspNetBridge.Route("api/OperatorQualit/DownOperatorQualitdata")]
        [HttpPost]
        public Apewer.AspNetBridge.HttpResponseMessage DownloadOperatorQualitGet(OperatorQualityModel model)
        {
            try
            {
                // HSSF writes the binary .xls format, which matches the file name set on the
                // response.
                HSSFWorkbook hssfworkbook = new HSSFWorkbook();
                hssfworkbook.CreateSheet("员工产量报表");


                //单元格样式设置
                var DefaultStyle = hssfworkbook.CreateCellStyle();
                var HeadStyle = hssfworkbook.CreateCellStyle();
                // Palette index for the header fill. SolidForeground is required for that fill
                // color to be drawn.
                HeadStyle.FillForegroundColor = 57;
                HeadStyle.FillPattern = FillPattern.SolidForeground;
                var HeadStyleFont = (HSSFFont)hssfworkbook.CreateFont();
                HeadStyleFont.FontHeightInPoints = (Double)11;
                HeadStyleFont.FontName = "Arial";
                HeadStyleFont.IsBold = true;
                HeadStyle.SetFont(HeadStyleFont);
                HeadStyle.BorderTop = BorderStyle.Thin;
                HeadStyle.BorderBottom = BorderStyle.Thin;
                HeadStyle.BorderLeft = BorderStyle.Thin;
                HeadStyle.BorderRight = BorderStyle.Thin;
                DefaultStyle.BorderTop = BorderStyle.Thin;
                DefaultStyle.BorderBottom = BorderStyle.Thin;
                DefaultStyle.BorderLeft = BorderStyle.Thin;
                DefaultStyle.BorderRight = BorderStyle.Thin;
                DefaultStyle.Alignment = HorizontalAlignment.Center;
                HeadStyle.Alignment = HorizontalAlignment.Center;
                #region 报表内容
                ISheet sheet = null;
                sheet = hssfworkbook.GetSheetAt(0);
                IRow dataRow = null;
                List<String> headerList = new List<String>()
                {
                    "员工编码","员工姓名","班组","焊接产量","叠层产量","层压后检数量","改片产量","装框产量"
                };
                //列宽
                sheet.SetColumnWidth(0, 20 * 256);
                // Widths are in 1/256 of a character. Column 0 gets 20*256 = 5120 units (20
                // characters), and columns 1 to 7 get 25*200 = 5000 units, slightly narrower.
                for (int i = 1; i < headerList.Count; i++)
                {
                    sheet.SetColumnWidth(i, 25 * 200);
                }
                //头部写入
                var rowIndex = sheet.LastRowNum;
                // On the newly created, empty sheet LastRowNum is 0, so the header goes on the
                // first row.
                dataRow = sheet.CreateRow(rowIndex);
                for (var j = 0; j < headerList.Count; j++)
                {
                    dataRow.CreateCell(j).SetCellValue(headerList[j]);
                    dataRow.GetCell(j).CellStyle = HeadStyle;
                }
                #endregion

                #region
              
                // Uses the same normalization as OperatorQualit, so the file holds the same rows
                // the JSON endpoint returns for the same model.
                var worker = "";
                var NickName = "";
                if (!string.IsNullOrEmpty(model.Worker))
                {
                    var workers = model.Worker.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    worker = String.Join("','", workers);
                    worker = "'" + worker + "'";
                }
                if (!string.IsNullOrEmpty(model.NickName))
                {
                    var NickNames = model.NickName.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    NickName = String.Join("','", NickNames);
                    NickName = "'" + NickName + "'";
                }
                var dt = DT.OperatorQuality(worker, model.WorkTime, model.TestTimeBegin, model.TestTimeEnd, model.WorkClass,NickName);
                foreach (var row in dt.ToList())
                {
                    // Appending at LastRowNum + 1 puts the first data row at index 1, under the
                    // header, and each later row below the previous one.
                    var rowIndex2 = sheet.LastRowNum + 1;
                    dataRow = sheet.CreateRow(rowIndex2);
                    // Cells are filled in headerList order, and every value is written as text
                    // through ToString. Adding or moving a column means changing headerList and
                    // this block together.
                    dataRow.CreateCell(0).SetCellValue(row.工号.ToString());
                    dataRow.GetCell(0).CellStyle = DefaultStyle;

                    dataRow.CreateCell(1).SetCellValue(row.姓名.ToString());
                    dataRow.GetCell(1).CellStyle = DefaultStyle;

                    dataRow.CreateCell(2).SetCellValue(row.班组.ToString());
                    dataRow.GetCell(2).CellStyle = DefaultStyle;

                    dataRow.CreateCell(3).SetCellValue(row.焊接数量.ToString());
                    dataRow.GetCell(3).CellStyle = DefaultStyle;

                    dataRow.CreateCell(4).SetCellValue(row.叠层数量.ToString());
                    dataRow.GetCell(4).CellStyle = DefaultStyle;

                    dataRow.CreateCell(5).SetCellValue(row.层压后检数量.ToString());
                    dataRow.GetCell(5).CellStyle = DefaultStyle;

                    dataRow.CreateCell(6).SetCellValue(row.改片数量.ToString());
                    dataRow.GetCell(6).CellStyle = DefaultStyle;

                    dataRow.CreateCell(7).SetCellValue(row.装框数量.ToString());
                    dataRow.GetCell(7).CellStyle = DefaultStyle;
                }

                // The workbook is built fully in memory before any response is created, so a
                // failure while writing rows produces no partial file.
                MemoryStream ms = new MemoryStream();
                hssfworkbook.Write(ms);
                ms.Flush();
                // Rewinds the stream so StreamContent sends it from the start. Left at the end,
                // the response body would be empty.
                ms.Position = 0;
                Apewer.AspNetBridge.HttpResponseMessage httpResponseMessage = new Apewer.AspNetBridge.HttpResponseMessage(System.Net.HttpStatusCode.OK);
                httpResponseMessage.Content = new Apewer.AspNetBridge.StreamContent(ms);
                httpResponseMessage.Content.Headers.ContentType = new Apewer.AspNetBridge.MediaTypeHeaderValue("application/octet-stream");
                // The attachment disposition and octet-stream type make the client save the
                // content as a file instead of displaying it.
                httpResponseMessage.Content.Headers.ContentDisposition = new Apewer.AspNetBridge.ContentDispositionHeaderValue("attachment") { FileName = "员工产量报表.xls" };
                return httpResponseMessage;
                #endregion
            }
            catch (Exception)
            { }
            // Reached only when the try block throws. The exception is discarded, and the client
            // gets a bare 500 status with no body.
            return new Apewer.AspNetBridge.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }
    }
}
