/*
 * Builds a report of warehouse return-log rows for one or more factories. Execute reads the query
 * condition, and for each factory it pulls return-log rows from that factory's warehouse database
 * through QueryBackLog. It then enriches them with module test data from the factory's module
 * database, passing serials to JoinSerial in batches of at most 1000; JoinSerial looks them up
 * through QuerySerial. The rows from all factories are collected into one list, which GenXlsx
 * writes as a workbook, and the same list is also saved as JSON.
 */
namespace One.MesGroup.Report.WH
{
    using Apewer.Source;
    using NPOI.XSSF.UserModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using One;
    using One.MesFactory;
    using One.Wms;

    /// <summary>
    /// 退库履历报表。
    /// </summary>
    [Template("退库历史")]
    public class 退库历史 : TemplateBase
    {
        /// <summary>
        /// Every failure path returns a localized message string; a null return means both files
        /// were saved.
        /// </summary>
        public override string Execute()
        {
            // Task.Condition is JSON that maps onto Input; if it cannot be mapped, the next check
            // stops the report with message 300040.
            var input = Apewer.Json.From(Task.Condition).Object<退库历史.Input>();
            if (input == null)
            {
                var lno = 300040;
                return Lang.First(lno, "查询条件无效");
            }
            if (input.Factories.IsEmpty())
            {
                var lno = 300041;
                return Lang.First(lno, "未指定生产基地。");
            }
            // 查询数据。
            var list = new List<退库历史.Output>();
            // Factories are processed in the order they were given.
            foreach (var key in input.Factories)
            {
                var factory = Poly.GetFactory(key);
                // An unknown factory key stops the whole report with message 300042, even if
                // earlier factories already produced rows.
                if (!factory)
                {
                    var lno = 300042;
                    return Lang.First(lno, "没有指定有效的生产基地。");
                }
                using (var wms = Poly.WhDB(key))
                {
                    // Pallets is one string holding one pallet number per line; the lines become
                    // the pallet filter of the query.
                    var pallets = input.Pallets.SplitLines();
                    var records = this.QueryBackLog(wms, input.Begin, input.End, pallets);
                    // A site with no rows is skipped; the report ends with "no data" only when no
                    // site returns rows.
                    if (records.IsEmpty())
                    {
                        continue;
                    }

                    using (var poly = Poly.PolyDB(key))
                    {
                        // Serial numbers are de-duplicated first, so a serial that appears on
                        // several return rows is looked up only once.
                        var queue = new Queue<string>(Apewer.TextUtility.Distinct(records.Select(x => x.serial_nbr).ToArray()));
                        var temp = new List<string>(1000);
                        while (queue.Count > 0)
                        {
                            var one = queue.Dequeue();
                            temp.Add(one);
                            // The loop sends a lookup for each full batch of 1000. For example,
                            // 2500 distinct serials go out as 1000 and 1000 here, and the last 500
                            // go out after the loop.
                            if (temp.Count >= 1000)
                            {
                                this.JoinSerial(poly, temp.ToArray(), records);
                                temp.Clear();
                            }
                        }
                        // This sends the remainder that did not fill a batch; it is skipped when
                        // the count was an exact multiple of 1000.
                        if (temp.Count > 0)
                        {
                            this.JoinSerial(poly, temp.ToArray(), records);
                        }
                    }

                    foreach (var record in records)
                    {
                        // The factory is stamped on each row after the lookup so that rows from
                        // different factories stay distinguishable once they are merged into one
                        // list.
                        record.factory_profile = factory.Profile;
                        record.factory_alias = factory.Alias;
                    }
                    list.AddRange(records);
                }
            }
            if (list.Count == 0)
            {
                var lno = 300035;
                return Lang.First(lno, "没有数据。");
            }
            // 文件名。
            var name = $"【{Apewer.ClockUtility.DateTime(input.Begin).Lucid(true, false, false, false)}-{Apewer.ClockUtility.DateTime(input.End).Lucid(true, false, false, false)}】";
            // The name lists every requested factory, including factories that returned no rows.
            // GetFactory is called again here, and the earlier loop has already rejected invalid
            // keys.
            foreach (var key in input.Factories)
            {
                var factory1 = Poly.GetFactory(key);
                name += $"【{factory1.Alias}";
                name += $"】";
            }
            // The name is cut to 50 characters, so with many factories the last alias or its
            // closing bracket may be cut off.
            if (name.Length > 50)
            {
                name = name.Substring(0, 50);
            }
            // 数据。
            var json = Apewer.Json.From(list);
            base.SaveFile("table.json", json.ToString().Bytes(), false);
            // The workbook name is the localized report title followed by the date range and
            // factory brackets.
            base.SaveFile($"{Lang.First(300186, "退库历史")}{name}.xlsx", GenXlsx(list), true);
            return null;
        }

