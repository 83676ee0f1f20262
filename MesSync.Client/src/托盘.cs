/*
 * Copies packed-pallet records from the MES database (MesDB) into the local pallet table in
 * PolyDB, and repeats until nothing is left to copy. Each pass of the constructor's loop reads the
 * newest stored end_stamp as a time cursor. It then removes local pallets that the MES deletion
 * history shows as gone, and pulls up to Limit pallets finished at or after that time. When all of
 * those are already stored, it falls back to the warehouse stock-in and stock-out logs, read past
 * their ID cursors. Fetch turns pallet numbers into Pallet records, Save inserts or updates them,
 * and the shared Variables instance holds the deletion and log cursors.
 */
using System;
using Apewer;
using Apewer.Source;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using One.MesFactory;

namespace One.MesSync
{
    [Cron(60)]
    public class 托盘 : Base
    {
        /// <summary>
        /// The loop ends only when Program.Breaking is set or when a pass finds neither new pallets
        /// nor stock records. Each pass reads its time cursor again from PolyDB, so pallets saved
        /// in one pass move the next pass forward.
        /// </summary>
        public 托盘() => Connect(() =>
        {
            // 初始化。
            _vars = new Variables(PolyDB);

            // 循环。
            while (true)
            {
                // Checked at the top of each pass, so a stop request ends the loop between passes
                // instead of in the middle of one.
                if (Program.Breaking) return;

                // 开始时间。
                var dt = Max();

                // 处理已经被删除的托盘。
                Clear(dt);

                // 获取包装托盘。
                var pallets = PackPallets(dt);
                // PackPallets matches end_time >= dt, so the pallet that set the cursor comes back
                // on every pass. HasNewPallets tells a real new batch apart from that repeat.
                if (HasNewPallets(pallets))
                {
                    Logger.Write(this, $"已找到 {pallets.Length} 个新包装托盘。");

                    // 获取托盘信息。
                    var records = this.Fetch(pallets);
                    // Saving before the next pass lets Max return the later end time, which moves
                    // the window forward.
                    Save(records);

                    // 提交循环游标。
                    LastPallet = pallets[pallets.Length - 1];
                }
                else
                {
                    if (Program.Breaking) return;

                    // 获取出入库托盘，再次尝试填充。
                    int stockRows = StockInOut();
                    // Exits the while loop and so ends the Connect callback; a later run starts
                    // from the same cursors.
                    if (stockRows < 1) break;
                }
            }
        });

        bool HasNewPallets(string[] pallets)
        {
            // A null or empty batch counts as nothing new, which sends the loop to the stock-log
            // path.
            if (pallets == null) return false;
            if (pallets.Length < 1) return false;
            // When every returned pallet is already stored locally, only already-saved pallets
            // matched, so nothing new came back.
            var ps = new Dictionary<string, object>();
            // Builds one named parameter per pallet, so three pallets give "in (@p0, @p1, @p2)"
            // and no pallet number is spliced into the SQL.
            for (var i = 0; i < pallets.Length; i++) ps.Add("@p" + i, pallets[i]);
            using (var query = PolyDB.Query($"select count(1) from pallet where pallet_nbr in ({string.Join(", ", ps.Keys)})", ps))
            {
                // For example, 1000 pallets returned and 1000 found locally gives false, while 999
                // found gives true.
                if (query.Int64() >= pallets.Length) return false;
            }
            return true;
        }

        /// <summary>
        /// 从数据库获取 end_stamp 的最大值，作为本次同步的开始时间。
        /// </summary>
        DateTime Max()
        {
            string sql = "select max(end_stamp) from pallet";
            // The stored end_stamp is a numeric stamp and is turned back into a DateTime here.
            return PolyDB.Cell(sql, false).Int64().DateTime();
        }

