/*
 * Reports which pallets went into which delivery batch. Execute reads the request from
 * Task.Condition and runs one SQL query against the WhDB source of each factory that has one. It
 * gathers the rows as CombinationData and saves them twice: as JSON and as an xlsx built by
 * GenerateXlsx. The query joins each batch detail row to its batch and its pallet, and numbers the
 * pallets inside a batch by creation time. A missing factory key or a null query result ends the
 * run with a message string instead of files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.XSSF.UserModel;

namespace One.MesGroup.Report;

[Template("拼柜信息查询")]
public class 拼柜信息查询:TemplateBase {

    /// <summary>
    /// Returns a message string when it stops early and null once both files are saved. Rows from
    /// all factories are appended to one list in factory order.
    /// </summary>
    public override string Execute() {
        var request = Apewer.Json.DeserializeObject<CombinationRequest>(Task.Condition);
        // Without a factory key there is nothing to query, so the run stops before any file is
        // written.
        if (string.IsNullOrEmpty(request.factorykey)) {
            return "请先选择厂区";
        }
        
        var factory_key = request.factorykey;
        // factorys may hold several factories. Each is queried on its own, and its alias is
        // written into the profile column so the rows can be told apart.
        var factorys = Poly.GetFactoryByKeyString(factory_key);
        var list = new List<CombinationData>();

        foreach (var f in factorys) {
            // The condition is rebuilt for each factory. Each fragment starts with " and" so it
            // can follow the fixed where clause of the query.
            var conditionStr = string.Empty;
            if (!string.IsNullOrEmpty(request.begintime)) {
                // Both bounds are inclusive and compare a._created with Stamp() of the parsed
                // date. Convert.ToDateTime throws on text it cannot parse.
                conditionStr += " and a._created  >= " + Convert.ToDateTime(request.begintime).Stamp() + " ";
            }
            if (!string.IsNullOrEmpty(request.endtime)) {
                conditionStr += " and a._created  <= " + Convert.ToDateTime(request.endtime).Stamp() + " ";
            }
            if (!string.IsNullOrEmpty(request.packNbr)) {
                // Multi-line input becomes an IN list. Quotes are doubled, then each newline
                // closes one literal and opens the next, so "P1\nP2" becomes in ('P1','P2').
                var packNbrs = request.packNbr.Replace("'", "''").Replace("\n", "','");
                conditionStr += " and a.pallet_nbr in ('" + packNbrs + "')  ";
            }
            if (!string.IsNullOrEmpty(request.order)) {
                // The work order is matched exactly and accepts a single value.
                conditionStr += " and b.workorder ='" + request.order.Replace("'", "''") + "'  ";
            }
            if (!string.IsNullOrEmpty(request.batchNo)) {
                // Batch numbers use the same newline-to-IN-list rule as pallet numbers.
                var batchNos = request.batchNo.Replace("'", "''").Replace("\n", "','");
                conditionStr += " and a.batch_no in ('" + batchNos + "')  ";
            }
            // row_number restarts at 1 for each a.batch_key and counts up by a._created, so seq is
            // a pallet's position in its batch: details created at t1<t2<t3 get 1, 2, 3. The
            // column names match the CombinationData property names.
            var sql = " select '" + f.Alias + "' profile, row_number() OVER(partition by a.batch_key ORDER BY a._created ) seq, " +
                "a.batch_no,a.pallet_nbr,b.workorder,b.power_grade,b.current_grade,b.final_grade,b.pallet_qty,a._created,c.status,c.customer  " + @"
                                             from wh_delivery_batch_detail a
                                             left join wh_delivery_batch c on a.batch_key = c._key
                                             left join wh_pack_pallets b on a.pallet_key=b._key
                                             where a._flag=1 and c._flag=1     " + conditionStr + "     ";

            // A factory without a WhDB entry is skipped and adds no rows.
            if (!f.WhDB.IsEmpty()) {
                using (var source = Poly.GetSource(f.WhDB).Connect()) {
                    var deliveryBatchList = source.Query<CombinationData>(sql);

                    // A null result returns at once, so no file is saved even when earlier
                    // factories already added rows.
                    if (deliveryBatchList.IsNull()) {
                        return "无数据";
                    }
                    // OrderBy is a stable sort, so the second call sets the final order by seq and
                    // keeps batch_no order among equal seq values: (B2,1),(B1,2),(B1,1) ends as
                    // (B1,1),(B2,1),(B1,2).
                    list.AddRange(deliveryBatchList.ToList().OrderBy(s => s.batch_no).OrderBy(s => s.seq));
                }
            }
        }

        var name = "【" + DateTime.Now.Lucid(true, false, false, false) + "】";
        // Only factories whose ParentKey is empty add their alias to the name.
        foreach (var f in factorys)
            if (!f.ParentKey.NotEmpty()) {
                name += "【" + f.Alias;
                name += "】";
            }

        if (request.order.NotEmpty()) {
            name += "【" + request.order + "】";
        }

        // The cut counts characters, so a long name can lose its closing 】.
        if (name.Length > 50) {
            name = name.Substring(0, 50);
        }
        // Both files come from the same list, so the JSON and the sheet hold the same rows in the
        // same order.
        SaveFile("拼柜信息查询.json", Apewer.Json.From(list, false, -1, false).ToString().Bytes());
        SaveFile("拼柜信息查询" + name + ".xlsx", GenerateXlsx(list));
        return null;
    }

    /// <summary>
    /// Builds an in-memory workbook with one sheet: a styled header row at row 0, then one row per
    /// item added through AddCells. It returns the serialized bytes.
    /// </summary>
    private byte[] GenerateXlsx(List<CombinationData> list) {
        // 创建workbook
        XSSFWorkbook workbook = new XSSFWorkbook();
        var cellStyle = workbook.CreateCellStyle();
        var headStyle = workbook.CreateCellStyle();
        // The fill color only shows because FillPattern is set to SolidForeground on the next
        // line.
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

        var sheet = workbook.CreateSheet("组件跟踪报表");
        // The header order must match the order of the values passed to AddCells below. Adding a
        // column means inserting into both arrays at the same position.
        var headers = new string[] { "序号","生产基地", "柜号", "托盘号", "工单号", "功率档", "电流档", "质量等级", "包装数量","拼柜顺序",
            "拼柜时间","柜号状态","发货客户" };

        var headerRow = sheet.CreateRow(0);
        for (var j = 0; j < headers.Length; j++) {
            var cell0 = headerRow.CreateCell(j);
            cell0.SetCellValue(headers[j]);
            cell0.CellStyle = headStyle;
        }
        var index = 0;
        foreach (var item in list) {
            // ++index numbers the data rows from 1. createLuid and status_des are the formatted
            // forms of _created and status.
            sheet.AddCells(new object[] { ++index, item.profile, item.batch_no, item.pallet_nbr,
                item.workorder,item.power_grade,item.current_grade,item.final_grade,item.pallet_qty,item.seq,
                item.createLuid,item.status_des,item.customer
                }, cellStyle);
        }
        return workbook.ToBytes();
    }
}

/// <summary>拼柜明细：wh_delivery_batch_detail 及其柜号、托盘的列，按 Execute 的查询取出。</summary>
public class CombinationData {
    public string profile { get; set; }
    /// <summary>
    /// Position within the batch, taken from row_number in the query.
    /// </summary>
    public long seq { get; set; }
    public string batch_no { get; set; }
    public string pallet_nbr { get; set; }
    public string workorder { get; set; }
    public string power_grade { get; set; }
    public string current_grade { get; set; }
    public string final_grade { get; set; }
    public string pallet_qty { get; set; }
    public long _created { get; set; }
    /// <summary>
    /// A raw stamp of 0 displays as an empty string; any other value is converted and formatted.
    /// </summary>
    public string createLuid { get { return _created == 0 ? "" : _created.DateTime().Lucid(true, true, true, false); } }
    public int status { get; set; }
    /// <summary>
    /// Status 1 shows as 未满 and 2 as 已满; any other value, including 0, shows empty.
    /// </summary>
    public string status_des { get { return status == 1 ? "未满" : status == 2 ? "已满" : ""; } }
    public string customer { get; set; }
}

/// <summary>
/// Filled from the JSON in Task.Condition. Only factorykey is required. packNbr and batchNo may
/// hold several values separated by newlines, and begintime and endtime must parse with
/// Convert.ToDateTime.
/// </summary>
public class CombinationRequest {
    public string factorykey { get; set; }
    public string begintime { get; set; }
    public string endtime { get; set; }
    public string packNbr { get; set; }
    public string order { get; set; }
    public string batchNo { get; set; }
}
