/*
 * Reads active areas and lines from the MES database and builds sorted Area objects, each with its
 * lines attached. ListAreas loads and sorts the areas, then calls ListLines and groups the result
 * by area code. Both methods keep only rows whose codes are canonical integer text, so matching
 * area codes are equal strings. A failed query throws SqlException.
 */
using Apewer;
using Apewer.Source;
using One.MesReport.Home;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Mes
{
    public class Service : IDisposable
    {
        /// <summary>
        /// 获取 Apewer.Source.IDbClient 对象。
        /// </summary>
        public IDbClient Source { get; private set; }

        public Service(IDbClient mes_main = null)
        {
            // When no client is passed, the service opens its own through OneSources.
            Source = mes_main ?? OneSources.MesMain(true);
        }

        /// <summary>
        /// Disposes Source even when the client was passed in by the caller.
        /// </summary>
        public virtual void Dispose() => RuntimeUtility.Dispose(Source);

        public Area[] ListAreas()
        {
            var tuples = new List<Tuple<int, string>>();

            void load()
            {
                using (var query = Source.Query("select area_code, descriptions from df_areas where active_flag = 1"))
                {
                    if (!query.Success) { throw new SqlException(query); }

                    var rows = query.Rows;
                    tuples.Capacity = rows;
                    for (var i = 0; i < query.Rows; i++)
                    {
                        var code = query.Text(i, 0);
                        if (code.IsEmpty()) continue;
                        // Keeps only codes whose integer form prints back the same, so "007"
                        // (which prints as "7") is skipped.
                        if (code.Int32().ToString() != code) continue;
                        var desc = query.Text(i, 1);
                        // An area with no description shows its code instead.
                        if (desc.IsEmpty()) desc = code;
                        tuples.Add(new Tuple<int, string>(code.Int32(), desc));
                    }
                }
            }
            load();

            // Sorts by the integer code, so area 2 comes before area 10.
            tuples.Sort((a, b) => a.Item1.CompareTo(b.Item1));

            var areas = tuples.Select(x => new Area
            {
                Code = x.Item1.ToString(),
                Desc = x.Item2
            }).ToArray();

            // Loads all lines once and shares them across every area, rather than querying once
            // per area.
            var lines = ListLines();
            foreach (var area in areas)
            {
                // Codes on both sides were rebuilt from ints with ToString, so equal numbers give
                // equal strings.
                area.Lines = lines.FindAll(x => x.AreaCode == area.Code);
            }

            return areas;
        }

        public Line[] ListLines()
        {
            var lines = new List<Tuple<int, int, string>>();

            void load()
            {
                using (var query = Source.Query("select line_id, descriptions, area_code from df_lines where active_flag = 1"))
                {
                    if (!query.Success) { throw new SqlException(query); }

                    var rows = query.Rows;
                    lines.Capacity = rows;
                    for (var i = 0; i < query.Rows; i++)
                    {
                        var code = query.Text(i, 0);
                        var code_int = code.Int32();

                        var desc = query.Text(i, 1);

                        var group_text = query.Text(i, 2);
                        var group_int = group_text.Int32();

                        // 检查 code, group
                        if (group_text.IsEmpty()) continue;
                        // A line is kept only if both its area code and its line id are canonical
                        // integer text, as in ListAreas.
                        if (group_int.ToString() != group_text) continue;
                        if (code.IsEmpty()) continue;
                        if (code_int.ToString() != code) continue;
                        if (desc.IsEmpty()) desc = code;

                        // 添加到 line 列表。
                        lines.Add(new Tuple<int, int, string>(group_int, code_int, desc));
                    }
                }
            }
            load();

            // Sorts by area code first and then by line id within each area.
            lines.Sort((a, b) =>
            {
                var item_1 = a.Item1.CompareTo(b.Item1); if (item_1 != 0) { return item_1; }
                return a.Item2.CompareTo(b.Item2);
            });

            return lines.Select(x => new Line
            {
                AreaCode = x.Item1.ToString(),
                Id = x.Item2.ToString(),
                Desc = x.Item3
            }).ToArray();
        }
    }
}