        /// <summary>
        /// Removes deletions whose time falls strictly between the UpdatedDeleted cursor and dt.
        /// Only pallets now missing from pack_pallets count (p.pallet_nbr is null), so a pallet
        /// that was deleted and then packed again is kept.
        /// </summary>
        void Clear(DateTime dt)
        {
            // 处理已经被删除的托盘。
            string beginning = dt.Lucid(true, true, true, false);
            string ending = _vars.UpdatedDeleted.DateTime().Lucid(true, true, true, true);
            string preSql =
                $@"
select d.pallet_nbr, max(d.del_time) as del_time
from pallets_deleted_hist d
left join pack_pallets p on p.pallet_nbr = d.pallet_nbr
left join wo_mfg wm on wm.workorder = p.workorder
left join OrderData od on od.SaleOrder = wm.sale_order
where d.pallet_nbr is not null and p.pallet_nbr is null
and del_time < '{beginning}' and del_time > '{ending}' and (od.FactoryProfile in ('{MatchedProfiles.Join("', '")}') or od.FactoryProfile is null)
group by d.pallet_nbr
order by del_time
";
            string[] delPallets;
            DateTime[] delTimes;
            using (var query = MesDB.Query(preSql))
            {
                // A failed MES query throws and ends the pass before any cursor moves.
                if (!query.Success) throw new SqlException(query);
                int rows = query.Rows;
                if (rows < 1) return;
                Logger.Write(this, $"找到 {rows} 个新增的已删托盘。");
                delPallets = new string[rows];
                delTimes = new DateTime[rows];
                for (int r = 0; r < rows; r++)
                {
                    delPallets[r] = query.Text(r, 0);
                    delTimes[r] = query.DateTime(r, 1).Value;
                }
            }

            // Each number passes through Escape, so A'1 becomes ('A''1').
            string whereIn = "('" + string.Join("', '", delPallets.Select(x => Escape(x))) + "')";
            string delSql1 = $"delete pallet where pallet_nbr in {whereIn}";
            var exec1 = PolyDB.Execute(delSql1);
            if (!exec1.Success) throw new SqlException(exec1);

            // Serial rows stay in place but lose their link to the deleted pallets.
            string delSql2 = $"update serial set pallet_nbr = null where pallet_nbr in {whereIn}";
            var exec2 = PolyDB.Execute(delSql2);
            if (!exec2.Success) throw new SqlException(exec2);

            // The rows are ordered by del_time ascending, so the last one is the newest deletion.
            // The cursor is only set after both statements succeed, so a failure makes the next
            // pass retry the same window.
            _vars.UpdatedDeleted = delTimes[delTimes.Length - 1].Stamp();
        }


        /// <summary>
        /// Returns up to Limit pallet numbers with status above 0 in end_time order, so the last
        /// item is the newest. The profile filter keeps matched profiles as well as pallets with no
        /// order data.
        /// </summary>
        string[] PackPallets(DateTime dt)
        {
            string sql =
                $@"
select top {Limit} pp.pallet_nbr
from pack_pallets pp
left join wo_mfg wm on wm.workorder = pp.workorder
left join OrderData od on od.SaleOrder = wm.sale_order
where pp.pallet_status > 0 and pp.end_time >= '{dt.Lucid(true, true, true, true)}' and (od.FactoryProfile in ('{MatchedProfiles.Join("', '")}') or od.FactoryProfile is null)
order by pp.end_time
";
            return MesDB.Column(sql);
        }

