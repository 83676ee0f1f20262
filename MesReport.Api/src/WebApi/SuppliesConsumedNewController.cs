/*
 * Serves one material consumption report in two forms, a JSON list and an .xls download. Both
 * actions pass the posted Sales, WorkOrder and WorkShop values to
 * SuppliesConsumedDal.SuppliesConsumed and read the same 18 fields from each returned row, in the
 * same order. The JSON action turns each field into text. The download action builds an HSSF
 * workbook with one styled header row and then one bordered row per record. Both actions share the
 * DAL instance held in DT.
 */
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.WebApi.Model;
using Apewer;
using System.IO;
using System.Net;
using Warehouse.DAL.Report;

namespace Warehouse.WebApi
{
    public class SuppliesConsumedNewController : BaseController
    {
        /// <summary>
        /// Created with each controller instance and used by both actions.
        /// </summary>
        private SuppliesConsumedDal DT = new SuppliesConsumedDal();

        /// <summary>
        /// 物料消耗报表
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/SuppliesConsumedNew/SuppliesConsumedNew")]
        [HttpPost]
        public IHttpActionResult Repair(SuppliesConsumedModel model)
        {
            try
            {
                // The rows are dynamic, so every member read below is bound at run time; a field
                // name must match what SuppliesConsumed returns, and the compiler won't check it.
                List<dynamic> data = DT.SuppliesConsumed(model.Sales, model.WorkOrder, model.WorkShop);
                List<object> list = new List<object>();
                data.ForEach(x =>
                {
                    // Every field is sent as text. A null field is sent as "-".
                    list.Add(new
                    {
                        WorkShop = x.workshop?.ToString() ?? "-",
                        oemcustomer = x.OEMcustomer?.ToString() ?? "-",
                        workorder = x.workorder?.ToString() ?? "-",
                        part_nbr = x.part_nbr?.ToString() ?? "-",
                        part_type = x.part_type?.ToString() ?? "-",
                        descriptions = x.descriptions?.ToString() ?? "-",
                        is_primary = x.is_primary?.ToString() ?? "-",
                        primary_part = x.primary_part?.ToString() ?? "-",
                        serial_requirement = x.serial_requirement?.ToString() ?? "-",
                        uom = x.uom?.ToString() ?? "-",
                        orig_batch_nbr = x.orig_batch_nbr?.ToString() ?? "-",
                        SQJC = x.SQJC?.ToString() ?? "-",
                        real_nbr = x.real_nbr?.ToString() ?? "-",
                        consume = x.consume?.ToString() ?? "-",
                        LLBL = x.LLBL?.ToString() ?? "-",
                        ZCBL = x.ZCBL?.ToString() ?? "-",
                        BF = x.BF?.ToString() ?? "-",
                        JY = x.JY?.ToString() ?? "-"
                    });
                });
                // The rows are wrapped under a single "list" key rather than returned as a bare
                // array.
                return Success(new { list = list });
            }
            catch (Exception ex)
            {
                // Errors from the DAL call or from runtime member binding end up here.
                return Failure(ex);
            }
        }

