/*
 * Builds the insulation withstand test report from two test tables in the level-2 interface
 * database. Execute passes the condition and factory to the instance Query, which calls QueryData
 * once per table. QueryData runs the static Query, stamps the factory alias on each row and
 * appends the rows to a shared list. It logs and swallows any exception, so a failing table leaves
 * the other table's rows in the result. The static Query builds one SQL statement from escaped
 * filter values, joins in the work order and area code, and copies every test column into a Row as
 * text.
 */
using One;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using One.Excel;
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;

namespace One.MesGroup.Report.MES.Devices
{
    [Template("绝缘耐压信息", "/report/mes/devices/serials-pvm")]
    public sealed class 绝缘耐压信息 : TemplateBase
    {
        /// <summary>
        /// The delegate passes the whole condition and the factory straight through; the list and
        /// time fields are parsed later in the instance Query.
        /// </summary>
        public override string Execute() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Query(db, x, f));

        /// <summary>
        /// 逐个读取耐压测试表（PVM 与 YD9860），一张表读取失败时仍读取另一张。
        /// </summary>
        List<Row> Query(IDbClient mes, Condition condition, Factory factory)
        {
            var list = new List<Row>();
            // Tables are read in this order, so PVM_Data rows precede YD9860_Data rows in the
            // result, each block ordered by id.
            foreach (var table in new[] { "mes_level2_iface.dbo.PVM_Data", "mes_level2_iface.dbo.YD9860_Data" })
            {
                // The condition's fields are split and parsed again on every pass, so both tables
                // get identical filters. The boolean result is ignored here.
                QueryData(mes, table, condition.Serials.SplitValues(), condition.BeginTime.AsDateTime(), condition.EndTime.AsDateTime(), factory, list, condition.WorkOrders.SplitValues(), condition.AreaCodes.SplitValues());
            }
            return list;
        }

        /// <summary>
        /// Returns true when the table was read and appended, false after logging. The list is only
        /// extended at AddRange, so a failure before it leaves no partial rows from that table.
        /// </summary>
        public bool QueryData(IDbClient mes, string tableName, string[] serials, DateTime? begin, DateTime? end, Factory factory, List<Row> list, string[] workorder, string[] areacode)
        {
            try
            {
                var rows = Query(mes,tableName, serials, begin, end, workorder, areacode);
                foreach (var row in rows)
                {
                    // The factory alias is set only here; the static Query leaves factory empty.
                    row.factory = factory.Alias;
                }
                list.AddRange(rows);
                return true;
            }
            catch (Exception ex)
            {
                // The log entry carries the report name, table name, exception type name and
                // message. Nothing is rethrown, so the caller gets a shorter list rather than an
                // error.
                Logger.Write("绝缘耐压报表", tableName, ex.GetType().Name, ex.Message);
                return false;
            }
        }