        int StockInOut()
        {
            // 第一步：查询出托盘。
            List<string> list = new List<string>(2000);

            // 入库。
            long inLastId = _vars.SyncPalletStockInLastID;
            // The inner query takes the first Limit log rows past the cursor by id, and group by
            // then keeps one row per pallet with its highest id. Only stock-in rows with status >
            // 0 qualify.
            string inSql =
                $@"
select x.palletno, max(x.id) as id
from (
  select top {Limit} sin.palletno, sin.id 
  from wh.dbo.tstockinlog sin
  inner join pack_pallets p on p.pallet_nbr = sin.palletno
  inner join wo_mfg wm on wm.workorder = p.workorder
  inner join OrderData od on od.SaleOrder = wm.sale_order
  where sin.id > {inLastId} and sin.status > 0  and (od.FactoryProfile in ('{MatchedProfiles.Join("', '")}') or od.FactoryProfile is null)
  order by sin.id
) x
group by x.palletno
order by id
";
            int inRows = 0;
            long lastInId = 0;
            using (var qin = MesDB.Query(inSql))
            {
                inRows = qin.Rows;
                for (int r = 0; r < inRows; r++)
                {
                    string stbox = qin.Text(r, 0).ToTrim();
                    long inId = qin.Int64(r, 1);
                    // lastInId only moves when a pallet is added. Because rows come ascending by
                    // id, it ends at the highest added id: cursor 100 with rows (P1,105) and
                    // (P2,120) gives 120.
                    if (!stbox.IsEmpty() && !list.Contains(stbox))
                    {
                        list.Add(stbox);
                        lastInId = inId;
                    }
                }
            }

            // 出库。
            long outLastId = _vars.SyncPalletStockOutLastID;
            string outSql =
                $@"
select x.palletno, max(x.id) as id
from (
  select top {Limit} sout.palletno, sout.id 
  from wh.dbo.tstockoutlog sout
  inner join pack_pallets p on p.pallet_nbr = sout.palletno
  inner join wo_mfg wm on wm.workorder = p.workorder
  inner join OrderData od on od.SaleOrder = wm.sale_order
  where sout.id > {outLastId} and (od.FactoryProfile in ('{MatchedProfiles.Join("', '")}') or od.FactoryProfile is null)
  order by sout.id
) x
group by x.palletno
order by id
";
            int outRows = 0;
            long lastOutId = 0;
            using (var qin = MesDB.Query(outSql))
            {
                outRows = qin.Rows;
                for (int r = 0; r < outRows; r++)
                {
                    string stbox = qin.Text(r, 0).ToTrim();
                    long outId = qin.Int64(r, 1);
                    // A pallet already listed from the stock-in log is skipped here and does not
                    // move lastOutId.
                    if (!stbox.IsEmpty() && !list.Contains(stbox))
                    {
                        list.Add(stbox);
                        lastOutId = outId;
                    }
                }
            }

            // 是否有记录？
            if (list.Count < 1) return 0;
            Logger.Write(this, $"找到 {list.Count} 个出入库托盘。", $"入库 rows = {inRows}，id > {inLastId}。", $"出库 rows = {outRows}，id > {outLastId}。");

            // 第二步：获取托盘数据。
            var records = Fetch(list.ToArray());

            // 要确保获得了新增的托盘。
            if (records.IsEmpty())
            {
                Logger.Write(this, "未能获取任何托盘。");
                return 0;
            }
            Save(records);
            // A stop during Save returns before the cursors are committed, so the same log rows
            // are read again later.
            if (Program.Breaking) return 0;

            // 提交出入库日志的处理进度。
            if (inRows > 0 && lastInId > inLastId) _vars.SyncPalletStockInLastID = lastInId;
            if (outRows > 0 && lastOutId > outLastId) _vars.SyncPalletStockOutLastID = lastOutId;

            // 返回出入库托盘数量。
            return records.Length;
        }

