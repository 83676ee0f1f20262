/*
 * Exposes HTTP POST endpoints for repair (返修) reports. Each one turns a request model into a call
 * on one shared RepairDal instance and wraps what comes back. Two endpoints first turn
 * newline-separated serial-number text into a quoted, comma-separated list, then return the rows
 * as a bare JSON array. The component query returns its rows inside a results object, and the Dc
 * endpoint passes its request through whole. The Excel endpoint runs the same component query,
 * writes the rows into an in-memory .xls workbook under a styled header row, and streams it back
 * as a file download.
 */
using Apewer;
using Apewer.Web;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Warehouse.DAL.Report;
using AspNetBridge = Apewer.AspNetBridge;
using Warehouse.WebApi.Model;
using One.MesReport.Web;

namespace Warehouse.WebApi.NewFrame
{
    // 返修清单
    public class RepairNewController : BaseController
    {
        /// <summary>
        /// The one data-access object every action calls; it is created with the controller, so all
        /// endpoints handled by one controller instance share it.
        /// </summary>
        RepairDal DT = new RepairDal();
        
        /// <summary>
        /// 新增加
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [AspNetBridge.Route("api/RepairNew/RepairNew"), AspNetBridge.HttpPost]
        public AspNetBridge.IHttpActionResult RepairNew(RepairNewModel model)
        {
            String SaleOrder = model.SaleOrder;
            String TestTimeBegin = model.TestTimeBegin;
            String TestTimeEnd = model.TestTimeEnd;
            string Defect = model.Defect;
            string WorkShop = model.WorkShop;
            string WorkStation = model.WorkStation;
            string SerialNum = "";//序列号
            if (!string.IsNullOrEmpty(model.SerialNum))
            {
                // Splitting drops empty lines; each entry is then trimmed and has single quotes
                // doubled before duplicates are removed. For example "A1\r\nB'2\n\nA1" becomes
                // ["A1","B''2","A1"] and then ["A1","B''2"].
                List<string> slsNum = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();//先转化为列表
                SerialNum = string.Join("','", slsNum);
                // Wrapping the joined text gives "'A1','B''2'". Whitespace-only input trims to
                // nothing, so the list is empty and SerialNum ends up as "''" rather than "".
                SerialNum = "'" + SerialNum + "'";
            }
            try
            {
                // SerialNum stays "" when no serial numbers were sent; otherwise it holds the
                // quoted list built above.
                List<Object> result = DT.RepairNew(TestTimeBegin, TestTimeEnd, SaleOrder, model.WorkOrder, Defect, WorkShop, WorkStation, SerialNum, model.SelectDefectGroup, model.SelectDefectType);
                // The rows go out as a bare JSON array, unlike RepairZXNew, which nests them under
                // a results property.
                return Json(result);//返回对象数组
            }
            catch (Exception ex) { return Failure(ex); }
        }

        /// <summary>
        /// 新增加TN
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [AspNetBridge.Route("api/RepairNew/RepairTNNew"), AspNetBridge.HttpPost]
        public AspNetBridge.IHttpActionResult RepairNewTN(RepairNewModel model)
        {
            String SaleOrder = model.SaleOrder;
            String TestTimeBegin = model.TestTimeBegin;
            String TestTimeEnd = model.TestTimeEnd;
            string Defect = model.Defect;
            string WorkShop = model.WorkShop;
            string WorkStation = model.WorkStation;
            string SerialNum = "";//序列号
            if (!string.IsNullOrEmpty(model.SerialNum))
            {
                // Same serial-number normalization as in RepairNew, so a change to one should be
                // mirrored in the other.
                List<string> slsNum = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();//先转化为列表
                SerialNum = string.Join("','", slsNum);
                SerialNum = "'" + SerialNum + "'";
            }
            try
            {
                // Differs from RepairNew only in calling RepairNewTN and not passing
                // SelectDefectType.
                List<Object> result = DT.RepairNewTN(TestTimeBegin, TestTimeEnd, SaleOrder, model.WorkOrder, Defect, WorkShop, WorkStation, SerialNum, model.SelectDefectGroup);
                return Json(result);//返回对象数组
            }
            catch (Exception ex) { return Failure(ex); }
        }



