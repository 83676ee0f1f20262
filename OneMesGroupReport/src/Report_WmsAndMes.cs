/*
 * Builds a component tracking report per order by merging two sources for each factory. A MES
 * query on PolyDB gives packed quantities and order totals grouped by order, work order, spec and
 * grade. A warehouse query on RmDB gives stocked-in, combined, in-stock and delivered quantities
 * for the same grouping. Both result sets land in tempList. Execute then merges rows that share
 * factory, order, work order, spec, power grade and final grade into one MesPackInfo, and saves
 * the merged list as JSON and as an xlsx from GenerateXlsx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.Source;
using NPOI.XSSF.UserModel;

namespace One.MesGroup.Report;

[Template("组件跟踪报表")]
public class 组件跟踪报表 : TemplateBase {

    /// <summary>
    /// Returns a message string when no factory key is given or no rows were gathered, and null
    /// once both files are saved.
    /// </summary>
    public override string Execute() {
        var request = Apewer.Json.DeserializeObject<WhSarilRequestdata>(Task.Condition);
        if (string.IsNullOrEmpty(request.factorykey)) {
            return "请先选择厂区";
        }
            
        var factory_key = request.factorykey;
        var factorys = Poly.GetFactoryByKeyString(factory_key);
        var list = new List<MesPackInfo>();

        // tempList collects the raw rows from both databases across all factories; list receives
        // the merged result.
        var tempList = new List<MesPackInfo>();
        foreach (var f in factorys) {
            #region 子查询的条件
            // Three condition strings are needed because the same filter targets different
            // columns. MES uses b.wo_code and c.ord_code, while both warehouse branches read
            // b.workorder and b.ord_code from wh_pack_pallets.
            var MesConditionStr = string.Empty;
            var inspectConditionStr = string.Empty;
            var wmsConditionStr = string.Empty;
            if (!string.IsNullOrEmpty(request.wo)) {
                // wo and saleorder are each a single value, with quotes doubled, wrapped in an IN
                // list. No newline splitting is done here.
                MesConditionStr += " and b.wo_code in ('" + request.wo.Replace("'", "''") + "')";
                inspectConditionStr += " and b.workorder in ( '" + request.wo.Replace("'", "''") + "')";
                wmsConditionStr += " and b.workorder in ( '" + request.wo.Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(request.saleorder)) {
                MesConditionStr += " and c.ord_code in ('" + request.saleorder.Replace("'", "''") + "')";
                inspectConditionStr += " and b.ord_code in ( '" + request.saleorder.Replace("'", "''") + "') ";
                wmsConditionStr += " and b.ord_code in ( '" + request.saleorder.Replace("'", "''") + "') ";
            }
            if (!string.IsNullOrEmpty(request.begintime))
            {
                // MES filters a.end_dt with a text date in yyyy-MM-dd HH:mm:ss.fff form, while the
                // warehouse log filters a._created with Stamp(). wmsConditionStr gets no time
                // bound, so the stock and delivered counts cover all dates.
                MesConditionStr += " AND a.end_dt >= '" + Convert.ToDateTime(request.begintime).ToString("yyyy-MM-dd HH:mm:ss.fff")+"' ";
                inspectConditionStr += " and a._created >= " + Convert.ToDateTime(request.begintime).Stamp()+" ";
            }
            if (!string.IsNullOrEmpty(request.endtime))
            {
                MesConditionStr += " AND a.end_dt <= '" + Convert.ToDateTime(request.endtime).ToString("yyyy-MM-dd HH:mm:ss.fff") + "' ";
                inspectConditionStr += " and a._created <= " + Convert.ToDateTime(request.endtime).Stamp() + " ";
            }            
            #endregion
            

            // Sums a.qty into packCount for each order, work order, wo_oem, order total, spec and
            // grade pair. Because ord_total is part of the grouping, each row carries a single
            // order total.
            var mesSql = " select '" + f.Alias + "' profile, c.ord_code,b.wo_code,b.wo_oem ,c.ord_total,\r\n d.prd_spec,a.power_grade,a.final_grade,sum(a.qty) packCount\r\n" +
                @"from  pallet  a
left join workorder b on a.wo_code=b.wo_code
left join ord c on c.ord_code=b.wo_ord_code
left join product d on a.prd_code=d.prd_code
where 1=1 " + MesConditionStr + "  \r\nGROUP BY c.ord_code,b.wo_code,b.wo_oem ,c.ord_total,d.prd_spec,a.power_grade,a.final_grade ";
            
            // A factory without PolyDB adds no MES rows but can still add warehouse rows from
            // RmDB.
            if (f.PolyDB.NotEmpty()) {
                using (var source = Poly.GetSource(f.PolyDB).Connect()) {
                    using (var query = source.Query(mesSql)) {
                        var packs = query.Fill<MesPackInfo>();
                        tempList.Add(packs);
                    }
                }
            }

            // The inner union yields rows of grouping, label and num. The first branch sums
            // pallet_qty for logged 成品PDA入库 and 托盘拼柜 actions. The second labels live pallets with
            // status 9 as 发货数量 and status 2 as 库存数量. The outer SUM(CASE ...) turns each label into
            // its own column, so (WO1,成品PDA入库,50) and (WO1,库存数量,20) become one row with
            // warehousCount 50, stockCount 20 and zero elsewhere.
            var inspectSql = "select '" + f.Alias + "' profile, d.ord_code,d.wo_code,d.prd_spec,d.power_grade,d.final_grade,wo_oem\r\n" +
                            ",SUM(CASE  WHEN _action = '成品PDA入库' THEN d.num ELSE 0 END ) as warehousCount \r\n" +
                            ",SUM(CASE  WHEN _action = '托盘拼柜' THEN d.num ELSE 0 END ) as inspectCount \r\n" +
                            ",SUM(CASE  WHEN _action = '库存数量' THEN d.num ELSE 0 END ) as stockCount \r\n" +
                            ",SUM(CASE  WHEN _action = '发货数量' THEN d.num ELSE 0 END ) as deliverCount \r\n" +
                            "from " +
                            "(\r\n" 
                        + "select b.ord_code,b.workorder wo_code,b.mod_spec_value prd_spec,b.power_grade,b.final_grade," +
                        "b.customerdesc wo_oem,a._action,SUM(b.pallet_qty)num  from wh_model_log a\r\nleft join wh_pack_pallets b on a._head = b.pallet_nbr and b._flag=1\r\n" +
                            "where(_action = '成品PDA入库' or  _action = '托盘拼柜') and a._flag=1  " + inspectConditionStr + "\r\n" +
                            "GROUP BY b.ord_code,b.workorder,b.mod_spec_value,b.power_grade,b.final_grade,a._action,b.customerdesc\r\n" +
                            "\r\nUNION \r\n" +
                            "\r\nselect b.ord_code,b.workorder,b.mod_spec_value,b.power_grade,b.final_grade,b.customerdesc wo_oem,CASE b.status WHEN 9 THEN '发货数量' ELSE \t'库存数量' END\r\n" +
                            ",SUM(b.pallet_qty)num  from wh_pack_pallets b where" +
                            "  _flag=1 and (b.status=9 or b.status=2) " + wmsConditionStr + "\r\n" +
                            "GROUP BY b.ord_code,b.workorder,b.mod_spec_value,b.power_grade,b.final_grade,b.status,b.customerdesc\r\n" +
                            ") d  GROUP BY ord_code,wo_code,prd_spec,power_grade,final_grade,wo_oem";

            if (f.RmDB.NotEmpty()) {
                using (var source = Poly.GetSource(f.RmDB).Connect()) {
                    using (var query = source.Query(inspectSql)) {
                        var packs = query.Fill<MesPackInfo>();
                        tempList.Add(packs);
                    }
                }
            }
        }

        // Only an empty tempList stops the run. A factory with rows from just one database still
        // produces output.
        if (tempList.Count == 0) {
            return "无数据";
        }
        // Merging overwrites rather than sums: a matching row takes only those counts of the new
        // row that are above zero. A MES row with packCount 100 followed by a warehouse row with
        // warehousCount 80 and stockCount 30 gives one row of 100/80/30. wo_oem is not in the key,
        // so the first row's value stays.
        foreach (var li in tempList) {
            // String == treats two nulls as equal, so rows with a missing order or grade still
            // merge with each other.
            var item = list.Find(s => s.profile == li.profile && s.ord_code == li.ord_code && s.wo_code == li.wo_code
         && s.prd_spec == li.prd_spec && s.power_grade == li.power_grade && s.final_grade == li.final_grade);
            if (item != null) {
                if (li.ord_total > 0) {
                    item.ord_total = li.ord_total;
                }
                if (li.packCount > 0) {
                    item.packCount = li.packCount;
                }
                if (li.warehousCount > 0) {
                    item.warehousCount = li.warehousCount;
                }
                if (li.stockCount > 0) {
                    item.stockCount = li.stockCount;
                }
                if (li.inspectCount > 0) {
                    item.inspectCount = li.inspectCount;
                }
                if (li.deliverCount > 0) {
                    item.deliverCount = li.deliverCount;
                }
            }
            else {
                // The row object itself is added, so later matches update it in place.
                list.Add(li);
            }
        }
        // The name holds only the date range and the top-level factory aliases; the wo and
        // saleorder filters are not added to it.
        var name = "【" + Apewer.ClockUtility.DateTime(request.begintime).Lucid(true, false, false, false) + "-" + Apewer.ClockUtility.DateTime(request.endtime).Lucid(true, false, false, false) + "】";
        foreach (var f in factorys)
            if (!f.ParentKey.NotEmpty()) {
                name += "【" + f.Alias;
                name += "】";
            }

        if (name.Length > 50) {
            name = name.Substring(0, 50);
        }
        // The JSON holds the merged list, not the raw tempList rows.
        SaveFile("组件跟踪报表.json", Apewer.Json.From(list, false, -1, false).ToString().Bytes());
        SaveFile("组件跟踪报表" + name + ".xlsx", GenerateXlsx(list));
        return null;
    }

    /// <summary>
    /// Builds one sheet with a styled header row at row 0 and one AddCells row per merged item,
    /// then returns the workbook bytes.
    /// </summary>
    private byte[] GenerateXlsx(List<MesPackInfo> list) {
        // 创建workbook
        XSSFWorkbook workbook = new XSSFWorkbook();
        var cellStyle = workbook.CreateCellStyle();
        var headStyle = workbook.CreateCellStyle();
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
        // The headers line up one to one with the AddCells values below: 包装数 is packCount, 入库数
        // warehousCount, 库存数 stockCount, 监装数 inspectCount and 发货数 deliverCount.
        var headers = new string[] { "序号","生产基地", "销售订单号", "任务单号", "客户名", "订单数量", "规格型号", "功率", "最终等级", "\t包装数","入库数","库存数",
        "监装数","发货数" };

        var headerRow = sheet.CreateRow(0);
        for (var j = 0; j < headers.Length; j++) {
            var cell0 = headerRow.CreateCell(j);
            cell0.SetCellValue(headers[j]);
            cell0.CellStyle = headStyle;
        }
        var index = 0;
        foreach (var item in list) {
            sheet.AddCells(new object[] { ++index, item.profile, item.ord_code, item.wo_code, item.wo_oem, item.ord_total, item.prd_spec, item.power_grade, item.final_grade,
                item.packCount,item.warehousCount,item.stockCount,item.inspectCount,item.deliverCount
                }, cellStyle);
        }
        return workbook.ToBytes();
    }
}
#region 组件跟踪报表entities

[Serializable]
public class WhSarilRequestdata {
    public string factorykey { get; set; }
    public string begintime { get; set; }
    public string endtime { get; set; }

    public string wo { get; set; }

    public string saleorder { get; set; }
}
/// <summary>
/// One row shape serves both queries. MES rows fill ord_total and packCount, warehouse rows fill
/// the other four counts, and the merge in Execute joins them.
/// </summary>
[Serializable]
public class MesPackInfo {
    /// <summary>工厂简称</summary>
    public string profile { get; set; }

    public string ord_code { get; set; }

    public string wo_code { get; set; }

    public string wo_oem { get; set; }

    /// <summary>
    /// Only the MES query returns it, so rows that come only from the warehouse keep 0.
    /// </summary>
    public Int64 ord_total { get; set; }

    public string prd_spec { get; set; }

    public string power_grade { get; set; }

    public string final_grade { get; set; }

    /// <summary>
    /// Same name as the label column of the inner warehouse query; the outer select does not return
    /// that column.
    /// </summary>
    public string _action { get; set; }

    public Int64 packCount { get; set; }

    public Int64 warehousCount { get; set; }

    public Int64 stockCount { get; set; }

    /// <summary>
    /// Sum of the 托盘拼柜 log quantities.
    /// </summary>
    public Int64 inspectCount { get; set; }

    public Int64 deliverCount { get; set; }
}
#endregion
