/*
 * Looks up serial security-code log records in a production base's MES database, filtered by
 * serial numbers and a creation-time window, and saves the result as a workbook. Execute hands the
 * condition to Standard, which builds the WHERE clause, runs the query, closes the connection and
 * then writes the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// 三码查询
    /// </summary>
    [Template("三码查询", "/mes/report/three-code-check")]
    public class 三码查询 : TemplateBase<三码查询.Condition>
    {
        public override void Execute(Condition condition)
        {
            Standard(condition);
        }

        private void Standard(Condition condition)
        {
            // Each filter adds one clause; with none, the WHERE is omitted and the whole log table
            // is read.
            var conditions = new List<string>();
            if (condition.Serials.NotEmpty())
            {
                // Single quotes are doubled, so a serial such as A'1 becomes the literal 'A''1'.
                conditions.Add($"serial_nbr in ('{condition.Serials.Select(x => x?.Replace("'", "''")).ToArray().Join("','")}')");
            }
            if (condition.Begin != null)
            {
                // Begin is inclusive and End exclusive, giving a half-open window.
                conditions.Add($"create_date >= '{condition.Begin.Sql()}'");
            }
            if (condition.End != null)
            {
                conditions.Add($"create_date < '{condition.End.Sql()}'");
            }
            var where = conditions.IsEmpty() ? "" : $"where {conditions.Join(" and ")}";
            var sql = @$"SELECT serial_nbr,second_serial_nbr,third_serial_nbr,SecurityCode,result 
            FROM mes_main.dbo.wks_SerialSecurityCode_Log {where}";

            Row[] query;
            // The rows are held in an array before the using block ends, so the connection is
            // disposed before the file is written.
            using (var mesMain = Poly.MesSubscribedDB(condition.Profile))
            {
                query = mesMain.Query<Row>(sql);
            }
            this.SaveFile(query, "三码查询.xlsx");
        }

        /// <summary>
        /// Property names equal the selected column names.
        /// </summary>
        public sealed class Row
        {
            [Width(300)]
            [Lang(20028, "条码")]
            public string serial_nbr { get; set; }

            [Width(300)]
            [Lang(40796, "防伪码")]
            public string SecurityCode { get; set; }

            [Width(300)]
            [Lang(20028, "条码")]
            public string second_serial_nbr { get; set; }

            [Width(300)]
            [Lang(20028, "条码")]
            public string third_serial_nbr { get; set; }

            [Width(300)]
            [Lang(20028, "结果")]
            public string result { get; set; }
        }

        public sealed class Condition
        {
            /// <summary>
            /// 生产基地
            /// </summary>
            [ConditionProfile]
            [Lang(300001, "生产基地")]
            public string Profile { get; set; }

            [Lang(300066, "开始时间")]
            public DateTime? Begin { get; set; }

            [Lang(300067, "结束时间")]
            public DateTime? End { get; set; }

            /// <summary>
            /// Each entry must equal serial_nbr exactly.
            /// </summary>
            [Lang(300039, "序列号")]
            public string[] Serials { get; set; }
        }
    }
}
