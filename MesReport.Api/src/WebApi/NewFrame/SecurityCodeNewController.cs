/*
 * Serves a component security-code report through two POST routes. The query route passes the
 * request's workshop, serial lines, work orders, test-time range and downloaded flag to a
 * disposable 防伪码 table object. It wraps the returned rows in a success result, or turns any
 * exception into a failure result. The export route queries SecurityCodeNewDal with a quoted
 * serial list, work order and time range. It writes each row's serial number and code into a
 * two-column XLS sheet and streams that back as an attachment.
 */
using Apewer.AspNetBridge;

using One;
using One.MesReport;
using One.MesReport.Table;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using Warehouse.DAL.SecurityCodeNew;

namespace Warehouse.WebApi.NewFrame
{
    /// <summary>
    /// 组件防伪码报表
    /// </summary>
    [RoutePrefix("api/SecurityCodeNew")]
    public class SecurityCodeNewController : BaseController
    {
        /// <summary>
        /// Each controller instance gets its own DAL object, and only the export route uses it.
        /// </summary>
        SecurityCodeNewDal SecurityCodeNewDal = new SecurityCodeNewDal();

        /// <summary>
        /// 查询组件防伪码报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SecurityCodeNew")]
        public IHttpActionResult SecurityCodeNew(SecurityCodeNewModel model)
        {
            try
            {
                // The using block disposes the table object even when Query throws, before the
                // catch turns the exception into a failure result.
                using (防伪码 防伪码表=new 防伪码())
                {
                    string[] sn = model.SerialNum.SplitLines();
                    string[] wo = model.WorkOrder.ToArray();
                    var list = 防伪码表.Query(model.WorkShop, sn, wo, model.TestTimeBegin, model.TestTimeEnd, model.WithDownloaded);
                    return Success(new DataContent<object[]>(list), false, false);
                }
            }
            catch (Exception e)
            {
                return Failure(e);
            }

        }
        /// <summary>
        /// Because it is static, one instance is built from Dao.MesMain() and shared by every
        /// controller instance.
        /// </summary>
        static DbUtility dbhelp = new DbUtility(Dao.MesMain());
        /// <summary>
        /// 组件防伪码报表导出
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SecurityCodeNewExcel")]
        public HttpResponseMessage DownloadSecurityCodeNew(SecurityCodeNewModel model)
        {
            try
            {
                // HSSF writes the binary .xls format, which matches the attachment's file
                // extension.
                HSSFWorkbook book = new HSSFWorkbook();
                book.CreateSheet("组件防伪码报表");//table
                ICellStyle CellStyle = book.CreateCellStyle();//边框
                ICellStyle HeaderStyle = book.CreateCellStyle();
                HeaderStyle.FillForegroundColor = HSSFColor.SeaGreen.Index;
                HeaderStyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont font = (HSSFFont)book.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;
                HeaderStyle.SetFont(font);

                HeaderStyle.BorderTop = BorderStyle.Thin;
                HeaderStyle.BorderBottom = BorderStyle.Thin;
                HeaderStyle.BorderLeft = BorderStyle.Thin;
                HeaderStyle.BorderRight = BorderStyle.Thin;
                CellStyle.BorderTop = BorderStyle.Thin;
                CellStyle.BorderBottom = BorderStyle.Thin;
                CellStyle.BorderLeft = BorderStyle.Thin;
                CellStyle.BorderRight = BorderStyle.Thin;
                CellStyle.Alignment = HorizontalAlignment.Center;//居中显示 
                HeaderStyle.Alignment = HorizontalAlignment.Center;//居中显示 
                ISheet sheet = null;
                sheet = book.GetSheetAt(0); //获取sheet0
                IRow RowHeader = null; //表头行
                List<string> Header = new List<string>() { "组件序列号", "防伪码" };
                //列宽设置
                sheet.SetColumnWidth(0, 20 * 256);
                // NPOI measures column width in 1/256ths of a character, so column 0 above is 20
                // characters wide and later columns get 5000 units, about 19.5 characters.
                for (int i = 1; i < Header.Count; i++)
                {
                    sheet.SetColumnWidth(i, 5000);//表头
                }
                // On a new, empty sheet LastRowNum is 0, so the header goes on row 0.
                int rowIndex = sheet.LastRowNum;
                RowHeader = sheet.CreateRow(rowIndex);
                for (int m = 0; m < Header.Count; m++)
                    {
                        RowHeader.CreateCell(m).SetCellValue(Header[m]);
                        RowHeader.GetCell(m).CellStyle = HeaderStyle;
                    }
                    string SerialNum = "";
                    // With no serial numbers, SerialNum stays empty and is passed to the query as
                    // "".
                    if (!string.IsNullOrEmpty(model.SerialNum))
                    {
                        //多个序列号查询
                        var snList = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => { return !string.IsNullOrEmpty(s); }).ToList();
                        // The lines were trimmed, single quotes doubled, and duplicates and blanks
                        // dropped before joining; for example, input "A1\r\nB'2\nA1" becomes
                        // 'A1','B''2'.
                        SerialNum = string.Join("','", snList);
                        SerialNum = "'" + SerialNum + "'";
                    }
                    var list = SecurityCodeNewDal.SecurityCodeNew(SerialNum, model.WorkOrder, model.TestTimeBegin, model.TestTimeEnd).ToList();

                    foreach (var p in list)
                    {
                    // Each data row goes one below the current last row, so rows follow the header
                    // at 1, 2, 3 in list order.
                    int rowXh = sheet.LastRowNum + 1;
                    RowHeader = sheet.CreateRow(rowXh);
                    RowHeader.CreateCell(0).SetCellValue(p.serial_nbr.ToString());
                        RowHeader.GetCell(0).CellStyle = CellStyle;
                    RowHeader.CreateCell(1).SetCellValue(p.SecurityCode.ToString());
                        RowHeader.GetCell(1).CellStyle = CellStyle;
                    }
                    #region //生成报表
                    MemoryStream ms = new MemoryStream();
                    book.Write(ms);
                    ms.Flush();
                    // After Write the stream sits at its end, so without rewinding, StreamContent
                    // would send an empty body.
                    ms.Position = 0;
                    HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                    result.Content = new StreamContent(ms);
                    result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    // An attachment disposition with a file name makes browsers save the workbook
                    // instead of trying to display it.
                    result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = "组件防伪码报表.xls"
                    };
                    return result;
                    #endregion
            }
            catch (Exception)
            {
                // Any failure, whether in the query or in building the workbook, yields a bare 500
                // with no message, unlike the query route's Failure(e).
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
        }
    }
}
