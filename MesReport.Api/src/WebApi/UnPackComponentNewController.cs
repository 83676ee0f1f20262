/*
 * Serves one report over HTTP in two forms: a JSON list and a downloadable .xls workbook. Both are
 * filled from the same data-access query, filtered by workshop, work order and sales order. The
 * list action maps each returned dynamic row onto fixed property names and replaces nulls with
 * "-". The export action builds an NPOI workbook with one styled header row and one row per
 * result, writes it into memory and streams it back as an attachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

namespace Warehouse.WebApi
{
    public class UnPackComponentNewController : BaseController
    {
         /// <summary>
         /// Created once per controller instance and used by both actions, so the list and the
         /// export run the same query with the same three filter values.
         /// </summary>
         private DAL.Report.UnPackComponentDal DT = new DAL.Report.UnPackComponentDal();

        #region 生码未包装组件查询列表

        [HttpPost, Route("api/UnPackComponentNew/UnPackComponentNew")]
        public IHttpActionResult Repair(Model.UnPackComponentModel model)
        {
            try
            {

                List<dynamic> result = DT.UnPackComponent(model.WorkShop,model.WorkOrder,model.Sales);

                List<dynamic> list = new List<dynamic>();
                result.ForEach(x =>
                {
                    // Renames the query columns to the keys the client reads, while dull keeps its
                    // own name. Each value goes through ?.ToString(), so a null column becomes "-"
                    // rather than null; for example, a row with no sale_order yields SEGMENT1 =
                    // "-".
                    list.Add(new { REMARK_NAME = x.descriptions?.ToString()==null?"-":x.descriptions.ToString(), WIP_ENTITY_NAME = x.workorder?.ToString() == null ? "-" : x.workorder.ToString(), SEGMENT1 = x.sale_order?.ToString() == null ? "-" : x.sale_order.ToString(), PROCESS_CODE = x.process_code?.ToString() == null ? "-" : x.process_code.ToString(), ATTRIBUTE5 = x.serial_nbr?.ToString() == null ? "-" : x.serial_nbr.ToString(), CREATION_DATE = x.create_date?.ToString() == null ? "-" : x.create_date.ToString(), dull = x.dull?.ToString()==null?"-":x.dull.ToString() });

                });

                return Success(new global::Warehouse.DTO.PageInfo<List<dynamic>>(list));
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }

        }

        #endregion

        #region 生码未包装组件查询excel报表

        /// <summary>
        /// This route prefix differs from the list action's, so clients must call each path exactly
        /// as written.
        /// </summary>
        [HttpPost, Route("api/UnPackCompleteNew/UnPackCompleteNewReportGet")]
        public HttpResponseMessage DownloadBatchReportGet(Model.UnPackComponentModel model)
        {
            try
            {
                //创建Excel
                HSSFWorkbook workbook = new HSSFWorkbook();
                // The sheet is fetched back by index 0 below, which relies on it being the only
                // sheet created.
                workbook.CreateSheet("生码未包装组件查询报表");
                //单元格格式
                ICellStyle contentStyle = workbook.CreateCellStyle();
                //表头格式
                ICellStyle headStyle = workbook.CreateCellStyle();
                headStyle.FillForegroundColor = HSSFColor.SeaGreen.Index;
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
                contentStyle.BorderTop = BorderStyle.Thin;
                contentStyle.BorderBottom = BorderStyle.Thin;
                contentStyle.BorderLeft = BorderStyle.Thin;
                contentStyle.BorderRight = BorderStyle.Thin;
                contentStyle.Alignment = HorizontalAlignment.Center;
                headStyle.Alignment = HorizontalAlignment.Center;
                //工作表
                ISheet mergeSheet = null;
                mergeSheet = workbook.GetSheetAt(0);
                //定义工作行
                IRow cRow = null;
                //表头
                List<string> list = new List<string>() { "车间", "工单号", "订单号", "当前站点", "组件序列号", "生码时间", "呆滞时长(小时)" };
                // Starts at 1, so only columns 1 through 6 are widened to 5000 units of 1/256
                // character, about 19 characters. Column 0 keeps the default width.
                for (int i = 1; i < list.Count; i++)
                {
                    mergeSheet.SetColumnWidth(i, 5000);
                }
                //创建表头
                int rowIndex = mergeSheet.LastRowNum;
                cRow = mergeSheet.CreateRow(rowIndex);
                for (int i = 0; i < list.Count; i++)
                {
                    cRow.CreateCell(i).SetCellValue(list[i]);
                    cRow.GetCell(i).CellStyle = headStyle;
                }
                //查询数据
                List<dynamic> result = DT.UnPackComponent(model.WorkShop, model.WorkOrder, model.Sales).ToList();
                //循环进行数据写入
                foreach (var item in result)
                {

                    IRow newRow; 
                    // Each data row goes one below the last existing row, so the first record
                    // lands at row 1 and the second at row 2, keeping the query's order.
                    int rowIndex_w = mergeSheet.LastRowNum + 1;
                    newRow = mergeSheet.CreateRow(rowIndex_w);
                    // Convert.ToString turns a null column into an empty string, so unlike the
                    // list action no "-" appears in the sheet. The column order must match the
                    // header list.
                    newRow.CreateCell(0).SetCellValue(Convert.ToString((object)item.descriptions));
                    newRow.GetCell(0).CellStyle = contentStyle;
                    newRow.CreateCell(1).SetCellValue(Convert.ToString((object)item.workorder));
                    newRow.GetCell(1).CellStyle = contentStyle;
                    newRow.CreateCell(2).SetCellValue(Convert.ToString((object)item.sale_order));
                    newRow.GetCell(2).CellStyle = contentStyle;
                    newRow.CreateCell(3).SetCellValue(Convert.ToString((object)item.process_code));
                    newRow.GetCell(3).CellStyle = contentStyle;
                    newRow.CreateCell(4).SetCellValue(Convert.ToString((object)item.serial_nbr));
                    newRow.GetCell(4).CellStyle = contentStyle;
                    newRow.CreateCell(5).SetCellValue(Convert.ToString((object)item.create_date));
                    newRow.GetCell(5).CellStyle = contentStyle;
                    newRow.CreateCell(6).SetCellValue(Convert.ToString((object)item.dull));
                    newRow.GetCell(6).CellStyle = contentStyle;

                }
                //数据读写
                MemoryStream ms = new MemoryStream();
                workbook.Write(ms);
                ms.Flush();
                // Rewinds after writing; otherwise StreamContent would start reading at the end
                // and send an empty file.
                ms.Position = 0;
                HttpResponseMessage result1 = new HttpResponseMessage(HttpStatusCode.OK);
                result1.Content = new StreamContent(ms);
                // A generic binary type plus an attachment disposition makes browsers save the
                // bytes as the named .xls file instead of displaying them.
                result1.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result1.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "生码未包装组件查询报表.xls" };
                return result1;
            }
            catch (Exception)
            {
            }
            // Reached only when building the workbook throws; the client then gets 500 with no
            // body instead of an error message.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);

        }

        #endregion
    }
}
