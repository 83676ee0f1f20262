/*
 * Produces the work-order quantity-change report. Execute hands the inherited Standard helper the
 * profile as its key and a callback that receives a database client. The callback builds a
 * filtered query over the dosage log table and maps the rows, newest first, to Row.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    /// <summary>
	/// 工单加量记录
	/// </summary>
    [Template("工单加量记录", "/report/mes/woNumberHistory")]
    public sealed partial class 工单加量记录 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The lambda picks Condition.Profile as the key for the inherited helper, and the client
        /// and parsed condition it supplies go to the private overload below.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        /// <summary>
        /// Each non-empty condition appends one predicate to keys after the fixed 'where 1=1', so
        /// any subset of filters can be combined; with none set, every logged row is returned.
        /// </summary>
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            var keys = string.Empty;

            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                // A non-empty time that ClockUtility cannot parse stops the report with an
                // exception instead of silently dropping that bound.
                var beginTime = ClockUtility.Parse(condition.BeginTime);
                if (beginTime == null)
                {
                    throw new Exception("时间不存在");
                }
              
                keys += "and a.time >= '" + beginTime.Sql() + "'";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                var endTime = ClockUtility.Parse(condition.EndTime);
                if (endTime == null)
                {
                    throw new Exception("时间不存在");
                }

                keys += "and a.time <= '" + endTime.Sql() + "'";
            }
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                // Work orders are split by SplitValues and each value is escaped before quoting;
                // if the split yields W1 and W2, the predicate becomes In ('W1','W2').
                keys += " AND a.[Workorder] In ('" + string.Join("','", condition.WorkOrders.SplitValues().Select(x => SourceUtility.Escape(x))) + "')";
            }

            var SQLCommand = @"SELECT a.Workorder , a.bef_plan_num , a.add_plan_num , a.bef_warn_num , a.add_warn_num ,
              a.bef_wo_num , a.add_wo_num , a.creator , a.[time] FROM [mes_main].[dbo].[wo_dosage_log] a
              where 1=1 " + keys +"  order by a.time DESC";
            // A failed query raises SqlException; otherwise the result set is filled into Row
            // objects.
            using (Apewer.Source.IQuery SQLQuery = mesMain.Query(SQLCommand, null))
                if (!SQLQuery.Success)
                    throw new SqlException(SQLQuery);
                else 
                    return SQLQuery.Fill<Row>();
        }

        public sealed class Condition
        {
            public string Profile { get; set; }
            public string WorkOrders { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
        }
        public class Row
        {
            public string factory_alias { get; set; }
            public string Workorder { get; set; }
            public string time { get; set; }
            public string creator { get; set; }
            public int bef_plan_num { get; set; }
            public int add_plan_num { get; set; }
            public int bef_warn_num { get; set; }
            public int add_warn_num { get; set; }
            public int bef_wo_num { get; set; }
            public int add_wo_num { get; set; }
        }
    }
}
