/*
 * Adds a per-area count to report rows: one query yields area_code and allcunt pairs, which are
 * matched by area onto rows the caller already built.
 */
using System;
using System.Collections.Generic;
using Apewer.Source;

namespace Warehouse.DAL.Report
{
    public partial class ProductionReportDal
    {
        /// <summary>
        /// 给每个车间的行加上 allcunt：sql 按车间（area_code）查出的数量，没有时为 0。
        /// </summary>
        static void SetCount(List<object> rows, IDbClient source, string sql)
        {
            var counts = new Dictionary<string, long>();
            using (var query = source.Query(sql))
            {
                if (!query.Success) throw new Exception(query.Message);
                // A null area_code is keyed as an empty string, and if two result rows share an
                // area, the later one wins.
                for (var r = 0; r < query.Rows; r++) counts[query.Text(r, "area_code") ?? ""] = query.Int64(r, "allcunt");
            }
            foreach (var row in rows)
            {
                var item = (IDictionary<string, object>)row;
                var area = Convert.ToString(item["area_code"]) ?? "";
                // An area missing from the query results gets 0L; for example, counts {A: 5} give
                // a row of area B an allcunt of 0.
                item["allcunt"] = counts.TryGetValue(area, out var count) ? count : 0L;
            }
        }
    }
}
