/*
 * Serves a work-order batch-closing detail report over HTTP POST, either as JSON or as an .xls
 * download. Both actions pass the same five model fields to the shared WorkOrderBatchDal instance
 * and get back a list of rows. The export reads each row as a string-keyed dictionary. It builds
 * an NPOI HSSF workbook with one sheet, writes a header row and one row per record, then streams
 * the workbook back as an attachment. Any exception in the export ends in a 204 No Content
 * response.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;
using Apewer;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Warehouse.WebApi.NewFrame
{
    public class WorkOrderBatchNewController : BaseController
    {
        /// <summary>
        /// Created once per controller instance and used by both actions.
        /// </summary>
        private WorkOrderBatchDal DT = new WorkOrderBatchDal();


        /// <summary>
        /// OSE工单结批明细报告
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/WorkOrderBatchNew/WorkOrderBatchNew"), HttpPost]

        public IHttpActionResult WorkOrderBatchNew(WorkOrderBatchModel model)
        {
            try
            {
                // The filter fields are forwarded unchanged, and the returned rows are handed to
                // Success as they are.
                List<object> dt = DT.WorkOrderBatchNew(model.WorkShop, model.Sales, model.WorkOrder, model.WorkTimeBegin, model.WorkTimeEnd);
                return Success<List<object>>(dt);
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        /// 工单结批明细报告，Excel导出
        /// </summary>
        [Route("api/WorkOrderBatchNew/WorkOrderBatchNewExcel"), HttpPost]
        public HttpResponseMessage DownloadBatchReportGet(WorkOrderBatchModel model)
        {
            try
            {
                HSSFWorkbook wk = new HSSFWorkbook();
                wk.CreateSheet("工单结批明细报告");
                ICellStyle s = wk.CreateCellStyle();
                s.Alignment = HorizontalAlignment.Center;
                ISheet sheet = null;
                sheet = wk.GetSheetAt(0);
                IRow row = null;

                /*-----------------导出列--------------------*/
                var data = DT.WorkOrderBatchNew(model.WorkShop, model.Sales, model.WorkOrder, model.WorkTimeBegin, model.WorkTimeEnd);

                List<string> titles = new List<string>();
                // Header keys come from the first row only, so the sheet's column order follows
                // that row's key order. An empty result makes data[0] throw, which ends in the No
                // Content response.
                foreach (var item in (dynamic)data[0])
                {
                    titles.Add(item.Key);
                }
                // Both keys are dropped here, so they get neither a header nor a cell in any data
                // row.
                titles.Remove("workorder_grade");
                titles.Remove("workorder_wks");


                List<string> columns = new List<string>
                {
                        "订单号","订单数量","订单成品数","入库总数","订单进度","部门","工单号","工单日期","组件型号","工单数量","生码数量","成品数","进度","入库数","入库率","串返率","叠返率","报废","成品率","直通率"
                };

                // The first 20 headers are fixed labels, and each remaining key from index 20 on
                // is appended under its raw name. For example, 23 remaining keys give the 20
                // labels plus keys 20, 21 and 22.
                for (var i = 20; i < titles.Count; i++)
                {
                    columns.Add(titles[i]);
                }



                for (var i = 0; i < columns.Count; i++)
                {
                    // NPOI measures width in 1/256ths of a character, so 5000 is about 19
                    // characters.
                    sheet.SetColumnWidth(i, 5000);
                }
                /*---------------列标题-------------*/
                int newIndex = sheet.LastRowNum;
                // On a fresh sheet LastRowNum is 0, so the header lands in row 0.
                row = sheet.CreateRow(newIndex);

                for (var i = 0; i < columns.Count; i++)
                {
                    row.CreateCell(i).SetCellValue(columns[i]);
                    row.GetCell(i).CellStyle = s;
                }

                /*---------------数据----------------*/
                foreach (dynamic item in data.ToList())
                {
                    // Each record goes one row below the last one written, so rows keep the list
                    // order.
                    row = sheet.CreateRow(sheet.LastRowNum + 1);
                    for (var i = 0; i < titles.Count; i++)
                    {
                        var name = titles[i];
                        // Cells are indexed by titles rather than columns, and every value is
                        // written as text through ToString.
                        row.CreateCell(i).SetCellValue(GetProperty(item, name).ToString());
                        (row).GetCell(i).CellStyle = s;
                    }
                }
                MemoryStream memoryStream = new MemoryStream();
                wk.Write(memoryStream);
                memoryStream.Flush();
                // Rewinding lets StreamContent send the workbook from its first byte.
                memoryStream.Position = 0;

                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(memoryStream);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "工单结批明细报告.xls"
                };


                return result;

            }
            catch (Exception)
            {
            }
            // Reached only when the try block throws, and the exception itself is discarded.
            return new HttpResponseMessage(HttpStatusCode.NoContent);
        }
        /// <summary>
        /// Linear search over the row's key/value pairs that returns null when the key is absent.
        /// The item must be castable to IDictionary&lt;string, object&gt;, as an ExpandoObject is.
        /// </summary>
        private static object GetProperty(dynamic item, string prop)
        {
            foreach (KeyValuePair<string, object> p in (IDictionary<string, object>)item)
            {
                var name = p.Key;
                var value = p.Value;
                if (name == prop)
                {
                    return value;
                }
            }

            return null;
        }
    }


}
