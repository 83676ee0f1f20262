/*
 * Copies hourly readings for one kind of device from the SCADA database into a report table,
 * keeping one row per equipment code per hour. The constructor opens both databases into the two
 * fields and calls Sync() until it returns false. Sync() picks a starting hour with GetHour and
 * hands each hour to the per-hour Sync overload. That overload reads the latest source row per
 * equipment in the hour, has Load fetch or insert that hour's destination rows, and copies the
 * values in. It then calls Save and Clear in that order. Program.CronBreaking stops work between
 * hours.
 */
namespace One.MesReport.Cron.Device
{
    using System;
    using System.Collections.Generic;
    using Apewer;
    using Apewer.Source;
    using One.MesReport;
    using One.MesReport.Device;

    [Cron(minutelyInterval: 60)]
    public class 德睿联排版机
    {
        /// <summary>
        /// Both clients are set only inside the constructor's using block and disposed at its end,
        /// so the other methods work only while called from within that block.
        /// </summary>
        private IDbClient ReportDB;
        private IDbClient ScadaDB;
        public 德睿联排版机()
        {
            // Without a SCADA source nothing runs and both fields stay null.
            if (One.OneSources.ContainsSCADA == false)
            {
                return;
            }

            using (var report = One.OneSources.MesReport(true))
            using (var scada = One.OneSources.GalvevexScada(true))
            {
                ReportDB = report;
                ScadaDB = scada;
                // A call returns true only after syncing 24 consecutive hours, so the loop starts
                // another pass from the newest destination reading; any shorter run ends it.
                while (Sync()) { }
            }
        }

        private bool Sync()
        {
            var srcTable = "Scada2_DRLPBJ_Data";
            var dstTable = TableAttribute.Parse<DRLPBJ>(true).Name;

            // The starting hour is synced again even though it already has stored rows, because
            // GetHour returns the hour holding the newest stored reading.
            var srcHour = GetHour(srcTable, dstTable);
            // A stamp below 1 ends the pass here without reading any hour.
            if (srcHour.Stamp() < 1)
            {
                return false;
            }

            var syncCount = Sync(srcTable, dstTable, srcHour);
            Logger.Write(this, $"已同步当前小时的 {syncCount} 行记录。", srcHour.Lucid(true, true, false, true));

            var nextHours = 0;
            var current = srcHour;
            // Tries at most 24 hours after the starting hour; an hour with no source rows skips
            // to the next hour that has some, and the pass ends when none is left.
            for (var nextHour = 0; nextHour <= 23; nextHour++)
            {
                // current advances before the sync, so the first try is the hour right after
                // srcHour.
                current = current.AddHours(1);

                var nextCount = Sync(srcTable, dstTable, current);
                if (nextCount < 1)
                {
                    // For an empty hour, this asks for the next hour with readings after it: if
                    // current is 10:00 and 14:00 comes back, current becomes 13:00 and the loop's
                    // AddHours(1) lands on 14:00. A cron break or no later hour ends the walk, and
                    // a skip still uses one of the 24 tries without counting in nextHours.
                    var later = Program.CronBreaking ? null : ScadaDB.NextReadingHour(srcTable, current.AddHours(1));
                    if (later == null) break;
                    current = later.Value.AddHours(-1);
                    continue;
                }

                nextHours += 1;
                Logger.Write(this, $"已同步后一小时的 {nextCount} 行记录。", current.Lucid(true, true, false, true));
            }

            // True comes back only when all 24 tries synced rows, which tells the constructor to
            // go round again.
            if (nextHours > 23)
            {
                return true;
            }

            // Some later hours synced but fewer than 24, so this run stops here.
            if (nextHours > 0)
            {
                return false;
            }

            // Reached only when no hour after srcHour had rows: the hour before srcHour is synced
            // once more, so its rows are rewritten from that hour's latest source readings.
            var lastHour = srcHour.AddHours(-1d);
            var lastCount = Sync(srcTable, dstTable, lastHour);
            if (lastCount > 0)
            {
                Logger.Write(this, $"已同步前一小时的 {lastCount} 行记录。", lastHour.Lucid(true, true, false, true));
            }
            return false;
        }