        /// <summary>
        /// 组件返修查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [AspNetBridge.Route("api/RepairNew/RepairZXNew"), AspNetBridge.HttpPost]
        public AspNetBridge.IHttpActionResult RepairZXNew(RepairModel model)
        {
            String SaleOrder = model.SaleOrder;
            // Here WorkOrder is a list and goes to the data layer unchanged.
            List<String> WorkOrder = model.WorkOrder;
            String TestTimeBegin = model.TestTimeBegin;
            String TestTimeEnd = model.TestTimeEnd;
            String Defect = model.Defect;
            string WorkShop = model.WorkShop;
            string WorkStation = model.WorkStation;
            try
            {
                List<Object> results = DT.RepairZXNew(TestTimeBegin, TestTimeEnd, SaleOrder, WorkOrder, Defect, WorkShop, WorkStation);
                // The JSON body is an object whose results property holds the rows.
                return Success(new { results = results }, false, false);
            }
            catch (Exception e) { return Failure(e); }
        }

        /// <summary>
        /// 返修
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [AspNetBridge.Route("api/RepairNew/RepairForDc"), AspNetBridge.HttpPost]
        public AspNetBridge.IHttpActionResult RepairForDc(RepairDcRequest request)
        {
            try
            {
                // The whole request goes to the data layer; on an exception, only its message text
                // is handed to Failure.
                RepairDcResponseResult results = DT.RepairForDc(request);
                return Success(results, false, false);
            }
            catch (Exception ex) { return Failure(ex.Message); }

        }


