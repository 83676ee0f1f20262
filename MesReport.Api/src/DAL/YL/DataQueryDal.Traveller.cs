/*
 * Helps build a traveller (process record) from query results. Attrs loads material attributes
 * keyed by part_nbr. SetLaminate and SetCompression each run one query and copy chosen columns of
 * its first row into the traveller row, which must be an IDictionary<string, object>. Each pair in
 * LaminateColumns names the source column first and the traveller column second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;

namespace Warehouse.DAL.YL
{
    public partial class DataQueryDal
    {
        /// <summary>层压记录的列与流转单上的列名。</summary>
        static readonly string[][] LaminateColumns = {
            new[] { "Position", "层压机台" }, new[] { "TemperatureSettingValue", "层压温度" }, new[] { "LaminateTimeValue", "层压时间" },
            new[] { "AerationTimeValue", "充气时间" }, new[] { "VacuumTimeValue", "抽真空时间" } };

        /// <summary>耐压测试查询给出的列，原名写入流转单。</summary>
        static readonly string[] CompressionColumns = { "耐压测试时间", "耐压测试机台名称", "耐压测试结果" };

        /// <summary>物料属性：第一列 part_nbr 为键，每行的各列（列名对文本）为值。</summary>
        private static Dictionary<string, TextSet> Attrs(string sql)
        {
            using (var context = new mesModel())
            {
                var attrs = new Dictionary<string, TextSet>();
                // Each row must include a part_nbr column. Every column, part_nbr included, is
                // stored as text.
                foreach (IDictionary<string, object> row in context.DynamicListFromSql(sql))
                {
                    var set = new TextSet();
                    foreach (var cell in row) set[cell.Key] = Extensions.GetText(cell.Value);
                    // When two rows share a part_nbr, the later row replaces the earlier one.
                    attrs[Extensions.GetText(row["part_nbr"])] = set;
                }
                return attrs;
            }
        }

        /// <summary>层压参数：sql 查到层压记录时把机台、温度与各段时间写入流转单的行，返回 true；查不到时返回 false。</summary>
        private static bool SetLaminate(object data, IDbClient source, string sql)
        {
            return Set(data, source, sql, LaminateColumns);
        }

        /// <summary>耐压测试：sql 查到测试记录时把时间、机台与结果写入流转单的行，返回 true；查不到时返回 false。</summary>
        private static bool SetCompression(object data, IDbClient source, string sql)
        {
            // The compression query already uses the traveller's column names, so each pair maps a
            // name to itself.
            return Set(data, source, sql, CompressionColumns.Select(x => new[] { x, x }).ToArray());
        }

        /// <summary>
        /// columns holds pairs of [source column, traveller column].
        /// </summary>
        static bool Set(object data, IDbClient source, string sql, string[][] columns)
        {
            // Only the first row is used. If there is no row, or the row is not a dictionary,
            // nothing is written and the method returns false.
            var row = source.Dynamic(sql).FirstOrDefault() as IDictionary<string, object>;
            if (row == null) return false;
            // data must be a dictionary row; any other type makes this cast throw. Source columns
            // are matched ignoring case. A missing source column writes null, and existing values
            // in the row are overwritten.
            var item = (IDictionary<string, object>)data;
            foreach (var column in columns)
                item[column[1]] = row.FirstOrDefault(x => string.Equals(x.Key, column[0], StringComparison.OrdinalIgnoreCase)).Value;
            return true;
        }
    }
}
