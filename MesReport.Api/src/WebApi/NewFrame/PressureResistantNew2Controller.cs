/*
 * Serves HTTP POST endpoints that look up pressure-resistance test records through one data-access
 * object and return them as JSON, plus one endpoint that writes such records into an .xls workbook
 * for download. Each endpoint first turns the free-text serial-number input into a comma-separated
 * list of single-quoted values, doubling any embedded quote. It then hands that list, the time
 * bounds and, in some endpoints, work-order, order-number or area filters to a query method. Two
 * endpoints fill one list from two calls that differ only in a data-source name. Exceptions from
 * the queries are caught in each endpoint and turned into a failure response.
 */
using Apewer;
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.WebApi.Model;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;

namespace Warehouse.WebApi.NewFrame
{
    /// <summary>
    /// The JSON endpoints share the api/PressureResistantNew2 route prefix, while the Excel export
    /// sits under its own api/PressureResistantNew2Excel prefix.
    /// </summary>
    public class PressureResistantNew2Controller : BaseController
    {

        /// <summary>
        /// One data-access instance is created with each controller instance, and every action in
        /// it sends its queries through this field.
        /// </summary>
        private global::Warehouse.DAL.Report.PressureResistantnew DT = new global::Warehouse.DAL.Report.PressureResistantnew();
        /// <summary>
        /// 耐压测试数据
        /// </summary>
        /// <returns></returns>
        [Route("api/PressureResistantNew2/QueryDataNew")]
        [HttpPost]
        public IHttpActionResult QualityNew(PressureModelnew model)
        {


            string SerialNum = model.SerialNum;
            string TestTimeBegin = model.TestTimeBegin;
            string TestTimeEnd = model.TestTimeEnd;
            string SerialNums = string.Empty;


            // A null or empty serial input gives an empty string, which is passed to the query
            // unchanged.
            if (string.IsNullOrEmpty(SerialNum))
            {
                SerialNums = "";
            }
            else
            {
                // Quotes are doubled first, then every whitespace character (space, tab, newline)
                // becomes one space. For example, "AB'1 C2" becomes "AB''1 C2".
                string info = Regex.Replace(SerialNum.Replace("'", "''"), @"\s", " ");
                // Each space becomes a quote-comma-quote separator and the whole is wrapped in
                // quotes, so "AB''1 C2" becomes "'AB''1','C2'". Two whitespace characters in a row
                // give an empty entry: "A1\nB2" padded to "A1 \nB2" yields "'A1','','B2'".
                SerialNums = "'" + info.Replace(" ", "','") + "'";
            }

            try
            {


                // The same query method backs the Excel export below, so the downloaded file and
                // this JSON result are built from the same rows.
                var list = DT.QueryDatanew(SerialNums, TestTimeBegin, TestTimeEnd);


                return Json(list);

            }
            catch (Exception ex)
            {

                return Failure(ex);
            }

        }

        /// <summary>
        /// 耐压测试数据（烟雷）
        /// </summary>
        /// <returns></returns>
        [Route("api/PressureResistantNew2/QueryDataNewYL")]
        [HttpPost]
        public IHttpActionResult QualityYLNew(PressureModelnew model)
        {


            string SerialNum = model.SerialNum;
            string TestTimeBegin = model.TestTimeBegin;
            string TestTimeEnd = model.TestTimeEnd;
            string SerialNums = string.Empty;
            // The area code is sent to the query as its line-number argument.
            string lineno = model.AreaCode;

            if (string.IsNullOrEmpty(SerialNum))
            {
                SerialNums = "";
            }
            else
            {
                string info = Regex.Replace(SerialNum.Replace("'", "''"), @"\s", " ");
                SerialNums = "'" + info.Replace(" ", "','") + "'";
            }

            try
            {


                // The list is created here and filled by the query calls rather than returned from
                // them.
                List<Object> list = new List<Object>();

                // The same list is handed to both calls, first with "PVM_Data" and then with
                // "YD9860_Data", and is serialized afterwards, so the response holds whatever both
                // calls placed in it. If the second call throws, nothing is returned from the
                // first either.
                DT.QueryDataNy(SerialNums, TestTimeBegin, TestTimeEnd, model.workorder,lineno,"PVM_Data", list);
                DT.QueryDataNy(SerialNums, TestTimeBegin, TestTimeEnd, model.workorder, lineno, "YD9860_Data", list);


                return Json(list);

            }
            catch (Exception ex)
            {

                return Failure(ex);
            }

        }