        /// <summary>
        /// 返修excel
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [AspNetBridge.Route("api/RepairNewExcel/RepairNewZXExcel"), AspNetBridge.HttpPost]
        public AspNetBridge.HttpResponseMessage MaterialTraceabilityNewZXExcel(RepairModel model)
        {
            try
            {
                string WorkShop = model.WorkShop;
                string WorkStation = model.WorkStation;
                String SaleOrder = model.SaleOrder;
                List<String> WorkOrder = model.WorkOrder;
                String TestTimeBegin = model.TestTimeBegin;
                String TestTimeEnd = model.TestTimeEnd;
                String Defect = model.Defect;
                

                // HSSF writes the binary .xls format, which matches the download file name set
                // below.
                HSSFWorkbook wk = new HSSFWorkbook();
                wk.CreateSheet("返修报表表");
                ICellStyle cellStyle = wk.CreateCellStyle();
                ICellStyle head = wk.CreateCellStyle();
                // The header style gets a solid fill in this colour index, bold 11-point Arial,
                // thin borders and centring; cellStyle gets the same borders and centring but no
                // fill or font.
                head.FillForegroundColor = 57;
                head.FillPattern = FillPattern.SolidForeground;
                HSSFFont hfont = (HSSFFont)wk.CreateFont();
                hfont.FontHeightInPoints = 11;//字体大小
                hfont.FontName = "Arial";//字体
                hfont.IsBold = true;//字体加粗
                head.SetFont(hfont);
                head.BorderTop = BorderStyle.Thin;
                head.BorderBottom = BorderStyle.Thin;
                head.BorderLeft = BorderStyle.Thin;
                head.BorderRight = BorderStyle.Thin;
                cellStyle.BorderTop = BorderStyle.Thin;
                cellStyle.BorderBottom = BorderStyle.Thin;
                cellStyle.BorderLeft = BorderStyle.Thin;
                cellStyle.BorderRight = BorderStyle.Thin;
                cellStyle.Alignment = HorizontalAlignment.Center;
                head.Alignment = HorizontalAlignment.Center;
                ISheet sheet1 = null;
                sheet1 = wk.GetSheetAt(0);
                IRow row1 = null;
                List<string> head2 = new List<string>() { "组件序列号", "订单号", "工单号", "电池片数量", "组件颜色", "工艺类型", "原电池片料号", "原电池片批号", "不良大类", "不良小类", "不良位置", "焊接机", "EL测试机台号", "返修人", "返修人姓名", "是否返修" };
                // The loop starts at 1, so column 0 (serial number) keeps the default width. Width
                // is in 1/256ths of a character, so 5000 is about 19.5 characters.
                for (int i = 1; i < head2.Count; i++)
                {
                    sheet1.SetColumnWidth(i, 5000);
                }
                //先设置一行的表头
                int LastRowNum = sheet1.LastRowNum;
                // On a freshly created sheet LastRowNum is 0, so the header lands on row 0.
                row1 = sheet1.CreateRow(LastRowNum);
                for (int i = 0; i < head2.Count; i++)
                {
                    row1.CreateCell(i).SetCellValue(head2[i]);
                    row1.GetCell(i).CellStyle = head;
                }
                //数据库拿数据
                List<Object> lx = DT.RepairZXNew(TestTimeBegin, TestTimeEnd, SaleOrder, WorkOrder, Defect, WorkShop, WorkStation).ToList();
                // The export uses the same RepairZXNew query and filters as the on-screen
                // endpoint, so the file matches what that endpoint returns.
                foreach (var v in lx)
                {
                    // Each row is placed after the last written one: the header is at 0, so data
                    // rows fill 1, 2, 3 and so on.
                    int LastRowNum2 = sheet1.LastRowNum + 1;
                    row1 = sheet1.CreateRow(LastRowNum2);
                    // Fields are read through dynamic, so every row must expose these members with
                    // non-null values. Otherwise the call throws at run time and the whole export
                    // ends as a 500.
                    row1.CreateCell(0).SetCellValue((v as dynamic).serial_nbr.ToString());
                    row1.GetCell(0).CellStyle = cellStyle;//组件序列号
                    row1.CreateCell(1).SetCellValue((v as dynamic).sale_order.ToString());
                    row1.GetCell(1).CellStyle = cellStyle;//订单号
                    row1.CreateCell(2).SetCellValue((v as dynamic).workorder.ToString());
                    row1.GetCell(2).CellStyle = cellStyle;//工单号
                    row1.CreateCell(3).SetCellValue((v as dynamic).cell_qty.ToString());
                    row1.GetCell(3).CellStyle = cellStyle;//电池片数量
                    row1.CreateCell(4).SetCellValue((v as dynamic).source_desc.ToString());
                    row1.GetCell(4).CellStyle = cellStyle;//组件颜色
                    row1.CreateCell(5).SetCellValue((v as dynamic).process_type_desc.ToString());
                    row1.GetCell(5).CellStyle = cellStyle;//工艺类型
                    row1.CreateCell(6).SetCellValue((v as dynamic).part_nbr.ToString());
                    row1.GetCell(6).CellStyle = cellStyle;//原电池片料号
                    row1.CreateCell(7).SetCellValue((v as dynamic).lot_nbr.ToString());
                    row1.GetCell(7).CellStyle = cellStyle;//原电池片批号
                    row1.CreateCell(8).SetCellValue((v as dynamic).defect_group_desc.ToString());
                    row1.GetCell(8).CellStyle = cellStyle;//不良大类
                    row1.CreateCell(9).SetCellValue((v as dynamic).defect_type_desc.ToString());
                    row1.GetCell(9).CellStyle = cellStyle;//不良小类
                    row1.CreateCell(10).SetCellValue((v as dynamic).defect_position.ToString());
                    row1.GetCell(10).CellStyle = cellStyle;//不良位置
                    row1.CreateCell(11).SetCellValue((v as dynamic).WeldWks.ToString());
                    row1.GetCell(11).CellStyle = cellStyle;//焊接机
                    row1.CreateCell(12).SetCellValue((v as dynamic).wks_id.ToString());
                    row1.GetCell(12).CellStyle = cellStyle;//EL测试机台号
                    row1.CreateCell(13).SetCellValue((v as dynamic).name.ToString());
                    row1.GetCell(13).CellStyle = cellStyle;//返修人
                    row1.CreateCell(14).SetCellValue((v as dynamic).nickname.ToString());
                    row1.GetCell(14).CellStyle = cellStyle;//返修人姓名
                    // Columns 0 to 15 map one-to-one to the order of head2, ending with 是否返修 here;
                    // reordering either list requires changing the other.
                    row1.CreateCell(15).SetCellValue((v as dynamic).IsMend.ToString());
                    row1.GetCell(15).CellStyle = cellStyle;


                }


                MemoryStream ms = new MemoryStream();
                wk.Write(ms);
                ms.Flush();
                // Rewinding is needed because writing left the position at the end, and
                // StreamContent would otherwise send an empty body.
                ms.Position = 0;
                AspNetBridge.HttpResponseMessage result = new AspNetBridge.HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new AspNetBridge.StreamContent(ms);
                // The octet-stream type plus an attachment disposition makes the browser save the
                // workbook instead of showing it.
                result.Content.Headers.ContentType = new AspNetBridge.MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new AspNetBridge.ContentDispositionHeaderValue("attachment")
                {
                    FileName = "返修报表.xls"
                };
                return result;


            }
            catch (Exception) { };
            // This line runs only if something inside the try threw, since the success path
            // returns there. The exception is discarded and the client gets a 500 with no body.
            return new AspNetBridge.HttpResponseMessage(HttpStatusCode.InternalServerError);
        }

    }
}
