/*
 * Copies laminator records from per-area source databases into a Level2 table of type T. When a
 * derived job is created, the base constructor first resolves one source name per area slot into a
 * static array. The derived constructor then calls PerSrc or FromEAP with a callback; each opens
 * the Level2 client and a source, and keeps calling the callback with an area number until it
 * returns false or the cron run is breaking. Callbacks use MaxID or GroupByMaxID to find where to
 * resume, and Save to filter, convert and write records, either by bulk copy in a transaction or
 * row by row. The MaxID class keeps a per-area number in memory and returns 0 for unknown areas.
 */
using Apewer;
using Apewer.Source;
using One;
using One.Laminator;
using One.MesLevel2;
using One.MesReport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Cron.Level2
{
    /// <summary>
    /// Base for the sync jobs. T must be a class with a parameterless constructor that implements
    /// ILaminate, because Save builds each T by cloning a LaminatorData and then sets AreaNo,
    /// AreaCode and Key on it.
    /// </summary>
    public abstract class LaminatorDataSync<T> where T : class, ILaminate, new()
    {
        /// <summary>
        /// Building the store list here means _stores is ready before a derived constructor body
        /// calls PerSrc.
        /// </summary>
        internal LaminatorDataSync()
        {
            GetStores();
        }

        /// <summary>
        /// Calls func repeatedly for each configured area slot, passing the slot index as the area
        /// number, the opened source client and the shared Level2 client. For one slot the calls
        /// repeat while func returns true, so func must return false once it has nothing more to
        /// move. Example: with only slots 1 and 3 named, func runs for area 1 until it returns
        /// false, then for area 3.
        /// </summary>
        protected void PerSrc(SyncLaminationInArea func)
        {
            // Without a Level2 connection configured there is nowhere to write, so nothing runs.
            if (!OneSources.ContainsLevel2)
            {
                return;
            }

            // One Level2 client serves every slot and is disposed after the last one.
            using (IDbClient level2 = OneSources.MesLevel2(true))
            {
                if (level2 == null)
                {
                    return;
                }

                for (var i = 0; i < _stores.Length; i++)
                {
                    if (Program.CronBreaking)
                    {
                        return;
                    }

                    var src = _stores[i];
                    // GetStores never fills slot 0, and a slot stays empty when no source with
                    // that number exists, so such slots are skipped.
                    if (src.IsEmpty())
                    {
                        continue;
                    }

                    using (var source = OneProgram.GetSource(src))
                    {
                        if (source == null)
                        {
                            // A source that cannot be opened ends the whole pass, including any
                            // later slots.
                            return;
                        }

                        // CronBreaking is checked before each call, so a stop request takes effect
                        // only after the running batch finishes.
                        while (!Program.CronBreaking)
                        {
                            if (!func(i, source, level2))
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same loop as PerSrc, but against the EAP information source, with area number 0 and a
        /// single source.
        /// </summary>
        protected void FromEAP(SyncLaminationInArea func)
        {
            using (IDbClient level2 = OneSources.MesLevel2(true))
            {
                if (level2 == null)
                {
                    return;
                }

                using (var eap = OneSources.EAPinformation(true))
                {
                    if (eap == null)
                    {
                        return;
                    }

                    while (!Program.CronBreaking)
                    {
                        if (!func(0, eap, level2))
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills slots 1 to 9 with the first source name found for each area, preferring the Galvevex
        /// prefix over HL.
        /// </summary>
        private void GetStores()
        {
            // Static fields of a generic class are separate for each closed type, so each T
            // resolves its list once, on its first instance.
            if (_stores != null)
            {
                return;
            }

            // There are ten slots so that an area number can index the array directly; index 0 is
            // left null.
            var name = new string[10] { null, null, null, null, null, null, null, null, null, null };

            for (var i = 1; i <= StoreMax; i++)
            {
                var b = $"GalvevexLaminator{i}";
                if (OneProgram.ContainsSource(b))
                {
                    name[i] = b;
                    continue;
                }

                b = $"HLLaminator{i}";
                if (OneProgram.ContainsSource(b))
                {
                    name[i] = b;
                    continue;
                }
            }

            // When no numbered source was found for area 1, an unnumbered source name is used for
            // it.
            if (name[1].IsEmpty())
            {
                if (OneProgram.ContainsSource("GalvevexLaminator"))
                {
                    name[1] = "GalvevexLaminator";
                }
                else if (OneProgram.ContainsSource("HLLaminator"))
                {
                    name[1] = "HLLaminator";
                }
            }

            // Under these two profiles, area 1 always reads from a fixed source name, overriding
            // the lookups above.
            if (OneProgram.ProfileName == "talbefen" || OneProgram.ProfileName == "telnorio")
            {
                name[1] = "cloud_iot";
            }

            _stores = name;
        }

        private static string[] _stores;

        private const int StoreMax = 9;

        // Source -> Level2

        private static bool Check(LaminatorData record)
        {
            if (record == null)
            {
                return false;
            }

            // A lot number is kept only if it has at least five characters and contains no '@',
            // ':' or '#'. For example, "AB12" (four characters) and "LOT:12345" are dropped, while
            // "AB123" passes. This also means later dictionary lookups by LotNumber never get a
            // null key.
            var ln = record.LotNumber;

            if (ln.IsEmpty())
            {
                return false;
            }

            if (ln.Length < 5)
            {
                return false;
            }

            if (ln.Contains("@"))
            {
                return false;
            }

            if (ln.Contains(":"))
            {
                return false;
            }

            if (ln.Contains("#"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one area's records to T's table and returns true once a write path completes. It
        /// returns false only for a null client, empty input, or nothing left after Check. With
        /// uniqueLotNumber, rows that already hold a lot number are replaced on the bulk path or
        /// updated in place on the row path, so they are not duplicated. ignoreError turns failed
        /// rows and duplicate-lot findings into skips, and lets a failed bulk copy fall back to the
        /// row path.
        /// </summary>
        protected bool Save(IDbClient dst, LaminatorData[] records, int areaNo, bool uniqueLotNumber, bool ignoreError = false)
        {
            // 保存到 Level2。

            if (dst == null || records.IsEmpty())
            {
                return false;
            }

            // 去除无效的组件序列号。
            records = records.Where(Check).ToArray();

            var len = records.Length;
            if (len < 1)
            {
                Logger.Write(this, $"去除无效组件序列号后，没有需要保存的数据。", $"AreaNo = {areaNo}");
                return false;
            }

            var ts = new T[len];
            for (var i = 0; i < len; i++)
            {
                // Each record becomes a new T. AreaNo and its text form AreaCode come from the
                // slot, not from the source.
                var t = records[i].Clone<LaminatorData, T>();
                t.AreaNo = areaNo;
                t.AreaCode = $"{areaNo}";
                ts[i] = t;
            }

            // The bulk path is used only for 30 or more rows on a SQL Server client; smaller
            // batches and other clients go straight to the row-by-row path.
            if (ts.Length >= 30)
            {
                // 批量插入。
                if (dst is SqlClient client)
                {
                    var attribute = TableAttribute.Parse<T>(true);
                    var table = attribute.Name;

                    // The delete and the bulk copy share one transaction, so a failed bulk copy
                    // rolls the delete back and the old rows stay.
                    var begin = client.Begin(false);
                    // Begin returns an error text, which is empty on success.
                    if (begin.NotEmpty()) throw new SqlException(begin);

                    if (uniqueLotNumber)
                    {
                        // Single quotes are doubled so each lot number stays inside its SQL string
                        // literal.
                        var lotnumbers = from x in records select x.LotNumber?.Replace("'", "''");
                        var text = $"delete from {table} where lotnumber in ('{string.Join("', '", lotnumbers)}')";

                        // Failures here happen outside the try below, so they always propagate,
                        // even with ignoreError.
                        var exe = dst.Execute(text, null, false);
                        if (!exe.Success)
                        {
                            client.Rollback();
                            Logger.Write(this, $"删除旧数据失败。", exe.Message);
                            throw new SqlException(exe);
                        }
                        if (exe.Rows > 0)
                        {
                            Logger.Write(this, $"在批量插入前删除了 {exe.Rows} 条已存在的记录。");
                        }
                    }

                    try
                    {
                        Logger.Write(this, $"开始批量插入。", $"AreaNo = {areaNo}", $"共 {len} 条。");
                        using (var dt = SourceUtility.DataTable(ts, table))
                        {
                            // A failed copy may come back as an error text rather than an exception.
                            var copy = client.BulkCopy(dt, table);
                            // Commit runs only when the copy reported no error. An error from
                            // either step is thrown into the catch below.
                            if (copy.IsEmpty()) copy = client.Commit();
                            if (copy.NotEmpty()) throw new SqlException(copy);

                            Logger.Write(this, $"已批量插入。", $"AreaNo = {areaNo}", $"共 {len} 条。");
                            return true;
                        }
                    }
                    catch (Exception exception)
                    {
                        // This is also reached when Commit fails, so the rollback covers the
                        // earlier delete as well.
                        client.Rollback();
                        if (!ignoreError)
                        {
                            throw exception;
                        }
                        // The rollback has kept the old rows, so the row-by-row pass below updates
                        // these lot numbers in place.
                        Logger.Write(this, $"批量插入失败，尝试逐条插入。", $"AreaNo = {areaNo}", $"共 {len} 条。");
                    }
                }
            }

            // Maps each trimmed lot number already in the table to its _key. It stays null when
            // uniqueLotNumber is false, so every row is then inserted.
            Dictionary<string, string> existing = null;

            if (uniqueLotNumber)
            {
                existing = new Dictionary<string, string>();
                var lotnumbers = from x in records select x.LotNumber?.Replace("'", "''");

                using (var query = dst.Query($"select lotnumber, _key from {TableAttribute.Parse<T>(true).Name} where lotnumber in ('{string.Join("', '", lotnumbers)}')"))
                {
                    var rows = query.Rows;
                    for (var i = 0; i < rows; i++)
                    {
                        var lotnumber = query.Text(i, 0).ToTrim(false);
                        var key = query.Text(i, 1).ToTrim(false);

                        if (lotnumber.IsEmpty() || key.IsEmpty())
                        {
                            continue;
                        }

                        // With ignoreError, the first key read for a duplicated lot number is the
                        // one kept.
                        if (existing.ContainsKey(lotnumber))
                        {
                            // 存在重复记录。
                            if (!ignoreError)
                            {
                                throw new Exception($"存在重复的 LotNumber = {lotnumber}，需要处理。");
                            }
                        }
                        else
                        {
                            existing.Add(lotnumber, key);
                        }
                    }
                }
            }

            Logger.Write(this, $"开始保存目标记录。", $"AreaNo = {areaNo}", $"共 {len} 条。");

            int inserted = 0, updated = 0;

            foreach (var t in ts)
            {
                t.AreaNo = areaNo;

                if (existing != null && existing.ContainsKey(t.LotNumber))
                {
                    // 已存在。
                    t.Key = existing[t.LotNumber];

                    // Setting Key to the stored _key makes Update target the existing row.
                    string error = dst.Update(t, null, true);
                    if (error.IsEmpty())
                    {
                        updated++;
                    }
                    else
                    {
                        // With ignoreError, a failed row is skipped and not counted, and the
                        // method still returns true.
                        if (!ignoreError)
                        {
                            throw new SqlException(error);
                        }
                    }
                }
                else
                {
                    // 不存在。
                    string error = dst.Insert(t, ignoreError: true);
                    if (error.IsEmpty())
                    {
                        inserted++;
                    }
                    else
                    {
                        if (!ignoreError)
                        {
                            throw new SqlException(error);
                        }
                    }
                }
            }


            // The total is records.Length, so the total minus inserted and updated gives the
            // number of skipped rows.
            Logger.Write(this, $"保存目标记录结束。", $"AreaNo = {areaNo}", $"共 {records.Length} 条。", $"插入 {inserted} 条。", $"更新 {updated} 条。");

            return true;
        }

        /// <summary>
        /// Returns the highest id stored in the table for one area. The derived Sync uses it as the
        /// starting point and fetches only source ids above it.
        /// </summary>
        protected static long MaxID(IDbClient level2, string table, int areaNo)
        {

            if (level2 == null)
            {
                throw new ArgumentNullException(nameof(level2));
            }

            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            var text = $"select max(id) from {table} where areano = {areaNo}";

            return level2.Cell(text).Int64();
        }

        /// <summary>
        /// Gives the same result as MaxID, but reads every area's maximum in one grouped query and
        /// scans the rows for areaNo. It returns 0 when the area has no rows: with rows only for
        /// areas 1 and 2, areaNo 3 gives 0. Unlike MaxID, it throws when the query fails.
        /// </summary>
        protected static long GroupByMaxID(IDbClient level2, string table, int areaNo)
        {

            if (level2 == null)
            {
                throw new ArgumentNullException(nameof(level2));
            }

            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            var select = $"select areano, max(id) from {table} group by areano";
            using (var query = level2.Query(select))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                for (var i = 0; i < query.Rows; i++)
                {
                    var a = query.Int32(i, 0);
                    var id = query.Int64(i, 1);
                    if (a == areaNo)
                    {
                        return id;
                    }
                }
            }

            return 0;
        }
    }

    /// <summary>
    /// In-memory per-area value, independent of the database. An area that was never set reads as
    /// 0, and Set adds a new entry or overwrites an existing one.
    /// </summary>
    class MaxID
    {
        public long this[int areaNo]
        {
            get
            {
                return Get(areaNo);
            }
            set
            {
                Set(areaNo, value);
            }
        }

        public long Get(int areaNo)
        {
            if (_dict.TryGetValue(areaNo, out var max))
            {
                return max;
            }

            return 0;
        }

        public void Set(int areaNo, long value)
        {
            if (_dict.ContainsKey(areaNo))
            {
                _dict[areaNo] = value;
            }
            else
            {
                _dict.Add(areaNo, value);
            }
        }

        Dictionary<int, long> _dict = new Dictionary<int, long>();
    }
}