        /// <summary>
        /// Takes a BatchRateModel but reads only Sales, WorkOrder and WorkShop, the same three
        /// filters as the JSON action, so both outputs cover the same rows.
        /// </summary>
        [Route("api/SuppliesConsumedNew/SuppliesConsumedReportGet")]
        [HttpPost]
        public HttpResponseMessage DownloadBatchReportGet(BatchRateModel model) {
            // Any exception in this block leads to a 500 response with no body instead of a
            // workbook, so the client gets an empty body with no error text.
            try {
                //工作薄
                HSSFWorkbook book = new HSSFWorkbook();
                //创建Sheet1
                book.CreateSheet("线边仓物料损耗报表");
                //设置边框样式

                ICellStyle border_body_white = book.CreateCellStyle();
                // There are two styles: a bold, sea-green, filled, bordered, centered one for the
                // header, and a bordered, centered one for data cells.
                ICellStyle border_head_green = book.CreateCellStyle();


                //绿色  表头
                border_head_green.FillForegroundColor = HSSFColor.SeaGreen.Index;
                //Foreground前景
                border_head_green.FillPattern = FillPattern.SolidForeground;
                //设置字体   
                HSSFFont blackFont = (HSSFFont)book.CreateFont();
                // The header font is 11-point bold Arial.
                blackFont.FontHeightInPoints = 11D;
                //字体名字
                blackFont.FontName = "Arial";
                blackFont.IsBold = true;
                border_head_green.SetFont(blackFont);
                //主边框  （外边框）
                border_head_green.BorderTop = BorderStyle.Thin;
                border_head_green.BorderBottom = BorderStyle.Thin;
                border_head_green.BorderLeft = BorderStyle.Thin;
                border_head_green.BorderRight = BorderStyle.Thin;
                //主要是为了设置表头才有的背景色



                //表格
                //设置细下为细框
                border_body_white.BorderTop = BorderStyle.Thin;
                border_body_white.BorderBottom = BorderStyle.Thin;//下边框    
                border_body_white.BorderLeft = BorderStyle.Thin;//左边框
                border_body_white.BorderRight = BorderStyle.Thin;//右边框
                                                                 //设置位置格式
                                                                 //文字左右居中
                border_body_white.Alignment = HorizontalAlignment.Center;     //居中  
                                                                              //表头
                border_head_green.Alignment = HorizontalAlignment.Center;     //居中  
                                                                              //获取Sheet1  
                ISheet sheet = null;
                // Index 0 is the single sheet created above.
                sheet = book.GetSheetAt(0);

                IRow row = null;

                //自动创建的列名数组

                var list_title = new List<string>() { "车间", "OEM客户", "工单", "料号", "物料类别", "描述", "是否主料", "主料号", "单耗", "单位", "来料批号", "上期结存", "实发数量", "工序消耗量", "来料不良", "制程不良", "报废不良", "现场结余" };

                //设置列宽

                for (int i = 1; i < list_title.Count; i++) {
                    // The loop starts at 1, so column 0 (车间) keeps the default width; widths are
                    // in 1/256ths of a character, so 5000 is about 19.5 characters.
                    sheet.SetColumnWidth(i, 5000);
                }

                //获得工作表最后一行的行号
                int lastRowNo = sheet.LastRowNum;
                // On a new sheet LastRowNum is 0, so the header goes in row 0.
                row = sheet.CreateRow(lastRowNo);

                // The 18 titles fill cells 0–17; their order must match the cell indices in the
                // data loop below.
                for (int i = 0; i < list_title.Count; i++) {
                    row.CreateCell(i).SetCellValue(list_title[i]);
                    row.GetCell(i).CellStyle = border_head_green;
                }

                #region 全部内容

                // The filters are the same as in the JSON action; ToList copies the result before
                // iteration.
                var lists = DT.SuppliesConsumed(model.Sales, model.WorkOrder, model.WorkShop).ToList();

                //E版表格最后行数号
                foreach (var item in lists)
                {
                    int lastRows = sheet.LastRowNum + 1;
                    // Each record is appended after the current last row: with the header in row
                    // 0, three records land in rows 1, 2 and 3. The cast to object makes
                    // Convert.ToString a normal call, and a null field becomes an empty cell
                    // rather than the "-" the JSON action sends.
                    row = sheet.CreateRow(lastRows);
                    //设置单元格格式
                    row.CreateCell(0).SetCellValue(Convert.ToString((object)item.workshop));
                    row.GetCell(0).CellStyle = border_body_white;

                    row.CreateCell(1).SetCellValue(Convert.ToString((object)item.OEMcustomer));
                    row.GetCell(1).CellStyle = border_body_white;

                    row.CreateCell(2).SetCellValue(Convert.ToString((object)item.workorder));
                    row.GetCell(2).CellStyle = border_body_white;

                    row.CreateCell(3).SetCellValue(Convert.ToString((object)item.part_nbr));
                    row.GetCell(3).CellStyle = border_body_white;

                    row.CreateCell(4).SetCellValue(Convert.ToString((object)item.part_type));
                    row.GetCell(4).CellStyle = border_body_white;

                    row.CreateCell(5).SetCellValue(Convert.ToString((object)item.descriptions));
                    row.GetCell(5).CellStyle = border_body_white;

                    row.CreateCell(6).SetCellValue(Convert.ToString((object)item.is_primary));
                    row.GetCell(6).CellStyle = border_body_white;

                    row.CreateCell(7).SetCellValue(Convert.ToString((object)item.primary_part));
                    row.GetCell(7).CellStyle = border_body_white;

                    // Column 8, titled 单耗, holds serial_requirement.
                    row.CreateCell(8).SetCellValue(Convert.ToString((object)item.serial_requirement));
                    row.GetCell(8).CellStyle = border_body_white;

                    row.CreateCell(9).SetCellValue(Convert.ToString((object)item.uom));
                    row.GetCell(9).CellStyle = border_body_white;

                    row.CreateCell(10).SetCellValue(Convert.ToString((object)item.orig_batch_nbr));
                    row.GetCell(10).CellStyle = border_body_white;

                    row.CreateCell(11).SetCellValue(Convert.ToString((object)item.SQJC));
                    row.GetCell(11).CellStyle = border_body_white;

                    row.CreateCell(12).SetCellValue(Convert.ToString((object)item.real_nbr));
                    row.GetCell(12).CellStyle = border_body_white;

                    row.CreateCell(13).SetCellValue(Convert.ToString((object)item.consume));
                    row.GetCell(13).CellStyle = border_body_white;

                    row.CreateCell(14).SetCellValue(Convert.ToString((object)item.LLBL));
                    row.GetCell(14).CellStyle = border_body_white;

                    row.CreateCell(15).SetCellValue(Convert.ToString((object)item.ZCBL));
                    row.GetCell(15).CellStyle = border_body_white;

                    row.CreateCell(16).SetCellValue(Convert.ToString((object)item.BF));
                    row.GetCell(16).CellStyle = border_body_white;

                    row.CreateCell(17).SetCellValue(Convert.ToString((object)item.JY));
                    row.GetCell(17).CellStyle = border_body_white;

                }


                #endregion
                // The whole workbook is serialized into memory before any of it is sent.
                MemoryStream ms = new MemoryStream();
                book.Write(ms);

                ms.Flush();
                // Rewinding is needed because Write leaves the position at the end, and
                // StreamContent reads from the current position, so without this the body would be
                // empty.
                ms.Position = 0;
                //写入到客户端   
                //保存的文件名称  


                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(ms);
                // The response is sent as a generic binary download; the .xls name matches the
                // legacy binary format that HSSF writes.
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "线边仓物料损耗报表.xls"
                };
                return result;
            } catch (Exception)
            {

            }
            // This is reached only through the empty catch, because the try block returns on
            // success.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }



    }
}
