/*
 * Two POST endpoints serve pressure-resistance test records, either as JSON or as a downloadable
 * .xls workbook. Both read the serial numbers and the test time range from a PressureModel. They
 * turn the whitespace-separated serials into a quoted, comma-separated list and pass it with the
 * time bounds to the same QueryData call on the shared PressureResistant field. The export action
 * then writes one header row and one styled row per record, and streams the workbook back as an
 * attachment.
 */
using Apewer;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.NewFrame
{
    public class PressureResistantNewController : BaseController
    {
        /// <summary>
        /// One PressureResistant instance per controller instance; both actions call its QueryData
        /// with the same three arguments, so they see the same records for the same input.
        /// </summary>
        PressureResistant DT = new PressureResistant();
        /// <summary>
        /// 耐压查询
        /// PressureResistantNew/QueryDataNew
        /// </summary>

        [Route("api/PressureResistantNew/QueryDataNew"), HttpPost]
        public IHttpActionResult QualityNew(PressureModel model)
        {


            string serialNum = model.SerialNum;
            string time_begin = model.TestTimeBegin;
            string time_end = model.TestTimeEnd;
            var temSerialNum = string.Empty;
            // An empty or null serial field is passed on as an empty string, and QueryData alone
            // decides what that means.
            if (string.IsNullOrEmpty(serialNum))
            {
                temSerialNum = "";
            }
            else
            {
                // Quotes are doubled first, then every whitespace character becomes a space, and
                // each space becomes a quote-comma-quote separator. For example, "A'1 B2\tC3"
                // becomes "'A''1','B2','C3'".
                string strNew = Regex.Replace(serialNum.Replace("'", "''"), @"\s", " ");
                temSerialNum = "'" + strNew.Replace(" ", "','") + "'";
            }
            try
            {

                // QueryData returns List<object>, and Json serializes whatever shape each element
                // has.
                List<object> list = DT.QueryData(temSerialNum, time_begin, time_end);

                return Json(list);
            }
            catch (Exception ex)
            {
                // Exceptions from the query are turned into a response by Failure rather than
                // passed up.
                return this.Failure(ex);
            }
        }
        #region 耐压统计Excel数据导出

        /// <summary>
        /// 耐压统计Excel数据导出
        /// </summary>
        [Route("api/PressureResistantNewExcel/QueryDataNewExcel"), HttpPost]
        public HttpResponseMessage QualityStatisticsNewExcel(PressureModel model)
        {
            try
            {
                // This is the same serial normalization as the query action, so the export holds
                // the same rows the JSON endpoint returns for identical input.
                string serialNum = model.SerialNum;
                string time_begin = model.TestTimeBegin;
                string time_end = model.TestTimeEnd;

                var temSerialNum = string.Empty;
                if (string.IsNullOrEmpty(serialNum))
                {
                    temSerialNum = "";
                }
                else
                {
                    string strNew = Regex.Replace(serialNum.Replace("'", "''"), @"\s", " ");
                    temSerialNum = "'" + strNew.Replace(" ", "','") + "'";
                }
                // HSSFWorkbook writes the binary .xls format, which matches the .xls file name
                // given below.
                HSSFWorkbook workbook = new HSSFWorkbook();
                workbook.CreateSheet("耐压数据报表");
                ICellStyle style = workbook.CreateCellStyle();
                ICellStyle headingstyle = workbook.CreateCellStyle();
                headingstyle.FillForegroundColor = HSSFColor.SeaGreen.Index;
                // NPOI only paints FillForegroundColor when a fill pattern is set, so
                // SolidForeground is needed for the green header.
                headingstyle.FillPattern = FillPattern.SolidForeground;
                HSSFFont heardingfont = (HSSFFont)workbook.CreateFont();//创建字体样式
                heardingfont.FontHeightInPoints = 11;
                heardingfont.FontName = "Arial";
                heardingfont.IsBold = true;
                headingstyle.SetFont(heardingfont);
                headingstyle.BorderTop = BorderStyle.Thin;
                headingstyle.BorderBottom = BorderStyle.Thin;
                headingstyle.BorderLeft = BorderStyle.Thin;
                headingstyle.BorderRight = BorderStyle.Thin;
                style.BorderTop = BorderStyle.Thin;
                style.BorderBottom = BorderStyle.Thin;
                style.BorderLeft = BorderStyle.Thin;
                style.BorderRight = BorderStyle.Thin;
                style.Alignment = HorizontalAlignment.Center;
                headingstyle.Alignment = HorizontalAlignment.Center;
                ISheet sheet = null;
                // Index 0 is the sheet created just above, since it is the only one.
                sheet = workbook.GetSheetAt(0);
                IRow row = null;
                List<string> HeardingTitle = new List<string>()
                {
                "产品条码","位号","步号","用户Id", "模式名称","源值", "读值1", "上限", "读值2", "耗时","耗时","结束时间"
                };
                for (int i = 1; i < HeardingTitle.Count; i++)
                {
                    // Width is in 1/256ths of a character, so 5000 is about 19.5 characters.
                    sheet.SetColumnWidth(i, 5000);//设置列宽
                }

                #region
                // On a new sheet LastRowNum is 0, so the header goes to row 0, and each data row
                // then takes LastRowNum + 1: rows 1, 2, 3 and so on.
                int lastRowIndex = sheet.LastRowNum;
                row = sheet.CreateRow(lastRowIndex);
                for (int j = 0; j < HeardingTitle.Count; j++)
                {
                    row.CreateCell(j).SetCellValue(HeardingTitle[j]);
                    row.GetCell(j).CellStyle = headingstyle;

                }
                //根据查询出来的记录依次写入excel的每一行
                var newlist = DT.QueryData(temSerialNum, time_begin, time_end).ToList();
                // Items are dynamic, so the property names are bound at run time. A missing
                // property, or a null value whose ToString is called, throws into the catch below
                // and gives a 500.
                foreach (dynamic item in newlist)
                {
                    int rowIndex = sheet.LastRowNum + 1;
                    row = sheet.CreateRow(rowIndex);
                    // Every value goes in through ToString, so numbers and times are stored as
                    // text cells.
                    row.CreateCell(0).SetCellValue(item.BarCode.ToString());
                    row.GetCell(0).CellStyle = style;
                    row.CreateCell(1).SetCellValue(item.MemoryId.ToString());
                    row.GetCell(1).CellStyle = style;
                    row.CreateCell(2).SetCellValue(item.StepId.ToString());
                    row.GetCell(2).CellStyle = style;
                    
            row.CreateCell(3).SetCellValue(item.UserId.ToString());
                    row.GetCell(3).CellStyle = style;
                    row.CreateCell(4).SetCellValue(item.ReadMode.ToString());
                    row.GetCell(4).CellStyle = style;
                    row.CreateCell(5).SetCellValue(item.Source.ToString());
                    row.GetCell(5).CellStyle = style;
                    row.CreateCell(6).SetCellValue(item.ReadData1.ToString());
                    row.GetCell(6).CellStyle = style;
                    row.CreateCell(7).SetCellValue(item.Limit.ToString());
                    row.GetCell(7).CellStyle = style;
                    row.CreateCell(8).SetCellValue(item.ReadData2.ToString());
                    row.GetCell(8).CellStyle = style;
                    row.CreateCell(9).SetCellValue(item.ReadTime.ToString());
                    row.GetCell(9).CellStyle = style;
                    row.CreateCell(10).SetCellValue(item.ReadResult.ToString());
                    row.GetCell(10).CellStyle = style;
                    row.CreateCell(11).SetCellValue(item.LastTime.ToString());
                    row.GetCell(11).CellStyle = style;

                }
                #endregion


                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                // Without resetting Position to 0, StreamContent would read from the end of the
                // stream and send an empty body.
                ms.Position = 0;
                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                // The MemoryStream is not disposed here, because the StreamContent owns it and
                // disposes it along with the response.
                result.Content = new StreamContent(ms);
                // The octet-stream type and the attachment disposition make clients save the body
                // as a file instead of showing it.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "车间质量问题统计报表.xls"
                };
                return result;
            }
            catch (Exception)
            { return new HttpResponseMessage(HttpStatusCode.InternalServerError); }
            return new HttpResponseMessage(HttpStatusCode.NoContent); ;
        }
        #endregion
    }
}
