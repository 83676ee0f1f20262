/*
 * Copies module serial records from MesDB into PolyDB's serial table, filling each with assembly
 * status, stage visits, lamination, EL and IV results, materials, suppliers, workstations,
 * operators and shifts. Each run loops over three feeds: workstation visits above the highest
 * serial_trace already stored, pallets finished since the stored last pallet end time, and new
 * EL/IV history rows above marks kept as PolyDB variables. Every feed collects serial numbers plus
 * the visit id to record, then hands them to Execute. Execute runs the Append readers in a fixed
 * order, because later ones read fields that earlier ones filled, and then updates or inserts each
 * serial. The loop repeats while any feed still produced work, and stops early once
 * Program.Breaking is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesFactory;

namespace One.MesSync
{
    /// <summary>
    /// Does all its work inside the constructor. The Connect callback runs the sync loop, and
    /// between steps the class keeps only the pallet variables and the previously packed serial
    /// list.
    /// </summary>
    [Cron(60)]
    public sealed class 组件 : Base
    {
        /// <summary>
        /// Caps the visit rows Trace reads and the rows each SyncELIV history query reads; Pack
        /// uses its own fixed cap of 100 pallets. Every serial of a batch ends up in one SQL IN
        /// list, so raising this makes each Execute batch and its queries larger.
        /// </summary>
        const int Limit = 1000;

        /// <summary>
        /// Holds the serials written by the previous Pack. It is static, so every instance in the
        /// process shares the list and it outlives a single constructor run. Pack compares the next
        /// batch with it to tell a re-read of the same pallets from new work.
        /// </summary>
        static string[] LastPacked;

        /// <summary>
        /// Created inside the Connect callback, so it is only usable within that callback; Pack
        /// reads and advances its LastPalletEndTime.
        /// </summary>
        Variables _vars;

        /// <summary>
        /// Runs the whole sync as one loop inside Connect. Each pass reads the resume point,
        /// snapshots the EL/IV maxima, syncs new visits, and syncs packed pallets only when fewer
        /// than 100 serials came from visits. Because || short-circuits, SyncELIV runs only on a
        /// pass where Trace and Pack both returned 0, so the visit feed is drained first. Example:
        /// passes giving synced 250; then 40 with packed 60; then 0 and 0 with SyncELIV true; then
        /// all 0 and false. The loop ends after the fourth pass.
        /// </summary>
        public 组件()
        {
            Connect(() =>
            {
                // Built from this callback's PolyDB before the loop starts, because Pack reads it
                // on every pass.
                _vars = new Variables(PolyDB);

                // Snapshot of the EL/IV maxima taken at the start of each pass and handed to
                // SyncELIV at the loop test. Rows added after the snapshot stay above the stored
                // mark and are read again on a later pass.
                long cur_el_max, cur_iv_max;
                // Counts returned by Trace and Pack; either being above 0 keeps the loop going
                // without calling SyncELIV.
                int synced, packed;
                do
                {
                    // 退出
                    if (Program.Breaking)
                    {
                        // Leaves the callback before touching any feed, so a stop request raised
                        // during a pass takes effect at the next pass boundary; Execute also
                        // checks the flag between rows.
                        return;
                    }

                    // 最大值
                    var max = Max(PolyDB);

                    // EL/IV
                    SaveELIV(out cur_el_max, out cur_iv_max);

                    // 过站
                    synced = Trace(max);

                    // 包装
                    packed = synced < 100 ? Pack() : 0;
                }
                while (synced > 0 || packed > 0 || SyncELIV(cur_el_max, cur_iv_max));
            });
        }

        /// <summary>
        /// Makes values usable inside single-quoted SQL literals by doubling each quote, so A'B
        /// becomes A''B. A null sequence gives an empty array, and null items stay null. Every IN
        /// list and profile list built in this class goes through this method.
        /// </summary>
        static string[] Escape(IEnumerable<string> values)
        {
            if (values == null) return new string[0];
            return values.Select(x => x == null ? null : x.Replace("'", "''")).ToArray();
        }

        /// <summary>
        /// Reads the current highest aiid of HEL rows in el_hist and of all rows in iv_hist, and
        /// returns both to the caller. Any failed query throws, which ends
        /// the whole pass.
        /// </summary>
        void SaveELIV(out long elMax, out long ivMax)
        {
            // The HEL filter matches the one on the el_hist read in SyncELIV, so the mark and the
            // rows it bounds are counted over the same subset of the table.
            using (var q = MesDB.Query($@"SELECT MAX(aiid) from mes_level2_iface.dbo.el_hist WHERE process_code = 'HEL'"))
            {
                if (!q.Success) throw new SqlException(q);
                elMax = q.Int64();
            }

            using (var q = MesDB.Query($@"SELECT MAX(aiid) from mes_level2_iface.dbo.iv_hist"))
            {
                if (!q.Success) throw new SqlException(q);
                ivMax = q.Int64();
            }

        }

        /// <summary>
        /// Returns true when some serials were found in el_hist or iv_hist above the recorded marks
        /// and were written, and false when there was nothing new. Reading stops at Limit rows per
        /// table, and after a write the recorded marks move to the current maxima.
        /// </summary>
        bool SyncELIV(long cur_el_max, long cur_iv_max)
        {
            long el_max = 0, iv_max = 0; // 此前记录的值。

            // 从数据库读取 EL/IV 数据。
            var MesService = new Service(PolyDB);
            // Both marks are stored as named variables in PolyDB and accessed through Service. A
            // missing variable leaves its mark at 0, so the first run reads that history table
            // from its first rows, up to Limit.
            var vars = MesService.ListVariable();
            var el_var = vars.FirstOrDefault(v => v.Name == "el_max");
            if (el_var != null) el_max = el_var.Value.Int64();
            var iv_var = vars.FirstOrDefault(v => v.Name == "iv_max");
            if (iv_var != null) iv_max = iv_var.Value.Int64();

            // SNs
            var sns1 = new List<string>();
            // A table is queried only when its snapshot maximum is above the stored mark, so an
            // unchanged table costs no query.
            if (cur_el_max > el_max) // 从 el_hist 汇总数据更新
            {
                string sql1 = $"SELECT TOP {Limit} serial_nbr FROM mes_level2_iface.dbo.el_hist WHERE process_code='HEL' AND aiid > {el_max}";
                // Repeated serials are dropped here, since one serial may own several history rows
                // above the mark and Execute needs each serial only once.
                sns1 = TextUtility.Distinct(MesDB.Column(sql1, true)).ToList();
            }

            // SNs
            var sns2 = new List<string>();
            // The iv_hist check mirrors the el_hist one; either table alone can produce work for
            // this pass.
            if (cur_iv_max > iv_max) // 从 iv_hist 汇总数据更新
            {
                string sql2 = $"SELECT TOP {Limit} serial_nbr FROM mes_level2_iface.dbo.iv_hist WHERE aiid > {iv_max}";
                sns2 = TextUtility.Distinct(MesDB.Column(sql2, true)).ToList();
            }

            // 合并组件
            var sns = sns1.Union(sns2).ToArray();

            // 异常
            if (sns.Length < 1)
            {
                // Returning false here lets the constructor's loop end once Trace and Pack are
                // also idle; the stored marks stay unchanged.
                return false;
            }

            // 输出
            Logger.Write(this, $"EL/IV 表新增 {sns.Length} 个组件待同步。");

            // 单引号连接编号。
            var psn = "('" + string.Join("', '", Escape(sns)) + "')";

            // 最近过站 ID
            var ids = new long[sns.Length];

            // 编号排序
            var dc = new Dictionary<string, int>(sns.Length, StringComparer.OrdinalIgnoreCase);
            // Maps each serial to its index, so trace rows, which come back grouped and in any
            // order, land in the right slot of ids. The comparer ignores case, so a row whose
            // serial differs only in case still matches. Serials with no visit at or below the
            // resume point keep 0 in ids.
            for (int i = 0; i < sns.Length; i++)
            {
                dc[sns[i]] = i;
            }

            // 查询数据库
            // Only visits Trace has already passed count, so the serial_trace written here never
            // moves Trace's resume point past visits it has not read.
            var sql = "select serial_nbr, max(aiid) from trace_workstation_visit where serial_nbr in " + psn + " and aiid <= @max group by serial_nbr";
            // Max(PolyDB) is read again here instead of reusing the value from the start of the
            // pass, so it includes the serial_trace values Trace wrote earlier in this same pass.
            using (var q = MesDB.Query(sql, new Dictionary<string, object> { { "@max", Max(PolyDB) } }))
            {
                for (int r = 0; r < q.Rows; r++)
                {
                    // Trimmed so that padding in the stored column does not stop the dictionary
                    // lookup.
                    var s2 = q.Text(r, 0).ToTrim();
                    int i;
                    if (dc.TryGetValue(s2, out i))
                    {
                        // Only the index is needed here; the id written is the visit's aiid, which
                        // the query keeps at or below the resume point.
                        ids[i] = q.Int64(r, 1);
                    }
                }
            }

            // 保存
            Execute(sns, ids);

            // 保存至数据库
            MesService.SetVariable("el_max", cur_el_max.ToString());
            // Written only after Execute has returned, like el_max just above. If Execute throws,
            // both marks stay in place and the same history rows are read again on the next run.
            MesService.SetVariable("iv_max", cur_iv_max.ToString());

            // 返回。
            return true;
        }

        /// <summary>
        /// Returns the resume point for Trace: the highest serial_trace stored in PolyDB's serial
        /// table. A value below 1 is accepted only when the table is empty. If rows exist but none
        /// has a positive serial_trace, the method throws instead of letting Trace start again from
        /// the lowest visit ids.
        /// </summary>
        long Max(IDbClient polyDB)
        {
            // 最大过站 ID
            string sql = "select max(serial_trace) from serial";
            using (var q = polyDB.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                var max = q.Int64();
                if (max < 1)
                {
                    // Rows are counted only in this case, to tell an empty target (a first run)
                    // apart from one whose serial_trace values are missing.
                    var count = polyDB.Cell("select count(*) from serial", true).Int64();
                    if (count > 0)
                    {
                        // Throwing stops the sync, so Trace never runs from a resume point below 1
                        // while the target already holds data.
                        throw new Exception($"过站表中有 {count} 行记录，但 aiid 值为 {max}。");
                    }
                }
                Logger.Write(this, "已获取过站表最大 aiid 值。", max);
                return max;
            }
        }

        /// <summary>
        /// Syncs serials that have new workstation visits after max. The inner query takes the
        /// first Limit visits above max in aiid order. It keeps only visits whose serial is in
        /// assembly_status and whose order profile is in MatchedProfiles or missing. The outer
        /// query keeps one row per serial, with that serial's latest visit in the window. That
        /// visit id is saved as serial_trace, so the next Max() starts after the batch. Example:
        /// max 500 and visits 501 to 1500 over 320 serials save 320 rows, and the next pass starts
        /// above 1500.
        /// </summary>
        int Trace(long max)
        {
            // 变量数组
            long[] aids = null;
            string[] sns = null;

            // 查询过站记录
            var sql = $@"
select max(x.aiid) as aiid, x.serial_nbr
from (
    select top {Limit} t.aiid, asm.serial_nbr
    from trace_workstation_visit t
    left join assembly_status asm on asm.serial_nbr = t.serial_nbr
    left join wo_mfg wo on asm.workorder = wo.workorder
    left join OrderData ord on ord.SaleOrder = wo.sale_order
    where asm.serial_nbr is not null and t.aiid > {max}  and (ord.factoryProfile in ('{Escape(MatchedProfiles).Join("', '")}') or ord.factoryProfile is null)
    order by t.aiid
) x
group by x.serial_nbr order by aiid
";
            using (var q = MesDB.Query(sql))
            {
                // A failed read throws, which ends the loop inside Connect instead of letting it
                // fall through to the other feeds.
                if (!q.Success) throw new SqlException(q);
                var rows = q.Rows;
                Logger.Write(this, $"Trace ID > {max}", $"找到 {rows} 条新增过站记录。");
                if (rows < 1)
                {
                    // No new visits returns 0, which lets the constructor call Pack on this pass.
                    return rows;
                }

                // 定义
                aids = new long[rows];
                sns = new string[rows];

                // 取值
                for (int i = 0; i < rows; i++)
                {
                    // Column 0 is the aliased max aiid and column 1 the serial, in the order the
                    // outer select lists them.
                    aids[i] = q.Int64(i, 0);
                    // Trimmed so the numbers match the trimmed keys Execute builds its dictionary
                    // from.
                    sns[i] = q.Text(i, 1).ToTrim();
                }
            }

            // Store
            Execute(sns, aids);

            // Counts serials, not visits. For example, 1000 visits of 10 serials return 10, which
            // keeps the loop going and still lets Pack run because 10 is below 100.
            return sns.Length;
        }

        /// <summary>
        /// Syncs serials on pallets finished at or after the stored last pallet end time. It takes
        /// up to 100 such pallets whose order profile is in MatchedProfiles; pallets with no
        /// matching order row are left out, because NULL never passes the IN test. It loads their
        /// serials in end-time order, skips the batch when it repeats the previous one, and saves
        /// the rest, advancing the stored time one serial at a time. Returns the number of rows
        /// saved.
        /// </summary>
        int Pack()
        {
            // 退出
            if (Program.Breaking)
            {
                // Checked here as well as in Execute, so a stop request skips the pallet queries
                // entirely.
                return 0;
            }

            // 组件包装
            var last = _vars.LastPalletEndTime.DateTime().Lucid(true, true, true, true);

            // 最近托盘
            var p1 = MesDB.Column($@"
select top 100 p.pallet_nbr
from pack_pallets p
left join wo_mfg wo on p.workorder = wo.workorder
left join OrderData ord on ord.SaleOrder = wo.sale_order
where p.end_time >= '{last}' and ord.factoryProfile in ('{Escape(MatchedProfiles).Join("', '")}')
order by p.end_time
", true);

            // 异常
            if (p1.IsEmpty())
            {
                // An empty pallet list ends the call with 0, so the loop does not count it as
                // work.
                return 0; // 查询出错
            }

            // 编号
            var pallets = '(' + "'" + Escape(p1).Join("', '") + "'" + ')';

            // Holds the row count of the serial query, which the repeat check compares with
            // LastPacked's length.
            int packed = 0;

            // Parallel arrays: s3 holds each serial and d3 its pallet's end time, in end_time then
            // serial order, so the callback below can advance the stored time row by row.
            string[] s3 = null;
            DateTime[] d3 = null;

            // 组件编号
            var sql3 = $@"
select a.serial_nbr, p.end_time
from pack_pallets p
left join assembly_status a on a.pallet_nbr = p.pallet_nbr
where p.pallet_nbr in {pallets}
order by p.end_time, a.serial_nbr
";
            using (var q = MesDB.Query(sql3))
            {
                if (!q.Success) throw new SqlException(q);
                packed = q.Rows;
                // An empty serial list ends the call with 0 and leaves LastPacked as it was.
                if (packed < 1) { return 0; } // 结果为空，返回。
                s3 = new string[packed];
                d3 = new DateTime[packed];
                for (int i = 0; i < packed; i++)
                {
                    s3[i] = q.Text(i, 0).ToTrim();
                    // Value assumes every row has an end time. The pallets were selected by
                    // end_time >= last, so a null end time cannot reach this line.
                    d3[i] = q.DateTime(i, 1).Value;
                }
            }

            // 去重。
            if (LastPacked != null && LastPacked.Length == packed)
            {
                var equals = 0;
                // Counts how many current serials appear anywhere in LastPacked, using ordinal
                // comparison. Order does not matter, and the break stops the inner scan at the
                // first match.
                for (int i = 0; i < packed; i++)
                {
                    for (int j = 0; j < packed; j++)
                    {
                        if (s3[i] == LastPacked[j])
                        {
                            equals++;
                            break;
                        }
                    }
                }

                // Same length and every serial found means the batch repeats the last one.
                if (equals == packed)
                {
                    return 0; // 没有新增记录，不需要同步
                }
            }

            // 输出
            Logger.Write(this, $"找到 {packed} 个已完成包装的组件。");

            // 最近过站 ID
            var ids = new long[s3.Length];

            // Gets the latest visit id per serial among the visits Trace has already passed, so a
            // packed row carries the same serial_trace that Trace would give it and never moves
            // Trace's resume point past visits it has not read.
            var sql10 = "select serial_nbr, max(aiid) from trace_workstation_visit where serial_nbr in " + '(' + "'" + Escape(s3).Join("', '") + "'" + ')' + " and aiid <= @max group by serial_nbr";
            // Max(PolyDB) is read fresh here, so it covers whatever Trace saved earlier in this
            // pass.
            using (var q = MesDB.Query(sql10, new Dictionary<string, object> { { "@max", Max(PolyDB) } }))
            {
                for (int r = 0; r < q.Rows; r++)
                {
                    // Unlike SyncELIV, this serial is not trimmed, and matching is a linear scan
                    // with culture-aware, case-insensitive comparison. The first matching slot in
                    // s3 gets the id; serials with no visit keep 0.
                    var s11 = q.Text(r, 0);
                    var l13 = q.Int64(r, 1);
                    for (int i = 0; i < s3.Length; i++)
                    {
                        if (string.Equals(s3[i], s11, StringComparison.CurrentCultureIgnoreCase))
                        {
                            ids[i] = l13;
                            break;
                        }
                    }
                }
            }

            // 保存
            int synced = 0;
            // The callback runs only after a row is written, so LastPalletEndTime never gets ahead
            // of saved data. If a write throws partway, the time of the last written row is kept,
            // and the next pass restarts from it with >=.
            Execute(s3, ids, i =>
            {
                // Stores the end time of row i's pallet. Rows are in end_time order, so within a
                // batch the stored value only moves forward.
                _vars.LastPalletEndTime = d3[i].Stamp();
                synced++;
            });

            // Set even when Execute stopped early on Program.Breaking, but not when it threw, so
            // the next call compares against this batch only if it got this far.
            LastPacked = s3;

            // Returns rows actually saved rather than packed, so a batch cut short by a stop
            // request reports only what was written.
            return synced;
        }

        /// <summary>
        /// Builds one Serial per number, fills it through the Append readers, then updates or
        /// inserts each row in PolyDB. When ids is given, each id becomes serial_trace for the
        /// serial at the same position. A failed write is logged and then thrown, and the rows
        /// saved before it stay saved. The after callback receives row i's index only once that row
        /// has been written.
        /// </summary>
        void Execute(string[] sns, long[] ids, Action<int> after = null)
        {
            // 退出
            if (Program.Breaking)
            {
                return;
            }

            // An empty batch ends before any query, so callers may pass an empty array without
            // building an empty IN list.
            if (sns.IsEmpty())
            {
                return; // 无数据
            }

            // ids may be null; if given, it must line up with sns one to one, since ids[s5] is
            // read at the same index as sns[s5].
            if (ids != null && ids.Length != sns.Length)
            {
                throw new ArgumentException("参数 sns 和 ids 数量不符。");
            }

            // 列表。
            var s4 = sns.Length;

            // 组件列表
            var ss = new Serial[s4];

            // 初始化组件
            for (int s5 = 0; s5 < s4; s5++)
            {
                // Trimmed once here. Every Append reader trims its query column the same way
                // before looking up sd, except the lamination reader.
                var s6 = sns[s5].ToTrim();
                ss[s5] = new Serial();
                // Key is derived from the MD5 of the trimmed serial's bytes, so the same serial
                // always produces the same Key, whichever feed brought it.
                ss[s5].Key = BytesUtility.MD5(s6.Bytes()).X2();
                // Flag 1 is the value QueryPolySerials filters on, so rows written here are found
                // as existing next time and updated instead of inserted again.
                ss[s5].Flag = 1;
                // Every row of the batch gets the same Profile value.
                ss[s5].Profile = Profile;
                ss[s5].serial_nbr = s6;
                // When ids is null, serial_trace is left as the new Serial starts it.
                if (ids != null)
                {
                    ss[s5].serial_trace = ids[s5];
                }
            }

            // 字典
            var sd = ss.ToDictionary(x => x.serial_nbr);

            // 单号
            var s7 = "('" + string.Join("', '", Escape(sns)) + "')";

            // 过站
            Logger.Write(this, $"开始读取 {sns.Length} 个组件的信息。");
            // The readers run in a fixed order. Those taking sd fill raw fields by serial, and the
            // later ones, taking the array, work from those fields. For example, AppendMatAttr
            // needs the part numbers AppendCost set, AppendWks needs workstation ids from the
            // trace, EL and IV readers, and AppendShift needs shift types from AppendTrace. Every
            // query reuses the same s7 IN list. sd comes from ToDictionary, so duplicate numbers
            // in sns throw before any reading starts.
            AppendStatus(sd, s7);
            Logger.Write(this, $"已读取 {sns.Length} 个组件的状态信息。");
            AppendTrace(sd, s7);
            Logger.Write(this, $"已读取 {sns.Length} 个组件的过站信息。");

            // 层压
            AppendN30(sd, s7);
            Logger.Write(this, $"已读取 {sns.Length} 个组件的层压信息。");

            // EL
            AppendEL(sd, s7);
            Logger.Write(this, $"已读取 {sns.Length} 个组件的 EL 信息。");

            // IV
            AppendIV(sd, s7);
            Logger.Write(this, $"已读取 {sns.Length} 个组件的 IV 信息。");

            // 材料
            AppendCost(sd, s7);
            Logger.Write(this, $"已读取 {sns.Length} 个组件的材料信息。");

            // 材料属性
            AppendMatAttr(ss);
            // Runs before AppendCellAttr, so lot-specific cell values can overwrite the part-level
            // ones set here.
            Logger.Write(this, $"已读取 {sns.Length} 个组件的材料属性。");

            // 电池属性
            AppendCellAttr(ss);
            Logger.Write(this, $"已读取 {sns.Length} 个组件的电池片属性。");

            // 规格属性
            AppendSpec(ss);
            // Needs the attribute values from the two readers above; it only copies between fields
            // that are already set.
            Logger.Write(this, $"已读取 {sns.Length} 个组件的材料规格属性。");

            // 供应商
            AppendSupplier(ss);
            Logger.Write(this, $"已读取 {sns.Length} 个组件的材料供应商属性。");

            // 机台
            AppendWks(ss);
            Logger.Write(this, $"已读取 {sns.Length} 个组件的机台信息。");

            // 操作员
            AppendUser(ss);
            // Matches on the lowercased operator names that AppendTrace, AppendEL and AppendIV
            // stored.
            Logger.Write(this, $"已读取 {sns.Length} 个组件的人员信息。");

            // 班次
            AppendShift(ss);
            Logger.Write(this, $"已读取 {sns.Length} 个组件的班次信息。");

            // 编号
            var serials = QueryPolySerials(s7);

            // 计数
            int sync = 0;
            int insert = 0;
            // Existence is decided against the list read once before the loop, so a row inserted
            // earlier in this batch is not in it. Distinct numbers, enforced by the ToDictionary
            // call, keep the same serial from being inserted twice.
            for (int i = 0; i < s4; i++)
            {
                // 退出
                if (Program.Breaking)
                {
                    // A stop request ends the batch between rows. Rows already written stay, and
                    // the closing log reports the partial counts.
                    break;
                }

                // 组件
                var s = ss[i];

                // 判断是否已存在。
                var exists = false;

                int count = serials.Length;
                // Plain ordinal comparison, so a stored number that differs only in case counts as
                // absent and is inserted.
                for (int j = 0; j < count; j++)
                {
                    if (s.serial_nbr == serials[j])
                    {
                        exists = true;
                        break;
                    }
                }

                if (exists)
                {
                    // Update rewrites the existing row from this Serial; an empty message means
                    // success.
                    var msg = PolyDB.Update(s);
                    if (msg.IsEmpty())
                    {
                        sync++;
                        Logger.Write(this, $"{i + 1} / {s4}", "Update OK", s.serial_nbr);
                    }
                    else
                    {
                        Logger.Write(this, $"{i + 1} / {s4}", "Update Error", s.serial_nbr, msg);
                        // Nothing in this class catches the exception, so the batch and the pass
                        // end here, leaving earlier rows saved.
                        throw new SqlException(msg);
                    }
                }
                else
                {
                    // Insert is used for numbers not found with _flag 1; an empty message again
                    // means success.
                    var msg = PolyDB.Insert(s);
                    if (msg.IsEmpty())
                    {
                        insert++;
                        Logger.Write(this, $"{i + 1} / {s4}", "Insert OK", s.serial_nbr);
                    }
                    else
                    {
                        Logger.Write(this, $"{i + 1} / {s4}", "Insert Error", s.serial_nbr, msg);
                        throw new SqlException(msg);
                    }
                }

                if (after != null)
                {
                    after(i);
                }
            }

            // 日志。
            Logger.Write(this, "已保存。", $"新增 {insert} 行，更新 {sync} 行。");
        }

        /// <summary>
        /// Copies assembly_status fields, the work order's sale order and product code, and the
        /// basis pro_req_num onto each matching Serial. Rows whose trimmed serial is not in sd are
        /// ignored, and serials with no row keep their defaults.
        /// </summary>
        private void AppendStatus(Dictionary<string, Serial> sd, string ss)
        {
            var sql = $@"
select
    asm.serial_nbr,
    asm.pallet_nbr, asm.workorder, asm.ex_workorder, asm.module_color,
    asm.prefix, asm.suffix, asm.watercode,
    asm.serial_status, asm.ny_result, asm.exterior_grade, asm.el_grade, asm.final_grade, asm.power_grade, asm.current_grade,
    asm.create_date, asm.process_code, asm.pack_date, asm.pack_seq,
    wo.sale_order, wo.product_code,
    basis.pro_req_num
from assembly_status asm
left join wo_mfg wo on asm.workorder = wo.workorder
left join assembly_basis basis on basis.serial_nbr = asm.serial_nbr
where asm.serial_nbr in {ss}
";
            using (var q = MesDB.Query(sql))
            {
                var count = q.Rows;
                for (int i = 0; i < count; i++)
                {
                    var s = q.Text(i, "serial_nbr").ToTrim();
                    if (!s.IsEmpty() && sd.ContainsKey(s))
                    {
                        // When the joins return several rows for one serial, the last one read
                        // overwrites the earlier ones.
                        var d = sd[s];
                        d.pallet_nbr = q.Text(i, "pallet_nbr");
                        d.wo_code = q.Text(i, "workorder");
                        d.wo_code_ex = q.Text(i, "ex_workorder");
                        d.ord_code = q.Text(i, "sale_order");
                        d.prd_code = q.Text(i, "product_code");
                        d.serial_prefix = q.Text(i, "prefix");
                        d.serial_suffix = q.Text(i, "suffix");
                        d.serial_watercode = q.Text(i, "watercode");
                        d.serial_status = q.Text(i, "serial_status");
                        d.serial_color = q.Text(i, "module_color");
                        d.serial_ny = q.Text(i, "ny_result");
                        d.serial_exterior = q.Text(i, "exterior_grade");
                        d.serial_el = q.Text(i, "el_grade");
                        d.serial_final = q.Text(i, "final_grade");
                        d.serial_power = q.Text(i, "power_grade");
                        d.serial_current = q.Text(i, "current_grade");
                        d.serial_create = q.DateTime(i, "create_date");
                        d.serial_proccode = q.Text(i, "process_code");
                        d.serial_pack_date = q.DateTime(i, "pack_date");
                        d.serial_pack_seq = q.Int64(i, "pack_seq");
                        d.pro_req_num = q.Text(i, "pro_req_num");
                        // Both derived fields are set only for non-null dates, so a missing create
                        // date leaves serial_stamp and serial_lucid unset instead of deriving them
                        // from a default.
                        if (d.serial_create.HasValue)
                        {
                            d.serial_stamp = d.serial_create.Value.Stamp();
                            d.serial_lucid = d.serial_create.Value.Lucid(true);
                        }
                        if (d.serial_pack_date.HasValue)
                        {
                            d.serial_pack_stamp = d.serial_pack_date.Value.Stamp();
                            d.serial_pack_lucid = d.serial_pack_date.Value.Lucid(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the workstation, visit time, operator and shift of the serial's latest visit at
        /// each of the stages M10, M15, N30, N40, M45, N50 and N60. The innermost query takes the
        /// highest visit aiid per serial and process code, and the next level joins that visit back
        /// for its details. The CASE level spreads each stage into its own columns, and the outer
        /// group by folds them into one row per serial. Example: M10 visits at aiid 5 and 9 and an
        /// N30 visit at 7 give M10 details from visit 9 and N30 details from visit 7.
        /// </summary>
        private void AppendTrace(Dictionary<string, Serial> sd, string ss)
        {
            var sql = $@"
select
	x.serial_nbr,
	max(x.m10_wks_id) as m10_wks_id, max(x.m10_wks_visit) as m10_wks_visit, max(x.m10_operator) as m10_operator, max(x.m10_shift_type) as m10_shift_type,
	max(x.m15_wks_id) as m15_wks_id, max(x.m15_wks_visit) as m15_wks_visit, max(x.m15_operator) as m15_operator, max(x.m15_shift_type) as m15_shift_type,
	max(x.n30_wks_id) as n30_wks_id, max(x.n30_wks_visit) as n30_wks_visit, max(x.n30_operator) as n30_operator, max(x.n30_shift_type) as n30_shift_type,
	max(x.n40_wks_id) as n40_wks_id, max(x.n40_wks_visit) as n40_wks_visit, max(x.n40_operator) as n40_operator, max(x.n40_shift_type) as n40_shift_type,
	max(x.m45_wks_id) as m45_wks_id, max(x.m45_wks_visit) as m45_wks_visit, max(x.m45_operator) as m45_operator, max(x.m45_shift_type) as m45_shift_type,
	max(x.n50_wks_id) as n50_wks_id, max(x.n50_wks_visit) as n50_wks_visit, max(x.n50_operator) as n50_operator, max(x.n50_shift_type) as n50_shift_type,
	max(x.n60_wks_id) as n60_wks_id, max(x.n60_wks_visit) as n60_wks_visit, max(x.n60_operator) as n60_operator, max(x.n60_shift_type) as n60_shift_type
from (
	select 
		x.serial_nbr,
		case when x.process_code = 'M10' then x.wks_id else null end as m10_wks_id,
		case when x.process_code = 'M10' then x.wks_visit_date else null end as m10_wks_visit,
		case when x.process_code = 'M10' then x.operator else null end as m10_operator,
		case when x.process_code = 'M10' then x.shift_type else null end as m10_shift_type,
		case when x.process_code = 'M15' then x.wks_id else null end as m15_wks_id,
		case when x.process_code = 'M15' then x.wks_visit_date else null end as m15_wks_visit,
		case when x.process_code = 'M15' then x.operator else null end as m15_operator,
		case when x.process_code = 'M15' then x.shift_type else null end as m15_shift_type,
		case when x.process_code = 'N30' then x.wks_id else null end as n30_wks_id,
		case when x.process_code = 'N30' then x.wks_visit_date else null end as n30_wks_visit,
		case when x.process_code = 'N30' then x.operator else null end as n30_operator,
		case when x.process_code = 'N30' then x.shift_type else null end as n30_shift_type,
		case when x.process_code = 'N40' then x.wks_id else null end as n40_wks_id,
		case when x.process_code = 'N40' then x.wks_visit_date else null end as n40_wks_visit,
		case when x.process_code = 'N40' then x.operator else null end as n40_operator,
		case when x.process_code = 'N40' then x.shift_type else null end as n40_shift_type,
		case when x.process_code = 'M45' then x.wks_id else null end as m45_wks_id,
		case when x.process_code = 'M45' then x.wks_visit_date else null end as m45_wks_visit,
		case when x.process_code = 'M45' then x.operator else null end as m45_operator,
		case when x.process_code = 'M45' then x.shift_type else null end as m45_shift_type,
		case when x.process_code = 'N50' then x.wks_id else null end as n50_wks_id,
		case when x.process_code = 'N50' then x.wks_visit_date else null end as n50_wks_visit,
		case when x.process_code = 'N50' then x.operator else null end as n50_operator,
		case when x.process_code = 'N50' then x.shift_type else null end as n50_shift_type,
		case when x.process_code = 'N60' then x.wks_id else null end as n60_wks_id,
		case when x.process_code = 'N60' then x.wks_visit_date else null end as n60_wks_visit,
		case when x.process_code = 'N60' then x.operator else null end as n60_operator,
		case when x.process_code = 'N60' then x.shift_type else null end as n60_shift_type
	from (
		select
			x.serial_nbr, x.process_code, v.wks_id, v.wks_visit_date, v.operator, v.shift_type
		from (
			select v.serial_nbr, w.process_code, max(v.aiid) as aiid
			from trace_workstation_visit v
			left join config_workstation w on w.wks_id = v.wks_id
			where v.serial_nbr in {ss}
			group by v.serial_nbr, w.process_code
		) x
		left join trace_workstation_visit v on x.aiid = v.aiid
	) x
) x
group by x.serial_nbr
";
            // Visits at stations whose config_workstation process code is not one of the seven
            // stages, or that have no config row, produce no stage columns and drop out in the
            // outer max().
            using (var q = MesDB.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                var count = q.Rows;
                for (int i = 0; i < count; i++)
                {
                    // 编号
                    var s = q.Text(i, "serial_nbr").ToTrim();
                    if (!s.IsEmpty() && sd.ContainsKey(s))
                    {
                        var d = sd[s];
                        d.m10_visit = q.DateTime(i, "m10_wks_visit");
                        d.m10_wks_id = q.Text(i, "m10_wks_id");
                        // Operator names are lowercased here to match the lowercased keys
                        // AppendUser builds for its lookups.
                        d.m10_username = q.Text(i, "m10_operator").Lower();
                        d.m10_shift_type = q.Text(i, "m10_shift_type");
                        d.m15_visit = q.DateTime(i, "m15_wks_visit");
                        d.m15_wks_id = q.Text(i, "m15_wks_id");
                        d.m15_username = q.Text(i, "m15_operator").Lower();
                        d.m15_shift_type = q.Text(i, "m15_shift_type");
                        d.n30_visit = q.DateTime(i, "n30_wks_visit");
                        d.n30_wks_id = q.Text(i, "n30_wks_id");
                        d.n30_username = q.Text(i, "n30_operator").Lower();
                        d.n30_shift_type = q.Text(i, "n30_shift_type");
                        d.n40_visit = q.DateTime(i, "n40_wks_visit");
                        d.n40_wks_id = q.Text(i, "n40_wks_id");
                        d.n40_username = q.Text(i, "n40_operator").Lower();
                        d.n40_shift_type = q.Text(i, "n40_shift_type");
                        d.m45_visit = q.DateTime(i, "m45_wks_visit");
                        d.m45_wks_id = q.Text(i, "m45_wks_id");
                        d.m45_username = q.Text(i, "m45_operator").Lower();
                        d.m45_shift_type = q.Text(i, "m45_shift_type");
                        d.n50_visit = q.DateTime(i, "n50_wks_visit");
                        d.n50_wks_id = q.Text(i, "n50_wks_id");
                        d.n50_username = q.Text(i, "n50_operator").Lower();
                        d.n50_shift_type = q.Text(i, "n50_shift_type");
                        d.n60_visit = q.DateTime(i, "n60_wks_visit");
                        d.n60_wks_id = q.Text(i, "n60_wks_id");
                        d.n60_username = q.Text(i, "n60_operator").Lower();
                        d.n60_shift_type = q.Text(i, "n60_shift_type");
                        // Each stage's stamp and lucid values are derived only when that stage has
                        // a visit time.
                        if (d.m10_visit.HasValue)
                        {
                            d.m10_stamp = d.m10_visit.Value.Stamp();
                            d.m10_lucid = d.m10_visit.Value.Lucid(true);
                        }
                        if (d.m15_visit.HasValue)
                        {
                            d.m15_stamp = d.m15_visit.Value.Stamp();
                            d.m15_lucid = d.m15_visit.Value.Lucid(true);
                        }
                        if (d.n30_visit.HasValue)
                        {
                            d.n30_stamp = d.n30_visit.Value.Stamp();
                            d.n30_lucid = d.n30_visit.Value.Lucid(true);
                        }
                        if (d.n40_visit.HasValue)
                        {
                            d.n40_stamp = d.n40_visit.Value.Stamp();
                            d.n40_lucid = d.n40_visit.Value.Lucid(true);
                        }
                        if (d.m45_visit.HasValue)
                        {
                            d.m45_stamp = d.m45_visit.Value.Stamp();
                            d.m45_lucid = d.m45_visit.Value.Lucid(true);
                        }
                        if (d.n50_visit.HasValue)
                        {
                            d.n50_stamp = d.n50_visit.Value.Stamp();
                            d.n50_lucid = d.n50_visit.Value.Lucid(true);
                        }
                        if (d.n60_visit.HasValue)
                        {
                            d.n60_stamp = d.n60_visit.Value.Stamp();
                            d.n60_lucid = d.n60_visit.Value.Lucid(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills lamination settings by LotNumber. The laminate table is tried first, and the other
        /// store only when the first returns no rows at all. Because any row in the first store
        /// counts, serials missing there are not looked up in the second. The &lt;store&gt;
        /// placeholder is swapped in by plain text replacement before each query.
        /// </summary>
        private void AppendN30(Dictionary<string, Serial> sd, string ss)
        {
            var sql = $@"
select
    LotNumber, 
    [position], TemperatureSettingValue,
    LaminateTimeValue, AerationTimeValue,
    VacuumTimeValue, UpVacuumDelayTime,
    Pressure1DelayValue, Pressure1SettingValue,
    Pressure2DelayValue, Pressure2SettingValue,
    Pressure3DelayValue, Pressure3SettingValue
from <store>
where LotNumber in {ss}
";
            var sql1 = sql.Replace("<store>", "mes_level2_iface.dbo.laminate");
            if (AppendN30_Try(sd, sql1) > 0)
            {
                return; // 查询成功。
            }
            // 查询不到结果，切换到另一个表。
            var sql2 = sql.Replace("<store>", "EAPinformation.dbo.LaminatorData");
            // The second store is used whatever it returns; an empty result there leaves the N30
            // fields unset.
            AppendN30_Try(sd, sql2);
        }

        /// <summary>
        /// Returns the number of rows the query gave, not how many serials matched, and AppendN30
        /// uses that number to decide on the fallback. Columns are read by position, so the select
        /// list order in AppendN30 must stay in step with the indexes here. LotNumber is compared
        /// without trimming. When a lot has several rows, the last one read overwrites the others.
        /// </summary>
        private int AppendN30_Try(Dictionary<string, Serial> sd, string sql)
        {
            if (sd == null) throw new ArgumentNullException("sd");
            if (sql == null) throw new ArgumentNullException("sql");
            using (var q = MesDB.Query(sql))
            {
                var count = q.Rows;
                if (count < 1) return 0;
                for (int i = 0; i < count; i++)
                {
                    var s = q.Text(i, 0);
                    if (!s.IsEmpty() && sd.ContainsKey(s))
                    {
                        // Values are kept as text exactly as the store returns them, with no
                        // number conversion.
                        var n30_position = q.Text(i, 1);
                        var n30_temp = q.Text(i, 2);
                        var n30_time = q.Text(i, 3);
                        var n30_aeratio_time = q.Text(i, 4);
                        var n30_vacuum_time = q.Text(i, 5);
                        var n30_up_vacuum_time = q.Text(i, 6);
                        var n30_pressure1_delay = q.Text(i, 7);
                        var n30_pressure1_value = q.Text(i, 8);
                        var n30_pressure2_delay = q.Text(i, 9);
                        var n30_pressure2_value = q.Text(i, 10);
                        var n30_pressure3_delay = q.Text(i, 11);
                        var n30_pressure3_value = q.Text(i, 12);
                        var d = sd[s];
                        d.n30_position = n30_position;
                        d.n30_temp = n30_temp;
                        d.n30_time = n30_time;
                        d.n30_aeratio_time = n30_aeratio_time;
                        d.n30_vacuum_time = n30_vacuum_time;
                        d.n30_up_vacuum_time = n30_up_vacuum_time;
                        d.n30_pressure1_delay = n30_pressure1_delay;
                        d.n30_pressure1_value = n30_pressure1_value;
                        d.n30_pressure2_delay = n30_pressure2_delay;
                        d.n30_pressure2_value = n30_pressure2_value;
                        d.n30_pressure3_delay = n30_pressure3_delay;
                        d.n30_pressure3_value = n30_pressure3_value;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Fills lot, part, supplier code and visit time for each material type from
        /// trace_componnet_lot. It uses the same pattern as AppendTrace: the latest aiid per serial
        /// and part_type is joined back for its details, spread into columns by CASE, and folded
        /// per serial with max(). Part types not listed produce nothing. The part numbers and
        /// supplier codes set here feed AppendMatAttr, AppendCellAttr and AppendSupplier.
        /// </summary>
        private void AppendCost(Dictionary<string, Serial> sd, string ss)
        {
            var sql = $@"
select
    cost.serial_nbr as cost_serial,
    max(cost.abglue_lot) as abglue_lot, max(cost.abglue_part) as abglue_part, max(cost.abglue_visit) as abglue_visit, max(cost.abglue_supcode) as abglue_supcode,
    max(cost.aglue_lot) as aglue_lot, max(cost.aglue_part) as aglue_part, max(cost.aglue_visit) as aglue_visit, max(cost.aglue_supcode) as aglue_supcode,
    max(cost.bglue_lot) as bglue_lot, max(cost.bglue_part) as bglue_part, max(cost.bglue_visit) as bglue_visit, max(cost.bglue_supcode) as bglue_supcode,
    max(cost.cell_lot) as cell_lot, max(cost.cell_part) as cell_part, max(cost.cell_visit) as cell_visit, max(cost.cell_supcode) as cell_supcode,
    max(cost.glass_lot) as glass_lot, max(cost.glass_part) as glass_part, max(cost.glass_visit) as glass_visit, max(cost.glass_supcode) as glass_supcode,
    max(cost.glass2_lot) as glass2_lot, max(cost.glass2_part) as glass2_part, max(cost.glass2_visit) as glass2_visit, max(cost.glass2_supcode) as glass2_supcode,
    max(cost.bksheet_lot) as bksheet_lot, max(cost.bksheet_part) as bksheet_part, max(cost.bksheet_visit) as bksheet_visit, max(cost.bksheet_supcode) as bksheet_supcode,
    max(cost.huiliu_lot) as huiliu_lot, max(cost.huiliu_part) as huiliu_part, max(cost.huiliu_visit) as huiliu_visit, max(cost.huiliu_supcode) as huiliu_supcode,
    max(cost.hulian_lot) as hulian_lot, max(cost.hulian_part) as hulian_part, max(cost.hulian_visit) as hulian_visit, max(cost.hulian_supcode) as hulian_supcode,
    max(cost.lframe_lot) as lframe_lot, max(cost.lframe_part) as lframe_part, max(cost.lframe_visit) as lframe_visit, max(cost.lframe_supcode) as lframe_supcode,
    max(cost.sframe_lot) as sframe_lot, max(cost.sframe_part) as sframe_part, max(cost.sframe_visit) as sframe_visit, max(cost.sframe_supcode) as sframe_supcode,
    max(cost.eva_lot) as eva_lot, max(cost.eva_part) as eva_part, max(cost.eva_visit) as eva_visit, max(cost.eva_supcode) as eva_supcode,
    max(cost.eva2_lot) as eva2_lot, max(cost.eva2_part) as eva2_part, max(cost.eva2_visit) as eva2_visit, max(cost.eva2_supcode) as eva2_supcode,
    max(cost.eva3_lot) as eva3_lot, max(cost.eva3_part) as eva3_part, max(cost.eva3_supcode) as eva3_supcode,
    max(cost.eva4_lot) as eva4_lot, max(cost.eva4_part) as eva4_part, max(cost.eva4_supcode) as eva4_supcode,
    max(cost.eva5_lot) as eva5_lot, max(cost.eva5_part) as eva5_part, max(cost.eva5_supcode) as eva5_supcode,
    max(cost.jbox_lot) as jbox_lot, max(cost.jbox_part) as jbox_part, max(cost.jbox_visit) as jbox_visit, max(cost.jbox_supcode) as jbox_supcode,
    max(cost.jboxglue_lot) as jboxglue_lot, max(cost.jboxglue_part) as jboxglue_part, max(cost.jboxglue_visit) as jboxglue_visit, max(cost.jboxglue_supcode) as jboxglue_supcode,
    max(cost.frameglue_lot) as frameglue_lot, max(cost.frameglue_part) as frameglue_part, max(cost.frameglue_visit) as frameglue_visit, max(cost.frameglue_supcode) as frameglue_supcode,
    max(cost.solder_lot) as solder_lot, max(cost.solder_part) as solder_part, max(cost.solder_visit) as solder_visit, max(cost.solder_supcode) as solder_supcode
from(
    select
        a.serial_nbr,
        case when a.part_type = 'ABGLUE' then b.lot_nbr else null end as abglue_lot,
        case when a.part_type = 'ABGLUE' then b.part_nbr else null end as abglue_part,
        case when a.part_type = 'ABGLUE' then b.wks_visit_date else null end as abglue_visit,
        case when a.part_type = 'ABGLUE' then b.supplier_code else null end as abglue_supcode,
        case when a.part_type = 'AGLUE' then b.lot_nbr else null end as aglue_lot,
        case when a.part_type = 'AGLUE' then b.part_nbr else null end as aglue_part,
        case when a.part_type = 'AGLUE' then b.wks_visit_date else null end as aglue_visit,
        case when a.part_type = 'AGLUE' then b.supplier_code else null end as aglue_supcode,
        case when a.part_type = 'BGLUE' then b.lot_nbr else null end as bglue_lot,
        case when a.part_type = 'BGLUE' then b.part_nbr else null end as bglue_part,
        case when a.part_type = 'BGLUE' then b.wks_visit_date else null end as bglue_visit,
        case when a.part_type = 'BGLUE' then b.supplier_code else null end as bglue_supcode,
        case when a.part_type = 'CELL' then b.lot_nbr else null end as cell_lot,
        case when a.part_type = 'CELL' then b.part_nbr else null end as cell_part,
        case when a.part_type = 'CELL' then b.wks_visit_date else null end as cell_visit,
        case when a.part_type = 'CELL' then b.supplier_code else null end as cell_supcode,
        case when a.part_type = 'GLASS' then b.lot_nbr else null end as glass_lot,
        case when a.part_type = 'GLASS' then b.part_nbr else null end as glass_part,
        case when a.part_type = 'GLASS' then b.wks_visit_date else null end as glass_visit,
        case when a.part_type = 'GLASS' then b.supplier_code else null end as glass_supcode,
        case when a.part_type = 'GLASS2' then b.lot_nbr else null end as glass2_lot,
        case when a.part_type = 'GLASS2' then b.part_nbr else null end as glass2_part,
        case when a.part_type = 'GLASS2' then b.wks_visit_date else null end as glass2_visit,
        case when a.part_type = 'GLASS2' then b.supplier_code else null end as glass2_supcode,
        case when a.part_type = 'BKSHEET' then b.lot_nbr else null end as bksheet_lot,
        case when a.part_type = 'BKSHEET' then b.part_nbr else null end as bksheet_part,
        case when a.part_type = 'BKSHEET' then b.wks_visit_date else null end as bksheet_visit,
        case when a.part_type = 'BKSHEET' then b.supplier_code else null end as bksheet_supcode,
        case when a.part_type = 'HUILIU' then b.lot_nbr else null end as huiliu_lot,
        case when a.part_type = 'HUILIU' then b.part_nbr else null end as huiliu_part,
        case when a.part_type = 'HUILIU' then b.wks_visit_date else null end as huiliu_visit,
        case when a.part_type = 'HUILIU' then b.supplier_code else null end as huiliu_supcode,
        case when a.part_type = 'HULIAN' then b.lot_nbr else null end as hulian_lot,
        case when a.part_type = 'HULIAN' then b.part_nbr else null end as hulian_part,
        case when a.part_type = 'HULIAN' then b.wks_visit_date else null end as hulian_visit,
        case when a.part_type = 'HULIAN' then b.supplier_code else null end as hulian_supcode,
        case when a.part_type = 'LFRAME' then b.lot_nbr else null end as lframe_lot,
        case when a.part_type = 'LFRAME' then b.part_nbr else null end as lframe_part,
        case when a.part_type = 'LFRAME' then b.wks_visit_date else null end as lframe_visit,
        case when a.part_type = 'LFRAME' then b.supplier_code else null end as lframe_supcode,
        case when a.part_type = 'SFRAME' then b.lot_nbr else null end as sframe_lot,
        case when a.part_type = 'SFRAME' then b.part_nbr else null end as sframe_part,
        case when a.part_type = 'SFRAME' then b.wks_visit_date else null end as sframe_visit,
        case when a.part_type = 'SFRAME' then b.supplier_code else null end as sframe_supcode,
        case when a.part_type = 'EVA' then b.lot_nbr else null end as eva_lot,
        case when a.part_type = 'EVA' then b.part_nbr else null end as eva_part,
        case when a.part_type = 'EVA' then b.wks_visit_date else null end as eva_visit,
        case when a.part_type = 'EVA' then b.supplier_code else null end as eva_supcode,
        case when a.part_type = 'EVA2' then b.lot_nbr else null end as eva2_lot,
        case when a.part_type = 'EVA2' then b.part_nbr else null end as eva2_part,
        case when a.part_type = 'EVA2' then b.wks_visit_date else null end as eva2_visit,
        case when a.part_type = 'EVA2' then b.supplier_code else null end as eva2_supcode,
        case when a.part_type = 'EVA3' then b.lot_nbr else null end as eva3_lot,
        case when a.part_type = 'EVA3' then b.part_nbr else null end as eva3_part,
        case when a.part_type = 'EVA3' then b.supplier_code else null end as eva3_supcode,
        case when a.part_type = 'EVA4' then b.lot_nbr else null end as eva4_lot,
        case when a.part_type = 'EVA4' then b.part_nbr else null end as eva4_part,
        case when a.part_type = 'EVA4' then b.supplier_code else null end as eva4_supcode,
        case when a.part_type = 'EVA5' then b.lot_nbr else null end as eva5_lot,
        case when a.part_type = 'EVA5' then b.part_nbr else null end as eva5_part,
        case when a.part_type = 'EVA5' then b.supplier_code else null end as eva5_supcode,
        case when a.part_type = 'JBOX' then b.lot_nbr else null end as jbox_lot,
        case when a.part_type = 'JBOX' then b.part_nbr else null end as jbox_part,
        case when a.part_type = 'JBOX' then b.wks_visit_date else null end as jbox_visit,
        case when a.part_type = 'JBOX' then b.supplier_code else null end as jbox_supcode,
        case when a.part_type = 'JBOXGLUE' then b.lot_nbr else null end as jboxglue_lot,
        case when a.part_type = 'JBOXGLUE' then b.part_nbr else null end as jboxglue_part,
        case when a.part_type = 'JBOXGLUE' then b.wks_visit_date else null end as jboxglue_visit,
        case when a.part_type = 'JBOXGLUE' then b.supplier_code else null end as jboxglue_supcode,
        case when a.part_type = 'FRAMEGLUE' then b.lot_nbr else null end as frameglue_lot,
        case when a.part_type = 'FRAMEGLUE' then b.part_nbr else null end as frameglue_part,
        case when a.part_type = 'FRAMEGLUE' then b.wks_visit_date else null end as frameglue_visit,
        case when a.part_type = 'FRAMEGLUE' then b.supplier_code else null end as frameglue_supcode,
        case when a.part_type = 'Solder' then b.lot_nbr else null end as solder_lot,
        case when a.part_type = 'Solder' then b.part_nbr else null end as solder_part,
        case when a.part_type = 'Solder' then b.wks_visit_date else null end as solder_visit,
        case when a.part_type = 'Solder' then b.supplier_code else null end as solder_supcode
    from(
        select cost.serial_nbr, cost.part_type, max(cost.aiid) as aiid
        from trace_componnet_lot cost
        where cost.serial_nbr in {ss}
        group by cost.serial_nbr, cost.part_type
    ) a
    left join trace_componnet_lot b on a.aiid = b.aiid
) cost
group by cost.serial_nbr
";
            using (var q = MesDB.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                var items = q.Rows;
                for (int i = 0; i < items; i++)
                {
                    // The serial comes back under the cost_serial alias given in the outer select.
                    var v = q.Text(i, "cost_serial").ToTrim();
                    if (!v.IsEmpty() && sd.ContainsKey(v))
                    {
                        var d = sd[v];
                        d.abglue_lot = q.Text(i, "abglue_lot");
                        d.abglue_part = q.Text(i, "abglue_part");
                        d.abglue_visit = q.DateTime(i, "abglue_visit");
                        d.abglue_supcode = q.Text(i, "abglue_supcode");
                        d.aglue_lot = q.Text(i, "aglue_lot");
                        d.aglue_part = q.Text(i, "aglue_part");
                        d.aglue_visit = q.DateTime(i, "aglue_visit");
                        d.aglue_supcode = q.Text(i, "aglue_supcode");
                        d.bglue_lot = q.Text(i, "bglue_lot");
                        d.bglue_part = q.Text(i, "bglue_part");
                        d.bglue_visit = q.DateTime(i, "bglue_visit");
                        d.bglue_supcode = q.Text(i, "bglue_supcode");
                        d.cell_lot = q.Text(i, "cell_lot");
                        d.cell_part = q.Text(i, "cell_part");
                        d.cell_visit = q.DateTime(i, "cell_visit");
                        d.cell_supcode = q.Text(i, "cell_supcode");
                        d.glass_lot = q.Text(i, "glass_lot");
                        d.glass_part = q.Text(i, "glass_part");
                        d.glass_visit = q.DateTime(i, "glass_visit");
                        d.glass_supcode = q.Text(i, "glass_supcode");
                        d.glass2_lot = q.Text(i, "glass2_lot");
                        d.glass2_part = q.Text(i, "glass2_part");
                        d.glass2_visit = q.DateTime(i, "glass2_visit");
                        d.glass2_supcode = q.Text(i, "glass2_supcode");
                        d.bksheet_lot = q.Text(i, "bksheet_lot");
                        d.bksheet_part = q.Text(i, "bksheet_part");
                        d.bksheet_visit = q.DateTime(i, "bksheet_visit");
                        d.bksheet_supcode = q.Text(i, "bksheet_supcode");
                        d.huiliu_lot = q.Text(i, "huiliu_lot");
                        d.huiliu_part = q.Text(i, "huiliu_part");
                        d.huiliu_visit = q.DateTime(i, "huiliu_visit");
                        d.huiliu_supcode = q.Text(i, "huiliu_supcode");
                        d.hulian_lot = q.Text(i, "hulian_lot");
                        d.hulian_part = q.Text(i, "hulian_part");
                        d.hulian_visit = q.DateTime(i, "hulian_visit");
                        d.hulian_supcode = q.Text(i, "hulian_supcode");
                        d.lframe_lot = q.Text(i, "lframe_lot");
                        d.lframe_part = q.Text(i, "lframe_part");
                        d.lframe_visit = q.DateTime(i, "lframe_visit");
                        d.lframe_supcode = q.Text(i, "lframe_supcode");
                        d.sframe_lot = q.Text(i, "sframe_lot");
                        d.sframe_part = q.Text(i, "sframe_part");
                        d.sframe_visit = q.DateTime(i, "sframe_visit");
                        d.sframe_supcode = q.Text(i, "sframe_supcode");
                        d.eva_lot = q.Text(i, "eva_lot");
                        d.eva_part = q.Text(i, "eva_part");
                        d.eva_visit = q.DateTime(i, "eva_visit");
                        d.eva_supcode = q.Text(i, "eva_supcode");
                        d.eva2_lot = q.Text(i, "eva2_lot");
                        d.eva2_part = q.Text(i, "eva2_part");
                        d.eva2_visit = q.DateTime(i, "eva2_visit");
                        d.eva2_supcode = q.Text(i, "eva2_supcode");
                        d.eva3_lot = q.Text(i, "eva3_lot");
                        d.eva3_part = q.Text(i, "eva3_part");
                        d.eva3_visit = q.DateTime(i, "eva3_visit");
                        d.eva3_supcode = q.Text(i, "eva3_supcode");
                        d.eva4_lot = q.Text(i, "eva4_lot");
                        d.eva4_part = q.Text(i, "eva4_part");
                        d.eva4_supcode = q.Text(i, "eva4_supcode");
                        d.eva5_lot = q.Text(i, "eva5_lot");
                        d.eva5_part = q.Text(i, "eva5_part");
                        d.eva5_supcode = q.Text(i, "eva5_supcode");
                        d.jbox_lot = q.Text(i, "jbox_lot");
                        d.jbox_part = q.Text(i, "jbox_part");
                        d.jbox_visit = q.DateTime(i, "jbox_visit");
                        d.jbox_supcode = q.Text(i, "jbox_supcode");
                        d.jboxglue_lot = q.Text(i, "jboxglue_lot");
                        d.jboxglue_part = q.Text(i, "jboxglue_part");
                        d.jboxglue_visit = q.DateTime(i, "jboxglue_visit");
                        d.jboxglue_supcode = q.Text(i, "jboxglue_supcode");
                        d.frameglue_lot = q.Text(i, "frameglue_lot");
                        d.frameglue_part = q.Text(i, "frameglue_part");
                        d.frameglue_visit = q.DateTime(i, "frameglue_visit");
                        d.frameglue_supcode = q.Text(i, "frameglue_supcode");
                        d.solder_lot = q.Text(i, "solder_lot");
                        d.solder_part = q.Text(i, "solder_part");
                        d.solder_visit = q.DateTime(i, "solder_visit");
                        d.solder_supcode = q.Text(i, "solder_supcode");
                        // Stamps are derived only for material types whose visit time is present;
                        // the EVA3 to EVA5 blocks get none.
                        if (d.abglue_visit.HasValue)
                        {
                            d.abglue_stamp = d.abglue_visit.Value.Stamp();
                            d.abglue_lucid = d.abglue_visit.Value.Lucid(true);
                        }
                        if (d.aglue_visit.HasValue)
                        {
                            d.aglue_stamp = d.aglue_visit.Value.Stamp();
                            d.aglue_lucid = d.aglue_visit.Value.Lucid(true);
                        }
                        if (d.bglue_visit.HasValue)
                        {
                            d.bglue_stamp = d.bglue_visit.Value.Stamp();
                            d.bglue_lucid = d.bglue_visit.Value.Lucid(true);
                        }
                        if (d.cell_visit.HasValue)
                        {
                            d.cell_stamp = d.cell_visit.Value.Stamp();
                            d.cell_lucid = d.cell_visit.Value.Lucid(true);
                        }
                        if (d.glass_visit.HasValue)
                        {
                            d.glass_stamp = d.glass_visit.Value.Stamp();
                            d.glass_lucid = d.glass_visit.Value.Lucid(true);
                        }
                        if (d.glass2_visit.HasValue)
                        {
                            d.glass2_stamp = d.glass2_visit.Value.Stamp();
                            d.glass2_lucid = d.glass2_visit.Value.Lucid(true);
                        }
                        if (d.bksheet_visit.HasValue)
                        {
                            d.bksheet_stamp = d.bksheet_visit.Value.Stamp();
                            d.bksheet_lucid = d.bksheet_visit.Value.Lucid(true);
                        }
                        if (d.huiliu_visit.HasValue)
                        {
                            d.huiliu_stamp = d.huiliu_visit.Value.Stamp();
                            d.huiliu_lucid = d.huiliu_visit.Value.Lucid(true);
                        }
                        if (d.hulian_visit.HasValue)
                        {
                            d.hulian_stamp = d.hulian_visit.Value.Stamp();
                            d.hulian_lucid = d.hulian_visit.Value.Lucid(true);
                        }
                        if (d.lframe_visit.HasValue)
                        {
                            d.lframe_stamp = d.lframe_visit.Value.Stamp();
                            d.lframe_lucid = d.lframe_visit.Value.Lucid(true);
                        }
                        if (d.sframe_visit.HasValue)
                        {
                            d.sframe_stamp = d.sframe_visit.Value.Stamp();
                            d.sframe_lucid = d.sframe_visit.Value.Lucid(true);
                        }
                        if (d.eva_visit.HasValue)
                        {
                            d.eva_stamp = d.eva_visit.Value.Stamp();
                            d.eva_lucid = d.eva_visit.Value.Lucid(true);
                        }
                        if (d.eva2_visit.HasValue)
                        {
                            d.eva2_stamp = d.eva2_visit.Value.Stamp();
                            d.eva2_lucid = d.eva2_visit.Value.Lucid(true);
                        }
                        if (d.jbox_visit.HasValue)
                        {
                            d.jbox_stamp = d.jbox_visit.Value.Stamp();
                            d.jbox_lucid = d.jbox_visit.Value.Lucid(true);
                        }
                        if (d.jboxglue_visit.HasValue)
                        {
                            d.jboxglue_stamp = d.jboxglue_visit.Value.Stamp();
                            d.jboxglue_lucid = d.jboxglue_visit.Value.Lucid(true);
                        }
                        if (d.frameglue_visit.HasValue)
                        {
                            d.frameglue_stamp = d.frameglue_visit.Value.Stamp();
                            d.frameglue_lucid = d.frameglue_visit.Value.Lucid(true);
                        }
                        if (d.solder_visit.HasValue)
                        {
                            d.solder_stamp = d.solder_visit.Value.Stamp();
                            d.solder_lucid = d.solder_visit.Value.Lucid(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills workstation, operator, grade and visit time for the QEL, MEL and HEL checks.
        /// Unlike the aiid-based readers, the latest record per serial and process is the one with
        /// the greatest wks_visit_date, joined back on serial, process and that date. If two
        /// records share that date, both join, and max() then picks each column separately. The
        /// visit time comes from the grouped date; the other columns come from the joined record.
        /// </summary>
        private void AppendEL(Dictionary<string, Serial> sd, string ss)
        {
            var sql = $@"
select
    c.serial_nbr as el_serial,
    max(c.qel_visit) as qel_visit, max(c.qel_wks) as qel_wks, max(c.qel_operator) as qel_operator, max(c.qel_grade) as qel_grade,
    max(c.mel_visit) as mel_visit, max(c.mel_wks) as mel_wks, max(c.mel_operator) as mel_operator, max(c.mel_grade) as mel_grade,
    max(c.hel_visit) as hel_visit, max(c.hel_wks) as hel_wks, max(c.hel_operator) as hel_operator, max(c.hel_grade) as hel_grade
from(
    select
        a.serial_nbr,
        case when a.process_code = 'QEL' then a.wks_visit_date else null end as qel_visit,
        case when a.process_code = 'QEL' then b.wks_id else null end as qel_wks,
        case when a.process_code = 'QEL' then b.operator else null end as qel_operator,
        case when a.process_code = 'QEL' then b.el_grade else null end as qel_grade,
        case when a.process_code = 'MEL' then a.wks_visit_date else null end as mel_visit,
        case when a.process_code = 'MEL' then b.wks_id else null end as mel_wks,
        case when a.process_code = 'MEL' then b.operator else null end as mel_operator,
        case when a.process_code = 'MEL' then b.el_grade else null end as mel_grade,
        case when a.process_code = 'HEL' then a.wks_visit_date else null end as hel_visit,
        case when a.process_code = 'HEL' then b.wks_id else null end as hel_wks,
        case when a.process_code = 'HEL' then b.operator else null end as hel_operator,
        case when a.process_code = 'HEL' then b.el_grade else null end as hel_grade
    from (
        select el.serial_nbr, el.process_code, max(el.wks_visit_date) as wks_visit_date
        from mes_level2_iface.dbo.el el
        where el.serial_nbr in {ss}
        group by el.serial_nbr, el.process_code
    ) a
    left join mes_level2_iface.dbo.el b on a.serial_nbr = b.serial_nbr and a.process_code = b.process_code and a.wks_visit_date = b.wks_visit_date
) c group by c.serial_nbr
";
            using (var q = MesDB.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                var count = q.Rows;
                for (int i = 0; i < count; i++)
                {
                    var s = q.Text(i, "el_serial").ToTrim();
                    if (!s.IsEmpty() && sd.ContainsKey(s))
                    {
                        var d = sd[s];
                        d.qel_visit = q.DateTime(i, "qel_visit");
                        d.qel_wks_id = q.Text(i, "qel_wks");
                        d.qel_username = q.Text(i, "qel_operator").Lower();
                        d.qel_grade = q.Text(i, "qel_grade");
                        d.mel_visit = q.DateTime(i, "mel_visit");
                        d.mel_wks_id = q.Text(i, "mel_wks");
                        d.mel_username = q.Text(i, "mel_operator").Lower();
                        d.mel_grade = q.Text(i, "mel_grade");
                        d.hel_visit = q.DateTime(i, "hel_visit");
                        d.hel_wks_id = q.Text(i, "hel_wks");
                        d.hel_username = q.Text(i, "hel_operator").Lower();
                        d.hel_grade = q.Text(i, "hel_grade");
                        if (d.qel_visit.HasValue)
                        {
                            d.qel_stamp = d.qel_visit.Value.Stamp();
                            d.qel_lucid = d.qel_visit.Value.Lucid(true);
                        }
                        if (d.mel_visit.HasValue)
                        {
                            d.mel_stamp = d.mel_visit.Value.Stamp();
                            d.mel_lucid = d.mel_visit.Value.Lucid(true);
                        }
                        if (d.hel_visit.HasValue)
                        {
                            d.hel_stamp = d.hel_visit.Value.Stamp();
                            d.hel_lucid = d.hel_visit.Value.Lucid(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads every IV row for the batch with no grouping or ordering, so when a serial has
        /// several rows, the one read last overwrites the others. Numeric readings come through
        /// q.Double, and the operator is lowercased for AppendUser.
        /// </summary>
        private void AppendIV(Dictionary<string, Serial> sd, string ss)
        {
            var sql = "select * from mes_level2_iface.dbo.iv where serial_nbr in " + ss;
            using (var q = MesDB.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                var count = q.Rows;
                for (int i = 0; i < count; i++)
                {
                    var s = q.Text(i, "serial_nbr").ToTrim();
                    if (!s.IsEmpty() && sd.ContainsKey(s))
                    {
                        var d = sd[s];
                        d.iv_visit = q.DateTime(i, "wks_visit_date");
                        d.iv_wks_id = q.Text(i, "wks_id");
                        d.iv_pmax = q.Double(i, "pmax");
                        d.iv_voc = q.Double(i, "voc");
                        d.iv_isc = q.Double(i, "isc");
                        d.iv_ipm = q.Double(i, "ipm");
                        d.iv_vpm = q.Double(i, "vpm");
                        d.iv_ff = q.Double(i, "ff");
                        d.iv_eff = q.Double(i, "eff");
                        d.iv_rs = q.Double(i, "rs");
                        d.iv_rsh = q.Double(i, "rsh");
                        d.iv_sun_ref = q.Double(i, "sun_ref");
                        d.iv_std_isc = q.Double(i, "std_isc");
                        d.iv_env_temp = q.Double(i, "env_temp");
                        d.iv_surf_temp = q.Double(i, "surf_temp");
                        d.iv_username = q.Text(i, "operator").Lower();
                        if (d.iv_visit.HasValue)
                        {
                            d.iv_stamp = d.iv_visit.Value.Stamp();
                            d.iv_lucid = d.iv_visit.Value.Lucid(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets part-level attributes by reading the whole config_mat_attr table and, for each row,
        /// testing every serial, so the work grows with table rows times batch size. For each
        /// serial, the part number is checked against the material slots in the order of the
        /// else-if chain, and only the first matching slot is tried. So if one part number fills
        /// two slots, only the earlier slot receives attributes. part_type must be non-empty but is
        /// never compared.
        /// </summary>
        private void AppendMatAttr(Serial[] serials)
        {
            var sql = "select * from config_mat_attr";
            using (var q = MesDB.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                var rows = q.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var part_nbr = q.Text(i, "part_nbr");
                    var part_type = q.Text(i, "part_type");
                    // Lowercased so that the lowercase case labels below match regardless of
                    // stored case.
                    var attr_code = q.Text(i, "attr_code").Lower();
                    var attr_value = q.Text(i, "attr_value");
                    // A row missing any of the four values is skipped, so an empty attribute value
                    // never clears one set earlier.
                    if (part_nbr.IsEmpty() || part_type.IsEmpty() || attr_code.IsEmpty() || attr_value.IsEmpty())
                    {
                        continue;
                    }
                    for (int j = 0; j < serials.Length; j++)
                    {
                        var s = serials[j];
                        if (s.cell_part == part_nbr)
                        {
                            switch (attr_code)
                            {
                                case "cell_color":
                                    s.cell_color = attr_value;
                                    break;
                                case "cell_eff":
                                    s.cell_eff = attr_value;
                                    break;
                                case "cell_grade":
                                    s.cell_grade = attr_value;
                                    break;
                                case "cell_large":
                                    s.cell_large = attr_value;
                                    break;
                                case "cell_size":
                                    s.cell_size = attr_value;
                                    break;
                                case "cell_type":
                                    s.cell_type = attr_value;
                                    break;
                                case "cell_uop":
                                    s.cell_uop = attr_value;
                                    break;
                                case "cell_crys_type":
                                    s.cell_crys_type = attr_value;
                                    break;
                            }
                        }
                        else if (s.abglue_part == part_nbr)
                        {
                            if (attr_code == "abglue_type") s.abglue_type = attr_value;
                        }
                        else if (s.aglue_part == part_nbr)
                        {
                            if (attr_code == "aglue_type") s.aglue_type = attr_value;
                        }
                        else if (s.bglue_part == part_nbr)
                        {
                            if (attr_code == "bglue_type") s.bglue_type = attr_value;
                        }
                        else if (s.bksheet_part == part_nbr)
                        {
                            // Backsheet codes use the bks_ prefix rather than bksheet_, so the
                            // stored attr_code must use that short form.
                            switch (attr_code)
                            {
                                case "bks_color":
                                    s.bksheet_color = attr_value;
                                    break;
                                case "bks_length":
                                    s.bksheet_length = attr_value;
                                    break;
                                case "bks_width":
                                    s.bksheet_width = attr_value;
                                    break;
                                case "bks_thickness":
                                    s.bksheet_thickness = attr_value;
                                    break;
                                case "bks_larghezza":
                                    s.bksheet_larghezza = attr_value;
                                    break;
                            }
                        }
                        else if (s.eva_part == part_nbr)
                        {
                            switch (attr_code)
                            {
                                case "eva_larghezza":
                                    s.eva_larghezza = attr_value;
                                    break;
                                case "eva_length":
                                    s.eva_length = attr_value;
                                    break;
                                case "eva_thickness":
                                    s.eva_thickness = attr_value;
                                    break;
                                case "eva_width":
                                    s.eva_width = attr_value;
                                    break;
                                case "eva_type":
                                    s.eva_spec = attr_value;
                                    break;
                            }
                        }
                        else if (s.eva2_part == part_nbr)
                        {
                            switch (attr_code)
                            {
                                case "eva2_larghezza":
                                    s.eva2_larghezza = attr_value;
                                    break;
                                case "eva2_length":
                                    s.eva2_length = attr_value;
                                    break;
                                case "eva2_thickness":
                                    s.eva2_thickness = attr_value;
                                    break;
                                case "eva2_width":
                                    s.eva2_width = attr_value;
                                    break;
                                // EVA2 reads the same eva_type code as the first EVA slot; the
                                // glass2 and sframe branches likewise reuse the glass_ and frame_
                                // codes of their first slots.
                                case "eva_type":
                                    s.eva2_spec = attr_value;
                                    break;
                            }
                        }
                        else if (s.eva3_part == part_nbr)
                        {
                            // EVA3 to EVA5 take only eva_type, and AppendSpec later leaves these
                            // specs as they are set here.
                            if (attr_code == "eva_type") s.eva3_spec = attr_value;
                        }
                        else if (s.eva4_part == part_nbr)
                        {
                            if (attr_code == "eva_type") s.eva4_spec = attr_value;
                        }
                        else if (s.eva5_part == part_nbr)
                        {
                            if (attr_code == "eva_type") s.eva5_spec = attr_value;
                        }
                        else if (s.frameglue_part == part_nbr)
                        {
                            if (attr_code == "frameglue_type") s.frameglue_type = attr_value;
                        }
                        else if (s.glass_part == part_nbr)
                        {
                            switch (attr_code)
                            {
                                case "glass_length":
                                    s.glass_length = attr_value;
                                    break;
                                case "glass_size":
                                    s.glass_size = attr_value;
                                    break;
                                case "glass_thickness":
                                    s.glass_thickness = attr_value;
                                    break;
                                case "glass_type":
                                    s.glass_type = attr_value;
                                    break;
                                case "glass_width":
                                    s.glass_width = attr_value;
                                    break;
                            }
                        }
                        else if (s.glass2_part == part_nbr)
                        {
                            switch (attr_code)
                            {
                                case "glass_length":
                                    s.glass2_length = attr_value;
                                    break;
                                case "glass_size":
                                    s.glass2_size = attr_value;
                                    break;
                                case "glass_thickness":
                                    s.glass2_thickness = attr_value;
                                    break;
                                case "glass_type":
                                    s.glass2_type = attr_value;
                                    break;
                                case "glass_width":
                                    s.glass2_width = attr_value;
                                    break;
                            }
                        }
                        else if (s.huiliu_part == part_nbr)
                        {
                            if (attr_code == "huiliu_type") s.huiliu_type = attr_value;
                        }
                        else if (s.hulian_part == part_nbr)
                        {
                            if (attr_code == "hulian_type") s.hulian_type = attr_value;
                        }
                        else if (s.lframe_part == part_nbr)
                        {
                            switch (attr_code)
                            {
                                case "frame_color":
                                    s.lframe_color = attr_value;
                                    break;
                                case "frame_length":
                                    s.lframe_length = attr_value;
                                    break;
                                case "frame_thickness":
                                    s.lframe_thickness = attr_value;
                                    break;
                                case "frame_type":
                                    s.lframe_type = attr_value;
                                    break;
                            }
                        }
                        else if (s.jbox_part == part_nbr)
                        {
                            switch (attr_code)
                            {
                                case "jbox_type":
                                    s.jbox_type = attr_value;
                                    break;
                                case "jbox_diodetype":
                                    s.jbox_diodetype = attr_value;
                                    break;
                                case "jbox_wirelength":
                                    s.jbox_wirelength = attr_value;
                                    break;
                            }
                        }
                        else if (s.jboxglue_part == part_nbr)
                        {
                            if (attr_code == "jboxglue_type") s.jboxglue_type = attr_value;
                        }
                        else if (s.sframe_part == part_nbr)
                        {
                            switch (attr_code)
                            {
                                case "frame_color":
                                    s.sframe_color = attr_value;
                                    break;
                                case "frame_length":
                                    s.sframe_length = attr_value;
                                    break;
                                case "frame_thickness":
                                    s.sframe_thickness = attr_value;
                                    break;
                                case "frame_type":
                                    s.sframe_type = attr_value;
                                    break;
                            }
                        }
                        else if (s.solder_part == part_nbr)
                        {
                            if (attr_code == "solder_type") s.solder_type = attr_value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets cell attributes that depend on both lot and part number, from config_mat_cell_attr.
        /// It runs after AppendMatAttr, so a lot-specific value replaces the part-level one for the
        /// same code. The query filters lots and parts separately, which can return pairs that no
        /// serial uses; the per-serial check on both keys discards them. A failed query returns
        /// quietly, where AppendMatAttr throws.
        /// </summary>
        private void AppendCellAttr(Serial[] serials)
        {
            var cellLots = TextUtility.Distinct(serials.Select(x => x.cell_lot));
            var cellParts = TextUtility.Distinct(serials.Select(x => x.cell_part));
            // With no cell lot or no cell part in the batch nothing could match, so the query is
            // skipped.
            if (cellLots.IsEmpty() || cellParts.IsEmpty())
            {
                return;
            }

            var sql = $@"select * from config_mat_cell_attr
where lot_nbr in ('{Escape(cellLots).Join("','")}')
and part_nbr in ('{Escape(cellParts).Join("','")}')
";
            using (var q = MesDB.Query(sql))
            {
                if (!q.Success) return;
                var rows = q.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var lot_nbr = q.Text(i, "lot_nbr");
                    var part_nbr = q.Text(i, "part_nbr");
                    var attr_code = q.Text(i, "attr_code").Lower();
                    var attr_value = q.Text(i, "attr_value");
                    // Same completeness rule as AppendMatAttr: an incomplete row never overwrites
                    // a value.
                    if (lot_nbr.IsEmpty() || part_nbr.IsEmpty() || attr_code.IsEmpty() || attr_value.IsEmpty())
                    {
                        continue;
                    }
                    for (int j = 0; j < serials.Length; j++)
                    {
                        var s = serials[j];
                        if (s.cell_part != part_nbr || s.cell_lot != lot_nbr)
                        {
                            continue;
                        }
                        switch (attr_code)
                        {
                            case "cell_color":
                                s.cell_color = attr_value;
                                break;
                            case "cell_eff":
                                s.cell_eff = attr_value;
                                break;
                            case "cell_grade":
                                s.cell_grade = attr_value;
                                break;
                            case "cell_large":
                                s.cell_large = attr_value;
                                break;
                            case "cell_size":
                                s.cell_size = attr_value;
                                break;
                            case "cell_type":
                                s.cell_type = attr_value;
                                break;
                            case "cell_uop":
                                s.cell_uop = attr_value;
                                break;
                            case "cell_crys_type":
                                s.cell_crys_type = attr_value;
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills each material's spec from one attribute set earlier. Backsheet and frame specs
        /// come from length, cell and glass specs from size, and the glue, huiliu, hulian and
        /// junction box specs from type. The EVA specs were already written by AppendMatAttr from
        /// eva_type. No database is read; values are only copied between fields.
        /// </summary>
        private void AppendSpec(Serial[] serials)
        {
            var count = serials.Length;
            for (int i = 0; i < count; i++)
            {
                var s = serials[i];
                s.abglue_spec = s.abglue_type;
                s.aglue_spec = s.aglue_type;
                s.bglue_spec = s.bglue_type;
                s.bksheet_spec = s.bksheet_length;
                s.cell_spec = s.cell_size;
                s.eva_spec = s.eva_spec;
                s.eva2_spec = s.eva2_spec;
                s.eva3_spec = s.eva3_spec;
                s.eva4_spec = s.eva4_spec;
                s.eva5_spec = s.eva5_spec;
                s.frameglue_spec = s.frameglue_type;
                s.glass_spec = s.glass_size;
                s.glass2_spec = s.glass2_size;
                s.huiliu_spec = s.huiliu_type;
                s.hulian_spec = s.hulian_type;
                s.jbox_spec = s.jbox_type;
                s.jboxglue_spec = s.jboxglue_type;
                s.lframe_spec = s.lframe_length;
                s.sframe_spec = s.sframe_length;
                s.solder_type = s.solder_type;
            }
        }
        /// <summary>
        /// Loads every supplier code and description, then looks up each material's supplier code.
        /// Rows with an empty code or description are skipped. If the table returns no rows, the
        /// method returns before the lookup, leaving every supdesc field unset.
        /// </summary>
        private void AppendSupplier(Serial[] serials)
        {
            var sql = "select supplier_code, descriptions from mes_level4_iface.dbo.master_supplier";
            var suppliers = new TextSet(false);
            using (var q = MesDB.Query(sql))
            {
                var rows = q.Rows;
                if (rows < 1)
                {
                    return; // 无结果
                }

                for (int i = 0; i < rows; i++)
                {
                    var m = q.Text(i, 0);
                    var d = q.Text(i, 1);
                    if (!m.IsEmpty() && !d.IsEmpty())
                    {
                        // A repeated supplier code keeps the description from its last row.
                        suppliers[m] = d;
                    }
                }
            }
            {
                var count = serials.Length;
                for (int i = 0; i < count; i++)
                {
                    var s = serials[i];
                    s.abglue_supdesc = suppliers[s.abglue_supcode];
                    s.aglue_supdesc = suppliers[s.aglue_supcode];
                    s.bglue_supdesc = suppliers[s.bglue_supcode];
                    s.bksheet_supdesc = suppliers[s.bksheet_supcode];
                    s.cell_supdesc = suppliers[s.cell_supcode];
                    s.eva_supdesc = suppliers[s.eva_supcode];
                    s.eva2_supdesc = suppliers[s.eva2_supcode];
                    s.eva3_supdesc = suppliers[s.eva3_supcode];
                    s.eva4_supdesc = suppliers[s.eva4_supcode];
                    s.eva5_supdesc = suppliers[s.eva5_supcode];
                    s.frameglue_supdesc = suppliers[s.frameglue_supcode];
                    s.glass_supdesc = suppliers[s.glass_supcode];
                    s.glass2_supdesc = suppliers[s.glass2_supcode];
                    s.huiliu_supdesc = suppliers[s.huiliu_supcode];
                    s.hulian_supdesc = suppliers[s.hulian_supcode];
                    s.jbox_supdesc = suppliers[s.jbox_supcode];
                    s.jboxglue_supdesc = suppliers[s.jboxglue_supcode];
                    s.lframe_supdesc = suppliers[s.lframe_supcode];
                    s.sframe_supdesc = suppliers[s.sframe_supcode];
                    s.solder_supdesc = suppliers[s.solder_supcode];
                }
            }
        }
        /// <summary>
        /// Loads the whole workstation table, with area and line descriptions, into five lookups
        /// keyed by wks_id. It then resolves name, area and line for every stage and test
        /// workstation id set by AppendTrace, AppendEL and AppendIV. A failed query throws.
        /// </summary>
        private void AppendWks(Serial[] serials)
        {
            // 名称、区域、线别
            var wksNames = new TextSet(false);
            var wksAreas = new TextSet(false);
            var wksAreaNames = new TextSet(false);
            var wksLines = new TextSet(false);
            var wksLineNames = new TextSet(false);

            // 查询数据库
            var sql = @"
select w.wks_id, w.wks_desc, w.area_code, a.descriptions as area_desc, w.line_id, l.descriptions as line_desc
from config_workstation w
left join df_areas a on w.area_code = a.area_code
left join df_lines l on w.line_id = l.line_id
";
            using (var q = MesDB.Query(sql))
            {
                if (!q.Success)
                {
                    throw new SqlException(q);
                }
                var items = q.Rows;
                for (int i = 0; i < items; i++)
                {
                    // Rows with an empty id are skipped; a repeated id keeps the values from its
                    // last row.
                    var id = q.Text(i, 0);
                    if (!id.IsEmpty())
                    {
                        wksNames[id] = q.Text(i, 1);
                        wksAreas[id] = q.Text(i, 2);
                        wksAreaNames[id] = q.Text(i, 3);
                        wksLines[id] = q.Text(i, 4);
                        wksLineNames[id] = q.Text(i, 5);
                    }
                }
            }
            {
                var count = serials.Length;
                for (int i = 0; i < count; i++)
                {
                    // 机台名称
                    var p = serials[i];
                    p.m10_wks_desc = wksNames[p.m10_wks_id];
                    p.m15_wks_desc = wksNames[p.m15_wks_id];
                    p.n30_wks_desc = wksNames[p.n30_wks_id];
                    p.n40_wks_desc = wksNames[p.n40_wks_id];
                    p.m45_wks_desc = wksNames[p.m45_wks_id];
                    p.n50_wks_desc = wksNames[p.n50_wks_id];
                    p.n60_wks_desc = wksNames[p.n60_wks_id];

                    // 区域编号
                    p.m10_area_code = wksAreas[p.m10_wks_id];
                    p.m15_area_code = wksAreas[p.m15_wks_id];
                    p.n30_area_code = wksAreas[p.n30_wks_id];
                    p.n40_area_code = wksAreas[p.n40_wks_id];
                    p.m45_area_code = wksAreas[p.m45_wks_id];
                    p.n50_area_code = wksAreas[p.n50_wks_id];
                    p.n60_area_code = wksAreas[p.n60_wks_id];

                    // 区域名称
                    p.m10_area_desc = wksAreaNames[p.m10_wks_id];
                    p.m15_area_desc = wksAreaNames[p.m15_wks_id];
                    p.n30_area_desc = wksAreaNames[p.n30_wks_id];
                    p.n40_area_desc = wksAreaNames[p.n40_wks_id];
                    p.m45_area_desc = wksAreaNames[p.m45_wks_id];
                    p.n50_area_desc = wksAreaNames[p.n50_wks_id];
                    p.n60_area_desc = wksAreaNames[p.n60_wks_id];

                    // 线别编号
                    p.m10_line_id = wksLines[p.m10_wks_id];
                    p.m15_line_id = wksLines[p.m15_wks_id];
                    p.n30_line_id = wksLines[p.n30_wks_id];
                    p.n40_line_id = wksLines[p.n40_wks_id];
                    p.m45_line_id = wksLines[p.m45_wks_id];
                    p.n50_line_id = wksLines[p.n50_wks_id];
                    p.n60_line_id = wksLines[p.n60_wks_id];

                    // 线别名称
                    p.m10_line_desc = wksLineNames[p.m10_wks_id];
                    p.m15_line_desc = wksLineNames[p.m15_wks_id];
                    p.n30_line_desc = wksLineNames[p.n30_wks_id];
                    p.n40_line_desc = wksLineNames[p.n40_wks_id];
                    p.m45_line_desc = wksLineNames[p.m45_wks_id];
                    p.n50_line_desc = wksLineNames[p.n50_wks_id];
                    p.n60_line_desc = wksLineNames[p.n60_wks_id];

                    // IV
                    p.iv_wks_desc = wksNames[p.iv_wks_id];
                    p.iv_area_code = wksAreas[p.iv_wks_id];
                    p.iv_area_desc = wksAreaNames[p.iv_wks_id];
                    p.iv_line_id = wksLines[p.iv_wks_id];
                    p.iv_line_desc = wksLineNames[p.iv_wks_id];

                    // EL QEL
                    p.qel_wks_desc = wksNames[p.qel_wks_id];
                    p.qel_area_code = wksAreas[p.qel_wks_id];
                    p.qel_area_desc = wksAreaNames[p.qel_wks_id];
                    p.qel_line_id = wksLines[p.qel_wks_id];
                    p.qel_line_desc = wksLineNames[p.qel_wks_id];

                    // EL MEL
                    p.mel_wks_desc = wksNames[p.mel_wks_id];
                    p.mel_area_code = wksAreas[p.mel_wks_id];
                    p.mel_area_desc = wksAreaNames[p.mel_wks_id];
                    p.mel_line_id = wksLines[p.mel_wks_id];
                    p.mel_line_desc = wksLineNames[p.mel_wks_id];

                    // EL HEL
                    p.hel_wks_desc = wksNames[p.hel_wks_id];
                    p.hel_area_code = wksAreas[p.hel_wks_id];
                    p.hel_area_desc = wksAreaNames[p.hel_wks_id];
                    p.hel_line_id = wksLines[p.hel_wks_id];
                    p.hel_line_desc = wksLineNames[p.hel_wks_id];
                }
            }
        }

        /// <summary>
        /// Resolves operator nicknames for the stage visits and the tests, keyed by lowercased
        /// username. The IV and EL tests also take shift type and description from the user's
        /// configured shift_code, since AppendEL and AppendIV read no shift. The stage visits keep
        /// the shift type from the visit record and get their descriptions in AppendShift.
        /// </summary>
        private void AppendUser(Serial[] serials)
        {
            var sql = "\r\nselect a.username, a.nickname, b.descriptions as shift_desc, a.shift_code\r\nfrom mes_auth.dbo.df_user a \r\nleft join df_shift_type b on a.shift_code = b.shift_type\r\n";
            var nicknames = new TextSet(false);
            var shiftDescs = new TextSet(false);
            var shiftTypes = new TextSet(false);
            using (var q = MesDB.Query(sql))
            {
                var rows = q.Rows;
                for (int i = 0; i < rows; i++)
                {
                    // Lowercased to match the lowercased usernames stored by the trace, EL and IV
                    // readers.
                    var u = q.Text(i, 0).Lower();
                    var n = q.Text(i, 1);
                    var s = q.Text(i, 2);
                    var t = q.Text(i, 3);
                    // Only rows with a username are kept; a repeated username keeps the values
                    // from its last row.
                    if (!u.IsEmpty())
                    {
                        nicknames[u] = n;
                        shiftDescs[u] = s;
                        shiftTypes[u] = t;
                    }
                }
            }
            {
                var count = serials.Length;
                for (int i = 0; i < count; i++)
                {
                    var s = serials[i];
                    s.m10_nickname = nicknames[s.m10_username];
                    s.m15_nickname = nicknames[s.m15_username];
                    s.n30_nickname = nicknames[s.n30_username];
                    s.n40_nickname = nicknames[s.n40_username];
                    s.m45_nickname = nicknames[s.m45_username];
                    s.n50_nickname = nicknames[s.n50_username];
                    s.n60_nickname = nicknames[s.n60_username];
                    s.iv_nickname = nicknames[s.iv_username];
                    s.iv_shift_type = shiftTypes[s.iv_username];
                    s.iv_shift_desc = shiftDescs[s.iv_username];
                    s.qel_nickname = nicknames[s.qel_username];
                    s.qel_shift_type = shiftTypes[s.qel_username];
                    s.qel_shift_desc = shiftDescs[s.qel_username];
                    s.mel_nickname = nicknames[s.mel_username];
                    s.mel_shift_type = shiftTypes[s.mel_username];
                    s.mel_shift_desc = shiftDescs[s.mel_username];
                    s.hel_nickname = nicknames[s.hel_username];
                    s.hel_shift_type = shiftTypes[s.hel_username];
                    s.hel_shift_desc = shiftDescs[s.hel_username];
                }
            }
        }

        /// <summary>
        /// Maps the shift type recorded on each stage visit to its description from df_shift_type;
        /// a repeated type keeps the last description read.
        /// </summary>
        private void AppendShift(Serial[] serials)
        {
            var sql = "select shift_type, descriptions from df_shift_type";
            var names = new TextSet(false);
            using (var q = MesDB.Query(sql))
            {
                var rows = q.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var t = q.Text(i, 0);
                    var n = q.Text(i, 1);
                    names[t] = n;
                }
            }
            {
                var count = serials.Length;
                for (int i = 0; i < count; i++)
                {
                    var s = serials[i];
                    s.m10_shift_desc = names[s.m10_shift_type];
                    s.m15_shift_desc = names[s.m15_shift_type];
                    s.n30_shift_desc = names[s.n30_shift_type];
                    s.n40_shift_desc = names[s.n40_shift_type];
                    s.m45_shift_desc = names[s.m45_shift_type];
                    s.n50_shift_desc = names[s.n50_shift_type];
                    s.n60_shift_desc = names[s.n60_shift_type];
                }
            }
        }
        /// <summary>
        /// Returns the stored serial numbers from the batch whose _flag is 1, which Execute uses to
        /// choose between Update and Insert. Rows with any other flag are treated as absent.
        /// </summary>
        private string[] QueryPolySerials(string ss)
        {
            var sql = "select serial_nbr from serial where _flag = 1 and serial_nbr in " + ss;
            return PolyDB.Column(sql, true);
        }
    }
}
