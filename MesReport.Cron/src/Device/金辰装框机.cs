/*
 * Copies, for each equipment code and each hour, the latest source reading from Scada2_JCZKJ_Data
 * into the report table mapped by JCZKJ, keeping one report row per code and hour. The constructor
 * opens both clients and calls the hour-level Sync until it returns false. That Sync picks a start
 * hour with GetHour and then syncs that hour, later hours and sometimes the hour before. Each hour
 * passes through the per-hour Sync, which calls Load to get or create the rows, fills them from
 * the source query, then calls Save and Clear. A failed query, insert, update or delete throws
 * SqlException.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;
using One;
using One.MesReport.Device;

namespace One.MesReport.Cron.Device
{
    [Cron(60)]
    public class 金辰装框机
    {

        public 金辰装框机()
        {
            // Without SCADA sources nothing runs, and neither client is opened.
            if (!OneSources.ContainsSCADA) return;
            // Both clients stay open across every pass of the loop, which repeats only while a
            // pass returns true, that is, after 24 later hours were synced in one pass.
            using (IDbClient report = OneSources.MesReport())
            using (IDbClient scada = OneSources.GalvevexScada())
                while (Sync(scada, report)) ;
        }

        /// <returns>以还需要继续同步则返回 true。</returns>
        bool Sync(IDbClient scada, IDbClient report)
        {
            string s_table = "Scada2_JCZKJ_Data";
            string d_table = TableAttribute.Parse<JCZKJ>().Name;

            // 获取当前处理的小时。
            var hour = GetHour(scada, report, s_table, d_table);
            // A start hour whose stamp is below 1 ends the run with nothing synced.
            if (hour.Stamp() < 1L) return false;

            // 同步当前小时。
            int sj = Sync(scada, report, s_table, d_table, hour);
            Logger.Write(this, string.Format("已同步当前小时的 {0} 行记录。", sj), hour.Lucid(true, true, false, true));

            // 同步后面所有小时，跳过没有记录的小时，直到源表没有更多记录为止。
            var end = hour;
            int sync_later_hours = 0;
            // At most 24 hours that actually produced rows are counted; empty hours are skipped
            // and do not count.
            while (sync_later_hours < 24)
            {
                end = end.AddHours(1);
                int s = Sync(scada, report, s_table, d_table, end);  // 已同步行数。
                if (s < 1)
                {
                    // When the source has no rows for this hour, NextReadingHour is asked for the
                    // next hour with readings. CronBreaking counts as there being none, which
                    // stops the loop.
                    var next = Program.CronBreaking ? null : scada.NextReadingHour(s_table, end.AddHours(1));
                    if (next == null) break;
                    // Setting end one hour before the found hour makes the AddHours(1) at the top
                    // of the loop land exactly on it. For example, if the next reading hour is
                    // 14:00, end becomes 13:00 and is then advanced to 14:00.
                    end = next.Value.AddHours(-1);
                    continue;
                }
                sync_later_hours++;
                Logger.Write(this, string.Format("已同步后一小时的 {0} 行记录。", s), end.Lucid(true, true, false, true));
            }

            // 超过站内最大数据量就不再继续了。
            if (sync_later_hours > 23) return true;

            // 没有后面的数据就继续同步前面的。
            if (sync_later_hours > 0) return false;

            // 同步前一个小时的数据。
            var begin = hour.AddHours(-1);
            int count = Sync(scada, report, s_table, d_table, begin);
            if (count > 0) Logger.Write(this, string.Format("已同步前一小时的 {0} 行记录。", count), begin.Lucid(true, true, false, true));
            return false;
            
        }

        /// 同步源表指定小时的所有记录到目标表。
        /// <returns>已同步的行数。</returns>
        int Sync(IDbClient scada, IDbClient report, string srcTable, string dstTable, DateTime begin)
        {
            // Returning 0 while CronBreaking is set makes every caller treat the hour as empty, so
            // the outer loops wind down.
            if (Program.CronBreaking) return 0;
            string min = begin.Lucid();
            // The window is half-open. For begin = 08:00 it covers ReadTime >= 08:00 and < 09:00,
            // so a reading at exactly 09:00 belongs to the next hour.
            string max = begin.AddHours(1).Lucid();
            // The inner query finds each code's latest ReadTime in the window, and the self-join
            // fetches the full row at that time. If several rows share that maximum time, the code
            // appears on more than one row.
            string commandText = $@"
select c.name as EquipmentName, b.*
from (
	select EquipmentCode, max(ReadTime) as ReadTime
	from {srcTable}
	where ReadTime >= '{min}' and ReadTime < '{max}'
	group by EquipmentCode
) a
left join {srcTable} b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.ReadTime
left join FMM_Equipment c on c.Code = a.EquipmentCode
";


            JCZKJ[] items = null;
            using (IQuery query = scada.Query(commandText))
            {
                // Any failure throws rather than returning a count, so the hour-level loops stop.
                if (!query.Success) throw new SqlException(query);

                // 查询无记录就直接返回了。
                int rows = query.Rows;
                if (rows < 1) return 0;

                // 获取设备编码数组。
                var codes = new List<string>(rows);
                for (int row = 0; row < rows; row++)
                {
                    var code = query.Text(row, "EquipmentCode").ToTrim();
                    // Empty and repeated codes are left out here, so Load gets each code once.
                    if (code.IsEmpty() || codes.Contains(code)) continue;
                    codes.Add(code);
                }

                // 加载一批已有记录。
                items = Load(report, dstTable, begin, codes.ToArray());
                // Each code is listed once above, so Load returns one row per code.
                var dictionary = items.ToDictionary(x => x.Code);

                // 遍历查询到的结果，并更新对应的记录。
                int synced = 0;
                for (int row = 0; row < rows; row++)
                {
                    var code = query.Text(row, "EquipmentCode").ToTrim();
                    // Rows without a code or a ReadTime are skipped, and their item keeps the
                    // values Load gave it.
                    if (code.IsEmpty()) continue;

                    var read = query.DateTime(row, "ReadTime");
                    if (read == null) continue;

                    JCZKJ item;
                    // A code that appears on several rows updates the same item each time, so the
                    // values from the last such row remain.
                    if (dictionary.TryGetValue(code, out item))
                    {
                        item.Name = query.Text(row, "EquipmentName").ToTrim();

                        item.ReadDT = read.Value;
                        item.Read = read.Value.Stamp();
                        item.ReadLucid = read.Value.Lucid();

                        item.NormetoStatus = query.Int32(row, "NormetoStatus");

                        item.DB_131_00 = query.Int32(row, "DB_131_00");

                        item.DB_131_50 = query.Int32(row, "DB_131_50");
                        item.DB_131_52 = query.Int32(row, "DB_131_52");
                        item.DB_131_54 = query.Int32(row, "DB_131_54");
                        item.DB_131_56 = query.Int32(row, "DB_131_56");

                        item.DB_131_02 = query.Int32(row, "DB_131_02");
                        item.DB_131_04 = query.Int32(row, "DB_131_04");
                        item.DB_131_06 = query.Int32(row, "DB_131_06");
                        item.DB_131_08 = query.Int32(row, "DB_131_08");
                        item.DB_131_10 = query.Int32(row, "DB_131_10");
                        item.DB_131_12 = query.Int32(row, "DB_131_12");
                        item.DB_131_14 = query.Int32(row, "DB_131_14");
                        item.DB_131_16 = query.Int32(row, "DB_131_16");
                        item.DB_131_18 = query.Int32(row, "DB_131_18");
                        item.DB_131_20 = query.Int32(row, "DB_131_20");
                        item.DB_131_22 = query.Int32(row, "DB_131_22");
                        item.DB_131_24 = query.Int32(row, "DB_131_24");
                        item.DB_131_26 = query.Int32(row, "DB_131_26");
                        item.DB_131_28 = query.Int32(row, "DB_131_28");
                        item.DB_131_30 = query.Int32(row, "DB_131_30");
                        item.DB_131_32 = query.Int32(row, "DB_131_32");
                        item.DB_131_34 = query.Int32(row, "DB_131_34");
                        item.DB_131_36 = query.Int32(row, "DB_131_36");
                        item.DB_131_38 = query.Int32(row, "DB_131_38");
                        item.DB_131_40 = query.Int32(row, "DB_131_40");
                        item.DB_131_42 = query.Int32(row, "DB_131_42");
                        item.DB_131_44 = query.Int32(row, "DB_131_44");
                        item.DB_131_46 = query.Int32(row, "DB_131_46");
                        item.DB_131_48 = query.Int32(row, "DB_131_48");

                        // 状态。
                        item.StatusValue = item.DB_131_00;
                        item.StatusCode = item.StatusValue.ToString();
                        switch (item.StatusValue)
                        {
                            case 1: item.StatusName = "运行"; break;
                            case 2: item.StatusName = "手动"; break;
                            case 3: item.StatusName = "故障"; break;
                            case 4: item.StatusName = "急停"; break;
                            case 5: item.StatusName = "空闲"; break;
                            default: item.StatusName = ""; break;
                        }

                        // 根据小时，获取生产时个目数。
                        int[] hours = new[] { item.DB_131_02, item.DB_131_04, item.DB_131_06, item.DB_131_08, item.DB_131_10, item.DB_131_12, item.DB_131_14, item.DB_131_16, item.DB_131_18, item.DB_131_20, item.DB_131_22, item.DB_131_24, item.DB_131_26, item.DB_131_28, item.DB_131_30, item.DB_131_32, item.DB_131_34, item.DB_131_36, item.DB_131_38, item.DB_131_40, item.DB_131_42, item.DB_131_44, item.DB_131_46, item.DB_131_48 };
                        // The 24 counters are ordered by hour of day, so begin.Hour selects one of
                        // them. Hour 0 reads DB_131_02, hour 5 reads DB_131_12 and hour 23 reads
                        // DB_131_48.
                        item.Yield = hours[begin.Hour];

                        synced++;
                    }
                }
            }

            // 保存。
            if (items == null) return 0;
            // Save updates every item Load returned, including items that no usable source row
            // filled.
            int count = Save(report, items);

            // 完成后删除没有 SCADA 数据的记录。
            Clear(report, dstTable, begin);

            // The count is the number of rows saved, not the number of source rows matched.
            return count;
        }

        DateTime GetHour(IDbClient scada, IDbClient report, string srcTable, string dstTable)
        {
            // The latest _read stamp already in the report table sets the resume hour, truncated
            // to the whole hour. Only when no stamp above 0 exists does it fall back to the source
            // table's earliest reading.
            long rs = report.Cell("select max(_read) from " + dstTable).Int64();
            if (rs > 0L)
            {
                var ts = rs.DateTime();
                return new DateTime(ts.Year, ts.Month, ts.Day, ts.Hour, 0, 0, 0);
            }
            using (IQuery query = scada.Query("select min(ReadTime) from " + srcTable))
            {
                if (!query.Success) throw new SqlException(query);
                var min = query.DateTime(0, 0);
                // An empty source table is an error, not a quiet stop.
                if (!min) throw new Exception("表 GalvevexSCADA." + srcTable + " 中无数据。");
                var value = min.Value;
                return new DateTime(value.Year, value.Month, value.Day, value.Hour, 0, 0, 0);
            }
        }

        JCZKJ[] Load(IDbClient report, string dstTable, DateTime begin, string[] codes)
        {
            // With no codes, no query is run and no rows are inserted.
            if (codes.IsEmpty()) return new JCZKJ[0];

            // Rows are located by their stored year, month, day and hour parts, not by a time
            // range.
            string sql = $@"select * from {dstTable} where _year = {begin.Year} and _month = {begin.Month} and _day = {begin.Day} and _hour = {begin.Hour}";

            var list = new List<JCZKJ>();
            using (IQuery query = report.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                var array = query.Fill<JCZKJ>();
                // Keying by Code assumes this hour holds at most one stored row per code.
                var dictionary = array.ToDictionary(x => x.Code);
                for (int i = 0; i < codes.Length; i++)
                {
                    string code = codes[i];
                    JCZKJ item;
                    // An existing row is reused as it is. Only codes with no row for this hour get
                    // a new one, which is inserted right away with just the code and hour parts
                    // set, and the result follows the order of codes.
                    if (dictionary.TryGetValue(code, out item))
                    {
                        list.Add(dictionary[code]);
                        continue;
                    }
                    item = new JCZKJ();
                    item.Code = codes[i];
                    item.Year = begin.Year;
                    item.Month = begin.Month;
                    item.Day = begin.Day;
                    item.Hour = begin.Hour;
                    var jr = report.Insert(item);
                    // Insert reports failure through a non-empty message, which is thrown.
                    if (jr.NotEmpty()) throw new SqlException(jr);
                    list.Add(item);
                }
            }
            return list.ToArray();
        }


        /// <summary>
        /// Each record is updated one at a time. The first failure is logged with its read time and
        /// code and then thrown, so records before it stay updated and records after it are not
        /// attempted.
        /// </summary>
        int Save(IDbClient report, JCZKJ[] records)
        {
            if (records.IsEmpty()) return 0;
            int count = 0;
            for (int i = 0, length = records.Length; i < length; i++)
            {
                var record = records[i];
                string ur = report.Update(record);
                if (ur.IsEmpty()) count++;
                else
                {
                    Logger.Write(this, "保存失败。", "Read=" + record.ReadLucid, "Code=" + record.Code, ur);
                    throw new SqlException(ur);
                }
            }
            return count;
        }

        int Clear(IDbClient report, string dstTable, DateTime begin)
        {
            int year = begin.Year;
            int month = begin.Month;
            int day = begin.Day;
            int hour = begin.Hour;
            // Deletes this hour's rows whose _read is still 0, which include any placeholder rows
            // that were inserted but never filled. If they stayed, they would not move the
            // max(_read) that GetHour resumes from.
            string sql = $@"delete {dstTable} where _year = {year} and _month = {month} and _day = {day} and _hour = {hour} and _read = 0";
            var er = report.Execute(sql, null, false);
            if (!er.Success) throw new SqlException(er);
            // Returns the number of deleted rows, which the per-hour Sync ignores.
            return er.Rows;
        }

        
    }
}
