/*
 * Builds a spreadsheet of process-step status per module serial for one work order.
 * Execute(Condition) validates the input, then runs the private Execute query on each factory of
 * the profile through its subscribed database and collects the rows. The rows from all factories
 * are saved to one xlsx named after the localized report title. A step shows PASS when the serial
 * has any visit at a workstation of that process code, alongside pallet, IV power and EL grades.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup.Poly;
using System;
using System.Linq;

namespace One.MesGroup.Report.MES {
    /// <summary>
    /// 工单组件过站状态
    /// </summary>
    [Template("工单组件过站状态", "/report/mes/execution-status-of-modules")]
    public class 工单组件过站状态 : TemplateBase<工单组件过站状态.Condition> {

        public sealed class Condition {

            [Lang(300001, "生产基地")]
            [ConditionProfile]
            public string Profile { get; set; }

            [Lang(300003, "工单号")]
            [ConditionOption("selectwos", "workorder", "workorder")]
            public string Workorder { get; set; }

        }

        public override void Execute(Condition condition) {
            // Missing inputs, and a profile with no matching factories, throw ArgumentException
            // with localized text, so no file is written.
            if (condition.Profile.IsEmpty()) throw new ArgumentException(Lang.First(300041, "未指定生产基地。"));
            if (condition.Workorder.IsEmpty()) throw new ArgumentException(Lang.First(300908, "未指定工单号。"));
            var factories = SelectFactories(condition.Profile);
            if (factories.IsEmpty()) throw new ArgumentException(Lang.First(300042, "没有指定有效的生产基地。"));

            var rows = new System.Collections.Generic.List<Row>();
            foreach (var i in factories) {
                using (var db = Poly.MesSubscribedDB(i.Key)) {
                    // A factory without a subscribed database is skipped, so the file may cover
                    // only some of the profile's factories; a using block over null is allowed in
                    // C#.
                    if (db == null) continue;
                    var rwos = Execute(db, condition.Workorder);
                    rows.AddRange(rwos);
                }
            }

            this.SaveFile(rows.ToArray(), $"{Lang.First(300909, "工单组件过站状态")}.xlsx");
        }

        /// <summary>
        /// A null client throws, while an empty work order returns an empty array without querying.
        /// </summary>
        private Row[] Execute(IDbClient subdb, string workorder) {
            if (subdb == null) throw new ArgumentNullException(nameof(subdb));
            if (workorder.IsEmpty())
                return new Row[0];
            // The inner query yields one row per serial and workstation visit, with PASS only in
            // the column whose process code matches. Taking max per serial collapses those rows,
            // so a serial visited at M10 and N30 ends with PASS in m10_pass and n30_pass and NULL
            // elsewhere. Pallets count only when pallet_status > 0, and max picks a single value
            // when several IV or EL records exist.
            var sql = @"
select
    x.serial_nbr,
    max(x.pallet_nbr) as pallet_nbr,
    max(x.m10_pass) as m10_pass,
    max(x.m15_pass) as m15_pass,
    max(x.n30_pass) as n30_pass,
    max(x.n40_pass) as n40_pass,
    max(x.m45_pass) as m45_pass,
    max(x.n50_pass) as n50_pass,
    max(x.n60_pass) as n60_pass,
    max(x.iv_pmax) as iv_pmax,
    max(x.qel_grade) as qel_grade,
    max(x.hel_grade) as hel_grade
from (
    select
        a.serial_nbr,
        p.pallet_nbr,
        case when w.process_code = 'M10' then 'PASS' end m10_pass,
        case when w.process_code = 'M15' then 'PASS' end m15_pass,
        case when w.process_code = 'N30' then 'PASS' end n30_pass,
        case when w.process_code = 'N40' then 'PASS' end n40_pass,
        case when w.process_code = 'M45' then 'PASS' end m45_pass,
        case when w.process_code = 'N50' then 'PASS' end n50_pass,
        case when w.process_code = 'N60' then 'PASS' end n60_pass,
        iv.iv_pmax,
        el.qel_grade,
        el.hel_grade
    from mes_main.dbo.assembly_status a
    left join mes_main.dbo.trace_workstation_visit v on a.serial_nbr = v.serial_nbr
    left join mes_main.dbo.config_workstation w on v.wks_id = w.wks_id
    left join mes_main.dbo.pack_pallets p on a.pallet_nbr = p.pallet_nbr and p.pallet_status > 0
    left join (
        select
            a.serial_nbr,
            case when iv.serial_nbr is not null then iv.pmax end iv_pmax
        from mes_main.dbo.assembly_status a
        left join mes_level2_iface.dbo.iv iv on a.serial_nbr = iv.serial_nbr
        where a.workorder = @workorder
    ) iv on a.serial_nbr = iv.serial_nbr
    left join (
        select
            a.serial_nbr,
            case when el.process_code = 'QEL' then el.el_grade end qel_grade,
            case when el.process_code = 'HEL' then el.el_grade end hel_grade
        from mes_main.dbo.assembly_status a
        left join mes_level2_iface.dbo.el el on a.serial_nbr = el.serial_nbr
        where a.workorder = @workorder
    ) el on el.serial_nbr = iv.serial_nbr
    where a.workorder = @workorder
) x
group by x.serial_nbr
order by x.serial_nbr
";
            // The anonymous object binds the @workorder parameter used three times in the SQL, so
            // the value is never concatenated into the text.
            return subdb.Query<Row>(sql, new {
                workorder
            });
        }

        /// <summary>
        /// Each property carries a Lang text id with Chinese text and a Width for its spreadsheet
        /// column.
        /// </summary>
        public class Row {

            [Lang(300741, "组件序列号")]
            [Width(200)]
            public string serial_nbr { get; set; }

            [Lang(300020, "焊接")]
            [Width(100)]
            public string m10_pass { get; set; }

            [Lang(300021, "叠层")]
            [Width(100)]
            public string m15_pass { get; set; }

            [Lang(300139, "前EL")]
            [Width(100)]
            public string qel_grade { get; set; }

            [Lang(300022, "层压")]
            [Width(100)]
            public string n30_pass { get; set; }

            [Lang(300023, "层压后检验")]
            [Width(100)]
            public string n40_pass { get; set; }

            [Lang(300024, "装框")]
            [Width(100)]
            public string m45_pass { get; set; }

            [Lang(300025, "清洗")]
            [Width(100)]
            public string n50_pass { get; set; }

            double pmax;

            [Lang("IV")]
            [Width(130)]
            public double iv_pmax {
                get { return pmax; }
                // Assignment rounds to six decimals using Math.Round's default to-even midpoint
                // rule, so 345.1234567 is stored as 345.123457.
                set { pmax = Math.Round(value, 6); }
            }

            [Lang(300141, "后EL")]
            [Width(100)]
            public string hel_grade { get; set; }

            [Lang(300026, "全检")]
            [Width(100)]
            public string n60_pass { get; set; }

            [Lang(300742, "托盘号")]
            [Width(200)]
            public string pallet_nbr { get; set; }

        }
    }
}