        /// <summary>
        /// 生成绝缘耐压测试信息表。
        /// </summary>
        /// <param name="begin">起始时间。包含。</param>
        /// <param name="end">结束时间。排除。</param>
        /// <param name="serials">组件序列号。</param>
        public static Row[] Query(IDbClient mes_main, string tableName, string[] serials, DateTime? begin, DateTime? end, string[] workorder, string[] areacode)
        {
            if (mes_main == null)
                throw new ArgumentNullException(nameof(mes_main));

            // Only serials are trimmed and de-duplicated; the work order and area code arrays are
            // used as given.
            serials = serials.Trim().Distinct();

            // Here only a serial list lifts the time-range requirement. Work orders and area codes
            // narrow the query but still need both begin and end.
            if (serials.IsEmpty())
            {
                if (begin == null && end == null)
                    throw new ArgumentException("未指定时间范围和组件序列号。");
                if (begin == null)
                    throw new ArgumentException("未指定起始时间。");
                if (end == null)
                    throw new ArgumentException("未指定结束时间。");
            }

            // filters.
            var filters = new List<string>(3);
            // Each serial is escaped by SqlText and quoted, so X and Y give a.barcode in ('X',
            // 'Y').
            if (serials.NotEmpty()) filters.Add($"a.barcode in ('{SqlText(serials).Join("', '")}')");
            // Test start time filter: begin is inclusive and end is exclusive.
            if (begin != null) filters.Add($"a.start >= '{begin.Value.Sql()}'");
            if (end != null) filters.Add($"a.start < '{end.Value.Sql()}'");
            // These filters act on the left-joined tables, so once either is given, a test record
            // with no assembly_status or wo_mfg match is dropped.
            if (workorder.Length > 0) filters.Add($"b.workorder in ('{SqlText(workorder).Join("', '")}')");
            if (areacode.Length > 0) filters.Add($"c.area_code in ('{SqlText(areacode).Join("', '")}')");
            if (filters.IsEmpty()) throw new ArgumentException("未指定查询条件。");

                            // tableName is inserted as is, as a full three-part name. The left
                            // joins add the work order from assembly_status by barcode and the
                            // area code from wo_mfg by work order. All filters are combined with
                            // "and", and results are ordered by the test table's id.
                            var sql = $@"select a.*, b.WorkOrder, c.area_code from {tableName} a  
                        left join mes_main.dbo.assembly_status b ON a.barcode = b.serial_nbr 
                        left join mes_main.dbo.wo_mfg c ON b.WorkOrder = c.WorkOrder 
                        where {filters.Join(" and ")} order by a.id";

            Row[] rows = null;
            using (var x = mes_main.Query(sql))
            {
                // ThrowError.
                if (!x.Success) throw new SqlException(x, sql);

                // The array is sized to the result count, so an empty result returns a zero-length
                // array rather than null.
                var count = x.Rows;
                rows = new Row[count];
                for (int i = 0; i < count; i++)
                {
                    var row = new Row();
                    // Each column is copied as text without conversion, under the same name as in
                    // the source table.
                    row.WorkOrder = x.Text(i, "WorkOrder");
                             row.barcode = x.Text(i, "barcode");
                    row.step = x.Text(i, "step");
                    row.line_no = x.Text(i, "line_no");
                    row.para1 = x.Text(i, "para1");
                    row.set11 = x.Text(i, "set11");
                    row.test11 = x.Text(i, "test11");
                    row.set2hi1 = x.Text(i, "set2hi1");
                    row.set2lo1 = x.Text(i, "set2lo1");
                    row.test21 = x.Text(i, "test21");
                    row.result1 = x.Text(i, "result1");
                    row.para2 = x.Text(i, "para2");
                    row.set12 = x.Text(i, "set12");
                    row.test12 = x.Text(i, "test12");
                    row.set2hi2 = x.Text(i, "set2hi2");
                    row.set2lo2 = x.Text(i, "set2lo2");
                    row.test22 = x.Text(i, "test22");
                    row.result2 = x.Text(i, "result2");
                    row.para3 = x.Text(i, "para3");
                    row.set13 = x.Text(i, "set13");
                    row.test13 = x.Text(i, "test13");
                    row.set2hi3 = x.Text(i, "set2hi3");
                    row.set2lo3 = x.Text(i, "set2lo3");
                    row.test23 = x.Text(i, "test23");
                    row.result3 = x.Text(i, "result3");
                    row.para4 = x.Text(i, "para4");
                    row.set14 = x.Text(i, "set14");
                    row.test14 = x.Text(i, "test14");
                    row.set2hi4 = x.Text(i, "set2hi4");
                    row.set2lo4 = x.Text(i, "set2lo4");
                    row.test24 = x.Text(i, "test24");
                    row.result4 = x.Text(i, "result4");
                    row.para5 = x.Text(i, "para5");
                    row.set15 = x.Text(i, "set15");
                    row.test15 = x.Text(i, "test15");
                    row.set2hi5 = x.Text(i, "set2hi5");
                    row.set2lo5 = x.Text(i, "set2lo5");
                    row.test25 = x.Text(i, "test25");
                    row.result5 = x.Text(i, "result5");
                    row.para6 = x.Text(i, "para6");
                    row.set16 = x.Text(i, "set16");
                    row.test16 = x.Text(i, "test16");
                    row.set2hi6 = x.Text(i, "set2hi6");
                    row.set2lo6 = x.Text(i, "set2lo6");
                    row.test26 = x.Text(i, "test26");
                    row.result6 = x.Text(i, "result6");
                    row.total_sec = x.Text(i, "total_sec");
                    row.result = x.Text(i, "result");
                    // start and finish are read as text, parsed with DateTime.Parse and
                    // reformatted through Lucid. A null value becomes an empty string.
                    row.start = x.Text(i, "start") != null ? DateTime.Parse(x.Text(i, "start")).Lucid() : "";
                    row.finish = x.Text(i, "finish") != null ? DateTime.Parse(x.Text(i, "finish")).Lucid() : "";
                    // modify_time falls back to create_time when it is null; with both null, the
                    // cell stays null.
                    row.modify_time = (x.DateTime(i, "modify_time") ?? x.DateTime(i, "create_time"))?.Lucid();
                                    rows[i] = row;
                }
            }
            return rows;
        }

