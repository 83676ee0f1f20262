/*
 * Lists serial label reprints for a base, with work order, print template, reason, PC and operator
 * nickname, filtered by work orders, serials and a creation-time range. The query's column aliases
 * match Row's property names so Fill can map them. Standard() passes the helper a profile selector
 * and a callback that runs the query on each database client.
 */
using System;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;

namespace One.MesGroup.Report.MES
{
    [Template("条码补打记录表", "/report/mes/SerialReprintLog")]
    public sealed partial class 条码补打记录表 : TemplateBase
    {
        public sealed class Condition
        {
            public string Profile { get; set; }

            public string WorkOrders { get; set; }

            public string Serials { get; set; }

            public string BeginTime { get; set; }

            public string EndTime { get; set; }
        }

        public class Row
        {
            public string factory_alias { get; set; }

            public string workOrder { get; set; }

            public string serialNbr { get; set; }

            public string PrintTemplate { get; set; }

            public string Reason { get; set; }

            public string pc_id { get; set; }

            public string nickname { get; set; }

            public string create_date { get; set; }
        }

        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        /// <summary>
        /// Each given filter appends an AND clause to a, which follows WHERE 1=1. With no filters,
        /// every reprint log row is returned.
        /// </summary>
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            string a = string.Empty;
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                // Values are escaped, split, and quoted individually; for example, the values W1
                // and W2 give IN ('W1','W2').
                a = a + " and b.workorder IN ('" + string.Join("','", Escape(condition.WorkOrders).SplitValues()) + "')";
            }

            if (!string.IsNullOrEmpty(condition.Serials))
            {
                a = a + " and a.serial_nbr in ('" + string.Join("','", Escape(condition.Serials).SplitValues()) + "')";
            }

            DateTime result;
            // A begin or end time that fails to parse adds no clause, so a mistyped date widens
            // the result instead of raising an error. Both bounds are inclusive.
            if (DateTime.TryParse(condition.BeginTime, out result))
            {
                a = a + " and a.create_date >= '" + result.Sql() + "'";
            }

            DateTime result2;
            if (DateTime.TryParse(condition.EndTime, out result2))
            {
                a = a + " and a.create_date <= '" + result2.Sql() + "'";
            }

            // The left joins keep reprints whose serial has no assembly_status row or whose
            // operator has no user record; those rows get null workOrder or nickname.
            string sql = "\r\n                select a.serial_nbr as serialNbr, b.workorder as workOrder, a.PrintTemplate, a.create_date, c.nickname, a.pc_id, a.Reason\r\n                from mes_main.dbo.assembly_Reprintlog a\r\n                left join mes_main.dbo.assembly_status b\r\n                on a.serial_nbr = b.serial_nbr\r\n                left join mes_auth.dbo.df_user c\r\n                on a.op_id = c.username\r\n                where 1=1  " + a + " ";
            using (IQuery query = mesMain.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                return query.Fill<Row>();
            }
        }

        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
