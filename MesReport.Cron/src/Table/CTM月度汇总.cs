/*
 * Builds the monthly CTM report for one month. QueryAndSave reads the month's IV tests joined with
 * assembly and work-order data, keeps the last test per serial, and loads those serials' materials
 * and the supplier names. It groups modules by work order and power grade. For each group it
 * computes theory power from the cell lot's attributes through CellAttr, plus the average and
 * spread of Pmax and their ratio. It then deletes the month's existing rows in the report database
 * and inserts the new summaries, followed by their details. Both database clients live as long as
 * the instance and are released by Dispose, so use it inside a using block.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Table
{
    /// <summary>
    /// CTM 月度汇总：取一个月内每个组件的最后一次 IV 测试，按工单和功率档汇总，保存到 ctm_monthly（汇总）和 ctm_monthly_data（明细）。
    /// </summary>
    public class CTM月度汇总 : IDisposable
    {
        /// <summary>
        /// Both clients are opened when the instance is built and kept until Dispose; CellAttr
        /// reuses main for every group.
        /// </summary>
        private IDbClient main = OneSources.MesMain(true);
        private IDbClient report = OneSources.MesReport(true);

        public void Dispose()
        {
            RuntimeUtility.Dispose(main);
            RuntimeUtility.Dispose(report);
        }

        /// <summary>
        /// 统计并保存指定月份，已有的该月记录先被删除。返回错误信息，成功时返回 null。
        /// </summary>
        public string QueryAndSave(int year, int month)
        {
            // Half-open month range: begin is the first day of the month and end the first day of
            // the next, so December rolls over into January of the next year. A month outside 1 to
            // 12 makes the DateTime constructor throw.
            var begin = new DateTime(year, month, 1);
            var end = begin.AddMonths(1);

            // 每个组件在该月的所有 IV 测试，后面只保留最后一次。
            var sql = @"
select iv.serial_nbr, iv.wks_id, iv.wks_visit_date, iv.pmax, iv.voc, iv.isc, iv.vpm, iv.ipm, iv.ff, iv.rs, iv.rsh, iv.eff, iv.temp, iv.sun_ref,
    a.workorder, a.final_grade, a.power_grade, wo.sale_order, wo.product_code, wo.cell_qty
from mes_level2_iface.dbo.iv iv
inner join mes_main.dbo.assembly_status a on a.serial_nbr = iv.serial_nbr
left join mes_main.dbo.wo_mfg wo on wo.workorder = a.workorder
where iv.wks_visit_date >= @begin and iv.wks_visit_date < @end
order by iv.wks_visit_date";
            // Keyed by serial: rows arrive in ascending visit time, and each one overwrites the
            // entry for its serial, so the month's latest test wins.
            var tests = new Dictionary<string, ObjectSet>();
            using (var query = main.Query(sql, new Dictionary<string, object> { { "@begin", begin }, { "@end", end } }))
            {
                if (!query.Success) return query.Message;
                foreach (var row in query.ObjectSet()) tests[row["serial_nbr"] as string ?? ""] = row;
            }
            // Rows with a null serial were all stored under the empty key; removing it keeps them
            // out of the groups.
            tests.Remove("");

            // 组件的物料：供应商代码、物料编码和批次。
            var parts = new Dictionary<string, List<string[]>>();
            var suppliers = new Dictionary<string, string>();
            if (tests.Count > 0)
            {
                // Single quotes are doubled so each serial stays inside its literal in the IN list
                // built below.
                var serials = tests.Keys.Select(x => x.Replace("'", "''")).ToArray();
                var partSql = "select serial_nbr, part_type, supplier_code, part_nbr, lot_nbr from mes_main.dbo.trace_componnet_lot where part_type in ('GLASS', 'BKSHEET', 'HULIAN', 'EVA', 'CELL') and serial_nbr in ('" + string.Join("', '", serials) + "')";
                using (var query = main.Query(partSql))
                {
                    if (!query.Success) return query.Message;
                    // Each part is stored as part_type, supplier_code, part_nbr and lot_nbr; later
                    // code reads these by index 0 to 3.
                    for (var i = 0; i < query.Rows; i++)
                    {
                        var serial = query.Text(i, 0);
                        if (!parts.ContainsKey(serial)) parts.Add(serial, new List<string[]>());
                        parts[serial].Add(new[] { query.Text(i, 1), query.Text(i, 2), query.Text(i, 3), query.Text(i, 4) });
                    }
                }
                using (var query = main.Query("select supplier_code, descriptions from mes_level4_iface.dbo.master_supplier"))
                {
                    // Maps supplier code to description; a null code is stored under the empty
                    // key, and a later duplicate code overwrites an earlier one.
                    for (var i = 0; i < query.Rows; i++) suppliers[query.Text(i, 0) ?? ""] = query.Text(i, 1);
                }
            }

            var summaries = new List<CtmMonthly>();
            var details = new List<CtmMonthlyDetail>();
            // One group per work order and power grade. The newline separator keeps distinct pairs
            // apart: without it, work order A1 with grade 0 and work order A with grade 10 would
            // both give A10.
            foreach (var group in tests.Values.GroupBy(x => (x["workorder"] as string ?? "") + "\n" + (x["power_grade"] as string ?? "")))
            {
                var rows = group.ToArray();
                var first = rows[0];
                // Materials, sale order, product and cell quantity all come from the group's first
                // module only.
                var firstParts = parts.TryGetValue(first["serial_nbr"] as string, out var list) ? list : new List<string[]>();
                // 同一类物料取第一个，EVA 的第二种作为高透 EVA。
                var evas = firstParts.Where(x => x[0] == "EVA").ToArray();
                string[] Part(string type) => firstParts.FirstOrDefault(x => x[0] == type);
                // Returns the supplier's description when known, otherwise the raw supplier code;
                // returns null for a missing part or code.
                string Supplier(string[] part) => part == null || part[1] == null ? null : (suppliers.TryGetValue(part[1], out var name) ? name : part[1]);

                var cell = Part("CELL");
                var cellEff = CellAttr(cell, "cell_eff");
                var cellUop = CellAttr(cell, "cell_uop");
                var cellQty = NumberUtility.Double(first["cell_qty"]);
                var pmaxes = rows.Select(x => NumberUtility.Double(x["pmax"])).ToArray();
                var power = first["power_grade"] as string;
                var nominal = NumberUtility.Double(power);
                var average = pmaxes.Average();
                // Cell quantity is cut to an int before halving, so both 144 and 145 cells give
                // 72. With a per-cell value of 5.2 and 144 cells, theory power is 374.4.
                var theory = cellUop * ((int)cellQty / 2);

                // CTM is average Pmax over theory power, rounded to 4 places, and 0 when theory
                // power is 0: an average of 400 against 374.4 gives 1.0684. StandardDeviation
                // divides by the group size, so Pmax values 400 and 402 give 1.
                var summary = new CtmMonthly
                {
                    Year = year,
                    Month = month,
                    Date = begin.ToString("yyyy-MM"),
                    OrderCode = first["sale_order"] as string,
                    WoCode = first["workorder"] as string,
                    ModuleSpec = first["product_code"] as string,
                    GlassSupDesc = Supplier(Part("GLASS")),
                    GlassSpec = Part("GLASS")?[2],
                    BackSupDesc = Supplier(Part("BKSHEET")),
                    BackSpec = Part("BKSHEET")?[2],
                    HulianSupDesc = Supplier(Part("HULIAN")),
                    HulianSpec = Part("HULIAN")?[2],
                    EvaSupDesc = Supplier(evas.FirstOrDefault()),
                    EvaSpec = evas.FirstOrDefault()?[2],
                    HignEvaSupDesc = Supplier(evas.Skip(1).FirstOrDefault()),
                    HignEvaSpec = evas.Skip(1).FirstOrDefault()?[2],
                    CellSupDesc = Supplier(cell),
                    CellSpec = cell?[2],
                    CellEff = cellEff,
                    CellUop = cellUop,
                    TheoryPower = theory,
                    AvgFRPower = Math.Round(average, 4),
                    Power = power,
                    StandardCount = pmaxes.Count(x => x >= nominal),
                    LowPowerCount = pmaxes.Count(x => x < nominal),
                    CTM = theory > 0 ? Math.Round(average / theory, 4) : 0,
                    StandardDeviation = Math.Round(Math.Sqrt(pmaxes.Average(x => (x - average) * (x - average))), 4),
                };
                // Runs before the details copy summary.Key into their ParentKey.
                summary.ResetKey();
                summaries.Add(summary);

                foreach (var row in rows)
                {
                    details.Add(new CtmMonthlyDetail
                    {
                        ParentKey = summary.Key,
                        SerialNbr = row["serial_nbr"] as string,
                        IvWksId = row["wks_id"] as string,
                        IvLucid = row["wks_visit_date"] is DateTime visit ? visit.Lucid() : null,
                        FinalGrade = row["final_grade"] as string,
                        Power = row["power_grade"] as string,
                        Voc = NumberUtility.Double(row["voc"]),
                        Isc = NumberUtility.Double(row["isc"]),
                        Pmax = NumberUtility.Double(row["pmax"]),
                        Vpm = NumberUtility.Double(row["vpm"]),
                        Ipm = NumberUtility.Double(row["ipm"]),
                        Ff = NumberUtility.Double(row["ff"]),
                        Rs = NumberUtility.Double(row["rs"]),
                        Rsh = NumberUtility.Double(row["rsh"]),
                        Eff = NumberUtility.Double(row["eff"]),
                        Tmod = NumberUtility.Double(row["temp"]),
                        SunRef = NumberUtility.Double(row["sun_ref"]),
                    });
                }
            }

            // 重新统计时替换该月已有的记录。
            var parameters = new Dictionary<string, object> { { "@year", year }, { "@month", month } };
            // Details are deleted first because they are found through their parent summaries;
            // deleting the summaries first would leave this subquery with nothing to match.
            var deleteDetails = report.Execute("delete from ctm_monthly_data where ParentKey in (select _key from ctm_monthly where _year = @year and _month = @month)", parameters);
            if (!deleteDetails.Success) return deleteDetails.Message;
            var deleteSummaries = report.Execute("delete from ctm_monthly where _year = @year and _month = @month", parameters);
            if (!deleteSummaries.Success) return deleteSummaries.Message;
            // Inserts run one at a time. The first error returns at once, leaving the month's old
            // rows deleted and only the rows inserted so far.
            foreach (var summary in summaries)
            {
                var error = report.Insert(summary);
                if (error.NotEmpty()) return error;
            }
            foreach (var detail in details)
            {
                var error = report.Insert(detail);
                if (error.NotEmpty()) return error;
            }
            return null;
        }

        /// <summary>电池片批次的属性值（效率、单片功率），没有时为 0。</summary>
        private double CellAttr(string[] cell, string attrCode)
        {
            // No cell part, or no lot number, gives 0, which in turn makes TheoryPower and CTM 0.
            // Only the first returned value is used.
            if (cell == null || cell[3] == null) return 0;
            var sql = "select attr_value from mes_main.dbo.config_mat_cell_attr where lot_nbr = @lot and part_nbr = @part and attr_code = @attr";
            var parameters = new Dictionary<string, object> { { "@lot", cell[3] }, { "@part", cell[2] }, { "@attr", attrCode } };
            using (var query = main.Query(sql, parameters))
            {
                return query.Rows > 0 ? NumberUtility.Double(query.Value(0, 0)) : 0;
            }
        }
    }
}
