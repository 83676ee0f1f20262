/*
 * Builds the fragment-rate report. Optional date, area, line and shift conditions are turned into
 * clauses appended after where 1=1. FragmentRecord is queried with shift and line names joined in,
 * and Row objects are filled from the result, newest StatisticsDate first.
 */
using Apewer.Excel;
using Apewer.Source;
using Apewer;
using System;
using System.Linq;
using One;
using One.MesGroup;

namespace One.MesGroup.Report.MES
{
    [Template("碎片率查询", "/report/mes/FragmentRateStatistics")]
    public sealed class 碎片率查询 : TemplateBase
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
        /// The base helper uses Profile to pick the database and invokes the instance Standard with
        /// the client and the condition.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        static string Escape(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Each non-empty condition adds one clause; with every condition empty, all FragmentRecord
        /// rows are returned.
        /// </summary>
        Row[] Standard(IDbClient mesMain, Condition condition)
        {
            string str = string.Empty;

            // Dates are parsed and re-rendered with Sql() rather than pasted as typed; an
            // unparsable value throws instead of being skipped.
            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                var begin = ClockUtility.Parse(condition.BeginTime);
                if (begin == null) throw new Exception("时间不存在");

                str += $"and a.StatisticsDate >= '{begin.Sql()}'";
            }

            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                var end = ClockUtility.Parse(condition.EndTime);
                if (end == null) throw new Exception("时间不存在");

                str += "and a.StatisticsDate <= '" + end.Sql() + "'";
            }


            // Area, line and shift lists are escaped, split into values and joined into IN lists,
            // e.g. values A and B give In ('A','B').
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                str += " and a.AreaCode In ('" + string.Join("','", Escape(condition.AreaCodes).SplitValues()) + "')";
            }

            if (!string.IsNullOrEmpty(condition.LineIds))
            {
                str += " and a.ProductionLine In ('" + string.Join("','", Escape(condition.LineIds).SplitValues()) + "')";
            }

            if (!string.IsNullOrEmpty(condition.ShiftType))
            {
                str += " and a.ShiftType In ('" + string.Join("','", Escape(condition.ShiftType).SplitValues()) + "')";
            }

            // ORDER BY must stay last, after every filter, because str is appended to the end of
            // the statement.
            str += $" Order by a.StatisticsDate desc";

            // Shift and line names come from LEFT JOINs limited to active_flag = 1, so an inactive
            // or missing entry yields a null name and does not drop the row.
            var sql = $@"select a.*,
	   b.descriptions ShiftName,
	   c.descriptions LineName
       from mes_main.dbo.FragmentRecord a
       left join mes_main.dbo.df_shift_type b on a.ShiftType = b.shift_type and b.active_flag = 1
       left join mes_main.dbo.df_lines c on c.line_id = a.ProductionLine and c.active_flag = 1
       where 1=1 " + str;

            // A failed query throws; on success Fill maps the result into Row instances, including
            // the ShiftName and LineName aliases.
            using (var q = mesMain.Query(sql))
            {
                if (!q.Success)
                    throw new SqlException(q);

                return SourceUtility.Fill<Row>(q);
            }
        }



        public sealed class Condition
        {
            public string Profile { get; set; }

            public string BeginTime { get; set; }

            public string EndTime { get; set; }

            public string AreaCodes { get; set; }

            public string ShiftType { get; set; }

            public string LineIds { get; set; }
        }

        public class Row
        {
            public string factory_alias { get; set; }

            public string StatisticsDate { get; set; }

            public string ShiftName { get; set; }

            public string PickingQuantity { get; set; }

            public string MaterialLoss { get; set; }

            public string InputQuantity { get; set; }

            public string MachineLoss { get; set; }

            public string StringLoss { get; set; }

            public string FoldLoss { get; set; }
            
            public string ArtificialLoss { get; set; }

            public string FragmentRate { get; set; }

            public string TargetRate { get; set; }
        }
    }
} 