        /// <summary>
        /// 获取指定托盘列表的详细数据。
        /// </summary>
        /// <param name="pallets">托盘列表。</param>
        Pallet[] Fetch(string[] pallets)
        {
            // top pallets.Length caps the rows at the number asked for. The left joins keep
            // pallets that lack workstation, area, line or shift rows.
            string sql =
                $@"
select top {pallets.Length}
  p.pallet_nbr, p.workorder, p.product_code,
  p.wks_id, wks.wks_desc, wks.area_code, areas.descriptions as area_desc, wks.line_id, lines.descriptions as line_desc,
  p.pallet_qty, p.final_grade, p.power_grade, p.current_grade, p.cell_color, p.pallet_status, p.mod_color, p.pack_date, p.end_time,
  p.shift_type, st.descriptions as shift_desc
from pack_pallets p
left join config_workstation wks on wks.wks_id = p.wks_id
left join df_areas areas on areas.area_code = wks.area_code
left join df_lines lines on lines.line_id = wks.line_id
left join df_shift_type st on st.shift_type = p.shift_type
where p.pallet_nbr in ('{string.Join("','", pallets.Select(x => Escape(x)))}')
order by p.end_time
";
            List<Pallet> list = new List<Pallet>(Limit);
            using (var pq = MesDB.Query(sql))
            {
                if (!pq.Success) throw new SqlException(pq);
                int prows = pq.Rows;
                // Returns null rather than an empty array when no row matches.
                if (prows < 1) return null;

                for (int r = 0; r < prows; r++)
                {
                    Pallet p = new Pallet();
                    p.pallet_nbr = pq.Text(r, "pallet_nbr");
                    p.wo_code = pq.Text(r, "workorder").ToTrim();
                    p.prd_code = pq.Text(r, "product_code").ToTrim();
                    p.wks_id = pq.Text(r, "wks_id").ToTrim();
                    p.wks_desc = pq.Text(r, "wks_desc").ToTrim();
                    p.area_code = pq.Text(r, "area_code").ToTrim();
                    p.area_desc = pq.Text(r, "area_desc").ToTrim();
                    p.line_id = pq.Text(r, "line_id").ToTrim();
                    p.line_desc = pq.Text(r, "line_desc").ToTrim();
                    p.qty = pq.Int64(r, "pallet_qty");
                    p.final_grade = pq.Text(r, "final_grade").ToTrim();
                    p.power_grade = pq.Text(r, "power_grade").ToTrim();
                    p.current_grade = pq.Text(r, "current_grade").ToTrim();
                    p.cell_color = pq.Text(r, "cell_color").ToTrim();
                    p.status = pq.Int64(r, "pallet_status");
                    p.mod_color = pq.Text(r, "mod_color").ToTrim();
                    p.begin_dt = pq.DateTime(r, "pack_date");
                    p.end_dt = pq.DateTime(r, "end_time");
                    p.shift_type = pq.Text(r, "shift_type").ToTrim();
                    p.shift_desc = pq.Text(r, "shift_desc").ToTrim();

                    // Stamp and Lucid values are only filled when the date is present.
                    if (p.begin_dt != null)
                    {
                        p.begin_stamp = p.begin_dt.Value.Stamp();
                        p.begin_lucid = p.begin_dt.Value.Lucid(true, true, true, false);
                    }
                    if (p.end_dt != null)
                    {
                        p.end_stamp = p.end_dt.Value.Stamp();
                        p.end_lucid = p.end_dt.Value.Lucid(true, true, true, false);
                    }

                    // 主键检查。
                    if (!p.pallet_nbr.IsEmpty())
                    {
                        // Rows with an empty pallet_nbr are dropped. Key is the MD5 of the number,
                        // so the same pallet gets the same key on every sync.
                        p.Key = MD5(p.pallet_nbr);
                        p.Profile = Profile;
                        p.Flag = 1;
                        list.Add(p);
                    }
                }
            }
            return list.ToArray();
        }

