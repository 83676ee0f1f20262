/*
 * Builds the flash-test list spreadsheet for a fixed set of profile names. Execute dispatches to
 * ExecuteJALVIRIO, which checks the selected profiles and resolves them to factories. For each
 * factory it opens that factory's MES database and runs one filtered IV query, and it concatenates
 * the rows in factory order. It then formats the fill factor as a percentage string and saves
 * every row to FlashList.xlsx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Report.MES
{
    [Template("FlashList", "/report/mes/flash-list")]
    public sealed class FlashList : TemplateBase<FlashList.Condition>
    {
        /// <summary>
        /// The three names listed here must stay in step with the switch in Execute. A profile
        /// accepted here but missing there makes Execute throw UnavailableException.
        /// </summary>
        public override bool Available()
        {
            switch (OneProgram.ProfileName)
            {
                case "测试":
                case "jalvirio":
                case "segtest":
                    return true;
            }
            return false;
        }

        public override void Execute(Condition condition)
        {
            switch (OneProgram.ProfileName)
            {
                case "测试":
                case "jalvirio":
                case "segtest":
                    ExecuteJALVIRIO(condition);
                    break;
                default:
                    throw new UnavailableException();
            }
        }

        public sealed class Condition
        {
            /// <summary>
            /// Profiles is required. Every other property is an optional filter, and leaving it
            /// null or empty drops that filter.
            /// </summary>
            [LangAttribute(300001, "生产基地")]
            [ConditionProfileAttribute]
            public string[] Profiles { get; set; }

            [LangAttribute(300066, "开始时间")]
            public DateTime? BeginTime { get; set; }

            [LangAttribute(300067, "结束时间")]
            public DateTime? EndTime { get; set; }

            [LangAttribute(300003, "工单号")]
            [ConditionOption("selectwos", "workorder", "workorder")]
            public string[] WorkOrders { get; set; }

            [LangAttribute(300741, "组件序列号")]
            public string[] Serials { get; set; }

            [LangAttribute(300742, "托盘号")]
            public string[] Pallets { get; set; }
        }

        #region JALVIRIO

        private void ExecuteJALVIRIO(FlashList.Condition condition)
        {
            // Both checks throw before any database is opened. The first catches no selection, and
            // the second catches selections that resolve to no factory.
            if (condition.Profiles.IsEmpty())
                throw new ArgumentException(Lang.First(300041, "未指定生产基地。"));

            var factories = SelectFactories(condition.Profiles);
            if (factories.IsEmpty())
                throw new ArgumentException(Lang.First(300042, "没有指定有效的生产基地。"));

            var rows = new List<RowJALVIRIO>();
            foreach (var item in factories)
            {
                // A factory whose database client comes back null is skipped without error. The
                // using block disposes each client before the next factory is queried.
                using (var mesMain = Poly.MesSubscribedDB(item.Key))
                {
                    if (mesMain == null)
                        continue;

                    var rows2 = ExecuteJALVIRIO(mesMain, condition);
                    rows.AddRange(rows2);
                }
            }

            // Only a positive ff is rewritten, rounded to six places with a percent sign, so
            // "78.12345678" becomes "78.123457%". Other values keep their fetched text.
            foreach (var item in rows)
            {
                var ff = item.ff.Double();
                if (ff > 0)
                    item.ff = Math.Round(ff, 6) + "%";
            }

            this.SaveFile(rows.ToArray(), "FlashList.xlsx");
        }

        private RowJALVIRIO[] ExecuteJALVIRIO(IDbClient mesMain, Condition condition)
        {
            var wheres = new List<string>();

            var serials = condition.Serials;
            // Each value has its single quotes doubled and is then quoted into an IN list, so O'1
            // becomes 'O''1'.
            if (serials.NotEmpty())
                wheres.Add($" m.serial_nbr in ('{serials.Map(s => Escape(s)).Join("', '")}') ");

            var bt = condition.BeginTime;
            // BeginTime is inclusive and EndTime is exclusive, so together they select the
            // half-open range [begin, end) on the IV visit date.
            if (bt != null)
                wheres.Add($" iv.wks_visit_date >= '{bt.Sql()}' ");

            var et = condition.EndTime;
            if (et != null)
                wheres.Add($" iv.wks_visit_date < '{et.Sql()}' ");

            var wos = condition.WorkOrders;
            if (wos.NotEmpty())
                wheres.Add($" m.workorder in ('{wos.Map(s => Escape(s)).Join("', '")}') ");

            var pallets = condition.Pallets.Distinct();
            // Each pallet matches as a substring through LIKE, and the pallet terms are ORed
            // together. The whole group is then ANDed with the other filters.
            if (pallets.NotEmpty())
                wheres.Add($" ( {pallets.Map(pn => $"m.pallet_nbr like '%{Escape(pn)}%'").Join(" or ")} ) ");

            /* Query with where */
            var w = wheres.IsEmpty() ? "" : "where " + wheres.Join(" and ");

            // The left join keeps IV records that have no assembly row. Such rows carry a null
            // pallet, so their sequence and pack-time columns show blank. Repeated tests of one
            // serial come out adjacent, in visit order.
            var commandText = $@"
