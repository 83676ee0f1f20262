/*
 * Builds a per-serial process-tracking report from one database client in two passes over the
 * serial table. The entry point hands a Condition and the client to the Standard overload.
 * QuerySerials turns whichever filters are filled in into AND clauses and returns the distinct
 * matching serial numbers. QueryDetailInfo then reads one wide record per serial from the same
 * table and maps it into a Row stamped with the factory alias. No matching serials raises an
 * exception, and the list is capped at 100000 before the second pass.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Report.MES
{
    [Template(@"组件过站详情", @"/report/mes/SerialTrackDetails")]
    public partial class 组件过站详情 : TemplateBase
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
        /// The generic helper gets three things: the profile selector, the report callback, and a
        /// function that builds the client from the factory's PolyDB value. That function yields
        /// null when PolyDB is empty. The callback passes the factory's Alias through so every Row
        /// carries it.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias), f => f.PolyDB.IsEmpty() ? null : Poly.GetSource(f.PolyDB).Connect());

        /// <summary>
        /// Filter input for the report. SerialStatus, Serials and ProcessCode default to empty
        /// strings, so when they are not assigned their NotEmpty checks are false and the EndsWith
        /// calls in QuerySerials run on a non-null string.
        /// </summary>
        sealed class Condition
        {
            public string Profile { get; set; }
            /// <summary>
            /// Text that SplitValues breaks into separate work-order codes for an IN list.
            /// </summary>
            public string WorkOrders { get; set; }
            /// <summary>
            /// Lower and upper bounds on serial_nbr, both inclusive and compared as strings by the
            /// database.
            /// </summary>
            public string BeginSerialNum { get; set; }
            public string EndSerialNum { get; set; }
            /// <summary>
            /// Bounds on whichever timestamp column ProcessCode selects; both are inclusive and
            /// passed as text.
            /// </summary>
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string SerialStatus { get; set; } = "";
            public string Serials { get; set; } = "";
            public string ProcessCode { get; set; } = "";
        }

        /// <summary>
        /// One output record per serial. Every value is kept as the text returned by query.Text.
        /// Each date property and its matching short-time property are read from the same column;
        /// for example, 焊接日期 and 焊接时间short both come from m10_lucid. 柜号 is not set by
        /// QueryDetailInfo, so it keeps its empty default.
        /// </summary>
        sealed class Row
        {
            /// <summary>
            /// Copied from the factory alias for every row of one run.
            /// </summary>
            public string FactoryAlias { get; set; }
            /// <summary>
            /// 序列条码
            /// </summary>
            public string 组件编号 { get; set; }
            /// <summary>
            /// 车间编号
            /// </summary>
            public string 车间编号 { get; set; }
            /// <summary>
            /// 工单号
            /// </summary>
            public string 工单号 { get; set; }
            /// <summary>
            /// 焊接日期
            /// </summary>
            public string 焊接日期 { get; set; }
            /// <summary>
            /// 焊接机台编号
            /// </summary>
            public string 焊接机台编号 { get; set; }
            /// <summary>
            /// 焊接机台名称
            /// </summary>
            public string 焊接机台名称 { get; set; }
            /// <summary>
            /// 焊接时间short
            /// </summary>
            public string 焊接时间short { get; set; }
            /// <summary>
            /// 叠层机台编号
            /// </summary>
            public string 叠层机台编号 { get; set; }
            /// <summary>
            /// 叠层机台名称
            /// </summary>
            public string 叠层机台名称 { get; set; }
            /// <summary>
            /// 叠层日期
            /// </summary>
            public string 叠层日期 { get; set; }
            /// <summary>
            /// 叠层时间short
            /// </summary>
            public string 叠层时间short { get; set; }
            /// <summary>
            /// 前EL测试日期
            /// </summary>
            public string 前EL测试日期 { get; set; }
            /// <summary>
            /// 前EL测试时间short
            /// </summary>
            public string 前EL测试时间short { get; set; }
            /// <summary>
            /// 前EL机台编号
            /// </summary>
            public string 前EL机台编号 { get; set; }
            /// <summary>
            /// 前EL机台名称
            /// </summary>
            public string 前EL机台名称 { get; set; }
            /// <summary>
            /// 层压机台编号
            /// </summary>
            public string 层压机台编号 { get; set; }
            /// <summary>
            /// 层压机台名称
            /// </summary>
            public string 层压机台名称 { get; set; }
            /// <summary>
            /// 层压日期
            /// </summary>
            public string 层压日期 { get; set; }
            /// <summary>
            /// 层压时间short
            /// </summary>
            public string 层压时间short { get; set; }
            /// <summary>
            /// 层压机位置
            /// </summary>
            public string 层压机位置 { get; set; }
            /// <summary>
            /// 层压后检验日期
            /// </summary>
            public string 层压后检验日期 { get; set; }
            /// <summary>
            /// 层压后检验时间short
            /// </summary>
            public string 层压后检验时间short { get; set; }
            /// <summary>
            /// 层压后检验机台编号
            /// </summary>
            public string 层压后检验机台编号 { get; set; }
            /// <summary>
            /// 层压后检验机台名称
            /// </summary>
            public string 层压后检验机台名称 { get; set; }
            /// <summary>
            /// 装框机台编号
            /// </summary>
            public string 装框机台编号 { get; set; }
            /// <summary>
            /// 装框机台名称
            /// </summary>
            public string 装框机台名称 { get; set; }
            /// <summary>
            /// 装框日期
            /// </summary>
            public string 装框日期 { get; set; }
            /// <summary>
            /// 装框时间short
            /// </summary>
            public string 装框时间short { get; set; }
            /// <summary>
            /// IV测试日期
            /// </summary>
            public string IV测试日期 { get; set; }
            /// <summary>
            /// IV机台编号
            /// </summary>
            public string IV机台编号 { get; set; }
            /// <summary>
            /// IV机台名称
            /// </summary>
            public string IV机台名称 { get; set; }
            /// <summary>
            /// 功率挡位
            /// </summary>
            public string 功率挡位 { get; set; }
            /// <summary>
            /// 测试功率
            /// </summary>
            public string 测试功率 { get; set; }
            /// <summary>
            /// 短路电压
            /// </summary>
            public string 短路电压 { get; set; }
            /// <summary>
            /// 短路电流
            /// </summary>
            public string 短路电流 { get; set; }
            /// <summary>
            /// 工作电压
            /// </summary>
            public string 工作电压 { get; set; }
            /// <summary>
            /// 测试电流
            /// </summary>
            public string 测试电流 { get; set; }
            /// <summary>
            /// FF
            /// </summary>
            public string FF { get; set; }
            /// <summary>
            /// EFF
            /// </summary>
            public string EFF { get; set; }
            /// <summary>
            /// 环境温度
            /// </summary>
            public string 环境温度 { get; set; }
            /// <summary>
            /// 组件温度
            /// </summary>
            public string 组件温度 { get; set; }
            /// <summary>
            /// 后EL测试日期
            /// </summary>
            public string 后EL测试日期 { get; set; }
            /// <summary>
            /// 后EL机台编号
            /// </summary>
            public string 后EL机台编号 { get; set; }
            /// <summary>
            /// 后EL机台名称
            /// </summary>
            public string 后EL机台名称 { get; set; }
            /// <summary>
            /// 后EL测试结果
            /// </summary>
            public string 后EL测试结果 { get; set; }
            /// <summary>
            /// 全检日期
            /// </summary>
            public string 全检日期 { get; set; }
            /// <summary>
            /// 全检机台编号
            /// </summary>
            public string 全检机台编号 { get; set; }
            /// <summary>
            /// 全检机台名称
            /// </summary>
            public string 全检机台名称 { get; set; }
            /// <summary>
            /// 最终等级
            /// </summary>
            public string 最终等级 { get; set; }
            /// <summary>
            /// 托盘号
            /// </summary>
            public string 托盘号 { get; set; }
            /// <summary>
            /// 柜号
            /// </summary>
            public string 柜号 { get; set; } = "";
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, for example
        /// O'Neil becomes O''Neil. Null passes through as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Order matters here: the serial list must exist before the detail query, because every
        /// serial becomes a literal in that query's IN list.
        /// </summary>
        List<Row> Standard(IDbClient polyDb, Condition condition, string factoryAlias)
        {
            var serialNbrs = QuerySerials(polyDb, condition);

            // Stops with an exception when nothing matches, so the detail query is never run with
            // no serials.
            if (serialNbrs.IsEmpty())
            {
                throw new Exception("当前没有查询任何条码");
            }
            // Keeps only the first 100000 serials in the order Distinct returned them; the rest
            // are dropped without notice.
            if (serialNbrs.Length > 100000)
            {
                serialNbrs = serialNbrs.Take(100000).ToArray();
            }
            return QueryDetailInfo(polyDb, condition, factoryAlias, serialNbrs);
        }

        private string[] QuerySerials(IDbClient polyDb, Condition condition)
        {
            // Stays empty when WorkOrders is missing or whitespace, so no work-order clause is
            // added.
            var wo = string.Empty;
            if (condition.WorkOrders.NotEmpty())
            {
                // Trimming first keeps a whitespace-only value from producing an empty '' literal
                // list.
                var nwo = condition.WorkOrders.Trim();
                if (nwo.Length > 0)
                {
                    // The whole string is escaped before splitting, so each piece already has its
                    // quotes doubled. If SplitValues yields W1 and W2, wo becomes 'W1','W2'.
                    wo = "'" + string.Join("','", EscapeSql(nwo).SplitValues()) + "'";
                }
            }

            var sn = "";
            if (condition.Serials.NotEmpty())
            {
                var nsn = condition.Serials.Trim();
                if (nsn.Length > 0)
                {
                    // Same treatment as work orders: if SplitValues yields A1 and A2, sn becomes
                    // 'A1','A2'.
                    sn = "'" + string.Join("','", EscapeSql(nsn).SplitValues()) + "'";
                }
            }

            var sql = "";
            // Each clause is collected here and later joined with " and ", so every filter narrows
            // the result.
            var cs = new List<string>();
            if (wo.NotEmpty())
            {
                cs.Add("wo_code in (" + wo + ")");
            }
            if (sn.NotEmpty())
            {
                cs.Add("serial_nbr in (" + sn + ")");
            }
            if (condition.BeginSerialNum.NotEmpty())
            {
                cs.Add("serial_nbr >='" + EscapeSql(condition.BeginSerialNum) + "'");
            }
            if (condition.EndSerialNum.NotEmpty())
            {
                cs.Add("serial_nbr <='" + EscapeSql(condition.EndSerialNum) + "'");
            }
            // SerialStatus is matched exactly against serial_status.
            if (condition.SerialStatus.NotEmpty())
            {
                cs.Add("serial_status = '" + EscapeSql(condition.SerialStatus) + "'");
            }

            // A timestamp column is chosen only when at least one time bound is given.
            if (condition.BeginTime.NotEmpty() || condition.EndTime.NotEmpty())
            {
                // serial_lucid is used when ProcessCode matches none of the branches below,
                // including when it is empty.
                var timeField = "serial_lucid";
                // The checks run in order and the first match wins. IV is an exact match, while
                // QEL and HEL match any code ending in them, so "XQEL" selects qel_lucid. M10 and
                // M15 accept only upper or lower case as written. PACK, P100 and P101 all select
                // serial_pack_lucid.
                if ("IV".Equals(condition.ProcessCode))
                {
                    timeField = "iv_lucid";
                }
                else if (condition.ProcessCode.EndsWith("QEL"))
                {
                    timeField = "qel_lucid";
                }
                else if (condition.ProcessCode.EndsWith("HEL"))
                {
                    timeField = "hel_lucid";
                }
                else if ("M10".Equals(condition.ProcessCode) || "m10".Equals(condition.ProcessCode))
                {
                    timeField = "m10_lucid";
                }
                else if ("M15".Equals(condition.ProcessCode) || "m15".Equals(condition.ProcessCode))
                {
                    timeField = "m15_lucid";
                }
                else if ("PACK".Equals(condition.ProcessCode) || "P100".Equals(condition.ProcessCode) || "P101".Equals(condition.ProcessCode))
                {
                    timeField = "serial_pack_lucid";
                }

                if (condition.BeginTime.NotEmpty())
                {
                    // Both bounds use inclusive comparisons against the chosen column.
                    cs.Add(timeField + " >= '" + EscapeSql(condition.BeginTime) + "'");
                }
                if (condition.EndTime.NotEmpty())
                {
                    cs.Add(timeField + " <= '" + EscapeSql(condition.EndTime) + "'");
                }
            }

            // The base query always excludes empty serial numbers; any collected clauses are
            // appended after it with "and".
            sql = "SELECT serial_nbr from serial where serial_nbr <> ''";
            if (cs.Count > 0)
            {
                sql += " and " + string.Join(" and ", cs);
            }

            // Distinct removes duplicate serial numbers from the returned column before they are
            // counted and capped.
            return TextUtility.Distinct(polyDb.Column(sql, true));
        }

        /// <summary>
        /// Builds one IN list from all serials and maps every returned record to a Row. The query
        /// has no ORDER BY, so rows come back in database order, not in the order of serialNbrs.
        /// </summary>
        private List<Row> QueryDetailInfo(IDbClient polyDb, Condition condition, string factoryAlias, string[] serialNbrs)
        {

            // Each serial is escaped before joining; for example, A1 and B'2 become ('A1','B''2').
            string cond = "('" + string.Join("','", serialNbrs.Select(EscapeSql)) + "')";
            var sql = @"select  serial_nbr,wo_code,m10_area_code,m10_lucid,m10_wks_id,m10_wks_desc
            ,m15_wks_id,m15_wks_desc,m15_lucid,qel_lucid,qel_wks_id,qel_wks_desc
            ,n30_lucid,n30_wks_id,n30_wks_desc,n30_position,n40_lucid,n40_wks_id,n40_wks_desc
            ,m45_lucid,m45_wks_id,m45_wks_desc,iv_lucid,iv_wks_id,iv_wks_desc,serial_power,iv_pmax
            ,iv_voc,iv_isc,iv_vpm,iv_ipm,iv_ff,iv_eff,iv_env_temp,iv_surf_temp
            ,hel_lucid,hel_wks_id,hel_wks_desc,hel_grade,n60_lucid,n60_wks_id,n60_wks_desc
            ,serial_final,pallet_nbr
            from serial where serial_nbr in " + cond;

            // The using block disposes the query after the rows are copied out. A failed query is
            // turned into a SqlException instead of returning a partial list.
            using (IQuery query = polyDb.Query(sql))
            {
                if (query.Success == false)
                {
                    throw new SqlException(query);
                }


                var result = new List<Row>();
                // Reads each column by name as text. Date and short-time pairs take the same raw
                // value, and no formatting is applied here.
                for (var i = 0; i < query.Rows; i++)
                {
                    result.Add(new Row()
                    {
                        FactoryAlias = factoryAlias,
                        组件编号 = query.Text(i, "serial_nbr"),
                        车间编号 = query.Text(i, "m10_area_code"),
                        工单号 = query.Text(i, "wo_code"),
                        焊接日期 = query.Text(i, "m10_lucid"),
                        焊接机台编号 = query.Text(i, "m10_wks_id"),
                        焊接机台名称 = query.Text(i, "m10_wks_desc"),
                        焊接时间short = query.Text(i, "m10_lucid"),
                        叠层机台编号 = query.Text(i, "m15_wks_id"),
                        叠层机台名称 = query.Text(i, "m15_wks_desc"),
                        叠层日期 = query.Text(i, "m15_lucid"),
                        叠层时间short = query.Text(i, "m15_lucid"),
                        前EL测试日期 = query.Text(i, "qel_lucid"),
                        前EL测试时间short = query.Text(i, "qel_lucid"),
                        前EL机台编号 = query.Text(i, "qel_wks_id"),
                        前EL机台名称 = query.Text(i, "qel_wks_desc"),
                        层压日期 = query.Text(i, "n30_lucid"),
                        层压时间short = query.Text(i, "n30_lucid"),
                        层压机台名称 = query.Text(i, "n30_wks_desc"),
                        层压机台编号 = query.Text(i, "n30_wks_id"),
                        层压机位置 = query.Text(i, "n30_position"),
                        层压后检验日期 = query.Text(i, "n40_lucid"),
                        层压后检验时间short = query.Text(i, "n40_lucid"),
                        层压后检验机台名称 = query.Text(i, "n40_wks_desc"),
                        层压后检验机台编号 = query.Text(i, "n40_wks_id"),
                        装框日期 = query.Text(i, "m45_lucid"),
                        装框时间short = query.Text(i, "m45_lucid"),
                        装框机台编号 = query.Text(i, "m45_wks_id"),
                        装框机台名称 = query.Text(i, "m45_wks_desc"),
                        IV测试日期 = query.Text(i, "iv_lucid"),
                        IV机台编号 = query.Text(i, "iv_wks_id"),
                        IV机台名称 = query.Text(i, "iv_wks_desc"),
                        功率挡位 = query.Text(i, "serial_power"),
                        测试功率 = query.Text(i, "iv_pmax"),
                        短路电压 = query.Text(i, "iv_voc"),
                        短路电流 = query.Text(i, "iv_isc"),
                        工作电压 = query.Text(i, "iv_vpm"),
                        测试电流 = query.Text(i, "iv_ipm"),
                        FF = query.Text(i, "iv_ff"),
                        EFF = query.Text(i, "iv_eff"),
                        环境温度 = query.Text(i, "iv_env_temp"),
                        组件温度 = query.Text(i, "iv_surf_temp"),
                        后EL机台编号 = query.Text(i, "hel_wks_id"),
                        后EL机台名称 = query.Text(i, "hel_wks_desc"),
                        后EL测试日期 = query.Text(i, "hel_lucid"),
                        后EL测试结果 = query.Text(i, "hel_grade"),
                        全检日期 = query.Text(i, "n60_lucid"),
                        全检机台编号 = query.Text(i, "n60_wks_id"),
                        全检机台名称 = query.Text(i, "n60_wks_desc"),
                        最终等级 = query.Text(i, "serial_final"),
                        托盘号 = query.Text(i, "pallet_nbr")
                    });
                }

                return result;
            }
        }
    }


}