        /// <summary>
        /// Syncs the hour [begin, begin + 1h) and returns how many destination rows Save updated; 0
        /// means a cron break, no source rows, or nothing to save.
        /// </summary>
        private int Sync(string srcTable, string dstTable, DateTime begin)
        {
            if (Program.CronBreaking)
            {
                return 0;
            }

            var beginLucid = begin.Lucid(true, true, true, true);
            var endLucid = begin.AddHours(1d).Lucid(true, true, true, true);

            // For each equipment code, the inner query finds its latest ReadTime in the hour, and
            // the join brings back the full source row at that time plus the equipment name; two
            // rows with the same code and the same latest ReadTime both come back.
            var sql = $@"
select c.name as EquipmentName, b.*
from (
	select EquipmentCode, max(ReadTime) as ReadTime
	from {srcTable}
	where ReadTime >= '{beginLucid}' and ReadTime < '{endLucid}'
	group by EquipmentCode
) a
left join {srcTable} b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.ReadTime
left join FMM_Equipment c on c.Code = a.EquipmentCode
";
            DRLPBJ[] records = null;

            using (var query = (ScadaDB as IDbAdo).Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                var rows = query.Rows;
                // With no source rows the hour is left untouched: neither Load, Save nor Clear
                // runs.
                if (rows < 1)
                {
                    return 0;
                }

                // 查询远程数据在目标数据库中的记录。
                var codes = new List<string>(rows);
                // Codes are trimmed, empty ones skipped and duplicates dropped, so Load gets each
                // code once and the dictionary below has unique keys.
                for (var r = 0; r < rows; r++)
                {
                    var code = query.Text(r, "EquipmentCode").ToTrim();
                    if (!code.IsEmpty() && !codes.Contains(code))
                    {
                        codes.Add(code);
                    }
                }

                // 加载记录。
                records = Load(dstTable, begin, codes.ToArray());

                // 加载记录字典。
                var map = records.ToDictionary(x => x.Code);

                // 加载记录系统数据。
                var srcx = 0;
                for (var srcr = 0; srcr < rows; srcr++)
                {
                    var code = query.Text(srcr, "EquipmentCode").ToTrim();
                    if (!code.IsEmpty())
                    {
                        var readTime = query.DateTime(srcr, "ReadTime");
                        // Source rows with a null ReadTime are skipped, leaving that code's
                        // destination row as Load returned it; when two source rows share a code,
                        // the later one in the result overwrites the earlier.
                        if (readTime != null && map.TryGetValue(code, out var record))
                        {
                            record.Name = query.Text(srcr, "EquipmentName").ToTrim();
                            record.ReadDT = readTime.Value;
                            record.Read = readTime.Value.Stamp();
                            record.ReadLucid = readTime.Value.Lucid(true, true, true, true);
                            record.NormetoStatus = query.Int32(srcr, "NormetoStatus");
                            record.D9500 = query.Int32(srcr, "D9500");
                            record.D9570 = query.Int32(srcr, "D9570");
                            record.D9510 = query.Int32(srcr, "D9510");
                            record.D9512 = query.Int32(srcr, "D9512");
                            record.D9514 = query.Int32(srcr, "D9514");
                            record.D9516 = query.Int32(srcr, "D9516");
                            record.D9518 = query.Int32(srcr, "D9518");
                            record.D9520 = query.Int32(srcr, "D9520");
                            record.D9522 = query.Int32(srcr, "D9522");
                            record.D9524 = query.Int32(srcr, "D9524");
                            record.D9526 = query.Int32(srcr, "D9526");
                            record.D9528 = query.Int32(srcr, "D9528");
                            record.D9530 = query.Int32(srcr, "D9530");
                            record.D9532 = query.Int32(srcr, "D9532");
                            record.D9534 = query.Int32(srcr, "D9534");
                            record.D9536 = query.Int32(srcr, "D9536");
                            record.D9538 = query.Int32(srcr, "D9538");
                            record.D9540 = query.Int32(srcr, "D9540");
                            record.D9542 = query.Int32(srcr, "D9542");
                            record.D9544 = query.Int32(srcr, "D9544");
                            record.D9546 = query.Int32(srcr, "D9546");
                            record.D9548 = query.Int32(srcr, "D9548");
                            record.D9550 = query.Int32(srcr, "D9550");
                            record.D9552 = query.Int32(srcr, "D9552");
                            record.D9554 = query.Int32(srcr, "D9554");
                            record.D9556 = query.Int32(srcr, "D9556");

                            // 状态。
                            // 运行=1, 故障=2, 待料=3, 维护与保养=4
                            record.StatusValue = record.D9500;
                            record.StatusCode = record.StatusValue.ToString();
                            switch (record.StatusValue)
                            {
                                case 1:
                                    record.StatusName = "运行";
                                    break;
                                case 2:
                                    record.StatusName = "故障";
                                    break;
                                case 3:
                                    record.StatusName = "待料";
                                    break;
                                case 4:
                                    record.StatusName = "维护与保养";
                                    break;
                                default:
                                    record.StatusName = "";
                                    break;
                            }

                            // 产量。
                            var yields = new[]
                            {
                                // 顺序为 [0], [1], [2], [3], [4], [5], [6], [7], [8], ... [23]。
                                record.D9542, record.D9544, record.D9546, record.D9548, record.D9550, record.D9552, record.D9554, record.D9556,

                                record.D9510, record.D9512, record.D9514, record.D9516, record.D9518, record.D9520, record.D9522, record.D9524,
                                record.D9526, record.D9528, record.D9530, record.D9532, record.D9534, record.D9536, record.D9538, record.D9540,
                            };

                            // The hour of begin picks one of the 24 values: hour 0 reads D9542,
                            // hour 7 reads D9556, hour 8 reads D9510, and hour 23 reads D9540.
                            record.Yield = yields[begin.Hour];
                            srcx += 1;
                        }
                    }
                }
            }

            if (records is null)
            {
                return 0;
            }

            // Every loaded record is updated, including ones no source row filled; Clear runs
            // afterwards and deletes the rows of this hour whose _read is still 0.
            var saveCount = Save(records);
            Clear(dstTable, begin);

            return saveCount;
        }

