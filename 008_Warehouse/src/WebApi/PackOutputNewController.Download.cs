using Apewer;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using One;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    public partial class PackOutputNewController : BaseController
    {

        #region 包装查询

        /// <summary>
        /// 包装信息查询报表
        /// </summary>
        [HttpPost]
        [Route("DownloadPackOutReportGet")]
        public HttpResponseMessage DownloadPackOutReportGet(PackOutputNewModel model)
        {
            try
            {
                var xx = new HSSFWorkbook();
                var xt = xx.CreateSheet("包装信息查询报表");

                // 定义表格样式
                var jg = xx.CreateCellStyle();
                var jy = xx.CreateCellStyle();
                jy.FillForegroundColor = 57;
                jy.FillPattern = FillPattern.SolidForeground;
                HSSFFont wz = (HSSFFont)xx.CreateFont();
                //字体大小
                wz.FontHeightInPoints = 11;
                //字体类型
                wz.FontName = "Arial";
                //加粗
                wz.IsBold = true;
                // 设置表头单元格样式
                jy.SetFont(wz);
                jy.BorderTop = BorderStyle.Thin;
                jy.BorderBottom = BorderStyle.Thin;
                jy.BorderLeft = BorderStyle.Thin;
                jy.BorderRight = BorderStyle.Thin;
                jg.BorderTop = BorderStyle.Thin;
                jg.BorderBottom = BorderStyle.Thin;
                jg.BorderLeft = BorderStyle.Thin;
                jg.BorderRight = BorderStyle.Thin;
                jg.Alignment = jy.Alignment = HorizontalAlignment.Center;

                // 获取第1个sheet
                var sheet0 = null as ISheet;
                sheet0 = xx.GetSheetAt(0);


                var wb = null as IRow;
                var headerArr = new List<string>() { "组件序列号", "防伪码", "托盘号", "包装顺序", "工单号", "包装时间", "测试日期时间", "测试机台号", "功率档位", "电流档位", "外观等级", "EL等级", "最终等级", "VOC", "ISC", "Pmax", "VPM", "IPM", "FF", "RS", "RSH", "EFF", "Envtmp", "Tmod", "电池片批号", "电池片厂家", "单片功率", "电池片颜色", "电池片等级", "电池片类型", "电池片效率档", "托盘状态", "柜号", "订单号" };
                sheet0.SetColumnWidth(0, 20 * 256);
                for (var i = 1; i < headerArr.Count; i++)
                {

                    sheet0.SetColumnWidth(i, 20 * 250);
                }
                int rowIndex = sheet0.LastRowNum;
                wb = sheet0.CreateRow(rowIndex);
                for (var i = 0; i < headerArr.Count; i++)
                {
                    wb.CreateCell(i).SetCellValue(headerArr[i]);
                    wb.GetCell(i).CellStyle = jy;
                }
                var serial_nbrs = ""; //组件序列号
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    List<string> serial_nbrList = (model.SerialNum).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    serial_nbrs = string.Join("','", serial_nbrList);
                    serial_nbrs = "'" + serial_nbrs + "'";
                }

                var container_nbrs = ""; //柜号
                if (!string.IsNullOrEmpty(model.ContainerNum))
                {
                    List<string> container_nbrList = (model.ContainerNum).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    container_nbrs = string.Join("','", container_nbrList);
                    container_nbrs = "'" + container_nbrs + "'";
                }

                var pallet_nbrs = ""; //托盘号
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    List<string> pallet_nbrList = (model.PalletNum).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    pallet_nbrs = string.Join("','", pallet_nbrList);
                    pallet_nbrs = "'" + pallet_nbrs + "'";
                }
                var dataInfo = Pot.QueryInfo(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, serial_nbrs, container_nbrs, pallet_nbrs, model.Checkno, model.WorkOrder);

                foreach (var packOutputInfo in dataInfo.ToList())
                {
                    int RowIndex = sheet0.LastRowNum + 1;
                    wb = sheet0.CreateRow(RowIndex);
                    wb.CreateCell(0).SetCellValue(packOutputInfo.serial_nbr.ToString());
                    wb.GetCell(0).CellStyle = jg;
                    wb.CreateCell(1).SetCellValue(packOutputInfo.SecurityCode.ToString());
                    wb.GetCell(1).CellStyle = jg;
                    wb.CreateCell(2).SetCellValue(packOutputInfo.pallet_nbr.ToString());
                    wb.GetCell(2).CellStyle = jg;
                    wb.CreateCell(3).SetCellValue(packOutputInfo.pack_seq.ToString());
                    wb.GetCell(3).CellStyle = jg;
                    wb.CreateCell(4).SetCellValue(packOutputInfo.workorder.ToString());
                    wb.GetCell(4).CellStyle = jg;
                    wb.CreateCell(5).SetCellValue(packOutputInfo.pack_date.ToString());
                    wb.GetCell(5).CellStyle = jg;
                    wb.CreateCell(6).SetCellValue(packOutputInfo.wks_visit_date.ToString());
                    wb.GetCell(6).CellStyle = jg;
                    wb.CreateCell(7).SetCellValue(packOutputInfo.wks_id.ToString());
                    wb.GetCell(7).CellStyle = jg;
                    wb.CreateCell(8).SetCellValue(packOutputInfo.power_grade.ToString());
                    wb.GetCell(8).CellStyle = jg;
                    wb.CreateCell(9).SetCellValue(packOutputInfo.current_grade.ToString());
                    wb.GetCell(9).CellStyle = jg;
                    wb.CreateCell(10).SetCellValue(packOutputInfo.exterior_grade.ToString());
                    wb.GetCell(10).CellStyle = jg;
                    wb.CreateCell(11).SetCellValue(packOutputInfo.el_grade.ToString());
                    wb.GetCell(11).CellStyle = jg;
                    wb.CreateCell(12).SetCellValue(packOutputInfo.final_grade.ToString());
                    wb.GetCell(12).CellStyle = jg;
                    wb.CreateCell(13).SetCellValue(string.IsNullOrEmpty(packOutputInfo.voc.ToString()) ? 0 : double.Parse(packOutputInfo.voc.ToString()));
                    wb.GetCell(13).CellStyle = jg;
                    wb.CreateCell(14).SetCellValue(string.IsNullOrEmpty(packOutputInfo.isc.ToString()) ? 0 : double.Parse(packOutputInfo.isc.ToString()));
                    wb.GetCell(14).CellStyle = jg;
                    wb.CreateCell(15).SetCellValue(string.IsNullOrEmpty(packOutputInfo.pmax.ToString()) ? 0 : double.Parse(packOutputInfo.pmax.ToString()));
                    wb.GetCell(15).CellStyle = jg;
                    wb.CreateCell(16).SetCellValue(string.IsNullOrEmpty(packOutputInfo.vpm.ToString()) ? 0 : double.Parse(packOutputInfo.vpm.ToString()));
                    wb.GetCell(16).CellStyle = jg;
                    wb.CreateCell(17).SetCellValue(string.IsNullOrEmpty(packOutputInfo.ipm.ToString()) ? 0 : double.Parse(packOutputInfo.ipm.ToString()));
                    wb.GetCell(17).CellStyle = jg;
                    wb.CreateCell(18).SetCellValue(string.IsNullOrEmpty(packOutputInfo.ff.ToString()) ? 0 : double.Parse(packOutputInfo.ff.ToString()));
                    wb.GetCell(18).CellStyle = jg;
                    wb.CreateCell(19).SetCellValue(string.IsNullOrEmpty(packOutputInfo.rs.ToString()) ? 0 : double.Parse(packOutputInfo.rs.ToString()));
                    wb.GetCell(19).CellStyle = jg;
                    wb.CreateCell(20).SetCellValue(string.IsNullOrEmpty(packOutputInfo.rsh.ToString()) ? 0 : double.Parse(packOutputInfo.rsh.ToString()));
                    wb.GetCell(20).CellStyle = jg;
                    wb.CreateCell(21).SetCellValue(string.IsNullOrEmpty(packOutputInfo.eff.ToString()) ? 0 : double.Parse(packOutputInfo.eff.ToString()));
                    wb.GetCell(21).CellStyle = jg;
                    wb.CreateCell(22).SetCellValue(string.IsNullOrEmpty(packOutputInfo.env_temp.ToString()) ? 0 : double.Parse(packOutputInfo.env_temp.ToString()));
                    wb.GetCell(22).CellStyle = jg;
                    wb.CreateCell(23).SetCellValue(string.IsNullOrEmpty(packOutputInfo.tmod.ToString()) ? 0 : double.Parse(packOutputInfo.tmod.ToString()));
                    wb.GetCell(23).CellStyle = jg;
                    wb.CreateCell(24).SetCellValue(packOutputInfo.cell_lot.ToString());
                    wb.GetCell(24).CellStyle = jg;
                    wb.CreateCell(25).SetCellValue(packOutputInfo.cell_supplier.ToString());
                    wb.GetCell(25).CellStyle = jg;
                    wb.CreateCell(26).SetCellValue(packOutputInfo.cell_uop.ToString());
                    wb.GetCell(26).CellStyle = jg;
                    wb.CreateCell(27).SetCellValue(packOutputInfo.cell_color.ToString());
                    wb.GetCell(27).CellStyle = jg;
                    wb.CreateCell(28).SetCellValue(packOutputInfo.cell_grade.ToString());
                    wb.GetCell(28).CellStyle = jg;
                    wb.CreateCell(29).SetCellValue(packOutputInfo.cell_type.ToString());
                    wb.GetCell(29).CellStyle = jg;
                    wb.CreateCell(30).SetCellValue(packOutputInfo.cell_eff.ToString());
                    wb.GetCell(30).CellStyle = jg;
                    wb.CreateCell(31).SetCellValue(packOutputInfo.pallet_status_desc.ToString());
                    wb.GetCell(31).CellStyle = jg;
                    wb.CreateCell(32).SetCellValue(packOutputInfo.container_nbr.ToString());
                    wb.GetCell(32).CellStyle = jg;
                    wb.CreateCell(33).SetCellValue(packOutputInfo.sale_order.ToString());
                    wb.GetCell(33).CellStyle = jg;
                }
                MemoryStream ms = new MemoryStream();
                xx.Write(ms);
                ms.Flush();
                ms.Position = 0;
                HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                result.Content = new Apewer.AspNetBridge.StreamContent(ms);
                result.Content.Headers.ContentType = new Apewer.AspNetBridge.MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new Apewer.AspNetBridge.ContentDispositionHeaderValue("attachment")
                {
                    FileName = "包装信息查询报表.xls"
                };
                return result;
            }
            catch (Exception)
            {
            }
            return new Apewer.AspNetBridge.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
        }


        #endregion


    }
}
