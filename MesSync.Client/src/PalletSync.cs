/*
 * Copies packed pallets from the MES database to the aggregate side through Api.Poly calls, and
 * removes pallets that MES has deleted. Each pass of the constructor's loop reads the newest
 * stored pallet time, clears deletions up to that time, then asks for packed pallets from that
 * time on. A new batch is fetched in detail and saved; otherwise stock-in and stock-out log
 * entries are synced instead. The loop ends when a stock pass saves no pallets or Program.Breaking
 * is set. LastPallet is static, so every instance shares it.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesFactory;
using System.Collections.Generic;

namespace One.MesSync {
    public class 代工厂托盘同步 : MesSync.Base {

        public 代工厂托盘同步() {

            Connect(() => {

                while (true) {

                    if (Program.Breaking) return;

                    var dt = Api.Poly.GetPalletMaxTime().DateTime();
                    this.Clear(dt);

                    string[] pallets = this.PackPallets(dt);
                    // PackPallets uses end_time >= dt, so pallets at the stored time come back
                    // again. Comparing the batch's last pallet with LastPallet tells a repeated
                    // batch from a new one.
                    if (this.HasNewPallets(pallets)) {

                        Logger.Write(this, $"已找到 {pallets.Length} 个新包装托盘。");
                        var fetched = this.Fetch(pallets);
                        Api.Poly.SavePackPallet(new PalletSync { Pallets = fetched });
                        // Keeps the last pallet of this batch; if the next query ends with the
                        // same pallet, nothing newer exists and the loop moves on to stock
                        // moves.
                        LastPallet = pallets.Last();

                    } else {

                        if (Program.Breaking) return;
                        var r = StockInOut();
                        // StockInOut returns the number of pallets fetched, so a pass with none
                        // leaves the loop.
                        if (r < 1) break;

                    }

                }

            });

        }


        const int Limit = 1000;

        /// <summary>
        /// It starts null, so the first non-empty batch in a process is always treated as new.
        /// </summary>
        private static string LastPallet;

        /// <summary>
        /// 判断是否存在未同步的托盘。
        /// </summary>
        private bool HasNewPallets(string[] pallets) {

            if (pallets == null) return false;
            if (pallets.Length < 1) return false;
            // Only the last pallet is compared, so two batches that end on the same pallet count
            // as the same batch.
            if (pallets[pallets.Length - 1] == LastPallet) return false;
            return true;

        }

        /// <summary>
        /// 执行清理。
        /// </summary>
        private void Clear(DateTime dt) {

            var targetLucid = dt.Lucid();
            // The cleanup window runs from the UpdatedDeleted factory variable up to the stored
            // pallet time dt.
            var fromLucid = Api.Poly.ListFactoryVariable()["UpdatedDeleted"].Int64().DateTime().Lucid(true, true, true, true);

            #region 获取此次应清理的托盘列表

            // Takes pallets in the deletion history that are no longer in pack_pallets, one row
            // per pallet with its latest del_time. The rows are ordered so the last one holds the
            // newest deletion.
            string sql = $@"
select d.pallet_nbr, max(d.del_time) as del_time
from pallets_deleted_hist d
left join pack_pallets p on p.pallet_nbr = d.pallet_nbr
where d.pallet_nbr is not null and p.pallet_nbr is null
and del_time < '{targetLucid}' and del_time > '{fromLucid}'
group by d.pallet_nbr
order by del_time
";
            string[] list;
            DateTime[] dts;
            using (var rs = MesDB.Query(sql)) {

                if (!rs.Success) throw new SqlException(rs);

                int rows = rs.Rows;
                if (rows < 1) return;
                Logger.Write(this, $"找到 {rows} 个新增的已删托盘。");
                list = new string[rows];
                dts = new DateTime[rows];
                // The range filter on del_time drops null times, so the grouped max always has a
                // value when .Value reads it.
                for (int i = 0; i < rows; i++) { list[i] = rs.Text(i, 0); dts[i] = rs.DateTime(i, 1).Value; }

            }

            // Builds a quoted, escaped SQL IN list such as ('P1', 'P2'), which is sent to the API
            // as text.
            string deletedPallets = $"('{string.Join("', '", list.Select(x => SourceUtility.Escape(x)))}')";

            #endregion


            #region 清理实心库并更新吐就的变量

            // LastPalletEndTime is the stamp of the newest deletion in this batch. A non-null
            // result is only logged, so the sync carries on.
            string result = Api.Poly.DealDeletePallets(new DeletePallet { Pallets = deletedPallets, LastPalletEndTime = dts[dts.Length - 1].Stamp() });
            if (!result.IsNull()) Logger.Write(this, "清理删除托盘失败，原因：" + result);

            #endregion

        }


        /// <summary>
        /// 从 MES 中获取 跟踪完工的托盘
        /// </summary>
        private string[] PackPallets(DateTime dt) {

            // Picks up to Limit pallets with status above 0 that finished at or after dt, ordered
            // by end_time. It keeps those whose order matches a profile of this client or has no
            // profile.
            string sql = $"\r\nselect top {Limit} p.pallet_nbr\r\nfrom pack_pallets p\r\nleft join wo_mfg wo on p.workorder = wo.workorder\r\nleft join OrderData ord on ord.SaleOrder = wo.sale_order\r\nwhere pallet_status > 0 and end_time >= '{dt.Lucid(true, true, true, true)}' and (ord.factoryProfile in ('{MatchedProfiles.Join("', '")}') or ord.factoryProfile is null)\r\norder by end_time\r\n";
            return MesDB.Column(sql, true);

        }

        /// <summary>
        /// 获取出入库变动
        /// </summary>
        private int StockInOut() {

            // Each of the two logs can add up to Limit pallets, hence twice Limit.
            var palletList = new List<string>(Limit * 2);

            #region 入库

            Apewer.TextSet variable = Api.Poly.ListFactoryVariable();
            long stockInID = variable["SyncPalletStockInLastID"].Int64();
            // The inner query takes the next Limit log rows after the saved ID. The outer query
            // keeps one row per pallet with its highest id, ordered by id, so the last accepted
            // row holds the largest id.
            string sql = $"\r\nselect x.palletno, max(x.id) as id\r\nfrom (\r\n  select top {Limit} sin.palletno, sin.id \r\n  from wh.dbo.tstockinlog sin\r\n  inner join pack_pallets p on p.pallet_nbr = sin.palletno\r\n  where sin.id > {stockInID} and sin.status > 0 \r\n  order by sin.id\r\n) x\r\ngroup by x.palletno\r\norder by id\r\n";
            int stockInLastRows = 0;
            long stockInLastID = 0;
            using (var result = MesDB.Query(sql)) {

                stockInLastRows = result.Rows;
                for (int i = 0; i < stockInLastRows; i++) {

                    var v0 = result.Text(i, 0).ToTrim();
                    var v1 = result.Int64(i, 1);
                    // Empty pallet numbers and pallets already in the list are skipped, and the
                    // last ID only moves with a pallet that was added.
                    if (!v0.IsEmpty() && !palletList.Contains(v0)) {

                        palletList.Add(v0);
                        stockInLastID = v1;

                    }

                }

            }
            #endregion

            #region 出库

            long stockOutID = variable["SyncPalletStockOutLastID"].Int64();
            sql = $"\r\nselect x.palletno, max(x.id) as id\r\nfrom (\r\n  select top {Limit} sout.palletno, sout.id \r\n  from wh.dbo.tstockoutlog sout\r\n  inner join pack_pallets p on p.pallet_nbr = sout.palletno\r\n  where sout.id > {stockOutID}\r\n  order by sout.id\r\n) x\r\ngroup by x.palletno\r\norder by id\r\n";
            var stockOutLastRows = 0;
            long stockOutLastID = 0;
            using (var result = MesDB.Query(sql)) {

                stockOutLastRows = result.Rows;
                for (int i = 0; i < stockOutLastRows; i++) {

                    var v0 = result.Text(i, 0).ToTrim();
                    var v1 = result.Int64(i, 1);
                    // A pallet already picked up from stock-in is skipped here, and its id does
                    // not move stockOutLastID.
                    if (!v0.IsEmpty() && !palletList.Contains(v0)) {

                        palletList.Add(v0);
                        stockOutLastID = v1;

                    }

                }

            }

            #endregion

            // Returning 0 here ends the constructor's loop.
            if (palletList.Count < 1) return 0;
            Logger.Write(this, $"找到 {palletList.Count} 个出入库托盘。", $"入库 rows = {stockInLastRows}，id > {stockInID}。", $"出库 rows = {stockOutLastRows}，id > {stockOutID}。");

            // 查询并保存

            Pallet[] pallets = this.Fetch(palletList.ToArray());
            // Fetch returns null when MES gives no row. Swapping in an empty array still lets the
            // new IDs be saved.
            if (pallets.IsEmpty()) { Logger.Write(this, "未能获取任何托盘。"); pallets = new Pallet[0]; }

            var transfer = new PalletSync();
            transfer.Pallets = pallets;
            // An ID is sent only when rows were read and it moved past the saved value; otherwise
            // the property keeps its default.
            if (stockInLastRows > 0 && stockInLastID > stockInID) transfer.SyncPalletStockInLastID = stockInLastID;
            if (stockOutLastRows > 0 && stockOutLastID > stockOutID) transfer.SyncPalletStockOutLastID = stockOutLastID;
            Api.Poly.SavePackPallet(transfer);
            // The count is of pallets fetched. When every pallet is filtered out by profile this
            // returns 0 and ends the loop, even though the IDs were saved.
            return pallets.Length;

        }

        /// <summary>
        /// 获取指定的 托盘。
        /// </summary>
        private Pallet[] Fetch(string[] pallets) {

            string sql = $@"
select top {Math.Max(Limit, pallets.Length)}
  p.pallet_nbr, p.workorder, p.product_code,
  p.wks_id, wks.wks_desc, wks.area_code, areas.descriptions as area_desc, wks.line_id, lines.descriptions as line_desc,
  p.pallet_qty, p.final_grade, p.power_grade, p.current_grade, p.cell_color, p.pallet_status, p.mod_color, p.pack_date, p.end_time,
  p.shift_type, st.descriptions as shift_desc
from pack_pallets p
left join config_workstation wks on wks.wks_id = p.wks_id
left join df_areas areas on areas.area_code = wks.area_code
left join df_lines lines on lines.line_id = wks.line_id
left join df_shift_type st on st.shift_type = p.shift_type
left join wo_mfg wo on p.workorder = wo.workorder
left join OrderData ord on ord.SaleOrder = wo.sale_order
where p.pallet_nbr in ('{string.Join("','", pallets.Select(x => SourceUtility.Escape(x)))}') and (ord.factoryProfile in ('{MatchedProfiles.Join("', '")}') or ord.factoryProfile is null)
order by p.end_time
";
            // The top in the query covers every input pallet, which can be up to twice Limit;
            // the list grows as needed.
            var list = new List<Pallet>(Limit);
            using (var rs = MesDB.Query(sql)) {

                if (!rs.Success) throw new SqlException(rs);

                int i = rs.Rows;
                // No rows gives null rather than an empty array.
                if (i < 1) return null;
                for (int index = 0; index < i; index++) {

                    var t = new Pallet();
                    // pallet_nbr is not trimmed, and the key is the MD5 of it exactly as read.
                    t.pallet_nbr = rs.Text(index, "pallet_nbr");
                    t.wo_code = rs.Text(index, "workorder").ToTrim();
                    t.prd_code = rs.Text(index, "product_code").ToTrim();
                    t.wks_id = rs.Text(index, "wks_id").ToTrim();
                    t.wks_desc = rs.Text(index, "wks_desc").ToTrim();
                    t.area_code = rs.Text(index, "area_code").ToTrim();
                    t.area_desc = rs.Text(index, "area_desc").ToTrim();
                    t.line_id = rs.Text(index, "line_id").ToTrim();
                    t.line_desc = rs.Text(index, "line_desc").ToTrim();
                    t.qty = rs.Int64(index, "pallet_qty");
                    t.final_grade = rs.Text(index, "final_grade").ToTrim();
                    t.power_grade = rs.Text(index, "power_grade").ToTrim();
                    t.current_grade = rs.Text(index, "current_grade").ToTrim();
                    t.cell_color = rs.Text(index, "cell_color").ToTrim();
                    t.status = rs.Int64(index, "pallet_status");
                    t.mod_color = rs.Text(index, "mod_color").ToTrim();
                    t.begin_dt = rs.DateTime(index, "pack_date");
                    t.end_dt = rs.DateTime(index, "end_time");
                    t.shift_type = rs.Text(index, "shift_type").ToTrim();
                    t.shift_desc = rs.Text(index, "shift_desc").ToTrim();

                    if (t.begin_dt.HasValue) {

                        t.begin_stamp = t.begin_dt.Value.Stamp();
                        t.begin_lucid = t.begin_dt.Value.Lucid();

                    }

                    if (t.end_dt.HasValue) {

                        t.end_stamp = t.end_dt.Value.Stamp();
                        t.end_lucid = t.end_dt.Value.Lucid();

                    }

                    // Rows without a pallet number are dropped.
                    if (!t.pallet_nbr.IsEmpty()) {

                        t.Key = MD5(t.pallet_nbr);
                        t.Profile = Profile;
                        t.Flag = 1;
                        list.Add(t);

                    }

                }

            }

            return list.ToArray();

        }

    }


}