        void AppendStock(Pallet[] pallets)
        {
            if (pallets.IsEmpty()) return;

            // 查询架位。
            string plns = string.Join("','", pallets.Select(x => Escape(x.pallet_nbr)).ToArray());
            string sql =
$@"
select i.palletno, i.status as [in], stockouttype as [out], case when c.containerno is null then 0 else 1 end as [pack]
from
(
    select ins.* from (
        select palletno, max(id) as id
        from wh.dbo.tstockinlog
        where palletno in ('{plns}')
        group by palletno
    ) ids left join wh.dbo.tstockinlog ins on ins.id = ids.id
) i
left join (
    select o.* from (
        select palletno, max(id) as id
        from wh.dbo.tstockoutlog
        where palletno in ('{plns}')
        group by palletno
    ) ids
    left join wh.dbo.tstockoutlog o on o.id = ids.id
) o on o.stockinlogid = i.id
left join tcontainerpallet c on i.palletno = c.palletno
";
            using (var q = MesDB.Query(sql))
            {
                // A failed warehouse query leaves every status unchanged.
                if (!q.Success) return;
                // ToDictionary throws if two pallets share a pallet_nbr.
                Dictionary<string, Pallet> lut = pallets.ToDictionary(x => x.pallet_nbr);
                int rows = q.Rows;
                for (int r = 0; r < rows; r++)
                {
                    var stbox = q.Text(r, 0).ToTrim();
                    int instatus = q.Int32(r, 1);
                    int outtype = q.Int32(r, 2);
                    int pack = q.Int32(r, 3);
                    if (!stbox.IsEmpty() && lut.TryGetValue(stbox, out Pallet record))
                    {
                        // Folds in-status and out-type into one number: 2 and 0 give 20, 3 and 1
                        // give 31, and other pairs leave the status alone. continue skips to the
                        // next row.
                        switch (instatus * 10 + outtype)
                        {
                            case -8: // 撤回：仅落地或在库。
                                if (record.status <= 2) continue;
                                record.status = 1;
                                break;
                            case 20: // 入库：不改变 成品 或 在制 状态。
                                if (record.status >= 3 && 4 >= record.status) continue;
                                record.status = 3;
                                break;
                            case 31: //  出库：无条件改变状态。
                                record.status = 5;
                                break;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// One query finds which numbers already exist. Those are updated and the rest are
        /// inserted, and a non-empty result from either call throws. A stop request ends the batch
        /// early, and done counts only the records handled.
        /// </summary>
        void Save(Pallet[] pallets)
        {
            if (pallets.IsEmpty()) return;

            // 筛选出已存在数据库中的托盘编号。
            int rows = pallets.Length;
            List<string> keys = new List<string>(Limit);
            for (int p = 0; p < rows; p++)
            {
                if (pallets[p] != null) keys.Add(pallets[p].pallet_nbr);
            }
            if (keys.Count < 0) return;
            string where = "('" + string.Join("', '", keys.Select(x => Escape(x))) + "')";
            // existed is a list, so Contains scans it once per record.
            var existed = PolyDB.Column($"select pallet_nbr from pallet where pallet_nbr in {where}").ToList();
            int done = 0;

            for (int r = 0; r < rows; r++)
            {
                if (Program.Breaking) break;
                Pallet record = pallets[r];
                if (record != null)
                {
                    if (existed.Contains(record.pallet_nbr))
                    {
                        var exec = PolyDB.Update(record);
                        if (exec.NotEmpty()) throw new SqlException(exec);
                    }
                    else
                    {
                        var exec = PolyDB.Insert(record);
                        if (exec.NotEmpty()) throw new SqlException(exec);
                    }
                    done++;
                }
            }
            Logger.Write(this, $"已保存 {done} 项托盘记录。");
        }

        /// <summary>
        /// Doubles single quotes so text can sit inside SQL literals; null stays null.
        /// </summary>
        static string Escape(string text) => text == null ? null : text.Replace("'", "''");

        /// <summary>
        /// Caps each MES batch query and sets the list capacities.
        /// </summary>
        const int Limit = 1000;
        /// <summary>
        /// 循环游标。
        /// </summary>
        private static string LastPallet;
        /// <summary>
        /// Created in the constructor on PolyDB. Clear reads and writes UpdatedDeleted through it,
        /// and StockInOut does the same with the two stock-log ID cursors.
        /// </summary>
        Variables _vars;

    }
}
