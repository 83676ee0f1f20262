/*
 * Exports the bill-of-materials view of one work order as JSON. Execute reads the task's
 * condition, checks it and resolves the first factory of the profile. It runs the SQL from
 * GenerateSqlForQuery on that factory's subscribed database and saves every row to data.json with
 * each value as text. Input problems come back as a returned message string, and success returns
 * null after the file is saved.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using System;

namespace One.MesGroup.Report.MES {
    /// <summary>
    /// 工单管理
    /// </summary>
    [Template("工单管理", null)]
    public class 工单管理 : TemplateBase {

        public override string Execute() {
            // The condition is parsed from the task's JSON text; each required field below returns
            // a message string instead of throwing, so the caller receives the reason as the
            // result.
            var condition = Json.From(Task.Condition).Object<Condition>(true, null, false);
            if (condition == null) return "未指定查询条件。";
            if (condition.Profile.IsEmpty()) return "未指定生产基地。";
            if (condition.AreaCode.IsEmpty()) return "未指定车间。";
            if (condition.WorkOrder.IsEmpty()) return "未指定工单号。";

            // Only the first factory matched by the profile is used, and its boolean conversion
            // decides whether it is valid.
            var factory = SelectFactories(condition.Profile).First();
            if (!factory) return "指定的生产基地无效。";

            var table = Json.NewArray();

            using (var db = Poly.MesSubscribedDB(factory.Key)) {
                var sql = GenerateSqlForQuery(condition.WorkOrder);
                using (var query = db.Query(sql)) {
                    if (!query.Success) throw new SqlException(query, sql);
                    // An empty result means the work order has no wo_mfg row in this factory, and
                    // this is reported as a message rather than as an empty file.
                    if (query.Rows < 1) return $"工单号【{condition.WorkOrder}】不存在。";
                    foreach (var i in query.ObjectSet()) {
                        // The pairs are copied to an array first, so the loop walks a fixed
                        // snapshot while i[name] is being overwritten.
                        var key = System.Linq.Enumerable.ToArray(i.Origin());
                        for (int x = 0; x < key.Length; x++) {
                            var name = key[x].Key;
                            var value = key[x].Value;
                            // Non-string values become text: a DateTime goes through Sql() and
                            // anything else through ToString(); nulls and strings stay as they
                            // are.
                            if (value.NotNull()) {
                                var type = value.GetType();
                                if (!type.Equals(typeof(string))) {
                                    if (type.Equals(typeof(DateTime))) {
                                        i[name] = ((DateTime)value).Sql();
                                    } else {
                                        i[name] = value.ToString();
                                    }
                                }
                            }
                        }
                        var json = Json.NewObject();
                        foreach (var pair in i.Origin()) {
                            // After the conversion each value is a string or null, and null is
                            // written as an empty string, so every JSON property is text.
                            json.SetProperty(pair.Key, pair.Value as string ?? "");
                        }
                        table.AddItem(json);
                    }
                }
            }
            SaveFile("data.json", table.ToString().Bytes(), false);
            return default;


        }

        /// <summary>
        /// Builds the query with the work order embedded as a literal, which is why any value that
        /// SourceUtility.Escape would change is rejected. The batch_summary CTE totals used_qty per
        /// work order and part, so if part P has batches with 3 and 5 used, TotalUsage for P is 8.
        /// Parts with no batches get 0 through COALESCE, and the left joins keep one row per BOM
        /// line even when customer or part descriptions are missing.
        /// </summary>
        public string GenerateSqlForQuery(string workorder) {
            if (workorder.IsEmpty()) throw new ArgumentNullException(nameof(workorder));
            if (SourceUtility.Escape(workorder) != workorder) throw new ArgumentException("工单号中含有无效字符。");
            return @"
WITH batch_summary AS (
    SELECT 
        workorder,
        part_nbr,
        SUM(used_qty) AS total_used_qty
    FROM mes_main.dbo.batches_OriginBatches
    WHERE workorder = '" + workorder + @"'
    GROUP BY workorder, part_nbr
)
SELECT 
    a.workorder as WO,
    b.descriptions as Customer,
    a.plan_qty as PlannedQTY,
    a.plan_date as PlanStartDate,
    a.finish_time as PlannedEndDate,
    c.part_type_desc as Material,
    c.bom_part_nbr as MaterialCode,
    d.descriptions AS MaterialDescription,
    c.uom as Uom,
    c.serial_requirement AS UnitUsage,
    c.lost_ratio AS LossRate,
    COALESCE(bs.total_used_qty, 0) AS TotalUsage
FROM mes_main.dbo.wo_mfg a 
LEFT JOIN mes_level4_iface.dbo.master_supplier b 
    ON a.OEMcustomer = b.supplier_code
LEFT JOIN mes_main.dbo.config_bom_mfg c 
    ON a.workorder = c.workorder
LEFT JOIN mes_level4_iface.dbo.master_part d 
    ON c.bom_part_nbr = d.bom_part_nbr
LEFT JOIN batch_summary bs 
    ON bs.workorder = a.workorder 
    AND bs.part_nbr = c.bom_part_nbr
WHERE a.workorder = '" + workorder + @"'";
        }

        /// <summary>
        /// 参数。
        /// </summary>
        public sealed class Condition {

            /// <summary>
            /// 生产基地。
            /// </summary>
            public string Profile { get; set; }

            /// <summary>
            /// 车间。
            /// </summary>
            public string AreaCode { get; set; }

            /// <summary>
            /// 工单号。
            /// </summary>
            public string WorkOrder { get; set; }

        }

    }

}