        /// <summary>
        /// Returns the hour to start from. That is the hour of the newest _read stamp in the
        /// destination, so a stamp at 14:37 gives 14:00; for an empty destination it is the hour of
        /// the earliest source ReadTime. It throws when the source table has no rows.
        /// </summary>
        private DateTime GetHour(string srcTable, string dstTable)
        {
            var latest = ReportDB.Cell($"select max(_read) from {dstTable}").Int64();
            if (latest > 0)
            {
                var mark = latest.DateTime();
                return new DateTime(mark.Year, mark.Month, mark.Day, mark.Hour, 0, 0, 0);
            }

            // 从远程数据库查询最小时间。
            using (var query = (ScadaDB as IDbAdo).Query($"select min(ReadTime) from {srcTable}"))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                var time = query.DateTime(0, 0);
                if (time is null)
                {
                    throw new Exception($"表 GalvevexSCADA.{srcTable} 中无数据。");
                }

                var value = time.Value;
                return new DateTime(value.Year, value.Month, value.Day, value.Hour, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns one destination record per code, in the order of codes, for the hour of begin. A
        /// code with no row for that hour gets a new row holding only the code and the hour parts,
        /// inserted at once so the Update in Save has a row to change. An empty code list returns
        /// an empty array without querying.
        /// </summary>
        private DRLPBJ[] Load(string dstTable, DateTime begin, string[] codes)
        {
            if (codes.IsEmpty())
            {
                return new DRLPBJ[0];
            }

            var sql = $"select * from {dstTable}"
                + $" where _year = {begin.Year} and _month = {begin.Month} and _day = {begin.Day} and _hour = {begin.Hour}";

            var list = new List<DRLPBJ>();
            using (var query = (ReportDB as IDbAdo).Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                // 从查询中提取记录，并转换为字典。
                var records = query.Fill<DRLPBJ>().ToDictionary(x => x.Code);

                // 构造结果数组。
                for (var r = 0; r < codes.Length; r++)
                {
                    var code = codes[r];
                    if (records.TryGetValue(code, out var record))
                    {
                        list.Add(records[code]);
                    }
                    else
                    {
                        record = new DRLPBJ();
                        record.Code = codes[r];
                        record.Year = begin.Year;
                        record.Month = begin.Month;
                        record.Day = begin.Day;
                        record.Hour = begin.Hour;

                        var lastError = (ReportDB as IDbOrm).Insert(record);
                        if (lastError.NotEmpty())
                        {
                            throw new SqlException(lastError);
                        }

                        list.Add(record);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Updates each record in turn and returns the count; the first failure is logged with the
        /// record's read time and code and then thrown, so later records in the array are not
        /// updated.
        /// </summary>
        private int Save(DRLPBJ[] records)
        {
            if (records.IsEmpty())
            {
                return 0;
            }

            var saved = 0;

            var length = records.Length;
            for (var i = 0; i < length; i += 1)
            {
                var record = records[i];
                var lastError = (ReportDB as IDbOrm).Update(record);
                if (lastError.IsEmpty())
                {
                    saved++;
                    continue;
                }
                else
                {
                    Logger.Write(this, "保存失败。", $"Read={record.ReadLucid}", $"Code={record.Code}", lastError);
                    throw new SqlException(lastError);
                }
            }

            return saved;
        }

        /// <summary>
        /// Deletes the rows for the hour of begin whose _read is 0 and returns how many went; the
        /// caller ignores the count.
        /// </summary>
        private int Clear(string dstTable, DateTime begin)
        {
            var year = begin.Year;
            var month = begin.Month;
            var day = begin.Day;
            var hour = begin.Hour;

            var sql = $"delete {dstTable} where _year = {year} and _month = {month} and _day = {day} and _hour = {hour} and _read = 0";
            var halt = (ReportDB as IDbAdo).Execute(sql);
            if (!halt.Success)
            {
                throw new SqlException(halt);
            }

            return halt.Rows;
        }
    }
}