        /// <summary>
        /// 耐压测试数据（多功能）
        /// </summary>
        /// <returns></returns>
        [Route("api/PressureResistantNew2/QueryDataNewDLZX")]
        [HttpPost]
        public IHttpActionResult QualityDLZXNew(PressureModelnew model)
        {


            string SerialNum = model.SerialNum;
            string TestTimeBegin = model.TestTimeBegin;
            string TestTimeEnd = model.TestTimeEnd;
            string SerialNums = string.Empty;


            if (string.IsNullOrEmpty(SerialNum))
            {
                SerialNums = "";
            }
            else
            {
                string info = Regex.Replace(SerialNum.Replace("'", "''"), @"\s", " ");
                SerialNums = "'" + info.Replace(" ", "','") + "'";
            }

            try
            {


                // This endpoint filters on model.WorkOrder, while the two dual-source endpoints
                // pass model.workorder. These are separate members of the model, used as named.
                var list = DT.QueryDataDLZXnew(SerialNums, TestTimeBegin, TestTimeEnd, model.WorkOrder);


                return Json(list);

            }
            catch (Exception ex)
            {

                return Failure(ex);
            }

        }

        /// <summary>
        /// 耐压测试数据(烟雷/池州)
        /// </summary>
        /// <returns></returns>
        [Route("api/PressureResistantNew2/QueryDataNewZR")]
        [HttpPost]
        public IHttpActionResult QualityZRNew(PressureModelnew model)
        {


            string SerialNum = model.SerialNum;
            string TestTimeBegin = model.TestTimeBegin;
            string TestTimeEnd = model.TestTimeEnd;
            string SerialNums = string.Empty;


            if (string.IsNullOrEmpty(SerialNum))
            {
                SerialNums = "";
            }
            else
            {
                string info = Regex.Replace(SerialNum.Replace("'", "''"), @"\s", " ");
                SerialNums = "'" + info.Replace(" ", "','") + "'";
            }

            try
            {


                // The list is filled by the two calls below in the same way as in QualityYLNew.
                List<Object> list = new List<Object>();

                // This overload takes the order number and the area code as separate arguments,
                // unlike QualityYLNew, which passes only the area code.
                DT.QueryDataNy(SerialNums, TestTimeBegin, TestTimeEnd, model.workorder, model.OrderNum, model.AreaCode, "PVM_Data", list);
                DT.QueryDataNy(SerialNums, TestTimeBegin, TestTimeEnd, model.workorder, model.OrderNum, model.AreaCode, "YD9860_Data", list);


                return Json(list);

            }
            catch (Exception ex)
            {

                return Failure(ex);
            }

        }



        /// <summary>
        /// 耐压测试数据（半波烟雷）
        /// </summary>
        /// <returns></returns>
        [Route("api/PressureResistantNew2/QueryDataNewBBYL")]
        [HttpPost]
        public IHttpActionResult QueryDataNewBBYL(PressureModelnew model)
        {


            string SerialNum = model.SerialNum;
            string TestTimeBegin = model.TestTimeBegin;
            string TestTimeEnd = model.TestTimeEnd;
            string SerialNums = string.Empty;


            if (string.IsNullOrEmpty(SerialNum))
            {
                SerialNums = "";
            }
            else
            {
                string info = Regex.Replace(SerialNum.Replace("'", "''"), @"\s", " ");
                SerialNums = "'" + info.Replace(" ", "','") + "'";
            }

            try
            {


                // Besides the serial list and time range, this query also takes the work order and
                // the order number.
                var list = DT.QueryDataBBYLnew(SerialNums, TestTimeBegin, TestTimeEnd, model.WorkOrder, model.OrderNum);


                return Json(list);

            }
            catch (Exception ex)
            {

                return Failure(ex);
            }

        }

