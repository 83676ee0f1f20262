/*
 * Builds the component virtual ID report. The static Query reads each assembly that has a virtual
 * ID and a visit to an M15-process workstation, filtered by time, serial, work order, area and
 * line. It fills one Row per matching visit. A second pass gathers the distinct virtual IDs,
 * queries compose_hist in batches of at most 5000, and copies the chosen string value back onto
 * the rows. SqlText escapes every filter value spliced into the SQL text.
 */
using Apewer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer.Source;
using One;
using One.Excel;

namespace One.MesGroup.Report.MES.Devices
{
    [Template("组件虚拟ID信息", "/report/mes/devices/serials-virtual-id")]
    public sealed class 组件虚拟ID信息 : TemplateBase
    {
        /// <summary>
        /// Gives Standard a selector for Profile and a delegate that calls Query after turning the
        /// condition's text fields into dates and value arrays.
        /// </summary>
        public override string Execute() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Query(db, x.BeginTime.AsDateTime(), x.EndTime.AsDateTime(), x.Serials.SplitValues(), x.WorkOrders.SplitValues(), x.LineIds.SplitValues(), x.AreaCodes.SplitValues()));

        /// <summary>
        /// 生成组件虚拟 ID 信息报表。
        /// </summary>
        /// <param name="begin">起始时间。包含。</param>
        /// <param name="end">结束时间。排除。</param>
        /// <param name="serials">组件序列号。</param>
        /// <param name="workorders">工单号。</param>
        /// <param name="lineIds">过滤叠层工站 line_id。</param>
        /// <param name="areaCodes">生产车间编码。</param>
        public static Row[] Query(IDbClient mes_main, DateTime? begin, DateTime? end, string[] serials, string[] workorders, string[] lineIds = null, string[] areaCodes = null)
        {
            if (mes_main == null) throw new ArgumentNullException(nameof(mes_main));

            // Trimmed, de-duplicated copies replace the inputs, so a serial repeated in the
            // request appears only once in the IN list.
            serials = serials.Trim().Distinct();
            workorders = workorders.Trim().Distinct();
            lineIds = lineIds.Trim().Distinct();
            areaCodes = areaCodes.Trim().Distinct();

            // A serial or work order list is enough on its own. Without either, both ends of the
            // time window are required, so a request with only a begin time fails here before any
            // SQL runs.
            if (serials.IsEmpty() && workorders.IsEmpty())
            {
                if (begin == null && end == null) throw new ArgumentException("未指定时间范围和组件序列号。");
                if (begin == null) throw new ArgumentException("未指定起始时间。");
                if (end == null) throw new ArgumentException("未指定结束时间。");
            }

            // filters.
            var filters = new List<string>();

            // Visit time filter: begin is inclusive and end is exclusive. Either bound may be
            // absent when serials or work orders narrow the query.
            if (begin != null) filters.Add($"v.wks_visit_date >= '{begin.Value.Sql()}'");
            if (end != null) filters.Add($"v.wks_visit_date < '{end.Value.Sql()}'");

            // Values are escaped by SqlText and quoted, so serials A and B become m.serial_nbr in
            // ('A','B').
            if (serials.NotEmpty()) filters.Add($@"m.serial_nbr in ('{string.Join("','", SqlText(serials))}')");
            if (workorders.NotEmpty()) filters.Add($@"m.workorder in ('{string.Join("','", SqlText(workorders))}')");
            if (areaCodes.NotEmpty()) filters.Add($@"w.area_code in ('{string.Join("','", SqlText(areaCodes))}')");
            if (lineIds.NotEmpty()) filters.Add($@"w.line_id in ('{string.Join("','", SqlText(lineIds))}')");

            // The M15 condition sits in the join, and the where clause then requires w.wks_id, so
            // only visits to M15 workstations survive. An assembly with several such visits yields
            // one row per visit, and each filter is appended below as an extra "and" line.
            var sql = $@"
select
    m.serial_nbr, m.workorder, m.vid,
    v.wks_visit_date as m15_visit,
    w.wks_desc as m15_wks_desc, w.area_code as m15_area_code, w.line_id as m15_line_id,
    l.descriptions as m15_line_desc
from assembly_status m
left join trace_workstation_visit v on m.serial_nbr = v.serial_nbr
left join config_workstation w on w.wks_id = v.wks_id and w.process_code = 'M15'
left join df_lines l on l.line_id = w.line_id
where m.vid is not null and w.wks_id is not null -- 必须有虚拟 ID，且已过叠层
";

            // Join filters.
            foreach (var f in filters) sql += $@"    and {f}
";

            Row[] rows = null;
            using (var x = mes_main.Query(sql, null))
            {
                // ThrowError.
                if (!x.Success) throw new SqlException(x, sql);

                var count = x.Rows;
                rows = new Row[count];
                for (int i = 0; i < count; i++)
                {
                    var row = new Row();
                    row.Serial = x.Text(i, "serial_nbr");
                    row.VirtualID = x.Text(i, "vid");
                    row.Workorder = x.Text(i, "workorder");
                    row.LineDesc = x.Text(i, "m15_line_desc");
                    row.OverlayWksDesc = x.Text(i, "m15_wks_desc");
                    // The visit time is read as a date and formatted through Lucid.
                    row.OverlayTraceTime = x.DateTime(i, "m15_visit").Lucid();
                    rows[i] = row;
                }
            }

            // 查询电池片串信息
            // 一次查询所有虚拟 ID，以优化性能。
            if (rows.Length > 0)
            {
                // Only distinct virtual IDs are collected, so each is sent to compose_hist once
                // even when several rows share it.
                var ids = rows.Select(x => x.VirtualID).Trim().Distinct();
                var unhandle = new Queue<string>(ids);
                var pack = new List<string>();
                var map = new Dictionary<string, string>(ids.Length);

                // The queue drains in packs of up to 5000 IDs, so 12000 IDs take three queries of
                // 5000, 5000 and 2000.
                while (true)
                {
                    // 检查是否完成。
                    if (unhandle.Count < 1) break;

                    // 一次最多查询 5000 条。
                    pack.Clear();
                    pack.Capacity = 5000;
                    while (unhandle.Count > 0 && (pack.Count < 5000)) pack.Add(unhandle.Dequeue());

                    // Rows come newest first (id desc); this ordering decides which history row
                    // supplies the value below.
                    var sql_zr = $@"
select
    virtual_id, zr21000, string_id
from mes_level2_iface.dbo.compose_hist
where virtual_id in ('{string.Join("', '", SqlText(pack))}')
order by id desc
";
                    using (var zr = mes_main.Query(sql_zr))
                    {
                        for (int i = 0; i < zr.Rows; i++)
                        {
                            var virtual_id = zr.Text(i, "virtual_id");
                            var string_1 = zr.Text(i, "zr21000");
                            var string_2 = zr.Text(i, "string_id");

                            if (virtual_id.IsEmpty()) continue;
                            // The first usable row per virtual ID wins, which is the highest id
                            // whose zr21000 or string_id is non-empty. A row with both empty adds
                            // nothing, so an older row can still supply the value.
                            if (map.ContainsKey(virtual_id)) continue;

                            // Within a row, zr21000 takes precedence over string_id.
                            if      (string_1.NotEmpty()) map.Add(virtual_id, string_1);
                            else if (string_2.NotEmpty()) map.Add(virtual_id, string_2);
                        }
                    }
                }

                // 将查询到的电池片串信息附加到最终结果中。
                foreach (var row in rows)
                {
                    // Rows with no virtual ID or no usable history keep StringInfo unset.
                    if (row.VirtualID.NotEmpty() && map.TryGetValue(row.VirtualID, out string string_info))
                    {
                        row.StringInfo = string_info;
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal: O'Neil becomes
        /// O''Neil. Null items stay null, and a null sequence yields an empty array.
        /// </summary>
        private static string[] SqlText(IEnumerable<string> values)
        {
            if (values == null) return new string[0];
            return values.Select(value => value == null ? null : value.Replace("'", "''")).ToArray();
        }

        [Serializable]
        public sealed class Row
        {
            [Caption("生产基地")]
            public string FactoryAlias { get; set; }

            [Caption("工单号")]
            public string Workorder { get; set; }

            [Caption("组件序列号")]
            public string Serial { get; set; }
            [Caption("线别")]
            public string LineDesc { get; set; }
            [Caption("虚拟 ID")]
            public string VirtualID { get; set; }

            [Caption("电池片串信息")]
            public string StringInfo { get; set; }

            [Caption("叠层机台")]
            public string OverlayWksDesc { get; set; }
            [Caption("叠层过站时间")]
            public string OverlayTraceTime { get; set; }
        }

        /// <summary>
        /// Request fields arrive as text; Execute splits the list fields with SplitValues and
        /// parses the times with AsDateTime.
        /// </summary>
        [Serializable]
        public sealed class Condition
        {
            public string Profile { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string WorkOrders { get; set; }

            public string Serials { get; set; }

            public string AreaCodes { get; set; }

            public string LineIds { get; set; }
        }
    }
}
