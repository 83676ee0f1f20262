/*
 * Serves a material merge-lot report over HTTP POST in two forms from the same query. The JSON
 * action passes the six filter values from MergelotModel to DT.Mergelot and returns the result as
 * is. The export action runs that same call, writes the records into a legacy .xls workbook and
 * streams it back as a download. The export builds its styles, sheet and header row first, then
 * appends one row per record, then serialises the whole workbook into memory before answering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Apewer;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using Warehouse.DAL.YL;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.NewFrame
{
    public class MergeLotController : BaseController
    {
        /// <summary>
        /// Data-access object shared by both actions; because it is a field initializer, every
        /// controller instance gets its own.
        /// </summary>
        StepperComponentsDal DT = new StepperComponentsDal();

        /// <summary>
        /// 材料合批报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/Mergelot/Mergelotdata")]
        [HttpPost]
        public IHttpActionResult Stepper(MergelotModel model)
        {
            try
            {
                // The export action repeats this exact call with the same argument order, so both
                // endpoints filter identically.
                var res = DT.Mergelot(model.MainBatch, model.PassiveBatch, model.TestTimeBegin, model.TestTimeEnd, model.WorkOrder, model.MaterialType);
                return Json(res);
            }
            catch (Exception ex)
            {
                // Any exception from the query goes to Failure instead of producing a JSON result.
                return Failure(ex);
            }

        }


        /// <summary>
        /// 导出材料合批报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/Mergelot/MergelotGet")]
        [HttpPost]
        public HttpResponseMessage DownloadMergelotGet(MergelotModel model)
        {
            try
            {
                // HSSF writes the Excel 97-2003 binary format, which matches the .xls file name
                // below and caps a sheet at 65,536 rows.
                HSSFWorkbook hssfworkbook = new HSSFWorkbook();
                hssfworkbook.CreateSheet("材料合批报表");
                ICellStyle style1 = hssfworkbook.CreateCellStyle();
                ICellStyle style2 = hssfworkbook.CreateCellStyle();
                // style2 is the header look: a solid sea-green fill with bold 11-point Arial.
                // style1 is the plain body style. Both get thin borders on all four sides and
                // centred text.
                style2.FillForegroundColor = HSSFColor.SeaGreen.Index;
                style2.FillPattern = FillPattern.SolidForeground;
                HSSFFont font = (HSSFFont)hssfworkbook.CreateFont();
                font.FontHeightInPoints = 11;
                font.FontName = "Arial";
                font.IsBold = true;
                style2.SetFont(font);

                style2.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style2.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

                style1.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                style1.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style1.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style1.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;


                style1.Alignment = HorizontalAlignment.Center;
                style2.Alignment = HorizontalAlignment.Center;


                //获取sheet
                ISheet sheet1 = null;
                // The sheet created above is the workbook's only sheet, so index 0 returns it.
                sheet1 = hssfworkbook.GetSheetAt(0);

                IRow row1 = null;
                //列名
                List<string> list1 = new List<string>() { "人员编号", "操作人员", "操作时间", "主批次号(接收)", "副批次号(转出)", "主批次号数量" };
                // Widths are in 1/256 of a character, so column 0 gets 5120 units, about 20
                // characters. Columns 1 to 5 get 5000 units, about 19.5 characters.
                sheet1.SetColumnWidth(0, 1024 * 5);
                for (int i = 1; i < list1.Count; i++)
                {
                    sheet1.SetColumnWidth(i, 5000);

                }
                //创建表头
                int rownum1 = sheet1.LastRowNum;
                // On a fresh sheet LastRowNum is 0, so the header lands in row 0.
                row1 = sheet1.CreateRow(rownum1);
                for (int i = 0; i < list1.Count; i++)
                {

                    row1.CreateCell(i).SetCellValue(list1[i]);
                    // GetCell returns the cell created on the previous line, so the style applies
                    // to that header cell.
                    row1.GetCell(i).CellStyle = style2;
                }


                var res = DT.Mergelot(model.MainBatch, model.PassiveBatch, model.TestTimeBegin, model.TestTimeEnd, model.WorkOrder, model.MaterialType);
                // The whole result is materialised before rows are written, and each field is read
                // dynamically, so a missing or null column fails at ToString and ends in the 500
                // response.
                List<dynamic> list = res.ToList();
                //遍历匹配的结果
                foreach (var item in list)
                {
                    // Each record goes one below the current last row: the header is at 0, the
                    // first record at 1, the second at 2.
                    int rownum2 = sheet1.LastRowNum + 1;
                    row1 = sheet1.CreateRow(rownum2);
                    //人员编号
                    row1.CreateCell(0).SetCellValue(item.username.ToString());
                    row1.GetCell(0).CellStyle = style1;
                    //操作人员
                    row1.CreateCell(1).SetCellValue(item.nickname.ToString());
                    row1.GetCell(1).CellStyle = style1;
                    //操作时间
                    row1.CreateCell(2).SetCellValue(item.Create_Date.ToString());
                    row1.GetCell(2).CellStyle = style1;
                    //主批次号(接收)
                    row1.CreateCell(3).SetCellValue(item.Passive_Batch.ToString());
                    row1.GetCell(3).CellStyle = style1;
                    //副批次号(转出)
                    row1.CreateCell(4).SetCellValue(item.Main_Batch.ToString());
                    row1.GetCell(4).CellStyle = style1;
                    //主批次号数量
                    row1.CreateCell(5).SetCellValue(item.Lot_Qty.ToString());
                    row1.GetCell(5).CellStyle = style1;





                }
                //写入返回流数据
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                // Write serialises the entire workbook into memory. The position is then reset to
                // 0 so StreamContent reads from the start rather than the end, which would give an
                // empty body.
                hssfworkbook.Write(stream);
                stream.Flush();
                stream.Position = 0;

                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(stream);
                // A generic binary type with an attachment disposition makes a browser save the
                // response under the given file name.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "材料合批报表.xls"
                };
                return result;
            }
            catch (Exception ex)
            {
                // The full exception text is logged under the controller's type name, while the
                // client receives a bare 500 with no body.
                Logger.Write(GetType().Name, ex.ToString());
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }

            // Failures while building the workbook are logged and answered with 500 above; this
            // 204 with no body is only a fallback.
            return new HttpResponseMessage(HttpStatusCode.NoContent); ;
        }



    }

}