        /// <summary>
        /// Builds the filter clauses from the time range and the pallet list, then returns one row
        /// for each module serial on each returned pallet, newest return first.
        /// </summary>
        private 退库历史.Output[] QueryBackLog(IDbClient wms, string begin, string end, string[] pallets)
        {
            var wheres = new List<string>();
            // An empty or unparseable begin or end adds no bound, so that side of the range is
            // open.
            if (begin.NotEmpty())
            {
                // 解析时间段。
                var ba = Apewer.ClockUtility.Parse(begin);
                if (ba != null)
                {
                    // The lower bound is inclusive and the upper bound at 123 is exclusive, so
                    // adjacent ranges do not overlap.
                    wheres.Add($"bl.back_stamp >= {ba.Value.Stamp()}");
                }
            }
            if (end.NotEmpty())
            {
                // 解析时间段。
                var ba = Apewer.ClockUtility.Parse(end);
                if (ba != null)
                {
                    wheres.Add($"bl.back_stamp < {ba.Value.Stamp()}");
                }
            }
            // The pallet list is de-duplicated before it builds the IN list.
            pallets = pallets != null ? Apewer.TextUtility.Distinct(pallets) : null;
            if (pallets.NotEmpty())
            {
                // Single quotes are doubled because the pallet numbers are written straight into
                // the SQL text as string literals.
                var escaped = pallets.Select(x => x == null ? x : x.Replace("'", "''")).ToArray();
                wheres.Add($"bl.palletno in ('{escaped.Join("', '")}')");
            }

            // 拼接 where 条件。
            string whes = "";
            foreach (var item in wheres)
            {
                // Each clause starts with "and" because it is appended after the fixed condition
                // "asm.serial_nbr is not null" in the query.
                whes += $"and {item}\r\n";
            }

            // The filter on a non-null serial drops return rows with no matching assembly row.
            // Column names match the Output properties; for example, mod_spec_value is renamed
            // family_code.
            var sql = $@"
select
    bl.location_name,
    bl.back_stamp,
    bl.remark,
    bl.palletno,
    p.mod_spec_value as family_code,
    asm.serial_nbr
from wh_back_log bl
left join wh_pack_pallets p on p._key = bl.pallet_key and p._flag = 1
left join wh_assembly_status asm on asm.pallet_nbr = bl.palletno and asm.applyId = p.applyId and asm._flag = 1
where asm.serial_nbr is not null
{whes}
order by bl.back_stamp desc, asm.serial_nbr
";
            using (var query = wms.Query(sql))
            {
                // A failed query throws, which aborts the whole report rather than skipping the
                // factory.
                if (!query.Success) throw new SqlException(query.Message);
                return query.Fill<退库历史.Output>();
            }
        }

