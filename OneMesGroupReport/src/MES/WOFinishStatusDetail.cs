/*
 * Drills down from one cell of the work-order summary: Condition.Field names the summary column,
 * and the matching SQL lists each serial behind that count with sale order, work order, a process
 * label, a visit time and its final grade. Execute runs through the shared Standard helper, whose
 * callback receives a database client. The callback picks one statement by Field, adds the single
 * work-order filter, runs it and fills Row. An unrecognised Field returns an empty array without
 * touching the database.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Data;
using static One.OneExtensions;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// 工单达成情况明细
    /// </summary>
    [Template("工单达成情况明细", null)]
    public sealed partial class 工单达成情况明细 : TemplateBase
    {

        public override bool Available() => true;

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The callback ignores its third argument; only the client and the condition reach the
        /// query builder.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        /// <summary>
        /// Doubles single quotes so the work order stays inside its SQL literal, e.g. a'b becomes
        /// a''b; null stays null.
        /// </summary>
        private static string Escape(string value) => value == null ? null : value.Replace("'", "''");

        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            // where targets alias a (wo_mfg) for the queries that start from wo_mfg; whereStr
            // targets as2 (assembly_status) for those that start from visit, EL or IV tables. Both
            // stay empty when no work order is given, leaving the chosen query unfiltered.
            var where = string.Empty;
            var whereStr = string.Empty;
            // WorkOrders is taken as one exact work order here and compared with =, not split into
            // a list.
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                where = " and a.workorder = '" + Escape(condition.WorkOrders) + "' ";
                whereStr = " and as2.workorder = '" + Escape(condition.WorkOrders) + "' ";
            }

            var sql = string.Empty;

            // Each case name is a column alias of the summary Row; a null Field falls to default,
            // since a string switch matches null only there.
            switch (condition.Field)
            {
                // Starts from wo_mfg and left-joins serials, so an order with no serials still
                // yields one row with a null serial; the time shown is the serial's create_date.
                case "smNumber":
                    sql = @"select a.sale_order, a.workorder, b.serial_nbr,
                            '生码' as process_name, b.create_date as visit_time, b.final_grade
                            from mes_main.dbo.wo_mfg a
                            left join mes_main.dbo.assembly_status b on a.workorder = b.workorder
                            where 1=1 " + where + @"
                            order by b.serial_nbr";
                    break;

                // Visits at M10 workstations. DISTINCT removes exact repeats only, so a serial
                // visiting at two different times appears twice. Style 120 renders the visit as
                // yyyy-mm-dd hh:mi:ss text. The WHERE on w keeps only visits whose station
                // matched.
                case "hjNumber":
                    sql = @"select distinct a.sale_order, a.workorder, t.serial_nbr,
                            '焊接' as process_name,
                            CONVERT(varchar(100), t.wks_visit_date, 120) as visit_time,
                            as2.final_grade
                            from mes_main.dbo.trace_workstation_visit t
                            left join mes_main.dbo.config_workstation w on t.wks_id = w.wks_id
                            left join mes_main.dbo.assembly_status as2 on t.serial_nbr = as2.serial_nbr
                            left join mes_main.dbo.wo_mfg a on as2.workorder = a.workorder
                            where w.process_code = 'M10' " + whereStr + @"
                            order by t.serial_nbr";

                    break;

                // Same visit query as hjNumber, for process code M15.
                case "dcNumber":
                    sql = @"select distinct a.sale_order, a.workorder, t.serial_nbr,
                            '叠层' as process_name,
                            CONVERT(varchar(100), t.wks_visit_date, 120) as visit_time,
                            as2.final_grade
                            from mes_main.dbo.trace_workstation_visit t
                            left join mes_main.dbo.config_workstation w on t.wks_id = w.wks_id
                            left join mes_main.dbo.assembly_status as2 on t.serial_nbr = as2.serial_nbr
                            left join mes_main.dbo.wo_mfg a on as2.workorder = a.workorder
                            where w.process_code = 'M15' " + whereStr + @"
                            order by t.serial_nbr";

                    break;
                // EL records for QEL or MEL; grouping by serial with MAX of the visit date gives
                // one row per serial carrying its latest EL time.
                case "qelNumber":
                    sql = @"select distinct a.sale_order, a.workorder, el.serial_nbr,
                            '前EL' as process_name,
                            CONVERT(varchar(100), MAX(el.wks_visit_date), 120) as visit_time,
                            as2.final_grade
                            from mes_level2_iface.dbo.el el
                            left join mes_main.dbo.assembly_status as2 on el.serial_nbr = as2.serial_nbr
                            left join mes_main.dbo.wo_mfg a on as2.workorder = a.workorder
                            where (el.process_code = 'QEL' or el.process_code = 'MEL') " + whereStr + @"
                            group by a.sale_order, a.workorder, el.serial_nbr, as2.final_grade
                            order by el.serial_nbr";

                    break;
                // Same visit query as hjNumber, for process code N30.
                case "cyNumber":
                    sql = @"select distinct a.sale_order, a.workorder, t.serial_nbr,
                            '层压' as process_name,
                            CONVERT(varchar(100), t.wks_visit_date, 120) as visit_time,
                            as2.final_grade
                            from mes_main.dbo.trace_workstation_visit t
                            left join mes_main.dbo.config_workstation w on t.wks_id = w.wks_id
                            left join mes_main.dbo.assembly_status as2 on t.serial_nbr = as2.serial_nbr
                            left join mes_main.dbo.wo_mfg a on as2.workorder = a.workorder
                            where w.process_code = 'N30' " + whereStr + @"
                            order by t.serial_nbr";

                    break;

                // Same visit query as hjNumber, for process code N40.
                case "cyhjNumber":
                    sql = @"select distinct a.sale_order, a.workorder, t.serial_nbr,
                            '层压后检验' as process_name,
                            CONVERT(varchar(100), t.wks_visit_date, 120) as visit_time,
                            as2.final_grade
                            from mes_main.dbo.trace_workstation_visit t
                            left join mes_main.dbo.config_workstation w on t.wks_id = w.wks_id
                            left join mes_main.dbo.assembly_status as2 on t.serial_nbr = as2.serial_nbr
                            left join mes_main.dbo.wo_mfg a on as2.workorder = a.workorder
                            where w.process_code = 'N40' " + whereStr + @"
                            order by t.serial_nbr";
                    break;

                // Same visit query as hjNumber, for process code M45.
                case "zkNumber":
                    sql = @"select distinct a.sale_order, a.workorder, t.serial_nbr,
                            '装框' as process_name,
                            CONVERT(varchar(100), t.wks_visit_date, 120) as visit_time,
                            as2.final_grade
                            from mes_main.dbo.trace_workstation_visit t
                            left join mes_main.dbo.config_workstation w on t.wks_id = w.wks_id
                            left join mes_main.dbo.assembly_status as2 on t.serial_nbr = as2.serial_nbr
                            left join mes_main.dbo.wo_mfg a on as2.workorder = a.workorder
                            where w.process_code = 'M45' " + whereStr + @"
                            order by t.serial_nbr";

                    break;

                // Every IV record qualifies, with no process filter; grouping by serial keeps one
                // row per serial with its latest IV time.
                case "ivCount":
                    sql = @"select distinct a.sale_order, a.workorder, iv.serial_nbr,
                            'IV' as process_name,
                            CONVERT(varchar(100), MAX(iv.wks_visit_date), 120) as visit_time,
                            as2.final_grade as final_grade
                            from mes_level2_iface.dbo.iv iv
                            left join mes_main.dbo.assembly_status as2 on iv.serial_nbr = as2.serial_nbr
                            left join mes_main.dbo.wo_mfg a on as2.workorder = a.workorder
                            where 1=1 " + whereStr + @"
                            group by a.sale_order, a.workorder, iv.serial_nbr, as2.final_grade
                            order by iv.serial_nbr";
                    break;

                // Same shape as qelNumber, limited to HEL records.
                case "helNumber":
                    sql = @"select distinct a.sale_order, a.workorder, el.serial_nbr,
                            '后EL' as process_name,
                            CONVERT(varchar(100), MAX(el.wks_visit_date), 120) as visit_time,
                            as2.final_grade
                            from mes_level2_iface.dbo.el el
                            left join mes_main.dbo.assembly_status as2 on el.serial_nbr = as2.serial_nbr
                            left join mes_main.dbo.wo_mfg a on as2.workorder = a.workorder
                            where el.process_code = 'HEL' " + whereStr + @"
                            group by a.sale_order, a.workorder, el.serial_nbr, as2.final_grade
                            order by el.serial_nbr";
                    break;
                // Visits at N60 or P100 workstations, otherwise the same as hjNumber.
                case "qjNumber":
                    sql = @"select distinct a.sale_order, a.workorder, t.serial_nbr,
                            '全检' as process_name,
                            CONVERT(varchar(100), t.wks_visit_date, 120) as visit_time,
                            as2.final_grade
                            from mes_main.dbo.trace_workstation_visit t
                            left join mes_main.dbo.config_workstation w on t.wks_id = w.wks_id
                            left join mes_main.dbo.assembly_status as2 on t.serial_nbr = as2.serial_nbr
                            left join mes_main.dbo.wo_mfg a on as2.workorder = a.workorder
                            where (w.process_code = 'N60' or w.process_code = 'P100') " + whereStr + @"
                            order by t.serial_nbr";

                    break;

                // Serials on a pallet that is either absent from pack_pallets or has status 2 or
                // below. Together with packqty, which takes status above 2, this splits palletised
                // serials by pallet status. The time shown is the serial's process_time.
                case "bzNumber":
                    sql = @"select a.sale_order, a.workorder, b.serial_nbr,
                            '包装' as process_name, b.process_time as visit_time, b.final_grade
                            from mes_main.dbo.wo_mfg a
                            left join mes_main.dbo.assembly_status b on a.workorder = b.workorder
                            left join mes_main.dbo.pack_pallets p on b.pallet_nbr = p.pallet_nbr
                            where b.pallet_nbr is not null and b.pallet_nbr != ''
                            and (p.pallet_nbr is null or p.pallet_status <= 2) " + where + @"
                            order by b.serial_nbr";
                    break;

                // Serials on pallets with status above 2, stamped with the pallet's pack_date; the
                // WHERE on p keeps only serials whose pallet row exists.
                case "packqty":
                    sql = @"select a.sale_order, a.workorder, b.serial_nbr,
                            '入库' as process_name, p.pack_date as visit_time, b.final_grade
                            from mes_main.dbo.wo_mfg a
                            left join mes_main.dbo.assembly_status b on a.workorder = b.workorder
                            left join mes_main.dbo.pack_pallets p on b.pallet_nbr = p.pallet_nbr
                            where p.pallet_status > 2 " + where + @"
                            order by b.serial_nbr";
                    break;

                // Serials whose serial_status is S, the same flag the summary counts as scrap,
                // timed by process_time.
                case "scrapNumber":
                    sql = @"select a.sale_order, a.workorder, b.serial_nbr,
                            '报废' as process_name, b.process_time as visit_time, b.final_grade
                            from mes_main.dbo.wo_mfg a
                            left join mes_main.dbo.assembly_status b on a.workorder = b.workorder
                            where b.serial_status = 'S' " + where + @"
                            order by b.serial_nbr";
                    break;

                default:
                    return new Row[0];
            }
            // A failed query throws One.SqlException; otherwise the aliases such as process_name
            // and visit_time fill the Row properties of the same name.
            using (var query = mesMain.Query(sql))
            {
                if (!query.Success) throw new One.SqlException(query);
                return query.Fill<Row>();
            }
        }


        #region Types
        /// <summary>
        /// 报表条件。
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }
            public string WorkOrders { get; set; }
            /// <summary>
            /// Must equal one summary column alias such as hjNumber; any other value yields no
            /// rows.
            /// </summary>
            public string Field { get; set; }
        }
        public class Row
        {
            public string factory_alias { get; set; }
            public string sale_order { get; set; }
            public string workorder { get; set; }
            public string serial_nbr { get; set; }
            public string process_name { get; set; }
            /// <summary>
            /// Text from CONVERT style 120 for the visit, EL and IV queries; the other queries pass
            /// a date column as it stands.
            /// </summary>
            public string visit_time { get; set; }
            public string final_grade { get; set; }
        }
        #endregion

    }
}
