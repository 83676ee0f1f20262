/*
 * Builds the final power test report as a legacy binary .xls workbook with NPOI and sends it back
 * as a file download. A single sheet gets a centred header row of 36 captions, then one row per
 * posted record, with the fields written in the same order as the captions. The workbook is saved
 * under a dated, randomly numbered name in a folder mapped from the site root. The saved file is
 * then read back and returned as bytes; any exception becomes a plain-text reply carrying the
 * exception text.
 */
using Apewer;
using Apewer.AspNetBridge;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using One.MesReport;

namespace Warehouse.WebApi.Tools
{
    /// <summary>
    /// excel控制器
    /// </summary>
    [RoutePrefix("api/download")]
    public class ExcelDownload : BaseController
    {
        /// <summary>
        /// 下载最终功率测试报表
        /// </summary>
        [HttpPost]
        [Route("DownloadFinalPowerTestReport")]
        public IHttpActionResult DownloadFinalPowerTestReport(DownloadFinalPowerTestReportModel model)
        {
            // Every step shares this try, so a failure anywhere, from a missing list to a file
            // write error, produces the text reply instead of a file.
            try
            {
                // HSSF writes the older Excel 97-2003 format, which matches the .xls extension
                // used for the saved file.
                HSSFWorkbook hssfWorkbook = new HSSFWorkbook();
                hssfWorkbook.CreateSheet("最终功率测试报表");
                // One style object is shared by every header and data cell. The .xls format caps
                // how many styles a workbook may hold, so a style per cell could run past that cap
                // on large exports.
                ICellStyle cellStyle_Center = hssfWorkbook.CreateCellStyle();
                cellStyle_Center.Alignment = HorizontalAlignment.Center;
                ISheet sheet0 = null;
                sheet0 = hssfWorkbook.GetSheetAt(0);
                IRow row0 = null;
                // The caption order fixes the column order. Each data field below is written to
                // the cell index of its caption, so adding or moving a caption means moving the
                // matching data cell too.
                List<string> titleName = new List<string> { "柜号", "托盘号", "包装顺序", "工单号", "订单号", "组件序列号", "测试日期时间", "测试机台号", "功率档位", "电流档位", "外观等级", "EL等级", "最终等级", "Pmax", "ISC", "VOC", "IPM", "VPM", "FF", "RS", "RSH", "EFF", "Envtmp", "Tmod", "电池片厂家", "单片功率", "电池片颜色", "电池片等级", "电池片类型", "电池片效率档", "托盘状态", "片源用量", "额定功率", "投入产出比", "晶体类型", "片源规格" };

                // Widths are in 1/256ths of a character: column 0 is 5120, about 20 characters,
                // and the loop sets columns 1 to 35 to 2560, about 10 characters each.
                sheet0.SetColumnWidth(0, 5120);
                for (int i = 1; i < titleName.Count; i++)
                {
                    sheet0.SetColumnWidth(i, 2560);
                }

                // On the newly created, empty sheet this index is 0, so the header lands in the
                // first row.
                int number = sheet0.LastRowNum;
                row0 = sheet0.CreateRow(number);
                for (int j = 0; j < titleName.Count; j++)
                {
                    row0.CreateCell(j).SetCellValue(titleName[j]);
                    row0.GetCell(j).CellStyle = cellStyle_Center;
                }
                // Each record is a row of the final power test query (QueryDataNewDH and its
                // profile variants), its fields written under their headers from cell 0 to cell 35;
                // the test date and time share one cell. A null DownloadDataList throws here and
                // ends up in the catch below.
                foreach (var item in model.DownloadDataList.ToList())
                {
                    // Each new row goes one below the current last row, so after the header at 0
                    // the records fill rows 1, 2, 3 and so on, in list order.
                    var num = sheet0.LastRowNum + 1;
                    row0 = sheet0.CreateRow(num);
                    row0.CreateCell(0).SetCellValue((string)item.ContainerNum);
                    row0.GetCell(0).CellStyle = cellStyle_Center;
                    row0.CreateCell(1).SetCellValue((string)item.PalletNum);
                    row0.GetCell(1).CellStyle = cellStyle_Center;
                    row0.CreateCell(2).SetCellValue((string)item.PackRank);
                    row0.GetCell(2).CellStyle = cellStyle_Center;
                    row0.CreateCell(3).SetCellValue((string)item.WorkOrder);
                    row0.GetCell(3).CellStyle = cellStyle_Center;
                    row0.CreateCell(4).SetCellValue((string)item.OrderNum);
                    row0.GetCell(4).CellStyle = cellStyle_Center;
                    row0.CreateCell(5).SetCellValue((string)item.SerialNum);
                    row0.GetCell(5).CellStyle = cellStyle_Center;
                    // Two fields are joined with a single space into the one date-and-time column.
                    row0.CreateCell(6).SetCellValue((string)item.TestTime + " " + (string)item.Time);
                    row0.GetCell(6).CellStyle = cellStyle_Center;
                    row0.CreateCell(7).SetCellValue((string)item.TestMachineNum);
                    row0.GetCell(7).CellStyle = cellStyle_Center;
                    row0.CreateCell(8).SetCellValue((string)item.PowerGrade);
                    row0.GetCell(8).CellStyle = cellStyle_Center;
                    row0.CreateCell(9).SetCellValue((string)item.CurrentGrade);
                    row0.GetCell(9).CellStyle = cellStyle_Center;
                    row0.CreateCell(10).SetCellValue((string)item.AppearanceGrade);
                    row0.GetCell(10).CellStyle = cellStyle_Center;
                    row0.CreateCell(11).SetCellValue((string)item.ElGrade);
                    row0.GetCell(11).CellStyle = cellStyle_Center;
                    row0.CreateCell(12).SetCellValue((string)item.FinalGrade);
                    row0.GetCell(12).CellStyle = cellStyle_Center;
                    row0.CreateCell(13).SetCellValue((string)item.Pmax);
                    row0.GetCell(13).CellStyle = cellStyle_Center;
                    row0.CreateCell(14).SetCellValue((string)item.ISC);
                    row0.GetCell(14).CellStyle = cellStyle_Center;
                    row0.CreateCell(15).SetCellValue((string)item.VOC);
                    row0.GetCell(15).CellStyle = cellStyle_Center;
                    row0.CreateCell(16).SetCellValue((string)item.IPM);
                    row0.GetCell(16).CellStyle = cellStyle_Center;
                    row0.CreateCell(17).SetCellValue((string)item.VPM);
                    row0.GetCell(17).CellStyle = cellStyle_Center;
                    row0.CreateCell(18).SetCellValue((string)item.FF);
                    row0.GetCell(18).CellStyle = cellStyle_Center;
                    row0.CreateCell(19).SetCellValue((string)item.RS);
                    row0.GetCell(19).CellStyle = cellStyle_Center;
                    row0.CreateCell(20).SetCellValue((string)item.RSH);
                    row0.GetCell(20).CellStyle = cellStyle_Center;
                    row0.CreateCell(21).SetCellValue((string)item.EFF);
                    row0.GetCell(21).CellStyle = cellStyle_Center;
                    row0.CreateCell(22).SetCellValue((string)item.Envtmp);
                    row0.GetCell(22).CellStyle = cellStyle_Center;
                    row0.CreateCell(23).SetCellValue((string)item.Tmod);
                    row0.GetCell(23).CellStyle = cellStyle_Center;
                    row0.CreateCell(24).SetCellValue((string)item.BatteryChipManufacturers);
                    row0.GetCell(24).CellStyle = cellStyle_Center;
                    row0.CreateCell(25).SetCellValue((string)item.SingleChipPower);
                    row0.GetCell(25).CellStyle = cellStyle_Center;
                    row0.CreateCell(26).SetCellValue((string)item.BatteryChipColor);
                    row0.GetCell(26).CellStyle = cellStyle_Center;
                    row0.CreateCell(27).SetCellValue((string)item.BatteryChipGrade);
                    row0.GetCell(27).CellStyle = cellStyle_Center;
                    row0.CreateCell(28).SetCellValue((string)item.BatteryChipType);
                    row0.GetCell(28).CellStyle = cellStyle_Center;
                    row0.CreateCell(29).SetCellValue((string)item.BatteryChipEfficiencyFile);
                    row0.GetCell(29).CellStyle = cellStyle_Center;
                    row0.CreateCell(30).SetCellValue((string)item.PalletStatus);
                    row0.GetCell(30).CellStyle = cellStyle_Center;
                    row0.CreateCell(31).SetCellValue((string)item.BatteryChipCount);
                    row0.GetCell(31).CellStyle = cellStyle_Center;
                    row0.CreateCell(32).SetCellValue((string)item.RatedPower);
                    row0.GetCell(32).CellStyle = cellStyle_Center;
                    row0.CreateCell(33).SetCellValue((string)item.ROI);
                    row0.GetCell(33).CellStyle = cellStyle_Center;
                    row0.CreateCell(34).SetCellValue((string)item.CrystalType);
                    row0.GetCell(34).CellStyle = cellStyle_Center;
                    row0.CreateCell(35).SetCellValue((string)item.BatteryChipSize);
                    row0.GetCell(35).CellStyle = cellStyle_Center;
                }

                // The file name combines today's date, the report caption and a number from 0 to
                // 99. For example, a draw of 42 gives the date followed by 最终功率测试报表42.xls.
                var now = DateTime.Now.ToString("yyyy-MM-dd");
                var num1 = new Random().Next(100);
                string localPath = MapPath($"~/最终功率测试报表/{now}最终功率测试报表{num1}.xls");
                // Both branches write the file the same way. The else branch first creates the
                // missing folder, so the FileStream constructor has a directory to write into.
                if (Directory.Exists(MapPath("~/最终功率测试报表")))
                {
                    // FileMode.Create replaces any existing file with the same name, so two
                    // exports on the same day that draw the same number overwrite each other.
                    FileStream fileStream1 = new FileStream(localPath, FileMode.Create);
                    hssfWorkbook.Write(fileStream1);
                    fileStream1.Close();
                }
                else
                {
                    // CreateDirectory also creates any missing parent folders under the mapped
                    // path.
                    Directory.CreateDirectory(MapPath("~/最终功率测试报表"));
                    FileStream stream1 = new FileStream(localPath, FileMode.Create);
                    hssfWorkbook.Write(stream1);
                    stream1.Close();
                }
                // The client's download name is the saved file's own name, date and number
                // included.
                string filename = Path.GetFileName(localPath);
                // The bytes come from the file just written rather than from the workbook in
                // memory, so the reply matches what was saved on disk.
                byte[] filedata = File.ReadAllBytes(localPath);
                // The generic octet-stream type marks the reply as a binary download, and the name
                // taken above is passed along with it.
                return Bytes(filedata, "application/octet-stream", filename);
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is what the caller receives in
                // place of the workbook.
                return Text(ex.ToString(), "text/plain");
            }
        }

    }
}
