/*
 * Lists work-order transfer records from serial_transwo_log within a creation-time range,
 * optionally narrowed to given serial numbers, and returns them as Row objects through the base
 * template's generic Standard.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Report.MES.LP
{
    [Template("转工单记录表", "/report/mes/TransferWo")]
    public sealed partial class 转工单记录表 : TemplateBase
    {
        public override bool Available() => true;
        public override string Execute() => Standard();

        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));
        private static string Quote(string value) => value?.Replace("'", "''");
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            string where = string.Empty;
            // Without serials the time range is the only filter.
            if (!string.IsNullOrEmpty(condition.Serials))
            {
                var serials = Quote(condition.Serials).SplitValues();
                where =  " AND serial_nbr IN ('" + string.Join("','", serials) + "')";
            }
            // Begin and end are inserted as text with apostrophes doubled; both are part of every
            // query, begin inclusive and end exclusive.
            var sql =   "SELECT serial_nbr,original_ex_wo,new_ex_wo,create_date,username FROM serial_transwo_log" +
                        "\r\nWHERE create_date >= '" + Quote(condition.BeginTime) + "' AND create_date < '" + Quote(condition.EndTime) + "'  "+ where;
            using (var q = mesMain.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                // Fill builds the array from the query result; Row's properties carry the same
                // names as the selected columns.
                return SourceUtility.Fill<Row>(q);
            }
        }

        /// <summary>
        /// 条件。
        /// </summary>
        public sealed class Condition
        {
            //生产基地
            public string Profile { get; set; }
            //序列号
            public string Serials { get; set; }
            //条码时间
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
        }
        public class Row
        {
            //电池条码
            public string serial_nbr { get; set; }
            //原工单号
            public string original_ex_wo { get; set; }
           //新工单号
            public string new_ex_wo { get; set; }
            //转工单时间
            public string create_date { get; set; }
            //转工单人员
            public string username { get; set; }
            
        }
    }

}