        /// <summary>
        /// Looks up one batch of serials and then scans all records of the factory. Only the
        /// records whose serial is in this batch find a match, so across all batches each record is
        /// filled once.
        /// </summary>
        private void JoinSerial(IDbClient poly, string[] sns, 退库历史.Output[] records)
        {
            // 查询组件信息。
            var dic = this.QuerySerial(poly, sns);
            // 联接。
            foreach (var item in records)
            {
                Serial sn;
                // Records whose serial is empty or not found in the module database keep default
                // values: null text, zero numbers and a zero stamp, which show as empty test
                // times.
                if (!item.serial_nbr.IsEmpty() && dic.TryGetValue(item.serial_nbr, out sn))
                {
                    // Serial.serial_current is stored as the current grade.
                    item.current_grade = sn.serial_current;
                    item.serial_color = sn.serial_color;
                    item.iv_voc = sn.iv_voc;
                    item.iv_isc = sn.iv_isc;
                    item.iv_pmax = sn.iv_pmax;
                    item.iv_vpm = sn.iv_vpm;
                    item.iv_ipm = sn.iv_ipm;
                    item.iv_ff = sn.iv_ff;
                    // Only the test stamp is copied; Output.iv_lucid formats it when the row is
                    // read.
                    item.iv_stamp = sn.iv_stamp;
                }
            }
        }

        /// <summary>
        /// Looks up the given serials in the module database and returns them keyed by serial
        /// number; an empty input, or a factory without a module database, returns an empty map
        /// without querying.
        /// </summary>
        private Dictionary<string, Serial> QuerySerial(IDbClient poly, string[] serials)
        {
            if (poly == null || serials.IsEmpty()) return new Dictionary<string, Serial>();

            // Quotes are doubled for the same reason as the pallet filter, since serials are
            // written into the IN list as literals.
            var join = serials.Select(x => x == null ? x : x.Replace("'", "''")).ToArray().Join("', '");
            var sql = $@"
select
    serial_nbr,
    serial_current, serial_color,
    iv_voc, iv_isc, iv_pmax, iv_vpm, iv_ipm, iv_ff, iv_stamp, iv_lucid
from serial
where serial_nbr in ('{join}')";
            Serial[] serialss = null;
            using (var query = poly.Query(sql))
            {
                if (!query.Success) throw new SqlException(query.Message);
                serialss = query.Fill<Serial>();
            }
            // The result is keyed by serial_nbr, which is what JoinSerial matches against.
            return OneExtensions.ToDictionary(serialss, x => x.serial_nbr);
        }

