/*
 * Lists pallets returned to stock. Execute queries wh_back_log through each factory's WhDB source
 * and joins each log to its active pallet record, collecting the rows as PackBackLog. The rows of
 * all factories are combined and then written as a JSON file and as an xlsx built by GenerateXlsx.
 * The optional filters are a time range on the return stamp and a substring match on the pallet
 * number. Messages, the sheet name, the file name prefix and the headers all go through
 * Lang.First, with a numeric key and the Chinese text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.XSSF.UserModel;

namespace One.MesGroup.Report;

[Template("托盘退库报表")]
public class 托盘退库报表 : TemplateBase {

    /// <summary>
    /// Returns a message string when no factory key is given or nothing was found, and null once
    /// both files are saved.
    /// </summary>
    public override string Execute() {

        var request = Apewer.Json.DeserializeObject<WhPalletDetailRequest>(Task.Condition);
        if(string.IsNullOrEmpty(request.factorykey)) {
            return Lang.First(300034, "请选择生产基地");
        }
            
        var factory_key = request.factorykey;
        var factorys = Poly.GetFactoryByKeyString(factory_key);
        var logs = new List<PackBackLog>();

        foreach (var f in factorys) {
            var conditionStr = string.Empty;
            if(!string.IsNullOrEmpty(request.begintime)) {
                // The time bounds compare bl.back_stamp with Stamp() of the parsed date and are
                // inclusive at both ends.
                conditionStr += " and bl.back_stamp >= " + Convert.ToDateTime(request.begintime).Stamp() + " ";
            }
            if(!string.IsNullOrEmpty(request.endtime)) {
                conditionStr += " and bl.back_stamp <= " + Convert.ToDateTime(request.endtime).Stamp() + " ";
            }
            if(!string.IsNullOrEmpty(request.packNbr)) {
                // A single value matched anywhere inside palletno, so "A1" finds "XA1Y". Any % or
                // _ typed by the user keeps its LIKE meaning.
                conditionStr += " and bl.palletno like '%" + request.packNbr.Replace("'", "''") + "%'  ";
            }

            // p._flag = 1 sits in the join, not in the where clause, so a back log whose pallet is
            // missing or flagged off still appears with empty pallet columns. "where 1=1" lets
            // every filter start with " and".
            var sql = " select '" + f.Alias + "' profile, bl.back_stamp," +
                " bl.remark, bl.palletno,bl.location_name,p.power_grade,p.current_grade,p.final_grade,p.pallet_qty,p.mod_spec_value," +
                " p.workorder,p.customerdesc,p.family_code,p.product_desc " +
                @"
                                         from wh_back_log bl
                                         left join wh_pack_pallets p on p._key = bl.pallet_key and p._flag = 1  
                                         where  1=1    " + conditionStr + "     ";
            
            // A factory without a WhDB entry adds no rows and raises no message.
            if (!f.WhDB.IsEmpty()) {
                using (var source = Poly.GetSource(f.WhDB).Connect()) {
                    // Sorting happens per factory before appending. The final list is therefore
                    // grouped in factory order, with each group newest first.
                    logs.AddRange(source.Query<PackBackLog>(sql).ToList().OrderByDescending(s => s.back_stamp));
                }
            }
        }

        // The empty check runs after all factories, so a factory without rows does not stop the
        // others.
        if (logs.Count == 0)
            return Lang.First(300035, "没有数据");

        // The name holds the begin and end dates of the request, then the top-level factory
        // aliases and the pallet filter text. It is cut to 50 characters below.
        var name = "【" + Apewer.ClockUtility.DateTime(request.begintime).Lucid(true, false, false, false)+"-" + Apewer.ClockUtility.DateTime(request.endtime).Lucid(true, false, false, false) + "】";
        foreach (var f in factorys)
            if (!f.ParentKey.NotEmpty()) {
                name += "【" + f.Alias;
                name += "】";
            }

        if (request.packNbr.NotEmpty()) {
            name += "【" + request.packNbr + "】";
        }

        if (name.Length > 50) {
            name = name.Substring(0, 50);
        }
        // The JSON and the sheet are built from the same list, in the same order.
        SaveFile("托盘退库报表.json", Apewer.Json.From(logs, false, -1, false).ToString().Bytes());
        // The xlsx name and the sheet name share Lang key 300177, so they change together.
        SaveFile(Lang.First(300177, "托盘退库报表") + name + ".xlsx", GenerateXlsx(logs));
        return null;
    }

    /// <summary>
    /// Builds one sheet with a styled header row at row 0 and one AddCells row per log, then
    /// returns the workbook bytes.
    /// </summary>
    private byte[] GenerateXlsx(List<PackBackLog> list) {
        // 创建workbook
        XSSFWorkbook workbook = new XSSFWorkbook();
        var cellStyle = workbook.CreateCellStyle();
        var headStyle = workbook.CreateCellStyle();
        // The fill color shows only together with the SolidForeground pattern set next.
        headStyle.FillForegroundColor = 57;
        headStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
        var font = (XSSFFont)workbook.CreateFont();
        font.FontHeightInPoints = 11;
        font.IsBold = true;
        headStyle.SetFont(font);
        headStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
        headStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
        headStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
        headStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
        cellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
        cellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
        cellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
        cellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

        cellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
        headStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

        var sheet = workbook.CreateSheet(Lang.First(300177, "托盘退库报表"));
        // Fourteen headers, in the same order as the values passed to AddCells. Both arrays must
        // change together.
        var headers = new string[] { Lang.First(300008, "序号"), Lang.First(300001, "生产基地"), Lang.First(300170, "退库时间"), Lang.First(300171, "退库原因"),
                                    Lang.First(300069, "托盘号"), Lang.First(300153, "功率档位"), Lang.First(300154, "电流档位"), Lang.First(300076, "最终等级"),
                                    Lang.First(300172, "数量(单托块数)"), Lang.First(300173, "规格型号"),Lang.First(300003, "工单号"),Lang.First(300174, "客户名称"),
                                    Lang.First(300175, "产品系列"),Lang.First(300176, "产品名称")};

        var headerRow = sheet.CreateRow(0);
        for (var j = 0; j < headers.Length; j++) {
            var cell0 = headerRow.CreateCell(j);
            cell0.SetCellValue(headers[j]);
            cell0.CellStyle = headStyle;
        }
        var index = 0;
        foreach (var item in list) {
            // index counts rows from 1, and back_time is the formatted back_stamp.
            sheet.AddCells(new object[] { ++index, item.profile, item.back_time, item.remark, item.palletno,
                item.power_grade, item.current_grade, item.final_grade, item.pallet_qty, item.mod_spec_value,
                item.workorder, item.customerdesc, item.family_code, item.product_desc
                }, cellStyle);

        }
        return workbook.ToBytes();
    }
}

/// <summary>托盘退库记录：wh_back_log 及其托盘（wh_pack_pallets）的列，按 Execute 的查询取出。</summary>
public class PackBackLog {
    public string profile { get; set; }
    public long back_stamp { get; set; }
    /// <summary>
    /// A back_stamp of 0 shows as an empty string.
    /// </summary>
    public string back_time { get { return back_stamp == 0 ? "" : back_stamp.DateTime().Lucid(true, true, true, false); } }
    public string remark { get; set; }
    public string palletno { get; set; }
    public string power_grade { get; set; }
    public string current_grade { get; set; }
    public string final_grade { get; set; }
    public string pallet_qty { get; set; }
    public string mod_spec_value { get; set; }
    public string workorder { get; set; }
    public string customerdesc { get; set; }
    public string family_code { get; set; }
    public string product_desc { get; set; }
}
