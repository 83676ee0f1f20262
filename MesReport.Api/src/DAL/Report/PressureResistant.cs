/*
 * Reads rows from the PressureResistant table in mes_level2_iface, optionally narrowed by a
 * LastTime range and a barcode list. QueryData appends each active condition after where 1=1 and
 * returns dynamic rows through mesModel. ToInList turns the typed barcode list into quoted
 * literals for the IN clause.
 */
using One;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Warehouse.DAL.Report
{
    public class PressureResistant
    {
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <returns></returns>

        public List<dynamic> QueryData(string lot,string bt, string et)
        {
            using (var mdb = new mesModel())
            {
                // Each condition brings its own AND, so the filters combine freely. For example,
                // an empty lot with bt set gives a date-only query. Quotes in dates are doubled
                // before going inside literals.
                string where = "";
                // The date range is used only when bt is non-empty (et only when set too); both bounds are inclusive.
                if (!string.IsNullOrEmpty(bt))
                {
                    where += "and [LastTime] >= '" + Convert.ToString(bt)?.Replace("'", "''") + "'";
                    where += string.IsNullOrEmpty(et) ? "" : "and [LastTime] <= '" + Convert.ToString(et)?.Replace("'", "''") + "'";

                }
                where += string.IsNullOrEmpty(lot) ? "" : " AND [BarCode] in (" + ToInList(lot) + ")";
                // There is no ORDER BY, so row order is whatever SQL Server returns.
                string sql = @"SELECT [BarCode]
      ,[MemoryId]
      ,[StepId]
      ,[UserId]
      ,[ReadMode]
      ,[Source]
      ,[ReadData1]
      ,[Limit]
      ,[ReadData2]
      ,[ReadTime]
      ,[ReadResult]
      ,[LastTime]
  FROM [mes_level2_iface].[dbo].[PressureResistant]
where 1=1  " + where;
                return mdb.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Parses the list like PQ.ToInList, splitting on commas and accepting quoted or N-quoted
        /// items. For example, X1, 'Y 2' becomes 'X1','Y 2'.
        /// </summary>
        private static string ToInList(string list)
        {
            var values = new List<string>();
            int i = 0;
            while (i < list.Length)
            {
                char c = list[i];
                if (c == ',' || char.IsWhiteSpace(c)) { i++; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < list.Length && list[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'')
                {
                    var value = new System.Text.StringBuilder();
                    i++;
                    while (i < list.Length)
                    {
                        if (list[i] == '\'')
                        {
                            if (i + 1 < list.Length && list[i + 1] == '\'') { value.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        value.Append(list[i++]);
                    }
                    values.Add(value.ToString());
                }
                else
                {
                    int end = list.IndexOf(',', i);
                    if (end < 0) end = list.Length;
                    values.Add(list.Substring(i, end - i).Trim());
                    i = end;
                }
            }
            return string.Join(",", values.Select(v => "'" + v.Replace("'", "''") + "'"));
        }
    }
}