        /// <summary>
        /// 耐压测试数据（精笑）
        /// </summary>
        /// <returns></returns>
        [Route("api/PressureResistantNew2/QueryDataNewJX")]
        [HttpPost]
        public IHttpActionResult QualityJXNew(PressureModelnew model)
        {


            string SerialNum = model.SerialNum;
            string TestTimeBegin = model.TestTimeBegin;
            string TestTimeEnd = model.TestTimeEnd;
            string SerialNums = string.Empty;


            if (string.IsNullOrEmpty(SerialNum))
            {
                SerialNums = "";
            }
            else
            {
                string info = Regex.Replace(SerialNum.Replace("'", "''"), @"\s", " ");
                SerialNums = "'" + info.Replace(" ", "','") + "'";
            }

            try
            {


                // Takes the same filters as QualityDLZXNew but calls a different query method.
                var list = DT.QueryDataJXnew(SerialNums, TestTimeBegin, TestTimeEnd, model.WorkOrder);


                return Json(list);

            }
            catch (Exception ex)
            {

                return Failure(ex);
            }

        }

        /// <summary>
        /// 耐压Excel导出
        /// </summary>
        /// <returns></returns>
        [Route("api/PressureResistantNew2Excel/QueryDataNewExcel")]
        [HttpPost]
        public HttpResponseMessage QualityStatisticsNewExcel(PressureModel model)
        {
            // Here the serial parsing sits inside the try as well, so a null model or any other
            // error ends in the bare 500 response at the bottom.
            try
            {
                string SerialNum = model.SerialNum;
                string TestTimeBegin = model.TestTimeBegin;
                string TestTimeEnd = model.TestTimeEnd;


                string SerialNums = string.Empty;


                if (string.IsNullOrEmpty(SerialNum))
                {
                    SerialNums = "";
                }
                else
                {
                    string info = Regex.Replace(SerialNum.Replace("'", "''"), @"\s", " ");
                    SerialNums = "'" + info.Replace(" ", "','") + "'";
                }






                // HSSFWorkbook writes the legacy .xls format, which holds at most 65,536 rows per
                // sheet. With the header row, more than 65,535 records makes CreateRow throw, and
                // the client gets the 500 response.
                HSSFWorkbook workbook = new HSSFWorkbook();
                workbook.CreateSheet("耐压数据报表");


                ICellStyle cellstyle = workbook.CreateCellStyle();//创建excel单元格样式
                ICellStyle headerstyle = workbook.CreateCellStyle();//创建excel表头样式
                headerstyle.FillForegroundColor = 57;
                // A solid fill pattern makes the foreground colour set above show as the header
                // cell background.
                headerstyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont headerfont = (HSSFFont)workbook.CreateFont();//创建字体样式
                headerfont.FontHeightInPoints = 11;
                headerfont.FontName = "Arial";
                headerfont.IsBold = true;
                headerstyle.SetFont(headerfont);
                headerstyle.BorderTop = BorderStyle.Thin;//上边框
                headerstyle.BorderBottom = BorderStyle.Thin;//下边框
                headerstyle.BorderLeft = BorderStyle.Thin;//左边框
                headerstyle.BorderRight = BorderStyle.Thin;//右边框
                cellstyle.BorderTop = BorderStyle.Thin;//上边框
                cellstyle.BorderBottom = BorderStyle.Thin;//下边框
                cellstyle.BorderLeft = BorderStyle.Thin;//左边框
                cellstyle.BorderRight = BorderStyle.Thin;//右边框

                // Both styles are centred; the header style adds the bold font and the fill, and
                // the data style only has borders.
                cellstyle.Alignment = HorizontalAlignment.Center;
                headerstyle.Alignment = HorizontalAlignment.Center;




                ISheet sheet1 = null;
                // The sheet created above is the only one, so index 0 is that sheet.
                sheet1 = workbook.GetSheetAt(0);
                IRow row1 = null;





                //创建要导出Excel的表头
                var TitleArr = new List<string>() { "产品条码", "位号", "para1", "set11", "test11", "set2hi1", "set2lo1", "test21", "result1", "para2", "set12", "test12", "set2hi2", "set2lo2", "test22", "result2", "para3", "set13", "test13", "set2hi3", "set2lo3", "test23", "result3", "para4", "set14", "test14", "set2hi4", "set2lo4", "test24", "result4", "start", "finish", "耗时", "结果", "上传时间" };

                //单元格宽度
                for (var i = 1; i < TitleArr.Count; i++)
                {
                    // The loop starts at 1, so column 0 (the barcode) keeps the default width.
                    // Widths are in 1/256 of a character, so 5000 is about 19.5 characters.
                    sheet1.SetColumnWidth(i, 5000);
                }
                // On a freshly created sheet LastRowNum is 0, so the header goes into row 0.
                int RowIndex = sheet1.LastRowNum;
                row1 = sheet1.CreateRow(RowIndex);
                //样式表头
                for (int j = 0; j < TitleArr.Count; j++)
                {
                    // The 35 titles fill columns 0 to 34, which matches the 35 cells written for
                    // each data row below.
                    row1.CreateCell(j).SetCellValue(TitleArr[j]);
                    row1.GetCell(j).CellStyle = headerstyle;
                }

                //写数据
                var list = DT.QueryDatanew(SerialNums, TestTimeBegin, TestTimeEnd).ToList();

                // Each item is dynamic, so every field below is looked up by name at run time. A
                // missing member or a null value makes the member access or ToString throw, and
                // the export ends in a 500 with no file.
                foreach (dynamic item in list)
                {

                    // Each record goes one row below the last one written: the first lands in row
                    // 1 under the header, the next in row 2, and so on.
                    int newrow = sheet1.LastRowNum + 1;
                    row1 = sheet1.CreateRow(newrow);

                    // Every value is written as text through ToString, so numbers and times appear
                    // as strings in the spreadsheet, formatted by the server's culture.
                    row1.CreateCell(0).SetCellValue(item.barcode.ToString());
                    row1.GetCell(0).CellStyle = cellstyle;
                    row1.CreateCell(1).SetCellValue(item.line_no.ToString());
                    row1.GetCell(1).CellStyle = cellstyle;

                    row1.CreateCell(2).SetCellValue(item.para1.ToString());
                    row1.GetCell(2).CellStyle = cellstyle;

                    row1.CreateCell(3).SetCellValue(item.set11.ToString());
                    row1.GetCell(3).CellStyle = cellstyle;

                    row1.CreateCell(4).SetCellValue(item.test11.ToString());
                    row1.GetCell(4).CellStyle = cellstyle;

                    row1.CreateCell(5).SetCellValue(item.set2hi1.ToString());
                    row1.GetCell(5).CellStyle = cellstyle;

                    row1.CreateCell(6).SetCellValue(item.set2lo1.ToString());
                    row1.GetCell(6).CellStyle = cellstyle;

                    row1.CreateCell(7).SetCellValue(item.test21.ToString());
                    row1.GetCell(7).CellStyle = cellstyle;

                    row1.CreateCell(8).SetCellValue(item.result1.ToString());
                    row1.GetCell(8).CellStyle = cellstyle;

                    row1.CreateCell(9).SetCellValue(item.para2.ToString());
                    row1.GetCell(9).CellStyle = cellstyle;


                    row1.CreateCell(10).SetCellValue(item.set12.ToString());
                    row1.GetCell(10).CellStyle = cellstyle;

                    row1.CreateCell(11).SetCellValue(item.test12.ToString());
                    row1.GetCell(11).CellStyle = cellstyle;

                    row1.CreateCell(12).SetCellValue(item.set2hi2.ToString());
                    row1.GetCell(12).CellStyle = cellstyle;

                    row1.CreateCell(13).SetCellValue(item.set2lo2.ToString());
                    row1.GetCell(13).CellStyle = cellstyle;

                    row1.CreateCell(14).SetCellValue(item.test22.ToString());
                    row1.GetCell(14).CellStyle = cellstyle;

                    row1.CreateCell(15).SetCellValue(item.result2.ToString());
                    row1.GetCell(15).CellStyle = cellstyle;

                    row1.CreateCell(16).SetCellValue(item.para3.ToString());
                    row1.GetCell(16).CellStyle = cellstyle;

                    row1.CreateCell(17).SetCellValue(item.set13.ToString());
                    row1.GetCell(17).CellStyle = cellstyle;

                    row1.CreateCell(18).SetCellValue(item.test13.ToString());
                    row1.GetCell(18).CellStyle = cellstyle;

                    row1.CreateCell(19).SetCellValue(item.set2hi3.ToString());
                    row1.GetCell(19).CellStyle = cellstyle;

                    row1.CreateCell(20).SetCellValue(item.set2lo3.ToString());
                    row1.GetCell(20).CellStyle = cellstyle;
                    row1.CreateCell(21).SetCellValue(item.test23.ToString());
                    row1.GetCell(21).CellStyle = cellstyle;

                    row1.CreateCell(22).SetCellValue(item.result3.ToString());
                    row1.GetCell(22).CellStyle = cellstyle;

                    row1.CreateCell(23).SetCellValue(item.para4.ToString());
                    row1.GetCell(23).CellStyle = cellstyle;


                    row1.CreateCell(24).SetCellValue(item.set14.ToString());
                    row1.GetCell(24).CellStyle = cellstyle;

                    row1.CreateCell(25).SetCellValue(item.test14.ToString());
                    row1.GetCell(25).CellStyle = cellstyle;

                    row1.CreateCell(26).SetCellValue(item.set2hi4.ToString());
                    row1.GetCell(26).CellStyle = cellstyle;

                    row1.CreateCell(27).SetCellValue(item.set2lo4.ToString());
                    row1.GetCell(27).CellStyle = cellstyle;

                    row1.CreateCell(28).SetCellValue(item.test24.ToString());
                    row1.GetCell(28).CellStyle = cellstyle;

                    row1.CreateCell(29).SetCellValue(item.result4.ToString());
                    row1.GetCell(29).CellStyle = cellstyle;

                    row1.CreateCell(30).SetCellValue(item.start.ToString());
                    row1.GetCell(30).CellStyle = cellstyle;

                    row1.CreateCell(31).SetCellValue(item.finish.ToString());
                    row1.GetCell(31).CellStyle = cellstyle;

                    // total_sec fills the 耗时 column, result fills 结果 and create_time fills 上传时间,
                    // following the header order.
                    row1.CreateCell(32).SetCellValue(item.total_sec.ToString());
                    row1.GetCell(32).CellStyle = cellstyle;

                    row1.CreateCell(33).SetCellValue(item.result.ToString());
                    row1.GetCell(33).CellStyle = cellstyle;

                    row1.CreateCell(34).SetCellValue(item.create_time.ToString());
                    row1.GetCell(34).CellStyle = cellstyle;

                }

                // The whole workbook is built in memory before any bytes are sent.
                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                // Writing leaves the position at the end; rewinding is needed so StreamContent
                // sends the workbook from its first byte instead of an empty body.
                ms.Position = 0;
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
                response.Content = new StreamContent(ms);
                // A generic binary type with an attachment disposition makes browsers save the
                // response as a file. The file name is fixed and does not reflect the filters.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "车间质量问题统计报表.xls"
                };
                return response;
            }
            catch (Exception)
            {
                // The exception is discarded, so the client receives only the status code with no
                // message body.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }

        }



    }
}
