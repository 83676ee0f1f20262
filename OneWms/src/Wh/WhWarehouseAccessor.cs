/*
 * Reads and writes warehouse records through SQL text built here and run with the inherited Query
 * and Execute members: pallets (wh_pack_pallets), their serial rows (wh_assembly_status), move
 * orders, cross-region move logs, apply records, and delivery and arrival-notice details. Most
 * reads keep only rows with _flag = 1. Values are passed through Escape and several keys are
 * joined with "','" inside an in ('...') list, with KeyList and StatusList doing the same for
 * caller-built strings. Single-statement setters either throw on failure or return a message,
 * where null means success. Multi-step writes (ChangeWarehousing, SaveOutWarehouseData,
 * SaveQcWarehouseData) run inside InTransaction and stop at the first failed step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;
using Newtonsoft.Json;
using One.Wms.WhDelivery;


namespace One.Wms.Wh
{
    /// <summary>
    /// Data-access class for warehouse, pallet and move-order tables; it holds no state of its own
    /// beyond what the WhAccessor base keeps.
    /// </summary>
    public class WhWarehouseAccessor : WhAccessor
    {
        /// <summary>
        /// Hands the database client and language to the base; the language is what Lang.First uses
        /// later for the messages in SaveOutWarehouseData.
        /// </summary>
        public WhWarehouseAccessor(IDbClient source, OneLanguage lang) : base(source, lang)
        {
        }

        //根据厂区关系获取可入库的库区
        public List<WhPackPallets> GetPackpalletInWarehouse(string stockrole)
        {
            // Only pallets with status 2 whose _flag is 1 are candidates; no other status is read
            // here.
            string sqlted = "select * from wh_pack_pallets where (status=2) and _flag=1";
            var result = this.Query<WhPackPallets>(sqlted);
            // The literal "false" turns the warehouse filter off. Any other value keeps a pallet
            // when its warehouse_key occurs inside the stockrole text, so "W1,W2" keeps pallets in
            // W1 and in W2.
            if (stockrole != "false")
            {
                result = result.FindAll(s => stockrole.Contains(s.warehouse_key));
            }
            return result.ToList();
        }

        /// <summary>
        /// Builds two sets of conditions: list applies to the serial-row subquery and holds only
        /// the pallet-number filter, while listSub applies to the pallet subquery and holds every
        /// filter. Each filter is added only when its value is not empty.
        /// </summary>
        public List<WhPackPallets> GetPackpalletInPage(GetPackPalletPageMode mode, string stockrole)
        {
            var list = new List<string>();
            var listSub = new List<string>();
            if (mode.packpallet.NotEmpty())
            {
                // The pallet field holds one pallet number per line; the lines are split and
                // trimmed before they become an in list.
                var packpalletArr = mode.packpallet.SplitLines().Trim(true);
                if (packpalletArr.NotEmpty())
                {
                    packpalletArr = packpalletArr.Select(p => p.Escape()).ToArray();
                    // For input "P1" and "P2" on two lines this yields pallet_nbr in ('P1','P2');
                    // the same list, prefixed with the b alias, is added to listSub below.
                    list.Add($"   pallet_nbr in ('" + packpalletArr.Join("','") + "')");
                    listSub.Add($" b.pallet_nbr in ('" + packpalletArr.Join("','") + "')");
                }
            }
            if (mode.warehouse_key.NotEmpty())
            {
                listSub.Add($"b.warehouse_key = '{mode.warehouse_key.Escape()}'");
            }
            if (mode.location_key.NotEmpty())
            {
                listSub.Add($" b.location_key = '{mode.location_key.Escape()}'");
            }
            if (mode.old_location_key.NotEmpty())
            {
                // Excludes pallets that already sit in the given old location, so a move target
                // list does not offer pallets already there.
                listSub.Add($" b.location_key != '{mode.old_location_key.Escape()}'");
            }
            if (mode.cellColor.NotEmpty())
            {
                listSub.Add($" b.cell_color = '{mode.cellColor.Escape()}'");
            }
            if (mode.assColor.NotEmpty())
            {
                listSub.Add($"b.mod_color = '{mode.assColor.Escape()}'");
            }
            if (mode.specification.NotEmpty())
            {
                listSub.Add($" b.mod_spec_value = '{mode.specification.Escape()}'");
            }
            if (mode.crystaltype.NotEmpty())
            {
                listSub.Add($" b.cell_crys_type_id = '{mode.crystaltype.Escape()}'");
            }
            if (mode.cellNum.NotEmpty())
            {
                // The cell count is compared as a quoted text literal, so it has to match the
                // stored value as written.
                listSub.Add($" b.cell_qty = '{mode.cellNum.Escape()}'");
            }
            if (mode.customer.NotEmpty())
            {
                listSub.Add($" b.customer = '{mode.customer.Escape()}'");
            }
            if (mode.powergrade.NotEmpty())
            {
                listSub.Add($" b.power_grade = '{mode.powergrade.Escape()}'");
            }
            if (mode.currentgrade.NotEmpty())
            {
                listSub.Add($" b.current_grade = '{mode.currentgrade.Escape()}'");
            }
            if (mode.finalgrade.NotEmpty())
            {
                listSub.Add($" b.final_grade = '{mode.finalgrade.Escape()}'");
            }

            // Joins the conditions with "and" and puts a leading "and" in front, so the text can
            // follow the fixed where clause; an empty list adds nothing.
            var condition = list.IsEmpty() ? "" : $"    and {list.Join(" and ")} ";
            var conditionSub = listSub.IsEmpty() ? "" : $"    and {listSub.Join(" and ")} ";

            // Keeps active status-2 pallets whose apply row has status 2, or pallets with no
            // applyId that came from a cross-region move (cr_key set). Each pallet gets the
            // largest materialCode among its active serial rows; a pallet with no serial rows
            // still appears, with a null materialCode.
            var strSql = $@"
select b.*, a.materialCode
from (
    select b.*
    from wh_pack_pallets b
    left join wh_apply c on b.applyKey = c._key and c._flag = 1
    where b._flag = 1 and b.status = 2 and ( (c.status = 2) or (b.applyId is null and b.cr_key is not null) ) 
    {conditionSub}
) b
left join (
    select pallet_nbr,pallet_key, max(materialCode) as materialCode
    from wh_assembly_status
    where _flag = 1
    {condition}
    group by pallet_nbr,pallet_key
) a on b._key = a.pallet_key
";
            // The SQL has no paging; every matching row is read and then filtered in memory.
            var result = Query<WhPackPallets>(strSql);
            // Same warehouse-role filter as GetPackpalletInWarehouse: "false" disables it, any
            // other text keeps pallets whose warehouse_key occurs inside it.
            if (stockrole != "false")
            {
                result = result.FindAll(s => stockrole.Contains(s.warehouse_key));
            }
            return result.ToList();
        }

        /// <summary>
        /// 修改托盘库位信息并添加托盘移库日志
        /// </summary>
        public string ChangeWarehousing(InwareHouseRequest data, string name,string userKey)
        {
            // Turns the pallet keys into a quoted in list, e.g. keys A and B give A','B, which the
            // update wraps in ('...').
            var key = string.Join("','", data.pack_palletList.Select(S => S.Key.Escape()));
            // Moves every listed pallet to the chosen warehouse and location in one statement. If
            // data.location is null, each ?. chain yields null, which concatenates as an empty
            // string, so the columns are set to ''.
            var sql = "update  [wh_pack_pallets] set warehouse_name ='" + data.location?.Name.Escape() + "', warehouse_key= '" + data.location?.StockId.Escape() + "', location_name='" + data.location?.LocationName.Escape() + "', location_key='" + data.location?.Id.Escape() + "' WHERE _key in ('" + key + "') ";
            // Collects one insert per pallet into a single batch of statements separated by
            // semicolons, run after the update.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (var item in data.pack_palletList)
            {
                // Each record gets a new key from TextUtility.Key(), change_type 1, the caller as
                // creator, the current stamp as _created and NULL for _updated.
                sb.Append(
                    string.Format(@"INSERT INTO [dbo].[wh_warehousing_record]([_key], [_flag], [pack_pallet_key], [pack_pallet], [warehouse_name], [warehouse_key], [location_name], [location_key], [create_id], [create_name], [_created], [_updated],change_type) VALUES 
                            (N'{0}', 1, N'{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', {9}, NULL,1);", Apewer.TextUtility.Key(), item.Key.Escape(), item.pallet_nbr.Escape(), data.location?.Name.Escape(), data.location?.StockId.Escape(), data.location?.Name.Escape(), data.location?.Id.Escape(), userKey.Escape(), name.Escape(), DateTime.Now.Stamp()));
            }
            // Runs the update before the record inserts; the lambda returns null when both succeed
            // or a message from the first failed step, and that value is what the method returns.
            return InTransaction(() =>
            {
                // If the pallet update fails the method returns at once and no movement records
                // are written.
                var excu = Execute(sql);
                if (!excu.Success)
                {
                    return "托盘状态回写错误，" + excu.Message;
                }
                var excu2 = Execute(sb.ToString());
                if (!excu2.Success)
                {
                    return "托盘状态回写错误，" + excu2.Message;
                }
                return null;
            });
        }

        /// <summary>
        /// 更新跨区域移库单列表状态status
        /// </summary>
        public void UpdateCRMovePalletLogStatus(string[] keys, int status)
        {
            // Escapes each key and joins them into one in list, so a single statement updates all
            // the log rows.
            var key = string.Join("','", keys.Select(k => k.Escape()));
            // Only rows with _flag = 1 are changed; rows already marked by
            // UpdateCRMovePalletLogFlag are left as they are.
            string updateSql = string.Format(" update wh_cr_movepallet_log set status = {0} where _key in ('{1}') and _flag=1", status, key);

            //  托盘更新
            var rs = Execute(updateSql);

            // The result and SQL are logged whether or not the statement succeeded, before any
            // exception is thrown.
            Logger.Write("UpdateCRMovePalletLogStatus", "Success=" + rs.Success.ToString(), "Rows=" + rs.Rows.ToString(), rs.Message, updateSql);

            // Failure is reported by throwing, not by a return value, so callers must catch or let
            // it abort their own flow. Zero affected rows still counts as success.
            if (!rs.Success)
            {
                throw new Exception("跨区域移库状态更新失败:" + rs.Message);
            }
        }

        /// <summary>
        /// Sets _flag on the matching active log rows. Because the where clause requires _flag = 1,
        /// a second call with the same keys changes nothing once the flag has moved off 1.
        /// </summary>
        public void UpdateCRMovePalletLogFlag(string[] keys, int flag)
        {
            var key = string.Join("','", keys.Select(k => k.Escape()));
            string updateSql = string.Format(" update wh_cr_movepallet_log set _flag = {0} where _key in ('{1}') and _flag=1", flag, key);

            //  托盘更新
            var rs = Execute(updateSql);

            Logger.Write("UpdateCRMovePalletLogFlag", "Success=" + rs.Success.ToString(), "Rows=" + rs.Rows.ToString(), rs.Message, updateSql);

            if (!rs.Success)
            {
                throw new Exception("跨区域移库状态更新失败:" + rs.Message);
            }
        }


        /// <summary>
        /// 设置移库单状态为 到货入库 已完成
        /// </summary>
        public void SetMoveOrderArrivalKey(string[] moveorders, string arrival_key)
        {
            // An empty array throws before any update is made.
            if (moveorders.IsEmpty()) throw new ArgumentNullException("moveorders", "参数 moveorders 无效。");

            // Each move order is updated by its own statement; if one throws, the ones before it
            // stay updated unless the caller has a surrounding transaction.
            foreach (var moveorder in moveorders)
            {
                SetMoveOrderArrivalKey(moveorder, arrival_key);
            }
        }

        /// <summary>
        /// 设置移库单状态为 到货入库 已完成
        /// </summary>
        public void SetMoveOrderArrivalKey(string moveorder, string arrival_key)
        {
            if (moveorder.IsEmpty()) throw new ArgumentNullException("moveorder", "参数 moveorder 无效。");
            // A null or empty arrival key becomes "", so the column is set to an empty string
            // rather than NULL.
            if (arrival_key.IsEmpty()) arrival_key = "";
            // Matches by move order number, not by _key, and only on active rows.
            string updateSql = "update wh_move_order set arrival_key = '" + arrival_key.Escape() + "' where moveorder = '" + moveorder.Escape() + "' and _flag = 1";

            //  更新
            var rs = Execute(updateSql);

            Logger.Write("SetMoveOrderArrivalKey", "Success=" + rs.Success.ToString(), "Rows=" + rs.Rows.ToString(), rs.Message, updateSql);

            if (!rs.Success)
            {
                throw new Exception("跨区域移库单状态更新失败:" + rs.Message);
            }
        }

        /// <summary>
        /// 设置移库单状态
        /// </summary>
        public void SetMoveOrderStatus(string[] moveorders, int status)
        {
            // An empty array throws before any update; every element must also be non-empty or the
            // single-order overload throws partway through.
            if (moveorders.IsEmpty()) throw new ArgumentNullException("moveorders", "参数 moveorders 无效。");

            foreach (var moveorder in moveorders)
            {
                // One statement per order, so a failure partway leaves the earlier orders already
                // changed.
                SetMoveOrderStatus(moveorder, status);
            }
        }

        /// <summary>
        /// 设置移库单状态
        /// </summary>
        public void SetMoveOrderStatus(string moveorder, int status)
        {
            if (moveorder.IsEmpty()) throw new ArgumentNullException("moveorder", "参数 moveorder 无效。");

            // The status is formatted straight into the SQL as an integer; only active rows with
            // this order number are changed.
            string updateSql = string.Format("update wh_move_order set status = {0} where moveorder = '{1}' and _flag = 1", status, moveorder.Escape());

            //  更新
            var rs = Execute(updateSql);

            // Logged whether or not the update succeeded; zero rows changed is not treated as a
            // failure.
            Logger.Write("SetMoveOrderStatus", "Success=" + rs.Success.ToString(), "Rows=" + rs.Rows.ToString(), rs.Message, updateSql);

            if (!rs.Success)
            {
                throw new Exception("跨区域移库单状态更新失败:" + rs.Message);
            }
        }


        /// <summary>
        /// 设置移库单标记
        /// </summary>
        public void SetMoveOrderFlag(string[] moveorders, int flag)
        {
            // Same per-order loop as SetMoveOrderStatus, applied to _flag instead of status.
            if (moveorders.IsEmpty()) throw new ArgumentNullException("moveorders", "参数 moveorders 无效。");

            foreach (var moveorder in moveorders)
            {
                SetMoveOrderFlag(moveorder, flag);
            }
        }

        /// <summary>
        /// 设置移库单标记
        /// </summary>
        public void SetMoveOrderFlag(string moveorder, int flag)
        {
            if (moveorder.IsEmpty()) throw new ArgumentNullException("moveorder", "参数 moveorder 无效。");

            // Because the where clause requires _flag = 1, an order whose flag has already been
            // changed is not touched again.
            string updateSql = string.Format("update wh_move_order set _flag = {0} where moveorder = '{1}' and _flag = 1", flag, moveorder.Escape());

            //  更新
            var rs = Execute(updateSql);

            // Log entries from this method are written under the name SetMoveOrderStatus.
            Logger.Write("SetMoveOrderStatus", "Success=" + rs.Success.ToString(), "Rows=" + rs.Rows.ToString(), rs.Message, updateSql);

            if (!rs.Success)
            {
                throw new Exception("跨区域移库单状态更新失败:" + rs.Message);
            }
        }

        /// <summary>
        ///更新移货单列表状态status
        /// </summary>
        public void UpdateMoveinorder2(string[] orders, int status)
        {
            // Unlike SetMoveOrderStatus, all orders are changed by a single statement with an in
            // list, so they succeed or fail together.
            var order = string.Join("','", orders.Select(o => o.Escape()));
            string updateSql = string.Format(" update wh_move_order set status = {0} where moveorder in ('{1}') and _flag=1", status, order);

            //  更新
            var rs = Execute(updateSql);

            Logger.Write("UpdateMoveinorder2", "Success=" + rs.Success.ToString(), "Rows=" + rs.Rows.ToString(), rs.Message, updateSql);

            if (!rs.Success)
            {
                throw new Exception("跨区域移库单状态更新失败:" + rs.Message);
            }
        }

        /// <summary>
        ///更新移货单列表状态status
        /// </summary>
        public void UpdateMoveoutorder(string[] orders, int status)
        {
            // Runs the same statement as UpdateMoveinorder2; the two differ only in the name
            // written to the log.
            var order = string.Join("','", orders.Select(o => o.Escape()));
            string updateSql = string.Format(" update wh_move_order set status = {0} where moveorder in ('{1}') and _flag=1", status, order);

            //  更新
            var rs = Execute(updateSql);

            Logger.Write("UpdateMoveoutorder", "Success=" + rs.Success.ToString(), "Rows=" + rs.Rows.ToString(), rs.Message, updateSql);

            if (!rs.Success)
            {
                throw new Exception("跨区域移库单状态更新失败:" + rs.Message);
            }
        }

        /// <summary>
        /// 更新跨区域移库单列表状态status
        /// </summary>
        public void UpdateCRMovePalletLogStatus2(string key, int status)
        {
            // Only log rows for this pallet that are still at status 0 are moved, so a row already
            // advanced is never set back. A null key is treated as "" and matches only rows with
            // an empty pallet_key.
            string updateSql = string.Format(" update wh_cr_movepallet_log set status = {0} where pallet_key = '{1}' and _flag=1 and status = 0", status, (key ?? "").Escape());

            //  托盘更新
            var rs = Execute(updateSql);

            // No log entry is written here; failure is reported only by the exception.
            if (!rs.Success)
            {
                throw new Exception("跨区域移库状态更新失败:" + rs.Message);
            }
        }

        /// <summary>
        /// 出货申请单批次表扣减发货数量
        /// </summary>
        public void UpdateOADeliver(string key, long num)
        {
            // Adds num to the detail's deliver_num, treating NULL as 0: NULL plus 5 stores 5, and
            // 5 plus 3 stores 8. A negative num lowers the count.
            string updateSql = string.Format("update wh_oa_delivery_ord_detail set deliver_num = ISNULL(deliver_num,0) + {0} where _key= '{1}'", num, key.Escape());

            var rs = Execute(updateSql);

            if (!rs.Success)
            {
                throw new Exception("发货单批次发货数量更新失败:" + rs.Message);
            }
        }

        /// <summary>
        /// 出货单批次表增加发货数量
        /// </summary>
        public void UpdateOADeliver2(string key, long num)
        {
            // The reverse of UpdateOADeliver: subtracts num, with NULL treated as 0, so NULL minus
            // 4 stores -4.
            string updateSql = string.Format("update wh_oa_delivery_ord_detail set deliver_num = ISNULL(deliver_num,0) - {0} where _key= '{1}'", num, key.Escape());

            var rs = Execute(updateSql);

            if (!rs.Success)
            {
                throw new Exception("发货单批次发货数量更新失败:" + rs.Message);
            }
        }

        /// <summary>
        /// 查询跨区域移库单
        /// </summary>
        public List<CrossRegionMovePalletLog> getCRMovePalletLog(string profile, string[] keys, String status)
        {
            // Builds optional filters appended after the fixed where clause; with no status and no
            // keys every active log for the receiving factory is returned.
            var sqlT = "";
            if (!status.IsEmpty())
            {
                // StatusList keeps only the parts that parse as integers, so "0, '1'" becomes in
                // (0,1) and text with no numbers becomes in (NULL), which matches no row.
                sqlT += " and status in (" + StatusList(status) + ")";
            }
            if (!keys.IsNull() && !keys.IsEmpty())
            {
                var orderKeys = string.Join("','", keys.Select(k => k.Escape()));
                sqlT += " and _key in ('" + orderKeys + "')";
            }
            // Filters on receive_factory, the receiving side; getLocalCRMovePalletLog filters on
            // the sending side instead.
            var sql = " select * from wh_cr_movepallet_log  where  _flag=1 and  receive_factory = '" + profile.Escape() + "'  " + sqlT;
            return Query<CrossRegionMovePalletLog>(sql).ToList();
        }


        /// <summary>
        /// 根据托盘查询组件信息
        /// </summary>
        public List<assembly_status> getassemblystatus(string pallet)
        {
            // Looks up serial rows by the pallet's _key, not by its printed pallet number.
            var sql = " select * from wh_assembly_status  where  _flag=1 and  pallet_key = '" + pallet.Escape() + "'";
            return Query<assembly_status>(sql).ToList();
        }

        /// <summary>
        /// 根据托盘查询组件信息
        /// </summary>
        public List<assembly_status> getassemblystatus2(string pallet)
        {
            // Takes several pallet keys already joined with "','", e.g. "k1','k2"; KeyList escapes
            // each key and rejoins them for the in list.
            var sql = " select * from wh_assembly_status  where  _flag=1 and  pallet_key in ('" + KeyList(pallet) + "')";
            return Query<assembly_status>(sql).ToList();
        }


        /// <summary>
        /// 根据托盘查询组件信息
        /// </summary>
        public List<assembly_status> getPalletassembly(string pallet)
        {
            // Matches by pallet number (pallet_nbr) rather than by pallet key.
            var sql = " select * from wh_assembly_status  where  _flag=1 and  pallet_nbr = '" + pallet.Escape() + "'";
            return Query<assembly_status>(sql).ToList();
        }


        /// <summary>
        /// 查询跨区域移库单
        /// </summary>
        public List<CrossRegionMovePalletLog> getCRMovePalletLogbymovekey(string profile, string[] keys, string status, string movekey)
        {
            // Same as getCRMovePalletLog plus an optional filter on the owning move order's key.
            var sqlT = "";
            if (!status.IsEmpty())
            {
                sqlT += " and status in (" + StatusList(status) + ")";
            }
            if (!keys.IsNull() && !keys.IsEmpty())
            {
                var orderKeys = string.Join("','", keys.Select(k => k.Escape()));
                sqlT += " and _key in ('" + orderKeys + "')";
            }
            if (!movekey.IsNull() && !movekey.IsEmpty())
            {
                // A non-empty movekey restricts the rows to log entries linked to that move order
                // through crmoveorder_key.
                sqlT += " and crmoveorder_key = '" + movekey.Escape() + "'";
            }

            var sql = " select * from wh_cr_movepallet_log  where  _flag=1 and  receive_factory = '" + profile.Escape() + "'  " + sqlT;
            return Query<CrossRegionMovePalletLog>(sql).ToList();
        }

        /// <summary>
        /// Reads only type '1' orders for the given profile; when keys are given it also requires
        /// status 0, but without keys every active type '1' order is returned regardless of status.
        /// </summary>
        public List<WhMoveOrder> getMoveOrderList(string[] keys, string profile)
        {
            var sqlT = "";
            if (!keys.IsNull() && !keys.IsEmpty())
            {
                var orderKeys = string.Join("','", keys.Select(k => k.Escape()));
                sqlT += " and moveorder in ('" + orderKeys + "') and status = 0";
            }
            var sql = " select * from wh_move_order  where  _flag=1 and rm_profile = '" + profile.Escape() + "' and type = '1' " + sqlT;
            return Query<WhMoveOrder>(sql).ToList();
        }

        /// <summary>
        /// Looks up by the order's _key; getMoveOrderdataByorder looks up by the move order number
        /// instead.
        /// </summary>
        public List<WhMoveOrder> getMoveOrderdata(string key)
        {
            var sql = " select * from wh_move_order  where  _flag=1 and _key = '" + key.Escape() + "'";
            return Query<WhMoveOrder>(sql).ToList();
        }

        public List<WhMoveOrder> getMoveOrderdataByorder(string moveorder)
        {
            var sql = " select * from wh_move_order  where  _flag=1 and moveorder = '" + moveorder.Escape() + "'";
            return Query<WhMoveOrder>(sql).ToList();
        }
        /// <summary>
        /// Despite the parameter name, the key is matched against the detail row's own _key.
        /// </summary>
        public List<RmNoticeOfArrivalDetail> getnoticedetaildata(string arrivalkey)
        {
            var sql = " select * from rm_notice_of_arrival_detail  where  _flag=1 and  _key = '" + arrivalkey.Escape() + "'";
            return Query<RmNoticeOfArrivalDetail>(sql).ToList();
        }
        // 根据单据号获取到货单头
        public RMNoticeOfArrival GetNoticeOfArrivalByDocumentNo(string documentNo)
        {
            // Empty input returns null without querying.
            if (documentNo.IsEmpty()) return null;

            var sql = "select * from rm_notice_of_arrival where document_no = '" + documentNo.Escape() + "' and _flag = 1";

            return Query<RMNoticeOfArrival>(sql).First();
        }

        /// <summary>
        /// Adds num to the received quantity, with NULL treated as 0; DecrementNoticeArrivalNumber
        /// does the reverse. Failure is returned as a message, not thrown.
        /// </summary>
        public string UpdateNoticeData(string key, long num)
        {
            string updateSql = string.Format("update rm_notice_of_arrival_detail set receiveArrivalNumber = ISNULL(receiveArrivalNumber,0) + {0} where _key= '{1}'", num, key.Escape());

            var rs = Execute(updateSql);

            if (!rs.Success)
            {
                return "到货单批次到货接收数量更新失败:" + rs.Message;
            }

            return null;
        }
        /// <summary>
        /// Material rows are matched on Code.
        /// </summary>
        public List<RMaterial> getmaterialdata(string materialCode)
        {
            var sql = " select * from rm_material  where  _flag=1 and  Code = '" + materialCode.Escape() + "'";
            return Query<RMaterial>(sql).ToList();
        }

        /// <summary>
        /// Pending status-0 logs whose sending factory (local_factory) is the given profile.
        /// </summary>
        public List<CrossRegionMovePalletLog> getLocalCRMovePalletLog(string profile)
        {
            var sql = " select * from wh_cr_movepallet_log  where  _flag=1  and status =0 and local_factory='" + profile.Escape() + "'";
            return Query<CrossRegionMovePalletLog>(sql).ToList();
        }

        /// <summary>
        /// A null array leaves palletkey null, which concatenates as an empty string, so the query
        /// becomes in ('') and finds only pallets with an empty key. Only status-2 pallets are
        /// returned.
        /// </summary>
        public List<WhPackPallets> getPalletInfoList(string[] palletkeys)
        {
            var palletkey = palletkeys?.Select(k => k.Escape()).ToArray().Join("','");
            var sql = " select * from wh_pack_pallets  where _key in ('" + palletkey + "') and _flag=1 and status = 2 ";
            return Query<WhPackPallets>(sql).ToList();
        }

        // 通过批次号AO.Key获取批次对象
        public WhOADeliveryOrdDetail GetDeliverDetailBykey(string key)
        {
            // Empty key returns null without querying; the table name comes from the entity type
            // through WhAccessor.Table.
            if (key.IsEmpty()) return null;
            key = key.Escape();
            var table = WhAccessor.Table<WhOADeliveryOrdDetail>();
            var strSql = $"select * from {table} where _flag = 1 and _key = '{key}'";   //  查询出货申请单批次号
            return Query<WhOADeliveryOrdDetail>(strSql).First();
        }

        // 通过批次号AO.batch_key获取出货申请单对象
        public whOADeliveryOrd GetDeliverOrderBykey(string key)
        {
            // Same lookup as GetDeliverDetailBykey, reading the order header table instead of the
            // detail table.
            if (key.IsEmpty()) return null;
            key = key.Escape();
            var table = WhAccessor.Table<whOADeliveryOrd>();
            var strSql = $"select * from {table} where _flag = 1 and _key = '{key}'";   //  查询出货申请单批次号
            return Query<whOADeliveryOrd>(strSql).First();
        }

        /// <summary>
        /// Expects several move order numbers already joined with "','"; KeyList escapes and
        /// rejoins them.
        /// </summary>
        public List<WhMoveOrder> getMoveInfoList(string order)
        {
            var sql = " select * from wh_move_order  where moveorder in ('" + KeyList(order) + "') and _flag=1 ";
            return Query<WhMoveOrder>(sql).ToList();
        }

        /// <summary>
        /// Every active move order, newest first by _created.
        /// </summary>
        public List<WhMoveOrder> getMoveInfoListAll()
        {
            var sql = " select * from wh_move_order  where _flag=1 order by _created desc";
            return Query<WhMoveOrder>(sql).ToList();
        }

        /// <summary>
        /// type picks one of three queries: "3" for type-1 orders with status above 0, "2" for
        /// type-0 orders, "1" for type-1 orders still at status 0. Any other type returns an empty
        /// list.
        /// </summary>
        public List<MoverOrderInfo> getMoveInfoListInfo(string type, int status)
        {
            var strSql = string.Empty;
            var sqlConn = "";

            // The status filter is added only for positive values and only reaches the "3" and "2"
            // queries; the "1" query never includes it and always fixes status at 0.
            if (status > 0)
            {
                sqlConn = sqlConn + $" and mo.status =" + status.ToString();
            }
            
            if ("3".Equals(type))
            {
                // The order's own material_code is used first and the arrival detail's material as
                // the fallback. palletCount counts linked log rows and serialCount sums their
                // pallet_qty. Because final_grade is grouped on, an order with logs graded A, A
                // and B returns two rows: A with two pallets and B with one.
                strSql = @"select mo._key as 'key',mo.moveorder,mo.create_time,mo.status,mo.nccStorageInCode as nccCode,isnull(mo.material_code,nd.material_code) as material_code
,count(mlog._key) as palletCount,sum(mlog.pallet_qty) as serialCount,mo.remark,mlog.final_grade,mo._updated
from wh_move_order  mo
left join rm_notice_of_arrival_detail nd on mo.arrival_key = nd._key
left join wh_cr_movepallet_log mlog on mo._key = mlog.crmoveorder_key
where mo._flag=1 and mo.type = 1 and mo.status >0 " + sqlConn + @"
GROUP BY mo._key ,mo.moveorder,mo.create_time,mo.status,mo.nccStorageInCode,nd.material_code,mo.remark,mo.material_code,mlog.final_grade,mo._updated
order by mo._updated desc";              //入库移库
            }
            else if ("2".Equals(type))
            {
                // Uses the delivery batch detail (batch_key) for the fallback material and reports
                // the storage-out code as nccCode.
                strSql = @"select mo._key as 'key',mo.moveorder,mo.create_time,mo.status,mo.nccStorageOutCode as nccCode,isnull(mo.material_code,nd.material_code) as material_code
,count(mlog._key) as palletCount,sum(mlog.pallet_qty) as serialCount,mo.remark,mlog.final_grade,mo._updated
from wh_move_order  mo
left join wh_oa_delivery_ord_detail nd on mo.batch_key = nd._key
left join wh_cr_movepallet_log mlog on mo._key = mlog.crmoveorder_key
where mo._flag=1 and mo.type = 0 " + sqlConn + @"
GROUP BY mo._key ,mo.moveorder,mo.create_time,mo.status,mo.nccStorageOutCode,nd.material_code,mo.remark,mo.material_code,mlog.final_grade,mo._updated
order by mo._updated desc";                  //出库移库
            }
            else if ("1".Equals(type))
            {
                // Reports an empty nccCode, and its where clause ignores the status argument.
                strSql = @"select mo._key as 'key',mo.moveorder,mo.create_time,mo.status,'' as nccCode,isnull(mo.material_code,nd.material_code) as material_code
,count(mlog._key) as palletCount,sum(mlog.pallet_qty) as serialCount,mo.remark,mlog.final_grade,mo._updated
from wh_move_order  mo
left join wh_oa_delivery_ord_detail nd on mo.batch_key = nd._key
left join wh_cr_movepallet_log mlog on mo._key = mlog.crmoveorder_key
where mo._flag=1 and mo.type = 1 and mo.status = 0 
GROUP BY mo._key ,mo.moveorder,mo.create_time,mo.status,nd.material_code,mo.remark,mo.material_code,mlog.final_grade,mo._updated
order by mo._updated desc";              //跨区移库
            }
            else
            {
                return new List<MoverOrderInfo>();
            }

            // The result set is disposed when the block ends; columns are read by alias, so the
            // aliases in the three queries must stay the same.
            using (var ado = this.Query(strSql))
            {
                var list = new List<MoverOrderInfo>();
                for (int r = 0; r < ado.Rows; r++)
                {
                    var region = new MoverOrderInfo();
                    region.key = ado.Text(r, "key");
                    region.moveorder = ado.Text(r, "moveorder");
                    region.create_time = ado.Text(r, "create_time");
                    region.status = ado.Int32(r, "status");
                    region.nccCode = ado.Text(r, "nccCode");
                    region.materialCode = ado.Text(r, "material_code");
                    // The counts are copied as text, not as numbers.
                    region.palletCount = ado.Text(r, "palletCount");
                    region.serialCount = ado.Text(r, "serialCount");
                    region.remark = ado.Text(r, "remark");
                    region.final_grade = ado.Text(r, "final_grade");
                    list.Add(region);
                }
                //  返回
                return list;
            }
        }

        public List<CrossRegionMovePalletLog> getMoveInfoListByOrder(string orderkey)
        {
            // Left join from the order to its logs: an order with no logs still returns one row
            // whose log columns are all null. Only type-1 active orders are matched.
            var sql = " select b.* from wh_move_order a\r\n" +
                              "                              left join wh_cr_movepallet_log b \r\n" +
                              "                              on b.crmoveorder_key = a._key\r\n" +
                              "                               where a._key = '" + orderkey.Escape() + "' and a.type = 1 and a._flag = 1";
            return Query<CrossRegionMovePalletLog>(sql).ToList();
        }

        public CrossRegionMovePalletLog[] ListPalletByMoveOrder(string orderKey)
        {
            // The key passes through SafeKey; if that leaves it empty the method returns an empty
            // array without querying.
            orderKey = orderKey.SafeKey();
            if (orderKey.IsEmpty()) return new CrossRegionMovePalletLog[0];

            // The where clause on b turns the left join into a match on existing active orders, so
            // logs are returned only through an order whose _key equals the argument.
            var strSql = @"
select a.* from wh_cr_movepallet_log a
left join wh_move_order b on a.crmoveorder_key = b._key
where b._key = '" + orderKey + @"' and b._flag = 1
";

            var records = Query<CrossRegionMovePalletLog>(strSql);

            // When nothing matches by order key, the same key is tried as an order's outorder_key,
            // so either key type can be passed.
            if (records.IsEmpty())
            {
                // 如果以厂区移库查询不到，尝试以出库厂区查询
                strSql = @"
select a.* from wh_cr_movepallet_log a
left join wh_move_order b on a.crmoveorder_key = b._key
where b.outorder_key = '" + orderKey + @"' and b._flag = 1
";
                records = Query<CrossRegionMovePalletLog>(strSql);
            }

            return records;
        }

        /// <summary>
        /// Each filter is left out when its value is empty; profile may be empty as well, and the
        /// other filters still apply.
        /// </summary>
        public List<assembly_status_out> getoutwarehousedata(string profile, string workorder, string saleorder, string fectory)
        {
            // Starting from "where 1 = 1" lets each optional filter be appended with a leading
            // "and". The _flag = '1' test is added only together with the profile filter, so
            // without a profile rows of any flag are returned.
            var where = "where 1 = 1";
            if (!profile.IsEmpty())
            {
                where = where + " and profile = '" + profile.Escape() + "' and _flag = '1'";
            }
            if (!workorder.IsEmpty())
            {
                where = where + " and workorder = '" + workorder.Escape() + "'";
            }
            if (!saleorder.IsEmpty())
            {
                where = where + " and sale_order = '" + saleorder.Escape() + "'";
            }
            if (!fectory.IsEmpty())
            {
                where = where + " and profile_oem = '" + fectory.Escape() + "'";
            }
            where = where + " order by _created desc";
            var sql = " select top 10000000000 * from wh_assembly_status_out " + where;
            return Query<assembly_status_out>(sql).ToList();
        }


        /// <summary>
        /// Creates one apply record with zero pallets. The defaults give applyType "WY" and the
        /// first nccOutType; when docNo is given the record switches to type "CG" with the second
        /// nccOutType and also carries the document number, unique number and detail key.
        /// </summary>
        public string insertwyapply(string applyId, string fectory_oem, string userKey, string name, string docNo = "", string onlyNumber = "", string supplierKey = "", string detailKey = "", string materialCode = "",string benefitPsn="",string benefitDept="")
        {
            var msg = "";

            var entity = new WhApply();
            entity.applyId = applyId;
            entity.pallect_nbr = "0";
            entity.AreaDesc = fectory_oem;
            entity.Profile = fectory_oem;
            entity.nccOutType = "46-Cxx-04";
            entity.applyType = "WY"; // 委外类型
            entity.userName = userKey;
            entity.UserNick = name;
            entity.SupplierKey = supplierKey;
            entity.MaterialCode = materialCode;
            entity.BenefitPsn = benefitPsn;
            entity.BenefitDept = benefitDept;
            if (docNo.NotEmpty())
            {
                entity.DocumentNo = docNo;
                entity.OnlyNumber = onlyNumber;
                entity.DocDetailKey = detailKey;
                entity.applyType = "CG";
                entity.nccOutType = "45-Cxx-02";
            }
            // A non-empty result from Insert means failure; the caller gets a fixed message rather
            // than the database text.
            var rs = Insert(entity, true);
            if (rs.NotEmpty()) { msg = "委外组件数据导入报错"; }
            if (msg.NotEmpty())
            {
                return msg;
            }
            return null;
        }


        /// <summary>
        /// Marks the first active apply record with this applyId as Deleted instead of removing it.
        /// </summary>
        public string updatewyapply(string applyId)
        {
            var msg = "";
            var sqldata = "select * from wh_apply where applyid = '" + applyId.Escape() + "' and _flag = 1";
            // A matching active row must exist, since entity is used without a null check.
            var entity = Query<WhApply>(sqldata).FirstOrDefault();
            entity.Flag = Deleted;
            var rs = Update(entity);
            if (rs.NotEmpty()) { msg = "委外组件数据更新报错"; }
            if (msg.NotEmpty())
            {
                return msg;
            }
            return null;
        }

        public List<WhApply> getewyapply(string applyId)
        {
            var sql = "select * from wh_apply where applyid = '" + applyId.Escape() + "' and _flag = 1";
            return Query<WhApply>(sql).ToList();
        }

        /// <summary>
        /// Imports outsourced serial rows under an existing apply. The checks run first: the apply
        /// must exist, at least one non-blank serial, no serial containing ' or @, and no pallet
        /// number already in stock. Then one serial entity per row and one pallet per pallet number
        /// are built, and all writes run in one transaction.
        /// </summary>
        public string SaveOutWarehouseData(List<assembly_status_out> model,  string applyid, string userId, string UserName)
        {
            var sqlApply = "select * from wh_apply where applyid = '" + applyid.Escape() + "'  and _flag = 1";
            var applyKey = "";
            var applyList = Query<WhApply>(sqlApply).ToList();
            if (applyList.Count == 0)
            {
                // Returns a localized message, with the literal as fallback text, when no active
                // apply has this applyid.
                return Lang.First(320663L, "申请单号获取失败");
            }
            applyKey = applyList[0].Key;

            // Groups rows by pallet number; each group becomes one pallet. Rows P1, P1, P2 give
            // two pallets.
            var palletdata = model.GroupBy(x => x.pallet_nbr).ToList();
            // Distinct trimmed serials are used only for the checks; the entities below keep each
            // row's untrimmed serial_nbr.
            var serials = TextUtility.Distinct(model.Select(x => x.serial_nbr.ToTrim()));
            if (serials.IsEmpty())
            {
                return Lang.First(320664L, "没有有效的条码。");
            }
            foreach (var serial in serials)
            {
                if (serial.Contains("'") || serial.Contains("@"))
                {
                    return Lang.First(320665L, "存在无效格式的条码：") + serial;
                }
            }

            // Any active pallet with one of these numbers and a status in the listed set blocks
            // the whole import, and the message lists all of them.
            var sqlPallet = "select pallet_nbr from wh_pack_pallets where pallet_nbr in ('" + string.Join("','", palletdata.Select(x => x.Key.Escape())) + "') and _flag = 1 and status in (0,1,2,3,4,5,9)";
            var existing = Source.Column(sqlPallet, true);
            if (existing.NotEmpty())
            {
                return Lang.First(320666L, "导入失败，库存已存在相同的托盘号：") + existing.Join("，");
            }

            // One serial entity per input row, whether or not serial numbers repeat; grades,
            // orders and product codes are copied, and fixed defaults fill the rest.
            List<assembly_status> serialnbrlist = new List<assembly_status>(model.Count);
            foreach (var m in model)
            {
                var entity = new assembly_status
                {
                    applyId = m.applyId,
                    serial_nbr = m.serial_nbr,
                    pallet_nbr = m.pallet_nbr,
                    workorder = m.workorder,
                    product_code = m.product_code,
                    schedule_nbr = "N/A",
                    sale_order = m.sale_order,
                    pack_workorder = m.workorder,
                    exterior_grade = m.exterior_grade,
                    el_grade = m.el_grade,
                    final_grade = m.final_grade,
                    create_date = DateTime.Now.Lucid(true, true, true, true),
                    last_update = DateTime.Now.Lucid(true, true, true, true),
                    pack_date = "",
                    power_grade = m.power_grade.Int64(),
                    current_grade = m.current_grade,
                    packrule_string = "",
                    pack_seq = 0,
                    jbox_status = "",
                    ny_result = "",
                    pass_flag = "",
                    Module_Color = "",
                    ex_workorder = m.workorder,
                    prefix = "",
                    suffix = "",
                    waterCode = "",
                    vid = "",
                    Created = DateTime.Now.Stamp().ToString(),
                    Updated = DateTime.Now.Stamp().ToString(),
                    Migrated = 0,
                    materialCode = m.product_code,
                    cunitid = "",
                    castunitid = "",
                    iswy = 1
                };

                serialnbrlist.Add(entity);
            }

            List<WhPackPallets> outpallet = new List<WhPackPallets>(palletdata.Count);
            for (int i = 0; i < palletdata.Count; i++)
            {
                var outwarehousepallet = new WhPackPallets();
                // The first row of each pallet group supplies the pallet's grades, work order,
                // sales order, product and profile.
                var firstOfPallet = model.Find(x => x.pallet_nbr == palletdata[i].Key);
                outwarehousepallet.applyKey = applyKey;
                outwarehousepallet.applyId = applyid;
                outwarehousepallet.status = 0;
                outwarehousepallet.userName = "";
                outwarehousepallet.UserNick = "";
                outwarehousepallet.warehouse_name = "";
                outwarehousepallet.pallet_nbr = palletdata[i].Key;
                // power_grade is narrowed to short for the pallet, while the serial entity above
                // keeps it as Int64.
                outwarehousepallet.power_grade = (short)firstOfPallet.power_grade;
                outwarehousepallet.current_grade = firstOfPallet.current_grade;
                outwarehousepallet.final_grade = firstOfPallet.final_grade;
                outwarehousepallet.workorder = firstOfPallet.workorder;
                outwarehousepallet.ord_code = firstOfPallet.sale_order;
                outwarehousepallet.workorder_original = firstOfPallet.workorder;
                outwarehousepallet.product_code = firstOfPallet.product_code;
                // pallet_qty is the number of input rows for that pallet, e.g. 3 for a pallet with
                // three rows.
                outwarehousepallet.pallet_qty = model.FindAll(x => x.pallet_nbr == palletdata[i].Key).Count;
                outwarehousepallet.materialCode = "";
                outwarehousepallet.is_DownshiftPack = false;
                outwarehousepallet.is_DownGradePack = 0;
                outwarehousepallet.Profile = firstOfPallet.profile;
                // Copies the new pallet's Key onto its serial entities and input rows before
                // anything is written, so all three tables link to the same value.
                foreach (var serial in serialnbrlist.FindAll(x => x.pallet_nbr == outwarehousepallet.pallet_nbr))
                {
                    serial.pallet_key = outwarehousepallet.Key;
                }
                foreach (var item in model.FindAll(x => x.pallet_nbr == outwarehousepallet.pallet_nbr))
                {
                    item.pallet_key = outwarehousepallet.Key;
                }
                outpallet.Add(outwarehousepallet);
            }

            // The apply record takes its grades and applyId from the first row of the first pallet
            // group. pallect_nbr becomes the count of distinct pallets, and an empty profile is
            // filled from that row.
            var first = model.Find(x => x.pallet_nbr == palletdata[0].Key);
            var applyData = applyList.FirstOrDefault();
            applyData.final_grade = first.final_grade;
            applyData.applyId = first.applyId;
            applyData.power_grade = first.power_grade.ToString();
            applyData.current_grade = first.current_grade;
            applyData.pallect_nbr = palletdata.Count.ToString();
            applyData.Profile = applyData.Profile.IsEmpty() ? first.profile : applyData.Profile;

            // Writes in a fixed order: input rows, then serial rows, then pallets, then the apply
            // update. Each step that fails logs and returns a message, and the steps after it are
            // not run.
            return InTransaction(() =>
            {
                try
                {
                    // 直接写入列表到数据库
                    Source.BulkCopy(model.ToArray());
                }
                catch (Exception ex)
                {
                    Logger.Write("SaveOutWarehouseData", "委外组件数据导入报错", ex.GetType().Name, ex.Message);
                    return Lang.First(320667L, "委外组件数据导入报错");
                }

                try
                {
                    // 序列号表中添加数据
                    Source.BulkCopy(serialnbrlist.ToArray());
                }
                catch (Exception ex)
                {
                    Logger.Write("SaveOutWarehouseData", "委外组件数据同步条码数据报错", ex.GetType().Name, ex.Message);
                    return Lang.First(320668L, "委外组件数据同步条码数据报错");
                }

                try
                {
                    // 托盘表中添加数据
                    if (!Insert(outpallet).Success)
                    {
                        return Lang.First(320669L, "托盘号数据同步错误");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write("SaveOutWarehouseData", "委外组件数据同步托盘数据报错", ex.GetType().Name, ex.Message);
                    return Lang.First(320670L, "委外组件数据同步托盘数据报错");
                }

                // Update returns an empty result on success; anything else becomes the failure
                // message.
                if (!Update(applyData).IsEmpty())
                {
                    return Lang.First(320671L, "更新委外申请单数据报错");
                }

                return null;
            });
        }

        public WhPackPallets GetWhPackPalletsFrom(string key)
        {
            // from_profile is the apply's profile, or the move log's sending factory when the
            // profile is null. The g._flag = 1 test in the where clause drops pallets with no
            // matching apply row, so the fallback applies only when g._profile itself is null.
            var sql = @"select a.warehouse_key,isnull(g._profile, h.local_factory) as from_profile from wh_pack_pallets a
                                        left join wh_apply g on g.applyid = a.applyId
                                        left join wh_cr_movepallet_log h on h._key = a.cr_key 
                                        where a._flag = 1 and g._flag=1 and  a._key ='" + key.Escape() + "'";
            // Returns null when no row matches.
            return Query<WhPackPallets>(sql).ToList().FirstOrDefault();
        }

        public List<ContainerPalletInfo> getContainerPalletInfo(string containerKey)
        {
            // Matches serial rows by pallet_nbr and fills ContainerPalletInfo from them by column
            // name.
            var sql = " select * from wh_assembly_status  where  _flag=1 and  pallet_nbr = '" + containerKey.Escape() + "'";
            using (var ado = this.Query(sql))
            {
                return ado.Fill<ContainerPalletInfo>().ToList();
            }
        }

        public List<PalletData> getPalletInfo(string key)
        {
            // Like getassemblystatus2, the argument is several pallet keys joined with "','".
            key = KeyList(key);
            // For each active status-2 pallet, joins stock, apply, move log, serial rows and
            // material units. Supplier is the apply's non-empty supplier_key, else the move log's
            // local_factory, else the apply's profile. count(*) counts joined rows per material,
            // unit, stock and supplier: pallets of 30 and 20 serials sharing all of these give one
            // row of 50. A pallet with no active serial rows adds one row with null material.
            var sql = $@" select
                            x.materialCode,
                            x.cunitid, x.vchangerate, x.castunitid,
                            x._key Code, x.supplier, 
                            count(*) as [count]
                        from (
                            select
                                d.serial_nbr, d.materialCode,
                                e.cunitid, e.vchangerate, e.castunitid,
                                f._key, 
                                case                                                                                -- 供应商
                                    when g.supplier_key is not null and g.supplier_key <> '' then g.supplier_key    -- 优先使用申请单中的供应商
                                    when h.local_factory is not null then h.local_factory                           -- 托盘来自移库
                                    when g._profile is not null then g._profile                                     -- 使用申请单的厂区（MES 申请入库）
                                end as supplier
                            from (select * from wh_pack_pallets where _key in ('{key}')) c 
                            left join wh_cr_movepallet_log h on h._key = c.cr_key
                            left join rm_stock f on c.warehouse_key = f._key
                            left join wh_apply g on g.applyid = c.applyId
                            left join wh_assembly_status d on d.pallet_key = c._key and d._flag = 1
                            left join rm_material e on d.materialCode = e.Code

                            where c._flag = 1 and c.status = 2
                        ) x
                        group by
                            x.materialCode,
                            x.cunitid, x.vchangerate, x.castunitid,
                            x._key, x.supplier";
            // Fill maps columns to PalletData by name, so the aliases Code and count must match
            // its members.
            using (var ado = this.Query(sql))
            {
                return ado.Fill<PalletData>().ToList();
            }
        }


        /// <summary>
        /// Same optional-filter pattern as getoutwarehousedata, but here the _flag = '1' test is
        /// always applied.
        /// </summary>
        public List<AssemblyStatusInit> GetInitWarehouseData(string profile, string workorder, string saleorder)
        {
            var where = string.Empty;
            if (profile.NotEmpty())
            {
                where = where + " and profile = '" + profile.Escape() + "'";
            }
            if (workorder.NotEmpty())
            {
                where = where + " and workorder = '" + workorder.Escape() + "'";
            }
            if (saleorder.NotEmpty())
            {
                where = where + " and sale_order = '" + saleorder.Escape() + "'";
            }
            where = where + " order by _created desc";
            var sql = " select * from wh_assembly_status_init where _flag = '1' " + where;
            return Query<AssemblyStatusInit>(sql).ToList();
        }

        /// <summary>
        /// Creates a "QC" apply record with zero pallets; a non-empty Insert result is reported
        /// with a fixed message.
        /// </summary>
        public string InsertQcApply(string applyId, string factory_oem, string nick, string name)
        {
            var msg = "";
            var entity = new WhApply();
            entity.applyId = applyId;
            entity.pallect_nbr = "0";
            entity.AreaDesc = factory_oem;
            entity.Profile = factory_oem;
            entity.applyType = "QC";
            entity.userName = nick;
            entity.UserNick = name;

            var rs = Insert(entity, true);
            if (rs.NotEmpty()) { msg = "期初组件数据导入报错"; }
            if (msg.NotEmpty())
            {
                return msg;
            }

            return null;
        }

        /// <summary>
        /// Writes lists the caller has already built, all in one transaction: initial rows, then
        /// pallets, then serial rows, then the apply update. The first failing step returns its
        /// message and later steps are skipped.
        /// </summary>
        public string SaveQcWarehouseData(List<AssemblyStatusInit> list, List<WhPackPallets> pallets, List<assembly_status> serials, WhApply applyInfo)
        {
            return InTransaction(() =>
            {
                try
                {
                    Source.BulkCopy(list.ToArray()); // 直接写入列表到数据库
                }
                catch (Exception ex)
                {
                    Logger.Write("SaveQcWarehouseData", "期初组件数据导入报错", ex.GetType().Name, ex.Message);
                    return "期初组件数据导入报错";
                }

                try
                {
                    if (!Insert(pallets).Success)  // 托盘表中添加数据
                    {
                        return "托盘号数据同步错误";
                    }
                }
                catch (Exception ex)
                {
                    // Log entries for this and the next step are written under the name
                    // SaveOutWarehouseData.
                    Logger.Write("SaveOutWarehouseData", "期初组件数据同步托盘数据报错", ex.GetType().Name, ex.Message);
                    return "期初组件数据同步托盘数据报错";
                }

                try
                {
                    Source.BulkCopy(serials.ToArray()); // 序列号表中添加数据
                }
                catch (Exception ex)
                {
                    Logger.Write("SaveOutWarehouseData", "期初组件数据同步条码数据报错", ex.GetType().Name, ex.Message);
                    return "期初组件数据同步条码数据报错";
                }

                if ((Update(applyInfo)).NotEmpty()) // 更新申请单中数据
                {
                    return "更新期初申请单数据报错";
                }

                return null;
            });
        }

        /// 根据跨区需求键获取跨区域移库日志
        public List<CrossRegionMovePalletLog> GetCRMovePalletLogByCrmoveorderKey(string crmoveorderKey)
        {
            // An empty key returns an empty list without querying.
            if (crmoveorderKey.IsEmpty()) return new List<CrossRegionMovePalletLog>();

            var strSql = "select * from wh_cr_movepallet_log where _flag=1 and crmoveorder_key = '" + crmoveorderKey.Escape() + "'";

            return Query<CrossRegionMovePalletLog>(strSql).ToList();
        }

        /// 根据跨区键获取托盘
        public List<WhPackPallets> GetWhPackPalletsByCrKeys(string[] crKeys)
        {
            // An empty array returns an empty list rather than querying with an empty in list.
            if (crKeys.IsEmpty()) return new List<WhPackPallets>();

            var keysStr = string.Join("','", crKeys.Select(k => k.Escape()));
            var strSql = "select * from wh_pack_pallets where _flag=1 and cr_key in ('" + keysStr + "')";

            return Query<WhPackPallets>(strSql).ToList();
        }

        /// 根据托盘键获取组件
        public List<assembly_status> GetAssemblyStatusByPalletKeys(string[] palletKeys)
        {
            // Takes pallet _key values, matched against the serial rows' pallet_key.
            if (palletKeys.IsEmpty()) return new List<assembly_status>();

            var keysStr = string.Join("','", palletKeys.Select(k => k.Escape()));
            var strSql = "select * from wh_assembly_status where _flag=1 and pallet_key in ('" + keysStr + "')";

            return Query<assembly_status>(strSql).ToList();
        }

        /// 软标记托盘
        public string SoftMarkPackPallets(string[] keys)
        {
            // Sets status -2 and _flag 2 on active pallets. Rows are kept but drop out of every
            // _flag = 1 read, and an already-marked pallet is not touched again.
            if (keys.IsEmpty()) return null;

            var keysStr = string.Join("','", keys.Select(k => k.Escape()));
            var updateSql = $"update wh_pack_pallets set status = -2, _flag = 2 where _key in ('{keysStr}') and _flag=1";

            var rs = Execute(updateSql);
            if (!rs.Success)
            {
                return "软标记托盘失败：" + rs.Message;
            }
            return null;
        }

        /// 软标记序列号
        public string SoftMarkAssemblyStatus(string[] keys)
        {
            // Takes serial-row _key values, not pallet keys, and moves them to _flag 2.
            if (keys.IsEmpty()) return null;

            var keysStr = string.Join("','", keys.Select(k => k.Escape()));
            var updateSql = $"update wh_assembly_status set _flag = 2 where _key in ('{keysStr}') and _flag=1";

            var rs = Execute(updateSql);
            if (!rs.Success)
            {
                return "软标记序列号失败：" + rs.Message;
            }
            return null;
        }

        /// 减到货通知单到货接收数量
        public string DecrementNoticeArrivalNumber(string arrivalKey, long num)
        {
            // An empty key returns null with no update. The value is not clamped: 3 minus 5 stores
            // -2.
            if (arrivalKey.IsEmpty()) return null;

            var updateSql = $"update rm_notice_of_arrival_detail set receiveArrivalNumber = ISNULL(receiveArrivalNumber,0) - {num} where _key = '{arrivalKey.Escape()}'";
            var rs = Execute(updateSql);
            if (!rs.Success)
            {
                return "减到货通知单接收数量失败：" + rs.Message;
            }
            return null;
        }

        /// 减发货单出货数量
        public string DecrementOADeliverNum(string batchKey, long num)
        {
            // Same subtraction as UpdateOADeliver2, but an empty key is skipped and failure is
            // returned as a message instead of thrown.
            if (batchKey.IsEmpty()) return null;

            var updateSql = $"update wh_oa_delivery_ord_detail set deliver_num = ISNULL(deliver_num,0) - {num} where _key = '{batchKey.Escape()}'";
            var rs = Execute(updateSql);
            if (!rs.Success)
            {
                return "减发货单出货数量失败：" + rs.Message;
            }
            return null;
        }

        // 将以 ',' 连接的多个键逐个转义后重新连接
        private static string KeyList(string keys)
        {
            // Splits on "','", escapes each part and rejoins: "a','b" returns a','b ready to sit
            // inside ('...'). Null becomes "".
            return string.Join("','", (keys ?? "").Split(new[] { "','" }, StringSplitOptions.None).Select(k => k.Escape()));
        }

        // 将以逗号分隔的状态值转换为数值列表
        private static string StatusList(string status)
        {
            // Splits on commas, trims spaces and single quotes, and keeps only integers,
            // re-rendered so "02" becomes 2. "1, '2', x" gives "1,2".
            var values = new List<string>();
            foreach (var part in (status ?? "").Split(','))
            {
                if (int.TryParse(part.Trim(' ', '\''), out var value)) values.Add(value.ToString());
            }
            // With no valid number the text NULL is returned, so "in (NULL)" matches no row.
            return values.Count > 0 ? string.Join(",", values) : "NULL";
        }

        /// 恢复托盘状态
        public string RestorePackPalletStatus(string key, int newStatus)
        {
            // Sets the given status whatever the current one is, but only on rows with _flag = 1,
            // so a pallet soft-marked by SoftMarkPackPallets is not brought back.
            if (key.IsEmpty()) return null;

            var updateSql = $"update wh_pack_pallets set status = {newStatus} where _key = '{key.Escape()}' and _flag=1";
            var rs = Execute(updateSql);
            if (!rs.Success)
            {
                return "恢复托盘状态失败：" + rs.Message;
            }
            return null;
        }

        /// <summary>为托盘写入一条出库记录（wh_stock_out_record），成功时为 true。</summary>
        public bool addstockout(WhPackPallets pallet)
        {
            // Copies the pallet's key, number, warehouse, location and profile into a new
            // stock-out record; an empty Insert result is read as success.
            var record = new WhStockOutRecord
            {
                pack_pallet_key = pallet.Key,
                pallet_nbr = pallet.pallet_nbr,
                warehouse_key = pallet.warehouse_key,
                warehouse_name = pallet.warehouse_name,
                location_key = pallet.location_key,
                location_name = pallet.location_name,
                Profile = pallet.Profile
            };
            return Insert(record).IsEmpty();
        }
    }
}