select
    m.pallet_nbr, m.pack_seq, iv.serial_nbr, m.power_grade, m.pack_date,
    iv.pmax, iv.isc, iv.voc, iv.ipm, iv.vpm, iv.ff, iv.eff, iv.rsh, iv.rs, iv.temp
from mes_level2_iface.dbo.iv iv
left join mes_main.dbo.assembly_status m on iv.serial_nbr = m.serial_nbr
{w}
order by m.pallet_nbr, m.pack_seq, iv.wks_visit_date
";
            /* Fetch */
            RowJALVIRIO[] fetch = null;
            using (var query = mesMain.Query(commandText))
            {
                // A failed query throws, which ends the whole report, including any factories not
                // yet queried.
                if (!query.Success)
                    throw new SqlException(query);
                fetch = query.Fill<RowJALVIRIO>();
                fetch.Round(6);
            }
            return fetch;
        }

        /// <summary>
        /// Null passes through unchanged. Doubling the quotes keeps a value inside its SQL string
        /// literal.
        /// </summary>
        private static string Escape(string text)
        {
            if (text == null)
                return null;
            return text.Replace("'", "''");
        }

        /// <summary>
        /// Property names match the query's column names for Fill. Hidden raw fields feed computed
        /// display strings. ff is a string so that a percent sign can be appended.
        /// </summary>
        public class RowJALVIRIO
        {
            [LangAttribute("Pallet No.")]
            public string pallet_nbr { get; set; }
            [Hidden]
            public int pack_seq { get; set; }
            [LangAttribute("Seq")]
            [Width(90)]
            public string pack_seq_string { get { return pallet_nbr.IsEmpty() ? "" : pack_seq.ToString(); } }
            [LangAttribute("Serial No.")]
            public string serial_nbr { get; set; }
            [LangAttribute("FF")]
            [Width(90)]
            public string ff { get; set; }
            [LangAttribute("ISC")]
            public double isc { get; set; }
            [LangAttribute("VOC")]
            public double voc { get; set; }
            [LangAttribute("IPM")]
            public double ipm { get; set; }
            [LangAttribute("VPM")]
            public double vpm { get; set; }
            [LangAttribute("Pmax")]
            public double pmax { get; set; }
            [LangAttribute("EFF")]
            public double eff { get; set; }
            [LangAttribute("RSH")]
            public double rsh { get; set; }
            [LangAttribute("RS")]
            public double rs { get; set; }
            [LangAttribute("Temperature")]
            public double temp { get; set; }
            [LangAttribute("Power Grade")]
            public int power_grade { get; set; }
            [Hidden]
            public DateTime? pack_date { get; set; }
            [LangAttribute("Pack time")]
            [Width(180)]
            public string pack_date_string { get { return pallet_nbr.IsEmpty() ? "" : (pack_date == null ? "" : pack_date.Value.Lucid()); } }
        }

        #endregion
    }
}
