/*
 * Builds an Excel (.xls) export of picture upload test records and returns it as a file download.
 * The single POST action creates an NPOI workbook with one styled header row. It turns the
 * newline-separated serial and pallet inputs into quoted, comma-separated lists and passes them,
 * with the time range, machine and grade filters, to the data access object's QueryData. It writes
 * one row per returned record and streams the workbook back as an attachment. Any exception along
 * the way produces a 500 response with no body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using One;
using One.MesReport.Web;

namespace Warehouse.WebApi.NewFrame
{
    /// <summary>
    /// 新架构图片上传记录导出
    /// </summary>
    [Apewer.AspNetBridge.RoutePrefix("api/PictureuploadRecordNew")]
    public class PictureuploadRecordController : BaseController
    {
        /// <summary>
        /// Data access object created per controller instance; its QueryData supplies the rows
        /// written below.
        /// </summary>
        private DAL.PictureUploadRecordDal.PictureUploadRecordDal db = new DAL.PictureUploadRecordDal.PictureUploadRecordDal();
        /// <summary>
        /// Despite the action's method name, the route is DownloadPictureuploadRecordGet and it
        /// accepts POST; the model carries the filters forwarded to QueryData.
        /// </summary>
        [Apewer.AspNetBridge.HttpPost]
        [Apewer.AspNetBridge.Route("DownloadPictureuploadRecordGet")]
        public HttpResponseMessage DownloadFinalPowerTestReportGet(PictureUploadRecordModel model)
        {
            try
            {

                // HSSF produces the legacy binary .xls format, which matches the .xls file name
                // set on the response.
                NPOI.HSSF.UserModel.HSSFWorkbook wb = new NPOI.HSSF.UserModel.HSSFWorkbook();
                wb.CreateSheet("图片测试上传记录");
                NPOI.SS.UserModel.ICellStyle bdyStyle = wb.CreateCellStyle();
                NPOI.SS.UserModel.ICellStyle hStyle = wb.CreateCellStyle();//表头的样式

                hStyle.FillForegroundColor = 57;
                hStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                NPOI.HSSF.UserModel.HSSFFont font = (NPOI.HSSF.UserModel.HSSFFont)wb.CreateFont();//创建一个字体样式对象

                font.FontHeightInPoints = 11;//设置字体大小
                font.FontName = "Arial";//字体名称
                font.IsBold = true;//加粗
                hStyle.SetFont(font);//在样式用应用设置的字体
                hStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                hStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                hStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                hStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

                bdyStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                bdyStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                bdyStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                bdyStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

                bdyStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;//水平居中
                hStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;//水平居中

                NPOI.SS.UserModel.ISheet isheet = null;

                // The sheet just created is the only one in the workbook, so index 0 retrieves it.
                isheet = wb.GetSheetAt(0);
                NPOI.SS.UserModel.IRow irow = null;
                List<string> colnames = new List<string>() { "托盘号", "序列号", "测试机台", "测试时间", "EL等级", "图片路径" };
                // Width units are 1/256 of a character, so 256 * 20 makes the pallet column about
                // 20 characters wide; columns 1 to 4 get 5000 and the last column, the picture
                // path, gets 15000 because it holds the longest text.
                isheet.SetColumnWidth(0, 256 * 20);
                for (int i = 1; i < colnames.Count - 1; i++)
                {
                    isheet.SetColumnWidth(i, 5000);
                }
                isheet.SetColumnWidth(colnames.Count - 1, 15000);
                // On the freshly created sheet LastRowNum is 0, so the header is written to row 0.
                int rownum = isheet.LastRowNum;
                irow = isheet.CreateRow(rownum);
                for (int i = 0; i < colnames.Count; i++)
                {
                    irow.CreateCell(i).SetCellValue(colnames[i]);
                    irow.GetCell(i).CellStyle = hStyle;
                }



                string Allserial_nbr = "";
                // Example: "A1\r\nB'2\n\nA1" splits into A1, B'2 and A1; trimming, doubling single
                // quotes and Distinct leave A1 and B''2, which join to 'A1','B''2'. A null or
                // empty input leaves the string empty, and QueryData receives it unchanged.
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var serial_nbrlist = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()
                        .Select(x => (x.Trim().Replace("'", "''"))).Distinct().Where(s => !String.IsNullOrEmpty(s)).ToList();
                    Allserial_nbr = String.Join("','", serial_nbrlist);//把数据库关键字加上
                    Allserial_nbr = "'" + Allserial_nbr + "'";
                }
                string Allpallet_nbr = "";
                // Pallet numbers go through the same splitting, quote doubling, de-duplication and
                // quoting as serial numbers.
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    var nbrlist = model.PalletNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()
                       .Select(x => (x.Trim().Replace("'", "''"))).Distinct().Where(s => !String.IsNullOrEmpty(s)).ToList();
                    Allpallet_nbr = String.Join("','", nbrlist);//把数据库关键字加上
                    Allpallet_nbr = "'" + Allpallet_nbr + "'";
                }


                // Rows come back as dynamic objects, so the property names read below are resolved
                // at runtime and must match the column names the query returns.
                List<dynamic> data = db.QueryData(Allserial_nbr, model.TestTimeBegin, model.TestTimeEnd, Allpallet_nbr, model.Wksid, model.GradeType).ToList();
                foreach (var item in data)
                {
                    // Each record is appended after the current last row, so data starts at row 1
                    // under the header; the cell order must follow colnames.
                    rownum = isheet.LastRowNum + 1;
                    irow = isheet.CreateRow(rownum);
                    irow.CreateCell(0).SetCellValue(item.pallet_nbr.ToString());
                    irow.GetCell(0).CellStyle = bdyStyle;
                    irow.CreateCell(1).SetCellValue(item.serial_nbr.ToString());
                    irow.GetCell(1).CellStyle = bdyStyle;
                    irow.CreateCell(2).SetCellValue(item.wks_id.ToString());
                    irow.GetCell(2).CellStyle = bdyStyle;
                    irow.CreateCell(3).SetCellValue(item.wks_visit_date.ToString());
                    irow.GetCell(3).CellStyle = bdyStyle;
                    irow.CreateCell(4).SetCellValue(item.el_grade.ToString());
                    irow.GetCell(4).CellStyle = bdyStyle;
                    irow.CreateCell(5).SetCellValue(item.el_path.ToString());
                    irow.GetCell(5).CellStyle = bdyStyle;
                }
                //写入文件
                MemoryStream stream = new MemoryStream();
                wb.Write(stream);
                stream.Flush();
                // Rewinding is required so StreamContent reads the workbook from the start rather
                // than from the end, where Write left the position.
                stream.Position = 0;
                var result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(stream);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // The attachment disposition together with the file name makes browsers save the
                // response as a file instead of displaying it.
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                result.Content.Headers.ContentDisposition.FileName = "图片上传记录查询.xls";
                return result;

            }
            catch (Exception ex)
            {
                // The exception is discarded, so callers see only a 500 status with no content or
                // message.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }
    }
}
