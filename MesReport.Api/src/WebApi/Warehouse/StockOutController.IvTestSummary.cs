/*
 * Builds an IV test summary table for a POST request and returns it as JSON, or a failure result
 * when no row was produced. Three lists come through DT. The gear list fixes one share column per
 * gear. Each summary item becomes one row. The group list supplies gear counts, matched to a row
 * by the text of its efficiency, line and supplier. A row holds fourteen fixed columns, then the
 * gear share columns in gear-list order, then the supplier column, which is always last. Any
 * exception, including a failed number parse, is returned as a failure rather than thrown.
 */
using Apewer.AspNetBridge;
using Apewer;
using System;
using System.Data;
using System.Linq;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.Warehouse
{
    public partial class StockOutController : BaseController
    {
        /// <summary>
        /// The model is not read here; it is only passed on to the two DT queries for summary and
        /// group rows.
        /// </summary>
        [HttpPost, Route("api/StockOut/GetIvTestSummary")]
        public IHttpActionResult GetIvTestSummary(IvTestSummaryModel model)
        {
            try
            {
                var gearList = DT.GetGearType();
                var dataList = DT.GetDataSummary(model);
                var groupTypeList = DT.GetDataGroupType(model);
                // The "-1" start value is never compared, because each summary item overwrites it
                // before its gear rows are scanned.
                string previousEffValue = "-1";
                string effValue = string.Empty;
                var previousLineId = "";
                var lineId = string.Empty;
                var previousSupplier = "";
                string supplier = string.Empty;
                bool first = false;
                var newTable = new DataTable();
                newTable.Columns.Add("产线");
                newTable.Columns.Add("数量");
                newTable.Columns.Add("效率");
                newTable.Columns.Add("电池功率");
                newTable.Columns.Add("Pmax");
                newTable.Columns.Add("FF");
                newTable.Columns.Add("Isc");
                newTable.Columns.Add("Voc");
                newTable.Columns.Add("Ipm");
                newTable.Columns.Add("Vpm");
                newTable.Columns.Add("TMOD");
                newTable.Columns.Add("EnvTemp");
                newTable.Columns.Add("理论功率");
                newTable.Columns.Add("平均封装损失");
                var chang = string.Empty;
                decimal l = 0;
                // Share columns get indexes from 14 on, so three gears take columns 14 to 16 and
                // the supplier column lands at 17.
                foreach (var item in gearList) {
                    newTable.Columns.Add(item.Gear + "占比");
                }
                newTable.Columns.Add("电池厂家");
                foreach (var item in dataList)
                {
                    // The cell quantity text is the divisor for theoretical power and also decides
                    // whether that power is computed at all.
                    chang = GetText(item.cell_qty);
                    DataRow dr = newTable.NewRow();
                    dr[0] = item.line_id;
                    dr[1] = item.num;
                    dr[2] = item.effvalue;
                    dr[3] = item.attr_value;
                    dr[4] = item.pmax;
                    dr[5] = item.ff;
                    dr[6] = item.isc;
                    dr[7] = item.voc;
                    dr[8] = item.ipm;
                    dr[9] = item.vpm;
                    dr[10] = item.temp;
                    dr[11] = item.env_temp;                    
                    // Theoretical power needs a cell count to divide by and a cell efficiency; without
                    // either (no cell lot traced or no efficiency on it), both derived columns hold "0".
                    if (!string.IsNullOrEmpty(chang) && !string.IsNullOrEmpty(GetText(item.effvalue)))
                    {
                        // Example: effvalue "24" and cell_qty "1" give 24 × 330.15 = 7923.6, then
                        // / 1 / 2 / 1000 = 3.9618. A cell_qty of "0" throws DivideByZeroException,
                        // and a non-numeric one throws FormatException; both end in the catch.
                        l = decimal.Parse(GetText(item.effvalue)) * 330.15M / decimal.Parse(chang) / 2 / 1000;
                        // Continuing the example, a pmax of "3.5" gives (3.9618 − 3.5) / 3.9618 ≈
                        // 0.117, stored as "0.12". An efficiency of 0 makes l zero, and that
                        // division throws.
                        dr[12] = l.ToString("0.00");
                        // The loss is (l - pmax) / l.
                        dr[13] = ((l - decimal.Parse(GetText(item.pmax))) / l).ToString("0.00");
                    }
                    else
                    {
                        dr[12] = "0";
                        dr[13] = "0";
                    }

                    // Each summary row starts from its own group (line, supplier and efficiency) and
                    // scans only that group's gear rows, so no share of another group reaches it.
                    previousEffValue = GetText(item.effvalue);
                    previousLineId = GetText(item.line_id);
                    previousSupplier = GetText(item.supplier_code);
                    // The filtered rows keep groupTypeList order, so the last of them in that
                    // order decides when the row is added. Its share is written after the row is
                    // already in the table.
                    var rowGroupList = groupTypeList.Where(g => GetText(g.effvalue) == previousEffValue && GetText(g.line_id) == previousLineId && GetText(g.supplier_code) == previousSupplier).ToList();
                    foreach (var item1 in rowGroupList)
                    {
                        supplier = GetText(item1.supplier_code);
                        effValue = GetText(item1.effvalue);
                        lineId = GetText(item1.line_id);
                        // Reference comparison with the group's last gear row, which adds the row, also
                        // when no gear of the group has a share column (gear 0: the power is in no gear
                        // of its work order); a row without gear rows never enters the loop, so it is
                        // then never added.
                        if (item1 == rowGroupList[rowGroupList.Count - 1])
                        {
                            // Once this add has run, the row is no longer Detached, so the guarded
                            // add in the column loop below does nothing more for this row.
                            if (dr.RowState == DataRowState.Detached)
                            {
                                dr[newTable.Columns.Count-1] = item.supplier_code;
                                newTable.Rows.Add(dr);
                            }
                            // The scan starts at index 10, so TMOD, EnvTemp and the two power
                            // columns are compared against the gear name as well. Unlike the other
                            // branch there is no break, so every column whose title matches is
                            // written.
                            for (int k = 10; k < newTable.Columns.Count; k++)
                            {
                                if (newTable.Columns[k].ToString() == GetText(item1.Gear) + "占比")
                                {
                                    // The share is stored as text, not as a computed ratio. For
                                    // example, GearCount 30 with GearCountAll 120 gives "30/120".
                                    dr[k] = item1.GearCount + "/" + item.GearCountAll;
                                    dr[newTable.Columns.Count - 1] = item.supplier_code;
                                    // The row is added only if it is not already in the table.
                                    if (dr.RowState == DataRowState.Detached)
                                        newTable.Rows.Add(dr);
                                }

                            }
                        }else
                        {
                            // Every gear row scanned is of the row's own group, so it matches the
                            // group the row starts from.
                            if ((effValue == previousEffValue || previousEffValue == "-1") && previousLineId == lineId && previousSupplier == supplier)
                            {
                                // Only the first column whose title matches this gear is filled
                                // before the loop breaks. Gear columns that no group row matches
                                // stay DBNull.
                                for (int k = 10; k < newTable.Columns.Count; k++)
                                {
                                    if (newTable.Columns[k].ToString() == GetText(item1.Gear) + "占比")
                                    {
                                        dr[k] = item1.GearCount + "/" + item.GearCountAll;
                                        break;
                                    }
                                }
                            }
                            else if (first)
                            {
                                for (int j = 10; j < newTable.Columns.Count; j++)
                                {
                                    if (newTable.Columns[j].ToString() == GetText(item1.Gear) + "占比")
                                    {
                                        dr[j] = item1.GearCount + "/" + item.GearCountAll;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                dr[newTable.Columns.Count - 1] = item.supplier_code;
                                newTable.Rows.Add(dr);
                                first = true;
                                break;
                            }
                            // These are the same group's texts again, so the next gear row of the
                            // group is compared against unchanged values.
                            previousEffValue = effValue;
                            previousLineId = lineId;
                            previousSupplier = supplier;
                        }                       
                    }
                }
                // Rows exist only for summary items with at least one gear row in their group. If
                // no item has one, the response is the failure message.
                if (newTable.Rows.Count > 0)
                    return Json(newTable);
                else
                    return Failure("暂无数据");
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
    }
}
