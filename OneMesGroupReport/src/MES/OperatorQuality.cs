/*
 * Builds and runs one SQL Server query that reports, for each user in df_user, how many distinct
 * serial numbers they handled at several process codes, plus a 改片数量 count. Execute goes through
 * the generic Standard helper, which hands the database client and the parsed Condition to the
 * private Standard method. That method turns the optional time, shift, employee-code and name
 * filters into SQL fragments, splices them into the query text, and maps the result to Row
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Apewer;
using Apewer.Source;

using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

using One.MesGroup;
using One.MesReport;
using One;
using One.Excel;

namespace One.MesGroup.Report.MES
{
    [Template("员工产量查询", "/report/mes/OperatorQuality")]
    public sealed partial class 员工产量查询 : TemplateBase
    {
        /// <summary>
        /// The report is offered unconditionally.
        /// </summary>
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return this.Standard();
        }

        /// <summary>
        /// The lambda ignores its third argument and passes only the client and condition on.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            //以下代码是制作SQL语句的标准样式：
            string whereSql = string.Empty;
            // timeSql and timeSql2 both filter a.wks_visit_date. timeSql feeds the el subquery,
            // timeSql2 feeds the four trace_workstation_visit subqueries, and timeSql1 filters
            // qc.create_date for the qc_visit subquery.
            string timeSql = string.Empty;
            string timeSql1 = string.Empty;
            string timeSql2 = string.Empty;
            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                Class<DateTime> b = ClockUtility.Parse(condition.BeginTime);
                // An unparseable time stops the report with an exception instead of running
                // without that bound.
                if (b == null) { throw new Exception("时间不存在"); }
                // Each fragment begins with "and" because it is appended right after a subquery's
                // existing where condition; both bounds are inclusive.
                timeSql += "and a.wks_visit_date >= '" + b.Sql() + "'";
                timeSql1 += "and qc.create_date >= '" + b.Sql() + "'";
                timeSql2 += "and a.wks_visit_date >= '" + b.Sql() + "'";
            }

            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                Class<DateTime> e = ClockUtility.Parse(condition.EndTime);
                if (e == null) { throw new Exception("时间不存在"); }
                timeSql += "and a.wks_visit_date <= '" + e.Sql() + "'";
                timeSql1 += "and qc.create_date <= '" + e.Sql() + "'";
                timeSql2 += "and a.wks_visit_date <= '" + e.Sql() + "'";
            }

            if (!string.IsNullOrEmpty(condition.Shifts))
            {
                // If Shifts splits into A and B, this adds AND Main.员工班次 In ('A','B'). It matches
                // the shift description column, not the shift_type code.
                whereSql = whereSql + " AND Main.员工班次 In ('" + string.Join("','", condition.Shifts.SplitValues().Select(a => Escape(a))) + "')";
            }

            if (condition.EmployeeCode.NotEmpty())
            {
                IEnumerable<string> values = from a in condition.EmployeeCode.SplitValues() select Escape(a.Trim());
                // Values are trimmed and escaped first, then duplicates are removed, so repeated
                // codes produce a single IN entry.
                whereSql = whereSql + " and Main.工号 in ('" + string.Join("','", Apewer.TextUtility.Distinct(values)) + "')";
            }

            if (condition.NickName.NotEmpty())
            {
                IEnumerable<string> values = (from a in condition.NickName.SplitValues() select Escape(a.Trim()));
                whereSql = whereSql + " and Main.姓名 in ('" + string.Join("','", Apewer.TextUtility.Distinct(values)) + "')";
            }

            // Main lists every df_user row with its shift. Each lettered subquery counts distinct
            // serial_nbr per operator for one process code or table. The left joins keep users
            // with no records, leaving NULL in their count columns. In F, ROW_NUMBER keeps only
            // the newest qc_visit row per serial_nbr, so each serial counts only toward the
            // operator of its latest record. The clause where 1=1 lets whereSql always begin with
            // AND.
            string mesMainSql = @"
select Main.工号,Main.姓名,Main.员工班次,Main.shift_type,A.焊接数量,B.叠层数量,C.前EL数量,D.层压后检数量,E.装框数量,F.改片数量
from
--员工焊接产量
(select a.username 工号,a.nickname 姓名, b.descriptions 员工班次,b.shift_type  from [mes_auth].[dbo].[df_user] a
  left join [mes_main].[dbo].[df_shift_type]b
  on b.shift_type = a.shift_code)Main
  left join 
(SELECT  a.operator 工号,COUNT(distinct(a.serial_nbr)) 焊接数量
  FROM [mes_main].[dbo].[trace_workstation_visit] a
  left join [mes_main].[dbo].[config_workstation] b
  on a.wks_id = b.wks_id
  left join [mes_auth].[dbo].[df_user] c
  on c.username = a.operator
  left join [mes_main].[dbo].[df_shift_type] d
  on d.shift_type = c.shift_code
  left join [mes_main].[dbo].[df_shift_type] h
  on h.shift_type = a.shift_type
  where b.process_code='M10' " + timeSql2 + @" 
  Group by a.operator
  )A
  on Main.工号 = A.工号
  left join 
  (
  SELECT a.operator,COUNT(distinct(a.serial_nbr)) 叠层数量
  FROM [mes_main].[dbo].[trace_workstation_visit] a
  left join [mes_main].[dbo].[config_workstation] b
  on a.wks_id = b.wks_id
  left join [mes_auth].[dbo].[df_user] c
  on c.username = a.operator
  left join [mes_main].[dbo].[df_shift_type] h
  on h.shift_type = a.shift_type
  where b.process_code='M15' " + timeSql2 + @" 
  Group by a.operator
  )B
  on Main.工号 =B.operator
  left join(
   SELECT a.operator,COUNT(distinct(a.serial_nbr)) 前EL数量
  FROM [mes_level2_iface].[dbo].[el] a
  left join [mes_main].[dbo].[config_workstation] b
  on a.wks_id = b.wks_id
  left join [mes_auth].[dbo].[df_user] c
  on c.username = a.operator
  where b.process_code='QEL' " + timeSql + @"
  Group by a.operator
  ) C
  on Main.工号 = C.operator
   left join(
  SELECT a.operator,COUNT(distinct(a.serial_nbr)) 层压后检数量
  FROM [mes_main].[dbo].[trace_workstation_visit] a
  left join [mes_main].[dbo].[config_workstation] b
  on a.wks_id = b.wks_id
  left join [mes_auth].[dbo].[df_user] c
  on c.username = a.operator
  left join [mes_main].[dbo].[df_shift_type] h
  on h.shift_type = a.shift_type
  where b.process_code='N40' " + timeSql2 + @" 
  Group by a.operator
  ) D
  on D.operator = Main.工号
 left join 
 (SELECT a.operator,COUNT(distinct(a.serial_nbr)) 装框数量
  FROM [mes_main].[dbo].[trace_workstation_visit] a
  left join [mes_main].[dbo].[config_workstation] b
  on a.wks_id = b.wks_id
  left join [mes_auth].[dbo].[df_user] c
  on c.username = a.operator
  where b.process_code='M45' " + timeSql2 + @" 
  Group by a.operator
  )
  E
  on E.operator=Main.工号
  left join
  (select qc.operator,COUNT(distinct(qc.serial_nbr)) 改片数量 from(
  select ROW_NUMBER() over(partition by serial_nbr order by create_date desc) row1,* from mes_main.dbo.qc_visit  )qc
  left join [mes_auth].[dbo].[df_user] c
  on c.username = qc.operator
  where row1='1'" + timeSql1 + @"
  group by qc.operator
  )
  F
  on F.operator=Main.工号
where 1=1 " + whereSql + @" ";

            //以下代码是操作数据库的标准样式：查询，映射实体，返回数据。
            using (IQuery mesMainQuery = mesMain.Query(mesMainSql))
            {
                // A failed query is raised as a SqlException built from the query object, not
                // returned as an empty result.
                if (mesMainQuery.Success == false)
                {
                    throw new SqlException(mesMainQuery);
                }

                // Result columns are mapped onto Row properties through Fill.
                return mesMainQuery.Fill<Row>();
            }
        }


        // Request.Model
        public sealed class Condition
        {
            // 工厂字段
            public string Profile { get; set; }
            /// <summary>
            /// An empty BeginTime or EndTime leaves that side of the range open. Otherwise the text
            /// must be parseable by ClockUtility.Parse.
            /// </summary>
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            /// <summary>
            /// NickName and EmployeeCode may hold several values; each value must match exactly
            /// after trimming.
            /// </summary>
            public string NickName { get; set; }
            public string EmployeeCode { get; set; }
            public string Shifts { get; set; }
        }

        // Response.Model
        public class Row
        {
            public string factory_alias { get; set; }
            public string 工号 { get; set; }
            public string 姓名 { get; set; }
            public string 员工班次 { get; set; }
            /// <summary>
            /// Counts are held as strings, and the SQL yields NULL for them when an operator has no
            /// matching records.
            /// </summary>
            public string 焊接数量 { get; set; }
            public string 叠层数量 { get; set; }
            public string 前EL数量 { get; set; }
            public string 层压后检数量 { get; set; }
            public string 装框数量 { get; set; }
            public string 改片数量 { get; set; }
        }
    }
}