        private byte[] GenXlsx(List<退库历史.Output> list)
        {
            var wb = new XSSFWorkbook();
            // cs_text is for data cells: thin borders and centred text. cs_head adds a solid
            // sea-green fill and an 11-point bold font.
            var cs_text = wb.CreateCellStyle();
            var cs_head = wb.CreateCellStyle();
            cs_head.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
            cs_head.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            var cs_font = (XSSFFont)wb.CreateFont();
            cs_font.FontHeightInPoints = 11;
            cs_font.IsBold = true;
            cs_head.SetFont(cs_font);

            cs_head.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            cs_head.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            cs_head.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            cs_head.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            cs_text.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            cs_text.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            cs_text.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            cs_text.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            cs_text.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cs_head.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

            var sheet = wb.CreateSheet("sheet1");
            // The titles match the values at 264 by position, so a column must be added or moved
            // in both lists at the same index.
            string[] titles = new string[]
            {
                Lang.First(300001, "生产基地"),
                Lang.First(300149, "库位"),
                Lang.First(300170, "退库时间"),
                Lang.First(300178, "备注"),
                Lang.First(300068, "组件序列号"),
                Lang.First(300173, "规格型号"),
                Lang.First(300069, "托盘号"),
                Lang.First(300154, "电流档位"),
                Lang.First(300179, "组件颜色"),
                Lang.First(300180, "开路电压VOC"),
                Lang.First(300181, "短路电流ISC"),
                Lang.First(300182, "最大功率PMAX"),
                Lang.First(300183, "最大功率电压VPM"),
                Lang.First(300184, "最大功率电流IPM"),
                Lang.First(300185, "填充因子"),
                Lang.First(300070, "测试时间"),
            };
            var row = sheet.CreateRow(0);
            for (var n = 0; n < titles.Length; n++)
            {
                var cell = row.CreateCell(n);
                cell.SetCellValue(titles[n]);
                cell.CellStyle = cs_head;
            }

            foreach (var item in list)
            {
                // The times are written as the formatted back_lucid and iv_lucid strings, which
                // are empty when the stamp is 0. factory_profile appears only in the JSON file,
                // not in the sheet.
                sheet.AddCells(new object[]
                {
                    item.factory_alias,
                    item.location_name,
                    item.back_lucid,
                    item.remark,
                    item.serial_nbr,
                    item.family_code,
                    item.palletno,
                    item.current_grade,
                    item.serial_color,
                    item.iv_voc,
                    item.iv_isc,
                    item.iv_pmax,
                    item.iv_vpm,
                    item.iv_ipm,
                    item.iv_ff,
                    item.iv_lucid,
                }, cs_text);
            }
            return wb.ToBytes();
        }
        /// <summary>
        /// 输入。
        /// </summary>
        class Input
        {
            /// <summary>
            /// 查询的生产基地。
            /// </summary>
            public string[] Factories { get; set; }
            /// <summary>
            /// 要查询的托盘号。为空时查询全部托盘。
            /// </summary>
            public string Pallets { get; set; }
            /// <summary>
            /// 查询的时间区间。
            /// </summary>
            public string Begin { get; set; }
            /// <summary>
            /// 查询的时间区间。
            /// </summary>
            public string End { get; set; }
        }
        /// <summary>
        /// 输出。
        /// </summary>
        class Output : WhBackLog
        {
            /// <summary>
            /// Set by Execute from the factory after the lookup, not by the query.
            /// </summary>
            public string factory_profile { get; set; }
            /// <summary>
            /// 基地名称
            /// </summary>
            public string factory_alias { get; set; }
            /// <summary>
            /// 退库库位。
            /// </summary>
            public string location_name { get; set; }
            /// <summary>
            /// 退库时间。
            /// </summary>
            public long back_stamp { get; set; }
            /// <summary>
            /// 退库时间。
            /// </summary>
            public string back_lucid { get { return back_stamp == 0 ? "" : back_stamp.DateTime().Lucid(true, true, true, false); } }
            /// <summary>
            /// 备注。
            /// </summary>
            public string remark { get; set; }
            /// <summary>
            /// 托盘号。
            /// </summary>
            public string palletno { get; set; }
            /// <summary>
            /// 组件序列号。
            /// </summary>
            public string serial_nbr { get; set; }            
            /// <summary>
            /// 规格型号。
            /// </summary>
            public string family_code { get; set; }
            /// <summary>
            /// 电流档位。
            /// </summary>
            public string current_grade { get; set; }
            /// <summary>
            /// 组件颜色。
            /// </summary>
            public string serial_color { get; set; }
            /// <summary>
            /// 开路电压VOC。
            /// </summary>
            public double iv_voc { get; set; }
            /// <summary>
            /// 短路电流ISC。
            /// </summary>
            public double iv_isc { get; set; }
            /// <summary>
            /// 最大功率PMAX。
            /// </summary>
            public double iv_pmax { get; set; }
            /// <summary>
            /// 最大功率电压VPM。
            /// </summary>
            public double iv_vpm { get; set; }
            /// <summary>
            /// 最大功率电流IPM。
            /// </summary>
            public double iv_ipm { get; set; }
            /// <summary>
            /// 填充因子。
            /// </summary>
            public double iv_ff { get; set; }
            /// <summary>
            /// 测试时间。
            /// </summary>
            public long iv_stamp { get; set; }
            /// <summary>
            /// 测试时间。
            /// </summary>
            public string iv_lucid { get { return iv_stamp == 0 ? "" : iv_stamp.DateTime().Lucid(true, true, true, false); } }
        }
    }
}
