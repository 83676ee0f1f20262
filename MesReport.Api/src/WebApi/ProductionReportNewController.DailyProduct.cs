/*
 * Serves the HTTP endpoints of a production report controller. Most actions take a query model,
 * pass it to a DT call, and hand the outcome to base.Success. Any exception thrown along the way
 * is caught and passed to base.Failure. The quality action first checks the model's time range and
 * type, and the daily summary action also fails on a non-empty message returned through an out
 * parameter. The download action builds a legacy .xls workbook in memory with NPOI and returns it
 * as a file attachment. It styles the merged title row with a style made by CreateStyle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Apewer;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using One.MesReport;
using Warehouse.DAL.Report;
using One.MesReport.Web;

namespace Warehouse.WebApi
{
    public partial class ProductionReportNewController : BaseController
    {
        
        #region 不良展示
        /// <summary>
        /// 获取不良类别
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("api/ProductionReportNew/getDefectType")]
        public IHttpActionResult GetDefectType()
        {
            // Exceptions from the call are caught below and passed to base.Failure, so they do not
            // leave the action.
            try
            {
                var dt = DT.GetDefectType();
                return base.Success(dt);
            }
            catch (Exception ex)
            {
                return base.Failure(ex);
            }
        }


        /// <summary>
        /// 获取品质不良统计/不良后道
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("api/ProductionReportNew/getFullInspectionBad")]
        public IHttpActionResult GetBadShow(QualityRecordModel model)
        {
            try
            {
                // The checks run in order: empty begin, empty end, parsing, ordering, span, then
                // Type. The first one that fails returns its message, so a missing Type is
                // reported only once the dates pass.
                if (String.IsNullOrEmpty(model.BeginTime))
                {
                    return base.Failure("开始时间不能为空");
                }
                if (String.IsNullOrEmpty(model.EndTime))
                {
                    return base.Failure("结束时间不能为空");
                }

                // DateTime.Parse throws on text it cannot read. The catch turns that into
                // base.Failure(ex) rather than one of the validation messages.
                DateTime beginDate = DateTime.Parse(model.BeginTime);
                DateTime endDate = DateTime.Parse(model.EndTime);

                if (beginDate > endDate)
                {
                    return base.Failure("开始时间不能大于结束时间");
                }

                // The span is measured in calendar months, and AddMonths clamps to the end of the
                // target month. A begin on the 31st before a 30-day month allows an end up to the
                // 30th of that month at the same time of day. An end exactly one month later still
                // passes, because the test is strictly less than.
                if (beginDate.AddMonths(1) < endDate)
                {
                    return base.Failure("时间跨度不能大于一个月");
                }

                // Both times are rewritten in a fixed 24-hour "yyyy-MM-dd HH:mm:ss" form. Inputs
                // such as "2/3" or "2-3 8:00" therefore reach the query in one format.
                model.BeginTime = Convert.ToDateTime(model.BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
                model.EndTime = Convert.ToDateTime(model.EndTime).ToString("yyyy-MM-dd HH:mm:ss");
                if (String.IsNullOrEmpty(model.Type))
                {
                    return base.Failure("类型不能为空");
                }

                // Each row's Json member is converted with Apewer.Json.From. ToArray materialises
                // the whole result before the response is built.
                Json[] records = DT.GetQualityBadShow(model).Select(x => Apewer.Json.From(x.Json)).ToArray();
                return base.Success(records);
            }
            catch (Exception ex)
            {
                return base.Failure(ex);
            }
        }
        #endregion

        #region 新开发
        /// <summary>
        /// 瞩日生产日汇总
        /// </summary>
        [HttpPost, Route("api/ProductionReportNew/GetShiftDailyProductList")]
        public IHttpActionResult GetZRShiftDailyProductList([FromBody] ZRShiftDailyProductModel model)
        {
            try
            {
                // The call reports problems through msg. Any non-empty text discards the list and
                // becomes a failure, while an empty string means success even if the list is
                // empty.
                string msg = "";
                List<ZRShiftDailyProductInfo> list = DT.GetZRShiftDailyProductList(model, out msg);
                if (msg != "")
                {
                    return base.Failure(msg);
                }
                return base.Success(list);
            }
            catch (Exception ex)
            {
                return base.Failure(ex);
            }
        }


        /// <summary>
        /// 瞩日生产日级详情
        /// </summary>
        /// <param name="model">查询条件</param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/ProductionReportNew/GetShiftDailyProductLevelDetail")]
        public IHttpActionResult GetShiftDailyProductLevelDetail([FromBody] ZRShiftDailyProductDeatilModel model)
        {
            try
            {
                // The model goes through without checks in this action, so any validation must
                // happen inside the call.
                var result = DT.GetShiftDailyProductLevelDetail(model);
                return base.Success(result);
            }
            catch (Exception ex)
            {
                return base.Failure(ex);
            }
        }

        /// <summary>
        /// 下载瞩日生产日汇总
        /// </summary>
        [HttpPost, Route("api/ProductionReportNew/DownloadShiftDailyProductList")]
        public HttpResponseMessage DownloadShiftDailyProductList(ZRShiftDailyProductInfo model)
        {
            //创建一个工作簿
            HSSFWorkbook workbook = new HSSFWorkbook();
            //创建一张表
            ISheet sheet = workbook.CreateSheet("瞩日生产日汇报");


            ICellStyle style_BorderCenter = workbook.CreateCellStyle();
            ICellStyle style_YellowBorderCenter = workbook.CreateCellStyle();

            // A fill colour shows only once FillPattern is set to a solid or patterned value.
            // SolidForeground makes the SeaGreen visible.
            style_YellowBorderCenter.FillForegroundColor = HSSFColor.SeaGreen.Index;
            //设置单元格填充样式   
            style_YellowBorderCenter.FillPattern = FillPattern.SolidForeground;

            // HSSF fonts are stored in the workbook's font table, so the font is created from the
            // workbook and then attached to the style.
            HSSFFont titleFont = (HSSFFont)workbook.CreateFont();
            titleFont.FontHeightInPoints = 11;
            titleFont.FontName = "Arial";
            titleFont.IsBold = true;

            style_YellowBorderCenter.SetFont(titleFont);
            style_YellowBorderCenter.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            style_YellowBorderCenter.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            style_YellowBorderCenter.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            style_YellowBorderCenter.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            style_BorderCenter.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            style_BorderCenter.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            style_BorderCenter.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            style_BorderCenter.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            style_BorderCenter.Alignment = HorizontalAlignment.Center;
            style_YellowBorderCenter.Alignment = HorizontalAlignment.Center;



            // The result is centred horizontally and vertically, with 20-point 楷体 bold white text
            // on a solid Coral fill. It has thin dark-green borders.
            HSSFCellStyle headerStyle = CreateStyle(workbook, HorizontalAlignment.Center,
                VerticalAlignment.Center, 20, true, 700, "楷体", isAddBorderColor: true,
                isAddCellBackground: true,
                fillPattern: FillPattern.SolidForeground, cellBackgroundColor: NPOI.HSSF.Util.HSSFColor.Coral.Index,
                fontColor: HSSFColor.White.Index);

            //第1行
            HSSFRow headerRow2 = (HSSFRow)sheet.CreateRow(0);
            // The row is 28 points tall so the 20-point title fits without clipping.
            headerRow2.HeightInPoints = 28;
            NPOI.SS.UserModel.ICell cell2 = headerRow2.CreateCell(0);

            //使用组合斌单元格
            //方法参数：起始行号，终止行号， 起始列号，终止列号
            CellRangeAddress region1 = new CellRangeAddress(0, 0, 0, 10);
            // The region covers row 0, columns 0 to 10 inclusive, which is 11 columns. Only the
            // top-left cell of a merged area is displayed, so only cell 0 gets the value and the
            // style.
            sheet.AddMergedRegion(region1);
            cell2.SetCellValue("生产日汇报");
            cell2.CellStyle = headerStyle;

            // Write leaves the stream at its end. Flushing and resetting Position to 0 lets
            // StreamContent read the file from the first byte; without the reset the body would be
            // empty.
            MemoryStream stream = new MemoryStream();
            workbook.Write(stream);

            stream.Flush();
            stream.Position = 0;

            // The octet-stream type plus an attachment disposition makes the client save the bytes
            // as a file. The memory stream is handed to the response content and is not disposed
            // in this method.
            HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new StreamContent(stream);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = "工单结批率报表.xls",
            };
            return result;
        }

        /// <summary>
        /// 创建表头
        /// </summary>
        /// <param name="workbook">工作簿</param>
        /// <param name="hAlignment">横向对其方式</param>
        /// <param name="vAlignment">纵向对其方式</param>
        /// <param name="fontHeightInPoints">字体大小</param>
        /// <param name="isAddBorder">是否添加边框</param>
        /// <param name="isAddBorderColor">是否添加边框颜色</param>
        /// <param name="boldWeight">加粗等级（100-1000）</param>
        /// <param name="fontName">字体类型</param>
        /// <param name="isItalic">是否斜体</param>
        /// <param name="isLineFeed">是否自动换行</param>
        /// <param name="isAddCellBackground">是否设置单元格背景颜色</param>
        /// <param name="fillPattern">设置单元格背景显示类型</param>
        /// <param name="cellBackgroundColor">单元格背景颜色</param>
        /// <param name="fontColor">字体颜色</param>
        /// <param name="underlineStyle">下划线样式</param>
        /// <param name="typeOffset">字体上标下标类型</param>
        /// <param name="isStrikeout">是否添加删除线</param>
        /// <returns></returns>

        public HSSFCellStyle CreateStyle(HSSFWorkbook workbook, HorizontalAlignment hAlignment,
            VerticalAlignment vAlignment, short fontHeightInPoints, bool isAddBorder, short boldWeight,
            string fontName = "宋体", bool isAddBorderColor = true,
            bool isItalic = false, bool isLineFeed = false, bool isAddCellBackground = false, FillPattern fillPattern = FillPattern.NoFill,
            short cellBackgroundColor = HSSFColor.Yellow.Index, short fontColor = HSSFColor.Black.Index,
            FontUnderlineType underlineStyle = FontUnderlineType.None, FontSuperScript typeOffset = FontSuperScript.None,
            bool isStrikeout = false)
        {

            //创建单元格样式
            HSSFCellStyle cellStyle = (HSSFCellStyle)workbook.CreateCellStyle();
            // Every call adds one new style and one new font to the workbook. Callers should
            // create a style once and reuse it rather than calling this per cell.
            cellStyle.Alignment = hAlignment;
            cellStyle.VerticalAlignment = vAlignment;
            cellStyle.WrapText = isLineFeed;

            cellStyle.WrapText = isLineFeed;

            //判断是否开启单元格背景颜色
            if (isAddCellBackground)
            {
                //设置单元格背景颜色
                cellStyle.FillForegroundColor = cellBackgroundColor;
                // Colour and pattern are applied only when isAddCellBackground is true. Otherwise
                // both arguments are ignored, and the default NoFill would hide the colour anyway.
                cellStyle.FillPattern = fillPattern;
            }


            // When enabled, all four borders become thin lines. Their colours are set separately
            // in the next block.
            if (isAddBorder)
            {
                //添加边框
                cellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                cellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                cellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                cellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            }

            // isAddBorderColor defaults to true, so borders default to DarkGreen unless the caller
            // passes false.
            if (isAddBorderColor)
            {
                //添加边框颜色
                cellStyle.TopBorderColor = HSSFColor.DarkGreen.Index;
                cellStyle.RightBorderColor = HSSFColor.DarkGreen.Index;
                cellStyle.BottomBorderColor = HSSFColor.DarkGreen.Index;
                cellStyle.LeftBorderColor = HSSFColor.DarkGreen.Index;
            }


            //创建一个字体句柄
            HSSFFont font = (HSSFFont)workbook.CreateFont();

            //给字体加粗
            font.IsBold = true;

            //给字体里控制大小
            font.FontHeightInPoints = fontHeightInPoints;

            //给字体设置做样式
            font.FontName = fontName;

            //给字体添加颜色
            font.Color = fontColor;

            //给字体添加斜体
            font.IsItalic = isItalic;

            //设置下划线类型
            font.Underline = underlineStyle;

            //设置字体上标下标
            font.TypeOffset = typeOffset;

            //设置删除线
            font.IsStrikeout = isStrikeout;


            // The font is bold in every case. Size, face, colour, italic, underline, offset and
            // strikeout come from the arguments.
            cellStyle.SetFont(font);

            return cellStyle;
        }
        #endregion


        /// <summary>
        /// 获取班组产能统计
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        [HttpPost, Route("api/ProductionReportNew/getSiteCapacityReport")]
        public IHttpActionResult SiteCapacityReport(SiteCapacityModel mode)
        {
            try
            {
                // The list is wrapped in an anonymous object, so clients read it from a "records"
                // property. The other actions here pass their result directly.
                List<object> list = DT.GetSiteCapacityReport(mode);
                return base.Success(new { records = list });
            }
            catch (Exception ex)
            {
                return base.Failure(ex);
            }
        }
    }
}