        /// <summary>
        /// Doubles single quotes so values fit inside quoted SQL literals. Null items stay null,
        /// and a null array gives an empty one.
        /// </summary>
        private static string[] SqlText(string[] values)
        {
            if (values == null) return new string[0];
            return values.Select(value => value == null ? null : value.Replace("'", "''")).ToArray();
        }

        /// <summary>
        /// All fields are text. Serials, AreaCodes and WorkOrders are split into arrays and the
        /// times parsed in the instance Query.
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string Serials { get; set; }
            public string AreaCodes { get; set; }
            public string WorkOrders { get; set; }
        }
        /// <summary>
        /// One row per test record, holding its work order and every test column as text.
        /// </summary>
        public sealed class Row
        {
            [Caption("生产基地")]
            public string factory { get; set; }
            [Caption("工单号")]
            public string WorkOrder { get; set; }
            [Caption("产品条码")]
            public string barcode { get; set; }
            public string step { get; set; }
            [Caption("位号")]
            public string line_no { get; set; }
            /// <summary>
            /// Six parameter groups follow, suffixed 1 to 6. Each has para, set1, test1, set2hi,
            /// set2lo, test2 and result columns, copied from the same-named source columns.
            /// </summary>
            public string para1 { get; set; }
            public string set11 { get; set; }
            public string test11 { get; set; }
            public string set2hi1 { get; set; }
            public string set2lo1 { get; set; }
            public string test21 { get; set; }
            public string result1 { get; set; }
            public string para2 { get; set; }
            public string set12 { get; set; }
            public string test12 { get; set; }
            public string set2hi2 { get; set; }
            public string set2lo2 { get; set; }
            public string test22 { get; set; }
            public string result2 { get; set; }
            public string para3 { get; set; }
            public string set13 { get; set; }
            public string test13 { get; set; }
            public string set2hi3 { get; set; }
            public string set2lo3 { get; set; }
            public string test23 { get; set; }
            public string result3 { get; set; }
            public string para4 { get; set; }
            public string set14 { get; set; }
            public string test14 { get; set; }
            public string set2hi4 { get; set; }
            public string set2lo4 { get; set; }
            public string test24 { get; set; }
            public string result4 { get; set; }
            public string para5 { get; set; }
            public string set15 { get; set; }
            public string test15 { get; set; }
            public string set2hi5 { get; set; }
            public string set2lo5 { get; set; }
            public string test25 { get; set; }
            public string result5 { get; set; }
            public string para6 { get; set; }
            public string set16 { get; set; }
            public string test16 { get; set; }
            public string set2hi6 { get; set; }
            public string set2lo6 { get; set; }
            public string test26 { get; set; }
            public string result6 { get; set; }
            [Caption("开始时间")]
            public string start { get; set; }
            [Caption("结束时间")]
            public string finish { get; set; }
            [Caption("耗时")]
            public string total_sec { get; set; }
            [Caption("结果")]
            public string result { get; set; }
            [Caption("上传时间")]
            public string modify_time { get; set; }
        }
    }
}
