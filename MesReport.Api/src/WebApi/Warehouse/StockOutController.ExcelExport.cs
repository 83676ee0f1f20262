/*
 * Serves stock-out report endpoints. The list, create and update actions return early on a missing
 * request and otherwise pass it to DT. The export action copies the rows from DT.ExportExcel into
 * a 26-column DataTable, writes them below the header rows of an .xls template using NPOI, and
 * returns the workbook through the nested result class. That class sends the bytes as a file
 * download.
 */
using System;
using System.Linq;
using System.Net;
using System.Data;
using One;
using Apewer;
using Apewer.AspNetBridge;
using System.IO;

using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using Warehouse.DAL.Report;
using Warehouse.DAL;


namespace Warehouse.WebApi.Warehouse
{
    public partial class StockOutController : BaseController
    {
        

        [HttpGet]
        public 出库明细表 GetList([FromUri]StockReportRequest reuqestInfo)
        {
            // A request that binds to null returns null without calling DT.
            if (reuqestInfo == null)
                return null;


            var listPageInfo = DT.GetList(reuqestInfo);
            
            return listPageInfo;
        }
        /// <summary>
        /// 出库报表---导出Excel
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        [HttpGet]
        public IHttpActionResult ExportExcelStockOut([FromUri]OutReportDAL.ReqInfo req, string RptHeader = "", string ProNo = "", string BeginDt = "", string EndDt = "")
        {
            var _info = OutReportDAL.ReqInfo1(req);
            var ExcelList = DT.ExportExcel(this.ApiInfo.corp_id, req);

            // Cells are written by position, so this column order must match the dr[i] indexes
            // below and the template's header row. There are 26 columns, indexes 0 to 25, which is
            // why the title merge spans columns 0 to 25.
            DataTable 工单详情 = new DataTable(tableName: "工单详情");
            工单详情.Columns.Add("品类");
            工单详情.Columns.Add("单据日期");
            工单详情.Columns.Add("单据号");
            工单详情.Columns.Add("客户PO单号");
            工单详情.Columns.Add("物料名称");
            工单详情.Columns.Add("物料规格");
            工单详情.Columns.Add("物料料号");
            工单详情.Columns.Add("原厂PN码");
            工单详情.Columns.Add("物料类型");
            工单详情.Columns.Add("物料分类序列码");
            工单详情.Columns.Add("色号");
            工单详情.Columns.Add("数量");
            工单详情.Columns.Add("重量");
            工单详情.Columns.Add("金额");
            工单详情.Columns.Add("借出方公司");
            工单详情.Columns.Add("贷入方公司");
            工单详情.Columns.Add("备注");
            工单详情.Columns.Add("汇率");
            工单详情.Columns.Add("币别");
            工单详情.Columns.Add("单价");
            工单详情.Columns.Add("计价单位");
            工单详情.Columns.Add("借出方");
            工单详情.Columns.Add("贷入方");
            工单详情.Columns.Add("最近成交价");
            工单详情.Columns.Add("价格政策");
            工单详情.Columns.Add("搜索确定价");

            foreach (Warehouse.Model.Report.OutReportModel ex in ExcelList)
            {
                var dr = 工单详情.NewRow();
                dr[0] = ex.mpqGroup;
                dr[1] = ex.slipDate;
                dr[2] = ex.slipNo;
                dr[3] = ex.wkoSlipNo;
                dr[4] = ex.itemName;
                dr[5] = ex.Spec;
                dr[6] = ex.itemNo;
                dr[7] = ex.originalPN;
                dr[8] = ex.mpqType;
                dr[9] = ex.mpqNo;
                dr[10] = ex.colorNo;
                dr[11] = ex.Slipqty;
                dr[12] = ex.netWeight;
                dr[13] = ex.amt;
                dr[14] = ex.office;
                dr[15] = ex.sfcompany;
                dr[16] = ex.Note;
                dr[17] = ex.exRate;
                dr[18] = ex.tc;
                dr[19] = ex.price;
                dr[20] = ex.Unit;
                dr[21] = ex.warehouse;
                dr[22] = ex.stkpoint;
                dr[23] = ex.cjPrice;
                dr[24] = ex.suitDesc;
                dr[25] =ex.isSalePrice;

                工单详情.Rows.Add(dr);
            }
            // The template path is resolved through Server.MapPath and passed to 找模板文件. The result
            // is opened as the template file.
            var 工单明细表 = 新_需求信息Delegate.找模板文件(Server.MapPath("../Template/出库明细报表.xls"));
            // HSSFWorkbook handles the binary .xls format, so the template must be an .xls file,
            // not .xlsx.
            HSSFWorkbook wb = new HSSFWorkbook(new FileStream(工单明细表, FileMode.Open, FileAccess.Read));
            var sheet = wb.GetSheetAt(0);
            {
                // The template must already contain row 0 with cells 0 and 1, because values are
                // set on them directly with no null check.
                IRow rowh = sheet.GetRow(0);
                ICell header = rowh.GetCell(0);
                ICell header1 = rowh.GetCell(1);
            
                // Row 0 becomes a title band across all 26 columns. Rows 2 and 3 each merge
                // columns 1 to 4 of the template's layout.
                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(0, 0, 0, 25));
                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(2, 2, 1, 4));
                sheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(3, 3, 1, 4));
                header.SetCellValue("出库明细报表");
                header1.SetCellValue("生成日期：" + DateTime.Now.ToShortDateString());
            }
            // LastRowNum is the zero-based index of the template's last row, so data is appended
            // after it. If the template ends at row 4, the first data row is 5.
            int rowIndex = sheet.LastRowNum + 1;
            foreach (DataRow row in 工单详情.Rows)
            {
                IRow dataRow = sheet.CreateRow(rowIndex++);
                for (int i = 0; i < 工单详情.Columns.Count; i++)
                    dataRow.CreateCell(i).SetCellValue(Convert.ToString(row[i]));
            }
            ICellStyle style = wb.CreateCellStyle();
            

            MemoryStream ms = new MemoryStream();
            wb.Write(ms);
            // The file name follows the pattern 出库明细报表-<ProNo>-报表生成日期yyyy-MM-dd.xls. An empty
            // ProNo leaves two adjacent hyphens.
            string name = "出库明细报表-" + ProNo + "-报表生成日期" + DateTime.Now.ToString("yyyy-MM-dd") + ".xls";

            return new 导出Execl(ms, name);
        }


        [HttpPost]
        public int Create([FromBody]AddReportRequest reuqestInfo)
        {
            // A missing body yields 0. Otherwise the request goes to DT.Create and its result is
            // returned unchanged.
            if (reuqestInfo == null)
                return 0;

            return DT.Create(reuqestInfo);
        }

        [HttpPost]
        public int Update([FromBody]UpdateReportRequest reuqestInfo)
        {
            // A missing body yields 0. Otherwise the request goes to DT.Update and its result is
            // returned unchanged.
            if (reuqestInfo == null)
                return 0;

            return DT.Update(reuqestInfo);
        }
        /// <summary>
        /// Wraps an in-memory workbook and a download name and turns them into an HTTP 200 file
        /// response.
        /// </summary>
        public class 导出Execl : IHttpActionResult
        {
            MemoryStream Memory = new MemoryStream();
            string FileName = "";

            string _颜色样式;
            string _字体;
            int _字体大小;
            string _内容;

            public 导出Execl(MemoryStream ms, string fileName)
            {
                this.Memory = ms;
                this.FileName = fileName;
            }
            public 导出Execl(string 颜色样式, string 字体, int 字体大小, string 内容, MemoryStream ms, string fileName)
            {
                this._颜色样式 = 颜色样式;
                this._字体 = 字体;
                this._字体大小 = 字体大小;
                this._内容 = 内容;
                this.FileName = fileName;
                this.Memory = ms;
            }
            public System.Threading.Tasks.Task<HttpResponseMessage> ExecuteAsync(System.Threading.CancellationToken cancellationToken)
            {
                // The position is reset only when both a name and a stream are present.
                if (FileName == "" || Memory == null)
                {
                }
                else
                {
                    Memory.Position = 0;

                }

                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
                // ToArray copies the whole buffer whatever Position is, so the stream left at its
                // end by wb.Write still yields the full file.
                byte[] bytes = Memory.ToArray();
                response.Content = new ByteArrayContent(bytes);
                // The octet-stream type with an attachment disposition makes browsers save the
                // body under FileName rather than display it.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = FileName
                };

                // The response is built synchronously, so it is wrapped in an already-completed
                // task.
                return System.Threading.Tasks.Task.FromResult(response);
            }
        }
    }
}
