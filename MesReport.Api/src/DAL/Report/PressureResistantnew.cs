/*
 * Reads withstand-voltage test rows from PVM_Data or YD9860_Data in mes_level2_iface, in some
 * queries joined to assembly_status and wo_mfg. QueryDatanew, QueryDataDLZXnew, QueryDataBBYLnew
 * and QueryDataJXnew each build a WHERE suffix as text from quote-doubled date bounds and a
 * barcode IN list made by ToInList. Each then runs the SQL through its own short-lived mesModel
 * and returns the rows. OneProgram.ProfileName picks the table in QueryDatanew and the date column
 * in QueryDataJXnew. The two public QueryDataNy overloads funnel into one private method that
 * checks the table name, passes a parameter dictionary with the SQL, and appends rows to the
 * caller's list instead of returning them.
 */
using System;
using One;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 电压表
    /// </summary>
    public class PressureResistantnew
    {
        /// <summary>
        /// Under the sytatia profile the SQL is rebuilt against YD9860_Data with create_time as the
        /// date column; all other profiles use PVM_Data filtered on finish.
        /// </summary>
        public List<dynamic> QueryDatanew(string lot, string bt, string et)
        {
            using (var mdb = new mesModel())
            {
                // where starts empty, so with no bt and no lot the PVM_Data query reduces to where
                // 1=1 and returns every row of the table.
                string where = "";
                // Both bounds are inclusive. A null or empty bt drops the whole date filter even
                // when et is set.
                if (!string.IsNullOrEmpty(bt))
                {
                    where += "and [finish] >= '" + Convert.ToString(bt)?.Replace("'", "''") + "'";
                    where += string.IsNullOrEmpty(et) ? "" : "and [finish] <= '" + Convert.ToString(et)?.Replace("'", "''") + "'";

                }
                where += string.IsNullOrEmpty(lot) ? "" : " AND [barcode] in (" + ToInList(lot) + ")";
                // Four test steps are returned, each as a para, set, test, set2hi, set2lo and
                // result group numbered 1 to 4, followed by start, finish, total_sec and the
                // overall result.
                string sql = @"
SELECT [id]
      ,[barcode]
      ,[line_no]
      ,[para1]
      ,[set11]
      ,[test11]
      ,[set2hi1]
      ,[set2lo1]
      ,[test21]
      ,[result1]
      ,[para2]
      ,[set12]
      ,[test12]
      ,[set2hi2]
      ,[set2lo2]
      ,[test22]
      ,[result2]
      ,[para3]
      ,[set13]
      ,[test13]
      ,[set2hi3]
      ,[set2lo3]
      ,[test23]
      ,[result3]
      ,[para4]
      ,[set14]
      ,[test14]
      ,[set2hi4]
      ,[set2lo4]
      ,[test24]
      ,[result4]
      ,[start]
      ,[finish]
      ,[total_sec]
      ,[result]
  FROM [mes_level2_iface].[dbo].[PVM_Data]
where 1=1  " + where;
                // where is reset first so the finish filter is not carried over into the
                // create_time query.
                if (OneProgram.ProfileName == "sytatia")
                {
                    where = "";
                    // The barcode list is rebuilt from lot as well. For example, N'A1', B2 becomes
                    // 'A1','B2' in this query just as in the PVM_Data one.
                    if (!string.IsNullOrEmpty(bt))
                    {
                        where += "and [create_time] >= '" + Convert.ToString(bt)?.Replace("'", "''") + "'";
                        where += string.IsNullOrEmpty(et) ? "" : "and [create_time] <= '" + Convert.ToString(et)?.Replace("'", "''") + "'";

                    }
                    where += string.IsNullOrEmpty(lot) ? "" : " AND [barcode] in (" + ToInList(lot) + ")";
                     // The column list matches the PVM_Data query, so callers get the same row
                     // shape under either profile.
                     sql = @"
SELECT [id]
      ,[barcode]
      ,[line_no]
      ,[para1]
      ,[set11]
      ,[test11]
      ,[set2hi1]
      ,[set2lo1]
      ,[test21]
      ,[result1]
      ,[para2]
      ,[set12]
      ,[test12]
      ,[set2hi2]
      ,[set2lo2]
      ,[test22]
      ,[result2]
      ,[para3]
      ,[set13]
      ,[test13]
      ,[set2hi3]
      ,[set2lo3]
      ,[test23]
      ,[result3]
      ,[para4]
      ,[set14]
      ,[test14]
      ,[set2hi4]
      ,[set2lo4]
      ,[test24]
      ,[result4]
      ,[start]
      ,[finish]
      ,[total_sec]
      ,[result]
  FROM [mes_level2_iface].[dbo].[YD9860_Data]
where 1=1  " + where;
                }
                // sql holds whichever query the profile chose; under sytatia the PVM_Data text
                // built earlier is discarded.
                return mdb.DynamicListFromSql(sql, null).ToList();
            }
        }
        /// <summary>
        /// 电压表
        /// </summary>
        /// <param name="lot"></param>
        /// <param name="bt"></param>
        /// <param name="et"></param>
        /// <returns></returns>
        public List<dynamic> QueryDataDLZXnew(string lot, string bt, string et, List<string> wo)
        {
            // Uses six test steps and modify_time. wo is accepted but not used in the filter.
            using (var mdb = new mesModel())
            {
                // The fixed barcode != '' condition also excludes NULL barcodes, because a
                // comparison with NULL is never true.
                string where = "";
                // The date range is used only when bt is non-empty, its upper bound only when et is too.
                if (!string.IsNullOrEmpty(bt))
                {
                    where += "and a.[modify_time] >= '" + Convert.ToString(bt)?.Replace("'", "''") + "'";
                    where += string.IsNullOrEmpty(et) ? "" : "and a.[modify_time] <= '" + Convert.ToString(et)?.Replace("'", "''") + "'";
                }
                where += string.IsNullOrEmpty(lot) ? "" : " AND [barcode] in (" + ToInList(lot) + ")";
                // Six test steps are returned here. total_sec is converted to varchar with style
                // 120, so it reaches callers as text.
                string sql = @"
SELECT [id]
      ,[barcode]
      ,[line_no]
      ,[para1]
      ,[set11]
      ,[test11]
      ,[set2hi1]
      ,[set2lo1]
      ,[test21]
      ,[result1]
      ,[para2]
      ,[set12]
      ,[test12]
      ,[set2hi2]
      ,[set2lo2]
      ,[test22]
      ,[result2]
      ,[para3]
      ,[set13]
      ,[test13]
      ,[set2hi3]
      ,[set2lo3]
      ,[test23]
      ,[result3]
      ,[para4]
      ,[set14]
      ,[test14]
      ,[set2hi4]
      ,[set2lo4]
      ,[test24]
      ,[result4]
      ,[para5]
      ,[set15]
      ,[test15]
      ,[set2hi5]
      ,[set2lo5]
      ,[test25]
      ,[result5]
      ,[para6]
      ,[set16]
      ,[test16]
      ,[set2hi6]
      ,[set2lo6]
      ,[test26]
      ,[result6]
      ,[start]
      ,[finish]
      ,CONVERT(varchar(100),total_sec,120) total_sec
      ,[result]
      ,[modify_time]
    FROM [mes_level2_iface].[dbo].[PVM_Data] a
  left join mes_main.dbo.assembly_status b
  on a.barcode = b.serial_nbr
where 1=1 and barcode !='' " + where;
                // The left join keeps PVM_Data rows that have no assembly_status match. A barcode
                // that matches several status rows appears once per match.
                return mdb.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 电压表（按工单、销售单号）
        /// </summary>
        /// <param name="lot"></param>
        /// <param name="bt"></param>
        /// <param name="et"></param>
        /// <returns></returns>
        public List<dynamic> QueryDataBBYLnew(string lot, string bt, string et, List<string> wo, List<string> od)
        {
            // Unlike the other queries, the SQL is built before the context is opened.
            string where = "";
            // et is only applied together with bt; an et on its own sets no upper bound.
            if (!string.IsNullOrEmpty(bt))
            {
                where += "and a.[modify_time] >= '" + Convert.ToString(bt)?.Replace("'", "''") + "'";
                where += string.IsNullOrEmpty(et) ? "" : "and a.[modify_time] <= '" + Convert.ToString(et)?.Replace("'", "''") + "'";
            }

            //工单
            if (wo != null)
            {
                // For wo = [A1, B'2] this yields A1','B''2, which the surrounding quotes turn into
                // IN ('A1','B''2'). A null element becomes an empty item, and an empty list gives
                // IN ('').
                var inClause = string.Join("','", wo.Select(w => w?.Replace("'", "''"))); // 将字符串用单引号包裹并用逗号连接
                where += $" AND a.workorder IN ('{inClause}')";
            }
            //销售单号
            if (od != null)
            {
                // sale_order comes from the left-joined wo_mfg, so rows with no work-order match
                // have a NULL sale_order and drop out whenever od is given.
                var inClause = string.Join("','", od.Select(o => o?.Replace("'", "''"))); // 将字符串用单引号包裹并用逗号连接
                where += $" AND c.sale_order IN ('{inClause}')";
            }
            where += string.IsNullOrEmpty(lot) ? "" : " AND [barcode] in (" + ToInList(lot) + ")";
            // Only three test steps are selected, after the sale order and work order taken from
            // wo_mfg.
            string sql = @"SELECT [id],c.[sale_order],c.[workorder],a.[barcode]
			,a.[para1],a.[set11],a.[test11],a.[set2hi1],a.[set2lo1],a.[test21],a.[result1]
			,a.[para2],a.[set12],a.[test12],a.[set2hi2],a.[set2lo2],a.[test22],a.[result2]
			,a.[para3],a.[set13],a.[test13],a.[set2hi3],a.[set2lo3],a.[test23],a.[result3]
      ,a.[start],a.[finish],a.[total_sec],a.[result]
    FROM [mes_level2_iface].[dbo].[PVM_Data] a
  left join mes_main.dbo.assembly_status b
  on a.barcode = b.serial_nbr
  left join mes_main.dbo.wo_mfg c
  on b.workorder = c.workorder
where 1=1 and barcode !='' " + where;
            using(var mdb = new mesModel())
            {
                return mdb.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// The ixvodor profile filters on and returns modify_time; other profiles use create_time.
        /// Either way the column is returned under the name create_time so callers see one column
        /// name.
        /// </summary>
        public List<dynamic> QueryDataJXnew(string lot, string bt, string et, List<string> wo)
        {
            using (var mdb = new mesModel())
            {
                // The profile test is repeated for each bound and again in the column list, so the
                // filter and the returned create_time always refer to the same column.
                string where = "";
                // Both bounds are inclusive.
                if (!string.IsNullOrEmpty(bt))
                {
                    where += "and a."+(OneProgram.ProfileName == "ixvodor"?"modify_time": "create_time") +" >= '" + Convert.ToString(bt)?.Replace("'", "''") + "'";
                    where += string.IsNullOrEmpty(et) ? "" : "and a."+ (OneProgram.ProfileName == "ixvodor" ? "modify_time" : "create_time") + " <= '" + Convert.ToString(et)?.Replace("'", "''") + "'";
                }
                where += string.IsNullOrEmpty(lot) ? "" : " AND [barcode] in (" + ToInList(lot) + ")";
                // Example: under ixvodor with bt set, the filter reads a.modify_time >= bt, and
                // the column list ends with modify_time as create_time.
                string sql = @"
SELECT [id]
      ,[barcode]
      ,[line_no]
      ,[para1]
      ,[set11]
      ,[test11]
      ,[set2hi1]
      ,[set2lo1]
      ,[test21]
      ,[result1]
      ,[para2]
      ,[set12]
      ,[test12]
      ,[set2hi2]
      ,[set2lo2]
      ,[test22]
      ,[result2]
      ,[para3]
      ,[set13]
      ,[test13]
      ,[set2hi3]
      ,[set2lo3]
      ,[test23]
      ,[result3]
      ,[para4]
      ,[set14]
      ,[test14]
      ,[set2hi4]
      ,[set2lo4]
      ,[test24]
      ,[result4]
      ,[para5]
      ,[set15]
      ,[test15]
      ,[set2hi5]
      ,[set2lo5]
      ,[test25]
      ,[result5]
      ,[para6]
      ,[set16]
      ,[test16]
      ,[set2hi6]
      ,[set2lo6]
      ,[test26]
      ,[result6]
      ,[start]
      ,[finish]
      ,CONVERT(varchar(100),total_sec,120) total_sec
      ,[result]
      ,"+(OneProgram.ProfileName == "ixvodor" ? "modify_time" : "create_time") + @" as create_time
      --,[create_time]
    FROM [mes_level2_iface].[dbo].[PVM_Data] a
  left join mes_main.dbo.assembly_status b
  on a.barcode = b.serial_nbr
where 1=1 and barcode !='' " + where;
                return mdb.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Splits on commas, accepts quoted or N-prefixed items, and re-escapes and quotes each
        /// value for the IN list.
        /// </summary>
        /// <summary>
        /// 耐压测试数据：PVM_Data 或 YD9860_Data 中的测试记录（带订单与工单）加入 list，按组件（引号列表）、测试时间（PVM 为 finish，YD9860 为 create_time）、工单与线别筛选。
        /// </summary>
        public void QueryDataNy(string lot, string bt, string et, string workorder, string lineno, string table, List<object> list)
        {
            // Forwards with orderNum and areaCode set to null and lineno in place; the other
            // overload does the reverse, supplying order and area but no line.
            QueryDataNy(lot, bt, et, workorder, null, null, lineno, table, list);
        }

        /// <summary>
        /// 耐压测试数据：同上，按订单与车间筛选。
        /// </summary>
        public void QueryDataNy(string lot, string bt, string et, string workorder, List<string> orderNum, string areaCode, string table, List<object> list)
        {
            QueryDataNy(lot, bt, et, workorder, orderNum, areaCode, null, table, list);
        }

        /// <summary>
        /// Fills the caller's list rather than returning one, so calls for both tables can gather
        /// rows into a single list.
        /// </summary>
        void QueryDataNy(string lot, string bt, string et, string workorder, List<string> orderNum, string areaCode, string lineno, string table, List<object> list)
        {
            // table is concatenated into the FROM clause, so only these two names are accepted;
            // anything else throws ArgumentException before any SQL is built.
            if (table != "PVM_Data" && table != "YD9860_Data") throw new ArgumentException("不支持的耐压测试表：" + table);
            // PVM_Data rows are filtered and ordered by finish, YD9860_Data rows by create_time.
            var time = table == "PVM_Data" ? "a.finish" : "a.create_time";
            // ps is handed to every And and AndIn call and then to DynamicListFromSql along with
            // the SQL, where the other queries pass null.
            var ps = new Dictionary<string, object>();
            // The helpers' texts are joined in this order, from the time bounds through to the
            // barcode list. lot goes through SqlParameters.Unquote here instead of ToInList.
            var where = ps.And(time, ">=", "bt", bt) + ps.And(time, "<=", "et", et) + ps.And("c.workorder", "=", "wo", workorder)
                + ps.AndIn("c.sale_order", "so", orderNum) + ps.And("c.area_code", "=", "area", areaCode) + ps.And("a.line_no", "=", "line", lineno)
                + ps.AndIn("a.barcode", "sn", SqlParameters.Unquote(lot));
            // a.* returns the chosen table's own columns after sale_order and workorder, so the
            // row shape follows the table argument.
            var sql = @"select c.sale_order, c.workorder, a.* from mes_level2_iface.dbo." + table + @" a
left join mes_main.dbo.assembly_status b on a.barcode = b.serial_nbr
left join mes_main.dbo.wo_mfg c on b.workorder = c.workorder
where isnull(a.barcode, '') <> ''" + where + @"
order by " + time;
            using (var mdb = new mesModel())
            {
                // AddRange keeps whatever list already holds; nothing is cleared first.
                list.AddRange(mdb.DynamicListFromSql(sql, ps));
            }
        }

        /// <summary>
        /// Splits list into values and re-quotes them for an IN clause. Example: N'a''b', c ,'d'
        /// gives 'a''b','c','d'. The callers here pass lot only when it is non-empty.
        /// </summary>
        private static string ToInList(string list)
        {
            var values = new List<string>();
            int i = 0;
            // Every branch moves i forward, so the loop ends. Commas and whitespace between items
            // are skipped one character at a time.
            while (i < list.Length)
            {
                char c = list[i];
                if (c == ',' || char.IsWhiteSpace(c)) { i++; continue; }
                // An N or n directly before a quote is dropped, and the item is read as a plain
                // quoted one, so N'x' and 'x' give the same value.
                if ((c == 'N' || c == 'n') && i + 1 < list.Length && list[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'')
                {
                    var value = new System.Text.StringBuilder();
                    i++;
                    while (i < list.Length)
                    {
                        // Inside quotes, a doubled quote stands for one literal quote and a single
                        // quote ends the item. An item with no closing quote runs to the end of
                        // the string.
                        if (list[i] == '\'')
                        {
                            if (i + 1 < list.Length && list[i + 1] == '\'') { value.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        value.Append(list[i++]);
                    }
                    // An empty quoted item '' still adds an empty value.
                    values.Add(value.ToString());
                }
                else
                {
                    // An unquoted item runs to the next comma, so inner spaces are kept: a b,c
                    // gives 'a b' and 'c'.
                    int end = list.IndexOf(',', i);
                    if (end < 0) end = list.Length;
                    values.Add(list.Substring(i, end - i).Trim());
                    // i lands on the comma or the end, and the next pass skips the comma.
                    i = end;
                }
            }
            // Each value's quotes are doubled again here, reversing the unescaping done while
            // quoted items were read.
            return string.Join(",", values.Select(v => "'" + v.Replace("'", "''") + "'"));
        }
    }
}
